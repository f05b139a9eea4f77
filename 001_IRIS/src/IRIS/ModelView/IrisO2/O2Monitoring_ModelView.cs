/*
 * Shows live and maximum readings of the O2 device's current, voltage and frequency channels, and
 * chooses which rows are visible from the device settings. The constructor builds Settings for the
 * ids in ListEnumSettings and creates four channel rows (I1, I2, U1, U2) and one frequency row.
 * UpdateSettings reads settings through the global Modbus memory map, while UpdateSettingsOffline
 * copies them from the parent IrisO2View's M3 model view. Both paths then derive the conversion
 * flags and row visibility. UpdateData converts maxima and current values with whatever flags the
 * last settings update left, which are all false and 0 before one runs.
 */
using IRIS.Model;
using IRIS.Utilites;
using Modbus.MemoryMap;
using Modbus.ModbusClientNS;
using ModbusLib.ModbusClient.MemoryMapDevice.Param.O2;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;

namespace IRIS.ModelView.IrisO2
{
    class O2Monitoring_ModelView: BaseModelView
    {
        #region ROUTED VARIABLE
        /// <summary>
        /// Keyed by setting id and holding only the ids the constructor accepted; both update paths
        /// write into these entries by key.
        /// </summary>
        public Dictionary<MemoryMapDevice.IrisO2IdUst, Setting_Model> Settings { get; private set; } = new Dictionary<MemoryMapDevice.IrisO2IdUst, Setting_Model>();
        /// <summary>
        /// Order matters: UpdateSettings assigns the i-th value of the s_pSETTINGS_2 block to the
        /// i-th id here, so this array must follow the block's layout.
        /// </summary>
        public static MemoryMapDevice.IrisO2IdUst[] ListEnumSettings = { MemoryMapDevice.IrisO2IdUst.s_wTypeSeries, MemoryMapDevice.IrisO2IdUst.s_wA3, MemoryMapDevice.IrisO2IdUst.s_wRef, 
                                                                        MemoryMapDevice.IrisO2IdUst.s_wPrecision, MemoryMapDevice.IrisO2IdUst.s_wMulti, MemoryMapDevice.IrisO2IdUst.s_wAvtomatik, 
                                                                        MemoryMapDevice.IrisO2IdUst.s_wTypAlg, MemoryMapDevice.IrisO2IdUst.s_wNumSorce, MemoryMapDevice.IrisO2IdUst.s_u1_dim_1, MemoryMapDevice.IrisO2IdUst.s_i1_dim_1};
        /// <summary>
        /// Channel rows in a fixed order: index 0 is I1, 1 is I2, 2 is U1 and 3 is U2. The
        /// visibility code and the maximeter and signal indexes all rely on this order.
        /// </summary>
        private BindingList<M2_ChannelData> measureList_ = new BindingList<M2_ChannelData>();
        /// <summary>
        /// Holds the single frequency row at index 0.
        /// </summary>
        private BindingList<M2_ChannelData> measureOtherList_ = new BindingList<M2_ChannelData>();
        public BindingList<M2_ChannelData> MeasureFilter 
        { 
            get 
            {
                // Each read builds a new list of the visible rows, so edits to the returned list
                // never reach measureList_. Re-reading after a visibility change is what updates
                // the view.
                return new BindingList<M2_ChannelData>(this.measureList_.Where(x => x.IsVisible).ToList());
            }
            set
            {
                // The setter replaces the whole backing list, hidden rows included, not just the
                // filtered view.
                this.measureList_ = value;
                NotifyPropertyChanged("MeasureList");
                NotifyPropertyChangedNew("MeasureFilter");
            }
        }
        public BindingList<M2_ChannelData> MeasureList
        {
            get
            {
                return this.measureList_;
            }
            set
            {
                this.measureList_ = value;
                NotifyPropertyChangedNew("MeasureList");
                NotifyPropertyChanged("MeasureFilter");
            }
        }

