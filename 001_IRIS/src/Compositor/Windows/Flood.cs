namespace Compositor.Windows;

/// <summary>Work list of a flood fill: pixels already reached and pixels still to visit.</summary>
internal struct Flood
{
    public bool[] visited;
    public Queue<int> queue;
}
