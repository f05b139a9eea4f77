/*
 * Holds the editable communication settings of an Iris120 device as Model.ModelSetting objects for
 * data binding. The constructor builds each one from the Min, Max, Step and Divider that
 * MemoryMapDevice.Iris120Ust.GetSetting returns for an AddrIndex.Iris120 entry. Most settings come
 * in pairs stored in arrays indexed by Iris120Interface: the unprefixed property reads the RS485_1
 * slot and the Bp-prefixed one reads the ETH slot. Subscribed settings report edits to
 * OnRs485_1_SettingsChanged or OnEthSettingsChanged, which raise per-interface dirty flags.
 * UpdateEthDiag copies live network data from the memory map, and IsVisibleIpError combines it
 * with the static addresses to flag two ports on one subnet.
 */
using Modbus.MemoryMap;
using System;
using System.Windows;
using System.Windows.Controls;

using EthProtocolType = IRIS.ModelView.IrisSopt.M6_IrisSopt_CommModelView.BACKPACK_ETH_PROTOCOL;

namespace IRIS.ModelView.Iris120
{
    /// <summary>
    /// Change notification comes from Model.Notifier. Most setters pass the property name as a
    /// string literal to NotifyPropertyChangedNew or NotifyPropertyChanged. Only the two dirty-flag
    /// properties use nameof, so renaming any other property also means editing its string, or
    /// bound views stop refreshing. Whatever a ModelSetting raises on its own PropertyChanged event
    /// reaches this class through the subscriptions made in the constructor, not through these
    /// setters.
    /// </summary>
    public class M6_Iris120_CommModelView : Model.Notifier
    {
        /// <summary>
        /// Built in the constructor from AddrIndex.Iris120.BtOff, with its limits taken from the
        /// memory map. It is not subscribed to either settings-changed handler, so changing it
        /// leaves both dirty flags as they are.
        /// </summary>
        Model.ModelSetting BtOff_;
        public Model.ModelSetting BtOff
        {
            get { return BtOff_; }
            set
            {
                BtOff_ = value; NotifyPropertyChangedNew("BtOff");
            }
        }

        /// <summary>
        /// Paired settings share one array of length Iris120Interface.COUNT, which is 3. Field
        /// initializers run before the constructor body, so the array already exists when the
        /// constructor fills slot RS485_1 (index 1) from RS485_1_BG_PERIOD_SYNCH and slot ETH
        /// (index 2) from BP_ETH_BG_PERIOD_SYNCH. Slot BLE (index 0) is never assigned, and no
        /// property here reads it. Every ModelSetting array in this class uses the same layout.
        /// </summary>
        private Model.ModelSetting[] BgPeriodSynch_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        /// <summary>
        /// The setter stores the new instance in the RS485_1 slot without subscribing it. Only the
        /// objects built in the constructor carry the OnRs485_1_SettingsChanged subscription, so
        /// edits inside a replacement object set no dirty flag. Every setter in this class that
        /// swaps a ModelSetting behaves the same way.
        /// </summary>
        public Model.ModelSetting BgPeriodSynch
        {
            get { return BgPeriodSynch_[(int)Iris120Interface.RS485_1]; }
            set
            {
                BgPeriodSynch_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("BgPeriodSynch");
            }
        }
        /// <summary>
        /// Reads the ETH slot of the same array. It notifies under BpBgPeriodSynch, so a view bound
        /// to BgPeriodSynch is not told when this slot changes, and the reverse also holds. The two
        /// properties share storage, not notifications.
        /// </summary>
        public Model.ModelSetting BpBgPeriodSynch
        {
            get { return BgPeriodSynch_[(int)Iris120Interface.ETH]; }
            set
            {
                BgPeriodSynch_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpBgPeriodSynch");
            }
        }
        /// <summary>
        /// Paired the same way: slot RS485_1 comes from RS485_1_TIME_SYNCH and slot ETH from
        /// BP_ETH_TIME_SYNCH. Each slot gets its own min, max, step and divider from the memory
        /// map, so the two properties can accept different ranges.
        /// </summary>
        private Model.ModelSetting[] TimeSynch_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting TimeSynch
        {
            get { return TimeSynch_[(int)Iris120Interface.RS485_1]; }
            set
            {
                TimeSynch_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("TimeSynch");
            }
        }
        /// <summary>
        /// This is the ETH slot of TimeSynch_, built from BP_ETH_TIME_SYNCH. Edits to it raise the
        /// Ethernet dirty flag, while edits to TimeSynch raise the RS485 one.
        /// </summary>
        public Model.ModelSetting BpTimeSynch
        {
            get { return TimeSynch_[(int)Iris120Interface.ETH]; }
            set
            {
                TimeSynch_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpTimeSynch");
            }
        }

        /// <summary>
        /// A single ModelSetting, not an array slot, built from the index named
        /// AddrIndex.Iris120.TimeBtOff. Like BtOff it has no subscription, so edits to it are not
        /// tracked by either dirty flag.
        /// </summary>
        Model.ModelSetting TimeBtMin_;
        public Model.ModelSetting TimeBtMin
        {
            get { return TimeBtMin_; }
            set
            {
                TimeBtMin_ = value; NotifyPropertyChangedNew("TimeBtMin");
            }
        }

        /// <summary>
        /// Slot RS485_1 is built from RS485_1_CH_ADDR and subscribed to OnRs485_1_SettingsChanged.
        /// Slot ETH is built from BP_ETH_CH_ADDR and subscribed to OnEthSettingsChanged. The
        /// handler a slot gets decides which of the two dirty flags its edits raise.
        /// </summary>
        private Model.ModelSetting[] ChAddr_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting ChAddr
        {
            get { return ChAddr_[(int)Iris120Interface.RS485_1]; }
            set
            {
                ChAddr_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("ChAddr");
            }
        }
        public Model.ModelSetting BpChAddr
        {
            get { return ChAddr_[(int)Iris120Interface.ETH]; }
            set
            {
                ChAddr_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpChAddr");
            }
        }
        /// <summary>
        /// Built from RS485_1_ASDU_ADDR and BP_ETH_ASDU_ADDR. The 104 side has a separate single
        /// setting, P104_AsduAddr, built from ETH_P104_ASDU_ADDR, so the ETH slot here and that
        /// setting are two distinct memory-map entries.
        /// </summary>
        private Model.ModelSetting[] AsduAddr_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting AsduAddr
        {
            get { return AsduAddr_[(int)Iris120Interface.RS485_1]; }
            set
            {
                AsduAddr_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("AsduAddr");
            }
        }
        public Model.ModelSetting BpAsduAddr
        {
            get { return AsduAddr_[(int)Iris120Interface.ETH]; }
            set
            {
                AsduAddr_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpAsduAddr");
            }
        }
        /// <summary>
        /// The property name and the address index differ: the constructor builds these slots from
        /// RS485_1_GETBLOCK_TIMEOUT_MIN and BP_ETH_GETBLOCK_TIMEOUT_MIN. When tracing where the
        /// value lives in the memory map, search for those index names rather than ChLen.
        /// </summary>
        private Model.ModelSetting[] ChLen_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting ChLen
        {
            get { return ChLen_[(int)Iris120Interface.RS485_1]; }
            set
            {
                ChLen_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("ChLen");
            }
        }
        public Model.ModelSetting BpChLen
        {
            get { return ChLen_[(int)Iris120Interface.ETH]; }
            set
            {
                ChLen_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpChLen");
            }
        }
        /// <summary>
        /// Built from RS485_1_ASDU_LEN and BP_ETH_ASDU_LEN. The RS485_1 slot raises the RS485 dirty
        /// flag and the ETH slot raises the Ethernet one.
        /// </summary>
        private Model.ModelSetting[] AsduLen_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting AsduLen
        {
            get { return AsduLen_[(int)Iris120Interface.RS485_1]; }
            set
            {
                AsduLen_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("AsduLen");
            }
        }
        public Model.ModelSetting BpAsduLen
        {
            get { return AsduLen_[(int)Iris120Interface.ETH]; }
            set
            {
                AsduLen_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpAsduLen");
            }
        }
        /// <summary>
        /// Filled from the WAIT_TIMEOUT_SEC entries, RS485_1_WAIT_TIMEOUT_SEC and
        /// BP_ETH_WAIT_TIMEOUT_SEC, not from an index named AcceptTimeout. P104_AcceptTimeout is a
        /// third, separate entry built from ETH_P104_WAIT_TIMEOUT_SEC.
        /// </summary>
        private Model.ModelSetting[] AcceptTimeout_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting AcceptTimeout
        {
            get { return AcceptTimeout_[(int)Iris120Interface.RS485_1]; }
            set
            {
                AcceptTimeout_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("AcceptTimeout");
            }
        }
        public Model.ModelSetting BpAcceptTimeout
        {
            get { return AcceptTimeout_[(int)Iris120Interface.ETH]; }
            set
            {
                AcceptTimeout_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpAcceptTimeout");
            }
        }
        /// <summary>
        /// Built from RS485_1_REPEAT_TIMEOUT_SEC and BP_ETH_REPEAT_TIMEOUT_SEC. The 104 side keeps
        /// its own copy in P104_RepeatTimeout, built from ETH_P104_REPEAT_TIMEOUT_SEC.
        /// </summary>
        private Model.ModelSetting[] RepeatTimeout_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting RepeatTimeout
        {
            get { return RepeatTimeout_[(int)Iris120Interface.RS485_1]; }
            set
            {
                RepeatTimeout_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("RepeatTimeout");
            }
        }
        public Model.ModelSetting BpRepeatTimeout
        {
            get { return RepeatTimeout_[(int)Iris120Interface.ETH]; }
            set
            {
                RepeatTimeout_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpRepeatTimeout");
            }
        }
        /// <summary>
        /// Built from RS485_1_COT_LEN and BP_ETH_COT_LEN, each with its own limits from the memory
        /// map.
        /// </summary>
        private Model.ModelSetting[] CotLen_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting CotLen
        {
            get { return CotLen_[(int)Iris120Interface.RS485_1]; }
            set
            {
                CotLen_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("CotLen");
            }
        }
        public Model.ModelSetting BpCotLen
        {
            get { return CotLen_[(int)Iris120Interface.ETH]; }
            set
            {
                CotLen_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpCotLen");
            }
        }
        /// <summary>
        /// The RS485_1 slot is built from RS485_1_IOA_LEN, but the ETH slot uses the index named
        /// BP_ETH_IOC_LEN. Search for both spellings when tracing this pair.
        /// </summary>
        private Model.ModelSetting[] IoaLen_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting IoaLen
        {
            get { return IoaLen_[(int)Iris120Interface.RS485_1]; }
            set
            {
                IoaLen_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("IoaLen");
            }
        }
        public Model.ModelSetting BpIoaLen
        {
            get { return IoaLen_[(int)Iris120Interface.ETH]; }
            set
            {
                IoaLen_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpIoaLen");
            }
        }
        /// <summary>
        /// Built from RS485_1_101_TYPE and BP_ETH_101_TYPE. The 104 side has its own
        /// P104_Aos101Type, built from ETH_P104_101_TYPE.
        /// </summary>
        private Model.ModelSetting[] Aos101Type_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting Aos101Type
        {
            get { return Aos101Type_[(int)Iris120Interface.RS485_1]; }
            set
            {
                Aos101Type_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("Aos101Type");
            }
        }
        public Model.ModelSetting BpAos101Type
        {
            get { return Aos101Type_[(int)Iris120Interface.ETH]; }
            set
            {
                Aos101Type_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpAos101Type");
            }
        }
        /// <summary>
        /// Built from RS485_1_UseSingleCharACK and BP_ETH_UseSingleCharACK, whose index names keep
        /// this mixed casing.
        /// </summary>
        private Model.ModelSetting[] UseSingleCharACK_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting UseSingleCharACK
        {
            get { return UseSingleCharACK_[(int)Iris120Interface.RS485_1]; }
            set
            {
                UseSingleCharACK_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("UseSingleCharACK");
            }
        }
        public Model.ModelSetting BpUseSingleCharACK
        {
            get { return UseSingleCharACK_[(int)Iris120Interface.ETH]; }
            set
            {
                UseSingleCharACK_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpUseSingleCharACK");
            }
        }
        /// <summary>
        /// Built from RS485_1_ClearBufFlag and BP_ETH_ClearBufFlag. P104_ClearBufFlag is built from
        /// ETH_ClearBufFlag, a third entry without the BP_ prefix.
        /// </summary>
        private Model.ModelSetting[] ClearBufFlag_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting ClearBufFlag
        {
            get { return ClearBufFlag_[(int)Iris120Interface.RS485_1]; }
            set
            {
                ClearBufFlag_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("ClearBufFlag");
            }
        }
        public Model.ModelSetting BpClearBufFlag
        {
            get { return ClearBufFlag_[(int)Iris120Interface.ETH]; }
            set
            {
                ClearBufFlag_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpClearBufFlag");
            }
        }

