using System.Drawing;
using System.Windows.Forms;

namespace SyteRio.App {
    // A yes/no question in the app's own window style. True when the user pressed the ok button.
    public static class Ask {
        public static bool Show(IWin32Window owner, string title, string body, string ok) {
            using (var f = new AskForm(title, body, ok)) {
                // Asked with no window open (uninstall): the middle of the screen.
                if (owner == null) f.StartPosition = FormStartPosition.CenterScreen;
                return f.ShowDialog(owner) == DialogResult.OK;
            }
        }

        sealed class AskForm : GlassForm {
            public AskForm(string title, string body, string ok) : base(title, 540, 250) {
                Text = "Iris";
                StartPosition = FormStartPosition.CenterParent;
                ShowInTaskbar = false;
                Put(Txt.Line(body, Theme.Body, Theme.Text, 484, 70), 28, 112);
                var cancel = new GlowButton("Cancel", 140, 44) { Primary = false };
                var yes = new GlowButton(ok, 200, 44);
                Controls.Add(cancel); Controls.Add(yes);
                cancel.PlaceAt(28, 186); yes.PlaceAt(540 - 28 - 200, 186);
                cancel.Click += delegate { DialogResult = DialogResult.Cancel; };
                yes.Click += delegate { DialogResult = DialogResult.OK; };
            }
        }
    }
}
