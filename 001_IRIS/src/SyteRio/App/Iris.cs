/*
 * Builds a borderless dark window that fades in, and a cleanup screen on top of it that finds
 * empty or half-saved editing projects and sends the ticked ones to the Recycle Bin. GlassForm
 * does the shared work: it sizes and clips the window to rounded corners, paints the header, adds
 * a close button and lets the user drag the window. Subclasses place their controls with Put and
 * CornerButton and override HeaderMark. CleanupForm walks a folder tree on a background thread,
 * tests each project file, and posts each hit to the UI thread with BeginInvoke. Removal goes
 * through the shell, and the result is judged by which files still exist afterwards.
 */
namespace SyteRio.App {
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;

// The window all the lighter screens are built on - backdrop, rounded corners
// with an edge, a close button, drag by the bar at the top.
public class GlassForm : Form {
    /// <summary>
    /// Subtitle drawn under the title on every paint.
    /// </summary>
    readonly string _sub;
    /// <summary>
    /// Fade progress: each 16 ms tick adds 0.12, so opacity reaches 1 on the ninth tick (8 ticks
    /// give 0.96, 9 give 1.08, capped at 1).
    /// </summary>
    float _fade;

    [DllImport("user32.dll")] static extern bool ReleaseCapture();
    [DllImport("user32.dll")] static extern IntPtr SendMessage(IntPtr h, int msg, IntPtr w, IntPtr l);
    [DllImport("dwmapi.dll")]
    static extern int DwmSetWindowAttribute(IntPtr h, int attr, ref int value, int size);

    public GlassForm(string subtitle, int w, int h) {
        _sub = subtitle;
        Text = "Iris";
        FormBorderStyle = FormBorderStyle.None;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(w, h);
        BackColor = Theme.Bg; ForeColor = Theme.Text; Font = Theme.Body;
        Icon = AppIcon.ToIcon(64);
        // Starts invisible; the fade timer started in OnHandleCreated raises this to 1.
        Opacity = 0;
        DoubleBuffered = true;
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        CircleButton x = new CircleButton("close");
        // The close button sits 52 px from the right edge, and CornerButton puts its button 40 px
        // further left, so the two never overlap.
        x.Location = new Point(w - 52, 22);
        x.Click += (s, e) => Close();
        Controls.Add(x); x.BringToFront();
        // Only presses on the form's own surface start a drag; presses on child controls go to
        // those controls.
        MouseDown += Drag;
    }

    // A round button in the corner, just left of the close X.
    protected CircleButton CornerButton(string glyph) {
        CircleButton b = new CircleButton(glyph);
        // Uses the width at call time, so call this after the form has its final width.
        b.Location = new Point(ClientSize.Width - 52 - 40, 22);
        Controls.Add(b); b.BringToFront();
        return b;
    }

    // The mark drawn on the header icon. Screens may override it; the rest
    // get the eye.
    protected virtual Mark HeaderMark { get { return Mark.Eye; } }

    // Put a control and give back the typed value, so a screen can hold onto
    // the pieces it keeps talking to.
    protected T Put<T>(T c, int x, int y) where T : Control { c.Location = new Point(x, y); Controls.Add(c); return c; }

    /// <summary>
    /// Changes only the height, so the rounded Region is rebuilt here; the old region is a fixed
    /// shape and would clip off the new area.
    /// </summary>
    protected void Resize2(int h) {
        Height = h;
        using (GraphicsPath gp = Theme.Round(new RectangleF(0, 0, Width, Height), 16f)) Region = new Region(gp);
        Invalidate();
    }

    void Drag(object s, MouseEventArgs e) {
        if (e.Button != MouseButtons.Left) return;
        // Drops the mouse capture, then hands the press to the window so the system moves it while
        // the button is held.
        ReleaseCapture(); SendMessage(Handle, 0xA1, (IntPtr)2, IntPtr.Zero);
    }

    protected override void OnHandleCreated(EventArgs e) {
        base.OnHandleCreated(e);
        // Failures are swallowed and the return code is ignored, so the window still opens where
        // this attribute or DLL is missing.
        try { int dark = 2; DwmSetWindowAttribute(Handle, 33, ref dark, 4); } catch { }
        // The corner clip is built from the size at handle creation; later size changes keep it
        // only if they go through Resize2.
        using (GraphicsPath gp = Theme.Round(new RectangleF(0, 0, Width, Height), 16f)) Region = new Region(gp);
        System.Windows.Forms.Timer fade = new System.Windows.Forms.Timer { Interval = 16 };
        // The timer lives only in this closure and stops and disposes itself once the fade is
        // done.
        fade.Tick += delegate {
            _fade += 0.12f; Opacity = Math.Min(1, _fade);
            if (_fade >= 1) { fade.Stop(); fade.Dispose(); }
        };
        fade.Start();
    }

