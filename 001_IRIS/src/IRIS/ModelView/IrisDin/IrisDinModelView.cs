/*
 * Drives the IrisDin device window: it holds the setting and signal models the UI binds to, polls
 * the device over Modbus on a background thread, and converts between the device's flat settings
 * array and those models. InitValueUst loads the array from the device, from a file or as zeros,
 * keeps a copy in cachedUstValues, spreads it out with UstToUi, and rebuilds the module lists with
 * ReinitRukzakModels. UiToUst starts from that copy, so it must run after InitValueUst.
 * UpdateCurrentModel refreshes only the tab named by ActiveModelName and counts the passes that
 * fail. Settings files are XML with one Setting element per address plus a base64 Binary element
 * holding Configuration.
 */
using IRIS.Helpers;
using IRIS.Model;
using Modbus.ModbusClientNS;
using Modbus.MemoryMap;
using static Modbus.MemoryMap.MemoryMapDevice;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Win32;
using OxyPlot;
using Tumbleweed.Models;
using TortaNex;

namespace IRIS.ModelView.IrisDin
{
    /// <summary>
    /// Most state here is setting models (Setting_Model, mostly built from IrisDinUst entries by
    /// array index) and collections derived from InOutInfo. The poll thread and the UI thread both
    /// touch this state. Rebuilds of bound collections are sent to the UI thread through the
    /// dispatcher or through uiContext.
    /// </summary>
    public class IrisDinModelView : BaseIrisModelView
    {
        /// <summary>
        /// Callback shapes assigned from outside: dEvent backs EventAuthorization and dEventMessage
        /// backs eventsSoptMb.
        /// </summary>
        public delegate bool dEvent();
        public delegate bool dEvent1(bool param);
        public delegate SostMessage dEventMessage();
        /// <summary>
        /// The poll thread calls this once the count of consecutive failed passes reaches
        /// countTryUpdate. The answer SM_Repeat leads to a serial reset and ReconectDevice; any
        /// other answer only resets the serial link. The call has no null check, so the delegate
        /// must be set before StartUpdateThread.
        /// </summary>
        public dEventMessage eventsSoptMb;
        /// <summary>
        /// Set by the window; startAuthorization relays its answer.
        /// </summary>
        public dEvent EventAuthorization;

        /// <summary>
        /// Backing list for DiModels, with at most 16 entries (one per DI up to Math.Min(countDi,
        /// 16)). The constructor registers this instance for cross-thread collection
        /// synchronization with _collectionOfObjectsSync.
        /// </summary>
        private ObservableCollection<DiModelIrisDin> diModels_;
        //Обработка потока обновления данных
        private Thread UpdateDataThread_;
        /// <summary>
        /// Runs UpdateDateTime. StartUpdateThread starts it and CloseThreadUpdate aborts it,
        /// together with UpdateDataThread_.
        /// </summary>
        private Thread UpdateDateTimeThread_;
        /// <summary>
        /// Loop condition for UpdateDateTime. StartUpdateThread clears it and CloseThreadUpdate
        /// sets it before aborting the thread.
        /// </summary>
        private bool IsStopUpdateDateTime = false;

        /// <summary>
        /// The eight output models, in index order M4, M4_DO_1 … M4_DO_7, filled by the
        /// constructor. Index j here pairs with dataDo[j], DoUserNames_[j], diLogicBitMask_[2 + j]
        /// and maximeter setting [2 + j], so the order must stay as built.
        /// </summary>
        public List<M4_DoModelView_IrisDin> M4_DO_X = new List<M4_DoModelView_IrisDin>();
        //block fl

        private IRIS.Model.ModelSetting BlockFlByErr_ = null;
        //flexlogic
        public byte[] flImage;
        /// <summary>
        /// Tab name set by the UI. The switch in the poll loop chooses its work from this name, and
        /// unknown names fall to the firmware check.
        /// </summary>
        private string ActiveModelName_ = "";
        public string ActiveModelName
        {
            get { return ActiveModelName_; }
            set
            {
                // Also raises IsCpuLoadVisible, because that property is computed from this name
                // and has no field of its own.
                if (ActiveModelName_ != value)
                {
                    ActiveModelName_ = value;
                    NotifyPropertyChangedNew("ActiveModelName");
                    NotifyPropertyChanged("IsCpuLoadVisible");
                }
            }
        }
        public bool IsCpuLoadVisible
        {
            // True only while the "TabFL" tab, the one served by UpdateFlexLogicState, is active.
            get => ActiveModelName_ == "TabFL";
        }
        /// <summary>
        /// Set on every poll pass from devState.CpuLoadPercent.
        /// </summary>
        private uint CpuLoadPercent_ = 0;
        public uint CpuLoadPercent
        {
            get => CpuLoadPercent_;
            set
            {
                if (CpuLoadPercent_ != value)
                {
                    CpuLoadPercent_ = value;
                    NotifyPropertyChangedNew("CpuLoadPercent");
                }
            }
        }
        /// <summary>
        /// Computed in UpdateCurrentModel from the two free-memory registers. The value always lies
        /// between 0 and 100.
        /// </summary>
        private uint RamLoadPercent_ = 0;
        public uint RamLoadPercent
        {
            get => RamLoadPercent_;
            set
            {
                if (RamLoadPercent_ != value)
                {
                    RamLoadPercent_ = value;
                    NotifyPropertyChangedNew("RamLoadPercent");
                }
            }
        }
        /// <summary>
        /// True when either cause checked in UpdateFlexLogicState, the switch or the configuration
        /// error, blocks flexible logic.
        /// </summary>
        private bool isFlBlocked = false;
        public bool IsFlBlocked
        {
            get => isFlBlocked;
            set
            {
                if (isFlBlocked != value)
                {
                    isFlBlocked = value;
                    NotifyPropertyChangedNew("IsFlBlocked");
                }
            }
        }
        /// <summary>
        /// Text shown to the user that lists each active block cause. When both causes apply they
        /// are separated by a blank line.
        /// </summary>
        private string flBlockReason = "";
        public string FlBlockReason
        {
            get => flBlockReason;
            set
            {
                if (flBlockReason != value)
                {
                    flBlockReason = value;
                    NotifyPropertyChangedNew("FlBlockReason");
                }
            }
        }

        /// <summary>
        /// Mirrors setting index 558: any non-zero value means true. UiToUst never writes index
        /// 558, so the value goes back to the device unchanged from cachedUstValues.
        /// </summary>
        private bool isDevFuncCodeTelemetry = false;
        public bool IsDevFuncCodeTelemetry
        {
            get => isDevFuncCodeTelemetry;
            set
            {
                if (isDevFuncCodeTelemetry != value)
                {
                    isDevFuncCodeTelemetry = value;
                    NotifyPropertyChangedNew("IsDevFuncCodeTelemetry");
                }
            }
        }

        /// <summary>
        /// Counts of DI, DO, AI and AO channels. Any hardware read that differs replaces it, and
        /// offline it is forced to 200/100/8/8. The visibility getters, the bit-mask size and every
        /// module list are derived from it.
        /// </summary>
        private MMBaseDevice.HwInOutInfo InOutInfo = new MMBaseDevice.HwInOutInfo();//Информация о входах выходах МБК

        private bool IsOffline_ = false;
        private bool isErrMessage_ = false;
        private bool isWriteUst_ = false;
        private bool isWriteSystemUst_ = false;
        private bool isWriteCalibr_ = false;
        private bool isServiceMode_ = false;
        private bool isViewDiDo_ = false;
        private bool isViewAiAo_ = false;
        private bool isNotLockTabItem_ = true;


        /// <summary>
        /// Both start true. InitValueUst also sets them true when it goes offline without an array.
        /// </summary>
        private bool isViewRs485_ = true;
        private bool isViewOscill_ = true;

        private Visual shadowVisual_ = null;

        /// <summary>
        /// Always holds eight AosModel2 entries, built once in the constructor. ReinitRukzakModels
        /// only toggles IsVisible by countAo and regroups the entries; it never removes them.
        /// </summary>
        private ObservableCollection<AosModel2> aosModels_ = new ObservableCollection<AosModel2>();
        public ObservableCollection<AosModel2> AosModels
        {
            get => aosModels_;
            set
            {
                aosModels_ = value;
                NotifyPropertyChangedNew("AosModels");
            }
        }
        /// <summary>
        /// Groups of four AO models for display. The grouping is rebuilt whenever four times its
        /// count differs from countAo.
        /// </summary>
        private ObservableCollection<AosModuleModel> aosModules = new ObservableCollection<AosModuleModel>();
        public ObservableCollection<AosModuleModel> AosModules
        {
            get => aosModules;
            set
            {
                aosModules = value;
                NotifyPropertyChangedNew("AosModules");
            }
        }
        /// <summary>
        /// Named group of four analog-output models for the UI. It refers to the same AosModel2
        /// instances that AosModels holds, so a change made through either one shows in both.
        /// </summary>
        public class AosModuleModel : Notifier
        {
            private string name;
            public string Name
            {
                get { return name; }
                set
                {
                    name = value;
                    NotifyPropertyChangedNew("Name");
                }
            }
            private ObservableCollection<AosModel2> aosModels = new ObservableCollection<AosModel2>();
            public ObservableCollection<AosModel2> AosModels
            {
                get { return aosModels; }
                set
                {
                    aosModels = value;
                    NotifyPropertyChangedNew("AosModels");
                }
            }
        }

        /// <summary>
        /// Rebuilt by ReinitRukzakModels whenever its count differs from countAi. Entry i takes the
        /// scaling settings of channel i and AiUserNames_[i].
        /// </summary>
        private ObservableCollection<AisModel2> aisModels_ = new ObservableCollection<AisModel2>();
        public ObservableCollection<AisModel2> AisModels
        {
            get => aisModels_;
            set
            {
                aisModels_ = value;
                NotifyPropertyChangedNew("AisModels");
            }
        }
        /// <summary>
        /// One module per four AI channels, at most two.
        /// </summary>
        private ObservableCollection<AisModuleModel> aisModules = new ObservableCollection<AisModuleModel>();
        public ObservableCollection<AisModuleModel> AisModules
        {
            get => aisModules;
            set
            {
                aisModules = value;
                NotifyPropertyChangedNew("AisModules");
            }
        }
        /// <summary>
        /// Named group of four analog-input models plus one module-wide setting taken from isAC_
        /// (index 559 for module 1, 560 for module 2).
        /// </summary>
        public class AisModuleModel : Notifier
        {
            private string name;
            public string Name
            {
                get { return name; }
                set
                {
                    name = value;
                    NotifyPropertyChangedNew("Name");
                }
            }
            private ObservableCollection<AisModel2> aisModels_ = new ObservableCollection<AisModel2>();
            public ObservableCollection<AisModel2> AisModels
            {
                get => aisModels_;
                set
                {
                    aisModels_ = value;
                    NotifyPropertyChangedNew("AisModels");
                }
            }
            /// <summary>
            /// Holds the same Setting_Model instance as the outer isAC_ array, so editing it here
            /// changes what UiToUst writes to index 559 or 560.
            /// </summary>
            private Setting_Model isAC_ = null;
            public Setting_Model IsAC
            {
                get => isAC_;
                set
                {
                    isAC_ = value;
                    NotifyPropertyChangedNew("IsAC");
                }
            }
        }

        public ObservableCollection<DiModelIrisDin> DiModels
        {
            get => diModels_;
            set
            {
                diModels_ = value;
                NotifyPropertyChangedNew("DiModels");
            }
        }

        /// <summary>
        /// One module per eight entries of DiModels, so at most two modules.
        /// </summary>
        private ObservableCollection<DiModuleModelIrisDin> diModules = new ObservableCollection<DiModuleModelIrisDin>();

        public ObservableCollection<DiModuleModelIrisDin> DiModules
        {
            get => diModules;
            set
            {
                diModules = value;
                NotifyPropertyChangedNew("DiModules");
            }
        }
        /// <summary>
        /// Modules from the third 8DI/4DO block onward. UpdateRukzakModels sets their states
        /// directly from the raw DI and DO arrays.
        /// </summary>
        private ObservableCollection<SimpleDiDoModule_Model_IrisDin> didoModules2 = new ObservableCollection<SimpleDiDoModule_Model_IrisDin>();
        public ObservableCollection<SimpleDiDoModule_Model_IrisDin> DiDoModules2
        {
            get => didoModules2;
            set
            {
                didoModules2 = value;
                NotifyPropertyChangedNew("DiDoModules2");
            }
        }
        /// <summary>
        /// Ten bit lists, each holding one BitModel per DI (up to 16). List [0] is bound to
        /// OSCmatDi, [1] to MAX_reset, and [2..9] to M4_DO_X[j].DO_Reset. The count of ten is the
        /// two shared settings plus eight outputs.
        /// </summary>
        private List<ObservableCollection<BitModel>> diLogicBitMask_ = new List<ObservableCollection<BitModel>>()
        {
            new ObservableCollection<BitModel>(),
            new ObservableCollection<BitModel>(),
            new ObservableCollection<BitModel>(),
            new ObservableCollection<BitModel>(),
            new ObservableCollection<BitModel>(),
            new ObservableCollection<BitModel>(),
            new ObservableCollection<BitModel>(),
            new ObservableCollection<BitModel>(),
            new ObservableCollection<BitModel>(),
            new ObservableCollection<BitModel>()
        };

        /// <summary>
        /// The setters of these ten properties ignore the value and only raise a change.
        /// updateM4BitMaskUi_ assigns each property to itself to trigger that change.
        /// </summary>
        public ObservableCollection<BitModel> StartOscBitMask { get => diLogicBitMask_[0];
            set { NotifyPropertyChangedNew("StartOscBitMask"); }
        }
        public ObservableCollection<BitModel> ResetMaxBitMask { get => diLogicBitMask_[1];
            set { NotifyPropertyChangedNew("ResetMaxBitMask"); }
        }
        public ObservableCollection<BitModel> ResetDoBitMask { get => diLogicBitMask_[2];
            set { NotifyPropertyChangedNew("ResetDoBitMask"); }
        }
        public ObservableCollection<BitModel> ResetDo1BitMask { get => diLogicBitMask_[3];
            set { NotifyPropertyChangedNew("ResetDo1BitMask"); }
        }
        public ObservableCollection<BitModel> ResetDo2BitMask { get => diLogicBitMask_[4];
            set { NotifyPropertyChangedNew("ResetDo2BitMask"); }
        }
        public ObservableCollection<BitModel> ResetDo3BitMask { get => diLogicBitMask_[5];
            set { NotifyPropertyChangedNew("ResetDo3BitMask"); }
        }
        public ObservableCollection<BitModel> ResetDo4BitMask { get => diLogicBitMask_[6];
            set { NotifyPropertyChangedNew("ResetDo4BitMask"); }
        }
        public ObservableCollection<BitModel> ResetDo5BitMask { get => diLogicBitMask_[7];
            set { NotifyPropertyChangedNew("ResetDo5BitMask"); }
        }
        public ObservableCollection<BitModel> ResetDo6BitMask { get => diLogicBitMask_[8];
            set { NotifyPropertyChangedNew("ResetDo6BitMask"); }
        }
        public ObservableCollection<BitModel> ResetDo7BitMask { get => diLogicBitMask_[9];
            set { NotifyPropertyChangedNew("ResetDo7BitMask"); }
        }


        /// <summary>
        /// Same self-assignment pattern: the getter is computed from InOutInfo and the setter only
        /// notifies. Callers write IsVisibleAos = IsVisibleAos after InOutInfo changes.
        /// </summary>
        public bool IsVisibleAos
        {
            get
            {
                return InOutInfo.countAo > 0;
            }
            set
            {
                NotifyPropertyChangedNew("IsVisibleAos");
            }
        }

        public bool HasEth
        {
            // Stored in MUpdate.Files[1], so the file list of the update tab and this flag share
            // one value.
            get => MUpdate.Files[1].IsVisible;
            set
            {
                if (MUpdate.Files[1].IsVisible != value)
                {
                    MUpdate.Files[1].IsVisible = value;
                    NotifyPropertyChangedNew("HasEth");
                }
            }
        }

        /// <summary>
        /// The getter reads countAo and the setter writes MUpdate.Files[3]. The self-assignment in
        /// NotifyBackpacksInfoChanged therefore copies the hardware state into the update file
        /// list.
        /// </summary>
        public bool HasAiAo1
        {
            get => InOutInfo.countAo > 0;
            set
            {
                MUpdate.Files[3].IsVisible = value;
                NotifyPropertyChangedNew("HasAiAo1");
            }
        }

        /// <summary>
        /// The second analog module exists when countAo is above 4; this state is mirrored into
        /// MUpdate.Files[4].
        /// </summary>
        public bool HasAiAo2
        {
            get => InOutInfo.countAo > 4;
            set
            {
                MUpdate.Files[4].IsVisible = value;
                NotifyPropertyChangedNew("HasAiAo2");
            }
        }

        public bool IsVisibleAis
        {
            get
            {
                return InOutInfo.countAi > 0;
            }
            set
            {
                NotifyPropertyChangedNew("IsVisibleAis");
            }
        }

        public bool IsVisibleBpDi
        {
            get => InOutInfo.countDi > 0;
            set
            {
                NotifyPropertyChangedNew("IsVisibleBpDi");
            }
        }
        public bool IsVisibleBpDo
        {
            get => InOutInfo.countDo > 0;
            set
            {
                NotifyPropertyChangedNew("IsVisibleBpDo");
            }
        }
        /// <summary>
        /// The second DO group exists when countDo is above 4.
        /// </summary>
        public bool IsVisibleBpDo2
        {
            get => InOutInfo.countDo > 4;
            set
            {
                NotifyPropertyChangedNew("IsVisibleBpDo2");
            }
        }

        protected M6_IrisDin_CommModelView m6_ = new M6_IrisDin_CommModelView();
        public M6_IrisDin_CommModelView M6
        {
            get => m6_;
            set
            {
                m6_ = value;
                NotifyPropertyChanged("M6");
            }
        }

        #region ModelSettingsUser Aio, Di, Do
        #region Measurement Aio, Ai
        /// <summary>
        /// Sixteen settings at indices 450–465. The constructor creates them, and UstToUi and
        /// UiToUst move their values in both directions.
        /// </summary>
        public ObservableCollection<Setting_Model> AiAoIndMeasId { get; set; }
        /// <summary>
        /// Per-channel AO settings, eight of each. Id is at 546+i, minimum/maximum primary at
        /// 514+i/522+i, and minimum/maximum secondary at 530+i/538+i. The constructor fills every
        /// slot.
        /// </summary>
        private Setting_Model[] AoMeasId_ = new Setting_Model[8];
        private Setting_Model[] AoMeasMinP_ = new Setting_Model[8];
        private Setting_Model[] AoMeasMaxP_ = new Setting_Model[8];
        private Setting_Model[] AoMeasMinS_ = new Setting_Model[8];
        private Setting_Model[] AoMeasMaxS_ = new Setting_Model[8];

        /// <summary>
        /// Per-channel AI settings. Minimum/maximum primary are at 466+i/474+i, minimum/maximum
        /// secondary at 482+i/490+i, Dp at 498+i and Text at 506+i.
        /// </summary>
        private Setting_Model[] AiMeasMinP_ = new Setting_Model[8];
        private Setting_Model[] AiMeasMaxP_ = new Setting_Model[8];
        private Setting_Model[] AiMeasMinS_ = new Setting_Model[8];
        private Setting_Model[] AiMeasMaxS_ = new Setting_Model[8];
        private Setting_Model[] AiMeasDp_ = new Setting_Model[8];
        private Setting_Model[] AiMeasText_ = new Setting_Model[8];
        #endregion

        /// <summary>
        /// Each getter indexes the group lists in the order the constructor enumerates
        /// TeleInput.GroupInfo. At least six groups must exist for these six getters to work.
        /// </summary>
        public ObservableCollection<TeleInModel> TeleInputsMBRTU => TeleInputModels_[0];
        public ObservableCollection<TeleInModel> TeleInputsMBTCP => TeleInputModels_[1];
        public ObservableCollection<TeleInModel> TeleInputs101SINGLE => TeleInputModels_[2];
        public ObservableCollection<TeleInModel> TeleInputs101DOUBLE => TeleInputModels_[3];
        public ObservableCollection<TeleInModel> TeleInputs104SINGLE => TeleInputModels_[4];
        public ObservableCollection<TeleInModel> TeleInputs104DOUBLE => TeleInputModels_[5];

