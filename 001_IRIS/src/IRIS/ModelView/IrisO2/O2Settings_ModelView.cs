/*
 * Keeps a local copy of the device's settings for one device view, keyed by setting id, and turns
 * them into values for the UI. The constructor builds a Setting_Model for each id in
 * ListEnumSettings and hooks each model's updateOtherData callback to a recompute method.
 * UpdateSettings copies several setting groups read from the Modbus memory map into those models.
 * It then refreshes the derived state: input-mode flags, nominal values, range colours and
 * percentages. LoadSettings and SaveSettingsToPK move the whole settings block between the memory
 * map and an XML file the user picks.
 */
using System;
using System.Collections.Generic;
using Modbus.MemoryMap;
using Modbus.ModbusClientNS;
using System.Collections.ObjectModel;
using System.Windows.Data;
using IRIS.Model;
using IRIS.Controls;
using IRIS.Utilites;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Threading;
using IrisO2IdUst = Modbus.MemoryMap.MemoryMapDevice.IrisO2IdUst;

namespace IRIS.ModelView.IrisO2
{
    /// <summary>
    /// Nearly every property reads Settings with the indexer and no key check. So any id used here
    /// must be in ListEnumSettings, or the access throws KeyNotFoundException.
    /// </summary>
    public class O2Settings_ModelView : BaseModelView
    {
        #region Static Lists
        //List_UstValPredel_I1
        public ObservableCollection<String> listValU1 { get; set; } = new ObservableCollection<string>() { "60", "75", "100", "150", "300", "500" };
        //List_UstValPredel_Un
        public ObservableCollection<String> listValU2 { get; set; } = new ObservableCollection<string>() { "5", "10", "20", "50", "100", "200", "250", "500" };
        //List Пределы первичного тока
        public ObservableCollection<String> listValI1 { get; set; } = new ObservableCollection<string>() { "20", "4..20", "100", "200", "500" };
        //List Пределы вторичного тока
        public ObservableCollection<String> listValI2 { get; set; } = new ObservableCollection<string>() { "1", "5" };

        /// <summary>
        /// Unit labels indexed by the Value of BOARD_DIMENSION_U1 (this list) and DISP_DIMENSION_I1
        /// (the next one), in UpdateNominal.
        /// </summary>
        public static ObservableCollection<string> listValDimU1 { get; set; } = new ObservableCollection<string>() { "В", "А" };
        public static ObservableCollection<string> listValDimI1 { get; set; } = new ObservableCollection<string>() { "А", "В", "–" };

        /// <summary>
        /// Display names picked by the same dimension Value as the unit lists above; UpdateNominal
        /// writes them into NamePrimU and NamePrimI.
        /// </summary>
        public static ObservableCollection<string> listValDimU1Name { get; set; } = new ObservableCollection<string>() { "Uперв", "Iперв" };
        public static ObservableCollection<string> listValDimI1Name { get; set; } = new ObservableCollection<string>() { "Iперв", "Uперв", "Безразм" };

        /// <summary>
        /// Prefix returned by CurPrefixI1 for DISP_DIMENSION_I1 values 0, 1 and 2; the last entry
        /// gives no prefix.
        /// </summary>
        public static ObservableCollection<string> listValDimI1Pref { get; set; } = new ObservableCollection<string>() { "I", "U", "" };

        #endregion

        /// <summary>
        /// Backing dictionary. The constructor fills it once, and UpdateSettings only overwrites
        /// values of keys already present, never adding new ones.
        /// </summary>
        public Dictionary<IrisO2IdUst, Setting_Model> Settings_ { get; private set; } = new Dictionary<IrisO2IdUst, Setting_Model>();
        /// <summary>
        /// Assigning a new dictionary notifies the UI. Collection synchronization was enabled only
        /// on the instance that existed when the constructor ran.
        /// </summary>
        public Dictionary<IrisO2IdUst, Setting_Model> Settings { get => Settings_; set { Settings_ = value; NotifyPropertyChangedNew("Settings"); } }

        /// <summary>
        /// True when the first current channel's range index is 0 or 1 ("20" or "4..20"). The
        /// setter ignores its value and only raises a change notification.
        /// </summary>
        public bool IsViewMinI1 { get => (Settings[IrisO2IdUst.BOARD_SOGL_KANALOV_I1].Value == 0 || Settings[IrisO2IdUst.BOARD_SOGL_KANALOV_I1].Value == 1);  set => NotifyPropertyChangedNew("IsViewMinI1"); }

        bool IsHaveSign_ = true;
        public bool IsHaveSign { get => IsHaveSign_; set { IsHaveSign_ = value; NotifyPropertyChangedNew("IsHaveSign"); } }

        /// <summary>
        /// Lock object handed to WPF so bindings may read Settings from threads other than the UI
        /// thread.
        /// </summary>
        readonly Object _collectionOfObjectsSync = new Object();
        bool IsRangeColorSecondary_;
        /// <summary>
        /// Backing field for IsVisibleTokSelected. In combined mode it chooses whether the current
        /// or the voltage controls are shown.
        /// </summary>
        bool IsVisibleTok_ = true;

        /// <summary>
        /// Current-side ranges. UpdateColor, UpdateRangePercent and UpdateNominal each fill only
        /// some fields of these objects.
        /// </summary>
        public SettingsRangeCharact Range1I { get; set; } = new SettingsRangeCharact();
        public SettingsRangeCharact Range2I { get; set; } = new SettingsRangeCharact();
        public SettingsRangeCharact Range3I { get; set; } = new SettingsRangeCharact();

