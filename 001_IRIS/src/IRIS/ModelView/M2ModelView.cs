/*
 * Holds the rows a measurement screen binds to: voltage channels, current channels, one power
 * record and three energy-counter rows, all filled from the Modbus memory map reached through
 * Global.modbusClient. The constructor builds every row in a fixed order, and later code reaches
 * rows by position, so the order of the add calls is part of the contract. UpdateData takes a
 * settings view model, sets row visibility from its Tn and Tt values, then reads the maximeter,
 * AOS primary/secondary, DI/DO and counter buffers in that order. Each number is formatted through
 * ConverterMeasure.get_meas_params using the settings flags. The Filter properties hand out
 * freshly built lists of only the visible rows.
 */
using System.ComponentModel;
using System;
using System.Linq;
using IRIS.Model;
using Modbus.MemoryMap;
using IRIS.Utilites;

namespace IRIS.ModelView
{
    /// <summary>
    /// View model for measurement data, raising change notifications through the Notifier base so
    /// bound views re-read after each update.
    /// </summary>
    public class M2ModelView : Notifier
    {
        /// <summary>
        /// Full voltage row list including hidden rows; positions match the add order in
        /// InitModel2U.
        /// </summary>
        private BindingList<M2_ChannelData> m2U_;
        /// <summary>
        /// Full current row list including hidden rows; positions match the add order in
        /// InitModel2I.
        /// </summary>
        private BindingList<M2_ChannelData> m2I_;
        private M2_Power m2Power_;
        /// <summary>
        /// Energy counter rows Wp, Wq, Ws at positions 0, 1, 2.
        /// </summary>
        private BindingList<M2_PowerDop> m2PowerDop_;


        /// <summary>
        /// Last Tn and Tt values applied to row visibility. They start at 2, so the first
        /// UpdateData call applies visibility whenever the setting differs from 2. For example, Tn
        /// = 0 on the first call hides Ua, Ub and Uc.
        /// </summary>
        private int curTn = 2;
        private int curTt = 2;

        /// <summary>
        /// The backing collections are created before the Init calls because the add methods append
        /// through the properties, which return these fields.
        /// </summary>
        public M2ModelView()
        {
            m2U_ = new BindingList<M2_ChannelData>();
            m2I_ = new BindingList<M2_ChannelData>();
            m2Power_ = new M2_Power();
            m2PowerDop_ = new BindingList<M2_PowerDop>();


            InitModel2U();
            InitModel2I();
            InitModelCounter();
        }

        public BindingList<M2_PowerDop> M2PowerDop
        {
            get => m2PowerDop_;
            // Raises the change through NotifyPropertyChangedNew, while the other properties use
            // NotifyPropertyChanged.
            set
            {
                m2PowerDop_ = value;
                NotifyPropertyChangedNew("M2PowerDop");
            }
        }


        public M2_Power M2Power
        {
            get => m2Power_;
            set
            {
                m2Power_ = value;
                NotifyPropertyChanged("M2Power");
            }
        }

        /// <summary>
        /// The getter builds a new list of rows whose IsVisible is true on every read. Adding to or
        /// removing from the returned list never reaches m2U_, while changes to a row object do,
        /// since the rows are shared. The setter stores the given list as the full voltage list,
        /// not as a filtered one.
        /// </summary>
        public BindingList<M2_ChannelData> M2UFilter
        {
            get { return new BindingList<M2_ChannelData>(m2U_.Where(x => x.IsVisible).ToList()); }
            set
            {
                m2U_ = value;
                NotifyPropertyChanged("M2U");
                NotifyPropertyChanged("M2UFilter");
            }
        }

        /// <summary>
        /// Full voltage list; setting it raises both M2U and M2UFilter so filtered bindings rebuild
        /// as well.
        /// </summary>
        public BindingList<M2_ChannelData> M2U
        {
            get => m2U_;
            set
            {
                m2U_ = value;
                NotifyPropertyChanged("M2U");
                NotifyPropertyChanged("M2UFilter");
            }
        }

