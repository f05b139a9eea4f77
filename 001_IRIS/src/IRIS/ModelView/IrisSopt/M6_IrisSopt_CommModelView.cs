/*
 * Builds and holds the editable communication settings of the device: serial protocol parameters,
 * Bluetooth timers and name, and the Ethernet settings for two interfaces, including SNTP, DHCP
 * and the backpack serial port. The constructor creates one ModelSetting per register index and
 * takes its range, step and divider from the IrisSoptUst memory-map descriptor. It then subscribes
 * each setting's PropertyChanged to one of two handlers, which raise a per-interface "settings
 * changed" flag kept in a shared bool array. UpdateEthDiag pulls Ethernet diagnostics from the
 * global Modbus client into the DHCP address arrays and decides which UI groups are visible.
 * IsVisibleIpError is computed on demand from those addresses and the static IP settings. It is
 * re-announced whenever Ethernet settings or diagnostics change.
 */
using IRIS.Model;

namespace IRIS.ModelView.IrisSopt
{
    /// <summary>
    /// Change notification comes from Notifier. Setters call NotifyPropertyChangedNew or
    /// NotifyPropertyChanged with no argument. Where a computed property depends on the value just
    /// set, they also pass that property's name as a string, so it is refreshed as well.
    /// </summary>
    public class M6_IrisSopt_CommModelView : IRIS.Model.Notifier
    {
        #region Constants
        /// <summary>
        /// Indexes the isIfsSettingsChanged array. COUNT is used as the array length, so any new
        /// interface must be declared before COUNT or it will fall outside the array.
        /// </summary>
        public enum IrisSoptInterface
        {
            BLE,
            RS485_1,
            ETH,
            COUNT 
        }
        /// <summary>
        /// Register indices for the serial protocol, Bluetooth timers and related options. In the
        /// constructor each one is passed to GetSetting to fetch its limits and scale, and it also
        /// becomes the index stored in its ModelSetting.
        /// </summary>
        static private class RegMB
        {         
        public const int reg_TIMEUT     = 3;    ///< Время в минутах, через которое отключается Блютуз
        public const int reg_BT_ON      = 106;  ///< Время открытого Блютуза после изменения настроек, мин.
        public const int reg_ADDRESS    = 81;   ///< Адрес
        public const int reg_SPEED      = 82;   ///< Скорость
        public const int reg_PARITY     = 83;   ///< Четность
        public const int reg_STOPBITS   = 84;   ///< Стопы
        public const int reg_TYPE_PROT  = 80;   ///< Тип протокола
        public const int reg_CH_ADDR    = 85;   ///< размер поля адрес канала
        public const int reg_ASDU_ADDR  = 86;   ///< размер поля адрес ASDU
        public const int reg_CH_LEN     = 87;   ///< длина поля адрес канала
        public const int reg_ASDU_LEN   = 88;   ///< длина поля адрес ASDU
        public const int reg_ACP_TIMEUT = 91;   ///< Тайм-аут ACCEPT
        public const int reg_RPT_TIMEUT = 92;   ///< Тайм-аут REPEAT
        public const int reg_COT_LEN    = 89;   ///< длина поля Причина передачи
        public const int reg_IOA_LEN    = 90;   ///< длина поля Адрес информационного объекта
        public const int reg_SYNCH_PERIOD = 98;  ///< период автоматической синхронизации времени, с
        public const int reg_BG_PERIOD  = 99;   ///< период автоматической опроса групп
        /// <summary>
        /// Формат ответа на ACK[0x01,0x09] – короткий пакет
        /// </summary>
        public const int reg_SHORT_ACK = 93;
        /// <summary>
        /// These registers carry no inline description. In the constructor they back ClearBufFlag,
        /// Db_u, Db_kpu, Db_u_rel, Db_u_rel_flag, LinkTimeout and UseSpontaneous, and every one of
        /// those settings marks the RS485_1 changed flag.
        /// </summary>
        public const int reg_CLEAR_BUF_FLAG = 117;
        public const int reg_DB_U_IDX     = 96;
        public const int reg_DB_KPU       = 97;
        public const int reg_DB_U_REL     = 119;
        public const int reg_DB_U_REL_FLAG = 120;
        public const int reg_LINK_TIMEOUT = 94;
        public const int reg_UseSpontaneous = 95;

        }

        /// <summary>
        /// Register indices for the Ethernet side, covering protocol enables, addressing of both
        /// interfaces, 104 options and timers, SNTP, timezone and the backpack serial port. Every
        /// setting built from this table is wired to OnEthSettingsChanged.
        /// </summary>
        static private class RegMB_ETH
        {
            public const int reg_DHCP_ENABLED = 309;

            /// <summary>
            /// MMS_ENABLED and 104_ENABLED are the two flags that EthProtocol reads and writes as a
            /// single choice.
            /// </summary>
            public const int reg_MMS_ENABLED = 259;
            public const int reg_MMS_PORT = 305;

            public const int reg_104_ENABLED = 258;
            public const int reg_104_IP = 260;
            public const int reg_104_IPMASK = 261;
            public const int reg_104_IPGATEWAY = 262;

            public const int reg_104_IPPORT = 263;
            public const int reg_104_BG_PERIOD_SYNCH = 284;
            public const int reg_104_ASDU_ADDR = 264;

            public const int reg_104_ACP_TIMEUT = 265;
            public const int reg_104_RPT_TIMEUT = 266;
            public const int reg_104_AOS101_TYPE = 294;

            public const int reg_104_CLEAR_BUF_FLAG = 286;
            public const int reg_104_USE_TIMEZONE = 287;
            public const int reg_104_LINK_TIMEOUT = 267;

            public const int reg_104_UseSpontaneous = 268;
            /// <summary>
            /// The Db_ registers come in groups per suffix: a value, a _rel value and a _rel_flag.
            /// Each has its own register and its own ModelSetting.
            /// </summary>
            public const int reg_104_Db_i = 269;
            public const int reg_104_Db_i_rel = 274;

            public const int reg_104_Db_u = 270;
            public const int reg_104_Db_u_rel = 275;
            public const int reg_104_Db_f = 271;

            public const int reg_104_Db_f_rel = 276;
            public const int reg_104_Db_power = 272;
            public const int reg_104_Db_power_rel = 277;
 
            public const int reg_104_Db_cosfi = 273;
            public const int reg_104_Db_cosfi_rel = 278;
            public const int reg_104_Db_i_rel_flag = 279;

