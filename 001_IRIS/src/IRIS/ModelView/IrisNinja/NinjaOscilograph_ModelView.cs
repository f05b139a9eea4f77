/*
 * View model for a device's oscillograph page. It keeps four device settings keyed by id, a sorted
 * list of threshold rows built from a static setting table, and the list of recorded oscillograms.
 * The constructor fills the settings first and then builds the rows, because each row holds a
 * reference to the POFLAGSDO setting. UpdateSettings reads the settings from the Modbus memory
 * map, while UpdateSettingsOffline copies them from the parent view's M3 model. Both then set row
 * units, limits and visibility by line type. UpdateData polls the start flag, secondary values,
 * row flags and the oscillogram list, and swaps in a new OscillsInfo collection under a lock
 * shared with WPF binding. SettingsRangeCharact turns a percentage into a value between two
 * nominal points and picks a brush by index.
 */
using Modbus.MemoryMap;
using Modbus.ModbusClientNS;

using IRIS.Model;
using IRIS.ModelView;
using IRIS.Utilites;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Windows.Data;

namespace IRIS.ModelView.IrisNinja
{
    /// <summary>
    /// Depends on members of BaseModelView that are not declared here: IsOffline, IsPause,
    /// TimeSleep, userControl and checkedPass. The three Update* methods override its hooks and
    /// return false when a device read fails.
    /// </summary>
    public class NinjaOscilograph_ModelView : BaseModelView
    {
        /// <summary>
        /// Backing field for TypeRukzak. Its setter also raises IsVisibleDiDo, so bindings on that
        /// name re-read it whenever this value changes.
        /// </summary>
        private int typeRukzak_ = 0;

        /// <summary>
        /// The order of this array matters in two places. UpdateSettings stores element i of the
        /// bulk read into the setting at index i, and the constructor creates one Setting_Model per
        /// entry, so a duplicate entry would make Dictionary.Add throw.
        /// </summary>
        public static MemoryMapDevice.IrisNinjaIdUst[] ListEnumSettings =
        {
            MemoryMapDevice.IrisNinjaIdUst.OSC_SPEED,
            MemoryMapDevice.IrisNinjaIdUst.POFLAGSDO,
            MemoryMapDevice.IrisNinjaIdUst.TYP_PITAN,
            MemoryMapDevice.IrisNinjaIdUst.TYPE_LINE
        };
        /// <summary>
        /// для записи уставок на терминал!!!!
        /// </summary>
        public static MemoryMapDevice.IrisNinjaIdUst[] ListEnumSettingsPo;

