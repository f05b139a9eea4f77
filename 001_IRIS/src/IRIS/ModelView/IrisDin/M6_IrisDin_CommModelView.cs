/*
 * Holds the editable communication settings of an IRIS DIN device for data binding and tracks
 * which interface has unsaved edits. The constructor builds one ModelSetting per device setting
 * id, with limits taken from the IrisDinUst memory map. It subscribes each setting's
 * PropertyChanged to the handler for its group: first RS485 port, second RS485 port, Ethernet, or
 * none. Those handlers raise per-interface dirty flags kept in one bool array indexed by
 * IrisDinInterface. UpdateEthDiag reads the Ethernet addresses in use, and IsVisibleIpError
 * combines them with the static settings. The BlName setter writes through the Modbus client
 * behind an access check that relies on SetMvCommon having supplied the shared view model.
 */
using IRIS.Model;
using Modbus.MemoryMap;
using Modbus.ModbusClientNS;
using System;
using System.Linq;
using System.Windows;

namespace IRIS.ModelView.IrisDin
{
    /// <summary>
    /// Edits made inside a ModelSetting reach this class only through its PropertyChanged
    /// subscription. The property setters here swap whole setting objects and raise a notification
    /// for the property name.
    /// </summary>
    public class M6_IrisDin_CommModelView : Notifier
    {
        /// <summary>
        /// Indexes the slots of isIfsSettingsChanged, so each value's position is also its array
        /// index, e.g. RS485_2 is slot 1 and ETH is slot 3.
        /// </summary>
        public enum IrisDinInterface
        {
            RS485_1,
            RS485_2,
            BLE,
            ETH,

            /// <summary>
            /// COUNT is not an interface but the array length. Any new interface must be added
            /// before it, or its index would fall outside isIfsSettingsChanged.
            /// </summary>
            COUNT,
        }

        /// <summary>
        /// Backing fields for the first RS485 port's protocol settings. The constructor fills every
        /// one of them and subscribes it to OnRs485_1_SettingsChanged. Being internal, they can be
        /// reassigned elsewhere in the assembly with no notification raised.
        /// </summary>
        internal ModelSetting TypeProtocol_, BgPeriodSynch_, TimeSynch_, ChAddr_, AsduAddr_, ChLen_, AsduLen_, AcceptTimeout_, RepeatTimeout_, CotLen_, IoaLen_, Aos101Type_, UseSingleCharACK_,
        ClearBufFlag_, LinkTimeout_, UseSpontaneous_, Db_i_, Db_i_rel_, Db_i_mA_, Db_i_mA_rel_flag_, Db_i_mA_rel_, 
        Db_u_, Db_u_rel_, Db_f_, Db_f_rel_, Db_power_, Db_power_rel_, Db_cosFi_, Db_cosFi_rel_, 
        Db_i_rel_flag_, Db_u_rel_flag_, Db_f_rel_flag_, Db_power_rel_flag_, Db_cosfi_rel_flag_;

