/*
 * Stores and reads per-user settings under the registry path HKCU\MT\KIWI, and rebuilds NLog's
 * rules from the stored file-logging flag. The generic setter creates missing keys, and the
 * generic getter tolerates missing ones. The timeout and logging setters open the path directly,
 * so the keys must already exist. UpdateFileLoggingFlag reads the flag through GetIsFileLogging,
 * so the flag has to be written before the call for it to take effect.
 */
using System;
using Microsoft.Win32;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace IRIS
{
    public class GlobalSettings
    {
        /// <summary>
        /// Opens or creates MT and then KIWI, both writable, before writing. Any failure, such as
        /// denied access, is swallowed, so the caller cannot tell that nothing was stored.
        /// </summary>
        public static void SetRegistryValue(string KeyName, Object value)
        {
            try
            {
                RegistryKey rk = Registry.CurrentUser;
                RegistryKey SubKey1 = rk.OpenSubKey("MT", true);
                if (SubKey1 == null)
                    SubKey1 = rk.CreateSubKey("MT", true);
                RegistryKey SubKey2 = SubKey1.OpenSubKey("KIWI", true);
                if (SubKey2 == null)
                    SubKey2 = SubKey1.CreateSubKey("KIWI", true);
                SubKey2.SetValue(KeyName, value);
            }
            catch { }
        }

        /// <summary>
        /// Opens the keys read-only. A missing key or value gives null through the null-conditional
        /// steps, and exceptions also give null.
        /// </summary>
        public static Object GetRegistryValue(string KeyName)
        {
            Object value = null;
            try
            {
                RegistryKey rk = Registry.CurrentUser;
                RegistryKey SubKey1 = rk.OpenSubKey("MT");
                RegistryKey SubKey2 = SubKey1?.OpenSubKey("KIWI");
                value = SubKey2?.GetValue(KeyName);
            }
            catch { }
            return value;
        }

        #region "Additional timeout"
        /// <summary>
        /// OpenSubKey returns null for a missing MT or KIWI key, so this then throws a
        /// NullReferenceException to the caller. An int is stored as a DWORD, which the getter
        /// unboxes back to int.
        /// </summary>
        public static void SetAdditionalTimeoutReg(int ms)
        {
            Microsoft.Win32.Registry.CurrentUser.OpenSubKey("MT").OpenSubKey("KIWI", true).SetValue("AdditionalTimeout", ms);
        }

        /// <summary>
        /// A missing key, a missing value, or a value that is not an int all give 0. The last case
        /// reaches 0 through the caught cast exception.
        /// </summary>
        public static int GetAdditionalTimeoutReg()
        {
            try
            {
                Object act = Registry.CurrentUser.OpenSubKey("MT").OpenSubKey("KIWI").GetValue("AdditionalTimeout");
                if (act != null)
                    return (int)act;
            }
            catch { } ;
            return 0;
        }
        #endregion "Additional timeout"

        #region "File logging"
        /// <summary>
        /// Every rule is removed first, so with the flag off no rules remain and nothing is logged.
        /// With it on, one rule sends Info and above from all loggers to the target named "f".
        /// </summary>
        public static void UpdateFileLoggingFlag()
        {
            try
            {
                //очистим все правила
                LogManager.Configuration.LoggingRules.Clear();
                // регистрируемся или нет для записа в файл
                if (GetIsFileLogging() == true)
                {
                    Target fileTarget = LogManager.Configuration.FindTargetByName("f");
                    LoggingRule rule2 = new LoggingRule("*", LogLevel.Info, fileTarget);
                    LogManager.Configuration.LoggingRules.Add(rule2);
                }
                LogManager.ReconfigExistingLoggers();
            }
            catch { } ;
        }

        /// <summary>
        /// A bool is stored as the string "True" or "False", which GetIsFileLogging parses back.
        /// Like the timeout setter, this needs the path to exist.
        /// </summary>
        public static void SetIsFileLogging(bool isEnabled)
        {
            Microsoft.Win32.Registry.CurrentUser.OpenSubKey("MT").OpenSubKey("KIWI", true).SetValue("IsLogEnabled", isEnabled);
        }

        public static bool GetIsFileLogging()
        {
            bool isLogEnabled = false;
            try
            {
                Object act = Registry.CurrentUser.OpenSubKey("MT").OpenSubKey("KIWI").GetValue("IsLogEnabled");
                // If the stored value is not a string, the cast throws and the exception is
                // caught, so the flag reads as false.
                if (act != null)
                    Boolean.TryParse((string)act, out isLogEnabled);
            }
            catch { }
            return isLogEnabled;
        }
        #endregion "File logging"
    }
}
