using System.Text.Json;

namespace Compositor.Windows;

/// <summary>
/// Photoshop adjustment-layer blocks. Keys names the additional-layer-information blocks that hold an
/// adjustment; Parse turns the ones with an equivalent here into an adjustment record (null otherwise).
/// </summary>
static class PsdAdjustments
{
    public static readonly HashSet<string> Keys = ["levl", "curv", "brit", "hue2", "hue ", "blnc", "blwh", "expA", "grdm", "nvrt", "post", "thrs", "selc", "mixr", "phfl", "vibA", "clrL"];

    public static JsonElement? Parse(Dictionary<string, byte[]> extra) =>
        extra.ContainsKey("nvrt") ? JsonSerializer.SerializeToElement(new { kind = "Invert" }) : null;
}
