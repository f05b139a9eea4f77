/*
 * Keeps a set of child view models in step with a device reached through Global.modbusClient's
 * memory map. InitValueUst reads the whole settings array once, or builds one locally when
 * offline, and copies each entry into M3 to M8. It then links every setting back to this object
 * through SetMvCommon. StartUpdateThread runs a polling loop that refreshes the page chosen by
 * ActiveModel, counts failed passes to trigger a serial reset or reconnect, and runs a separate
 * clock loop. The rukzak type read from the device sets the DI/DO/AO counts, the DI list rebuilt
 * on the UI thread, and six DI bit-mask lists; settings can also be exported to and read back from
 * an XML file.
 */
using IRIS.Model;
using IRIS.Controls;
using IRIS.ModelView.IrisBase;
using Microsoft.Win32;
using Modbus.ModbusClientNS;
using Modbus.MemoryMap;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Windows;
using System.Xml;
using Forms = System.Windows.Forms;


namespace IRIS.ModelView.IrisBase
{
     public class IrisBaseModelView: BaseIrisModelView
    {
        /// <summary>
        /// Chooses the branch of the switch in UpdateCurrentModel that runs on each pass; any value
        /// not matching a listed Global.MODEL_ constant falls to the default firmware check.
        /// </summary>
        public int ActiveModel = 0;
        public bool Is120Model = false;
        /// <summary>
        /// Rukzak type code, written by GetTypeRukzakAuto during DI/DO polling or set to 0 offline;
        /// BackPackHelper turns it into the DI, DO and AO counts used below.
        /// </summary>
        int typeRukzak_ = 0;

        /// <summary>
        /// A successful pass caps this back down to 3 if it was raised, so larger values only last
        /// until the device answers again.
        /// </summary>
        public int countTryUpdate = 3;   // попытки обращения к устройству

        /// <summary>
        /// Filled together by updateDiCountByRukzType from typeRukzak_; currentCountDi sizes
        /// DiModels and the bit masks (one more than it) and currentCountAos bounds UpdateAosData.
        /// </summary>
        private int currentCountDo = 0;
        private int currentCountDi = 0;
        private int currentCountAos = 0;

        const int INTERNAL_DIN_COUNT = 1;
        // Authorization
        public delegate bool dEvent();
        public delegate bool dEvent1(bool param);
        /// <summary>
        /// Signature of the handler asked what to do after repeated poll failures.
        /// </summary>
        public delegate SostMessage dEventMessage();

        /// <summary>
        /// Invoked on the polling thread, not the UI thread, once consecutive failures reach
        /// countTryUpdate; only an SM_Repeat answer leads to a reconnect.
        /// </summary>
        public dEventMessage eventsSoptMb;
        /// <summary>
        /// Called by startAuthorization; when no handler is attached, authorization reports false.
        /// </summary>
        public dEvent EventAuthorization;

        /// <summary>
        /// Set through SetDiGrid and rebuilt by ReinitRukzakModels.
        /// </summary>
        private Grid diGrid;

        private Grid poDoGrid;
        private Grid poDoSecondaryGrid;

        // Uso-5 support
        private bool isDevFuncCodeTelemetry = false;
        /// <summary>
        /// Set in InitValueUst to true when the SETTING_DEVFUNC_TYPE entry is non-zero;
        /// notification is raised only on an actual change.
        /// </summary>
        public bool IsDevFuncCodeTelemetry 
        {
            get { return isDevFuncCodeTelemetry; }
            set 
            {
                if (isDevFuncCodeTelemetry != value)
                {
                    isDevFuncCodeTelemetry = value;
                    NotifyPropertyChangedNew("IsDevFuncCodeTelemetry");
                }
            }
        }
        private bool showFormattingButton = false;
        /// <summary>
        /// Like IsDevFuncCodeTelemetry, raises change notification only when the value actually
        /// differs.
        /// </summary>
        public bool ShowFormattingButton
        {
            get { return showFormattingButton; }
            set
            {
                if (showFormattingButton != value)
                {
                    showFormattingButton = value;
                    NotifyPropertyChangedNew("ShowFormattingButton");
                }
            }
        }
        
        //Рюкзак модели
        //AOS
        private ObservableCollection<AosModel> aosModels_ = new ObservableCollection<AosModel>();

        /// <summary>
        /// Replacing the collection notifies binders; ReinitRukzakModels clears it in place, and
        /// UpdateAosData indexes into it up to currentCountAos.
        /// </summary>
        public ObservableCollection<AosModel> AosModels
        {
            get { return aosModels_; }
            set
            {
                
                aosModels_ = value;
                NotifyPropertyChangedNew("AosModels");
            }
        }

        //Digital inputs
        private ObservableCollection<DiModel> diModels_;

        /// <summary>
        /// Rebuilt by ReinitRukzakModels as one entry named "DI" followed by DI1 to DIn, where n is
        /// currentCountDi.
        /// </summary>
        public ObservableCollection<DiModel> DiModels
        {
            get { return diModels_; }
            set
            {
                diModels_ = value;
                NotifyPropertyChangedNew("DiModels");
            }
        }

        /// <summary>
        /// Six lists in a fixed order: 0 for OSCmatDi_, 1 for MAX_reset_, 2 for M4.DO_Reset, 3 to 5
        /// for DO_Reset of M4_DO_1 to M4_DO_3. The six properties below read them by that index,
        /// and updateM4BitMaskUi_ replaces and refills all six together.
        /// </summary>
        private List<ObservableCollection<BitModel>> diLogicBitMask_ = new List<ObservableCollection<BitModel>>() { new ObservableCollection<BitModel>(), new ObservableCollection<BitModel>(), new ObservableCollection<BitModel>(), new ObservableCollection<BitModel>(), new ObservableCollection<BitModel>(), new ObservableCollection<BitModel>() };
        
        /// <summary>
        /// The setters of these six properties ignore the assigned value and only raise change
        /// notification; updateM4BitMaskUi_ assigns each to itself so bindings pick up the replaced
        /// list.
        /// </summary>
        public ObservableCollection<BitModel> StartOscBitMask 
        {
            get { return diLogicBitMask_[0]; }
            set
            {
                NotifyPropertyChangedNew("StartOscBitMask");
            }
        }

        public ObservableCollection<BitModel> ResetMaxBitMask
        {
            get { return diLogicBitMask_[1]; }
            set
            {
                NotifyPropertyChangedNew("ResetMaxBitMask");
            }
        }
        
        public ObservableCollection<BitModel> ResetDoBitMask
        {
            get { return diLogicBitMask_[2]; }
            set
            {
                NotifyPropertyChangedNew("ResetDoBitMask");
            }
        }

        public ObservableCollection<BitModel> ResetDo1BitMask
        {
            get { return diLogicBitMask_[3]; }
            set
            {
                NotifyPropertyChangedNew("ResetDo1BitMask");
            }
        }

        public ObservableCollection<BitModel> ResetDo2BitMask
        {
            get { return diLogicBitMask_[4]; }
            set
            {
                NotifyPropertyChangedNew("ResetDo2BitMask");
            }
        }

        public ObservableCollection<BitModel> ResetDo3BitMask
        {
            get { return diLogicBitMask_[5]; }
            set
            {
                NotifyPropertyChangedNew("ResetDo3BitMask");
            }
        }

        /// <summary>
        /// Computed on each read from typeRukzak_; the setter only notifies, and the TypeRukzak
        /// setter raises notification for all three visibility flags.
        /// </summary>
        public bool IsVisibleAos
        {
            get
            {
                return BackPackHelper.GetCountAo(typeRukzak_) > 0;
            }
            set
            {
                NotifyPropertyChangedNew("IsVisibleAos");
            }
        }

        public bool IsVisibleBpDi
        {
            get
            {
                return BackPackHelper.GetCountDi(typeRukzak_) > 0;
            }
            set
            {
                NotifyPropertyChangedNew("IsVisibleBpDi");
            }
        }

        public bool IsVisibleBpDo
        {
            get { 
                return BackPackHelper.GetCountDo(typeRukzak_) > 0; 
            }
            set
            {
                NotifyPropertyChangedNew("IsVisibleBpDo");
            }
        }

        /// <summary>
        /// Assigning it also pushes the value to M4.TypeRukzak; UpdateDiDoModel and InitValueUst
        /// first write typeRukzak_ and then assign the same value here to publish it.
        /// </summary>
        public int TypeRukzak
        {
            get 
            {                
                return typeRukzak_; 
            }
            set 
            {
                typeRukzak_ = value;
                NotifyPropertyChanged("TypeRukzak");
                NotifyPropertyChanged("IsVisibleAos");
                NotifyPropertyChanged("IsVisibleBpDi");
                NotifyPropertyChanged("IsVisibleBpDo");
                M4.TypeRukzak = typeRukzak_;
            }
        }

        protected M6_IrisBase_CommModelView m6_ = new M6_IrisBase_CommModelView();
        public M6_IrisBase_CommModelView M6
        {
            get
            {
                return m6_;
            }
            set
            {
                m6_ = value;
                NotifyPropertyChanged("M6");
            }
        }