        /// <summary>
        /// Holds only the keys from ListEnumSettings. Code below indexes it directly by OSC_SPEED,
        /// POFLAGSDO, TYP_PITAN and TYPE_LINE, so those keys must stay in that array.
        /// </summary>
        public Dictionary<MemoryMapDevice.IrisNinjaIdUst, Setting_Model> Settings_ { get; private set; } = new Dictionary<MemoryMapDevice.IrisNinjaIdUst, Setting_Model>();
        /// <summary>
        /// Rows are stored in IdPoNinja order, and code below indexes this collection by IdPoNinja
        /// values as positions, so the order in which rows are added must not change.
        /// </summary>
        SortableObservableCollection<M4_PoSignNinja> PoOsc_ = new SortableObservableCollection<M4_PoSignNinja>();
        public Dictionary<MemoryMapDevice.IrisNinjaIdUst, Setting_Model> Settings
        {
            get { return Settings_; }
            set
            {
                Settings_ = value;
                NotifyPropertyChangedNew("Settings");
            }
        }
        public SortableObservableCollection<M4_PoSignNinja> PoOsc
        {
            get { return PoOsc_; }
            set
            {
                PoOsc_ = value;
                NotifyPropertyChangedNew("PoOsc");
            }
        }
        public int TypeRukzak
        {
            get { return typeRukzak_; }
            set
            {
                typeRukzak_ = value;
                this.NotifyPropertyChangedNew("TypeRukzak");
                this.NotifyPropertyChangedNew("IsVisibleDiDo");
            }
        }
        int durationOscill_ = 0;
        /// <summary>
        /// When offline, the value is computed from the current settings and the stored field is
        /// ignored; when online, the getter returns what updateDuration last stored. All arithmetic
        /// in the final expression is integer and runs left to right.
        /// </summary>
        public int DurationOscill
        {
            get
            {
                if (IsOffline)
                {
                    int divider_analog = 0;

                    // TYPE_LINE 4 or above gives a base of 4, and anything lower gives 2.
                    if (Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_LINE].Value >= 4)
                        divider_analog = 4;
                    else
                        divider_analog = 2;

                    // Adds 1 unless TYP_PITAN is 2. Example: TYPE_LINE 0 with TYP_PITAN 1 gives 2
                    // + 1 = 3.
                    divider_analog += Settings[MemoryMapDevice.IrisNinjaIdUst.TYP_PITAN].Value == 2 ? 0 : 1;

                    double k_speed = 1;
                    // OSC_SPEED values outside 0..3 leave k_speed at 1.
                    switch (Settings[MemoryMapDevice.IrisNinjaIdUst.OSC_SPEED].Value)
                    {
                        case 0:
                            k_speed = 1;
                            break;
                        case 1:
                            k_speed = 2;
                            break;
                        case 2:
                            k_speed = (double)1 / 2;
                            break;
                        case 3:
                            k_speed = (double)1 / 4;
                            break;
                    }

                    // Truncates toward zero. Example: OSC_SPEED 1 gives k_speed 2; with TYP_PITAN
                    // 1 that is 2 * 1200 = 2400, and OSC_SPEED 3 with 1000 gives 250.
                    int base_freq = (int)(k_speed * (Settings[MemoryMapDevice.IrisNinjaIdUst.TYP_PITAN].Value == 1 ? 1200 : 1000));
                    // Example with divider 3 and base_freq 2400: 32512 / 4 = 8128, times 2 =
                    // 16256, times 1000 = 16256000, divided by 2400 = 6773, divided by 2 = 3386.
                    // With divider 4 and base_freq 1000 the result is 6502.
                    return 32512 / (divider_analog + 1) * 2 * 1000 / base_freq / 2;
                }
                else
                    return durationOscill_;
            }
            set
            {
                durationOscill_ = value;
                NotifyPropertyChangedNew("DurationOscill");
            }
        }
        bool puskOscill_ = false;
        /// <summary>
        /// Set on each UpdateData pass from GetProcessPuskOscill.
        /// </summary>
        public bool PuskOscill
        {
            get { return puskOscill_; }
            set
            {
                puskOscill_ = value;
                NotifyPropertyChangedNew("PuskOscill");
            }
        }
        private ushort countOscil_ = 0;
        /// <summary>
        /// Last count read from the device. When this is 0 and the device also reports 0,
        /// UpdateData skips reading the list.
        /// </summary>
        public ushort CountOscil
        { 
            get => countOscil_; 
            set
            {
                countOscil_ = value;
                NotifyPropertyChangedNew("CountOscil");
            }
        }
        /// <summary>
        /// Never modified in place by UpdateData. A new collection is built and swapped in, so any
        /// binding must follow the property rather than keep a reference to an old instance.
        /// </summary>
        ObservableCollection<M5_Oscill> oscillsInfo_ = null;
        /// <summary>
        /// Lock object registered with WPF for every collection that becomes OscillsInfo. Code that
        /// changes or replaces that collection off the UI thread takes this lock.
        /// </summary>
        private readonly object _collectionOfObjectsSync = new object();
        public ObservableCollection<M5_Oscill> OscillsInfo
        {
            get
            {
                return oscillsInfo_; ;
            }
            set
            {
                oscillsInfo_ = value;
                NotifyPropertyChangedNew("OscillsInfo");
            }
        }
        /// <summary>
        /// Order matters here. ListEnumSettingsPo must be assigned and Settings filled before
        /// ReinitSettings runs, because ReinitSettings reads both. Application.Current must exist
        /// when the instance is created.
        /// </summary>
        public NinjaOscilograph_ModelView()
        {
            ListEnumSettingsPo = MemoryMapDevice.IrisNinjaUst.s_pSETTINGS_PO_OSC;

            oscillsInfo_ = new ObservableCollection<M5_Oscill>();

            var dispatcher = Application.Current.Dispatcher;
            // BeginInvoke only queues the registration, so it can run after the constructor has
            // returned.
            dispatcher.BeginInvoke(new Action(() =>
            {
               // This registers the first collection instance. UpdateData registers each new
               // collection itself before swapping it into OscillsInfo.
               BindingOperations.EnableCollectionSynchronization(oscillsInfo_, _collectionOfObjectsSync);
            }));

            for (int temp_i = 0; temp_i < ListEnumSettings.Length; temp_i++)
            {

                MemoryMapDevice.SettingsNew set = MemoryMapDevice.IrisNinjaUst.GetSetting(ListEnumSettings[temp_i]);

                // Code, Value and ActualValue start at 0 until one of the update methods fills
                // them. Name, divider, Modbus address, unit, type and limits come from the device
                // setting description.
                Settings.Add(ListEnumSettings[temp_i], new Setting_Model(
                    (int)ListEnumSettings[temp_i],       //IdUst;
                    0/*начальное значение*/,       //Код;
                    "1234",     //Пароль;
                    set.LongName,
                    0/*начальное значение*/,       //Value
                    (int)set.Divider,//Divider
                    (short)set.AddrMb, //AddrMb
                    set.Dimension, //Dim
                    (Setting_Model.EnumUstType)set.TypeUst, //TypeUst
                    0/*начальное значение*/,       //ActualValue
                    null)  //listEnumHeader
                {
                    min_ = set.Min,
                    max_ = set.Max
                });
                // Setting edits are authorized by the same checkedPass delegate that the threshold
                // rows receive in ReinitSettings.
                Settings[ListEnumSettings[temp_i]].authorization = new Setting_Model.DelegateAuthorization(checkedPass);
            }
          
            TimeSleep = 10000;

            ReinitSettings();
        }
        /// <summary>
        /// True when TYPE_LINE is 0 or 2. Set by both settings updates and read by UpdateData,
        /// which multiplies live values by 1000 while it is set.
        /// </summary>
        bool IsMili = false;

