/*
 * Runs one full install and uninstall against the scratch profile and checks what each step leaves
 * in the files and the current user's registry. Uninstall runs in a finally block, so a failed
 * assertion still leaves the profile uninstalled. Afterwards the trial value is expected to
 * outlive uninstall.
 */
using System.IO;
using Microsoft.Win32;
using SyteRio.App;
using Xunit;

namespace SyteRio.Tests {
    public class SetupTests {
        [Fact]
        public void Install_then_uninstall_adds_and_removes_its_files_and_keys_but_keeps_the_trial() {
            Scratch.Clear();
            // Called before installing so that TrialStart already exists when the final assertion
            // checks it is kept.
            License.Current();   // first run: the trial starts
            Setup.Install(new Setup.Options { AeCapture = true });
            try {
                Assert.True(Setup.IsInstalled());
                Assert.Equal("1.0.0", Setup.InstalledVersion());
                Assert.True(File.Exists(Setup.ExePath));
                Assert.True(File.Exists(Setup.ExePath + ".config"));
                // The default value of the .psd handler key must name the same CLSID whose key
                // uninstall is expected to delete.
                Assert.Equal("{AB8902B4-09CA-4BB6-B78D-A8F59079A8D5}",
                    Registry.CurrentUser.OpenSubKey("Software\\Classes\\.psd\\shellex\\{e357fccd-a995-4576-b01f-234630154e96}").GetValue(""));
                Assert.Contains("--uninstall", (string)Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\Iris").GetValue("UninstallString"));
                Assert.Contains("--agent", (string)Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run").GetValue("Iris"));
            } finally {
                Setup.Uninstall();
            }
            // These checks sit outside the try, so they run only once every install assertion has
            // passed.
            Assert.False(Setup.IsInstalled());
            Assert.Null(Setup.InstalledVersion());
            Assert.False(Directory.Exists(Setup.InstallDir));
            Assert.False(FrameStore.AgentAlive());
            Assert.Null(Registry.CurrentUser.OpenSubKey("Software\\Classes\\.psd\\shellex\\{e357fccd-a995-4576-b01f-234630154e96}"));
            Assert.Null(Registry.CurrentUser.OpenSubKey("Software\\Classes\\CLSID\\{AB8902B4-09CA-4BB6-B78D-A8F59079A8D5}"));
            Assert.Null(Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run").GetValue("Iris"));
            // Reinstalling must not hand out a fresh trial.
            Assert.NotNull(Registry.CurrentUser.OpenSubKey("Software\\Iris").GetValue("TrialStart"));
        }
    }
}
