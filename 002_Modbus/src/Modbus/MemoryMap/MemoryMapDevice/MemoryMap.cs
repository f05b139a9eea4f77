/*
 * Decodes two fixed-layout binary records from a device memory map: an oscillogram header and a
 * maximeter reading. The oscillogram parser walks a byte array from a caller-given offset. It
 * reads a timestamp, a duration, a file size, a one-byte trigger reason and a record number, then
 * throws if the array is too short or the duration or size is outside fixed limits. The reason
 * byte becomes a long Russian text and a short tag through per-device tables chosen by
 * TypeDeviceIris, with "Unknown" for any code or device type no table covers. The maximeter parser
 * reads two floats and a timestamp and does not throw on short input.
 */
using Modbus.Utility;
using System;
using System.Collections.Generic;
using NLog;
using Convert = Modbus.Utility.Convert;

namespace Modbus.MemoryMap
{
public static partial class MemoryMapDevice
{
    /// <summary>
    /// Holds one oscillogram header. The parsing constructor fills every field from raw bytes and
    /// decodes the reason. The other constructor sets only size, duration and time. The reason
    /// tables are split between instance fields (most long texts) and static fields (all short tags
    /// and the Ninja long texts), so each instance builds its own copies of the private
    /// dictionaries.
    /// </summary>
    public class OscillInfomations
    {
        /// <summary>
        /// Minimum total array length the parsing constructor accepts. The fields it reads take 19
        /// bytes from the offset: 8 + 4 + 4 + 1 + 2.
        /// </summary>
        public const uint CountByteOscillograms = 21;
        /// <summary>
        /// Size read from the header; the parsing constructor rejects any value above 65536.
        /// </summary>
        public uint sizeFile;
        /// <summary>
        /// Duration read from the header; the parsing constructor accepts only values below 60000.
        /// </summary>
        public uint durationOsc;
        /// <summary>
        /// Built by Convert.FromUnixTime from the 8-byte value at the start of the header.
        /// </summary>
        public DateTime dateTimeFile;
        /// <summary>
        /// Read from the last two bytes of the parsed header; stays 0 when either other constructor
        /// is used.
        /// </summary>
        public UInt16 oscNum;
        /// <summary>
        /// Raw reason byte, 0..255, set only by the parsing constructor and fed to both lookup
        /// methods.
        /// </summary>
        private int reason;
        /// <summary>
        /// Long reason text produced by CalcReaspnLong during parsing; null if another constructor
        /// built the object.
        /// </summary>
        public string reasonStr;
        /// <summary>
        /// Short reason tag produced by CalcReaspnShort during parsing; null if another constructor
        /// built the object.
        /// </summary>
        public string reasonStrShort;

        // 0x80 - если сработал DO 0x80+nDI - если сработал nDI
        private Dictionary<ReasonPuskOsc, string> ReasonList = new Dictionary<ReasonPuskOsc, string>()
         {
            { ReasonPuskOsc.REASON_manual_start, "Причина: Ручной пуск "},
            {ReasonPuskOsc.REASON_max_i, "Причина пуска: Imax "},
            {ReasonPuskOsc.REASON_min_i, "Причина пуска: Imin "},
            {ReasonPuskOsc.REASON_max_3i0, "Причина пуска: 3I0max "},
            {ReasonPuskOsc.REASON_max_u, "Причина пуска: Umax "},
            {ReasonPuskOsc.REASON_min_u, "Причина пуска: Umin "},
            {ReasonPuskOsc.REASON_max_3u0, "Причина пуска: 3U0max"},
            {ReasonPuskOsc.REASON_do, "Причина пуска: Дискретный вход"},
         };

