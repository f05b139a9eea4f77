/*
 * Shows a device's discrete inputs (Di), discrete outputs (Do) and analog outputs (Ao), and edits
 * the masks that tie inputs to oscillograph start and resets. UpdateSettings (or
 * UpdateSettingsOffline) reads the backpack type, derives the channel counts from it and rebuilds
 * the model collections. UpdateData then fills those models with live input, output, PO, current
 * and Ao values. The collections, the counts and the bit-mask lists are shared between the update
 * threads and the UI. Collections are changed under _collectionOfObjectsSync, and bit-mask
 * rebuilds are posted to the UI context captured in the constructor, so the constructor must run
 * before any update.
 */
using IRIS.Model;
using Modbus.ModbusClientNS;
using ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using static Modbus.MemoryMap.MemoryMapDevice;

namespace IRIS.ModelView.IrisNinja
{
    /// <summary>
    /// View model for the device's discrete and analog I/O page; the base class drives the
    /// UpdateSettings/UpdateData cycle overridden here.
    /// </summary>
    class DiDoModelView : BaseModelView
    {
        private const int INTERNAL_DIN_COUNT = 0;

        /// <summary>
        /// Словарь уставок режима работы 
        /// </summary>
        public Dictionary<IrisNinjaIdUst, Setting_Model> SettingsDi { get; private set; } = new Dictionary<IrisNinjaIdUst, Setting_Model>();
        /// <summary>
        /// Список уставок Di
        /// </summary>
        public IrisNinjaIdUst[] ListEnumSettings = { IrisNinjaIdUst.NINJA_ID_SET_DI_StartOsc_mask, IrisNinjaIdUst.NINJA_ID_SET_DI_logic_reset_mask_max, IrisNinjaIdUst.NINJA_ID_SET_DI_logic_reset_mask_do1, IrisNinjaIdUst.NINJA_ID_SET_DI_logic_reset_mask_do2, IrisNinjaIdUst.NINJA_ID_SET_DI_logic_reset_mask_do3 };


        /// <summary>
        /// уставок измерения
        /// </summary>
        private Setting_Model[] AoMeasId_ = new Setting_Model[3];
        /// <summary>
        /// Measurement id and range settings for the three Ao channels, built once in the
        /// constructor and handed to each new AosModel.
        /// </summary>
        private Setting_Model[] AoMeasRange_ = new Setting_Model[3];

        // Количество выходов Do
        private int currentCountDo;
        // Количество входов Di
        private int currentCountDi;
        // Количество аналоговых выходов
        private int currentCountAos;

        /// <summary>
        /// Набор Di
        /// </summary>
        private ObservableCollection<DiModel> diModels_;

        /// <summary>
        /// Input labels of the form "ДВх N", rebuilt together with DiModels so that both lists keep
        /// the same length and order.
        /// </summary>
        private ObservableCollection<string> diListNames_ = new ObservableCollection<string>();
        public ObservableCollection<string> DiListNames { get => diListNames_; set { diListNames_ = value; NotifyPropertyChangedNew("DiListNames"); } }
        public ObservableCollection<DiModel> DiModels { get => diModels_; set { diModels_ = value; NotifyPropertyChangedNew("DiModels"); } }

        private ObservableCollection<DoModel> doModels_ = new ObservableCollection<DoModel>();

        public ObservableCollection<DoModel> DoModels
        {
            get { return doModels_; }
            set { doModels_ = value; NotifyPropertyChangedNew("DoModels"); }
        }
        private ObservableCollection<AosModel> aosModels_ = new ObservableCollection<AosModel>();

        