    /// <summary>
    /// Paint order matters: fill, halos, header icon, title, subtitle, divider at y 92, then the
    /// border. Screens put their controls below that line.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e) {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
        using (SolidBrush b = new SolidBrush(Theme.Bg)) g.FillRectangle(b, ClientRectangle);
        // Two pools of light to put some depth behind the glass.
        Halo(g, new PointF(60, 30), 320, Color.FromArgb(58, 124, 92, 255));
        // This centre sits below the bottom edge, so only the top part of this pool of light
        // shows.
        Halo(g, new PointF(Width - 40, Height + 40), 360, Color.FromArgb(40, 90, 120, 255));
        using (Bitmap b = AppIcon.Render(44, HeaderMark)) g.DrawImage(b, 28, 26);
        Theme.Text2(g, "Iris", Theme.H1, Theme.Text, 86, 26);
        Theme.Text2(g, _sub, Theme.Small, Theme.Dim, 88, 58);
        using (Pen pen = new Pen(Color.FromArgb(30, 255, 255, 255))) g.DrawLine(pen, 28, 92, Width - 28, 92);
        // Insetting by half a pixel makes the 1 px border fall on whole pixels inside the clip.
        using (GraphicsPath gp = Theme.Round(new RectangleF(0.5f, 0.5f, Width - 1, Height - 1), 16f))
        using (Pen pen = new Pen(Color.FromArgb(38, 255, 255, 255))) g.DrawPath(pen, gp);
    }

    /// <summary>
    /// Fills a circle of radius r with a radial gradient, from col at the centre to the same colour
    /// at zero alpha at the rim.
    /// </summary>
    static void Halo(Graphics g, PointF c, float r, Color col) {
        using (GraphicsPath p = new GraphicsPath()) {
            p.AddEllipse(c.X - r, c.Y - r, r * 2, r * 2);
            using (PathGradientBrush b = new PathGradientBrush(p)) {
                b.CenterColor = col; b.SurroundColors = new[] { Color.FromArgb(0, col) };
                g.FillPath(b, p);
            }
        }
    }
}

// Looks for projects that never got used - no sequences, no comps, no media -
// plus After Effects' unfinished temp saves, and moves the ones the user
// ticks to the Recycle Bin.
public class CleanupForm : GlassForm {
    /// <summary>
    /// One hit: full path, size in bytes, last write time and the reason shown to the user.
    /// </summary>
    public sealed class Item { public string Path; public long Size; public DateTime When; public string Why;
        public string Name { get { return System.IO.Path.GetFileName(Path); } } }

    /// <summary>
    /// Content width. The form is W + 60 wide, which leaves the 30 px left margin used below on
    /// both sides.
    /// </summary>
    const int W = 556;
    readonly Label _intro, _status;
    readonly GlowButton _choose, _remove;
    readonly LinkLabel _all;
    readonly FileList _list;
    readonly Spinner _spin;
    readonly List<Item> _items = new List<Item>();
    protected override Mark HeaderMark { get { return Mark.Clean; } }
    Thread _scan;
    /// <summary>
    /// Volatile so the worker thread sees a stop request set by the UI thread (a new scan or the
    /// form closing).
    /// </summary>
    volatile bool _abort;
    string _folder;

    public CleanupForm() : this(null) { }
    /// <summary>
    /// With no folder given, the last root from Backfill is used; a scan starts on Shown only if
    /// some folder is known.
    /// </summary>
    public CleanupForm(string folder) : base("Tidy up - empty projects go to the Recycle Bin", W + 60, 620) {
        Text = "Iris - Clean up";
        int left = 30;

        _intro = Put(Txt.Line("Projects with no sequences, no comps and no media - usually saved by accident -\nplus After Effects' leftover temp saves.",
            Theme.Small, Theme.Dim, W, 40), left, 112);

        _choose = new GlowButton("Choose a folder…", 220, 46);
        Controls.Add(_choose); _choose.PlaceAt(left, 160);
        _choose.Click += delegate { Pick(); };

        _spin = new Spinner();
        Controls.Add(_spin); _spin.Location = new Point(left + 236, 172); _spin.Visible = false;
        _status = Put(Txt.Line("Nothing scanned yet.", Theme.Body, Theme.Dim, 288, 44), left + 262, 172);

        _list = Put(new FileList(W, 300), left, 216);
        _list.Changed += delegate { UpdateFooter(); };

        _all = Put(new LinkLabel { Text = "Select none", Font = Theme.Small, LinkColor = Theme.Accent2,
            BackColor = Color.Transparent, AutoSize = true }, left, 528);
        // Text acts as state: when it reads "Select all", everything is ticked and it flips to
        // "Select none"; otherwise everything is unticked.
        _all.Click += delegate {
            bool all = _all.Text == "Select all"; _list.SetAll(all);
            _all.Text = all ? "Select none" : "Select all"; UpdateFooter();
        };

        _remove = new GlowButton("Move to Recycle Bin", 240, 48);
        Controls.Add(_remove); _remove.PlaceAt(left + W - 240, 520);
        _remove.Enabled = false;
        _remove.Click += delegate { Remove(); };

        FormClosed += delegate { _abort = true; };
        _folder = folder ?? Backfill.LastRoot();
        Shown += delegate { if (_folder != null) Scan(); };
    }