        /// <summary>
        /// Long texts for TDI_NEW. It has the same codes as ReasonList plus the power, sequence and
        /// delta criteria, so this device type recognises more reason bytes.
        /// </summary>
        private Dictionary<ReasonPuskOscNewVershion, string> ReasonListNew = new Dictionary<ReasonPuskOscNewVershion, string>()
         {
            { ReasonPuskOscNewVershion.REASON_manual_start, "Причина: Ручной пуск "},
            {ReasonPuskOscNewVershion.REASON_max_i, "Причина пуска: Imax "},
            {ReasonPuskOscNewVershion.REASON_min_i, "Причина пуска: Imin "},
            {ReasonPuskOscNewVershion.REASON_max_3i0, "Причина пуска: 3I0max "},
            {ReasonPuskOscNewVershion.REASON_max_u, "Причина пуска: Umax "},
            {ReasonPuskOscNewVershion.REASON_min_u, "Причина пуска: Umin "},
            {ReasonPuskOscNewVershion.REASON_max_3u0, "Причина пуска: 3U0max"},
            {ReasonPuskOscNewVershion.REASON_I2max, "Причина пуска: I2max"},
            {ReasonPuskOscNewVershion.REASON_DImax, "Причина пуска: DImax"},
            {ReasonPuskOscNewVershion.REASON_U2max, "Причина пуска: U2max"},
            {ReasonPuskOscNewVershion.REASON_Pmax, "Причина пуска: Pmax"},
            {ReasonPuskOscNewVershion.REASON_Pmin, "Причина пуска: Pmin"},
            {ReasonPuskOscNewVershion.REASON_Qmax, "Причина пуска: Qmax"},
            {ReasonPuskOscNewVershion.REASON_Qmin, "Причина пуска: Qmin"},
            {ReasonPuskOscNewVershion.REASON_Smax, "Причина пуска: Smax"},
            {ReasonPuskOscNewVershion.REASON_Smin, "Причина пуска: Smin"},
            {ReasonPuskOscNewVershion.REASON_DCosmin, "Причина пуска: DCosmin"},
            {ReasonPuskOscNewVershion.REASON_DI2max, "Причина пуска: DI2max"},
            {ReasonPuskOscNewVershion.REASON_D3I0max, "Причина пуска: D3I0max"},
            {ReasonPuskOscNewVershion.REASON_DUmax, "Причина пуска: DUmax"},
            {ReasonPuskOscNewVershion.REASON_do, "Причина пуска: Дискретный вход"},
         };

        /// <summary>
        /// Short tags for TDI_1, read by CalcReaspnShort; static, so shared by all instances and
        /// changeable from outside.
        /// </summary>
        public static Dictionary<ReasonPuskOsc, string> ReasonShortList = new Dictionary<ReasonPuskOsc, string>()
         {
            { ReasonPuskOsc.REASON_manual_start, "Manual" },
            {ReasonPuskOsc.REASON_max_i, "Imax"},
            {ReasonPuskOsc.REASON_min_i, "Imin "},
            {ReasonPuskOsc.REASON_max_3i0, "3I0max "},
            {ReasonPuskOsc.REASON_max_u, "Umax "},
            {ReasonPuskOsc.REASON_min_u, "Umin "},
            {ReasonPuskOsc.REASON_max_3u0, "3U0max"},
            {ReasonPuskOsc.REASON_do, "DI"},
         };

        /// <summary>
        /// Short tags for TDI_NEW; it has the same keys as ReasonListNew, so a code known to one
        /// method is known to the other.
        /// </summary>
        public static Dictionary<ReasonPuskOscNewVershion, string> ReasonShortListNew = new Dictionary<ReasonPuskOscNewVershion, string>()
         {
            { ReasonPuskOscNewVershion.REASON_manual_start, "Manual" },
            {ReasonPuskOscNewVershion.REASON_max_i, "Imax"},
            {ReasonPuskOscNewVershion.REASON_min_i, "Imin "},
            {ReasonPuskOscNewVershion.REASON_max_3i0, "3I0max "},
            {ReasonPuskOscNewVershion.REASON_max_u, "Umax "},
            {ReasonPuskOscNewVershion.REASON_min_u, "Umin "},
            {ReasonPuskOscNewVershion.REASON_max_3u0, "3U0max"},
            {ReasonPuskOscNewVershion.REASON_I2max, "I2max"},
            {ReasonPuskOscNewVershion.REASON_DImax, "DImax"},
            {ReasonPuskOscNewVershion.REASON_U2max, "U2max"},
            {ReasonPuskOscNewVershion.REASON_Pmax, "Pmax"},
            {ReasonPuskOscNewVershion.REASON_Pmin, "Pmin"},
            {ReasonPuskOscNewVershion.REASON_Qmax, "Qmax"},
            {ReasonPuskOscNewVershion.REASON_Qmin, "Qmin"},
            {ReasonPuskOscNewVershion.REASON_Smax, "Smax"},
            {ReasonPuskOscNewVershion.REASON_Smin, "Smin"},
            {ReasonPuskOscNewVershion.REASON_DCosmin, "DCosmin"},
            {ReasonPuskOscNewVershion.REASON_DI2max, "DI2max"},
            {ReasonPuskOscNewVershion.REASON_D3I0max, "D3I0max"},
            {ReasonPuskOscNewVershion.REASON_DUmax, "DUmax"},
            {ReasonPuskOscNewVershion.REASON_do, "DI"},
         };

