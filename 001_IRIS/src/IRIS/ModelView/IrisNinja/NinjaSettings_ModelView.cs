/*
 * Binds the device's settings page to a table of `Setting_Model` objects, one per `IrisNinjaIdUst`
 * id, and keeps derived view state in step with them. The constructor builds the table from device
 * metadata and attaches `updateOtherData` callbacks, so a change to a setting refreshes its
 * dependent group: colour indices, range percentages, range nominals, indication colour or a
 * paired reset. `UpdateSettings` reads several register groups from the Modbus memory map into the
 * table and then recomputes everything once. Boolean and string properties decode the input-signal
 * type and scale values for display. `LoadSettings` and `SaveSettingsToPK` move the full register
 * set between the device and an XML file.
 */
using IRIS;
using IRIS.Controls;
using IRIS.Model;
using IRIS.ModelView;
using IRIS.Utilites;
using Modbus;
using Modbus.MemoryMap;
using Modbus.ModbusClientNS;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using static Modbus.MemoryMap.MemoryMapDevice;
using System.Xml;
using System.Xml.Serialization;

namespace IRIS.ModelView.IrisNinja
{
    public class NinjaSettings_ModelView : BaseModelView
    {

        /// <summary>
        /// Choice lists that settings index by their integer value, so a setting value must be a
        /// valid index into its list. `listValI1[1]` is the text "4..20", which the numeric parsers
        /// below cannot parse, so each reader of this list handles index 1 separately.
        /// </summary>
        public ObservableCollection<string> listValU1 { get; set; } = new ObservableCollection<string>() { "60", "75", "100", "150", "300", "500" };
        public ObservableCollection<string> listValU2 { get; set; } = new ObservableCollection<string>() { "5", "10", "20", "50", "100", "200", "250", "500" };
        public ObservableCollection<string> listValI1 { get; set; } = new ObservableCollection<string>() { "20", "4..20", "100", "200", "500" };
        public ObservableCollection<string> listValI2 { get; set; } = new ObservableCollection<string>() { "1", "5" };
        /// <summary>
        /// These lists are static, so every instance shares them. `listValDimU1` and
        /// `listValDimU1Name` are indexed by `DIM_INDICATION_U1_SYSTEM`. `listValDimI1`,
        /// `listValDimI1Name` and `listValDimI1Pref` are indexed by `UST_DIM_I1_PRIM`, so the lists
        /// in each pair or triple must keep the same length and order.
        /// </summary>
        public static ObservableCollection<string> listValDimU1 { get; set; } = new ObservableCollection<string>() { "В", "А" };
        public static ObservableCollection<string> listValDimI1 { get; set; } = new ObservableCollection<string>() { "А", "В", "–" };
        public static ObservableCollection<string> listValDimU1Name { get; set; } = new ObservableCollection<string>() { "Uперв", "Iперв" };
        public static ObservableCollection<string> listValDimI1Name { get; set; } = new ObservableCollection<string>() { "Iперв", "Uперв", "Безразм" };
        public static ObservableCollection<string> listValDimI1Pref { get; set; } = new ObservableCollection<string>() { "I", "U", "" };

        /// <summary>
        /// Every id that gets an entry in `Settings`. Each id must appear once, because the
        /// constructor uses `Dictionary.Add`. Every id that the properties and callbacks look up
        /// must also be listed, or the indexer throws `KeyNotFoundException`.
        /// </summary>
        public static MemoryMapDevice.IrisNinjaIdUst[] ListEnumSettings = new IrisNinjaIdUst[]
        {
            IrisNinjaIdUst.RESISTOR_DIV_VOLT_DC_10V,
            IrisNinjaIdUst.RESISTOR_DIV_VOLT_DC_1V,
            IrisNinjaIdUst.TYPE_INPUT_TOK_I1,
            IrisNinjaIdUst.TYPE_INPUT_PS3,
            IrisNinjaIdUst.RESISTOR_PS3_PLUS_TOK,
            IrisNinjaIdUst.TYPE_INPUT_SIGNAL,
            IrisNinjaIdUst.RESISTOR_PS3_MINUS_TOK,
            IrisNinjaIdUst.ID_RATIO_KV3,
            IrisNinjaIdUst.TIME_MEMORY_PULSE_MINUS_TOK,
            IrisNinjaIdUst.TIME_MEMORY_PULSE_PLUS_TOK,
            IrisNinjaIdUst.TYPE_INPUT_PS3_PLUS_TOK,
            IrisNinjaIdUst.TYPE_INPUT_PS3_MINUS_TOK,
            IrisNinjaIdUst.CODE_INPUT_FOR_INDICATION_PS3_1,
            IrisNinjaIdUst.CODE_INPUT_FOR_INDICATION_PS3_0,
            IrisNinjaIdUst.CONDITION_INCLUDE_ACKNOWLEDGE_PS3_1,
            IrisNinjaIdUst.CONDITION_INCLUDE_ACKNOWLEDGE_PS3_0,
            IrisNinjaIdUst.DIRECTION_TRANSITION,
            IrisNinjaIdUst.DELAY_PLUS_TOK,
            IrisNinjaIdUst.DELAY_MINUS_TOK,
            IrisNinjaIdUst.PRESENCE_DIODE_PLUS_TOK,
            IrisNinjaIdUst.PRESENCE_DIODE_MINUS_TOK,
            IrisNinjaIdUst.UST_PS3_3,
            IrisNinjaIdUst.FIXED_INDICATION_POWER,
            IrisNinjaIdUst.ADC_CODE7_U3,
            IrisNinjaIdUst.ADC_CODE7_U4,
            IrisNinjaIdUst.ADC_CODE7_I1,
            IrisNinjaIdUst.UST_PS3_430,
            IrisNinjaIdUst.ADC_CODE7_I2,
            IrisNinjaIdUst.ADC_CODE7_I1_OFFSET,
            IrisNinjaIdUst.PERC_RANGE_I1_1,
            IrisNinjaIdUst.PERC_RANGE_I1_2,
            IrisNinjaIdUst.PERC_RANGE_I1_3,
            IrisNinjaIdUst.PERC_RANGE_U1_1,
            IrisNinjaIdUst.PERC_RANGE_U1_2,
            IrisNinjaIdUst.PERC_RANGE_U1_3,
            IrisNinjaIdUst.PERC_RANGE_U1_4,
            IrisNinjaIdUst.PERC_RANGE_U1_5,
            IrisNinjaIdUst.PERC_RANGE_U2_1,
            IrisNinjaIdUst.RANGE_MIN_DISPLAY_U1,
            IrisNinjaIdUst.RANGE_MIN_DISPLAY_U2,
            IrisNinjaIdUst.RANGE_MIN_DISPLAY_I1,
            IrisNinjaIdUst.RANGE_MIN_DISPLAY_I1_OFFSET,
            IrisNinjaIdUst.RANGE_MIN_DISPLAY_I2,
            IrisNinjaIdUst.DIM_INDICATION_U1_SYSTEM,
            IrisNinjaIdUst.UST_DIM_I1_PRIM,
        };

