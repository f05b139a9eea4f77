using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;

namespace SyteRio.App {
    static class Txt {
        public static Label Line(string t, Font f, Color c, int w, int h) {
            // UseMnemonic = false so an '&' in the text shows as written.
            return new Label { Text = t, Font = f, ForeColor = c, BackColor = Color.Transparent,
                AutoSize = false, Size = new Size(w, h), UseMnemonic = false };
        }
    }

    // The licence-key field. It tidies the key as you leave the field, says plainly
    // whether the key is good, and shows this PC's code.
    static class KeyField {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr SendMessage(IntPtr h, int msg, IntPtr w, string l);

        public static TextBox Make(int w) {
            var t = new TextBox { Width = w, MaxLength = 64, Font = new Font("Consolas", 12),
                BackColor = Color.FromArgb(24, 26, 36), ForeColor = Theme.Text,
                BorderStyle = BorderStyle.FixedSingle };
            // This runs on every handle creation, so the hint survives a recreated handle. wParam
            // 1 keeps it showing while the box has focus.
            t.HandleCreated += (s, e) =>   // empty-box hint (Win 7+; ignored on XP)
                SendMessage(t.Handle, 0x1501, (IntPtr)1, "XXXX-XXXX-XXXX-XXXX");
            t.Leave += (s, e) => {
                string tidy = OfflineKey.Tidy(t.Text);
                // Text is rewritten only when tidying produced something different. That raises
                // TextChanged and reruns the verdict. The caret goes to the end.
                if (tidy.Length > 0 && tidy != t.Text) { t.Text = tidy; t.SelectionStart = tidy.Length; }
            };
            return t;
        }

        // Grading is fast and local: which licence type the key proves, or why it fails.
        public static string Verdict(string text, out bool ok) {
            ok = false;
            if (!OfflineKey.LooksLikeKey(text)) return "";   // not typed yet — no red meanwhile
            OfflineKey.Info info; string whyNot;
            if (!OfflineKey.TryVerifyAny(text, out info, out whyNot)) return whyNot;
            ok = true;
            return "✓  " + info.TypeName + " licence - " + info.Scope;
        }

        public static Panel PcLine(int w) {
            var p = new Panel { BackColor = Color.Transparent, Size = new Size(w, 24) };
            var lbl = new Label { Text = "This PC's code", Font = Theme.Small,
                ForeColor = Theme.Dim, BackColor = Color.Transparent, AutoSize = true,
                Location = new Point(0, 4) };
            var code = new Label { Text = PcId.Code, Font = new Font("Consolas", 11, FontStyle.Bold),
                ForeColor = Theme.Text, BackColor = Color.Transparent, AutoSize = true };
            var copy = new LinkLabel { Text = "Copy", Font = Theme.Small, LinkColor = Theme.Accent2,
                ActiveLinkColor = Theme.Accent, BackColor = Color.Transparent, AutoSize = true };
            p.Controls.Add(lbl); p.Controls.Add(code); p.Controls.Add(copy);
            // Positions come from PreferredWidth, so the row follows the text widths.
            code.Location = new Point(lbl.PreferredWidth + 8, 1);
            copy.Location = new Point(code.Left + code.PreferredWidth + 10, 4);
            copy.Click += (s, e) => {
                // Clipboard.SetText can throw while another process holds the clipboard. The link
                // then just keeps saying "Copy".
                try { Clipboard.SetText(PcId.Code); copy.Text = "Copied"; } catch { }
            };
            return p;
        }
    }

    public class InstallForm : GlassForm {
        // --- Page 1: welcome -------------------------------------------------------
        const int X = 28, W = 500;

        readonly SwitchRow _capture, _prefs;          // options section (collapsed by default)
        readonly GlowButton _install;                 // page 1 main action
        readonly GlowButton _scan;                    // page 2
        readonly Label _status, _print, _keyMsg;
        readonly LinkLabel _options, _settings;       // options toggle; settings after install
        readonly ChoiceCard _trial, _keyCard;         // how to run (chosen once, kept after)
        readonly TextBox _key;
        readonly Panel _pcLine;
        readonly bool _choose;                        // not licensed at open: offer trial/key
        readonly string _existing;                    // version already installed, if any
        bool _done, _optionsOpen, _needPrefs;         // _done = install finished
        System.Windows.Forms.Timer _follow;           // reads the agent's progress after "Load all my projects"