        /// <summary>
        /// Must be called before ReinitRukzakModels first runs, because that method clears and
        /// refills this grid and would throw a NullReferenceException on a null one.
        /// </summary>
        public void SetDiGrid(Grid grid)
        {
            diGrid = grid;
        }

        /// <summary>
        /// Starts at -1 so the first DI/DO poll sees a change, unless the type read is itself -1,
        /// and builds the DI list and bit masks.
        /// </summary>
        int oldTypeRukzak = -1;
        /// <summary>
        /// oldDateTime and secondsToSync are reset by StartUpdateThread; AddOneSecondToDateTime
        /// advances them only after SaveOldTime has stored a time.
        /// </summary>
        DateTime oldDateTime = DateTime.Now;
        int secondsToSync = 10;

        private bool isNotLockTabItem_ = true;

        private bool isViewDiDo_ = true;

        public UserView_ModelView userModelView = new UserView_ModelView();

        /// <summary>
        /// Both threads are created anew by each StartUpdateThread call and stopped through
        /// CloseThreadUpdate.
        /// </summary>
        private Thread UpdateDataThread_, UpdateDateTimeThread_;
        /// <summary>
        /// Loop flag of UpdateDateTime; isSavedOldDateTime gates AddOneSecondToDateTime.
        /// </summary>
        private bool IsStopUpdateDateTime = false;
        private bool isSavedOldDateTime = false;

        /// <summary>
        /// updateM4BitMaskUi posts to this context so the bit-mask lists are rebuilt on the thread
        /// that created this object, even when the call comes from the polling thread.
        /// </summary>
        SynchronizationContext uiContext;

        /// <summary>
        /// Builds the indicator setting and the two DI-mask settings from the IrisBaseUst table,
        /// links child models back to this object, and queues the first bit-mask build.
        /// </summary>
        public IrisBaseModelView()
        {
            diModels_ = new ObservableCollection<DiModel>();

            // Min, max, step and divider all come from the same SETTING_IND_BRIGHT table entry,
            // looked up once per argument.
            BlinkIndicator_ = new ModelSetting(Modbus.MemoryMap.MemoryMapDevice.SETTING_IND_BRIGHT,
                Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(Modbus.MemoryMap.MemoryMapDevice.SETTING_IND_BRIGHT).Min,
                Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(Modbus.MemoryMap.MemoryMapDevice.SETTING_IND_BRIGHT).Max,
                Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(Modbus.MemoryMap.MemoryMapDevice.SETTING_IND_BRIGHT).Step,
                Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(Modbus.MemoryMap.MemoryMapDevice.SETTING_IND_BRIGHT).Divider);

            // OSCmatDi_ and MAX_reset_ start at value 0 and take divider, Modbus address,
            // dimension and type from the table; they must exist before updateM4BitMaskUi_ creates
            // BitModel entries bound to them.
            int id = Modbus.MemoryMap.MemoryMapDevice.SETTING_OSCIL_START_MAT_DISCRETE_INPUT;
            var st = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
            OSCmatDi_ = new Setting_Model(id, 0, "", st.LongName, 0, (int)st.Divider, (short)st.AddrMb, st.Dimension, (Setting_Model.EnumUstType)st.TypeUst);


            id = Modbus.MemoryMap.MemoryMapDevice.SETTING_OSCIL_MAXIMETR_RESET;
            st = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
            MAX_reset_ = new Setting_Model(id, 0, "", st.LongName, 0, (int)st.Divider, (short)st.AddrMb, st.Dimension, (Setting_Model.EnumUstType)st.TypeUst);

            // SetParent gives M4, the three extra DO models, M5 and MUpdate a reference back to
            // this object.
            M4.SetParent(this);
            M4_DO_1.SetParent(this);
            M4_DO_2.SetParent(this);
            M4_DO_3.SetParent(this);
            M5.SetParent(this);
            MUpdate.SetParent(this);

            // Needs a thread that has a synchronization context, such as the UI thread; a null
            // context makes the Post in updateM4BitMaskUi throw a NullReferenceException.
            uiContext = SynchronizationContext.Current;

            // Queued rather than run inline, so the six lists are filled when the captured context
            // next processes its queue.
            updateM4BitMaskUi();
        }

        /// <summary>
        /// Callable from any thread, since it only queues updateM4BitMaskUi_ on the captured
        /// context.
        /// </summary>
        private void updateM4BitMaskUi()
        {
            uiContext.Post(updateM4BitMaskUi_, null);
        }

        /// <summary>
        /// Rebuilds the six lists only when their size no longer equals 1 + currentCountDi, and
        /// then refreshes each bit from its setting on every call. Example: with currentCountDi 4
        /// each list gets bits 0 to 4; if the count later drops to 0, all six are replaced by
        /// one-bit lists.
        /// </summary>
        private void updateM4BitMaskUi_(object o)
        {
            // Checking list 0 alone is enough, because all six are rebuilt together to the same
            // length.
            if (diLogicBitMask_[0].Count != (1 + currentCountDi))
            {
                for (int j = 0; j < diLogicBitMask_.Count; j++)
                {
                    // New instances replace the old ones, so bindings to the old collections are
                    // only refreshed by the self-assignments below.
                    diLogicBitMask_[j] = new ObservableCollection<BitModel>();
                }

                // Bit 0 plus one bit per rukzak DI gives the same count as DiModels after
                // ReinitRukzakModels.
                for (int i = 0; i < 1 + currentCountDi; i++)
                {
                    diLogicBitMask_[0].Add(new BitModel(i, OSCmatDi_));
                    diLogicBitMask_[1].Add(new BitModel(i, MAX_reset_));
                    diLogicBitMask_[2].Add(new BitModel(i, M4.DO_Reset));
                    diLogicBitMask_[3].Add(new BitModel(i, M4_DO_1.DO_Reset));
                    diLogicBitMask_[4].Add(new BitModel(i, M4_DO_2.DO_Reset));
                    diLogicBitMask_[5].Add(new BitModel(i, M4_DO_3.DO_Reset));
                }

                StartOscBitMask = StartOscBitMask;
                ResetMaxBitMask = ResetMaxBitMask;
                ResetDoBitMask = ResetDoBitMask;
                ResetDo1BitMask = ResetDo1BitMask;
                ResetDo2BitMask = ResetDo2BitMask;
                ResetDo3BitMask = ResetDo3BitMask;
            }
            // Runs even when sizes are unchanged, so new setting values, such as those loaded in
            // UpdateDiDoModel, reach every bit.
            foreach (var item in diLogicBitMask_)
            {
                foreach (var bit in item)
                {
                    bit.UpdateBySetting();
                }
            }
        }


        /// <summary>
        /// Starts two background STA threads, the polling loop and the clock loop; being background
        /// threads, they do not keep the process alive on exit.
        /// </summary>
        public void StartUpdateThread()
        {
            // Cleared before the thread starts, so the loop's first check does not return at once.
            IsStopThreadUpdate = false;
            UpdateDataThread_ = new Thread(new ThreadStart(this.UpdateCurrentModel));
            UpdateDataThread_.SetApartmentState(ApartmentState.STA);
            UpdateDataThread_.IsBackground = true;
            UpdateDataThread_.Start();

            // Resets the clock bookkeeping before the clock thread starts.
            oldDateTime = DateTime.Now;
            secondsToSync = 10;

            IsStopUpdateDateTime = false;
            isSavedOldDateTime = false;
            UpdateDateTimeThread_ = new Thread(new ThreadStart(this.UpdateDateTime));
            UpdateDateTimeThread_.SetApartmentState(ApartmentState.STA);
            UpdateDateTimeThread_.IsBackground = true;
            UpdateDateTimeThread_.Start();
           
        }

        /// <summary>
        /// Finalizer path that runs the same shutdown as CloseThreadUpdate.
        /// </summary>
        ~IrisBaseModelView()
        {
            CloseThreadUpdate();
        }

        /// <summary>
        /// Sets each stop flag before aborting its thread and also tells MUpdate to stop its own
        /// threads; the null-conditional calls allow it to run before StartUpdateThread ever did.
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
        /// Only M5 is cleared here.
        /// </summary>
        public void ResetAllModelView()
        {
            M5.Clear();
        }

        private void SaveOldTime(DateTime dateTime)
        {
            oldDateTime = dateTime;
            isSavedOldDateTime = true;
        }

        /// <summary>
        /// Each call moves the stored time forward one second, pushes it to Global.SetTimeIris and
        /// counts the call in secondsToSync; nothing happens until SaveOldTime has run.
        /// </summary>
        private void AddOneSecondToDateTime()
        {
            if (isSavedOldDateTime)
            {
                oldDateTime = oldDateTime.AddSeconds(1);
                Global.SetTimeIris(oldDateTime);
                secondsToSync += 1;
            }
        }