        /// <summary>
        /// смена единицы измерения уставок потоков
        /// </summary>
        /// <param name="isMili"></param>
        public void ReinitDimension(bool isMili)
        {
            // Casts the row position to IdPoNinja, so it relies on PoOsc still being in the order
            // ReinitSettings created. Element 0 of each mapPo entry is the unit text used for the
            // row.
            for (int temp_i = 0; temp_i < PoOsc.Count; temp_i++)
            {
                if (isMili)
                {
                    PoOsc[temp_i].Dimenshion =
                        "м" +
                        ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.InfoPo.mapPo[(ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja)temp_i][0];  // отдельно только "мА"
                }
                else
                {
                    PoOsc[temp_i].Dimenshion =
                        ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.InfoPo.mapPo[(ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja)temp_i][0];
                }
            }
        }
        /// <summary>
        /// minimal value for currents = 0
        /// </summary>
        /// <param name="isMinNull"></param>
        public void ReinitSettingsMinIsNull(bool isMinNull = false)
        {
            // For every row, replaces Min with 0 or with the unscaled device minimum from
            // GetSetting. This discards any scaling ReinitMinMaxPoTok applied earlier.
            foreach (var item in PoOsc)
            {
                MemoryMapDevice.SettingsNew set = MemoryMapDevice.IrisNinjaUst.GetSetting(item.GranSignPo.IdUst);
                item.GranSignPo.Min = isMinNull ? 0 : set.Min;
            }
        }
        public void ReinitMinMaxPoTok(bool isMili=false)
        {
            // Only rows whose IdUst is MIN_VAL_IZ or MIN_VAL_IN are changed. When not in milli
            // units their limits are divided by 100, so a device minimum of 400 becomes 4.0.
            foreach (var item in PoOsc)
            {
                var idUst = item.GranSignPo.IdUst;

                if (idUst == (int)MemoryMapDevice.IrisNinjaIdUst.MIN_VAL_IZ ||
                    idUst == (int)MemoryMapDevice.IrisNinjaIdUst.MIN_VAL_IN)
                {
                    // This local shadows the Settings property and holds the device description,
                    // not a Setting_Model.
                    var Settings = MemoryMapDevice.IrisNinjaUst.GetSetting(idUst);
                    item.GranSignPo.Min = isMili ? Settings.Min : Settings.Min / 100d;
                    item.GranSignPo.Max = isMili ? Settings.Max : Settings.Max / 100d;
                }
            }
        }
        /// <summary>
        /// Rebuilds every threshold row from ListEnumSettingsPo. The sort key is set before rows
        /// are added, and since NumSIgnForView is i + 1 the sorted order matches the insertion
        /// order.
        /// </summary>
        public void ReinitSettings()
        {
            // Rows are sorted by their display number, ascending.
            Func<M4_PoSignNinja, Object> sortFunctionForView = x => x.NumSIgnForView;
            PoOsc.SortingSelector = sortFunctionForView;
            PoOsc.Ascending = true;

            if (PoOsc != null && PoOsc.Count > 0)
            {
                PoOsc.Clear();
            }

            for (int temp_i = 0; temp_i < ListEnumSettingsPo.Length; temp_i++)
            {
                int idUst = (int)ListEnumSettingsPo[temp_i];
                MemoryMapDevice.SettingsNew set = MemoryMapDevice.IrisNinjaUst.GetSetting(idUst);
                
                // Row i gets NumBitPo i and the shared POFLAGSDO Setting_Model, so
                // checkPoNeedEditUst always sees the current flag word. Elements 0, 1 and 2 of
                // mapPo[i] supply Dimenshion, Tip and SignBigLittle, so mapPo must have an entry
                // for every index in ListEnumSettingsPo.
                PoOsc.Add(new M4_PoSignNinja(M4_PoSignNinja.NinjaPoType.Common)
                {
                    GranSignPo = new Setting_Model()
                    {
                        IdUst = idUst,
                        min_ = set.Min,
                        max_ = set.Max,
                        Divider = set.Divider,
                        authorization = new Setting_Model.DelegateAuthorization(checkedPass)
                    },
                    Name = set.ShortName + " = ",
                    SignBigLittle = ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.InfoPo.mapPo[(ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja)temp_i][2],
                    Dimenshion = ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.InfoPo.mapPo[(ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja)temp_i][0],
                    NumBitPo = temp_i,
                    Tip = ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.InfoPo.mapPo[(ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja)temp_i][1],
                    pPoFlagsDo = Settings[MemoryMapDevice.IrisNinjaIdUst.POFLAGSDO],
                    NumSIgnForView = temp_i + 1
                });
            }
        }
        /// <summary>
        /// After this, no row has IsStartDonwloadOsc set, so the next UpdateData pass can rebuild
        /// OscillsInfo again.
        /// </summary>
        public void ResetOscillInfoPercentDown()
        {
            foreach (var oscill in OscillsInfo)
            {
                oscill.PercentDownload = 0;
                oscill.IsStartDonwloadOsc = false;
            }
        }
        public void Clear()
        {
            // The first pass empties the collection, so Count drops to 0 and the loop body runs at
            // most once. On an empty list it does nothing.
            for (int temp_i = 0; temp_i < OscillsInfo.Count; temp_i++)
            {
                lock (_collectionOfObjectsSync)
                {
                    OscillsInfo.Clear();
                }
            }
        }
        protected override bool UpdateSettingsOffline(CancellationToken cancellationToken)
        {
            // Invoke blocks until the UI thread has run the delegate, so the copied ActualValue
            // values are in place before the steps below. If no IrisNinjaView parent is found,
            // nothing is copied.
            userControl.Dispatcher.Invoke(new ThreadStart(delegate
            {//обновление данных конфигурации на том, что в замен подключения (чтобы блок питания перерисовал свои надписи, в зависимости от конфигурации)
                IrisNinjaView ucIris = ExVisualTreeHelper.FindVisualParent<IrisNinjaView>(userControl);
                if (ucIris != null)
                {
                    for (int temp_i = 0; temp_i<Settings.Count;temp_i++)
                    {
                        var key = Settings.ElementAt(temp_i).Key;
                        // Only keys that also exist in the M3 model's Settings are copied. Any
                        // others keep their current ActualValue.
                        if (ucIris.M3.modelView.Settings.ContainsKey(key))
                        {
                            Settings[key].ActualValue= ucIris.M3.modelView.Settings[key].ActualValue;

                        }

                    }
                }
            }));
            var typeline = Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_LINE].Value;
            IsMili = typeline == 2 || typeline == 0;
            ReinitDimension(IsMili);
            // TYP_PITAN 0 sets every row's Min to 0. Any other value restores device minimums and
            // then rescales the current rows.
            var powersupply = Settings[MemoryMapDevice.IrisNinjaIdUst.TYP_PITAN].Value == 0;
            // ReinitSettingsMinIsNull overwrites Min for every row, so the current limits are
            // applied again afterwards unless Min is set to zero.
            ReinitMinMaxPoTok(IsMili);
            ReinitSettingsMinIsNull(powersupply);
            if (!powersupply)
                ReinitMinMaxPoTok(IsMili);
            // Registers updateDuration as OSC_SPEED's updateOtherData callback.
            Settings[MemoryMapDevice.IrisNinjaIdUst.OSC_SPEED].updateOtherData = updateDuration;