            public const int reg_104_Db_u_rel_flag = 280;
            public const int reg_104_Db_f_rel_flag = 281;
            public const int reg_104_Db_power_rel_flag = 282;

            public const int reg_104_Db_cosfi_rel_flag = 283;
            public const int reg_104_t0 = 288;
            public const int reg_104_t1 = 289;

            public const int reg_104_t2 = 290;
            public const int reg_104_t3 = 291;
            public const int reg_104_k = 292;

            public const int reg_104_w = 293;
            /// <summary>
            /// Serial parameters of the backpack port. They are shown only while
            /// ShowBackpackRs485Params is true.
            /// </summary>
            public const int reg_bp_rs_addr = 297;
            public const int reg_bp_rs_speed = 298;

            public const int reg_bp_rs_parity = 299;
            public const int reg_bp_rs_stopbits = 300;
            /// <summary>
            /// Despite the 104 prefix, this index backs Bp_TimezoneMin in the constructor.
            /// </summary>
            public const int reg_104_TimezoneMin = 254;

            public const int reg_SNTP_ENABLED = 255;
            public const int reg_SNTP_ip = 256;
            public const int reg_SNTP_ipPort = 257;

            public const int reg_SNTP_PeriodSec = 302;

            /// <summary>
            /// Indices with the suffix 2 repeat the DHCP, SNTP and static IP settings for the
            /// second Ethernet interface. IsVisibleIpError reads the IP2 and IPMASK2 settings
            /// together with DHCP_ENABLED2.
            /// </summary>
            public const int reg_DHCP_ENABLED2 = 310;
            public const int reg_SNTP_ENABLED2 = 311;
            public const int reg_SNTP_ip2 = 312;

            public const int reg_SNTP_ipPort2 = 313;
            public const int reg_104_IP2 = 314;
            public const int reg_104_IPMASK2 = 315;

            public const int reg_104_IPGATEWAY2 = 316;
            public const int reg_Redundancy = 317;
            public const int reg_Eth_WriteDisabled = 318;

        }
        #endregion Constants

        #region Fileds
        /// <summary>
        /// Each ModelSetting field is created once in the constructor and subscribed to a changed
        /// handler there. The public setters only replace the reference and notify, so an object
        /// assigned through a setter is not subscribed by this class and will not set the changed
        /// flags.
        /// </summary>
        private IRIS.Model.ModelSetting BtOff_;
        private IRIS.Model.ModelSetting BgPeriodSynch_;
        private IRIS.Model.ModelSetting TimeSynch_;
        private IRIS.Model.ModelSetting TimeBtMin_;
        private IRIS.Model.ModelSetting ChAddr_;
        private IRIS.Model.ModelSetting AsduAddr_;
        private IRIS.Model.ModelSetting ChLen_;
        private IRIS.Model.ModelSetting AsduLen_;
        private IRIS.Model.ModelSetting AcceptTimeout_;
        private IRIS.Model.ModelSetting RepeatTimeout_;
        private IRIS.Model.ModelSetting CotLen_;
        private IRIS.Model.ModelSetting IoaLen_;
        private IRIS.Model.ModelSetting UseSingleCharACK_;
        private IRIS.Model.ModelSetting ClearBufFlag_;
        private IRIS.Model.ModelSetting LinkTimeout_;
        private IRIS.Model.ModelSetting UseSpontaneous_;
        private IRIS.Model.ModelSetting Db_u_;
        private IRIS.Model.ModelSetting Db_u_rel_;
        private IRIS.Model.ModelSetting Db_u_rel_flag_;
        private IRIS.Model.ModelSetting Db_kpu_;
        private IRIS.Model.ModelSetting AddresMb_;
        private IRIS.Model.ModelSetting SpeedMb_;
        private IRIS.Model.ModelSetting Parity_;
        private IRIS.Model.ModelSetting StopBits_;
        private IRIS.Model.ModelSetting TypeProtocol_;
        /// <summary>
        /// Local copy of the Bluetooth name. The BlName setter writes it with an access check and
        /// pushes it to the memory map; SetBlName writes it with neither.
        /// </summary>
        private string BlName_;
        /// <summary>
        /// Used only to request authorization in the BlName setter. It stays null until SetMvCommon
        /// is called.
        /// </summary>
        private BaseIrisModelView irisModelView;

        // ModBus TCP
        private Model.ModelSetting MMS_enabled_;
        private Model.ModelSetting MMS_Port_;
        // IEC-60870-5-104
        private Model.ModelSetting P104_enabled_;

        private Model.ModelSetting P104_ip_;
        private Model.ModelSetting P104_ipMask_;
        private Model.ModelSetting P104_ipGateway_;

        private Model.ModelSetting P104_ipPort_;
        private Model.ModelSetting P104_BgPeriodSynch_;
        private Model.ModelSetting P104_AsduAddr_;
        private Model.ModelSetting P104_AcceptTimeout_;
        private Model.ModelSetting P104_RepeatTimeout_;
        private Model.ModelSetting P104_Aos101Type_;

        private Model.ModelSetting P104_ClearBufFlag_;
        private Model.ModelSetting P104_LinkTimeout_;
        private Model.ModelSetting P104_UseSpontaneous_;

        private Model.ModelSetting P104_Db_i_;
        private Model.ModelSetting P104_Db_i_rel_;
        private Model.ModelSetting P104_Db_u_;
        private Model.ModelSetting P104_Db_u_rel_;

        private Model.ModelSetting P104_Db_f_;
        private Model.ModelSetting P104_Db_f_rel_;
        private Model.ModelSetting P104_Db_power_;
        private Model.ModelSetting P104_Db_power_rel_;

        private Model.ModelSetting P104_Db_cosFi_;
        private Model.ModelSetting P104_Db_cosFi_rel_;
        private Model.ModelSetting P104_Db_i_rel_flag_;
        private Model.ModelSetting P104_Db_u_rel_flag_;

        private Model.ModelSetting P104_Db_f_rel_flag_;
        private Model.ModelSetting P104_Db_power_rel_flag_;
        private Model.ModelSetting P104_Db_cosfi_rel_flag_;

        private Model.ModelSetting P104_t0_;
        private Model.ModelSetting P104_t1_;
        private Model.ModelSetting P104_t2_;
        private Model.ModelSetting P104_t3_;
        private Model.ModelSetting P104_k_;
        private Model.ModelSetting P104_w_;
        private Model.ModelSetting Bp_TimezoneMin_;
        private Model.ModelSetting P104_UseTimezone_;

