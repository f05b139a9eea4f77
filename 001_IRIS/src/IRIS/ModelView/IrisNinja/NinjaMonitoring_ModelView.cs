/*
 * Keeps the IrisNinja monitoring table up to date: four current and voltage rows plus a frequency
 * row, each with current and maximum primary and secondary values. Settings come either from the
 * device memory map through the Modbus client (UpdateSettings) or from the settings model of the
 * enclosing IrisNinjaView (UpdateSettingsOffline). Both paths derive the mode flags and choose
 * which rows are visible. UpdateData reads the maximeter records and the primary and secondary
 * buffers, then formats them through ConverterMeasureNinja using those flags. Until settings are
 * loaded, every conversion runs with all flags false and PosSep 0. The filtered properties return
 * fresh copies that hold only visible rows, so change notices let readers pick up new visibility.
 */
using IRIS.Model;
using IRIS.Utilites;
using Modbus.MemoryMap;
using NLog;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using static Modbus.MemoryMap.MemoryMapDevice;

namespace IRIS.ModelView.IrisNinja
{
    class NinjaMonitoring_ModelView : BaseModelView
    {
        /// <summary>
        /// Offset of the frequency value in the primary and secondary buffers; with the single
        /// frequency row, index 0 reads element 4.
        /// </summary>
        private const int FrequencySignIndex = 4;

        /* Показывать блок СО */
        private bool isDC = false;
        /* Показывать второй комплект измерений */
        private bool isCombineMode = false;
        /* включен множитель для Iм */
        private bool isMulM = false;
        /* включен множитель для Iк */
        private bool isMulK = false;
        /* Выбор АЦП */
        private int PosSep = 0;
        /* Включен режим авто удаления */
        private bool isAvtoDel = false;

        /// <summary>
        /// Each read builds a new BindingList holding only rows whose IsVisible is true, so changes
        /// to the returned list's membership are lost, while the rows are the same objects as in
        /// MeasureList. The setter replaces the whole list, not a filtered view.
        /// </summary>
        public BindingList<M2_ChannelData> MeasureFilter
        {
            get
            {
                return new BindingList<M2_ChannelData>(MeasureList.Where(x => x.IsVisible).ToList());
            }

            set
            {


                this.measureList_ = value;
                this.NotifyPropertyChanged("MeasureList");
                this.NotifyPropertyChangedNew("MeasureFilter");
            }
        }
        /// <summary>
        /// Setting it also signals MeasureFilter, because that list is derived from this one.
        /// </summary>
        public BindingList<M2_ChannelData> MeasureList
        {
            get
            {
                return this.measureList_;
            }
            set
            {
                this.measureList_ = value;
                this.NotifyPropertyChangedNew("MeasureList");
                this.NotifyPropertyChanged("MeasureFilter");
            }
        }

        /// <summary>
        /// Built the same way as MeasureFilter, from MeasureOtherList.
        /// </summary>
        public BindingList<M2_ChannelData> MeasureOtherFilter
        {
            get 
            {
                return new BindingList<M2_ChannelData>(MeasureOtherList.Where(x=>x.IsVisible).ToList());
            }

            set
            {
                
                this.measureOtherList_ = value;
                this.NotifyPropertyChanged("MeasureOtherList");
                this.NotifyPropertyChangedNew("MeasureOtherFilter");
            }
        }
        public BindingList<M2_ChannelData> MeasureOtherList
        {
            get
            {
                return this.measureOtherList_;
            }
            set
            {
                this.measureOtherList_ = value;
                this.NotifyPropertyChangedNew("MeasureOtherList");
                this.NotifyPropertyChanged("MeasureOtherFilter");
            }
        }

