using System.IO;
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
        Assert.Equal((255, 0, 0), (gif.Frames[1].Pixels[0], gif.Frames[1].Pixels[1], gif.Frames[1].Pixels[2]));
    }

    /// <summary>An 8-bit RGB Photoshop file with a raw layer and a PackBits layer with transparency and 50% opacity.</summary>
    static byte[] Psd()
    {
        var file = new MemoryStream();
        var w = new BinaryWriter(file);
        void U16(int v) { w.Write((byte)(v >> 8)); w.Write((byte)v); }
        void U32(int v) { U16(v >> 16); U16(v & 0xFFFF); }
        w.Write("8BPS"u8); U16(1); w.Write(new byte[6]); U16(3); U32(2); U32(4); U16(8); U16(3); U32(0); U32(0);
        byte[] Record(int top, int left, int bottom, int right, byte opacity, string name, params int[] channelLengths)
        {
            var r = new MemoryStream(); var b = new BinaryWriter(r);
            void R16(int v) { b.Write((byte)(v >> 8)); b.Write((byte)v); }
            void R32(int v) { R16(v >> 16); R16(v & 0xFFFF); }
            R32(top); R32(left); R32(bottom); R32(right); R16(channelLengths.Length);
            for (int i = 0; i < channelLengths.Length; i++) { R16(i == 3 ? 0xFFFF : i); R32(channelLengths[i]); }
            b.Write("8BIMnorm"u8); b.Write(opacity); b.Write((byte)0); b.Write((byte)0); b.Write((byte)0);
            var padded = (name.Length + 1 + 3) / 4 * 4;
            R32(8 + padded); R32(0); R32(0); b.Write((byte)name.Length); b.Write(Encoding.ASCII.GetBytes(name)); b.Write(new byte[padded - name.Length - 1]);
            return r.ToArray();
        }
        // Layer 1: 4×2 raw, red / green / blue planes. Layer 2: 2×1 at (1, 1), PackBits, with alpha.
        byte[][] raw = [[0, 2, 10, 12, 14, 16, 18, 20], [1, 1, 1, 1, 1, 1, 1, 1], [9, 9, 9, 9, 9, 9, 9, 9]];
        byte[] Packed(byte value, byte value2) => [0, 4, 1, value, value2, 0];  // row count 4, then one literal run of two bytes
        var info = new MemoryStream(); var i = new BinaryWriter(info);
        i.Write([0, 2]);
        i.Write(Record(0, 0, 2, 4, 255, "Back", 10, 10, 10));
        i.Write(Record(1, 1, 2, 3, 128, "Top", 8, 8, 8, 8));
        foreach (var plane in raw) { i.Write([0, 0]); i.Write(plane); }
        foreach (var plane in new[] { Packed(200, 201), Packed(50, 51), Packed(60, 61), Packed(255, 0) }) { i.Write([0, 1]); i.Write(plane); }
        var infoBytes = info.ToArray();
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
        Assert.Equal(new byte[] { 9, 1, 16, 255 }, back.Pixels[20..24]);  // pixel (1, 1)
        var top = import.Document.Assets[layers[1].Id];
        Assert.Equal((2, 1), (top.Width, top.Height));
        Assert.Equal(new byte[] { 60, 50, 200, 255, 61, 51, 201, 0 }, top.Pixels);
        Assert.Equal((1.0, 1.0, 2.0), (layers[1].Transform.Origin.X, layers[1].Transform.Origin.Y, layers[1].Transform.Size.Width));
        Assert.Equal(128 / 255d, layers[1].LocalOpacity, 6);
    }

    [Fact]
    public void DamagedPsdIsRefused()
    {
        var bytes = Psd();
        Assert.Throws<InvalidDataException>(() => PsdReader.Read(new MemoryStream(bytes[..^5])));
    }
}