        /// <summary>
        /// Builds all ModelSetting objects up front, so no ModelSetting-typed property returns null
        /// after construction. Each id goes through CreateSetting, and the handler passed with it
        /// decides which interface flag an edit sets. Creation order follows the interface groups,
        /// not the ids, so 94 and 314 sit among the 112 to 134 block.
        /// </summary>
        public M6_IrisDin_CommModelView()
        {
            // Each delegate is created once and shared, so every setting in a group subscribes the
            // same handler instance.
            System.ComponentModel.PropertyChangedEventHandler rs1 = OnRs485_1_SettingsChanged;
            System.ComponentModel.PropertyChangedEventHandler rs2 = OnRs485_2_SettingsChanged;
            System.ComponentModel.PropertyChangedEventHandler eth = OnEthSettingsChanged;

            // First RS485 port group: AddresMb_, SpeedMb_, Parity_, StopBits_ and the protocol
            // settings. An edit to any of them sets IsRs485_1_SettingsChanged.
            AddresMb_ = CreateSetting(112, rs1);
            SpeedMb_ = CreateSetting(113, rs1);
            Parity_ = CreateSetting(114, rs1);
            StopBits_ = CreateSetting(115, rs1);
            TypeProtocol_ = CreateSetting(94, rs1);
            ChAddr_ = CreateSetting(116, rs1);
            AsduAddr_ = CreateSetting(117, rs1);
            ChLen_ = CreateSetting(118, rs1);
            AsduLen_ = CreateSetting(119, rs1);
            AcceptTimeout_ = CreateSetting(122, rs1);
            RepeatTimeout_ = CreateSetting(123, rs1);
            CotLen_ = CreateSetting(120, rs1);
            IoaLen_ = CreateSetting(121, rs1);
            Aos101Type_ = CreateSetting(132, rs1);
            BgPeriodSynch_ = CreateSetting(133, rs1);
            TimeSynch_ = CreateSetting(134, rs1);
            UseSingleCharACK_ = CreateSetting(124, rs1);
            ClearBufFlag_ = CreateSetting(314, rs1);
            LinkTimeout_ = CreateSetting(125, rs1);
            UseSpontaneous_ = CreateSetting(126, rs1);
            Db_i_ = CreateSetting(127, rs1);
            Db_u_ = CreateSetting(128, rs1);
            Db_f_ = CreateSetting(129, rs1);
            Db_power_ = CreateSetting(130, rs1);
            Db_cosFi_ = CreateSetting(131, rs1);
            Db_i_rel_ = CreateSetting(316, rs1);
            Db_u_rel_ = CreateSetting(317, rs1);
            Db_f_rel_ = CreateSetting(318, rs1);
            Db_power_rel_ = CreateSetting(319, rs1);
            Db_cosFi_rel_ = CreateSetting(320, rs1);
            Db_i_rel_flag_ = CreateSetting(321, rs1);
            Db_u_rel_flag_ = CreateSetting(322, rs1);
            Db_f_rel_flag_ = CreateSetting(323, rs1);
            Db_power_rel_flag_ = CreateSetting(324, rs1);
            Db_cosfi_rel_flag_ = CreateSetting(325, rs1);
            Db_i_mA_ = CreateSetting(326, rs1);
            Db_i_mA_rel_ = CreateSetting(327, rs1);
            Db_i_mA_rel_flag_ = CreateSetting(328, rs1);

            // Second RS485 port group, which also holds the Bp port settings and
            // PpsEnabled_/PpsType_. An edit to any of them sets IsRs485_2_SettingsChanged.
            BpAddresMb_ = CreateSetting(334, rs2);
            BpSpeedMb_ = CreateSetting(335, rs2);
            BpParity_ = CreateSetting(336, rs2);
            BpStopBits_ = CreateSetting(337, rs2);
            PpsEnabled_ = CreateSetting(554, rs2);
            PpsType_ = CreateSetting(555, rs2);
            TypeProtocol_101_2_ = CreateSetting(401, rs2);
            ChAddr_101_2_ = CreateSetting(402, rs2);
            AsduAddr_101_2_ = CreateSetting(403, rs2);
            ChLen_101_2_ = CreateSetting(404, rs2);
            AsduLen_101_2_ = CreateSetting(405, rs2);
            AcceptTimeout_101_2_ = CreateSetting(408, rs2);
            RepeatTimeout_101_2_ = CreateSetting(409, rs2);
            CotLen_101_2_ = CreateSetting(406, rs2);
            IoaLen_101_2_ = CreateSetting(407, rs2);
            Aos101Type_101_2_ = CreateSetting(418, rs2);
            BgPeriodSynch_101_2_ = CreateSetting(419, rs2);
            TimeSynch_101_2_ = CreateSetting(420, rs2);
            UseSingleCharACK_101_2_ = CreateSetting(410, rs2);
            ClearBufFlag_101_2_ = CreateSetting(421, rs2);
            LinkTimeout_101_2_ = CreateSetting(411, rs2);
            UseSpontaneous_101_2_ = CreateSetting(412, rs2);
            Db_i_101_2_ = CreateSetting(413, rs2);
            Db_u_101_2_ = CreateSetting(414, rs2);
            Db_f_101_2_ = CreateSetting(415, rs2);
            Db_power_101_2_ = CreateSetting(416, rs2);
            Db_cosFi_101_2_ = CreateSetting(417, rs2);
            Db_i_rel_101_2_ = CreateSetting(423, rs2);
            Db_u_rel_101_2_ = CreateSetting(424, rs2);
            Db_f_rel_101_2_ = CreateSetting(425, rs2);
            Db_power_rel_101_2_ = CreateSetting(426, rs2);
            Db_cosFi_rel_101_2_ = CreateSetting(427, rs2);
            Db_i_rel_flag_101_2_ = CreateSetting(428, rs2);
            Db_u_rel_flag_101_2_ = CreateSetting(429, rs2);
            Db_f_rel_flag_101_2_ = CreateSetting(430, rs2);
            Db_power_rel_flag_101_2_ = CreateSetting(431, rs2);
            Db_cosfi_rel_flag_101_2_ = CreateSetting(432, rs2);
            Db_i_mA_101_2_ = CreateSetting(433, rs2);
            Db_i_mA_101_2_rel_ = CreateSetting(434, rs2);
            Db_i_mA_101_2_rel_flag_ = CreateSetting(435, rs2);

            // Passing null leaves these two settings without a subscriber, so editing TimeBtMin or
            // BtOff marks no interface as changed.
            TimeBtMin_ = CreateSetting(3, null);
            BtOff_ = CreateSetting(312, null);

            // Ethernet group: SNTP, MMS, the P104_ settings, Bp_TimezoneMin, Redundancy and
            // EthWriteDisabled. Edits set IsEthSettingsChanged and also raise IsVisibleIpError
            // through OnEthSettingsChanged.
            DHCP_enabled_ = CreateSetting(391, eth);
            Bp_TimezoneMin_ = CreateSetting(340, eth);
            SNTP_enabled_ = CreateSetting(341, eth);
            SNTP_ip_ = CreateSetting(342, eth);
            SNTP_ipPort_ = CreateSetting(343, eth);
            MMS_enabled_ = CreateSetting(345, eth);
            MMS_Port_ = CreateSetting(387, eth);
            SNTP_periodSec_ = CreateSetting(386, eth);
            P104_enabled_ = CreateSetting(344, eth);
            P104_ip_ = CreateSetting(346, eth);
            P104_ipMask_ = CreateSetting(347, eth);
            P104_ipGateway_ = CreateSetting(348, eth);
            P104_ipPort_ = CreateSetting(349, eth);
            P104_BgPeriodSynch_ = CreateSetting(370, eth);
            P104_AsduAddr_ = CreateSetting(350, eth);
            P104_AcceptTimeout_ = CreateSetting(351, eth);
            P104_RepeatTimeout_ = CreateSetting(352, eth);
            P104_Aos101Type_ = CreateSetting(380, eth);
            P104_ClearBufFlag_ = CreateSetting(372, eth);
            P104_UseTimezone_ = CreateSetting(373, eth);
            P104_LinkTimeout_ = CreateSetting(353, eth);
            P104_UseSpontaneous_ = CreateSetting(354, eth);
            P104_Db_i_ = CreateSetting(355, eth);
            P104_Db_i_rel_ = CreateSetting(360, eth);
            P104_Db_u_ = CreateSetting(356, eth);
            P104_Db_u_rel_ = CreateSetting(361, eth);
            P104_Db_f_ = CreateSetting(357, eth);
            P104_Db_f_rel_ = CreateSetting(362, eth);
            P104_Db_power_ = CreateSetting(358, eth);
            P104_Db_power_rel_ = CreateSetting(363, eth);
            P104_Db_cosFi_ = CreateSetting(359, eth);
            P104_Db_cosFi_rel_ = CreateSetting(364, eth);
            P104_Db_i_rel_flag_ = CreateSetting(365, eth);
            P104_Db_u_rel_flag_ = CreateSetting(366, eth);
            P104_Db_f_rel_flag_ = CreateSetting(367, eth);
            P104_Db_power_rel_flag_ = CreateSetting(368, eth);
            P104_Db_cosfi_rel_flag_ = CreateSetting(369, eth);
            P104_t0_ = CreateSetting(374, eth);
            P104_t1_ = CreateSetting(375, eth);
            P104_t2_ = CreateSetting(376, eth);
            P104_t3_ = CreateSetting(377, eth);
            P104_k_ = CreateSetting(378, eth);
            P104_w_ = CreateSetting(379, eth);
            P104_Db_i_mA_ = CreateSetting(383, eth);
            P104_Db_i_mA_rel_flag_ = CreateSetting(385, eth);
            P104_Db_i_mA_rel_ = CreateSetting(384, eth);
            // The settings ending in 2 are the second Ethernet interface's counterparts.
            // DHCP_enabled2, P104_ip2 and P104_ipMask2 feed slot 1 of the comparison in
            // IsVisibleIpError.
            DHCP_enabled2_ = CreateSetting(392, eth);
            SNTP_enabled2_ = CreateSetting(393, eth);
            SNTP_ip2_ = CreateSetting(394, eth);
            SNTP_ipPort2_ = CreateSetting(395, eth);
            P104_ip2_ = CreateSetting(396, eth);
            P104_ipMask2_ = CreateSetting(397, eth);
            P104_ipGateway2_ = CreateSetting(398, eth);
            Redundancy_ = CreateSetting(399, eth);
            EthWriteDisabled_ = CreateSetting(400, eth);
        }

        /// <summary>
        /// Looks up the descriptor for id in MemoryMapDevice.IrisDinUst and copies its Min, Max,
        /// Step and Divider into a new ModelSetting. The remaining constructor arguments are the
        /// same for every setting. The handler is attached only when one is given, so a null
        /// handler yields a setting this class does not listen to.
        /// </summary>
        ModelSetting CreateSetting(int id, System.ComponentModel.PropertyChangedEventHandler onChanged)
        {
            var info = MemoryMapDevice.IrisDinUst.GetSetting(id);
            var setting = new ModelSetting(id, info.Min, info.Max, info.Step, info.Divider, true, "", 0);
            if (onChanged != null)
            {
                setting.PropertyChanged += onChanged;
            }
            return setting;
        }