        /// <summary>
        /// Replacing the dictionary raises a change notification for the UI. The collection
        /// synchronisation registered in the constructor stays on the instance that existed at
        /// construction time.
        /// </summary>
        public Dictionary<MemoryMapDevice.IrisNinjaIdUst, Setting_Model> Settings
        {
            get { return Settings_; }
            set
            {
                Settings_ = value;
                NotifyPropertyChangedNew();
            }
        }

        /// <summary>
        /// Backing store for `Settings`, filled once in the constructor and then updated value by
        /// value, not replaced.
        /// </summary>
        public Dictionary<IrisNinjaIdUst, Setting_Model> Settings_ { get; private set; } = new Dictionary<MemoryMapDevice.IrisNinjaIdUst, Setting_Model>();

        /// <summary>
        /// Computed from `TYPE_INPUT_TOK_I1` being 0 or 1. The setter ignores the assigned value
        /// and only raises the notification, so an assignment acts as a refresh request.
        /// </summary>
        public bool IsViewMinI1
        {
            get { return Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_TOK_I1].Value == 0 || Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_TOK_I1].Value == 1; }
            set
            {
                NotifyPropertyChangedNew("IsViewMinI1");
            }
        }

        /// <summary>
        /// Starts as true. The setter stores the value and notifies, with no further effect inside
        /// this class.
        /// </summary>
        public bool IsHaveSign
        {
            get { return IsHaveSign_; }
            set { IsHaveSign_ = value; NotifyPropertyChangedNew(); }
        }
        private bool IsHaveSign_ = true;

        /// <summary>
        /// Lock object passed to `BindingOperations`, so WPF takes it when it reads `Settings` from
        /// bindings.
        /// </summary>
        private readonly object _collectionOfObjectsSync = new object();

        /// <summary>
        /// Three current-range and five voltage-range descriptors. `UpdateColor`,
        /// `UpdateRangePercent` and `UpdateNominal` write colour indices, percentages, nominals,
        /// offsets and units into them.
        /// </summary>
        public SettingsRangeCharact Range1I { get; set; } = new SettingsRangeCharact();
        public SettingsRangeCharact Range2I { get; set; } = new SettingsRangeCharact();
        public SettingsRangeCharact Range3I { get; set; } = new SettingsRangeCharact();
        public SettingsRangeCharact Range1U { get; set; } = new SettingsRangeCharact();
        public SettingsRangeCharact Range2U { get; set; } = new SettingsRangeCharact();
        public SettingsRangeCharact Range3U { get; set; } = new SettingsRangeCharact();
        public SettingsRangeCharact Range4U { get; set; } = new SettingsRangeCharact();
        public SettingsRangeCharact Range5U { get; set; } = new SettingsRangeCharact();


        /// <summary>
        /// Builds every `Setting_Model` from device metadata, then wires the per-setting callbacks.
        /// It must run before any property getter, because the getters index `Settings` directly.
        /// </summary>
        public NinjaSettings_ModelView()
        {

            // Queued on the UI dispatcher rather than run inline. If the constructor runs on the
            // UI thread, the registration happens only after the constructor returns and the
            // dispatcher processes it.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                BindingOperations.EnableCollectionSynchronization(Settings, _collectionOfObjectsSync);
            }));
            // For each id, `IrisNinjaUst.GetSetting` supplies the long name, divider, Modbus
            // address, dimension, type, min and max. The value starts at 0 until the first
            // `UpdateSettings`.
            for (int i = 0; i < ListEnumSettings.Length; i++)
            {
                var tt = MemoryMapDevice.IrisNinjaUst.GetSetting(ListEnumSettings[i]);
                Settings.Add(ListEnumSettings[i], new Setting_Model((int)ListEnumSettings[i],
                    0, "1234",
                tt.LongName, 0, (int)(tt.Divider),
                    (short)tt.AddrMb, tt.Dimension,
                    (Setting_Model.EnumUstType)(tt.TypeUst))
                { min_ = tt.Min, max_ = tt.Max });



                // Each setting gets the same `checkedPass` authorization delegate, so all edits on
                // this page go through one check.
                Settings[ListEnumSettings[i]].authorization = new Setting_Model.DelegateAuthorization(checkedPass);
            }

            //Настройки порогов
            Settings[MemoryMapDevice.IrisNinjaIdUst.ADC_CODE7_U3].updateOtherData = UpdateColor;
            // Together with `ADC_CODE7_U3` on the line above, these eight settings drive
            // `UpdateColor`, which copies their values into the `IdxColorRange` of the eight range
            // descriptors.
            Settings[MemoryMapDevice.IrisNinjaIdUst.ADC_CODE7_U4].updateOtherData = UpdateColor;
            Settings[MemoryMapDevice.IrisNinjaIdUst.ADC_CODE7_I1].updateOtherData = UpdateColor;
            Settings[MemoryMapDevice.IrisNinjaIdUst.ADC_CODE7_I2].updateOtherData = UpdateColor;
            Settings[MemoryMapDevice.IrisNinjaIdUst.ADC_CODE7_I1_OFFSET].updateOtherData = UpdateColor;
            Settings[MemoryMapDevice.IrisNinjaIdUst.PERC_RANGE_I1_1].updateOtherData = UpdateColor;
            Settings[MemoryMapDevice.IrisNinjaIdUst.PERC_RANGE_I1_2].updateOtherData = UpdateColor;
            Settings[MemoryMapDevice.IrisNinjaIdUst.PERC_RANGE_I1_3].updateOtherData = UpdateColor;

            // The six `PERC_RANGE_U*` settings drive `UpdateRangePercent`.
            Settings[MemoryMapDevice.IrisNinjaIdUst.PERC_RANGE_U1_1].updateOtherData = UpdateRangePercent;
            Settings[MemoryMapDevice.IrisNinjaIdUst.PERC_RANGE_U1_2].updateOtherData = UpdateRangePercent;
            Settings[MemoryMapDevice.IrisNinjaIdUst.PERC_RANGE_U1_3].updateOtherData = UpdateRangePercent;
            Settings[MemoryMapDevice.IrisNinjaIdUst.PERC_RANGE_U1_4].updateOtherData = UpdateRangePercent;
            Settings[MemoryMapDevice.IrisNinjaIdUst.PERC_RANGE_U1_5].updateOtherData = UpdateRangePercent;
            Settings[MemoryMapDevice.IrisNinjaIdUst.PERC_RANGE_U2_1].updateOtherData = UpdateRangePercent;
            //Настройка диапазона
            Settings[MemoryMapDevice.IrisNinjaIdUst.RESISTOR_DIV_VOLT_DC_10V].updateOtherData = UpdateNominal;
            // Any change to the signal type, the divider choices, the displayed range limits or
            // the units recomputes the nominals and units in `UpdateNominal`, together with the
            // two lines around it.
            Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_SIGNAL].updateOtherData = UpdateNominal;
            Settings[MemoryMapDevice.IrisNinjaIdUst.RANGE_MIN_DISPLAY_I2].updateOtherData = UpdateNominal;
            Settings[MemoryMapDevice.IrisNinjaIdUst.RESISTOR_DIV_VOLT_DC_1V].updateOtherData = UpdateNominal;
            Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_PS3].updateOtherData = UpdateNominal;
            Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_TOK_I1].updateOtherData = UpdateNominal;
            Settings[MemoryMapDevice.IrisNinjaIdUst.RANGE_MIN_DISPLAY_I1].updateOtherData = UpdateNominal;
            Settings[MemoryMapDevice.IrisNinjaIdUst.RANGE_MIN_DISPLAY_I1_OFFSET].updateOtherData = UpdateNominal;
            Settings[MemoryMapDevice.IrisNinjaIdUst.RANGE_MIN_DISPLAY_U1].updateOtherData = UpdateNominal;
            Settings[MemoryMapDevice.IrisNinjaIdUst.RANGE_MIN_DISPLAY_U2].updateOtherData = UpdateNominal;
            Settings[MemoryMapDevice.IrisNinjaIdUst.DIM_INDICATION_U1_SYSTEM].updateOtherData = UpdateNominal;
            Settings[MemoryMapDevice.IrisNinjaIdUst.UST_DIM_I1_PRIM].updateOtherData = UpdateNominal;
            // обновление измеренной величины
            Settings[MemoryMapDevice.IrisNinjaIdUst.FIXED_INDICATION_POWER].updateOtherData = UpdateColorIndication;
            //Сброс ПН периоды
            Settings[MemoryMapDevice.IrisNinjaIdUst.TIME_MEMORY_PULSE_MINUS_TOK].updateOtherData = resetModeKThread;
            // The pulse-time pair is cross-wired. A change to the minus-current time runs
            // `resetModek`, which zeroes the plus-current time. A change to the plus-current time
            // runs `resetModeM`, which zeroes the minus-current time.
            Settings[MemoryMapDevice.IrisNinjaIdUst.TIME_MEMORY_PULSE_PLUS_TOK].updateOtherData = resetModeMThread;

            //Обновить текущее значение для отображения
            Settings[MemoryMapDevice.IrisNinjaIdUst.ID_RATIO_KV3].updateOtherData = UpdateUstDisp;

            //предельный тольтип
            Settings[IrisNinjaIdUst.RANGE_MIN_DISPLAY_I1_OFFSET].PredToolTip = "Нижнее значение измеряемого диапазона\n";

        }

        /// <summary>
        /// Each call starts a new foreground thread, so the Modbus write does not run on the
        /// caller's thread. Nothing joins or tracks the thread.
        /// </summary>
        private void resetModeMThread()
        {
            Thread threadZ = new Thread(new ThreadStart(resetModeM));
            threadZ.Start();
        }
        private void resetModeKThread()
        {
            Thread threadZ = new Thread(new ThreadStart(resetModek));
            threadZ.Start();
        }
        /// <summary>
        /// Writing `ValueModbus` rather than `Value` sends the zero through the setting's Modbus
        /// path instead of only changing the local copy.
        /// </summary>
        private void resetModeM()
        {
            Settings[IrisNinjaIdUst.TIME_MEMORY_PULSE_MINUS_TOK].ValueModbus = 0;
        }

        private void resetModek()
        {
            Settings[IrisNinjaIdUst.TIME_MEMORY_PULSE_PLUS_TOK].ValueModbus = 0;
        }

        /// <summary>
        /// Обновить значение минимального отображаемого тока во входном сигнале
        /// </summary>
        private void UpdateUstDisp()
        {
            // Reads the cached memory-map object for `CODE_INPUT_FOR_INDICATION_PS3_0` and copies
            // it into the local setting. The trigger is a change of `ID_RATIO_KV3`, not of this
            // setting.
            var obj = Global.modbusClient.GetMemMap().GetUstObj((int)MemoryMapDevice.IrisNinjaIdUst.CODE_INPUT_FOR_INDICATION_PS3_0);
            // The object must be a boxed `uint`, or the unboxing cast throws
            // `InvalidCastException`. Values above `int.MaxValue` wrap to negative in the default
            // unchecked context.
            Settings[MemoryMapDevice.IrisNinjaIdUst.CODE_INPUT_FOR_INDICATION_PS3_0].Value = (int)(uint)obj;
        }
        /// <summary>
        /// Обновить только uу1 и текущие значения
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        protected override bool UpdateData(CancellationToken cancellationToken)
        {
            // If the base refresh fails, nothing is notified. On success only the four scaled
            // resistor strings are re-read by bindings, because their inputs can change without a
            // settings reload.
            if (!base.UpdateData(cancellationToken)) return false;
            NotifyPropertyChanged("ResU1");
            NotifyPropertyChanged("ResU2");
            NotifyPropertyChanged("ResI1");
            NotifyPropertyChanged("ResI2");
            return true;
        }
        /// <summary>
        /// Все настройки
        /// </summary>
        /// <returns></returns>
        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {

            //SETTINGS_2
            var s_pSettings = MemoryMapDevice.IrisNinjaUst.s_pSETTINGS_2;
            // The groups are read in a fixed order. The first group that returns null stops the
            // method with false and leaves the groups already copied applied, so `Settings` can be
            // partly refreshed.
            var Datas = Global.modbusClient.GetMemMap().GetUstsCons(s_pSettings);
            if (Datas == null) return false;
            for (int i = 0; i < s_pSettings.Length; i++)
            {
                // A group may contain ids that this page does not show. Those are skipped, and
                // `Datas[i]` stays aligned with `s_pSettings[i]` by index.
                if (Settings.ContainsKey((s_pSettings[i])))
                    Settings[s_pSettings[i]].Value = Datas[i];
            }

            // The remaining groups repeat the same read, check and copy pattern, reusing
            // `s_pSettingsOst` and `DatasOst`.
            var s_pSettingsOst = MemoryMapDevice.IrisNinjaUst.s_pSETTINGS_1_1;
            var DatasOst = Global.modbusClient.GetMemMap().GetUstsCons(s_pSettingsOst);
            if (DatasOst == null) return false;
            for (int i = 0; i < s_pSettingsOst.Length; i++)
            {
                if (Settings.ContainsKey((s_pSettingsOst[i])))
                    Settings[s_pSettingsOst[i]].Value = DatasOst[i];
            }


            s_pSettingsOst = MemoryMapDevice.IrisNinjaUst.s_pSETTINGS_2_1;
            DatasOst = Global.modbusClient.GetMemMap().GetUstsCons(s_pSettingsOst);
            if (DatasOst == null) return false;
            for (int i = 0; i < s_pSettingsOst.Length; i++)
            {
                if (Settings.ContainsKey((s_pSettingsOst[i])))
                    Settings[s_pSettingsOst[i]].Value = DatasOst[i];
            }

            s_pSettingsOst = MemoryMapDevice.IrisNinjaUst.s_pSETTINGS_3;
            DatasOst = Global.modbusClient.GetMemMap().GetUstsCons(s_pSettingsOst);
            if (DatasOst == null) return false;
            for (int i = 0; i < s_pSettingsOst.Length; i++)
            {
                if (Settings.ContainsKey((s_pSettingsOst[i])))
                    Settings[s_pSettingsOst[i]].Value = DatasOst[i];
            }

            s_pSettingsOst = MemoryMapDevice.IrisNinjaUst.s_pSETTINGS_3_1;
            DatasOst = Global.modbusClient.GetMemMap().GetUstsCons(s_pSettingsOst);
            if (DatasOst == null) return false;
            for (int i = 0; i < s_pSettingsOst.Length; i++)
            {
                if (Settings.ContainsKey((s_pSettingsOst[i])))
                    Settings[s_pSettingsOst[i]].Value = DatasOst[i];
            }

            s_pSettingsOst = MemoryMapDevice.IrisNinjaUst.s_pSETTINGS_7;
            DatasOst = Global.modbusClient.GetMemMap().GetUstsCons(s_pSettingsOst);
            if (DatasOst == null) return false;
            for (int i = 0; i < s_pSettingsOst.Length; i++)
            {
                if (Settings.ContainsKey((s_pSettingsOst[i])))
                    Settings[s_pSettingsOst[i]].Value = DatasOst[i];
            }

            s_pSettingsOst = MemoryMapDevice.IrisNinjaUst.s_pSETTINGS_8;
            DatasOst = Global.modbusClient.GetMemMap().GetUstsCons(s_pSettingsOst);
            if (DatasOst == null) return false;
            for (int i = 0; i < s_pSettingsOst.Length; i++)
            {
                if (Settings.ContainsKey((s_pSettingsOst[i])))
                    Settings[s_pSettingsOst[i]].Value = DatasOst[i];
            }

            //метки тип
            NotifyPropertyChanged("IsDc");
            //Включение ди2
            UpdateUstI1();
            // Runs once after all groups are loaded, so the derived range state is computed from a
            // complete set rather than once per intermediate callback.
            UpdateColor();
            UpdateNominal();
            UpdateRangePercent();
            return true;
        }



        /// <summary>
        /// Raises change notifications for every property that depends on `TYPE_INPUT_SIGNAL`, so
        /// the bindings re-run their getters. It changes no state.
        /// </summary>
        private void UpdateUstI1()
        {
            NotifyPropertyChanged("IsCombine");
            NotifyPropertyChanged("IsU1");
            NotifyPropertyChanged("IsU2");
            NotifyPropertyChanged("IsI1");
            NotifyPropertyChanged("IsI2");
            NotifyPropertyChangedNew("IsVisibleTok");
            NotifyPropertyChangedNew("IsVisibleU");
            NotifyPropertyChangedNew("IsCanSwithTokU");
            NotifyPropertyChangedNew("IsVisibleTokSelected");
            NotifyPropertyChanged("IsVisibleMili");
        }

        /// <summary>
        /// Обновить значение индикации
        /// </summary>
        private void UpdateColorIndication()
        {
            // Finds the enclosing `IrisNinjaView` from this page's `userControl` and asks its
            // model view to recolour. If the control is not inside such a view, the
            // null-conditional makes this a no-op.
            ExVisualTreeHelper.FindVisualParent<IrisNinjaView>(userControl)?.modelView.UpdateSettingColor();
        }




        /// <summary>
        /// Chooses which nominals `UpdateNominal` uses. True takes the input ranges from the choice
        /// lists, and false takes the displayed range limits. Setting it recomputes immediately.
        /// </summary>
        public bool IsRangeColorSecondary
        {
            get
            {
                return IsRangeColorSecondary_;
            }
            set
            {
                IsRangeColorSecondary_ = value;
                NotifyPropertyChangedNew("IsRangeColorSecondary");
                UpdateNominal();
            }
        }
        private bool IsRangeColorSecondary_ = false;
        /// <summary>
        /// Backed by `IsVisibleTok_`. It only matters in combined mode, where it picks between the
        /// current and voltage displays, so its setter notifies all three dependents.
        /// </summary>
        public bool IsVisibleTokSelected
        {
            get
            {
                return IsVisibleTok_;
            }
            set
            {
                IsVisibleTok_ = value;
                NotifyPropertyChangedNew("IsVisibleTok");
                NotifyPropertyChangedNew("IsVisibleU");
                NotifyPropertyChangedNew("IsCanSwithTokU");
                NotifyPropertyChangedNew("IsVisibleTokSelected");
            }
        }

        private bool IsVisibleTok_ = true;

        /// <summary>
        /// Видимость. В таком случае лабелы разные(в лабэле перегрузки тоже)
        /// </summary>
        public bool IsVisibleTok
        {
            // True for signal types 2 and 3. For combined types 4 and 5, it follows the
            // current/voltage toggle.
            get { return (Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_SIGNAL].Value == 2) || (Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_SIGNAL].Value == 3) || (IsCombine && IsVisibleTokSelected); }
            set
            {
                NotifyPropertyChangedNew("IsVisibleTok");
            }
        }

        /// <summary>
        /// Видимость. В таком случае лабелы разные(в лабэле перегрузки тоже)
        /// </summary>
        public bool IsVisibleU
        {
            get
            {
                // Mirror of `IsVisibleTok`: true for types 0 and 1, and for combined types when
                // the toggle is on the voltage side. For any type from 0 to 5, exactly one of the
                // two is true.
                return (Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_SIGNAL].Value == 1)
                    || (Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_SIGNAL].Value == 0)
                    || (IsCombine && !IsVisibleTokSelected);
            }
            set
            {
                NotifyPropertyChangedNew("IsVisibleU");
            }
        }

        /// <summary>
        /// Видимость. В таком случае лабелы разные(в лабэле перегрузки тоже)
        /// </summary>
        public bool IsVisibleMili
        {
            get
            {
                // Checked case by case for types 0 to 5, this is true only for 0 and 2. Types 1
                // and 3 are excluded directly, and 4 and 5 through `IsCombine`.
                return (Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_SIGNAL].Value != 1)
                    && (Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_SIGNAL].Value != 3) && (!IsCombine);
            }
            set
            {
                NotifyPropertyChangedNew("IsVisibleMili");
            }
        }

        /// <summary>
        /// Видимость. В таком случае лабелы разные(в лабэле перегрузки тоже)
        /// </summary>
        public bool IsCanSwithTokU
        {
            get
            {
                // The current/voltage toggle is offered only in combined mode.
                return IsCombine;
            }
            set
            {
                NotifyPropertyChangedNew("IsCanSwithTokU");
            }
        }

        /// <summary>
        /// Полярность входного сигнала
        /// </summary>
        public bool IsDc
        {
            get
            {
                // `ID_RATIO_KV3` equal to 2 means DC. Any other value reads as not DC, although
                // the setter itself only writes 2 or 0.
                return Settings[MemoryMapDevice.IrisNinjaIdUst.ID_RATIO_KV3].Value == 2;
            }
            set
            {
                // Writes only on a real change, so setting the current value just re-notifies.
                if (IsDc != value)
                {
                    if (value)
                    {
                        Settings[MemoryMapDevice.IrisNinjaIdUst.ID_RATIO_KV3].ActualValue = 2;// DC
                    }
                    else
                    {
                        // Before leaving DC, the M5 page is asked whether existing setpoints need
                        // editing. If they do and the user agrees, the main tab control switches
                        // to index 5. The write to 0 happens whatever the answer.
                        var mainView = ExVisualTreeHelper.FindVisualParent<IrisNinjaView>(userControl);
                        if (mainView.M5.modelView.CheckNeedEditUstPo() && MessageWindow.ShowDialogMessageYesNo("Режим работы с переменным сигналом не подразумевает работу с отрицательными уставками пусковых органов. Изменить уставки?", "Предупреждение"))
                        {
                            mainView.TC_main.SelectedIndex = 5;
                        }
                        // Any exception from the write is swallowed, so `IsDc` may still read true
                        // afterwards. The notification below makes the binding show the real
                        // value.
                        try
                        {
                            Settings[MemoryMapDevice.IrisNinjaIdUst.ID_RATIO_KV3].ActualValue = 0; // Bi
                        }
                        catch
                        {

                        }
                    }
                }
                NotifyPropertyChangedNew("IsDc");
            }
        }

        /// <summary>
        /// Комбинированный
        /// </summary>
        public bool IsCombine
        {
            get
            {
                // Types 4 and 5 are both combined, but the setter only ever writes 4.
                return (Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_SIGNAL].Value == 4) || (Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_SIGNAL].Value == 5);
            }
            set
            {
                if (value)
                {
                    // Switching to combined mode also clears DC, but only when the memory map's
                    // access level is present and above 0.
                    Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_SIGNAL].ActualValue = 4;// U2:I2
                    var tt = Global.modbusClient.GetMemMap().GetAccess();
                    if (tt != null && ((int?)tt ?? 0) > 0)
                    {
                        IsDc = false;
                    }
                }
                else
                {
                    // Leaving combined mode falls back to type 0, whatever single type was
                    // selected before.
                    Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_SIGNAL].ActualValue = 0; //U1
                }
                NotifyPropertyChangedNew("IsCombine");
                UpdateUstI1();
            }
        }
        /// <summary>
        /// U1
        /// </summary>
        public bool IsU1
        {
            get
            {
                // Each single-type setter writes only when given true. A false from an unchecked
                // radio button changes nothing and just re-notifies.
                return Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_SIGNAL].Value == 0;
            }
            set
            {
                if (value)
                {
                    Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_SIGNAL].ActualValue = 0;// U1
                }
                NotifyPropertyChangedNew("IsU1");
                UpdateUstI1();
            }
        }
        /// <summary>
        /// U2
        /// </summary>
        public bool IsU2
        {
            get
            {
                return Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_SIGNAL].Value == 1 || IsCombine;
            }
            set
            {
                // `IsU2` reads true in combined mode, so the write is skipped there. Otherwise a
                // bound control would drop the device out of combined mode.
                if (value && !IsCombine)
                {
                    Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_SIGNAL].ActualValue = 1;// U2
                }
                NotifyPropertyChangedNew("IsU2");
                UpdateUstI1();
            }
        }
        /// <summary>
        /// I1
        /// </summary>
        public bool IsI1
        {
            get
            {
                return Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_SIGNAL].Value == 2;
            }
            set
            {
                if (value)
                {
                    Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_SIGNAL].ActualValue = 2;// I1
                }
                NotifyPropertyChangedNew("IsI1");
                UpdateUstI1();
            }
        }
        /// <summary>
        /// I2
        /// </summary>
        public bool IsI2
        {
            get
            {
                return Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_SIGNAL].Value == 3 || IsCombine;
            }
            set
            {
                if (value && !IsCombine)
                {
                    Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_SIGNAL].ActualValue = 3;// I2
                    // Selecting I2 also forces the AC path through `IsDc`, including its setpoint
                    // prompt.
                    IsDc = false;
                }
                NotifyPropertyChangedNew("IsI2");
                UpdateUstI1();
            }
        }

        public string ResU1
        {
            get
            {
                // Resistor value shown as the displayed range over the chosen divider. For
                // example, divider index 2 gives 100, and `RANGE_MIN_DISPLAY_U1` of 50 gives 50 /
                // 100 * 1000 = "500.00".
                int val = int.Parse(listValU1[Settings[MemoryMapDevice.IrisNinjaIdUst.RESISTOR_DIV_VOLT_DC_10V].Value]);
                return ((((double)Settings[IrisNinjaIdUst.RANGE_MIN_DISPLAY_U1].ActualValue) / val) * 1000).ToString("0.00");
            }
            set
            {
                NotifyPropertyChangedNew("ResU1");
            }
        }
        public string ResU2
        {
            get
            {
                // Same scheme without the ×1000. For example, index 1 gives 10, and a range of 25
                // gives "2.50".
                double val = double.Parse(listValU2[Settings[MemoryMapDevice.IrisNinjaIdUst.RESISTOR_DIV_VOLT_DC_1V].Value]);
                return (((double)Settings[IrisNinjaIdUst.RANGE_MIN_DISPLAY_U2].ActualValue) / val).ToString("0.00");
            }
            set
            {
                NotifyPropertyChangedNew("ResU2");
                UpdateUstI1();
            }
        }
        public string ResI1
        {
            get
            {
                double val = 0;
                // Index 1 is the "4..20" entry, which `double.Parse` cannot read, so it uses 16,
                // the width of 4 to 20. For example, a range of 8 gives 8 / 16 * 1000 = "500.00".
                if (Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_TOK_I1].Value == 1)
                {
                    val = 16;
                }
                else
                {
                    val = double.Parse(listValI1[Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_TOK_I1].Value]);
                }
                return (((double)Settings[IrisNinjaIdUst.RANGE_MIN_DISPLAY_I1].ActualValue) / val * 1000).ToString("0.00");
            }
            set
            {
                NotifyPropertyChangedNew("ResI1");
                UpdateUstI1();
            }
        }
        public string ResI2
        {
            get
            {
                // `TYPE_INPUT_PS3` indexes `listValI2`, so it must be 0 or 1. For example, index 1
                // gives 5, and a range of 10 gives "2.00".
                double val = double.Parse(listValI2[Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_PS3].Value]);
                return (((double)Settings[IrisNinjaIdUst.RANGE_MIN_DISPLAY_I2].ActualValue) / val).ToString("0.00");
            }
            set
            {
                NotifyPropertyChangedNew("ResI2");
                UpdateUstI1();
            }
        }



        public string CurPrefixI1
        {
            get
            {
                // The setter ignores its value. Assigning it, as `UpdateNominal` does, only makes
                // bindings re-read the prefix for the current `UST_DIM_I1_PRIM`.
                return listValDimI1Pref[Settings[IrisNinjaIdUst.UST_DIM_I1_PRIM].Value];
            }
            set
            {
                NotifyPropertyChangedNew("CurPrefixI1");
            }
        }

        /// <summary>
        /// Fixed pairing of eight settings to the eight descriptors, in the same order as
        /// `ListEnumSettings`. Changing the order here changes which band gets which colour.
        /// </summary>
        private void UpdateColor()
        {
            Range1I.IdxColorRange = Settings[IrisNinjaIdUst.ADC_CODE7_U3].Value;
            Range2I.IdxColorRange = Settings[IrisNinjaIdUst.ADC_CODE7_U4].Value;
            Range3I.IdxColorRange = Settings[IrisNinjaIdUst.ADC_CODE7_I1].Value;
            Range1U.IdxColorRange = Settings[IrisNinjaIdUst.ADC_CODE7_I2].Value;
            Range2U.IdxColorRange = Settings[IrisNinjaIdUst.ADC_CODE7_I1_OFFSET].Value;
            Range3U.IdxColorRange = Settings[IrisNinjaIdUst.PERC_RANGE_I1_1].Value;
            Range4U.IdxColorRange = Settings[IrisNinjaIdUst.PERC_RANGE_I1_2].Value;
            Range5U.IdxColorRange = Settings[IrisNinjaIdUst.PERC_RANGE_I1_3].Value;
        }

        /// <summary>
        /// Only six descriptors get a percentage. `Range2I` and `Range3U` keep whatever
        /// `ValueInPercent` they already had.
        /// </summary>
        private void UpdateRangePercent()
        {
            Range1I.ValueInPercent = (float)(double)Settings[IrisNinjaIdUst.PERC_RANGE_U1_1].ActualValue;
            Range3I.ValueInPercent = (float)(double)Settings[IrisNinjaIdUst.PERC_RANGE_U1_2].ActualValue;
            Range1U.ValueInPercent = (float)(double)Settings[IrisNinjaIdUst.PERC_RANGE_U1_3].ActualValue;
            Range2U.ValueInPercent = (float)(double)Settings[IrisNinjaIdUst.PERC_RANGE_U1_4].ActualValue;
            Range4U.ValueInPercent = (float)(double)Settings[IrisNinjaIdUst.PERC_RANGE_U1_5].ActualValue;
            Range5U.ValueInPercent = (float)(double)Settings[IrisNinjaIdUst.PERC_RANGE_U2_1].ActualValue;
        }

        private string namePrimI_ = "";
        /// <summary>
        /// Unit captions for the primary display. Only the primary-mode branch of `UpdateNominal`
        /// assigns them, so in secondary mode they keep their last value.
        /// </summary>
        public string NamePrimI { get { return namePrimI_; } set { namePrimI_ = value; NotifyPropertyChangedNew(); } }
        private string namePrimU_ = "";
        public string NamePrimU { get { return namePrimU_; } set { namePrimU_ = value; NotifyPropertyChangedNew(); } }

        /// <summary>
        /// Works out one current nominal and offset and one voltage nominal, each with its unit,
        /// from the signal type and the display mode. It then pushes them to all current and all
        /// voltage descriptors. When the signal type has no voltage part, for example type 2,
        /// `nominal_u` stays 0 and `dim_u` stays empty, and likewise for current on types 0 and 1.
        /// </summary>
        private void UpdateNominal()
        {
            // 0-uу1 1-uу2 2-i1 3-i2 4-I1+U2 5-I2+U1
            int nominal_i = 0, offset_nominal_i = 0;
            float nominal_u = 0;
            string dim_i = "", dim_u = "";
            int offset_i = 0;


            // Secondary mode uses the physical input ranges from the choice lists, with fixed
            // units.
            if (IsRangeColorSecondary)
            {
                if (IsU1)
                {
                    nominal_u = float.Parse(listValU1[Settings[MemoryMapDevice.IrisNinjaIdUst.RESISTOR_DIV_VOLT_DC_10V].Value]);
                    dim_u = "мВ";
                }
                else if (IsU2 || IsCombine)
                {
                    nominal_u = float.Parse(listValU2[Settings[MemoryMapDevice.IrisNinjaIdUst.RESISTOR_DIV_VOLT_DC_1V].Value]);
                    dim_u = "В";
                }
                if (IsI1)
                {
                    // Example: `TYPE_INPUT_TOK_I1` equal to 1 selects "4..20", giving offset 4,
                    // nominal 16 and mA, so the span starts at 4. Any other index must parse as an
                    // integer.
                    if (listValI1[Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_TOK_I1].Value] == "4..20")
                    {
                        offset_i = 4;
                        nominal_i = 16;
                        dim_i = "мА";
                    }
                    else
                    {
                        nominal_i = int.Parse(listValI1[Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_TOK_I1].Value]);
                        dim_i = "мА";
                    }

                }
                else if (IsI2 || IsCombine)
                {
                    nominal_i = int.Parse(listValI2[Settings[MemoryMapDevice.IrisNinjaIdUst.TYPE_INPUT_PS3].Value]);
                    dim_i = "А";
                }
            }
            else
            {
                // Primary mode uses the user-entered displayed limits, and the units come from the
                // dimension settings, which also set the caption properties.
                if (IsU1)
                {
                    nominal_u = (float)(double)Settings[IrisNinjaIdUst.RANGE_MIN_DISPLAY_U1].ActualValue;

                    dim_u = listValDimU1[Settings[MemoryMapDevice.IrisNinjaIdUst.DIM_INDICATION_U1_SYSTEM].Value];
                    NamePrimU = listValDimU1Name[Settings[MemoryMapDevice.IrisNinjaIdUst.DIM_INDICATION_U1_SYSTEM].Value];
                }
                else if (IsU2 || IsCombine)
                {
                    nominal_u = (float)(double)Settings[IrisNinjaIdUst.RANGE_MIN_DISPLAY_U2].ActualValue;
                    dim_u = "В";
                }
                if (IsI1)
                {
                    // The double is truncated toward zero, so 12.7 becomes 12. Current nominals
                    // are whole numbers while voltage keeps a float.
                    nominal_i = (int)(double)Settings[IrisNinjaIdUst.RANGE_MIN_DISPLAY_I1].ActualValue;

                    offset_nominal_i = (int)(double)Settings[IrisNinjaIdUst.RANGE_MIN_DISPLAY_I1_OFFSET].ActualValue;
                    dim_i = listValDimI1[Settings[MemoryMapDevice.IrisNinjaIdUst.UST_DIM_I1_PRIM].Value];
                    NamePrimI = listValDimI1Name[Settings[MemoryMapDevice.IrisNinjaIdUst.UST_DIM_I1_PRIM].Value];
                    CurPrefixI1 = "";
                }
                else if (IsI2 || IsCombine)
                {
                    nominal_i = (int)(double)Settings[IrisNinjaIdUst.RANGE_MIN_DISPLAY_I2].ActualValue;
                    dim_i = "А";
                }
            }

            // `Offset` is non-zero only for the secondary 4..20 case, and `NominalOffset` only for
            // primary I1. `Range2I` never gets a `NominalOffset`, and `Range1U`'s is always reset
            // to 0.
            Range2I.Offset = Range3I.Offset = Range1I.Offset = offset_i;
            Range2I.Nominal = Range3I.Nominal = Range1I.Nominal = nominal_i;
            Range1I.NominalOffset = Range3I.NominalOffset = offset_nominal_i;
            Range2I.Dimenshion = Range3I.Dimenshion = Range1I.Dimenshion = dim_i;
            // All five voltage descriptors share one nominal and one unit.
            Range5U.Nominal = Range4U.Nominal = Range2U.Nominal = Range3U.Nominal = Range1U.Nominal = nominal_u;
            Range5U.Dimenshion = Range4U.Dimenshion = Range2U.Dimenshion = Range3U.Dimenshion = Range1U.Dimenshion = dim_u;
            Range1U.NominalOffset = 0;

            // The assignment does not store true. The setter only notifies, so the branch below
            // follows the getter, which is true only when `TYPE_INPUT_TOK_I1` is 0 or 1, and the
            // tooltip on `RANGE_MIN_DISPLAY_I1` follows that.
            IsViewMinI1 = true;
            if (IsViewMinI1)
            {
                Settings[MemoryMapDevice.IrisNinjaIdUst.RANGE_MIN_DISPLAY_I1].PredToolTip = "Верхнее значение измеряемого диапазона\n";
            }
            else
            {
                Settings[MemoryMapDevice.IrisNinjaIdUst.RANGE_MIN_DISPLAY_I1].PredToolTip = "";
            }
        }

        /// <summary>
        /// Получить уставки пк из файла
        /// </summary>
        /// <returns></returns>
        public int[] GetUstAtFileConfigPk(string initialDirectory = null)
        {
            // Returns null on cancel or when the chosen file does not exist. Otherwise it returns
            // the integer `Value` attribute of every `Setting` element in document order, which is
            // the order `SaveSettingsToPK` writes them.
            string fileName = "Settings";
            //Объект для сериализации/десериализации массива значений уставок
            var resourceSerializer = new XmlSerializer(typeof(uint[]));
            //Диалог выбора файла
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();

            // Defaults to the C: root when no directory is given. `RestoreDirectory` puts the
            // process's current directory back after the dialog closes.
            openFileDialog1.InitialDirectory = (initialDirectory == null) ? "c:\\" : initialDirectory;
            openFileDialog1.Filter = "All files (*.*)|*.*|Iris Settings (*.iris_ninja)|*.iris_ninja";
            // `FilterIndex` is 1-based, so 2 preselects the `.iris_ninja` filter.
            openFileDialog1.FilterIndex = 2;
            openFileDialog1.RestoreDirectory = true;
            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                fileName = openFileDialog1.FileName;
            }
            else return null;
            //Итоговая коллекция значений
            XmlDocument resourceDocument = new XmlDocument();
            // With no resolver, loading does not fetch DTDs or external entities that the file
            // references.
            resourceDocument.XmlResolver = null;

            //Проверка много факторная, в несколько этапов
            if (System.IO.File.Exists(fileName))
            {

                // Parse errors from `Load` are not caught here and reach the caller.
                // `LoadSettings` shows them to the user.
                resourceDocument.Load(fileName);

                XmlNodeList xnList = resourceDocument.GetElementsByTagName("SettingsIris");
                XmlNodeList xnUst = resourceDocument.GetElementsByTagName("Setting");
                // The array length is the number of `Setting` elements found anywhere in the
                // document. A file with none yields an empty array, not null.
                int[] datas = new int[xnUst.Count];
                for (int i = 0; i < xnUst.Count; i++)
                {
                    XmlNode xml = xnUst.Item(i);
                    // A missing `Value` attribute throws `NullReferenceException`, and non-integer
                    // text throws `FormatException`.
                    datas[i] = int.Parse(xml.Attributes.GetNamedItem("Value").Value);
                }
                return datas;
            }
            return null;
        }
        /// <summary>
        /// Отправка настроек
        /// </summary>
        public void LoadSettings(string initialDirectory = null)
        {
            // Pauses polling while the file is read and written, so the cycle does not read the
            // memory map halfway through. Each exit path below clears the pause.
            IsPause = true;
            int[] Configs;
            try
            {
                Configs = GetUstAtFileConfigPk(initialDirectory);
            }
            catch (Exception ex)
            {
                IsPause = false;
                MessageWindow.ShowDialogMessage(ex.Message, "Ошибка");
                return;
            }
            // Null covers both a cancelled dialog and a missing file, and both return silently.
            if (Configs == null)
            {
                IsPause = false;
                return;
            }

            // The whole array goes to the memory map in file order. No check compares its length
            // with the device's settings count.
            Global.modbusClient.GetMemMap().SetSettings(Configs);

            IsPause = false;
            // Sets the base-class flag `IsNeedUpdateSettings` so that `Settings` is re-read from
            // the device after the write.
            IsNeedUpdateSettings = true;
        }

        /// <summary>
        /// Сохранить настройки на пк
        /// </summary>
        public bool SaveSettingsToPK(string initialDirectory = null)
        {
            // Reads the current register values before showing the dialog. A null read returns
            // false without prompting, while a cancelled dialog returns true.
            var configs = Global.modbusClient.GetMemMap().GetSettings();
            SettingsNew[] settingNews = MemoryMapDevice.IrisNinjaUst.GetSettings();
            string fileName = "Settings";
            if (configs == null) return false;
            System.Windows.Forms.SaveFileDialog openFileDialog1 = new System.Windows.Forms.SaveFileDialog();

            openFileDialog1.InitialDirectory = (initialDirectory == null) ? "c:\\" : initialDirectory;
            openFileDialog1.Filter = "All files (*.*)|*.*|Iris Settings (*.iris_ninja)|*.iris_ninja";
            openFileDialog1.FilterIndex = 2;
            openFileDialog1.RestoreDirectory = true;
            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                fileName = openFileDialog1.FileName;
            }
            else return true;
            XmlDocument resourceDocument = new XmlDocument();
            XmlElement SettingsIris = resourceDocument.CreateElement("SettingsIris");
            resourceDocument.AppendChild(SettingsIris);
            // `FileMode.Create` truncates an existing file. The stream is disposed even if
            // building or saving the XML throws.
            using (System.IO.FileStream resourceStream = new System.IO.FileStream(fileName, System.IO.FileMode.Create))
            {
                for (int j = 0; j < settingNews.Length; j++)
                {
                    XmlElement Setting = resourceDocument.CreateElement("Setting");
                    //Если такой элемент содержится в модели то пишем его
                    if (settingNews[j] != null)
                    {
                        // `configs[j]` is paired with `settingNews[j]` by index, so `configs` must
                        // be at least as long as the metadata array. Metadata attributes are
                        // informational, and loading reads only `Value`.
                        Setting.SetAttribute("Addr", settingNews[j].AddrMb.ToString());
                        // Four-digit hex address. For example, `AddrMb` 300 becomes "0x012C".
                        Setting.SetAttribute("AddrHex", "0x" + settingNews[j].AddrMb.ToString("X4"));
                        Setting.SetAttribute("Divider", settingNews[j].Divider.ToString());
                        Setting.SetAttribute("Min", settingNews[j].Min.ToString());
                        Setting.SetAttribute("Max", settingNews[j].Max.ToString());
                        Setting.SetAttribute("Step", settingNews[j].Step.ToString());

                    }
                    else
                    {
                        // Slots with no metadata still get an element, with zeroed attributes and
                        // no `AddrHex`. This keeps the element index equal to the register index
                        // for loading.
                        Setting.SetAttribute("Addr", "0");
                        Setting.SetAttribute("Divider", "0");
                        Setting.SetAttribute("Min", "0");
                        Setting.SetAttribute("Max", "0");
                        Setting.SetAttribute("Step", "0");
                    }
                    // The value is written for every slot, including those without metadata.
                    Setting.SetAttribute("Value", configs[j].ToString());
                    SettingsIris.AppendChild(Setting);
                }
                resourceDocument.Save(resourceStream);
            }
            return true;
        }
    }
}