        /// <summary>
        /// Long texts for TDI_IRIS120. Besides the named criteria it has fourteen keys, 128+1
        /// through 128+14, one per numbered discrete input. Those texts end in ". " because
        /// CalcReaspnLong may append an input name right after them.
        /// </summary>
        private Dictionary<ReasonPuskOscIris120, string> ReasonListIris120 = new Dictionary<ReasonPuskOscIris120, string>()
         {
            { ReasonPuskOscIris120.REASON_manual_start, "Причина: Ручной пуск "},
            {ReasonPuskOscIris120.REASON_max_i, "Причина пуска: Imax "},
            {ReasonPuskOscIris120.REASON_min_i, "Причина пуска: Imin "},
            {ReasonPuskOscIris120.REASON_max_3i0, "Причина пуска: 3I0max "},
            {ReasonPuskOscIris120.REASON_max_u, "Причина пуска: Umax "},
            {ReasonPuskOscIris120.REASON_min_u, "Причина пуска: Umin "},
            {ReasonPuskOscIris120.REASON_max_3u0, "Причина пуска: 3U0max"},
            {ReasonPuskOscIris120.REASON_I2max, "Причина пуска: I2max"},
            {ReasonPuskOscIris120.REASON_DImax, "Причина пуска: DImax"},
            {ReasonPuskOscIris120.REASON_U2max, "Причина пуска: U2max"},
            {ReasonPuskOscIris120.REASON_Pmax, "Причина пуска: Pmax"},
            {ReasonPuskOscIris120.REASON_Pmin, "Причина пуска: Pmin"},
            {ReasonPuskOscIris120.REASON_Qmax, "Причина пуска: Qmax"},
            {ReasonPuskOscIris120.REASON_Qmin, "Причина пуска: Qmin"},
            {ReasonPuskOscIris120.REASON_Smax, "Причина пуска: Smax"},
            {ReasonPuskOscIris120.REASON_Smin, "Причина пуска: Smin"},
            {ReasonPuskOscIris120.REASON_DCosmin, "Причина пуска: DCosmin"},
            {ReasonPuskOscIris120.REASON_DI2max, "Причина пуска: DI2max"},
            {ReasonPuskOscIris120.REASON_D3I0max, "Причина пуска: D3I0max"},
            {ReasonPuskOscIris120.REASON_DUmax, "Причина пуска: DUmax"},
            {ReasonPuskOscIris120.REASON_Fmax, "Причина пуска: Fmax"},
            {ReasonPuskOscIris120.REASON_Fmin, "Причина пуска: Fmin"},
            {ReasonPuskOscIris120.REASON_do, "Причина пуска: DI. "}, //DI
            {((ReasonPuskOscIris120)(128+1)), "Причина пуска: DI1. "},
            {((ReasonPuskOscIris120)(128+2)), "Причина пуска: DI2. "},
            {((ReasonPuskOscIris120)(128+3)), "Причина пуска: DI3. "},
            {((ReasonPuskOscIris120)(128+4)), "Причина пуска: DI4. "},
            {((ReasonPuskOscIris120)(128+5)), "Причина пуска: DI5. "},
            {((ReasonPuskOscIris120)(128+6)), "Причина пуска: DI6. "},
            {((ReasonPuskOscIris120)(128+7)), "Причина пуска: DI7. "},
            {((ReasonPuskOscIris120)(128+8)), "Причина пуска: DI8. "},
            {((ReasonPuskOscIris120)(128+9)), "Причина пуска: DI9. "},
            {((ReasonPuskOscIris120)(128+10)), "Причина пуска: DI10. "},
            {((ReasonPuskOscIris120)(128+11)), "Причина пуска: DI11. "},
            {((ReasonPuskOscIris120)(128+12)), "Причина пуска: DI12. "},
            {((ReasonPuskOscIris120)(128+13)), "Причина пуска: DI13. "},
            {((ReasonPuskOscIris120)(128+14)), "Причина пуска: DI14. "},
         };