        public InstallForm() : base("See inside Adobe files, right in Explorer", 560, 440) {
            Text = "Iris Setup";

            // One-line statement of what it is. What it shows for goes on its own
            // line below, so the two never touch.
            Put(Txt.Line("Windows will show the picture inside your Adobe files,\nplus a full preview panel.",
                Theme.H2, Theme.Text, W, 58), X, 116);
            Put(Txt.Line("Photoshop   ·   Illustrator   ·   InDesign   ·   After Effects\nPremiere Pro   ·   Motion templates   ·   XD   ·   Colour swatches",
                Theme.Small, Theme.Dim, W, 38), X, 172);

            // null means a fresh install. Choose turns "1.0.0" into Repair and anything else into
            // Update.
            _existing = Setup.IsInstalled() ? Setup.InstalledVersion() : null;
            License.Status lic = License.Current();
            _choose = !lic.Licensed;
            bool days = lic.TrialDaysLeft > 0;
            // Fourteen or more days left shows the full-trial text. Fewer shows the count, e.g. 1
            // gives "1 day left of your trial."
            string trialBody = !days ? "Your trial has been used." :
                lic.TrialDaysLeft >= 14 ? 14 + " days, everything included.\n" + "No card, no sign-up." :
                lic.TrialDaysLeft + (lic.TrialDaysLeft == 1 ? " day" : " days") + " left of your trial.";
            _trial = new ChoiceCard("Free trial", trialBody, 240, 82);
            _keyCard = new ChoiceCard("I have a licence key",
                "Individual, Studio or Lifetime.\nPaste it on the next line.", 240, 82);
            Controls.Add(_trial); Controls.Add(_keyCard);
            _trial.Enabled = days;          // trial already used: nothing to pick on that side
            _trial.Click += (s, e) => Choose(false);
            _keyCard.Click += (s, e) => Choose(true);
            // Vertical positions of 0 are placeholders, because Place sets every Top.
            _key = Put(KeyField.Make(250), X, 0);
            _pcLine = Put(KeyField.PcLine(236), 292, 0);   // same line as the key box
            _keyMsg = Put(Txt.Line("", Theme.Small, Theme.Dim, W, 20), X, 0);
            _key.TextChanged += (s, e) => {
                bool ok; _keyMsg.Text = KeyField.Verdict(_key.Text, out ok);
                _keyMsg.ForeColor = ok ? Theme.Good : Theme.Bad;
            };

            _install = new GlowButton("Install", 240, 54);
            Controls.Add(_install);
            // The same button installs, then becomes Close once _done is set.
            _install.Click += (s, e) => { if (_done) Close(); else DoInstall(); };

            _status = Put(Txt.Line("", Theme.Body, Theme.Dim, W, 44), X, 0);
            _print = Put(Txt.Line("For your Windows account only - no admin rights.\nRemove it any time from Settings > Apps.",
                Theme.Small, Theme.Dim, W, 42), X, 0);

            // Page 2 (after install): point me at the projects I already have.
            _scan = new GlowButton("Load all my projects…", 240, 46);
            Controls.Add(_scan);
            _scan.Primary = false;
            _scan.Visible = false;
            _scan.Click += (s, e) => { ScanFolder(this); FollowBackfill(); };
            _settings = Put(new LinkLabel { Text = "Settings", Font = Theme.Small,
                LinkColor = Theme.Accent2, BackColor = Color.Transparent, AutoSize = true,
                Visible = false }, X, 0);
            _settings.Click += (s, e) => { Process.Start(Setup.ExePath); Close(); };

            // Options is a collapsed section, so the first thing the page shows is
            // the buttons, not two switches.
            _options = Put(new LinkLabel { Text = "Options", Font = Theme.Small,
                LinkColor = Theme.Accent2, ActiveLinkColor = Theme.Accent,
                BackColor = Color.Transparent, AutoSize = true }, X, 0);
            _capture = Put(new SwitchRow("Follow my After Effects work",
                "One frame every time you save", true, W), X, 0);
            _prefs = Put(new SwitchRow("Let After Effects scripts save files",
                "Needed for that capture", true, W), X, 0);
            _capture.Visible = _prefs.Visible = false;
            _options.Click += (s, e) => {
                _optionsOpen = !_optionsOpen;
                // Worked out only when opening. A version whose ScriptFiles is anything but true,
                // unknown included, needs the second switch.
                _needPrefs = _optionsOpen &&
                    AePrefs.Versions().Any(v => v.ScriptFiles != true);
                _options.Text = _optionsOpen ? "Hide options" : "Options";
                Place();
            };

            // Start on the key card when the trial is used up.
            Choose(!days);
        }

