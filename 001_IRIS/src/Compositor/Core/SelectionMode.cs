namespace Compositor.Core;

/// <summary>How a new selection combines with the current one.</summary>
public enum SelectionMode
{
    New,
    Add,
    Subtract,
    Intersect
}