    void Pick() {
        using (FolderBrowserDialog d = new FolderBrowserDialog { Description = "Look for empty projects in this folder and everything inside it:" }) {
            if (d.ShowDialog(this) != DialogResult.OK) return;
            _folder = d.SelectedPath;
        }
        Scan();
    }

    // The scan runs on its own thread and reports its count as it goes.
    void Scan() {
        // Asks any running scan to stop and waits up to half a second before clearing the flag for
        // the new one.
        _abort = true;
        if (_scan != null && _scan.IsAlive) _scan.Join(500);
        _abort = false;
        _items.Clear(); _list.Clear();
        _remove.Enabled = false;
        _spin.Visible = true; Ticker.Add(_spin);
        _status.ForeColor = Theme.Dim;
        // TrimEnd makes a root like "D:\Work\" show as "Work" rather than an empty name.
        _status.Text = "Looking through " + Path.GetFileName(_folder.TrimEnd('\\')) + "…";
        _choose.Enabled = false;
        // Local copy, so a later Pick changing _folder does not change the root of the scan
        // already running.
        string folder = _folder;
        _scan = new Thread(delegate() {
            int looked = 0; var found = new List<Item>();
            try {
                foreach (string f in Walk(folder)) {
                    if (_abort) return;
                    looked++;
                    // Progress goes to the screen every 40th file, not on each one, to keep the UI
                    // queue small.
                    if (looked % 40 == 0) Post(delegate { _status.Text = looked.ToString("N0") + " looked at   ·   " + found.Count + " empty"; });
                    Item it = Check(f);
                    // Each hit is posted at once, so the list fills while the walk goes on.
                    if (it != null) { found.Add(it); Item copy = it; Post(delegate { Add(copy); }); }
                }
            } catch (Exception ex) { Log.Error("cleanup scan", ex); }
            // An aborted scan returns above and never reaches this finishing post; whatever set
            // the abort handles the UI after that.
            int n = looked;
            Post(delegate {
                _spin.Visible = false; Ticker.Remove(_spin);
                _choose.Enabled = true;
                _list.Empty = found.Count == 0 ? "Nothing empty in here - tidy already." : null;
                _status.Text = found.Count == 0 ? "Looked at " + n.ToString("N0") + " projects - nothing empty. Nice and tidy." : found.Count + " empty of " + n.ToString("N0") + " projects";
                UpdateFooter();
            });
        });
        _scan.IsBackground = true; _scan.Priority = ThreadPriority.BelowNormal; _scan.Name = "Iris cleanup scan";
        _scan.Start();
    }

    /// <summary>
    /// Marshals onto the UI thread only while the form has a live handle; posts after the form
    /// closes are silently dropped.
    /// </summary>
    void Post(Action a) { try { if (IsHandleCreated && !IsDisposed) BeginInvoke(a); } catch { } }
    void Add(Item it) { _items.Add(it); _list.Add(it); UpdateFooter(); }

    // Every project file under the root; folders that can't be read are skipped.
    static IEnumerable<string> Walk(string root) {
        Stack<string> st = new Stack<string>(); st.Push(root);
        while (st.Count > 0) {
            string dir = st.Pop(); string[] dirs = null;
            try { dirs = Directory.GetDirectories(dir); } catch { }
            string[] fs; try { fs = Directory.GetFiles(dir); } catch { fs = null; }
            if (dirs != null) foreach (string d in dirs) st.Push(d);
            if (fs != null) foreach (string f in fs) {
                string ext = Path.GetExtension(f).ToLowerInvariant();
                // Matched case-insensitively by lowering the extension; any other file is skipped
                // without being opened.
                if (ext == ".prproj" || ext == ".aep" || ext == ".aet") yield return f;
            }
        }
    }

