using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SyteRio.App {
    // Where the agent keeps its work: the data folder, the stored preview frames (one
    // <key>.jpg or .png with a .json beside it), and the agent's process id.
    public static class FrameStore {
        public static string AgentDir {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Brand.Slug); }
        }
        public static string FramesDir { get { return Path.Combine(AgentDir, "frames"); } }
        static string PidFile { get { return Path.Combine(AgentDir, "agent.pid"); } }

        // The key names one version of one file: the path, the size and the time it was saved.
        // A save gives a new key, so a stale frame is never taken for the new content. Throws
        // when the file can't be read.
        public static string KeyForFile(string file) {
            var info = new FileInfo(file);
            string id = info.FullName.ToLowerInvariant() + "|" + info.Length + "|" + info.LastWriteTimeUtc.Ticks;
            using (var sha = SHA1.Create()) {
                byte[] h = sha.ComputeHash(Encoding.UTF8.GetBytes(id));
                var sb = new StringBuilder();
                for (int i = 0; i < 12; i++) sb.Append(h[i].ToString("x2"));
                return sb.ToString();
            }
        }

        // The stored frame for a key, or null when there is none.
        public static string ImagePath(string key) {
            foreach (string ext in new[] { ".png", ".jpg" }) {
                string p = Path.Combine(FramesDir, key + ext);
                if (File.Exists(p)) return p;
            }
            return null;
        }

        // The id of the agent process that was started last, 0 when none is recorded.
        public static int AgentPid() {
            try {
                int pid;
                return File.Exists(PidFile) && int.TryParse(File.ReadAllText(PidFile).Trim(), out pid) ? pid : 0;
            } catch { return 0; }
        }

        public static void AgentStarted(int pid) {
            Directory.CreateDirectory(AgentDir);
            File.WriteAllText(PidFile, pid.ToString());
        }

        public static bool AgentAlive() {
            int pid = AgentPid();
            if (pid <= 0) return false;
            try { using (Process p = Process.GetProcessById(pid)) return !p.HasExited; } catch { return false; }
        }
    }
}