        /// <summary>
        /// Built from RS485_1_LINK_TIMEOUT_SEC and BP_ETH_LINK_TIMEOUT_SEC. The 104 copy,
        /// P104_LinkTimeout, comes from ETH_P104_LINK_TIMEOUT_SEC.
        /// </summary>
        private Model.ModelSetting[] LinkTimeout_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting LinkTimeout
        {
            get { return LinkTimeout_[(int)Iris120Interface.RS485_1]; }
            set
            {
                LinkTimeout_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("LinkTimeout");
            }
        }
        public Model.ModelSetting BpLinkTimeout
        {
            get { return LinkTimeout_[(int)Iris120Interface.ETH]; }
            set
            {
                LinkTimeout_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpLinkTimeout");
            }
        }

        /// <summary>
        /// Built from RS485_1_USE_SPONTANEOUS and BP_ETH_USE_SPONTANEOUS, with a further single 104
        /// setting built from ETH_P104_USE_SPONTANEOUS.
        /// </summary>
        private Model.ModelSetting[] UseSpontaneous_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting UseSpontaneous
        {
            get { return UseSpontaneous_[(int)Iris120Interface.RS485_1]; }
            set
            {
                UseSpontaneous_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("UseSpontaneous");
            }
        }
        public Model.ModelSetting BpUseSpontaneous
        {
            get { return UseSpontaneous_[(int)Iris120Interface.ETH]; }
            set
            {
                UseSpontaneous_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpUseSpontaneous");
            }
        }

        /// <summary>
        /// The Db_ family holds ten paired settings built from the RS485_1_DB_ and BP_ETH_DB_
        /// indexes: a base and a _rel value for each of i, u, f, power and cosFi. It also holds
        /// five _rel_flag pairs. The 104 side repeats the whole family as single P104_Db_ settings.
        /// </summary>
        private Model.ModelSetting[] Db_i_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting Db_i
        {
            get { return Db_i_[(int)Iris120Interface.RS485_1]; }
            set
            {
                Db_i_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("Db_i");
            }
        }
        public Model.ModelSetting BpDb_i
        {
            get { return Db_i_[(int)Iris120Interface.ETH]; }
            set
            {
                Db_i_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpDb_i");
            }
        }
        /// <summary>
        /// Built from RS485_1_DB_I_REL and BP_ETH_DB_I_REL. Its flag lives in the separate
        /// Db_i_rel_flag pair, and nothing in this class links the two values.
        /// </summary>
        private Model.ModelSetting[] Db_i_rel_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting Db_i_rel
        {
            get { return Db_i_rel_[(int)Iris120Interface.RS485_1]; }
            set
            {
                Db_i_rel_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("Db_i_rel");
            }
        }
        public Model.ModelSetting BpDb_i_rel
        {
            get { return Db_i_rel_[(int)Iris120Interface.ETH]; }
            set
            {
                Db_i_rel_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpDb_i_rel");
            }
        }

        /// <summary>
        /// Built from RS485_1_DB_U and BP_ETH_DB_U. The relative value and its flag sit in the
        /// Db_u_rel and Db_u_rel_flag pairs.
        /// </summary>
        private Model.ModelSetting[] Db_u_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting Db_u
        {
            get { return Db_u_[(int)Iris120Interface.RS485_1]; }
            set
            {
                Db_u_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("Db_u");
            }
        }
        public Model.ModelSetting BpDb_u
        {
            get { return Db_u_[(int)Iris120Interface.ETH]; }
            set
            {
                Db_u_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpDb_u");
            }
        }
        private Model.ModelSetting[] Db_u_rel_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting Db_u_rel
        {
            get { return Db_u_rel_[(int)Iris120Interface.RS485_1]; }
            set
            {
                Db_u_rel_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("Db_u_rel");
            }
        }
        public Model.ModelSetting BpDb_u_rel
        {
            get { return Db_u_rel_[(int)Iris120Interface.ETH]; }
            set
            {
                Db_u_rel_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpDb_u_rel");
            }
        }

        /// <summary>
        /// Built from RS485_1_DB_F and BP_ETH_DB_F. The relative value sits in the Db_f_rel pair
        /// below.
        /// </summary>
        private Model.ModelSetting[] Db_f_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting Db_f
        {
            get { return Db_f_[(int)Iris120Interface.RS485_1]; }
            set
            {
                Db_f_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("Db_f");
            }
        }
        public Model.ModelSetting BpDb_f
        {
            get { return Db_f_[(int)Iris120Interface.ETH]; }
            set
            {
                Db_f_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpDb_f");
            }
        }
        private Model.ModelSetting[] Db_f_rel_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting Db_f_rel
        {
            get { return Db_f_rel_[(int)Iris120Interface.RS485_1]; }
            set
            {
                Db_f_rel_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("Db_f_rel");
            }
        }
        public Model.ModelSetting BpDb_f_rel
        {
            get { return Db_f_rel_[(int)Iris120Interface.ETH]; }
            set
            {
                Db_f_rel_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpDb_f_rel");
            }
        }

        /// <summary>
        /// Named power here but built from the _DB_P indexes, RS485_1_DB_P and BP_ETH_DB_P. The
        /// relative and flag pairs use the _DB_P_REL and _DB_P_REL_FLAG indexes.
        /// </summary>
        private Model.ModelSetting[] Db_power_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting Db_power
        {
            get { return Db_power_[(int)Iris120Interface.RS485_1]; }
            set
            {
                Db_power_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("Db_power");
            }
        }
        public Model.ModelSetting BpDb_power
        {
            get { return Db_power_[(int)Iris120Interface.ETH]; }
            set
            {
                Db_power_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpDb_power");
            }
        }
        private Model.ModelSetting[] Db_power_rel_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting Db_power_rel
        {
            get { return Db_power_rel_[(int)Iris120Interface.RS485_1]; }
            set
            {
                Db_power_rel_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("Db_power_rel");
            }
        }
        public Model.ModelSetting BpDb_power_rel
        {
            get { return Db_power_rel_[(int)Iris120Interface.ETH]; }
            set
            {
                Db_power_rel_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpDb_power_rel");
            }
        }