        /// <summary>
        /// Like every ModelSetting property in this class, it only returns or replaces its object
        /// and raises a notification for its own name. The setter does not subscribe the new
        /// instance to any interface handler, so edits to an assigned object set no dirty flag.
        /// </summary>
        public ModelSetting BtOff
        {
            get { return BtOff_; }
            set { BtOff_ = value; NotifyPropertyChangedNew("BtOff"); }
        }
        public ModelSetting TimeBtMin
        {
            get { return TimeBtMin_; }
            set { TimeBtMin_ = value; NotifyPropertyChangedNew("TimeBtMin"); }
        }
        /// <summary>
        /// Raised through NotifyPropertyChanged rather than NotifyPropertyChangedNew, like the four
        /// first-port Modbus properties and BlName. Both methods are inherited from Notifier, as
        /// this class declares neither.
        /// </summary>
        public ModelSetting TypeProtocol
        {
            get { return TypeProtocol_; }
            set { TypeProtocol_ = value; NotifyPropertyChanged("TypeProtocol"); }
        }
        /// <summary>
        /// From here on the first-port protocol properties follow one pattern, each backed by the
        /// field of the same name with a trailing underscore.
        /// </summary>
        public ModelSetting BgPeriodSynch
        {
            get { return BgPeriodSynch_; }
            set { BgPeriodSynch_ = value; NotifyPropertyChangedNew("BgPeriodSynch"); }
        }
        public ModelSetting TimeSynch
        {
            get { return TimeSynch_; }
            set { TimeSynch_ = value; NotifyPropertyChangedNew("TimeSynch"); }
        }
        public ModelSetting ChAddr
        {
            get { return ChAddr_; }
            set { ChAddr_ = value; NotifyPropertyChangedNew("ChAddr"); }
        }
        public ModelSetting AsduAddr
        {
            get { return AsduAddr_; }
            set { AsduAddr_ = value; NotifyPropertyChangedNew("AsduAddr"); }
        }
        public ModelSetting ChLen
        {
            get { return ChLen_; }
            set { ChLen_ = value; NotifyPropertyChangedNew("ChLen"); }
        }
        public ModelSetting AsduLen
        {
            get { return AsduLen_; }
            set { AsduLen_ = value; NotifyPropertyChangedNew("AsduLen"); }
        }
        public ModelSetting AcceptTimeout
        {
            get { return AcceptTimeout_; }
            set { AcceptTimeout_ = value; NotifyPropertyChangedNew("AcceptTimeout"); }
        }
        public ModelSetting RepeatTimeout
        {
            get { return RepeatTimeout_; }
            set { RepeatTimeout_ = value; NotifyPropertyChangedNew("RepeatTimeout"); }
        }
        public ModelSetting CotLen
        {
            get { return CotLen_; }
            set { CotLen_ = value; NotifyPropertyChangedNew("CotLen"); }
        }
        public ModelSetting IoaLen
        {
            get { return IoaLen_; }
            set { IoaLen_ = value; NotifyPropertyChangedNew("IoaLen"); }
        }
        public ModelSetting Aos101Type
        {
            get { return Aos101Type_; }
            set { Aos101Type_ = value; NotifyPropertyChangedNew("Aos101Type"); }
        }
        public ModelSetting UseSingleCharACK
        {
            get { return UseSingleCharACK_; }
            set { UseSingleCharACK_ = value; NotifyPropertyChangedNew("UseSingleCharACK"); }
        }
        public ModelSetting ClearBufFlag
        {
            get { return ClearBufFlag_; }
            set { ClearBufFlag_ = value; NotifyPropertyChangedNew("ClearBufFlag"); }
        }
        public ModelSetting LinkTimeout
        {
            get { return LinkTimeout_; }
            set { LinkTimeout_ = value; NotifyPropertyChangedNew("LinkTimeout"); }
        }
        public ModelSetting UseSpontaneous
        {
            get { return UseSpontaneous_; }
            set { UseSpontaneous_ = value; NotifyPropertyChangedNew("UseSpontaneous"); }
        }
        /// <summary>
        /// The Db_ settings come in sets per quantity: a value, a _rel value and a _rel_flag
        /// setting, each with its own device id (127, 316 and 321 for Db_i). The _mA variants
        /// follow the same shape with ids 326 to 328.
        /// </summary>
        public ModelSetting Db_i
        {
            get { return Db_i_; }
            set { Db_i_ = value; NotifyPropertyChangedNew("Db_i"); }
        }
        public ModelSetting Db_i_rel
        {
            get { return Db_i_rel_; }
            set { Db_i_rel_ = value; NotifyPropertyChangedNew("Db_i_rel"); }
        }
        public ModelSetting Db_i_mA
        {
            get { return Db_i_mA_; }
            set { Db_i_mA_ = value; NotifyPropertyChangedNew("Db_i_mA"); }
        }
        public ModelSetting Db_i_mA_rel_flag
        {
            get { return Db_i_mA_rel_flag_; }
            set { Db_i_mA_rel_flag_ = value; NotifyPropertyChangedNew("Db_i_mA_rel_flag"); }
        }
        public ModelSetting Db_i_mA_rel
        {
            get { return Db_i_mA_rel_; }
            set { Db_i_mA_rel_ = value; NotifyPropertyChangedNew("Db_i_mA_rel"); }
        }
        public ModelSetting Db_u
        {
            get { return Db_u_; }
            set { Db_u_ = value; NotifyPropertyChangedNew("Db_u"); }
        }
        public ModelSetting Db_u_rel
        {
            get { return Db_u_rel_; }
            set { Db_u_rel_ = value; NotifyPropertyChangedNew("Db_u_rel"); }
        }
        public ModelSetting Db_f
        {
            get { return Db_f_; }
            set { Db_f_ = value; NotifyPropertyChangedNew("Db_f"); }
        }
        public ModelSetting Db_f_rel
        {
            get { return Db_f_rel_; }
            set { Db_f_rel_ = value; NotifyPropertyChangedNew("Db_f_rel"); }
        }
        public ModelSetting Db_power
        {
            get { return Db_power_; }
            set { Db_power_ = value; NotifyPropertyChangedNew("Db_power"); }
        }
        public ModelSetting Db_power_rel
        {
            get { return Db_power_rel_; }
            set { Db_power_rel_ = value; NotifyPropertyChangedNew("Db_power_rel"); }
        }
        public ModelSetting Db_cosFi
        {
            get { return Db_cosFi_; }
            set { Db_cosFi_ = value; NotifyPropertyChangedNew("Db_cosFi"); }
        }
        public ModelSetting Db_cosFi_rel
        {
            get { return Db_cosFi_rel_; }
            set { Db_cosFi_rel_ = value; NotifyPropertyChangedNew("Db_cosFi_rel"); }
        }
        public ModelSetting Db_i_rel_flag
        {
            get { return Db_i_rel_flag_; }
            set { Db_i_rel_flag_ = value; NotifyPropertyChangedNew("Db_i_rel_flag"); }
        }
        public ModelSetting Db_u_rel_flag
        {
            get { return Db_u_rel_flag_; }
            set { Db_u_rel_flag_ = value; NotifyPropertyChangedNew("Db_u_rel_flag"); }
        }
        public ModelSetting Db_f_rel_flag
        {
            get { return Db_f_rel_flag_; }
            set { Db_f_rel_flag_ = value; NotifyPropertyChangedNew("Db_f_rel_flag"); }
        }
        public ModelSetting Db_power_rel_flag
        {
            get { return Db_power_rel_flag_; }
            set { Db_power_rel_flag_ = value; NotifyPropertyChangedNew("Db_power_rel_flag"); }
        }
        public ModelSetting Db_cosfi_rel_flag
        {
            get { return Db_cosfi_rel_flag_; }
            set { Db_cosfi_rel_flag_ = value; NotifyPropertyChangedNew("Db_cosfi_rel_flag"); }
        }
        /// <summary>
        /// Backing fields for the second RS485 port's protocol settings, plus BtOff_ and
        /// TimeBtMin_, which have no change handler. The second-port fields are subscribed to
        /// OnRs485_2_SettingsChanged in the constructor.
        /// </summary>
        internal ModelSetting BtOff_, TimeBtMin_, TypeProtocol_101_2_, BgPeriodSynch_101_2_, TimeSynch_101_2_, ChAddr_101_2_, AsduAddr_101_2_, ChLen_101_2_, 
        AsduLen_101_2_, AcceptTimeout_101_2_, RepeatTimeout_101_2_, CotLen_101_2_, IoaLen_101_2_, Aos101Type_101_2_, UseSingleCharACK_101_2_, 
        ClearBufFlag_101_2_, LinkTimeout_101_2_, UseSpontaneous_101_2_, Db_i_101_2_, Db_i_rel_101_2_, Db_i_mA_101_2_, Db_i_mA_101_2_rel_flag_, 
        Db_i_mA_101_2_rel_, Db_u_101_2_, Db_u_rel_101_2_, Db_f_101_2_, Db_f_rel_101_2_, Db_power_101_2_, Db_power_rel_101_2_, Db_cosFi_101_2_, 
        Db_cosFi_rel_101_2_, Db_i_rel_flag_101_2_, Db_u_rel_flag_101_2_, Db_f_rel_flag_101_2_, Db_power_rel_flag_101_2_, Db_cosfi_rel_flag_101_2_;