        void Choose(bool key) {
            _trial.Selected = !key;
            _keyCard.Selected = key;
            string doing = _existing == null ? "Install" :
                _existing == "1.0.0" ? "Repair" : "Update";
            // Licensed: plain Install, Repair or Update. Unlicensed with a key on a fresh install:
            // "Activate and install". Trial picked: "Start free trial" or the plain verb.
            _install.Text = !_choose ? doing : key
                ? (_existing == null ? "Activate and install" : "Activate and " + doing.ToLowerInvariant())
                : (_existing == null ? "Start free trial" : doing);
            Place();
            if (key && _key.Visible) _key.Focus();
        }

        // Page 1 lays out top-down and the form tracks the content, so nothing is
        // ever clipped and no button ever draws on top of another.
        void Place() {
            // Starts below the subtitle block, which ends at 172 + 38 = 210.
            int y = 222;
            bool choice = _choose && !_done;
            _trial.Visible = _keyCard.Visible = choice;
            if (choice) {
                _trial.PlaceAt(X, y); _keyCard.PlaceAt(288, y);
                y += 98;
            }
            bool keying = choice && _keyCard.Selected;
            _key.Visible = _keyMsg.Visible = _pcLine.Visible = keying;
            if (keying) {
                _key.Location = new Point(X, y);
                _pcLine.Top = y + 2;
                _keyMsg.Top = y + _key.Height + 6;
                y += _key.Height + 34;
            }
            _install.PlaceAt(X, y); y += 64;
            // An empty status takes no space.
            _status.Top = y; _status.Visible = _status.Text.Length > 0; if (_status.Visible) y += _status.Height + 4;
            _print.Top = y; y += 46;

            _options.Visible = !_done;
            bool shown = _optionsOpen && !_done;
            _capture.Visible = shown;
            _prefs.Visible = shown && _needPrefs;
            if (_done) {
                // The installed state has no switches (they were set before install).
                _scan.PlaceAt(X, y); y += 58;
                _settings.Top = y; y += 26;
            } else {
                _options.Top = y; y += 26;
                if (shown) { _capture.Top = y; y += _capture.Height + 2; }
                if (shown && _needPrefs) { _prefs.Top = y; y += _prefs.Height + 2; }
            }

            int h = y + 18;
            // The 2 px tolerance avoids resizing over rounding differences.
            if (Math.Abs(Height - h) > 2) Resize2(h);
        }

        // Picks a folder and asks for previews of every project inside it.
        public static void ScanFolder(IWin32Window owner) {
            using (var dlg = new FolderBrowserDialog { Description = "Pick the folder your projects live in. " +
                    "Every After Effects and Premiere project inside gets a preview." }) {
                if (dlg.ShowDialog(owner) != DialogResult.OK) return;
                Backfill.RequestFolder(dlg.SelectedPath);
                if (!FrameStore.AgentAlive()) Setup.StartAgent();
            }
        }

