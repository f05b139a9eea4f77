using System.Globalization;
using System.Windows.Media;

namespace Compositor.Windows;

public static class ColorPicker
{
    /// <summary>"#RRGGBB", as the colour picker returns it and the swatches show it.</summary>
    public static string Hex(Color color) => string.Create(CultureInfo.InvariantCulture, $"#{color.R:X2}{color.G:X2}{color.B:X2}");
}