        /// <summary>
        /// Built from RS485_1_DB_COSFI and BP_ETH_DB_COSFI. The relative and flag pairs below use
        /// indexes containing COSFI_10.
        /// </summary>
        private Model.ModelSetting[] Db_cosFi_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting Db_cosFi
        {
            get { return Db_cosFi_[(int)Iris120Interface.RS485_1]; }
            set
            {
                Db_cosFi_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("Db_cosFi");
            }
        }
        public Model.ModelSetting BpDb_cosFi
        {
            get { return Db_cosFi_[(int)Iris120Interface.ETH]; }
            set
            {
                Db_cosFi_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpDb_cosFi");
            }
        }
        private Model.ModelSetting[] Db_cosFi_rel_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting Db_cosFi_rel
        {
            get { return Db_cosFi_rel_[(int)Iris120Interface.RS485_1]; }
            set
            {
                Db_cosFi_rel_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("Db_cosFi_rel");
            }
        }
        public Model.ModelSetting BpDb_cosFi_rel
        {
            get { return Db_cosFi_rel_[(int)Iris120Interface.ETH]; }
            set
            {
                Db_cosFi_rel_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpDb_cosFi_rel");
            }
        }

        /// <summary>
        /// The five _rel_flag pairs come from the _REL_FLAG indexes. The cosine flag property is
        /// spelled Db_cosfi_rel_flag, with a lowercase f, unlike Db_cosFi and Db_cosFi_rel.
        /// Bindings must match that spelling exactly.
        /// </summary>
        private Model.ModelSetting[] Db_i_rel_flag_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting Db_i_rel_flag
        {
            get { return Db_i_rel_flag_[(int)Iris120Interface.RS485_1]; }
            set
            {
                Db_i_rel_flag_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("Db_i_rel_flag");
            }
        }
        public Model.ModelSetting BpDb_i_rel_flag
        {
            get { return Db_i_rel_flag_[(int)Iris120Interface.ETH]; }
            set
            {
                Db_i_rel_flag_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpDb_i_rel_flag");
            }
        }
        private Model.ModelSetting[] Db_u_rel_flag_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting Db_u_rel_flag
        {
            get { return Db_u_rel_flag_[(int)Iris120Interface.RS485_1]; }
            set
            {
                Db_u_rel_flag_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("Db_u_rel_flag");
            }
        }
        public Model.ModelSetting BpDb_u_rel_flag
        {
            get { return Db_u_rel_flag_[(int)Iris120Interface.ETH]; }
            set
            {
                Db_u_rel_flag_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpDb_u_rel_flag");
            }
        }
        private Model.ModelSetting[] Db_f_rel_flag_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting Db_f_rel_flag
        {
            get { return Db_f_rel_flag_[(int)Iris120Interface.RS485_1]; }
            set
            {
                Db_f_rel_flag_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("Db_f_rel_flag");
            }
        }
        public Model.ModelSetting BpDb_f_rel_flag
        {
            get { return Db_f_rel_flag_[(int)Iris120Interface.ETH]; }
            set
            {
                Db_f_rel_flag_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpDb_f_rel_flag");
            }
        }
        private Model.ModelSetting[] Db_power_rel_flag_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting Db_power_rel_flag
        {
            get { return Db_power_rel_flag_[(int)Iris120Interface.RS485_1]; }
            set
            {
                Db_power_rel_flag_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("Db_power_rel_flag");
            }
        }
        public Model.ModelSetting BpDb_power_rel_flag
        {
            get { return Db_power_rel_flag_[(int)Iris120Interface.ETH]; }
            set
            {
                Db_power_rel_flag_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpDb_power_rel_flag");
            }
        }
        private Model.ModelSetting[] Db_cosfi_rel_flag_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting Db_cosfi_rel_flag
        {
            get { return Db_cosfi_rel_flag_[(int)Iris120Interface.RS485_1]; }
            set
            {
                Db_cosfi_rel_flag_[(int)Iris120Interface.RS485_1] = value;
                NotifyPropertyChangedNew("Db_cosfi_rel_flag");
            }
        }
        public Model.ModelSetting BpDb_cosfi_rel_flag
        {
            get { return Db_cosfi_rel_flag_[(int)Iris120Interface.ETH]; }
            set
            {
                Db_cosfi_rel_flag_[(int)Iris120Interface.ETH] = value;
                NotifyPropertyChangedNew("BpDb_cosfi_rel_flag");
            }
        }

        /// <summary>
        /// A single setting built from COM_DEVICE_ADDR, an index without the RS485_1_ prefix, yet
        /// wired to OnRs485_1_SettingsChanged, so editing it raises the RS485 dirty flag. This
        /// setter and the three that follow notify through NotifyPropertyChanged rather than
        /// NotifyPropertyChangedNew.
        /// </summary>
        private Model.ModelSetting AddresMb_;
        public Model.ModelSetting AddresMb
        {
            get
            {
                return AddresMb_;
            }
            set
            {
                AddresMb_ = value;
                NotifyPropertyChanged("AddresMb");
            }
        }

        /// <summary>
        /// These are the serial line parameters of the RS485_1 port: speed, parity and stop bits
        /// come from RS485_1_COM_SPEED, RS485_1_COM_PARITY and RS485_1_STOP_BITS. Their
        /// Ethernet-side counterparts are the single BpSpeedMb, BpParity and BpStopBits settings,
        /// not array slots, so this group does not follow the paired-array layout.
        /// </summary>
        private Model.ModelSetting SpeedMb_;
        public Model.ModelSetting SpeedMb
        {
            get { return SpeedMb_; }
            set
            {
                SpeedMb_ = value;
                NotifyPropertyChanged("SpeedMb");
            }
        }

        private Model.ModelSetting Parity_;
        public Model.ModelSetting Parity
        {
            get { return Parity_; }
            set
            {
                Parity_ = value;
                NotifyPropertyChanged("Parity");
            }
        }

        private Model.ModelSetting StopBits_;
        public Model.ModelSetting StopBits
        {
            get { return StopBits_; }
            set
            {
                StopBits_ = value;
                NotifyPropertyChanged("StopBits");
            }
        }

        /// <summary>
        /// Slot RS485_1 comes from RS485_1_PROTOCOL and slot ETH from BP_ETH_TYPEPROTOCOL. This ETH
        /// protocol setting is separate from EthProtocol, which is derived from P104_enabled and
        /// MMS_enabled and never reads this array.
        /// </summary>
        private Model.ModelSetting[] TypeProtocol_ = new Model.ModelSetting[(int)Iris120Interface.COUNT];
        public Model.ModelSetting TypeProtocol
        {
            get { return TypeProtocol_[(int)Iris120Interface.RS485_1]; }
            set
            {
                TypeProtocol_[(int)Iris120Interface.RS485_1] = value; NotifyPropertyChangedNew("TypeProtocol");
            }
        }
        /// <summary>
        /// This is the ETH slot of TypeProtocol_. Edits inside it mark the Ethernet settings as
        /// changed.
        /// </summary>
        public Model.ModelSetting BpTypeProtocol
        {
            get { return TypeProtocol_[(int)Iris120Interface.ETH]; }
            set
            {
                TypeProtocol_[(int)Iris120Interface.ETH] = value; NotifyPropertyChangedNew("BpTypeProtocol");
            }
        }
        /// <summary>
        /// A plain string, not a ModelSetting, so it has no range and no subscription. The
        /// constructor leaves it null until SetBlName or the BlName setter assigns it.
        /// </summary>
        private string BlName_;
        /// <summary>
        /// Set only through SetMvCommon and read only by the BlName setter, where it supplies the
        /// authorization prompt when the device reports no access.
        /// </summary>
        BaseIrisModelView irisModelView;


        public string BlName
        {
            get
            {

                return BlName_;
            }
            set
            {
                // The write goes ahead if the memory map's access level is a byte above zero; a
                // non-byte result counts as no access. Otherwise startAuthorization is asked, and
                // only a false answer blocks the write. If SetMvCommon was never called,
                // irisModelView is null and ?. yields a null bool?. Since null == false is false,
                // the check does not block, so callers who need the prompt must call SetMvCommon
                // first.
                if (!(Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetAccess() is byte access && access > 0)
                    && irisModelView?.startAuthorization() == false)
                {
                    // Raising the notification without changing BlName_ makes bound views reread
                    // the stored name. This replaces the text the user typed with the old value.
                    NotifyPropertyChanged("BlName");
                    return;
                }
                // The stored field is the value SetBluetothName receives. The notification comes
                // last, so views read the new name only after that call has returned.
                BlName_ = value;
                Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).SetBluetothName(BlName_);
                NotifyPropertyChanged("BlName");
            }
        }

        /// <summary>
        /// The only setting built with false as the sixth ModelSetting argument; every other block
        /// passes true. This setting, IndicationClientModbusAddr, BtOff and TimeBtMin are the four
        /// settings with no change subscription.
        /// </summary>
        private Model.ModelSetting IndicationModule_;
        public Model.ModelSetting IndicationModule
        {
            get { return IndicationModule_; }
            set
            {
                IndicationModule_ = value; NotifyPropertyChanged("IndicationModule");
            }
        }

        /// <summary>
        /// Built from AddrIndex.Iris120.IndicationClientModbusAddr. Edits to it set neither dirty
        /// flag.
        /// </summary>
        private Model.ModelSetting IndicationClientModbusAddr_;
        public Model.ModelSetting IndicationClientModbusAddr
        {
            get { return IndicationClientModbusAddr_; }
            set
            {
                IndicationClientModbusAddr_ = value; NotifyPropertyChanged("IndicationClientModbusAddr");
            }
        }

        /// <summary>
        /// Sets the name without the BlName setter's access check and without calling
        /// SetBluetothName. It changes only what this object and its bindings show and leaves the
        /// memory map as it was.
        /// </summary>
        public void SetBlName(string name)
        {
            BlName_ = name;
            NotifyPropertyChanged("BlName");
        }