            // Rows are indexed by IdPoNinja as positions. Unlike UpdateSettings, rows are not
            // hidden first, so a line type not listed here leaves visibility as it was.
            switch ((ListUstLn)Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_LINE].Value)
            {
                case ListUstLn.LUL_U1:
                case ListUstLn.LUL_U2:
                    PoOsc[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_UB].IsVisible = true;
                    PoOsc[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_UN].IsVisible = true;
                    PoOsc[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_IZ].IsVisible = false;
                    PoOsc[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_IN].IsVisible = false;
                    break;
                case ListUstLn.LUL_I1:
                case ListUstLn.LUL_I2:
                    PoOsc[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_UB].IsVisible = false;
                    PoOsc[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_UN].IsVisible = false;
                    PoOsc[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_IZ].IsVisible = true;
                    PoOsc[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_IN].IsVisible = true;
                    break;
                case ListUstLn.LUL_COMB_U2:
                case ListUstLn.LUL_COMB_I2:
                    PoOsc[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_UB].IsVisible = true;
                    PoOsc[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_UN].IsVisible = true;
                    PoOsc[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_IZ].IsVisible = true;
                    PoOsc[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_IN].IsVisible = true;
                    break;
            }
            // Offline this only raises a change for DurationOscill, which makes bindings re-run
            // the computed getter.
            updateDuration();
            return true;
        }

        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
   
            // The stored object is unboxed as uint before conversion to int. TYPE_LINE and
            // TYP_PITAN are read on their own here, so units and limits are set even if the bulk
            // read below fails.
            int typeline = (int)(uint)Global.modbusClient.GetMemMap().GetUstObj((int)MemoryMapDevice.IrisNinjaIdUst.TYPE_LINE);
            IsMili = typeline == 2||typeline==0;
            ReinitDimension(IsMili);
            bool powersupply = (uint)Global.modbusClient.GetMemMap().GetUstObj((int)MemoryMapDevice.IrisNinjaIdUst.TYP_PITAN) == 0;
            ReinitMinMaxPoTok(IsMili);
            ReinitSettingsMinIsNull(powersupply);
            if (!powersupply)
                ReinitMinMaxPoTok(IsMili);
            MemoryMapDevice.IrisNinjaIdUst[] enums = ListEnumSettings;
            // Returns one value per element of enums, in the same order. On null the method
            // returns false before any Setting_Model is changed.
            int[] updatesettings = Global.modbusClient.GetMemMap().GetUstsConsReadEachAddr(enums);
            if (updatesettings == null) return false;
            else
            {
                for (int temp_i = 0; temp_i < enums.Length; temp_i++)
                {
                    if (Settings.ContainsKey(enums[temp_i]))
                        Settings[enums[temp_i]].Value = updatesettings[temp_i];
                }
            }

            // Registered again on every refresh, replacing the previous updateOtherData value.
            Settings[MemoryMapDevice.IrisNinjaIdUst.OSC_SPEED].updateOtherData = updateDuration;

            // Every row is hidden first and then loaded with its threshold from the memory map.
            // The switch below turns visible only the rows that apply, so a line type not listed
            // there leaves all rows hidden.
            for (int temp_i = 0; temp_i < PoOsc.Count(); temp_i++)
            {
                PoOsc[temp_i].IsVisible = false;
                int ustId = PoOsc[temp_i].GranSignPo.IdUst;
                PoOsc[temp_i].GranSignPo.Value = (int)Global.modbusClient.GetMemMap().GetUstObj(ustId);
            }

            var typeLine = (ListUstLn)Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_LINE].Value;
            switch (typeLine)
            {
                case ListUstLn.LUL_U1:
                case ListUstLn.LUL_U2:
                    PoOsc[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_UB].IsVisible = true;
                    PoOsc[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_UN].IsVisible = true;
                    PoOsc[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_IZ].IsVisible = false;
                    PoOsc[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_IN].IsVisible = false;
                    break;
                case ListUstLn.LUL_I1:
                case ListUstLn.LUL_I2:
                    PoOsc[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_UB].IsVisible = false;
                    PoOsc[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_UN].IsVisible = false;
                    PoOsc[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_IZ].IsVisible = true;
                    PoOsc[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_IN].IsVisible = true;
                    break;
                case ListUstLn.LUL_COMB_U2:
                case ListUstLn.LUL_COMB_I2:
                    PoOsc[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_UB].IsVisible = true;
                    PoOsc[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_UN].IsVisible = true;
                    PoOsc[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_IZ].IsVisible = true;
                    PoOsc[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_IN].IsVisible = true;
                    break;
            }

            return true;
        }

        /// <summary>
        /// Because the method is async void, callers cannot await it or see when deletion ends.
        /// Global.TextSost keeps the text set here after the task finishes.
        /// </summary>
        public async void DeleteAllOscill()
        {
            // IsPause stops polling while the device deletes. Global.IsWaitSost and TextSost drive
            // the shared busy indicator. Both flags are cleared even if DeleteAllOscill throws.
            await Task.Run(() =>
            {
                IsPause = true;
                Global.IsWaitSost = true;
                Global.TextSost = "Удаление осциллограмм...";
                try
                {
                    Global.modbusClient.GetMemMap().DeleteAllOscill();
                }
                catch (Exception)
                {
                }
                finally
                {
                    Global.IsWaitSost = false;
                    IsPause = false;
                }
            });
        }

        /// <summary>
        /// Online the value comes from GetDurationOsc, and the DurationOscill setter raises the
        /// change. Offline the getter computes the value itself, so only a notification is needed.
        /// </summary>
        public void updateDuration()
        {
            if (!IsOffline)
                DurationOscill = Global.modbusClient.GetMemMap().GetDurationOsc();
            else NotifyPropertyChangedNew("DurationOscill");
        }

        /// <summary>
        /// Reads run in a fixed order: start flag, secondary values, row flags, oscillogram count,
        /// then the list. A null result at any step returns false and leaves the later data as it
        /// was on the previous pass.
        /// </summary>
        protected override bool UpdateData(CancellationToken cancellationToken)
        {
            if (!base.UpdateData(cancellationToken)) return false;
            NotifyPropertyChangedNew("DurationOscill");

            updateDuration();

            bool puskOsc= Global.modbusClient.GetMemMap().GetProcessPuskOscill();
            PuskOscill = puskOsc;
            Thread.Sleep(10);
            float[] amperValues = Global.modbusClient.GetMemMap().GetAOSSecondary();
            if (amperValues == null)
                return false;
            else
            {
                ListUstLn typeLine = (ListUstLn)Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_LINE].Value;
                for (int temp_i = 0; temp_i < PoOsc.Count; temp_i++)
                {
                    // PO_UB and PO_UN read the same source: PO_UB for LUL_U1 and PO_UBI otherwise.
                    // PO_IZ and PO_IN likewise read PO_IZ for LUL_I1 and PO_IZI otherwise. In
                    // milli mode a reading of 0.0042 becomes 4.2.
                    switch ((ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja)PoOsc[temp_i].NumBitPo)
                    {
                        case ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_UB:
                            if (typeLine == ListUstLn.LUL_U1)
                                PoOsc[temp_i].CurValueSign = amperValues[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdInfoPO.PO_UB] * (IsMili ? 1000 : 1);
                            else
                                PoOsc[temp_i].CurValueSign = amperValues[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdInfoPO.PO_UBI] * (IsMili ? 1000 : 1);
                            break;
                        case ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_IZ:
                            if (typeLine == ListUstLn.LUL_I1)
                                PoOsc[temp_i].CurValueSign = amperValues[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdInfoPO.PO_IZ] * (IsMili ? 1000 : 1);
                            else
                                PoOsc[temp_i].CurValueSign = amperValues[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdInfoPO.PO_IZI] * (IsMili ? 1000 : 1);
                            break;
                        case ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_UN:
                            if (typeLine == ListUstLn.LUL_U1)
                                PoOsc[temp_i].CurValueSign = amperValues[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdInfoPO.PO_UB] * (IsMili ? 1000 : 1);
                            else
                                PoOsc[temp_i].CurValueSign = amperValues[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdInfoPO.PO_UBI] * (IsMili ? 1000 : 1);
                            break;
                        case ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_IN:
                            if (typeLine == ListUstLn.LUL_I1)
                                PoOsc[temp_i].CurValueSign = amperValues[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdInfoPO.PO_IZ] * (IsMili ? 1000 : 1);
                            else
                                PoOsc[temp_i].CurValueSign = amperValues[(int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdInfoPO.PO_IZI] * (IsMili ? 1000 : 1);
                            break;
                    }
                }
            }

            // The flag array is indexed by row position, so it must have at least PoOsc.Count
            // entries.
            bool[] pOSCs = Global.modbusClient.GetMemMap().GetPOOsc();
            if (pOSCs == null)
                return false;
            else
            {
                
                for (int temp_i = 0; temp_i < PoOsc.Count; temp_i++)
                {
                    PoOsc[temp_i].Po = pOSCs[temp_i];
                }
            }
            
            ushort? countOscil = Global.modbusClient.GetMemMap().ReadCountOscill();
            if (countOscil == null)
            {
                return false;
            }
            // Both counts are zero, so the current list is kept and no list request is sent.
            if ((ushort?)countOscil == 0 && CountOscil == 0)
            {
                return true;
            }
            // A count that drops from nonzero to 0 still reaches here, and the list is then
            // requested with a count of 0.
            CountOscil = (ushort)countOscil;
            List<MemoryMapDevice.OscillInfomations> oscillsInfo = Global.modbusClient.GetMemMap().GetOscillsList(CountOscil, 0, Global.IsNewVer105);
            if (oscillsInfo == null)
                return false;
            else
            {
                // While any oscillogram is being downloaded, the list is not rebuilt, so the item
                // showing that download is not replaced mid-transfer.
                foreach (var oscil in OscillsInfo)
                    if (oscil.IsStartDonwloadOsc)
                        return true;
                ObservableCollection<M5_Oscill> _oscillsInfoNew = new ObservableCollection<M5_Oscill>();
               
                uint id = 0;
                
                // Walks the device list from the end, so the last entry gets id 1. With three
                // entries, device indexes 2, 1 and 0 get ids 1, 2 and 3.
                for (int temp_i = oscillsInfo.Count - 1; temp_i >= 0; temp_i--)
                {
                    id++;
                    var oscill = oscillsInfo[temp_i];
                    M5_Oscill m = new M5_Oscill(id, oscill.oscNum, "Осциллограмма " + oscill.oscNum, oscill.durationOsc, oscill.dateTimeFile,
                       oscill.reasonStr, oscill.reasonStrShort, "", "");
                    _oscillsInfoNew.Add(m);
                }
              
                // Invoke is synchronous, so the new collection is registered for synchronization
                // before the swap under the same lock.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    BindingOperations.EnableCollectionSynchronization(_oscillsInfoNew, _collectionOfObjectsSync);
                }));
                lock (_collectionOfObjectsSync)
                {
                    OscillsInfo = _oscillsInfoNew;
                }
            }
            return true;
        }

        /// <summary>
        /// Refreshes the settings first, using a token that can never be cancelled. It then checks
        /// only the rows that apply to the line type. For any other line type, or when no checked
        /// row needs changes, the result is false.
        /// </summary>
        public bool CheckNeedEditUstPo()
        {
            bool needChange = false;
            if (IsOffline)
                UpdateSettingsOffline(new CancellationToken());
            else
                UpdateSettings(new CancellationToken());
            switch ((ListUstLn)Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_LINE].Value)
            {
                case ListUstLn.LUL_U1:
                case ListUstLn.LUL_U2:
                    if (checkPoNeedEditUst((int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_UB)) return true;
                    if (checkPoNeedEditUst((int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_UN)) return true;
                    break;
                case ListUstLn.LUL_I1:
                case ListUstLn.LUL_I2:
                    if (checkPoNeedEditUst((int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_IZ)) return true;
                    if (checkPoNeedEditUst((int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_IN)) return true;
                    break;
                case ListUstLn.LUL_COMB_U2:
                case ListUstLn.LUL_COMB_I2:
                    if (checkPoNeedEditUst((int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_UB)) return true;
                    if (checkPoNeedEditUst((int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_UN)) return true;
                    if (checkPoNeedEditUst((int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_IZ)) return true;
                    if (checkPoNeedEditUst((int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdPoNinja.PO_IN)) return true;
                    break;
            }
            return needChange;
        }
        /// <summary>
        /// idPo is a position in PoOsc. Returns true when bit NumBitPo of POFLAGSDO is set and the
        /// row's threshold is negative. Example: flags 0b0101 with NumBitPo 2 and Value -5 gives
        /// true.
        /// </summary>
        private bool checkPoNeedEditUst(int idPo)
        {
            return (PoOsc[idPo].pPoFlagsDo.Value & (1 << PoOsc[idPo].NumBitPo)) != 0 && PoOsc[idPo].GranSignPo.Value < 0;
        }
    }

    /// <summary>
    /// Change-notifying holder for a range characteristic. Setting Nominal, NominalOffset or
    /// ValueInPercent also raises ValueInMeasure, and IdxColorRange raises ColorRange.
    /// </summary>
    public class SettingsRangeCharact : Notifier
    {
        float Nominal_ = 1;
        string Dimenshion_ = "";
        float NominalOffset_=0;
        float valueInPercent_ = 1;
        int idxColorRange_ = 0;
        int offset_ = 0;

        public int Offset
        {
            get { return offset_; }
            set
            {
                offset_ = value;
                NotifyPropertyChangedNew("Offset");
            }
        }
        public string Dimenshion
        {
            get { return Dimenshion_; }
            set
            {
                Dimenshion_ = value;
                NotifyPropertyChangedNew("Dimenshion");
            }
        }
        public float Nominal
        {
            get { return Nominal_; }
            set
            {
                Nominal_ = value;
                NotifyPropertyChangedNew("Nominal");
                NotifyPropertyChangedNew("ValueInMeasure");
            }
        }
        public float NominalOffset
        {
            get { return NominalOffset_; }
            set
            {
                NominalOffset_ = value;
                NotifyPropertyChangedNew("NominalOffset");
                NotifyPropertyChangedNew("ValueInMeasure");
            }
        }
        public float ValueInMeasure
        {
            // Interpolates between NominalOffset and Nominal and then adds Offset. Example: Offset
            // 0, NominalOffset 4, Nominal 20 and 50 percent give 4 + 16 * 50 / 100 = 12. The
            // setter discards any value written to it.
            get { return Offset + (NominalOffset + (Nominal_ - NominalOffset) * valueInPercent_ / 100); }
            set { return; }
        }
        public float ValueInPercent
        {
            get { return valueInPercent_; }
            set
            {
                valueInPercent_ = value;
                NotifyPropertyChangedNew("ValueInPercent");
                NotifyPropertyChangedNew("ValueInMeasure");
            }
        }
        /// <summary>
        /// 0 selects the YeelowColor resource, 1 GreenColor and 2 RedColor. Any other index falls
        /// back to YeelowColor.
        /// </summary>
        public int IdxColorRange
        {
            get { return idxColorRange_; }
            set
            {
                idxColorRange_ = value;
                NotifyPropertyChangedNew("IdxColorRange");
                NotifyPropertyChanged("ColorRange");
            }
        }
        /// <summary>
        /// Looks up the brush in application resources on every read, and the setter discards
        /// writes.
        /// </summary>
        public SolidColorBrush ColorRange
        {
            get
            {
                switch (idxColorRange_)
                {
                    case 0:
                        return (SolidColorBrush)Application.Current.Resources["YeelowColor"];
                    case 1:
                        return (SolidColorBrush)Application.Current.Resources["GreenColor"];
                    case 2:
                        return (SolidColorBrush)Application.Current.Resources["RedColor"];
                    default:
                        return (SolidColorBrush)Application.Current.Resources["YeelowColor"];
                }
            }
            set { return; }
        }
    }
}