        /// <summary>
        /// Changes no data; it only raises notifications so bindings re-read. Visibility changes
        /// are not reflected in M2UFilter until this runs, because the filter is computed on read.
        /// </summary>
        public void UpdateM2U()
        {
            NotifyPropertyChanged("M2U");
            NotifyPropertyChanged("M2UFilter");

        }
        /// <summary>
        /// Current-list counterpart of UpdateM2U.
        /// </summary>
        public void UpdateM2I()
        {
            NotifyPropertyChanged("M2I");
            NotifyPropertyChanged("M2IFilter");
        }

        /// <summary>
        /// Appends a new row at the end of the full list, so the call order sets the index later
        /// code uses.
        /// </summary>
        public void addM2U(string name)
        {
            M2_ChannelData data = new M2_ChannelData(name);
            M2U.Add(data);
        }

        /// <summary>
        /// Resulting indices: 0 Ua, 1 Ub, 2 Uc, 3 Uab, 4 Ubc, 5 Uca, 6 3U0, and 7 U2 only when
        /// Global.IsNewVer105 is set. UpdateData hides or shows 0–2 and reads U2 at index 7.
        /// </summary>
        private void InitModel2U()
        {
            addM2U("Ua");
            addM2U("Ub");
            addM2U("Uc");
            addM2U("Uab");
            addM2U("Ubc");
            addM2U("Uca");
            addM2U("3U0");
            if (Global.IsNewVer105)
            {
                addM2U("U2");
            }
        }

        #region Попытки как-то перезагрузить измерения

        /// <summary>
        /// Clears and rebuilds both channel lists, so the row set follows the current value of
        /// Global.IsNewVer105, then notifies bindings. curTn and curTt are left as they are, so
        /// UpdateData reapplies Tn/Tt visibility only once either setting next differs from them.
        /// </summary>
        public void ReinitSettings()
        {
            M2U.Clear();
            InitModel2U();
            M2I.Clear();
            InitModel2I();
            UpdateM2U();
            UpdateM2I();
        }

        #endregion

        /// <summary>
        /// Same approach as M2UFilter: a new list of visible current rows on each read. The setter
        /// stores the full current list.
        /// </summary>
        public BindingList<M2_ChannelData> M2IFilter
        {
            get { return new BindingList<M2_ChannelData>(m2I_.Where(x => x.IsVisible).ToList()); }
            set
            {
                m2I_ = value;
                NotifyPropertyChanged("M2I");
                NotifyPropertyChanged("M2IFilter");
            }
        }

        public BindingList<M2_ChannelData> M2I
        {
            get => m2I_;
            // This setter raises only "M2I"; UpdateM2I also raises "M2IFilter".
            set
            {
                m2I_ = value;
                NotifyPropertyChanged("M2I");
            }
        }

        /// <summary>
        /// Appends at the end of the current list; position follows call order.
        /// </summary>
        public void addM2I(string name)
        {
            M2_ChannelData data = new M2_ChannelData(name);
            M2I.Add(data);
        }

        /// <summary>
        /// Resulting indices: 0 Ia, 1 Ib, 2 Ib расчёт, 3 Ic, 4 3I0, and 5 I2 only with
        /// Global.IsNewVer105. UpdateData toggles 1, 2 and 4 from Tt and writes I2 at index 5.
        /// </summary>
        private void InitModel2I()
        {
            addM2I("Ia");
            addM2I("Ib");
            addM2I("Ib расчёт");
            addM2I("Ic");
            addM2I("3I0");
            if (Global.IsNewVer105)
            {
                addM2I("I2");
            }
        }

        /// <summary>
        /// UpdateData writes counter pairs into these three rows by position, in this order.
        /// </summary>
        private void InitModelCounter()
        {
            M2PowerDop.Add(new M2_PowerDop() { Name = "Wp" });
            M2PowerDop.Add(new M2_PowerDop() { Name = "Wq" });
            M2PowerDop.Add(new M2_PowerDop() { Name = "Ws" });
        }