        /// <summary>
        /// Short tags for TDI_IRIS120, key for key matching ReasonListIris120; key 128+k gives "BP
        /// DI № k".
        /// </summary>
        public static Dictionary<ReasonPuskOscIris120, string> ReasonShortListIris120 = new Dictionary<ReasonPuskOscIris120, string>()
         {
            { ReasonPuskOscIris120.REASON_manual_start, "Manual" },
            {ReasonPuskOscIris120.REASON_max_i, "Imax"},
            {ReasonPuskOscIris120.REASON_min_i, "Imin "},
            {ReasonPuskOscIris120.REASON_max_3i0, "3I0max "},
            {ReasonPuskOscIris120.REASON_max_u, "Umax "},
            {ReasonPuskOscIris120.REASON_min_u, "Umin "},
            {ReasonPuskOscIris120.REASON_max_3u0, "3U0max"},
            {ReasonPuskOscIris120.REASON_I2max, "I2max"},
            {ReasonPuskOscIris120.REASON_DImax, "DImax"},
            {ReasonPuskOscIris120.REASON_U2max, "U2max"},
            {ReasonPuskOscIris120.REASON_Pmax, "Pmax"},
            {ReasonPuskOscIris120.REASON_Pmin, "Pmin"},
            {ReasonPuskOscIris120.REASON_Qmax, "Qmax"},
            {ReasonPuskOscIris120.REASON_Qmin, "Qmin"},
            {ReasonPuskOscIris120.REASON_Smax, "Smax"},
            {ReasonPuskOscIris120.REASON_Smin, "Smin"},
            {ReasonPuskOscIris120.REASON_DCosmin, "DCosmin"},
            {ReasonPuskOscIris120.REASON_DI2max, "DI2max"},
            {ReasonPuskOscIris120.REASON_D3I0max, "D3I0max"},
            {ReasonPuskOscIris120.REASON_DUmax, "DUmax"},
            {ReasonPuskOscIris120.REASON_Fmax, "Fmax"},
            {ReasonPuskOscIris120.REASON_Fmin, "Fmin"},
            {ReasonPuskOscIris120.REASON_do, "DI"},
            {((ReasonPuskOscIris120)(128+1)), "BP DI № 1"},
            {((ReasonPuskOscIris120)(128+2)), "BP DI № 2"},
            {((ReasonPuskOscIris120)(128+3)), "BP DI № 3"},
            {((ReasonPuskOscIris120)(128+4)), "BP DI № 4"},
            {((ReasonPuskOscIris120)(128+5)), "BP DI № 5"},
            {((ReasonPuskOscIris120)(128+6)), "BP DI № 6"},
            {((ReasonPuskOscIris120)(128+7)), "BP DI № 7"},
            {((ReasonPuskOscIris120)(128+8)), "BP DI № 8"},
            {((ReasonPuskOscIris120)(128+9)), "BP DI № 9"},
            {((ReasonPuskOscIris120)(128+10)), "BP DI № 10"},
            {((ReasonPuskOscIris120)(128+11)), "BP DI № 11"},
            {((ReasonPuskOscIris120)(128+12)), "BP DI № 12"},
            {((ReasonPuskOscIris120)(128+13)), "BP DI № 13"},
            {((ReasonPuskOscIris120)(128+14)), "BP DI № 14"},
         };

        /// <summary>
        /// Long texts for TDI_IRISDIN. These use the same enum as Iris120 but number inputs from 1
        /// at REASON_do, so key 128+k means input k+1, up to 128+15 for input 16. No input name is
        /// appended for this table.
        /// </summary>
        private Dictionary<ReasonPuskOscIris120, string> ReasonListIrisDin = new Dictionary<ReasonPuskOscIris120, string>()
         {
            { ReasonPuskOscIris120.REASON_manual_start, "Причина: Ручной пуск "},
            {ReasonPuskOscIris120.REASON_max_i, "Причина пуска: Imax "},
            {ReasonPuskOscIris120.REASON_min_i, "Причина пуска: Imin "},
            {ReasonPuskOscIris120.REASON_max_3i0, "Причина пуска: 3I0max "},
            {ReasonPuskOscIris120.REASON_max_u, "Причина пуска: Umax "},
            {ReasonPuskOscIris120.REASON_min_u, "Причина пуска: Umin "},
            {ReasonPuskOscIris120.REASON_max_3u0, "Причина пуска: 3U0max"},
            {ReasonPuskOscIris120.REASON_I2max, "Причина пуска: I2max"},
            {ReasonPuskOscIris120.REASON_DImax, "Причина пуска: DImax"},
            {ReasonPuskOscIris120.REASON_U2max, "Причина пуска: U2max"},
            {ReasonPuskOscIris120.REASON_Pmax, "Причина пуска: Pmax"},
            {ReasonPuskOscIris120.REASON_Pmin, "Причина пуска: Pmin"},
            {ReasonPuskOscIris120.REASON_Qmax, "Причина пуска: Qmax"},
            {ReasonPuskOscIris120.REASON_Qmin, "Причина пуска: Qmin"},
            {ReasonPuskOscIris120.REASON_Smax, "Причина пуска: Smax"},
            {ReasonPuskOscIris120.REASON_Smin, "Причина пуска: Smin"},
            {ReasonPuskOscIris120.REASON_DCosmin, "Причина пуска: DCosmin"},
            {ReasonPuskOscIris120.REASON_DI2max, "Причина пуска: DI2max"},
            {ReasonPuskOscIris120.REASON_D3I0max, "Причина пуска: D3I0max"},
            {ReasonPuskOscIris120.REASON_DUmax, "Причина пуска: DUmax"},
            {ReasonPuskOscIris120.REASON_do, "Причина пуска: Дискретный вход рюкзака № 1"}, //DI
            {((ReasonPuskOscIris120)(128+1)), "Причина пуска: Дискретный вход рюкзака № 2"},
            {((ReasonPuskOscIris120)(128+2)), "Причина пуска: Дискретный вход рюкзака № 3"},
            {((ReasonPuskOscIris120)(128+3)), "Причина пуска: Дискретный вход рюкзака № 4"},
            {((ReasonPuskOscIris120)(128+4)), "Причина пуска: Дискретный вход рюкзака № 5"},
            {((ReasonPuskOscIris120)(128+5)), "Причина пуска: Дискретный вход рюкзака № 6"},
            {((ReasonPuskOscIris120)(128+6)), "Причина пуска: Дискретный вход рюкзака № 7"},
            {((ReasonPuskOscIris120)(128+7)), "Причина пуска: Дискретный вход рюкзака № 8"},
            {((ReasonPuskOscIris120)(128+8)), "Причина пуска: Дискретный вход рюкзака № 9"},
            {((ReasonPuskOscIris120)(128+9)), "Причина пуска: Дискретный вход рюкзака № 10"},
            {((ReasonPuskOscIris120)(128+10)), "Причина пуска: Дискретный вход рюкзака № 11"},
            {((ReasonPuskOscIris120)(128+11)), "Причина пуска: Дискретный вход рюкзака № 12"},
            {((ReasonPuskOscIris120)(128+12)), "Причина пуска: Дискретный вход рюкзака № 13"},
            {((ReasonPuskOscIris120)(128+13)), "Причина пуска: Дискретный вход рюкзака № 14"},
            {((ReasonPuskOscIris120)(128+14)), "Причина пуска: Дискретный вход рюкзака № 15"},
            {((ReasonPuskOscIris120)(128+15)), "Причина пуска: Дискретный вход рюкзака № 16"},
         };

