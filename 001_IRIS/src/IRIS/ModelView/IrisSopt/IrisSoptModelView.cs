/*
 * A view model for an IrisSopt device screen. It turns a flat array of setting slots into per-tab
 * sub-models (M1 to M8, four DO models, DI and DO name settings) and back again, and it keeps live
 * values current from the Modbus memory map. StartUpdateThread starts a background poll loop and a
 * clock thread. The poll loop reads device state, runs the branch that ActiveModel selects, and
 * counts failed passes toward a reconnect prompt. InitValueUst loads the slots, caches them and
 * calls UstToUi, so it has to run before UiToUst. The backpack type in typeRukzak_ decides which
 * DI, DO and AO collections exist, and those are rebuilt on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Media;
using System.Xml;
using IRIS.Model;
using IRIS.Helpers;
using System.ComponentModel;
using Microsoft.Win32;
using System.Runtime.CompilerServices;
using System.Windows;
using Modbus.MemoryMap;
using System.Windows.Controls;
using System.Windows.Data;

namespace IRIS.ModelView.IrisSopt
{
    /// <summary>
    /// Several bool properties here compute their getter and only raise a notification in their
    /// setter, ignoring the value. Writing such a property to itself, as in HasBackpack =
    /// HasBackpack or IsNewAosUstVersion = IsNewAosUstVersion, is how the code makes bindings
    /// re-read the computed value.
    /// </summary>
    public class IrisSoptModelView : BaseIrisModelView
    {
        /// <summary>
        /// Selects the branch the poll loop runs on each pass: 1 to 8 each have their own reads,
        /// and any other value falls to the firmware check. It is a plain public field that the
        /// background thread re-reads on every iteration.
        /// </summary>
        public int ActiveModel;

        private Grid poDoGrid;
        private Grid poDoSecondaryGrid;

        /// <summary>
        /// Each DI or DO name takes four setting slots, which matches the second dimension of
        /// DiUserNames_ and DoUserNames_ and the four-int arrays built in GetDiNames and
        /// GetDoNames.
        /// </summary>
        private const int UST_PER_DNAME = 4;

        private bool showFormattingButton;

        public bool ShowFormattingButton
        {
            get => showFormattingButton;
            set
            {
                // Notifies only on a real change, unlike most setters in this class, which notify
                // even when the value is the same.
                if (showFormattingButton != value)
                {
                    showFormattingButton = value;
                    NotifyPropertyChangedNew(nameof(ShowFormattingButton));
                }
            }
        }

        public delegate bool dEvent();
        public delegate SostMessage dEventMessage();
        /// <summary>
        /// Called from the poll thread once consecutive failures reach countTryUpdate. A result of
        /// SM_Repeat leads to a reconnect. It is invoked without a null check, so it has to be
        /// assigned before the poll loop can reach that threshold.
        /// </summary>
        public dEventMessage eventsSoptMb;
        /// <summary>
        /// Run by startAuthorization, which returns false while this is unassigned.
        /// </summary>
        public dEvent EventAuthorization;
        public delegate void dViewNotifyEvent(object param);
        /// <summary>
        /// Invoked with BeginInvoke from poll case 6 when a new event-log timestamp appears, so the
        /// handler runs off the poll thread and the loop does not wait for it.
        /// </summary>
        public dViewNotifyEvent ViewNotifyEvent;

        public ObservableCollection<AosModel> AosModels
        {
            // The constructor fills the backing collection with three AO models. UpdateAosData
            // indexes it by AO number, so a replacement collection needs at least as many items as
            // currentCountAos.
            get => aosModels_;
            set
            {
                aosModels_ = value;
                NotifyPropertyChangedNew("AosModels");
            }
        }


        public ObservableCollection<AosModel2> AosModels2
        {
            get => aosModels2_;
            set
            {
                aosModels2_ = value;
                NotifyPropertyChangedNew("AosModels2");
            }
        }

        public ObservableCollection<DiModelSopt> DiModels
        {
            get => diModels_;
            set
            {
                diModels_ = value;
                NotifyPropertyChangedNew("DiModels");
            }
        }

        public List<M4_DoModelView_IrisSopt> DoModels
        {
            // Builds a fresh list from M4_DO_N on every get. The setter ignores its value and only
            // raises the notification, so the list cannot be swapped through this property.
            get => M4_DO_N.ToList();
            set
            {
                NotifyPropertyChangedNew("DoModels");
            }
        }

        public bool IsNewAosUstVersion
        {
            // Takes the number after the last dot of M1.VershionPo. For example, "1.4.495" gives
            // 495, which is above 494, so this is true; "1.4.494" or a non-numeric tail gives
            // false. The setter only re-raises the notification, which UpdateAosData uses.
            get => GetRevision(M1.VershionPo) > 494;
            set => NotifyPropertyChangedNew("IsNewAosUstVersion");
        }

        public bool IsVisibleAos
        {
            // Visibility follows the AO count BackPackHelper reports for the current backpack
            // type, so it changes only when typeRukzak_ changes and a notification is raised.
            get => (BackPackHelper.GetCountAo(typeRukzak_) > 0);
            set => NotifyPropertyChangedNew("IsVisibleAos");
        }

        public bool IsVisibleBpDi
        {
            get => (BackPackHelper.GetCountDi(typeRukzak_) > 0);
            set => NotifyPropertyChangedNew("IsVisibleBpDi");
        }

        public bool IsVisibleBpDo
        {
            get => (BackPackHelper.GetCountDo(typeRukzak_) > 0);
            set => NotifyPropertyChangedNew("IsVisibleBpDo");
        }

        /// <summary>
        /// Starts at -1, so the first backpack type read by the poll counts as a change (unless the
        /// read type is -1) and triggers ReinitRukzakModels.
        /// </summary>
        private int oldTypeRukzak = -1;
        private int typeRukzak_;


        public int TypeRukzak
        {
            // GetTypeRukzakAuto writes typeRukzak_ by ref, which bypasses this setter. The setter
            // is therefore called explicitly after a change is detected so that bindings and the
            // DO models catch up.
            get => typeRukzak_;
            set
            {
                typeRukzak_ = value;

                // There is no equality check here. Every assignment re-raises all four
                // notifications and pushes the type into every DO model.
                NotifyPropertyChanged("TypeRukzak");

                NotifyPropertyChanged("IsVisibleAos");
                NotifyPropertyChanged("IsVisibleBpDi");
                NotifyPropertyChanged("IsVisibleBpDo");
                // Each DO model gets the same backpack type, so their own visibility logic matches
                // this view's.
                for (int i = 0; i < M4_DO_N.Length; i++)
                {
                    M4_DO_N[i].TypeRukzak = typeRukzak_;
                }
            }
        }


        /// <summary>
        /// Backpack DO, DI and AO counts are refreshed together by updateDiCountByRukzType from
        /// typeRukzak_. ReinitRukzakModels forces the AO count to 3 when offline.
        /// </summary>
        private int currentCountDo = 0;
        private int currentCountDi = 0;
        private int currentCountAos = 0;

        /// <summary>
        /// Passed by ref to GetEthBackpackAuto in poll case 7 and then written back through
        /// HasEthBp so that bindings see it. UstToUi sets it to true when offline.
        /// </summary>
        private bool hasEthBp;
        public bool HasEthBp
        {
            get
            {
                return hasEthBp;
            }
            set
            {
                hasEthBp = value;
                NotifyPropertyChangedNew("HasEthBp");
            }
        }

        private ObservableCollection<AosModel> aosModels_ = new ObservableCollection<AosModel>();
        private ObservableCollection<AosModel2> aosModels2_ = new ObservableCollection<AosModel2>();

        //Маска входных сигналов для показа на вкладке DO   
        private List<ObservableCollection<BitModel>> diLogicBitMask_ = new List<ObservableCollection<BitModel>>() { new ObservableCollection<BitModel>(), new ObservableCollection<BitModel>(), new ObservableCollection<BitModel>(), new ObservableCollection<BitModel>(), new ObservableCollection<BitModel>() };
        /// <summary>
        /// Created in the constructor and cleared and refilled by ReinitRukzakModels. Each
        /// DiModelSopt added there shares the five bit-mask rows in diLogicBitMask_, so
        /// updateM4BitMaskUi_ refreshes them through the same objects.
        /// </summary>
        private ObservableCollection<DiModelSopt> diModels_;

        /// <summary>
        /// Communication and Ethernet settings. UstToUi and UiToUst map slots 80 to 99, 107 to 109,
        /// 117, 119, 120, 254 to 318 and others onto its members.
        /// </summary>
        protected M6_IrisSopt_CommModelView m6_ = new M6_IrisSopt_CommModelView();
        public M6_IrisSopt_CommModelView M6
        {
            get => m6_;
            set
            {
                m6_ = value;
                NotifyPropertyChanged("M6");
            }
        }
        //0 - АО ток фаз А , 1 - Ток фазы В, 2 - Ток фазы С, 
        private Setting_Model[] AoMeasId_ = new Setting_Model[3];
        //Диапазон измерения фазных, линейных токов - 0...5,20 А 
        //                                             1...4,16 А
        //                                             2...10 А 
        //                                             3...8 А                              ,
        // Диапазон измерения небаланса токов - 0...50% 
        //                                      1...40 %
        private Setting_Model[] AoMeasRange_ = new Setting_Model[3];
        /// <summary>
        /// This and the three arrays after it are passed per AO index into AosModel2 in the
        /// constructor. Only AoMeasId_ and AoMeasRange_ get instances there.
        /// </summary>
        private Setting_Model[] AoMeasMinP_ = new Setting_Model[3];
        private Setting_Model[] AoMeasMaxP_ = new Setting_Model[3];
        //МИНИМАЛЬНОЕ значение аналогового сигнала выходного тока, соответствующее нулевому значению измеренной величины - STM.FiMulValues, мА
        private Setting_Model[] AoMeasMinS_ = new Setting_Model[3];
        //МАКСИМАЛЬНОЕ значение аналогового сигнала выходного тока, соответствующее максимальному значению измеренной величины - STM.FiKX, мА
        private Setting_Model[] AoMeasMaxS_ = new Setting_Model[3];

        /// <summary>
        /// The constructor has to run on a thread with a SynchronizationContext, normally the WPF
        /// UI thread, because it captures that context and posts the first bit-mask build to it.
        /// </summary>
        public IrisSoptModelView()
        {
            diModels_ = new ObservableCollection<DiModelSopt>();

            // Runs through BeginInvoke, so the synchronization is enabled later on the dispatcher
            // thread and not during construction.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Lets WPF bindings lock _collectionOfObjectsSync while reading diModels_, so the
                // collection can be changed from a thread other than the one the view reads it on.
                BindingOperations.EnableCollectionSynchronization(diModels_, _collectionOfObjectsSync);
            }));
            

            // Slot 42 supplies limits, step and divider for BlinkIndicator. UstToUi and UiToUst
            // read and write the same slot index.
            ushort addr = 42;
            var sMeta = MemoryMapDevice.IrisSoptUst.GetSetting(addr);
            BlinkIndicator_ = new ModelSetting(addr, sMeta.Min, sMeta.Max, sMeta.Step, sMeta.Divider);

            // Slot 110 backs OSCmatDi, which becomes row 0 of the DI bit mask in
            // updateM4BitMaskUi_. UstToUi and UiToUst also use slot 110 for it.
            addr = 110;
            sMeta = MemoryMapDevice.IrisSoptUst.GetSetting(addr);
            OSCmatDi_ = new Setting_Model(addr, 0, "", sMeta.LongName, 0, (int)sMeta.Divider, (short)sMeta.AddrMb, sMeta.Dimension, (Setting_Model.EnumUstType)sMeta.TypeUst);

            // One model a backpack analog output. The settings table holds no AO settings: the
            // measurement and range come with the values the backpack sends (UpdateAosData).
            for (int i = 0; i < AoMeasId_.Length; i++)
            {
                // One Id and one Range model per AO. The same instances go into both AosModel and
                // AosModel2 for index i, so a change made through one model is seen by the other.
                AoMeasId_[i] = new Setting_Model();
                AoMeasRange_[i] = new Setting_Model();
                aosModels_.Add(new AosModel(i, "AO" + (i + 1), AoMeasId_[i], AoMeasRange_[i]) { authorization = checkedPass });
                aosModels2_.Add(new AosModel2(i, "AO" + (i + 1), AoMeasId_[i], AoMeasMinS_[i], AoMeasMaxS_[i], AoMeasMinP_[i], AoMeasMaxP_[i]) { authorization = checkedPass });
            }

            M5.SetParent(this);
            MUpdate.SetParent(this);

            // Captured here for updateM4BitMaskUi, which posts to it from any thread, including
            // the poll thread by way of UstToUi.
            uiContext = SynchronizationContext.Current;

            // The rebuild is only posted, so it runs after the constructor returns and M4 to
            // M4_DO_3 already exist. Called synchronously at this point it would find them unset.
            updateM4BitMaskUi();

            //Инициализация имен DI
            for (int j = 0; j < 15; j++)
            {
                for (int i = 0; i < 4; i++)
                {
                    // DI names take slots 150 to 209: name j uses 150 + 4j + i. For example, j = 2
                    // and i = 3 gives slot 161.
                    addr = (ushort)(150 + (j * 4) + i);
                    var s = MemoryMapDevice.IrisSoptUst.GetSetting(addr);
                    // Each name setting reuses the memory map's metadata for its slot, so divider,
                    // Modbus address, dimension and type follow the table.
                    DiUserNames_[j, i] = new Setting_Model(addr, 0, "", s.LongName, 0, (int)s.Divider, (short)s.AddrMb, s.Dimension, (Setting_Model.EnumUstType)s.TypeUst);
                    DiUserNames_[j, i].authorization = checkedPass;
                }
            }

            //Инициализация имен DO
            for (int j = 0; j < 4; j++)
            {
                for (int i = 0; i < 4; i++)
                {
                    // DO names take slots 134 to 149: name j uses 134 + 4j + i, so DO 3 covers 146
                    // to 149.
                    addr = (ushort)(134 + (j * 4) + i);
                    var s = MemoryMapDevice.IrisSoptUst.GetSetting(addr);
                    DoUserNames_[j, i] = new Setting_Model(addr, 0, "", s.LongName, 0, (int)s.Divider, (short)s.AddrMb, s.Dimension, (Setting_Model.EnumUstType)s.TypeUst);
                    DoUserNames_[j, i].authorization = checkedPass;
                }
            }

            // Each DO model, index 0 to 3, receives its own four name slots. Index 0 (M4) is the
            // device's own output and 1 to 3 are backpack outputs.
            m4_ = new M4_DoModelView_IrisSopt(0, new List<Setting_Model>() { DoUserNames_[0, 0], DoUserNames_[0, 1], DoUserNames_[0, 2], DoUserNames_[0, 3] });
            M4_DO_1_ = new M4_DoModelView_IrisSopt(1, new List<Setting_Model>() { DoUserNames_[1, 0], DoUserNames_[1, 1], DoUserNames_[1, 2], DoUserNames_[1, 3] });
            M4_DO_2_ = new M4_DoModelView_IrisSopt(2, new List<Setting_Model>() { DoUserNames_[2, 0], DoUserNames_[2, 1], DoUserNames_[2, 2], DoUserNames_[2, 3] });
            M4_DO_3_ = new M4_DoModelView_IrisSopt(3, new List<Setting_Model>() { DoUserNames_[3, 0], DoUserNames_[3, 1], DoUserNames_[3, 2], DoUserNames_[3, 3] });
            // The array holds the same instances as m4_ and M4_DO_1_ to M4_DO_3_. Assigning M4 or
            // M4_DO_x later changes only the backing field, not the array entry that the loops
            // here use.
            M4_DO_N[0] = m4_;
            M4_DO_N[1] = M4_DO_1_;
            M4_DO_N[2] = M4_DO_2_;
            M4_DO_N[3] = M4_DO_3_;
            
            for (int i = 0; i < M4_DO_N.Length; i++)
            {
                M4_DO_N[i].SetParent(this);
            }
        }


        /// <summary>
        /// Возвращает массив названий НО
        /// </summary>
        public List<String> GetDiNames()
        {
            // Name row 0 belongs to the device's own input (item "DI" in ReinitRukzakModels), and
            // rows 1 to 14 belong to backpack inputs. Callers index the result the same way.
            List<String> res = new List<String>(15);

            for (int i = 0; i < 15; i++)
            {
                var vals = new int[4];
                for (int j = 0; j < 4; j++)
                {
                    vals[j] = DiUserNames_[i, j].Value;
                }
                // The four slot ints of a row are decoded as code page 866 text by IrisConverter.
                // UiToUst does not re-encode these names; it writes the ints back as stored.
                res.Add(IrisConverter.Int32ArrToStr(vals, "CP866"));
            }

            return res;
        }

        /// <summary>
        /// Возвращает массив названий ДО
        /// </summary>
        public List<String> GetDoNames()
        {
            // Four names, one per DO model, in the same order as M4_DO_N.
            List<String> res = new List<String>(4);

            for (int i = 0; i < 4; i++)
            {
                var vals = new int[4];
                for (int j = 0; j < 4; j++)
                {
                    vals[j] = DoUserNames_[i, j].Value;
                }

                res.Add(IrisConverter.Int32ArrToStr(vals, "CP866"));
            }

            return res;
        }

        /// <summary>
        /// Zeroes every DI and DO name slot. The change reaches the device only when UiToUst later
        /// copies these ints into the slot array.
        /// </summary>
        public void ResetDiDoAiAoNames()
        {
            for (int i = 0; i < DiUserNames_.GetLength(0); i++)
            {
                for (int j = 0; j < DiUserNames_.GetLength(1); j++)
                {
                    DiUserNames_[i, j].Value = 0;
                }
            }

            for (int i = 0; i < DoUserNames_.GetLength(0); i++)
            {
                for (int j = 0; j < DoUserNames_.GetLength(1); j++)
                {
                    DoUserNames_[i, j].Value = 0;
                }
            }
        }

        /// <summary>
        /// Safe to call from the poll thread or the UI thread, because the rebuild always runs
        /// through the captured UI context.
        /// </summary>
        private void updateM4BitMaskUi()
        {
           
            uiContext.Post(updateM4BitMaskUi_, null);
        }

        private void updateM4BitMaskUi_(object o)
        {

            // Rebuilds only when the width of row 0 no longer equals 1 + currentCountDi. For
            // example, with 8 backpack inputs each of the five rows gets 9 BitModels, indices 0 to
            // 8. Index 0 stands for the device's own input, as in DiModels.
            if (diLogicBitMask_[0].Count != 1 + currentCountDi)
            {

                for (int i = 0; i < diLogicBitMask_.Count; i++)
                {
                    // All five rows are cleared together so they always keep the same length.
                    diLogicBitMask_[i].Clear();
                }

                for (int i = 0; i < 1 + currentCountDi; i++)
                {
                    // Row 0 is tied to OSCmatDi and rows 1 to 4 to DO_Reset of M4 and M4_DO_1 to
                    // M4_DO_3, in the order of M4_DO_N.
                    diLogicBitMask_[0].Add(new BitModel(i, OSCmatDi_));
                    diLogicBitMask_[1].Add(new BitModel(i, M4.DO_Reset));
                    diLogicBitMask_[2].Add(new BitModel(i, M4_DO_1.DO_Reset));
                    diLogicBitMask_[3].Add(new BitModel(i, M4_DO_2.DO_Reset));
                    diLogicBitMask_[4].Add(new BitModel(i, M4_DO_3.DO_Reset));
                }
            }

            // Even when the row widths are unchanged, every bit and every DI model is re-read from
            // its settings. This is how new slot values from UstToUi reach the view.
            for (int i = 0; i < diLogicBitMask_.Count; i++)
            {
                for (int j = 0; j < diLogicBitMask_[i].Count; j++)
                {
                    diLogicBitMask_[i][j].UpdateBySetting();
                }
            }

            for (int i = 0; i < DiModels.Count; i++)
            {
                DiModels[i].UpdateBySettings();
            }
        }

        public void StartUpdateThread()
        {
        
            // Clears the stop flag before the thread starts, so a view stopped by
            // CloseThreadUpdate can be restarted.
            IsStopThreadUpdate = false;

            UpdateDataThread_ = new Thread(new ThreadStart(UpdateCurrentModel));
            // Both threads are background threads, so they do not keep the process alive. STA
            // apartment state has to be set before Start.
            UpdateDataThread_.SetApartmentState(ApartmentState.STA);
            UpdateDataThread_.IsBackground = true;
            UpdateDataThread_.Start();
            // Resets the clock bookkeeping that AddOneSecondToDateTime uses.
            oldDateTime = DateTime.Now;
            secondsToSync = 10;

            IsStopUpdateDateTime = false;
            isSavedOldDateTime = false;
            UpdateDateTimeThread_ = new Thread(new ThreadStart(UpdateDateTime));
            UpdateDateTimeThread_.SetApartmentState(ApartmentState.STA);
            UpdateDateTimeThread_.IsBackground = true;
            UpdateDateTimeThread_.Start();
        }

        /// <summary>
        /// The finalizer stops the poll and clock threads if the view is collected without an
        /// explicit CloseThreadUpdate.
        /// </summary>
        ~IrisSoptModelView()
        {
            CloseThreadUpdate();
        }

        public void CloseThreadUpdate()
        {
            // Each loop flag is set before its thread is aborted. MUpdate is asked through its own
            // flag to stop its threads.
            IsStopThreadUpdate = true;
            UpdateDataThread_?.Abort();

            IsStopUpdateDateTime = true;
            UpdateDateTimeThread_?.Abort();

            MUpdate.ShouldStopUpdateThreads = true;
        }

        /// <summary>
        /// Clears only the oscillogram model M5.
        /// </summary>
        public void ResetAllModelView()
        {
            M5.Clear();
        }

        /// <summary>
        /// Сохранить время перед синхронизацией
        /// </summary>
        private void SaveOldTime(DateTime dateTime)
        {
            // Arms AddOneSecondToDateTime, which does nothing until a time has been saved here.
            oldDateTime = dateTime;
            isSavedOldDateTime = true;
        }

        /// <summary>
        /// Добавить секунду и сохранить
        /// </summary>
        private void AddOneSecondToDateTime()
        {
            // Each call moves the saved time forward by one second, pushes it to Global and counts
            // it in secondsToSync. Before SaveOldTime has run, the call has no effect.
            if (isSavedOldDateTime)
            {
                oldDateTime = oldDateTime.AddSeconds(1);
                Global.SetTimeIris(oldDateTime);
                secondsToSync++;
            }
        }

        private void UpdateDateTime()
        {
            // Every 100 ms, refreshes the global device time from local time until
            // CloseThreadUpdate sets IsStopUpdateDateTime.
            while (!IsStopUpdateDateTime)
            {
                Global.UpdateTimeIrisByLocal();
                Thread.Sleep(100);
            }
        }



        private SynchronizationContext uiContext;
        private Thread UpdateDataThread_;
        private Thread UpdateDateTimeThread_;
        /// <summary>
        /// Stop flag for UpdateDateTime, written by StartUpdateThread and CloseThreadUpdate.
        /// </summary>
        private bool IsStopUpdateDateTime = false;
        private bool isSavedOldDateTime = false;

        /// <summary>
        /// Offline mode: the poll loop only sleeps, and UpdateRukzakModels returns at once.
        /// </summary>
        private bool IsOffline_ = false;
        private bool isErrMessage_ = false;
        private bool isWriteUst_ = false;
        private bool isWriteSystemUst_ = false;
        private bool isViewRs485_ = false;
        private bool isViewOscill_ = false;
        private bool isWriteCalibr_ = false;
        private bool isServiceMode_ = false;


        private Visual shadowVisual_;

        private PolarPlotModelView PolarModelView_ = new PolarPlotModelView();
        private bool isNotLockTabItem_ = true;
        private bool isViewDiDo_ = true;
        /// <summary>
        /// Lock object shared with WPF through EnableCollectionSynchronization for diModels_.
        /// </summary>
        private readonly object _collectionOfObjectsSync =  new object();

        /// <summary>
        /// The number of consecutive failed poll passes before eventsSoptMb is asked what to do. It
        /// is public so it can be raised, and any successful pass clamps values above 3 back to 3.
        /// </summary>
        public int countTryUpdate = 3;

        /// <summary>
        /// Clock state for SaveOldTime and AddOneSecondToDateTime. StartUpdateThread resets both.
        /// </summary>
        private DateTime oldDateTime = DateTime.Now;
        private int secondsToSync = 10;

        public UserView_ModelViewSopt userModelView = new UserView_ModelViewSopt();

        public PolarPlotModelView PolarModelView
        {
            get => PolarModelView_;
            set
            {
                PolarModelView_ = value;
                NotifyPropertyChangedNew("PolarModelView");
            }
        }

        public int GetRevision(string ver)
        {
            // Splitting a non-null string yields at least one piece, so the last piece is parsed.
            // "2.1.503" gives 503, while "3." (empty tail) or "abc" leaves rev at 0 because
            // TryParse fails.
            int rev = 0;
            var words = ver.Split('.');

            if (words.Length > 0)
            {
                int.TryParse(words[(words.Length - 1)], out rev);
            }

            return rev;
        }

        private void updateDiCountByRukzType()
        {
            // All three counts come from the current typeRukzak_. This has to run after every read
            // of the backpack type so the loops sized by these counts match it.
            currentCountDo = BackPackHelper.GetCountDo(typeRukzak_);
            currentCountDi = BackPackHelper.GetCountDi(typeRukzak_);
            currentCountAos = BackPackHelper.GetCountAo(typeRukzak_);
        }

        /// <summary>
        /// Обновить данные
        /// </summary>
        private void UpdateDiDoModel()
        {


            // When the tab has just become active, every DO model reloads its settings first,
            // before the data below is applied.
            if (IsNewActiveModel)
            {
                for (int i = 0; i < M4_DO_N.Length; i++)
                {
                    M4_DO_N[i].UpdateSettings();
                }

            }

            // Reads register 318 (po), primary AOS measures, register 319 (signals), DI states and
            // DO states. UpdateProtects reads the same two registers.
            ushort? po = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).ReadRegister(318);
            float[] measures = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetAOSPrimary();
            ushort? signals = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).ReadRegister(319);
            bool[] dataDi = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetDI();
            bool[] dataDo = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetDO();

            // If any read is missing, the method returns without touching models. Because it
            // returns nothing, poll case 4 does not count this as a failure.
            if (po==null || measures==null || signals==null || dataDi==null ||dataDo==null)
            {
                return;
            }

          

         
            // The device's own DO model M4 takes element 0 of the DO array; backpack DO models
            // take elements 1 to 3 in UpdateRukzakModels.
            M4.UpdateData(po, signals, dataDi, dataDo[0], measures);

            // Writes typeRukzak_ directly by ref, without the property setter's notifications.
            Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetTypeRukzakAuto(ref typeRukzak_);
            updateDiCountByRukzType();
            // A new backpack type, or a newly activated tab, rebuilds the DI and AO models.
            if (typeRukzak_ != oldTypeRukzak || IsNewActiveModel)
            {
              
                oldTypeRukzak = typeRukzak_;
                // Dispatcher.Invoke blocks the poll thread until ReinitRukzakModels finishes on
                // the UI thread, so the data update below sees the rebuilt DiModels. Without an
                // Application the rebuild is skipped.
                Application.Current?.Dispatcher.Invoke(new Action(() => ReinitRukzakModels(IsOffline)));
             
                // Re-assigns the type through the setter so the visibility bindings and the DO
                // models learn of it.
                TypeRukzak = this.typeRukzak_;
            }
         

            UpdateRukzakModels(po, signals, dataDi, dataDo, measures);
      
        }

        /// <summary>
        /// Обновить входы и выходы рюкзака на вкладке M2
        /// </summary>
        private bool UpdateM2DiDoModel()
        {
            bool[] dataDi = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetDI();
            bool[] dataDo = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetDO();

            // Reads the backpack type directly into the field, as UpdateDiDoModel does, so the
            // lists below are sized for the current backpack.
            Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetTypeRukzakAuto(ref typeRukzak_);
            updateDiCountByRukzType();

            if (typeRukzak_ != oldTypeRukzak || IsNewActiveModel)
            {
                oldTypeRukzak = typeRukzak_;
                TypeRukzak = typeRukzak_;

                // Above 8 inputs, both M2 lists show inputs: list 1 has inputs 1 to 7 and list 2
                // has inputs 8 to currentCountDi. For example, 14 inputs give 7 and 7 items. With
                // 8 or fewer, list 1 holds inputs and list 2 holds outputs.
                if (BackPackHelper.GetCountDi(typeRukzak_) > 8)
                {
                    BindingList<M2_SimpleDiDoModel> list = new BindingList<M2_SimpleDiDoModel>();
                    for (int i = 0; i < 7; i++)
                    {
                        list.Add(new M2_SimpleDiDoModel(BackPackHelper.GetDiBaseName(TortaNex.DevicesIris.IrisSopt, (uint)(i + 1))));
                    }
                    M2.BpDioList1 = list;

                    list = new BindingList<M2_SimpleDiDoModel>();
                    for (int i = 7; i < currentCountDi; i++)
                    {
                        list.Add(new M2_SimpleDiDoModel(BackPackHelper.GetDiBaseName(TortaNex.DevicesIris.IrisSopt, (uint)(i + 1))));
                    }
                    M2.BpDioList2 = list;
                }
                else
                {
                    // In the smaller layout, each list is rebuilt only when its length differs
                    // from the current count, so unchanged lists keep their item objects.
                    if (M2.BpDioList1.Count != currentCountDi)
                    {
                        BindingList<M2_SimpleDiDoModel> listDi = new BindingList<M2_SimpleDiDoModel>();
                        for (int i = 0; i < currentCountDi; i++)
                        {
                            listDi.Add(new M2_SimpleDiDoModel(BackPackHelper.GetDiBaseName(TortaNex.DevicesIris.IrisSopt, (uint)(i + 1))));
                        }
                        M2.BpDioList1 = listDi;
                    }

                    if (M2.BpDioList2.Count != currentCountDo)
                    {
                        BindingList<M2_SimpleDiDoModel> listDo = new BindingList<M2_SimpleDiDoModel>();
                        for (int i = 0; i < currentCountDo; i++)
                        {
                            listDo.Add(new M2_SimpleDiDoModel(BackPackHelper.GetDoBaseName(TortaNex.DevicesIris.IrisSopt, (uint)(i + 1))));
                        }
                        M2.BpDioList2 = listDo;
                    }
                }

                // Self-assignment raises the HasBackpack notification, because that getter depends
                // on typeRukzak_.
                HasBackpack = HasBackpack;
            }

            // Names are refreshed on every pass, so name edits show up without a type change.
            List<string> diNames = GetDiNames();
            List<string> doNames = GetDoNames();

            for (int i = 0; i < M2.BpDioList1.Count; i++)
            {
                // Backpack input k uses name row k, because row 0 belongs to the device input. A
                // custom name is used when it is non-empty and its row exists (k below 15);
                // otherwise the base name for k is used.
                int num = i + 1;
                if (num < diNames.Count && diNames[num].Length > 0)
                {
                    M2.BpDioList1[i].Name = diNames[num];
                }
                else
                {
                    M2.BpDioList1[i].Name = BackPackHelper.GetDiBaseName(TortaNex.DevicesIris.IrisSopt, (uint)num);
                }
            }

            for (int i = 0; i < M2.BpDioList2.Count; i++)
            {
                // With more than one backpack output, list 2 is named from the DO name rows. Since
                // GetDoNames has four rows, custom names reach outputs 1 to 3 and later outputs
                // take base names.
                if (currentCountDo > 1)
                {
                    int num = i + 1;
                    if (num < doNames.Count && doNames[num].Length > 0)
                    {
                        M2.BpDioList2[i].Name = doNames[num];
                    }
                    else
                    {
                        M2.BpDioList2[i].Name = BackPackHelper.GetDoBaseName(TortaNex.DevicesIris.IrisSopt, (uint)num);
                    }
                }
                else
                {
                    // Otherwise list 2 continues the input numbering after list 1. For example,
                    // with 7 items in list 1, list item 0 is input 8 and uses diNames[8].
                    int num = M2.BpDioList1.Count + i + 1;
                    if (num < diNames.Count && diNames[num].Length > 0)
                    {
                        M2.BpDioList2[i].Name = diNames[num];
                    }
                    else
                    {
                        M2.BpDioList2[i].Name = BackPackHelper.GetDiBaseName(TortaNex.DevicesIris.IrisSopt, (uint)num);
                    }
                }
            }

            // Names are already updated when the data is missing. Returning false here counts as a
            // failed poll pass.
            if (dataDi == null || dataDo == null)
            {
                return false;
            }

            if (BackPackHelper.GetCountDi(typeRukzak_) > 8)
            {
                for (int i = 0; i < M2.BpDioList1.Count; i++)
                {
                    // DI element 0 is the device's own input, so backpack input i + 1 is read from
                    // dataDi[i + 1].
                    M2.BpDioList1[i].State = dataDi[i + 1];
                }

                for (int i = 0; i < M2.BpDioList2.Count; i++)
                {
                    // In the wide layout, list 2 continues in the DI array after list 1. For
                    // example, with 7 items in list 1, list item 0 reads dataDi[8].
                    M2.BpDioList2[i].State = dataDi[i + 1 + M2.BpDioList1.Count];
                }
            }
            else
            {
                for (int i = 0; i < M2.BpDioList1.Count; i++)
                {
                    M2.BpDioList1[i].State = dataDi[i + 1];
                }

                for (int i = 0; i < M2.BpDioList2.Count; i++)
                {
                    // In the narrow layout, list 2 reads DO states from element 1 onward; element
                    // 0 is the device output shown by M4.
                    M2.BpDioList2[i].State = dataDo[i + 1];
                }
            }

            return true;
        }

        /// <summary>
        /// Обновить состояние защит
        /// </summary>
        private bool UpdateProtects()
        {
            ushort? po = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).ReadRegister(318);
            float[] measures = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetAOSPrimary();
            ushort? signals = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).ReadRegister(319);

            // A false result counts as a failed poll pass in case 3.
            if (po == null || measures == null || signals == null)
            {
                return false;
            }

            foreach (SoptProtect protect in M3.ProtectList)
            {
                // Each protection reads its own bit: IdxPo from po and IdxOut from signals. For
                // example, IdxPo = 3 with po = 0b1000 marks it as tripped.
                protect.IsPoSrab = (po & (1 << protect.IdxPo)) != 0;
                protect.IsProtectSrab = (signals & (1 << protect.IdxOut)) != 0;
                // MeasType is cast to an index into the primary measure array, so every protection
                // type must map inside that array.
                protect.MeasVal = measures[(int)protect.MeasType];

                // Skew protections compare measures 7 and 8, with dUg0 added to the second. All
                // other types compare measures 3 and 4, with dU0 added. Both offsets come from
                // slots 250 and 251 in UstToUi.
                if (protect.ProtType == SoptProtect.PROT_TYPE.SKEW)
                {
                    protect.U1 = measures[7];
                    protect.U2 = measures[8] + (float)M3.dUg0.DoubleActualValue;
                }
                else
                {
                    protect.U1 = measures[3];
                    protect.U2 = measures[4] + (float)M3.dU0.DoubleActualValue;
                }
            }

            return true;
        }

        private void SetTimeIrisFromModbus()
        {
            var iristime = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetDateTime();

            // A DateTime whose Ticks are 100 or fewer, such as a default or unfilled value, is
            // ignored, so the global device time is not reset to year one.
            if (iristime.Ticks > 100)
            {
                Global.SetTimeIris(iristime);
            }
        }



        /// <summary>
        /// Обработка данных для USTAV
        /// </summary>
        private void UpdateCurrentModel()
        {
            // Counts consecutive failed passes. A successful pass resets it, and reaching
            // countTryUpdate calls eventsSoptMb.
            int errModBusCounter = 0;
            bool errorHappenedBefore = false;
            
            while (!IsStopThreadUpdate)
            {
                try
                {
                  
                    bool res = true;
                    // Offline, outside the device window, or paused: sleep one second and skip the
                    // pass without touching the error counter. InitValueUst uses
                    // IsPauseThreadUpdate to keep this loop idle during a bulk read.
                    if (IsOffline || !Global.IsIrisWindow || IsPauseThreadUpdate || IsPauseThreadUpdate1)
                    {
                        Thread.Sleep(1000);
                        continue;
                    }
                    // Device state is read on every pass, whatever the tab. A null result marks
                    // the pass failed, but the tab branch still runs, and there && skips most of
                    // the reads.
                    var data = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetDevState();

                    Thread.Sleep(10);

                    if (data != null)
                    {
                        // Access level 0 leaves settings-write mode. Level 1 or below also leaves
                        // calibration mode, so level 1 keeps IsWriteUst but clears IsWriteCalibr.
                        if (data.AccessLevel == 0)
                        {
                            if (IsWriteUst)
                            {
                                IsWriteUst = false;
                            }
                        }
                        if (data.AccessLevel <= 1)
                        {
                            if (IsWriteCalibr)
                            {
                                IsWriteCalibr = false;
                            }
                        }

                        // Publishes the access level and self-diagnostic word for the rest of the
                        // program, and then syncs the device clock.
                        Global.UD = data.AccessLevel;
                        Global.UpdateDiagInfo((byte)Modbus.ModbusClientNS.DeviceId.irsopt, data.SelfDiagWord);

                        SetTimeIrisFromModbus();
                    }
                    else
                    {
                        res = false;
                    }

                  

                    // Captured before the branch so that only this pass sees the tab as new. It is
                    // cleared after the branch, so UpdateDiDoModel, UpdateM2DiDoModel and
                    // MUpdate.UpdateSettings each act on it once.
                    var isNewModel = IsNewActiveModel;

                    switch (ActiveModel)
                    {
                        case 1:
              

                            {
                                if (res)
                                {
                                    // Device info (production dates, software and BLE versions,
                                    // info mask) is read only while the state read succeeded.
                                    // IsNewAosUstVersion depends on the version read here.
                                    M1.SetDTProductionDevice(Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetDateTimeProductionDevice());
                                    M1.SetDTProductionPO(Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetDateTimeProductionPO());
                                    M1.VershionPo = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetVersionPO();
                                    M1.VershionBle = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetVersionBLE();
                                    ParamInfo p = M1.GetInfodeviceMask();
                                    M1.SetInfoDevice(p);
                                }
                            }
                            break;
                        case 2:
                            {
                                // m3_ is passed by ref, so M2.UpdateData may assign the field
                                // without the M3 notification. && skips UpdateM2DiDoModel when
                                // this read fails.
                                res = res && M2.UpdateData(ref  m3_);
                                res = res && UpdateM2DiDoModel();
                                Thread.Sleep(1000);
                                break;
                            }
                        case 3:
                            {
                                // There is no sleep in this branch, so the protections tab polls
                                // with only the 10 ms pause after the state read.
                                res = res && M2.UpdateData(ref  m3_);
                                res = res && UpdateProtects();
                                break;
                            }
                        case 4:
                            {
                                if (res)
                                {
                                    // UpdateDiDoModel returns nothing, so missing data there never
                                    // counts as a failed pass.
                                    UpdateDiDoModel();
                                }

                                Thread.Sleep(1000);
                                break;
                            }
                        case 5:
                            {
                                // The oscillogram tab gets the DI names, the Bluetooth name and
                                // the serial number. It polls every 1.5 s.
                                res = res && M5.Update(GetDiNames(), M6.BlName, DeviceData.SerialNum.ToString());
                                Thread.Sleep(1500);
                                break;
                            }
                        case 6:
                            {
                                bool isUpdated = false;
                                uint timestamp = 0;
                                if (res)
                                {
                                    // isUpdated is not used below. Only a change in the timestamp
                                    // notifies the view.
                                    MLogModelView.Update(out isUpdated, out timestamp);
                                }

                                // The view is notified only when the timestamp differs from the
                                // one last stored, and then the stored value is updated so the
                                // same timestamp does not notify twice.
                                if (ViewNotifyEvent != null && ElModelView_.LastTimestamp != timestamp)
                                {
                                    ViewNotifyEvent.BeginInvoke(Global.NotifCodes.UpdateEvents, null, null);
                                    ElModelView_.LastTimestamp = timestamp;
                                }
                                break;
                            }
                        case 7:
                            {
                                // A failed state read or a failed backpack query marks the pass
                                // failed. Otherwise the result goes through HasEthBp for bindings,
                                // and Ethernet diagnostics are read only when the backpack is
                                // present.
                                if (!res || !Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetEthBackpackAuto(ref hasEthBp))
                                {
                                    res = false;
                                }
                                else
                                {
                                    HasEthBp = hasEthBp;
                                    if (HasEthBp)
                                    {
                                        M6.UpdateEthDiag();
                                    }
                                }
                                Thread.Sleep(1000);
                                break;
                            }
                        case 8:
                            { // update params
                                // MUpdate reloads its settings only on the first pass after the
                                // tab opens. Its data is read on every pass.
                                if (isNewModel)
                                {
                                    res = res && MUpdate.UpdateSettings(IsOffline);
                                }
                                res = res && MUpdate.UpdateData();
                                Thread.Sleep(1000);
                                break;
                            }
                        default:
                            {
                                
                                // Any other tab only checks the firmware state.
                                res = res && Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).checkIsFirmware();

                                Thread.Sleep(1000);
                                break;
                            }
                    }

                    if (isNewModel)
                    {
                        IsNewActiveModel = false;
                    }

                    if (!res)
                    {
                        errModBusCounter++;
                    }

                    else
                    {
                        errModBusCounter = 0;
                        errorHappenedBefore = false;

                        // A successful pass restores the threshold to 3 if it had been raised.
                        if (countTryUpdate > 3)
                        {
                            countTryUpdate = 3;
                        }
                    }

                    // Because errorHappenedBefore is set just above, both outcomes reset the
                    // serial transport. SM_Repeat also reconnects and restarts the count. Any
                    // other answer leaves the count at the threshold, so the next failed pass asks
                    // again.
                    if (errModBusCounter >= countTryUpdate)
                    {
                       
                        errorHappenedBefore = true;
                        if (eventsSoptMb.Invoke() != SostMessage.SM_Repeat)
                        {
                            
                            Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).modbusTransport.ResetSerial();
                        }
                        else
                        {
                           
                            if (errorHappenedBefore)
                            {
                                Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).modbusTransport.ResetSerial();
                            }
                            ReconectDevice();
                            errModBusCounter = 0;
                        }
                    }
                }
                catch (Exception )
                {
                    // An exception anywhere in the pass releases the transport mutex, counts as a
                    // failed pass and waits one second before the loop continues.
                    Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).modbusTransport.ReleaseMutex();
                    errModBusCounter++;
                    Thread.Sleep(1000);
                }
            }
        }

        public override bool startAuthorization()
        {
            // Without a handler, authorization is treated as refused.
            if (EventAuthorization == null)
                return false;

            return EventAuthorization();
        }

        public override void NotifierRes()
        {
            // Raises the change for DurationOscill so bindings re-read the oscillogram duration.
            NotifyPropertyChangedNew("DurationOscill");
        }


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

        /// <summary>
        /// Делает вкладки активными для доступа, что отвечает за один таб
        /// </summary>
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
            // Cleared by the poll loop when the device reports access level 0.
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
            // Cleared by the poll loop at access level 1 or below. UstToUi reads the ADC
            // calibration state only while it is set.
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
        /// Показывать вторичное питание
        /// </summary>
        public Boolean IsVisibleSecondaryPower
        {
            get
            {
                // Read from the current user's registry on every get. Only an integer value other
                // than zero gives true; a missing key, a missing value or another type gives
                // false.
                var key = Registry.CurrentUser.OpenSubKey("MT")?.OpenSubKey("KIWI");
                var value = key?.GetValue("IsVisibleSecondaryPower");
                if (value is int && (int)value != 0)
                {
                    return true;
                }

                return false;
            }
        }


        private M2ModelView_IrisSopt m2_ = new M2ModelView_IrisSopt();
        public M2ModelView_IrisSopt M2
        {
            get => m2_;
            set
            {
                m2_ = value;
                NotifyPropertyChanged("M2");
            }
        }

        /// <summary>
        /// Its backing field m3_ is passed by ref to M2.UpdateData in poll cases 2 and 3.
        /// </summary>
        private M3_SettingsModelView_IrisSopt m3_ = new M3_SettingsModelView_IrisSopt();
        public M3_SettingsModelView_IrisSopt M3
        {
            get => m3_;
            set
            {
                m3_ = value;
                NotifyPropertyChanged("M3");
            }
        }


        /// <summary>
        /// Для DO РПО
        /// </summary>
        public M4_DoModelView_IrisSopt[] M4_DO_N = new M4_DoModelView_IrisSopt[4];

        /// <summary>
        /// Данные для РПО
        /// </summary>
        private M4_DoModelView_IrisSopt m4_;
        public M4_DoModelView_IrisSopt M4
        {
            // Index 0 of M4_DO_N, fed with DO element 0 in UpdateDiDoModel. It also supplies row 1
            // of the DI bit mask through DO_Reset.
            get => m4_;
            set
            {
                m4_ = value;
                NotifyPropertyChanged("M4");
            }
        }

        /// <summary>
        /// Данные для РПО 1
        /// </summary>
        private M4_DoModelView_IrisSopt M4_DO_1_;
        public M4_DoModelView_IrisSopt M4_DO_1
        {
            // Backpack DO models 1 to 3 are updated only for the TR_DI_DO backpack, and only when
            // the DO array has enough elements.
            get => M4_DO_1_;
            set
            {
                M4_DO_1_ = value;
                NotifyPropertyChanged("M4_DO_1");
            }
        }


        /// <summary>
        /// Данные для РПО 2
        /// </summary>
        private M4_DoModelView_IrisSopt M4_DO_2_;
        public M4_DoModelView_IrisSopt M4_DO_2
        {
            get => M4_DO_2_;
            set
            {
                M4_DO_2_ = value;
                NotifyPropertyChanged("M4_DO_2");
            }
        }


        /// <summary>
        /// Данные для РПО 3
        /// </summary>
        private M4_DoModelView_IrisSopt M4_DO_3_;
        public M4_DoModelView_IrisSopt M4_DO_3
        {
            get => M4_DO_3_;
            set
            {
                M4_DO_3_ = value;
                NotifyPropertyChanged("M4_DO_3");
            }
        }

        private M5_OscillModelView_IrisSopt m5_ = new M5_OscillModelView_IrisSopt();
        /// <summary>
        /// Oscillogram settings. UstToUi fills the slots 29, 31, 34 and 105 and the per-signal
        /// thresholds, which are addressed by their own Id.
        /// </summary>
        public M5_OscillModelView_IrisSopt M5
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


        private M_IrisSopt_UpdateModelView mUpdate_ = new M_IrisSopt_UpdateModelView();
        /// <summary>
        /// Firmware update view. It receives this view through SetParent and SetMv, and
        /// CloseThreadUpdate stops its threads through ShouldStopUpdateThreads.
        /// </summary>
        public M_IrisSopt_UpdateModelView MUpdate
        {
            get => mUpdate_;
            set
            {
                mUpdate_ = value;
                NotifyPropertyChangedNew("MUpdate");
            }
        }

        /// <summary>
        /// Индикация
        /// </summary>
        private ModelSetting BlinkIndicator_;
        /// <summary>
        /// Slot 42, created from the memory map metadata in the constructor.
        /// </summary>
        public ModelSetting BlinkIndicator
        {
            get => BlinkIndicator_;
            set
            {
                BlinkIndicator_ = value;
                NotifyPropertyChanged("BlinkIndicator");
            }
        }


        private Setting_Model OSCmatDi_;
        /// <summary>
        /// Slot 110. Its bits make up row 0 of the DI bit mask.
        /// </summary>
        public Setting_Model OSCmatDi
        {
            get => OSCmatDi_;
            set
            {
                OSCmatDi_ = value;
                NotifyPropertyChangedNew("OSCmatDi");
            }
        }


        /// <summary>
        /// Названия входных и выходных сигналов для прибора
        /// </summary>
        private Setting_Model[,] DiUserNames_ = new Setting_Model[15, 4];
        /// <summary>
        /// DI names use 15 rows of 4 slots from 150, and DO names use 4 rows of 4 slots from 134.
        /// Both are filled from and written back to the slot array.
        /// </summary>
        private Setting_Model[,] DoUserNames_ = new Setting_Model[4, 4];

     

        /// <summary>
        /// Рассчитать длительность осцилла, как это считает устройство
        /// </summary>
        /// <returns>Длительность в секундах</returns>
        public float SetDurationOscillOffline()
        {

            int kol_dig;
            // DIG and ANALOG both count as 3, and any other channel setting counts as 6.
            switch (M5.ListChannels.Value)
            {
                case (int)IrisOscillViewModel.ENUM_Config.DIG:
                    kol_dig = 3;
                    break;
                case (int)IrisOscillViewModel.ENUM_Config.ANALOG:
                    kol_dig = 3;
                    break;
                default:
                    kol_dig = 6;
                    break;
            }

            double mnozh = 1;
            // Values other than the four listed keep the factor 1.
            switch (M5.OscD.Value)
            {
                case (int)IrisOscillViewModel.ENUM_Duration.OSC_500MSEK:
                    mnozh = 1;
                    break;
                case (int)IrisOscillViewModel.ENUM_Duration.OSC_1SEC:
                    mnozh = 2;
                    break;
                case (int)IrisOscillViewModel.ENUM_Duration.OSC_250MSEK:
                    mnozh = 0.5;
                    break;
                case (int)IrisOscillViewModel.ENUM_Duration.OSC_125MSEK:
                    mnozh = 0.25;
                    break;
            }

            // Gives 1000, 2000, 500 or 250 for factors 1, 2, 0.5 and 0.25.
            int freq_otchet = (int)(mnozh * 1000);

            // The first division is an integer one. For example, kol_dig = 3 gives 65024 / 10 =
            // 6502, and with factor 1 the result is 6.502. kol_dig = 6 gives 65024 / 16 = 4064,
            // which with factor 2 gives 2.032.
            return (float)(65024 / ((kol_dig + 1 + 1) * 2)) / freq_otchet;
        }

        /// <summary>
        /// Set outside this class and cleared by the poll loop after one pass, so the branch for
        /// the new tab reloads its settings once.
        /// </summary>
        public bool IsNewActiveModel { get; internal set; }

        /// <summary>
        /// Обновляет UI после сброса на заводские или загрузки параметров
        /// </summary>
        public bool UstToUi(int[] allUstValue, bool isOffline = false)
        {
            // The array must have at least 319 slots, because indices up to 318 are read below.
            IsOffline = isOffline;
            ParamInfo paramInfo = new ParamInfo();
            // Device info comes from slots 100 to 103. The device id is fixed and one RS-485 port
            // is assumed.
            paramInfo.dInCount = allUstValue[102];
            paramInfo.dOutCount = allUstValue[103];
            paramInfo.size = allUstValue[100];
            paramInfo.power = allUstValue[101];
            paramInfo.Rs485Count = 1;
            paramInfo.deviceId = Modbus.ModbusClientNS.DeviceId.irsopt;
            M1.SetInfoDevice(paramInfo, isOffline);

            IsViewRs485 = true;
            IsViewOscill = true;
            IsViewDiDo = true;


            // Values are assigned first and SetMvCommon is called afterwards, mostly in the blocks
            // further down, so each setting is tied to this view only once its new value is in
            // place.
            M3.ViewsEnabledMV.ModeView.Value = allUstValue[16];
            M3.ColorDiods.Value = allUstValue[41];
            M3.PeriodAver.Value = allUstValue[39];
            M3.AvtoDel.Value = allUstValue[25];
            M3.PosSep.Value = allUstValue[24];
            M3.Bright.Value = allUstValue[38];
            M3.PerUpdate.Value = allUstValue[36];
            M3.Hyst.Value = allUstValue[37];
            M3.ZeroZone.Value = allUstValue[35];
            M3.ColorMode.Value = allUstValue[40];
            M3.UNom.Value = allUstValue[13];
            M3.ButtonDelta.Value = allUstValue[121];
            M3.ButtonDelta.SetMvCommon(this);
            // Self-assignment runs the setter again with the current value, so its dependants are
            // refreshed after ButtonDelta changes.
            M3.ButtonDeltaRevert = M3.ButtonDeltaRevert;
            M3.Time2.Value = allUstValue[4];

            for (int i = 0; i < M3.ProtectList.Count; i++)
            {
                // Each protection reads its own slots from the array passed by ref, and gets this
                // view as well.
                M3.ProtectList[i].SetAllUstValues(ref allUstValue, this);
            }


            // OSCmatDi and the DO settings are loaded before the bit-mask refresh is posted, so
            // the posted rebuild reads the new values.
            OSCmatDi.Value = allUstValue[110];
            for (int i = 0; i < M4_DO_N.Length; i++)
            {
                M4_DO_N[i].SetAllUstValues(ref allUstValue);
            }


            updateM4BitMaskUi();

            for (int i = 0; i < M5.PoOsc.Count(); i++)
            {
                // The threshold settings are read from the slot given by each one's own Id.
                // Entries without one are skipped.
                if (M5.PoOsc[i].GranSignPo != null)
                {
                    M5.PoOsc[i].GranSignPo.Value = allUstValue[M5.PoOsc[i].GranSignPo.Id];
                }
            }

            for (int i = 0; i < M5.PoOscPrimary.Count(); i++)
            {
                if (M5.PoOscPrimary[i].GranSignPo != null)
                {
                    M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[M5.PoOscPrimary[i].GranSignPo.Id];
                }
            }

            M5.PoFlagsOsc.Value = allUstValue[29];
            M5.PoSignalFlagsOsc.Value = allUstValue[M5.PoSignalFlagsOsc.Id];
            M5.OscD.Value = allUstValue[31];
            M5.OscLength.Value = allUstValue[105];
            M5.ListChannels.Value = allUstValue[34];

            // Called after all five oscillogram slots are set, so M5 recomputes from a consistent
            // set.
            M5.UpdateSettings();


            if (isOffline)
            {
                // Offline, five oscillogram entries numbered 1 to 5 are added with the current
                // time, so the list is not empty without a device.
                for (uint i = 1; i < 6; i++)
                {
                    M5.addOscillInfo(i, i, "Осциллограмма " + i, 1, DateTime.Now, "причина", "прчн","","");
                }
            }
           

            // Serial Modbus settings take slots 80 to 84, followed by link-layer settings in 85 to
            // 95.
            M6.AddresMb.Value = allUstValue[81];
            M6.SpeedMb.Value = allUstValue[82];
            M6.Parity.Value = allUstValue[83];
            M6.StopBits.Value = allUstValue[84];
            M6.TypeProtocol.Value = allUstValue[80];

            M6.ChAddr.Value = allUstValue[85];
            M6.AsduAddr.Value = allUstValue[86];
            M6.ChLen.Value = allUstValue[87];
            M6.AsduLen.Value = allUstValue[88];
            M6.CotLen.Value = allUstValue[89];
            M6.IoaLen.Value = allUstValue[90];

            M6.AcceptTimeout.Value = allUstValue[91];
            M6.RepeatTimeout.Value = allUstValue[92];
            M6.UseSingleCharACK.Value = allUstValue[93];
            M6.LinkTimeout.Value = allUstValue[94];
            M6.UseSpontaneous.Value = allUstValue[95];

            // Dead bands and buffer flags: slots 96, 97, 117, 119 and 120.
            M6.Db_u.Value = allUstValue[96];
            M6.Db_kpu.Value = allUstValue[97];
            M6.Db_u_rel.Value = allUstValue[119];
            M6.Db_u_rel_flag.Value = allUstValue[120];
            M6.ClearBufFlag.Value = allUstValue[117];

            M6.BgPeriodSynch.Value = allUstValue[98];
            M6.BtOff.Value = allUstValue[106];
            M6.TimeSynch.Value = allUstValue[99];
            M6.TimeBtMin.Value = allUstValue[3];
            // Ethernet, SNTP and MMS settings take slots 255 to 259 and 305. Protocol settings
            // with the P104 prefix take slots 258 and 260 to 294.
            M6.SNTP_enabled.Value = allUstValue[255];
            M6.SNTP_ip.Value = allUstValue[256];
            M6.SNTP_ipPort.Value = allUstValue[257];
            M6.MMS_enabled.Value = allUstValue[259];
            M6.MMS_Port.Value = allUstValue[305];

            M6.P104_enabled.Value = allUstValue[258];
            M6.P104_ip.Value = allUstValue[260];
            M6.P104_ipMask.Value = allUstValue[261];
            M6.P104_ipGateway.Value = allUstValue[262];
            M6.P104_ipPort.Value = allUstValue[263];
            M6.P104_AsduAddr.Value = allUstValue[264];
            M6.P104_AcceptTimeout.Value = allUstValue[265];
            M6.P104_RepeatTimeout.Value = allUstValue[266];
            M6.P104_LinkTimeout.Value = allUstValue[267];
            M6.P104_UseSpontaneous.Value = allUstValue[268];
            M6.P104_Db_i.Value = allUstValue[269];
            M6.P104_Db_u.Value = allUstValue[270];
            M6.P104_Db_f.Value = allUstValue[271];
            M6.P104_Db_power.Value = allUstValue[272];
            M6.P104_Db_cosFi.Value = allUstValue[273];
            M6.P104_Db_i_rel.Value = allUstValue[274];
            M6.P104_Db_u_rel.Value = allUstValue[275];
            M6.P104_Db_f_rel.Value = allUstValue[276];
            M6.P104_Db_power_rel.Value = allUstValue[277];
            M6.P104_Db_cosFi_rel.Value = allUstValue[278];
            M6.P104_Db_i_rel_flag.Value = allUstValue[279];
            M6.P104_Db_u_rel_flag.Value = allUstValue[280];
            M6.P104_Db_f_rel_flag.Value = allUstValue[281];
            M6.P104_Db_power_rel_flag.Value = allUstValue[282];
            M6.P104_Db_cosfi_rel_flag.Value = allUstValue[283];
            M6.P104_BgPeriodSynch.Value = allUstValue[284];
            M6.P104_ClearBufFlag.Value = allUstValue[286];
            M6.P104_UseTimezone.Value = allUstValue[287];
            M6.P104_t0.Value = allUstValue[288];
            M6.P104_t1.Value = allUstValue[289];
            M6.P104_t2.Value = allUstValue[290];
            M6.P104_t3.Value = allUstValue[291];
            M6.P104_k.Value = allUstValue[292];
            M6.P104_w.Value = allUstValue[293];
            M6.P104_Aos101Type.Value = allUstValue[294];

            // Backpack serial settings take slots 297 to 300. The backpack time zone is slot 254.
            M6.BpAddresMb.Value = allUstValue[297];
            M6.BpSpeedMb.Value = allUstValue[298];
            M6.BpParity.Value = allUstValue[299];
            M6.BpStopBits.Value = allUstValue[300];
            M6.Bp_TimezoneMin.Value = allUstValue[254];

            // The second-interface and redundancy settings take slots 302 and 309 to 318. Slot 318
            // is the last one read, which is why 319 slots are needed.
            M6.SNTP_periodSec.Value = allUstValue[302];
            M6.DHCP_enabled.Value = allUstValue[309];
            M6.DHCP_enabled2.Value = allUstValue[310];
            M6.SNTP_enabled2.Value = allUstValue[311];
            M6.SNTP_ip2.Value = allUstValue[312];
            M6.SNTP_ipPort2.Value = allUstValue[313];
            M6.P104_ip2.Value = allUstValue[314];
            M6.P104_ipMask2.Value = allUstValue[315];
            M6.P104_ipGateway2.Value = allUstValue[316];
            M6.Redundancy.Value = allUstValue[317];
            M6.EthWriteDisabled.Value = allUstValue[318];




            // Ties each newer Ethernet setting to this view after its value is set.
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

            if (isOffline)
            {
                // Offline there is no device to ask, so an Ethernet backpack is assumed present.
                HasEthBp = true;
            }
            // Self-assignment re-runs the MMS_enabled setter so anything that depends on it
            // refreshes.
            M6.MMS_enabled = M6.MMS_enabled;



            // The Bluetooth name is packed in slots 107 to 109, four bytes each in machine byte
            // order, which gives twelve bytes in total.
            var tmpArr1 = BitConverter.GetBytes(allUstValue[107]);
            var tmpArr2 = BitConverter.GetBytes(allUstValue[108]);
            var tmpArr3 = BitConverter.GetBytes(allUstValue[109]);
            byte[] tmpArr4 = new byte[tmpArr1.Length + tmpArr2.Length + tmpArr3.Length];

            System.Array.Copy(tmpArr1, 0, tmpArr4, 0, tmpArr1.Length);
            System.Array.Copy(tmpArr2, 0, tmpArr4, tmpArr1.Length, tmpArr2.Length);
            System.Array.Copy(tmpArr3, 0, tmpArr4, tmpArr1.Length + tmpArr2.Length, tmpArr3.Length);




            // drop zero bytes
            var str = Encoding.GetEncoding(866).GetString(tmpArr4.Where(x => x != 0).ToArray());
            M6.SetBlName(str);


            M7.Tcomp.Value = allUstValue[26];
            M7.ADCcomp.Value = allUstValue[28];
            M7.Sec_sign.Value = allUstValue[27];
            if (IsWriteCalibr)
            {
                // The ADC calibration state is read from the memory map only in calibration mode,
                // and M7 then recomputes its settings.
                M7.SetIsAdcCalibr(Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).IsAdcValFCiC());

                M7.UpdateSettings();
            }


            // M8 mirrors the system slots 100 to 103 and slot 0. It also takes the serial number
            // and production date read earlier.
            M8.SYS_Size.Value = allUstValue[100];
            M8.SYS_Power.Value = allUstValue[101];
            M8.SYS_DinCount.Value = allUstValue[102];
            M8.SYS_DoutCount.Value = allUstValue[103];
            M8.SYS_RS485.Value = allUstValue[0];
            M8.SerialNum = DeviceData.SerialNum.ToString();
            M8.DateProduction = M1.DTProductionDevice_DT;

            // MUpdate reloads its settings with the offline flag, so it matches the mode this load
            // ran in.
            MUpdate.UpdateSettings(isOffline);

            M3.ViewsEnabledMV.ModeView.SetMvCommon(this);
            M3.Fix.SetMvCommon(this);
            M3.ColorDiods.SetMvCommon(this);
            M3.PeriodAver.SetMvCommon(this);
            M3.AvtoDel.SetMvCommon(this);
            M3.PosSep.SetMvCommon(this);
            M3.Bright.SetMvCommon(this);
            M3.PerUpdate.SetMvCommon(this);
            M3.Hyst.SetMvCommon(this);
            M3.ZeroZone.SetMvCommon(this);
            M3.ColorMode.SetMvCommon(this);
            M3.Time2.SetMvCommon(this);
            // Every DO model's logic, timing, threshold and flag settings are tied to this view.
            // Null thresholds are skipped.
            for (int i = 0; i < M4_DO_N.Length; i++)
            {
                M4_DO_N[i].DoLog.SetMvCommon(this);
                M4_DO_N[i].DoTtype.SetMvCommon(this);
                M4_DO_N[i].DoRType.SetMvCommon(this);
                M4_DO_N[i].DoInv.SetMvCommon(this);
                M4_DO_N[i].DoTTime.SetMvCommon(this);
                M4_DO_N[i].DoRTime.SetMvCommon(this);
                for (int j = 0; j < M4_DO_N[i].PoDo.Count(); j++)
                {
                    M4_DO_N[i].PoDo[j]?.GranSignPo?.SetMvCommon(this);
                }
                M4_DO_N[i].PoFlagsDo.SetMvCommon(this);
                M4_DO_N[i].PoSignalFlagsDo.SetMvCommon(this);
                M4_DO_N[i].RS485ControlPo.SetMvCommon(this);
                M4_DO_N[i].RS485ControlCommandPo.SetMvCommon(this);
                M4_DO_N[i].PoFlagsDi.SetMvCommon(this);
                M4_DO_N[i].PoFlagsDiInversion.SetMvCommon(this);
            }
          

            for (int i = 0; i < M5.PoOsc.Count(); i++)
            {
                M5.PoOsc[i]?.GranSignPo?.SetMvCommon(this);
            }

            for (int i = 0; i < M5.PoOscPrimary.Count(); i++)
            {
                M5.PoOscPrimary[i]?.GranSignPo?.SetMvCommon(this);
            }
            M5.PoFlagsOsc.SetMvCommon(this);
            M5.PoSignalFlagsOsc.SetMvCommon(this);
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
            M6.Db_u.SetMvCommon(this);
            M6.Db_u_rel.SetMvCommon(this);
            M6.Db_u_rel_flag.SetMvCommon(this);
            M6.ClearBufFlag.SetMvCommon(this);
            M6.BgPeriodSynch.SetMvCommon(this);
            M6.TimeSynch.SetMvCommon(this);
            M6.TimeBtMin.SetMvCommon(this);
            M6.BtOff.SetMvCommon(this);

            M6.SetMvCommon(this);

            // User screen layout takes slots 17 to 23, and slot 15 is the menu auto-roll.
            M3.UserView_0_0.Value = allUstValue[18];
            M3.UserView_0_1.Value = allUstValue[19];
            M3.UserView_0_2.Value = allUstValue[20];
            M3.UserView_1_0.Value = allUstValue[21];
            M3.UserView_1_1.Value = allUstValue[22];
            M3.UserView_1_2.Value = allUstValue[23];
            M3.ViewsEnabledMV.ViewsEnabled.Value = allUstValue[17];
            BlinkIndicator.Value = allUstValue[42];
            M3.MenuAutoRoll.Value = allUstValue[15];

            M3.UserView_0_0.SetMvCommon(this);
            M3.UserView_0_1.SetMvCommon(this);
            M3.UserView_0_2.SetMvCommon(this);
            M3.UserView_1_0.SetMvCommon(this);
            M3.UserView_1_1.SetMvCommon(this);
            M3.UserView_1_2.SetMvCommon(this);
            M3.ViewsEnabledMV.ViewsEnabled.SetMvCommon(this);
            BlinkIndicator.SetMvCommon(this);
            M3.MenuAutoRoll.SetMvCommon(this);

            // A layout with no views enabled is forced to 1 after the setting is tied to the view.
            // UiToUst then writes 1 back to slot 17.
            if (M3.ViewsEnabledMV.ViewsEnabled.Value == 0)
            {
                M3.ViewsEnabledMV.ViewsEnabled.Value = 1;
            }

            OSCmatDi.authorization = checkedPass;
            for (int i = 0; i < M4_DO_N.Length; i++)
            {
                M4_DO_N[i].DO_Reset.authorization = checkedPass;
                // Each DO model also receives the whole slot array for its own settings.
                M4_DO_N[i].UpdateSettings(allUstValue);
            }


            MUpdate.SetMv(this);


            // Event-log and measurement-log flags take slots 218, 115 and 116. Both logs are then
            // cleared, so data from a previous device does not remain.
            ElModelView.IsEventLogEnabled.Value = allUstValue[218];
            ElModelView.IsEventLogEnabled.SetMvCommon(this);

            MLogModelView.IsMLogEnabled.Value = allUstValue[115];
            MLogModelView.IsMLogEnabled.SetMvCommon(this);

            MLogModelView.WindowMinutes.Value = allUstValue[116];
            MLogModelView.WindowMinutes.SetMvCommon(this);

            MLogModelView.ClearData();
            ElModelView.ClearData();

            //filling part of the indicator names
            for (int j = 0; j < 15; j++)
            {
                for (int i = 0; i < 4; i++)
                {
                    var addr = 150 + (j * 4) + i;
                    var s = MemoryMapDevice.IrisSoptUst.GetSetting(addr);
                    // The name slots are copied back into the same Setting_Model objects that the
                    // constructor built, so DI models and DO models that hold them see the new
                    // names.
                    DiUserNames_[j, i].Value = allUstValue[addr];
                }
            }
            for (int j = 0; j < 4; j++)
            {
                for (int i = 0; i < 4; i++)
                {
                    var addr = 134 + (j * 4) + i;
                    DoUserNames_[j, i].Value = allUstValue[addr];
                }
            }



            // The compensation values in slots 249 to 251 also feed UpdateProtects through dU0 and
            // dUg0.
            M3.Compen.Value = allUstValue[249];
            M3.dU0.Value = allUstValue[250];
            M3.dUg0.Value = allUstValue[251];
            M3.Compen.SetMvCommon(this);
            M3.dU0.SetMvCommon(this);
            M3.dUg0.SetMvCommon(this);

            // Resumes the poll loop that InitValueUst paused for the online read.
            IsPauseThreadUpdate = false;
          

            return true;
        }

        /// <summary>
        /// A copy of the slots taken in InitValueUst. UiToUst starts from it, so slots that no
        /// model owns keep the values that were read from the device or the file.
        /// </summary>
        private int[] cachedUstValues;

        /// <summary>
        /// Сохранение данных из UI в массив для отправки
        /// </summary>
        public bool UiToUst(int[] allUstValue, bool isOffline)
        {
            // copy if there is no need to update it
            Array.Copy(cachedUstValues, allUstValue, Math.Min(cachedUstValues.Length, allUstValue.Length));

            // Mirrors UstToUi slot by slot, in the same order. Any slot added on one side needs
            // the matching line on the other.
            allUstValue[16] = M3.ViewsEnabledMV.ModeView.Value;
            allUstValue[41] = M3.ColorDiods.Value;
            allUstValue[39] = M3.PeriodAver.Value;
            allUstValue[25] = M3.AvtoDel.Value;
            allUstValue[24] = M3.PosSep.Value;
            allUstValue[38] = M3.Bright.Value;
            allUstValue[36] = M3.PerUpdate.Value;
            allUstValue[37] = M3.Hyst.Value;
            allUstValue[35] = M3.ZeroZone.Value;
            allUstValue[40] = M3.ColorMode.Value;
            allUstValue[13] = M3.UNom.Value;

            allUstValue[121] = M3.ButtonDelta.Value;

            allUstValue[4] = M3.Time2.Value;

            for (int i = 0; i < M3.ProtectList.Count; i++)
            {
                // Each protection writes its own slots into the array passed by ref.
                M3.ProtectList[i].GetAllUstValues(ref allUstValue);
            }

            allUstValue[110] = OSCmatDi.Value;
            for (int i = 0; i < M4_DO_N.Length; i++)
            {
                M4_DO_N[i].GetAllUstValues(ref allUstValue);
            }
            

            allUstValue[29] = M5.PoFlagsOsc.Value;
            // This slot index comes from the setting's own Id, as in UstToUi.
            allUstValue[M5.PoSignalFlagsOsc.Id] = M5.PoSignalFlagsOsc.Value;
            allUstValue[31] = M5.OscD.Value;
            allUstValue[105] = M5.OscLength.Value;
            allUstValue[34] = M5.ListChannels.Value;

            allUstValue[81] = M6.AddresMb.Value;
            allUstValue[82] = M6.SpeedMb.Value;
            allUstValue[83] = M6.Parity.Value;
            allUstValue[84] = M6.StopBits.Value;
            allUstValue[80] = M6.TypeProtocol.Value;
            allUstValue[85] = M6.ChAddr.Value;
            allUstValue[86] = M6.AsduAddr.Value;

            allUstValue[87] = M6.ChLen.Value;
            allUstValue[88] = M6.AsduLen.Value;
            allUstValue[89] = M6.CotLen.Value;
            allUstValue[90] = M6.IoaLen.Value;

            allUstValue[91] = M6.AcceptTimeout.Value;
            allUstValue[92] = M6.RepeatTimeout.Value;
            allUstValue[93] = M6.UseSingleCharACK.Value;
            allUstValue[94] = M6.LinkTimeout.Value;
            allUstValue[95] = M6.UseSpontaneous.Value;

            allUstValue[96] = M6.Db_u.Value;
            allUstValue[97] = M6.Db_kpu.Value;
            allUstValue[119] = M6.Db_u_rel.Value;
            allUstValue[120] = M6.Db_u_rel_flag.Value;
            allUstValue[117] = M6.ClearBufFlag.Value;

            allUstValue[98] = M6.BgPeriodSynch.Value;
            allUstValue[106] = M6.BtOff.Value;
            allUstValue[99] = M6.TimeSynch.Value;
            allUstValue[3] = M6.TimeBtMin.Value;

            allUstValue[255] = M6.SNTP_enabled.Value;
            allUstValue[256] = M6.SNTP_ip.Value;
            allUstValue[257] = M6.SNTP_ipPort.Value;
            allUstValue[259] = M6.MMS_enabled.Value;
            allUstValue[305] = M6.MMS_Port.Value;

            allUstValue[258] = M6.P104_enabled.Value;
            allUstValue[260] = M6.P104_ip.Value;
            allUstValue[261] = M6.P104_ipMask.Value;
            allUstValue[262] = M6.P104_ipGateway.Value;
            allUstValue[263] = M6.P104_ipPort.Value;
            allUstValue[264] = M6.P104_AsduAddr.Value;
            allUstValue[265] = M6.P104_AcceptTimeout.Value;
            allUstValue[266] = M6.P104_RepeatTimeout.Value;
            allUstValue[267] = M6.P104_LinkTimeout.Value;
            allUstValue[268] = M6.P104_UseSpontaneous.Value;
            allUstValue[269] = M6.P104_Db_i.Value;
            allUstValue[270] = M6.P104_Db_u.Value;
            allUstValue[271] = M6.P104_Db_f.Value;
            allUstValue[272] = M6.P104_Db_power.Value;
            allUstValue[273] = M6.P104_Db_cosFi.Value;
            allUstValue[274] = M6.P104_Db_i_rel.Value;
            allUstValue[275] = M6.P104_Db_u_rel.Value;
            allUstValue[276] = M6.P104_Db_f_rel.Value;
            allUstValue[277] = M6.P104_Db_power_rel.Value;
            allUstValue[278] = M6.P104_Db_cosFi_rel.Value;
            allUstValue[279] = M6.P104_Db_i_rel_flag.Value;
            allUstValue[280] = M6.P104_Db_u_rel_flag.Value;
            allUstValue[281] = M6.P104_Db_f_rel_flag.Value;
            allUstValue[282] = M6.P104_Db_power_rel_flag.Value;
            allUstValue[283] = M6.P104_Db_cosfi_rel_flag.Value;
            allUstValue[284] = M6.P104_BgPeriodSynch.Value;
            allUstValue[286] = M6.P104_ClearBufFlag.Value;
            allUstValue[287] = M6.P104_UseTimezone.Value;
            allUstValue[288] = M6.P104_t0.Value;
            allUstValue[289] = M6.P104_t1.Value;
            allUstValue[290] = M6.P104_t2.Value;
            allUstValue[291] = M6.P104_t3.Value;
            allUstValue[292] = M6.P104_k.Value;
            allUstValue[293] = M6.P104_w.Value;
            allUstValue[294] = M6.P104_Aos101Type.Value;

            allUstValue[297] = M6.BpAddresMb.Value;
            allUstValue[298] = M6.BpSpeedMb.Value;
            allUstValue[299] = M6.BpParity.Value;
            allUstValue[300] = M6.BpStopBits.Value;
            allUstValue[254] = M6.Bp_TimezoneMin.Value;

            allUstValue[302] = M6.SNTP_periodSec.Value;
            allUstValue[309] = M6.DHCP_enabled.Value;
            allUstValue[310] = M6.DHCP_enabled2.Value;
            allUstValue[311] = M6.SNTP_enabled2.Value;
            allUstValue[312] = M6.SNTP_ip2.Value;
            allUstValue[313] = M6.SNTP_ipPort2.Value;
            allUstValue[314] = M6.P104_ip2.Value;
            allUstValue[315] = M6.P104_ipMask2.Value;
            allUstValue[316] = M6.P104_ipGateway2.Value;
            allUstValue[317] = M6.Redundancy.Value;
            allUstValue[318] = M6.EthWriteDisabled.Value;


            // The name is encoded as code page 866 ints. Missing ints become 0, and anything past
            // the third int is dropped.
            int[] tmpint = IrisConverter.StrToInt32Arr(M6.BlName, "CP866");
            allUstValue[107] = tmpint.Length > 0 ? tmpint[0] : 0;
            allUstValue[108] = tmpint.Length > 1 ? tmpint[1] : 0;
            allUstValue[109] = tmpint.Length > 2 ? tmpint[2] : 0;

            allUstValue[26] = M7.Tcomp.Value;
            allUstValue[28] = M7.ADCcomp.Value;
            allUstValue[27] = M7.Sec_sign.Value;


            // The system slots are written back from M8, including slot 0.
            allUstValue[100] = M8.SYS_Size.Value;
            allUstValue[101] = M8.SYS_Power.Value;
            allUstValue[102] = M8.SYS_DinCount.Value;
            allUstValue[103] = M8.SYS_DoutCount.Value;
            allUstValue[0] = M8.SYS_RS485.Value;



            allUstValue[18] = M3.UserView_0_0.Value;
            allUstValue[19] = M3.UserView_0_1.Value;
            allUstValue[20] = M3.UserView_0_2.Value;
            allUstValue[21] = M3.UserView_1_0.Value;
            allUstValue[22] = M3.UserView_1_1.Value;
            allUstValue[23] = M3.UserView_1_2.Value;
            allUstValue[17] = M3.ViewsEnabledMV.ViewsEnabled.Value;
            allUstValue[42] = BlinkIndicator.Value;
            allUstValue[15] = M3.MenuAutoRoll.Value;

            // Slot 218 takes the event-log enable flag from the model.
            allUstValue[218] = ElModelView.IsEventLogEnabled.Value;

            //Установка данных для Названий входных сигналов
            for (int j = 0; j < 15; j++)
            {
                for (int i = 0; i < 4; i++)
                {
                    var addr = 150 + (j * 4) + i;
                    var s = MemoryMapDevice.IrisSoptUst.GetSetting(addr);
                    // Name slots are written from the same arrays that GetDiNames and GetDoNames
                    // read.
                    allUstValue[addr] = DiUserNames_[j, i].Value;
                }
            }
            //Установка данных для Названий выходных сигналов
            for (int j = 0; j < 4; j++)
            {
                for (int i = 0; i < 4; i++)
                {
                    var addr = 134 + (j * 4) + i;
                    allUstValue[addr] = DoUserNames_[j, i].Value;
                }
            }

            allUstValue[249] = M3.Compen.Value;
            allUstValue[250] = M3.dU0.Value;
            allUstValue[251] = M3.dUg0.Value;

            return false;
        }

        /// <summary>
        /// Отправка успаок из переменных класса, полеченных из устройства для ОФФЛАЙН
        /// </summary>
        /// <param name="isOffline"></param>
        /// <param name="allUstValue_"></param>
        public bool InitValueUst(bool isOffline = false, int[] allUstValue_ = null)
        {
            // Marks the device as not initialised until the load below completes.
            Global.IsInitDevice = false;
            IsOffline = isOffline;

            MUpdate.UpdateSettings(isOffline);

            int[] allUstValue = null;

            if (isOffline)
            {
                // The setter notifies with TR_DI_DO. The field is then set to 2 directly, without
                // the setter, and the counts are taken from 2.
                TypeRukzak = (int)TYPE_RUKZAK.TR_DI_DO;
                IsViewDiDo = true;


                // A caller-supplied array, such as one from LoadSettingsFromFile, is used as
                // given. Otherwise a 319-slot array of zeros is built along with default device
                // info.
                if (allUstValue_ != null)
                {
                    allUstValue = allUstValue_;
                }
                else
                {

                    IsViewOscill = true;
                    IsViewRs485 = true;

                    ParamInfo paramInfo = new ParamInfo();
                    paramInfo.dInCount = 0;
                    paramInfo.dOutCount = 0;
                    paramInfo.size = 96;
                    paramInfo.power = 220;
                    paramInfo.U2nom = 1;
                    paramInfo.I2nom = 1;
                    paramInfo.Rs485Count = 2;
                    paramInfo.EthCount = 1;
                    paramInfo.deviceId = Modbus.ModbusClientNS.DeviceId.UNKNOWN;


                    M1.SetInfoDevice(paramInfo, true);
                    allUstValue = new int[319];

                    for (int i = 0; i < allUstValue.Length; i++)
                    {
                        allUstValue[i] = 0;
                    }

                    allUstValue[105] = 0;
                }
                typeRukzak_ = 2;
                updateDiCountByRukzType();
            }
            else
            {
                // Pauses the poll loop so it only sleeps while the full settings block and
                // backpack type are read from the device.
                IsPauseThreadUpdate = true;
                allUstValue = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetSettings();
                Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetTypeRukzakAuto(ref typeRukzak_);
                updateDiCountByRukzType();
            }

            // On failure the poll thread is resumed before returning false.
            if (allUstValue == null)
            {
                // On failure the poll loop is resumed before returning false.
                IsPauseThreadUpdate = false;
                System.Windows.MessageBox.Show("Не удалось выгрузить уставки!");
                return false;
            }


            // The snapshot is copied, so later UI edits pushed by UiToUst do not change the cache.
            cachedUstValues = new int[allUstValue.Length];
            Array.Copy(allUstValue, cachedUstValues, allUstValue.Length);


            // Slots reach the models before the backpack models are rebuilt, so the new DI models
            // pick up the new names.
            UstToUi(allUstValue, isOffline);

           

            // Blocks until the rebuild has run on the UI thread.
            Application.Current?.Dispatcher.Invoke(new Action(() => ReinitRukzakModels(IsOffline)));
         

            IsPauseThreadUpdate = false;
            Global.IsInitDevice = true;
            return true;
        }


        public bool SaveSettingsToPK(string initialDirectory = null)
        {
            var saveFileDialog = new System.Windows.Forms.SaveFileDialog();

            // With no directory given, the dialog opens at the root of drive C. Filter index 2
            // preselects the .isopt filter.
            saveFileDialog.InitialDirectory = initialDirectory == null ? @"c:\" : initialDirectory;
            saveFileDialog.Filter = @"All files (*.*)|*.*|Iris Settings (*.isopt)|*.isopt";
            saveFileDialog.FilterIndex = 2;
            saveFileDialog.RestoreDirectory = true;
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return SaveSettingsToPK_File(saveFileDialog.FileName);
            }
            return false;
        }


        public bool SaveSettingsToPK_File(string path)
        {
            int[] parameters = null;


            // Offline, the slots come from the UI through UiToUst, which needs the cache from
            // InitValueUst. Online, the file holds the device's current settings, not unsent UI
            // edits.
            if (IsOffline)
            {
                parameters = new int[319];
                UiToUst(parameters, IsOffline);
            }
            else
            {
                parameters = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetSettings();
            }

            var settingsMeta = MemoryMapDevice.IrisSoptUst.GetSettings();

            if (parameters == null)
            {
                return false;
            }

            XmlDocument xmlDoc = new XmlDocument();
            XmlElement rootNode = xmlDoc.CreateElement("SettingsIris");
            xmlDoc.AppendChild(rootNode);

            // FileMode.Create overwrites any existing file at the path.
            using (FileStream fileStream = new FileStream(path, FileMode.Create))
            {
                // One Setting element per metadata index, in index order. The slot array must be
                // at least as long as the metadata table.
                for (int i = 0; i < settingsMeta.Length; i++)
                {

                    XmlElement tempNode = xmlDoc.CreateElement("Setting");
                    // Entries without metadata keep only the Value attribute.
                    if (settingsMeta[i] != null)
                    {
                        tempNode.SetAttribute("Addr", settingsMeta[i].AddrMb.ToString());
                        // For example, AddrMb 300 is written as "0x012C".
                        tempNode.SetAttribute("AddrHex", "0x" + settingsMeta[i].AddrMb.ToString("X4"));
                        tempNode.SetAttribute("Divider", settingsMeta[i].Divider.ToString());
                        tempNode.SetAttribute("Min", settingsMeta[i].Min.ToString());
                        tempNode.SetAttribute("Max", settingsMeta[i].Max.ToString());
                        tempNode.SetAttribute("Step", settingsMeta[i].Step.ToString());
                    }

                    tempNode.SetAttribute("Value", parameters[i].ToString());
                    rootNode.AppendChild(tempNode);
                }

                xmlDoc.Save(fileStream);

            }

            return true;
        }


        public int[] LoadSettings(string initialDirectory = null)
        {
            var openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.InitialDirectory = initialDirectory == null ? @"c:\" : initialDirectory;
            openFileDialog.Filter = @"All files (*.*)|*.*|Iris Settings (*.isopt)|*.isopt";
            openFileDialog.FilterIndex = 2;
            openFileDialog.RestoreDirectory = true;
            // Returns null when the dialog is cancelled.
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return LoadSettingsFromFile(openFileDialog.FileName);
            }

            return null;
        }

        public int[] LoadSettingsFromFile(string configFilePath)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities.
            doc.XmlResolver = null;

            if (System.IO.File.Exists(configFilePath))
            {
                doc.Load(configFilePath);
                return LoadSettings(doc);
            }
            else
            {
                // A missing file gives null, which the caller treats as no settings. An invalid
                // XML file makes Load throw.
                return null;
            }
        }

        public int[] LoadSettingsDefault()
        {
            byte[] f = IRISResourcesLibrary.Resources.Resource1.default_cfg_isopt;
            System.IO.MemoryStream fs = new System.IO.MemoryStream();
            fs.Write(f, 0, f.Length);
            // The stream is rewound after writing so that Load reads from the start.
            fs.Seek(0, System.IO.SeekOrigin.Begin);
            XmlDocument doc = new XmlDocument();
            doc.Load(fs);
            return LoadSettings(doc);
        }


        public int[] LoadSettings(XmlDocument doc)
        {

            XmlNodeList itemsList = doc.GetElementsByTagName("Setting");


            // Always 319 slots, whatever the file holds. The metadata table needs at least that
            // many entries.
            int[] allUstValue = new int[319];
            var settingsMeta = MemoryMapDevice.IrisSoptUst.GetSettings();

            for (int i = 0; i < allUstValue.Length; i++)
            {
                // Each slot starts at the midpoint of its range times its divider, and slots
                // without metadata start at 0. For example, Min 0, Max 10, Divider 10 gives 50;
                // Min 1, Max 4, Divider 1 gives 2.5, which is cut to 2.
                allUstValue[i] = settingsMeta[i] == null ? 0 : (int)((settingsMeta[i].Min + (settingsMeta[i].Max - settingsMeta[i].Min) / 2.0) * settingsMeta[i].Divider);
            }

            int errorCounter = 0;
            string errStr = "Некоторые уставки не были записаны.\n";
            errStr += "Недопустимые значения по адресу:";
            for (int i = 0; i < itemsList.Count; i++)
            {
                XmlNode itemNode = itemsList.Item(i);
                if (itemNode.Name != "Setting")
                {
                    continue;
                }
                int addr = -1;
                // Finds the slot by Modbus address with a linear search. When Addr does not parse,
                // TryParse sets s to 0, so such an element matches a slot whose address is 0, if
                // one exists.
                for (int j = 0; j < settingsMeta.Length; j++)
                {
                    ushort s = 0xFFFF;
                    ushort.TryParse(itemNode.Attributes.GetNamedItem("Addr").Value, out s);
                    if (settingsMeta[j] != null && settingsMeta[j].AddrMb == s)
                    {
                        addr = j;
                        break;
                    }
                }

                // An element whose address matches no slot is skipped without any message.
                if (addr == -1)
                {
                    continue;
                }

                // Unlike Addr, Value goes through int.Parse, so a non-integer value throws out of
                // this method.
                int val = int.Parse(itemNode.Attributes.GetNamedItem("Value").Value);

                // Out-of-range values keep the midpoint default and are added to the error text.
                if (settingsMeta[addr].InRange(val))
                {
                    allUstValue[addr] = val;
                }
                else
                {
                    // A line break goes before the 1st, 9th, 17th and later addresses, which gives
                    // eight addresses per line.
                    if (errorCounter % 8 == 0)
                    { 
                        errStr += "\n"; 
                    }
                    errStr += "0x" + settingsMeta[addr].AddrMb.ToString("X4") + ",";

                    errorCounter++;
                }

            }

            if (errorCounter > 0)
            {
                // The message is shown synchronously on the UI thread, so the caller waits for it
                // to be closed. Without an Application nothing is shown.
                Application.Current?.Dispatcher.Invoke(new Action(() => System.Windows.MessageBox.Show(errStr)));
            }

            return allUstValue;
        }

        /// <summary>
        /// Есть ли рюкзак?
        /// </summary>
        public bool HasBackpack
        {
            get
            {
                // Only the three backpack types with inputs count. Any other value, including the
                // initial 0 of the field unless 0 is one of them, gives false.
                if (typeRukzak_ == (int)TYPE_RUKZAK.TR_DI_DO ||
                    typeRukzak_ == (int)TYPE_RUKZAK.TR_DI_AO ||
                    typeRukzak_ == (int)TYPE_RUKZAK.TR_DI
                    )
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


        /// <summary>
        /// Назвать праметры рюкзака
        /// </summary>
        private void ReinitRukzakModels(bool isOffline)
        {
          
            // Has to run on the UI thread, since it changes bound collections; the callers use
            // Dispatcher.Invoke. The counts are re-read first so the rebuild matches typeRukzak_.
            updateDiCountByRukzType();

            DiModels.Clear();
            if (isOffline)
            {
                currentCountAos = 3;
            }

            // The loop runs over AosModels but sets visibility on AosModels2. Both hold three
            // items from the constructor.
            for (int i = 0; i < AosModels.Count; i++)
            {
                AosModels2[i].IsVisible = i < currentCountAos;
            }

            List<Setting_Model> setting0 = new List<Setting_Model>() { DiUserNames_[0, 0], DiUserNames_[0, 1], DiUserNames_[0, 2], DiUserNames_[0, 3] };
            // Item 0 is the device's own input, named by row 0. Items 1 to currentCountDi are
            // backpack inputs, so that count must stay below 15, the number of name rows. Every
            // item shares the same bit-mask rows and shows DO columns only when the backpack has
            // outputs.
            DiModels.Add(new DiModelSopt(0, "DI", diLogicBitMask_, currentCountDo > 0, setting0));
            for (int i = 1; i <= currentCountDi; i++)
            {
                List<Setting_Model> setting = new List<Setting_Model>() { DiUserNames_[i, 0], DiUserNames_[i, 1], DiUserNames_[i, 2], DiUserNames_[i, 3] };
                DiModels.Add(new DiModelSopt(i, "DI" + (i), diLogicBitMask_, currentCountDo > 0, setting));
            }
        }

        /// <summary>
        /// Обновить все модели UI связанные с рюкзаком
        /// </summary>
        private void UpdateRukzakModels(ushort? po, ushort? signals, bool[] dataDi, bool[] dataDo, float[] measures)
        {
            // Offline there is no live data, so backpack values are left untouched.
            if (IsOffline)
            {
                return;
            }

            switch (typeRukzak_)
            {
                case (int)TYPE_RUKZAK.TR_DI_DO:
                    {
                        // Backpack DO models 1 to 3 take DO elements 1 to 3. Each is updated only
                        // if the array reaches that index.
                        if (dataDo != null && dataDo.Length > 1)
                        {
                            M4_DO_1.UpdateData(po, signals, dataDi, dataDo[1], measures);
                        }

                        if (dataDo != null && dataDo.Length > 2)
                        {
                            M4_DO_2.UpdateData(po, signals, dataDi, dataDo[2], measures);
                        }

                        if (dataDo != null && dataDo.Length > 3)
                        {
                            M4_DO_3.UpdateData(po, signals, dataDi, dataDo[3], measures);
                        }
                        break;
                    }

                case (int)TYPE_RUKZAK.TR_DI_AO:
                    {
                        UpdateAosData();
                        break;
                    }

                case (int)TYPE_RUKZAK.TR_DI:
                    {

                        break;
                    }
                default:
                    {

                        break;
                    }
            }

            // DI values are applied for every backpack type, including the ones without a branch
            // above.
            UpdateDiData(dataDi);
        }



        private void UpdateAosData()
        {
            int[] lineTestBpSettings = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetAosBpSettings();

            int[] testAosVal = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetAosValues();

            if (lineTestBpSettings != null && testAosVal != null)
            {
                // The settings come in pairs per AO: element 2i is the measurement and element
                // 2i+1 is the type. Values are in hundredths of a percent, so 1234 gives 12.34.
                // currentCountAos must not exceed the three models.
                for (int i = 0; i < currentCountAos; i++)
                {
                    AosModels[i].MeasId = lineTestBpSettings[2 * i];
                    AosModels[i].Type = lineTestBpSettings[2 * i + 1];
                    AosModels[i].Value_percent = testAosVal[i] / 100.0;

                    AosModels2[i].Value_percent = testAosVal[i] / 100.0;
                }
            }


            // Self-assignment makes bindings re-check the version-dependent AO layout after each
            // update.
            IsNewAosUstVersion = IsNewAosUstVersion;
        }




        private void UpdateDiData(bool[] dataDi)
        {
            if (dataDi != null)
            {

                // Stops at the shorter of the two, so a DI array shorter than the models leaves
                // the extra models unchanged. Element 0 goes to the device's own input model.
                for (int i = 0; i < DiModels.Count && i < dataDi.Length; i++)
                {
                    DiModels[i].DiValue = dataDi[i];
                }

            }
        }

    


        /// <summary>
        /// Установка списка в хронологическом порядке
        /// </summary>
        public void ReinitUserViewList()
        {
            int idx = 0;

            // The list is rebuilt from scratch. Index follows insertion order, so moving a line
            // renumbers the entries after it. All 24 entries start unchecked.
            userViewPoList.Clear();
            userViewPoList.Add(new PoDoCheckedModel() { Index = idx++, isChecked = false, Name = "Ia" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = idx++, isChecked = false, Name = "Ib" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = idx++, isChecked = false, Name = "Ic" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = idx++, isChecked = false, Name = "Ua" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = idx++, isChecked = false, Name = "Ub" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = idx++, isChecked = false, Name = "Uc" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = idx++, isChecked = false, Name = "Uab" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = idx++, isChecked = false, Name = "Ubc" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = idx++, isChecked = false, Name = "Uca" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = idx++, isChecked = false, Name = "3U0" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = idx++, isChecked = false, Name = "f" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = idx++, isChecked = false, Name = "CosFi" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = idx++, isChecked = false, Name = "P" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = idx++, isChecked = false, Name = "Q" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = idx++, isChecked = false, Name = "S" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = idx++, isChecked = false, Name = "I2" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = idx++, isChecked = false, Name = "U2" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = idx++, isChecked = false, Name = "3I0" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = idx++, isChecked = false, Name = "Pp" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = idx++, isChecked = false, Name = "Pg" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = idx++, isChecked = false, Name = "Qp" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = idx++, isChecked = false, Name = "Qg" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = idx++, isChecked = false, Name = "Sp" });
            userViewPoList.Add(new PoDoCheckedModel() { Index = idx++, isChecked = false, Name = "Sg" });

        }

        private MLogModelView MLogModelView_ = new MLogModelView(35);
        public MLogModelView MLogModelView
        {
            get => MLogModelView_;
            set
            {
                MLogModelView_ = value;
                NotifyPropertyChanged("PqModelView");
            }
        }

        private ElModelView ElModelView_ = new ElModelView(35);
        /// <summary>
        /// The poll loop's case 6 compares LastTimestamp here with each new measurement-log
        /// timestamp.
        /// </summary>
        public ElModelView ElModelView
        {
            get => ElModelView_;
            set
            {
                ElModelView_ = value;
                NotifyPropertyChangedNew("ElModelView");
            }
        }
    }
}