        // Once a folder is handed to the agent, its progress (Backfill.Status) takes the place of
        // the page-2 text, read every second while the page is open.
        void FollowBackfill() {
            if (_follow != null) return;
            _follow = new System.Windows.Forms.Timer { Interval = 1000 };
            _follow.Tick += delegate {
                Backfill.Progress p = Backfill.Status();
                if (p == null || !p.Busy && p.Done + p.Failed == 0) return;   // nothing to report (the picker was cancelled)
                _print.Text = p.Busy
                    ? "Building previews… " + (p.Done + p.Failed) + " of " + p.Total +
                      (string.IsNullOrEmpty(p.Current) ? "" : "\n" + System.IO.Path.GetFileName(p.Current) + "  ·  " + Io.Pretty(p.Size))
                    : p.Done + (p.Done == 1 ? " preview" : " previews") + " built" +
                      (p.Failed > 0 ? "  ·  " + p.Failed + " without a picture" : "");
            };
            FormClosed += delegate { _follow.Dispose(); };
            _follow.Start();
        }

        void DoInstall() {
            // Check the key before installing, so a bad key keeps the user on this page.
            bool keyGiven = _choose && _keyCard.Selected;
            if (keyGiven) {
                OfflineKey.Info probe; string keyWhy;
                if (!OfflineKey.TryVerifyAny(_key.Text, out probe, out keyWhy)) {
                    _keyMsg.ForeColor = Theme.Bad;
                    _keyMsg.Text = string.IsNullOrEmpty(_key.Text.Trim())
                        ? "Paste the key from your purchase email first." : keyWhy;
                    _key.Focus();
                    return;   // stay on the page rather than trap the user on a dead end
                }
            }
            // The wait loop below keeps handling clicks, so disabling these is what stops a second
            // install starting meanwhile.
            _install.Enabled = false;
            _trial.Enabled = _keyCard.Enabled = false;
            var o = new Setup.Options { AeCapture = _capture.On,
                AllowAeScriptFiles = _capture.On && _prefs.On };
            _optionsOpen = false;   // the result shows instead of the switches
            _status.ForeColor = Theme.Dim;
            _status.Text = "Installing…";
            Place();
            // Paints "Installing…" before the work starts.
            Application.DoEvents();

            // Installing can take a few seconds; don't freeze.
            Exception err = null;
            // err is written by the worker and read only after it has ended.
            var t = new Thread(() => { try { Setup.Install(o); }
                                       catch (Exception e) { err = e; Log.Error("Install", e); } });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            // Pumps messages every 30 ms so the window keeps repainting while Setup.Install runs.
            while (t.IsAlive) { Application.DoEvents(); Thread.Sleep(30); }

            if (err != null) {
                _status.ForeColor = Theme.Bad;
                _status.Text = "Install failed: " + err.Message;
                _install.Enabled = true;
                // Trial days are read afresh, so the trial card only comes back if days remain.
                _trial.Enabled = License.Current().TrialDaysLeft > 0;
                _keyCard.Enabled = true;
                Place();
                return;
            }
            string tail = "";
            if (keyGiven) {
                string keyMsg;
                // Activation runs after the install succeeded. A failed activation still leaves
                // the install in place and says so.
                bool ok = LicenseClient.Activate(_key.Text, out keyMsg);
                tail = ok ? "\n" + keyMsg : "\nInstalled, but the key did not activate: " + keyMsg;
            } else if (_choose) {
                int d = License.Current().TrialDaysLeft;
                tail = "\nYour free trial runs for " + d + (d == 1 ? " day." : " days.");
            }
            _status.ForeColor = Theme.Good;
            _status.Font = Theme.BodyBold;
            // Ask for a restart only when After Effects is running and some version
            // still doesn't let scripts write files.
            bool stale = o.AeCapture && AePrefs.AeRunning() &&
                         AePrefs.Versions().Any(v => v.ScriptFiles != true);
            string ae = stale ? "\nRestart After Effects once so it can save preview frames." : "";
            _status.Text = "All set. Open any folder with Adobe files." + tail + ae;
            // 22 px per line plus 6: with both extra lines there are 3 lines, giving 72.
            _status.Height = 22 * (1 + _status.Text.Split('\n').Length - 1) + 6;   // label AutoSize is off
            _install.Text = "Close";
            _install.Enabled = true;
            // _done must be set before Place so the choice cards and options disappear and the
            // page-2 controls are laid out.
            _done = true;
            _print.Text = "Older projects fill in by themselves - or point me\nstraight at the folder they live in:";
            _scan.Visible = true;
            _settings.Visible = true;
            Place();
        }
    }
}