        /// <summary>
        /// Indexes the output groups in TeleOutput.GroupInfo order; at least four groups are
        /// needed.
        /// </summary>
        public ObservableCollection<TeleOutModel> TeleOutputsMbBinary => TeleOutputModels_[0];
        public ObservableCollection<TeleOutModel> TeleOutputsMbAnalog => TeleOutputModels_[1];
        public ObservableCollection<TeleOutModel> TeleOutputs101Binary => TeleOutputModels_[2];
        public ObservableCollection<TeleOutModel> TeleOutputs101Analog => TeleOutputModels_[3];

        /// <summary>
        /// Lock object passed to BindingOperations.EnableCollectionSynchronization for diModels_.
        /// </summary>
        private readonly object _collectionOfObjectsSync = new object();

        /// <summary>
        /// Two settings at indices 559 and 560, one per analog input module, shared with
        /// AisModuleModel.IsAC.
        /// </summary>
        private Setting_Model[] isAC_ = new Setting_Model[2];

        #region Names for single parameters
        /// <summary>
        /// Holds the user names, the telecontrol output links and the flexible-logic project. It is
        /// written as the Binary element of a settings file, and LoadSettings parses it back.
        /// </summary>
        public DeviceConfiguration.Config Configuration = new DeviceConfiguration.Config((int)DevicesIris.IrisDin);
        public Project flProject = new Project();
        public Project FlProject
        {
            get => flProject;
            set
            {
                flProject = value;
                NotifyPropertyChangedNew("FlProject");
            }
        }
        public byte[] FlImage
        {
            get => flImage;
            set
            {
                flImage = value;
                NotifyPropertyChangedNew("FlImage");
            }
        }
        /// <summary>
        /// Pushes the current names and output ids into Configuration first and then reads the
        /// project from it, so the project sees the latest names.
        /// </summary>
        public void InitFlexLogicProject()
        {
            global::Configuration.ConfigHelper.UpdateForIrisDin(Configuration, GetDiNames(), GetDoNames(), GetAiNames(), GetAoNames(),
                                                        GetTiNames(), GetToIds());
            FlProject = global::Configuration.ConfigHelper.GetProject(Configuration, -1);
        }

        /// <summary>
        /// Reads the image back in requests of at most 241 bytes, sized by the local FlProject
        /// bytecode. Each reply starts with 5 bytes that are skipped. For 500 bytes the requests
        /// are 241, 241 and 18, with progress reports of 0, 48 and 96. Cancelling returns false
        /// with fileData null. A reply of 5 bytes or fewer ends the loop with false but still hands
        /// back the partly filled buffer. An empty bytecode gives an empty array and true.
        /// </summary>
        private bool func65ReadFlexLogicImage(out byte[] fileData, System.ComponentModel.BackgroundWorker w = null)
        {
            bool result = true;
            fileData = null;

            const int blockSize = 241;

            var flLength = FlProject.Bytecode.Length;
            var output = new byte[flLength];
            int len = 0;
            while (len < flLength)
            {
                if (w != null && w.CancellationPending)
                {
                    return false;
                }
                w?.ReportProgress(100 * len / flLength);
                // Always fits in a byte, because the block size is below 256.
                byte count = (byte)Math.Min(flLength - len, blockSize);
                byte[] data = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetFlexLogicImage(len, count);

                const int FUNCTION_PACKET_LEN = 5;
                if (data == null || data.Length <= FUNCTION_PACKET_LEN)
                {
                    result = false;
                    break;
                }

                Array.Copy(data, FUNCTION_PACKET_LEN, output, len, data.Length - FUNCTION_PACKET_LEN);
                // Advances by the bytes actually received, so the next request starts right after
                // them.
                len += (data.Length - FUNCTION_PACKET_LEN);
            }

            fileData = output;
            return result;
        }
        /// <summary>
        /// Works out the two block causes, publishes IsFlBlocked and FlBlockReason, then reads the
        /// image back.
        /// </summary>
        private void UpdateFlexLogicState()
        {
            ushort cnt = 0;
            bool[] blockFlag = { false, false };
            // If the counter read fails, the switch flag stays false.
            if (Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetKeyChangeCounter(ref cnt))
            {
                // Bit 8 of the counter, which is bit 0 of its high byte, is tested: clear means
                // blocked. Examples: 0x0100 gives not blocked, while 0x0200 and 0x00FF give
                // blocked.
                var bytesCounter = new byte[2] { (byte)(cnt & 0xFF), (byte)((cnt >> 8) & 0xFF) };
                blockFlag[0] = ((bytesCounter[1] & 0x01) == 0);
            }

            // The configuration-error block needs both self-diagnostic bit 0x400000 and the
            // BlockFlByErr setting to be on.
            if ((Global.SelfDiagWord & 0x400000u) != 0
                && BlockFlByErr.BoolActualValue)
            {
                blockFlag[1] = true;
            }

            IsFlBlocked = blockFlag[0] || blockFlag[1];

            string flBlockReason = "";
            if (blockFlag[0])
            {
                // The switch message comes first, and the blank-line separator is added only when
                // the configuration message will follow.
                flBlockReason += "Блокировка по переключателю ON/OFF гибкой логики." + 
                                 " Для продолжения выполнения алгоритмов измените положение переключателя.";
                if (blockFlag[1])
                    flBlockReason += "\n\n";
            }
            if (blockFlag[1])
            {
                flBlockReason += "Блокировка по ошибке аппаратной конфигурации." + 
                                 " Отключите блокировку в настройках или проверьте соответствие настроек составу подключенных модулей.";
            }

            FlBlockReason = flBlockReason;

            // The return value is not used. Any non-empty buffer replaces FlImage, and an empty or
            // null one keeps the previous image.
            byte[] flProject;
            func65ReadFlexLogicImage(out flProject);
            if (flProject != null && flProject.Length > 0)
            {
                FlImage = flProject;
            }
        }

        /// <summary>
        /// Always returns 200 entries. The ternary fills with empty strings if DiUserNames_ is
        /// shorter.
        /// </summary>
        public List<string> GetDiNames()
        {
            List<string> result = new List<string>(200);
            for (int i = 0; i < 200; i++) result.Add(DiUserNames_.Length > i ? DiUserNames_[i].StringValue : "");
            return result;
        }
        /// <summary>
        /// One list per telecontrol input group, in TiUserNames_ order, holding the StringValue of
        /// each name.
        /// </summary>
        public List<List<string>> GetTiNames()
        {
            List<List<string>> result = new List<List<string>>();
            foreach (var v in TiUserNames_)
            {
                var listResult = new List<string>();
                for (int i = 0; i < v.Count(); i++)
                    listResult.Add(v[i].StringValue);

                result.Add(listResult);
            }

            return result;
        }
        /// <summary>
        /// One list per output group. uint.MaxValue marks an output with no FlSelectedOutput, so
        /// each list keeps one entry per output in position order.
        /// </summary>
        public List<List<uint>> GetToIds()
        {
            List<List<uint>> result = new List<List<uint>>();
            foreach (var v in TeleOutputModels_)
            {
                var listResult = new List<uint>();
                for (int i = 0; i < v.Count(); i++)
                {
                    if (v[i].FlSelectedOutput != null)
                        listResult.Add(v[i].FlSelectedOutput.FlId);
                    else
                        listResult.Add(uint.MaxValue);
                }
                result.Add(listResult);
            }

            return result;
        }
        /// <summary>
        /// Always returns 100 entries, padded the same way as GetDiNames.
        /// </summary>
        public List<string> GetDoNames()
        {
            List<string> result = new List<string>(100);
            for (int i = 0; i < 100; i++) result.Add(DoUserNames_.Length > i ? DoUserNames_[i].StringValue : "");
            return result;
        }

        /// <summary>
        /// Always returns 8 entries; GetAoNames works the same way.
        /// </summary>
        public List<string> GetAiNames()
        {
            List<string> result = new List<string>(8);
            for (int i = 0; i < 8; i++) result.Add(AiUserNames_.Length > i ? AiUserNames_[i].StringValue : "");
            return result;
        }
        public List<string> GetAoNames()
        {
            List<string> result = new List<string>(8);
            for (int i = 0; i < 8; i++) result.Add(AoUserNames_.Length > i ? AoUserNames_[i].StringValue : "");
            return result;
        }
        /// <summary>
        /// Clears every DI, DO, AI, AO and telecontrol input name. Configuration stays as it is
        /// until UpdateConfigFromUi copies the names into it.
        /// </summary>
        public void ResetDiDoAiAoNames()
        {
            foreach (var v in DiUserNames_) v.StringValue = "";
            foreach (var v in DoUserNames_) v.StringValue = "";
            foreach (var v in AiUserNames_) v.StringValue = "";
            foreach (var v in AoUserNames_) v.StringValue = "";

            foreach (var v in TiUserNames_)
                foreach (var x in v)
                    x.StringValue = "";
        }
        #endregion

        #region UserView_ModelSettings
        public UserView_ModelView userModelView = new UserView_ModelView();

        #endregion
        #endregion ModelSettingsUser Aio, Di, Do


        private M_IrisDin_UpdateModelView mUpdate_ = new M_IrisDin_UpdateModelView();
        /// <summary>
        /// Taken in the constructor from SynchronizationContext.Current. updateM4BitMaskUi posts to
        /// it, so the object must be built on a thread that has a context, normally the UI thread.
        /// </summary>
        private SynchronizationContext uiContext = null;

        /// <summary>
        /// Number of consecutive failed passes before eventsSoptMb is asked. Any successful pass
        /// lowers a value above 3 back to 3.
        /// </summary>
        public int countTryUpdate = 3;

        /// <summary>
        /// Posts without waiting, so callers on the poll or loader thread go on while the rebuild
        /// runs on the UI thread.
        /// </summary>
        private void updateM4BitMaskUi()
        {
            uiContext.Post(updateM4BitMaskUi_, null);
        }

        private void updateM4BitMaskUi_(object o)
        {
            // At most 16 DI get bit entries. For example, countDi 200 gives 16 and countDi 8 gives
            // 8.
            var c = Math.Min(InOutInfo.countDi, 16);

            // Rebuilds only when the DI count changed. List 0 stands for all ten lists, because
            // they are always filled together.
            if (diLogicBitMask_[0].Count != c)
            {
                foreach (var v in diLogicBitMask_)
                {
                    v.Clear();
                }
                for (int i = 0; i < c; ++i)
                {
                    diLogicBitMask_[0].Add(new BitModel(i, OSCmatDi_));
                    diLogicBitMask_[1].Add(new BitModel(i, MAX_reset_));
                    // Lists 2..9 get one entry per output, so with eight outputs the highest list
                    // used is index 9.
                    for (int j = 0; j < M4_DO_X.Count(); ++j)
                    {
                        diLogicBitMask_[2 + j].Add(new BitModel(i, M4_DO_X[j].DO_Reset));
                    }
                }

                // These self-assignments only raise change notifications for the ten bound lists.
                StartOscBitMask = StartOscBitMask;
                ResetMaxBitMask = ResetMaxBitMask;
                ResetDoBitMask = ResetDoBitMask;
                ResetDo1BitMask = ResetDo1BitMask;
                ResetDo2BitMask = ResetDo2BitMask;
                ResetDo3BitMask = ResetDo3BitMask;
                ResetDo4BitMask = ResetDo4BitMask;
                ResetDo5BitMask = ResetDo5BitMask;
                ResetDo6BitMask = ResetDo6BitMask;
                ResetDo7BitMask = ResetDo7BitMask;
            }

            // Every bit is refreshed from its setting even when the lists were kept, so newly
            // loaded setting values show.
            for (int i = 0; i < diLogicBitMask_.Count; ++i)
            {
                for (int j = 0; j < diLogicBitMask_[i].Count; ++j)
                {
                    diLogicBitMask_[i][j].UpdateBySetting();
                }
            }
            for (int i = 0; i < DiModels.Count; ++i)
            {
                DiModels[i].UpdateBySettings();
            }
        }

        /// <summary>
        /// Returns at once when a loop is already running (IsStopThreadUpdate false). Both threads
        /// are STA background threads, so they do not keep the process alive. The time state is
        /// reset before the second thread starts.
        /// </summary>
        public void StartUpdateThread()
        {
            if (!IsStopThreadUpdate) return;

            IsStopThreadUpdate = false;
            UpdateDataThread_ = new Thread(UpdateCurrentModel);
            UpdateDataThread_.SetApartmentState(ApartmentState.STA);
            UpdateDataThread_.IsBackground = true;
            UpdateDataThread_.Start();

            // Restarts the local clock state: base time now, counter at 10, and no saved base
            // until SaveOldTime runs.
            oldDateTime = DateTime.Now;
            secondsToSync = 10;
            IsStopUpdateDateTime = false;
            isSavedOldDateTime = false;
            UpdateDateTimeThread_ = new Thread(UpdateDateTime);
            UpdateDateTimeThread_.SetApartmentState(ApartmentState.STA);
            UpdateDateTimeThread_.IsBackground = true;
            UpdateDateTimeThread_.Start();
        }

        /// <summary>
        /// The finalizer stops the threads if the object is collected without a call to
        /// CloseThreadUpdate.
        /// </summary>
        ~IrisDinModelView()
        {
            CloseThreadUpdate();
        }

        /// <summary>
        /// The stop flags are set before each abort, so a thread that reaches its next check also
        /// exits. The MUpdate flag stops that model's own threads.
        /// </summary>
        public void CloseThreadUpdate()
        {
            IsStopThreadUpdate = true;
            UpdateDataThread_?.Abort();
            IsStopUpdateDateTime = true;
            UpdateDateTimeThread_?.Abort();

            MUpdate.ShouldStopUpdateThreads = true;
        }

        /// <summary>
        /// Only the oscillograph model is cleared; the settings and module lists stay.
        /// </summary>
        public void ResetAllModelView()
        {
            M5.Clear();
        }

        /// <summary>
        /// Base time for AddOneSecondToDateTime. It is used only after SaveOldTime sets
        /// isSavedOldDateTime.
        /// </summary>
        private DateTime oldDateTime = DateTime.Now;
        private int secondsToSync = 10;
        private bool isSavedOldDateTime;

        private void SaveOldTime(DateTime dateTime)
        {
            oldDateTime = dateTime;
            isSavedOldDateTime = true;
        }

        /// <summary>
        /// Moves the stored time forward one second, pushes it to Global and counts the step in
        /// secondsToSync. Nothing happens before SaveOldTime. Example: a stored 12:00:00 becomes
        /// 12:00:01.
        /// </summary>
        private void AddOneSecondToDateTime()
        {
            if (isSavedOldDateTime)
            {
                oldDateTime = oldDateTime.AddSeconds(1);
                Global.SetTimeIris(oldDateTime);
                secondsToSync++;
            }
        }

        private PolarPlotModelView PolarModelView_ = new PolarPlotModelView();

        public PolarPlotModelView PolarModelView
        {
            get => PolarModelView_;
            set
            {
                PolarModelView_ = value;
                NotifyPropertyChangedNew("PolarModelView");
            }
        }

