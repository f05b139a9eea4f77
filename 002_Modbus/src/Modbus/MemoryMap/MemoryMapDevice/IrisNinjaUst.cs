/*
 * Builds, once per process, a lookup table that maps each IRIS-O setting id to a SettingsNew
 * entry, along with the id lists that pages read as groups. The static constructor fills
 * FastSettings and the group arrays first, then writes the table entry by entry with register
 * address, limits, step, divider and display hints. It ends with two loops that generate the three
 * DO blocks and their thresholds from id and address arithmetic. The table is indexed by enum
 * values cast to int, or by bare numbers, so its length bounds every id. Slots the constructor
 * never writes stay null, and an index written twice keeps the later entry. Callers read entries
 * through GetSetting or GetSettings.
 */
using System;

namespace Modbus.MemoryMap
{
public static partial class MemoryMapDevice
{
    /// <summary>
    /// Register map of the IRIS-O (Ninja) settings: the quick settings, the setting groups the
    /// pages read (s_pSETTINGS_*, in the shape of IrisO2Ust) and the rest of the table.
    /// Where the values of the quick settings come from:
    /// - the ids, and which one selects the input, from FastSettingsModelView: id 21 picks the
    ///   group of settings shown (0..3 one group, 4 and up groups 1 and 3), i1_nom (24) below
    ///   RANGE_I_NN_L shows I1n_low (30);
    /// - the input list "U1", "U2", "I1", "I2", "U2+I2", "I2+U2" and its range 0..5 from the input setting
    ///   of the O2 map (IrisO2Ust, IRISO2_ID_SET_SYS_RS485) and the settings page (4 = U2:I2,
    ///   4 and 5 = combined);
    /// - the range lists from NinjaSettings_ModelView (listValU1, listValU2, listValI1, listValI2,
    ///   listValDimU1, listValDimI1), their dimensions and groups from the same lists in IrisO2Ust;
    /// - the other entries of each group (primary value, its lower end, the shown dimension) and
    ///   every address, limit, divider and size from the entries of IrisO2Ust with the same
    ///   name or group (user_u0/u1, user_i0/i1, user_u0_MIN, SYS_d_nm, SYS_d_nm_auto2).
    /// The code gives nothing more for them: the step of each is 1.
    /// The other settings: the groups are those the pages read together (s_pSETTINGS_2 in the
    /// order the monitoring page maps by position, MASKS_DI the DI page's list, PO_OSC one row per
    /// IdPoNinja as the DO thresholds below); the lists of choices, sizes and ranges follow from
    /// how the pages use each value (the colour 0..2, the line types of ListUstLn, OSC_SPEED
    /// 0..3, the Bluetooth name in Blynk_IR_Message_1..3 at the name's registers 976..981 as text
    /// of four bytes). Where the code says nothing, a setting is one register 0..65535 (a flag
    /// 0..1; a mask, an address or a text two registers) with divider 1, and the addresses run
    /// from 0x300 in the order of the groups, around those of the other settings.
    /// </summary>
    public static class IrisNinjaUst {
        /// <summary>
        /// Holds ids, not entries; a reader resolves each one through GetSetting. The array is
        /// public and writable, so replacing or editing it changes what every later reader sees.
        /// </summary>
        public static IrisNinjaIdUst[] FastSettings;
        /// <summary>
        /// Filled by the static constructor with DO1's four threshold ids in the order Umin, Imin,
        /// Umax, Imax, which is the order the threshold loop names them.
        /// </summary>
        public static IrisNinjaIdUst[] s_pSETTINGS_PO_DO1;
        /// <summary>
        /// DO2's thresholds, which the threshold loop writes at registers 0x488, 0x48A, 0x48C and
        /// 0x48E.
        /// </summary>
        public static IrisNinjaIdUst[] s_pSETTINGS_PO_DO2;
        /// <summary>
        /// DO3's thresholds, which the threshold loop writes at registers 0x490 through 0x496.
        /// </summary>
        public static IrisNinjaIdUst[] s_pSETTINGS_PO_DO3;
        /// <summary>
        /// Each array lists ids in the order a page reads or shows them and carries no entries
        /// itself, so a listed id with no table entry resolves to null through GetSetting.
        /// </summary>
        public static IrisNinjaIdUst[] s_pSETTINGS_1_1, s_pSETTINGS_2, s_pSETTINGS_2_1, s_pSETTINGS_3, s_pSETTINGS_3_1, s_pSETTINGS_4, s_pSETTINGS_6,
            s_pSETTINGS_7, s_pSETTINGS_8, s_pSETTINGS_101addition, s_pSETTINGS_ETH104, s_pSETTINGS_PO_OSC, s_pSETTINGS_MASKS_DI;

        #region Comp Data

        /// <summary>
        /// Indexed by the numeric value of an IrisNinjaIdUst or NINJA_ID_SETTINGS member, or by a
        /// bare number for the hardware options. Its length is fixed at allocation, one past
        /// NINJA_ID_SET_REG_RUKZAK_INTERFACE.
        /// </summary>
        private static SettingsNew[] AddrToUst;

        /// <summary>
        /// Casts the id to its number and indexes the table directly. An id above
        /// NINJA_ID_SET_REG_RUKZAK_INTERFACE throws IndexOutOfRangeException, and an id the
        /// constructor never assigned returns null, so callers must check the result before reading
        /// fields.
        /// </summary>
        public static SettingsNew GetSetting(IrisNinjaIdUst ivaId) {
            return AddrToUst[(int)ivaId];
        }

        /// <summary>
        /// Serves callers that hold raw numbers, such as the hardware options assigned by number
        /// below. The same bounds and null rules apply.
        /// </summary>
        public static SettingsNew GetSetting(int ivaId) {
            return AddrToUst[ivaId];
        }

        /// <summary>
        /// Returns the table itself, indexed by id.
        /// </summary>
        public static SettingsNew[] GetSettings() {
            // Callers get the live array, not a copy. Replacing an element through it changes what
            // GetSetting returns for everyone, and unassigned slots come back as null.
            return AddrToUst;
        }

