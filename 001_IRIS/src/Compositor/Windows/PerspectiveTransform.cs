/*
 * Warps a layer asset onto a convex quadrilateral and computes where the result sits in the
 * document. Warp checks the four corners and solves the projective mapping from corner space to
 * the unit square. It then maps each pixel centre of the corners' bounding box back into that
 * square and takes its colour from the source through Sample; pixels that land outside the square
 * stay zero. Placement reads the warped offset as source-pixel coordinates and turns it into a
 * layer transform that keeps the old scale, rotation and flips.
 */
using System.Collections.Generic;
using System.Linq;

namespace Compositor.Windows;

public static class PerspectiveTransform
{
    public static WarpedImage Warp(LoadedAsset source, IReadOnlyList<PointValue> corners)
    {
        // Exactly four corners are required; NaN or infinite coordinates are rejected before any
        // arithmetic.
        if (corners.Count != 4 || corners.Any(p => !double.IsFinite(p.X) || !double.IsFinite(p.Y)))
            throw new System.ArgumentException("需要四个有效角点。");
        // Every pair of consecutive edges must turn the same way with a clearly non-zero cross
        // product. That holds only for a strictly convex quadrilateral, and either winding passes.
        double lastSign = 0;
        for (var i = 0; i < 4; i++)
        {
            var a = corners[i]; var b = corners[(i + 1) % 4]; var c = corners[(i + 2) % 4];
            var cross = (b.X - a.X) * (c.Y - b.Y) - (b.Y - a.Y) * (c.X - b.X);
            if (System.Math.Abs(cross) < 0.001 || (i > 0 && System.Math.Sign(cross) != lastSign))
                throw new System.ArgumentException("角点不能交叉或折叠成直线。");
            lastSign = System.Math.Sign(cross);
        }
        // The bounding box is widened to whole pixels: x from 10.2 to 50.7 gives left 10 and width
        // 51 - 10 = 41.
        var left = System.Math.Floor(corners.Min(p => p.X)); var top = System.Math.Floor(corners.Min(p => p.Y));
        var width = checked((int)(System.Math.Ceiling(corners.Max(p => p.X)) - left));
        var height = checked((int)(System.Math.Ceiling(corners.Max(p => p.Y)) - top));
        PixelEngine.CheckSize(width, height);
        // Each corner adds two rows for the unknowns h0–h7, with column 8 as the right-hand side.
        // Corners 0–3 go to (0,0), (1,0), (1,1) and (0,1), so corner 0 meets the source's
        // top-left.
        var matrix = new double[8, 9];
        var destination = new[] { new PointValue(0, 0), new PointValue(1, 0), new PointValue(1, 1), new PointValue(0, 1) };
        for (var i = 0; i < 4; i++)
        {
            double x = corners[i].X, y = corners[i].Y, u = destination[i].X, v = destination[i].Y;
            var r = i * 2;
            matrix[r, 0] = x; matrix[r, 1] = y; matrix[r, 2] = 1; matrix[r, 6] = -u * x; matrix[r, 7] = -u * y; matrix[r, 8] = u;
            matrix[r + 1, 3] = x; matrix[r + 1, 4] = y; matrix[r + 1, 5] = 1; matrix[r + 1, 6] = -v * x; matrix[r + 1, 7] = -v * y; matrix[r + 1, 8] = v;
        }
        // Gauss–Jordan elimination with partial pivoting; a pivot below 1e-12 means the corners
        // give no unique mapping. Afterwards column 8 holds the solution.
        for (var column = 0; column < 8; column++)
        {
            var pivot = column;
            for (var row = column + 1; row < 8; row++) if (System.Math.Abs(matrix[row, column]) > System.Math.Abs(matrix[pivot, column])) pivot = row;
            if (System.Math.Abs(matrix[pivot, column]) < 1e-12) throw new System.ArgumentException("变换矩阵不可逆。");
            for (var index = column; index < 9; index++) (matrix[column, index], matrix[pivot, index]) = (matrix[pivot, index], matrix[column, index]);
            var scale = matrix[column, column];
            for (var index = column; index < 9; index++) matrix[column, index] /= scale;
            for (var row = 0; row < 8; row++) if (row != column)
            {
                var factor = matrix[row, column];
                for (var index = column; index < 9; index++) matrix[row, index] -= matrix[column, index] * factor;
            }
        }
        var h = Enumerable.Range(0, 8).Select(i => matrix[i, 8]).ToArray();
        var output = new byte[width * height * (source.IsMask ? 1 : 4)];
        // Mapping each output pixel back to the source leaves no holes, and each row writes only
        // its own slice of output, so rows can run in parallel.
        System.Threading.Tasks.Parallel.For(0, height, y =>
        {
            for (var x = 0; x < width; x++)
            {
                // The 0.5 samples at the pixel centre; scaling by the source size and subtracting
                // 0.5 turns the unit-square position back into source pixel-centre coordinates.
                double sourceX = left + x + 0.5, sourceY = top + y + 0.5;
                var denominator = h[6] * sourceX + h[7] * sourceY + 1;
                if (System.Math.Abs(denominator) < 1e-12) continue;
                var normalizedX = (h[0] * sourceX + h[1] * sourceY + h[2]) / denominator;
                var normalizedY = (h[3] * sourceX + h[4] * sourceY + h[5]) / denominator;
                if (normalizedX < 0 || normalizedY < 0 || normalizedX >= 1 || normalizedY >= 1) continue;
                Sample(source, normalizedX * source.Width - 0.5, normalizedY * source.Height - 0.5, output, (y * width + x) * (source.IsMask ? 1 : 4), false);
            }
        });
        return new WarpedImage(PixelEngine.Asset(width, height, output, source.IsMask), left, top);
    }

