// Stands in for Explorer, the host of Iris's shell extension (the class registered under its
// CLSID), which is not rebuilt. It does Explorer's part with one file: opens it as an IStream,
// creates the class that carries the CLSID, hands the stream in (IInitializeWithStream), asks for
// a thumbnail of the given size (IThumbnailProvider), then shows the preview in a window of its
// own (IPreviewHandler), and saves both beside the file: <file>.thumb.png and <file>.preview.png.
// Usage (a display is needed for the preview window; xvfb-run -a gives one):
//   xvfb-run -a mono stubs/ShellHost/bin/Debug/net48/ShellHost.exe <file> [size, default 256]
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SyteRio;
using IStream = System.Runtime.InteropServices.ComTypes.IStream;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace ShellHost {
    static class Program {
        static readonly Guid Clsid = new Guid("AB8902B4-09CA-4BB6-B78D-A8F59079A8D5");

        [STAThread]
        static int Main(string[] args) {
            if (args.Length == 0) { Console.Error.WriteLine("usage: ShellHost <file> [size]"); return 2; }
            string file = Path.GetFullPath(args[0]);
            uint size = args.Length > 1 ? uint.Parse(args[1]) : 256;

            // Thumbnail: one instance, one size; the bitmap handle is the host's to free. A call that
            // fails is reported and the preview is still asked for, as Explorer does.
            int failed = 0;
            object thumb = Create();
            IntPtr hbmp; WTS_ALPHATYPE alpha;
            if (Check(((IInitializeWithStream)thumb).Initialize(new FileIStream(file), 0), "Initialize")
                && Check(((IThumbnailProvider)thumb).GetThumbnail(size, out hbmp, out alpha), "GetThumbnail")) {
                using (Bitmap b = Image.FromHbitmap(hbmp)) {
                    b.Save(file + ".thumb.png", ImageFormat.Png);
                    Console.WriteLine("thumbnail " + b.Width + "x" + b.Height + " " + alpha + " -> " + file + ".thumb.png");
                }
                Native.DeleteObject(hbmp);
            } else failed++;

            // Preview: the handler draws into a window of the host, sized by the host.
            object preview = Create();
            var handler = (IPreviewHandler)preview;
            using (var pane = new Form { ClientSize = new Size(480, 640), Text = Path.GetFileName(file) }) {
                var rect = new RECT { right = 480, bottom = 640 };
                if (Check(((IInitializeWithStream)preview).Initialize(new FileIStream(file), 0), "Initialize")
                    && Check(handler.SetWindow(pane.Handle, ref rect), "SetWindow") && Check(handler.DoPreview(), "DoPreview")) {
                    pane.Show();
                    for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
                    using (var shot = new Bitmap(480, 640)) {
                        using (Graphics g = Graphics.FromImage(shot)) g.CopyFromScreen(pane.PointToScreen(Point.Empty), Point.Empty, shot.Size);
                        shot.Save(file + ".preview.png", ImageFormat.Png);
                    }
                    Check(handler.Unload(), "Unload");
                    Console.WriteLine("preview -> " + file + ".preview.png");
                } else failed++;
            }
            return failed == 0 ? 0 : 1;
        }

        // What COM does with the CLSID: creates the class registered for it (in Iris.exe).
        static object Create() {
            return Activator.CreateInstance(typeof(IThumbnailProvider).Assembly.GetTypes().First(t => t.IsClass && t.GUID == Clsid));
        }

        static bool Check(int hr, string call) {
            if (hr != 0) Console.Error.WriteLine(call + " returned 0x" + hr.ToString("X8"));
            return hr == 0;
        }
    }

    // The stream the host hands over: the file, read-only and seekable, named by its path.
    sealed class FileIStream : IStream {
        readonly FileStream _f;
        public FileIStream(string path) { _f = File.OpenRead(path); }

        public void Read(byte[] pv, int cb, IntPtr pcbRead) {
            int n = _f.Read(pv, 0, cb);
            if (pcbRead != IntPtr.Zero) Marshal.WriteInt32(pcbRead, n);
        }
        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition) {
            long p = _f.Seek(dlibMove, (SeekOrigin)dwOrigin);
            if (plibNewPosition != IntPtr.Zero) Marshal.WriteInt64(plibNewPosition, p);
        }
        public void Stat(out STATSTG pstatstg, int grfStatFlag) {
            // STGTY_STREAM; STATFLAG_NONAME (1) leaves the name out.
            pstatstg = new STATSTG { type = 2, cbSize = _f.Length, pwcsName = (grfStatFlag & 1) == 0 ? _f.Name : null };
        }
        public void Write(byte[] pv, int cb, IntPtr pcbWritten) { throw new NotSupportedException(); }
        public void SetSize(long libNewSize) { throw new NotSupportedException(); }
        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) { throw new NotSupportedException(); }
        public void Commit(int grfCommitFlags) { }
        public void Revert() { throw new NotSupportedException(); }
        public void LockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
        public void UnlockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
        public void Clone(out IStream ppstm) { throw new NotSupportedException(); }
    }
}
