/*
 * Tests the file readers on inputs built in memory. A two-frame GIF comes from Magick.NET. A PSD
 * and a PSB are written byte by byte in the big-endian Photoshop layout. PsdReader must then
 * return the right layer names, BGRA pixels, placement, opacity and Levels settings, and must
 * refuse a truncated file.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using Compositor.Windows;
using ImageMagick;
using Xunit;

public class ReaderTests
{
    [Fact]
    public void GifFramesAndDelaysAreDecoded()
    {
        using var collection = new MagickImageCollection();
        foreach (var (colour, delay) in new[] { (MagickColors.Red, 10u), (MagickColors.Blue, 50u) })
            collection.Add(new MagickImage(colour, 3, 2) { AnimationDelay = delay, AnimationTicksPerSecond = 100 });
        var gif = GifAnimation.Decode(collection.ToByteArray(MagickFormat.Gif));
        Assert.Equal([.1, .5], gif.Delays);
        Assert.Equal((3, 2), (gif.Frames[1].Width, gif.Frames[1].Height));
        // Frame 1 is blue, and pixels are stored BGRA, so blue at byte 0 reads 255.
        Assert.Equal((255, 0, 0), (gif.Frames[1].Pixels[0], gif.Frames[1].Pixels[1], gif.Frames[1].Pixels[2]));
    }

    /// <summary>An 8-bit RGB Photoshop file with a raw layer and a PackBits layer with transparency and 50% opacity.</summary>
    static byte[] Psd()
    {
        var file = new MemoryStream();
        var w = new BinaryWriter(file);
        void U16(int v) { w.Write((byte)(v >> 8)); w.Write((byte)v); }
        void U32(int v) { U16(v >> 16); U16(v & 0xFFFF); }
        // The header holds the signature, version 1 (PSD) and six reserved bytes. Then come 3
        // channels, height 2, width 4, 8 bits and colour mode 3 (RGB), followed by empty
        // colour-mode and resource sections.
        w.Write("8BPS"u8); U16(1); w.Write(new byte[6]); U16(3); U32(2); U32(4); U16(8); U16(3); U32(0); U32(0);
        // A layer record holds the rectangle as top, left, bottom, right. Per channel it gives an
        // id and a 32-bit data length; id 3 is written as 0xFFFF, that is -1, the transparency
        // channel. Then come the "8BIM" blend signature, the "norm" key, opacity and three flag
        // bytes. The extra-data length covers two zero-length sections plus the name.
        byte[] Record(int top, int left, int bottom, int right, byte opacity, string name, params int[] channelLengths)
        {
            var r = new MemoryStream(); var b = new BinaryWriter(r);
            void R16(int v) { b.Write((byte)(v >> 8)); b.Write((byte)v); }
            void R32(int v) { R16(v >> 16); R16(v & 0xFFFF); }
            R32(top); R32(left); R32(bottom); R32(right); R16(channelLengths.Length);
            for (int i = 0; i < channelLengths.Length; i++) { R16(i == 3 ? 0xFFFF : i); R32(channelLengths[i]); }
            b.Write("8BIMnorm"u8); b.Write(opacity); b.Write((byte)0); b.Write((byte)0); b.Write((byte)0);
            // The Pascal name, with its length byte, is padded to a multiple of 4: "Back" takes
            // (4+1+3)/4*4 = 8 bytes and "Top" takes 4.
            var padded = (name.Length + 1 + 3) / 4 * 4;
            R32(8 + padded); R32(0); R32(0); b.Write((byte)name.Length); b.Write(Encoding.ASCII.GetBytes(name)); b.Write(new byte[padded - name.Length - 1]);
            return r.ToArray();
        }
        // Layer 1: 4×2 raw, red / green / blue planes. Layer 2: 2×1 at (1, 1), PackBits, with alpha.
        byte[][] raw = [[0, 2, 10, 12, 14, 16, 18, 20], [1, 1, 1, 1, 1, 1, 1, 1], [9, 9, 9, 9, 9, 9, 9, 9]];
        byte[] Packed(byte value, byte value2) => [0, 4, 1, value, value2, 0];  // row count 4, then one literal run of two bytes
        var info = new MemoryStream(); var i = new BinaryWriter(info);
        // This is the layer count, 2, at the start of the layer info.
        i.Write([0, 2]);
        // Each raw channel length of 10 is a 2-byte compression code plus 4×2 = 8 bytes.
        i.Write(Record(0, 0, 2, 4, 255, "Back", 10, 10, 10));
        // The rectangle (1, 1, 2, 3) gives a 2×1 layer at (1, 1). Opacity 128 must read back as
        // 128/255. The four channel lengths of 8 are 2 bytes of code plus 6 of PackBits.
        i.Write(Record(1, 1, 2, 3, 128, "Top", 8, 8, 8, 8));
        // Compression code 0 means raw, so each plane follows its code directly.
        foreach (var plane in raw) { i.Write([0, 0]); i.Write(plane); }
        // Code 1 means PackBits. The planes go in channel order: red, green, blue, then alpha.
        foreach (var plane in new[] { Packed(200, 201), Packed(50, 51), Packed(60, 61), Packed(255, 0) }) { i.Write([0, 1]); i.Write(plane); }
        var infoBytes = info.ToArray();
        // The outer length adds the 4-byte inner length field to the layer info that follows.
        U32(infoBytes.Length + 4); U32(infoBytes.Length); w.Write(infoBytes);
        return file.ToArray();
    }

    [Fact]
    public void PsdLayersAreReadWithTheirPixelsPlacesAndOpacity()
    {
        var import = PsdReader.Read(new MemoryStream(Psd()));
        var layers = import.Document.Manifest.Layers;
        Assert.Equal(["Back", "Top"], layers.Select(layer => layer.Name));
        var back = import.Document.Assets[layers[0].Id];
        // Pixel (1, 1) of the 4×2 back layer starts at byte (1×4+1)×4 = 20. Its planes give red
        // 16, green 1 and blue 9, stored BGRA. There is no alpha plane, so alpha is 255.
        Assert.Equal(new byte[] { 9, 1, 16, 255 }, back.Pixels[20..24]);  // pixel (1, 1)
        var top = import.Document.Assets[layers[1].Id];
        Assert.Equal((2, 1), (top.Width, top.Height));
        // The planes red (200, 201), green (50, 51), blue (60, 61) and alpha (255, 0) interleave
        // into BGRA for each pixel.
        Assert.Equal(new byte[] { 60, 50, 200, 255, 61, 51, 201, 0 }, top.Pixels);
        Assert.Equal((1.0, 1.0, 2.0), (layers[1].Transform.Origin.X, layers[1].Transform.Origin.Y, layers[1].Transform.Size.Width));
        Assert.Equal(128 / 255d, layers[1].LocalOpacity, 6);
    }

    /// <summary>
    /// A large-document (PSB) file with a ZIP layer, a ZIP-with-prediction layer and a Levels adjustment layer.
    /// </summary>
    static byte[] Psb()
    {
        var file = new MemoryStream();
        var w = new BinaryWriter(file);
        void U16(int v) { w.Write((byte)(v >> 8)); w.Write((byte)v); }
        // PSB widens some lengths to 64 bits; U32 takes a long so U64 can split its value into two
        // 32-bit halves.
        void U32(long v) { U16((int)(v >> 16) & 0xFFFF); U16((int)(v & 0xFFFF)); }
        void U64(long v) { U32(v >> 32); U32(v & 0xFFFFFFFF); }
        // Version 2 marks a PSB. The image is 2 high and 3 wide.
        w.Write("8BPS"u8); U16(2); w.Write(new byte[6]); U16(3); U32(2); U32(3); U16(8); U16(3); U32(0); U32(0);
        byte[] Zip(byte[] plane, int width, bool predict)
        {
            // Prediction stores each byte after the first in a row as its difference from the byte
            // before it. For example, [200, 100] becomes [200, 156], since 100−200 wraps to 156.
            if (predict) plane = [.. plane.Select((v, i) => i % width == 0 ? v : (byte)(v - plane[i - 1]))];
            var packed = new MemoryStream();
            using (var zlib = new ZLibStream(packed, CompressionLevel.Optimal)) zlib.Write(plane);
            // The 2-byte compression code is 2 for zlib and 3 for zlib with prediction.
            return [0, (byte)(predict ? 3 : 2), .. packed.ToArray()];
        }
        // Back: 3×2 at the origin. Top: 2×1 at (1, 1) with alpha. Each plane is R, G, B (and alpha).
        byte[][] back = [.. new byte[][] { [10, 20, 30, 40, 50, 60], [1, 2, 3, 4, 5, 6], [7, 7, 7, 7, 7, 7] }.Select(plane => Zip(plane, 3, false))];
        byte[][] top = [.. new byte[][] { [200, 100], [50, 150], [9, 250], [255, 128] }.Select(plane => Zip(plane, 2, true))];
        // The block starts with a 2-byte version, then 29 records of five 16-bit values. The first
        // record reads input 10–240, output 0–255 and gamma 150, which must come back as black 10,
        // white 240 and gamma 150/100 = 1.5.
        byte[] levels = [0, 2, .. new byte[] { 0, 10, 0, 240, 0, 0, 0, 255, 0, 150 }, .. Enumerable.Repeat(new byte[] { 0, 0, 0, 255, 0, 0, 0, 255, 0, 100 }, 28).SelectMany(r => r)];
        var info = new MemoryStream(); var i = new BinaryWriter(info);
        void I16(int v) { i.Write((byte)(v >> 8)); i.Write((byte)v); }
        void I32(long v) { I16((int)(v >> 16) & 0xFFFF); I16((int)(v & 0xFFFF)); }
        void Record(int top, int left, int bottom, int right, string name, byte[][] channels, string key = "", byte[]? block = null)
        {
            I32(top); I32(left); I32(bottom); I32(right); I16(channels.Length);
            // PSB channel lengths take 64 bits, written here as a zero high half and the real
            // length.
            for (int c = 0; c < channels.Length; c++) { I16(c == 3 ? 0xFFFF : c); I32(0); I32(channels[c].Length); }
            i.Write("8BIMnorm"u8); i.Write([255, 0, 0, 0]);
            var padded = (name.Length + 1 + 3) / 4 * 4;
            // Besides the two zero sections and the name, the extra length covers an
            // additional-info block: 4-byte signature, 4-byte key, 4-byte length and the data.
            I32(8 + padded + (block is null ? 0 : 12 + block.Length)); I32(0); I32(0);
            i.Write((byte)name.Length); i.Write(Encoding.ASCII.GetBytes(name)); i.Write(new byte[padded - name.Length - 1]);
            if (block is not null) { i.Write("8BIM"u8); i.Write(Encoding.ASCII.GetBytes(key)); I32(block.Length); i.Write(block); }
        }
        // The layer count is 3. The Levels layer has an empty rectangle and no channels, so only
        // Back and Top contribute channel data.
        I16(3);
        Record(0, 0, 2, 3, "Back", back);
        Record(1, 1, 2, 3, "Top", top);
        Record(0, 0, 0, 0, "Levels", [], "levl", levels);
        foreach (var channel in back.Concat(top)) i.Write(channel);
        var infoBytes = info.ToArray();
        U64(infoBytes.Length + 8); U64(infoBytes.Length); w.Write(infoBytes);
        return file.ToArray();
    }

    [Fact]
    public void PsbWithZipChannelsAndAnAdjustmentIsReadBack()
    {
        var import = PsdReader.Read(new MemoryStream(Psb()));
        var layers = import.Document.Manifest.Layers;
        Assert.Equal(["Back", "Top", "Levels"], layers.Select(layer => layer.Name));
        var back = import.Document.Assets[layers[0].Id];
        // Pixel (1, 1) of the 3×2 back layer starts at byte (1×3+1)×4 = 16. Index 4 of the planes
        // gives red 50, green 5 and blue 7.
        Assert.Equal(new byte[] { 7, 5, 50, 255 }, back.Pixels[16..20]);  // pixel (1, 1)
        // This check only passes if prediction is undone: the decoded pair must be 200, 100 and
        // not 200, 156.
        Assert.Equal(new byte[] { 9, 50, 200, 255, 250, 150, 100, 128 }, import.Document.Assets[layers[1].Id].Pixels);
        var range = layers[2].Extra!["adjustment"].GetProperty("levels").GetProperty("ranges")[0];
        Assert.Equal((10.0, 240.0, 1.5), (range.GetProperty("black").GetDouble(), range.GetProperty("white").GetDouble(), range.GetProperty("gamma").GetDouble()));
    }

    [Fact]
    public void DamagedPsdIsRefused()
    {
        var bytes = Psd();
        // Cutting off the last 5 bytes truncates the final alpha channel. The reader must report
        // this as InvalidDataException, not as some other error.
        Assert.Throws<InvalidDataException>(() => PsdReader.Read(new MemoryStream(bytes[..^5])));
    }
}
