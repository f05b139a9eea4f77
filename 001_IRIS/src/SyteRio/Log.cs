using System;
using System.IO;
using System.Text;

namespace SyteRio
{
    /// <summary>
    /// One plain-text log, iris.log in the program's data folder. Logging never throws: a log
    /// that cannot be written is simply not written. Declared in this namespace so it binds
    /// ahead of the framework's internal System.Diagnostics.Log.
    /// </summary>
    public static class Log
    {
        private static readonly object Gate = new object();
        // Past 1 MB the log is moved to iris.log.old and a fresh one is started.
        private const long MaxBytes = 1024 * 1024;

        public static string FilePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Brand.Slug, "iris.log"); }
        }

        public static void Info(string s) { Write("info ", s); }

        public static void Error(string s, Exception ex)
        {
            Write("error", s + ": " + (ex == null ? "(no detail)" : ex.GetType().Name + ": " + ex.Message));
        }

        private static void Write(string level, string s)
        {
            try
            {
                lock (Gate)
                {
                    string path = FilePath;
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    var info = new FileInfo(path);
                    if (info.Exists && info.Length > MaxBytes)
                    {
                        string old = path + ".old";
                        if (File.Exists(old)) File.Delete(old);
                        File.Move(path, old);
                    }
                    File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + level + "  " + s + Environment.NewLine, Encoding.UTF8);
                }
            }
            catch { }
        }
    }
}
