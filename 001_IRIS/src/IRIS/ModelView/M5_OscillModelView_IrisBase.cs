/*
 * Holds the settings and live state of a device's oscillogram triggers, and the list of
 * oscillogram records stored on the device, for WPF binding. The constructor reads setting limits
 * from the IrisBaseUst memory map and calls ReinitSettings to build the M4_PoSign trigger lists.
 * UpdateSettings copies checkbox choices into the viewed lists on the UI thread. Update is polled
 * through Global.modbusClient to refresh trigger values and states, the recording duration, and
 * the oscillogram list. The oscillogram collection is shared with the UI under
 * _collectionOfObjectsSync. SetParent must be called before Update reaches
 * UpdateOscIsDownloadedFlag, because that method dereferences parent without a null check.
 */
using IRIS.Model;
using IRIS.Utilites;
using Modbus;
using Modbus.MemoryMap;
using Modbus.ModbusClientNS;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace IRIS.ModelView
{
    /// <summary>
    /// Uses two notification helpers from Notifier: NotifyPropertyChangedNew for most properties,
    /// and NotifyPropertyChanged for PoFlagsOsc and for the PoOscFilter name raised by UpdatePoOsc.
    /// </summary>
    public class M5_OscillModelView_IrisBase : Notifier
    {
        #region PoDO
        #region Private variables
        /// <summary>
        /// A single instance is handed to every M4_PoSign through pPoFlagsDo, so all triggers in
        /// both lists share one flags setting.
        /// </summary>
        private IRIS.Model.ModelSetting PoFlagsOsc_; // Битовая маска параметров управляющих дискретных уставок ПО
        private IRIS.Model.ModelSetting OscLength_; // Длительность осциллограмм - предустановленное значение (мс)
        private IRIS.Model.ModelSetting oscD_;
        private IRIS.Model.ModelSetting listChannels_; // Байт - список сконфигурированных для записи каналов //список каналов, включаемых в осциллограмму
        /// <summary>
        /// Refreshed on every Update call from GetProcessPuskOscill on the memory map.
        /// </summary>
        private bool puskOscill_;
        /// <summary>
        /// Last oscillogram count read from the device; Update compares it with the new count to
        /// skip work when both are zero.
        /// </summary>
        private UInt16 countOscil_;
        /// <summary>
        /// Replaced wholesale by Update, not edited in place, so bindings receive a new instance
        /// through the OscillsInfo setter.
        /// </summary>
        private ObservableCollection<IRIS.Model.M5_Oscill> oscillsInfo_;
        /// <summary>
        /// Recording duration in the unit Update produces, which is the register value divided by
        /// 1000.
        /// </summary>
        private double durationOscills_;
        /// <summary>
        /// Serves both as the lock for code in this class and as the lock registered with
        /// BindingOperations, so WPF reads the oscillogram collections under the same monitor.
        /// </summary>
        private readonly object _collectionOfObjectsSync = new object();
        /// <summary>
        /// UpdateSettings copies each item's po.IsCheckedCheckbox into isChecked; nothing in this
        /// class adds items, so callers fill it.
        /// </summary>
        public List<PoDoCheckedModel> poOscCheckedList = new List<PoDoCheckedModel>();
        public List<PoDoCheckedModel> poOscPrimaryCheckedList = new List<PoDoCheckedModel>();
        /// <summary>
        /// Full secondary-side trigger list, rebuilt by ReinitSettings.
        /// </summary>
        private SortableObservableCollection<M4_PoSign> PoOsc_ = new SortableObservableCollection<M4_PoSign>();
        private SortableObservableCollection<M4_PoSign> PoOscViewed_ = new SortableObservableCollection<M4_PoSign>(); // Использованные/видимые ПО (выбрано в настройках)
        /// <summary>
        /// Trigger entries whose current values Update fills from primary readings. Power values in
        /// this list are divided by 1000 to match the kW, kvar and kVA dimensions.
        /// </summary>
        private SortableObservableCollection<M4_PoSign> PoOscPrimary_ = new SortableObservableCollection<M4_PoSign>();
        private SortableObservableCollection<M4_PoSign> PoOscPrimaryViewed_ = new SortableObservableCollection<M4_PoSign>(); // Использованные/видимые ПО (выбрано в настройках)

        #endregion

        /// <summary>
        /// Must run where Application.Current is set, because its dispatcher is used here.
        /// </summary>
        public M5_OscillModelView_IrisBase()
        {
            oscillsInfo_ = new ObservableCollection<M5_Oscill>();
            // BeginInvoke only queues the registration, so it runs later on the UI thread. Writes
            // made before then are still guarded by the lock, but WPF has not yet been told about
            // it.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                BindingOperations.EnableCollectionSynchronization(oscillsInfo_, _collectionOfObjectsSync);
            }));

            // CreateSetting copies Min, Max, Step and Divider from the memory-map description of
            // the numbered setting.
            oscD_ = CreateSetting(33);
            listChannels_ = CreateSetting(36);
            MemoryMapDevice.SettingsNew flagsSetting = MemoryMapDevice.IrisBaseUst.GetSetting(32);
            // Built with the same arguments CreateSetting would pass. It is assigned before
            // ReinitSettings runs because every trigger entry captures the PoFlagsOsc value at
            // creation time.
            PoFlagsOsc_ = new ModelSetting(32, flagsSetting.Min, flagsSetting.Max, flagsSetting.Step, flagsSetting.Divider, false, "", 0);
            OscLength_ = CreateSetting(228);

            ReinitSettings();
        }

        /// <summary>
        /// Wraps one memory-map setting in a ModelSetting with an empty name by default and a final
        /// argument of 0; the false flag is passed unchanged for every setting.
        /// </summary>
        private static ModelSetting CreateSetting(int numSetting, string name = "")
        {
            MemoryMapDevice.SettingsNew setting = MemoryMapDevice.IrisBaseUst.GetSetting(numSetting);
            return new ModelSetting(numSetting, setting.Min, setting.Max, setting.Step, setting.Divider, false, name, 0);
        }

        /// <summary>
        /// Same as CreateSetting, but the dimension is fixed to "%" and a tooltip is attached; used
        /// for the paired trigger and dead-zone settings.
        /// </summary>
        private static ModelSetting CreatePercentSetting(int numSetting, string name, string toolTip)
        {
            ModelSetting setting = CreateSetting(numSetting, name);
            setting.Dimenshion = "%";
            setting.ToolTip = toolTip;
            return setting;
        }

        /// <summary>
        /// Rebuilds both trigger lists from scratch. Six entries (bits 0 to 5) are always added to
        /// PoOsc. When Global.IsNewVer105 is set, PoOsc also gets bits 6, 7, 15, 8, 16, 17 and 18,
        /// and PoOscPrimary gets bits 9 to 14. The viewed lists are not touched here.
        /// </summary>
        public void ReinitSettings()
        {
            // Items are ordered by NumSIgnForView, lowest first. Several list triggers share 9,
            // so their relative order depends on the sorter.
            PoOsc.SortingSelector = x => x.NumSIgnForView;
            // The sorting selector and direction are set before any Add, so the entries that
            // follow are ordered by NumSIgnForView as they arrive.
            PoOsc.Ascending = true;

            // Clearing first lets the method be called again, for example after the version flag
            // changes, without duplicating entries.
            if (PoOsc != null && PoOsc.Count > 0)
                PoOsc.Clear();
            if (PoOscPrimary != null && PoOscPrimary.Count > 0)
                PoOscPrimary.Clear();

            // Each entry pairs a threshold setting (GranSignPo) with the bit number NumBitPo,
            // which Update uses as the index into the state array read from the device.
            PoOsc.Add(new M4_PoSign
            {
                GranSignPo = CreateSetting(108),
                Name = "Imax = ",
                SignBigLittle = "≥",
                Dimenshion = "А",
                NumBitPo = 0,
                Tip = "Срабатывает при превышении действующим значением любого из подключенных фазных токов величины уставки.",
                pPoFlagsDo = PoFlagsOsc,
                NumSIgnForView = 1
            });
            PoOsc.Add(new M4_PoSign
            {
                GranSignPo = CreateSetting(110),
                Name = "Imin = ",
                SignBigLittle = "≤",
                Dimenshion = "А",
                NumBitPo = 1,
                Tip = "Срабатывает при снижении действующего значения всех подключенных фазных токов ниже величины уставки.",
                pPoFlagsDo = PoFlagsOsc,
                NumSIgnForView = 2
            });
            PoOsc.Add(new M4_PoSign
            {
                GranSignPo = CreateSetting(109),
                Name = "3I0max = ",
                SignBigLittle = "≥",
                Dimenshion = "А",
                NumBitPo = 2,
                Tip = "Срабатывает при превышении действующим значением тока нулевой последовательности величины уставки.\r\nВАЖНО! Работает только при схеме подключения токовых цепей \"Ia/Ib/Ic\".",
                pPoFlagsDo = PoFlagsOsc,
                NumSIgnForView = 3
            });
            PoOsc.Add(new M4_PoSign
            {
                GranSignPo = CreateSetting(111),
                Name = "Umax = ",
                SignBigLittle = "≥",
                Dimenshion = "В",
                NumBitPo = 3,
                Tip = "Срабатывает при превышении действующим значением любого подключенного линейного или фазного напряжения величины уставки.",
                pPoFlagsDo = PoFlagsOsc,
                NumSIgnForView = 6
            });
            PoOsc.Add(new M4_PoSign
            {
                GranSignPo = CreateSetting(112),
                Name = "Umin = ",
                SignBigLittle = "≤",
                Dimenshion = "В",
                NumBitPo = 4,
                Tip = "Срабатывает при снижении действующего значения всех подключенных линейных или фазных напряжений ниже величины уставки.",
                pPoFlagsDo = PoFlagsOsc,
                NumSIgnForView = 7
            });
            PoOsc.Add(new M4_PoSign
            {
                GranSignPo = CreateSetting(113),
                Name = "3U0max = ",
                SignBigLittle = "≥",
                Dimenshion = "В",
                NumBitPo = 5,
                Tip = "Срабатывает при превышении действующим значением напряжения нулевой последовательности величины уставки.",
                pPoFlagsDo = PoFlagsOsc,
                NumSIgnForView = 8
            });

            // Bits 6 and 7 join the secondary list. The power triggers (bits 9 to 14) go only to
            // the primary list, where Update scales their values to kilo-units.
            if (Global.IsNewVer105)
            {
                PoOsc.Add(new M4_PoSign
                {
                    GranSignPo = CreateSetting(154),
                    Name = "I2max = ",
                    SignBigLittle = "≥",
                    Dimenshion = "А",
                    NumBitPo = 6,
                    Tip = "Срабатывает при превышении действующим значением тока обратной последовательности величины уставки.",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 4
                });
                PoOsc.Add(new M4_PoSign
                {
                    GranSignPo = CreateSetting(156),
                    Name = "U2max = ",
                    SignBigLittle = "≥",
                    Dimenshion = "В",
                    NumBitPo = 7,
                    Tip = "Срабатывает при превышении действующим значением напряжения обратной последовательности величины уставки.",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 9
                });
                // Update fills this entry from dataPrimary, element 39 divided by 1000, to match
                // the кВт dimension.
                PoOscPrimary.Add(new M4_PoSign
                {
                    GranSignPo = CreateSetting(157),
                    Name = "Pmax = ",
                    SignBigLittle = "≥",
                    Dimenshion = "кВт",
                    NumBitPo = 9,
                    Tip = "Срабатывает при превышении значением трехфазной активной мощности величины уставки.",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 10
                });
                PoOscPrimary.Add(new M4_PoSign
                {
                    GranSignPo = CreateSetting(158),
                    Name = "Pmin = ",
                    SignBigLittle = "≤",
                    Dimenshion = "кВт",
                    NumBitPo = 10,
                    Tip = "Срабатывает при снижении значения трехфазной активной мощности ниже величины уставки.",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 11
                });
                PoOscPrimary.Add(new M4_PoSign
                {
                    GranSignPo = CreateSetting(159),
                    Name = "Qmax = ",
                    SignBigLittle = "≥",
                    Dimenshion = "квар",
                    NumBitPo = 11,
                    Tip = "Срабатывает при превышении значением трехфазной реактивной мощности величины уставки.",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 12
                });
                PoOscPrimary.Add(new M4_PoSign
                {
                    GranSignPo = CreateSetting(160),
                    Name = "Qmin = ",
                    SignBigLittle = "≤",
                    Dimenshion = "квар",
                    NumBitPo = 12,
                    Tip = "Срабатывает при снижении значения трехфазной реактивной мощности ниже величины уставки.",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 13
                });
                PoOscPrimary.Add(new M4_PoSign
                {
                    GranSignPo = CreateSetting(161),
                    Name = "Smax = ",
                    SignBigLittle = "≥",
                    Dimenshion = "кВА",
                    NumBitPo = 13,
                    Tip = "Срабатывает при превышении значением трехфазной полной мощности величины уставки.",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 14
                });
                PoOscPrimary.Add(new M4_PoSign
                {
                    GranSignPo = CreateSetting(162),
                    Name = "Smin = ",
                    SignBigLittle = "≤",
                    Dimenshion = "кВА",
                    NumBitPo = 14,
                    Tip = "Срабатывает при снижении значения трехфазной полной мощности ниже величины уставки.",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 15
                });
            }

            if (Global.IsNewVer105)
            {
                // Uses a pair of DopSettings (operate and return) in place of GranSignPo.
                // IsBlockedVisible lets the UI show the IsBlocked state that SetCosFiBlockReason
                // computes on each Update.
                PoOsc.Add(new M4_PoSign
                {
                    DopSettings = new ObservableCollection<ModelSetting>
                    {
                        CreateSetting(170, "Срабатывание"),
                        CreateSetting(171, "Возврат")
                    },
                    Name = "|COSmin| =",
                    Dimenshion = "",
                    NumBitPo = 15,
                    Tip = "Срабатывает при снижении модуля коэффициента мощности ниже величины уставки.\r\nРаботает с регулируемой уставкой на возврат.\r\nВАЖНО! Уставка срабатывания должна быть меньше величины уставки возврата.",
                    pPoFlagsDo = PoFlagsOsc,
                    IsVisibleCurValue = true,
                    NumSIgnForView = 9,
                    IsListUst = true,
                    IsVisibleUstBolsheRavno = false,
                    IsCosValue = true,
                    IsBlockedVisible = true
                });
                // The first setting of each pair is the operate percentage and the second is the
                // dead-zone percentage. IsVisibleCurValue is false because no Update case computes
                // a current value for these bits.
                PoOsc.Add(new M4_PoSign
                {
                    DopSettings = new ObservableCollection<ModelSetting>
                    {
                        CreatePercentSetting(155, "Срабатывание", "От предшествующего значения параметра"),
                        CreatePercentSetting(166, "Зона\nнечувствительности", "От номинального значения")
                    },
                    Name = "dImax = ",
                    SignBigLittle = "≥",
                    Dimenshion = "%",
                    NumBitPo = 8,
                    Tip = "Срабатывает при превышении действующим значением максимальной аварийной составляющей (за два периода) фазных токов величины уставки.\r\nПри превышении величины уставки срабатывания в зоне нечувствительности (процент от номинального тока прибора), пусковой орган не срабатывает.",
                    pPoFlagsDo = PoFlagsOsc,
                    IsVisibleCurValue = false,
                    NumSIgnForView = 9,
                    IsListUst = true,
                    IsVisibleSostPo = false
                });
                PoOsc.Add(new M4_PoSign
                {
                    DopSettings = new ObservableCollection<ModelSetting>
                    {
                        CreatePercentSetting(164, "Срабатывание", "От предшествующего значения параметра"),
                        CreatePercentSetting(168, "Зона\nнечувствительности", "От номинального значения")
                    },
                    Name = "dI2max = ",
                    Dimenshion = "%",
                    NumBitPo = 16,
                    Tip = "Срабатывает при превышении действующим значением аварийной составляющей (за два периода) тока обратной последовательности величины уставки.\r\nПри превышении величины уставки срабатывания в зоне нечувствительности (процент от номинального тока прибора), пусковой орган не срабатывает.",
                    pPoFlagsDo = PoFlagsOsc,
                    IsVisibleCurValue = false,
                    NumSIgnForView = 9,
                    IsListUst = true,
                    IsVisibleSostPo = false
                });
                PoOsc.Add(new M4_PoSign
                {
                    DopSettings = new ObservableCollection<ModelSetting>
                    {
                        CreatePercentSetting(165, "Срабатывание", "От предшествующего значения параметра"),
                        CreatePercentSetting(169, "Зона\nнечувствительности", "От номинального значения")
                    },
                    Name = "d3I0max =",
                    Dimenshion = "%",
                    NumBitPo = 17,
                    Tip = "Срабатывает при превышении действующим значением аварийной составляющей (за два периода) тока нулевой последовательности величины уставки.\r\nПри превышении величины уставки срабатывания в зоне нечувствительности (процент от номинального тока прибора), пусковой орган не срабатывает.\r\nВАЖНО! Работает только при схеме подключения токовых цепей \"Ia/Ib/Ic\".",
                    pPoFlagsDo = PoFlagsOsc,
                    IsVisibleCurValue = false,
                    NumSIgnForView = 9,
                    IsListUst = true,
                    IsVisibleSostPo = false
                });
                PoOsc.Add(new M4_PoSign
                {
                    DopSettings = new ObservableCollection<ModelSetting>
                    {
                        CreatePercentSetting(163, "Срабатывание", "От предшествующего значения параметра"),
                        CreatePercentSetting(167, "Зона\nнечувствительности", "От номинального значения")
                    },
                    Name = "dUmax = ",
                    Dimenshion = "%",
                    NumBitPo = 18,
                    Tip = "Срабатывает при превышении действующим значением максимальной аварийной составляющей (за два периода) напряжений величины уставки.\r\nПри превышении величины уставки срабатывания в зоне нечувствительности (процент от номинального напряжения прибора), пусковой орган не срабатывает.",
                    pPoFlagsDo = PoFlagsOsc,
                    IsVisibleCurValue = false,
                    NumSIgnForView = 9,
                    IsListUst = true,
                    IsVisibleSostPo = false
                });
            }
        }


        #region Public Properties

        /// <summary>
        /// The setter replaces the collection and notifies. ReinitSettings, by contrast, mutates
        /// the existing instance, and the sorting setup lives on that instance.
        /// </summary>
        public SortableObservableCollection<M4_PoSign> PoOsc
        {
            get { return PoOsc_; }
            set { PoOsc_ = value; NotifyPropertyChangedNew(nameof(PoOsc)); }
        }

        /// <summary>
        /// Filled and pruned only by UpdateSettings, from the IsCheckedCheckbox state of PoOsc
        /// entries.
        /// </summary>
        public SortableObservableCollection<M4_PoSign> PoOscViewed
        {
            get { return PoOscViewed_; }
            set { PoOscViewed_ = value; NotifyPropertyChangedNew(nameof(PoOscViewed)); }
        }

        public SortableObservableCollection<M4_PoSign> PoOscPrimary
        {
            get { return PoOscPrimary_; }
            set { PoOscPrimary_ = value; NotifyPropertyChangedNew(nameof(PoOscPrimary)); }
        }

        /// <summary>
        /// Kept in step with PoOscPrimary by UpdateSettings in the same way as PoOscViewed.
        /// </summary>
        public SortableObservableCollection<M4_PoSign> PoOscPrimaryViewed
        {
            get { return PoOscPrimaryViewed_; }
            set { PoOscPrimaryViewed_ = value; NotifyPropertyChangedNew(nameof(PoOscPrimaryViewed)); }
        }

        public ModelSetting PoFlagsOsc
        {
            get { return PoFlagsOsc_; }
            set { PoFlagsOsc_ = value; NotifyPropertyChanged(nameof(PoFlagsOsc)); }
        }




        /// <summary>
        /// Threshold setting for the preset recording length; the trailing comment on its field
        /// gives the unit as milliseconds.
        /// </summary>
        public IRIS.Model.ModelSetting OscLength
        {
            get { return OscLength_; }
            set { OscLength_ = value; NotifyPropertyChangedNew(nameof(OscLength)); }
        }

        public IRIS.Model.ModelSetting OscD
        {
            get { return oscD_; }
            set { oscD_ = value; NotifyPropertyChangedNew(nameof(OscD)); }
        }

        public IRIS.Model.ModelSetting ListChannels
        {
            get { return listChannels_; }
            set { listChannels_ = value; NotifyPropertyChangedNew(nameof(ListChannels)); }
        }


        /// <summary>
        /// Set by Update from the memory map's pusk flag each time it runs.
        /// </summary>
        public bool PuskOscill
        {
            get { return puskOscill_; }
            set { puskOscill_ = value; NotifyPropertyChangedNew(nameof(PuskOscill)); }
        }

        /// <summary>
        /// Raises a change under the name PoOscFilter so bindings on that name re-read. Update
        /// calls it after DurationOscill is set.
        /// </summary>
        private void UpdatePoOsc()
        {
            NotifyPropertyChanged("PoOscFilter");
        }

        /// <summary>
        /// Updated only when the device reports a non-null count and the new or old count is
        /// non-zero.
        /// </summary>
        public UInt16 CountOscil
        {
            get { return countOscil_; }
            set { countOscil_ = value; NotifyPropertyChangedNew(nameof(CountOscil)); }
        }

        /// <summary>
        /// The getter returns whatever instance Update last swapped in. Callers that iterate it
        /// should take _collectionOfObjectsSync, as addOscillInfo and UpdateOscIsDownloadedFlag do.
        /// </summary>
        public ObservableCollection<M5_Oscill> OscillsInfo
        {
            get
            {


                return oscillsInfo_;
            }
            set
            {
                oscillsInfo_ = value;
                NotifyPropertyChangedNew(nameof(OscillsInfo));
            }
        }

        /// <summary>
        /// Builds one record and appends it under the shared lock, so it can run off the UI thread
        /// once synchronization is registered.
        /// </summary>
        public void addOscillInfo(uint idx, uint id, string name, float duration, DateTime creatTimeOsc, string reason, string reasonShort, string devName, string devSN)
        {
            M5_Oscill M5_oscill_info = new M5_Oscill(idx, id, name, duration, creatTimeOsc, reason, reasonShort, devName, devSN);
            lock (_collectionOfObjectsSync)
            {
                OscillsInfo.Add(M5_oscill_info);
            }
        }

        /// <summary>
        /// Resets the download progress and the in-progress flag on every record. Update returns
        /// early while any record has IsStartDonwloadOsc set, so calling this lets the next Update
        /// rebuild the list.
        /// </summary>
        public void ResetOscillInfoPercentDown()
        {
            foreach (M5_Oscill oscInfo in OscillsInfo)
            {
                oscInfo.PercentDownload = 0;
                oscInfo.IsStartDonwloadOsc = false;
            }
        }

        /// <summary>
        /// The first pass empties the collection, so the loop ends after one iteration; with three
        /// records, i = 0 clears them all and Count becomes 0. An empty collection skips the loop.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < OscillsInfo.Count; i++)
            {
                lock (_collectionOfObjectsSync)
                {
                    OscillsInfo.Clear();
                }
            }
        }

        /// <summary>
        /// Runs synchronously on the UI thread via Dispatcher.Invoke, blocking the caller until
        /// done, and always returns true.
        /// </summary>
        public bool UpdateSettings()
        {
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                for (var i = 0; i < PoOsc.Count; i++)
                {
                    // Checked entries are appended once, since the Contains test prevents
                    // duplicates. Unchecked entries are removed, and Remove is a no-op if they are
                    // absent. Viewed order follows the order in which entries were first checked,
                    // not NumSIgnForView.
                    if (PoOsc[i].IsCheckedCheckbox)
                    {
                        if (!PoOscViewed.Contains(PoOsc[i]))
                            PoOscViewed.Add(PoOsc[i]);
                    }
                    else
                        PoOscViewed.Remove(PoOsc[i]);
                }


                for (var i = 0; i < PoOscPrimary.Count; i++)
                {
                    if (PoOscPrimary[i].IsCheckedCheckbox)
                    {
                        if (!PoOscPrimaryViewed.Contains(PoOscPrimary[i]))
                            PoOscPrimaryViewed.Add(PoOscPrimary[i]);
                    }
                    else
                        PoOscPrimaryViewed.Remove(PoOscPrimary[i]);
                }

                // Mirrors each tracked trigger's checkbox into its isChecked flag after the viewed
                // lists are updated.
                for (var i = 0; i < poOscCheckedList.Count; i++)
                {
                    poOscCheckedList[i].isChecked = poOscCheckedList[i].po.IsCheckedCheckbox;

                }
                for (var i = 0; i < poOscPrimaryCheckedList.Count; i++)
                {
                    poOscPrimaryCheckedList[i].isChecked = poOscPrimaryCheckedList[i].po.IsCheckedCheckbox;

                }

            }));

            return true;
        }



        /// <summary>
        /// Set by Update from two device registers divided by 1000.
        /// </summary>
        public double DurationOscill
        {
            get => durationOscills_;

            set
            {
                durationOscills_ = value;
                NotifyPropertyChangedNew(nameof(DurationOscill));
            }
        }
        #endregion


        #region Public methods
        private string[] cosFiBlockReason = { "123", "123" };
        /// <summary>
        /// Decides whether the power-factor trigger is blocked. Nominal current is 5 when I2n is 0,
        /// otherwise 1. Nominal voltage is 100 when U2n is 0, otherwise 400. The current floor is
        /// 1% of the nominal current and the voltage floor is 5% of the nominal voltage. For
        /// example, I2n = 0 and U2n = 1 give I_min = 0.05 and U_min = 20.
        /// </summary>
        private void SetCosFiBlockReason(int cosFiBlock, M4_PoSign poSign, float[] data1, int I2n, int U2n)
        {
            bool block = false;

            float Ia_main, Ic_main, Ia_second, Ib_second, UC_A, U0;
            int I_nominal = I2n == 0 ? 5 : 1;
            int U_nominal = U2n == 0 ? 100 : 400;
            float I_min = I_nominal * 0.01f;
            float U_min = U_nominal * 0.05f;

            Ia_main = data1[17];
            Ic_main = data1[20];
            Ia_second = data1[24];
            Ib_second = data1[25];
            UC_A = Math.Abs(data1[35]);
            U0 = Math.Abs(data1[37]);

            // Each failed check appends its own line, so several reasons can appear together in
            // the tooltip.
            string tmp = "";
            if (Ia_main < I_min) { tmp += "Малый ток фазы А \r\n"; block = true; }
            if (Ic_main < I_min) { tmp += "Малый ток фазы С \r\n"; block = true; }
            if (Ia_second < U_min) { tmp += "Малое напряжение AB \r\n"; block = true; }
            if (Ib_second < U_min) { tmp += "Малое напряжение BC \r\n"; block = true; }
            // The low-power reason applies only when both absolute values, elements 35 and 37, are
            // below 0.0001.
            if (UC_A < 0.0001f && U0 < 0.0001f)
            {
                tmp += "Малая мощность";
                block = true;
            }
            // BlockedTooltip is written only when blocked. When the block clears, the previous
            // text remains but IsBlocked becomes false.
            if (block)
            {
                poSign.IsBlocked = true;
                poSign.BlockedTooltip = tmp;
            }
            else poSign.IsBlocked = false;
        }
        /// <summary>
        /// Polls the device once. It reads flags, secondary and primary arrays and trigger states,
        /// then fills each trigger's current value and state. It then computes the recording
        /// duration and rebuilds the oscillogram list. It returns false on any null read, and true
        /// when there is nothing to rebuild or a download is in progress.
        /// </summary>
        public bool Update(int I2n, int U2n, string devName, string devSN)
        {
            if (parent != null)
                parent.NotifierRes();
            // Each read is followed by a 10 ms pause before the next one.
            bool puskOsc = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetProcessPuskOscill();
            System.Threading.Thread.Sleep(10);
            // ind1 is true when setting 13 is positive and selects elements 21 to 23 over 24 and
            // 25 for the U entries. ind2 is true when setting 14 is positive; it selects a
            // three-element over a two-element current maximum and controls I0_max visibility.
            bool ind1 = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetUst(13) > 0;
            System.Threading.Thread.Sleep(10);

            var ind2 = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetUst(14) > 0; ;
            System.Threading.Thread.Sleep(10);

            // Published before the array reads, so PuskOscill is updated even when a later read
            // fails and Update returns false.
            PuskOscill = puskOsc;
            System.Threading.Thread.Sleep(10);

            
            float[] data1 = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAOSSecondary();

            if (data1 == null)
                return false;
            float[] dataPrimary = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAOSPrimary();

            if (dataPrimary == null)
                return false;

            bool[] data2 = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetPOOsc();
            // Read before the data2 null check. Its value is passed to SetCosFiBlockReason, which
            // decides from data1 and the nominal flags.
            int blockReason = ((MemoryMapDevice.MMIrisBase)Global.modbusClient.GetMemMap(DeviceId.UNKNOWN)).GetCosFiBlockReason();
            if (data2 == null)
                return false;

            // Entries whose NumBitPo matches no case keep their CurValueSign and only get their Po
            // state refreshed.
            for (var i = 0; i < PoOsc.Count(); i++)
            {
                switch (PoOsc[i].NumBitPo)
                {
                    case (int)MemoryMapDevice.IdPo.Io_max:
                        {
                            // For example, with elements 17, 18 and 20 equal to 1.2, 1.5 and 0.9,
                            // ind2 true gives 1.5 and ind2 false gives max(1.2, 0.9) = 1.2.
                            PoOsc[i].CurValueSign = ind2 == true ? Math.Max(Math.Max(data1[17], data1[18]), data1[20]) : Math.Max(data1[17], data1[20]);
                            break;
                        }
                    case (int)MemoryMapDevice.IdPo.Io_min:
                        {
                            PoOsc[i].CurValueSign = ind2 == true ? Math.Max(Math.Max(data1[17], data1[18]), data1[20]) : Math.Max(data1[17], data1[20]);
                            break;
                        }
                    case (int)MemoryMapDevice.IdPo.I0_max:
                        {
                            PoOsc[i].CurValueSign = data1[28];

                            // Hidden whenever ind2 is false, matching the tooltip's note on the
                            // required current-circuit scheme.
                            if (!ind2) PoOsc[i].IsVisible = false;
                            else PoOsc[i].IsVisible = true;

                            break;
                        }
                    case (int)MemoryMapDevice.IdPo.Uo_max:
                        {
                            PoOsc[i].CurValueSign = ind1 == true ? Math.Max(Math.Max(data1[21], data1[22]), data1[23]) : Math.Max(data1[24], data1[25]);
                            break;
                        }
                    case (int)MemoryMapDevice.IdPo.Uo_min:
                        {
                            PoOsc[i].CurValueSign = ind1 == true ? Math.Max(Math.Max(data1[21], data1[22]), data1[23]) : Math.Max(data1[24], data1[25]);
                            break;
                        }
                    case (int)MemoryMapDevice.IdPo.U0_max:
                        {
                            PoOsc[i].CurValueSign = data1[27];
                            break;
                        }
                    case (int)MemoryMapDevice.IdPo.I2_max:
                        {
                            PoOsc[i].CurValueSign = data1[56];
                            break;
                        }
                    case (int)MemoryMapDevice.IdPo.U2_max:
                        {
                            PoOsc[i].CurValueSign = data1[57];
                            break;
                        }
                    case (int)MemoryMapDevice.IdPo.P_max:
                        {
                            PoOsc[i].CurValueSign = data1[39];
                            break;
                        }
                    case (int)MemoryMapDevice.IdPo.P_min:
                        {
                            PoOsc[i].CurValueSign = data1[39];
                            break;
                        }
                    case (int)MemoryMapDevice.IdPo.Q_max:
                        {
                            PoOsc[i].CurValueSign = data1[40];
                            break;
                        }
                    case (int)MemoryMapDevice.IdPo.Q_min:
                        {
                            PoOsc[i].CurValueSign = data1[40];
                            break;
                        }
                    case (int)MemoryMapDevice.IdPo.S_max:
                        {
                            PoOsc[i].CurValueSign = data1[41];
                            break;
                        }
                    case (int)MemoryMapDevice.IdPo.S_min:
                        {
                            PoOsc[i].CurValueSign = data1[41];
                            break;
                        }
                    case (int)MemoryMapDevice.IdPo.CosFi_min:
                        {
                            // The absolute value is shown, matching the entry's |COSmin| label;
                            // the block state is recomputed on every poll.
                            PoOsc[i].CurValueSign = Math.Abs(data1[42]);
                            SetCosFiBlockReason(blockReason, PoOsc[i], data1, I2n, U2n);
                            break;
                        }
                }
                // NumBitPo indexes the state array directly, so data2 must have more elements than
                // the highest bit in use, which is 18 when the new-version entries exist.
                PoOsc[i].Po = data2[PoOsc[i].NumBitPo];
            }

            // Same mapping as the secondary loop, but read from dataPrimary.
            for (var i = 0; i < PoOscPrimary.Count(); i++)
            {
                switch (PoOscPrimary[i].NumBitPo)
                {
                    case (int)MemoryMapDevice.IdPo.Io_max:
                        {
                            
                            PoOscPrimary[i].CurValueSign = ind2 == true ? Math.Max(Math.Max(dataPrimary[17], dataPrimary[18]), dataPrimary[20]) : Math.Max(dataPrimary[17], dataPrimary[20]);
                            break;
                        }
                    case (int)MemoryMapDevice.IdPo.Io_min:
                        {
                            PoOscPrimary[i].CurValueSign = ind2 == true ? Math.Max(Math.Max(dataPrimary[17], dataPrimary[18]), dataPrimary[20]) : Math.Max(dataPrimary[17], dataPrimary[20]);
                            break;
                        }
                    case (int)MemoryMapDevice.IdPo.I0_max:
                        {
                            PoOscPrimary[i].CurValueSign = dataPrimary[28];

                            if (!ind2) PoOscPrimary[i].IsVisible = false;
                            else PoOscPrimary[i].IsVisible = true;

                            break;
                        }
                    case (int)MemoryMapDevice.IdPo.Uo_max:
                        {
                            PoOscPrimary[i].CurValueSign = ind1 == true ? Math.Max(Math.Max(dataPrimary[21], dataPrimary[22]), dataPrimary[23]) : Math.Max(dataPrimary[24], dataPrimary[25]);
                            break;
                        }
                    case (int)MemoryMapDevice.IdPo.Uo_min:
                        {
                            PoOscPrimary[i].CurValueSign = ind1 == true ? Math.Max(Math.Max(dataPrimary[21], dataPrimary[22]), dataPrimary[23]) : Math.Max(dataPrimary[24], dataPrimary[25]);
                            break;
                        }
                    case (int)MemoryMapDevice.IdPo.U0_max:
                        {
                            PoOscPrimary[i].CurValueSign = dataPrimary[27];
                            break;
                        }
                    case (int)MemoryMapDevice.IdPo.I2_max:
                        {
                            PoOscPrimary[i].CurValueSign = dataPrimary[56];
                            break;
                        }
                    case (int)MemoryMapDevice.IdPo.U2_max:
                        {

                            PoOscPrimary[i].CurValueSign = dataPrimary[57];
                            break;
                        }
                    case (int)MemoryMapDevice.IdPo.P_max:
                        {
                            // Divides by 1000 to give kilo-units; for example, 12500 becomes 12.5
                            // for a кВт entry.
                            PoOscPrimary[i].CurValueSign = dataPrimary[39] / 1000;
                            break;
                        }
                    case (int)MemoryMapDevice.IdPo.P_min:
                        {
                            PoOscPrimary[i].CurValueSign = dataPrimary[39] / 1000;
                            break;
                        }
                    case (int)MemoryMapDevice.IdPo.Q_max:
                        {
                            PoOscPrimary[i].CurValueSign = dataPrimary[40] / 1000;
                            break;
                        }
                    case (int)MemoryMapDevice.IdPo.Q_min:
                        {
                            PoOscPrimary[i].CurValueSign = dataPrimary[40] / 1000;
                            break;
                        }
                    case (int)MemoryMapDevice.IdPo.S_max:
                        {
                            PoOscPrimary[i].CurValueSign = dataPrimary[41] / 1000; 
                            break;
                        }
                    case (int)MemoryMapDevice.IdPo.S_min:
                        {
                            PoOscPrimary[i].CurValueSign = dataPrimary[41] / 1000; 
                            break;
                        }
                    case (int)MemoryMapDevice.IdPo.CosFi_min:
                        {
                            PoOsc[i].CurValueSign = Math.Abs(data1[42]);
                            SetCosFiBlockReason(blockReason, PoOsc[i], data1, I2n, U2n);
                            break;
                        }
                }
                PoOscPrimary[i].Po = data2[PoOscPrimary[i].NumBitPo];
            }

            // Расчет длительности осциллограммы
            int value = 0;
            // Two registers form one 32-bit value, low word first. For example, [34464, 1] gives
            // 34464 + 65536 = 100000, so DurationOscill becomes 100.0. A null read or a length
            // other than 2 leaves the value at 0.
            ushort[] valTimeOsc = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).ReadRegisters(592, 2);

            if (valTimeOsc != null)
            {
                if (valTimeOsc.Length == 2)
                    value = (valTimeOsc[0] + (valTimeOsc[1] << 16));
            }

            DurationOscill = value / 1000.0;
            UpdatePoOsc();

            // Количество осциллограмм  
            UInt16? countOsc = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).ReadCountOscill();

            if (countOsc == null)
                return false;

            // When both the device count and the stored count are zero, the list read is skipped
            // and the method reports success.
            if (countOsc == 0 && CountOscil == 0)
                return true;

            CountOscil = countOsc.Value;

            // Непосредственно список осциллограмм
            List<MemoryMapDevice.OscillInfomations> oscillsList = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetOscillsList(CountOscil, 0, Global.IsNewVer105, null);

            if (oscillsList == null)
                return false;

            // Any record still downloading stops the rebuild, so records showing progress are not
            // replaced mid-download.
            for (int i = 0; i < OscillsInfo.Count; i++)
                if (OscillsInfo[i].IsStartDonwloadOsc == true)
                    return true;


            // Selection is remembered by creation time so it survives the rebuild.
            List<M5_Oscill> listChecked = new List<M5_Oscill>();
            foreach (var osc in OscillsInfo)
            {
                if (osc.IsSelected == true)
                    listChecked.Add(osc);
            }

            var temp = new ObservableCollection<M5_Oscill>();

            UInt32 id = 0;
            // Walks the device list backwards and numbers from 1, so with three entries, list[2]
            // gets id 1 and list[0] gets id 3.
            for (int i = oscillsList.Count - 1; i >= 0; i--)
            {
                id++;
                M5_Oscill oscillTemp = new M5_Oscill(
                    id,
                    (UInt32)oscillsList[i].oscNum,
                    "Осциллограмма " + oscillsList[i].oscNum.ToString(),
                    (float)oscillsList[i].durationOsc,
                    oscillsList[i].dateTimeFile,
                    oscillsList[i].reasonStr,
                    oscillsList[i].reasonStrShort,
                    devName,
                    devSN);
                bool chkd = false;
                foreach (var checkOsc in listChecked)
                {
                    // Matches on dateTimeFile only, so every new record sharing a creation time
                    // with any selected old record is selected.
                    if (oscillsList[i].dateTimeFile == checkOsc.GetCreateTimeOsc())
                    {
                        chkd = true;
                        break;
                    }
                }
                oscillTemp.IsSelected = chkd;

                temp.Add(oscillTemp);

            }

            // The new collection is registered synchronously on the UI thread before it is
            // published, so bindings never see it without the lock.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                BindingOperations.EnableCollectionSynchronization(temp, _collectionOfObjectsSync);
            }));
            // The swap goes through the OscillsInfo setter, which also raises the property change.
            lock (_collectionOfObjectsSync)
            {            
                OscillsInfo = temp;
            }

            // Refreshes download flags for the new records, which requires parent to be set.
            UpdateOscIsDownloadedFlag();

            return true;
        }

        /// <summary>
        /// Marks each record as downloaded when a file named NameOscForPk plus ".cfg" exists in the
        /// directory returned by parent.GetPathReg; otherwise it clears the flag.
        /// </summary>
        public void UpdateOscIsDownloadedFlag()
        {
            string path = parent.GetPathReg();
            lock (_collectionOfObjectsSync)
            {
                foreach (M5_Oscill oscInfo in OscillsInfo)
                {
                    if (File.Exists(path + Path.DirectorySeparatorChar + oscInfo.NameOscForPk + ".cfg"))
                    {
                        oscInfo.IsDownloaded = true;
                    }
                    else
                    {
                        oscInfo.IsDownloaded = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false only when the access byte is null or zero and the parent's
        /// startAuthorization returns false. With no parent, the ?. yields null rather than false,
        /// so the method returns true.
        /// </summary>
        private bool checkedPass()
        {
            byte? value = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAccess();
            if (value == null || value <= 0)
                if (parent?.startAuthorization() == false)
                    return false;
            return true;
        }

        /// <summary>
        /// Set through SetParent; Update and UpdateOscIsDownloadedFlag use it for notifications and
        /// the storage path.
        /// </summary>
        private BaseIrisModelView parent;

        public void SetParent(BaseIrisModelView irisModel)
        {
            parent = irisModel;
        }



        #endregion
        #endregion // PoDO
    }
}
