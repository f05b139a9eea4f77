using System;
using Modbus.ModbusClientNS;

namespace IRIS
{
    /// <summary>
    /// State the whole program shares: the Modbus client of the opened device, the user's access
    /// level, and what the device last reported (time, self-diagnosis, firmware version).
    /// </summary>
    public static class Global
    {
        public static ModbusClient modbusClient = new ModbusClient();

        /// <summary>
        /// Access level of the user on the device, as UserLevel.
        /// </summary>
        public static byte UD;

        public enum UserLevel
        {
            View,
            User,
            System,
            Engeneer
        }

        /// <summary>
        /// Codes a device view model sends to its page.
        /// </summary>
        public static class NotifCodes
        {
            public const int UpdateEvents = 2;
        }

        // Tabs of the device page whose data the poll thread reads (ActiveModel).
        public const int MODEL_INFO = 1;
        public const int MODEL_SETTINGS_BASE = 2;
        public const int MODEL_D0 = 4;
        public const int MODEL_OSCIL = 5;
        public const int MODEL_UPDATE = 7;

        public const int DEV_IRIS = 31;

        /// <summary>
        /// Device firmware 1.0.5 and later: settings and oscillogram list in the newer layout.
        /// </summary>
        public static bool IsNewVer105;
        public static bool IsInitDevice;
        public static bool IsIrisWindow;
        public static bool IsWorkThreadIrisClassic;
        public static bool IsWaitSost;
        public static string TextSost = "";
        public static string FwVersion = "";
        public static uint SelfDiagWord;
        public static int DiagDeviceId;
        public static DateTime TimeIris;

        public static void SetTimeIris(DateTime time)
        {
            TimeIris = time;
        }

        public static void UpdateTimeIrisByLocal()
        {
            TimeIris = DateTime.Now;
        }

        public static void UpdateDiagInfo(int deviceId, uint selfDiagWord)
        {
            DiagDeviceId = deviceId;
            SelfDiagWord = selfDiagWord;
        }

        /// <summary>
        /// The last dot-separated part of a version, "1.0.11.626" gives 626; 0 when it is no number.
        /// </summary>
        public static int GetRevision(string ver)
        {
            string[] verParts = ver.Split('.');
            int.TryParse(verParts[verParts.Length - 1], out int rev);
            return rev;
        }
    }
}