        protected override bool UpdateSettingsOffline(CancellationToken cancellationToken)
        {
            // Dispatcher.Invoke blocks until the delegate has run on the UI thread, so the copied
            // values are in place before the flags below are read.
            userControl.Dispatcher.Invoke(new ThreadStart(() =>
            {
                IrisNinjaView view = ExVisualTreeHelper.FindVisualParent<IrisNinjaView>(userControl);
                if (view != null)
                {
                    // Only keys this model already holds and the M3 model also has are copied;
                    // each such entry is assigned the M3 entry.
                    for (int i = 0; i < Settings.Count; i++)
                    {
                        IrisNinjaIdUst key = Settings.ElementAt(i).Key;
                        if (view.M3.modelView.Settings.ContainsKey(key))
                            Settings[key] = view.M3.modelView.Settings[key];
                    }
                }
            }));

            // Mode 4 or 5 shows I2 and U2 together, modes 0 to 3 each show a single channel, and
            // any other mode leaves all four rows hidden.
            isCombineMode = Settings[IrisNinjaIdUst.s2_pNINJA_MODE].Value == 4 || Settings[IrisNinjaIdUst.s2_pNINJA_MODE].Value == 5;
            isAvtoDel = Settings[IrisNinjaIdUst.s2_pK_AUTO].Value != 0;
            isMulK = Settings[IrisNinjaIdUst.s2_pASK_ON].Value != 0;
            isMulM = Settings[IrisNinjaIdUst.s2_dwMul].Value != 0;
            isDC = Settings[IrisNinjaIdUst.s2_pDCmode].Value == 2;
            PosSep = Settings[IrisNinjaIdUst.s2_pSeparateADC].Value;

            if (isCombineMode)
            {
                // Indices follow the constructor's row order: 0 is I1, 1 is I2, 2 is U1, 3 is U2.
                MeasureList[0].IsVisible = false;
                MeasureList[2].IsVisible = false;
                MeasureList[1].IsVisible = true;
                MeasureList[3].IsVisible = true;
            }
            else
            {
                MeasureList[0].IsVisible = false;
                MeasureList[1].IsVisible = false;
                MeasureList[2].IsVisible = false;
                MeasureList[3].IsVisible = false;
                if (Settings[IrisNinjaIdUst.s2_pNINJA_MODE].Value == 0)
                    MeasureList[2].IsVisible = true;
                else if (Settings[IrisNinjaIdUst.s2_pNINJA_MODE].Value == 1)
                    MeasureList[3].IsVisible = true;
                else if (Settings[IrisNinjaIdUst.s2_pNINJA_MODE].Value == 2)
                    MeasureList[0].IsVisible = true;
                else if (Settings[IrisNinjaIdUst.s2_pNINJA_MODE].Value == 3)
                    MeasureList[1].IsVisible = true;
            }

            if (isDC)
                MeasureOtherList[0].IsVisible = false;
            else
                MeasureOtherList[0].IsVisible = true;

            // Raised so readers fetch the filtered lists again, rebuilt from the new IsVisible
            // flags.
            NotifyPropertyChanged("MeasureFilter");
            NotifyPropertyChanged("MeasureOtherFilter");
            return true;
        }

        /// <summary>
        /// A null block returns false, leaving any values already stored from the first block in
        /// place.
        /// </summary>
        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
            int[] values = Global.modbusClient.GetMemMap().GetUstsCons(MemoryMapDevice.IrisNinjaUst.s_pSETTINGS_2);
            if (values == null)
                return false;
            // values[i] is stored under ListEnumSettings[i], so that array's order must match the
            // register block, the block must not be longer than the array, and each key used must
            // have been added in the constructor or the indexer throws.
            for (int i = 0; i < values.Length; i++)
                Settings[ListEnumSettings[i]].Value = values[i];

            values = Global.modbusClient.GetMemMap().GetUstsCons(MemoryMapDevice.IrisNinjaUst.s_pSETTINGS_2_1);
            if (values == null)
                return false;
            // Here the keys come from s_pSETTINGS_2_1 itself, and those without an entry in
            // Settings are skipped.
            for (int i = 0; i < values.Length; i++)
                if (Settings.ContainsKey(MemoryMapDevice.IrisNinjaUst.s_pSETTINGS_2_1[i]))
                    Settings[MemoryMapDevice.IrisNinjaUst.s_pSETTINGS_2_1[i]].Value = values[i];

            // Same flag derivation as the offline path, now from the values just read from the
            // device.
            isCombineMode = Settings[IrisNinjaIdUst.s2_pNINJA_MODE].Value == 4 || Settings[IrisNinjaIdUst.s2_pNINJA_MODE].Value == 5;
            isAvtoDel = Settings[IrisNinjaIdUst.s2_pK_AUTO].Value != 0;
            isMulK = Settings[IrisNinjaIdUst.s2_pASK_ON].Value != 0;
            isMulM = Settings[IrisNinjaIdUst.s2_dwMul].Value != 0;
            isDC = Settings[IrisNinjaIdUst.s2_pDCmode].Value == 2;
            PosSep = Settings[IrisNinjaIdUst.s2_pSeparateADC].Value;

