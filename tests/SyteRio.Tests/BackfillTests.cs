/*
 * Runs the backfill on a temporary folder of projects, then checks which frames FrameStore keeps
 * and what the failure file records. The first test steps the agent by hand with Tick and polls
 * Status. The second runs the program's own agent entry with the trial over and expects it to end
 * without building anything.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using SyteRio.App;
using Xunit;

namespace SyteRio.Tests {
    public class BackfillTests {
        [Fact]
        public void A_folder_pass_stores_a_frame_for_the_good_project_and_counts_the_empty_and_the_broken_one_failed() {
            Scratch.Clear();
            string dir = Path.Combine(Path.GetTempPath(), "iris-backfill-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try {
                // Good points to a real image, so a frame can be built; Empty has no objects;
                // Broken.aep cannot be read.
                string good = Path.Combine(dir, "Good.prproj"), empty = Path.Combine(dir, "Empty.prproj");
                File.WriteAllBytes(Path.Combine(dir, "clip.png"), ExtensionTests.Png(640, 360));
                ExtensionTests.Project(good, Path.Combine(dir, "clip.png"));
                CleanupTests.Prproj(empty, "");
                // Not RIFX: the After Effects reader throws while its frame is built.
                File.WriteAllText(Path.Combine(dir, "Broken.aep"), "not a project");

                // What "Load all my projects" asks and what the agent then does on its tick.
                Backfill.RequestFolder(dir);
                Backfill.Tick();
                Backfill.Progress p = null;
                var sw = Stopwatch.StartNew();
                // Polls every 100 ms for up to 30 s until the work is idle and all three files are
                // counted. On timeout, p holds the last status and the asserts below fail.
                while (sw.ElapsedMilliseconds < 30000) {
                    p = Backfill.Status();
                    if (p != null && !p.Busy && p.Done + p.Failed >= 3) break;
                    Thread.Sleep(100);
                }

                Assert.NotNull(FrameStore.ImagePath(FrameStore.KeyForFile(good)));
                Assert.Null(FrameStore.ImagePath(FrameStore.KeyForFile(empty)));
                // Each failure line is the key, a tab, "v6@" with today's date as yyyyMMdd,
                // another tab, then the reason.
                Assert.Contains(FrameStore.KeyForFile(empty) + "\tv6@" + DateTime.Now.ToString("yyyyMMdd") + "\tempty project",
                    File.ReadAllText(Path.Combine(FrameStore.AgentDir, "backfill-failed.txt")));
                // One file done and two failed out of three, with nothing left queued.
                Assert.Equal(new[] { 1, 2, 3, 0 }, new[] { p.Done, p.Failed, p.Total, p.Queued });
            } finally {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void The_agent_after_the_trial_has_ended_builds_no_frame() {
            Scratch.Clear();
            using (var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Iris"))
                k.SetValue("TrialStart", DateTime.Today.AddDays(-20).ToString("yyyy-MM-dd"));
            string dir = Path.Combine(Path.GetTempPath(), "iris-backfill-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try {
                string good = Path.Combine(dir, "Good.prproj");
                File.WriteAllBytes(Path.Combine(dir, "clip.png"), ExtensionTests.Png(640, 360));
                ExtensionTests.Project(good, Path.Combine(dir, "clip.png"));
                Backfill.RequestFolder(dir);

                // Iris.exe --agent, as Setup.StartAgent runs it.
                var main = typeof(Backfill).Assembly.GetType("SyteRio.App.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
                var agent = new Thread(() => main.Invoke(null, new object[] { new[] { "--agent" } })) { IsBackground = true };
                agent.Start();
                // The agent must end within 8 s on its own. The stop request on the next line
                // comes before the assert, so it is made even when the wait fails.
                bool ended = agent.Join(8000);
                FrameStore.AgentStarted(0);   // an agent still running stops at its next tick
                Assert.True(ended);
                Assert.Null(FrameStore.ImagePath(FrameStore.KeyForFile(good)));
            } finally {
                Directory.Delete(dir, true);
            }
        }
    }
}