        /// <summary>
        /// Refreshes the global time from the local clock every 100 ms until IsStopUpdateDateTime
        /// is set.
        /// </summary>
        private void UpdateDateTime()
        {
            while (!IsStopUpdateDateTime)
            {
                Global.UpdateTimeIrisByLocal();
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Parses the text after the last dot. "1.2.357" gives 357 and "357" gives 357, while
        /// "1.2.x" gives 0 because TryParse fails. A null version throws at Split.
        /// </summary>
        public int GetRevision(string ver)
        {
            int rev = 0;

            //Get revision
            string[] verParts = ver.Split('.');
            if (verParts.Length > 0)
            {
                int.TryParse(verParts[verParts.Length - 1], out rev);
            }
            return rev;
        }

        /// <summary>
        /// Reads the phase values, scales them and redraws the polar plot, returning false when the
        /// read fails. Tn is synchronized first so the plot matches the current setting.
        /// </summary>
        public bool UpdatePhases()
        {
            float[] phases = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).ReadPhases();
            if (phases == null) return false;

            if (PolarModelView.Tn != M3.Tn.Value)
                PolarModelView.Tn = M3.Tn.Value;

            //int div currents primary and secondary
            phases[0] *= (float)M3.InResDouble;
            phases[2] *= (float)M3.InResDouble;
            phases[4] *= (float)M3.InResDouble;

            //int div voltages primary and secondary
            phases[6] *= (float)M3.UnResDouble;
            phases[8] *= (float)M3.UnResDouble;
            phases[10] *= (float)M3.UnResDouble;
            phases[12] *= (float)M3.UnResDouble;
            phases[14] *= (float)M3.UnResDouble;
            phases[16] *= (float)M3.UnResDouble;

            PolarModelView.polarModel.SetVectors(phases);
            PolarModelView.IsRevActual = false;
            PolarModelView.BuildVector();
            return true;
        }

        /// <summary>
        /// Gathers everything the DI/DO tab needs in one pass and hands it to UpdateRukzakModels.
        /// The PO word from GetPO goes in as the cosFiBlock argument.
        /// </summary>
        private void UpdateDiDoModel()
        {
            // On the first pass after a tab switch, each output reloads its settings. It passes
            // null, the same argument UstToUi passes when online.
            if (IsNewActiveModel)
            {
                for (int i = 0; i < M4_DO_X.Count(); ++i)
                {
                    M4_DO_X[i].UpdateSettings(null);
                }
            }

            int dataPO;
            var po = ((Modbus.MemoryMap.MemoryMapDevice.MMIrisDin)Global.modbusClient.GetMemMap(DeviceId.UNKNOWN)).GetPO(out dataPO);
            bool[] dataDi, dataDo;
            // Firmware revisions below 357 use the older DI/DO reads. From 357 on, the v2 reads
            // ask for 200 DI and 100 DO.
            if (GetRevision(Global.FwVersion) < 357)
            {
                dataDi = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetDI();
                dataDo = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetDO();
            }
            else
            {
                dataDi = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetDIv2(200);
                dataDo = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetDOv2(100);
            }
            // Settings 7 and 8 are read as flags, where any value above zero means true. The 10 ms
            // pause separates the two requests.
            bool isTn = (Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetUst(7) > 0);
            Thread.Sleep(10);
            bool isTt = (Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetUst(8) > 0);
            var data1 = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAOSSecondary();
            var dataPrim = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAOSPrimary();
            var pqState = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetPowerQualityState();
            // Null when the state read fails, so the outputs can tell an unknown state apart from
            // inside or outside.
            bool? pqIsOutside = pqState != null ? (bool?)(pqState[0] != 0) : null;

            UpdateRukzakModels(po, dataDi, dataDo, isTn, isTt, data1, dataPrim, dataPO, pqIsOutside);
        }
        /// <summary>
        /// Reads the hardware counts. When they changed, or the tab was just entered, it rebuilds
        /// the module lists on the UI thread; the values themselves refresh on every pass.
        /// </summary>
        private void UpdateAiAoModel()
        {
            MMBaseDevice.HwInOutInfo hwInfo = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetHwInfo();

            // Апдейтим только при изменении конфигурации плат, иначе не будет работать контекстное меню:
            // нельзя нажать ПКМ и выбрать пункт меню, потому что непрерывно апдейтится состав колодки.
            if (hwInfo != null && (!InOutInfo.Equal(hwInfo) || IsNewActiveModel))
            {
                if (hwInfo != null)
                    InOutInfo = hwInfo;
                // Invoke blocks the poll thread until the rebuild has finished on the UI thread,
                // so the value refresh below sees the new lists.
                Application.Current?.Dispatcher.Invoke( () =>
                {
                    ReinitRukzakModels(IsOffline);
                });
                // Raises the AO visibility again after the counts changed.
                IsVisibleAos = IsVisibleAos;
            }

            UpdateRukzakModelsAiAo();
        }
        /// <summary>
        /// Fills M2's DI and DO lists for the measurements tab. Offline it uses the full counts
        /// 200/100/8/8 and reads nothing, so it builds the lists and returns false. Online it
        /// returns false when either state read fails.
        /// </summary>
        private bool UpdateM2DiDoModel(bool isOffline)
        {
            bool[] dataDi = null;
            bool[] dataDo = null;
            MMBaseDevice.HwInOutInfo hwInfo = null;

            if (!isOffline)
            {
                if (GetRevision(Global.FwVersion) < 357)
                {
                    dataDi = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetDI();
                    dataDo = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetDO();
                }
                else
                {
                    dataDi = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetDIv2(200);
                    dataDo = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetDOv2(100);
                }
                hwInfo = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetHwInfo();
            }
            else
            {
                hwInfo = new MMBaseDevice.HwInOutInfo()
                {
                    countDo = 100,
                    countDi = 200,
                    countAo = 8,
                    countAi = 8
                };
            }

            // Апдейтим только при изменении конфигурации плат, иначе не будет работать контекстное меню:
            // нельзя нажать ПКМ и выбрать пункт меню, потому что непрерывно апдейтится состав колодки.
            if (IsNewActiveModel || !InOutInfo.Equal(hwInfo))
            {
                if (hwInfo != null)
                    InOutInfo = hwInfo;

                bool isChanged = false;

                // A list is replaced only when its length differs; otherwise the existing items
                // and their bindings are kept.
                if (M2.BpDioList1.Count != InOutInfo.countDi)
                {
                    System.ComponentModel.BindingList<M2_SimpleDiDoModel> simpleDiDoModels = new System.ComponentModel.BindingList<M2_SimpleDiDoModel>();
                    for (uint i = 0; i < InOutInfo.countDi; ++i)
                    {
                        // Each entry starts with a base name from BackPackHelper; the naming loop
                        // below overwrites it.
                        simpleDiDoModels.Add(new M2_SimpleDiDoModel(BackPackHelper.GetDiBaseName(DevicesIris.IrisDin, i)));
                    }
                    M2.BpDioList1 = simpleDiDoModels;
                    isChanged = true;
                }

                if (M2.BpDioList2.Count != InOutInfo.countDo)
                {
                    System.ComponentModel.BindingList<M2_SimpleDiDoModel> simpleDiDoModels = new System.ComponentModel.BindingList<M2_SimpleDiDoModel>();
                    for (uint i = 0; i < InOutInfo.countDo; ++i)
                    {
                        simpleDiDoModels.Add(new M2_SimpleDiDoModel(BackPackHelper.GetDoBaseName(DevicesIris.IrisDin, i)));
                    }
                    M2.BpDioList2 = simpleDiDoModels;
                    isChanged = true;
                }


                var diNames = GetDiNames();
                var doNames = GetDoNames();

                // A user name takes precedence; otherwise the name repeats per module. For
                // example, DI index 10 becomes "DI3" and DO index 5 becomes "DO2".
                for (int i = 0; i < M2.BpDioList1.Count; ++i)
                {
                    if (i < diNames.Count && diNames[i].Length > 0)
                        M2.BpDioList1[i].Name = diNames[i];
                    else
                        M2.BpDioList1[i].Name = "DI" + (i % 8 + 1).ToString();
                }
                for (int i = 0; i < M2.BpDioList2.Count; ++i)
                {
                    if (i < doNames.Count && doNames[i].Length > 0)
                        M2.BpDioList2[i].Name = doNames[i];
                    else
                        M2.BpDioList2[i].Name = "DO" + (i % 4 + 1).ToString();
                }
                // Self-assignment: the setter updates output visibility from countDo and then
                // notifies.
                HasBackpackDiDo = HasBackpackDiDo;

                // The module grouping is rebuilt only when a list was replaced. Each module takes
                // eight DI and four DO; module 3, for example, holds DI 16–23 and DO 8–11. The DO
                // list must therefore hold four entries per eight DI.
                if (isChanged)
                {
                    ObservableCollection<M2ModelView_IrisDin.M2_DiDoModule> list = new ObservableCollection<M2ModelView_IrisDin.M2_DiDoModule>();
                    for (int i = 0; i < M2.BpDioList1.Count / 8; ++i)
                    {
                        var j1 = i * 8;
                        var j2 = i * 4;

                        list.Add(new M2ModelView_IrisDin.M2_DiDoModule()
                        {
                            Name = "8DI/4DO - " + (i + 1).ToString(),
                            DioModels1 = new ObservableCollection<M2_SimpleDiDoModel>()
                            {
                                M2.BpDioList1[j1],
                                M2.BpDioList1[j1 + 1],
                                M2.BpDioList1[j1 + 2],
                                M2.BpDioList1[j1 + 3],
                                M2.BpDioList1[j1 + 4],
                                M2.BpDioList1[j1 + 5],
                                M2.BpDioList1[j1 + 6],
                                M2.BpDioList1[j1 + 7]
                            },
                            DioModels2 = new ObservableCollection<M2_SimpleDiDoModel>()
                            {
                                M2.BpDioList2[j2],
                                M2.BpDioList2[j2 + 1],
                                M2.BpDioList2[j2 + 2],
                                M2.BpDioList2[j2 + 3],
                            }
                        });
                    }
                    M2.DiDoModules = list;
                }
            }


            // States are copied only when both reads succeeded. Each array must be at least as
            // long as its list.
            if (dataDi != null && dataDo != null)
            {
                if (HasBackpackDiDo)
                {
                    for (int i = 0; i < M2.BpDioList1.Count; ++i)
                    {
                        M2.BpDioList1[i].State = dataDi[i];
                    }
                    for (int i = 0; i < M2.BpDioList2.Count; ++i)
                    {
                        M2.BpDioList2[i].State = dataDo[i];
                    }
                }
            }
            else
                return false;

            return true;
        }

        private void SetTimeIrisFromModbus()
        {
            var dateTime = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetDateTime();
            if (dateTime.Ticks > 100L)         // time parsed if > 0 year only
            {
                Global.SetTimeIris(dateTime);
            }
        }

        /// <summary>
        /// Body of the poll thread. Each pass reads the device state, serves only the active tab
        /// and sleeps for that tab's period. A pass fails when the state read or the tab's own
        /// reads fail, and consecutive failures are counted in countTryUpdate_.
        /// </summary>
        private void UpdateCurrentModel()
        {
            int countTryUpdate_ = 0;
            bool messageErrProcessed = false;
            while (true)
            {

                // Checked first in every pass, so setting IsStopThreadUpdate ends the thread on
                // its next turn.
                if (IsStopThreadUpdate) return;
                try
                {
                    bool isSuccess = true;
                    // When offline, when the window is not active, or while paused (InitValueUst
                    // sets the pause), nothing is read and the thread idles in 1 s steps.
                    if (IsOffline || !Global.IsIrisWindow || IsPauseThreadUpdate || IsPauseThreadUpdate1)
                    {
                        Thread.Sleep(1000);
                        continue;
                    }
                    #region Date and time
                    // A null state marks the pass as failed, but the tab branch still runs, and
                    // each branch checks isSuccess before reading.
                    var devState = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetDevState();
                    Thread.Sleep(10);
                    if (devState != null)
                    {
                        // Drops the write modes the current access level no longer allows. Level 0
                        // ends settings writing, and levels 0 and 1 end calibration writing.
                        if (devState.AccessLevel == 0 && IsWriteUst)
                        {
                            IsWriteUst = false;
                        }
                        if (devState.AccessLevel <= 1 && IsWriteCalibr)
                        {
                            IsWriteCalibr = false;
                        }
                        // The access level and the self-diagnostic word are published globally on
                        // each pass. UpdateFlexLogicState reads the word back for its
                        // configuration-error check.
                        Global.UD = devState.AccessLevel;
                        Global.UpdateDiagInfo((int)DevicesIris.IrisDin, devState.SelfDiagWord);

                        CpuLoadPercent = devState.CpuLoadPercent;

                        // Reads two registers starting at 602, with the second as the high word.
                        // For example, 0x0001 and 0x0002 combine to 0x00020001.
                        ushort[] memFreeData = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).ReadRegisters(602, 2);
                        if (memFreeData != null)
                        {
                            uint memPercent = (uint)(((uint)memFreeData[1] << 16) | memFreeData[0]);
                            // The free amount is capped at 307200, then load = (307200 − free) /
                            // 307200 × 100. For example, 153600 free gives 50, and 400000 free is
                            // capped and gives 0.
                            if (memPercent > 307200u) memPercent = 307200u;
                            RamLoadPercent = (uint)((float)(307200u - memPercent) / 307200f * 100f);
                        }

                        // The device clock is read only after the state read succeeded.
                        SetTimeIrisFromModbus();
                    }
                    else
                    {
                        isSuccess = false;
                    }
                    #endregion

                    // Taken before the switch. The flag is cleared after the pass only if it was
                    // set here, so a switch that happens during the pass is still seen on the next
                    // pass.
                    var isChangedModel = IsNewActiveModel;
                    switch (ActiveModelName)
                    {

                        case "TabInfo":
                            // Refreshes versions, production dates and device info, with M3's
                            // nominal values and the indication type added. This branch has no
                            // sleep of its own.
                            if (isSuccess)
                            {
                                M1.SetDTProductionDevice(Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetDateTimeProductionDevice());
                                M1.SetDTProductionPO(Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetDateTimeProductionPO());
                                M1.VershionPo = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetVersionPO();
                                M1.VershionBle = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetVersionBLE();
                                M1.VershionEth = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetVersionEth();
                                var infodeviceMask = M1.GetInfodeviceMask();
                                infodeviceMask.U2nom = M3.U2n.Value;
                                infodeviceMask.I2nom = M3.I2n.Value;
                                infodeviceMask.indicationType = SYS_INDICATION_TYPE.Value;
                                M1.SetInfoDevice(infodeviceMask, false);
                            }
                            break;

                        case "TabMeas":
                            // Each step runs only if the previous one succeeded, because &&
                            // short-circuits. The M2 update gets M3 by reference.
                            var isSetting = isSuccess ? M2.UpdateData(ref m3_) : false;
                            isSuccess = isSetting;
                            isSuccess = isSuccess && UpdateM2DiDoModel(IsOffline);
                            isSuccess = isSuccess && UpdatePhases();
                            // The measurements tab repeats about once a second plus the time the
                            // reads take.
                            Thread.Sleep(1000);
                            break;
                        case "TabDiDo":
                            if (isSuccess)
                            {
                                UpdateDiDoModel();
                            }
                            Thread.Sleep(1000);
                            break;

                        case "TabAiAo":
                            if (isSuccess)
                            {
                                UpdateAiAoModel();
                            }
                            Thread.Sleep(1000);
                            break;

                        case "TabLogs":
                            {
                                bool isNewData = false;
                                uint newSequenceId = 0;

                                if (isSuccess)
                                {
                                    // Only the power-quality model is polled here; the out values
                                    // are not used further. This tab also has no sleep of its own.
                                    PqModelView.Update(out isNewData, out newSequenceId);
                                }
                            }

                            break;

                        case "TabComm":
                            {
                                if (isSuccess)
                                {
                                    // Refreshes the Ethernet diagnostics once per second.
                                    M6.UpdateEthDiag();
                                }
                                Thread.Sleep(1000);
                                break;
                            }

                        case "TabOsc":
                            // The oscillograph refresh gets the nominal values, the DI names, the
                            // device name and the serial number.
                            isSuccess = isSuccess ?
                                             M5.Update(M3.I2n.Value, M3.U2n.Value, GetDiNames(),
                                                       M6.BlName, DeviceData.SerialNum.ToString()) : false;
                            Thread.Sleep(1500);
                            break;

                        case "TabFL":
                            if (isSuccess)
                            {
                                UpdateFlexLogicState();
                            }
                            // The flexible-logic tab uses a shorter 300 ms period.
                            Thread.Sleep(300);
                            break;

                        case "TabUpd":

                            // Settings and Ethernet presence are read only on entering the tab.
                            // HasEth is true for an Ethernet diagnostic version of 2 or more.
                            if (isChangedModel)
                            {
                                isSuccess = isSuccess ? MUpdate.UpdateSettings(IsOffline) : false;
                                var eth_diag = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetEthDiag();
                                HasEth = (eth_diag != null && eth_diag.Version[0] >= 2);
                            }
                            // Update data refreshes on every pass while the tab is open.
                            isSuccess = isSuccess ? MUpdate.UpdateData() : false;
                            Thread.Sleep(1000);
                            break;
                        default:
                            // Other tabs only confirm the link with checkIsFirmware.
                            isSuccess = isSuccess ? Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).checkIsFirmware() : false;
                            Thread.Sleep(1000);
                            break;
                    }

                    if (isChangedModel)
                    {
                        IsNewActiveModel = false;
                    }
                    if (!isSuccess)
                    {
                        countTryUpdate_++;
                    }
                    else
                    {
                        countTryUpdate_ = 0;
                        messageErrProcessed = false;
                        // A success lowers any threshold above 3 back to 3.
                        if (countTryUpdate > 3) countTryUpdate = 3;
                    }

                    // At the threshold the user is asked. Any answer other than SM_Repeat resets
                    // the serial link and keeps the counter, so the next failed pass asks again.
                    // SM_Repeat resets the link, reconnects and restarts the count.
                    if (countTryUpdate_ >= countTryUpdate)
                    {
                        messageErrProcessed = true;
                        if (eventsSoptMb() != SostMessage.SM_Repeat)
                        {
                            Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).modbusTransport.ResetSerial();
                        }
                        else
                        {
                            if (messageErrProcessed)
                            {
                                Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).modbusTransport.ResetSerial();
                            }
                            ReconectDevice();
                            countTryUpdate_ = 0;
                        }
                    }
                }
                catch (Exception)
                {
                    // Releasing locked mutex in case anything is thrown
                    Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).modbusTransport.ReleaseMutex();
                    // An exception counts as a failed pass. The threshold is checked only in the
                    // next pass that completes.
                    countTryUpdate_++;
                    Thread.Sleep(1000);
                }
            }
        }

        #region EventCallAuthorization
        /// <summary>
        /// Returns the handler's answer, or false when no handler is set.
        /// </summary>
        public override bool startAuthorization()
        {
            if (EventAuthorization != null)
                return EventAuthorization.Invoke();
            return false;
        }
        #endregion

        /// <summary>
        /// Only raises DurationOscill, so bindings read it again.
        /// </summary>
        public override void NotifierRes()
        {
            NotifyPropertyChangedNew("DurationOscill");
        }

        #region interface
        public bool IsOffline
        {
            get => IsOffline_;
            set
            {
                IsOffline_ = value;
                NotifyPropertyChangedNew("IsOffline");
            }
        }
        public bool IsErrMessage
        {
            get => isErrMessage_;
            set
            {
                isErrMessage_ = value;
                NotifyPropertyChangedNew("IsErrMessage");
            }

        }
        public bool IsNotLockTabItem
        {
            get => isNotLockTabItem_;
            set
            {
                isNotLockTabItem_ = value;
                NotifyPropertyChangedNew("IsNotLockTabItem");
            }
        }
        public bool IsWriteUst
        {
            get => isWriteUst_;
            set
            {
                isWriteUst_ = value;
                NotifyPropertyChangedNew("IsWriteUst");
            }
        }
        public bool IsWriteSystemUst
        {
            get => isWriteSystemUst_;
            set
            {
                isWriteSystemUst_ = value;
                NotifyPropertyChangedNew("IsWriteSystemUst");
            }
        }
        public bool IsViewRs485
        {
            get => isViewRs485_;
            set
            {
                isViewRs485_ = value;
                NotifyPropertyChangedNew("IsViewRs485");
            }
        }
        public bool IsViewOscill
        {
            get => isViewOscill_;
            set
            {
                isViewOscill_ = value;
                NotifyPropertyChangedNew("IsViewOscill");
            }
        }
        public bool IsWriteCalibr
        {
            get => isWriteCalibr_;
            set
            {
                isWriteCalibr_ = value;
                NotifyPropertyChangedNew("IsWriteCalibr");
            }
        }
        public bool IsServiceMode
        {
            get => isServiceMode_;
            set
            {
                isServiceMode_ = value;
                NotifyPropertyChangedNew("IsServiceMode");
            }
        }
        public bool IsViewDiDo
        {
            get => isViewDiDo_;
            set
            {
                isViewDiDo_ = value;
                NotifyPropertyChangedNew("IsViewDiDo");
            }
        }
        public bool IsViewAiAo
        {
            get => isViewAiAo_;
            set
            {
                isViewAiAo_ = value;
                NotifyPropertyChangedNew("IsViewAiAo");
            }
        }
        #endregion

        public Visual ShadowVisual
        {
            get => shadowVisual_;
            set
            {
                shadowVisual_ = value;
                NotifyPropertyChanged("ShadowVisual");
            }
        }

        private M1_Data m1_ = new M1_Data();
        public M1_Data M1
        {
            get => m1_;
            set
            {
                m1_ = value;
                NotifyPropertyChanged("M1");
            }
        }

        /// <summary>
        /// Read from the current user's registry on every get. Only a non-zero integer value gives
        /// true; any other type gives false.
        /// </summary>
        public bool IsVisibleSecondaryPower
        {
            get
            {
                object isVisibleSecondaryPowerString = Registry.CurrentUser.OpenSubKey("MT").OpenSubKey("KIWI").
                    GetValue("IsVisibleSecondaryPower");

                if (isVisibleSecondaryPowerString is int isVisibleSecondaryPower && isVisibleSecondaryPower != 0)
                    return true;
                else
                    return false;
            }
        }

        private M2ModelView_IrisDin m2_ = new M2ModelView_IrisDin();
        public M2ModelView_IrisDin M2
        {
            get => m2_;
            set
            {
                m2_ = value;
                NotifyPropertyChanged("M2");
            }
        }

        private M3_SettingsModelView_IrisDin m3_ = new M3_SettingsModelView_IrisDin();
        public M3_SettingsModelView_IrisDin M3
        {
            get => m3_;
            set
            {
                m3_ = value;
                NotifyPropertyChanged("M3");
            }
        }

        /// <summary>
        /// The constructor argument is the output index 0–7, matching the object's place in
        /// M4_DO_X.
        /// </summary>
        private M4_DoModelView_IrisDin m4_ = new M4_DoModelView_IrisDin(0);
        public M4_DoModelView_IrisDin M4
        {
            get => m4_;
            set
            {
                m4_ = value;
                NotifyPropertyChanged("M4");
            }
        }

        private M4_DoModelView_IrisDin M4_DO_1_ = new M4_DoModelView_IrisDin(1);
        public M4_DoModelView_IrisDin M4_DO_1
        {
            get => M4_DO_1_;
            set
            {
                M4_DO_1_ = value;
                NotifyPropertyChanged("M4_DO_1");
            }
        }

        private M4_DoModelView_IrisDin M4_DO_2_ = new M4_DoModelView_IrisDin(2);
        public M4_DoModelView_IrisDin M4_DO_2
        {
            get => M4_DO_2_;
            set
            {
                M4_DO_2_ = value;
                NotifyPropertyChanged("M4_DO_2");
            }
        }

        private M4_DoModelView_IrisDin M4_DO_3_ = new M4_DoModelView_IrisDin(3);
        public M4_DoModelView_IrisDin M4_DO_3
        {
            get => M4_DO_3_;
            set
            {
                M4_DO_3_ = value;
                NotifyPropertyChanged("M4_DO_3");
            }
        }

        private M4_DoModelView_IrisDin M4_DO_4_ = new M4_DoModelView_IrisDin(4);
        public M4_DoModelView_IrisDin M4_DO_4
        {
            get => M4_DO_4_;
            set
            {
                M4_DO_4_ = value;
                NotifyPropertyChangedNew("M4_DO_4");
            }
        }

        private M4_DoModelView_IrisDin M4_DO_5_ = new M4_DoModelView_IrisDin(5);
        public M4_DoModelView_IrisDin M4_DO_5
        {
            get => M4_DO_5_;
            set
            {
                M4_DO_5_ = value;
                NotifyPropertyChangedNew("M4_DO_5");
            }
        }

        private M4_DoModelView_IrisDin M4_DO_6_ = new M4_DoModelView_IrisDin(6);
        public M4_DoModelView_IrisDin M4_DO_6
        {
            get => M4_DO_6_;
            set
            {
                M4_DO_6_ = value;
                NotifyPropertyChangedNew("M4_DO_6");
            }
        }

        private M4_DoModelView_IrisDin M4_DO_7_ = new M4_DoModelView_IrisDin(7);
        public M4_DoModelView_IrisDin M4_DO_7
        {
            get => M4_DO_7_;
            set
            {
                M4_DO_7_ = value;
                NotifyPropertyChangedNew("M4_DO_7");
            }
        }
        private M5_OscillModelView_IrisDin m5_ = new M5_OscillModelView_IrisDin();
        public M5_OscillModelView_IrisDin M5
        {
            get => m5_;
            set
            {
                m5_ = value;
                NotifyPropertyChanged("M5");
            }
        }

        private M7_CalibrModelView m7_ = new M7_CalibrModelView();

        public M7_CalibrModelView M7
        {
            get => m7_;
            set
            {
                m7_ = value;
                NotifyPropertyChanged("M7");
            }
        }
        private M8_ServicesData m8_ = new M8_ServicesData();
        public M8_ServicesData M8
        {
            get => m8_;
            set
            {
                m8_ = value;
                NotifyPropertyChanged("M8");
            }
        }

        public M_IrisDin_UpdateModelView MUpdate
        {
            get => mUpdate_;
            set
            {
                mUpdate_ = value;
                NotifyPropertyChangedNew("MUpdate");
            }
        }

        private Setting_Model OSCmatDi_ = null;
        public Setting_Model OSCmatDi
        {
            get => OSCmatDi_;
            set
            {
                OSCmatDi_ = value;
                NotifyPropertyChangedNew("OSCmatDi");
            }
        }
        private Setting_Model MAX_reset_ = null;
        public Setting_Model MAX_reset
        {
            get => MAX_reset_;
            set
            {
                MAX_reset_ = value;
                NotifyPropertyChangedNew("MAX_reset");
            }
        }
        private Setting_Model SYS_INDICATION_TYPE_ = null;
        public Setting_Model SYS_INDICATION_TYPE
        {
            get => SYS_INDICATION_TYPE_;
            set
            {
                SYS_INDICATION_TYPE_ = value;
                NotifyPropertyChangedNew("SYS_INDICATION_TYPE");
            }
        }
        /// <summary>
        /// Setting it to true resets IsConfigChangedNotified, so each new change can be reported
        /// once.
        /// </summary>
        private bool isConfigChanged = false;
        public bool IsConfigChanged
        {
            get => isConfigChanged;
            set
            {
                if (isConfigChanged != value)
                {
                    if (value) IsConfigChangedNotified = false;
                    isConfigChanged = value;
                    NotifyPropertyChangedNew("IsConfigChanged");
                }
            }
        }
        public bool IsConfigChangedNotified = false;

        /// <summary>
        /// Hooked to every user-name setting and every telecontrol output model in the constructor.
        /// Any property change on them marks the configuration as changed.
        /// </summary>
        private void OnConfigChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IsConfigChanged = true;
        }

        /// <summary>
        /// Estimates the duration without a device. The command count is 3 when ListChannels is
        /// exactly 0x07 or 0x38, and 6 otherwise. OscD scales the points: 0→1, 1→2, 2→0.5, 3→0.25,
        /// and other values keep 1. Points = scale × (1000 if FreqSetting is 0, else 1200). Result
        /// = integer 65024 / ((commands + 2) × 2), divided by the points. Example: 0x07, OscD 0 and
        /// FreqSetting 0 give 6502 / 1000 = 6.502.
        /// </summary>
        public float SetDurationOscillOffline()
        {
            int alltimeCmd = 0;

            switch (M5.ListChannels.Value)
            {
                case 0x07:
                    alltimeCmd = 3;
                    break;

                case 0x38:
                    alltimeCmd = 3;
                    break;
                default:
                    alltimeCmd = 6;
                    break;
            }

            double iter = 1;
            switch (M5.OscD.Value)
            {
                case 0:
                    iter = 1;
                    break;
                case 1:
                    iter = 2;
                    break;
                case 2:
                    iter = 0.5;
                    break;
                case 3:
                    iter = 0.25;
                    break;
            }

            int numberOfPointsInLine = (int)(iter * (M3.FreqSetting.Value == 0 ? 1000 : 1200));
            const int ONE_CMD = 2;
            // Another example: the default case with OscD 1 and a non-zero FreqSetting gives 4064
            // / 2400 ≈ 1.693. The first division is on integers, so its remainder is dropped.
            return ((float)((65024 / ((alltimeCmd + 1 + 1) * ONE_CMD))) / numberOfPointsInLine);
        }

        /// <summary>
        /// Set from outside when the tab changes; the poll loop clears it after one full pass.
        /// </summary>
        public bool IsNewActiveModel { get; internal set; }

        /// <summary>
        /// Spreads the settings array over all models. The highest index read is 560, so the array
        /// needs at least 561 entries. Values are set first, then the outputs and bit masks
        /// refresh, then each setting is linked back with SetMvCommon, and polling is unpaused at
        /// the end. Always returns true.
        /// </summary>
        public bool UstToUi(int[] allUstValue, bool isOffline)
        {
            ParamInfo m1ParamInfo = new ParamInfo();
            // Device info is built from fixed indices: DI count at 138, DO count at 139, size at
            // 136, power at 137, and nominal values at 11 and 14.
            m1ParamInfo.dInCount = allUstValue[138];
            m1ParamInfo.dOutCount = allUstValue[139];
            m1ParamInfo.size = allUstValue[136];
            m1ParamInfo.power = allUstValue[137];
            m1ParamInfo.U2nom = allUstValue[11];
            m1ParamInfo.I2nom = allUstValue[14];
            m1ParamInfo.Rs485Count = 2;
            m1ParamInfo.EthCount = 1;
            m1ParamInfo.deviceId = DeviceId.irdin;

            m1ParamInfo.devFuncType = allUstValue[558];
            IsDevFuncCodeTelemetry = (allUstValue[558] != 0);

            M1.SetInfoDevice(m1ParamInfo, false);

            #region update setting

            M3.U1n.Value = allUstValue[10];
            M3.U2n.Value = allUstValue[11];
            M3.U2nDop.Value = allUstValue[12];
            M3.I1n.Value = allUstValue[13];
            M3.I2n.Value = allUstValue[14];
            // Each self-assignment runs the setter with its current value right after the nominal
            // values were set, which raises its notifications.
            M3.UnRes = M3.UnRes;
            M3.InRes = M3.InRes;
            M3.Dsp.Value = allUstValue[26];
            M3.PeriodAver.Value = allUstValue[29];
            M3.Bright.Value = allUstValue[28];
            M3.ZeroZone.Value = allUstValue[27];
            M3.FreqSetting.Value = allUstValue[16];
            M3.Tn.Value = allUstValue[7];
            M3.Tt.Value = allUstValue[8];
            M3.MaskIInv.Value = allUstValue[135];
            M3.NotifierRes();
            OSCmatDi.Value = allUstValue[96];
            MAX_reset.Value = allUstValue[97];


            // Each output reads its own indices from the array.
            for (int i = 0; i < M4_DO_X.Count(); ++i)
            {
                M4_DO_X[i].SetAllUstValues(ref allUstValue);
            }
            // Posted to the UI thread. It follows the OSCmatDi, MAX_reset and output-reset values
            // set just above.
            updateM4BitMaskUi();

            // Maps each trigger id to its index. The mapping is not in id order: MPV_2 → 108,
            // MPV_3 → 107, MPV_8 → 154 and MPV_9 → 153. Ids with no case keep their values.
            for (int i = 0; i < M5.PoOsc.Count(); ++i)
            {
                IdPoIrisDin poId = (IdPoIrisDin)M5.PoOsc[i].NumBitPo;
                switch (poId)
                {
                    case IdPoIrisDin.MPV_1:
                        M5.PoOsc[i].GranSignPo.Value = allUstValue[106];
                        break;
                    case IdPoIrisDin.MPV_2:
                        M5.PoOsc[i].GranSignPo.Value = allUstValue[108];
                        break;
                    case IdPoIrisDin.MPV_3:
                        M5.PoOsc[i].GranSignPo.Value = allUstValue[107];
                        break;
                    case IdPoIrisDin.MPV_4:
                        M5.PoOsc[i].GranSignPo.Value = allUstValue[109];
                        break;
                    case IdPoIrisDin.MPV_5:
                        M5.PoOsc[i].GranSignPo.Value = allUstValue[110];
                        break;
                    case IdPoIrisDin.MPV_6:
                        M5.PoOsc[i].GranSignPo.Value = allUstValue[111];
                        break;
                    case IdPoIrisDin.MPV_7:
                        M5.PoOsc[i].GranSignPo.Value = allUstValue[152];
                        break;
                    case IdPoIrisDin.MPV_8:
                        M5.PoOsc[i].GranSignPo.Value = allUstValue[154];
                        break;
                    case IdPoIrisDin.MPV_10:
                        M5.PoOsc[i].GranSignPo.Value = allUstValue[155];
                        break;
                    case IdPoIrisDin.MPV_11:
                        M5.PoOsc[i].GranSignPo.Value = allUstValue[156];
                        break;
                    case IdPoIrisDin.MPV_12:
                        M5.PoOsc[i].GranSignPo.Value = allUstValue[157];
                        break;
                    case IdPoIrisDin.MPV_13:
                        M5.PoOsc[i].GranSignPo.Value = allUstValue[158];
                        break;
                    case IdPoIrisDin.MPV_14:
                        M5.PoOsc[i].GranSignPo.Value = allUstValue[159];
                        break;
                    case IdPoIrisDin.MPV_15:
                        M5.PoOsc[i].GranSignPo.Value = allUstValue[160];
                        break;
                    // MPV_9 may lack a threshold. Its extra settings carry their own array index
                    // in Id, and MPV_16–19 use only those extra settings.
                    case IdPoIrisDin.MPV_9:
                        if (M5.PoOsc[i].GranSignPo != null)
                            M5.PoOsc[i].GranSignPo.Value = allUstValue[153];

                        for (int j = 0; j < M5.PoOsc[i].DopSettings.Count(); ++j)
                            M5.PoOsc[i].DopSettings[j].Value = allUstValue[M5.PoOsc[i].DopSettings[j].Id];

                        break;

                    case IdPoIrisDin.MPV_16:
                    case IdPoIrisDin.MPV_17:
                    case IdPoIrisDin.MPV_18:
                    case IdPoIrisDin.MPV_19:
                        for (int j = 0; j < M5.PoOsc[i].DopSettings.Count(); ++j)
                            M5.PoOsc[i].DopSettings[j].Value = allUstValue[M5.PoOsc[i].DopSettings[j].Id];
                        break;
                    case IdPoIrisDin.MPV_20:
                        M5.PoOsc[i].GranSignPo.Value = allUstValue[229];
                        break;
                    case IdPoIrisDin.MPV_21:
                        M5.PoOsc[i].GranSignPo.Value = allUstValue[238];
                        break;
                }
            }

            // The same map is applied to the primary list, except that MPV_9 uses only its extra
            // settings and MPV_20/21 have no case.
            for (int i = 0; i < M5.PoOscPrimary.Count(); ++i)
            {
                IdPoIrisDin poId2 = (IdPoIrisDin)M5.PoOscPrimary[i].NumBitPo;
                switch (poId2)
                {
                    case IdPoIrisDin.MPV_1:
                        M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[106];
                        break;
                    case IdPoIrisDin.MPV_2:
                        M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[108];
                        break;
                    case IdPoIrisDin.MPV_3:
                        M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[107];
                        break;
                    case IdPoIrisDin.MPV_4:
                        M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[109];
                        break;
                    case IdPoIrisDin.MPV_5:
                        M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[110];
                        break;
                    case IdPoIrisDin.MPV_6:
                        M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[111];
                        break;
                    case IdPoIrisDin.MPV_7:
                        M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[152];
                        break;
                    case IdPoIrisDin.MPV_8:
                        M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[154];
                        break;
                    case IdPoIrisDin.MPV_10:
                        M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[155];
                        break;
                    case IdPoIrisDin.MPV_11:
                        M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[156];
                        break;
                    case IdPoIrisDin.MPV_12:
                        M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[157];
                        break;
                    case IdPoIrisDin.MPV_13:
                        M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[158];
                        break;
                    case IdPoIrisDin.MPV_14:
                        M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[159];
                        break;
                    case IdPoIrisDin.MPV_15:
                        M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[160];
                        break;

                    case IdPoIrisDin.MPV_9:
                    case IdPoIrisDin.MPV_16:
                    case IdPoIrisDin.MPV_17:
                    case IdPoIrisDin.MPV_18:
                    case IdPoIrisDin.MPV_19:
                        for (int j = 0; j < M5.PoOscPrimary[i].DopSettings.Count(); ++j)
                            M5.PoOscPrimary[i].DopSettings[j].Value = allUstValue[M5.PoOscPrimary[i].DopSettings[j].Id];
                        break;
                }
            }

            M5.PoFlagsOsc.Value = allUstValue[21];
            M5.OscD.Value = allUstValue[22];
            M5.OscLength.Value = allUstValue[311];
            M5.ListChannels.Value = allUstValue[25];

            // Called after the four oscillograph values above, so it sees them.
            M5.UpdateSettings();



            // Communication settings sit at fixed indices. The _101_2 group at 401–435 follows the
            // same layout as the first group at 94, 112–134 and 314–328.
            M6.AddresMb.Value = allUstValue[112];
            M6.SpeedMb.Value = allUstValue[113];
            M6.Parity.Value = allUstValue[114];
            M6.StopBits.Value = allUstValue[115];
            M6.TypeProtocol.Value = allUstValue[94];
            M6.ChAddr.Value = allUstValue[116];
            M6.AsduAddr.Value = allUstValue[117];
            M6.ChLen.Value = allUstValue[118];
            M6.AsduLen.Value = allUstValue[119];
            M6.CotLen.Value = allUstValue[120];
            M6.IoaLen.Value = allUstValue[121];
            M6.AcceptTimeout.Value = allUstValue[122];
            M6.RepeatTimeout.Value = allUstValue[123];
            M6.UseSingleCharACK.Value = allUstValue[124];
            M6.LinkTimeout.Value = allUstValue[125];
            M6.UseSpontaneous.Value = allUstValue[126];
            M6.Db_i.Value = allUstValue[127];
            M6.Db_u.Value = allUstValue[128];
            M6.Db_f.Value = allUstValue[129];
            M6.Db_power.Value = allUstValue[130];
            M6.Db_cosFi.Value = allUstValue[131];
            M6.Db_i_rel.Value = allUstValue[316];
            M6.Db_u_rel.Value = allUstValue[317];
            M6.Db_f_rel.Value = allUstValue[318];
            M6.Db_power_rel.Value = allUstValue[319];
            M6.Db_cosFi_rel.Value = allUstValue[320];
            M6.Db_i_rel_flag.Value = allUstValue[321];
            M6.Db_u_rel_flag.Value = allUstValue[322];
            M6.Db_f_rel_flag.Value = allUstValue[323];
            M6.Db_power_rel_flag.Value = allUstValue[324];
            M6.Db_cosfi_rel_flag.Value = allUstValue[325];
            M6.ClearBufFlag.Value = allUstValue[314];
            M6.Aos101Type.Value = allUstValue[132];
            M6.BgPeriodSynch.Value = allUstValue[133];
            M6.TimeSynch.Value = allUstValue[134];
            M6.Db_i_mA.Value = allUstValue[326];
            M6.Db_i_mA_rel.Value = allUstValue[327];
            M6.Db_i_mA_rel_flag.Value = allUstValue[328];

            M6.TypeProtocol_101_2.Value = allUstValue[401];

            M6.ChAddr_101_2.Value = allUstValue[402];
            M6.AsduAddr_101_2.Value = allUstValue[403];
            M6.ChLen_101_2.Value = allUstValue[404];
            M6.AsduLen_101_2.Value = allUstValue[405];
            M6.CotLen_101_2.Value = allUstValue[406];
            M6.IoaLen_101_2.Value = allUstValue[407];
            M6.AcceptTimeout_101_2.Value = allUstValue[408];
            M6.RepeatTimeout_101_2.Value = allUstValue[409];
            M6.UseSingleCharACK_101_2.Value = allUstValue[410];
            M6.LinkTimeout_101_2.Value = allUstValue[411];
            M6.UseSpontaneous_101_2.Value = allUstValue[412];
            M6.Db_i_101_2.Value = allUstValue[413];
            M6.Db_u_101_2.Value = allUstValue[414];
            M6.Db_f_101_2.Value = allUstValue[415];
            M6.Db_power_101_2.Value = allUstValue[416];
            M6.Db_cosFi_101_2.Value = allUstValue[417];
            M6.Db_i_rel_101_2.Value = allUstValue[423];
            M6.Db_u_rel_101_2.Value = allUstValue[424];
            M6.Db_f_rel_101_2.Value = allUstValue[425];
            M6.Db_power_rel_101_2.Value = allUstValue[426];
            M6.Db_cosFi_rel_101_2.Value = allUstValue[427];
            M6.Db_i_rel_flag_101_2.Value = allUstValue[428];
            M6.Db_u_rel_flag_101_2.Value = allUstValue[429];
            M6.Db_f_rel_flag_101_2.Value = allUstValue[430];
            M6.Db_power_rel_flag_101_2.Value = allUstValue[431];
            M6.Db_cosfi_rel_flag_101_2.Value = allUstValue[432];
            M6.ClearBufFlag_101_2.Value = allUstValue[421];
            M6.Aos101Type_101_2.Value = allUstValue[418];
            M6.BgPeriodSynch_101_2.Value = allUstValue[419];
            M6.TimeSynch_101_2.Value = allUstValue[420];
            M6.Db_i_mA_101_2.Value = allUstValue[433];
            M6.Db_i_mA_101_2_rel.Value = allUstValue[434];
            M6.Db_i_mA_101_2_rel_flag.Value = allUstValue[435];


            M6.BtOff.Value = allUstValue[312];
            M6.TimeBtMin.Value = allUstValue[3];

            M6.BpAddresMb.Value = allUstValue[334];
            M6.BpSpeedMb.Value = allUstValue[335];
            M6.BpParity.Value = allUstValue[336];
            M6.BpStopBits.Value = allUstValue[337];

            M6.SNTP_enabled.Value = allUstValue[341];
            M6.SNTP_ip.Value = allUstValue[342];
            M6.SNTP_ipPort.Value = allUstValue[343];

            M6.MMS_enabled.Value = allUstValue[345];
            M6.MMS_Port.Value = allUstValue[387];

            M6.P104_enabled.Value = allUstValue[344];
            M6.P104_ip.Value = allUstValue[346];
            M6.P104_ipMask.Value = allUstValue[347];
            M6.P104_ipGateway.Value = allUstValue[348];
            M6.P104_ipPort.Value = allUstValue[349];

            M6.P104_AsduAddr.Value = allUstValue[350];
            M6.P104_AcceptTimeout.Value = allUstValue[351];
            M6.P104_RepeatTimeout.Value = allUstValue[352];
            M6.P104_LinkTimeout.Value = allUstValue[353];
            M6.P104_UseSpontaneous.Value = allUstValue[354];
            M6.P104_Db_i.Value = allUstValue[355];
            M6.P104_Db_u.Value = allUstValue[356];
            M6.P104_Db_f.Value = allUstValue[357];
            M6.P104_Db_power.Value = allUstValue[358];
            M6.P104_Db_cosFi.Value = allUstValue[359];
            M6.P104_Db_i_rel.Value = allUstValue[360];
            M6.P104_Db_u_rel.Value = allUstValue[361];
            M6.P104_Db_f_rel.Value = allUstValue[362];
            M6.P104_Db_power_rel.Value = allUstValue[363];
            M6.P104_Db_cosFi_rel.Value = allUstValue[364];
            M6.P104_Db_i_rel_flag.Value = allUstValue[365];
            M6.P104_Db_u_rel_flag.Value = allUstValue[366];
            M6.P104_Db_f_rel_flag.Value = allUstValue[367];
            M6.P104_Db_power_rel_flag.Value = allUstValue[368];
            M6.P104_Db_cosfi_rel_flag.Value = allUstValue[369];
            M6.P104_BgPeriodSynch.Value = allUstValue[370];
            M6.P104_ClearBufFlag.Value = allUstValue[372];
            M6.P104_UseTimezone.Value = allUstValue[373];
            M6.P104_t0.Value = allUstValue[374];
            M6.P104_t1.Value = allUstValue[375];
            M6.P104_t2.Value = allUstValue[376];
            M6.P104_t3.Value = allUstValue[377];
            M6.P104_k.Value = allUstValue[378];
            M6.P104_w.Value = allUstValue[379];


            M6.P104_Aos101Type.Value = allUstValue[380];
            M6.P104_Db_i_mA.Value = allUstValue[383];
            M6.P104_Db_i_mA_rel_flag.Value = allUstValue[385];
            M6.P104_Db_i_mA_rel.Value = allUstValue[384];


            M6.Bp_TimezoneMin.Value = allUstValue[340];
            M6.SNTP_periodSec.Value = allUstValue[386];


            M6.DHCP_enabled.Value = allUstValue[391];
            M6.DHCP_enabled2.Value = allUstValue[392];

            M6.SNTP_enabled2.Value = allUstValue[393];
            M6.SNTP_ip2.Value = allUstValue[394];
            M6.SNTP_ipPort2.Value = allUstValue[395];

            M6.P104_ip2.Value = allUstValue[396];
            M6.P104_ipMask2.Value = allUstValue[397];
            M6.P104_ipGateway2.Value = allUstValue[398];

            M6.Redundancy.Value = allUstValue[399];
            M6.EthWriteDisabled.Value = allUstValue[400];

            // Links each setting back to this view model.
            M6.DHCP_enabled2.SetMvCommon(this);
            M6.SNTP_enabled2.SetMvCommon(this);
            M6.SNTP_ip2.SetMvCommon(this);
            M6.SNTP_ipPort2.SetMvCommon(this);
            M6.P104_ip2.SetMvCommon(this);
            M6.P104_ipMask2.SetMvCommon(this);
            M6.P104_ipGateway2.SetMvCommon(this);
            M6.Redundancy.SetMvCommon(this);
            M6.EthWriteDisabled.SetMvCommon(this);

            M6.DHCP_enabled.SetMvCommon(this);
            M6.SNTP_enabled.SetMvCommon(this);
            M6.SNTP_ip.SetMvCommon(this);
            M6.SNTP_ipPort.SetMvCommon(this);
            M6.MMS_enabled.SetMvCommon(this);
            M6.MMS_Port.SetMvCommon(this);
            M6.P104_enabled.SetMvCommon(this);
            M6.P104_ip.SetMvCommon(this);
            M6.P104_ipMask.SetMvCommon(this);
            M6.P104_ipGateway.SetMvCommon(this);
            M6.P104_ipPort.SetMvCommon(this);
            M6.P104_AsduAddr.SetMvCommon(this);
            M6.P104_AcceptTimeout.SetMvCommon(this);
            M6.P104_RepeatTimeout.SetMvCommon(this);
            M6.P104_LinkTimeout.SetMvCommon(this);
            M6.P104_UseSpontaneous.SetMvCommon(this);
            M6.P104_Db_i.SetMvCommon(this);
            M6.P104_Db_u.SetMvCommon(this);
            M6.P104_Db_f.SetMvCommon(this);
            M6.P104_Db_power.SetMvCommon(this);
            M6.P104_Db_cosFi.SetMvCommon(this);
            M6.P104_Db_i_rel.SetMvCommon(this);
            M6.P104_Db_u_rel.SetMvCommon(this);
            M6.P104_Db_f_rel.SetMvCommon(this);
            M6.P104_Db_power_rel.SetMvCommon(this);
            M6.P104_Db_cosFi_rel.SetMvCommon(this);
            M6.P104_Db_i_rel_flag.SetMvCommon(this);
            M6.P104_Db_u_rel_flag.SetMvCommon(this);
            M6.P104_Db_f_rel_flag.SetMvCommon(this);
            M6.P104_Db_power_rel_flag.SetMvCommon(this);
            M6.P104_Db_cosfi_rel_flag.SetMvCommon(this);
            M6.P104_BgPeriodSynch.SetMvCommon(this);
            M6.P104_ClearBufFlag.SetMvCommon(this);
            M6.P104_UseTimezone.SetMvCommon(this);
            M6.P104_t0.SetMvCommon(this);
            M6.P104_t1.SetMvCommon(this);
            M6.P104_t2.SetMvCommon(this);
            M6.P104_t3.SetMvCommon(this);
            M6.P104_k.SetMvCommon(this);
            M6.P104_w.SetMvCommon(this);
            M6.P104_Aos101Type.SetMvCommon(this);
            M6.BpAddresMb.SetMvCommon(this);
            M6.BpSpeedMb.SetMvCommon(this);
            M6.BpParity.SetMvCommon(this);
            M6.BpStopBits.SetMvCommon(this);



            M6.Bp_TimezoneMin.SetMvCommon(this);
            M6.SNTP_periodSec.SetMvCommon(this);

            // Self-assignment runs MMS_enabled's setter again once all Ethernet settings are in
            // place.
            M6.MMS_enabled = M6.MMS_enabled;

            // The three ints are packed as bytes in machine byte order, and zero bytes are dropped
            // before decoding. The name is decoded with CP866, as UiToUst packs it into the same
            // three slots.
            byte[] newChort0 = BitConverter.GetBytes(allUstValue[329]);
            byte[] newChort1 = BitConverter.GetBytes(allUstValue[330]);
            byte[] newChort2 = BitConverter.GetBytes(allUstValue[331]);

            // Twelve bytes in total: three ints of four bytes each, in the slot order 329, 330,
            // 331.
            byte[] newChort3 = new byte[newChort0.Length + newChort1.Length + newChort2.Length];
            Array.Copy(newChort0, 0, newChort3, 0, newChort0.Length);
            Array.Copy(newChort1, 0, newChort3, newChort0.Length, newChort1.Length);
            Array.Copy(newChort2, 0, newChort3, newChort0.Length + newChort1.Length, newChort2.Length);

            string strValue = Encoding.GetEncoding(866).GetString(newChort3.Where(x => x != 0x00).ToArray());

            M6.SetBlName(strValue);
            // Calibration values are at 17, 19 and 18.
            M7.Tcomp.Value = allUstValue[17];
            M7.ADCcomp.Value = allUstValue[19];
            M7.Sec_sign.Value = allUstValue[18];

            // M8 reads indices 11, 14 and 136–139 as well, the same ones M3 and the device info
            // use.
            M8.U2n.Value = allUstValue[11];
            M8.I2n.Value = allUstValue[14];
            M8.SYS_Size.Value = allUstValue[136];
            M8.SYS_Power.Value = allUstValue[137];
            M8.SYS_DinCount.Value = allUstValue[138];
            M8.SYS_DoutCount.Value = allUstValue[139];

            // The serial number and production date come from the device data and M1, not from the
            // array.
            M8.SerialNum = DeviceData.SerialNum.ToString();
            M8.DateProduction = M1.DTProductionDevice_DT;

            M3.U1n.SetMvCommon(this);
            M3.U2n.SetMvCommon(this);
            M3.U2nDop.SetMvCommon(this);
            M3.I1n.SetMvCommon(this);
            M3.I2n.SetMvCommon(this);
            M3.Dsp.SetMvCommon(this);
            M3.PeriodAver.SetMvCommon(this);
            M3.Bright.SetMvCommon(this);
            M3.ZeroZone.SetMvCommon(this);
            M3.FreqSetting.SetMvCommon(this);
            M3.Tn.SetMvCommon(this);
            M3.Tt.SetMvCommon(this);
            M3.MaskIInv.SetMvCommon(this);
            M3.NotifierRes();
            for (int i = 0; i < M4_DO_X.Count(); ++i)
            {
                M4_DO_X[i].DoLog.SetMvCommon(this);
                M4_DO_X[i].DoTtype.SetMvCommon(this);
                M4_DO_X[i].DoRType.SetMvCommon(this);
                M4_DO_X[i].DoInv.SetMvCommon(this);
                M4_DO_X[i].DoTTime.SetMvCommon(this);
                M4_DO_X[i].DoRTime.SetMvCommon(this);
                // The inner bound is M4.PoDo.Count for every output, and the null-conditional
                // operators skip missing entries.
                for (int j = 0; j < M4.PoDo.Count(); ++j)
                {
                    M4_DO_X[i].PoDo[j]?.GranSignPo?.SetMvCommon(this);
                }

                M4_DO_X[i].PoFlagsDo.SetMvCommon(this);
                M4_DO_X[i].RS485ControlPo.SetMvCommon(this);
                M4_DO_X[i].RS485ControlCommandPo.SetMvCommon(this);
                M4_DO_X[i].PqUControlPo.SetMvCommon(this);
            }

            // Indices 450–465 hold the sixteen measurement ids.
            for (int i = 0; i < 16; ++i)
            {
                AiAoIndMeasId[i].Value = allUstValue[450 + i];
            }
            for (int i = 0; i < 8; ++i)
            {
                AiMeasMinP_[i].Value = allUstValue[466 + i];
                AiMeasMaxP_[i].Value = allUstValue[474 + i];
                AiMeasMinS_[i].Value = allUstValue[482 + i];
                AiMeasMaxS_[i].Value = allUstValue[490 + i];
                AiMeasDp_[i].Value = allUstValue[498 + i];
                AiMeasText_[i].Value = allUstValue[506 + i];
            }
            for (int i = 0; i < 8; ++i)
            {
                AoMeasId_[i].Value = allUstValue[546 + i];
                AoMeasMinP_[i].Value = allUstValue[514 + i];
                AoMeasMaxP_[i].Value = allUstValue[522 + i];
                AoMeasMinS_[i].Value = allUstValue[530 + i];
                AoMeasMaxS_[i].Value = allUstValue[538 + i];
            }

            // Indices 559 and 560 hold the two analog input modules.
            for (int i = 0; i < 2; ++i)
            {
                isAC_[i].Value = allUstValue[559 + i];
            }


            for (int i = 0; i < M5.PoOsc.Count(); ++i)
            {
                M5.PoOsc[i]?.GranSignPo?.SetMvCommon(this);
            }
            for (int i = 0; i < M5.PoOscPrimary.Count(); ++i)
            {
                M5.PoOscPrimary[i]?.GranSignPo.SetMvCommon(this);
            }

            M5.PoFlagsOsc.SetMvCommon(this);
            M5.OscD.SetMvCommon(this);
            M5.OscLength.SetMvCommon(this);
            M5.ListChannels.SetMvCommon(this);

            M6.AddresMb.SetMvCommon(this);
            M6.SpeedMb.SetMvCommon(this);
            M6.Parity.SetMvCommon(this);
            M6.StopBits.SetMvCommon(this);


            M6.TypeProtocol.SetMvCommon(this);
            M6.ChAddr.SetMvCommon(this);
            M6.AsduAddr.SetMvCommon(this);
            M6.ChLen.SetMvCommon(this);
            M6.AsduLen.SetMvCommon(this);
            M6.CotLen.SetMvCommon(this);
            M6.IoaLen.SetMvCommon(this);
            M6.AcceptTimeout.SetMvCommon(this);
            M6.RepeatTimeout.SetMvCommon(this);
            M6.UseSingleCharACK.SetMvCommon(this);
            M6.LinkTimeout.SetMvCommon(this);
            M6.UseSpontaneous.SetMvCommon(this);
            M6.Db_i.SetMvCommon(this);
            M6.Db_u.SetMvCommon(this);
            M6.Db_f.SetMvCommon(this);
            M6.Db_power.SetMvCommon(this);
            M6.Db_cosFi.SetMvCommon(this);
            M6.Db_i_rel.SetMvCommon(this);
            M6.Db_u_rel.SetMvCommon(this);
            M6.Db_f_rel.SetMvCommon(this);
            M6.Db_power_rel.SetMvCommon(this);
            M6.Db_cosFi_rel.SetMvCommon(this);
            M6.Db_i_rel_flag.SetMvCommon(this);
            M6.Db_u_rel_flag.SetMvCommon(this);
            M6.Db_f_rel_flag.SetMvCommon(this);
            M6.Db_power_rel_flag.SetMvCommon(this);
            M6.Db_cosfi_rel_flag.SetMvCommon(this);
            M6.ClearBufFlag.SetMvCommon(this);
            M6.Aos101Type.SetMvCommon(this);
            M6.BgPeriodSynch.SetMvCommon(this);
            M6.TimeSynch.SetMvCommon(this);

            M6.TypeProtocol_101_2.SetMvCommon(this);
            M6.ChAddr_101_2.SetMvCommon(this);
            M6.AsduAddr_101_2.SetMvCommon(this);
            M6.ChLen_101_2.SetMvCommon(this);
            M6.AsduLen_101_2.SetMvCommon(this);
            M6.CotLen_101_2.SetMvCommon(this);
            M6.IoaLen_101_2.SetMvCommon(this);
            M6.AcceptTimeout_101_2.SetMvCommon(this);
            M6.RepeatTimeout_101_2.SetMvCommon(this);
            M6.UseSingleCharACK_101_2.SetMvCommon(this);
            M6.LinkTimeout_101_2.SetMvCommon(this);
            M6.UseSpontaneous_101_2.SetMvCommon(this);
            M6.Db_i_101_2.SetMvCommon(this);
            M6.Db_u_101_2.SetMvCommon(this);
            M6.Db_f_101_2.SetMvCommon(this);
            M6.Db_power_101_2.SetMvCommon(this);
            M6.Db_cosFi_101_2.SetMvCommon(this);
            M6.Db_i_rel_101_2.SetMvCommon(this);
            M6.Db_u_rel_101_2.SetMvCommon(this);
            M6.Db_f_rel_101_2.SetMvCommon(this);
            M6.Db_power_rel_101_2.SetMvCommon(this);
            M6.Db_cosFi_rel_101_2.SetMvCommon(this);
            M6.Db_i_rel_flag_101_2.SetMvCommon(this);
            M6.Db_u_rel_flag_101_2.SetMvCommon(this);
            M6.Db_f_rel_flag_101_2.SetMvCommon(this);
            M6.Db_power_rel_flag_101_2.SetMvCommon(this);
            M6.Db_cosfi_rel_flag_101_2.SetMvCommon(this);
            M6.ClearBufFlag_101_2.SetMvCommon(this);
            M6.Aos101Type_101_2.SetMvCommon(this);
            M6.BgPeriodSynch_101_2.SetMvCommon(this);
            M6.TimeSynch_101_2.SetMvCommon(this);

            M6.Db_i_mA.SetMvCommon(this);
            M6.Db_i_mA_rel.SetMvCommon(this);
            M6.Db_i_mA_rel_flag.SetMvCommon(this);
            M6.Db_i_mA_101_2.SetMvCommon(this);
            M6.Db_i_mA_101_2_rel.SetMvCommon(this);
            M6.Db_i_mA_101_2_rel_flag.SetMvCommon(this);
            M6.P104_Db_i_mA.SetMvCommon(this);
            M6.P104_Db_i_mA_rel_flag.SetMvCommon(this);
            M6.P104_Db_i_mA_rel.SetMvCommon(this);


            M6.TimeBtMin.SetMvCommon(this);
            M6.BtOff.SetMvCommon(this);
            M6.SetMvCommon(this);

            #region Auth
            // The reset settings and the outputs get the password check. Outputs receive the array
            // only offline and null online.
            OSCmatDi.authorization = checkedPass;
            MAX_reset.authorization = checkedPass;
            for (int i = 0; i < M4_DO_X.Count(); ++i)
            {
                M4_DO_X[i].DO_Reset.authorization = checkedPass;
                M4_DO_X[i].UpdateSettings(isOffline ? allUstValue : null);
            }
            #endregion

            #endregion
            MUpdate.SetMv(this);

            #region pcLog
            // Index 333 holds the PC log switch.
            PcLogModelView.IsPcLogEnabled.Value = allUstValue[333];
            PcLogModelView.IsPcLogEnabled.SetMvCommon(this);
            #endregion pcLog

            #region PqModelView
            // Power-quality settings are at 436–441. The logged data of both logs is cleared on
            // every load.
            PqModelView.IsPqEnabled.Value = allUstValue[436];
            PqModelView.IsPqEnabled.SetMvCommon(this);
            PqModelView.UNom.Value = allUstValue[437];
            PqModelView.UNom.SetMvCommon(this);
            PqModelView.UUnder.Value = allUstValue[438];
            PqModelView.UUnder.SetMvCommon(this);
            PqModelView.UOver.Value = allUstValue[439];
            PqModelView.UOver.SetMvCommon(this);
            PqModelView.WindowHours.Value = allUstValue[440];
            PqModelView.WindowHours.SetMvCommon(this);
            PqModelView.Threshold.Value = allUstValue[441];
            PqModelView.Threshold.SetMvCommon(this);
            PcLogModelView.ClearData();
            PqModelView.ClearData();
            // PPS is at 554–555, block on error at 556 and indication type at 557. The indication
            // type gets no SetMvCommon link.
            M6.PpsEnabled.Value = allUstValue[554];
            M6.PpsEnabled.SetMvCommon(this);
            M6.PpsType.Value = allUstValue[555];
            M6.PpsType.SetMvCommon(this);
            BlockFlByErr.Value = allUstValue[556];
            BlockFlByErr.SetMvCommon(this);
            SYS_INDICATION_TYPE.Value = allUstValue[557];
            #endregion

            // Polling resumes here, before InitValueUst rebuilds the module lists; InitValueUst
            // clears the flag again afterwards.
            IsPauseThreadUpdate = false;

            return true;
        }

        public IRIS.Model.ModelSetting BlockFlByErr
        {
            get => BlockFlByErr_;
            set
            {
                BlockFlByErr_ = value;
                NotifyPropertyChangedNew("BlockFlByErr");
            }
        }

        /// <summary>
        /// Copy of the array last loaded by InitValueUst; UiToUst starts from it.
        /// </summary>
        private int[] cachedUstValues;

        /// <summary>
        /// Writes the models back into allUstValue. It first copies cachedUstValues, so indices
        /// that no model writes, such as 557 and 558, keep their loaded values; InitValueUst must
        /// have run first. Where two models write the same index the later write stays, so M8's U2n
        /// and I2n replace M3's at 11 and 14.
        /// </summary>
        public bool UiToUst(int[] allUstValue, bool isOffline)
        {
            // Copies only the common length; entries beyond it in allUstValue are left as they
            // are.
            Array.Copy(cachedUstValues, allUstValue, Math.Min(cachedUstValues.Length, allUstValue.Length));

            allUstValue[10] = M3.U1n.Value;
            allUstValue[11] = M3.U2n.Value;
            allUstValue[12] = M3.U2nDop.Value;
            allUstValue[13] = M3.I1n.Value;
            allUstValue[14] = M3.I2n.Value;
            allUstValue[26] = M3.Dsp.Value;
            allUstValue[29] = M3.PeriodAver.Value;
            allUstValue[28] = M3.Bright.Value;
            allUstValue[27] = M3.ZeroZone.Value;
            allUstValue[16] = M3.FreqSetting.Value;
            allUstValue[7] = M3.Tn.Value;
            allUstValue[8] = M3.Tt.Value;
            allUstValue[135] = M3.MaskIInv.Value;
            allUstValue[96] = OSCmatDi.Value;
            allUstValue[97] = MAX_reset.Value;

            // Each output writes its own indices, the same ones it read in UstToUi.
            for (int i = 0; i < M4_DO_X.Count; ++i)
            {
                M4_DO_X[i].GetAllUstValues(ref allUstValue);
            }

            // Uses the same index map as UstToUi. The primary list is written after this one, so
            // for ids present in both lists the primary value ends up in the array.
            for (int i = 0; i < M5.PoOsc.Count(); ++i)
            {
                IdPoIrisDin poId = (IdPoIrisDin)M5.PoOsc[i].NumBitPo;
                switch (poId)
                {
                    case IdPoIrisDin.MPV_1:
                        allUstValue[106] = M5.PoOsc[i].GranSignPo.Value;
                        break;
                    case IdPoIrisDin.MPV_2:
                        allUstValue[108] = M5.PoOsc[i].GranSignPo.Value;
                        break;
                    case IdPoIrisDin.MPV_3:
                        allUstValue[107] = M5.PoOsc[i].GranSignPo.Value;
                        break;
                    case IdPoIrisDin.MPV_4:
                        allUstValue[109] = M5.PoOsc[i].GranSignPo.Value;
                        break;
                    case IdPoIrisDin.MPV_5:
                        allUstValue[110] = M5.PoOsc[i].GranSignPo.Value;
                        break;
                    case IdPoIrisDin.MPV_6:
                        allUstValue[111] = M5.PoOsc[i].GranSignPo.Value;
                        break;
                    case IdPoIrisDin.MPV_7:
                        allUstValue[152] = M5.PoOsc[i].GranSignPo.Value;
                        break;
                    case IdPoIrisDin.MPV_8:
                        allUstValue[154] = M5.PoOsc[i].GranSignPo.Value;
                        break;
                    case IdPoIrisDin.MPV_10:
                        allUstValue[155] = M5.PoOsc[i].GranSignPo.Value;
                        break;
                    case IdPoIrisDin.MPV_11:
                        allUstValue[156] = M5.PoOsc[i].GranSignPo.Value;
                        break;
                    case IdPoIrisDin.MPV_12:
                        allUstValue[157] = M5.PoOsc[i].GranSignPo.Value;
                        break;
                    case IdPoIrisDin.MPV_13:
                        allUstValue[158] = M5.PoOsc[i].GranSignPo.Value;
                        break;
                    case IdPoIrisDin.MPV_14:
                        allUstValue[159] = M5.PoOsc[i].GranSignPo.Value;
                        break;
                    case IdPoIrisDin.MPV_15:
                        allUstValue[160] = M5.PoOsc[i].GranSignPo.Value;
                        break;
                    case IdPoIrisDin.MPV_9:
                        if (M5.PoOsc[i].GranSignPo != null)
                            allUstValue[153] = M5.PoOsc[i].GranSignPo.Value;
                        for (int j = 0; j < M5.PoOsc[i].DopSettings.Count(); ++j)
                            allUstValue[M5.PoOsc[i].DopSettings[j].Id] = M5.PoOsc[i].DopSettings[j].Value;
                        break;

                    case IdPoIrisDin.MPV_16:
                    case IdPoIrisDin.MPV_17:
                    case IdPoIrisDin.MPV_18:
                    case IdPoIrisDin.MPV_19:
                        for (int j = 0; j < M5.PoOsc[i].DopSettings.Count(); ++j)
                            allUstValue[M5.PoOsc[i].DopSettings[j].Id] = M5.PoOsc[i].DopSettings[j].Value;
                        break;
                    case IdPoIrisDin.MPV_20:
                        allUstValue[229] = M5.PoOsc[i].GranSignPo.Value;
                        break;
                    case IdPoIrisDin.MPV_21:
                        allUstValue[238] = M5.PoOsc[i].GranSignPo.Value;
                        break;
                }
            }

            for (int i = 0; i < M5.PoOscPrimary.Count(); ++i)
            {
                IdPoIrisDin poId2 = (IdPoIrisDin)M5.PoOscPrimary[i].NumBitPo;
                switch (poId2)
                {
                    case IdPoIrisDin.MPV_1:
                        allUstValue[106] = M5.PoOscPrimary[i].GranSignPo.Value;
                        break;
                    case IdPoIrisDin.MPV_2:
                        allUstValue[108] = M5.PoOscPrimary[i].GranSignPo.Value;
                        break;
                    case IdPoIrisDin.MPV_3:
                        allUstValue[107] = M5.PoOscPrimary[i].GranSignPo.Value;
                        break;
                    case IdPoIrisDin.MPV_4:
                        allUstValue[109] = M5.PoOscPrimary[i].GranSignPo.Value;
                        break;
                    case IdPoIrisDin.MPV_5:
                        allUstValue[110] = M5.PoOscPrimary[i].GranSignPo.Value;
                        break;
                    case IdPoIrisDin.MPV_6:
                        allUstValue[111] = M5.PoOscPrimary[i].GranSignPo.Value;
                        break;
                    case IdPoIrisDin.MPV_7:
                        allUstValue[152] = M5.PoOscPrimary[i].GranSignPo.Value;
                        break;
                    case IdPoIrisDin.MPV_8:
                        allUstValue[154] = M5.PoOscPrimary[i].GranSignPo.Value;
                        break;
                    case IdPoIrisDin.MPV_10:
                        allUstValue[155] = M5.PoOscPrimary[i].GranSignPo.Value;
                        break;
                    case IdPoIrisDin.MPV_11:
                        allUstValue[156] = M5.PoOscPrimary[i].GranSignPo.Value;
                        break;
                    case IdPoIrisDin.MPV_12:
                        allUstValue[157] = M5.PoOscPrimary[i].GranSignPo.Value;
                        break;
                    case IdPoIrisDin.MPV_13:
                        allUstValue[158] = M5.PoOscPrimary[i].GranSignPo.Value;
                        break;
                    case IdPoIrisDin.MPV_14:
                        allUstValue[159] = M5.PoOscPrimary[i].GranSignPo.Value;
                        break;
                    case IdPoIrisDin.MPV_15:
                        allUstValue[160] = M5.PoOscPrimary[i].GranSignPo.Value;
                        break;

                    case IdPoIrisDin.MPV_9:
                    case IdPoIrisDin.MPV_16:
                    case IdPoIrisDin.MPV_17:
                    case IdPoIrisDin.MPV_18:
                    case IdPoIrisDin.MPV_19:
                        for (int j = 0; j < M5.PoOscPrimary[i].DopSettings.Count(); ++j)
                            allUstValue[M5.PoOscPrimary[i].DopSettings[j].Id] = M5.PoOscPrimary[i].DopSettings[j].Value;
                        break;
                }
            }

            // The oscillograph values go to the same four indices UstToUi read them from.
            allUstValue[21] = M5.PoFlagsOsc.Value;
            allUstValue[22] = M5.OscD.Value;
            allUstValue[311] = M5.OscLength.Value;
            allUstValue[25] = M5.ListChannels.Value;



            allUstValue[112] = M6.AddresMb.Value;
            allUstValue[113] = M6.SpeedMb.Value;
            allUstValue[114] = M6.Parity.Value;
            allUstValue[115] = M6.StopBits.Value;
            allUstValue[94] = M6.TypeProtocol.Value;
            allUstValue[116] = M6.ChAddr.Value;
            allUstValue[117] = M6.AsduAddr.Value;
            allUstValue[118] = M6.ChLen.Value;
            allUstValue[119] = M6.AsduLen.Value;
            allUstValue[120] = M6.CotLen.Value;
            allUstValue[121] = M6.IoaLen.Value;
            allUstValue[122] = M6.AcceptTimeout.Value;
            allUstValue[123] = M6.RepeatTimeout.Value;
            allUstValue[124] = M6.UseSingleCharACK.Value;
            allUstValue[125] = M6.LinkTimeout.Value;
            allUstValue[126] = M6.UseSpontaneous.Value;
            allUstValue[127] = M6.Db_i.Value;
            allUstValue[128] = M6.Db_u.Value;
            allUstValue[129] = M6.Db_f.Value;
            allUstValue[130] = M6.Db_power.Value;
            allUstValue[131] = M6.Db_cosFi.Value;
            allUstValue[316] = M6.Db_i_rel.Value;
            allUstValue[317] = M6.Db_u_rel.Value;
            allUstValue[318] = M6.Db_f_rel.Value;
            allUstValue[319] = M6.Db_power_rel.Value;
            allUstValue[320] = M6.Db_cosFi_rel.Value;
            allUstValue[321] = M6.Db_i_rel_flag.Value;
            allUstValue[322] = M6.Db_u_rel_flag.Value;
            allUstValue[323] = M6.Db_f_rel_flag.Value;
            allUstValue[324] = M6.Db_power_rel_flag.Value;
            allUstValue[325] = M6.Db_cosfi_rel_flag.Value;
            allUstValue[314] = M6.ClearBufFlag.Value;
            allUstValue[132] = M6.Aos101Type.Value;
            allUstValue[133] = M6.BgPeriodSynch.Value;
            allUstValue[134] = M6.TimeSynch.Value;

            allUstValue[326] = M6.Db_i_mA.Value;
            allUstValue[327] = M6.Db_i_mA_rel.Value;
            allUstValue[328] = M6.Db_i_mA_rel_flag.Value;

            allUstValue[401] = M6.TypeProtocol_101_2.Value;


            allUstValue[402] = M6.ChAddr_101_2.Value;
            allUstValue[403] = M6.AsduAddr_101_2.Value;
            allUstValue[404] = M6.ChLen_101_2.Value;
            allUstValue[405] = M6.AsduLen_101_2.Value;
            allUstValue[406] = M6.CotLen_101_2.Value;
            allUstValue[407] = M6.IoaLen_101_2.Value;
            allUstValue[408] = M6.AcceptTimeout_101_2.Value;
            allUstValue[409] = M6.RepeatTimeout_101_2.Value;
            allUstValue[410] = M6.UseSingleCharACK_101_2.Value;
            allUstValue[411] = M6.LinkTimeout_101_2.Value;
            allUstValue[412] = M6.UseSpontaneous_101_2.Value;
            allUstValue[413] = M6.Db_i_101_2.Value;
            allUstValue[414] = M6.Db_u_101_2.Value;
            allUstValue[415] = M6.Db_f_101_2.Value;
            allUstValue[416] = M6.Db_power_101_2.Value;
            allUstValue[417] = M6.Db_cosFi_101_2.Value;
            allUstValue[423] = M6.Db_i_rel_101_2.Value;
            allUstValue[424] = M6.Db_u_rel_101_2.Value;
            allUstValue[425] = M6.Db_f_rel_101_2.Value;
            allUstValue[426] = M6.Db_power_rel_101_2.Value;
            allUstValue[427] = M6.Db_cosFi_rel_101_2.Value;
            allUstValue[428] = M6.Db_i_rel_flag_101_2.Value;
            allUstValue[429] = M6.Db_u_rel_flag_101_2.Value;
            allUstValue[430] = M6.Db_f_rel_flag_101_2.Value;
            allUstValue[431] = M6.Db_power_rel_flag_101_2.Value;
            allUstValue[432] = M6.Db_cosfi_rel_flag_101_2.Value;
            allUstValue[421] = M6.ClearBufFlag_101_2.Value;
            allUstValue[418] = M6.Aos101Type_101_2.Value;
            allUstValue[419] = M6.BgPeriodSynch_101_2.Value;
            allUstValue[420] = M6.TimeSynch_101_2.Value;
            allUstValue[433] = M6.Db_i_mA_101_2.Value;
            allUstValue[434] = M6.Db_i_mA_101_2_rel.Value;
            allUstValue[435] = M6.Db_i_mA_101_2_rel_flag.Value;



            // The radio off flag is at 312 and the timeout in minutes at 3.
            allUstValue[312] = M6.BtOff.Value;
            allUstValue[3] = M6.TimeBtMin.Value;

            allUstValue[334] = M6.BpAddresMb.Value;
            allUstValue[335] = M6.BpSpeedMb.Value;
            allUstValue[336] = M6.BpParity.Value;
            allUstValue[337] = M6.BpStopBits.Value;

            allUstValue[341] = M6.SNTP_enabled.Value;
            allUstValue[342] = M6.SNTP_ip.Value;
            allUstValue[343] = M6.SNTP_ipPort.Value;

            allUstValue[345] = M6.MMS_enabled.Value;
            allUstValue[387] = M6.MMS_Port.Value;

            allUstValue[344] = M6.P104_enabled.Value;
            allUstValue[346] = M6.P104_ip.Value;
            allUstValue[347] = M6.P104_ipMask.Value;
            allUstValue[348] = M6.P104_ipGateway.Value;
            allUstValue[349] = M6.P104_ipPort.Value;
            allUstValue[350] = M6.P104_AsduAddr.Value;
            allUstValue[351] = M6.P104_AcceptTimeout.Value;
            allUstValue[352] = M6.P104_RepeatTimeout.Value;
            allUstValue[353] = M6.P104_LinkTimeout.Value;
            allUstValue[354] = M6.P104_UseSpontaneous.Value;
            allUstValue[355] = M6.P104_Db_i.Value;
            allUstValue[356] = M6.P104_Db_u.Value;
            allUstValue[357] = M6.P104_Db_f.Value;
            allUstValue[358] = M6.P104_Db_power.Value;
            allUstValue[359] = M6.P104_Db_cosFi.Value;
            allUstValue[360] = M6.P104_Db_i_rel.Value;
            allUstValue[361] = M6.P104_Db_u_rel.Value;
            allUstValue[362] = M6.P104_Db_f_rel.Value;
            allUstValue[363] = M6.P104_Db_power_rel.Value;
            allUstValue[364] = M6.P104_Db_cosFi_rel.Value;
            allUstValue[365] = M6.P104_Db_i_rel_flag.Value;
            allUstValue[366] = M6.P104_Db_u_rel_flag.Value;
            allUstValue[367] = M6.P104_Db_f_rel_flag.Value;
            allUstValue[368] = M6.P104_Db_power_rel_flag.Value;
            allUstValue[369] = M6.P104_Db_cosfi_rel_flag.Value;
            allUstValue[370] = M6.P104_BgPeriodSynch.Value;
            allUstValue[372] = M6.P104_ClearBufFlag.Value;
            allUstValue[373] = M6.P104_UseTimezone.Value;
            allUstValue[374] = M6.P104_t0.Value;
            allUstValue[375] = M6.P104_t1.Value;
            allUstValue[376] = M6.P104_t2.Value;
            allUstValue[377] = M6.P104_t3.Value;
            allUstValue[378] = M6.P104_k.Value;
            allUstValue[379] = M6.P104_w.Value;
            allUstValue[380] = M6.P104_Aos101Type.Value;
            allUstValue[383] = M6.P104_Db_i_mA.Value;
            allUstValue[385] = M6.P104_Db_i_mA_rel_flag.Value;
            allUstValue[384] = M6.P104_Db_i_mA_rel.Value;

            allUstValue[340] = M6.Bp_TimezoneMin.Value;
            allUstValue[386] = M6.SNTP_periodSec.Value;

            allUstValue[391] = M6.DHCP_enabled.Value;
            allUstValue[392] = M6.DHCP_enabled2.Value;
            allUstValue[393] = M6.SNTP_enabled2.Value;
            allUstValue[394] = M6.SNTP_ip2.Value;
            allUstValue[395] = M6.SNTP_ipPort2.Value;
            allUstValue[396] = M6.P104_ip2.Value;
            allUstValue[397] = M6.P104_ipMask2.Value;
            allUstValue[398] = M6.P104_ipGateway2.Value;
            allUstValue[399] = M6.Redundancy.Value;
            allUstValue[400] = M6.EthWriteDisabled.Value;


            // The name is packed as CP866 into up to three ints. Missing slots become 0, and
            // UstToUi unpacks the same three slots.
            int[] arrStr = IrisConverter.StrToInt32Arr(M6.BlName, "CP866");
            allUstValue[329] = arrStr.Length > 0 ? arrStr[0] : 0;
            allUstValue[330] = arrStr.Length > 1 ? arrStr[1] : 0;
            allUstValue[331] = arrStr.Length > 2 ? arrStr[2] : 0;



            allUstValue[17] = M7.Tcomp.Value;
            allUstValue[19] = M7.ADCcomp.Value;
            allUstValue[18] = M7.Sec_sign.Value;

            // These writes come after M3's, so M8 decides indices 11 and 14.
            allUstValue[11] = M8.U2n.Value;
            allUstValue[14] = M8.I2n.Value;
            allUstValue[136] = M8.SYS_Size.Value;
            allUstValue[137] = M8.SYS_Power.Value;
            allUstValue[138] = M8.SYS_DinCount.Value;
            allUstValue[139] = M8.SYS_DoutCount.Value;

            for (int i = 0; i < 16; ++i)
            {
                allUstValue[450 + i] = AiAoIndMeasId[i].Value;
            }

            for (int i = 0; i < 8; ++i)
            {
                allUstValue[466 + i] = AiMeasMinP_[i].Value;
                allUstValue[474 + i] = AiMeasMaxP_[i].Value;
                allUstValue[482 + i] = AiMeasMinS_[i].Value;
                allUstValue[490 + i] = AiMeasMaxS_[i].Value;
                allUstValue[498 + i] = AiMeasDp_[i].Value;
                allUstValue[506 + i] = AiMeasText_[i].Value;
            }
            for (int i = 0; i < 8; ++i)
            {
                allUstValue[546 + i] = AoMeasId_[i].Value;
                allUstValue[514 + i] = AoMeasMinP_[i].Value;
                allUstValue[522 + i] = AoMeasMaxP_[i].Value;
                allUstValue[530 + i] = AoMeasMinS_[i].Value;
                allUstValue[538 + i] = AoMeasMaxS_[i].Value;
            }

            for (int i = 0; i < 2; ++i)
            {
                allUstValue[559 + i] = isAC_[i].Value;
            }

            allUstValue[333] = PcLogModelView.IsPcLogEnabled.Value;

            allUstValue[436] = PqModelView.IsPqEnabled.Value;
            allUstValue[437] = PqModelView.UNom.Value;
            allUstValue[438] = PqModelView.UUnder.Value;
            allUstValue[439] = PqModelView.UOver.Value;
            allUstValue[440] = PqModelView.WindowHours.Value;
            allUstValue[441] = PqModelView.Threshold.Value;
            allUstValue[554] = M6.PpsEnabled.Value;
            allUstValue[555] = M6.PpsType.Value;
            allUstValue[556] = BlockFlByErr.Value;

            return true;
        }

        /// <summary>
        /// Loads the settings array and pushes it into the UI. Offline it uses the given array, or
        /// 561 zeros with default device info, and the fixed counts 200/100/8/8. Online it reads
        /// settings and hardware counts from the device. A null array shows a message and returns
        /// false. Global.IsInitDevice stays false until the load completes.
        /// </summary>
        public bool InitValueUst(bool isOffline = false, int[] allUstValue_ = null)
        {
            Global.IsInitDevice = false;
            IsOffline = isOffline;
            MUpdate.UpdateSettings(isOffline);

            int[] allUstValue = null;
            if (isOffline)
            {
                IsViewDiDo = IsViewAiAo = true;
                if (allUstValue_ != null)
                {
                    allUstValue = allUstValue_;
                }
                else
                {
                    IsViewOscill = true;
                    IsViewRs485 = true;
                    ParamInfo m1ParamInfo = new ParamInfo();
                    m1ParamInfo.dInCount = 0;
                    m1ParamInfo.dOutCount = 0;
                    m1ParamInfo.size = 96;
                    m1ParamInfo.power = 220;
                    m1ParamInfo.U2nom = 1;
                    m1ParamInfo.I2nom = 1;
                    m1ParamInfo.Rs485Count = 2;
                    m1ParamInfo.EthCount = 1;
                    m1ParamInfo.deviceId = DeviceId.irdin;
                    M1.SetInfoDevice(m1ParamInfo, true);
                    // 561 matches the highest index, 560, used by UstToUi and UiToUst.
                    allUstValue = new int[561];
                    for (int i = 0; i < allUstValue.Length; ++i) allUstValue[i] = 0;

                    allUstValue[16] = 0;
                    allUstValue[311] = 0;
                }

                // Offline counts are fixed at the maximum the lists support.
                InOutInfo.countDi = 200;
                InOutInfo.countDo = 100;
                InOutInfo.countAi = 8;
                InOutInfo.countAo = 8;
            }
            else
            {
                // Pauses polling so the loop does not use the link during the bulk read. Polling
                // resumes at the end, or on the failure path.
                IsPauseThreadUpdate = true;
                allUstValue = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetSettings();
                MMBaseDevice.HwInOutInfo hwInfo = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetHwInfo();
                // A failed hardware read keeps the previous counts.
                if (hwInfo != null)
                    InOutInfo = hwInfo;
            }

            if (allUstValue == null)
            {
                IsPauseThreadUpdate = false;
                MessageBox.Show("Не удалось выгрузить уставки!");
                return false;
            }

            // The copy is taken before UstToUi, so UiToUst has the whole loaded array to start
            // from.
            cachedUstValues = new int[allUstValue.Length];
            Array.Copy(allUstValue, cachedUstValues, allUstValue.Length);

            UstToUi(allUstValue, isOffline);

            // Invoke waits, so the module lists exist before the pause flag is cleared below.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                ReinitRukzakModels(IsOffline);
            });

            IsPauseThreadUpdate = false;
            Global.IsInitDevice = true;
            return true;
        }
        /// <summary>
        /// Writes a settings file. Offline the array comes from the UI through UiToUst; online it
        /// is read fresh from the device, so UI edits not yet written are not in it. Returns false
        /// when no array is available and true when the dialog is cancelled.
        /// </summary>
        public bool SaveSettingsToPK(string initialDirectory = null)
        {
            int[] paraHexInt = null;
            if (IsOffline)
            {
                paraHexInt = new int[561];
                UiToUst(paraHexInt, IsOffline);
            }
            else
            {
                paraHexInt = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetSettings();
            }

            // Setting descriptors by array index. Each one becomes one Setting element, in the
            // same order.
            SettingsNew[] params_ = IrisDinUst.GetSettings();

            string FileName = "Settings";

            if (paraHexInt == null) return false;

            System.Windows.Forms.SaveFileDialog sf = new System.Windows.Forms.SaveFileDialog();
            sf.InitialDirectory = initialDirectory == null ? @"c:\" : initialDirectory;
            sf.Filter = "All files (*.*)|*.*|Iris Settings (*.irisdin)|*.irisdin";
            sf.FilterIndex = 2;
            sf.RestoreDirectory = true;

            if (sf.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                FileName = sf.FileName;
            }
            else return true;



            //Create XML file
            XmlDocument doc = new XmlDocument();

            // Root element SettingsIris. LoadSettings later finds the Setting and Binary elements
            // by tag name.
            XmlElement rootXml = doc.CreateElement("SettingsIris");
            doc.AppendChild(rootXml);

            // The file is created before the XML is built and receives it at the end.
            using (var fs = new System.IO.FileStream(FileName, System.IO.FileMode.Create))
            {

                for (int i = 0; i < params_.Count(); ++i)
                {
                    XmlElement settingXml = doc.CreateElement("Setting");

                    //Fill data
                    if (params_[i] != null)
                    {
                        // LoadSettings matches only on Addr. AddrHex is the same value in four hex
                        // digits, for example 18 → 0x0012.
                        settingXml.SetAttribute("Addr", params_[i].AddrMb.ToString());
                        settingXml.SetAttribute("AddrHex", "0x" + params_[i].AddrMb.ToString("X4"));
                        settingXml.SetAttribute("Divider", params_[i].Divider.ToString());
                        settingXml.SetAttribute("Min", params_[i].Min.ToString());
                        settingXml.SetAttribute("Max", params_[i].Max.ToString());
                        settingXml.SetAttribute("Step", params_[i].Step.ToString());
                    }
                    else
                    {
                        // A missing descriptor gives an element of zeros, keeping one element per
                        // array index.
                        settingXml.SetAttribute("Addr", "0");
                        settingXml.SetAttribute("AddrHex", "0");
                        settingXml.SetAttribute("Divider", "0");
                        settingXml.SetAttribute("Min", "0");
                        settingXml.SetAttribute("Max", "0");
                        settingXml.SetAttribute("Step", "0");
                    }
                    //Fill data
                    if (params_[i] != null)
                    {
                        // Out-of-range values are replaced with Min × Divider; for example, Min
                        // 0.5 and Divider 10 give 5. The replacement also changes paraHexInt.
                        if (!params_[i].InRange(paraHexInt[i]))
                        {
                            paraHexInt[i] = (int)(params_[i].Min * params_[i].Divider);
                        }
                    }
                    // Entries past the end of the array are written as 0.
                    settingXml.SetAttribute("Value", i < paraHexInt.Length ? paraHexInt[i].ToString() : "0");




                    //Add xml data
                    rootXml.AppendChild(settingXml);
                }




                XmlElement binaryXml = doc.CreateElement("Binary");
                rootXml.AppendChild(binaryXml);

                // Names and project are copied into Configuration before it is serialized as
                // base64 with line breaks.
                UpdateConfigFromUi();
                byte[] configArray = Configuration.ToByteArray();
                binaryXml.InnerText = System.Convert.ToBase64String(configArray, System.Base64FormattingOptions.InsertLineBreaks);
                // Offline, the saved file counts as the current configuration, so the changed flag
                // is cleared.
                if (IsOffline) IsConfigChanged = false;

                doc.Save(fs);

            }




            return true;
        }

        /// <summary>
        /// Copies the names and project from Configuration into the UI. Every slot is overwritten,
        /// and missing names become empty strings.
        /// </summary>
        public void UpdateUiFromConfig()
        {
            FlProject = global::Configuration.ConfigHelper.GetProject(Configuration, -1); 
            
            var diNames = global::Configuration.ConfigHelper.GetDiNames(Configuration);
            for (int i = 0; i < DiUserNames_.Length; i++) 
                DiUserNames_[i].StringValue = i < diNames.Count ? diNames[i] : "";

            var doNames = global::Configuration.ConfigHelper.GetDoNames(Configuration);
            for (int i = 0; i < DoUserNames_.Length; i++) 
                DoUserNames_[i].StringValue = i < doNames.Count ? doNames[i] : "";

            var aiNames = global::Configuration.ConfigHelper.GetAiNames(Configuration);
            for (int i = 0; i < AiUserNames_.Length; i++) 
                AiUserNames_[i].StringValue = i < aiNames.Count ? aiNames[i] : "";

            var aoNames = global::Configuration.ConfigHelper.GetAoNames(Configuration);
            for (int i = 0; i < AoUserNames_.Length; i++) 
                AoUserNames_[i].StringValue = i < aoNames.Count ? aoNames[i] : "";

            var tiNames = global::Configuration.ConfigHelper.GetTiNames(Configuration);
            // Telecontrol names are matched by group and position. Groups or positions absent from
            // Configuration are cleared.
            for (int i = 0; i < TiUserNames_.Count; i++)
                for (int k = 0; k < TiUserNames_[i].Count; k++)
                    if (i < tiNames.Count && tiNames[i] != null && k < tiNames[i].Count)
                        TiUserNames_[i][k].StringValue = tiNames[i][k];
                    else
                        TiUserNames_[i][k].StringValue = "";
        }

        /// <summary>
        /// Reverse of UpdateUiFromConfig. The project is stored with the same -1 argument that
        /// GetProject reads it with.
        /// </summary>
        public void UpdateConfigFromUi()
        {
            global::Configuration.ConfigHelper.UpdateForIrisDin(Configuration, GetDiNames(), GetDoNames(), GetAiNames(), GetAoNames(),
                                                        GetTiNames(), GetToIds());
            global::Configuration.ConfigHelper.SetProject(Configuration, FlProject, -1);
        }

        /// <summary>
        /// Returns null when the dialog is cancelled, otherwise the array parsed from the chosen
        /// file.
        /// </summary>
        public int[] LoadSettings(string initialDirectory = null)
        {
            XmlSerializer formatterParam = new XmlSerializer(typeof(uint[]));
            System.Windows.Forms.OpenFileDialog fd = new System.Windows.Forms.OpenFileDialog();
            fd.InitialDirectory = initialDirectory == null ? @"c:\" : initialDirectory;
            fd.Filter = "All files (*.*)|*.*|Iris Settings (*.irisdin)|*.irisdin";
            fd.FilterIndex = 2;
            fd.RestoreDirectory = true;
            if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return LoadSettingsFromFile(fd.FileName);
            }
            return null;
        }

        /// <summary>
        /// Returns null when the file does not exist.
        /// </summary>
        public int[] LoadSettingsFromFile(string configFilePath)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();

            if (System.IO.File.Exists(configFilePath))
            {
                doc.Load(configFilePath);

                return LoadSettings(doc);
            }
            return null;
        }

        /// <summary>
        /// Default settings come from an embedded resource and go through the same LoadSettings
        /// path as a file.
        /// </summary>
        public int[] LoadSettingsDefault()
        {
            var configData = IRISResourcesLibrary.Resources.Resource1.default_cfg_irisdin;
            var ms = new System.IO.MemoryStream();
            ms.Write(configData, 0, configData.Length);
            ms.Seek(0, System.IO.SeekOrigin.Begin);

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.Load(ms);

            return LoadSettings(doc);
        }

        /// <summary>
        /// Builds a 561-entry array from XML. Every slot starts at its range midpoint. Setting
        /// elements are then matched to descriptors by Addr, not by position: valid values replace
        /// the midpoint, and out-of-range ones are listed in a single message. A single Binary
        /// element, if present, replaces Configuration and refreshes the names.
        /// </summary>
        public int[] LoadSettings(System.Xml.XmlDocument doc)
        {
            var rootList = doc.GetElementsByTagName("SettingsIris");
            var paraList = doc.GetElementsByTagName("Setting");

            int[] paraHexInt = new int[561];
            SettingsNew[] params_ = IrisDinUst.GetSettings();

            // Midpoint = (Min + (Max − Min) / 2) × Divider, truncated. For example, Min 0, Max
            // 100, Divider 1 gives 50, and Min 1, Max 2, Divider 10 gives 15. The descriptor table
            // must have at least 561 entries.
            for (int i = 0; i < paraHexInt.Length; i++)
                paraHexInt[i] = params_[i] == null ? 0 : (int)((params_[i].Min + ((params_[i].Max - params_[i].Min) / 2)) * params_[i].Divider);

            string errStr = "Некоторые уставки не были записаны.\nНедопустимые значения по адресу:";
            int count1 = 0;

            for (int curItem = 0; curItem < paraList.Count; ++curItem)
            {
                var curPara = paraList.Item(curItem);
                if (curPara.Name == "Setting")
                {
                    int i = -1;
                    for (int j = 0; j < params_.Count(); ++j)
                    {
                        // An Addr that fails to parse ends up as 0, because TryParse sets its
                        // output to 0 on failure.
                        ushort ustItem = 0xFFFF;
                        ushort.TryParse(curPara.Attributes.GetNamedItem("Addr").Value, out ustItem);
                        if (params_[j] != null && params_[j].AddrMb == ustItem) { i = j; break; }
                    }
                    if (i != -1)
                    {
                        // The value must be an integer string; int.Parse throws on anything else.
                        // When addresses repeat, the last element's value stays.
                        int itemValue = int.Parse(curPara.Attributes.GetNamedItem("Value").Value);
                        if (!params_[i].InRange(itemValue))
                        {
                            // A line break goes before the 1st, 9th, 17th and later addresses, so
                            // each line holds eight addresses.
                            if (count1++ % 8 == 0) errStr += "\n";
                            errStr = errStr + "0x" + params_[i].AddrMb.ToString("X4") + ",";
                        }
                        else paraHexInt[i] = itemValue;
                    }
                    continue;
                }
            }

            if (count1 > 0)
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    MessageBox.Show(errStr);
                });



            var binaryList = doc.GetElementsByTagName("Binary");
            // Exactly one Binary element is required; zero or several leave Configuration
            // unchanged.
            if (binaryList != null && binaryList.Count == 1)
            {
                var binaryPara = binaryList.Item(0);
                if (binaryPara.Name == "Binary")
                {
                    byte[] configArray = System.Convert.FromBase64String(binaryPara.InnerText);
                    Configuration.ParseConfig(configArray);
                    UpdateUiFromConfig();
                }
            }

            return paraHexInt;
        }

        /// <summary>
        /// The getter is computed from the DI and DO counts. The setter ignores the value, shows
        /// output j only when j &lt; countDo, and notifies.
        /// </summary>
        public bool HasBackpackDiDo
        {
            get
            {
                if (InOutInfo.countDi > 0 || InOutInfo.countDo > 0)
                {
                    return true;
                }
                return false;
            }
            set
            {
                for (int i = 0; i < M4_DO_X.Count(); ++i)
                {
                    M4_DO_X[i].IsVisible = (i < InOutInfo.countDo);
                }
                NotifyPropertyChangedNew("HasBackpackDiDo");
            }
        }
        /// <summary>
        /// Rebuilds the module collections from InOutInfo on the UI thread. Offline it forces AI/AO
        /// to 8 and DI to 200, while countDo keeps the value InOutInfo already holds, and it
        /// refreshes M2's lists. Each collection is rebuilt only when its size no longer matches.
        /// Afterwards the names are reloaded from Configuration and the maximeter settings are
        /// read.
        /// </summary>
        private void ReinitRukzakModels(bool isOffline)
        {
            if (isOffline)
            {
                InOutInfo.countAo = 8;
                InOutInfo.countAi = 8;
                InOutInfo.countDi = 200;

                UpdateM2DiDoModel(isOffline);
            }

            if (AisModels.Count != InOutInfo.countAi)
            {
                AisModels.Clear();
                for (int i = 0; i < InOutInfo.countAi; ++i)
                {
                    // Names repeat per module; for example, channel 5 becomes "AI2".
                    string name = "AI" + (i % 4 + 1).ToString();
                    AisModel2 tmpAiModel = new AisModel2(i, name, AiMeasMinS_[i], AiMeasMaxS_[i],
                                                               AiMeasMinP_[i], AiMeasMaxP_[i],
                                                               AiMeasDp_[i], AiMeasText_[i], AiUserNames_[i]);
                    tmpAiModel.authorization = checkedPass;
                    AisModels.Add(tmpAiModel);
                }
                var tmpAisModules = new ObservableCollection<AisModuleModel>();
                // Module 1 uses channels 0–3 and module 2 uses channels 4–7, so countAi is
                // expected to be 0, 4 or 8.
                if (InOutInfo.countAi > 0)
                {
                    tmpAisModules.Add(new AisModuleModel()
                    {
                        Name = "Модуль 4AI/4AO - 1. Аналоговые входы",
                        AisModels = new ObservableCollection<AisModel2>
                        {
                            AisModels[0],
                            AisModels[1],
                            AisModels[2],
                            AisModels[3],
                        },
                        IsAC = isAC_[0]
                    });
                }
                if (InOutInfo.countAi > 4)
                {
                    tmpAisModules.Add(new AisModuleModel()
                    {
                        Name = "Модуль 4AI/4AO - 2. Аналоговые входы",
                        AisModels = new ObservableCollection<AisModel2>
                        {
                            AisModels[4],
                            AisModels[5],
                            AisModels[6],
                            AisModels[7]
                        },
                        IsAC = isAC_[1]
                    });
                }
                // The module list is replaced as a whole, so bindings get one change notification.
                AisModules = tmpAisModules;
            }

            // AO models are never removed; channels at or beyond countAo are only hidden.
            for (int i = 0; i < AosModels.Count; ++i)
            {
                AosModels[i].IsVisible = (i < InOutInfo.countAo);
            }
            // Regroups when the four-per-module count is off. Module 1 is always added, and module
            // 2 only when channel 4 is visible, that is when countAo is above 4.
            if (AosModules.Count * 4 != InOutInfo.countAo)
            {
                var tmpAosModules = new ObservableCollection<AosModuleModel>();
                tmpAosModules.Add(new AosModuleModel()
                {
                    Name = "Модуль 4AI/4AO - 1. Аналоговые выходы",
                    AosModels = new ObservableCollection<AosModel2>
                    {
                        AosModels[0],
                        AosModels[1],
                        AosModels[2],
                        AosModels[3],
                    }
                });
                if (AosModels[4].IsVisible)
                {
                    tmpAosModules.Add(new AosModuleModel()
                    {
                        Name = "Модуль 4AI/4AO - 2. Аналоговые выходы",
                        AosModels = new ObservableCollection<AosModel2>
                        {
                            AosModels[4],
                            AosModels[5],
                            AosModels[6],
                            AosModels[7]
                        }
                    });
                }
                AosModules = tmpAosModules;
            }

            // DiModels holds at most 16 DI, the first two 8DI/4DO blocks. The rest live in
            // DiDoModules2.
            int diCount = Math.Min(InOutInfo.countDi, 16);
            if (DiModels.Count != diCount)
            {
                DiModels.Clear();
                for (int i = 0; i < diCount; ++i)
                {
                    var name = "DI" + (i % 8 + 1).ToString();
                    // Each DI model gets the shared bit lists and two flags telling whether the
                    // first and second DO groups exist.
                    DiModels.Add(new DiModelIrisDin(i, name, diLogicBitMask_, new bool[] { InOutInfo.countDo > 0, InOutInfo.countDo > 4 }, DiUserNames_[i]));
                }
                var tmpDiModules = new ObservableCollection<DiModuleModelIrisDin>();
                for (int i = 0; i < DiModels.Count / 8; ++i)
                {
                    int i1 = i * 8;
                    tmpDiModules.Add(new DiModuleModelIrisDin()
                    {
                        Name = "Модуль расширения 8DI/4DO - " + (i + 1).ToString(),
                        DiModels = new ObservableCollection<DiModelIrisDin>()
                        {
                            DiModels[i1],
                            DiModels[i1 + 1],
                            DiModels[i1 + 2],
                            DiModels[i1 + 3],
                            DiModels[i1 + 4],
                            DiModels[i1 + 5],
                            DiModels[i1 + 6],
                            DiModels[i1 + 7]
                        }
                    });
                }
                DiModules = tmpDiModules;
            }
            // Counts the blocks beyond the first two. For example, countDi 200 gives 25 blocks and
            // so 23 modules, numbered 3 to 25.
            var dm2Count = InOutInfo.countDi / 8 - 2;
            if (DiDoModules2.Count != dm2Count)
            {
                var tmpDidoModules = new ObservableCollection<SimpleDiDoModule_Model_IrisDin>();
                // Block i covers DI i×8 to i×8+7 and DO i×4 to i×4+3; block 2, for example, covers
                // DI 16–23 and DO 8–11.
                for (int i = 2; i < InOutInfo.countDi / 8; ++i)
                {
                    var i1 = i * 8;
                    var i2 = i * 4;
                    SimpleDiDoModule_Model_IrisDin dm = new SimpleDiDoModule_Model_IrisDin()
                    {
                        Name = "Модуль расширения 8DI/4DO - " + (i + 1).ToString(),
                        DiscreteList1 = new ObservableCollection<SimpleDiscreteModelView>(),
                        DiscreteList2 = new ObservableCollection<SimpleDiscreteModelView>()
                    };
                    for (int j = 0; j < 8; j++)
                        dm.DiscreteList1.Add(new SimpleDiscreteModelView("DI" + (j + 1).ToString(), i1 + j, DiUserNames_[i1 + j]));

                    for (int j = 0; j < 4; j++)
                        dm.DiscreteList2.Add(new SimpleDiscreteModelView("DO" + (j + 1).ToString(), i2 + j, DoUserNames_[i2 + j]));

                    tmpDidoModules.Add(dm);
                }
                DiDoModules2 = tmpDidoModules;
            }

            // Names are reloaded from Configuration after the lists were rebuilt, so new name
            // holders show their stored text.
            UpdateUiFromConfig();

            // Exactly ten values are required: [0] OSCmatDi, [1] MAX_reset, and [2..9] the reset
            // setting of each output in M4_DO_X order. The bit lists are refreshed afterwards.
            int[] maximetrsSettings = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetMaximetersSetting();
            if (maximetrsSettings != null && maximetrsSettings.Length == 10)
            {
                OSCmatDi.Value = maximetrsSettings[0];
                MAX_reset.Value = maximetrsSettings[1];

                M4.DO_Reset.Value = maximetrsSettings[2];
                M4_DO_1.DO_Reset.Value = maximetrsSettings[3];
                M4_DO_2.DO_Reset.Value = maximetrsSettings[4];
                M4_DO_3.DO_Reset.Value = maximetrsSettings[5];
                M4_DO_4.DO_Reset.Value = maximetrsSettings[6];
                M4_DO_5.DO_Reset.Value = maximetrsSettings[7];
                M4_DO_6.DO_Reset.Value = maximetrsSettings[8];
                M4_DO_7.DO_Reset.Value = maximetrsSettings[9];
                updateM4BitMaskUi();
            }

            NotifyBackpacksInfoChanged();
        }

        /// <summary>
        /// Sets the tab visibility flags from the counts, then raises each derived visibility
        /// again. HasAiAo1 and HasAiAo2 also copy their state into MUpdate.Files.
        /// </summary>
        private void NotifyBackpacksInfoChanged()
        {
            if (InOutInfo.countDi > 0 || InOutInfo.countDo > 0)
            {
                IsViewDiDo = true;
            }
            else
            {
                IsViewDiDo = false;
            }
            if (InOutInfo.countAo > 0 || InOutInfo.countAi > 0)
            {
                IsViewAiAo = true;
            }
            else
            {
                IsViewAiAo = false;
            }

            HasBackpackDiDo = HasBackpackDiDo;
            HasAiAo1 = HasAiAo1;
            HasAiAo2 = HasAiAo2;
            IsVisibleBpDo = IsVisibleBpDo;
            IsVisibleBpDo2 = IsVisibleBpDo2;
            IsVisibleAos = IsVisibleAos;
            IsVisibleAis = IsVisibleAis;
        }

        //Формирование интерфейса для подключенных модулей
        private void UpdateRukzakModels(bool[] po, bool[] dataDi, bool[] dataDo, bool isTn, bool isTt, float[] data1, float[] dataPrim, int cosFiBlock, bool? PqState_IsOutside)
        {
            if (IsOffline)
            {
                return;
            }

            // Each output gets only its own DO bit. The loop stops early when dataDo is null or
            // short.
            for (int i = 0; i < M4_DO_X.Count() && (dataDo != null && dataDo.Length > i); ++i)
            {
                M4_DO_X[i].UpdateData(po, dataDi, dataDo[i], isTn, isTt, data1, dataPrim, cosFiBlock, M3.I2n.Value, M3.U2n.Value, PqState_IsOutside);
            }

            //Update DI data
            if (InOutInfo.countDi > 0)
            {
                UpdateDiData(dataDi);
            }

            // Position i in this list is block i + 2, so its DI start at 16 + 8i and its DO at 8 +
            // 4i, the same ranges ReinitRukzakModels assigned.
            for (int i = 0; i < DiDoModules2.Count; ++i)
            {
                int i1 = 16 + i * 8;
                int i2 = 8 + i * 4;

                for (int j = 0; j < DiDoModules2[i].DiscreteList1.Count; ++j)
                {
                    DiDoModules2[i].DiscreteList1[j].State = dataDi[i1 + j];
                }

                for (int j = 0; j < DiDoModules2[i].DiscreteList2.Count; ++j)
                {
                    DiDoModules2[i].DiscreteList2[j].State = dataDo[i2 + j];
                }
            }
        }
        private void UpdateRukzakModelsAiAo()
        {
            if (IsOffline)
            {
                return;
            }

            //Update Aos
            if (InOutInfo.countAo > 0)
            {
                UpdateAosData();
            }

            //Update Ais
            if (InOutInfo.countAi > 0)
            {
                UpdateAisData();
            }
        }

        private void UpdateAosData()
        {
            int[] datas = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAosValues();
            if (datas != null)
            {
                for (int i = 0; i < InOutInfo.countAo && i < AosModels.Count; ++i)
                {
                    // Raw values are hundredths of a percent; for example, 2550 becomes 25.5.
                    AosModels[i].Value_percent = datas[i] / 100.0;
                }
            }
        }
        private void UpdateAisData()
        {
            float[] datas = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAisValuesFloat();
            if (datas != null)
            {
                // Assumes the read returns at least countAi values.
                for (int i = 0; i < InOutInfo.countAi; ++i)
                {
                    AisModels[i].Value_mA = datas[i];
                }
            }

            // One range register per analog module, at 551 and 552. Channel i uses register i / 4,
            // so channel 5 reads 552. A value of 2 clears Is20mA, and any other value sets it.
            ushort[] datas1 = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).ReadRegisters(551, 2);
            if (datas1 != null && datas1.Length == 2)
            {
                for (int i = 0; i < InOutInfo.countAi; ++i)
                {
                    if (datas1[i / 4] == 2)
                        AisModels[i].Is20mA = false;
                    else
                        AisModels[i].Is20mA = true;
                    if (datas != null)
                        AisModels[i].Value_mA = datas[i];
                }
            }

        }
        private void UpdateDiData(bool[] dataDi)
        {
            if (dataDi != null)
            {
                // Bounded by both lengths, so a short read updates only the leading DI.
                for (int i = 0; i < DiModels.Count && i < dataDi.Length; ++i)
                {
                    DiModels[i].DiValue = dataDi[i];
                }
            }
        }

        /// <summary>
        /// Resets the selectable measurement list to 24 unchecked entries, with indices 0–23 in
        /// this fixed order.
        /// </summary>
        public void ReinitUserViewList()
        {
            int id = 0;
            userViewPoList.Clear();
            userViewPoList.Add(new PoDoCheckedModel() { Index = id++, isChecked = false, Name = "Ia" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = id++, isChecked = false, Name = "Ib" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = id++, isChecked = false, Name = "Ic" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = id++, isChecked = false, Name = "Ua" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = id++, isChecked = false, Name = "Ub" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = id++, isChecked = false, Name = "Uc" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = id++, isChecked = false, Name = "Uab" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = id++, isChecked = false, Name = "Ubc" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = id++, isChecked = false, Name = "Uca" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = id++, isChecked = false, Name = "3U0" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = id++, isChecked = false, Name = "f" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = id++, isChecked = false, Name = "CosFi" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = id++, isChecked = false, Name = "P" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = id++, isChecked = false, Name = "Q" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = id++, isChecked = false, Name = "S" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = id++, isChecked = false, Name = "I2" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = id++, isChecked = false, Name = "U2" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = id++, isChecked = false, Name = "3I0" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = id++, isChecked = false, Name = "Pp" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = id++, isChecked = false, Name = "Pg" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = id++, isChecked = false, Name = "Qp" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = id++, isChecked = false, Name = "Qg" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = id++, isChecked = false, Name = "Sp" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = id++, isChecked = false, Name = "Sg" });
        }

        // PcLogModelView

        private PcLogModelView PcLogModelView_ = new PcLogModelView((int)DeviceId.irdin);

        public PcLogModelView PcLogModelView
        {
            get => PcLogModelView_;
            set
            {
                PcLogModelView_ = value;
                NotifyPropertyChanged("PcLogModelView");
            }
        }

        // PqModelView

        private PqModelView PqModelView_ = new PqModelView((int)DeviceId.irdin);

        public PqModelView PqModelView
        {
            get => PqModelView_;
            set
            {
                PqModelView_ = value;
                NotifyPropertyChanged("PqModelView");
            }
        }

        //Model settings user Aio, Di, Do
        #region Model settings user Aio, Di, Do
        #region Names
        //AoMeasPage
        private Setting_Model[] AoUserNames_ = new Setting_Model[8];
        //AiMeasPage
        private Setting_Model[] AiUserNames_ = new Setting_Model[8];
        //BiPo
        private Setting_Model[] DiUserNames_ = new Setting_Model[200];
        //BdPoPage
        private Setting_Model[] DoUserNames_ = new Setting_Model[100];

        #endregion

        #region List input, input output TII, TIC

        //TI Inputs
        private List<ObservableCollection<Setting_Model>> TiUserNames_ = new List<ObservableCollection<Setting_Model>>();
        /// <summary>
        /// One list per input group, in the same order as TiUserNames_.
        /// </summary>
        private List<ObservableCollection<TeleInModel>> TeleInputModels_ = new List<ObservableCollection<TeleInModel>>();

        //TI Outputs
        public List<ObservableCollection<TeleOutModel>> TeleOutputModels_ = new List<ObservableCollection<TeleOutModel>>();
        #endregion

        #endregion
        /// <summary>
        /// Builds everything the other members rely on: telecontrol groups, the M4_DO_X list, DI
        /// collection synchronization, the setting models by index, the AO models, the UI context
        /// and the user-name settings.
        /// </summary>
        public IrisDinModelView()
        {
            #region TeleInput/Output


            // Creates one observable list of inputs and one of names per group. Each name setting
            // marks the configuration as changed, and the Modbus groups are flagged for
            // TeleInModel.
            foreach (var groupInfo in global::Configuration.TeleInput.GroupInfo)
            {
                var listTI = new ObservableCollection<TeleInModel>();
                var listUserNames = new ObservableCollection<Setting_Model>();
                for (uint z1 = 0; z1 < groupInfo.GetSignalCount(); ++z1)
                {
                    var tmpSet = new Setting_Model();
                    tmpSet.PropertyChanged += OnConfigChanged;
                    listUserNames.Add(tmpSet);
                    listTI.Add(new TeleInModel(groupInfo.BaseAddr, z1, groupInfo.GetSignalDefaultName(z1), tmpSet,
                        groupInfo.Group == global::Configuration.TeleInput.InGroups.MBRTU || groupInfo.Group == global::Configuration.TeleInput.InGroups.MBTCP));
                }
                TiUserNames_.Add(listUserNames);
                TeleInputModels_.Add(listTI);
            }

            foreach (var groupInfo in global::Configuration.TeleOutput.GroupInfo)
            {
                var listTI = new ObservableCollection<TeleOutModel>();
                for (uint z1 = 0; z1 < groupInfo.GetSignalCount(); ++z1)
                {
                    // Output models for the Modbus binary and analog groups get the Modbus flag,
                    // and every output marks the configuration as changed.
                    var tmp = new TeleOutModel(groupInfo,
                        z1, groupInfo.Group == global::Configuration.TeleOutput.OutGroups.MB_BINARY || groupInfo.Group == global::Configuration.TeleOutput.OutGroups.MB_ANALOG);
                    tmp.PropertyChanged += OnConfigChanged;
                    listTI.Add(tmp);
                }
                TeleOutputModels_.Add(listTI);
            }

            #endregion

            // This order defines the indices used throughout: M4 is output 0 and M4_DO_7 is output
            // 7.
            M4_DO_X.Add(M4);
            M4_DO_X.Add(M4_DO_1);
            M4_DO_X.Add(M4_DO_2);
            M4_DO_X.Add(M4_DO_3);
            M4_DO_X.Add(M4_DO_4);
            M4_DO_X.Add(M4_DO_5);
            M4_DO_X.Add(M4_DO_6);
            M4_DO_X.Add(M4_DO_7);

            diModels_ = new ObservableCollection<DiModelIrisDin>();

            // Queued on the dispatcher, so synchronization takes effect after the constructor
            // returns. Application.Current must exist.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                System.Windows.Data.BindingOperations.EnableCollectionSynchronization(diModels_, _collectionOfObjectsSync);
            }));

            int id;

            id = 96;
            var tmpSettingsOsc = IrisDinUst.GetSetting(id);
            // Settings 96 and 97 feed bit lists 0 and 1 and are read and written at the same
            // indices by UstToUi and UiToUst.
            OSCmatDi_ = new Setting_Model(id, 0, "", tmpSettingsOsc.LongName, 0, (int)tmpSettingsOsc.Divider, (short)tmpSettingsOsc.AddrMb, tmpSettingsOsc.Dimension, (Setting_Model.EnumUstType)tmpSettingsOsc.TypeUst);

            id = 97;
            tmpSettingsOsc = IrisDinUst.GetSetting(id);
            MAX_reset_ = new Setting_Model(id, 0, "", tmpSettingsOsc.LongName, 0, (int)tmpSettingsOsc.Divider, (short)tmpSettingsOsc.AddrMb, tmpSettingsOsc.Dimension, (Setting_Model.EnumUstType)tmpSettingsOsc.TypeUst);




            // Each output gets this view model as its parent before any settings are loaded.
            for (var i = 0; i < M4_DO_X.Count; ++i) M4_DO_X[i].SetParent(this);

            AiAoIndMeasId = new ObservableCollection<Setting_Model>();
            for (int i = 0; i < 16; ++i)
            {
                id = 450 + i;
                tmpSettingsOsc = IrisDinUst.GetSetting(id);
                AiAoIndMeasId.Add(new Setting_Model(id, 0, "", tmpSettingsOsc.LongName, 0, (int)tmpSettingsOsc.Divider, (short)tmpSettingsOsc.AddrMb, tmpSettingsOsc.Dimension, (Setting_Model.EnumUstType)tmpSettingsOsc.TypeUst));
            }
            #region MeasPage 8AI
            for (int i = 0; i < 8; ++i)
            {
                id = 466 + i;
                tmpSettingsOsc = IrisDinUst.GetSetting(id);
                // Range bounds are converted to display units with min_ = Min / Divider; for
                // example, Min 40 and Divider 10 give 4.
                AiMeasMinP_[i] = new Setting_Model(id, 0, "", tmpSettingsOsc.LongName, 0, (int)tmpSettingsOsc.Divider, (short)tmpSettingsOsc.AddrMb, tmpSettingsOsc.Dimension, (Setting_Model.EnumUstType)tmpSettingsOsc.TypeUst)
                { min_ = tmpSettingsOsc.Min / tmpSettingsOsc.Divider, max_ = (tmpSettingsOsc.Max) / (tmpSettingsOsc.Divider) };
                AiMeasMinP_[i].authorization = checkedPass;

                id = 474 + i;
                tmpSettingsOsc = IrisDinUst.GetSetting(id);
                AiMeasMaxP_[i] = new Setting_Model(id, 0, "", tmpSettingsOsc.LongName, 0, (int)tmpSettingsOsc.Divider, (short)tmpSettingsOsc.AddrMb, tmpSettingsOsc.Dimension, (Setting_Model.EnumUstType)tmpSettingsOsc.TypeUst)
                { min_ = tmpSettingsOsc.Min / tmpSettingsOsc.Divider, max_ = (tmpSettingsOsc.Max) / (tmpSettingsOsc.Divider) };
                AiMeasMaxP_[i].authorization = checkedPass;

                id = 482 + i;
                tmpSettingsOsc = IrisDinUst.GetSetting(id);
                AiMeasMinS_[i] = new Setting_Model(id, 0, "", tmpSettingsOsc.LongName, 0, (int)tmpSettingsOsc.Divider, (short)tmpSettingsOsc.AddrMb, tmpSettingsOsc.Dimension, (Setting_Model.EnumUstType)tmpSettingsOsc.TypeUst)
                { min_ = tmpSettingsOsc.Min / tmpSettingsOsc.Divider, max_ = (tmpSettingsOsc.Max) / (tmpSettingsOsc.Divider) };
                AiMeasMinS_[i].authorization = checkedPass;

                id = 490 + i;
                tmpSettingsOsc = IrisDinUst.GetSetting(id);
                AiMeasMaxS_[i] = new Setting_Model(id, 0, "", tmpSettingsOsc.LongName, 0, (int)tmpSettingsOsc.Divider, (short)tmpSettingsOsc.AddrMb, tmpSettingsOsc.Dimension, (Setting_Model.EnumUstType)tmpSettingsOsc.TypeUst)
                { min_ = tmpSettingsOsc.Min / tmpSettingsOsc.Divider, max_ = (tmpSettingsOsc.Max) / (tmpSettingsOsc.Divider) };
                AiMeasMaxS_[i].authorization = checkedPass;

                id = 498 + i;
                tmpSettingsOsc = IrisDinUst.GetSetting(id);
                AiMeasDp_[i] = new Setting_Model(id, 0, "", tmpSettingsOsc.LongName, 0, (int)tmpSettingsOsc.Divider, (short)tmpSettingsOsc.AddrMb, tmpSettingsOsc.Dimension, (Setting_Model.EnumUstType)tmpSettingsOsc.TypeUst)
                { min_ = tmpSettingsOsc.Min / tmpSettingsOsc.Divider, max_ = (tmpSettingsOsc.Max) / (tmpSettingsOsc.Divider) };
                AiMeasDp_[i].authorization = checkedPass;

                id = 506 + i;
                tmpSettingsOsc = IrisDinUst.GetSetting(id);
                // The text setting gets no range bounds, unlike the other AI settings.
                AiMeasText_[i] = new Setting_Model(id, 0, "", tmpSettingsOsc.LongName, 0, (int)tmpSettingsOsc.Divider, (short)tmpSettingsOsc.AddrMb, tmpSettingsOsc.Dimension, (Setting_Model.EnumUstType)tmpSettingsOsc.TypeUst);
                AiMeasText_[i].authorization = checkedPass;
            }

            #endregion

            #region MeasPage 8Ao
            for (int i = 0; i < 8; ++i)
            {
                id = 546 + i;
                tmpSettingsOsc = IrisDinUst.GetSetting(id);
                AoMeasId_[i] = new Setting_Model(id, 0, "", tmpSettingsOsc.LongName, 0, (int)tmpSettingsOsc.Divider, (short)tmpSettingsOsc.AddrMb, tmpSettingsOsc.Dimension, (Setting_Model.EnumUstType)tmpSettingsOsc.TypeUst);
                AoMeasId_[i].authorization = checkedPass;

                id = 514 + i;
                tmpSettingsOsc = IrisDinUst.GetSetting(id);
                AoMeasMinP_[i] = new Setting_Model(id, 0, "", tmpSettingsOsc.LongName, 0, (int)tmpSettingsOsc.Divider, (short)tmpSettingsOsc.AddrMb, tmpSettingsOsc.Dimension, (Setting_Model.EnumUstType)tmpSettingsOsc.TypeUst)
                { min_ = tmpSettingsOsc.Min / tmpSettingsOsc.Divider, max_ = (tmpSettingsOsc.Max) / (tmpSettingsOsc.Divider) };
                AoMeasMinP_[i].authorization = checkedPass;

                id = 522 + i;
                tmpSettingsOsc = IrisDinUst.GetSetting(id);
                AoMeasMaxP_[i] = new Setting_Model(id, 0, "", tmpSettingsOsc.LongName, 0, (int)tmpSettingsOsc.Divider, (short)tmpSettingsOsc.AddrMb, tmpSettingsOsc.Dimension, (Setting_Model.EnumUstType)tmpSettingsOsc.TypeUst)
                { min_ = tmpSettingsOsc.Min / tmpSettingsOsc.Divider, max_ = (tmpSettingsOsc.Max) / (tmpSettingsOsc.Divider) };
                AoMeasMaxP_[i].authorization = checkedPass;

                id = 530 + i;
                tmpSettingsOsc = IrisDinUst.GetSetting(id);
                AoMeasMinS_[i] = new Setting_Model(id, 0, "", tmpSettingsOsc.LongName, 0, (int)tmpSettingsOsc.Divider, (short)tmpSettingsOsc.AddrMb, tmpSettingsOsc.Dimension, (Setting_Model.EnumUstType)tmpSettingsOsc.TypeUst)
                { min_ = tmpSettingsOsc.Min / tmpSettingsOsc.Divider, max_ = (tmpSettingsOsc.Max) / (tmpSettingsOsc.Divider) };
                AoMeasMinS_[i].authorization = checkedPass;

                id = 538 + i;
                tmpSettingsOsc = IrisDinUst.GetSetting(id);
                AoMeasMaxS_[i] = new Setting_Model(id, 0, "", tmpSettingsOsc.LongName, 0, (int)tmpSettingsOsc.Divider, (short)tmpSettingsOsc.AddrMb, tmpSettingsOsc.Dimension, (Setting_Model.EnumUstType)tmpSettingsOsc.TypeUst)
                { min_ = tmpSettingsOsc.Min / tmpSettingsOsc.Divider, max_ = (tmpSettingsOsc.Max) / (tmpSettingsOsc.Divider) };
                AoMeasMaxS_[i].authorization = checkedPass;

                AoUserNames_[i] = new Setting_Model();
                AoUserNames_[i].PropertyChanged += OnConfigChanged;

                // Each AO model takes the AO settings of its channel and its user-name setting.
                // Names repeat per module as AO1–AO4.
                AosModels.Add(new AosModel2(i, "AO" + ((i % 4) + 1).ToString(),
                    AoMeasId_[i], AoMeasMinS_[i], AoMeasMaxS_[i], AoMeasMinP_[i], AoMeasMaxP_[i], AoUserNames_[i]) { authorization = checkedPass });
            }

            //Input current modules
            for (int i = 0; i < 2; ++i)
            {
                id = 559 + i;
                tmpSettingsOsc = IrisDinUst.GetSetting(id);
                isAC_[i] = new Setting_Model(id, 0, "", tmpSettingsOsc.LongName, 0, (int)tmpSettingsOsc.Divider, (short)tmpSettingsOsc.AddrMb, tmpSettingsOsc.Dimension, (Setting_Model.EnumUstType)tmpSettingsOsc.TypeUst);
                isAC_[i].authorization = checkedPass;
            }

            #endregion

            M5.SetParent(this);
            MUpdate.SetParent(this);
            // Taken before updateM4BitMaskUi, which posts to it. The posted rebuild runs later,
            // after the constructor has finished.
            uiContext = SynchronizationContext.Current;
            updateM4BitMaskUi();
            // 200 DI names and 100 DO names, matching the fixed sizes GetDiNames and GetDoNames
            // return.
            for (int i = 0; i < 200; ++i)
            {
                DiUserNames_[i] = new Setting_Model();
                DiUserNames_[i].PropertyChanged += OnConfigChanged;
            }
            for (int i = 0; i < 100; ++i)
            {
                DoUserNames_[i] = new Setting_Model();
                DoUserNames_[i].PropertyChanged += OnConfigChanged;
                // Only the first eight DO names are linked to output models.
                if (i < M4_DO_X.Count)
                {
                    M4_DO_X[i].DoUserNameUst = DoUserNames_[i];
                }
            }
            for (int i = 0; i < 8; ++i)
            {
                AiUserNames_[i] = new Setting_Model();
                AiUserNames_[i].PropertyChanged += OnConfigChanged;
            }

            #region Blocking with error

            id = 556;
            tmpSettingsOsc = IrisDinUst.GetSetting(id);
            // Unlike the other settings, this one is a ModelSetting built from the range, step and
            // divider of setting 556.
            BlockFlByErr_ = new ModelSetting(id, tmpSettingsOsc.Min, tmpSettingsOsc.Max,
                                               tmpSettingsOsc.Step, tmpSettingsOsc.Divider, false, "", 0);
            id = 557;
            tmpSettingsOsc = IrisDinUst.GetSetting(id);
            SYS_INDICATION_TYPE_ = new Setting_Model(id, 0, "", tmpSettingsOsc.LongName, 0, (int)tmpSettingsOsc.Divider, (short)tmpSettingsOsc.AddrMb, tmpSettingsOsc.Dimension, (Setting_Model.EnumUstType)tmpSettingsOsc.TypeUst);
            #endregion
        }
    }
}
