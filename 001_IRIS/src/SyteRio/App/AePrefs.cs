using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SyteRio.App {
    // After Effects as installed for this user: each version's preference files (under
    // %APPDATA%\Adobe\After Effects\<version>) and whether they let scripts write files, the
    // installed AfterFX.exe copies, and whether After Effects is running.
    public static class AePrefs {
        public sealed class Version {
            public string Name;            // "24.0"
            public string Folder;
            public bool? ScriptFiles;      // null: the preference isn't written yet
        }

        const string Key = "\"Pref_SCRIPTING_FILE_NETWORK_SECURITY\"";
        static readonly Regex Line = new Regex(Regex.Escape(Key) + @"\s*=\s*(\d+)");

        static string Root {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Adobe", "After Effects"); }
        }

        public static List<Version> Versions() {
            var list = new List<Version>();
            try {
                if (!Directory.Exists(Root)) return list;
                foreach (string dir in Directory.GetDirectories(Root)) {
                    string name = Path.GetFileName(dir);
                    if (!Regex.IsMatch(name, @"^\d+(\.\d+)*$")) continue;
                    var v = new Version { Name = name, Folder = dir };
                    foreach (string f in Prefs(dir)) {
                        Match m = Line.Match(Read(f));
                        if (m.Success) { v.ScriptFiles = int.Parse(m.Groups[1].Value) != 0; break; }
                    }
                    list.Add(v);
                }
            } catch (Exception ex) { Log.Error("AePrefs.Versions", ex); }
            return list;
        }

        // Turns on "Allow Scripts to Write Files and Access Network" in every version. After
        // Effects reads it at start, so a running copy needs one restart.
        public static void AllowScriptFiles() {
            foreach (Version v in Versions()) {
                if (v.ScriptFiles == true) continue;
                List<string> files = Prefs(v.Folder);
                string hit = files.FirstOrDefault(f => Line.IsMatch(Read(f)));
                try {
                    if (hit != null) {
                        File.WriteAllText(hit, Line.Replace(Read(hit), Key + " = 01"), Encoding.UTF8);
                    } else if (files.Count > 0) {
                        // Not written yet: add it to the general section, where After Effects keeps it.
                        string target = files.FirstOrDefault(f => f.IndexOf("indep-general", StringComparison.OrdinalIgnoreCase) >= 0) ?? files[0];
                        File.AppendAllText(target, Environment.NewLine + "[\"Main Pref Section v2\"]" + Environment.NewLine + "\t" + Key + " = 01" + Environment.NewLine, Encoding.UTF8);
                    }
                } catch (Exception ex) { Log.Error("AePrefs.AllowScriptFiles " + v.Name, ex); }
            }
        }

        public static bool AeRunning() {
            Process[] ps = Process.GetProcessesByName("AfterFX");
            foreach (Process p in ps) p.Dispose();
            return ps.Length > 0;
        }

        // Every AfterFX.exe under Program Files\Adobe\Adobe After Effects <version>\Support Files.
        public static List<string> InstalledApps() {
            var found = new List<string>();
            foreach (string pf in new[] { Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                                          Environment.GetEnvironmentVariable("ProgramW6432") }.Where(p => !string.IsNullOrEmpty(p)).Distinct()) {
                string adobe = Path.Combine(pf, "Adobe");
                try {
                    if (!Directory.Exists(adobe)) continue;
                    foreach (string dir in Directory.GetDirectories(adobe, "Adobe After Effects*")) {
                        string exe = Path.Combine(dir, "Support Files", "AfterFX.exe");
                        if (File.Exists(exe)) found.Add(exe);
                    }
                } catch { }
            }
            return found;
        }

        static List<string> Prefs(string dir) {
            try {
                return Directory.GetFiles(dir, "*.txt", SearchOption.AllDirectories)
                    .Where(f => Path.GetFileName(f).IndexOf("Prefs", StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            } catch { return new List<string>(); }
        }

        static string Read(string f) { try { return File.ReadAllText(f); } catch { return ""; } }
    }
}