        /// <summary>
        /// Short tags for TDI_IRISDIN with the same shift as its long table: REASON_do gives "BP DI
        /// № 1" and 128+15 gives "BP DI № 16".
        /// </summary>
        public static Dictionary<ReasonPuskOscIris120, string> ReasonShortListIrisDin = new Dictionary<ReasonPuskOscIris120, string>()
         {
            { ReasonPuskOscIris120.REASON_manual_start, "Manual" },
            {ReasonPuskOscIris120.REASON_max_i, "Imax"},
            {ReasonPuskOscIris120.REASON_min_i, "Imin "},
            {ReasonPuskOscIris120.REASON_max_3i0, "3I0max "},
            {ReasonPuskOscIris120.REASON_max_u, "Umax "},
            {ReasonPuskOscIris120.REASON_min_u, "Umin "},
            {ReasonPuskOscIris120.REASON_max_3u0, "3U0max"},
            {ReasonPuskOscIris120.REASON_I2max, "I2max"},
            {ReasonPuskOscIris120.REASON_DImax, "DImax"},
            {ReasonPuskOscIris120.REASON_U2max, "U2max"},
            {ReasonPuskOscIris120.REASON_Pmax, "Pmax"},
            {ReasonPuskOscIris120.REASON_Pmin, "Pmin"},
            {ReasonPuskOscIris120.REASON_Qmax, "Qmax"},
            {ReasonPuskOscIris120.REASON_Qmin, "Qmin"},
            {ReasonPuskOscIris120.REASON_Smax, "Smax"},
            {ReasonPuskOscIris120.REASON_Smin, "Smin"},
            {ReasonPuskOscIris120.REASON_DCosmin, "DCosmin"},
            {ReasonPuskOscIris120.REASON_DI2max, "DI2max"},
            {ReasonPuskOscIris120.REASON_D3I0max, "D3I0max"},
            {ReasonPuskOscIris120.REASON_DUmax, "DUmax"},
            {ReasonPuskOscIris120.REASON_do, "BP DI № 1"},
            {((ReasonPuskOscIris120)(128+1)), "BP DI № 2"},
            {((ReasonPuskOscIris120)(128+2)), "BP DI № 3"},
            {((ReasonPuskOscIris120)(128+3)), "BP DI № 4"},
            {((ReasonPuskOscIris120)(128+4)), "BP DI № 5"},
            {((ReasonPuskOscIris120)(128+5)), "BP DI № 6"},
            {((ReasonPuskOscIris120)(128+6)), "BP DI № 7"},
            {((ReasonPuskOscIris120)(128+7)), "BP DI № 8"},
            {((ReasonPuskOscIris120)(128+8)), "BP DI № 9"},
            {((ReasonPuskOscIris120)(128+9)), "BP DI № 10"},
            {((ReasonPuskOscIris120)(128+10)), "BP DI № 11"},
            {((ReasonPuskOscIris120)(128+11)), "BP DI № 12"},
            {((ReasonPuskOscIris120)(128+12)), "BP DI № 13"},
            {((ReasonPuskOscIris120)(128+13)), "BP DI № 14"},
            {((ReasonPuskOscIris120)(128+14)), "BP DI № 15"},
            {((ReasonPuskOscIris120)(128+15)), "BP DI № 16"},
         };

