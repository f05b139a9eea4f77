/*
 * Contract for a setting with short and long names, an identifier, group and type. It carries
 * limits and divider as doubles, an untyped ActualValue with string forms, a mask, a dimension,
 * and the observable string list itemSourceCb.
 */
using System.Collections.ObjectModel;

namespace IRIS.Model
{
    public interface ISetting_Model
    {
        object ActualValue { get; set; }
        string Dimension { get; set; }
        double Divider { get; set; }
        int IdUst { get; set; }
        ObservableCollection<string> itemSourceCb { get; set; }
        string LongName { get; set; }
        double Max { get; set; }
        double max_ { get; set; }
        double Min { get; set; }
        double min_ { get; set; }
        int NumGroup { get; set; }
        string ShortName { get; set; }
        string StringActualValue { get; set; }
        string StringValue { get; set; }
        int MaskValue { get; set; }
        string ToolTip { get; set; }
        int UstType { get; set; }
        int Value { get; set; }
    }
}