        #region TEST Полное обновление данных

        /// <summary>
        /// Fills the power record with fixed numbers instead of device data. P, Q and S pass 100,
        /// 1000 and 10000 through the converter with the current settings. Cos is set directly to
        /// 0.3f. After i is reset, the secondary strings become "100", "1000" and "10000". m3 is
        /// only read, and the method returns true on every path.
        /// </summary>
        public bool UpdateDataTest(ref M3_SettingsModelView m3)
        {
            float[] mnochitel = { 100, 1000, 10000, 0.3f };
            float[] mnochitelSecovdary = { 100, 1000, 10000 };
            int i = 0;

            M2Power.P = ConverterMeasure.get_meas_params(Meas.IVA_ID_MEASURE_P_av,
               mnochitel[i++],
               m3.AvtoDel.BoolActualValue,
               m3.MulK.BoolActualValue,
               m3.MulM.BoolActualValue,
               m3.U2n.Value,
               m3.PosSep.Value);
            M2Power.Q = ConverterMeasure.get_meas_params(Meas.IVA_ID_MEASURE_Q_av, mnochitel[i++],
                m3.AvtoDel.BoolActualValue,
               m3.MulK.BoolActualValue,
               m3.MulM.BoolActualValue,
               m3.U2n.Value,
               m3.PosSep.Value);
            M2Power.S = ConverterMeasure.get_meas_params(Meas.IVA_ID_MEASURE_S_av, mnochitel[i++],
                m3.AvtoDel.BoolActualValue,
               m3.MulK.BoolActualValue,
               m3.MulM.BoolActualValue,
               m3.U2n.Value,
               m3.PosSep.Value);
            M2Power.Cos = mnochitel[i++];
            i = 0;


            M2Power.PSec = mnochitelSecovdary[i++].ToString();
            M2Power.QSec = mnochitelSecovdary[i++].ToString();
            M2Power.SSec = mnochitelSecovdary[i++].ToString();
            return true;
        }

        #endregion

        /// <summary>
        /// Maps a row name to the Meas id the converter uses to format its value. Capitalised names
        /// select the primary ids; callers pass Name.ToLower() for secondary values. "Ib
        /// расчёт".ToLower() gives "ib расчёт", which has its own case. Several names share one id:
        /// every voltage except 3U0 uses Uab_av, every current uses Ia_av, and lowercase "3u0" uses
        /// uab_av. Any unmatched name returns Meas.IVA_ID_MEASURE_Uab_av.
        /// </summary>
        public Meas GetIvaIdMeasure(string name)
        {
            switch (name)
            {
                case "Ua": return Meas.IVA_ID_MEASURE_Uab_av;
                case "Ub": return Meas.IVA_ID_MEASURE_Uab_av;
                case "Uc": return Meas.IVA_ID_MEASURE_Uab_av;
                case "Uab": return Meas.IVA_ID_MEASURE_Uab_av;
                case "Ubc": return Meas.IVA_ID_MEASURE_Uab_av;
                case "Uca": return Meas.IVA_ID_MEASURE_Uab_av;
                case "3U0": return Meas.IVA_ID_MEASURE_3U0_av;
                case "Ia": return Meas.IVA_ID_MEASURE_Ia_av;
                case "Ib": return Meas.IVA_ID_MEASURE_Ia_av;
                case "Ib расчёт": return Meas.IVA_ID_MEASURE_Ia_av;
                case "Ic": return Meas.IVA_ID_MEASURE_Ia_av;
                #region Secondary
                case "3I0": return Meas.IVA_ID_MEASURE_Ia_av;

                case "ua": return Meas.IVA_ID_MEASURE_uab_av;
                case "ub": return Meas.IVA_ID_MEASURE_uab_av;
                case "uc": return Meas.IVA_ID_MEASURE_uab_av;
                case "uab": return Meas.IVA_ID_MEASURE_uab_av;
                case "ubc": return Meas.IVA_ID_MEASURE_uab_av;
                case "uca": return Meas.IVA_ID_MEASURE_uab_av;
                case "3u0": return Meas.IVA_ID_MEASURE_uab_av;
                case "ia": return Meas.IVA_ID_MEASURE_ia_av;
                case "ib": return Meas.IVA_ID_MEASURE_ia_av;
                case "ib расчёт": return Meas.IVA_ID_MEASURE_ia_av;
                case "ic": return Meas.IVA_ID_MEASURE_ia_av;
                case "3i0": return Meas.IVA_ID_MEASURE_ia_av;
                #endregion
                case "U2": return Meas.IVA_ID_MEASURE_Uab_av;
                case "u2": return Meas.IVA_ID_MEASURE_uab_av;

                case "I2": return Meas.IVA_ID_MEASURE_Ia_av;
                case "i2": return Meas.IVA_ID_MEASURE_ia_av;
                default: return Meas.IVA_ID_MEASURE_Uab_av;
            }
        }

