/*
 * Gives WPF windows the app's look: Apply merges the shared editor style dictionary, sets the
 * font, size and white-on-black colours, then calls ApplyChrome. Other windows can call
 * ApplyChrome alone to get only the icon and title-bar setup. Label maps English effect and
 * bokeh-shape names to Chinese display text, and returns any other label unchanged.
 */
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace Compositor.Windows;

public static class AdvancedWindowTheme
{
    public static void Apply(Window window)
    {
        window.Resources.MergedDictionaries.Add(new ResourceDictionary
        {
            Source = new Uri("pack://application:,,,/IrIs;component/EditorStyles.xaml", UriKind.Absolute)
        });
        window.FontFamily = new System.Windows.Media.FontFamily("Microsoft YaHei UI, Segoe UI");
        window.FontSize = 13;
        window.Foreground = System.Windows.Media.Brushes.White;
        window.Background = System.Windows.Media.Brushes.Black;
        ApplyChrome(window);
    }

    internal static void ApplyChrome(Window window)
    {
        window.Icon = new BitmapImage(
            new Uri("pack://application:,,,/IrIs;component/Assets/iris.png", UriKind.Absolute));
        // The window handle exists only after SourceInitialized, so ApplyChrome must run before
        // the window is shown or the attribute is never set.
        window.SourceInitialized += (_, _) =>
        {
            // Skipped on builds older than 10.0.19041; the return value of the native call is
            // ignored.
            if (!OperatingSystem.IsWindowsVersionAtLeast(10, 0, 19041)) return;
            var handle = new WindowInteropHelper(window).Handle;
            int darkMode = 1;
            DwmSetWindowAttribute(handle, 20, ref darkMode, sizeof(int));
        };
    }

    [DllImport("dwmapi.dll")]
    private static extern int DwmSetWindowAttribute(nint handle, int attribute, ref int value, int size);

    public static string Label(string label) => label switch
    {
        "Progressive Blur" => "渐进模糊", "Lens Effects" => "镜头效果", "Rim Light" => "轮廓光", "Volumetric Light" => "体积光 · 主体遮挡", "Bloom / Glow" => "辉光", "RGB Split" => "RGB 色散", "Vignette" => "暗角", "Tonal Contrast" => "局部色调对比", "Sharpen" => "锐化", "Reduce Noise" => "降噪", "Anamorphic Flare" => "变形镜头耀斑", "Starburst" => "星芒", "Mist" => "柔雾", "Prism" => "棱镜", "Bokeh" => "散景", "Round" => "圆形", "Hexagon" => "六边形", "Oval" => "椭圆", "Cat's Eye" => "猫眼", _ => label
    };
}
