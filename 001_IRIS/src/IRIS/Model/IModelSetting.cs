/*
 * Contract for one device setting bound to view models. It gives the value in string, bool, double
 * and int forms, limits and step in both double and integer forms, a divider, unit, mask, name and
 * tooltip, and selection and pending-apply flags. SetMv and the two SetMvCommon overloads attach
 * it to different view models, and Update completes the contract.
 */
using IRIS.ModelView;
using IRIS.ModelView.IrisNinja;
using TortaNex;

namespace IRIS.Model
{
    public interface IModelSetting
    {
        string ActualValue { get; set; }
        bool BoolActualValue { get; set; }
        uint Divider { get; set; }
        double DoubleActualValue { get; set; }
        int Id { get; set; }
        bool IsNeedApply { get; set; }
        bool IsSelect { get; set; }
        uint MaskValue { get; set; }
        double Max { get; set; }
        int max_ { get; set; }
        double Min { get; set; }
        int min_ { get; set; }
        string Name { get; set; }
        double Step { get; set; }
        uint step_ { get; set; }
        string ToolTip { get; set; }
        uint Unit { get; set; }
        int Value { get; set; }
        void SetMv(Base_M3_SettingsModelView m3_);
        void SetMvCommon(BaseIrisModelView irisModel);
        void SetMvCommon(MainPageModelView fastSettings);
        void Update();
    }
}