        // 0x80 - если сработал DO 0x80+nDI - если сработал nDI
        public static Dictionary<ReasonPuskOscNinja, string> ReasonListNinja = new Dictionary<ReasonPuskOscNinja, string>()
        {
           { ReasonPuskOscNinja.REASON_manual_start, "Причина: Ручной пуск"},
           {ReasonPuskOscNinja.REASON_MAX_I_OSC, "Причина пуска: Imax"},
           {ReasonPuskOscNinja.REASON_MAX_U_OSC, "Причина пуска: Umax"},
           {ReasonPuskOscNinja.REASON_MIN_I_OSC, "Причина пуска: Imin"},
           {ReasonPuskOscNinja.REASON_MIN_U_OSC, "Причина пуска: Umin"},
            {ReasonPuskOscNinja.REASON_do, "Причина пуска: Дискретный вход рюкзака № 1"}, //DI
            {((ReasonPuskOscNinja)(128+1)), "Причина пуска: Дискретный вход рюкзака № 2"},
            {((ReasonPuskOscNinja)(128+2)), "Причина пуска: Дискретный вход рюкзака № 3"},
            {((ReasonPuskOscNinja)(128+3)), "Причина пуска: Дискретный вход рюкзака № 4"},
            {((ReasonPuskOscNinja)(128+4)), "Причина пуска: Дискретный вход рюкзака № 5"},
            {((ReasonPuskOscNinja)(128+5)), "Причина пуска: Дискретный вход рюкзака № 6"},
            {((ReasonPuskOscNinja)(128+6)), "Причина пуска: Дискретный вход рюкзака № 7"},
            {((ReasonPuskOscNinja)(128+7)), "Причина пуска: Дискретный вход рюкзака № 8"},
            {((ReasonPuskOscNinja)(128+8)), "Причина пуска: Дискретный вход рюкзака № 9"},
            {((ReasonPuskOscNinja)(128+9)), "Причина пуска: Дискретный вход рюкзака № 10"},
            {((ReasonPuskOscNinja)(128+10)), "Причина пуска: Дискретный вход рюкзака № 11"},
            {((ReasonPuskOscNinja)(128+11)), "Причина пуска: Дискретный вход рюкзака № 12"},
            {((ReasonPuskOscNinja)(128+12)), "Причина пуска: Дискретный вход рюкзака № 13"},
            {((ReasonPuskOscNinja)(128+13)), "Причина пуска: Дискретный вход рюкзака № 14"},
        };

        /// <summary>
        /// Short tags for TDI_NINJA. They follow the IrisDin numbering: REASON_do is input 1 and
        /// 128+13 is input 14, so 14 inputs are covered.
        /// </summary>
        public static Dictionary<ReasonPuskOscNinja, string> ReasonShortListNinja = new Dictionary<ReasonPuskOscNinja, string>()
        {
           { ReasonPuskOscNinja.REASON_manual_start, "Manual"},
           {ReasonPuskOscNinja.REASON_MAX_I_OSC, "Imax"},
           {ReasonPuskOscNinja.REASON_MAX_U_OSC, "Umax"},
           {ReasonPuskOscNinja.REASON_MIN_I_OSC, "Imin"},
           {ReasonPuskOscNinja.REASON_MIN_U_OSC, "Umin"},
            {ReasonPuskOscNinja.REASON_do, "BP DI № 1"}, //DI
            {((ReasonPuskOscNinja)(128+1)), "BP DI № 2"},
            {((ReasonPuskOscNinja)(128+2)), "BP DI № 3"},
            {((ReasonPuskOscNinja)(128+3)), "BP DI № 4"},
            {((ReasonPuskOscNinja)(128+4)), "BP DI № 5"},
            {((ReasonPuskOscNinja)(128+5)), "BP DI № 6"},
            {((ReasonPuskOscNinja)(128+6)), "BP DI № 7"},
            {((ReasonPuskOscNinja)(128+7)), "BP DI № 8"},
            {((ReasonPuskOscNinja)(128+8)), "BP DI № 9"},
            {((ReasonPuskOscNinja)(128+9)), "BP DI № 10"},
            {((ReasonPuskOscNinja)(128+10)), "BP DI № 11"},
            {((ReasonPuskOscNinja)(128+11)), "BP DI № 12"},
            {((ReasonPuskOscNinja)(128+12)), "BP DI № 13"},
            {((ReasonPuskOscNinja)(128+13)), "BP DI № 14"},
        };