        /// <summary>
        /// The _101_2 properties mirror the first port's ones one for one, backed by the separate
        /// id block 401 to 435 instead of 94, 116 to 134 and 314 to 328.
        /// </summary>
        public ModelSetting TypeProtocol_101_2
        {
            get { return TypeProtocol_101_2_; }
            set { TypeProtocol_101_2_ = value; NotifyPropertyChangedNew("TypeProtocol_101_2"); }
        }
        public ModelSetting BgPeriodSynch_101_2
        {
            get { return BgPeriodSynch_101_2_; }
            set { BgPeriodSynch_101_2_ = value; NotifyPropertyChangedNew("BgPeriodSynch_101_2"); }
        }
        public ModelSetting TimeSynch_101_2
        {
            get { return TimeSynch_101_2_; }
            set { TimeSynch_101_2_ = value; NotifyPropertyChangedNew("TimeSynch_101_2"); }
        }
        public ModelSetting ChAddr_101_2
        {
            get { return ChAddr_101_2_; }
            set { ChAddr_101_2_ = value; NotifyPropertyChangedNew("ChAddr_101_2"); }
        }
        public ModelSetting AsduAddr_101_2
        {
            get { return AsduAddr_101_2_; }
            set { AsduAddr_101_2_ = value; NotifyPropertyChangedNew("AsduAddr_101_2"); }
        }
        public ModelSetting ChLen_101_2
        {
            get { return ChLen_101_2_; }
            set { ChLen_101_2_ = value; NotifyPropertyChangedNew("ChLen_101_2"); }
        }
        public ModelSetting AsduLen_101_2
        {
            get { return AsduLen_101_2_; }
            set { AsduLen_101_2_ = value; NotifyPropertyChangedNew("AsduLen_101_2"); }
        }
        public ModelSetting AcceptTimeout_101_2
        {
            get { return AcceptTimeout_101_2_; }
            set { AcceptTimeout_101_2_ = value; NotifyPropertyChangedNew("AcceptTimeout_101_2"); }
        }
        public ModelSetting RepeatTimeout_101_2
        {
            get { return RepeatTimeout_101_2_; }
            set { RepeatTimeout_101_2_ = value; NotifyPropertyChangedNew("RepeatTimeout_101_2"); }
        }
        public ModelSetting CotLen_101_2
        {
            get { return CotLen_101_2_; }
            set { CotLen_101_2_ = value; NotifyPropertyChangedNew("CotLen_101_2"); }
        }
        public ModelSetting IoaLen_101_2
        {
            get { return IoaLen_101_2_; }
            set { IoaLen_101_2_ = value; NotifyPropertyChangedNew("IoaLen_101_2"); }
        }
        public ModelSetting Aos101Type_101_2
        {
            get { return Aos101Type_101_2_; }
            set { Aos101Type_101_2_ = value; NotifyPropertyChangedNew("Aos101Type_101_2"); }
        }
        public ModelSetting UseSingleCharACK_101_2
        {
            get { return UseSingleCharACK_101_2_; }
            set { UseSingleCharACK_101_2_ = value; NotifyPropertyChangedNew("UseSingleCharACK_101_2"); }
        }
        public ModelSetting ClearBufFlag_101_2
        {
            get { return ClearBufFlag_101_2_; }
            set { ClearBufFlag_101_2_ = value; NotifyPropertyChangedNew("ClearBufFlag_101_2"); }
        }
        public ModelSetting LinkTimeout_101_2
        {
            get { return LinkTimeout_101_2_; }
            set { LinkTimeout_101_2_ = value; NotifyPropertyChangedNew("LinkTimeout_101_2"); }
        }
        public ModelSetting UseSpontaneous_101_2
        {
            get { return UseSpontaneous_101_2_; }
            set { UseSpontaneous_101_2_ = value; NotifyPropertyChangedNew("UseSpontaneous_101_2"); }
        }
        public ModelSetting Db_i_101_2
        {
            get { return Db_i_101_2_; }
            set { Db_i_101_2_ = value; NotifyPropertyChangedNew("Db_i_101_2"); }
        }
        public ModelSetting Db_i_rel_101_2
        {
            get { return Db_i_rel_101_2_; }
            set { Db_i_rel_101_2_ = value; NotifyPropertyChangedNew("Db_i_rel_101_2"); }
        }
        public ModelSetting Db_i_mA_101_2
        {
            get { return Db_i_mA_101_2_; }
            set { Db_i_mA_101_2_ = value; NotifyPropertyChangedNew("Db_i_mA_101_2"); }
        }
        /// <summary>
        /// Name order differs from the other _101_2 properties: _101_2 comes before _rel_flag here
        /// and in Db_i_mA_101_2_rel, so bindings must use these exact spellings.
        /// </summary>
        public ModelSetting Db_i_mA_101_2_rel_flag
        {
            get { return Db_i_mA_101_2_rel_flag_; }
            set { Db_i_mA_101_2_rel_flag_ = value; NotifyPropertyChangedNew("Db_i_mA_101_2_rel_flag"); }
        }
        public ModelSetting Db_i_mA_101_2_rel
        {
            get { return Db_i_mA_101_2_rel_; }
            set { Db_i_mA_101_2_rel_ = value; NotifyPropertyChangedNew("Db_i_mA_101_2_rel"); }
        }
        public ModelSetting Db_u_101_2
        {
            get { return Db_u_101_2_; }
            set { Db_u_101_2_ = value; NotifyPropertyChangedNew("Db_u_101_2"); }
        }
        public ModelSetting Db_u_rel_101_2
        {
            get { return Db_u_rel_101_2_; }
            set { Db_u_rel_101_2_ = value; NotifyPropertyChangedNew("Db_u_rel_101_2"); }
        }
        public ModelSetting Db_f_101_2
        {
            get { return Db_f_101_2_; }
            set { Db_f_101_2_ = value; NotifyPropertyChangedNew("Db_f_101_2"); }
        }
        public ModelSetting Db_f_rel_101_2
        {
            get { return Db_f_rel_101_2_; }
            set { Db_f_rel_101_2_ = value; NotifyPropertyChangedNew("Db_f_rel_101_2"); }
        }
        public ModelSetting Db_power_101_2
        {
            get { return Db_power_101_2_; }
            set { Db_power_101_2_ = value; NotifyPropertyChangedNew("Db_power_101_2"); }
        }
        public ModelSetting Db_power_rel_101_2
        {
            get { return Db_power_rel_101_2_; }
            set { Db_power_rel_101_2_ = value; NotifyPropertyChangedNew("Db_power_rel_101_2"); }
        }
        public ModelSetting Db_cosFi_101_2
        {
            get { return Db_cosFi_101_2_; }
            set { Db_cosFi_101_2_ = value; NotifyPropertyChangedNew("Db_cosFi_101_2"); }
        }
        public ModelSetting Db_cosFi_rel_101_2
        {
            get { return Db_cosFi_rel_101_2_; }
            set { Db_cosFi_rel_101_2_ = value; NotifyPropertyChangedNew("Db_cosFi_rel_101_2"); }
        }
        public ModelSetting Db_i_rel_flag_101_2
        {
            get { return Db_i_rel_flag_101_2_; }
            set { Db_i_rel_flag_101_2_ = value; NotifyPropertyChangedNew("Db_i_rel_flag_101_2"); }
        }
        public ModelSetting Db_u_rel_flag_101_2
        {
            get { return Db_u_rel_flag_101_2_; }
            set { Db_u_rel_flag_101_2_ = value; NotifyPropertyChangedNew("Db_u_rel_flag_101_2"); }
        }
        public ModelSetting Db_f_rel_flag_101_2
        {
            get { return Db_f_rel_flag_101_2_; }
            set { Db_f_rel_flag_101_2_ = value; NotifyPropertyChangedNew("Db_f_rel_flag_101_2"); }
        }
        public ModelSetting Db_power_rel_flag_101_2
        {
            get { return Db_power_rel_flag_101_2_; }
            set { Db_power_rel_flag_101_2_ = value; NotifyPropertyChangedNew("Db_power_rel_flag_101_2"); }
        }
        public ModelSetting Db_cosfi_rel_flag_101_2
        {
            get { return Db_cosfi_rel_flag_101_2_; }
            set { Db_cosfi_rel_flag_101_2_ = value; NotifyPropertyChangedNew("Db_cosfi_rel_flag_101_2"); }
        }
        /// <summary>
        /// Port settings of the first RS485 port, created from ids 112 to 115 and subscribed to
        /// OnRs485_1_SettingsChanged.
        /// </summary>
        internal ModelSetting AddresMb_, SpeedMb_, Parity_, StopBits_;
        public ModelSetting AddresMb
        {
            get { return AddresMb_; }
            set { AddresMb_ = value; NotifyPropertyChanged("AddresMb"); }
        }
        public ModelSetting SpeedMb
        {
            get { return SpeedMb_; }
            set { SpeedMb_ = value; NotifyPropertyChanged("SpeedMb"); }
        }
        public ModelSetting Parity
        {
            get { return Parity_; }
            set { Parity_ = value; NotifyPropertyChanged("Parity"); }
        }
        public ModelSetting StopBits
        {
            get { return StopBits_; }
            set { StopBits_ = value; NotifyPropertyChanged("StopBits"); }
        }
        /// <summary>
        /// Local copy of the name. SetBlName writes only this field, while the BlName setter also
        /// writes it to the device.
        /// </summary>
        string BlName_;
        /// <summary>
        /// Shown and edited through bindings. A user edit is written to the device only after the
        /// access check below passes.
        /// </summary>
        public string BlName
        {
            get { return BlName_; }
            set
            {
                // GetAccess returns a nullable level, and null, zero or a negative value counts as
                // no access, which calls startAuthorization before writing.
                byte? ac = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAccess();
                if (ac == null || ac <= 0)
                {
                    // Only an explicit false from startAuthorization aborts. Raising BlName again
                    // makes bound controls re-read the unchanged BlName_, so the text just typed
                    // is replaced by the stored name.
                    if (irisModelView?.startAuthorization() == false)
                    {
                        NotifyPropertyChanged("BlName");
                        return;
                    }
                }
                // The field is updated before the device write. The write goes through the memory
                // map for DeviceId.UNKNOWN, the same map the access level was read from.
                BlName_ = value;
                Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).SetBluetothName(BlName_);
                NotifyPropertyChanged("BlName");
            }
        }
        /// <summary>
        /// Sets the name and notifies bindings without the access check or the SetBluetothName
        /// call. A value can therefore be shown without being written back to the device.
        /// </summary>
        public void SetBlName(string name)
        {
            BlName_ = name;
            NotifyPropertyChanged("BlName");
        }

