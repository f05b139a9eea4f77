/*
 * Warps or smudges one pixel layer along a pointer stroke, working on a premultiplied float copy
 * of its RGBA bytes. Each Append splits the move since the last point into small steps and runs
 * Push (displacement) or Smudge (dragging a picked-up stamp) at each step. It then writes the
 * whole float buffer back into the asset. The first Append only records the start point and, when
 * smudging, picks up the stamp that later steps carry.
 */
using System;
using System.Windows;

namespace Compositor.Windows;

/// <summary>Photoshop-style warp: brush samples are carried along the stroke.</summary>
public sealed class WarpStroke
{
    private readonly LoadedAsset _asset;
    private readonly double _diameter, _hardness, _strength;
    private readonly bool _smudge;
    /// <summary>
    /// Premultiplied working copy: RGB is the byte colour × alpha/255, and alpha stays 0–255. For
    /// example (200,100,0,128) is stored as about (100.4,50.2,0,128) and written back as
    /// 100.4×255/128 ≈ 200.
    /// </summary>
    private readonly float[] _pixels;
    private Point? _last;
    private int Radius => (int)Math.Ceiling(_diameter / 2.0);
    private float[] _carried = Array.Empty<float>();
    public WarpStroke(LoadedAsset asset, bool smudge,
        double diameter, double hardness, double strength)
    {
        if (asset.IsMask) throw new InvalidOperationException("涂抹和液化仅适用于像素图层。");
        _asset = asset;
        _smudge = smudge;
        _diameter = Math.Max(2.0, diameter);
        // Capping hardness at 0.98 keeps 1 − hardness at 0.02 or more, so Weight never divides by
        // zero.
        _hardness = Math.Clamp(hardness, 0.0, 0.98);
        _strength = Math.Clamp(strength, 0.01, 1.0);
        _pixels = new float[asset.Width * asset.Height * 4];
        for (int i = 0; i < _pixels.Length; i += 4)
        {
            float a = asset.Pixels[i + 3] / 255f;
            for (int c = 0; c < 3; c++) _pixels[i + c] = asset.Pixels[i + c] * a;
            _pixels[i + 3] = asset.Pixels[i + 3];
        }
    }
    /// <summary>
    /// Falloff over distance normalised to the brush radius: weight 1 inside the hard core, 0 at
    /// the rim, smoothstep between. With hardness 0.5 and u = 0.75, a = 0.5 and the weight is
    /// 0.25×2 = 0.5.
    /// </summary>
    private double Weight(double u) => u >= 1 ? 0
        : u <= _hardness ? 1
        : ((1 - u) / (1 - _hardness)) is var a ? a * a * (3 - 2 * a) : 1;
    public void Append(Point point)
    {
        if (_last is not { } last) { _last = point; if (_smudge) PickUp(point); return; }
        // Steps are 0.5% of the diameter for smudge and 2.5% for push, never under 1 px; a 100 px
        // push brush moved 10 px runs 4 steps of 2.5 px. Shorter moves return without updating
        // _last, so they add up until one reaches the spacing.
        double spacing = Math.Max(1.0, _diameter * (_smudge ? 0.005 : 0.025));
        double length = (point - last).Length;
        if (length < spacing) return;
        int count = (int)Math.Ceiling(length / spacing);
        var previous = last;
        for (int i = 1; i <= count; i++)
        {
            var current = last + (point - last) * (i / (double)count);
            if (_smudge) Smudge(current); else Push(previous, current);
            previous = current;
        }
        _last = point;
        // The full image is converted back after every Append, not just the touched area; pixels
        // with zero alpha get zero colour.
        for (int i = 0; i < _pixels.Length; i += 4)
        {
            double alpha = _pixels[i + 3];
            for (int c = 0; c < 3; c++)
                _asset.Pixels[i + c] = alpha > 0 ? PixelEngine.Byte(_pixels[i + c] * 255f / alpha) : (byte)0;
            _asset.Pixels[i + 3] = PixelEngine.Byte(alpha);
        }
    }
    private void PickUp(Point center)
    {
        int radius = Radius, side = 2 * radius + 1;
        int cx = (int)Math.Round(center.X), cy = (int)Math.Round(center.Y);
        // Stamp cells that fall off the canvas stay zero, i.e. transparent in premultiplied form;
        // checked throws on overflow for a huge diameter.
        _carried = new float[checked(side * side * 4)];
        for (int y = -radius; y <= radius; y++)
            for (int x = -radius; x <= radius; x++)
            {
                int sx = cx + x, sy = cy + y;
                if (sx < 0 || sx >= _asset.Width || sy < 0 || sy >= _asset.Height) continue;
                Array.Copy(_pixels, (sy * _asset.Width + sx) * 4, _carried, ((y + radius) * side + x + radius) * 4, 4);
            }
    }
    private void Smudge(Point center)
    {
        int radius = Radius, side = 2 * radius + 1;
        int cx = (int)Math.Round(center.X), cy = (int)Math.Round(center.Y);
        for (int y = -radius; y <= radius; y++)
            for (int x = -radius; x <= radius; x++)
            {
                int sx = cx + x, sy = cy + y;
                if (sx < 0 || sx >= _asset.Width || sy < 0 || sy >= _asset.Height) continue;
                double w = Weight(Math.Sqrt(x * x + y * y) / (_diameter / 2));
                if (w <= 0) continue;
                int src = (sy * _asset.Width + sx) * 4, stamp = ((y + radius) * side + x + radius) * 4;
                for (int c = 0; c < 4; c++)
                    _pixels[src + c] = _carried[stamp + c] = (float)(_pixels[src + c] + (_carried[stamp + c] - _pixels[src + c]) * w * _strength);
            }
    }
    private void Push(Point from, Point to)
    {
        int radius = Radius, cx = (int)Math.Round(to.X), cy = (int)Math.Round(to.Y);
        var motion = (to - from) * _strength;
        // The padding covers the largest displacement in this step plus room for the bilinear
        // neighbour.
        int pad = (int)Math.Ceiling(Math.Max(Math.Abs(motion.X), Math.Abs(motion.Y))) + 2;
        int left = Math.Max(0, cx - radius - pad), right = Math.Min(_asset.Width - 1, cx + radius + pad);
        int top = Math.Max(0, cy - radius - pad), bottom = Math.Min(_asset.Height - 1, cy + radius + pad);
        int width = right - left + 1, height = bottom - top + 1;
        if (width < 2 || height < 2) return;
        // A snapshot of the region, so every sample in this step reads values from before the
        // step, not pixels already moved.
        var source = new float[width * height * 4];
        for (int y = 0; y < height; y++)
            Array.Copy(_pixels, ((y + top) * _asset.Width + left) * 4, source, y * width * 4, width * 4);
        for (int y = -radius; y <= radius; y++)
            for (int x = -radius; x <= radius; x++)
            {
                int tx = cx + x, ty = cy + y;
                if (tx < left || tx > right || ty < top || ty > bottom) continue;
                double w = Weight(Math.Sqrt(x * x + y * y) / (_diameter / 2));
                if (w <= 0) continue;
                // Backward mapping: each target pixel fetches from motion×w behind it. With motion
                // (3,0) and w = 1, the content 3 px to the left lands here, i.e. it is pushed
                // right.
                double sx = Math.Clamp(tx - left - motion.X * w, 0, width - 1);
                double sy = Math.Clamp(ty - top - motion.Y * w, 0, height - 1);
                // Capping at width−2 and height−2 keeps x0+1 and y0+1 inside source, which is why
                // regions under 2 px wide or high return early.
                int x0 = Math.Min(width - 2, (int)sx), y0 = Math.Min(height - 2, (int)sy);
                double u = sx - x0, v = sy - y0;
                int target = (ty * _asset.Width + tx) * 4;
                int sample = (y0 * width + x0) * 4;
                for (int c = 0; c < 4; c++)
                {
                    double top2 = source[sample + c] + (source[sample + 4 + c] - source[sample + c]) * u;
                    double bottom2 = source[sample + width * 4 + c] + (source[sample + width * 4 + 4 + c] - source[sample + width * 4 + c]) * u;
                    _pixels[target + c] = (float)(top2 + (bottom2 - top2) * v);
                }
            }
    }
}