            if (isCombineMode)
            {
                MeasureList[0].IsVisible = false;
                MeasureList[2].IsVisible = false;
                MeasureList[1].IsVisible = true;
                MeasureList[3].IsVisible = true;
            }
            else
            {
                MeasureList[0].IsVisible = false;
                MeasureList[1].IsVisible = false;
                MeasureList[2].IsVisible = false;
                MeasureList[3].IsVisible = false;
                // Unlike the offline path, modes 0 and 2 also set the primary unit: the cUstU1 or
                // cUstI1 value indexes the NinjaSettings_ModelView unit list. For example, cUstU1
                // = 1 selects listValDimU1[1], and a value outside that list throws.
                if (Settings[IrisNinjaIdUst.s2_pNINJA_MODE].Value == 0)
                {
                    MeasureList[2].DimenshionPrimary = NinjaSettings_ModelView.listValDimU1[Settings[IrisNinjaIdUst.s2_cUstU1].Value];
                    MeasureList[2].IsVisible = true;
                }
                else if (Settings[IrisNinjaIdUst.s2_pNINJA_MODE].Value == 1)
                {
                    MeasureList[3].IsVisible = true;
                }
                else if (Settings[IrisNinjaIdUst.s2_pNINJA_MODE].Value == 2)
                {
                    MeasureList[0].DimenshionPrimary = NinjaSettings_ModelView.listValDimI1[Settings[IrisNinjaIdUst.s2_cUstI1].Value];
                    MeasureList[0].IsVisible = true;
                }
                else if (Settings[IrisNinjaIdUst.s2_pNINJA_MODE].Value == 3)
                {
                    MeasureList[1].IsVisible = true;
                }
            }

            if (isDC)
                MeasureOtherList[0].IsVisible = false;
            else
                MeasureOtherList[0].IsVisible = true;

            NotifyPropertyChanged("MeasureFilter");
            NotifyPropertyChanged("MeasureOtherFilter");
            return true;
        }