        /// <summary>
        /// Leaves every field at its default: zero numbers, DateTime.MinValue and null strings.
        /// </summary>
        public OscillInfomations()
        {
        }

        /// <summary>
        /// Maps a reason code to a short tag through the static table for the device type. Only
        /// static tables are read, so the result does not depend on instance state. Example:
        /// TDI_IRIS120 with reason 131 finds key 128+3 and returns "BP DI № 3". The same 131 under
        /// TDI_IRISDIN returns "BP DI № 4".
        /// </summary>
        public string CalcReaspnShort(TypeDeviceIris typeDeviceIris, int reason)
        {
            // Returned unchanged when the device type has no case below or the code is missing
            // from the chosen table.
            string str = "Unknown";

            // Casting the int to an enum type never fails, even for undefined values. ContainsKey
            // guards each indexer, which would throw KeyNotFoundException on a missing key.
            switch (typeDeviceIris)
            {
                case TypeDeviceIris.TDI_1:
                    if (OscillInfomations.ReasonShortList.ContainsKey((ReasonPuskOsc)reason))
                        str = OscillInfomations.ReasonShortList[(ReasonPuskOsc)reason];
                    break;

                // TDI_NEW uses a wider enum than TDI_1, so the cast target must match the table or
                // the lookup misses.
                case TypeDeviceIris.TDI_NEW:
                    if (OscillInfomations.ReasonShortListNew.ContainsKey((ReasonPuskOscNewVershion)reason))
                        str = OscillInfomations.ReasonShortListNew[(ReasonPuskOscNewVershion)reason];
                    break;

                case TypeDeviceIris.TDI_NINJA:
                    if (OscillInfomations.ReasonShortListNinja.ContainsKey((ReasonPuskOscNinja)reason))
                        str = OscillInfomations.ReasonShortListNinja[(ReasonPuskOscNinja)reason];
                    break;

                case TypeDeviceIris.TDI_IRIS120:
                    if (OscillInfomations.ReasonShortListIris120.ContainsKey((ReasonPuskOscIris120)reason))
                        str = OscillInfomations.ReasonShortListIris120[(ReasonPuskOscIris120)reason];
                    break;

                // Iris120 and IrisDin share one enum type but have separate tables, so the same
                // byte yields different text; REASON_do gives "DI" here only under Iris120.
                case TypeDeviceIris.TDI_IRISDIN:
                    if (OscillInfomations.ReasonShortListIrisDin.ContainsKey((ReasonPuskOscIris120)reason))
                        str = OscillInfomations.ReasonShortListIrisDin[(ReasonPuskOscIris120)reason];
                    break;
            }

            return str;
        }


        /// <summary>
        /// Maps a reason code to a long Russian text through the device type's table. For
        /// TDI_IRIS120 only, it may append a caller-supplied input name. DiNameList is ignored for
        /// every other device type and may be null.
        /// </summary>
        public string CalcReaspnLong(TypeDeviceIris typeDeviceIris, int reason, List<string> DiNameList=null)
        {
            // Same fallback as the short lookup, so an unknown code gives "Unknown" in both
            // strings.
            string str = "Unknown";

            switch (typeDeviceIris)
            {
                case TypeDeviceIris.TDI_1:
                    if (ReasonList.ContainsKey((ReasonPuskOsc)reason))
                        str = ReasonList[(ReasonPuskOsc)reason];
                    break;

                case TypeDeviceIris.TDI_NEW:
                    if (ReasonListNew.ContainsKey((ReasonPuskOscNewVershion)reason))
                        str = ReasonListNew[(ReasonPuskOscNewVershion)reason];
                    break;

                case TypeDeviceIris.TDI_NINJA:
                    // ReasonListNinja is static, unlike the other long tables, but is looked up
                    // the same way.
                    if (ReasonListNinja.ContainsKey((ReasonPuskOscNinja)reason))
                        str = ReasonListNinja[(ReasonPuskOscNinja)reason];
                    break;

                case TypeDeviceIris.TDI_IRIS120:
                    // The name suffix is attempted only when the code is in the table, so an
                    // unknown code never picks up an input name.
                    if (ReasonListIris120.ContainsKey((ReasonPuskOscIris120)reason))
                    {
                        str = ReasonListIris120[(ReasonPuskOscIris120)reason];

                        // Index into DiNameList taken straight from the reason. For reason 131, n
                        // is 3, so the text "Причина пуска: DI3. " is followed by DiNameList[3].
                        // Index 0 would belong to reason 128.
                        int n = (reason - 128);
                        // Skips the suffix for codes below 128 (negative n), for a null list, and
                        // for a list too short to hold index n. In those cases the table text is
                        // returned alone.
                        if ((n >= 0) && (DiNameList!=null) && (n<DiNameList.Count))
                        {
                            str += DiNameList[n];
                        }
                    }
                    break;

                // IrisDin input texts already carry their number, and no name is appended even
                // when DiNameList is given.
                case TypeDeviceIris.TDI_IRISDIN:
                    if (ReasonListIrisDin.ContainsKey((ReasonPuskOscIris120)reason))
                        str = ReasonListIrisDin[(ReasonPuskOscIris120)reason];
                    break;
            }
            return str;
        }