        public BindingList<M2_ChannelData> MeasureOtherFilter
        {
            get
            {
                // Follows the same snapshot rule as MeasureFilter, applied to the frequency rows.
                return new BindingList<M2_ChannelData>(this.measureOtherList_.Where(x => x.IsVisible).ToList());
            }
            set
            {
                this.measureOtherList_ = value;
                NotifyPropertyChanged("MeasureOtherList");
                NotifyPropertyChangedNew("MeasureOtherFilter");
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
                NotifyPropertyChangedNew("MeasureOtherList");
                NotifyPropertyChanged("MeasureOtherFilter");
            }
        }
        #endregion
        #region VARIABLE
        /// <summary>
        /// isDC decides only whether the frequency row is shown; the other flags and PosSep are
        /// passed to ConverterMeasureO2 for every channel value.
        /// </summary>
        private bool isDC;
        private bool isCombineMode;
        private bool isMulM;
        private bool isMulK;
        private int PosSep;
        private bool isAvtoDel;
        #endregion
        public O2Monitoring_ModelView()
        {
            for (int i = 0; i < ListEnumSettings.Length; i++)
            {
                // Only ids whose numeric value is below 161 get a Setting_Model. Each one is built
                // from the device description returned by GetSetting and holds value 0 until an
                // update.
                if((int) ListEnumSettings[i] < 161) {
                    var setting = MemoryMapDevice.IrisO2Ust.GetSetting(ListEnumSettings[i]);
                    Settings.Add(
                                ListEnumSettings[i],
                                new Setting_Model((int) ListEnumSettings[i], 0, "1234",
                                                            setting.LongName,
                                                            0, (int) setting.Divider, (short) setting.AddrMb,
                                                            setting.Dimension, (Setting_Model.EnumUstType) setting.TypeUst, 0));
                }
            }
            // The order set here is the index order used everywhere else, and units are set for
            // both the primary and the secondary display.
            MeasureList.Add(new M2_ChannelData("I1") { DimenshionPrimary = "А", Dimenshion = "А" });
            MeasureList.Add(new M2_ChannelData("I2") { DimenshionPrimary = "А", Dimenshion = "А" });
            MeasureList.Add(new M2_ChannelData("U1") { DimenshionPrimary = "В", Dimenshion = "В" });
            MeasureList.Add(new M2_ChannelData("U2") { DimenshionPrimary = "В", Dimenshion = "В" });
            MeasureOtherList.Add(new M2_ChannelData("Частота") { Dimenshion = " Гц", DimenshionPrimary = " Гц" });
        }


        public MeasO2 GetO2IdMeasure(string name)
        {
            // Maps a row name to the converter's measure id; any other name, including the
            // frequency row's, falls back to u1.
            switch (name)
            {
                
                case "I1":
                    return MeasO2.IRISO2_ID_MEASURE_i1;
                case "I2":
                    return MeasO2.IRISO2_ID_MEASURE_i2;
                case "U1":
                    return MeasO2.IRISO2_ID_MEASURE_u1;
                case "U2":
                    return MeasO2.IRISO2_ID_MEASURE_u2;
                default:
                    return MeasO2.IRISO2_ID_MEASURE_u1;
            }
        }

