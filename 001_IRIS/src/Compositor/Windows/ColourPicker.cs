using System.Windows;
using System.Windows.Media;
using Forms = System.Windows.Forms;

namespace Compositor.Windows;

public static class ColourPicker
{
    /// <summary>Shows the system colour dialog; picked is the chosen colour as "#RRGGBB".</summary>
    public static bool TryPick(Window owner, Color start, out string picked)
    {
        using var dialog = new Forms.ColorDialog { FullOpen = true, Color = System.Drawing.Color.FromArgb(start.R, start.G, start.B) };
        var result = dialog.ShowDialog();
        picked = ColorPicker.Hex(Color.FromRgb(dialog.Color.R, dialog.Color.G, dialog.Color.B));
        return result == Forms.DialogResult.OK;
    }
}