        /// <summary>
        /// Voltage-side ranges. Range1U through Range3U also receive colour indices from the
        /// current-range warning and alarm settings in UpdateColor.
        /// </summary>
        public SettingsRangeCharact Range1U { get; set; } = new SettingsRangeCharact();
        public SettingsRangeCharact Range2U { get; set; } = new SettingsRangeCharact();
        public SettingsRangeCharact Range3U { get; set; } = new SettingsRangeCharact();
        public SettingsRangeCharact Range4U { get; set; } = new SettingsRangeCharact();
        public SettingsRangeCharact Range5U { get; set; } = new SettingsRangeCharact();

        /// <summary>
        /// Ids that get a Setting_Model in the constructor; this array decides which keys exist in
        /// Settings. Adding an id here is needed before any indexer access or callback wiring for
        /// it.
        /// </summary>
        public static IrisO2IdUst[] ListEnumSettings = new IrisO2IdUst[]
        {
            IrisO2IdUst.BOARD_SOGL_KANALOV_U1, IrisO2IdUst.BOARD_SOGL_KANALOV_U2,
            IrisO2IdUst.BOARD_SOGL_KANALOV_I1, IrisO2IdUst.BOARD_SOGL_KANALOV_I2,
            IrisO2IdUst.BOARD_SOGL_ANALOG_OUTPUT_I,
            IrisO2IdUst.BOARD_KOL_INPUTI_TOK_U,
            IrisO2IdUst.BOARD_INVERT_FAZI_AI1,
            IrisO2IdUst.BOARD_DISP_MODE,
            IrisO2IdUst.BOARD_RESET_MODE_K,
            IrisO2IdUst.BOARD_RESET_MODE_M,
            IrisO2IdUst.BOARD_MODE_OFF_FAULT_CONTROL,
            IrisO2IdUst.BOARD_SOGL_SAMP_FREQUENCY,
            IrisO2IdUst.DISP__COSPHI,
            IrisO2IdUst.DISP_UST_DISP,
            IrisO2IdUst.DISP_RES_1,
            IrisO2IdUst.DISP_RES_2,
            IrisO2IdUst.DISP_RES_3,
            IrisO2IdUst.DISP_MIN_RANGE_U_WARN,
            IrisO2IdUst.DISP_MAX_RANGE_U_WARN,
            IrisO2IdUst.DISP_MIN_RANGE_U_ALARM,
            IrisO2IdUst.DISP_RES_4,
            IrisO2IdUst.DISP_MAX_RANGE_U_ALARM,
            IrisO2IdUst.DISP_MODE,
            IrisO2IdUst.DISP_MIN_RANGE_I_NOT_ALARM,
            IrisO2IdUst.DISP_MAX_RANGE_I_NOT_ALARM,
            IrisO2IdUst.DISP_MIN_RANGE_I_WARN,
            IrisO2IdUst.DISP_DIMENSION_I1_B,
            IrisO2IdUst.DISP_MAX_RANGE_I_WARN,
            IrisO2IdUst.DISP_MIN_RANGE_I_ALARM,
            IrisO2IdUst.DISP_MAX_RANGE_I_ALARM,
            IrisO2IdUst.DISP_MIN_RANGE_U_NOT_ALARM,
            IrisO2IdUst.DISP_MAX_RANGE_U_NOT_ALARM,
            IrisO2IdUst.DISP_MIN_I1,
            IrisO2IdUst.DISP_NOMINAL_I1_B,
            IrisO2IdUst.DISP_MIN_I1_USTVAL,
            IrisO2IdUst.DISP__UOUT,
            IrisO2IdUst.DISP_MIN_RANGE_U_I1,
            IrisO2IdUst.DISP_NOMINAL_I1_USTVAL_B,
            //NOMINAL
            IrisO2IdUst.DISP_NOMINAL_U1,
            IrisO2IdUst.DISP_NOMINAL_U_OUT,
            IrisO2IdUst.DISP_NOMINAL_I1,
            IrisO2IdUst.DISP_NOMINAL_I1_USTVAL,
            IrisO2IdUst.DISP_NOMINAL_I2,
            IrisO2IdUst.BOARD_DIMENSION_U1,
            IrisO2IdUst.DISP_DIMENSION_I1
        };

        /// <summary>
        /// Loads a settings file chosen by the user and writes every value into the memory map. On
        /// success it sets IsNeedUpdateSettings so the models are refreshed from the map.
        /// </summary>
        public void LoadSettings(string initialDirectory = null)
        {
            // IsPause stays true only while the file is read and written, and is cleared on every
            // exit path: cancel, error and success.
            IsPause = true;

            try
            {
                int[] Settings = GetUstAtFileConfigPk(initialDirectory);

                // A null result covers a cancelled dialog and a missing file; both end quietly
                // with no message.
                if (Settings == null) { IsPause = false; return; }
                // Values go into the memory map in the order they appear in the file, so file
                // position i is treated as settings slot i.
                Global.modbusClient.GetMemMap().SetSettings(Settings, true);
            }
            catch (Exception ex)
            {
                // Parse errors, such as a non-numeric or missing Value attribute, land here and
                // are shown in a dialog instead of propagating.
                IsPause = false;
                MessageWindow.ShowDialogMessage(ex.Message, "Ошибка");
                return;
            }
            IsPause = false;
            IsNeedUpdateSettings = true;
        }