        // Бэкпак
        private Model.ModelSetting DHCP_enabled_;
        private Model.ModelSetting SNTP_enabled_;
        private Model.ModelSetting SNTP_ip_;
        private Model.ModelSetting SNTP_ipPort_;
        private Model.ModelSetting SNTP_periodSec_;
        private Model.ModelSetting BpAddresMb_;
        private Model.ModelSetting BpSpeedMb_;
        private Model.ModelSetting BpParity_;
        private Model.ModelSetting BpStopBits_;

        /// <summary>
        /// Addresses reported by Ethernet diagnostics, with slot 0 for interface 1 and slot 1 for
        /// interface 2. They start at 0 and change only in UpdateEthDiag or through the DHCP_
        /// wrapper properties.
        /// </summary>
        private int[] DHCP_ip_ = new int[2];
        private int[] DHCP_mask_ = new int[2];
        private int[] DHCP_gw_ = new int[2];

        /// <summary>
        /// Static addressing of the second interface. IsVisibleIpError uses it when DHCP_enabled2
        /// is 0.
        /// </summary>
        private Model.ModelSetting P104_ip2_;
        private Model.ModelSetting P104_ipMask2_;
        private Model.ModelSetting P104_ipGateway2_;

        private Model.ModelSetting DHCP_enabled2_;

        private Model.ModelSetting SNTP_enabled2_;
        private Model.ModelSetting SNTP_ip2_;
        private Model.ModelSetting SNTP_ipPort2_;
        private Model.ModelSetting Redundancy_;
        private Model.ModelSetting EthWriteDisabled_;

        /// <summary>
        /// The defaults are false and true, so until UpdateEthDiag has run the UI hides the second
        /// interface and shows the backpack serial group.
        /// </summary>
        private bool showEthernet2Params_;
        private bool showBackpackRs485Params_= true;
        #endregion Fileds
        #region Properties Uart1
        /// <summary>
        /// BtOff and TimeBtMin wrap reg_BT_ON and reg_TIMEUT. The constructor does not subscribe
        /// them, so editing them sets neither changed flag.
        /// </summary>
        public IRIS.Model.ModelSetting BtOff
        {
            get { return BtOff_; }
            set { BtOff_ = value;NotifyPropertyChangedNew(); }
        }
        public IRIS.Model.ModelSetting BgPeriodSynch
        {
            get { return BgPeriodSynch_; }
            set { BgPeriodSynch_ = value; NotifyPropertyChangedNew(); }
        }
        public IRIS.Model.ModelSetting TimeSynch
        {
            get { return TimeSynch_; }
            set { TimeSynch_ = value; NotifyPropertyChangedNew(); }
        }

