using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using SyteRio.App;
using Xunit;

namespace SyteRio.Tests {
    public class BackfillTests {
        [Fact]
        public void A_folder_pass_stores_a_frame_for_the_good_project_and_lists_the_empty_one_as_failed() {
            Scratch.Clear();
            string dir = Path.Combine(Path.GetTempPath(), "iris-backfill-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try {
                string good = Path.Combine(dir, "Good.prproj"), empty = Path.Combine(dir, "Empty.prproj");
                File.WriteAllBytes(Path.Combine(dir, "clip.png"), ExtensionTests.Png(640, 360));
                ExtensionTests.Project(good, Path.Combine(dir, "clip.png"));
                CleanupTests.Prproj(empty, "");

                // What "Load all my projects" asks and what the agent then does on its tick.
                Backfill.RequestFolder(dir);
                Backfill.Tick();
                Backfill.Progress p = null;
                var sw = Stopwatch.StartNew();
                while (sw.ElapsedMilliseconds < 30000) {
                    p = Backfill.Status();
                    if (p != null && !p.Busy && p.Done + p.Failed >= 2) break;
                    Thread.Sleep(100);
                }

                Assert.NotNull(FrameStore.ImagePath(FrameStore.KeyForFile(good)));
                Assert.Null(FrameStore.ImagePath(FrameStore.KeyForFile(empty)));
                Assert.Contains(FrameStore.KeyForFile(empty) + "\tv6@" + DateTime.Now.ToString("yyyyMMdd") + "\tempty project",
                    File.ReadAllText(Path.Combine(FrameStore.AgentDir, "backfill-failed.txt")));
                Assert.Equal(new[] { 1, 1, 2, 0 }, new[] { p.Done, p.Failed, p.Total, p.Queued });
            } finally {
                Directory.Delete(dir, true);
            }
        }
    }
}