        /// <summary>
        /// Runs once, before the first use of any static member of the class. The group lists only
        /// hold ids, so they do not depend on the table being filled. Within the table, any index
        /// written twice keeps the later entry, and the DO loops run last.
        /// </summary>
        static IrisNinjaUst() {

            #region Быстрый доступ

            // The order is the order in which the device list shows them and in which a search
            // hands them over (DevData.FastSettings).
            FastSettings = new IrisNinjaIdUst[]
            {
                IrisNinjaIdUst.NINJA_ID_SET_In,
                IrisNinjaIdUst.NINJA_ID_SET_U1n,
                IrisNinjaIdUst.NINJA_ID_SET_DISP_P_1U,
                IrisNinjaIdUst.NINJA_ID_SET_u1_nom,
                IrisNinjaIdUst.NINJA_ID_SET_U2n,
                IrisNinjaIdUst.NINJA_ID_SET_u2_nom,
                IrisNinjaIdUst.NINJA_ID_SET_I1n_low,
                IrisNinjaIdUst.NINJA_ID_SET_I1n,
                IrisNinjaIdUst.NINJA_ID_SET_DISP_P_1I,
                IrisNinjaIdUst.NINJA_ID_SET_i1_nom,
                IrisNinjaIdUst.NINJA_ID_SET_I2n,
                IrisNinjaIdUst.NINJA_ID_SET_i2_nom
            };

            #endregion

            #region Группы уставок

            // Holds one range setting per input group: u1_nom in group 0, u2_nom in 1, i1_nom in 2
            // and i2_nom in 3, matching the groupID values of their entries below.
            s_pSETTINGS_1_1 = new[] { IrisNinjaIdUst.NINJA_ID_SET_u1_nom, IrisNinjaIdUst.NINJA_ID_SET_u2_nom, IrisNinjaIdUst.NINJA_ID_SET_i1_nom, IrisNinjaIdUst.NINJA_ID_SET_i2_nom };
            // The monitoring page maps values by position in this list, so inserting or swapping
            // an id shifts every later value into the wrong field.
            s_pSETTINGS_2 = new[] { IrisNinjaIdUst.s2_pNINJA_MODE, IrisNinjaIdUst.s2_pSeparateADC, IrisNinjaIdUst.s2_pDCmode, IrisNinjaIdUst.s2_dwMul, IrisNinjaIdUst.s2_pASK_ON, IrisNinjaIdUst.s2_pK_AUTO, IrisNinjaIdUst.s2_pKt, IrisNinjaIdUst.s2_pCheckKT, IrisNinjaIdUst.s2_cUstU1, IrisNinjaIdUst.s2_cUstI1 };
            // Mixes the three-colour choice settings (0..2) with percentage settings that use
            // divider 10; each entry below gives the exact limits.
            s_pSETTINGS_2_1 = new[] { IrisNinjaIdUst.RANGE_MIN_DISPLAY_U1, IrisNinjaIdUst.RANGE_MIN_DISPLAY_U2, IrisNinjaIdUst.RANGE_MIN_DISPLAY_I1, IrisNinjaIdUst.RANGE_MIN_DISPLAY_I1_OFFSET, IrisNinjaIdUst.RANGE_MIN_DISPLAY_I2, IrisNinjaIdUst.FIXED_INDICATION_POWER, IrisNinjaIdUst.ADC_CODE7_U3, IrisNinjaIdUst.ADC_CODE7_U4, IrisNinjaIdUst.ADC_CODE7_I1, IrisNinjaIdUst.ADC_CODE7_I2, IrisNinjaIdUst.ADC_CODE7_I1_OFFSET, IrisNinjaIdUst.PERC_RANGE_I1_1, IrisNinjaIdUst.PERC_RANGE_I1_2, IrisNinjaIdUst.PERC_RANGE_I1_3, IrisNinjaIdUst.PERC_RANGE_U1_1, IrisNinjaIdUst.PERC_RANGE_U1_2, IrisNinjaIdUst.PERC_RANGE_U1_3, IrisNinjaIdUst.PERC_RANGE_U1_4, IrisNinjaIdUst.PERC_RANGE_U1_5, IrisNinjaIdUst.PERC_RANGE_U2_1, IrisNinjaIdUst.CODE_INPUT_FOR_INDICATION_PS3_0, IrisNinjaIdUst.CODE_INPUT_FOR_INDICATION_PS3_1, IrisNinjaIdUst.UST_PS3_3, IrisNinjaIdUst.UST_PS3_430 };
            // The paired settings run plus first, then minus, which is also the order of their
            // registers from 0x31F to 0x32A.
            s_pSETTINGS_3 = new[] { IrisNinjaIdUst.TYPE_INPUT_PS3_PLUS_TOK, IrisNinjaIdUst.TYPE_INPUT_PS3_MINUS_TOK, IrisNinjaIdUst.RESISTOR_PS3_PLUS_TOK, IrisNinjaIdUst.RESISTOR_PS3_MINUS_TOK, IrisNinjaIdUst.TIME_MEMORY_PULSE_PLUS_TOK, IrisNinjaIdUst.TIME_MEMORY_PULSE_MINUS_TOK, IrisNinjaIdUst.DELAY_PLUS_TOK, IrisNinjaIdUst.DELAY_MINUS_TOK, IrisNinjaIdUst.PRESENCE_DIODE_PLUS_TOK, IrisNinjaIdUst.PRESENCE_DIODE_MINUS_TOK, IrisNinjaIdUst.DIRECTION_TRANSITION, IrisNinjaIdUst.CONDITION_INCLUDE_ACKNOWLEDGE_PS3_0, IrisNinjaIdUst.CONDITION_INCLUDE_ACKNOWLEDGE_PS3_1, IrisNinjaIdUst.ID_RATIO_KV3 };
            // Mixes 4-byte values (the rated primaries and the three *_Real values) with 2-byte
            // ones, so their addresses do not step evenly. When moving an entry, keep its address
            // and byteSize together.
            s_pSETTINGS_3_1 = new[] { IrisNinjaIdUst.Rated_Primary_Current_AC__0x1, IrisNinjaIdUst.CT_Conversion_Ratio, IrisNinjaIdUst.Rated_Primary_Voltage_AC__0x5, IrisNinjaIdUst.VT_Conversion_Ratio, IrisNinjaIdUst.Rated_Primary_Voltage_DC_KV__0x6, IrisNinjaIdUst.Rated_Secondary_Voltage_DC_V__0x7, IrisNinjaIdUst.Overload_Threshold, IrisNinjaIdUst.Negative_Polarity_I, IrisNinjaIdUst.Threshold_Negative_Polarity_I, IrisNinjaIdUst.Positive_Polarity_I, IrisNinjaIdUst.Threshold_Positive_Polarity_I, IrisNinjaIdUst.Negative_Polarity_U, IrisNinjaIdUst.Threshold_Negative_Polarity_U, IrisNinjaIdUst.Positive_Polarity_U, IrisNinjaIdUst.Threshold_Positive_Polarity_U, IrisNinjaIdUst.CT_DC_Real, IrisNinjaIdUst.VT_DC_Q_Real, IrisNinjaIdUst.CT_DC_Q_Real, IrisNinjaIdUst.Threshold_CT_DC_I, IrisNinjaIdUst.Threshold_NEG_CT_DC_I, IrisNinjaIdUst.Threshold_VT_DC_U, IrisNinjaIdUst.Threshold_NEG_VT_DC_U, IrisNinjaIdUst.Value_DC_KV_Divider, IrisNinjaIdUst.Value_DC_V_Divider, IrisNinjaIdUst.Frequency_Hz_Divider };
            // Each Label_* entry is four bytes of text (TypeUst 3) placed directly before the
            // value it heads.
            s_pSETTINGS_4 = new[] { IrisNinjaIdUst.Label_LVU_Threshold_mV, IrisNinjaIdUst.LVU_Threshold_mV, IrisNinjaIdUst.Label_LVU_Thrh_0_01, IrisNinjaIdUst.LVU_Thrh_0_01, IrisNinjaIdUst.Label_LVU_Thrh_0_1_50Hz, IrisNinjaIdUst.LVU_Thrh_0_1_50Hz, IrisNinjaIdUst.Label_LVU_Thrh_0_1_60Hz, IrisNinjaIdUst.LVU_Thrh_0_1_60Hz, IrisNinjaIdUst.Threshold_50Hz, IrisNinjaIdUst.Threshold_60Hz, IrisNinjaIdUst.Threshold_LVU, IrisNinjaIdUst.Threshold_V_Div, IrisNinjaIdUst.Test_LVU_Indication, IrisNinjaIdUst.Threshold_Test_LVU, IrisNinjaIdUst.Calibration__0x83, IrisNinjaIdUst.Status_2_Word };
            // The list order is the display order, not the address order. Blynk_IR_Message_1..3
            // sit at 0x3D0..0x3D5, while messages 4..12 continue from 0x366.
            s_pSETTINGS_6 = new[] { IrisNinjaIdUst.Label_Bluetooth_Password, IrisNinjaIdUst.Factory_Predefined_Password, IrisNinjaIdUst.Blynk_IR_Message_1, IrisNinjaIdUst.Blynk_IR_Message_2, IrisNinjaIdUst.Blynk_IR_Message_3, IrisNinjaIdUst.Blynk_IR_Message_4, IrisNinjaIdUst.Blynk_IR_Message_5, IrisNinjaIdUst.Blynk_IR_Message_6, IrisNinjaIdUst.Blynk_IR_Message_7, IrisNinjaIdUst.Blynk_IR_Message_8, IrisNinjaIdUst.Blynk_IR_Message_9, IrisNinjaIdUst.Blynk_IR_Message_10, IrisNinjaIdUst.Blynk_IR_Message_11, IrisNinjaIdUst.Blynk_IR_Message_12, IrisNinjaIdUst.Blynk_Server_Address_3, IrisNinjaIdUst.Blynk_Server_Address_2, IrisNinjaIdUst.Blynk_Server_Address_1 };
            // Analog output settings first (flag, transmitted range, the two DAC points), then
            // analog input settings (flag, then input, output and transmitted min/max), in
            // register order 0x37B..0x386.
            s_pSETTINGS_101addition = new[] { IrisNinjaIdUst.Analog_Output, IrisNinjaIdUst.Low_Transmitted_Value, IrisNinjaIdUst.High_Transmitted_Value, IrisNinjaIdUst.DAC_OUT_4_MA, IrisNinjaIdUst.DAC_OUT_20_MA, IrisNinjaIdUst.Analog_Input, IrisNinjaIdUst.Min_Input_Param_Value, IrisNinjaIdUst.Max_Input_Param_Value, IrisNinjaIdUst.Min_Output_Param_Value, IrisNinjaIdUst.Max_Output_Param_Value, IrisNinjaIdUst.Min_Transmitted_Value, IrisNinjaIdUst.Max_Transmitted_Value };
            // Three pairs of measured input and output range for the analog outputs, with the id
            // before the range in each pair, matching registers 0xA0..0xA5.
            s_pSETTINGS_8 = new[] { IrisNinjaIdUst.NINJA_ID_SET_AO_meas_id1, IrisNinjaIdUst.NINJA_ID_SET_AO_meas_Range1, IrisNinjaIdUst.NINJA_ID_SET_AO_meas_id2, IrisNinjaIdUst.NINJA_ID_SET_AO_meas_Range2, IrisNinjaIdUst.NINJA_ID_SET_AO_meas_id3, IrisNinjaIdUst.NINJA_ID_SET_AO_meas_Range3 };
            // Network settings in register order 0x38D..0x3A3. The three uint32 entries near the
            // end take two registers each.
            s_pSETTINGS_ETH104 = new[] { IrisNinjaIdUst.DHCP_Mode, IrisNinjaIdUst.ModbusTCP_Mode, IrisNinjaIdUst.ETH_144, IrisNinjaIdUst.Factory_IP_Mod_Bus__0xA0, IrisNinjaIdUst.Factory_IP_Mod_Bus__0xA1, IrisNinjaIdUst.Factory_IP_Mod_Bus__0xA2, IrisNinjaIdUst.Factory_IP_Mod_Bus__0xA3, IrisNinjaIdUst.Factory_IP_Mod_Bus__0xA4, IrisNinjaIdUst.Factory_IP_Mod_Bus__0xA5, IrisNinjaIdUst.IP_Mask, IrisNinjaIdUst.IP_Mask_1, IrisNinjaIdUst.IP_Address, IrisNinjaIdUst.IP_Address_1, IrisNinjaIdUst.MAC_Address_0, IrisNinjaIdUst.MAC_Address_1, IrisNinjaIdUst.MAC_Address_2, IrisNinjaIdUst.eth0_ip_addr_static_uint32, IrisNinjaIdUst.eth0_ip_addr_mask_uint32, IrisNinjaIdUst.eth0_ip_addr_gateway_uint32, IrisNinjaIdUst.netd_ipset_flag_uint8 };
            // Four settings in contiguous registers 0x3A4..0x3A8; POFLAGSDO is 4 bytes and takes
            // two of them.
            s_pSETTINGS_7 = new[] { IrisNinjaIdUst.OSC_SPEED, IrisNinjaIdUst.POFLAGSDO, IrisNinjaIdUst.TYP_PITAN, IrisNinjaIdUst.TYPE_LINE };
            // Five 4-byte DI masks at 0x3A9..0x3B2, two registers each.
            s_pSETTINGS_MASKS_DI = new[] { IrisNinjaIdUst.NINJA_ID_SET_DI_StartOsc_mask, IrisNinjaIdUst.NINJA_ID_SET_DI_logic_reset_mask_max, IrisNinjaIdUst.NINJA_ID_SET_DI_logic_reset_mask_do1, IrisNinjaIdUst.NINJA_ID_SET_DI_logic_reset_mask_do2, IrisNinjaIdUst.NINJA_ID_SET_DI_logic_reset_mask_do3 };
            s_pSETTINGS_PO_OSC = new[] { IrisNinjaIdUst.NINJA_ID_SET_OSC_min_u, IrisNinjaIdUst.MIN_VAL_IN, IrisNinjaIdUst.NINJA_ID_SET_OSC_max_u, IrisNinjaIdUst.MIN_VAL_IZ };

            #endregion

            #region Compile Data

            // Sized by the highest id written, so an id above NINJA_ID_SET_REG_RUKZAK_INTERFACE
            // needs this bound raised. Every slot starts null, and only the slots assigned below
            // get an entry.
            AddrToUst = new SettingsNew[(int)NINJA_ID_SETTINGS.NINJA_ID_SET_REG_RUKZAK_INTERFACE + 1];

            // Group -1 is always shown; its value picks the group of the others.
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_In] = new SettingsNew(0x316, 0, 5, 1, 1) { ShortName = "Вход", groupID = -1, TypeUst = 4, ParamForCB = new string[] { "U1", "U2", "I1", "I2", "U2+I2", "I2+U2" } }; // #
            // The input ranges: an index into ParamForCB.
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_u1_nom] = new SettingsNew(0x311, 0, 5, 1, 1) { ShortName = "U1", Dimension = "мВ", groupID = 0, TypeUst = 4, ParamForCB = new string[] { "60", "75", "100", "150", "300", "500" } }; // #
            // Eight ranges, so the limit is 0..7. For every choice setting here that has a
            // ParamForCB list, the maximum equals the list length minus one, and it must grow when
            // the list does.
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_u2_nom] = new SettingsNew(0x312, 0, 7, 1, 1) { ShortName = "U2", Dimension = "В", groupID = 1, TypeUst = 4, ParamForCB = new string[] { "5", "10", "20", "50", "100", "200", "250", "500" } }; // #
            // Five choices, 0..4. Its groupID 2 ties it to DISP_P_1I, I1n and I1n_low, which are
            // the entries shown together when the input selects group 2.
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_i1_nom] = new SettingsNew(0x313, 0, 4, 1, 1) { ShortName = "I1", Dimension = "мА", groupID = 2, TypeUst = 4, ParamForCB = new string[] { "20", "4..20", "100", "200", "500" } }; // #
            // Two choices, limit 0..1, in group 3 together with I2n.
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_i2_nom] = new SettingsNew(0x314, 0, 1, 1, 1) { ShortName = "I2", Dimension = "А", groupID = 3, TypeUst = 4, ParamForCB = new string[] { "1", "5" } }; // #
            // The dimension the primary value is shown in.
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_DISP_P_1U] = new SettingsNew(0x327, 0, 1, 1, 1) { TypeUst = 4, DopTexBefore = "/", groupID = 0, ParamForCB = new string[] { "В", "А" } }; // #
            // Three dimension choices, where DISP_P_1U has two; DopTexBefore places a slash before
            // the unit.
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_DISP_P_1I] = new SettingsNew(0x328, 0, 2, 1, 1) { TypeUst = 4, DopTexBefore = "/", groupID = 2, ParamForCB = new string[] { "А", "В", "–" } }; // #
            // The primary values: 4 bytes each, two registers, so the addresses step by 2.
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_U1n] = new SettingsNew(0x40C, 0.06, 750000, 1, 1000) { byteSize = 4, ShortName = "U1", groupID = 0 }; // #
            // Divider 1 and a fixed "В" dimension, unlike U1n, so the raw register value is the
            // shown value. DopTexBefore " /" sets it apart from the range text.
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_U2n] = new SettingsNew(0x40E, 1, 750000, 1, 1) { byteSize = 4, ShortName = "U2", Dimension = "В", groupID = 1, DopTexBefore = " /" }; // #
            // Divider 100: raw 2 shows as 0.02, the lower limit, and raw 4000000 shows as 40000,
            // the upper limit.
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_I1n] = new SettingsNew(0x410, 0.02, 40000, 1, 100) { byteSize = 4, ShortName = "I1", groupID = 2 }; // #
            // Same shape as U2n: divider 1, fixed "А" dimension, group 3.
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_I2n] = new SettingsNew(0x412, 1, 40000, 1, 1) { byteSize = 4, ShortName = "I2", Dimension = "А", groupID = 3, DopTexBefore = " /" }; // #
            // The lower end of I1, signed.
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_I1n_low] = new SettingsNew(0x420, -40000, 40000, 1, 100) { byteSize = 4, ShortName = "I1min", groupID = 2, DopTexBefore = "..." }; // #

            // The hardware options NinjaInfo reads by number, the password (SetUst(20, …)) and the add-on module.
            AddrToUst[0] = new SettingsNew(0x3BB, 0, 1, 1, 1) { TypeUst = 1, ShortName = "RS-485" };
            // These bare numbers share the index space with enum ids. If any enum member used in
            // this constructor equals 0, 1, 2, 5, 6, 14 or 20, whichever assignment runs later
            // keeps the slot.
            AddrToUst[1] = new SettingsNew(0x3BC, 0, 8, 1, 1) { ShortName = "DI" };
            // One register at 0x3BD, limit 0..3.
            AddrToUst[2] = new SettingsNew(0x3BD, 0, 3, 1, 1) { ShortName = "DO" };
            // One register at 0x3BE, limit 0..999.
            AddrToUst[5] = new SettingsNew(0x3BE, 0, 999, 1, 1) { ShortName = "Типоразмер" };
            // One register at 0x3BF, limit 0..220, with "В" as its dimension.
            AddrToUst[6] = new SettingsNew(0x3BF, 0, 220, 1, 1) { ShortName = "Питание", Dimension = "В" };
            AddrToUst[14] = new SettingsNew(0x3C0, 0, 1, 1, 1) { TypeUst = 1, ShortName = "Шкала" };
            // Four digits, 0..9999, in one register at 0x3C1, separate from
            // Factory_Predefined_Password at 0x365.
            AddrToUst[20] = new SettingsNew(0x3C1, 0, 9999, 1, 1) { ShortName = "Пароль" };
            // The same six input choices as NINJA_ID_SET_In, keyed by the NINJA_ID_SETTINGS enum
            // rather than IrisNinjaIdUst.
            AddrToUst[(int)NINJA_ID_SETTINGS.NINJA_ID_SET_REG_RUKZAK_BPDATASET] = new SettingsNew(0x3C2, 0, 5, 1, 1) { TypeUst = 4, ParamForCB = new[] { "U1", "U2", "I1", "I2", "U2+I2", "I2+U2" } };
            // Its id fixes the table length, so writing any id above it throws.
            AddrToUst[(int)NINJA_ID_SETTINGS.NINJA_ID_SET_REG_RUKZAK_INTERFACE] = new SettingsNew(0x3C3, 0, 2, 1, 1) { TypeUst = 4 };

            // The groups, in their order.
            AddrToUst[(UInt16)IrisNinjaIdUst.s2_pSeparateADC] = new SettingsNew(0x300, 0, 2, 1, 1) { TypeUst = 4, ParamForCB = new[] { "Общий", "U", "I" } };
            // From 0x300 the group registers run upward one per setting, except that a 4-byte
            // entry takes two.
            AddrToUst[(UInt16)IrisNinjaIdUst.s2_dwMul] = new SettingsNew(0x301, 0, 1, 1, 1) { TypeUst = 1, ShortName = "×M" };
            AddrToUst[(UInt16)IrisNinjaIdUst.s2_pASK_ON] = new SettingsNew(0x302, 0, 1, 1, 1) { TypeUst = 1, ShortName = "×K" };
            AddrToUst[(UInt16)IrisNinjaIdUst.s2_pK_AUTO] = new SettingsNew(0x303, 0, 1, 1, 1) { TypeUst = 1, ShortName = "Kавто" };
            // The index 0..3 picks one of the four listed factors.
            AddrToUst[(UInt16)IrisNinjaIdUst.s2_pKt] = new SettingsNew(0x304, 0, 3, 1, 1) { TypeUst = 4, ParamForCB = new[] { "1", "10", "100", "1000" } };
            AddrToUst[(UInt16)IrisNinjaIdUst.s2_pCheckKT] = new SettingsNew(0x305, 0, 1, 1, 1) { TypeUst = 1, ShortName = "Kт" };
            // Each of these settings gets its own copy of the three-colour list, and the stored
            // index 0..2 selects an item from it.
            AddrToUst[(UInt16)IrisNinjaIdUst.FIXED_INDICATION_POWER] = new SettingsNew(0x306, 0, 2, 1, 1) { TypeUst = 4, ParamForCB = new[] { "Жёлтый", "Зелёный", "Красный" } };
            // ADC_CODE7_* and PERC_RANGE_I1_* reuse the same three colours in consecutive
            // registers 0x307..0x30E.
            AddrToUst[(UInt16)IrisNinjaIdUst.ADC_CODE7_U3] = new SettingsNew(0x307, 0, 2, 1, 1) { TypeUst = 4, ParamForCB = new[] { "Жёлтый", "Зелёный", "Красный" } };
            AddrToUst[(UInt16)IrisNinjaIdUst.ADC_CODE7_U4] = new SettingsNew(0x308, 0, 2, 1, 1) { TypeUst = 4, ParamForCB = new[] { "Жёлтый", "Зелёный", "Красный" } };
            AddrToUst[(UInt16)IrisNinjaIdUst.ADC_CODE7_I1] = new SettingsNew(0x309, 0, 2, 1, 1) { TypeUst = 4, ParamForCB = new[] { "Жёлтый", "Зелёный", "Красный" } };
            AddrToUst[(UInt16)IrisNinjaIdUst.ADC_CODE7_I2] = new SettingsNew(0x30A, 0, 2, 1, 1) { TypeUst = 4, ParamForCB = new[] { "Жёлтый", "Зелёный", "Красный" } };
            AddrToUst[(UInt16)IrisNinjaIdUst.ADC_CODE7_I1_OFFSET] = new SettingsNew(0x30B, 0, 2, 1, 1) { TypeUst = 4, ParamForCB = new[] { "Жёлтый", "Зелёный", "Красный" } };
            AddrToUst[(UInt16)IrisNinjaIdUst.PERC_RANGE_I1_1] = new SettingsNew(0x30C, 0, 2, 1, 1) { TypeUst = 4, ParamForCB = new[] { "Жёлтый", "Зелёный", "Красный" } };
            AddrToUst[(UInt16)IrisNinjaIdUst.PERC_RANGE_I1_2] = new SettingsNew(0x30D, 0, 2, 1, 1) { TypeUst = 4, ParamForCB = new[] { "Жёлтый", "Зелёный", "Красный" } };
            AddrToUst[(UInt16)IrisNinjaIdUst.PERC_RANGE_I1_3] = new SettingsNew(0x30E, 0, 2, 1, 1) { TypeUst = 4, ParamForCB = new[] { "Жёлтый", "Зелёный", "Красный" } };
            // Divider 10 gives tenths of a percent: raw 455 shows as 45.5 %.
            AddrToUst[(UInt16)IrisNinjaIdUst.PERC_RANGE_U1_1] = new SettingsNew(0x30F, 0, 100, 1, 10) { Dimension = "%" };
            AddrToUst[(UInt16)IrisNinjaIdUst.PERC_RANGE_U1_2] = new SettingsNew(0x310, 0, 100, 1, 10) { Dimension = "%" };
            // Jumps from 0x310 to 0x317 to go around the four range registers 0x311..0x314 and the
            // input register 0x316.
            AddrToUst[(UInt16)IrisNinjaIdUst.PERC_RANGE_U1_3] = new SettingsNew(0x317, 0, 100, 1, 10) { Dimension = "%" };
            AddrToUst[(UInt16)IrisNinjaIdUst.PERC_RANGE_U1_4] = new SettingsNew(0x318, 0, 100, 1, 10) { Dimension = "%" };
            AddrToUst[(UInt16)IrisNinjaIdUst.PERC_RANGE_U1_5] = new SettingsNew(0x319, 0, 100, 1, 10) { Dimension = "%" };
            AddrToUst[(UInt16)IrisNinjaIdUst.PERC_RANGE_U2_1] = new SettingsNew(0x31A, 0, 100, 1, 10) { Dimension = "%" };
            // The full unsigned 16-bit range, 0..65535, in one register.
            AddrToUst[(UInt16)IrisNinjaIdUst.CODE_INPUT_FOR_INDICATION_PS3_0] = new SettingsNew(0x31B, 0, 65535, 1, 1);
            // The only signed value in this run, −32768..32767, in one register.
            AddrToUst[(UInt16)IrisNinjaIdUst.CODE_INPUT_FOR_INDICATION_PS3_1] = new SettingsNew(0x31C, -32768, 32767, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.UST_PS3_3] = new SettingsNew(0x31D, 0, 65535, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.UST_PS3_430] = new SettingsNew(0x31E, 0, 65535, 1, 1);
            // Four choices: the single inputs, without the combined U2+I2 and I2+U2 of the input
            // list.
            AddrToUst[(UInt16)IrisNinjaIdUst.TYPE_INPUT_PS3_PLUS_TOK] = new SettingsNew(0x31F, 0, 3, 1, 1) { TypeUst = 4, ParamForCB = new[] { "U1", "U2", "I1", "I2" } };
            AddrToUst[(UInt16)IrisNinjaIdUst.TYPE_INPUT_PS3_MINUS_TOK] = new SettingsNew(0x320, 0, 3, 1, 1) { TypeUst = 4, ParamForCB = new[] { "U1", "U2", "I1", "I2" } };
            AddrToUst[(UInt16)IrisNinjaIdUst.RESISTOR_PS3_PLUS_TOK] = new SettingsNew(0x321, 0, 65535, 1, 1) { Dimension = "Ом" };
            AddrToUst[(UInt16)IrisNinjaIdUst.RESISTOR_PS3_MINUS_TOK] = new SettingsNew(0x322, 0, 65535, 1, 1) { Dimension = "Ом" };
            AddrToUst[(UInt16)IrisNinjaIdUst.TIME_MEMORY_PULSE_PLUS_TOK] = new SettingsNew(0x323, 0, 1, 1, 1) { TypeUst = 1 };
            AddrToUst[(UInt16)IrisNinjaIdUst.TIME_MEMORY_PULSE_MINUS_TOK] = new SettingsNew(0x324, 0, 1, 1, 1) { TypeUst = 1 };
            // At most 60000 ms (60 s), which still fits one 16-bit register.
            AddrToUst[(UInt16)IrisNinjaIdUst.DELAY_PLUS_TOK] = new SettingsNew(0x325, 0, 60000, 1, 1) { Dimension = "мс" };
            AddrToUst[(UInt16)IrisNinjaIdUst.DELAY_MINUS_TOK] = new SettingsNew(0x326, 0, 60000, 1, 1) { Dimension = "мс" };
            // Skips 0x327 and 0x328, which belong to DISP_P_1U and DISP_P_1I.
            AddrToUst[(UInt16)IrisNinjaIdUst.PRESENCE_DIODE_PLUS_TOK] = new SettingsNew(0x329, 0, 1, 1, 1) { TypeUst = 1 };
            AddrToUst[(UInt16)IrisNinjaIdUst.PRESENCE_DIODE_MINUS_TOK] = new SettingsNew(0x32A, 0, 1, 1, 1) { TypeUst = 1 };
            AddrToUst[(UInt16)IrisNinjaIdUst.DIRECTION_TRANSITION] = new SettingsNew(0x32B, 0, 1, 1, 1) { TypeUst = 1 };
            AddrToUst[(UInt16)IrisNinjaIdUst.CONDITION_INCLUDE_ACKNOWLEDGE_PS3_0] = new SettingsNew(0x32C, 0, 1, 1, 1) { TypeUst = 1 };
            AddrToUst[(UInt16)IrisNinjaIdUst.CONDITION_INCLUDE_ACKNOWLEDGE_PS3_1] = new SettingsNew(0x32D, 0, 1, 1, 1) { TypeUst = 1 };
            // Three choices, limit 0..2.
            AddrToUst[(UInt16)IrisNinjaIdUst.ID_RATIO_KV3] = new SettingsNew(0x32E, 0, 2, 1, 1) { TypeUst = 4, ParamForCB = new[] { "~/=", "~", "=" } };
            // The first 4-byte value in this run. It takes 0x32F and 0x330, so the next entry
            // starts at 0x331; the 0..0x7FFFFFFF limit keeps it non-negative.
            AddrToUst[(UInt16)IrisNinjaIdUst.Rated_Primary_Current_AC__0x1] = new SettingsNew(0x32F, 0, 0x7FFFFFFF, 1, 1) { byteSize = 4, Dimension = "А" };
            AddrToUst[(UInt16)IrisNinjaIdUst.CT_Conversion_Ratio] = new SettingsNew(0x331, 0, 65535, 1, 1);
            // Takes 0x332 and 0x333, so VT_Conversion_Ratio follows at 0x334.
            AddrToUst[(UInt16)IrisNinjaIdUst.Rated_Primary_Voltage_AC__0x5] = new SettingsNew(0x332, 0, 0x7FFFFFFF, 1, 1) { byteSize = 4, Dimension = "В" };
            AddrToUst[(UInt16)IrisNinjaIdUst.VT_Conversion_Ratio] = new SettingsNew(0x334, 0, 65535, 1, 1);
            // Divider 1000: raw 110000 shows as 110 kV.
            AddrToUst[(UInt16)IrisNinjaIdUst.Rated_Primary_Voltage_DC_KV__0x6] = new SettingsNew(0x335, 0, 0x7FFFFFFF, 1, 1000) { byteSize = 4, Dimension = "кВ" };
            AddrToUst[(UInt16)IrisNinjaIdUst.Rated_Secondary_Voltage_DC_V__0x7] = new SettingsNew(0x337, 0, 0x7FFFFFFF, 1, 1) { byteSize = 4, Dimension = "В" };
            // A percentage in one register, with no divider.
            AddrToUst[(UInt16)IrisNinjaIdUst.Overload_Threshold] = new SettingsNew(0x339, 0, 65535, 1, 1) { Dimension = "%" };
            // Polarity flags alternate with their thresholds, one register each, across
            // 0x33A..0x341.
            AddrToUst[(UInt16)IrisNinjaIdUst.Negative_Polarity_I] = new SettingsNew(0x33A, 0, 1, 1, 1) { TypeUst = 1 };
            AddrToUst[(UInt16)IrisNinjaIdUst.Threshold_Negative_Polarity_I] = new SettingsNew(0x33B, 0, 65535, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.Positive_Polarity_I] = new SettingsNew(0x33C, 0, 1, 1, 1) { TypeUst = 1 };
            AddrToUst[(UInt16)IrisNinjaIdUst.Threshold_Positive_Polarity_I] = new SettingsNew(0x33D, 0, 65535, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.Negative_Polarity_U] = new SettingsNew(0x33E, 0, 1, 1, 1) { TypeUst = 1 };
            AddrToUst[(UInt16)IrisNinjaIdUst.Threshold_Negative_Polarity_U] = new SettingsNew(0x33F, 0, 65535, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.Positive_Polarity_U] = new SettingsNew(0x340, 0, 1, 1, 1) { TypeUst = 1 };
            AddrToUst[(UInt16)IrisNinjaIdUst.Threshold_Positive_Polarity_U] = new SettingsNew(0x341, 0, 65535, 1, 1);
            // Three 4-byte values back to back at 0x342, 0x344 and 0x346.
            AddrToUst[(UInt16)IrisNinjaIdUst.CT_DC_Real] = new SettingsNew(0x342, 0, 0x7FFFFFFF, 1, 1) { byteSize = 4 };
            AddrToUst[(UInt16)IrisNinjaIdUst.VT_DC_Q_Real] = new SettingsNew(0x344, 0, 0x7FFFFFFF, 1, 1) { byteSize = 4 };
            AddrToUst[(UInt16)IrisNinjaIdUst.CT_DC_Q_Real] = new SettingsNew(0x346, 0, 0x7FFFFFFF, 1, 1) { byteSize = 4 };
            AddrToUst[(UInt16)IrisNinjaIdUst.Threshold_CT_DC_I] = new SettingsNew(0x348, 0, 65535, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.Threshold_NEG_CT_DC_I] = new SettingsNew(0x349, 0, 65535, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.Threshold_VT_DC_U] = new SettingsNew(0x34A, 0, 65535, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.Threshold_NEG_VT_DC_U] = new SettingsNew(0x34B, 0, 65535, 1, 1);
            // A lower limit of 1 keeps zero out of these three divider settings.
            AddrToUst[(UInt16)IrisNinjaIdUst.Value_DC_KV_Divider] = new SettingsNew(0x34C, 1, 65535, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.Value_DC_V_Divider] = new SettingsNew(0x34D, 1, 65535, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.Frequency_Hz_Divider] = new SettingsNew(0x34E, 1, 65535, 1, 1);
            // Four bytes of text over 0x34F and 0x350. The limits cover the full signed 32-bit
            // range, so any four-byte pattern is accepted.
            AddrToUst[(UInt16)IrisNinjaIdUst.Label_LVU_Threshold_mV] = new SettingsNew(0x34F, -0x80000000, 0x7FFFFFFF, 1, 1) { byteSize = 4, TypeUst = 3 };
            // The value this label heads, in mV, in one register at 0x351.
            AddrToUst[(UInt16)IrisNinjaIdUst.LVU_Threshold_mV] = new SettingsNew(0x351, 0, 65535, 1, 1) { Dimension = "мВ" };
            AddrToUst[(UInt16)IrisNinjaIdUst.Label_LVU_Thrh_0_01] = new SettingsNew(0x352, -0x80000000, 0x7FFFFFFF, 1, 1) { byteSize = 4, TypeUst = 3 };
            AddrToUst[(UInt16)IrisNinjaIdUst.LVU_Thrh_0_01] = new SettingsNew(0x354, 0, 65535, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.Label_LVU_Thrh_0_1_50Hz] = new SettingsNew(0x355, -0x80000000, 0x7FFFFFFF, 1, 1) { byteSize = 4, TypeUst = 3 };
            AddrToUst[(UInt16)IrisNinjaIdUst.LVU_Thrh_0_1_50Hz] = new SettingsNew(0x357, 0, 65535, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.Label_LVU_Thrh_0_1_60Hz] = new SettingsNew(0x358, -0x80000000, 0x7FFFFFFF, 1, 1) { byteSize = 4, TypeUst = 3 };
            AddrToUst[(UInt16)IrisNinjaIdUst.LVU_Thrh_0_1_60Hz] = new SettingsNew(0x35A, 0, 65535, 1, 1);
            // One-register flags run contiguously from 0x35B to 0x361.
            AddrToUst[(UInt16)IrisNinjaIdUst.Threshold_50Hz] = new SettingsNew(0x35B, 0, 1, 1, 1) { TypeUst = 1 };
            AddrToUst[(UInt16)IrisNinjaIdUst.Threshold_60Hz] = new SettingsNew(0x35C, 0, 1, 1, 1) { TypeUst = 1 };
            AddrToUst[(UInt16)IrisNinjaIdUst.Threshold_LVU] = new SettingsNew(0x35D, 0, 1, 1, 1) { TypeUst = 1 };
            AddrToUst[(UInt16)IrisNinjaIdUst.Threshold_V_Div] = new SettingsNew(0x35E, 0, 1, 1, 1) { TypeUst = 1 };
            AddrToUst[(UInt16)IrisNinjaIdUst.Test_LVU_Indication] = new SettingsNew(0x35F, 0, 1, 1, 1) { TypeUst = 1 };
            AddrToUst[(UInt16)IrisNinjaIdUst.Threshold_Test_LVU] = new SettingsNew(0x360, 0, 1, 1, 1) { TypeUst = 1 };
            AddrToUst[(UInt16)IrisNinjaIdUst.Calibration__0x83] = new SettingsNew(0x361, 0, 1, 1, 1) { TypeUst = 1 };
            // A full 16-bit word at 0x362.
            AddrToUst[(UInt16)IrisNinjaIdUst.Status_2_Word] = new SettingsNew(0x362, 0, 65535, 1, 1);
            // Text label over 0x363 and 0x364.
            AddrToUst[(UInt16)IrisNinjaIdUst.Label_Bluetooth_Password] = new SettingsNew(0x363, -0x80000000, 0x7FFFFFFF, 1, 1) { byteSize = 4, TypeUst = 3 };
            // Four digits, 0..9999, at 0x365, which is right after the label.
            AddrToUst[(UInt16)IrisNinjaIdUst.Factory_Predefined_Password] = new SettingsNew(0x365, 0, 9999, 1, 1);
            // 0x3D0 is 976, so together with 0x3D2 and 0x3D4 these three entries cover 976..981,
            // twelve bytes of text in all.
            AddrToUst[(UInt16)IrisNinjaIdUst.Blynk_IR_Message_1] = new SettingsNew(0x3D0, -0x80000000, 0x7FFFFFFF, 1, 1) { byteSize = 4, TypeUst = 3 };
            AddrToUst[(UInt16)IrisNinjaIdUst.Blynk_IR_Message_2] = new SettingsNew(0x3D2, -0x80000000, 0x7FFFFFFF, 1, 1) { byteSize = 4, TypeUst = 3 };
            AddrToUst[(UInt16)IrisNinjaIdUst.Blynk_IR_Message_3] = new SettingsNew(0x3D4, -0x80000000, 0x7FFFFFFF, 1, 1) { byteSize = 4, TypeUst = 3 };
            // Messages 4..12 resume at 0x366, right after the factory password, two registers each
            // up to 0x377.
            AddrToUst[(UInt16)IrisNinjaIdUst.Blynk_IR_Message_4] = new SettingsNew(0x366, -0x80000000, 0x7FFFFFFF, 1, 1) { byteSize = 4, TypeUst = 3 };
            AddrToUst[(UInt16)IrisNinjaIdUst.Blynk_IR_Message_5] = new SettingsNew(0x368, -0x80000000, 0x7FFFFFFF, 1, 1) { byteSize = 4, TypeUst = 3 };
            AddrToUst[(UInt16)IrisNinjaIdUst.Blynk_IR_Message_6] = new SettingsNew(0x36A, -0x80000000, 0x7FFFFFFF, 1, 1) { byteSize = 4, TypeUst = 3 };
            AddrToUst[(UInt16)IrisNinjaIdUst.Blynk_IR_Message_7] = new SettingsNew(0x36C, -0x80000000, 0x7FFFFFFF, 1, 1) { byteSize = 4, TypeUst = 3 };
            AddrToUst[(UInt16)IrisNinjaIdUst.Blynk_IR_Message_8] = new SettingsNew(0x36E, -0x80000000, 0x7FFFFFFF, 1, 1) { byteSize = 4, TypeUst = 3 };
            AddrToUst[(UInt16)IrisNinjaIdUst.Blynk_IR_Message_9] = new SettingsNew(0x370, -0x80000000, 0x7FFFFFFF, 1, 1) { byteSize = 4, TypeUst = 3 };
            AddrToUst[(UInt16)IrisNinjaIdUst.Blynk_IR_Message_10] = new SettingsNew(0x372, -0x80000000, 0x7FFFFFFF, 1, 1) { byteSize = 4, TypeUst = 3 };
            AddrToUst[(UInt16)IrisNinjaIdUst.Blynk_IR_Message_11] = new SettingsNew(0x374, -0x80000000, 0x7FFFFFFF, 1, 1) { byteSize = 4, TypeUst = 3 };
            AddrToUst[(UInt16)IrisNinjaIdUst.Blynk_IR_Message_12] = new SettingsNew(0x376, -0x80000000, 0x7FFFFFFF, 1, 1) { byteSize = 4, TypeUst = 3 };
            // Three one-register parts at 0x378..0x37A. They are listed 3, 2, 1 in both the group
            // and the addresses.
            AddrToUst[(UInt16)IrisNinjaIdUst.Blynk_Server_Address_3] = new SettingsNew(0x378, 0, 65535, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.Blynk_Server_Address_2] = new SettingsNew(0x379, 0, 65535, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.Blynk_Server_Address_1] = new SettingsNew(0x37A, 0, 65535, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.Analog_Output] = new SettingsNew(0x37B, 0, 1, 1, 1) { TypeUst = 1 };
            // Signed 16-bit limits, as for the other transmitted values. The DAC points and output
            // min/max that follow are unsigned.
            AddrToUst[(UInt16)IrisNinjaIdUst.Low_Transmitted_Value] = new SettingsNew(0x37C, -32768, 32767, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.High_Transmitted_Value] = new SettingsNew(0x37D, -32768, 32767, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.DAC_OUT_4_MA] = new SettingsNew(0x37E, 0, 65535, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.DAC_OUT_20_MA] = new SettingsNew(0x37F, 0, 65535, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.Analog_Input] = new SettingsNew(0x380, 0, 1, 1, 1) { TypeUst = 1 };
            AddrToUst[(UInt16)IrisNinjaIdUst.Min_Input_Param_Value] = new SettingsNew(0x381, -32768, 32767, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.Max_Input_Param_Value] = new SettingsNew(0x382, -32768, 32767, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.Min_Output_Param_Value] = new SettingsNew(0x383, 0, 65535, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.Max_Output_Param_Value] = new SettingsNew(0x384, 0, 65535, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.Min_Transmitted_Value] = new SettingsNew(0x385, -32768, 32767, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.Max_Transmitted_Value] = new SettingsNew(0x386, -32768, 32767, 1, 1);
            // The analog outputs' bindings lie where DiDoModelView reads them back (GetAosBpSettings, 160..).
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_AO_meas_id1] = new SettingsNew(0xA0, 0, 3, 1, 1) { TypeUst = 4, ParamForCB = new[] { "U1", "U2", "I1", "I2" } };
            // Range choice for each output: 0 is 4..20 mA and 1 is 0..20 mA. Each id/range pair
            // takes two adjacent registers, 0xA0 and 0xA1 for the first output.
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_AO_meas_Range1] = new SettingsNew(0xA1, 0, 1, 1, 1) { TypeUst = 4, ParamForCB = new[] { "4..20 мА", "0..20 мА" } };
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_AO_meas_id2] = new SettingsNew(0xA2, 0, 3, 1, 1) { TypeUst = 4, ParamForCB = new[] { "U1", "U2", "I1", "I2" } };
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_AO_meas_Range2] = new SettingsNew(0xA3, 0, 1, 1, 1) { TypeUst = 4, ParamForCB = new[] { "4..20 мА", "0..20 мА" } };
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_AO_meas_id3] = new SettingsNew(0xA4, 0, 3, 1, 1) { TypeUst = 4, ParamForCB = new[] { "U1", "U2", "I1", "I2" } };
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_AO_meas_Range3] = new SettingsNew(0xA5, 0, 1, 1, 1) { TypeUst = 4, ParamForCB = new[] { "4..20 мА", "0..20 мА" } };
            // Network flags, one register each, from 0x38D.
            AddrToUst[(UInt16)IrisNinjaIdUst.DHCP_Mode] = new SettingsNew(0x38D, 0, 1, 1, 1) { TypeUst = 1 };
            AddrToUst[(UInt16)IrisNinjaIdUst.ModbusTCP_Mode] = new SettingsNew(0x38E, 0, 1, 1, 1) { TypeUst = 1 };
            AddrToUst[(UInt16)IrisNinjaIdUst.ETH_144] = new SettingsNew(0x38F, 0, 1, 1, 1) { TypeUst = 1 };
            // Six values of 0..255, one per register, at 0x390..0x395.
            AddrToUst[(UInt16)IrisNinjaIdUst.Factory_IP_Mod_Bus__0xA0] = new SettingsNew(0x390, 0, 255, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.Factory_IP_Mod_Bus__0xA1] = new SettingsNew(0x391, 0, 255, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.Factory_IP_Mod_Bus__0xA2] = new SettingsNew(0x392, 0, 255, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.Factory_IP_Mod_Bus__0xA3] = new SettingsNew(0x393, 0, 255, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.Factory_IP_Mod_Bus__0xA4] = new SettingsNew(0x394, 0, 255, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.Factory_IP_Mod_Bus__0xA5] = new SettingsNew(0x395, 0, 255, 1, 1);
            // The mask and the address each span two 16-bit registers, and the MAC spans three,
            // across 0x396..0x39C.
            AddrToUst[(UInt16)IrisNinjaIdUst.IP_Mask] = new SettingsNew(0x396, 0, 65535, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.IP_Mask_1] = new SettingsNew(0x397, 0, 65535, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.IP_Address] = new SettingsNew(0x398, 0, 65535, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.IP_Address_1] = new SettingsNew(0x399, 0, 65535, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.MAC_Address_0] = new SettingsNew(0x39A, 0, 65535, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.MAC_Address_1] = new SettingsNew(0x39B, 0, 65535, 1, 1);
            AddrToUst[(UInt16)IrisNinjaIdUst.MAC_Address_2] = new SettingsNew(0x39C, 0, 65535, 1, 1);
            // 4-byte values at 0x39D, 0x39F and 0x3A1. Their limits are the full signed 32-bit
            // range.
            AddrToUst[(UInt16)IrisNinjaIdUst.eth0_ip_addr_static_uint32] = new SettingsNew(0x39D, -0x80000000, 0x7FFFFFFF, 1, 1) { byteSize = 4 };
            AddrToUst[(UInt16)IrisNinjaIdUst.eth0_ip_addr_mask_uint32] = new SettingsNew(0x39F, -0x80000000, 0x7FFFFFFF, 1, 1) { byteSize = 4 };
            AddrToUst[(UInt16)IrisNinjaIdUst.eth0_ip_addr_gateway_uint32] = new SettingsNew(0x3A1, -0x80000000, 0x7FFFFFFF, 1, 1) { byteSize = 4 };
            AddrToUst[(UInt16)IrisNinjaIdUst.netd_ipset_flag_uint8] = new SettingsNew(0x3A3, 0, 1, 1, 1) { TypeUst = 1 };
            // Four rates, 0..3, listed in register-value order rather than ascending frequency: 0
            // is 1000 Гц and 2 is 500 Гц.
            AddrToUst[(UInt16)IrisNinjaIdUst.OSC_SPEED] = new SettingsNew(0x3A4, 0, 3, 1, 1) { TypeUst = 4, ParamForCB = new[] { "1000 Гц", "2000 Гц", "500 Гц", "250 Гц" } };
            // Takes 0x3A5 and 0x3A6, so TYP_PITAN follows at 0x3A7.
            AddrToUst[(UInt16)IrisNinjaIdUst.POFLAGSDO] = new SettingsNew(0x3A5, 0, 0x7FFFFFFF, 1, 1) { byteSize = 4 };
            AddrToUst[(UInt16)IrisNinjaIdUst.TYP_PITAN] = new SettingsNew(0x3A7, 0, 2, 1, 1) { TypeUst = 4, ParamForCB = new[] { "~", "=", "—" } };
            // The same six choices as the input setting, in the same order.
            AddrToUst[(UInt16)IrisNinjaIdUst.TYPE_LINE] = new SettingsNew(0x3A8, 0, 5, 1, 1) { TypeUst = 4, ParamForCB = new[] { "U1", "U2", "I1", "I2", "U2+I2", "I2+U2" } };
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_DI_StartOsc_mask] = new SettingsNew(0x3A9, 0, 0x7FFFFFFF, 1, 1) { byteSize = 4 };
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_DI_logic_reset_mask_max] = new SettingsNew(0x3AB, 0, 0x7FFFFFFF, 1, 1) { byteSize = 4 };
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_DI_logic_reset_mask_do1] = new SettingsNew(0x3AD, 0, 0x7FFFFFFF, 1, 1) { byteSize = 4 };
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_DI_logic_reset_mask_do2] = new SettingsNew(0x3AF, 0, 0x7FFFFFFF, 1, 1) { byteSize = 4 };
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_DI_logic_reset_mask_do3] = new SettingsNew(0x3B1, 0, 0x7FFFFFFF, 1, 1) { byteSize = 4 };
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_OSC_min_u] = new SettingsNew(0x3B3, -600, 600, 1, 1000) { byteSize = 4, ShortName = "Umin" };
            AddrToUst[(UInt16)IrisNinjaIdUst.MIN_VAL_IN] = new SettingsNew(0x3B5, -6, 6, 1, 1000) { byteSize = 4, ShortName = "Imin" };
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_OSC_max_u] = new SettingsNew(0x3B7, -600, 600, 1, 1000) { byteSize = 4, ShortName = "Umax" };
            // Ends at 0x3B9..0x3BA, just below the hardware options at 0x3BB.
            AddrToUst[(UInt16)IrisNinjaIdUst.MIN_VAL_IZ] = new SettingsNew(0x3B9, -6, 6, 1, 1000) { byteSize = 4, ShortName = "Imax" };

            // The discrete outputs, laid out as the DO blocks of the O2 map (IrisO2Ust): DO n at
            // 0x500 + 0x10 * n in the order of ListSettingsDo, the masks 4 bytes; its thresholds at
            // 0x480 + 8 * n, signed 4 bytes at a factor of 1000.
            s_pSETTINGS_PO_DO1 = new[] { IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO1_PO_MIN_U, IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO1_PO_MIN_I, IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO1_PO_MAX_U, IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO1_PO_MAX_I };
            // These lists name the enum ids directly, while the threshold loop writes at offsets
            // from DO1_PO_MIN_U. Both refer to the same entries only while the enum keeps the
            // twelve threshold ids consecutive in DO1, DO2, DO3 order.
            s_pSETTINGS_PO_DO2 = new[] { IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO2_PO_MIN_U, IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO2_PO_MIN_I, IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO2_PO_MAX_U, IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO2_PO_MAX_I };
            s_pSETTINGS_PO_DO3 = new[] { IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO3_PO_MIN_U, IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO3_PO_MIN_I, IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO3_PO_MAX_U, IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO3_PO_MAX_I };
            // Ten field names. Index k matches the field's position within a DO block and its
            // register offset, up to the shift after k = 6.
            string[] doNames = { "Логика", "Тип срабатывания", "Тип возврата", "Инверсия", "Время срабатывания", "Время возврата", "Маска ПО", "Телеуправление", "Маска DI", "Инверсия DI" };
            // Builds three identical blocks; n moves the ids by 10 and the registers by 0x10 per
            // block.
            for (int n = 0; n < 3; n++)
            {
                // Relies on the enum laying out ten consecutive ids per DO starting at
                // IRIS_USTD_MOD_BK_DO1_LOGIC2, with DO2 and DO3 following directly. For n = 2 the
                // ids are LOGIC2 + 20..29 and the registers start at 0x520.
                int id = (int)IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO1_LOGIC2 + 10 * n, addr = 0x500 + 0x10 * n;
                for (int k = 0; k < 10; k++)
                {
                    // k = 6, 8 and 9 are masks with limit 0xFFFF. k = 4 and 5 are times with limit
                    // 9999 and divider 100. The other fields are flags limited to 0..1.
                    bool mask = k == 6 || k == 8 || k == 9, time = k == 4 || k == 5;
                    // k = 6 is the only 4-byte field, so fields 7..9 move one register up. For n =
                    // 1 the addresses are 0x510..0x516 for k = 0..6, then 0x518, 0x519 and 0x51A.
                    // With divider 100, a raw time of 250 shows as 2.5 s. Masks and times get
                    // TypeUst 0, flags get 1, and masks 8 and 9 stay 2 bytes.
                    AddrToUst[id + k] = new SettingsNew((ushort)(addr + k + (k > 6 ? 1 : 0)), 0, mask ? 0xFFFF : time ? 9999 : 1, 1, time ? 100u : 1u)
                        { byteSize = k == 6 ? 4 : 2, TypeUst = mask || time ? 0 : 1, LongName = doNames[k], ShortName = doNames[k], Dimension = time ? "с" : "" };
                }
                // Names in the same Umin, Imin, Umax, Imax order as the s_pSETTINGS_PO_DO lists,
                // so po[k] labels the k-th id of each list.
                string[] po = { "Umin", "Imin", "Umax", "Imax" };
                // Four 4-byte values per DO, 8 registers per block. For n = 2 and k = 3 the id is
                // PO_MIN_U + 11 and the address is 0x480 + 16 + 6 = 0x496. All four values get
                // limits ±600 and divider 1000.
                for (int k = 0; k < 4; k++)
                    AddrToUst[(int)IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO1_PO_MIN_U + 4 * n + k] = new SettingsNew((ushort)(0x480 + 8 * n + 2 * k), -600, 600, 1, 1000) { byteSize = 4, ShortName = po[k], LongName = po[k] };
            }

            #endregion
        }

        #endregion
    }
}
}