        /// <summary>
        /// The cast throws if m3Obj is not a Base_M3_SettingsModelView. The sections run in order:
        /// visibility, maximeters, AOS values, DI/DO, counters. The first null or empty buffer
        /// returns false at that point, and rows from earlier sections keep their new values.
        /// </summary>
        public bool UpdateData(ref object m3Obj)
        {
            Base_M3_SettingsModelView m3 = (Base_M3_SettingsModelView)m3Obj;
            bool isGood = true;
            // Tn is acted on only when it differs from the cached curTn. For example, going from 2
            // to 0 hides Ua, Ub and Uc and stores 0, so later calls with 0 skip this block.
            if (curTn != m3.Tn.Value)
            {
                if (m3.Tn.Value == 0)
                {
                    M2U[0].IsVisible = false;
                    M2U[1].IsVisible = false;
                    M2U[2].IsVisible = false;
                }
                else
                {
                    M2U[0].IsVisible = true;
                    M2U[1].IsVisible = true;
                    M2U[2].IsVisible = true;
                }
                curTn = m3.Tn.Value;
                UpdateM2U();
            }
            // Runs on every call, so the voltage filter is rebuilt even when Tn is unchanged.
            UpdateM2U();
            // Tt = 0 hides Ib and 3I0 and shows Ib расчёт; any other value does the reverse. Index
            // 4 is 3I0 per InitModel2I.
            if (curTt != m3.Tt.Value)
            {
                if (m3.Tt.Value == 0)
                {
                    M2I[1].IsVisible = false;
                    M2I[2].IsVisible = true;
                    M2I[4].IsVisible = false;

                }
                else
                {
                    M2I[1].IsVisible = true;
                    M2I[2].IsVisible = false;
                    M2I[4].IsVisible = true;
                }
                curTt = m3.Tt.Value;
            }
            UpdateM2I();
            //Обновляем макcимометры
            var maximetrs = Global.modbusClient.GetMemMap().GetMaximetrs();
            // The count check only excludes an empty list. The indexing below reaches
            // maximetrs[11] without the flag and maximetrs[13] with it, so at least 12 or 14
            // entries are expected.
            if (maximetrs != null && maximetrs.Count > 0)
            {
                // Runs to M2I.Count - 2. With 5 rows, i = 0..3 fills Ia, Ib, Ib расчёт and Ic from
                // entries 0–3. With 6 rows, i also reaches 4, and 3I0 is first written from entry
                // 4, then overwritten just below.
                for (int i = 0; i < M2I.Count - 1; ++i)
                {
                    M2I[i].ValMax1 = ConverterMeasure.get_meas_params(GetIvaIdMeasure(M2I[i].Name), maximetrs[i].primaryVal,
                                                                      m3.AvtoDel.BoolActualValue,
                                                                      m3.MulK.BoolActualValue,
                                                                      m3.MulM.BoolActualValue,
                                                                      m3.U2n.Value,
                                                                      m3.PosSep.Value);
                    M2I[i].ValMax2 = ConverterMeasure.get_meas_params(GetIvaIdMeasure(M2I[i].Name.ToLower()), maximetrs[i].secondaryVal,
                                                                      m3.AvtoDel.BoolActualValue,
                                                                      m3.MulK.BoolActualValue,
                                                                      m3.MulM.BoolActualValue,
                                                                      m3.U2n.Value,
                                                                      m3.PosSep.Value);
                    M2I[i].SetCreateTimeOsc(maximetrs[i].dateTime);
                }
                // 3I0 takes its maximeter from entry 11.
                M2I[4].ValMax1 = ConverterMeasure.get_meas_params(GetIvaIdMeasure(M2I[4].Name), maximetrs[11].primaryVal,
                                                                      m3.AvtoDel.BoolActualValue,
                                                                      m3.MulK.BoolActualValue,
                                                                      m3.MulM.BoolActualValue,
                                                                      m3.U2n.Value,
                                                                      m3.PosSep.Value);
                M2I[4].ValMax2 = ConverterMeasure.get_meas_params(GetIvaIdMeasure(M2I[4].Name.ToLower()), maximetrs[11].secondaryVal,
                                                                       m3.AvtoDel.BoolActualValue,
                                                                      m3.MulK.BoolActualValue,
                                                                      m3.MulM.BoolActualValue,
                                                                      m3.U2n.Value,
                                                                      m3.PosSep.Value);
                M2I[4].SetCreateTimeOsc(maximetrs[11].dateTime);

                if (Global.IsNewVer105)
                {

                    // I2 takes its maximeter from entry 12.
                    M2I[5].ValMax1 = ConverterMeasure.get_meas_params(GetIvaIdMeasure(M2I[5].Name), maximetrs[12].primaryVal,
                                                          m3.AvtoDel.BoolActualValue,
                                                          m3.MulK.BoolActualValue,
                                                          m3.MulM.BoolActualValue,
                                                          m3.U2n.Value,
                                                          m3.PosSep.Value);
                    M2I[5].ValMax2 = ConverterMeasure.get_meas_params(GetIvaIdMeasure(M2I[5].Name.ToLower()), maximetrs[12].secondaryVal,
                                                                      m3.AvtoDel.BoolActualValue,
                                                                      m3.MulK.BoolActualValue,
                                                                      m3.MulM.BoolActualValue,
                                                                      m3.U2n.Value,
                                                                      m3.PosSep.Value);
                    M2I[5].SetCreateTimeOsc(maximetrs[12].dateTime);

                }
                // Voltage row i reads entry i + 4, so Ua reads 4 and 3U0 reads 10. With the flag
                // on, the loop also writes U2 from entry 11, and the block below then overwrites
                // it from entry 13.
                for (int i = 0; i < M2U.Count; ++i)
                {
                    M2U[i].ValMax1 = ConverterMeasure.get_meas_params(GetIvaIdMeasure(M2U[i].Name), maximetrs[(i + 4)].primaryVal,
                                                                      m3.AvtoDel.BoolActualValue,
                                                                      m3.MulK.BoolActualValue,
                                                                      m3.MulM.BoolActualValue,
                                                                      m3.U2n.Value,
                                                                      m3.PosSep.Value);
                    M2U[i].ValMax2 = ConverterMeasure.get_meas_params(GetIvaIdMeasure(M2U[i].Name.ToLower()), maximetrs[(i + 4)].secondaryVal,
                                                                      m3.AvtoDel.BoolActualValue,
                                                                      m3.MulK.BoolActualValue,
                                                                      m3.MulM.BoolActualValue,
                                                                      m3.U2n.Value,
                                                                      m3.PosSep.Value);
                    M2U[i].SetCreateTimeOsc(maximetrs[(i + 4)].dateTime);
                }
                if (Global.IsNewVer105)
                {

                    M2U[7].ValMax1 = ConverterMeasure.get_meas_params(GetIvaIdMeasure(M2U[7].Name), maximetrs[13].primaryVal,
                                                          m3.AvtoDel.BoolActualValue,
                                                          m3.MulK.BoolActualValue,
                                                          m3.MulM.BoolActualValue,
                                                          m3.U2n.Value,
                                                          m3.PosSep.Value);
                    M2U[7].ValMax2 = ConverterMeasure.get_meas_params(GetIvaIdMeasure(M2U[7].Name.ToLower()), maximetrs[13].secondaryVal,
                                                                      m3.AvtoDel.BoolActualValue,
                                                                      m3.MulK.BoolActualValue,
                                                                      m3.MulM.BoolActualValue,
                                                                      m3.U2n.Value,
                                                                      m3.PosSep.Value);
                    M2U[7].SetCreateTimeOsc(maximetrs[13].dateTime);
                }
            }
            else
            {
                // Without maximeter data the method returns here, before AOS, DI/DO or counter
                // reads.
                isGood = false;
                return false;
            }

            // Both arrays are float buffers indexed by MemoryMapDevice.IdReadSign cast to int.
            var bufPrimary = (Global.modbusClient.GetMemMap().GetAOSPrimary());
            var bufSecond = (Global.modbusClient.GetMemMap().GetAOSSecondary());

            // Both buffers must be non-null and non-empty; a buffer shorter than the largest
            // IdReadSign index used below would still fail on access.
            if (bufPrimary != null && bufSecond != null && bufPrimary.Length != 0 && bufSecond.Length != 0)
            {
                //Обновляем МПиКА Uabcn
                int i = 0;
                // Each row takes ValCur1 from the primary buffer with its own name and ValCur2
                // from the secondary buffer with the lowercase name. Both reads use the same
                // IdReadSign slot, and i walks the rows in InitModel2U order.
                M2U[i].ValCur1 = GetValueAos(ref m3, ref bufPrimary, M2U[i].Name, MemoryMapDevice.IdReadSign.IdMeasure_Uan_sec_av);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref bufSecond, M2U[i].Name.ToLower(), MemoryMapDevice.IdReadSign.IdMeasure_Uan_sec_av);
                i++;
                M2U[i].ValCur1 = GetValueAos(ref m3, ref bufPrimary, M2U[i].Name, MemoryMapDevice.IdReadSign.IdMeasure_Ubn_sec_av);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref bufSecond, M2U[i].Name.ToLower(), MemoryMapDevice.IdReadSign.IdMeasure_Ubn_sec_av);
                i++;
                M2U[i].ValCur1 = GetValueAos(ref m3, ref bufPrimary, M2U[i].Name, MemoryMapDevice.IdReadSign.IdMeasure_Ucn_sec_av);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref bufSecond, M2U[i].Name.ToLower(), MemoryMapDevice.IdReadSign.IdMeasure_Ucn_sec_av);
                i++;

