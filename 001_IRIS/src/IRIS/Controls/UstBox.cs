using System.Windows.Controls;

namespace IRIS.Controls
{
    /// <summary>
    /// Field for one device setting on the device pages.
    /// </summary>
    public class UstBox : TextBox
    {
    }
}
