/*
 * Immutable description of one filter setting: key, label, numeric range, default and optional
 * choices.
 */
#nullable enable

namespace Compositor.Windows
{
    /// <summary>
    /// Choices defaults to null, and record equality compares that array by reference.
    /// </summary>
    public record FilterParameter(string Key, string Label, double Min, double Max, double Default, string[]? Choices = null);
}
