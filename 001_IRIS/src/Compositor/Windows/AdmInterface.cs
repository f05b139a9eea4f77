using System.Globalization;

namespace Compositor.Windows;

/// <summary>Text shown beside the photo sliders.</summary>
internal static class AdmInterface
{
    /// <summary>Exposure shows two decimals; every other field a signed whole number such as "+12", "-3" or "0".</summary>
    public static string PhotoAdjustmentText(string field, double value) =>
        value.ToString(field == "Exposure" ? "0.00" : "+0;-0;0", CultureInfo.CurrentCulture);
}
