/*
 * Checks the trial count kept in the current user's registry under Software\Iris. It also checks
 * the shape rules and verification of offline keys.
 */
using System;
using Microsoft.Win32;
using SyteRio.App;
using Xunit;

namespace SyteRio.Tests {
    public class LicenseTests {
        /// <summary>
        /// Stores the trial start as a yyyy-MM-dd date daysAgo days before today; a negative value
        /// puts it in the future.
        /// </summary>
        static void FirstRun(int daysAgo) {
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey("Software\\Iris"))
                k.SetValue("TrialStart", DateTime.Today.AddDays(-daysAgo).ToString("yyyy-MM-dd"));
        }

        [Fact]
        public void Trial_counts_fourteen_days_from_the_first_run() {
            Scratch.Clear();
            Assert.Equal(14, License.Current().TrialDaysLeft);   // the first run is today, and is remembered
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), Registry.CurrentUser.OpenSubKey("Software\\Iris").GetValue("TrialStart"));
            FirstRun(5);
            // 14 minus 5 elapsed days leaves 9; 20 elapsed days gives 0 rather than -6.
            Assert.Equal(9, License.Current().TrialDaysLeft);
            FirstRun(20);
            Assert.Equal(0, License.Current().TrialDaysLeft);
        }

        [Fact]
        public void Neither_a_clock_set_back_nor_a_stored_key_passes_the_check() {
            Scratch.Clear();
            FirstRun(-3);   // the clock now reads earlier than the first run
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey("Software\\Iris")) k.SetValue("Key", "ABCD-EFGH-IJKL-MNOP");
            License.Status s = License.Current();
            Assert.Equal(0, s.TrialDaysLeft);
            Assert.False(s.Licensed);
        }

        [Fact]
        public void Keys_are_tidied_and_recognised_by_their_shape() {
            // Tidy trims, uppercases and joins the four groups with dashes, whatever separated
            // them. Input made only of separators gives an empty string.
            Assert.Equal("ABCD-EFGH-IJKL-MNOP", OfflineKey.Tidy(" abcd efgh-ijkl_mnop "));
            Assert.Equal("", OfflineKey.Tidy("--- "));
            Assert.True(OfflineKey.LooksLikeKey("abcd efgh ijkl mnop"));
            Assert.False(OfflineKey.LooksLikeKey("ABCD-EFGH-IJKL"));        // not typed yet
            Assert.False(OfflineKey.LooksLikeKey("ABCD-EFGH-IJKL-MNO"));    // a group short
            Assert.False(OfflineKey.LooksLikeKey("ABCD-EFGH-IJKL-MNO!"));   // not a key character
        }

        [Fact]
        public void A_well_formed_key_is_refused_with_the_reason() {
            OfflineKey.Info info; string why, shapeWhy;
            // A key of the right shape but without valid data fails, with no info and a reason
            // that mentions key data.
            Assert.False(OfflineKey.TryVerifyAny("ABCD-EFGH-IJKL-MNOP", out info, out why));
            Assert.Null(info);
            Assert.Contains("key data", why);
            // A wrong shape gets a reason quoting the expected pattern.
            Assert.False(OfflineKey.TryVerifyAny("hello", out info, out shapeWhy));
            Assert.Contains("XXXX-XXXX-XXXX-XXXX", shapeWhy);
        }
    }
}