        public ObservableCollection<AosModel> AosModels
        {
            get { return aosModels_; }
            set { aosModels_ = value; NotifyPropertyChangedNew("AosModels"); }
        }
        //тип рюкзака
        private int typeRukzak_= 0;
        /// <summary>
        /// Backpack type as read from the device or forced offline; the channel counts and all four
        /// IsVisible flags are derived from it, so its setter raises their notifications too.
        /// </summary>
        public int TypeRukzak
        {
            get { return typeRukzak_; }
            set
            {
                typeRukzak_ = value;
                NotifyPropertyChangedNew("TypeRukzak");
                NotifyPropertyChangedNew("IsVisibleDiDo");
                NotifyPropertyChangedNew("IsVisibleAos");
                NotifyPropertyChangedNew("IsVisibleBpDi");
                NotifyPropertyChangedNew("IsVisibleBpDo");
            }
        }

        /// <summary>
        /// These getters compute visibility from typeRukzak_ on each read; the setters only raise a
        /// notification and store nothing.
        /// </summary>
        public bool IsVisibleDiDo { get => BackPackHelper.GetCountDi(typeRukzak_) > 0; set => NotifyPropertyChangedNew("IsVisibleDiDo"); }
        public bool IsVisibleAos { get => BackPackHelper.GetCountAo(typeRukzak_) > 0; set => NotifyPropertyChangedNew("IsVisibleAos"); }
        public bool IsVisibleBpDi { get => BackPackHelper.GetCountDi(typeRukzak_)>0; set => NotifyPropertyChangedNew("IsVisibleBpDi"); }
        public bool IsVisibleBpDo { get => BackPackHelper.GetCountDo(typeRukzak_) > 0; set => NotifyPropertyChangedNew("IsVisibleBpDo"); }

        // DI-логика
        private List<ObservableCollection<BitModel>> diLogicBitMask_ = new List<ObservableCollection<BitModel>>() 
        { 
            new ObservableCollection<BitModel>(), 
            new ObservableCollection<BitModel>(), 
            new ObservableCollection<BitModel>(), 
            new ObservableCollection<BitModel>(), 
            new ObservableCollection<BitModel>(), 
            new ObservableCollection<BitModel>() 
        };
        /// <summary>
        /// Exposes entries 0, 1, 3, 4 and 5 of diLogicBitMask_; the setters store nothing and exist
        /// so updateM4BitMaskUi_ can raise notifications after replacing the lists.
        /// </summary>
        public ObservableCollection<BitModel> StartOscBitMask { get => diLogicBitMask_[0]; set => NotifyPropertyChangedNew("StartOscBitMask"); }
        public ObservableCollection<BitModel> ResetMaxBitMask { get => diLogicBitMask_[1]; set => NotifyPropertyChangedNew("ResetMaxBitMask"); }
        public ObservableCollection<BitModel> ResetDo1BitMask { get => diLogicBitMask_[3]; set => NotifyPropertyChangedNew("ResetDo1BitMask"); }
        public ObservableCollection<BitModel> ResetDo2BitMask { get => diLogicBitMask_[4]; set => NotifyPropertyChangedNew("ResetDo2BitMask"); }
        public ObservableCollection<BitModel> ResetDo3BitMask { get => diLogicBitMask_[5]; set => NotifyPropertyChangedNew("ResetDo3BitMask"); }

