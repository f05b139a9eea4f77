using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyteRio.Tests {
    // The test host runs with HOME (and so Mono's HKCU) and the XDG data folders in
    // bin/scratch-home (scratch.runsettings). Every test that writes starts from an empty one.
    static class Scratch {
        public static string Home {
            get {
                string home = Environment.GetEnvironmentVariable("HOME") ?? "";
                // Never install into a real profile: without the runsettings these tests must not run.
                Assert.EndsWith("scratch-home", home.TrimEnd('/'));
                return home;
            }
        }

        public static void Clear() {
            // Mono keeps open keys cached, so the hive is emptied through the registry itself.
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree("Software", false);
            foreach (string d in new[] { ".local", ".config" }) {
                string p = Path.Combine(Home, d);
                if (Directory.Exists(p)) Directory.Delete(p, true);
            }
        }
    }
}
