using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using SyteRio.App;

namespace SyteRio
{
    /// <summary>
    /// The shell extension behind the product's CLSID, which Setup registers for each file type
    /// as both preview handler and thumbnail provider. The host hands in the file (a stream, or
    /// a path), then asks for a thumbnail of a given size or for a preview inside a window of
    /// its own. What is shown comes from Peek; for a project, the frame the agent stored comes
    /// first. Outside the trial and without a licence, neither is given.
    /// </summary>
    [ComVisible(true)]
    [Guid("AB8902B4-09CA-4BB6-B78D-A8F59079A8D5")]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class PreviewHandler : IInitializeWithStream, IInitializeWithFile, IThumbnailProvider,
        IPreviewHandler, IPreviewHandlerVisuals, IObjectWithSite, IOleWindow
    {
        private const int S_OK = 0, S_FALSE = 1;
        private const int E_NOTIMPL = unchecked((int)0x80004001), E_FAIL = unchecked((int)0x80004005);
        private const int AlreadyInitialized = unchecked((int)0x800704DF);   // HRESULT of ERROR_ALREADY_INITIALIZED
        /// <summary>Largest edge of the preview pane's picture, the size of the stored frames.</summary>
        private const int PreviewSize = 1600;
        private static readonly string[] Projects = { ".aep", ".aet", ".prproj" };

        private Stream _stream;
        private string _name, _path;
        private object _site;
        private IntPtr _parent;
        private Rectangle _bounds;
        private PreviewView _view;
        private Color? _back, _fore;
        private Font _font;

        [DllImport("user32.dll")]
        private static extern IntPtr SetParent(IntPtr child, IntPtr parent);

        // ---------- The file ----------

        public int Initialize(IStream pstream, uint grfMode)
        {
            if (_stream != null) return AlreadyInitialized;
            try
            {
                var s = new ComStream(pstream);
                _name = s.Name;
                // A host that names the stream by its full path also gives the stored frame's key.
                if (_name != null && Path.IsPathRooted(_name)) { _path = _name; _name = Path.GetFileName(_path); }
                _stream = s;
                return S_OK;
            }
            catch (Exception ex) { Log.Error("Initialize stream", ex); return E_FAIL; }
        }

        public int Initialize(string pszFilePath, uint grfMode)
        {
            if (_stream != null) return AlreadyInitialized;
            try
            {
                _stream = new FileStream(pszFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                _path = pszFilePath;
                _name = Path.GetFileName(pszFilePath);
                return S_OK;
            }
            catch (Exception ex) { Log.Error("Initialize " + pszFilePath, ex); return E_FAIL; }
        }

        internal static bool Allowed()
        {
            License.Status s = License.Current();
            return s.Licensed || s.TrialDaysLeft > 0;
        }

        /// <summary>What the reader finds in the file; null when it can't be read.</summary>
        private PeekResult Load(int max, bool preview)
        {
            if (_stream == null) return null;
            return Peek.Load(new PeekContext { Stream = _stream, Name = _name, FullPath = _path, MaxSize = max, ForPreview = preview });
        }

        /// <summary>The frame the agent stored for this version of a project, or null.</summary>
        private Bitmap StoredFrame(int max)
        {
            if (_path == null || Array.IndexOf(Projects, Path.GetExtension(_path).ToLowerInvariant()) < 0) return null;
            string f = FrameStore.ImagePath(FrameStore.KeyForFile(_path));
            if (f == null) return null;
            using (Bitmap b = Img.FromBytes(File.ReadAllBytes(f)))
                return b == null ? null : Img.Fit(b, max);
        }

        // ---------- IThumbnailProvider ----------

        public int GetThumbnail(uint cx, out IntPtr phbmp, out WTS_ALPHATYPE pdwAlpha)
        {
            phbmp = IntPtr.Zero;
            pdwAlpha = WTS_ALPHATYPE.WTSAT_UNKNOWN;
            try
            {
                if (!Allowed()) return E_FAIL;
                Bitmap picture = StoredFrame((int)cx);
                if (picture == null)
                    using (PeekResult r = Load((int)cx, false))
                        if (r != null) { picture = r.Image; r.Image = null; }
                if (picture == null) return E_FAIL;
                using (picture)
                using (Bitmap b = Img.Fit(picture, (int)cx))
                {
                    pdwAlpha = Img.HasAlpha(b) ? WTS_ALPHATYPE.WTSAT_ARGB : WTS_ALPHATYPE.WTSAT_RGB;
                    phbmp = b.GetHbitmap(Color.FromArgb(0));
                }
                return S_OK;
            }
            catch (Exception ex) { Log.Error("thumbnail " + _name, ex); return E_FAIL; }
        }

        // ---------- IPreviewHandler ----------

        public int SetWindow(IntPtr hwnd, ref RECT prc)
        {
            _parent = hwnd;
            _bounds = Rectangle.FromLTRB(prc.left, prc.top, prc.right, prc.bottom);
            if (_view != null) Attach();
            return S_OK;
        }

        public int SetRect(ref RECT prc)
        {
            _bounds = Rectangle.FromLTRB(prc.left, prc.top, prc.right, prc.bottom);
            if (_view != null) _view.Bounds = _bounds;
            return S_OK;
        }

        public int DoPreview()
        {
            try
            {
                if (_view == null) _view = new PreviewView();
                if (_back != null) _view.BackColor = _back.Value;
                if (_fore != null) _view.ForeColor = _fore.Value;
                if (_font != null) _view.Font = _font;
                PeekResult r;
                if (!Allowed()) r = new PeekResult { Title = _name, Warning = "The Iris trial has ended. Previews come back with a licence key." };
                else
                {
                    r = Load(PreviewSize, true) ?? new PeekResult { Title = _name, Warning = "This file could not be read." };
                    Bitmap frame = StoredFrame(PreviewSize);
                    if (frame != null) { if (r.Image != null) r.Image.Dispose(); r.Image = frame; r.ImageSource = "Frame stored by Iris"; }
                }
                _view.Result = r;
                Attach();
                return S_OK;
            }
            catch (Exception ex) { Log.Error("preview " + _name, ex); return E_FAIL; }
        }

        /// <summary>
        /// A window of this process (a managed host) takes the view as a child control; any other
        /// (the preview host on Windows) gets it through SetParent.
        /// </summary>
        private void Attach()
        {
            Control host = Control.FromHandle(_parent);
            if (host != null) { if (_view.Parent != host) host.Controls.Add(_view); }
            else SetParent(_view.Handle, _parent);
            _view.Bounds = _bounds;
            _view.Visible = true;
        }

        public int Unload()
        {
            if (_view != null) { _view.Dispose(); _view = null; }
            if (_stream != null) { _stream.Dispose(); _stream = null; }
            return S_OK;
        }

        public int SetFocus()
        {
            if (_view != null) _view.Focus();
            return S_OK;
        }

        public int QueryFocus(out IntPtr phwnd)
        {
            phwnd = _view != null && _view.Focused ? _view.Handle : IntPtr.Zero;
            return phwnd == IntPtr.Zero ? S_FALSE : S_OK;
        }

        /// <summary>Keys the view doesn't use go to the host's frame (IPreviewHandlerFrame from the site).</summary>
        public int TranslateAccelerator(ref MSG pmsg)
        {
            var frame = _site as IPreviewHandlerFrame;
            return frame == null ? S_FALSE : frame.TranslateAccelerator(ref pmsg);
        }

        // ---------- IPreviewHandlerVisuals ----------

        public int SetBackgroundColor(int color)
        {
            _back = ColorTranslator.FromWin32(color);
            if (_view != null) _view.BackColor = _back.Value;
            return S_OK;
        }

        public int SetFont(ref LOGFONTW plf)
        {
            _font = new Font(plf.lfFaceName, Math.Max(1, Math.Abs(plf.lfHeight)), plf.lfWeight >= 700 ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel);
            if (_view != null) _view.Font = _font;
            return S_OK;
        }

        public int SetTextColor(int color)
        {
            _fore = ColorTranslator.FromWin32(color);
            if (_view != null) _view.ForeColor = _fore.Value;
            return S_OK;
        }

        // ---------- IObjectWithSite, IOleWindow ----------

        public int SetSite(object pUnkSite)
        {
            _site = pUnkSite;
            return S_OK;
        }

        public int GetSite(ref Guid riid, out object ppvSite)
        {
            ppvSite = _site;
            return _site == null ? E_FAIL : S_OK;
        }

        public int GetWindow(out IntPtr phwnd)
        {
            phwnd = _parent;
            return S_OK;
        }

        public int ContextSensitiveHelp(bool fEnterMode) { return E_NOTIMPL; }
    }
}