        private string GetValueAos(ref float[] bufVal, string name, IdReadSignO2 idReadSign)
        {
            // Reads the raw value at the signal id's position in the buffer and formats it with
            // the current flags. For example, I1 with signal id 5 reads bufVal[5] and converts it
            // as IRISO2_ID_MEASURE_i1.
            return ConverterMeasureO2.get_meas_params(GetO2IdMeasure(name), bufVal[(int) idReadSign], isAvtoDel, isMulK, isMulM, 0, PosSep);
        }
        #region OVERRIDE UPDATE
        protected override bool UpdateSettingsOffline(CancellationToken cancellationToken)
        {
            // Runs on the UI thread because it walks the visual tree of userControl to reach the
            // parent IrisO2View.
            this.userControl.Dispatcher.Invoke(() =>
            {
                var IrisO2View = ExVisualTreeHelper.FindVisualParent<IrisO2View>(userControl);
                if (IrisO2View != null)
                {
                    for (int i = 0; i < Settings.Count; i++)
                    {
                        MemoryMapDevice.IrisO2IdUst idSetting = Settings.ElementAt(i).Key;
                        if (IrisO2View.M3.modelView.Settings.ContainsKey(idSetting))
                        {
                            // Entries are replaced by the M3 model view's own Setting_Model
                            // objects, so afterwards both views hold the same instances; ids that
                            // the M3 view lacks keep their old value.
                            Settings[idSetting] = IrisO2View.M3.modelView.Settings[idSetting];
                        }
                    }
                }
            });
            // Type series 4 and 5 mean combined mode. s_wAvtomatik, s_wMulti and s_wPrecision
            // become flags when nonzero, isDC is set when s_wRef equals 2, and s_wA3 is taken as
            // PosSep.
            isCombineMode = Settings[MemoryMapDevice.IrisO2IdUst.s_wTypeSeries].Value == 4 || Settings[MemoryMapDevice.IrisO2IdUst.s_wTypeSeries].Value == 5;
            isAvtoDel = Settings[MemoryMapDevice.IrisO2IdUst.s_wAvtomatik].Value != 0;
            isMulK = Settings[MemoryMapDevice.IrisO2IdUst.s_wMulti].Value != 0;
            isMulM = Settings[MemoryMapDevice.IrisO2IdUst.s_wPrecision].Value != 0;
            isDC = Settings[MemoryMapDevice.IrisO2IdUst.s_wRef].Value == 2;
            PosSep = Settings[MemoryMapDevice.IrisO2IdUst.s_wA3].Value;
            // Combined mode shows I2 and U2. Otherwise series 0 shows U1, 1 shows U2, 2 shows I1
            // and 3 shows I2, and any other value leaves all four rows hidden.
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
                if (Settings[MemoryMapDevice.IrisO2IdUst.s_wTypeSeries].Value == 0)
                {
                    MeasureList[2].IsVisible = true;
                }
                else if (Settings[MemoryMapDevice.IrisO2IdUst.s_wTypeSeries].Value == 1)
                {
                    MeasureList[3].IsVisible = true;
                }
                else if (Settings[MemoryMapDevice.IrisO2IdUst.s_wTypeSeries].Value == 2)
                {
                    MeasureList[0].IsVisible = true;
                }
                else if (Settings[MemoryMapDevice.IrisO2IdUst.s_wTypeSeries].Value == 3)
                {
                    MeasureList[1].IsVisible = true;
                }
            }
            // The frequency row is shown only when isDC is false.
            if (isDC)
            {
                MeasureOtherList[0].IsVisible = false;
            }
            else
            {
                MeasureOtherList[0].IsVisible = true;
            }
            // Visibility is stored on the rows, but the filtered lists are snapshots, so these
            // notifications make the view rebuild them.
            NotifyPropertyChanged("MeasureFilter");
            NotifyPropertyChanged("MeasureOtherFilter");
            return true;
        }
        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
            // A null result means the read failed. The method stops there and keeps the flags and
            // visibility from the previous update.
            int[] result = Global.modbusClient.GetMemMap().GetUstsCons(MemoryMapDevice.IrisO2Ust.s_pSETTINGS_2);
            if (result == null)
            {
                return false;
            }
            for (int i = 0; i < result.Length; i++)
            {
                // result[i] pairs with ListEnumSettings[i], so the block must list its values in
                // the array's order and be no longer than the array.
                Settings[ListEnumSettings[i]].Value = result[i];
            }
            // The second block names its ids in s_pSETTINGS_2_1 itself, so each value is matched
            // by that id and skipped when Settings has no entry for it.
            result = Global.modbusClient.GetMemMap().GetUstsCons(MemoryMapDevice.IrisO2Ust.s_pSETTINGS_2_1);
            if (result == null)
            {
                return false;
            }
            for (int i = 0; i < result.Length; i++)
            {
                if(Settings.ContainsKey(MemoryMapDevice.IrisO2Ust.s_pSETTINGS_2_1[i]))
                {
                    Settings[MemoryMapDevice.IrisO2Ust.s_pSETTINGS_2_1[i]].Value = result[i];
                }
            }
            // Uses the same derivation as the offline path, now applied to freshly read values.
            isCombineMode = Settings[MemoryMapDevice.IrisO2IdUst.s_wTypeSeries].Value == 4 || Settings[MemoryMapDevice.IrisO2IdUst.s_wTypeSeries].Value == 5;
            isAvtoDel = Settings[MemoryMapDevice.IrisO2IdUst.s_wAvtomatik].Value != 0;
            isMulK = Settings[MemoryMapDevice.IrisO2IdUst.s_wMulti].Value != 0;
            isMulM = Settings[MemoryMapDevice.IrisO2IdUst.s_wPrecision].Value != 0;
            isDC = Settings[MemoryMapDevice.IrisO2IdUst.s_wRef].Value == 2;
            PosSep = Settings[MemoryMapDevice.IrisO2IdUst.s_wA3].Value;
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
                if (Settings[MemoryMapDevice.IrisO2IdUst.s_wTypeSeries].Value == 0)
                {
                    // Unlike the offline path, this also sets the primary unit of U1 and I1 by
                    // using the unit setting as an index into the O2Settings_ModelView lists. For
                    // example, s_u1_dim_1 = 1 picks listValDimU1[1].
                    MeasureList[2].DimenshionPrimary = O2Settings_ModelView.listValDimU1[Settings[MemoryMapDevice.IrisO2IdUst.s_u1_dim_1].Value];
                    MeasureList[2].IsVisible = true;
                }
                else if (Settings[MemoryMapDevice.IrisO2IdUst.s_wTypeSeries].Value == 1)
                {
                    MeasureList[3].IsVisible = true;
                }
                else if (Settings[MemoryMapDevice.IrisO2IdUst.s_wTypeSeries].Value == 2)
                {
                    MeasureList[0].DimenshionPrimary = O2Settings_ModelView.listValDimI1[Settings[MemoryMapDevice.IrisO2IdUst.s_i1_dim_1].Value];
                    MeasureList[0].IsVisible = true;
                }
                else if (Settings[MemoryMapDevice.IrisO2IdUst.s_wTypeSeries].Value == 3)
                {
                    MeasureList[1].IsVisible = true;
                }
            }
            if (isDC)
            {
                MeasureOtherList[0].IsVisible = false;
            }
            else
            {
                MeasureOtherList[0].IsVisible = true;
            }
            NotifyPropertyChanged("MeasureFilter");
            NotifyPropertyChanged("MeasureOtherFilter");
            return true;
        }
        protected override bool UpdateData(CancellationToken cancellationToken)
        {
            // The base data update runs first, and if it fails nothing is read here.
            if(!base.UpdateData(cancellationToken)) {  return false; }

            bool result = true;
            // Maximeter record 0 belongs to the frequency row and records 1 to 4 belong to I1, I2,
            // U1 and U2, so the list needs at least five records. For example, the U1 row (i = 2)
            // reads massMaxim[3].
            var massMaxim = Global.modbusClient.GetMemMap().GetMaximetrs();
            if (massMaxim != null && massMaxim.Count > 0)
            {
                for (int i = 0; i < MeasureList.Count; i++)
                {
                    MeasureList[i].ValMax1 = ConverterMeasureO2.get_meas_params(GetO2IdMeasure(MeasureList[i].Name), massMaxim[i + 1].primaryVal, isAvtoDel, isMulK, isMulM, 0, PosSep);
                    MeasureList[i].ValMax2 = ConverterMeasureO2.get_meas_params(GetO2IdMeasure(MeasureList[i].Name), massMaxim[i + 1].secondaryVal, isAvtoDel, isMulK, isMulM, 0, PosSep);
                    MeasureList[i].SetCreateTimeOsc(massMaxim[i + 1].dateTime);
                }
                for (int i = 0; i < MeasureOtherList.Count; i++)
                {
                    // Frequency maxima are written with two decimals directly rather than through
                    // ConverterMeasureO2.
                    MeasureOtherList[i].ValMax1 = massMaxim[i].primaryVal.ToString("0.00");
                    MeasureOtherList[i].ValMax2 = massMaxim[i].secondaryVal.ToString("0.00");
                    MeasureOtherList[i].SetCreateTimeOsc(massMaxim[i].dateTime);
                }
            }
            else
            {
                // With no maximeter data the method returns false before reading current values,
                // so those keep their last text.
                result = false;
                return false;
            }
            var bufValPrimary = Global.modbusClient.GetMemMap().GetAOSPrimary();
            var bufValSecondary = Global.modbusClient.GetMemMap().GetAOSSecondary();
            // Both buffers must be present and non-empty. Maxima already written above stay in
            // place even when this check fails.
            if (bufValPrimary != null && bufValSecondary != null && bufValPrimary.Length > 0 && bufValSecondary.Length > 0)
            {
                for (int i = 0; i < MeasureList.Count; i++)
                {
                    // Channel i reads signal id i + 5, so I1 reads id 5 and U2 reads id 8; the
                    // same id indexes the secondary buffer.
                    IdReadSignO2 idReadSignPrimary = (IdReadSignO2) (i + 5);
                    MeasureList[i].ValCur1 = GetValueAos(ref bufValPrimary, MeasureList[i].Name, idReadSignPrimary);
                    MeasureList[i].ValCur2 = GetValueAos(ref bufValSecondary, MeasureList[i].Name, idReadSignPrimary);
                }
                for (int i = 0; i < MeasureOtherList.Count; i++)
                {
                    // The frequency row's current values come from position 4 of both buffers and
                    // are formatted with two decimals.
                    MeasureOtherList[i].ValCur1 = (bufValPrimary[i + 4]).ToString("0.00");
                    MeasureOtherList[i].ValCur2 = (bufValSecondary[i + 4]).ToString("0.00");
                }
            }
            else
            {
                result = false;
                return false;
            }
            return result;
        }
        #endregion

        #region NEW
        /// <summary>
        /// Alternate update: maximum records are offset by one for the channel rows, which read
        /// records 1..4. Secondary values come from signal indexes i + 9, and frequency is read through
        /// IRIS_O2_IDX_MEAS_CHAST. The m3 parameter is not used.
        /// </summary>
        public bool UpdateData(ref M3_SettingsModelView m3)
        {
            // Unlike the override, this does not run the base data update; it relies on the flags
            // from the last settings update.
            bool result = true;
            var massMaxim = Global.modbusClient.GetMemMap().GetMaximetrs();
            if (massMaxim != null && massMaxim.Count > 0)
            {
                for(int i = 0; i < MeasureList.Count; i++)
                {
                    MeasureList[i].ValMax1 = ConverterMeasureO2.get_meas_params(GetO2IdMeasure(MeasureList[i].Name), massMaxim[i + 1].primaryVal, isAvtoDel, isMulK, isMulM, 0, PosSep);
                    MeasureList[i].ValMax2 = ConverterMeasureO2.get_meas_params(GetO2IdMeasure(MeasureList[i].Name), massMaxim[i + 1].secondaryVal, isAvtoDel, isMulK, isMulM, 0, PosSep);
                    MeasureList[i].SetCreateTimeOsc(massMaxim[i + 1].dateTime);
                }
                for (int i = 0; i < MeasureOtherList.Count; i++)
                {
                    // Here frequency maxima go through the converter, and GetO2IdMeasure maps the
                    // frequency row's name to u1.
                    MeasureOtherList[i].ValMax1 = ConverterMeasureO2.get_meas_params(GetO2IdMeasure(MeasureOtherList[i].Name), massMaxim[i].primaryVal, isAvtoDel, isMulK, isMulM, 0, PosSep);
                    MeasureOtherList[i].ValMax2 = ConverterMeasureO2.get_meas_params(GetO2IdMeasure(MeasureOtherList[i].Name), massMaxim[i].secondaryVal, isAvtoDel, isMulK, isMulM, 0, PosSep);
                    MeasureOtherList[i].SetCreateTimeOsc(massMaxim[i].dateTime);
                }
            }
            else
            {
                result = false;
                return false;
            }
            var bufValPrimary = Global.modbusClient.GetMemMap().GetAOSPrimary();
            var bufValSecondary = Global.modbusClient.GetMemMap().GetAOSSecondary();
            if (bufValPrimary != null && bufValSecondary != null && bufValPrimary.Length > 0 && bufValSecondary.Length > 0)
            {
                for (int i = 0; i < MeasureList.Count; i++)
                {
                    IdReadSignO2 idReadSignPrimary = (IdReadSignO2)(i + 5);
                    IdReadSignO2 idReadSignSecondary = (IdReadSignO2)(i + 9);
                    MeasureList[i].ValCur1 = GetValueAos(ref bufValPrimary, MeasureList[i].Name, idReadSignPrimary);
                    MeasureList[i].ValCur2 = GetValueAos(ref bufValSecondary, MeasureList[i].Name, idReadSignSecondary);
                }
                for (int i = 0; i < MeasureOtherList.Count; i++)
                {
                    // Both buffers are read at the same position, and since there is a single
                    // frequency row the loop runs once.
                    MeasureOtherList[i].ValCur1 = GetValueAos(ref bufValPrimary, MeasureOtherList[i].Name, IdReadSignO2.IRIS_O2_IDX_MEAS_CHAST);
                    MeasureOtherList[i].ValCur2 = GetValueAos(ref bufValSecondary, MeasureOtherList[i].Name, IdReadSignO2.IRIS_O2_IDX_MEAS_CHAST);
                }
            }
            else
            {
                // Returns false when current data is missing, after the maxima have already been
                // updated.
                result = false;
                return false;
            }
            return result;
        }
        #endregion
    }
}
