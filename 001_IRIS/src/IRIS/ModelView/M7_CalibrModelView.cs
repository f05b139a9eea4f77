/*
 * Holds the calibration state of the ADC channels for the calibration page: six measuring channels
 * (U1 to U3, I1 to I3) in Chanels plus a separate cosine channel in ChanelCos, each an M7_Calibr
 * with a list of ranges. UpdateSettings pulls Ku1, offsets and range coefficients from the device
 * memory map, Update pulls live readings, and LoadUst pulls the ADC flag and three setpoints.
 * SaveFile writes the range coefficients to an XML file, and LoadKoefCalib reads them back through
 * GetKoefK and GetKoefB from the document held in RootCalibr. Mode and visibility flags are
 * computed properties whose setters only raise notifications.
 */
using IRIS.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.IO;
using System.Xml.Linq;

using Modbus.ModbusClientNS;
using System.Threading;
using Modbus.MemoryMap;
using Modbus.ModbusClient;
using IRIS.Utilites;
using System.Windows.Forms;


namespace IRIS.ModelView
{
    /// <summary>
    /// A plain pair of floats with public fields and no behaviour.
    /// </summary>
    public class XY_Calibr
    {
        public float x;
        public float y;

    }

    public class ChannelsXyCalibr
    {
        public XY_Calibr[] listCalibr;
        public ChannelsXyCalibr() 
        {
            // Sized one larger than the bigger of the current and voltage range counts, and every
            // slot is filled, so no entry is null; if COUNT_RANGE_I were 4 and COUNT_RANGE_U 3, it
            // would hold 5 points.
            listCalibr = new XY_Calibr[Math.Max(M7_Calibr.COUNT_RANGE_I, M7_Calibr.COUNT_RANGE_U) + 1];
            for (int i = 0; i < listCalibr.Length; i++)
			{
			    listCalibr[i] = new XY_Calibr();
			}
        }
    }

    public class M7_CalibrModelView: Notifier
    {
        private ObservableCollection<M7_Calibr> Chanels_;
        /// <summary>
        /// Replacing the collection also announces ChanelsU and ChanelsI, because both are filtered
        /// from it.
        /// </summary>
        public ObservableCollection<M7_Calibr> Chanels
        {
            get { return Chanels_; }
            set
            {
                Chanels_ = value;
                NotifyPropertyChanged("Chanels");
                NotifyPropertyChanged("ChanelsU");
                NotifyPropertyChanged("ChanelsI");
            }
        }

        /// <summary>
        /// Each read builds a new collection from Chanels_ holding the channels with IsTok and
        /// IsCos both clear. Adding to or removing from the returned collection does not change
        /// Chanels_, and it does not follow later changes to Chanels_. The setter ignores its value
        /// and only raises a notification.
        /// </summary>
        public ObservableCollection<M7_Calibr> ChanelsU
        {
            get 
            {
                return new ObservableCollection<M7_Calibr>(
                    Chanels_.Where(x => !x.IsTok && !x.IsCos).ToList());
            }
            set
            {
                NotifyPropertyChanged("ChanelsU");
            }
        }

        /// <summary>
        /// Same snapshot rule as ChanelsU, keeping the channels with IsTok set and IsCos clear.
        /// </summary>
        public ObservableCollection<M7_Calibr> ChanelsI
        {
            get
            {
                return new ObservableCollection<M7_Calibr>(
                    Chanels_.Where(x => x.IsTok && !x.IsCos).ToList());
            }
            set
            {
                NotifyPropertyChanged("ChanelsI");
            }
        }
        public ObservableCollection<M7_Calibr> ChanelCos_;
        public ObservableCollection<M7_Calibr> ChanelCos
        {
            get { return ChanelCos_; }
            set
            {
                ChanelCos_ = value;
                NotifyPropertyChanged("ChanelsCos");
            }
        }

