// Stand-in for MahApps.Metro.IconPacks' PackIconLucide: the real package draws Lucide vector icons;
// this control draws the first letters of the icon name, so tool buttons stay recognisable.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MahApps.Metro.IconPacks;

public enum PackIconLucideKind
{
    Loader, ArrowLeftRight, RotateCcw, ImagePlus, MousePointer2, SquareDashed, Crop, Paintbrush, Eraser, Pipette,
    Bandage, Stamp, Type, Square, Hand, Search
}

public class PackIconLucide : Control
{
    /// <summary>
    /// Only these sixteen kinds exist here, so their numeric values differ from those in the
    /// MahApps.Metro.IconPacks enum, which lists far more icons.
    /// </summary>
    public static readonly DependencyProperty KindProperty = DependencyProperty.Register(nameof(Kind), typeof(PackIconLucideKind), typeof(PackIconLucide),
        new FrameworkPropertyMetadata(PackIconLucideKind.Loader, FrameworkPropertyMetadataOptions.AffectsRender));

    public PackIconLucideKind Kind { get => (PackIconLucideKind)GetValue(KindProperty); set => SetValue(KindProperty, value); }

    protected override void OnRender(DrawingContext drawingContext)
    {
        string name = Kind.ToString();
        string glyph = name.Length > 1 ? name[..2] : name;
        double size = Math.Max(6, Math.Min(ActualWidth, ActualHeight) * 0.55);
        Brush brush = Foreground ?? Brushes.Black;
        var text = new FormattedText(glyph, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), size, brush, 1.0);
        drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, ActualWidth, ActualHeight));
        drawingContext.DrawText(text, new Point((ActualWidth - text.Width) / 2, (ActualHeight - text.Height) / 2));
    }
}
