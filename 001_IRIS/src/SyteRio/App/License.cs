using System;
using System.Globalization;
using Microsoft.Win32;

namespace SyteRio.App {
    // Whether this account may use Iris: licensed by a key that verifies, or in the 14-day trial
    // counted from the first run. The first-run date and the activated key live under
    // HKCU\Software\Iris and are kept by uninstall, so reinstalling doesn't restart the trial.
    public static class License {
        public sealed class Status {
            public bool Licensed;
            public int TrialDaysLeft;
        }

        public const int TrialDays = 14;
        const string AppKey = "Software\\" + Brand.Slug;

        public static Status Current() {
            DateTime today = DateTime.Today;
            DateTime first;
            string key;
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(AppKey)) {
                if (!DateTime.TryParseExact(k.GetValue("TrialStart") as string, "yyyy-MM-dd", CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out first)) {
                    first = today;
                    k.SetValue("TrialStart", first.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                }
                key = k.GetValue("Key") as string;
            }
            int used = (today - first).Days;
            OfflineKey.Info info; string why;
            return new Status {
                // A clock set back before the first run ends the trial rather than restarting it.
                TrialDaysLeft = used < 0 ? 0 : Math.Max(0, TrialDays - used),
                Licensed = !string.IsNullOrEmpty(key) && OfflineKey.TryVerifyAny(key, out info, out why)
            };
        }

        // Keeps the key the licence server activated; it counts only once it verifies offline too.
        public static void Remember(string key) {
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(AppKey)) k.SetValue("Key", OfflineKey.Tidy(key));
        }
    }
}