        /// <summary>
        /// Shared view model used in this class only for startAuthorization in the BlName setter.
        /// It stays null until SetMvCommon is called.
        /// </summary>
        BaseIrisModelView irisModelView;

        /// <summary>
        /// Must be called before a user edits BlName, because the access check in that setter
        /// reaches startAuthorization through this reference.
        /// </summary>
        public void SetMvCommon(BaseIrisModelView irisModel)
        {
            irisModelView = irisModel;
        }

        /// <summary>
        /// Backing fields mostly for the Ethernet group. BpAddresMb_, BpSpeedMb_, BpParity_ and
        /// BpStopBits_ share this declaration but are subscribed to the second RS485 handler, not
        /// the Ethernet one.
        /// </summary>
        internal ModelSetting MMS_enabled_, MMS_Port_, P104_enabled_, P104_ip_, P104_ipMask_, P104_ipGateway_, P104_ipPort_, P104_BgPeriodSynch_, P104_AsduAddr_, P104_AcceptTimeout_, P104_RepeatTimeout_, P104_Aos101Type_, P104_ClearBufFlag_, P104_LinkTimeout_,
        P104_UseSpontaneous_, P104_Db_i_, P104_Db_i_rel_, P104_Db_i_mA_, P104_Db_i_mA_rel_, P104_Db_i_mA_rel_flag_, P104_Db_u_, P104_Db_u_rel_, P104_Db_f_, P104_Db_f_rel_, P104_Db_power_, P104_Db_power_rel_, P104_Db_cosFi_, P104_Db_cosFi_rel_, P104_Db_i_rel_flag_,
        P104_Db_u_rel_flag_, P104_Db_f_rel_flag_, P104_Db_power_rel_flag_, P104_Db_cosfi_rel_flag_, P104_t0_, P104_t1_, P104_t2_, P104_t3_, P104_k_, P104_w_, Bp_TimezoneMin_, P104_UseTimezone_,
        DHCP_enabled_, SNTP_enabled_, SNTP_ip_, SNTP_ipPort_,  SNTP_periodSec_,
        BpAddresMb_, BpSpeedMb_, BpParity_, BpStopBits_,
        P104_ip2_, P104_ipMask2_, P104_ipGateway2_, DHCP_enabled2_, SNTP_enabled2_, SNTP_ip2_, SNTP_ipPort2_,
        Redundancy_, EthWriteDisabled_;

