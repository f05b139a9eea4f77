using System;
using System.IO;

namespace SyteRio
{
    /// <summary>
    /// Hands a file to the reader for its kind: by extension, and by content for the ZIP-based
    /// packages. A reader that fails is logged and gives null, which callers take as "unreadable".
    /// </summary>
    public static class Peek
    {
        public static PeekResult Load(PeekContext ctx)
        {
            string ext = Path.GetExtension(ctx.Name ?? ctx.FullPath ?? "").ToLowerInvariant();
            try
            {
                switch (ext)
                {
                    case ".prproj": return Premiere.Load(ctx);
                    case ".psd": case ".psb": return Psd.Load(ctx);
                    case ".aep": case ".aet": return Aep.Load(ctx);
                    case ".indd": case ".indt": return Xmp.LoadInDesign(ctx);
                }
                return IsZip(ctx.Stream) ? ZipFormats.Load(ctx) : Xmp.LoadGeneric(ctx);
            }
            catch (Exception ex)
            {
                Log.Error("Peek " + ctx.Name, ex);
                return null;
            }
        }

        private static bool IsZip(Stream s)
        {
            s.Position = 0;
            byte[] b = new byte[4];
            bool zip = Io.ReadFull(s, b, 0, 4) == 4 && b[0] == 'P' && b[1] == 'K' && b[2] == 3 && b[3] == 4;
            s.Position = 0;
            return zip;
        }
    }
}