        /// <summary>
        /// Clock thread: every 100 ms it asks Global to refresh the device time from local time,
        /// until IsStopUpdateDateTime is set or the thread is aborted.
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
        /// Callers must set typeRukzak_ first, since all three counts are read from it.
        /// </summary>
        private void updateDiCountByRukzType()
        {
            currentCountDo = (BackPackHelper.GetCountDo(typeRukzak_));
            currentCountDi = (BackPackHelper.GetCountDi(typeRukzak_));
            currentCountAos = (BackPackHelper.GetCountAo(typeRukzak_));
        }

        /// <summary>
        /// One polling pass for the DI/DO page. It reads PO, DI, DO, the TN/TT flags and the
        /// secondary and primary AOS values from the memory map and feeds them to M4. It then
        /// re-reads the rukzak type and, when that changed, rebuilds the DI list on the UI thread
        /// and reloads the six DI-mask settings.
        /// </summary>
        private void UpdateDiDoModel()
        {
            // One-shot flag: it is cleared here, so M4.UpdateSettings runs once per activation
            // rather than on every pass.
            if (IsNewActiveModel)
            {
                IsNewActiveModel = false;
                M4.UpdateSettings();
            }

            Int32 state = 0;
            Boolean[] dataDi = null, dataDo = null;

            // The memory map is cast to MMIrisBase for GetPO, and any other map type throws
            // InvalidCastException, which the polling loop's catch counts as a failed pass; GetPO
            // also returns a state word that is passed on to M4.
            bool[] po = ((Modbus.MemoryMap.MemoryMapDevice.MMIrisBase)Global.modbusClient.GetMemMap()).GetPO(out state);
            dataDi = Global.modbusClient.GetMemMap().GetDI();
            dataDo = Global.modbusClient.GetMemMap().GetDO();

            // A setting above 0 counts as on; the same rule is used for TT after the 10 ms gap.
            bool isTn = Global.modbusClient.GetMemMap().GetUst(Modbus.MemoryMap.MemoryMapDevice.SETTING_TN) > 0;
            System.Threading.Thread.Sleep(10);
            bool isTt = Global.modbusClient.GetMemMap().GetUst(Modbus.MemoryMap.MemoryMapDevice.SETTING_TT) > 0;

            float[] data1 = Global.modbusClient.GetMemMap().GetAOSSecondary(); 
            float[] dataPrim = Global.modbusClient.GetMemMap().GetAOSPrimary();
            // M4 is updated only when at least one DO value came back, and only dataDo[0] is
            // passed.
            if (dataDo != null && dataDo.Length > 0)
            {
                M4.UpdateData(po, dataDi, dataDo[0], isTn, isTt, data1,dataPrim, state, M3.I2n.Value, M3.U2n.Value);
            }

            // The ref call may overwrite typeRukzak_ directly, so the counts are recomputed right
            // after it.
            Global.modbusClient.GetMemMap().GetTypeRukzakAuto(ref typeRukzak_);

            updateDiCountByRukzType();

            if (typeRukzak_ != oldTypeRukzak)
            {
                oldTypeRukzak = typeRukzak_;

                // Invoke blocks the polling thread until the UI thread has rebuilt the DI list;
                // when Application.Current is null the rebuild is skipped.
                System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                    {
                        ReinitRukzakModels(IsOffline);
                    });
                // Сохраняем значения для сдвоений
                int[] arrRes = Global.modbusClient.GetMemMap().GetMaximetersSetting();
                // Index mapping: 0 OSCmatDi, 1 MAX_reset, 2 to 4 DO_Reset of M4_DO_1 to M4_DO_3, 5
                // M4.DO_Reset, which differs from the list order in diLogicBitMask_. Any other
                // length leaves these values and the bit masks as they were.
                if (arrRes.Length == 6)
                {
                    OSCmatDi.Value = arrRes[0];
                    MAX_reset.Value = arrRes[1];

                    M4_DO_1.DO_Reset.Value = arrRes[2];
                    M4_DO_2.DO_Reset.Value = arrRes[3];
                    M4_DO_3.DO_Reset.Value = arrRes[4];
                    M4.DO_Reset.Value = arrRes[5];
                    updateM4BitMaskUi();
                }

                // Publishes the new type through the property, which notifies the visibility flags
                // and updates M4.TypeRukzak.
                TypeRukzak = typeRukzak_;
            }

            UpdateRukzakModels(po, dataDi, dataDo, isTn, isTt, data1, dataPrim, state);
        }

        /// <summary>
        /// A DateTime of 100 ticks or fewer, such as default(DateTime) with 0 ticks, is not applied
        /// to the device time.
        /// </summary>
        private void SetTimeIrisFromModbus()
        {
            DateTime dateTime = Global.modbusClient.GetMemMap().GetDateTime();
            if (dateTime.Ticks > 100)
            {
                Global.SetTimeIris(dateTime);
            }
        }