        /// <summary>
        /// Also raises EthProtocol so anything bound to that name refreshes when the MMS setting
        /// object is replaced. P104_enabled does the same.
        /// </summary>
        public ModelSetting MMS_enabled
        {
            get { return MMS_enabled_; }
            set { MMS_enabled_ = value; NotifyPropertyChangedNew("MMS_enabled"); NotifyPropertyChanged("EthProtocol"); }
        }
        public ModelSetting MMS_Port
        {
            get { return MMS_Port_; }
            set { MMS_Port_ = value; NotifyPropertyChangedNew("MMS_Port"); }
        }
        /// <summary>
        /// The P104_ properties below belong to the Ethernet group, ids 344 to 385. Replacing one
        /// raises its own name only, except this one, which also raises EthProtocol.
        /// </summary>
        public ModelSetting P104_enabled
        {
            get { return P104_enabled_; }
            set { P104_enabled_ = value; NotifyPropertyChangedNew("P104_enabled"); NotifyPropertyChanged("EthProtocol"); }
        }
        public ModelSetting P104_ip
        {
            get { return P104_ip_; }
            set { P104_ip_ = value; NotifyPropertyChangedNew("P104_ip"); }
        }
        public ModelSetting P104_ipMask
        {
            get { return P104_ipMask_; }
            set { P104_ipMask_ = value; NotifyPropertyChangedNew("P104_ipMask"); }
        }
        public ModelSetting P104_ipGateway
        {
            get { return P104_ipGateway_; }
            set { P104_ipGateway_ = value; NotifyPropertyChangedNew("P104_ipGateway"); }
        }
        public ModelSetting P104_ipPort
        {
            get { return P104_ipPort_; }
            set { P104_ipPort_ = value; NotifyPropertyChangedNew("P104_ipPort"); }
        }
        public ModelSetting P104_BgPeriodSynch
        {
            get { return P104_BgPeriodSynch_; }
            set { P104_BgPeriodSynch_ = value; NotifyPropertyChangedNew("P104_BgPeriodSynch"); }
        }
        public ModelSetting P104_AsduAddr
        {
            get { return P104_AsduAddr_; }
            set { P104_AsduAddr_ = value; NotifyPropertyChangedNew("P104_AsduAddr"); }
        }
        public ModelSetting P104_AcceptTimeout
        {
            get { return P104_AcceptTimeout_; }
            set { P104_AcceptTimeout_ = value; NotifyPropertyChangedNew("P104_AcceptTimeout"); }
        }
        public ModelSetting P104_RepeatTimeout
        {
            get { return P104_RepeatTimeout_; }
            set { P104_RepeatTimeout_ = value; NotifyPropertyChangedNew("P104_RepeatTimeout"); }
        }
        public ModelSetting P104_Aos101Type
        {
            get { return P104_Aos101Type_; }
            set { P104_Aos101Type_ = value; NotifyPropertyChangedNew("P104_Aos101Type"); }
        }
        public ModelSetting P104_ClearBufFlag
        {
            get { return P104_ClearBufFlag_; }
            set { P104_ClearBufFlag_ = value; NotifyPropertyChangedNew("P104_ClearBufFlag"); }
        }
        public ModelSetting P104_LinkTimeout
        {
            get { return P104_LinkTimeout_; }
            set { P104_LinkTimeout_ = value; NotifyPropertyChangedNew("P104_LinkTimeout"); }
        }
        public ModelSetting P104_UseSpontaneous
        {
            get { return P104_UseSpontaneous_; }
            set { P104_UseSpontaneous_ = value; NotifyPropertyChangedNew("P104_UseSpontaneous"); }
        }
        public ModelSetting P104_Db_i
        {
            get { return P104_Db_i_; }
            set { P104_Db_i_ = value; NotifyPropertyChangedNew("P104_Db_i"); }
        }
        public ModelSetting P104_Db_i_rel
        {
            get { return P104_Db_i_rel_; }
            set { P104_Db_i_rel_ = value; NotifyPropertyChangedNew("P104_Db_i_rel"); }
        }
        public ModelSetting P104_Db_i_mA
        {
            get { return P104_Db_i_mA_; }
            set { P104_Db_i_mA_ = value; NotifyPropertyChangedNew("P104_Db_i_mA"); }
        }
        public ModelSetting P104_Db_i_mA_rel
        {
            get { return P104_Db_i_mA_rel_; }
            set { P104_Db_i_mA_rel_ = value; NotifyPropertyChangedNew("P104_Db_i_mA_rel"); }
        }
        public ModelSetting P104_Db_i_mA_rel_flag
        {
            get { return P104_Db_i_mA_rel_flag_; }
            set { P104_Db_i_mA_rel_flag_ = value; NotifyPropertyChangedNew("P104_Db_i_mA_rel_flag"); }
        }
        public ModelSetting P104_Db_u
        {
            get { return P104_Db_u_; }
            set { P104_Db_u_ = value; NotifyPropertyChangedNew("P104_Db_u"); }
        }
        public ModelSetting P104_Db_u_rel
        {
            get { return P104_Db_u_rel_; }
            set { P104_Db_u_rel_ = value; NotifyPropertyChangedNew("P104_Db_u_rel"); }
        }
        public ModelSetting P104_Db_f
        {
            get { return P104_Db_f_; }
            set { P104_Db_f_ = value; NotifyPropertyChangedNew("P104_Db_f"); }
        }
        public ModelSetting P104_Db_f_rel
        {
            get { return P104_Db_f_rel_; }
            set { P104_Db_f_rel_ = value; NotifyPropertyChangedNew("P104_Db_f_rel"); }
        }
        public ModelSetting P104_Db_power
        {
            get { return P104_Db_power_; }
            set { P104_Db_power_ = value; NotifyPropertyChangedNew("P104_Db_power"); }
        }
        public ModelSetting P104_Db_power_rel
        {
            get { return P104_Db_power_rel_; }
            set { P104_Db_power_rel_ = value; NotifyPropertyChangedNew("P104_Db_power_rel"); }
        }
        public ModelSetting P104_Db_cosFi
        {
            get { return P104_Db_cosFi_; }
            set { P104_Db_cosFi_ = value; NotifyPropertyChangedNew("P104_Db_cosFi"); }
        }
        public ModelSetting P104_Db_cosFi_rel
        {
            get { return P104_Db_cosFi_rel_; }
            set { P104_Db_cosFi_rel_ = value; NotifyPropertyChangedNew("P104_Db_cosFi_rel"); }
        }
        public ModelSetting P104_Db_i_rel_flag
        {
            get { return P104_Db_i_rel_flag_; }
            set { P104_Db_i_rel_flag_ = value; NotifyPropertyChangedNew("P104_Db_i_rel_flag"); }
        }
        public ModelSetting P104_Db_u_rel_flag
        {
            get { return P104_Db_u_rel_flag_; }
            set { P104_Db_u_rel_flag_ = value; NotifyPropertyChangedNew("P104_Db_u_rel_flag"); }
        }
        public ModelSetting P104_Db_f_rel_flag
        {
            get { return P104_Db_f_rel_flag_; }
            set { P104_Db_f_rel_flag_ = value; NotifyPropertyChangedNew("P104_Db_f_rel_flag"); }
        }
        public ModelSetting P104_Db_power_rel_flag
        {
            get { return P104_Db_power_rel_flag_; }
            set { P104_Db_power_rel_flag_ = value; NotifyPropertyChangedNew("P104_Db_power_rel_flag"); }
        }
        public ModelSetting P104_Db_cosfi_rel_flag
        {
            get { return P104_Db_cosfi_rel_flag_; }
            set { P104_Db_cosfi_rel_flag_ = value; NotifyPropertyChangedNew("P104_Db_cosfi_rel_flag"); }
        }

