using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace SyteRio.App {
    // The start. With no argument: setup (InstallForm, which offers Repair or Update once
    // installed, so the installed exe that the Settings link starts opens it too).
    //   --agent             the background agent that builds the preview frames (Setup starts it)
    //   --cleanup [folder]  CleanupForm on that folder
    //   --uninstall         the Settings > Apps entry's Uninstall
    static class Program {
        [STAThread]
        static void Main(string[] args) {
            string mode = args.Length > 0 ? args[0].ToLowerInvariant() : "";
            if (mode == "--agent") { Agent(); return; }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.ThreadException += (s, e) => Log.Error("ui", e.Exception);
            if (mode == "--cleanup") Application.Run(new CleanupForm(args.Length > 1 ? args[1] : null));
            else if (mode == "--uninstall") Uninstall();
            else Application.Run(new InstallForm());
        }

        // One agent at a time, behind the licence or trial check the preview handler uses. It runs
        // until it is no longer the recorded agent (uninstall or a newer agent took over) or the
        // check fails, resuming the remembered folders once, then ticking Backfill.
        static void Agent() {
            int me = Process.GetCurrentProcess().Id;
            if (!PreviewHandler.Allowed() || FrameStore.AgentAlive() && FrameStore.AgentPid() != me) return;
            FrameStore.AgentStarted(me);
            Log.Info("agent started");
            Backfill.Resume();
            while (FrameStore.AgentPid() == me && PreviewHandler.Allowed()) {
                Backfill.Tick();
                Thread.Sleep(500);
            }
            Log.Info("agent stopped");
        }

        static void Uninstall() {
            string self = Assembly.GetExecutingAssembly().Location;
            // The installed exe can't remove its own folder while it runs, so a copy in the temp
            // folder, with its .config and the native stand-in beside it, does the work.
            if (string.Equals(Path.GetFullPath(self), Path.GetFullPath(Setup.ExePath), StringComparison.OrdinalIgnoreCase)) {
                string tmp = Path.Combine(Path.GetTempPath(), Brand.Slug + "-uninstall.exe");
                File.Copy(self, tmp, true);
                if (File.Exists(self + ".config")) File.Copy(self + ".config", tmp + ".config", true);
                foreach (string so in Directory.GetFiles(Path.GetDirectoryName(self), "lib*.so"))
                    File.Copy(so, Path.Combine(Path.GetTempPath(), Path.GetFileName(so)), true);
                Process.Start(tmp, "--uninstall").Dispose();
                return;
            }
            if (!Ask.Show(null, "Remove Iris from this PC?", "Previews and thumbnails of Adobe files go back to\nWindows' own. Your projects are not touched.", "Remove"))
                return;
            Setup.Uninstall();
        }
    }
}
