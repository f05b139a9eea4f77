/*
 * Bounded big-endian reading for Photoshop data. Each PsdBinary is a window over a shared stream
 * with its own position and end. It seeks before every read, so nested sections can share one
 * stream. A read past its end, or past the end of a short stream, fails with the same damaged-file
 * exception.
 */
using System.Buffers.Binary;
using System.IO;

namespace Compositor.Windows;

readonly record struct PsdBounds(int Left, int Top, int Right, int Bottom)
{
  public int Width=>Right-Left; public int Height=>Bottom-Top; public long Pixels=>(long)Width*Height;
  public PsdBounds Intersect(int width,int height)
  {
   // Clamps to the canvas without letting the far edge pass the near one. Bounds (-10,5,50,300) on
   // a 40×100 canvas become (0,5,40,100), and bounds fully outside the canvas give zero width.
   var x=Math.Clamp(Left,0,width); var y=Math.Clamp(Top,0,height); return new(x,y,Math.Max(x,Math.Min(Right,width)),Math.Max(y,Math.Min(Bottom,height)));
  }
}
sealed class PsdBinary
{
  private readonly Stream S; private long P; private long E;
  public PsdBinary(Stream stream,long position,long end){S=stream;P=position;E=end;}
  public long Remaining=>E-P; public static InvalidDataException Damaged()=>new("Photoshop 文件损坏或不完整。");
  private void Need(long length){ if(length<0||length>Remaining)throw Damaged(); }
  public void Skip(long length){Need(length);P+=length;}
  /// <summary>
  /// The parent skips the whole section at once, so it resumes after the section however much the
  /// child reads.
  /// </summary>
  public PsdBinary Section(long length){Need(length);var child=new PsdBinary(S,P,P+length);P+=length;return child;}
  public void Read(Span<byte> bytes){Need(bytes.Length);S.Position=P;try{S.ReadExactly(bytes);}catch(EndOfStreamException){throw Damaged();}P+=bytes.Length;}
  public byte[] Bytes(int count){ if(count<0)throw Damaged(); Need(count);var b=new byte[count];Read(b);return b;}
  public string String(int count)=>System.Text.Encoding.ASCII.GetString(Bytes(count)); public byte U8(){Span<byte>b=stackalloc byte[1];Read(b);return b[0];}
  public ushort U16(){Span<byte>b=stackalloc byte[2];Read(b);return BinaryPrimitives.ReadUInt16BigEndian(b);} public short I16()=>unchecked((short)U16());
  public uint U32(){Span<byte>b=stackalloc byte[4];Read(b);return BinaryPrimitives.ReadUInt32BigEndian(b);} public int I32()=>unchecked((int)U32());
  public long Length64(){Span<byte>b=stackalloc byte[8];Read(b);var value=BinaryPrimitives.ReadUInt64BigEndian(b);if(value>long.MaxValue)throw Damaged();return (long)value;}
}