        /// <summary>
        /// Reads the Value attribute of every Setting element, in document order, into an int
        /// array. The other attributes that SaveSettingsToPK writes (address, divider, limits) are
        /// not read back.
        /// </summary>
        public int[] GetUstAtFileConfigPk(string initialDirectory = null)
        {
            String path = "Settings";

            XmlSerializer serializer = new XmlSerializer(typeof(uint[]));

            System.Windows.Forms.OpenFileDialog open = new System.Windows.Forms.OpenFileDialog();
            // With no directory given, the dialog starts at the root of drive C.
            open.InitialDirectory = initialDirectory == null ? "c:\\" : initialDirectory;
            open.Filter = "All files (*.*)|*.*|Iris Settings (*.iris_ninja)|*.iris_ninja";
            // FilterIndex is 1-based, so 2 preselects the *.iris_ninja filter.
            open.FilterIndex = 2;
            open.RestoreDirectory = true;

            if (open.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                path = open.FileName;
            }
            else
            {
                return null;
            }

            XmlDocument xDoc = new XmlDocument();
            if (File.Exists(path))
            {
                xDoc.Load(path);

                XmlNodeList xwxml = xDoc.GetElementsByTagName("SettingsIris");

                XmlNodeList xnList = xDoc.GetElementsByTagName("Setting");

                // One slot per Setting element. An element without a Value attribute makes
                // GetNamedItem return null and the next line throw.
                int[] ListSettings = new int[xnList.Count];

                for (int i = 0; i < xnList.Count; i++)
                {
                    XmlNode item = xnList.Item(i);
                    ListSettings[i] = Int32.Parse(item.Attributes.GetNamedItem("Value").Value);
                }
                return ListSettings;
            }
            return null;
        }

        /// <summary>
        /// Writes the memory map's settings block to an XML file. It returns false only when the
        /// map has no settings; a cancelled dialog still returns true.
        /// </summary>
        public bool SaveSettingsToPK(string initialDirectory = null)
        {
            // Ust holds the live values, and Ust_ the metadata table. Entry i of one is paired
            // with entry i of the other in the loop below.
            int[] Ust = Global.modbusClient.GetMemMap().GetSettings();

            MemoryMapDevice.SettingsNew[] Ust_ = MemoryMapDevice.IrisO2Ust.GetSettings();

            String path = "Settings";

            if (Ust == null) { return false; }

            System.Windows.Forms.SaveFileDialog saveDialog = new System.Windows.Forms.SaveFileDialog();
            saveDialog.InitialDirectory = initialDirectory == null ? "c:\\" : initialDirectory;
            saveDialog.Filter = "All files (*.*)|*.*|Iris Settings (*.iris_ninja)|*.iris_ninja";
            saveDialog.FilterIndex = 2;
            saveDialog.RestoreDirectory = true;

            if (saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                path = saveDialog.FileName;
            }
            else
            {
                return true;
            }

            XmlDocument xDoc = new XmlDocument();
            XmlElement xelem = xDoc.CreateElement("SettingsIris");
            xDoc.AppendChild(xelem);
            // FileMode.Create truncates an existing file, so the file holds exactly one
            // SettingsIris root per save.
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                // The loop runs over the metadata length. Each Setting element carries the address
                // (decimal and 4-digit hex), divider, min, max, step and the value at the same
                // index.
                for (int i = 0; i < Ust_.Length; i++)
                {
                    XmlElement xSetting = xDoc.CreateElement("Setting");

                    // A null metadata slot still produces an element with zeroed attributes and no
                    // AddrHex, so positions in the file stay aligned with slots. LoadSettings
                    // relies on this, since it reads values by position.
                    if (Ust_[i] != null)
                    {
                        xSetting.SetAttribute("Addr", Ust_[i].AddrMb.ToString());
                        xSetting.SetAttribute("AddrHex", "0x" + Ust_[i].AddrMb.ToString("X4"));
                        xSetting.SetAttribute("Divider", Ust_[i].Divider.ToString());
                        xSetting.SetAttribute("Min", Ust_[i].Min.ToString());
                        xSetting.SetAttribute("Max", Ust_[i].Max.ToString());
                        xSetting.SetAttribute("Step", Ust_[i].Step.ToString());
                    }
                    else
                    {
                        xSetting.SetAttribute("Addr", "0");
                        xSetting.SetAttribute("Divider", "0");
                        xSetting.SetAttribute("Min", "0");
                        xSetting.SetAttribute("Max", "0");
                        xSetting.SetAttribute("Step", "0");
                    }
                    xSetting.SetAttribute("Value", Ust[i].ToString());
                    xelem.AppendChild(xSetting);
                }
                xDoc.Save(fs);
            }
            return true;
        }

