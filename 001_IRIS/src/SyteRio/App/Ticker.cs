using System.Collections.Generic;
using System.Windows.Forms;

namespace SyteRio.App {
    // One UI timer that repaints every animated control at about 30 frames a second. It runs
    // only while something is registered.
    public static class Ticker {
        static readonly List<Control> Controls = new List<Control>();
        static Timer _timer;

        public static void Add(Control c) {
            if (!Controls.Contains(c)) Controls.Add(c);
            if (_timer == null) {
                _timer = new Timer { Interval = 33 };
                _timer.Tick += delegate {
                    Controls.RemoveAll(x => x.IsDisposed);
                    foreach (Control x in Controls) x.Invalidate();
                    if (Controls.Count == 0) Stop();
                };
            }
            _timer.Start();
        }

        public static void Remove(Control c) {
            Controls.Remove(c);
            if (Controls.Count == 0) Stop();
        }

        static void Stop() { if (_timer != null) _timer.Stop(); }
    }
}