        /// <summary>
        /// Stores the view model whose startAuthorization the BlName setter calls. Until this runs,
        /// that check cannot block a write.
        /// </summary>
        public void SetMvCommon(BaseIrisModelView irisModel)
        {
            irisModelView = irisModel;
        }

        /// <summary>
        /// Each block repeats one recipe. It takes an AddrIndex.Iris120 value as the id, fetches
        /// its SettingsNew from MemoryMapDevice.Iris120Ust, and builds a ModelSetting with that id
        /// and the entry's Min, Max, Step and Divider. It then subscribes the setting to the
        /// handler of its interface. Backing fields are assigned directly, so no property
        /// notification fires during construction. The handlers only record changes made after
        /// subscription. The blocks share the id and settingsMem locals, so each block must set
        /// both before using them.
        /// </summary>
        public M6_Iris120_CommModelView()
        {
            // In this first block, id becomes the int value of COM_DEVICE_ADDR and GetSetting
            // returns that entry's limits. The ModelSetting keeps the same id, which links the
            // setting to its memory-map entry. Using the wrong index pairs a field with another
            // entry's limits and id.
            int id = (int)AddrIndex.Iris120.COM_DEVICE_ADDR;
            Modbus.MemoryMap.MemoryMapDevice.SettingsNew settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            AddresMb_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            // The AddresMb property returns the instance just stored in AddresMb_, so the
            // subscription lands on that object. Any later PropertyChanged from it sets
            // IsRs485_1_SettingsChanged.
            AddresMb.PropertyChanged += OnRs485_1_SettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_COM_SPEED;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            SpeedMb_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            SpeedMb.PropertyChanged += OnRs485_1_SettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_COM_PARITY;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Parity_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Parity.PropertyChanged += OnRs485_1_SettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_STOP_BITS;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            StopBits_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            StopBits.PropertyChanged += OnRs485_1_SettingsChanged;

            // TypeProtocol_ is the first array filled. Its RS485_1 slot is wired to
            // OnRs485_1_SettingsChanged and its ETH slot to OnEthSettingsChanged. Every later pair
            // follows the same order, RS485_1 first and ETH second.
            id = (int)AddrIndex.Iris120.RS485_1_PROTOCOL;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            TypeProtocol_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            TypeProtocol_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;
            id = (int)AddrIndex.Iris120.BP_ETH_TYPEPROTOCOL;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            TypeProtocol_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            TypeProtocol_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;
            
            id = (int)AddrIndex.Iris120.RS485_1_CH_ADDR;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            ChAddr_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            ChAddr_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;

            id = (int)AddrIndex.Iris120.BP_ETH_CH_ADDR;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            ChAddr_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            ChAddr_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;


            id = (int)AddrIndex.Iris120.RS485_1_ASDU_ADDR;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            AsduAddr_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            AsduAddr_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;
            
            id = (int)AddrIndex.Iris120.BP_ETH_ASDU_ADDR;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            AsduAddr_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            AsduAddr_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_GETBLOCK_TIMEOUT_MIN;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            ChLen_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            ChLen_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;

            id = (int)AddrIndex.Iris120.BP_ETH_GETBLOCK_TIMEOUT_MIN;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            ChLen_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            ChLen_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_ASDU_LEN;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            AsduLen_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            AsduLen_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;

            id = (int)AddrIndex.Iris120.BP_ETH_ASDU_LEN;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            AsduLen_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            AsduLen_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_WAIT_TIMEOUT_SEC;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            AcceptTimeout_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            AcceptTimeout_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;

            id = (int)AddrIndex.Iris120.BP_ETH_WAIT_TIMEOUT_SEC;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            AcceptTimeout_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            AcceptTimeout_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;



            id = (int)AddrIndex.Iris120.RS485_1_REPEAT_TIMEOUT_SEC;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            RepeatTimeout_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            RepeatTimeout_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;

            id = (int)AddrIndex.Iris120.BP_ETH_REPEAT_TIMEOUT_SEC;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            RepeatTimeout_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            RepeatTimeout_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_COT_LEN;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            CotLen_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            CotLen_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;

            id = (int)AddrIndex.Iris120.BP_ETH_COT_LEN;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            CotLen_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            CotLen_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_IOA_LEN;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            IoaLen_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            IoaLen_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;

            id = (int)AddrIndex.Iris120.BP_ETH_IOC_LEN;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            IoaLen_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            IoaLen_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_101_TYPE;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Aos101Type_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Aos101Type_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;
           
            id = (int)AddrIndex.Iris120.BP_ETH_101_TYPE;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Aos101Type_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Aos101Type_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_BG_PERIOD_SYNCH;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            BgPeriodSynch_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            BgPeriodSynch_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;
          
            id = (int)AddrIndex.Iris120.BP_ETH_BG_PERIOD_SYNCH;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            BgPeriodSynch_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            BgPeriodSynch_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_TIME_SYNCH;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            TimeSynch_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            TimeSynch_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;

            id = (int)AddrIndex.Iris120.BP_ETH_TIME_SYNCH;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            TimeSynch_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            TimeSynch_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_UseSingleCharACK;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            UseSingleCharACK_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            UseSingleCharACK_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;
           
            id = (int)AddrIndex.Iris120.BP_ETH_UseSingleCharACK;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            UseSingleCharACK_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            UseSingleCharACK_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_ClearBufFlag;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            ClearBufFlag_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            ClearBufFlag_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;
            
            id = (int)AddrIndex.Iris120.BP_ETH_ClearBufFlag;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            ClearBufFlag_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            ClearBufFlag_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_LINK_TIMEOUT_SEC;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            LinkTimeout_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            LinkTimeout_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;

            id = (int)AddrIndex.Iris120.BP_ETH_LINK_TIMEOUT_SEC;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            LinkTimeout_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            LinkTimeout_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_USE_SPONTANEOUS;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            UseSpontaneous_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            UseSpontaneous_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;
            
            id = (int)AddrIndex.Iris120.BP_ETH_USE_SPONTANEOUS;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            UseSpontaneous_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            UseSpontaneous_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_DB_I;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_i_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Db_i_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;

            id = (int)AddrIndex.Iris120.BP_ETH_DB_I;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_i_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Db_i_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_DB_U;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_u_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Db_u_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;
            
            id = (int)AddrIndex.Iris120.BP_ETH_DB_U;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_u_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Db_u_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_DB_F;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_f_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Db_f_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;
           
            id = (int)AddrIndex.Iris120.BP_ETH_DB_F;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_f_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Db_f_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_DB_P;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_power_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Db_power_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;

            id = (int)AddrIndex.Iris120.BP_ETH_DB_P;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_power_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Db_power_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_DB_COSFI;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_cosFi_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Db_cosFi_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;
          
            id = (int)AddrIndex.Iris120.BP_ETH_DB_COSFI;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_cosFi_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Db_cosFi_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_DB_I_REL;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_i_rel_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Db_i_rel_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;

            id = (int)AddrIndex.Iris120.BP_ETH_DB_I_REL;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_i_rel_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Db_i_rel_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_DB_U_REL;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_u_rel_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Db_u_rel_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;

            id = (int)AddrIndex.Iris120.BP_ETH_DB_U_REL;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_u_rel_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Db_u_rel_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_DB_F_REL;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_f_rel_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Db_f_rel_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;
            
            id = (int)AddrIndex.Iris120.BP_ETH_DB_F_REL;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_f_rel_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Db_f_rel_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_DB_P_REL;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_power_rel_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Db_power_rel_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;

            id = (int)AddrIndex.Iris120.BP_ETH_DB_P_REL;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_power_rel_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Db_power_rel_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_DB_COSFI_10;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_cosFi_rel_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Db_cosFi_rel_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;
            
            id = (int)AddrIndex.Iris120.BP_ETH_DB_COSFI_10_REL;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_cosFi_rel_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Db_cosFi_rel_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_DB_I_REL_FLAG;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_i_rel_flag_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                    settingsMem.Divider, true, "");
            Db_i_rel_flag_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;