        /// <summary>
        /// Polling loop. On each pass that is not offline, paused or outside the device window, it
        /// reads device state, syncs the time, refreshes the page chosen by ActiveModel, and counts
        /// consecutive invalid passes. Exceptions count as invalid and add a one-second wait. It
        /// returns only when IsStopThreadUpdate is seen at the top of a pass.
        /// </summary>
        private void UpdateCurrentModel()
        {
            int countNotValid = 0;
            bool isResetSerial = false;
            while (true)
            {
                if (IsStopThreadUpdate)
                {
                    return;
                }
                try
                {
                    bool isUpdateValid = true;
                    // While idle the loop still wakes every second, so the stop flag is checked at
                    // least that often.
                    if (IsOffline || !Global.IsIrisWindow || IsPauseThreadUpdate || IsPauseThreadUpdate1)
                    {
                        Thread.Sleep(1000);
                    }
                    else
                    {
                        // A null state marks the pass invalid, but the page refresh below still
                        // runs.
                        Modbus.MemoryMap.MMBaseDevice.DevState val = Global.modbusClient.GetMemMap().GetDevState();
                        System.Threading.Thread.Sleep(10);

                        if (val != null)
                        {
                            // Access level 0 ends settings-write mode, and level 1 or below ends
                            // calibration-write mode; for example, level 1 clears IsWriteCalibr
                            // but keeps IsWriteUst.
                            if (val.AccessLevel == 0 && IsWriteUst)
                            {
                                IsWriteUst = false;
                            }

                            if (val.AccessLevel <= 1 && IsWriteCalibr)
                            {
                                IsWriteCalibr = false;
                            }



                            // Global.UD and the diagnostic word change only when a non-null state
                            // was read.
                            Global.UD = val.AccessLevel;
                            Global.UpdateDiagInfo(Global.DEV_IRIS, val.SelfDiagWord);
                           
                        }
                        else
                        {
                            isUpdateValid = false;
                        }

                        SetTimeIrisFromModbus();
                        System.Threading.Thread.Sleep(10);
                        // Each branch sleeps after its refresh, which sets the poll period: 1 s
                        // for most pages, 1.5 s for MODEL_OSCIL, and for MODEL_INFO only the two
                        // 10 ms gaps above.
                        switch (ActiveModel)
                        {
                            
                            // This branch never sets isUpdateValid, so an info pass fails only
                            // through a null state or an exception; U2nom and I2nom come from M3
                            // as last loaded.
                            case Global.MODEL_INFO:
                                M1.SetDTProductionDevice(Global.modbusClient.GetMemMap().GetDateTimeProductionDevice());
                                M1.SetDTProductionPO(Global.modbusClient.GetMemMap().GetDateTimeProductionPO());
                                M1.VershionPo = Global.modbusClient.GetMemMap().GetVersionPO();
                                M1.VershionBle = Global.modbusClient.GetMemMap().GetVersionBLE();
                                var ibpIdev = M1.GetInfodeviceMask();
                                ibpIdev.U2nom = M3.U2n.Value;
                                ibpIdev.I2nom = M3.I2n.Value;
                                M1.SetInfoDevice(ibpIdev);
                                break;
                            case Global.MODEL_SETTINGS_BASE:
                                // The backing field m3_ is passed by ref, so M2 may replace the M3
                                // instance; such a replacement does not go through the M3 setter
                                // and raises no notification.
                                isUpdateValid = M2.UpdateData(ref m3_);
                                System.Threading.Thread.Sleep(1000);
                                break;
                            case Global.MODEL_D0:
                                UpdateDiDoModel();
                                System.Threading.Thread.Sleep(1000);
                                break;
                            case Global.MODEL_OSCIL:
                                // Secondary nominals from M3, the name from M6 and the serial
                                // number are passed again on every pass.
                                isUpdateValid = M5.Update(M3.I2n.Value, M3.U2n.Value, M6.BlName, DeviceData.SerialNum.ToString());
                                System.Threading.Thread.Sleep(1500);
                                break;

                            case Global.MODEL_UPDATE:
                                isUpdateValid = MUpdate.UpdateData();
                                System.Threading.Thread.Sleep(1000);
                                break;
                            default:
                                isUpdateValid = Global.modbusClient.GetMemMap().checkIsFirmware();
                                System.Threading.Thread.Sleep(1000);
                                break;
                        }
                        // A valid pass clears the failure counter and caps countTryUpdate at 3.
                        if (isUpdateValid)
                        {
                            countNotValid = 0;
                            isResetSerial = false;
                            if (countTryUpdate > 3)
                            {
                                countTryUpdate = 3;
                            }
                        }
                        else
                        {
                            countNotValid++;
                        }
                        // Example with countTryUpdate 3: three invalid passes in a row reach this
                        // point and ask eventsSoptMb what to do.
                        if (countNotValid >= countTryUpdate)
                        {
                            isResetSerial = true;

                            // Any answer but SM_Repeat resets the serial transport and starts the
                            // next pass without clearing countNotValid, so the next invalid pass
                            // asks again and a valid one clears it.
                            if (eventsSoptMb.Invoke() != SostMessage.SM_Repeat)
                            {
                                Global.modbusClient.GetMemMap().modbusTransport.ResetSerial();
                                continue;
                            }
                            else
                            {
                                if (isResetSerial)
                                {
                                    Global.modbusClient.GetMemMap().modbusTransport.ResetSerial();
                                }

                                // On SM_Repeat the port is reset, the device is reconnected and
                                // the counter is cleared.
                                ReconectDevice();
                                countNotValid = 0;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from any read count as invalid passes, but the threshold check
                    // only runs inside the next pass that completes without throwing.
                    countNotValid++;
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Returns the handler's answer, or false when none is attached.
        /// </summary>
        public override bool startAuthorization()
        {
            if (EventAuthorization == null)
            {
                return false;
            }
            bool result =EventAuthorization();
            return result;
        }

        /// <summary>
        /// Raises change notification for DurationOscill only.
        /// </summary>
        public override void NotifierRes()
        {
            NotifyPropertyChangedNew("DurationOscill");
        }

        private bool IsOffline_ = false;

        /// <summary>
        /// Written by InitValueUst; while it is true the polling loop only sleeps, and
        /// ReinitRukzakModels recomputes the counts itself.
        /// </summary>
        public bool IsOffline
        {
            get
            {
                return IsOffline_;
            }
            set
            {
                IsOffline_ = value;
                NotifyPropertyChangedNew("IsOffline");
            }
        }

        private bool isErrMessage_ = false;
        public bool IsErrMessage
        {
            get
            {
                return isErrMessage_;
            }
            set
            {
                isErrMessage_ = value;
                NotifyPropertyChangedNew("IsErrMessage");
            }
        }

        public bool IsNotLockTabItem
        {
            get
            {
                return isNotLockTabItem_;
            }
            set
            {
                isNotLockTabItem_ = value;
                NotifyPropertyChangedNew("IsNotLockTabItem");
            }
        }

        private bool isWriteUst_ = false;

        /// <summary>
        /// The polling loop clears this when the device reports access level 0.
        /// </summary>
        public bool IsWriteUst
        {
            get
            {
                return isWriteUst_;
            }
            set
            {
                isWriteUst_ = value;
                NotifyPropertyChangedNew("IsWriteUst");
            }
        }

        private bool isWriteSystemUst_ = false;

        public bool IsWriteSystemUst
        {
            get
            {
                return isWriteSystemUst_;
            }
            set
            {
                isWriteSystemUst_ = value;
                NotifyPropertyChangedNew("IsWriteSystemUst");
            }
        }

        private bool isViewRs485_ = false;

        public bool IsViewRs485
        {
            get
            {
                return isViewRs485_;
            }
            set
            {
                isViewRs485_ = value;
                NotifyPropertyChangedNew("IsViewRs485");
            }
        }

        private bool isViewOscill_ = false;

        public bool IsViewOscill
        {
            get
            {
                return isViewOscill_;
            }
            set
            {
                isViewOscill_ = value;
                NotifyPropertyChangedNew("IsViewOscill");
            }
        }

        private bool isWriteCalibr_ = false;
        /// <summary>
        /// Cleared by the polling loop when access level is 1 or lower; InitValueUst reads the ADC
        /// calibration state only while this is set.
        /// </summary>
        public bool IsWriteCalibr
        {
            get
            {
                return isWriteCalibr_;
            }
            set
            {
                isWriteCalibr_ = value;
                NotifyPropertyChangedNew("IsWriteCalibr");
            }
        }

        private bool isServiceMode_ = false;
        public bool IsServiceMode
        {
            get
            {
                return isServiceMode_;
            }
            set
            {
                isServiceMode_ = value;
                NotifyPropertyChangedNew("IsServiceMode");
            }
        }

        public bool IsViewDiDo
        {
            get
            {
                return isViewDiDo_;
            }
            set
            {
                isViewDiDo_ = value;
                NotifyPropertyChangedNew("IsViewDiDo");
            }
        }

        private Visual shadowVisual_ = null;
        public Visual ShadowVisual
        {
            get
            {
                return shadowVisual_;
            }
            set
            {
                shadowVisual_ = value;
                NotifyPropertyChanged("ShadowVisual");
            }
        }

        M1_Data m1_ = new M1_Data();
        public M1_Data M1
        {
            get
            {
                return m1_;
            }
            set
            {
                m1_ = value;
                NotifyPropertyChanged("M1");
            }
        }

        /// <summary>
        /// Read from the current user's registry on every access: true only when the value exists
        /// as an int (DWORD) and is non-zero; a missing key or a value of another type gives false.
        /// </summary>
        public bool IsVisibleSecondaryPower
        {
            get
            {
                if (Registry.CurrentUser.OpenSubKey("MT")?.OpenSubKey("KIWI")?.GetValue("IsVisibleSecondaryPower") is int id && id != 0)
                {
                    return true;
                }
                return false;
            }
        }

        M2ModelView_IrisBase m2_ = new M2ModelView_IrisBase();
        public M2ModelView_IrisBase M2
        {
            get
            {
                return m2_;
            }
            set
            {
                m2_ = value;
                NotifyPropertyChanged("M2");
            }
        }

        M3_SettingsModelView_IrisBase m3_ = new M3_SettingsModelView_IrisBase();
        public M3_SettingsModelView_IrisBase M3
        {
            get
            {
                return m3_;
            }
            set
            {
                m3_ = value;
                NotifyPropertyChanged("M3");
            }
        }

        /// <summary>
        /// The constructor index separates M4 (0) from M4_DO_1 to M4_DO_3 (1 to 3); each of the
        /// four gets this object through SetParent, and each DO_Reset backs one bit-mask list.
        /// </summary>
        M4_DoModelView_IrisBase m4_ = new M4_DoModelView_IrisBase(0);
        public M4_DoModelView_IrisBase M4
        {
            get
            {
                return m4_;
            }
            set
            {
                m4_ = value;
                NotifyPropertyChanged("M4");
            }
        }


        M4_DoModelView_IrisBase M4_DO_1_ = new M4_DoModelView_IrisBase(1);
        public M4_DoModelView_IrisBase M4_DO_1
        {
            get
            {
                return M4_DO_1_;
            }
            set
            {
                M4_DO_1_ = value;
                NotifyPropertyChanged("M4_DO_1");
            }
        }

        M4_DoModelView_IrisBase M4_DO_2_ = new M4_DoModelView_IrisBase(2);
        public M4_DoModelView_IrisBase M4_DO_2
        {
            get
            {
                return M4_DO_2_;
            }
            set
            {
                M4_DO_2_ = value;
                NotifyPropertyChanged("M4_DO_2");
            }
        }

        M4_DoModelView_IrisBase M4_DO_3_ = new M4_DoModelView_IrisBase(3);
        public M4_DoModelView_IrisBase M4_DO_3
        {
            get
            {
                return M4_DO_3_;
            }
            set
            {
                M4_DO_3_ = value;
                NotifyPropertyChanged("M4_DO_3");
            }
        }

        M5_OscillModelView_IrisBase m5_ = new M5_OscillModelView_IrisBase();
        public M5_OscillModelView_IrisBase M5
        {
            get
            {
                return m5_;
            }
            set
            {
                m5_ = value;
                NotifyPropertyChanged("M5");
            }
        }

        M7_CalibrModelView m7_ = new M7_CalibrModelView();
        public M7_CalibrModelView M7
        {
            get
            {
                return m7_;
            }
            set
            {
                m7_ = value;
                NotifyPropertyChanged("M7");
            }
        }

        M8_ServicesData m8_ = new M8_ServicesData();
        public M8_ServicesData M8
        {
            get
            {
                return m8_;
            }
            set
            {
                m8_ = value;
                NotifyPropertyChanged("M8");
            }
        }

        M_IrisBase_UpdateModelView mUpdate_ = new M_IrisBase_UpdateModelView();
        public M_IrisBase_UpdateModelView MUpdate
        {
            get
            {
                return mUpdate_;
            }
            set
            {
                mUpdate_ = value;
                NotifyPropertyChangedNew("MUpdate");
            }
        }

        private ModelSetting BlinkIndicator_;
        public ModelSetting BlinkIndicator
        {
            get
            {
                return BlinkIndicator_;
            }
            set
            {
                BlinkIndicator_ = value;
                NotifyPropertyChanged("BlinkIndicator");
            }
        }

        /// <summary>
        /// Its value comes from the settings array in InitValueUst, or from the maximeter array
        /// when the rukzak type changes.
        /// </summary>
        private Setting_Model OSCmatDi_;
        public Setting_Model OSCmatDi
        {
            get
            {
                return OSCmatDi_;
            }
            set
            {
                OSCmatDi_ = value;
                NotifyPropertyChangedNew("OSCmatDi");
            }
        }

        private Setting_Model MAX_reset_;
        public Setting_Model MAX_reset
        {
            get
            {
                return MAX_reset_;
            }
            set
            {
                MAX_reset_ = value;
                NotifyPropertyChangedNew("MAX_reset");
            }
        }

        /// <summary>
        /// Computes a duration from the channel list, the discretization code and the frequency
        /// setting without contacting the device. The division inside is an int division, done
        /// before the float conversion. Example: ListChannels 0x07, OscD 1, FreqSetting 0 give
        /// deltaTodNObr 3, koeff 2.0 and freq 2000; 65024 / ((3+1+1)*2) = 6502 after truncation,
        /// and 6502 / 2000 = 3.251.
        /// </summary>
        public float SetDurationOscillOffline()
        {

            int deltaTodNObr = 0;
            var Listchannels = M5.ListChannels.Value;
            // Exactly 0x07 or 0x38 selects 3; every other value, 0 included, selects 6.
            if (Listchannels == 0x07 || Listchannels == 0x38)
            {
                deltaTodNObr = 3;
            }
            else
            {
                deltaTodNObr = 6;
            }
            
            
            double koeff = 1;
            // Codes 0 to 3 scale the base rate by 1, 2, 0.5 or 0.25; any other code keeps 1.
            switch (M5.OscD.Value)
            {
                case 0:
                    koeff = 1.0;
                    break;
                case 1:
                    koeff = 2.0;
                    break;
                case 2:
                    koeff = 0.5;
                    break;
                case 3:
                    koeff = 0.25;
                    break;
                default:
                    break;
            }
            // FreqSetting 0 gives a base of 1000 and any other value 1200, and the product is
            // truncated to int; for example, OscD 3 with FreqSetting 1 gives 0.25 * 1200 = 300.
            int freq = (int)(koeff * ((M3.FreqSetting.Value == 0) ? 1000.0 : 1200));
            // With deltaTodNObr 6 and freq 1000: 65024 / 16 = 4064, so the result is 4.064.
            float times = (float)(65024 / ((deltaTodNObr + 1 + 1) * 2)) / (float)freq;
            return times;
        }

        /// <summary>
        /// Cleared and acted on by UpdateDiDoModel, which reloads M4 settings once per set.
        /// </summary>
        public bool IsNewActiveModel { get; internal set; }

        /// <summary>
        /// Loads every setting into the child models. Offline it fills a 260-entry array locally
        /// and fixes a device description; online it pauses polling, reads the device's array and
        /// fills the description from it. Both paths then copy the same entries into M3 to M8, link
        /// them with SetMvCommon and set Global.IsInitDevice. It returns false only when the online
        /// read gives null.
        /// </summary>
        public bool InitValueUst(bool isOffline = false)
        {
            // Cleared first, so other code sees initialization in progress until the final
            // assignment; a false return leaves it false.
            Global.IsInitDevice = false;
            IsOffline = isOffline;
            Int32[] settings = null;

            if (isOffline)
            {
                IsViewOscill = true;
                IsViewRs485 = true;
                IsViewDiDo = true;
                var ibpIdev = M1.GetInfodeviceMask();
                // Offline device description: one DI, one output, power 220 and nominals of 1.
                ibpIdev.dInCount = 1;
                ibpIdev.dOutCount = 1;
                ibpIdev.size = 96;
                ibpIdev.power = 220;
                ibpIdev.U2nom = 1;
                ibpIdev.I2nom = 1;
                // IsViewRs485 was set true just above, so this is 1 offline.
                ibpIdev.Rs485Count = (IsViewRs485) ? 1 : 0;
                ibpIdev.deviceId = Modbus.ModbusClientNS.DeviceId.ir306;

                M1.SetInfoDevice(ibpIdev, true);
                
                // Every entry stays 0 apart from those set below; every index read later must be
                // under 260 or the read throws IndexOutOfRangeException.
                settings = new int[260];
                for (int i = 0; i < settings.Length; i++)
                {
                    settings[i] = 0;
                }
                settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_PRIMARY_SECONDARY] = 0;
                settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_OSCIL_MAX_COUNT] = 0;
                settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_OSCIL_DURATION] = 0;
                
                
                // The array entry SETTING_RUZUAK is 127, while the rukzak type used for the models
                // is set to 0.
                settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_RUZUAK] = 127;
                typeRukzak_ = 0;
                updateDiCountByRukzType();
                // The DI list is rebuilt for type 0 on the UI thread before TypeRukzak publishes
                // the type.
                System.Windows.Application.Current?.Dispatcher.Invoke(() => { ReinitRukzakModels(IsOffline); });
                TypeRukzak = typeRukzak_;
                settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_IND_BRIGHT] = 1;
            }
            else
            {
                // Polling is paused during the read so that it does not share the port with this
                // request. The pause is lifted at the end of the method, or before the false
                // return.
                IsPauseThreadUpdate = true;
                settings = Global.modbusClient.GetMemMap().GetSettings();
                if (settings == null)
                {
                    IsPauseThreadUpdate = false;
                    return false;
                }

                // A value above 0 means present; the oscillograph presence entry below follows the
                // same rule.
                IsViewRs485 = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_PRESENCE_INTERFACE] > 0;

                var ibpIdev = M1.GetInfodeviceMask();
                ibpIdev.dInCount = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_DEVICE_DISCRETE_INPUT_COUNT];
                ibpIdev.dOutCount = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_DEVICE_MEASURE_OUTPUT_COUNT];
                ibpIdev.size = 96; // обрезанный lcd экран
                ibpIdev.power = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_DEVICE_POWER];
                ibpIdev.U2nom = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_U2N];
                ibpIdev.I2nom = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_I2N];
                ibpIdev.Rs485Count = (IsViewRs485) ? 1 : 0;
                ibpIdev.deviceId = Modbus.ModbusClientNS.DeviceId.ir306;
                ibpIdev.devFuncType = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_DEVFUNC_TYPE];
                IsDevFuncCodeTelemetry = (settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_DEVFUNC_TYPE] != 0);
                M1.SetInfoDevice(ibpIdev);
            }


            // Both paths continue from here, copying array entries by their MemoryMapDevice index.
            IsViewOscill = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_PRESENCE_OSCIL] > 0;
            IsViewDiDo = true;

            M3.U1n.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_U1N];
            M3.U2n.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_U2N];
            M3.U2nDop.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_U2N_DOP];
            M3.I1n.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_I1N];
            M3.I2n.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_I2N];
            // These self-assignments run the UnRes and InRes setters again after the nominals
            // change.
            M3.UnRes = M3.UnRes;
            M3.InRes = M3.InRes;
            M3.ModeView.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_MODE_VIEW];

            M3.ColorDiods.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_COLOR_DIODS];
            M3.Dsp.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_DSP];
            M3.PeriodAver.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_PERIOD_AVER];
            M3.AvtoDel.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_AVTO_DEL];
            M3.MulM.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_MUL_M];
            M3.MulK.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_MUL_K];
            M3.PosSep.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POS_SEP];
            M3.Bright.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_BRIGHT];
            M3.PerUpdate.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_PERIOD_UPDATE];
            M3.Hyst.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_HYST_U];
            M3.ZeroZone.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_LIM_U_NULL];
            M3.ColorMode.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_COLOR_MODE];
            M3.ColorI1.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_COLOR_I1];
            M3.ColorI2.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_COLOR_I2];
            M3.ColorI3.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_COLOR_I3];
            M3.GranI1.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_GARAN_I1];
            M3.GranI2.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_GARAN_I2];
            M3.ColorU1.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_COLOR_U1];
            M3.ColorU2.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_COLOR_U2];
            M3.ColorU3.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_COLOR_U3];
            M3.ColorU4.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_COLOR_U4];
            M3.ColorU5.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_COLOR_U5];
            M3.GranU1.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_GARAN_U1];
            M3.GranU2.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_GARAN_U2];
            M3.GranU3.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_GARAN_U3];
            M3.GranU4.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_GARAN_U4];

            M3.FreqSetting.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_FREQ_SETTING];
            M3.Tt.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_TT];
            M3.Tn.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_TN];
            M3.MaskIInv.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_MASK_I_INV];
            M3.Time2.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_TIME2];
            // Notifies once after the batch of M3 assignments.
            M3.NotifierRes();
            // Both values are set before updateM4BitMaskUi queues the rebuild that reads them.
            OSCmatDi.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_OSCIL_START_MAT_DISCRETE_INPUT];
            MAX_reset.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_OSCIL_MAXIMETR_RESET];
            // M4 takes its own entries from the whole array, passed by ref.
            M4.SetAllUstValues(ref settings);
            updateM4BitMaskUi();

            // Each PoOsc entry's NumBitPo selects which polarity setting it gets; entries that
            // carry extra settings copy each from settings[Id], and ids not listed are left
            // unchanged.
            for (int i = 0; i < M5.PoOsc.Count(); i++)
            {
                switch ((MemoryMapDevice.IdPo)M5.PoOsc[i].NumBitPo)
                {
                    case MemoryMapDevice.IdPo.Ia_b:
                        M5.PoOsc[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_I_MAX];
                        break;
                    case MemoryMapDevice.IdPo.Ua_b:
                        M5.PoOsc[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_U_MAX];
                        break;
                    case MemoryMapDevice.IdPo.Ia_m:
                        M5.PoOsc[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_I_MIN];
                        break;
                    case MemoryMapDevice.IdPo.Ua_m:
                        M5.PoOsc[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_U_MIN];
                        break;
                    case MemoryMapDevice.IdPo.F_b:
                        M5.PoOsc[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_F_MAX];
                        break;
                    case MemoryMapDevice.IdPo.F_m:
                        M5.PoOsc[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_F_MIN];
                        break;
                    case MemoryMapDevice.IdPo.Cosfi_m:
                        M5.PoOsc[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_COSFI_MIN];
                        break;
                    case MemoryMapDevice.IdPo.Ib_b:
                        M5.PoOsc[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_I_MAX_1];
                        break;
                    case MemoryMapDevice.IdPo.Ic_b:
                        M5.PoOsc[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_I_MAX_2];
                        break;
                    case MemoryMapDevice.IdPo.Ib_m:
                        M5.PoOsc[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_I_MIN_1];
                        break;
                    case MemoryMapDevice.IdPo.Ic_m:
                        M5.PoOsc[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_I_MIN_2];
                        break;
                    case MemoryMapDevice.IdPo.Ub_b:
                        M5.PoOsc[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_U_MAX_1];
                        break;
                    case MemoryMapDevice.IdPo.Uc_b:
                        M5.PoOsc[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_U_MAX_2];
                        break;
                    case MemoryMapDevice.IdPo.Ub_m:
                        M5.PoOsc[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_U_MIN_1];
                        break;
                    // In this list Ii_b gets both the polarity, when GranSignPo exists, and its
                    // extra settings; in the primary list below it gets only the extra settings.
                    case MemoryMapDevice.IdPo.Ii_b:
                            if(M5.PoOsc[i].GranSignPo != null)
                        {
                            M5.PoOsc[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_I_2_MAX];
                        }
                        for (int j = 0; j < M5.PoOsc[i].DopSettings.Count(); j++)
                        {
                            M5.PoOsc[i].DopSettings[j].Value = settings[M5.PoOsc[i].DopSettings[j].Id];
                        }
                        break;
                    case MemoryMapDevice.IdPo.Uc_m:
                    case MemoryMapDevice.IdPo.Ati:
                    case MemoryMapDevice.IdPo.Атн:
                    case MemoryMapDevice.IdPo.Ат:
                    case MemoryMapDevice.IdPo.Расч_ТН:
                        for (int j = 0; j < M5.PoOsc[i].DopSettings.Count(); j++)
                        {
                            M5.PoOsc[i].DopSettings[j].Value = settings[M5.PoOsc[i].DopSettings[j].Id];
                        }
                        break;
                    default:
                        break;
                }
            }

            // Same mapping for the primary list, except for Ii_b as noted above.
            for (int i = 0; i < M5.PoOscPrimary.Count(); i++)
            {
                switch ((MemoryMapDevice.IdPo)M5.PoOscPrimary[i].NumBitPo)
                {
                    case MemoryMapDevice.IdPo.Ia_b:
                        M5.PoOscPrimary[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_I_MAX];
                        break;
                    case MemoryMapDevice.IdPo.Ua_b:
                        M5.PoOscPrimary[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_U_MAX];
                        break;
                    case MemoryMapDevice.IdPo.Ia_m:
                        M5.PoOscPrimary[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_I_MIN];
                        break;
                    case MemoryMapDevice.IdPo.Ua_m:
                        M5.PoOscPrimary[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_U_MIN];
                        break;
                    case MemoryMapDevice.IdPo.F_b:
                        M5.PoOscPrimary[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_F_MAX];
                        break;
                    case MemoryMapDevice.IdPo.F_m:
                        M5.PoOscPrimary[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_F_MIN];
                        break;
                    case MemoryMapDevice.IdPo.Cosfi_m:
                        M5.PoOscPrimary[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_COSFI_MIN];
                        break;
                    case MemoryMapDevice.IdPo.Ib_b:
                        M5.PoOscPrimary[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_I_MAX_1];
                        break;
                    case MemoryMapDevice.IdPo.Ic_b:
                        M5.PoOscPrimary[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_I_MAX_2];
                        break;
                    case MemoryMapDevice.IdPo.Ib_m:
                        M5.PoOscPrimary[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_I_MIN_1];
                        break;
                    case MemoryMapDevice.IdPo.Ic_m:
                        M5.PoOscPrimary[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_I_MIN_2];
                        break;
                    case MemoryMapDevice.IdPo.Ub_b:
                        M5.PoOscPrimary[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_U_MAX_1];
                        break;
                    case MemoryMapDevice.IdPo.Uc_b:
                        M5.PoOscPrimary[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_U_MAX_2];
                        break;
                    case MemoryMapDevice.IdPo.Ub_m:
                        M5.PoOscPrimary[i].GranSignPo.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_POLARITY_PO_U_MIN_1];
                        break;
                    case MemoryMapDevice.IdPo.Uc_m:
                    case MemoryMapDevice.IdPo.Ii_b:
                    case MemoryMapDevice.IdPo.Ati:
                    case MemoryMapDevice.IdPo.Атн:
                    case MemoryMapDevice.IdPo.Ат:
                    case MemoryMapDevice.IdPo.Расч_ТН:
                        for (int j = 0; j < M5.PoOscPrimary[i].DopSettings.Count(); j++)
                        {
                            M5.PoOscPrimary[i].DopSettings[j].Value = settings[M5.PoOscPrimary[i].DopSettings[j].Id];
                        }
                        break;
                    default:
                        break;
                }
            }

            M5.PoFlagsOsc.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_FLAGS_POS_OSC];
            M5.OscD.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_DISCRET_OSCIL];
            M5.OscLength.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_OSCIL_DURATION];
            M5.ListChannels.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_LIST_CHANNELS];
            // Runs after the four M5 values above are assigned.
            M5.UpdateSettings();

            if(isOffline)
            {
                // Offline, five entries numbered 1 to 5 are added to M5 with fixed texts and the
                // current time.
                for (uint i = 1; i < 6; i++)
                {
                    M5.addOscillInfo(i, i, "Осциллограмма " + i.ToString(), 1.0f, DateTime.Now, "причина", "прчн", M6.BlName, DeviceData.SerialNum.ToString());
                }
            }

            // Serial port parameters, then the protocol selector and its link settings.
            M6.AddresMb.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_MODBUS_ADDR];
            M6.SpeedMb.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_MODBUS_BAUD];
            M6.Parity.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_MODBUS_PARITY];
            M6.StopBits.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_MODBUS_STOPBITS];
            
            M6.TypeProtocol.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_ALGORITM]; // 0 -  ModBus, 1 - МЭК 101

            M6.ChAddr.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_101_CH_ADDR]; // адрес канала 
            M6.AsduAddr.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_101_ASDU_ADDR]; // адрес пользовательского уровня
            M6.ChLen.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_101_CH_LEN]; // длина поля адреса канала 
            M6.AsduLen.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_101_ASDU_LEN]; // длина поля группового адреса
            M6.CotLen.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_101_COT_LEN]; // длина CauseoftTransmission
            M6.IoaLen.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_101_IOA_LEN]; // длина поля адреса объекта (IOA) 
            M6.AcceptTimeout.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_101_T0]; //таймаут сетевого соединения, с!
            M6.RepeatTimeout.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_101_T1]; // таймаут передачи пакета данных + подтверждение
            M6.UseSingleCharACK.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_101_USING_ACK]; // Использование однобайтового подтвержения
            M6.LinkTimeout.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_101_T2]; // таймаут канального соединения, с, не использовать
            M6.UseSpontaneous.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_101_USING_SPON]; // использование спонтанной передачи 

            M6.Db_i.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_101_DELTA_I];
            M6.Db_u.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_101_DELTA_U];
            M6.Db_f.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_101_DELTA_F];
            M6.Db_power.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_101_DELTA_P];
            M6.Db_cosFi.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_101_DELTA_COSFI];


            M6.Db_i_rel.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_101_DELTA_I_RELATIVE];
            M6.Db_u_rel.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_101_DELTA_U_RELATIVE];
            M6.Db_f_rel.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_101_DELTA_F_RELATIVE];
            M6.Db_power_rel.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_101_DELTA_P_RELATIVE];
            M6.Db_cosFi_rel.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_101_DELTA_COSFI_RELATIVE];

            M6.Db_i_rel_flag.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_101_DELTA_I_RELATIVE_FLAG];
            M6.Db_u_rel_flag.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_101_DELTA_U_RELATIVE_FLAG];
            M6.Db_f_rel_flag.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_101_DELTA_F_RELATIVE_FLAG];
            M6.Db_power_rel_flag.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_101_DELTA_P_RELATIVE_FLAG];
            M6.Db_cosfi_rel_flag.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_101_DELTA_COSFI_RELATIVE_FLAG];

            M6.ClearBufFlag.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_101_FLAG_CLEAR];

            // The entries named REZERV_T0 to REZERV_T2 feed Aos101Type, BgPeriodSynch and
            // TimeSynch.
            M6.Aos101Type.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_REZERV_T0];
            M6.BgPeriodSynch.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_REZERV_T1];
            M6.BtOff.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_BT_OFF];
            M6.TimeSynch.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_REZERV_T2];

            M6.TimeBtMin.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_TIME_BT_MIN];

            // Three 32-bit settings give 12 bytes in BitConverter's machine byte order; every zero
            // byte among the 12 is removed before decoding, not only the trailing ones.
            byte[] byte0_ = BitConverter.GetBytes(settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_SEC_IP_101_0]);
            byte[] byte1_ = BitConverter.GetBytes(settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_SEC_IP_101_1]);
            byte[] byte2_ = BitConverter.GetBytes(settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_SEC_IP_101_2]);
            byte[] tempBlName = new byte[byte0_.Length + byte1_.Length + byte2_.Length];
            Array.Copy(byte0_, 0, tempBlName, 0, byte0_.Length);
            Array.Copy(byte1_, 0, tempBlName, byte0_.Length, byte1_.Length);
            Array.Copy(byte2_, 0, tempBlName, byte0_.Length + byte1_.Length, byte2_.Length);
            // The name is decoded with CP866, the encoding it is written with.
            string blN = Encoding.GetEncoding(866).GetString(tempBlName.Where(x => x != 0).ToArray());
            M6.SetBlName(blN);

            M6.IndicationModule.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_INDICATION_MODULE];
            M6.IndicationClientModbusAddr.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_INDICATION_CLIENT_MODBUS_ADDRESS];

            M7.Tcomp.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_TCOMP];
            M7.ADCcomp.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_ADC_COMP];
            M7.Sec_sign.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_SEC_SIGN];
            // The ADC calibration state is read from the device only while calibration-write mode
            // is on.
            if (IsWriteCalibr)
            {
                M7.SetIsAdcCalibr(Global.modbusClient.GetMemMap().IsAdcValFCiC());
                M7.UpdateSettings();
            }
            // M8 repeats U2N, I2N and the device description entries, and takes its production
            // date from M1.
            M8.U2n.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_U2N];
            M8.I2n.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_I2N];
            M8.SYS_Size.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_DEVICE_TYPE_SIZE];
            M8.SYS_Power.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_DEVICE_POWER];
            M8.SYS_DinCount.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_DEVICE_DISCRETE_INPUT_COUNT];
            M8.SYS_DoutCount.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_DEVICE_MEASURE_OUTPUT_COUNT];
            M8.SYS_RS485.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_PRESENCE_INTERFACE];
            M8.SerialNum = DeviceData.SerialNum.ToString();
            M8.DateProduction = M1.DTProductionDevice_DT;

            // Both branches call UpdateSettings with the offline flag: false online, true offline.
            if (!isOffline)
            {
                MUpdate.UpdateSettings(isOffline);
            }
            else
            {
                MUpdate.UpdateSettings(true);
            }

            // Links each loaded setting back to this object; the same is done below for M4, M5,
            // M6, the indicator, auto-roll and the PC log flag.
            M3.U1n.SetMvCommon(this);
            M3.U2n.SetMvCommon(this);
            M3.U2nDop.SetMvCommon(this);
            M3.I1n.SetMvCommon(this);
            M3.I2n.SetMvCommon(this);
            M3.ModeView.SetMvCommon(this);
            M3.Fix.SetMvCommon(this);
            M3.ColorDiods.SetMvCommon(this);
            M3.Dsp.SetMvCommon(this);
            M3.PeriodAver.SetMvCommon(this);
            M3.AvtoDel.SetMvCommon(this);
            M3.MulM.SetMvCommon(this);
            M3.MulK.SetMvCommon(this);
            M3.PosSep.SetMvCommon(this);
            M3.Bright.SetMvCommon(this);
            M3.PerUpdate.SetMvCommon(this);
            M3.Hyst.SetMvCommon(this);
            M3.ZeroZone.SetMvCommon(this);
            M3.ColorMode.SetMvCommon(this);
            M3.ColorI1.SetMvCommon(this);
            M3.ColorI2.SetMvCommon(this);
            M3.ColorI3.SetMvCommon(this);
            M3.GranI1.SetMvCommon(this);
            M3.GranI2.SetMvCommon(this);
            M3.ColorU1.SetMvCommon(this);
            M3.ColorU2.SetMvCommon(this);
            M3.ColorU3.SetMvCommon(this);
            M3.ColorU4.SetMvCommon(this);
            M3.ColorU5.SetMvCommon(this);
            M3.GranU1.SetMvCommon(this);
            M3.GranU2.SetMvCommon(this);
            M3.GranU3.SetMvCommon(this);
            M3.GranU4.SetMvCommon(this);
            M3.FreqSetting.SetMvCommon(this);
            M3.Tt.SetMvCommon(this);
            M3.Tn.SetMvCommon(this);
            M3.MaskIInv.SetMvCommon(this);
            M3.Time2.SetMvCommon(this);
            M3.NotifierRes();

            M4.DoLog.SetMvCommon(this);
            M4.DoTtype.SetMvCommon(this);
            M4.DoRType.SetMvCommon(this);
            M4.DoInv.SetMvCommon(this);
            M4.DoTTime.SetMvCommon(this);
            M4.DoRTime.SetMvCommon(this);
            // The null-conditional calls skip PoDo entries or GranSignPo values that are null.
            for (int i = 0; i < M4.PoDo.Count(); i++)
            {
                M4.PoDo[i]?.GranSignPo?.SetMvCommon(this);
            }
            M4.PoFlagsDo.SetMvCommon(this);

           
            M4.RS485ControlPo.SetMvCommon(this);
            M4.RS485ControlCommandPo.SetMvCommon(this);

            for (int i = 0; i < M5.PoOsc.Count(); i++)
            {
                M5.PoOsc[i]?.GranSignPo?.SetMvCommon(this);
            }
            for (int i = 0; i < M5.PoOscPrimary.Count(); i++)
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
            M6.Aos101Type.SetMvCommon(this);
            M6.BgPeriodSynch.SetMvCommon(this);
            M6.IndicationModule.SetMvCommon(this);
            M6.IndicationClientModbusAddr.SetMvCommon(this);
            M6.TimeSynch.SetMvCommon(this);
            M6.TimeBtMin.SetMvCommon(this);
            M6.BtOff.SetMvCommon(this);
            M6.SetMvCommon(this);

            // The indicator brightness and menu auto-roll values are assigned late and linked
            // right after.
            BlinkIndicator.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_IND_BRIGHT];
            M3.MenuAutoRoll.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_MENU_AUTO_ROLL];

            BlinkIndicator.SetMvCommon(this);
            M3.MenuAutoRoll.SetMvCommon(this);

            // checkedPass becomes the authorization check for the two DI-mask settings and
            // M4.DO_Reset.
            OSCmatDi.authorization = checkedPass;
            MAX_reset.authorization = checkedPass;
            M4.DO_Reset.authorization = checkedPass;
            M4.UpdateSettings();

            MUpdate.SetMv(this);
            PcLogModelView.IsPcLogEnabled.Value = settings[Modbus.MemoryMap.MemoryMapDevice.SETTING_LOG_PC_DIAG];
            PcLogModelView.IsPcLogEnabled.SetMvCommon(this);

            
            // On success, polling resumes only after every model has its values.
            IsPauseThreadUpdate = false;
            
            Global.IsInitDevice = true;
            return true;
        }

        /// <summary>
        /// Asks for a target file in a Windows Forms dialog, with the .iris120 filter preselected
        /// and c:\ used when no directory is given, then writes it through SaveSettingsToPK_File;
        /// cancelling returns false.
        /// </summary>
        public bool SaveSettingsToPK(string initialDirectory = null)
        {
            
            Forms.SaveFileDialog saveDialog = new Forms.SaveFileDialog();
            saveDialog.InitialDirectory = initialDirectory == null ? "c:\\" : initialDirectory;
            saveDialog.Filter = "All files (*.*)|*.*|Iris Settings (*.iris120)|*.iris120";
            saveDialog.FilterIndex = 2;
            saveDialog.RestoreDirectory = true;

            if (saveDialog.ShowDialog() == Forms.DialogResult.OK)
            {
                return SaveSettingsToPK_File(saveDialog.FileName);
            }
            return false;
        }

        /// <summary>
        /// Writes one Setting element per IrisBaseUst table entry, in table order, with the device
        /// value at the same index. Null table entries still produce an element with zeroed
        /// metadata, so element positions keep matching settings indices, which LoadSettings
        /// depends on since it reads by position.
        /// </summary>
        public bool SaveSettingsToPK_File(string path)
        {
            // The device read happens before the file is opened, so a null read returns false and
            // leaves any existing file untouched.
            Int32[] settings = Global.modbusClient.GetMemMap().GetSettings();
            var ust = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSettings();
            if (settings == null)
            {
                return false;
            }

            XmlDocument xmlDoc = new XmlDocument();
            XmlElement parentXml = xmlDoc.CreateElement("SettingsIris");
            xmlDoc.AppendChild(parentXml);
            using (FileStream fileWrite = new FileStream(path, FileMode.Create))
            {
                for (int i = 0; i < ust.Length; i++)
                {
                    XmlElement elementXml = xmlDoc.CreateElement("Setting");

                    if (ust[i] != null)
                    {
                        elementXml.SetAttribute("Addr", ust[i].AddrMb.ToString());
                        // Four-digit hex form; for example, address 256 gives "0x0100".
                        elementXml.SetAttribute("AddrHex", "0x" + ust[i].AddrMb.ToString("X4"));
                        elementXml.SetAttribute("Divider", ust[i].Divider.ToString());
                        elementXml.SetAttribute("Min", ust[i].Min.ToString());
                        elementXml.SetAttribute("Max", ust[i].Max.ToString());
                        elementXml.SetAttribute("Step", ust[i].Step.ToString());
                    }
                    else
                    {
                        elementXml.SetAttribute("Addr", "0");
                        elementXml.SetAttribute("AddrHex", "0");
                        elementXml.SetAttribute("Divider", "0");
                        elementXml.SetAttribute("Min", "0");
                        elementXml.SetAttribute("Max", "0");
                        elementXml.SetAttribute("Step", "0");
                    }

                    elementXml.SetAttribute("Value", settings[i].ToString());
                    parentXml.AppendChild(elementXml);
                }
                xmlDoc.Save(fileWrite);
            }
            return true;
        }

        /// <summary>
        /// Returns the Value attributes of all Setting elements in document order as an int array,
        /// or null when the dialog is cancelled or the file no longer exists. Other attributes are
        /// ignored; a missing or non-integer Value throws.
        /// </summary>
        public int[] LoadSettings(string initialDirectory = null)
        {
            string from = "Settings";
            Forms.OpenFileDialog openDialog = new Forms.OpenFileDialog();
            openDialog.InitialDirectory = initialDirectory == null ? "c:\\" : initialDirectory;
            openDialog.Filter = "All files (*.*)|*.*|Iris Settings (*.iris120)|*.iris120";
            openDialog.FilterIndex = 2;
            openDialog.RestoreDirectory = true;

            if (openDialog.ShowDialog() == Forms.DialogResult.OK)
            {
                from = openDialog.FileName;
            }
            else return null;

            XmlDocument xmlDoc = new XmlDocument();
            // With a null XmlResolver, the loader does not resolve external resources that the
            // file refers to.
            xmlDoc.XmlResolver = null;
            if (File.Exists(from))
            {
                xmlDoc.Load(from);
                XmlNodeList tempNodeList = xmlDoc.GetElementsByTagName("Setting");
                Int32[] res = new Int32[tempNodeList.Count];

                for (int i = 0; i < tempNodeList.Count; i++)
                {
                    XmlNode node = tempNodeList.Item(i);
                    res[i] = Int32.Parse(node.Attributes.GetNamedItem("Value").Value);
                }
                return res;
            }
            return null;
        }

        #region HasBackpack
       /// <summary>
       /// True only for rukzak types 2, 3 and 4; the setter only notifies.
       /// </summary>
       public bool HasBackpack
        {
            get
            {
                if (typeRukzak_ == 2 || typeRukzak_ == 3 || typeRukzak_ == 4)
                {
                    return true;
                }
                return false;
            }
            set
            {
                NotifyPropertyChangedNew("HasBackpack");
            }
        }
        #endregion

        /// <summary>
        /// Must run on the UI thread, which both callers reach through Dispatcher.Invoke, because
        /// it changes diGrid. It clears the grid and both lists, rebuilds DiModels from
        /// currentCountDi, and adds a new DiscreteInRukzControl bound to this object.
        /// </summary>
        private void ReinitRukzakModels(bool isOffline)
        {
            diGrid.Children.Clear();
            AosModels.Clear();
            DiModels.Clear();

            // Online the caller has already recomputed the counts; offline it is done here.
            if (isOffline)
            {
                updateDiCountByRukzType();
            }

            // Example: currentCountDi 3 gives the entries DI, DI1, DI2 and DI3.
            DiModels.Add(new DiModel() { DiName = "DI" });
            for (int i = 1; i <= currentCountDi; i++)
            {
                DiModels.Add(new DiModel() { DiName = string.Format("DI{0}", i) });
            }
            DiscreteInRukzControl control_ = new DiscreteInRukzControl();
            control_.DataContext = this;
            diGrid.Children.Add(control_);
        }
        
        private void UpdateRukzakModels(bool[] po, Boolean[] dataDi, Boolean[] dataDo, bool isTn, bool isTt, float[] aos, float[] AosPrim, int state)
        {


        }

        /// <summary>
        /// Setting 24 compared against 2 decides IsNotDc for every AO model, and MeasId comes from
        /// the binding for each index; AosModels must hold at least currentCountAos entries.
        /// </summary>
        private void UpdateAosData()
        {
            bool isNotDc = (Global.modbusClient.GetMemMap().GetUst(24) != 2);
            for (int i = 0; i < currentCountAos; i++)
            {
                AosModels[i].MeasId = Global.modbusClient.GetMemMap().GetAosTypeBind(i);
                AosModels[i].IsNotDc = isNotDc;
            }
        }

        /// <summary>
        /// Copies as many values as both lists allow, and a null array does nothing; for example, 4
        /// models and 6 values update 4 models.
        /// </summary>
        private void UpdateDiData(Boolean[] dataDi)
        {
            if (dataDi != null)
            {
                for (int i = 0; i < DiModels.Count && i < dataDi.Length; i++)
                {
                    DiModels[i].DiValue = dataDi[i];
                }
            }
        }

        /// <summary>
        /// Rebuilds the checklist with 24 unchecked entries, indexed 0 to 23 in the order they are
        /// added.
        /// </summary>
        public void ReinitUserViewList()
        {
            int currIndex = 0;
            userViewPoList.Clear();
            userViewPoList.Add(new PoDoCheckedModel() { Index = currIndex++, isChecked = false, Name = "Ia" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = currIndex++, isChecked = false, Name = "Ib" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = currIndex++, isChecked = false, Name = "Ic" });

            userViewPoList.Add(new PoDoCheckedModel() { Index = currIndex++, isChecked = false, Name = "Ua" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = currIndex++, isChecked = false, Name = "Ub" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = currIndex++, isChecked = false, Name = "Uc" });

            userViewPoList.Add(new PoDoCheckedModel() { Index = currIndex++, isChecked = false, Name = "Uab" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = currIndex++, isChecked = false, Name = "Ubc" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = currIndex++, isChecked = false, Name = "Uca" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = currIndex++, isChecked = false, Name = "3U0" });

            userViewPoList.Add(new PoDoCheckedModel() { Index = currIndex++, isChecked = false, Name = "f" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = currIndex++, isChecked = false, Name = "CosFi" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = currIndex++, isChecked = false, Name = "P" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = currIndex++, isChecked = false, Name = "Q" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = currIndex++, isChecked = false, Name = "S" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = currIndex++, isChecked = false, Name = "I2" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = currIndex++, isChecked = false, Name = "U2" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = currIndex++, isChecked = false, Name = "3I0" });

            userViewPoList.Add(new PoDoCheckedModel() { Index = currIndex++, isChecked = false, Name = "Pp" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = currIndex++, isChecked = false, Name = "Pg" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = currIndex++, isChecked = false, Name = "Qp" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = currIndex++, isChecked = false, Name = "Qg" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = currIndex++, isChecked = false, Name = "Sp" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = currIndex++, isChecked = false, Name = "Sg" });
        }

        /// <summary>
        /// Created with the ir306 device id, the same id written into the device description in
        /// InitValueUst.
        /// </summary>
        public PcLogModelView PcLogModelView
        {
            get
            {
                return PcLogModelView_;
            }
            set
            {
                PcLogModelView_ = value;
                NotifyPropertyChanged("PcLogModelView");
            }
        }
        private PcLogModelView PcLogModelView_ = new PcLogModelView((int)Modbus.ModbusClientNS.DeviceId.ir306);
    }
}