        /// <summary>
        /// Timing and window settings of the Ethernet group, ids 374 to 379. Like the other P104_
        /// settings, editing them sets IsEthSettingsChanged through the constructor's subscription.
        /// </summary>
        public ModelSetting P104_t0
        {
            get { return P104_t0_; }
            set { P104_t0_ = value; NotifyPropertyChangedNew("P104_t0"); }
        }
        public ModelSetting P104_t1
        {
            get { return P104_t1_; }
            set { P104_t1_ = value; NotifyPropertyChangedNew("P104_t1"); }
        }
        public ModelSetting P104_t2
        {
            get { return P104_t2_; }
            set { P104_t2_ = value; NotifyPropertyChangedNew("P104_t2"); }

        }
        public ModelSetting P104_t3
        {
            get { return P104_t3_; }
            set { P104_t3_ = value; NotifyPropertyChangedNew("P104_t3"); }
        }
        public ModelSetting P104_k
        {
            get { return P104_k_; }
            set { P104_k_ = value; NotifyPropertyChangedNew("P104_k"); }
        }
        public ModelSetting P104_w
        {
            get { return P104_w_; }
            set { P104_w_ = value; NotifyPropertyChangedNew("P104_w"); }
        }
        /// <summary>
        /// Bp_TimezoneMin was created with the Ethernet handler despite its Bp prefix, so editing
        /// it sets IsEthSettingsChanged, not the second RS485 flag.
        /// </summary>
        public ModelSetting Bp_TimezoneMin
        {
            get { return Bp_TimezoneMin_; }
            set { Bp_TimezoneMin_ = value; NotifyPropertyChangedNew("Bp_TimezoneMin"); }
        }
        public ModelSetting P104_UseTimezone
        {
            get { return P104_UseTimezone_; }
            set { P104_UseTimezone_ = value; NotifyPropertyChangedNew("P104_UseTimezone"); }
        }

        /// <summary>
        /// In IsVisibleIpError, a DHCP_enabled value of 0 selects the static P104_ip and
        /// P104_ipMask for the first interface. Any other value selects DHCP_ip and DHCP_mask from
        /// the last UpdateEthDiag.
        /// </summary>
        public ModelSetting DHCP_enabled
        {
            get { return DHCP_enabled_; }
            set { DHCP_enabled_ = value; NotifyPropertyChangedNew("DHCP_enabled"); }
        }
        public ModelSetting SNTP_enabled
        {
            get { return SNTP_enabled_; }
            set { SNTP_enabled_ = value; NotifyPropertyChangedNew("SNTP_enabled"); }
        }
        public ModelSetting SNTP_ip
        {
            get { return SNTP_ip_; }
            set { SNTP_ip_ = value; NotifyPropertyChangedNew("SNTP_ip"); }
        }
        public ModelSetting SNTP_ipPort
        {
            get { return SNTP_ipPort_; }
            set { SNTP_ipPort_ = value; NotifyPropertyChangedNew("SNTP_ipPort"); }
        }
        public ModelSetting SNTP_periodSec
        {
            get { return SNTP_periodSec_; }
            set { SNTP_periodSec_ = value; NotifyPropertyChangedNew("SNTP_periodSec"); }
        }

        /// <summary>
        /// These replace the setting objects created from ids 334 to 337. They raise
        /// NotifyPropertyChangedNew, while the first port's AddresMb, SpeedMb, Parity and StopBits
        /// use NotifyPropertyChanged.
        /// </summary>
        public ModelSetting BpAddresMb
        {
            get { return BpAddresMb_; }
            set { BpAddresMb_ = value; NotifyPropertyChangedNew("BpAddresMb"); }
        }
        public ModelSetting BpSpeedMb
        {
            get { return BpSpeedMb_; }
            set { BpSpeedMb_ = value; NotifyPropertyChangedNew("BpSpeedMb"); }
        }
        public ModelSetting BpParity
        {
            get { return BpParity_; }
            set { BpParity_ = value; NotifyPropertyChangedNew("BpParity"); }
        }
        public ModelSetting BpStopBits
        {
            get { return BpStopBits_; }
            set { BpStopBits_ = value; NotifyPropertyChangedNew("BpStopBits"); }
        }

        /// <summary>
        /// Addresses reported by the device, filled by UpdateEthDiag. Index 0 is the first
        /// interface and index 1 the second. Each array is fixed at two slots and holds zero until
        /// the first read.
        /// </summary>
        int[] DHCP_ip_ = new int[2], DHCP_mask_ = new int[2], DHCP_gw_ = new int[2];
        /// <summary>
        /// Plain ints, not ModelSettings: they carry no limits, set no interface flag, and setting
        /// them writes nothing to the device.
        /// </summary>
        public int DHCP_ip
        {
            get { return DHCP_ip_[0]; }
            set { DHCP_ip_[0] = value; NotifyPropertyChangedNew("DHCP_ip"); }
        }
        public int DHCP_mask
        {
            get { return DHCP_mask_[0]; }
            set { DHCP_mask_[0] = value; NotifyPropertyChangedNew("DHCP_mask"); }
        }
        public int DHCP_gw
        {
            get { return DHCP_gw_[0]; }
            set { DHCP_gw_[0] = value; NotifyPropertyChangedNew("DHCP_gw"); }
        }
        /// <summary>
        /// The properties ending in 2 read and write slot 1 of the same arrays used by DHCP_ip,
        /// DHCP_mask and DHCP_gw.
        /// </summary>
        public int DHCP_ip2
        {
            get { return DHCP_ip_[1]; }
            set { DHCP_ip_[1] = value; NotifyPropertyChangedNew("DHCP_ip2"); }
        }
        public int DHCP_mask2
        {
            get { return DHCP_mask_[1]; }
            set { DHCP_mask_[1] = value; NotifyPropertyChangedNew("DHCP_mask2"); }
        }
        public int DHCP_gw2
        {
            get { return DHCP_gw_[1]; }
            set { DHCP_gw_[1] = value; NotifyPropertyChangedNew("DHCP_gw2"); }
        }
        /// <summary>
        /// Reads the Ethernet diagnostic block and chooses between the two reads by its version,
        /// which also decides whether the second interface is shown. It then copies ip, mask and gw
        /// for both interfaces into the DHCP_ properties. Each of those raises its own name, and
        /// IsVisibleIpError is raised last.
        /// </summary>
        public void UpdateEthDiag()
        {
            var ifaceInfo = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetEthDiag();
            // With Version[0] of 2 or more, the GetEthDiag2 result replaces the first read and
            // ShowEthernet2Params turns true. With 1, the GetEthDiag data is kept and
            // ShowEthernet2Params turns false.
            if(ifaceInfo.Version[0] >= 2)
            {
                ifaceInfo = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetEthDiag2();
                ShowEthernet2Params = true;
            }
            else
            {
                ShowEthernet2Params = false;
            }
            // Both slots are copied even when the second interface is hidden. IsVisibleIpError is
            // raised afterwards because its DHCP inputs and ShowEthernet2Params may have changed.
            if (ifaceInfo != null)
            {
                DHCP_ip = ifaceInfo.ip[0];
                DHCP_mask = ifaceInfo.mask[0];
                DHCP_gw = ifaceInfo.gw[0];
                DHCP_ip2 = ifaceInfo.ip[1];
                DHCP_mask2 = ifaceInfo.mask[1];
                DHCP_gw2 = ifaceInfo.gw[1];
                NotifyPropertyChanged("IsVisibleIpError");
            }
        }

