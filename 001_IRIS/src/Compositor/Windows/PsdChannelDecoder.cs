/*
 * Turns one channel's stored bytes into a plane of width × height bytes, then crops it to the
 * requested bounds. Decode reads through a PsdBinary section, so a length that runs past the
 * channel raises the damaged-file error. DecodeConcatenatedZip splits one inflated buffer into
 * consecutive planes. UnpackRow and Inflate report short or malformed data with the same error.
 */
using System.IO;
using System.IO.Compression;

namespace Compositor.Windows;

/// <summary>
/// Decodes 8-bit Photoshop channel data: raw (0), PackBits (1), ZIP (2) and ZIP with per-row delta
/// prediction (3). A channel covers its source rectangle; only the part inside target is returned.
/// </summary>
static class PsdChannelDecoder
{
    public static byte[] Decode(PsdBinary data, int compression, PsdBounds source, PsdBounds target, bool large, uint[]? rowCounts = null)
    {
        int width = source.Width, height = source.Height;
        byte[] plane;
        switch (compression)
        {
            case 0:
                plane = data.Bytes(checked(width * height));
                break;
            case 1:
                // Row byte counts come first unless the caller already read them; each count is 4
                // bytes when large is set and 2 otherwise.
                rowCounts ??= Enumerable.Range(0, height).Select(_ => large ? data.U32() : data.U16()).ToArray();
                plane = new byte[checked(width * height)];
                for (int row = 0; row < height; row++) UnpackRow(data.Bytes(checked((int)rowCounts[row])), plane.AsSpan(row * width, width));
                break;
            case 2 or 3:
                // ZIP data takes every remaining byte of the section, so data must hold this
                // channel alone.
                plane = Inflate(data.Bytes(checked((int)data.Remaining)), checked(width * height));
                if (compression == 3) Predict(plane, width, height);
                break;
            default:
                throw new NotSupportedException("Photoshop 图层使用了不支持的压缩方式。");
        }
        return Crop(plane, source, target);
    }

    /// <summary>The flat composite stores all channels in one ZIP stream; keys are 0–2 for colour and -1 for alpha.</summary>
    public static Dictionary<int, byte[]> DecodeConcatenatedZip(byte[] data, int channels, PsdBounds bounds, int compression)
    {
        int size = checked(bounds.Width * bounds.Height);
        // Planes follow one another in the inflated buffer. For a 10×10 image, plane 0 is bytes
        // 0–99 and alpha (index 3, key -1) is bytes 300–399. Channels past four are not read.
        var all = Inflate(data, checked(size * channels));
        var planes = new Dictionary<int, byte[]>();
        for (int channel = 0; channel < Math.Min(channels, 4); channel++)
        {
            var plane = all.AsSpan(channel * size, size).ToArray();
            if (compression == 3) Predict(plane, bounds.Width, bounds.Height);
            planes[channel == 3 ? -1 : channel] = plane;
        }
        return planes;
    }

    static void UnpackRow(byte[] packed, Span<byte> row)
    {
        int read = 0, written = 0;
        while (written < row.Length)
        {
            if (read >= packed.Length) throw PsdBinary.Damaged();
            // PackBits: header 0–127 copies the next header + 1 bytes, and -1 to -127 repeats the
            // next byte 1 - header times (0xFD, which is -3, gives 4 copies). Header -128 does
            // nothing. Bytes left after the row is full are ignored.
            int header = unchecked((sbyte)packed[read++]);
            if (header >= 0)
            {
                int count = header + 1;
                if (read + count > packed.Length || written + count > row.Length) throw PsdBinary.Damaged();
                packed.AsSpan(read, count).CopyTo(row[written..]); read += count; written += count;
            }
            else if (header != -128)
            {
                int count = 1 - header;
                if (read >= packed.Length || written + count > row.Length) throw PsdBinary.Damaged();
                row.Slice(written, count).Fill(packed[read++]); written += count;
            }
        }
    }

    static byte[] Inflate(byte[] data, int length)
    {
        var output = new byte[length];
        try
        {
            using var zlib = new ZLibStream(new MemoryStream(data), CompressionMode.Decompress);
            // Exactly length bytes must come out. A shorter stream is reported as damaged, and any
            // output beyond length is not read.
            zlib.ReadExactly(output);
        }
        catch (Exception error) when (error is InvalidDataException or EndOfStreamException) { throw PsdBinary.Damaged(); }
        return output;
    }

    static void Predict(byte[] plane, int width, int height)
    {
        // Each byte is stored as the difference from its left neighbour, so a running sum restores
        // the row: 10, 5, 3 becomes 10, 15, 18.
        for (int row = 0; row < height; row++)
            for (int x = 1; x < width; x++) plane[row * width + x] += plane[row * width + x - 1];
    }

    static byte[] Crop(byte[] plane, PsdBounds source, PsdBounds target)
    {
        // When the bounds match, the decoded plane itself is returned, not a copy.
        if (source == target) return plane;
        var result = new byte[checked(target.Width * target.Height)];
        for (int y = 0; y < target.Height; y++)
            Array.Copy(plane, (y + target.Top - source.Top) * source.Width + target.Left - source.Left, result, y * target.Width, target.Width);
        return result;
    }
}