        /// <summary>
        /// Builds one model per id in ListEnumSettings and wires each model's updateOtherData
        /// callback. Through these callbacks, an edit to one setting recomputes the values that
        /// depend on it.
        /// </summary>
        public O2Settings_ModelView()
        {
            // Queued on the UI dispatcher with BeginInvoke, so synchronization is enabled later on
            // the UI thread, after the constructor has returned.
            System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                BindingOperations.EnableCollectionSynchronization(Settings, _collectionOfObjectsSync);
            }));

            for (int i = 0; i < ListEnumSettings.Length; i++)
            {
                MemoryMapDevice.SettingsNew newSetting = MemoryMapDevice.IrisO2Ust.GetSetting(ListEnumSettings[i]);
                // Each model starts with value 0. Its name, divider, Modbus address, unit, type
                // and min/max limits come from the device's setting description for the same id.
                Settings.Add(ListEnumSettings[i], new Setting_Model((int)ListEnumSettings[i], 0, "1234", newSetting.LongName, 0, (int)newSetting.Divider, (short)newSetting.AddrMb, newSetting.Dimension, (Setting_Model.EnumUstType)newSetting.TypeUst, 0)
                { min_ = newSetting.Min, max_ = newSetting.Max });
                // Every model shares the base class's checkedPass as its authorization check.
                Settings[ListEnumSettings[i]].authorization = checkedPass;
            }

            // Colour-range ids: any change re-copies all eight colour indices into the Range
            // objects.
            Settings[IrisO2IdUst.DISP_MIN_RANGE_I_NOT_ALARM].updateOtherData = UpdateColor;
            Settings[IrisO2IdUst.DISP_MAX_RANGE_I_NOT_ALARM].updateOtherData = UpdateColor;
            Settings[IrisO2IdUst.DISP_MIN_RANGE_I_WARN].updateOtherData = UpdateColor;
            Settings[IrisO2IdUst.DISP_MAX_RANGE_I_WARN].updateOtherData = UpdateColor;
            Settings[IrisO2IdUst.DISP_MIN_RANGE_I_ALARM].updateOtherData = UpdateColor;
            Settings[IrisO2IdUst.DISP_MAX_RANGE_I_ALARM].updateOtherData = UpdateColor;
            Settings[IrisO2IdUst.DISP_MIN_RANGE_U_NOT_ALARM].updateOtherData = UpdateColor;
            Settings[IrisO2IdUst.DISP_MAX_RANGE_U_NOT_ALARM].updateOtherData = UpdateColor;

            // Range-position ids: any change re-copies the six percent values.
            Settings[IrisO2IdUst.DISP_MIN_I1].updateOtherData = UpdateRangePercent;
            Settings[IrisO2IdUst.DISP_NOMINAL_I1_B].updateOtherData = UpdateRangePercent;
            Settings[IrisO2IdUst.DISP_MIN_I1_USTVAL].updateOtherData = UpdateRangePercent;
            Settings[IrisO2IdUst.DISP__UOUT].updateOtherData = UpdateRangePercent;
            Settings[IrisO2IdUst.DISP_MIN_RANGE_U_I1].updateOtherData = UpdateRangePercent;
            Settings[IrisO2IdUst.DISP_NOMINAL_I1_USTVAL_B].updateOtherData = UpdateRangePercent;

            // Ids that affect the nominal scale, units or input mode. All of them trigger the full
            // UpdateNominal recompute.
            Settings[IrisO2IdUst.BOARD_KOL_INPUTI_TOK_U].updateOtherData = UpdateNominal;
            Settings[IrisO2IdUst.DISP_NOMINAL_I1].updateOtherData = UpdateNominal;
            Settings[IrisO2IdUst.DISP_NOMINAL_I1_USTVAL].updateOtherData = UpdateNominal;
            Settings[IrisO2IdUst.DISP_NOMINAL_U1].updateOtherData = UpdateNominal;
            Settings[IrisO2IdUst.DISP_NOMINAL_I2].updateOtherData = UpdateNominal;
            Settings[IrisO2IdUst.DISP_NOMINAL_U_OUT].updateOtherData = UpdateNominal;
            Settings[IrisO2IdUst.BOARD_SOGL_KANALOV_I1].updateOtherData = UpdateNominal;
            Settings[IrisO2IdUst.BOARD_SOGL_KANALOV_I2].updateOtherData = UpdateNominal;
            Settings[IrisO2IdUst.BOARD_SOGL_KANALOV_U1].updateOtherData = UpdateNominal;
            Settings[IrisO2IdUst.BOARD_SOGL_KANALOV_U2].updateOtherData = UpdateNominal;
            Settings[IrisO2IdUst.DISP_DIMENSION_I1].updateOtherData = UpdateNominal;
            Settings[IrisO2IdUst.BOARD_DIMENSION_U1].updateOtherData = UpdateNominal;

            // A display-mode change asks the enclosing IrisO2View to refresh its colour settings.
            Settings[IrisO2IdUst.DISP_MODE].updateOtherData = UpdateColorIndication;      

            // The two reset-mode settings clear each other. A change to K zeroes M, and a change
            // to M zeroes K, each on a new thread.
            Settings[IrisO2IdUst.BOARD_RESET_MODE_K].updateOtherData = resetModeKThread;
            Settings[IrisO2IdUst.BOARD_RESET_MODE_M].updateOtherData = resetModeMThread;    
 
            // When BOARD_DISP_MODE changes, DISP_UST_DISP is re-read from the memory map.
            Settings[IrisO2IdUst.BOARD_DISP_MODE].updateOtherData = UpdateUstDisp;

            Settings[IrisO2IdUst.DISP_NOMINAL_I1_USTVAL].PredToolTip = "Нижнее значение измеряемого диапазона\n";
        }

        /// <summary>
        /// Starts a thread that clears BOARD_RESET_MODE_K, so the caller returns without waiting
        /// for the assignment.
        /// </summary>
        void resetModeMThread()
        {
            Thread thr = new Thread(resetModeM);
            thr.Start();
        }

        void resetModeKThread()
        {
            Thread thr = new Thread(resetModek);
            thr.Start();
        }

        /// <summary>
        /// Writes 0 through ValueModbus rather than Value, on the thread started by
        /// resetModeMThread.
        /// </summary>
        void resetModeM()
        {
            Settings[IrisO2IdUst.BOARD_RESET_MODE_K].ValueModbus = 0;
        }
        void resetModek()
        {
            Settings[IrisO2IdUst.BOARD_RESET_MODE_M].ValueModbus = 0;
        }

        /// <summary>
        /// Copies DISP_UST_DISP from the memory map into its model.
        /// </summary>
        void UpdateUstDisp()
        {
            var objData = Global.modbusClient.GetMemMap().GetUstObj((int)IrisO2IdUst.DISP_UST_DISP);
            // The object is unboxed as UInt32, so the map must hold a boxed uint here. The int
            // cast then keeps the bit pattern: values above int.MaxValue become negative.
            Settings[IrisO2IdUst.DISP_UST_DISP].Value = (int)(UInt32)objData;
        }

        /// <summary>
        /// After the base update succeeds, the four Res* strings are re-announced, because they are
        /// computed from settings on every read.
        /// </summary>
        protected override bool UpdateData(CancellationToken cancellationToken)
        {
            if (!base.UpdateData(cancellationToken)) return false;
            NotifyPropertyChanged("ResU1");
            NotifyPropertyChanged("ResU2");
            NotifyPropertyChanged("ResI1");
            NotifyPropertyChanged("ResI2");
            return true;
        }

        /// <summary>
        /// Copies seven setting groups from the memory map into the models. Ids that have no model
        /// in Settings are skipped.
        /// </summary>
        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
            #region Settings
            IrisO2IdUst[] ListSettings = MemoryMapDevice.IrisO2Ust.s_pSETTINGS_2;

            // Values come back in the same order as ListSettings, so Ust[i] belongs to
            // ListSettings[i].
            int[] Ust = Global.modbusClient.GetMemMap().GetUstsCons(ListSettings);

            // A null read stops the whole refresh with false. Groups copied before this point keep
            // their new values, and the recompute at the end is skipped.
            if (Ust == null) { return false; }

            for (int i = 0; i < ListSettings.Length; i++)
            {
                //Проверка для ДУП
                if (Settings.ContainsKey(ListSettings[i]))
                {
                    Settings[ListSettings[i]].Value = Ust[i];
                }
            }
            #endregion

            #region Settings
            ListSettings = MemoryMapDevice.IrisO2Ust.s_pSETTINGS_1_1;

            Ust = Global.modbusClient.GetMemMap().GetUstsCons(ListSettings);

            if (Ust == null) { return false; }

            for (int i = 0; i < ListSettings.Length; i++)
            {
                //Проверка для ДУП
                if (Settings.ContainsKey(ListSettings[i]))
                {
                    Settings[ListSettings[i]].Value = Ust[i];
                }
            }
            #endregion


            #region Settings
            ListSettings = MemoryMapDevice.IrisO2Ust.s_pSETTINGS_2_1;

            Ust = Global.modbusClient.GetMemMap().GetUstsCons(ListSettings);

            if (Ust == null) { return false; }

            for (int i = 0; i < ListSettings.Length; i++)
            {
                //Проверка для ДУП
                if (Settings.ContainsKey(ListSettings[i]))
                {
                    Settings[ListSettings[i]].Value = Ust[i];
                }
            }
            #endregion

            #region Settings
            ListSettings = MemoryMapDevice.IrisO2Ust.s_pSETTINGS_3;

            Ust = Global.modbusClient.GetMemMap().GetUstsCons(ListSettings);

            if (Ust == null) { return false; }

            for (int i = 0; i < ListSettings.Length; i++)
            {
                //Проверка для ДУП
                if (Settings.ContainsKey(ListSettings[i]))
                {
                    Settings[ListSettings[i]].Value = Ust[i];
                }
            }
            #endregion
            #region Settings
            ListSettings = MemoryMapDevice.IrisO2Ust.s_pSETTINGS_3_1;

            Ust = Global.modbusClient.GetMemMap().GetUstsCons(ListSettings);

            if (Ust == null) { return false; }

            for (int i = 0; i < ListSettings.Length; i++)
            {
                //Проверка для ДУП
                if (Settings.ContainsKey(ListSettings[i]))
                {
                    Settings[ListSettings[i]].Value = Ust[i];
                }
            }
            #endregion

            #region Settings
            ListSettings = MemoryMapDevice.IrisO2Ust.s_pSETTINGS_7;

            Ust = Global.modbusClient.GetMemMap().GetUstsCons(ListSettings);

            if (Ust == null) { return false; }

            for (int i = 0; i < ListSettings.Length; i++)
            {
                //Проверка для ДУП
                if (Settings.ContainsKey(ListSettings[i]))
                {
                    Settings[ListSettings[i]].Value = Ust[i];
                }
            }
            #endregion

            #region Settings
            ListSettings = MemoryMapDevice.IrisO2Ust.s_pSETTINGS_8;

            Ust = Global.modbusClient.GetMemMap().GetUstsCons(ListSettings);

            if (Ust == null) { return false; }

            for (int i = 0; i < ListSettings.Length; i++)
            {
                //Проверка для ДУП
                if (Settings.ContainsKey(ListSettings[i]))
                {
                    Settings[ListSettings[i]].Value = Ust[i];
                }
            }
            #endregion

            // Derived state is rebuilt only after all seven groups are in place. This way
            // UpdateNominal and the others see one consistent set of values.
            NotifyPropertyChanged("IsDc");
            UpdateUstI1();
            UpdateColor();
            UpdateNominal();
            UpdateRangePercent();
            return true;
        }

        /// <summary>
        /// Raises change notifications for every property derived from BOARD_KOL_INPUTI_TOK_U, the
        /// input-mode setting, so bound controls re-read them together.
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
        /// Walks up the visual tree from userControl. Nothing happens when no IrisO2View is above
        /// it.
        /// </summary>
        void UpdateColorIndication()
        {
            IrisO2View o2view = ExVisualTreeHelper.FindVisualParent<IrisO2View>(userControl);
            if (o2view != null)
            {
                o2view.modelView.UpdateSettingColor();
            }
        }

        /// <summary>
        /// Switching between secondary and primary scaling recomputes all nominal values and units
        /// at once.
        /// </summary>
        public bool IsRangeColorSecondary { get => IsRangeColorSecondary_; set { IsRangeColorSecondary_ = value; NotifyPropertyChangedNew("IsRangeColorSecondary"); UpdateNominal(); } }
        /// <summary>
        /// Only meaningful in combined mode, where both inputs exist and the user chooses which
        /// side's controls to show.
        /// </summary>
        public bool IsVisibleTokSelected { get => IsVisibleTok_; set { IsVisibleTok_ = value; NotifyPropertyChangedNew("IsVisibleTok"); NotifyPropertyChangedNew("IsVisibleU"); NotifyPropertyChangedNew("IsCanSwithTokU"); NotifyPropertyChangedNew("IsVisibleTokSelected"); } }

        /// <summary>
        /// Input-mode values: 0 and 1 are the voltage inputs, 2 and 3 the current inputs, 4 and 5
        /// the combined mode. Current controls show for 2 or 3, or in combined mode when current is
        /// selected.
        /// </summary>
        public bool IsVisibleTok { get => Settings[IrisO2IdUst.BOARD_KOL_INPUTI_TOK_U].Value == 2 || Settings[IrisO2IdUst.BOARD_KOL_INPUTI_TOK_U].Value == 3 || (IsCombine && IsVisibleTokSelected); set => NotifyPropertyChangedNew("IsVisibleTok"); }
        /// <summary>
        /// Voltage controls show for 0 or 1, or in combined mode when voltage is selected.
        /// </summary>
        public bool IsVisibleU { get => Settings[IrisO2IdUst.BOARD_KOL_INPUTI_TOK_U].Value == 1 || Settings[IrisO2IdUst.BOARD_KOL_INPUTI_TOK_U].Value == 0 || (IsCombine && !IsVisibleTokSelected); set => NotifyPropertyChangedNew("IsVisibleU"); }
        /// <summary>
        /// True only for values 0 and 2; 1, 3 and combined mode hide it.
        /// </summary>
        public bool IsVisibleMili { get => Settings[IrisO2IdUst.BOARD_KOL_INPUTI_TOK_U].Value != 1 && Settings[IrisO2IdUst.BOARD_KOL_INPUTI_TOK_U].Value != 3 && !IsCombine; set => NotifyPropertyChangedNew("IsVisibleMili"); }
        public bool IsCanSwithTokU { get => IsCombine; set { NotifyPropertyChangedNew("IsCanSwithTokU"); } }

        /// <summary>
        /// DC mode is BOARD_DISP_MODE value 2. Turning it off writes 0.
        /// </summary>
        public bool IsDc
        {
            get => Settings[IrisO2IdUst.BOARD_DISP_MODE].Value == 2;
            set
            {
                // A request that matches the current state writes nothing and only re-notifies.
                if (IsDc != value)
                {
                    if (value)
                    {
                        Settings[IrisO2IdUst.BOARD_DISP_MODE].ActualValue = 2;
                    }
                    else
                    {
                        IrisO2View o2view = ExVisualTreeHelper.FindVisualParent<IrisO2View>(userControl);
                        // When the M5 view reports settings that need editing and the user answers
                        // yes, the main tab control jumps to tab 5. The mode is switched to 0 in
                        // either case.
                        if (o2view.M5.modelView.CheckNeedEditUstPo() && MessageWindow.ShowDialogMessageYesNo("Режим работы с переменным сигналом не подразумевает работу с отрицательными уставками пусковых органов. Изменить уставки?", "Предупреждение"))
                        { o2view.TC_main.SelectedIndex = 5; }
                        try
                        {
                            // Any exception from this write is swallowed, and the notification
                            // below is raised anyway.
                            Settings[IrisO2IdUst.BOARD_DISP_MODE].ActualValue = 0;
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
        /// Combined mode is input-mode 4 or 5. Enabling it always writes 4, and disabling it writes
        /// 0 (the first voltage input).
        /// </summary>
        public bool IsCombine
        {
            get => Settings[IrisO2IdUst.BOARD_KOL_INPUTI_TOK_U].Value == 4 || Settings[IrisO2IdUst.BOARD_KOL_INPUTI_TOK_U].Value == 5;
            set
            {
                if (value)
                {
                    Settings[IrisO2IdUst.BOARD_KOL_INPUTI_TOK_U].ActualValue = 4;
                    // DC mode is also turned off, but only when the memory map reports an access
                    // level above 0.
                    var tmp_ = Global.modbusClient.GetMemMap().GetAccess();
                    if (tmp_ != null)
                        if (tmp_ > 0)
                        {
                            IsDc = false;
                        }
                }
                else { Settings[IrisO2IdUst.BOARD_KOL_INPUTI_TOK_U].ActualValue = 0; }
                NotifyPropertyChangedNew("IsCombine");
                UpdateUstI1();
            }
        }

        /// <summary>
        /// Each radio-style setter writes its mode number only when checked. Unchecking writes
        /// nothing, but still refreshes all mode flags.
        /// </summary>
        public bool IsU1 { get => Settings[IrisO2IdUst.BOARD_KOL_INPUTI_TOK_U].Value == 0; set { if (value) { Settings[IrisO2IdUst.BOARD_KOL_INPUTI_TOK_U].ActualValue = 0; } NotifyPropertyChangedNew("IsU1"); UpdateUstI1(); } }
        /// <summary>
        /// IsU2 and IsI2 also read true in combined mode. Their setters do not overwrite mode 4 or
        /// 5 while it is active.
        /// </summary>
        public bool IsU2 { get => Settings[IrisO2IdUst.BOARD_KOL_INPUTI_TOK_U].Value == 1 || IsCombine; set { if (value && !IsCombine) { Settings[IrisO2IdUst.BOARD_KOL_INPUTI_TOK_U].ActualValue = 1; } NotifyPropertyChangedNew("IsU2"); UpdateUstI1(); } }
        public bool IsI1 { get => Settings[IrisO2IdUst.BOARD_KOL_INPUTI_TOK_U].Value == 2; set { if (value) { Settings[IrisO2IdUst.BOARD_KOL_INPUTI_TOK_U].ActualValue = 2; } NotifyPropertyChangedNew("IsI1"); UpdateUstI1(); } }
        /// <summary>
        /// Choosing the second current input also turns DC mode off.
        /// </summary>
        public bool IsI2 { get => Settings[IrisO2IdUst.BOARD_KOL_INPUTI_TOK_U].Value == 3 || IsCombine; set { if (value && !IsCombine) { Settings[IrisO2IdUst.BOARD_KOL_INPUTI_TOK_U].ActualValue = 3; IsDc = false; } NotifyPropertyChangedNew("IsI2"); UpdateUstI1(); } }

        #region Result
        /// <summary>
        /// Converts the voltage nominal against the selected range and scales by 1000. Example:
        /// range index 2 ("100") and nominal 50 give 50 / 100 × 1000 = "500.00".
        /// </summary>
        public string ResU1
        {
            get
            {
                Int32 i = Int32.Parse(listValU1[Settings[IrisO2IdUst.BOARD_SOGL_KANALOV_U1].Value]);
                return (((Double)Settings[IrisO2IdUst.DISP_NOMINAL_U1].ActualValue / i) * 1000).ToString("0.00");
            }
            set { NotifyPropertyChangedNew("ResU1"); }
        }

        /// <summary>
        /// Plain ratio of output-voltage nominal to range. Example: index 6 ("250") and nominal 100
        /// give "0.40".
        /// </summary>
        public string ResU2
        {
            get
            {
                Double i = Double.Parse(listValU2[Settings[IrisO2IdUst.BOARD_SOGL_KANALOV_U2].Value]);
                return (((Double)Settings[IrisO2IdUst.DISP_NOMINAL_U_OUT].ActualValue) / i).ToString("0.00");
            }
            set { NotifyPropertyChangedNew("ResU2"); UpdateUstI1(); }
        }

        /// <summary>
        /// Range index 1 is "4..20", which cannot be parsed as a number, so its 16 mA span is used
        /// instead. Example: nominal 100 gives 100 / 16 × 1000 = "6250.00".
        /// </summary>
        public string ResI1
        {
            get
            {
                Double i = 0;
                if (Settings[IrisO2IdUst.BOARD_SOGL_KANALOV_I1].Value == 1)
                {
                    i = 16;
                }
                else
                {
                    i = Double.Parse(listValI1[Settings[IrisO2IdUst.BOARD_SOGL_KANALOV_I1].Value]);
                }
                return (((Double)Settings[IrisO2IdUst.DISP_NOMINAL_I1].ActualValue / i) * 1000).ToString("0.00");
            }
            set { NotifyPropertyChangedNew("ResI1"); UpdateUstI1(); }
        }
        /// <summary>
        /// Ratio of secondary-current nominal to the 1 A or 5 A range. Example: nominal 10 on index
        /// 1 ("5") gives "2.00".
        /// </summary>
        public string ResI2
        {
            get
            {
                Double i = Double.Parse(listValI2[Settings[IrisO2IdUst.BOARD_SOGL_KANALOV_I2].Value]);
                return (((Double)Settings[IrisO2IdUst.DISP_NOMINAL_I2].ActualValue) / i).ToString("0.00");
            }
            set { NotifyPropertyChangedNew("ResI2"); UpdateUstI1(); }
        }

        /// <summary>
        /// The setter ignores its value and only re-notifies. The prefix is always derived from
        /// DISP_DIMENSION_I1.
        /// </summary>
        public string CurPrefixI1
        {

            get => listValDimI1Pref[Settings[IrisO2IdUst.DISP_DIMENSION_I1].Value];
            set => NotifyPropertyChangedNew("CurPrefixI1");
        }
        #endregion

        #region Delegate
        /// <summary>
        /// Copies the colour index of each range setting into the Range object bound to the
        /// display.
        /// </summary>
        void UpdateColor()
        {
            {
                Range1I.IdxColorRange = Settings[IrisO2IdUst.DISP_MIN_RANGE_I_NOT_ALARM].Value;
                Range2I.IdxColorRange = Settings[IrisO2IdUst.DISP_MAX_RANGE_I_NOT_ALARM].Value;
                Range3I.IdxColorRange = Settings[IrisO2IdUst.DISP_MIN_RANGE_I_WARN].Value;
                Range1U.IdxColorRange = Settings[IrisO2IdUst.DISP_MAX_RANGE_I_WARN].Value;
                Range2U.IdxColorRange = Settings[IrisO2IdUst.DISP_MIN_RANGE_I_ALARM].Value;
                Range3U.IdxColorRange = Settings[IrisO2IdUst.DISP_MAX_RANGE_I_ALARM].Value;
                Range4U.IdxColorRange = Settings[IrisO2IdUst.DISP_MIN_RANGE_U_NOT_ALARM].Value;
                Range5U.IdxColorRange = Settings[IrisO2IdUst.DISP_MAX_RANGE_U_NOT_ALARM].Value;
            }
        }
        /// <summary>
        /// Copies each range position into ValueInPercent as a float. Range2I and Range3U are not
        /// set here.
        /// </summary>
        void UpdateRangePercent()
        {
            {
                Range1I.ValueInPercent = (Single)((Double)Settings[IrisO2IdUst.DISP_MIN_I1].ActualValue);
                Range3I.ValueInPercent = (Single)((Double)Settings[IrisO2IdUst.DISP_NOMINAL_I1_B].ActualValue);

                Range1U.ValueInPercent = (Single)((Double)Settings[IrisO2IdUst.DISP_MIN_I1_USTVAL].ActualValue);
                Range2U.ValueInPercent = (Single)((Double)Settings[IrisO2IdUst.DISP__UOUT].ActualValue);
                Range4U.ValueInPercent = (Single)((Double)Settings[IrisO2IdUst.DISP_MIN_RANGE_U_I1].ActualValue);
                Range5U.ValueInPercent = (Single)((Double)Settings[IrisO2IdUst.DISP_NOMINAL_I1_USTVAL_B].ActualValue);
            }
        }

        String namePrimI_="";
        public String NamePrimI
        {
            get => namePrimI_;
            set { namePrimI_ = value; NotifyPropertyChangedNew("NamePrimI"); }
        }

        String namePrimU_ = "";
        public String NamePrimU
        {
            get => namePrimU_;
            set { namePrimU_ = value; NotifyPropertyChangedNew("NamePrimU"); }
        }

        /// <summary>
        /// Fills the nominal, offset and unit fields of every Range object. Secondary mode uses the
        /// fixed range lists; primary mode uses the configured nominal settings. In combined mode,
        /// IsU2 and IsI2 both read true, so the U2 and I2 branches are taken.
        /// </summary>
        void UpdateNominal()
        {
            {
                int NominalI = 0;
                int OffsetI = 0;
                float NominalU = 0;
                String dimI = "";
                String dimU = "";
                int offsetOffset = 0;
                if (IsRangeColorSecondary)
                {
                    if (IsU1) { NominalU = Single.Parse(listValU1[Settings[IrisO2IdUst.BOARD_SOGL_KANALOV_U1].Value]); dimU = "мВ"; }
                    if (IsU2 || IsCombine) { NominalU = Single.Parse(listValU2[Settings[IrisO2IdUst.BOARD_SOGL_KANALOV_U2].Value]); dimU = "В"; }
                    if (IsI1)
                    {
                        // A 4–20 mA range is stored as a 4 mA offset with a 16 mA span. Other
                        // current ranges are parsed as whole numbers with no offset.
                        if (listValI1[Settings[IrisO2IdUst.BOARD_SOGL_KANALOV_I1].Value] == "4..20")
                        {
                            offsetOffset = 4;
                            NominalI = 16;
                            dimI = "мА";
                        }
                        else
                        {
                            NominalI = Int32.Parse(listValI1[Settings[IrisO2IdUst.BOARD_SOGL_KANALOV_I1].Value]);
                            dimI = "мА";
                        }
                    }
                    if (IsI2 || IsCombine) { NominalI = Int32.Parse(listValI2[Settings[IrisO2IdUst.BOARD_SOGL_KANALOV_I2].Value]); dimI = "А"; }
                }
                else
                {
                    // In primary mode, the U1 unit and name follow BOARD_DIMENSION_U1. Index 0
                    // gives "В" with "Uперв", and index 1 gives "А" with "Iперв".
                    if (IsU1) { NominalU = (Single)((Double)Settings[IrisO2IdUst.DISP_NOMINAL_U1].ActualValue); dimU = listValDimU1[Settings[IrisO2IdUst.BOARD_DIMENSION_U1].Value]; NamePrimU = listValDimU1Name[Settings[IrisO2IdUst.BOARD_DIMENSION_U1].Value]; }
                    if (IsU2 || IsCombine) { NominalU = (Single)((Double)Settings[IrisO2IdUst.DISP_NOMINAL_U_OUT].ActualValue); dimU = "В"; }
                    if (IsI1)
                    {
                        // NominalI and OffsetI take the nominal and lower-bound settings truncated
                        // to int, so fractional parts are dropped before they reach the Range
                        // objects.
                        NominalI = (int)(Double)Settings[IrisO2IdUst.DISP_NOMINAL_I1].ActualValue; OffsetI = (int)(Double)Settings[IrisO2IdUst.DISP_NOMINAL_I1_USTVAL].ActualValue; dimI = listValDimI1[Settings[IrisO2IdUst.DISP_DIMENSION_I1].Value];
                        NamePrimI = listValDimI1Name[Settings[IrisO2IdUst.DISP_DIMENSION_I1].Value];
                        CurPrefixI1 = "";
                    }
                    //Вторичный ток нужен для синусной нагрузки.
                    if (IsI2 || IsCombine) { NominalI = (int)(Double)Settings[IrisO2IdUst.DISP_NOMINAL_I2].ActualValue; dimI = "А"; }

                }

                // offsetOffset is non-zero only for the secondary 4–20 mA case; every other path
                // leaves it at 0.
                Range1I.Offset = Range2I.Offset = Range3I.Offset = offsetOffset;

                Range1I.Nominal = Range2I.Nominal = Range3I.Nominal = NominalI;
                // Range2I does not receive NominalOffset here, and the voltage side gets 0 only on
                // Range1U.
                Range1I.NominalOffset = Range3I.NominalOffset = OffsetI;

                Range1I.Dimenshion = Range2I.Dimenshion = Range3I.Dimenshion = dimI;

                Range1U.Nominal = Range2U.Nominal = Range3U.Nominal = Range4U.Nominal = Range5U.Nominal = NominalU;
                Range1U.Dimenshion = Range2U.Dimenshion = Range3U.Dimenshion = Range4U.Dimenshion = Range5U.Dimenshion = dimU;
                Range1U.NominalOffset = 0;




                // The setter only raises a notification. The check below reads the getter, so the
                // tooltip appears only when the current range index is 0 or 1.
                IsViewMinI1 = true;
                if (IsViewMinI1)
                {
                    Settings[IrisO2IdUst.DISP_NOMINAL_I1].PredToolTip = "Верхнее значение измеряемого диапазона\n";
                }
                else
                {
                    Settings[IrisO2IdUst.DISP_NOMINAL_I1].PredToolTip = "";
                }
            }
        }

        #endregion
    }
}