        /// <summary>
        /// Proceeds only if the base update succeeds. A failed maximeter read returns false before
        /// the buffers are read. A failed buffer read returns false after the maxima have already
        /// been written to the rows.
        /// </summary>
        protected override bool UpdateData(CancellationToken cancellationToken)
        {
            if (!base.UpdateData(cancellationToken))
                return false;

            bool res = true;
            /* Получаем Максимальные и минимальные значения */
            List<MemoryMapDevice.Maximetr> mx_list = Global.modbusClient.GetMemMap().GetMaximetrs();
            // A null or empty record list counts as failure.
            if (mx_list != null && mx_list.Count > 0)
            {
                for (int i = 0; i < MeasureList.Count; i++)
                {
                    // The maximum list is read with a shift of one, so the current and voltage
                    // channels take mx_list[1]..mx_list[4]; mx_list must therefore hold at least
                    // MeasureList.Count + 1 entries or this throws. The time also comes from
                    // mx_list[i + 1], the same shifted entry.
                    MeasureList[i].ValMax1 = ConverterMeasureNinja.get_meas_params(GetIvaIdMeasure(MeasureList[i].Name), (float)mx_list[i + 1].primaryVal, isAvtoDel, isMulK, isMulM, 0, PosSep);
                    MeasureList[i].ValMax2 = ConverterMeasureNinja.get_meas_params(GetIvaIdMeasure(MeasureList[i].Name), (float)mx_list[i + 1].secondaryVal, isAvtoDel, isMulK, isMulM, 0, PosSep);
                    MeasureList[i].SetCreateTimeOsc(mx_list[i + 1].dateTime);
                }
                for (int i = 0; i < MeasureOtherList.Count; i++)
                {
                    // Frequency maxima are shown unscaled with two decimals and come from
                    // mx_list[0].
                    MeasureOtherList[i].ValMax1 = mx_list[i].primaryVal.ToString("0.00");
                    MeasureOtherList[i].ValMax2 = mx_list[i].secondaryVal.ToString("0.00");
                    MeasureOtherList[i].SetCreateTimeOsc(mx_list[i].dateTime);
                }
            }
            else
            {
                res = false;
                return false;
            }

            float[] dd = Global.modbusClient.GetMemMap().GetAOSPrimary(), ss = Global.modbusClient.GetMemMap().GetAOSSecondary();
            if (dd != null && ss != null && dd.Length > 0 && ss.Length > 0)
            {
                for (int i = 0; i < MeasureList.Count; i++)
                {
                    // Channel i reads element s_pNinja_I1 + i, so the enum values for I1, I2, U1
                    // and U2 must be consecutive and in MeasureList order. For example, U1 (i = 2)
                    // reads s_pNinja_I1 + 2. The same index is used for both the primary and the
                    // secondary buffer.
                    ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdReadSignNinja idReadSign = (ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdReadSignNinja)(i + (int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdReadSignNinja.s_pNinja_I1);
                    MeasureList[i].ValCur1 = GetValueAos(ref dd, MeasureList[i].Name, idReadSign);
                    MeasureList[i].ValCur2 = GetValueAos(ref ss, MeasureList[i].Name, idReadSign);
                }
                for (int i = 0; i < MeasureOtherList.Count; i++)
                {
                    // Frequency is shown unscaled with two decimals, taken from element i + 4 of
                    // each buffer.
                    MeasureOtherList[i].ValCur1 = dd[i + FrequencySignIndex].ToString("0.00");
                    MeasureOtherList[i].ValCur2 = ss[i + FrequencySignIndex].ToString("0.00");
                }
            }
            else
            {
                res = false;
                return false;
            }

            return res;
        }

        /// <summary>
        /// Starts empty; the constructor adds one entry per listed key below 0xE1, and the update
        /// methods only replace values or entries under existing keys.
        /// </summary>
        public Dictionary<IrisNinjaIdUst, Setting_Model> Settings { get; private set; } = new Dictionary<IrisNinjaIdUst, Setting_Model>();

        /// <summary>
        /// Its order also serves as the register order of the s_pSETTINGS_2 block in
        /// UpdateSettings.
        /// </summary>
        public static IrisNinjaIdUst [] ListEnumSettings = {
            IrisNinjaIdUst.s2_pNINJA_MODE, IrisNinjaIdUst.s2_pSeparateADC, IrisNinjaIdUst.s2_pDCmode, IrisNinjaIdUst.s2_dwMul, IrisNinjaIdUst.s2_pASK_ON, IrisNinjaIdUst.s2_pK_AUTO, IrisNinjaIdUst.s2_pKt, IrisNinjaIdUst.s2_pCheckKT, IrisNinjaIdUst.s2_cUstU1, IrisNinjaIdUst.s2_cUstI1
        };

        private BindingList<M2_ChannelData> measureList_ = new BindingList<M2_ChannelData>();
        private BindingList<M2_ChannelData> measureOtherList_ = new BindingList<M2_ChannelData>();

        public NinjaMonitoring_ModelView()
        {
            // Keys at or above 0xE1 get no entry in Settings.
            for (int i=0;i< ListEnumSettings.Length;i++)
                if ((uint) ListEnumSettings[i]<0xE1)
                {
                    var stng= MemoryMapDevice.IrisNinjaUst.GetSetting(ListEnumSettings[i]);
                    Settings.Add(ListEnumSettings[i], new Setting_Model(( int )ListEnumSettings[i], 0, "1234", stng.LongName, 0, ( int )stng.Divider,( short )stng.AddrMb, stng.Dimension, (Setting_Model.EnumUstType) stng.TypeUst, 0, null));
                }
                
            
            // Row order fixes the indices used by the visibility switches and by the buffer
            // offsets in UpdateData.
            MeasureList.Add(new M2_ChannelData("I1") { DimenshionPrimary = "А", Dimenshion = "А" });
            MeasureList.Add(new M2_ChannelData("I2") { DimenshionPrimary = "А", Dimenshion = "А" });
            MeasureList.Add(new M2_ChannelData("U1") { DimenshionPrimary = "В", Dimenshion = "В" });
            MeasureList.Add(new M2_ChannelData("U2") { DimenshionPrimary = "В", Dimenshion = "В" });
            MeasureOtherList.Add(new M2_ChannelData("Частота") { Dimenshion = " Гц", DimenshionPrimary=" Гц" });
        }

        /// <summary>
        /// Maps a row name to the converter's measure id; any other name, including the frequency
        /// row's, yields the u1 id.
        /// </summary>
        public MeasNinja GetIvaIdMeasure(string name)
        {
            switch (name)
            {
                case "I1": return MeasNinja.NINJA_ID_MEASURE_i1;
                case "I2": return MeasNinja.NINJA_ID_MEASURE_i2;
                case "U1": return MeasNinja.NINJA_ID_MEASURE_u1;
                case "U2": return MeasNinja.NINJA_ID_MEASURE_u2;
                default: return MeasNinja.NINJA_ID_MEASURE_u1;
            }

        }

        /// <summary>
        /// Converts the buffer element at the enum's integer value using the current mode flags; an
        /// index past the buffer's end throws IndexOutOfRangeException.
        /// </summary>
        string GetValueAos(ref float[] bufVal,string name, ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdReadSignNinja idReadSign) 
        {
            return ConverterMeasureNinja.get_meas_params(GetIvaIdMeasure(name), bufVal[(int) idReadSign], isAvtoDel, isMulK, isMulM, 0, PosSep);
        }

        /// <summary>
        /// Follows the same flow as the overridden UpdateData, but without calling base.UpdateData
        /// first, and with different frequency handling and secondary offsets.
        /// </summary>
        public bool UpdateData(ref M3_SettingsModelView m3)
        {
            bool res = true;
            /* Получаем Максимальные и минимальные значения */
            List<MemoryMapDevice.Maximetr> mx_list = Global.modbusClient.GetMemMap().GetMaximetrs();
            if (mx_list !=null && mx_list.Count > 0)
            {
                for (int i = 0; i < MeasureList.Count; i++)
                {
                    // The maxima are read with the same shift of one as in the overridden
                    // UpdateData, since record 0 is the frequency.
                    MeasureList[i].ValMax1 = ConverterMeasureNinja.get_meas_params(GetIvaIdMeasure( MeasureList[i].Name), (float)mx_list[i + 1].primaryVal, isAvtoDel, isMulK, isMulM, 0, PosSep);
                    MeasureList[i].ValMax2 = ConverterMeasureNinja.get_meas_params(GetIvaIdMeasure(MeasureList[i].Name), (float)mx_list[i + 1].secondaryVal, isAvtoDel, isMulK, isMulM, 0, PosSep);
                    MeasureList[i].SetCreateTimeOsc(mx_list[i + 1].dateTime);
                }
                for (int i = 0; i < MeasureOtherList.Count; i++)
                {
                    // Frequency maxima also go through get_meas_params here, converted under the
                    // u1 id because the row's name matches no case.
                    MeasureOtherList[i].ValMax1 = ConverterMeasureNinja.get_meas_params(GetIvaIdMeasure(MeasureOtherList[i].Name), (float)mx_list[i].primaryVal, isAvtoDel, isMulK, isMulM, 0, PosSep);
                    MeasureOtherList[i].ValMax2 = ConverterMeasureNinja.get_meas_params(GetIvaIdMeasure(MeasureOtherList[i].Name), (float)mx_list[i].secondaryVal, isAvtoDel, isMulK, isMulM, 0, PosSep);
                    MeasureOtherList[i].SetCreateTimeOsc(mx_list[i].dateTime);
                }
            }
            else
            {
              res = false;
              return false;
            }

            float[] dd = Global.modbusClient.GetMemMap().GetAOSPrimary(), ss = Global.modbusClient.GetMemMap().GetAOSSecondary();
            if (dd!=null && ss!=null && dd.Length>0 && ss.Length>0)
            {
                for (int i = 0; i < MeasureList.Count; i++)
                {

                    MeasureList[i].ValCur1 = GetValueAos(ref dd, MeasureList[i].Name, ( ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdReadSignNinja)( i+(int) ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdReadSignNinja.s_pNinja_I1 ));
                    // The secondary value is indexed from s_pNinja_2_I1 instead of s_pNinja_I1, so
                    // channel i reads element s_pNinja_2_I1 + i of ss.
                    MeasureList[i].ValCur2 = GetValueAos(ref ss, MeasureList[i].Name, (ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdReadSignNinja)(i + (int)ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdReadSignNinja.s_pNinja_2_I1 ));
                    
                }
                for (int i = 0; i < MeasureOtherList.Count; i++)
                {
                    // FrequencySignIndex is cast to the enum, so both buffers are read at element
                    // 4 and converted under the u1 id.
                    MeasureOtherList[i].ValCur1 = GetValueAos(ref dd, MeasureOtherList[i].Name, (ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdReadSignNinja)FrequencySignIndex);
                    MeasureOtherList[i].ValCur2 = GetValueAos(ref ss, MeasureOtherList[i].Name, (ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja.IdReadSignNinja)FrequencySignIndex);
                }
            }
            else
            {
              res = false;
              return false;
            }

            return res;
        }
    }
}