        /// <summary>
        /// True when both interfaces would sit in the same subnet. For each interface it takes the
        /// static address and mask or the DHCP ones, depending on that interface's DHCP flag. It is
        /// computed on every read, so it updates only when IsVisibleIpError is raised, by
        /// OnEthSettingsChanged and by UpdateEthDiag.
        /// </summary>
        public bool IsVisibleIpError
        {
            get
            {
                int[] ip = new int[2], mask = new int[2];
                // A DHCP flag of exactly 0 compares the configured static address. Any other value
                // uses the address last read by UpdateEthDiag, which is 0 before the first read.
                if (DHCP_enabled.IntActualValue == 0)
                {
                    ip[0] = P104_ip.IntActualValue;
                    mask[0] = P104_ipMask.IntActualValue;
                }
                else
                {
                    ip[0] = DHCP_ip;
                    mask[0] = DHCP_mask;
                }
                if (DHCP_enabled2.IntActualValue == 0)
                {
                    ip[1] = P104_ip2.IntActualValue;
                    mask[1] = P104_ipMask2.IntActualValue;
                }
                else
                {
                    ip[1] = DHCP_ip2;
                    mask[1] = DHCP_mask2;
                }
                // A zero address on either side, or a hidden second interface, returns false.
                // Otherwise each address is masked with its own mask and compared. Example:
                // 0x0A000105 and 0x0A000109, both with mask 0xFFFFFF00, each give 0x0A000100, so
                // the result is true. With 0x0A000205 on the second side it gives 0x0A000200, so
                // false.
                return ip[0] != 0 && ip[1] != 0 && ShowEthernet2Params && ((ip[0] & mask[0]) == (ip[1] & mask[1]));
            }
        }
        /// <summary>
        /// Static address settings of the second Ethernet interface. P104_ip2 and P104_ipMask2 are
        /// slot 1 of IsVisibleIpError when DHCP_enabled2 is 0. P104_ipGateway2 does not enter that
        /// check.
        /// </summary>
        public ModelSetting P104_ip2
        {
            get { return P104_ip2_; }
            set { P104_ip2_ = value; NotifyPropertyChangedNew("P104_ip2"); }
        }
        public ModelSetting P104_ipMask2
        {
            get { return P104_ipMask2_; }
            set { P104_ipMask2_ = value; NotifyPropertyChangedNew("P104_ipMask2"); }
        }
        public ModelSetting P104_ipGateway2
        {
            get { return P104_ipGateway2_; }
            set { P104_ipGateway2_ = value; NotifyPropertyChangedNew("P104_ipGateway2"); }
        }

        /// <summary>
        /// DHCP_enabled2 selects the source of slot 1 in IsVisibleIpError the same way DHCP_enabled
        /// does for slot 0.
        /// </summary>
        public ModelSetting DHCP_enabled2
        {
            get { return DHCP_enabled2_; }
            set { DHCP_enabled2_ = value; NotifyPropertyChangedNew("DHCP_enabled2"); }
        }
        public ModelSetting SNTP_enabled2
        {
            get { return SNTP_enabled2_; }
            set { SNTP_enabled2_ = value; NotifyPropertyChangedNew("SNTP_enabled2"); }
        }
        public ModelSetting SNTP_ip2
        {
            get { return SNTP_ip2_; }
            set { SNTP_ip2_ = value; NotifyPropertyChangedNew("SNTP_ip2"); }
        }
        public ModelSetting SNTP_ipPort2
        {
            get { return SNTP_ipPort2_; }
            set { SNTP_ipPort2_ = value; NotifyPropertyChangedNew("SNTP_ipPort2"); }
        }
        /// <summary>
        /// Ethernet-group settings with ids 399 and 400. Like the rest of the group, edits to them
        /// set IsEthSettingsChanged.
        /// </summary>
        public ModelSetting Redundancy
        {
            get { return Redundancy_; }
            set { Redundancy_ = value; NotifyPropertyChangedNew("Redundancy"); }
        }
        public ModelSetting EthWriteDisabled
        {
            get { return EthWriteDisabled_; }
            set { EthWriteDisabled_ = value; NotifyPropertyChangedNew("EthWriteDisabled"); }
        }
        /// <summary>
        /// Starts true, so IsVisibleIpError can report a match before the first UpdateEthDiag.
        /// Within this class only UpdateEthDiag changes it afterwards.
        /// </summary>
        bool showEthernet2Params_ = true;
        public bool ShowEthernet2Params
        {
            get { return showEthernet2Params_; }
            set { showEthernet2Params_ = value; NotifyPropertyChangedNew("ShowEthernet2Params"); }
        }

        /// <summary>
        /// Pps settings belong to the second RS485 port group, ids 554 and 555, so editing them
        /// sets IsRs485_2_SettingsChanged.
        /// </summary>
        internal ModelSetting PpsEnabled_, PpsType_;
        public ModelSetting PpsEnabled
        {
            get { return PpsEnabled_; }
            set { PpsEnabled_ = value; NotifyPropertyChangedNew("PpsEnabled"); }
        }
        public ModelSetting PpsType
        {
            get { return PpsType_; }
            set { PpsType_ = value; NotifyPropertyChangedNew("PpsType"); }
        }

        /// <summary>
        /// One dirty flag per IrisDinInterface value, all false at start. Within this class only
        /// the handlers below write them, and only true. They return to false only through the
        /// public setters.
        /// </summary>
        bool[] isIfsSettingsChanged = new bool[(int)IrisDinInterface.COUNT];
        /// <summary>
        /// Ignores e.PropertyName, so any notification a subscribed first-port setting raises marks
        /// that port dirty.
        /// </summary>
        private void OnRs485_1_SettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IsRs485_1_SettingsChanged = true;
        }
        /// <summary>
        /// Same as the first-port handler, for settings created with the rs2 delegate, including
        /// the Bp and Pps settings.
        /// </summary>
        private void OnRs485_2_SettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IsRs485_2_SettingsChanged = true;
        }
        /// <summary>
        /// Besides marking Ethernet dirty, raises IsVisibleIpError, because the changed setting may
        /// be one of its inputs, such as P104_ip, P104_ipMask2 or DHCP_enabled.
        /// </summary>
        private void OnEthSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IsEthSettingsChanged = true;
            NotifyPropertyChanged("IsVisibleIpError");
        }

        /// <summary>
        /// Notifies only on a real transition. For example, false to true raises
        /// IsRs485_1_SettingsChanged once, and further edits while true raise nothing until false
        /// is assigned again.
        /// </summary>
        public bool IsRs485_1_SettingsChanged
        {
            get { return isIfsSettingsChanged[(int)IrisDinInterface.RS485_1]; }
            set
            {
                if (isIfsSettingsChanged[(int)IrisDinInterface.RS485_1] != value)
                {
                    isIfsSettingsChanged[(int)IrisDinInterface.RS485_1] = value;
                    NotifyPropertyChangedNew("IsRs485_1_SettingsChanged");
                }
            }
        }
        /// <summary>
        /// Same transition rule as IsRs485_1_SettingsChanged, for slot RS485_2 of the shared array.
        /// </summary>
        public bool IsRs485_2_SettingsChanged
        {
            get { return isIfsSettingsChanged[(int)IrisDinInterface.RS485_2]; }
            set
            {
                if (isIfsSettingsChanged[(int)IrisDinInterface.RS485_2] != value)
                {
                    isIfsSettingsChanged[(int)IrisDinInterface.RS485_2] = value;
                    NotifyPropertyChangedNew("IsRs485_2_SettingsChanged");
                }
            }
        }

        /// <summary>
        /// Same transition rule for slot ETH. Setting it to false does not raise IsVisibleIpError,
        /// unlike OnEthSettingsChanged.
        /// </summary>
        public bool IsEthSettingsChanged
        {
            get { return isIfsSettingsChanged[(int)IrisDinInterface.ETH]; }
            set
            {
                if (isIfsSettingsChanged[(int)IrisDinInterface.ETH] != value)
                {
                    isIfsSettingsChanged[(int)IrisDinInterface.ETH] = value;
                    NotifyPropertyChangedNew("IsEthSettingsChanged");
                }
            }
        }
    }
}