    public static void Sample(LoadedAsset source, double x, double y, byte[] output, int offset, bool nearest = false)
    {
        // Points beyond the half-pixel border leave output untouched; inside it, clamping lets
        // edge pixels be sampled right up to the border.
        if (x < -0.5 || y < -0.5 || x >= source.Width - 0.5 || y >= source.Height - 0.5) return;
        x = System.Math.Clamp(x, 0, source.Width - 1); y = System.Math.Clamp(y, 0, source.Height - 1);
        var channels = source.IsMask ? 1 : 4;
        if (nearest)
        {
            var index = (int)System.Math.Round(y) * source.Stride + (int)System.Math.Round(x) * channels;
            System.Array.Copy(source.Pixels, index, output, offset, channels); return;
        }
        // Bilinear: at x = 2.25 the left column gets weight 0.75 and the right 0.25. Neighbours
        // past the last row or column are clamped onto it.
        var x0 = (int)x; var y0 = (int)y; var tx = x - x0; var ty = y - y0;
        double alpha = 0, blue = 0, green = 0, red = 0;
        void Add(int xx, int yy, double weight)
        {
            var index = yy * source.Stride + xx * channels;
            if (source.IsMask) { blue += source.Pixels[index] * weight; return; }
            // Colour is weighted by alpha and later divided by the summed alpha, so fully
            // transparent neighbours add no colour; alpha itself is the plain weighted average.
            var premultiplied = source.Pixels[index + 3] * weight;
            alpha += premultiplied; blue += source.Pixels[index] * premultiplied; green += source.Pixels[index + 1] * premultiplied; red += source.Pixels[index + 2] * premultiplied;
        }
        Add(x0, y0, (1 - tx) * (1 - ty)); Add(System.Math.Min(x0 + 1, source.Width - 1), y0, tx * (1 - ty));
        Add(x0, System.Math.Min(y0 + 1, source.Height - 1), (1 - tx) * ty); Add(System.Math.Min(x0 + 1, source.Width - 1), System.Math.Min(y0 + 1, source.Height - 1), tx * ty);
        if (source.IsMask) { output[offset] = PixelEngine.Byte(blue); return; }
        // When all four neighbours are transparent, output keeps whatever it already held.
        if (alpha > 0) { output[offset] = PixelEngine.Byte(blue / alpha); output[offset + 1] = PixelEngine.Byte(green / alpha); output[offset + 2] = PixelEngine.Byte(red / alpha); output[offset + 3] = PixelEngine.Byte(alpha); }
    }

    public static LayerTransformRecord Placement(LayerTransformRecord old, LoadedAsset source, WarpedImage warped)
    {
        // Scale is document units per source pixel. The offset of the warped centre from the
        // source centre is scaled, mirrored by any flip, rotated by the layer's rotation in
        // degrees and added to the old layer centre. Subtracting half the new size gives the
        // origin, in the same order PixelToDocument applies.
        var scaleX = old.Size.Width / source.Width; var scaleY = old.Size.Height / source.Height;
        var visualX = (warped.Left + warped.Asset.Width / 2.0 - source.Width / 2.0) * scaleX * (old.FlipX ? -1 : 1);
        var visualY = (warped.Top + warped.Asset.Height / 2.0 - source.Height / 2.0) * scaleY * (old.FlipY ? -1 : 1);
        var radians = old.Rotation * System.Math.PI / 180;
        var width = warped.Asset.Width * scaleX; var height = warped.Asset.Height * scaleY;
        return new LayerTransformRecord
        {
            Origin = new PointValue(old.Origin.X + old.Size.Width / 2 + visualX * System.Math.Cos(radians) - visualY * System.Math.Sin(radians) - width / 2,
                old.Origin.Y + old.Size.Height / 2 + visualX * System.Math.Sin(radians) + visualY * System.Math.Cos(radians) - height / 2),
            Size = new SizeValue(width, height), Rotation = old.Rotation, FlipX = old.FlipX, FlipY = old.FlipY, Sampling = old.Sampling
        };
    }
}