            id = (int)AddrIndex.Iris120.BP_ETH_DB_I_REL_FLAG;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_i_rel_flag_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Db_i_rel_flag_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_DB_U_REL_FLAG;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_u_rel_flag_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                    settingsMem.Divider, true, "");
            Db_u_rel_flag_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;
           
            id = (int)AddrIndex.Iris120.BP_ETH_DB_U_REL_FLAG;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_u_rel_flag_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Db_u_rel_flag_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_DB_F_REL_FLAG;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_f_rel_flag_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                    settingsMem.Divider, true, "");
            Db_f_rel_flag_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;

            id = (int)AddrIndex.Iris120.BP_ETH_DB_F_REL_FLAG;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_f_rel_flag_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Db_f_rel_flag_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_DB_P_REL_FLAG;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_power_rel_flag_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                    settingsMem.Divider, true, "");
            Db_power_rel_flag_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;

            id = (int)AddrIndex.Iris120.BP_ETH_DB_P_REL_FLAG;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_power_rel_flag_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Db_power_rel_flag_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.RS485_1_DB_COSFI_10_REL_FLAG;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_cosfi_rel_flag_[(int)Iris120Interface.RS485_1] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Db_cosfi_rel_flag_[(int)Iris120Interface.RS485_1].PropertyChanged += OnRs485_1_SettingsChanged;

            id = (int)AddrIndex.Iris120.BP_ETH_DB_COSFI_10_REL_FLAG;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Db_cosfi_rel_flag_[(int)Iris120Interface.ETH] = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Db_cosfi_rel_flag_[(int)Iris120Interface.ETH].PropertyChanged += OnEthSettingsChanged;

            // The next four blocks build settings without a subscription: TimeBtMin from the
            // TimeBtOff index, BtOff, IndicationModule and IndicationClientModbusAddr. Edits to
            // them leave both dirty flags unchanged.
            id = (int)AddrIndex.Iris120.TimeBtOff;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            TimeBtMin_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");

            id = (int)AddrIndex.Iris120.BtOff;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            BtOff_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");

            id = (int)AddrIndex.Iris120.IndicationModule;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            IndicationModule_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, false, "");

            id = (int)AddrIndex.Iris120.IndicationClientModbusAddr;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            IndicationClientModbusAddr_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");

            // Every setting from here to the end of the constructor is a single instance wired to
            // OnEthSettingsChanged. That handler also re-raises IsVisibleIpError, so an edit to
            // DHCP_enabled, P104_ip, P104_ipMask or their second-port copies makes the subnet
            // check recompute at once.
            id = (int)AddrIndex.Iris120.ETH_DHCP_enabled;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            DHCP_enabled_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            DHCP_enabled_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_TIMEZONE;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Bp_TimezoneMin_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Bp_TimezoneMin_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_SNTP_ENABLED;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            SNTP_enabled_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            SNTP_enabled_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_SNTP_IP;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            SNTP_ip_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            SNTP_ip_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_SNTP_IP_PORT;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            SNTP_ipPort_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            SNTP_ipPort_.PropertyChanged += OnEthSettingsChanged;

            // MMS_enabled and MMS_Port come from ETH_MMS_ENABLED and ETH_MMS_IP_PORT. MMS_enabled
            // and P104_enabled together back the derived EthProtocol value.
            id = (int)AddrIndex.Iris120.ETH_MMS_ENABLED;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            MMS_enabled_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            MMS_enabled_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_MMS_IP_PORT;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            MMS_Port_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            MMS_Port_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_SNTP_PERIOD_SEC;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            SNTP_periodSec_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            SNTP_periodSec_.PropertyChanged += OnEthSettingsChanged;

            // P104_enabled is one of the two flags EthProtocol reads and writes. The getter gives
            // it priority when both flags are set.
            id = (int)AddrIndex.Iris120.ETH_P104_ENABLED;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_enabled_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_enabled_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_IP;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_ip_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_ip_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_IP_MASK;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_ipMask_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_ipMask_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_IP_GATEWAY;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_ipGateway_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_ipGateway_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_IP_PORT;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_ipPort_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_ipPort_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_BG_PERIOD_SYNCH;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_BgPeriodSynch_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_BgPeriodSynch_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_ASDU_ADDR;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_AsduAddr_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_AsduAddr_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_WAIT_TIMEOUT_SEC;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_AcceptTimeout_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_AcceptTimeout_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_REPEAT_TIMEOUT_SEC;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_RepeatTimeout_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_RepeatTimeout_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_101_TYPE;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_Aos101Type_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_Aos101Type_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_ClearBufFlag;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_ClearBufFlag_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_ClearBufFlag_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_UseTimezone;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_UseTimezone_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_UseTimezone_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_LINK_TIMEOUT_SEC;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_LinkTimeout_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_LinkTimeout_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_USE_SPONTANEOUS;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_UseSpontaneous_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_UseSpontaneous_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_DB_I;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_Db_i_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_Db_i_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_DB_I_REL;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_Db_i_rel_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_Db_i_rel_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_DB_U;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_Db_u_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_Db_u_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_DB_U_REL;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_Db_u_rel_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_Db_u_rel_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_DB_F;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_Db_f_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_Db_f_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_DB_F_REL;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_Db_f_rel_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_Db_f_rel_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_DB_P;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_Db_power_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_Db_power_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_DB_P_REL;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_Db_power_rel_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_Db_power_rel_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_DB_COSFI;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_Db_cosFi_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_Db_cosFi_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_DB_COSFI_10_REL;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_Db_cosFi_rel_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_Db_cosFi_rel_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_DB_I_REL_FLAG;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_Db_i_rel_flag_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_Db_i_rel_flag_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_DB_U_REL_FLAG;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_Db_u_rel_flag_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_Db_u_rel_flag_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_DB_F_REL_FLAG;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_Db_f_rel_flag_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_Db_f_rel_flag_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_DB_P_REL_FLAG;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_Db_power_rel_flag_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_Db_power_rel_flag_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_DB_COSFI_10_REL_FLAG;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_Db_cosfi_rel_flag_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_Db_cosfi_rel_flag_.PropertyChanged += OnEthSettingsChanged;

            // Six 104 parameters are built from ETH_P104_T0 to ETH_P104_T3, ETH_P104_K and
            // ETH_P104_W. They are single settings with no RS485 counterpart.
            id = (int)AddrIndex.Iris120.ETH_P104_T0;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_t0_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_t0_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_T1;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_t1_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_t1_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_T2;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_t2_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_t2_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_T3;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_t3_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_t3_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_K;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_k_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_k_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_W;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_w_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_w_.PropertyChanged += OnEthSettingsChanged;

            // The BP_ETH_MB entries hold the backpack's own address, speed, parity and stop bits.
            // Although they mirror the RS485 serial parameters, they are wired to
            // OnEthSettingsChanged, so editing them raises the Ethernet dirty flag, not the RS485
            // one.
            id = (int)AddrIndex.Iris120.BP_ETH_MBADDR;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            BpAddresMb_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            BpAddresMb_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.BP_ETH_MBSPEED;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            BpSpeedMb_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            BpSpeedMb_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.BP_ETH_MBPARITY;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            BpParity_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            BpParity_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.BP_ETH_MBSTOP;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            BpStopBits_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            BpStopBits_.PropertyChanged += OnEthSettingsChanged;

            // These are the second-port settings: DHCP, SNTP, and static IP, mask and gateway with
            // a 2 suffix. IsVisibleIpError reads DHCP_enabled2, P104_ip2 and P104_ipMask2 from
            // this group.
            id = (int)AddrIndex.Iris120.ETH_DHCP2_enabled;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            DHCP_enabled2_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            DHCP_enabled2_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_SNTP2_ENABLED;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            SNTP_enabled2_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            SNTP_enabled2_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_SNTP2_IP;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            SNTP_ip2_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            SNTP_ip2_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_SNTP2_IP_PORT;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            SNTP_ipPort2_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            SNTP_ipPort2_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_IP2;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_ip2_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_ip2_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_IP_MASK2;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_ipMask2_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_ipMask2_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_P104_IP_GATEWAY2;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            P104_ipGateway2_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            P104_ipGateway2_.PropertyChanged += OnEthSettingsChanged;

            // Redundancy and EthWriteDisabled close the constructor. Like the rest of this tail,
            // edits to them count as Ethernet changes.
            id = (int)AddrIndex.Iris120.REDUNDANCY;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            Redundancy_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            Redundancy_.PropertyChanged += OnEthSettingsChanged;

            id = (int)AddrIndex.Iris120.ETH_WRITE_DISABLED;
            settingsMem = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting((Int32)id);
            EthWriteDisabled_ = new Model.ModelSetting(id, settingsMem.Min, settingsMem.Max, settingsMem.Step,
                     settingsMem.Divider, true, "");
            EthWriteDisabled_.PropertyChanged += OnEthSettingsChanged;
        }


        /// <summary>
        /// Folds the two flags P104_enabled and MMS_enabled into one selector value, and splits a
        /// selected value back into the flags. It has no field of its own; the getter recomputes
        /// from the two ModelSettings on every read.
        /// </summary>
        public int EthProtocol
        {
            get
            {

                // Both flags false gives NONE. The checks that follow give P104 priority, so a
                // device reporting both flags enabled reads back as Protocol104.
                if (!P104_enabled.BoolActualValue && !MMS_enabled.BoolActualValue)
                {
                    return (int)EthProtocolType.NONE;
                }

                if (P104_enabled.BoolActualValue)
                {
                    return (int)EthProtocolType.Protocol104;
                }
                if (MMS_enabled.BoolActualValue)
                {
                    return (int)EthProtocolType.ProtocolMMS;
                }
                return (int)EthProtocolType.NONE;
            }

            // The setter keeps the flags mutually exclusive. Protocol104 sets only P104_enabled,
            // ProtocolMMS sets only MMS_enabled, and NONE or any other integer clears both.
            // Selecting ProtocolMMS after Protocol104 therefore turns P104_enabled off in the same
            // step.
            set
            {
                switch(value)
                {
                    case(int)EthProtocolType.Protocol104:
                        // The setter writes into the existing instances instead of replacing them,
                        // so the subscriptions made in the constructor stay in place.
                        P104_enabled.BoolActualValue = true;
                        MMS_enabled.BoolActualValue = false;
                        break;
                    case (int)EthProtocolType.ProtocolMMS:
                        P104_enabled.BoolActualValue = false;
                        MMS_enabled.BoolActualValue = true; 
                        break;
                    default:
                        P104_enabled.BoolActualValue = false;
                        MMS_enabled.BoolActualValue = false;
                        break;
                }
                // Raised after both flags are written, so a binding rereads a consistent pair. The
                // flags' own property names are not raised, because the instances themselves did
                // not change.
                NotifyPropertyChangedNew("EthProtocol");
            }
        }
        /// <summary>
        /// Replacing this instance also raises EthProtocol, because EthProtocol's getter reads
        /// through this property and can return a different value with the new object.
        /// </summary>
        private Model.ModelSetting MMS_enabled_;
        public Model.ModelSetting MMS_enabled
        {
            get
            {
                return MMS_enabled_;
            }
            set
            {
                MMS_enabled_ = value;
                NotifyPropertyChangedNew("MMS_enabled");
                NotifyPropertyChanged("EthProtocol");
            }
        }
        /// <summary>
        /// Built from ETH_MMS_IP_PORT. Nothing in this class ties its value to MMS_enabled.
        /// </summary>
        private Model.ModelSetting MMS_Port_;
        public Model.ModelSetting MMS_Port
        {
            get
            {
                return MMS_Port_;
            }
            set
            {
                MMS_Port_ = value;
                NotifyPropertyChangedNew("MMS_Port");
            }
        }
        /// <summary>
        /// Uses the same double notification as MMS_enabled: its own name through
        /// NotifyPropertyChangedNew and EthProtocol through NotifyPropertyChanged.
        /// </summary>
        private Model.ModelSetting P104_enabled_;
        public Model.ModelSetting P104_enabled
        {
            get
            {
                return P104_enabled_;
            }
            set
            {
                P104_enabled_ = value;
                NotifyPropertyChangedNew("P104_enabled");
                NotifyPropertyChanged("EthProtocol");
            }
        }
        /// <summary>
        /// The first port's static address, held as an integer in IntActualValue. IsVisibleIpError
        /// uses it only while DHCP_enabled is 0; otherwise it uses the DHCP-reported DHCP_ip.
        /// </summary>
        private Model.ModelSetting P104_ip_;
        public Model.ModelSetting P104_ip
        {
            get
            {
                return P104_ip_;
            }
            set
            {
                P104_ip_ = value;
                NotifyPropertyChangedNew("P104_ip");
            }
        }
        /// <summary>
        /// Paired with P104_ip in IsVisibleIpError: the address is ANDed with this mask to get the
        /// network part that is compared across the two ports.
        /// </summary>
        private Model.ModelSetting P104_ipMask_;
        public Model.ModelSetting P104_ipMask
        {
            get
            {
                return P104_ipMask_;
            }
            set
            {
                P104_ipMask_ = value;
                NotifyPropertyChangedNew("P104_ipMask");
            }
        }
        /// <summary>
        /// Built from ETH_P104_IP_GATEWAY. Unlike the address and mask, it plays no part in
        /// IsVisibleIpError.
        /// </summary>
        private Model.ModelSetting P104_ipGateway_;
        public Model.ModelSetting P104_ipGateway
        {
            get
            {
                return P104_ipGateway_;
            }
            set
            {
                P104_ipGateway_ = value;
                NotifyPropertyChangedNew("P104_ipGateway");
            }
        }
        private Model.ModelSetting P104_ipPort_;
        public Model.ModelSetting P104_ipPort
        {
            get
            {
                return P104_ipPort_;
            }
            set
            {
                P104_ipPort_ = value;
                NotifyPropertyChangedNew("P104_ipPort");
            }
        }

        /// <summary>
        /// From here the P104_ settings are single instances that mirror the paired RS485 and ETH
        /// settings above. Each is built from an ETH_P104_ index and tracked by the Ethernet dirty
        /// flag.
        /// </summary>
        private Model.ModelSetting P104_BgPeriodSynch_;
        public Model.ModelSetting P104_BgPeriodSynch
        {
            get
            {
                return P104_BgPeriodSynch_;
            }
            set
            {
                P104_BgPeriodSynch_ = value;
                NotifyPropertyChangedNew("P104_BgPeriodSynch");
            }
        }
        private Model.ModelSetting P104_AsduAddr_;
        public Model.ModelSetting P104_AsduAddr
        {
            get
            {
                return P104_AsduAddr_;
            }
            set
            {
                P104_AsduAddr_ = value;
                NotifyPropertyChangedNew("P104_AsduAddr");
            }
        }
        private Model.ModelSetting P104_AcceptTimeout_;
        public Model.ModelSetting P104_AcceptTimeout
        {
            get
            {
                return P104_AcceptTimeout_;
            }
            set
            {
                P104_AcceptTimeout_ = value;
                NotifyPropertyChangedNew("P104_AcceptTimeout");
            }
        }
        private Model.ModelSetting P104_RepeatTimeout_;
        public Model.ModelSetting P104_RepeatTimeout
        {
            get
            {
                return P104_RepeatTimeout_;
            }
            set
            {
                P104_RepeatTimeout_ = value;
                NotifyPropertyChangedNew("P104_RepeatTimeout");
            }
        }
        private Model.ModelSetting P104_Aos101Type_;
        public Model.ModelSetting P104_Aos101Type
        {
            get
            {
                return P104_Aos101Type_;
            }
            set
            {
                P104_Aos101Type_ = value;
                NotifyPropertyChangedNew("P104_Aos101Type");
            }
        }
        private Model.ModelSetting P104_ClearBufFlag_;
        public Model.ModelSetting P104_ClearBufFlag
        {
            get
            {
                return P104_ClearBufFlag_;
            }
            set
            {
                P104_ClearBufFlag_ = value;
                NotifyPropertyChangedNew("P104_ClearBufFlag");
            }
        }

        private Model.ModelSetting P104_LinkTimeout_;
        public Model.ModelSetting P104_LinkTimeout
        {
            get
            {
                return P104_LinkTimeout_;
            }
            set
            {
                P104_LinkTimeout_ = value;
                NotifyPropertyChangedNew("P104_LinkTimeout");
            }
        }

        private Model.ModelSetting P104_UseSpontaneous_;
        public Model.ModelSetting P104_UseSpontaneous
        {
            get { return P104_UseSpontaneous_; }
            set
            {
                P104_UseSpontaneous_ = value;
                NotifyPropertyChangedNew("P104_UseSpontaneous");
            }
        }

        /// <summary>
        /// The P104_Db_ family repeats the Db_ family for the 104 side with the same names,
        /// including the lowercase f in P104_Db_cosfi_rel_flag.
        /// </summary>
        private Model.ModelSetting P104_Db_i_;
        public Model.ModelSetting P104_Db_i
        {
            get { return P104_Db_i_; }
            set
            {
                P104_Db_i_ = value;
                NotifyPropertyChangedNew("P104_Db_i");
            }
        }
        private Model.ModelSetting P104_Db_i_rel_;
        public Model.ModelSetting P104_Db_i_rel
        {
            get { return P104_Db_i_rel_; }
            set
            {
                P104_Db_i_rel_ = value;
                NotifyPropertyChangedNew("P104_Db_i_rel");
            }
        }

        private Model.ModelSetting P104_Db_u_;
        public Model.ModelSetting P104_Db_u
        {
            get { return P104_Db_u_; }
            set
            {
                P104_Db_u_ = value;
                NotifyPropertyChangedNew("P104_Db_u");
            }
        }
        private Model.ModelSetting P104_Db_u_rel_;
        public Model.ModelSetting P104_Db_u_rel
        {
            get { return P104_Db_u_rel_; }
            set
            {
                P104_Db_u_rel_ = value;
                NotifyPropertyChangedNew("P104_Db_u_rel");
            }
        }

        private Model.ModelSetting P104_Db_f_;
        public Model.ModelSetting P104_Db_f
        {
            get { return P104_Db_f_; }
            set
            {
                P104_Db_f_ = value;
                NotifyPropertyChangedNew("P104_Db_f");
            }
        }
        private Model.ModelSetting P104_Db_f_rel_;
        public Model.ModelSetting P104_Db_f_rel
        {
            get { return P104_Db_f_rel_; }
            set
            {
                P104_Db_f_rel_ = value;
                NotifyPropertyChangedNew("P104_Db_f_rel");
            }
        }

        private Model.ModelSetting P104_Db_power_;
        public Model.ModelSetting P104_Db_power
        {
            get { return P104_Db_power_; }
            set
            {
                P104_Db_power_ = value;
                NotifyPropertyChangedNew("P104_Db_power");
            }
        }
        private Model.ModelSetting P104_Db_power_rel_;
        public Model.ModelSetting P104_Db_power_rel
        {
            get { return P104_Db_power_rel_; }
            set
            {
                P104_Db_power_rel_ = value;
                NotifyPropertyChangedNew("P104_Db_power_rel");
            }
        }

        private Model.ModelSetting P104_Db_cosFi_;
        public Model.ModelSetting P104_Db_cosFi
        {
            get { return P104_Db_cosFi_; }
            set
            {
                P104_Db_cosFi_ = value;
                NotifyPropertyChangedNew("P104_Db_cosFi");
            }
        }
        private Model.ModelSetting P104_Db_cosFi_rel_;
        public Model.ModelSetting P104_Db_cosFi_rel
        {
            get { return P104_Db_cosFi_rel_; }
            set
            {
                P104_Db_cosFi_rel_ = value;
                NotifyPropertyChangedNew("P104_Db_cosFi_rel");
            }
        }

        private Model.ModelSetting P104_Db_i_rel_flag_;
        public Model.ModelSetting P104_Db_i_rel_flag
        {
            get { return P104_Db_i_rel_flag_; }
            set
            {
                P104_Db_i_rel_flag_ = value;
                NotifyPropertyChangedNew("P104_Db_i_rel_flag");
            }
        }
        private Model.ModelSetting P104_Db_u_rel_flag_;
        public Model.ModelSetting P104_Db_u_rel_flag
        {
            get { return P104_Db_u_rel_flag_; }
            set
            {
                P104_Db_u_rel_flag_ = value;
                NotifyPropertyChangedNew("P104_Db_u_rel_flag");
            }
        }
        private Model.ModelSetting P104_Db_f_rel_flag_;
        public Model.ModelSetting P104_Db_f_rel_flag
        {
            get { return P104_Db_f_rel_flag_; }
            set
            {
                P104_Db_f_rel_flag_ = value;
                NotifyPropertyChangedNew("P104_Db_f_rel_flag");
            }
        }
        private Model.ModelSetting P104_Db_power_rel_flag_;
        public Model.ModelSetting P104_Db_power_rel_flag
        {
            get { return P104_Db_power_rel_flag_; }
            set
            {
                P104_Db_power_rel_flag_ = value;
                NotifyPropertyChangedNew("P104_Db_power_rel_flag");
            }
        }
        private Model.ModelSetting P104_Db_cosfi_rel_flag_;
        public Model.ModelSetting P104_Db_cosfi_rel_flag
        {
            get { return P104_Db_cosfi_rel_flag_; }
            set
            {
                P104_Db_cosfi_rel_flag_ = value;
                NotifyPropertyChangedNew("P104_Db_cosfi_rel_flag");
            }
        }

        private Model.ModelSetting P104_t0_;
        public Model.ModelSetting P104_t0
        {
            get
            {
                return P104_t0_;
            }
            set
            {
                P104_t0_ = value;
                NotifyPropertyChangedNew("P104_t0");
            }
        }
        private Model.ModelSetting P104_t1_;
        public Model.ModelSetting P104_t1
        {
            get
            {
                return P104_t1_;
            }
            set
            {
                P104_t1_ = value;
                NotifyPropertyChangedNew("P104_t1");
            }
        }
        private Model.ModelSetting P104_t2_;
        public Model.ModelSetting P104_t2
        {
            get
            {
                return P104_t2_;
            }
            set
            {
                P104_t2_ = value;
                NotifyPropertyChangedNew("P104_t2");
            }
        }
        private Model.ModelSetting P104_t3_;
        public Model.ModelSetting P104_t3
        {
            get
            {
                return P104_t3_;
            }
            set
            {
                P104_t3_ = value;
                NotifyPropertyChangedNew("P104_t3");
            }
        }
        private Model.ModelSetting P104_k_;
        public Model.ModelSetting P104_k
        {
            get
            {
                return P104_k_;
            }
            set
            {
                P104_k_ = value;
                NotifyPropertyChangedNew("P104_k");
            }
        }
        private Model.ModelSetting P104_w_;
        public Model.ModelSetting P104_w
        {
            get
            {
                return P104_w_;
            }
            set
            {
                P104_w_ = value;
                NotifyPropertyChangedNew("P104_w");
            }
        }
        #region M6BackpackSettings

        /// <summary>
        /// Built from ETH_TIMEZONE and tracked as an Ethernet change. P104_UseTimezone, built from
        /// ETH_P104_UseTimezone, is a separate setting stored next to it.
        /// </summary>
        private Model.ModelSetting Bp_TimezoneMin_;
        public Model.ModelSetting Bp_TimezoneMin
        {
            get
            {
                return Bp_TimezoneMin_;
            }
            set
            {
                Bp_TimezoneMin_ = value;
                NotifyPropertyChangedNew("Bp_TimezoneMin");
            }
        }
        private Model.ModelSetting P104_UseTimezone_;
        public Model.ModelSetting P104_UseTimezone
        {
            get
            {
                return P104_UseTimezone_;
            }
            set
            {
                P104_UseTimezone_ = value;
                NotifyPropertyChangedNew("P104_UseTimezone");
            }
        }
        /// <summary>
        /// IsVisibleIpError treats an IntActualValue of 0 as static addressing and any other value
        /// as DHCP. That choice decides whether it uses P104_ip and P104_ipMask or the live DHCP_ip
        /// and DHCP_mask.
        /// </summary>
        private Model.ModelSetting DHCP_enabled_;
        public Model.ModelSetting DHCP_enabled
        {
            get
            {
                return DHCP_enabled_;
            }
            set
            {
                DHCP_enabled_ = value;
                NotifyPropertyChangedNew("DHCP_enabled");
            }
        }
        /// <summary>
        /// Built from ETH_SNTP_ENABLED, with SNTP_ip, SNTP_ipPort and SNTP_periodSec as companions.
        /// The second port has SNTP_enabled2, SNTP_ip2 and SNTP_ipPort2 but no second period
        /// setting.
        /// </summary>
        private Model.ModelSetting SNTP_enabled_;
        public Model.ModelSetting SNTP_enabled
        {
            get
            {
                return SNTP_enabled_;
            }
            set
            {
                SNTP_enabled_ = value;
                NotifyPropertyChangedNew("SNTP_enabled");
            }
        }
        private Model.ModelSetting SNTP_ip_;
        public Model.ModelSetting SNTP_ip
        {
            get
            {
                return SNTP_ip_;
            }
            set
            {
                SNTP_ip_ = value;
                NotifyPropertyChangedNew("SNTP_ip");
            }
        }
        private Model.ModelSetting SNTP_ipPort_;
        public Model.ModelSetting SNTP_ipPort
        {
            get
            {
                return SNTP_ipPort_;
            }
            set
            {
                SNTP_ipPort_ = value;
                NotifyPropertyChangedNew("SNTP_ipPort");
            }
        }
        private Model.ModelSetting SNTP_periodSec_;
        public Model.ModelSetting SNTP_periodSec
        {
            get
            {
                return SNTP_periodSec_;
            }
            set
            {
                SNTP_periodSec_ = value;
                NotifyPropertyChangedNew("SNTP_periodSec");
            }
        }

        /// <summary>
        /// This backpack group notifies through NotifyPropertyChangedNew, while the RS485 serial
        /// group (AddresMb, SpeedMb, Parity, StopBits) uses NotifyPropertyChanged. Both take the
        /// property name as a string.
        /// </summary>
        private Model.ModelSetting BpAddresMb_;
        public Model.ModelSetting BpAddresMb
        {
            get
            {
                return BpAddresMb_;
            }
            set
            {
                BpAddresMb_ = value;
                NotifyPropertyChangedNew("BpAddresMb");
            }
        }
        private Model.ModelSetting BpSpeedMb_;
        public Model.ModelSetting BpSpeedMb
        {
            get
            {
                return BpSpeedMb_;
            }
            set
            {
                BpSpeedMb_ = value;
                NotifyPropertyChangedNew("BpSpeedMb");
            }
        }
        private Model.ModelSetting BpParity_;
        public Model.ModelSetting BpParity
        {
            get
            {
                return BpParity_;
            }
            set
            {
                BpParity_ = value;
                NotifyPropertyChangedNew("BpParity");
            }
        }
        private Model.ModelSetting BpStopBits_;
        public Model.ModelSetting BpStopBits
        {
            get
            {
                return BpStopBits_;
            }
            set
            {
                BpStopBits_ = value;
                NotifyPropertyChangedNew("BpStopBits");
            }
        }
        #endregion
        /// <summary>
        /// These hold live values reported by the device, not editable settings. They are plain
        /// ints sized by COUNT, with the first port's value in the RS485_1 slot (index 1) and the
        /// second port's in the ETH slot (index 2); here the slot names do not refer to the serial
        /// interface. They hold 0 until UpdateEthDiag fills them, and a 0 address keeps
        /// IsVisibleIpError false.
        /// </summary>
        private int[] DHCP_ip_ = new int[(int) Iris120Interface.COUNT];
        /// <summary>
        /// The setters notify even when the value is unchanged, so every UpdateEthDiag call that
        /// finds data raises all six names.
        /// </summary>
        public int DHCP_ip
        {
            get { return DHCP_ip_[(int)Iris120Interface.RS485_1]; }
            set { DHCP_ip_[(int)Iris120Interface.RS485_1] = value; NotifyPropertyChangedNew("DHCP_ip"); }
        }
        /// <summary>
        /// Same layout as DHCP_ip_: the first port's mask is in slot RS485_1 and the second port's
        /// in slot ETH. Both are 0 until the first UpdateEthDiag.
        /// </summary>
        private int[] DHCP_mask_ = new int[(int)Iris120Interface.COUNT];
        public int DHCP_mask
        {
            get { return DHCP_mask_[(int)Iris120Interface.RS485_1]; }
            set { DHCP_mask_[(int)Iris120Interface.RS485_1] = value; NotifyPropertyChangedNew("DHCP_mask"); }
        }
        /// <summary>
        /// Filled by UpdateEthDiag like the address and mask, but not used by IsVisibleIpError.
        /// </summary>
        private int[] DHCP_gw_ = new int[(int)Iris120Interface.COUNT];
        public int DHCP_gw
        {
            get { return DHCP_gw_[(int)Iris120Interface.RS485_1]; }
            set { DHCP_gw_[(int)Iris120Interface.RS485_1] = value; NotifyPropertyChangedNew("DHCP_gw"); }
        }

        /// <summary>
        /// Reads slot ETH of the same array that DHCP_ip reads at slot RS485_1. UpdateEthDiag fills
        /// it from index 1 of the diagnostic arrays.
        /// </summary>
        public int DHCP_ip2
        {
            get { return DHCP_ip_[(int)Iris120Interface.ETH]; }
            set { DHCP_ip_[(int)Iris120Interface.ETH] = value; NotifyPropertyChangedNew("DHCP_ip2"); }
        }
        public int DHCP_mask2
        {
            get { return DHCP_mask_[(int)Iris120Interface.ETH]; }
            set { DHCP_mask_[(int)Iris120Interface.ETH] = value; NotifyPropertyChangedNew("DHCP_mask2"); }
        }
        public int DHCP_gw2
        {
            get { return DHCP_gw_[(int)Iris120Interface.ETH]; }
            set { DHCP_gw_[(int)Iris120Interface.ETH] = value; NotifyPropertyChangedNew("DHCP_gw2"); }
        }

        /// <summary>
        /// Index values for every per-interface array in this class. COUNT is not an interface; it
        /// is the array length. BLE takes index 0, so arrays have room for it, but the properties
        /// here read and write only indexes 1 and 2.
        /// </summary>
        public enum Iris120Interface
        {
            BLE = 0,
            RS485_1 = 1,
            ETH = 2,
            COUNT = 3
        };

        /// <summary>
        /// Pulls diagnostic data from the memory map and copies it through the public properties,
        /// so each value raises its own notification. Nothing in this class calls it; callers must
        /// invoke it to refresh the live addresses and the port layout flags.
        /// </summary>
        public void UpdateEthDiag()
        {
            MMBaseDevice.EthBpInfo diagInfo = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetEthDiag();
            // A null result leaves every DHCP value and both visibility flags as they were, so the
            // previous diagnostics stay in place.
            if (diagInfo != null)
            {
                // Index 0 of each diagnostic array goes to the unsuffixed properties and index 1
                // to the 2-suffixed ones. The arrays therefore need at least two elements, or the
                // indexing throws.
                DHCP_ip = diagInfo.ip[0];
                DHCP_mask = diagInfo.mask[0];
                DHCP_gw = diagInfo.gw[0];
                // A Version[0] of 2 or more selects the two-port layout: ShowEthernet2Params
                // becomes true and ShowBackpackRs485Params false. For example, Version[0] = 1
                // gives false and true. The second port is then hidden, the backpack RS485 block
                // is shown, and IsVisibleIpError is false whatever the addresses are.
                ShowEthernet2Params = diagInfo.Version[0] >= 2;
                // Derived from the line above, so the two flags are always opposite after an
                // update; before the first update both start true.
                ShowBackpackRs485Params = !ShowEthernet2Params;
                DHCP_ip2 = diagInfo.ip[1];
                DHCP_mask2 = diagInfo.mask[1];
                DHCP_gw2 = diagInfo.gw[1];
                // Raised last, after both ports' addresses and ShowEthernet2Params are stored, so
                // the check runs on the complete new set.
                NotifyPropertyChanged("IsVisibleIpError");
            }
        }

        /// <summary>
        /// True when both Ethernet ports end up in the same subnet. For each port it uses the
        /// static address and mask when that port's DHCP flag is 0, and otherwise the live DHCP
        /// values, then compares the network parts. It has no backing field; OnEthSettingsChanged
        /// and UpdateEthDiag raise its name so bindings re-evaluate it.
        /// </summary>
        public bool IsVisibleIpError
        {
            get
            {
                int[] ip = new int[2];
                int[] mask = new int[2];

                // For the first port, a DHCP_enabled IntActualValue of 0 means static addressing,
                // so P104_ip and P104_ipMask are used. Any nonzero value takes DHCP_ip and
                // DHCP_mask from the last UpdateEthDiag.
                if (DHCP_enabled.IntActualValue == 0) 
                {
                    ip[0] = P104_ip.IntActualValue;
                    mask[0] = P104_ipMask.IntActualValue; 
                } else 
                {
                    ip[0] = DHCP_ip; 
                    mask[0] = DHCP_mask;
                }

                // Makes the same choice for the second port using DHCP_enabled2, P104_ip2,
                // P104_ipMask2, DHCP_ip2 and DHCP_mask2.
                if (DHCP_enabled2.IntActualValue == 0) 
                {
                    ip[1] = P104_ip2.IntActualValue;
                    mask[1] = P104_ipMask2.IntActualValue;
                } else 
                {
                    ip[1] = DHCP_ip2;
                    mask[1] = DHCP_mask2;
                }
                // A zero address on either port, or ShowEthernet2Params false, gives false.
                // Otherwise each address is ANDed with its own mask. Example: ip[0] = 0x0A000105
                // with mask bits FFFFFF00 gives 0x0A000100, and ip[1] = 0x0A0001C8 with the same
                // mask also gives 0x0A000100, so the result is true. With ip[1] = 0x0A0002C8 the
                // network part is 0x0A000200 and the result is false.
                return ip[0] != 0 
                    && ip[1] != 0
                    && ShowEthernet2Params
                    && (ip[0] & mask[0]) == (ip[1] & mask[1]);
            } 
        }
        /// <summary>
        /// The second port's static address, used by IsVisibleIpError while DHCP_enabled2 is 0.
        /// </summary>
        private Model.ModelSetting P104_ip2_;
        public Model.ModelSetting P104_ip2
        {
            get
            {
                return P104_ip2_;
            }
            set
            {
                P104_ip2_ = value;
                NotifyPropertyChangedNew("P104_ip2");
            }
        }
        private Model.ModelSetting P104_ipMask2_;
        public Model.ModelSetting P104_ipMask2
        {
            get
            {
                return P104_ipMask2_;
            }
            set
            {
                P104_ipMask2_ = value;
                NotifyPropertyChangedNew("P104_ipMask2");
            }
        }
        private Model.ModelSetting P104_ipGateway2_;
        public Model.ModelSetting P104_ipGateway2
        {
            get
            {
                return P104_ipGateway2_;
            }
            set
            {
                P104_ipGateway2_ = value;
                NotifyPropertyChangedNew("P104_ipGateway2");
            }
        }
        /// <summary>
        /// Its IntActualValue chooses static or DHCP addressing for the second port in
        /// IsVisibleIpError, with 0 meaning static.
        /// </summary>
        private Model.ModelSetting DHCP_enabled2_;
        public Model.ModelSetting DHCP_enabled2
        {
            get
            {
                return DHCP_enabled2_;
            }
            set
            {
                DHCP_enabled2_ = value;
                NotifyPropertyChangedNew("DHCP_enabled2");
            }
        }
        private Model.ModelSetting SNTP_enabled2_;
        public Model.ModelSetting SNTP_enabled2
        {
            get
            {
                return SNTP_enabled2_;
            }
            set
            {
                SNTP_enabled2_ = value;
                NotifyPropertyChangedNew("SNTP_enabled2");
            }
        }
        private Model.ModelSetting SNTP_ip2_;
        public Model.ModelSetting SNTP_ip2
        {
            get
            {
                return SNTP_ip2_;
            }
            set
            {
                SNTP_ip2_ = value;
                NotifyPropertyChangedNew("SNTP_ip2");
            }
        }
        private Model.ModelSetting SNTP_ipPort2_;
        public Model.ModelSetting SNTP_ipPort2
        {
            get
            {
                return SNTP_ipPort2_;
            }
            set
            {
                SNTP_ipPort2_ = value;
                NotifyPropertyChangedNew("SNTP_ipPort2");
            }
        }
        private Model.ModelSetting Redundancy_;
        public Model.ModelSetting Redundancy
        {
            get
            {
                return Redundancy_;
            }
            set
            {
                Redundancy_ = value;
                NotifyPropertyChangedNew("Redundancy");
            }
        }


        private Model.ModelSetting EthWriteDisabled_;
        public Model.ModelSetting EthWriteDisabled
        {
            get
            {
                return EthWriteDisabled_;
            }
            set
            {
                EthWriteDisabled_ = value;
                NotifyPropertyChangedNew("EthWriteDisabled");
            }
        }

        /// <summary>
        /// Starts true, so before the first UpdateEthDiag both this flag and
        /// ShowBackpackRs485Params are true. UpdateEthDiag then sets them opposite.
        /// IsVisibleIpError returns true only while this flag is true.
        /// </summary>
        private bool showEthernet2Params_ = true;
        public bool ShowEthernet2Params
        {
            get { return showEthernet2Params_; }
            set
            {
                showEthernet2Params_ = value;
                NotifyPropertyChangedNew("ShowEthernet2Params");
            }
        }

        /// <summary>
        /// Within this class it is written only by UpdateEthDiag, as the negation of
        /// ShowEthernet2Params.
        /// </summary>
        private bool showBackpackRs485Params_ = true;
        public bool ShowBackpackRs485Params
        {
            get { return showBackpackRs485Params_; }
            set
            {
                showBackpackRs485Params_ = value;
                NotifyPropertyChangedNew("ShowBackpackRs485Params");
            }
        }
        /// <summary>
        /// Dirty flags indexed by Iris120Interface and accessed through IsRs485_1_SettingsChanged
        /// and IsEthSettingsChanged; slot BLE has no property. Nothing in this class sets them back
        /// to false, so a flag stays raised until a caller assigns false.
        /// </summary>
        bool[] isIfsSettingsChanged = new bool[(int)Iris120Interface.COUNT];
        /// <summary>
        /// Any PropertyChanged from a subscribed RS485 setting marks RS485_1 as changed, whatever
        /// property name the event carries. The sender and event arguments are not inspected.
        /// </summary>
        private void OnRs485_1_SettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IsRs485_1_SettingsChanged = true;
        }

        /// <summary>
        /// Marks Ethernet as changed and re-raises IsVisibleIpError, because Ethernet edits include
        /// the DHCP flags, addresses and masks that check depends on.
        /// </summary>
        private void OnEthSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IsEthSettingsChanged = true;
            NotifyPropertyChanged("IsVisibleIpError");

        }
        public bool IsRs485_1_SettingsChanged
        {
            get { return isIfsSettingsChanged[(int)Iris120Interface.RS485_1]; }
            set
            {
                // The setter compares before storing, so the notification fires only on a real
                // transition. Many edits in a row raise it once, when the flag first goes from
                // false to true.
                if (isIfsSettingsChanged[(int)Iris120Interface.RS485_1] != value)
                {
                    isIfsSettingsChanged[(int)Iris120Interface.RS485_1] = value;
                    NotifyPropertyChangedNew(nameof(IsRs485_1_SettingsChanged));
                }
            }
        }
        public bool IsEthSettingsChanged
        {
            get { return isIfsSettingsChanged[(int)Iris120Interface.ETH]; }
            set
            {
                // Uses the same transition-only notification for the ETH slot. Setting the flag to
                // false rearms it, so the next Ethernet edit raises it again.
                if (isIfsSettingsChanged[(int)Iris120Interface.ETH] != value)
                {
                    isIfsSettingsChanged[(int)Iris120Interface.ETH] = value;
                    NotifyPropertyChangedNew(nameof(IsEthSettingsChanged));
                }
            }
        }
    }
}