        public IRIS.Model.ModelSetting TimeBtMin
        {
            get { return TimeBtMin_; }
            set { TimeBtMin_ = value; NotifyPropertyChangedNew(); }
        }
        /// <summary>
        /// ChAddr through Db_kpu are wired to OnRs485_1_SettingsChanged. Any PropertyChanged raised
        /// by the contained setting therefore sets IsRs485_1_SettingsChanged to true.
        /// </summary>
        public IRIS.Model.ModelSetting ChAddr
        {
            get { return ChAddr_; }
            set { ChAddr_ = value; NotifyPropertyChangedNew(); }
        }
        public IRIS.Model.ModelSetting AsduAddr
        {
            get { return AsduAddr_; }
            set { AsduAddr_ = value; NotifyPropertyChangedNew(); }
        }
        public IRIS.Model.ModelSetting ChLen
        {
            get { return ChLen_; }
            set { ChLen_ = value; NotifyPropertyChangedNew(); }
        }
        public IRIS.Model.ModelSetting AsduLen
        {
            get { return AsduLen_; }
            set { AsduLen_ = value; NotifyPropertyChangedNew(); }
        }
        public IRIS.Model.ModelSetting AcceptTimeout
        {
            get { return AcceptTimeout_; }
            set { AcceptTimeout_ = value; NotifyPropertyChangedNew(); }
        }
        public IRIS.Model.ModelSetting RepeatTimeout
        {
            get { return RepeatTimeout_; }
            set { RepeatTimeout_ = value; NotifyPropertyChangedNew(); }
        }
        public IRIS.Model.ModelSetting CotLen
        {
            get { return CotLen_; }
            set { CotLen_ = value; NotifyPropertyChangedNew(); }
        }
        public IRIS.Model.ModelSetting IoaLen
        {
            get { return IoaLen_; }
            set { IoaLen_ = value; NotifyPropertyChangedNew(); }
        }
        public IRIS.Model.ModelSetting UseSingleCharACK
        {
            get { return UseSingleCharACK_; }
            set { UseSingleCharACK_ = value; NotifyPropertyChangedNew(); }
        }
        public IRIS.Model.ModelSetting ClearBufFlag
        {
            get { return ClearBufFlag_; }
            set { ClearBufFlag_ = value; NotifyPropertyChangedNew(); }
        }
        public IRIS.Model.ModelSetting LinkTimeout
        {
            get { return LinkTimeout_; }
            set { LinkTimeout_ = value; NotifyPropertyChangedNew(); }
        } 
        public IRIS.Model.ModelSetting UseSpontaneous
        {
            get { return UseSpontaneous_; }
            set { UseSpontaneous_ = value; NotifyPropertyChangedNew(); }
        }
        public IRIS.Model.ModelSetting Db_u
        {
            get { return Db_u_; }
            set { Db_u_ = value; NotifyPropertyChangedNew(); }
        }
        public IRIS.Model.ModelSetting Db_u_rel
        {
            get { return Db_u_rel_; }
            set { Db_u_rel_ = value; NotifyPropertyChangedNew(); }
        }
        public IRIS.Model.ModelSetting Db_u_rel_flag
        {
            get { return Db_u_rel_flag_; }
            set { Db_u_rel_flag_ = value; NotifyPropertyChangedNew(); }
        }
        public IRIS.Model.ModelSetting Db_kpu
        {
            get { return Db_kpu_; }
            set { Db_kpu_ = value; NotifyPropertyChangedNew(); }
        }                      
        /// <summary>
        /// These five serial-port properties notify through NotifyPropertyChanged, unlike their
        /// neighbours, which use NotifyPropertyChangedNew. Both methods come from Notifier.
        /// </summary>
        public IRIS.Model.ModelSetting AddresMb
        {
            get { return AddresMb_; }
            set { AddresMb_ = value; NotifyPropertyChanged(); }
        }
        public IRIS.Model.ModelSetting SpeedMb
        {
            get { return SpeedMb_; }
            set { SpeedMb_ = value; NotifyPropertyChanged(); }
        }
        public IRIS.Model.ModelSetting Parity
        {
            get { return Parity_; }
            set { Parity_ = value; NotifyPropertyChanged(); }
        }
        public IRIS.Model.ModelSetting StopBits
        {
            get { return StopBits_; }
            set { StopBits_ = value; NotifyPropertyChanged(); }
        }
        public IRIS.Model.ModelSetting TypeProtocol
        {
            get { return TypeProtocol_; }
            set { TypeProtocol_ = value; NotifyPropertyChanged(); }
        }
        /// <summary>
        /// Setting the name may first require authorization. If authorization is refused, the new
        /// value is dropped and the old name is re-announced.
        /// </summary>
        public string BlName
        {
            get { return BlName_; }
            set
            {
                // GetAccess may return null, and the ?? turns that into 0. Any access level of 0
                // or less triggers the authorization request before the name may change.
                if ((Global.modbusClient.GetMemMap().GetAccess() ?? 0) <= 0)
                {
                    // If SetMvCommon was never called, the null-conditional yields null, and null
                    // == false is false, so the write goes ahead. Only an explicit false from
                    // startAuthorization stops it.
                    if (irisModelView?.startAuthorization() == false)
                    {
                        // Raising the notification without changing BlName_ makes bound readers
                        // fetch the value again, so they show the unchanged name instead of the
                        // rejected text.
                        NotifyPropertyChanged();
                        return;
                    }
                }
                BlName_ = value;
                // Runs only after BlName_ holds the new value, so the memory map receives the same
                // string that the getter returns.
                Global.modbusClient.GetMemMap().SetBluetothName(BlName_);
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// Stores the name and notifies with no access check and no call to SetBluetothName. The
        /// value therefore changes only locally, unlike with the BlName setter.
        /// </summary>
        public void SetBlName(string name)
        {
            BlName_ = name;
            NotifyPropertyChanged();
        }
        /// <summary>
        /// Supplies the view model whose startAuthorization the BlName setter calls. Until this is
        /// done, the setter skips the authorization request.
        /// </summary>
        public void SetMvCommon(BaseIrisModelView irisModel)
        {
            irisModelView = irisModel;
        }
        #endregion Properties Uart1

        #region Properties ETH
        /// <summary>
        /// Protocol choices for the Ethernet port, exchanged with the UI as ints through
        /// EthProtocol.
        /// </summary>
        internal enum BACKPACK_ETH_PROTOCOL { NONE = 0, Protocol104 = 1, ProtocolMMS = 2 };
        /// <summary>
        /// A single choice built over the two enable settings P104_enabled and MMS_enabled. It has
        /// no backing field of its own.
        /// </summary>
        public int EthProtocol
        {
            set
            {
                // For example, a value of 2 sets P104 off and MMS on, and a value of 1 does the
                // opposite. A value of 0, or any number outside the enum, turns both off.
                switch (value)
                {
                    case (int)BACKPACK_ETH_PROTOCOL.Protocol104:
                        P104_enabled.BoolActualValue = true;
                        MMS_enabled.BoolActualValue = false;
                        break;
                    case (int)BACKPACK_ETH_PROTOCOL.ProtocolMMS:
                        P104_enabled.BoolActualValue = false;
                        MMS_enabled.BoolActualValue = true;
                        break;
                    default:
                        P104_enabled.BoolActualValue = false;
                        MMS_enabled.BoolActualValue = false;
                        break;
                }
                NotifyPropertyChangedNew();
            }

            // Both flags are false → NONE. P104 true → Protocol104, whatever MMS says, so if both
            // flags are set the result is 1.
            get
            {
                if (!P104_enabled.BoolActualValue && !MMS_enabled.BoolActualValue)
                    return (int)BACKPACK_ETH_PROTOCOL.NONE;

                if (P104_enabled.BoolActualValue)
                    return (int)BACKPACK_ETH_PROTOCOL.Protocol104;
                else
                    if (MMS_enabled.BoolActualValue)
                    return (int)BACKPACK_ETH_PROTOCOL.ProtocolMMS;

                return (int)BACKPACK_ETH_PROTOCOL.NONE;
            }
        }
        
        /// <summary>
        /// MMS_enabled and P104_enabled also announce EthProtocol, because its value is computed
        /// from these two settings.
        /// </summary>
        public Model.ModelSetting MMS_enabled
        {
            get { return MMS_enabled_; }
            set { MMS_enabled_ = value;  NotifyPropertyChangedNew(); NotifyPropertyChanged("EthProtocol"); }
        }
        public IRIS.Model.ModelSetting MMS_Port
        {
            get { return MMS_Port_; }
            set { MMS_Port_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_enabled
        {
            get { return P104_enabled_; }
            set { P104_enabled_ = value; NotifyPropertyChangedNew(); NotifyPropertyChanged("EthProtocol"); }
        }
        /// <summary>
        /// Static address, mask and gateway of interface 1. IsVisibleIpError uses the address and
        /// mask only while DHCP_enabled has IntActualValue 0.
        /// </summary>
        public Model.ModelSetting P104_ip
        {
            get { return P104_ip_; }
            set { P104_ip_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_ipMask
        {
            get { return P104_ipMask_; }
            set { P104_ipMask_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_ipGateway
        {
            get { return P104_ipGateway_; }
            set { P104_ipGateway_ = value; NotifyPropertyChangedNew(); }
        }

        public Model.ModelSetting P104_ipPort
        {
            get { return P104_ipPort_; }
            set { P104_ipPort_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_BgPeriodSynch
        {
            get { return P104_BgPeriodSynch_; }
            set { P104_BgPeriodSynch_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_AsduAddr
        {
            get { return P104_AsduAddr_; }
            set { P104_AsduAddr_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_AcceptTimeout
        {
            get { return P104_AcceptTimeout_; }
            set { P104_AcceptTimeout_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_RepeatTimeout
        {
            get { return P104_RepeatTimeout_; }
            set { P104_RepeatTimeout_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_Aos101Type
        {
            get { return P104_Aos101Type_; }
            set { P104_Aos101Type_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_ClearBufFlag
        {
            get { return P104_ClearBufFlag_; }
            set { P104_ClearBufFlag_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_LinkTimeout
        {
            get { return P104_LinkTimeout_; }
            set { P104_LinkTimeout_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_UseSpontaneous
        {
            get { return P104_UseSpontaneous_; }
            set { P104_UseSpontaneous_ = value; NotifyPropertyChangedNew(); }
        }
        /// <summary>
        /// Every P104_ and Db_ setting here wraps the register of the same name in RegMB_ETH. Its
        /// limits come from the memory-map descriptor, not from this class.
        /// </summary>
        public Model.ModelSetting P104_Db_i
        {
            get { return P104_Db_i_; }
            set { P104_Db_i_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_Db_i_rel
        {
            get { return P104_Db_i_rel_; }
            set { P104_Db_i_rel_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_Db_u
        {
            get { return P104_Db_u_; }
            set { P104_Db_u_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_Db_u_rel
        {
            get { return P104_Db_u_rel_; }
            set { P104_Db_u_rel_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_Db_f
        {
            get { return P104_Db_f_; }
            set { P104_Db_f_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_Db_f_rel
        {
            get { return P104_Db_f_rel_; }
            set { P104_Db_f_rel_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_Db_power
        {
            get { return P104_Db_power_; }
            set { P104_Db_power_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_Db_power_rel
        {
            get { return P104_Db_power_rel_; }
            set { P104_Db_power_rel_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_Db_cosFi
        {
            get { return P104_Db_cosFi_; }
            set { P104_Db_cosFi_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_Db_cosFi_rel
        {
            get { return P104_Db_cosFi_rel_; }
            set { P104_Db_cosFi_rel_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_Db_i_rel_flag
        {
            get { return P104_Db_i_rel_flag_; }
            set { P104_Db_i_rel_flag_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_Db_u_rel_flag
        {
            get { return P104_Db_u_rel_flag_; }
            set { P104_Db_u_rel_flag_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_Db_f_rel_flag
        {
            get { return P104_Db_f_rel_flag_; }
            set { P104_Db_f_rel_flag_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_Db_power_rel_flag
        {
            get { return P104_Db_power_rel_flag_; }
            set { P104_Db_power_rel_flag_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_Db_cosfi_rel_flag
        {
            get { return P104_Db_cosfi_rel_flag_; }
            set { P104_Db_cosfi_rel_flag_ = value; NotifyPropertyChangedNew(); }
        }
        /// <summary>
        /// The t0 to t3, k and w settings are plain wrappers. Their ranges are set only by
        /// GetSetting in the constructor.
        /// </summary>
        public Model.ModelSetting P104_t0
        {
            get { return P104_t0_; }
            set { P104_t0_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_t1
        {
            get { return P104_t1_; }
            set { P104_t1_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_t2
        {
            get { return P104_t2_; }
            set { P104_t2_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_t3
        {
            get { return P104_t3_; }
            set { P104_t3_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_k
        {
            get { return P104_k_; }
            set { P104_k_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_w
        {
            get { return P104_w_; }
            set { P104_w_ = value; NotifyPropertyChangedNew(); }
        }
        /// <summary>
        /// Built from reg_104_TimezoneMin and wired to the Ethernet changed flag like the other
        /// Ethernet settings.
        /// </summary>
        public Model.ModelSetting Bp_TimezoneMin
        {
            get { return Bp_TimezoneMin_; }
            set { Bp_TimezoneMin_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_UseTimezone
        {
            get { return P104_UseTimezone_; }
            set { P104_UseTimezone_ = value; NotifyPropertyChangedNew(); }
        }
        /// <summary>
        /// IsVisibleIpError treats IntActualValue 0 as static addressing and any other value as
        /// DHCP, in which case it reads the diagnostic addresses instead.
        /// </summary>
        public Model.ModelSetting DHCP_enabled
        {
            get { return DHCP_enabled_; }
            set { DHCP_enabled_ = value; NotifyPropertyChangedNew(); }
        }

        public Model.ModelSetting SNTP_enabled
        {
            get { return SNTP_enabled_; }
            set { SNTP_enabled_ = value; NotifyPropertyChangedNew(); }
        }

        public Model.ModelSetting SNTP_ip
        {
            get { return SNTP_ip_; }
            set { SNTP_ip_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting SNTP_ipPort
        {
            get { return SNTP_ipPort_; }
            set { SNTP_ipPort_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting SNTP_periodSec
        {
            get { return SNTP_periodSec_; }
            set { SNTP_periodSec_ = value; NotifyPropertyChangedNew(); }
        }

        /// <summary>
        /// Backpack serial settings. They mark IsEthSettingsChanged rather than the RS485_1 flag,
        /// because the constructor wires them to OnEthSettingsChanged.
        /// </summary>
        public Model.ModelSetting BpAddresMb
        {
            get { return BpAddresMb_; }
            set { BpAddresMb_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting BpSpeedMb
        {
            get { return BpSpeedMb_; }
            set { BpSpeedMb_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting BpParity
        {
            get { return BpParity_; }
            set { BpParity_ = value; NotifyPropertyChangedNew(); }
        }

        public Model.ModelSetting BpStopBits
        {
            get { return BpStopBits_; }
            set { BpStopBits_ = value; NotifyPropertyChangedNew(); }
        }
        
        /// <summary>
        /// DHCP_ip, DHCP_mask and DHCP_gw wrap slot 0 of the diagnostic arrays. UpdateEthDiag fills
        /// them from the device, and each write notifies on its own.
        /// </summary>
        public int DHCP_ip
        {
            get { return DHCP_ip_[0]; }
            set { DHCP_ip_[0] = value; NotifyPropertyChangedNew(); }
        }
        public int DHCP_mask
        {
            get { return DHCP_mask_[0]; }
            set { DHCP_mask_[0] = value;  NotifyPropertyChangedNew();}
        }
        public int DHCP_gw
        {
            get { return DHCP_gw_[0]; }
            set { DHCP_gw_[0] = value; NotifyPropertyChangedNew();}
        }
        /// <summary>
        /// The suffix-2 wrappers use slot 1, which is the second interface.
        /// </summary>
        public int DHCP_ip2
        {
            get { return DHCP_ip_[1]; }
            set { DHCP_ip_[1] = value; NotifyPropertyChangedNew(); }
        }
        public int DHCP_mask2
        {
            get { return DHCP_mask_[1]; }
            set { DHCP_mask_[1] = value; NotifyPropertyChangedNew(); }
        }
        public int DHCP_gw2
        {
            get { return DHCP_gw_[1]; }
            set { DHCP_gw_[1] = value; NotifyPropertyChangedNew(); }
        }
        /// <summary>
        /// Copies the current Ethernet diagnostics into this view model and adjusts which settings
        /// groups are visible.
        /// </summary>
        public void UpdateEthDiag()
        {
            var tmp = Global.modbusClient.GetMemMap().GetEthDiag();
            // When GetEthDiag returns null, nothing is changed. The addresses keep their previous
            // values, or 0 if no diagnostics have arrived yet.
            if (tmp != null)
            {
                DHCP_ip = tmp.ip[0];
                DHCP_mask = tmp.mask[0];
                DHCP_gw = tmp.gw[0];
                // For example, if Version[0] is 1, the second interface stays hidden and the
                // backpack serial group is shown. If it is 2 or more, the reverse happens.
                ShowEthernet2Params = tmp.Version[0] >= 2;
                
                // Derived from the line above, so after any update exactly one of the two groups
                // is visible.
                ShowBackpackRs485Params = !ShowEthernet2Params;

                DHCP_ip2 = tmp.ip[1];
                DHCP_mask2 = tmp.mask[1];
                DHCP_gw2 = tmp.gw[1];
                // IsVisibleIpError is computed and has no backing field, so it must be announced
                // explicitly after its inputs change.
                NotifyPropertyChanged("IsVisibleIpError");
            }
                
        }

        /// <summary>
        /// True when both interfaces have non-zero addresses in the same subnet and the second
        /// interface is shown. Each interface takes its address from the static settings or from
        /// DHCP diagnostics, depending on its own DHCP flag.
        /// </summary>
        public bool IsVisibleIpError
        {
            get
            {
                // Slot 0 holds interface 1 and slot 1 holds interface 2, matching the layout of
                // the DHCP arrays.
                int[] ip = new int[2];
                int[] ipMask = new int[2];

                if (DHCP_enabled.IntActualValue == 0)
                {
                    // Статическая конфигурация интерфейса 1
                    ip[0] = P104_ip.IntActualValue;
                    ipMask[0] = P104_ipMask.IntActualValue;
                }
                else
                {
                    // DHCP конфигурация интерфейса 1
                    ip[0] = DHCP_ip;
                    ipMask[0] = DHCP_mask;
                }

                if (DHCP_enabled2.IntActualValue == 0)
                {
                    // Статическая конфигурация интерфейса 2
                    ip[1] = P104_ip2.IntActualValue;
                    ipMask[1] = P104_ipMask2.IntActualValue;
                }
                else
                {
                    // DHCP конфигурация интерфейса 2
                    ip[1] = DHCP_ip2;
                    ipMask[1] = DHCP_mask2;
                }

                // Example: ip[0]=0x0A000001, ip[1]=0x0A000005, both masks 0xFFFFFF00. Both ANDs
                // give 0x0A000000, so the result is true if ShowEthernet2Params is set. If either
                // address is 0, for instance DHCP diagnostics not yet read, the result is false.
                // Each side is ANDed with its own mask, so different masks can still make the
                // networks compare equal.
                return ip[0] != 0 &&
                       ip[1] != 0 &&
                       ShowEthernet2Params &&  
                       (ip[0] & ipMask[0]) == (ip[1] & ipMask[1]);
            }
        }

        /// <summary>
        /// Static address of interface 2, with the same pattern as the interface 1 properties.
        /// </summary>
        public Model.ModelSetting P104_ip2
        {
            get
            {
                 return P104_ip2_ ;
            }
            
            set
            {
                P104_ip2_ = value; NotifyPropertyChangedNew();
            }
        }
        public Model.ModelSetting P104_ipMask2
        {
            get { return P104_ipMask2_; }
            set { P104_ipMask2_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting P104_ipGateway2
        {
            get { return P104_ipGateway2_; }
            set { P104_ipGateway2_ = value; NotifyPropertyChangedNew(); }
        }
        /// <summary>
        /// Controls which source IsVisibleIpError reads for interface 2: 0 means P104_ip2 and
        /// P104_ipMask2, anything else means DHCP_ip2 and DHCP_mask2.
        /// </summary>
        public Model.ModelSetting DHCP_enabled2
        {
            get { return DHCP_enabled2_; }
            set { DHCP_enabled2_ = value; NotifyPropertyChangedNew(); }
        }

        public Model.ModelSetting SNTP_enabled2
        {
            get { return SNTP_enabled2_; }
            set { SNTP_enabled2_ = value; NotifyPropertyChangedNew(); }
        }

        public Model.ModelSetting SNTP_ip2
        {
            get { return SNTP_ip2_; }
            set { SNTP_ip2_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting SNTP_ipPort2
        {
            get { return SNTP_ipPort2_; }
            set { SNTP_ipPort2_ = value; NotifyPropertyChangedNew(); }
        }
        /// <summary>
        /// Redundancy and EthWriteDisabled wrap reg_Redundancy and reg_Eth_WriteDisabled. Like
        /// every other Ethernet setting, they mark IsEthSettingsChanged when changed.
        /// </summary>
        public Model.ModelSetting Redundancy
        {
            get { return Redundancy_; }
            set { Redundancy_ = value; NotifyPropertyChangedNew(); }
        }
        public Model.ModelSetting EthWriteDisabled
        {
            get { return EthWriteDisabled_; }
            set { EthWriteDisabled_ = value; NotifyPropertyChangedNew(); }
        }
        /// <summary>
        /// Written by UpdateEthDiag from the diagnostics version. IsVisibleIpError also reads it,
        /// which is why UpdateEthDiag re-announces IsVisibleIpError.
        /// </summary>
        public bool ShowEthernet2Params
        {
            get { return showEthernet2Params_; }
            set { showEthernet2Params_ = value; NotifyPropertyChangedNew(); }
        }
        /// <summary>
        /// UpdateEthDiag always sets this to the opposite of ShowEthernet2Params.
        /// </summary>
        public bool ShowBackpackRs485Params
        {
            get { return showBackpackRs485Params_; }
            set { showBackpackRs485Params_ = value; NotifyPropertyChangedNew(); }
        }
        #endregion Properties ETH

        #region isSettingsChanged
        /// <summary>
        /// One changed flag per IrisSoptInterface value, all starting false. The RS485_1 and ETH
        /// slots are exposed as properties below.
        /// </summary>
        private bool[] isIfsSettingsChanged = new bool[(int)IrisSoptInterface.COUNT];
        /// <summary>
        /// Ignores the sender and the property name, so any PropertyChanged on a subscribed serial
        /// setting counts as a change.
        /// </summary>
        private void OnRs485_1_SettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IsRs485_1_SettingsChanged = true;
        }
        /// <summary>
        /// Also re-announces IsVisibleIpError, because the changed setting may be an address, a
        /// mask or a DHCP flag that it depends on.
        /// </summary>
        private void OnEthSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IsEthSettingsChanged = true;
            NotifyPropertyChanged("IsVisibleIpError");
        }
        
        /// <summary>
        /// Notifies only when the value actually changes. A run of edits therefore raises a single
        /// notification on the first one, and the flag stays true until something sets it back to
        /// false.
        /// </summary>
        public bool IsRs485_1_SettingsChanged
        {
            get { return isIfsSettingsChanged[(int)IrisSoptInterface.RS485_1]; }
            set 
            {
                if (isIfsSettingsChanged[(int)IrisSoptInterface.RS485_1] != value)
                {
                    isIfsSettingsChanged[(int)IrisSoptInterface.RS485_1] = value;
                    NotifyPropertyChangedNew();
                }
            }
        }
        /// <summary>
        /// Same change-only rule as the RS485_1 flag, but for the ETH slot.
        /// </summary>
        public bool IsEthSettingsChanged
        {
            get { return isIfsSettingsChanged[(int)IrisSoptInterface.ETH]; }
            set 
            {
                if (isIfsSettingsChanged[(int)IrisSoptInterface.ETH] != value)
                {
                    isIfsSettingsChanged[(int)IrisSoptInterface.ETH] = value;
                    NotifyPropertyChangedNew();
                }
            }
        }
        #endregion
        
        /// <summary>
        /// Creates every ModelSetting from its register. Each descriptor must exist in the
        /// IrisSoptUst map, because its Min, Max, Step and Divider are read without a check.
        /// </summary>
        public M6_IrisSopt_CommModelView()
        {
            // Each block follows the same pattern: pick the register index, fetch its descriptor,
            // build the ModelSetting with that index and the descriptor's limits, then subscribe
            // the handler for its interface.
            int idx = RegMB.reg_ADDRESS;
            var set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);            
            // The last two arguments, true and an empty string, are the same for every setting in
            // this constructor.
            AddresMb_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            AddresMb_.PropertyChanged += OnRs485_1_SettingsChanged;

            idx = RegMB.reg_SPEED;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            SpeedMb_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            SpeedMb_.PropertyChanged += OnRs485_1_SettingsChanged;

            idx = RegMB.reg_PARITY;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            Parity_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            Parity_.PropertyChanged += OnRs485_1_SettingsChanged;

            idx = RegMB.reg_STOPBITS;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            StopBits_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            StopBits_.PropertyChanged += OnRs485_1_SettingsChanged;

            idx = RegMB.reg_TYPE_PROT;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            TypeProtocol_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            TypeProtocol_.PropertyChanged += OnRs485_1_SettingsChanged;

            idx = RegMB.reg_CH_ADDR;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            ChAddr_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            ChAddr_.PropertyChanged += OnRs485_1_SettingsChanged;

            idx = RegMB.reg_ASDU_ADDR;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            AsduAddr_ = new ModelSetting(idx,set.Min,set.Max,set.Step,set.Divider,true,"");
            AsduAddr_.PropertyChanged += OnRs485_1_SettingsChanged;

            idx = RegMB.reg_CH_LEN;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            ChLen_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            ChLen_.PropertyChanged += OnRs485_1_SettingsChanged;

            idx = RegMB.reg_ASDU_LEN;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            AsduLen_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            AsduLen_.PropertyChanged += OnRs485_1_SettingsChanged;

            idx = RegMB.reg_ACP_TIMEUT;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            AcceptTimeout_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            AcceptTimeout_.PropertyChanged += OnRs485_1_SettingsChanged;

            idx = RegMB.reg_RPT_TIMEUT;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            RepeatTimeout_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            RepeatTimeout_.PropertyChanged += OnRs485_1_SettingsChanged;

            idx = RegMB.reg_COT_LEN;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            CotLen_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            CotLen_.PropertyChanged += OnRs485_1_SettingsChanged;

            idx = RegMB.reg_IOA_LEN;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            IoaLen_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            IoaLen_.PropertyChanged += OnRs485_1_SettingsChanged;

            idx = RegMB.reg_SYNCH_PERIOD;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            BgPeriodSynch_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            BgPeriodSynch_.PropertyChanged += OnRs485_1_SettingsChanged;

            idx = RegMB.reg_BG_PERIOD;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            TimeSynch_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            TimeSynch_.PropertyChanged += OnRs485_1_SettingsChanged;

            idx = RegMB.reg_SHORT_ACK;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            UseSingleCharACK_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            UseSingleCharACK_.PropertyChanged += OnRs485_1_SettingsChanged;

            idx = RegMB.reg_CLEAR_BUF_FLAG;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            ClearBufFlag_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            ClearBufFlag_.PropertyChanged += OnRs485_1_SettingsChanged;

            idx = RegMB.reg_LINK_TIMEOUT;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            LinkTimeout_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            LinkTimeout_.PropertyChanged += OnRs485_1_SettingsChanged;

            idx = RegMB.reg_UseSpontaneous;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            UseSpontaneous_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            UseSpontaneous_.PropertyChanged += OnRs485_1_SettingsChanged;

            idx = RegMB.reg_DB_U_IDX;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            Db_u_ = new ModelSetting(idx,set.Min, set.Max,set.Step, set.Divider,true,"");
            Db_u_.PropertyChanged += OnRs485_1_SettingsChanged;

            idx = RegMB.reg_DB_KPU;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            Db_kpu_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            Db_kpu_.PropertyChanged += OnRs485_1_SettingsChanged;

            idx = RegMB.reg_DB_U_REL;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            Db_u_rel_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            Db_u_rel_.PropertyChanged += OnRs485_1_SettingsChanged;
 
            idx = RegMB.reg_DB_U_REL_FLAG;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            Db_u_rel_flag_ = new ModelSetting(idx,set.Min, set.Max,set.Step, set.Divider,true,"");
            Db_u_rel_flag_.PropertyChanged += OnRs485_1_SettingsChanged;

            // The two Bluetooth timers are built without a handler, so they are the only settings
            // here that set neither changed flag.
            idx = RegMB.reg_TIMEUT;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            TimeBtMin_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");

            idx = RegMB.reg_BT_ON;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            BtOff_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");

            // From here on every setting comes from RegMB_ETH and is wired to
            // OnEthSettingsChanged, so it marks IsEthSettingsChanged and refreshes
            // IsVisibleIpError.
            idx = RegMB_ETH.reg_DHCP_ENABLED;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            DHCP_enabled_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            DHCP_enabled_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_TimezoneMin;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            Bp_TimezoneMin_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            Bp_TimezoneMin_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_SNTP_ENABLED;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            SNTP_enabled_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            SNTP_enabled_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_SNTP_ip;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            SNTP_ip_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            SNTP_ip_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_SNTP_ipPort;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            SNTP_ipPort_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            SNTP_ipPort_.PropertyChanged += OnEthSettingsChanged;

            // MMS_enabled_ and P104_enabled_ (built below) are the pair that EthProtocol reads and
            // writes.
            idx = RegMB_ETH.reg_MMS_ENABLED;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            MMS_enabled_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            MMS_enabled_.PropertyChanged += OnEthSettingsChanged;
            
            idx = RegMB_ETH.reg_MMS_PORT;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            MMS_Port_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            MMS_Port_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_SNTP_PeriodSec;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            SNTP_periodSec_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            SNTP_periodSec_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_ENABLED;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_enabled_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_enabled_.PropertyChanged += OnEthSettingsChanged;

            // Address and mask built here feed IsVisibleIpError when DHCP_enabled is 0.
            idx = RegMB_ETH.reg_104_IP;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_ip_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_ip_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_IPMASK;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_ipMask_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_ipMask_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_IPGATEWAY;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_ipGateway_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_ipGateway_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_IPPORT;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_ipPort_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_ipPort_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_BG_PERIOD_SYNCH;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_BgPeriodSynch_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_BgPeriodSynch_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_ASDU_ADDR;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_AsduAddr_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_AsduAddr_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_ACP_TIMEUT;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_AcceptTimeout_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_AcceptTimeout_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_RPT_TIMEUT;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_RepeatTimeout_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_RepeatTimeout_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_AOS101_TYPE;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_Aos101Type_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_Aos101Type_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_CLEAR_BUF_FLAG;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_ClearBufFlag_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_ClearBufFlag_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_USE_TIMEZONE;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_UseTimezone_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_UseTimezone_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_LINK_TIMEOUT;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_LinkTimeout_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_LinkTimeout_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_UseSpontaneous;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_UseSpontaneous_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_UseSpontaneous_.PropertyChanged += OnEthSettingsChanged;

            // The Db_ settings follow in register order: value and _rel for each quantity, then
            // the _rel_flag group.
            idx = RegMB_ETH.reg_104_Db_i;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_Db_i_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_Db_i_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_Db_i_rel;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_Db_i_rel_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_Db_i_rel_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_Db_u;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_Db_u_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_Db_u_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_Db_u_rel;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_Db_u_rel_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_Db_u_rel_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_Db_f;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_Db_f_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_Db_f_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_Db_f_rel;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_Db_f_rel_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_Db_f_rel_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_Db_power;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_Db_power_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_Db_power_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_Db_power_rel;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_Db_power_rel_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_Db_power_rel_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_Db_cosfi;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_Db_cosFi_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_Db_cosFi_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_Db_cosfi_rel;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_Db_cosFi_rel_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_Db_cosFi_rel_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_Db_i_rel_flag;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_Db_i_rel_flag_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_Db_i_rel_flag_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_Db_u_rel_flag;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_Db_u_rel_flag_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_Db_u_rel_flag_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_Db_f_rel_flag;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_Db_f_rel_flag_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_Db_f_rel_flag_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_Db_power_rel_flag;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_Db_power_rel_flag_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_Db_power_rel_flag_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_Db_cosfi_rel_flag;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_Db_cosfi_rel_flag_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_Db_cosfi_rel_flag_.PropertyChanged += OnEthSettingsChanged;

            // The t0 to t3, k and w settings use consecutive registers 288 to 293.
            idx = RegMB_ETH.reg_104_t0;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_t0_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_t0_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_t1;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_t1_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_t1_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_t2;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_t2_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_t2_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_t3;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_t3_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_t3_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_k;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_k_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_k_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_w;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_w_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_w_.PropertyChanged += OnEthSettingsChanged;

            // The backpack serial settings are wired to the Ethernet handler, not the RS485_1 one.
            idx = RegMB_ETH.reg_bp_rs_addr;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            BpAddresMb_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            BpAddresMb_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_bp_rs_speed;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            BpSpeedMb_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            BpSpeedMb_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_bp_rs_parity;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            BpParity_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            BpParity_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_bp_rs_stopbits;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            BpStopBits_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            BpStopBits_.PropertyChanged += OnEthSettingsChanged;

            // Second-interface DHCP and SNTP settings. DHCP_enabled2_ selects the address source
            // that IsVisibleIpError reads for interface 2.
            idx = RegMB_ETH.reg_DHCP_ENABLED2;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            DHCP_enabled2_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            DHCP_enabled2_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_SNTP_ENABLED2;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            SNTP_enabled2_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            SNTP_enabled2_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_SNTP_ip2;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            SNTP_ip2_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            SNTP_ip2_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_SNTP_ipPort2;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            SNTP_ipPort2_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            SNTP_ipPort2_.PropertyChanged += OnEthSettingsChanged;

            // Static address and mask of interface 2, compared against interface 1 by
            // IsVisibleIpError.
            idx = RegMB_ETH.reg_104_IP2;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_ip2_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_ip2_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_IPMASK2;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_ipMask2_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_ipMask2_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_104_IPGATEWAY2;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            P104_ipGateway2_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            P104_ipGateway2_.PropertyChanged += OnEthSettingsChanged;

            // Redundancy and write-disable registers close the Ethernet group. Both mark
            // IsEthSettingsChanged like the rest.
            idx = RegMB_ETH.reg_Redundancy;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            Redundancy_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            Redundancy_.PropertyChanged += OnEthSettingsChanged;

            idx = RegMB_ETH.reg_Eth_WriteDisabled;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
            EthWriteDisabled_ = new ModelSetting(idx, set.Min, set.Max, set.Step, set.Divider, true, "");
            EthWriteDisabled_.PropertyChanged += OnEthSettingsChanged;
        }
    }
}