        /// <summary>
        /// Parses one header from data starting at offset. Fields are read in a fixed order, and
        /// offset is a local copy that moves past each one. The reason byte is decoded to both
        /// strings. The header is accepted only if the limits hold; otherwise the constructor
        /// throws. Example at offset 0: timestamp bytes 0..7, duration 8..11, size 12..15, reason
        /// 16, record number 17..18.
        /// </summary>
        public OscillInfomations(byte[] data, int offset, TypeDeviceIris typeDeviceIris, List<string> DiNameList=null)
        {
            // Set true only after the length check and both limit checks pass; any other path ends
            // in the exception below.
            Boolean bOk = false;
            ulong test = 0;

            // Compares the whole array length with the constant, not the bytes left after offset.
            // With a non-zero offset the caller must make sure 19 bytes remain past it.
            if (data.Length >= OscillInfomations.CountByteOscillograms)
            {
                test = Convert.GetDDWordInd(data, offset); //4 byte
                dateTimeFile = Convert.FromUnixTime(test);
                // Advancing by 8 means the timestamp takes 8 bytes, so the duration starts at
                // offset+8.
                offset += 8; //4 bytes - free

                durationOsc = (UInt32)Convert.GetDWordInd(data, offset); //4 byte
                offset += 4;

                sizeFile = (UInt32)Convert.GetDWordInd(data, offset); //4 byte
                offset += 4;

                // Single byte, so reason is always 0..255 and a table key can be at most 255.
                reason = data[offset]; //1-byte
                // The long text is computed before the short one. Neither depends on the other or
                // on offset, so their order does not matter.
                reasonStr = CalcReaspnLong(typeDeviceIris, reason, DiNameList);
                reasonStrShort = CalcReaspnShort(typeDeviceIris, reason);
                offset += 1;

                // Last field read; the updated offset is not used after this.
                oscNum = (UInt16)Convert.GetWord(data, offset);
                offset += 2;

                // Both limits must hold. Duration 59999 with size 65536 passes. Duration 60000 or
                // size 65537 fails, and the constructor throws even though every field is already
                // set.
                if ((durationOsc<60000)&&(sizeFile<=65536))
                    bOk = true;
            }

            // A plain Exception is thrown. A caller catching it gets no object, so the parsed
            // fields are lost.
            if (!bOk)
                throw new Exception("Not valid Osc header!");
        }

        /// <summary>
        /// Builds a header from known values without parsing; oscNum, reason and both reason
        /// strings stay at their defaults.
        /// </summary>
        public OscillInfomations(UInt32 sizeFile, UInt32 durationOsc, DateTime dateTimeFile)
        {
            this.sizeFile = sizeFile;
            this.durationOsc = durationOsc;
            this.dateTimeFile = dateTimeFile;
        }

    }

    /// <summary>
    /// Holds one maximeter record: a secondary value, a primary value and its timestamp, decoded
    /// from 16 bytes.
    /// </summary>
    public class Maximetr
    {
        /// <summary>
        /// Minimum total array length the constructor checks before reading; the fields take 4 + 4
        /// + 8 bytes.
        /// </summary>
        public const UInt32 CountByteMaxim = 16;

        public float primaryVal;
        public float secondaryVal;
        public DateTime dateTime;

        /// <summary>
        /// Reads the record starting at offset. Unlike the oscillogram parser it never throws on
        /// short input; it just leaves the fields unset.
        /// </summary>
        public Maximetr(byte[] data, int offset)
        {
            UInt64 test;

            // As with the oscillogram header, this compares the whole array, not the bytes after
            // offset. A short array leaves 0, 0 and DateTime.MinValue.
            if (data.Length >= Maximetr.CountByteMaxim)
            {
                // The secondary value comes first in the record and the primary second, which is
                // the reverse of the field declaration order.
                secondaryVal = Convert.GetFloat(data, offset); //4 byte
                offset += 4;

                primaryVal = Convert.GetFloat(data, offset); //4 byte
                offset += 4;

                // Starts 8 bytes into the record. It is converted by FromUnixTimeSec, a different
                // helper from the one the oscillogram header uses for its timestamp.
                test = Convert.GetDDWord(data, offset); //4 byte
                dateTime = Convert.FromUnixTimeSec(test);
            }
        }
    }
}
}