                M2U[i].ValCur1 = GetValueAos(ref m3, ref bufPrimary, M2U[i].Name, MemoryMapDevice.IdReadSign.IdMeasure_Uab_sec_av);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref bufSecond, M2U[i].Name.ToLower(), MemoryMapDevice.IdReadSign.IdMeasure_Uab_sec_av);
                i++;
                M2U[i].ValCur1 = GetValueAos(ref m3, ref bufPrimary, M2U[i].Name, MemoryMapDevice.IdReadSign.IdMeasure_Ubc_sec_av);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref bufSecond, M2U[i].Name.ToLower(), MemoryMapDevice.IdReadSign.IdMeasure_Ubc_sec_av);
                i++;
                M2U[i].ValCur1 = GetValueAos(ref m3, ref bufPrimary, M2U[i].Name, MemoryMapDevice.IdReadSign.IdMeasure_Uca_sec_av);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref bufSecond, M2U[i].Name.ToLower(), MemoryMapDevice.IdReadSign.IdMeasure_Uca_sec_av);
                i++;
                M2U[i].ValCur1 = GetValueAos(ref m3, ref bufPrimary, M2U[i].Name, MemoryMapDevice.IdReadSign.IdMeasure_3U0_av);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref bufSecond, M2U[i].Name.ToLower(), MemoryMapDevice.IdReadSign.IdMeasure_3U0_av);
                i++;
                // i is 7 here, the U2 row that exists only with the flag.
                if (Global.IsNewVer105)
                {
                    M2U[i].ValCur1 = GetValueAos(ref m3, ref bufPrimary, M2U[i].Name, MemoryMapDevice.IdReadSign.IdMeasure_U2_av);
                    M2U[i].ValCur2 = GetValueAos(ref m3, ref bufSecond, M2U[i].Name.ToLower(), MemoryMapDevice.IdReadSign.IdMeasure_U2_av);
                }


                //Обновляем МПиКА Iabcn
                i = 0;
                // Same pattern for currents, in InitModel2I order; i reaches 5 for I2 under the
                // flag.
                M2I[i].ValCur1 = GetValueAos(ref m3, ref bufPrimary, M2I[i].Name, MemoryMapDevice.IdReadSign.IdMeasure_Ia_sec_av);
                M2I[i].ValCur2 = GetValueAos(ref m3, ref bufSecond, M2I[i].Name.ToLower(), MemoryMapDevice.IdReadSign.IdMeasure_Ia_sec_av);
                i++;
                M2I[i].ValCur1 = GetValueAos(ref m3, ref bufPrimary, M2I[i].Name, MemoryMapDevice.IdReadSign.IdMeasure_Ib_sec_av);
                M2I[i].ValCur2 = GetValueAos(ref m3, ref bufSecond, M2I[i].Name.ToLower(), MemoryMapDevice.IdReadSign.IdMeasure_Ib_sec_av);
                i++;
                M2I[i].ValCur1 = GetValueAos(ref m3, ref bufPrimary, M2I[i].Name, MemoryMapDevice.IdReadSign.IdMeasure_Ib_calc_sec_av);
                M2I[i].ValCur2 = GetValueAos(ref m3, ref bufSecond, M2I[i].Name.ToLower(), MemoryMapDevice.IdReadSign.IdMeasure_Ib_calc_sec_av);
                i++;
                M2I[i].ValCur1 = GetValueAos(ref m3, ref bufPrimary, M2I[i].Name, MemoryMapDevice.IdReadSign.IdMeasure_Ic_sec_av);
                M2I[i].ValCur2 = GetValueAos(ref m3, ref bufSecond, M2I[i].Name.ToLower(), MemoryMapDevice.IdReadSign.IdMeasure_Ic_sec_av);
                i++;
                M2I[i].ValCur1 = GetValueAos(ref m3, ref bufPrimary, M2I[i].Name, MemoryMapDevice.IdReadSign.IdMeasure_3I0_av);
                M2I[i].ValCur2 = GetValueAos(ref m3, ref bufSecond, M2I[i].Name.ToLower(), MemoryMapDevice.IdReadSign.IdMeasure_3I0_av);
                i++;
                if (Global.IsNewVer105)
                {
                    M2I[i].ValCur1 = GetValueAos(ref m3, ref bufPrimary, M2I[i].Name, MemoryMapDevice.IdReadSign.IdMeasure_I2_av);
                    M2I[i].ValCur2 = GetValueAos(ref m3, ref bufSecond, M2I[i].Name.ToLower(), MemoryMapDevice.IdReadSign.IdMeasure_I2_av);
                }
                //Обновляем энергию
                //Первичка
                M2Power.P = GetValueAosPower(ref m3, ref bufPrimary, Meas.IVA_ID_MEASURE_P_av, MemoryMapDevice.IdReadSign.IdMeasure_P_av);
                // P, Q and S pass through the converter with fixed power Meas ids, while Cos and
                // Freq are copied raw from the primary buffer.
                M2Power.Q = GetValueAosPower(ref m3, ref bufPrimary, Meas.IVA_ID_MEASURE_Q_av, MemoryMapDevice.IdReadSign.IdMeasure_Q_av);
                M2Power.S = GetValueAosPower(ref m3, ref bufPrimary, Meas.IVA_ID_MEASURE_S_av, MemoryMapDevice.IdReadSign.IdMeasure_S_av);
                M2Power.Cos = bufPrimary[(int)MemoryMapDevice.IdReadSign.IdMeasure_Cos_av];
                //Вторичка
                M2Power.PSec = bufSecond[(int)MemoryMapDevice.IdReadSign.IdMeasure_P_av] + " ";
                M2Power.QSec = bufSecond[(int)MemoryMapDevice.IdReadSign.IdMeasure_Q_av] + " ";
                M2Power.SSec = bufSecond[(int)MemoryMapDevice.IdReadSign.IdMeasure_S_av] + " ";
                M2Power.Freq = bufPrimary[(int)MemoryMapDevice.IdReadSign.IdMeasure_Freq_av];
            }
            else
            {
                isGood = false;
                return false;
            }

            // Only null is checked here, and only element 0 of each buffer is stored.
            var buffDI = Global.modbusClient.GetMemMap().GetDI();
            var buffDO = Global.modbusClient.GetMemMap().GetDO();
            if (buffDI != null && buffDO != null)
            {
                M2Power.DIMon = buffDI[0];
                M2Power.DOMon = buffDO[0];
            }
            else
            {
                isGood = false;
                return false;
            }


            // Counters are read only with Global.IsNewVer105; without it this section is skipped
            // and the method can still return true.
            if (Global.IsNewVer105)
            {
                var buffCounter = Global.modbusClient.GetMemMap().GetCounterPrimary();
                if (buffCounter != null && buffCounter.Length != 0)
                {
                    //Первичка
                    M2PowerDop[0].Val1 = (buffCounter[0] / 1000).ToString() + " кВт*ч";
                    M2PowerDop[0].Val2 = (buffCounter[1] / 1000).ToString() + " кВт*ч";
                    M2PowerDop[1].Val1 = (buffCounter[2] / 1000).ToString() + " квар*ч";
                    M2PowerDop[1].Val2 = (buffCounter[3] / 1000).ToString() + " квар*ч";
                    M2PowerDop[2].Val1 = (buffCounter[4] / 1000).ToString() + " кВА*ч";
                    M2PowerDop[2].Val2 = (buffCounter[5] / 1000).ToString() + " кВА*ч";
                }
                else
                {
                    isGood = false;
                    return false;
                }
            }
            // Reached only when every section above found its data, so this returns true.
            return isGood;
        }

        /// <summary>
        /// Reads the slot given by idReadSign, picks the Meas id from the name through
        /// GetIvaIdMeasure, and formats it with the AvtoDel, MulK and MulM flags plus U2n and
        /// PosSep from the settings. The ref parameters are only read.
        /// </summary>
        private string GetValueAos(ref Base_M3_SettingsModelView m3, ref float[] bufVal, string name, MemoryMapDevice.IdReadSign idReadSign)
        {
            return ConverterMeasure.get_meas_params(GetIvaIdMeasure(name), bufVal[(int)idReadSign],
                                                                  m3.AvtoDel.BoolActualValue,
                                                                  m3.MulK.BoolActualValue,
                                                                  m3.MulM.BoolActualValue,
                                                                  m3.U2n.Value,
                                                                  m3.PosSep.Value);
        }

        /// <summary>
        /// Same as GetValueAos except that the caller supplies the Meas id directly, as used for
        /// the power values.
        /// </summary>
        private string GetValueAosPower(ref Base_M3_SettingsModelView m3, ref float[] bufVal, Meas measId, MemoryMapDevice.IdReadSign idReadSign)
        {
            return ConverterMeasure.get_meas_params(measId, bufVal[(int)idReadSign],
                                                                  m3.AvtoDel.BoolActualValue,
                                                                  m3.MulK.BoolActualValue,
                                                                  m3.MulM.BoolActualValue,
                                                                  m3.U2n.Value,
                                                                  m3.PosSep.Value);
        }
    }
}