        private int NumMode_ = 1;
        /// <summary>
        /// Selects the mode: 0 makes IsAMode true, 1 IsPMode and 2 IsMMode, while any other value
        /// leaves all three false. The default of 1 starts in P mode. The setter announces the
        /// three flags because they are computed from this value.
        /// </summary>
        public int NumMode
        {
            get{ return NumMode_; }
            set
            {
                NumMode_ = value; 
                NotifyPropertyChangedNew(); 
                NotifyPropertyChanged("IsAMode"); 
                NotifyPropertyChanged("IsPMode"); 
                NotifyPropertyChanged("IsMMode");
            }
        }

        /// <summary>
        /// The setters of these mode flags ignore the assigned value and only raise a notification;
        /// the mode itself changes only through NumMode.
        /// </summary>
        public bool IsPMode
        {
            get { return this.NumMode == 1; }
            set { NotifyPropertyChangedNew(); }
        }
        public bool IsMMode
        {
            get { return this.NumMode == 2; }
            set { NotifyPropertyChangedNew(); }
        }

        public bool IsAMode
        {
            get { return this.NumMode == 0; }
            set {
                NotifyPropertyChangedNew();
                NotifyPropertyChanged("IsVisivleUpdateColumnData");
            }
        }

        private bool IsGetUpdate_ = false;
        public bool IsGetUpdate
        {
            get { return IsGetUpdate_; }
            set {
                IsGetUpdate_ = value;
                NotifyPropertyChangedNew();
                NotifyPropertyChanged("IsVisivleUpdateColumnData");
            }
        }

        /// <summary>
        /// True when IsGetUpdate is set or NumMode is 0; for example, NumMode 2 with IsGetUpdate
        /// false gives false.
        /// </summary>
        public bool IsVisivleUpdateColumnData
        {
            get { return IsGetUpdate_ || IsAMode; }
            set { NotifyPropertyChangedNew(); }
        }

        /// <summary>
        /// Builds the four settings from the descriptors of ids 28 to 31. Both channel collections
        /// are then created before Init, because addChanels reads Chanels.Count and would throw on
        /// a null collection.
        /// </summary>
        public M7_CalibrModelView()
        {
            UInt16 id = 28;
            Modbus.MemoryMap.MemoryMapDevice.SettingsNew settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            Tcomp_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);

            id = 29;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            Sec_sign_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);

