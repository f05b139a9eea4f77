using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace SyteRio.App {
    // Installs Iris for this Windows account only (no admin rights): the program goes to
    // %LOCALAPPDATA%\Programs\Iris, and everything else is HKCU - the preview and thumbnail
    // handler for each file type, the entry in Settings > Apps (whose Uninstall runs
    // "Iris.exe --uninstall") and the agent started at sign-in. Uninstall takes all of it away
    // again; the trial and licence values stay.
    public static class Setup {
        public sealed class Options {
            public bool AeCapture;            // follow After Effects saves (agent builds frames)
            public bool AllowAeScriptFiles;   // let After Effects scripts write files
        }

        // The file types the extension shows, lower case with the dot.
        public static readonly string[] Extensions = { ".psd", ".psb", ".ai", ".indd", ".indt", ".aep", ".aet", ".prproj", ".mogrt", ".xd" };

        const string Clsid = "{AB8902B4-09CA-4BB6-B78D-A8F59079A8D5}";
        const string PreviewShellex = "{8895b1c6-b41f-4c1c-a562-0d564250836f}";    // IPreviewHandler
        const string ThumbShellex = "{e357fccd-a995-4576-b01f-234630154e96}";      // IThumbnailProvider
        const string PrevhostAppId = "{6d2b5079-2f0b-48dd-ab7f-97cec514d30b}";     // the preview host surrogate
        // The managed class behind the CLSID; it implements both handler interfaces.
        const string ComClass = "SyteRio.PreviewHandler";
        const string AppKey = "Software\\" + Brand.Slug;
        const string UninstallKey = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + Brand.Slug;
        const string RunKey = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";
        const string HandlersKey = "Software\\Microsoft\\Windows\\CurrentVersion\\PreviewHandlers";

        public static string InstallDir {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", Brand.Slug); }
        }
        public static string ExePath { get { return Path.Combine(InstallDir, Brand.Slug + ".exe"); } }

        public static bool IsInstalled() {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(UninstallKey))
                return k != null && File.Exists(ExePath);
        }

        public static string InstalledVersion() {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(UninstallKey))
                return k == null ? null : k.GetValue("DisplayVersion") as string;
        }

        public static void Install(Options o) {
            StopAgent();   // a running agent holds the old exe open
            CopyProgram();
            string exe = ExePath, q = "\"" + exe + "\"";

            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(AppKey)) {
                k.SetValue("Version", Brand.Version);
                k.SetValue("InstallDir", InstallDir);
                k.SetValue("AeCapture", o.AeCapture ? 1 : 0, RegistryValueKind.DWord);
                if (k.GetValue("Backfill") == null) k.SetValue("Backfill", 1, RegistryValueKind.DWord);
            }

            using (RegistryKey k = Registry.CurrentUser.CreateSubKey("Software\\Classes\\CLSID\\" + Clsid)) {
                k.SetValue("", Brand.Name);
                k.SetValue("DisplayName", Brand.Name);
                k.SetValue("AppID", PrevhostAppId);
                using (RegistryKey s = k.CreateSubKey("InprocServer32")) {
                    s.SetValue("", "mscoree.dll");
                    s.SetValue("ThreadingModel", "Apartment");
                    s.SetValue("Class", ComClass);
                    s.SetValue("Assembly", typeof(Setup).Assembly.FullName);
                    s.SetValue("RuntimeVersion", "v4.0.30319");
                    s.SetValue("CodeBase", new Uri(exe).AbsoluteUri);
                }
            }
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(HandlersKey)) k.SetValue(Clsid, Brand.Name);
            foreach (string ext in Extensions)
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey("Software\\Classes\\" + ext + "\\shellex")) {
                    using (RegistryKey p = k.CreateSubKey(PreviewShellex)) p.SetValue("", Clsid);
                    using (RegistryKey t = k.CreateSubKey(ThumbShellex)) t.SetValue("", Clsid);
                }

            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(RunKey)) k.SetValue(Brand.Slug, q + " --agent");
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(UninstallKey)) {
                k.SetValue("DisplayName", Brand.Name);
                k.SetValue("DisplayVersion", Brand.Version);
                k.SetValue("Publisher", Brand.Publisher);
                k.SetValue("DisplayIcon", exe);
                k.SetValue("InstallLocation", InstallDir);
                k.SetValue("UninstallString", q + " --uninstall");
                k.SetValue("NoModify", 1, RegistryValueKind.DWord);
                k.SetValue("NoRepair", 1, RegistryValueKind.DWord);
            }

            if (o.AllowAeScriptFiles) AePrefs.AllowScriptFiles();
            // Explorer caches which handler a type has; both nudges are best-effort.
            try { ShellRefresh.NotifyAssociationsChanged(); } catch (Exception ex) { Log.Error("NotifyAssociationsChanged", ex); }
            ShellRefresh.StopShellHosts();
            StartAgent();
            Log.Info("installed " + Brand.Version + " to " + InstallDir);
        }

        public static void Uninstall() {
            StopAgent();
            foreach (string ext in Extensions)
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey("Software\\Classes\\" + ext + "\\shellex", true))
                    if (k != null) { DeleteTree(k, PreviewShellex); DeleteTree(k, ThumbShellex); }
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(HandlersKey, true)) if (k != null) k.DeleteValue(Clsid, false);
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(RunKey, true)) if (k != null) k.DeleteValue(Brand.Slug, false);
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(AppKey, true))
                if (k != null) foreach (string v in new[] { "Version", "InstallDir", "AeCapture", "Backfill" }) k.DeleteValue(v, false);
            Registry.CurrentUser.DeleteSubKeyTree("Software\\Classes\\CLSID\\" + Clsid, false);
            Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false);
            try { ShellRefresh.NotifyAssociationsChanged(); } catch (Exception ex) { Log.Error("NotifyAssociationsChanged", ex); }
            ShellRefresh.StopShellHosts();
            // The agent's frames and lists go too; the log last, since Log writes there.
            try { if (Directory.Exists(FrameStore.AgentDir)) Directory.Delete(FrameStore.AgentDir, true); } catch { }
            try { if (Directory.Exists(InstallDir)) Directory.Delete(InstallDir, true); } catch (Exception ex) { Log.Error("remove " + InstallDir, ex); }
        }

        // Starts the background agent from the installed copy (this copy before install).
        public static void StartAgent() {
            string exe = File.Exists(ExePath) ? ExePath : Assembly.GetExecutingAssembly().Location;
            using (Process p = Process.Start(new ProcessStartInfo(exe, "--agent") { UseShellExecute = false, CreateNoWindow = true }))
                FrameStore.AgentStarted(p.Id);
        }

        static void StopAgent() {
            if (!FrameStore.AgentAlive()) return;
            try {
                using (Process p = Process.GetProcessById(FrameStore.AgentPid())) { p.Kill(); p.WaitForExit(3000); }
            } catch (Exception ex) { Log.Error("stop agent", ex); }
        }

        // The program file and what sits beside it (its .config, and under Mono the native stand-in).
        static void CopyProgram() {
            string self = Assembly.GetExecutingAssembly().Location;
            string from = Path.GetDirectoryName(self);
            Directory.CreateDirectory(InstallDir);
            if (string.Equals(Path.GetFullPath(from).TrimEnd('\\', '/'), Path.GetFullPath(InstallDir).TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase)) return;
            File.Copy(self, ExePath, true);
            if (File.Exists(self + ".config")) File.Copy(self + ".config", ExePath + ".config", true);
            foreach (string so in Directory.GetFiles(from, "lib*.so"))
                File.Copy(so, Path.Combine(InstallDir, Path.GetFileName(so)), true);
        }

        static void DeleteTree(RegistryKey k, string sub) {
            try { k.DeleteSubKeyTree(sub, false); } catch { }
        }
    }
}