    // Small files only; anything unreadable counts as not empty.
    static Item Check(string file) {
        try {
            FileInfo info = new FileInfo(file);
            // 4 * 1024 * 1024 = 4,194,304 bytes; anything larger is never treated as empty.
            if (info.Length > 4 * 1024 * 1024) return null; // a project with real footage in it isn't a fluke
            // Everything that isn't .prproj (so .aep and .aet) goes down the After Effects path.
            bool ae = !file.EndsWith(".prproj", StringComparison.OrdinalIgnoreCase);
            // A temp-save name is enough to flag the file, without opening it.
            if (ae && Aep.IsTempSaveName(info.Name))
                return new Item { Path = file, Size = info.Length, When = info.LastWriteTime, Why = "Unfinished save left by After Effects" };
            // The sharing flags let the file be read even while another program has it open for
            // writing or deleting.
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)) {
                bool empty = ae ? Aep.IsEmptyProject(fs) : Premiere.IsEmptyProject(fs);
                if (!empty) return null;
            }
            return new Item { Path = file, Size = info.Length, When = info.LastWriteTime,
                Why = ae ? "No compositions, no footage" : "No sequences, no media" };
        } catch { return null; }
    }

    /// <summary>
    /// Sums the sizes of the ticked items for the status line, which is only overwritten when there
    /// are hits and no scan is running, so progress text stays during a scan.
    /// </summary>
    void UpdateFooter() {
        long bytes = 0;
        List<Item> ticked = _list.Ticked();
        foreach (Item it in ticked) bytes += it.Size;
        int n = ticked.Count;
        _remove.Enabled = n > 0;
        _remove.Text = n == 0 ? "Move to Recycle Bin" : "Move " + n + " to Recycle Bin";
        if (_list.Count > 0 && !_spin.Visible)
            _status.Text = _list.Count + " empty projects   ·   " + Io.Pretty(bytes) + " ticked";
    }

    void Remove() {
        List<Item> chosen = _list.Ticked();
        if (chosen.Count == 0) return;
        if (!Ask.Show(this,
                "Move " + chosen.Count + " empty project" + (chosen.Count == 1 ? "" : "s") + " to the Recycle Bin?",
                "Nothing is deleted for good - you can put them back from the\nRecycle Bin whenever you like.", "Move " + chosen.Count + " file" + (chosen.Count == 1 ? "" : "s")))
            return;
        // Only the confirmed paths are passed to the shell, and the count returned is how many
        // files actually disappeared.
        int moved = Recycle(chosen.Select(delegate(Item p) { return p.Path; }).ToList());
        Log.Info("cleanup: " + moved + " empty project(s) moved to the Recycle Bin");
        // The list and _items both drop entries whose file no longer exists, so files that failed
        // to move stay listed.
        _list.RemoveGone();
        _items.RemoveAll(delegate(Item it) { return !File.Exists(it.Path); });
        if (_list.Count == 0) _list.Empty = "All tidy - they are in the Recycle Bin now.";
        UpdateFooter();
        _status.ForeColor = Theme.Good;
        _status.Text = moved + " moved to the Recycle Bin" + (moved < chosen.Count ? "  ·  " + (chosen.Count - moved) + " could not be moved" : "");
    }

    // Sends the files to the Recycle Bin through the shell and counts how
    // many are gone afterwards.
    static int Recycle(List<string> paths) {
        int before = paths.Count(File.Exists);
        try {
            SHFILEOPSTRUCT op = new SHFILEOPSTRUCT {
                wFunc = 0x0003, // FO_DELETE
                pFrom = string.Join("\0", paths.ToArray()) + "\0\0",
                fFlags = 0x0004 | 0x0010 | 0x0040 | 0x0400 /* SILENT|NOCONFIRM|ALLOWUNDO|NOERRORUI */
            };
            SHFileOperation(ref op);
        } catch (Exception ex) { Log.Error("recycle", ex); }
        return before - paths.Count(File.Exists);
    }
    /// <summary>
    /// Sequential Unicode layout so the fields line up with the shell's own structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct SHFILEOPSTRUCT { public IntPtr hwnd; public uint wFunc; public string pFrom, pTo;
        public ushort fFlags; public bool fAnyOperationsAborted; public IntPtr hNameMappings; public string lpszProgressTitle; }
    [DllImport("shell32.dll", CharSet = CharSet.Unicode)] static extern int SHFileOperation(ref SHFILEOPSTRUCT op);
}
}