            id = 30;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            ADCcomp_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);

            id = 31;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            Pcomp_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);


            Chanels_ = new ObservableCollection<M7_Calibr>();

            ChanelCos = new ObservableCollection<M7_Calibr>();


            Init();
        }

        /// <summary>
        /// Adds the channels in this order so that their indices are 0 to 2 for U1 to U3 and 3 to 5
        /// for I1 to I3. SelectedChannel, UpdateSettings, Update and the CHn names in the XML file
        /// all rely on these positions. The cosine channel lives in its own collection.
        /// </summary>
        private void Init() 
        {
            addChanels("U1");
            addChanels("U2");
            addChanels("U3");
            addChanels("I1");
            addChanels("I2");
            addChanels("I3");

            ChanelCos.Add(new M7_Calibr(true, 6, "Cos", true));
        }

        //Коэф. Тепол зависим.
        private ModelSetting Tcomp_;
        public ModelSetting Tcomp
        {
            get { return Tcomp_; }
            set { Tcomp_ = value; NotifyPropertyChangedNew(); }
        }
        //Коэф. Тепол зависим. Сигналов
        private ModelSetting Sec_sign_;
        public ModelSetting Sec_sign
        {
            get { return Sec_sign_; }
            set { Sec_sign_ = value; NotifyPropertyChangedNew(); }
        }
        //"Коэф. Тепол зависим. АЦП"
        private ModelSetting ADCcomp_;
        public ModelSetting ADCcomp
        {
            get { return ADCcomp_; }
            set { ADCcomp_ = value; NotifyPropertyChangedNew(); }
        }
        //Коэф. Тепол зависим. Темп-ры 0...100 гр
        private ModelSetting Pcomp_;
        public ModelSetting Pcomp
        {
            get { return Pcomp_; }
            set { Pcomp_ = value; NotifyPropertyChangedNew(); }
        }

        private bool IsAdcCalibr_;
        /// <summary>
        /// Assigning this property also writes the flag to the device memory map through
        /// SetTypeValueFCiC; SetIsAdcCalibr changes the same field without that write.
        /// </summary>
        public bool IsAdcCalibr 
        {
            get { return IsAdcCalibr_; }
            set 
            {
                IsAdcCalibr_ = value;
                Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).SetTypeValueFCiC(IsAdcCalibr_);
                NotifyPropertyChangedNew(); 
            }
        }
        /// <summary>
        /// Used when the value comes from the device, as in LoadUst, so the view is refreshed
        /// without echoing the flag back to the memory map.
        /// </summary>
        public void SetIsAdcCalibr(bool value)
        {
            this.IsAdcCalibr_ = value;
            NotifyPropertyChanged("IsAdcCalibr");
        }

        private uint numChannels_;
        /// <summary>
        /// Changing the channel index also announces SelectedChannel and SelectedRange, since both
        /// are read through it.
        /// </summary>
        public uint NumChannels
        {
            get { return numChannels_ ; }
            set { 
                numChannels_ = value;
                NotifyPropertyChanged("NumChannels");
                NotifyPropertyChanged("SelectedChannel");
                NotifyPropertyChanged("SelectedRange");
            }
        }

        private uint numRange_;
        public uint NumRange
        {
            get { return numRange_ ; }
            set { 
                numRange_ = value;
                NotifyPropertyChanged("NumRange");
                NotifyPropertyChanged("SelectedRange");
            }
        }

        public uint IdxChan { get; set; }

        /// <summary>
        /// Indexes Chanels directly; with the six channels from Init, a NumChannels of 6 or more
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public M7_Calibr SelectedChannel
        {
            get { return Chanels[ (int) NumChannels] ; }
            set { NotifyPropertyChanged("SelectedChannel"); }
        }

        /// <summary>
        /// Uses NumRange as an index into the selected channel's Range list, so it must stay below
        /// that channel's range count.
        /// </summary>
        public RangeCalibr SelectedRange
        {
            get { return SelectedChannel.Range[(int)NumRange] ; }
            set { NotifyPropertyChanged("SelectedRange"); }
        }

        /// <summary>
        /// A relative name, so SaveFile writes into the process's current working directory.
        /// </summary>
        string fileName = "CalibrationKoef.xml";

        /// <summary>
        /// The arguments are taken from the count before the new channel is added. The first
        /// argument is true from the fourth channel on (Count &gt;= 3), the second is that count,
        /// and the last is true only when Count is 6. Init adds channels at counts 0 to 5, so there
        /// the last argument is always false; I1, for example, gets (true, 3, "I1", false).
        /// </summary>
        public void addChanels(String name)
        {
            M7_Calibr chanel = new M7_Calibr((uint)Chanels.Count >= 3,  (uint)Chanels.Count, name, Chanels.Count == 6);

            Chanels.Add(chanel);
        }

        /// <summary>
        /// Copies the stored calibration settings of each channel from the memory map into Chanels,
        /// and returns false without changing anything if the array or its first entry is null. The
        /// device arrays are indexed by channel position, so mapSettings needs at least as many
        /// entries as Chanels_. Each entry's Ranges likewise needs at least as many entries as that
        /// channel's Range list.
        /// </summary>
        public bool UpdateSettings()
        { 
            Modbus.ModbusClient.MemoryMapDevice.AdcChanelsSettings[] mapSettings = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAdcChanelsSettings();
            Modbus.ModbusClient.MemoryMapDevice.AdcChanelsSettings settingsCos = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAdcChanelsSettingsCos();
            if (mapSettings == null || mapSettings[0] == null)
            {
                return false;
            }

            for (int i = 0; i < Chanels_.Count; i++)
            {
                if (Chanels_[i] != null)
                {
                    // Position 6 takes only LeftGran and KoefB from the cosine settings. With the
                    // six channels from Init, the loop stops at index 5, so this branch runs only
                    // if a seventh channel is added to Chanels.
                    if (i != 6)
                    {
                        Chanels[i].Ku1 = mapSettings[i].Ku1;
                        Chanels[i].OffsetKoef = mapSettings[i].OffsetAdc;

                        for (int k = 0, size = Chanels[i].Range.Count; k < size; ++k)
                        {
                            Chanels[i].Range[k].LeftGran = mapSettings[i].Ranges[k].LeftGran;
                            Chanels[i].Range[k].KoefK = mapSettings[i].Ranges[k].KoefK;
                            Chanels[i].Range[k].KoefB = mapSettings[i].Ranges[k].KoefB;
                        }

                        Chanels[i].KuT = mapSettings[i].KuT;
                        Chanels[i].OffsetKoefT = mapSettings[i].OffsetAdcT;
                    }
                    else
                    {                        
                        for (int k = 0, size = Chanels[i].Range.Count; k < size; ++k)
                        {
                            Chanels[i].Range[k].LeftGran = settingsCos.Ranges[k].LeftGran;
                            Chanels[i].Range[k].KoefB = settingsCos.Ranges[k].KoefB;
                        }
                    }
                }
            }

            // The separate ChanelCos channel is filled from the same cosine settings, again with
            // only LeftGran and KoefB.
            int len = ChanelCos[0].Range.Count;
            for (int k = 0; k < len; ++k)
            {
                ChanelCos[0].Range[k].LeftGran = settingsCos.Ranges[k].LeftGran;
                ChanelCos[0].Range[k].KoefB = settingsCos.Ranges[k].KoefB;
            }
            return true;
        }

        /// <summary>
        /// Reads device state into the view. The flag goes through SetIsAdcCalibr so nothing is
        /// written back, and setpoints 30, 31 and 29 match the ids that ADCcomp, Pcomp and Sec_sign
        /// were built from.
        /// </summary>
        public void LoadUst()
        {
            SetIsAdcCalibr(Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).IsAdcValFCiC());
            ADCcomp.Value = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetUst(30);
            Pcomp.Value = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetUst(31);
            Sec_sign.Value = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetUst(29);
        }

        /// <summary>
        /// Calls get4toto on the memory map, waits 10 ms, then reads the ADC channel data; returns
        /// false if that array or its first entry is null.
        /// </summary>
        public bool Update()
        {
            Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).get4toto();
            Thread.Sleep(10);
            Modbus.ModbusClient.MemoryMapDevice.AdcChanelsData[] mapSettings = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAdcChanelsData();
            if (mapSettings == null || mapSettings[0] == null)
            {
                return false;
            }
           
            // Bounded by the shorter of the two lists so that neither is indexed past its end.
            // Each channel takes its constant value, the current value of its first harmonic, and
            // the ADC maximum and minimum.
            for (int i = 0; i < System.Math.Min(mapSettings.Count(), Chanels_.Count) ; i++)
            {
                Chanels[i].Value = mapSettings[i].constVal;
                Chanels[i].CurValue = mapSettings[i].garmonicas[0].curVal;
                Chanels[i].AMax = mapSettings[i].AdcMaxVal;
                Chanels[i].AMin = mapSettings[i].AdcMinVal;
            }
            return true;
        }

        private XElement RootCalibr;

        public void SaveFile()
        {
            XElement xmlFlower = new XElement("Calibration");
            XElement[] xmlChanels = new XElement[Chanels.Count];
            for (int i = 0; i < Chanels.Count; i++)
            {
                bool isTok = Chanels[i].IsTok;
                xmlChanels[i] = new XElement("Chanel");
                xmlChanels[i].SetAttributeValue("Name", "CH" + (i + 1));
                xmlChanels[i].SetAttributeValue("Type", isTok ? "I" : "U");

                int count = isTok ? M7_Calibr.COUNT_RANGE_I : M7_Calibr.COUNT_RANGE_U;
                for (int j = 0; j < count; j++)
                {
                    XElement xmlRange = new XElement("Range");
                    xmlRange.SetAttributeValue("Name", "R"+(j+1));
                    xmlRange.SetAttributeValue("k", Chanels[i].Range[j].KoefK);
                    xmlRange.SetAttributeValue("b", Chanels[i].Range[j].KoefB);
                    xmlChanels[i].Add(xmlRange);
                }
                xmlFlower.Add(xmlChanels[i]);
            }
            // XElement.Save replaces any existing file of this name. Keeping the built tree in
            // RootCalibr lets GetKoefK and GetKoefB read it afterwards without loading the file.
            xmlFlower.Save(fileName);
            RootCalibr = xmlFlower;
        }

        /// <summary>
        /// Asks the user for a file and loads it through the string overload. Cancelling the dialog
        /// returns false, and an exception while loading is caught and reported in a message box.
        /// </summary>
        public bool LoadKoefCalib()
        {
            try
            {
                OpenFileDialog diagOpen = new OpenFileDialog();
                diagOpen.InitialDirectory = Directory.GetCurrentDirectory();

                diagOpen.Filter = "All files (*.*)|*.*|Iris Calibration File (*.xml)|*.xml";
                // FilterIndex is one-based, so 2 preselects the second entry in Filter, the xml
                // filter.
                diagOpen.FilterIndex = 2;
                diagOpen.RestoreDirectory = true;
                string saveName;
                if (diagOpen.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    saveName = diagOpen.FileName;
                }
                else
                    return false;

                LoadKoefCalib(saveName);
            }
            catch (System.Exception)
            {
                System.Windows.MessageBox.Show("Не удалось загрузить файл настроек");
            }

            return true;

        }

		/// <summary>
		/// Returns false if the file does not exist. Otherwise the parsed document replaces
		/// RootCalibr before any lookup, because GetKoefK and GetKoefB query RootCalibr rather than
		/// the file. Results go to KoefKView and KoefBView under the same CHn and Rn names that
		/// SaveFile writes, so a file saved by SaveFile loads back into the same positions.
		/// </summary>
		public bool LoadKoefCalib(string FileName)
        {
	    
            if (File.Exists(FileName))
            {
	        
	        RootCalibr = XElement.Load(FileName);
	       

                for (int i = 0; i < Chanels.Count; ++i)
                {
                    int count = Chanels[i].IsTok ? M7_Calibr.COUNT_RANGE_I : M7_Calibr.COUNT_RANGE_U;
                    for (int j = 0; j < count; j++)
                    {
                        Chanels[i].Range[j].KoefKView = GetKoefK("CH" + (i + 1), "R" + (j + 1));
                        Chanels[i].Range[j].KoefBView = GetKoefB("CH" + (i + 1), "R" + (j + 1));
                    }
                }
                
            }
            else
                return false;
            return true;
        }

        
        /// <summary>
        /// Returns the k attribute of range Name in channel NameChan as a float. If no channel has
        /// that name, First throws InvalidOperationException. If the channel has no such range, the
        /// text defaults to "1" and the result is 1. Text that still fails to parse after
        /// ReplaceSeparator yields 0, because TryParse sets outV to 0 on failure.
        /// </summary>
        public float GetKoefK(string NameChan, string Name)
        {    
            IEnumerable<XElement> chanels =
                from i in RootCalibr.Elements("Chanel")
                where i.Attribute("Name").Value == NameChan
                select i
                ;

            IEnumerable<XElement> ranges =
                from j in chanels.First().Elements("Range")
                where j.Attribute("Name").Value == Name
                select j;
            String Value = "1";
            if (ranges != null && ranges.Count() > 0)
                Value = ranges.ElementAt(0).Attribute("k").Value;
            double outV = 0;
            double.TryParse(IRIS.Utilites.Utils.ReplaceSeparator(Value), out outV);
            return (float)outV;
        }

        /// <summary>
        /// Same lookup as GetKoefK but reads the b attribute; a missing range likewise yields 1 and
        /// unparseable text 0.
        /// </summary>
        public float GetKoefB(string NameChan, string Name)
        {
            IEnumerable<XElement> chanels =
                from i in RootCalibr.Elements("Chanel")
                where i.Attribute("Name").Value == NameChan
                select i
                ;

            IEnumerable<XElement> ranges =
                from j in chanels.First().Elements("Range")
                where j.Attribute("Name").Value == Name
                select j;
            String Value = "1";
            if (ranges != null && ranges.Count() > 0)
                Value = ranges.ElementAt(0).Attribute("b").Value;
            double outV = 0;
            double.TryParse(IRIS.Utilites.Utils.ReplaceSeparator(Value), out outV );
            return (float) outV;
        }
}
}