        /// <summary>
        /// Lock shared with WPF for all four bound collections; any code that adds to or clears
        /// them must hold it.
        /// </summary>
        private readonly object _collectionOfObjectsSync = new object();
        public DiDoModelView()
        {
            // The mask list is replaced with the device table, so SettingsDi is keyed by that
            // table rather than by the field initializer.
            ListEnumSettings = IrisNinjaUst.s_pSETTINGS_MASKS_DI;

            diModels_ = new ObservableCollection<DiModel>();
            // Registers each collection with WPF so bindings can observe changes made on worker
            // threads under the same lock; BeginInvoke queues the registration on the UI
            // dispatcher.
            System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                System.Windows.Data.BindingOperations.EnableCollectionSynchronization(diModels_, _collectionOfObjectsSync)
            ));
            System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                System.Windows.Data.BindingOperations.EnableCollectionSynchronization(diListNames_, _collectionOfObjectsSync)
            ));
            System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                System.Windows.Data.BindingOperations.EnableCollectionSynchronization(doModels_, _collectionOfObjectsSync)
            ));
            System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                System.Windows.Data.BindingOperations.EnableCollectionSynchronization(aosModels_, _collectionOfObjectsSync)
            ));

            // заполнение полного словаря уставок
            for (int i = 0; i < ListEnumSettings.Length; i++)
            {
                // One Setting_Model per mask id, built from the device setting table (name,
                // divider, Modbus address, dimension, type, limits); each starts at 3 until
                // UpdateSettings reads the device values.
                SettingsNew dataFrameSetting = IrisNinjaUst.GetSetting(ListEnumSettings[i]);
                SettingsDi.Add(ListEnumSettings[i], new Setting_Model((int)ListEnumSettings[i], 0, "1234", dataFrameSetting.LongName, 0, (int)dataFrameSetting.Divider, (short)dataFrameSetting.AddrMb,
                    dataFrameSetting.Dimension, (Setting_Model.EnumUstType)dataFrameSetting.TypeUst) { min_ = dataFrameSetting.Min, max_ = dataFrameSetting.Max });
                SettingsDi[ListEnumSettings[i]].authorization = checkedPass;
                SettingsDi[ListEnumSettings[i]].Value = 3;
            }

            // Ao setting ids are interleaved with a step of 2, so channel i uses meas_id1 + 2*i
            // and meas_Range1 + 2*i; for i = 2 that is base + 4.
            for (int i = 0; i < 3; i++)
            {
                int j = (int)IrisNinjaIdUst.NINJA_ID_SET_AO_meas_id1 + 2 * i;
                SettingsNew dataFrameSetting = IrisNinjaUst.GetSetting(j);
                AoMeasId_[i] = new Setting_Model(j, 0, "", dataFrameSetting.LongName, 0, (int)dataFrameSetting.Divider, (short)dataFrameSetting.AddrMb,
                    dataFrameSetting.Dimension, (Setting_Model.EnumUstType)dataFrameSetting.TypeUst);
                j = (int)IrisNinjaIdUst.NINJA_ID_SET_AO_meas_Range1 + 2 * i;
                dataFrameSetting = IrisNinjaUst.GetSetting(j);
                AoMeasRange_[i] = new Setting_Model(j, 0, "", dataFrameSetting.LongName, 0, (int)dataFrameSetting.Divider, (short)dataFrameSetting.AddrMb,
                    dataFrameSetting.Dimension, (Setting_Model.EnumUstType)dataFrameSetting.TypeUst);
            }

            // Captures the constructing thread's synchronization context; every later bit-mask
            // rebuild is posted there.
            uiContext = SynchronizationContext.Current;
            updateM4BitMaskUi();
        }

        /// <summary>
        /// Polls live values each cycle; it returns false without finishing if the DI, DO,
        /// Ao-secondary or PO read returns null.
        /// </summary>
        protected override bool UpdateData(CancellationToken cancellationToken)
        {
            bool[] diValue = Global.modbusClient.GetMemMap(DeviceId.ir125).GetDI();
            if (diValue == null) return false;

            // Packs the input states into an int, bit i for input i; for example inputs {on, off,
            // on} give 0b101 = 5, used below to test reset masks.
            int bitmask = 0;
            for (int i = 0; i < DiModels.Count && i < diValue.Length; i++)
            {
                DiModels[i].DiValue = diValue[i];

                if (diValue[i])
                    bitmask |= (1 << i);
                else
                    bitmask &= (~(1 << i));
            }

            bool[] doValue = Global.modbusClient.GetMemMap(DeviceId.ir125).GetDO();
            if (doValue == null) return false;

            float[] res = (float[])Global.modbusClient.GetMemMap(DeviceId.ir125).GetAOSSecondary();
            if (res == null) return false;

            // The backpack data-set register selects which elements of the current array feed the
            // PO displays below.
            var bpDataSet = (ListUstLn)(uint)Global.modbusClient.GetMemMap(DeviceId.ir125).GetUstObj((int)NINJA_ID_SETTINGS.NINJA_ID_SET_REG_RUKZAK_BPDATASET);

            bool[] po = Global.modbusClient.GetMemMap(DeviceId.ir125).GetPO();
            if (po == null) return false;

            for (int i = 0; i < DoModels.Count && i < doValue.Length; i++)
            {
                DoModels[i].DoValue = doValue[i];
                // Builds the reset setting name from the output index, so output 1 looks up
                // "NINJA_ID_SET_DO_reset1" in SettingsDi.
                Enum.TryParse("NINJA_ID_SET_DO_reset" + i.ToString(), out IrisNinjaIdUst k);
                var rstdo = SettingsDi[k].SimpleValue;
                // IsHaveResetDi tests bit i of the reset setting, while DiResetValue is true when
                // any input in that mask is currently on; with rstdo = 4 and bitmask = 5 both are
                // true for i = 2.
                DoModels[i].IsHaveResetDi = ((rstdo & (1 << i)) != 0);
                DoModels[i].DiResetValue = ((rstdo & bitmask) != 0);
                // Each output owns four consecutive PO flags, so output 1 reads po[4] through
                // po[7].
                for (int j = 0; j < 4; j++)
                    DoModels[i].PoDo[j].Po = po[j + 4 * i];

                for (int j = 0; j < DoModels[i].PoDo.Count(); j++)
                {
                    // Current displays take one of two elements of res, chosen by bpDataSet, and
                    // are multiplied by 1000 when the output shows milli-units.
                    switch ((IdPoNinja)DoModels[i].PoDo[j].NumBitPo)
                    {
                        case IdPoNinja.pl1IP:
                            if (bpDataSet == 0)
                                DoModels[i].PoDo[j].CurValueSign = res[7] * (DoModels[i].IsMili ? 1000 : 1);
                            else
                                DoModels[i].PoDo[j].CurValueSign = res[8] * (DoModels[i].IsMili ? 1000 : 1);
                            break;
                        case IdPoNinja.pl1IN:
                            if (bpDataSet == ListUstLn.LUL_I1)
                                DoModels[i].PoDo[j].CurValueSign = res[5] * (DoModels[i].IsMili ? 1000 : 1);
                            else
                                DoModels[i].PoDo[j].CurValueSign = res[6] * (DoModels[i].IsMili ? 1000 : 1);
                            break;
                        case IdPoNinja.pl2IP:
                            if (bpDataSet == 0)
                                DoModels[i].PoDo[j].CurValueSign = res[7] * (DoModels[i].IsMili ? 1000 : 1);
                            else
                                DoModels[i].PoDo[j].CurValueSign = res[8] * (DoModels[i].IsMili ? 1000 : 1);
                            break;
                        case IdPoNinja.pl2IN:
                            if (bpDataSet == ListUstLn.LUL_I1)
                                DoModels[i].PoDo[j].CurValueSign = res[5] * (DoModels[i].IsMili ? 1000 : 1);
                            else
                                DoModels[i].PoDo[j].CurValueSign = res[6] * (DoModels[i].IsMili ? 1000 : 1);
                            break;
                    }

                    // PoDo entries 5 through 12 mirror inputs 0 through 7, overwriting any value
                    // set by the switch.
                    if (j >= 5 && j < 13)
                        DoModels[i].PoDo[j].Po = diValue[j - 5];
                }
            }
            //обновление значения АО
            if (BackPackHelper.GetCountAo(TypeRukzak) > 0)
            {
                // Ao values arrive in hundredths of a percent; for example 2500 becomes 25.0.
                var aos = Global.modbusClient.GetMemMap(DeviceId.ir125).GetAosValues();
                if (aos != null)
                {
                    for (int i = 0; i < currentCountAos && i < AosModels.Count; i++)
                        AosModels[i].Value_percent = aos[i] / 100.0;
                }
            }

            return base.UpdateData(cancellationToken);
        }

        /// <summary>
        /// Offline mode fixes backpack type 2 and three Ao channels and rebuilds every collection
        /// from scratch so that the page can be shown without a device.
        /// </summary>
        protected override bool UpdateSettingsOffline(CancellationToken cancellationToken)
        {
            TypeRukzak = 2;
            currentCountDo = BackPackHelper.GetCountDo(typeRukzak_);
            currentCountDi = BackPackHelper.GetCountDi(typeRukzak_);
            currentCountAos = 3;

            lock (_collectionOfObjectsSync)
            {
                DiModels.Clear();
                DiListNames.Clear();
                for (var i = 1; i <= currentCountDi; i++)
                {
                    DiModels.Add(new DiModel() { DiName = string.Format("{0}", i) });
                    DiListNames.Add(string.Format("ДВх {0}", i));
                }

                DoModels.Clear();
                for (int i = 0; i < currentCountDo; i++)
                {
                    DoModels.Add(new DoModel(i));
                }

                AosModels.Clear();
                if (currentCountAos > 0)
                {
                    for (int i = 0; i < currentCountAos; i++)
                    {
                        // Each Ao model shares the setting objects built in the constructor for
                        // its channel index.
                        AosModel m = new AosModel(i, "", this.AoMeasId_[i], AoMeasRange_[i]);
                        m.authorization = checkedPass;
                        AosModels.Add(m);
                    }
                }
            }

            // Bit-mask lists may need resizing because currentCountDi may have changed.
            updateM4BitMaskUi();
            return true;
        }

        /// <summary>
        /// Reads the backpack type first, because every count and collection built below depends on
        /// it.
        /// </summary>
        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {

            Global.modbusClient.GetMemMap(DeviceId.ir125).GetTypeRukzakAuto(ref typeRukzak_);
            TypeRukzak = typeRukzak_;

            currentCountDo = BackPackHelper.GetCountDo(typeRukzak_);
            currentCountDi = BackPackHelper.GetCountDi(typeRukzak_);
            currentCountAos = BackPackHelper.GetCountAo(typeRukzak_);

            lock (_collectionOfObjectsSync)
            {
                // Di collections are cleared and rebuilt, whereas DoModels below are only extended
                // and hidden, so existing output models keep their state between reads.
                DiModels.Clear();
                DiListNames.Clear();
                for (var i = 1; i <= currentCountDi; i++)
                {
                    DiModels.Add(new DiModel() { DiName = string.Format("{0}", i) });
                    DiListNames.Add(string.Format("ДВх {0}", i));
                }
            }

            for (int i = 0; i < currentCountDo; i++)
            {
                // New output models are created only for indexes not yet present; models beyond
                // the current count are hidden rather than removed.
                if (DoModels.Count <= i)
                {
                    var doModel = new DoModel(i) { userControl = userControl };
                    lock (_collectionOfObjectsSync)
                        DoModels.Add(doModel);
                }

                DoModels[i].IsVisible = true;
            }
            for (int i = currentCountDo; i < DoModels.Count; i++)
            {
                DoModels[i].IsVisible = false;
            }
            for (int i = 0; i < currentCountDo; i++)
            {
                DoModels[i].UpdateSettingsPublic(cancellationToken);
            }

            // The interface register is compared with 2 and the result is passed to each Ao model
            // as IsNotDc.
            bool isdc = ((uint)Global.modbusClient.GetMemMap(DeviceId.ir125).GetUstObj((int)NINJA_ID_SETTINGS.NINJA_ID_SET_REG_RUKZAK_INTERFACE)) != 2;

            lock (_collectionOfObjectsSync)
                AosModels.Clear();
            if (currentCountAos > 0)
            {
                // Ao settings come in pairs per channel: element 2*i is the measurement id and
                // 2*i+1 is the type; if the read returns null, the Ao list stays empty.
                var settMeasAo = Global.modbusClient.GetMemMap(DeviceId.ir125).GetAosBpSettings();
                if (settMeasAo!=null)
                {
                    for (int i = 0; i < currentCountAos; i++)
                    {
                        AosModel m = new AosModel(i, "", this.AoMeasId_[i], AoMeasRange_[i]);
                        m.authorization = checkedPass;
                        m.MeasId = settMeasAo[2*i];
                        m.Type = settMeasAo[2 * i+1];

                        m.IsNotDc = isdc;
                        lock (_collectionOfObjectsSync)
                            AosModels.Add(m);
                    }
                }
            }

            IrisNinjaIdUst[] uslist = ListEnumSettings;
            // ustOut is aligned by index with uslist; a null read aborts before any value or bit
            // mask is updated.
            int[] ustOut = Global.modbusClient.GetMemMap(DeviceId.ir125).GetUstsCons(uslist);
            if (ustOut == null) return false;
            for (int i = 0; i < uslist.Length; i++)
            {
                if (SettingsDi.ContainsKey(uslist[i]))
                {
                    SettingsDi[uslist[i]].Value = ustOut[i];
                }
            }

            updateM4BitMaskUi();
            return true;
        }

        
        /// <summary>
        /// Set in the constructor; updateM4BitMaskUi uses it to move list changes onto that thread.
        /// </summary>
        SynchronizationContext uiContext;
        /// <summary>
        /// Queues the rebuild asynchronously, so callers return before the UI lists reflect the new
        /// settings.
        /// </summary>
        private void updateM4BitMaskUi()
        {
            uiContext.Post(this.updateM4BitMaskUi_, null);
        }
        void updateM4BitMaskUi_(object o)
        {
            // The lists are rebuilt only when the input count changed, with one BitModel per input
            // bound to its mask setting; for example going from 8 to 4 inputs replaces all six
            // lists with four-entry lists.
            if (diLogicBitMask_[0].Count != currentCountDi)
            {
                for (int i = 0; i < diLogicBitMask_.Count; i++)
                    diLogicBitMask_[i] = new ObservableCollection<BitModel>();

                for (int i = 0; i < currentCountDi; i++)
                {
                    diLogicBitMask_[0].Add(new BitModel(i, SettingsDi[IrisNinjaIdUst.NINJA_ID_SET_DI_StartOsc_mask]));
                    diLogicBitMask_[1].Add(new BitModel(i, SettingsDi[IrisNinjaIdUst.NINJA_ID_SET_DI_logic_reset_mask_max]));

                    diLogicBitMask_[3].Add(new BitModel(i, SettingsDi[IrisNinjaIdUst.NINJA_ID_SET_DI_logic_reset_mask_do1]));
                    diLogicBitMask_[4].Add(new BitModel(i, SettingsDi[IrisNinjaIdUst.NINJA_ID_SET_DI_logic_reset_mask_do2]));
                    diLogicBitMask_[5].Add(new BitModel(i, SettingsDi[IrisNinjaIdUst.NINJA_ID_SET_DI_logic_reset_mask_do3]));
                }

                // Self-assignment raises the change notifications so bindings pick up the new list
                // instances.
                StartOscBitMask = StartOscBitMask;
                ResetMaxBitMask = ResetMaxBitMask;
                ResetDo1BitMask = ResetDo1BitMask;
                ResetDo2BitMask = ResetDo2BitMask;
                ResetDo3BitMask = ResetDo3BitMask;
            }

            // Runs on every call, so each bit refreshes from its setting even when the lists were
            // not rebuilt.
            for (int i = 0; i < diLogicBitMask_.Count; i++)
                for (int j = 0; j < diLogicBitMask_[i].Count; j++)
                    diLogicBitMask_[i][j].UpdateBySetting();
        }
    }
}
