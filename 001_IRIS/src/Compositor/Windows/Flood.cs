namespace Compositor.Windows;

/// <summary>Work list of a flood fill: pixels already reached and pixels still to visit.</summary>
internal struct Flood
{
    public bool[] visited;
    public Queue<int> queue;

    private static void Visit(int index, ref Flood flood)
    {
        // Marking on enqueue rather than dequeue keeps each index in the queue at most once, even
        // when several neighbours reach it.
        if (flood.visited[index])
            return;
        flood.visited[index] = true;
        flood.queue.Enqueue(index);
    }

    /// <summary>
    /// The magic wand: the pixels of image connected to (startX, startY) whose four channels each lie
    /// within tolerance of that pixel's, as a row-major mask.
    /// </summary>
    public static bool[] Select(RenderedImage image, int startX, int startY, int tolerance)
    {
        var flood = new Flood { visited = new bool[image.Width * image.Height], queue = new Queue<int>() };
        var selected = new bool[image.Width * image.Height];
        int start = (startY * image.Width + startX) * 4;
        Visit(startY * image.Width + startX, ref flood);
        while (flood.queue.Count > 0)
        {
            int index = flood.queue.Dequeue(), x = index % image.Width, y = index / image.Width;
            if (Enumerable.Range(0, 4).Any(channel => Math.Abs(image.Pixels[index * 4 + channel] - image.Pixels[start + channel]) > tolerance)) continue;
            selected[index] = true;
            if (x > 0) Visit(index - 1, ref flood);
            if (x < image.Width - 1) Visit(index + 1, ref flood);
            if (y > 0) Visit(index - image.Width, ref flood);
            if (y < image.Height - 1) Visit(index + image.Width, ref flood);
        }
        return selected;
    }
}
