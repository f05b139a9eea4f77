/*
 * Keeps the display state for a device measurement screen: voltage, current and power rows, total
 * power values, energy counters and digital I/O lists. The constructor builds the row lists in a
 * fixed name order. UpdateData then reads buffers from Global.modbusClient's memory map and writes
 * formatted values into those rows by position, so the order set by the Init methods must match
 * the buffer indexes used there. curTn and curTt hold the last applied Tn and Tt settings, so row
 * visibility is recomputed only when a setting changes. ReinitSettings resets both and rebuilds
 * the rows.
 */
using IRIS.Controls;
using IRIS.Model;
using IRIS.Utilites;
using Modbus.ModbusClientNS;
using NLog;
using OxyPlot;
using OxyPlot.Series;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using static IRIS.ViewModel.IrisNetViewModel;
using static Modbus.MemoryMap.MemoryMapDevice;
using MessageBox = System.Windows.MessageBox;

namespace IRIS.ModelView.IrisDin
{
    public class M2ModelView_IrisDin : Notifier
    {
        /// <summary>
        /// UАВ
        /// </summary>
        private BindingList<M2_ChannelData> m2U_;
        /// <summary>
        /// IА
        /// </summary>
        private BindingList<M2_ChannelData> m2I_;
        /// <summary>
        /// Активная мощность
        /// </summary>
        private BindingList<M2_ChannelData> m2P_;
        /// <summary>
        /// Мощности и cos Pav Q av
        /// </summary>
        private M2_Power m2Power_;
        /// <summary>
        /// Мощности и электроэнергия
        /// </summary>
        private BindingList<M2_PowerDop> m2PowerDop_;


     
        /// <summary>
        /// Both lists are created empty so bindings see a list from the start; each setter replaces
        /// the whole list and raises its own property name.
        /// </summary>
        private BindingList<M2_SimpleDiDoModel> BpDioList1_ = new BindingList<M2_SimpleDiDoModel>();
        private BindingList<M2_SimpleDiDoModel> BpDioList2_ = new BindingList<M2_SimpleDiDoModel>();
        public BindingList<M2_SimpleDiDoModel> BpDioList1
        {
            get
            {
                return BpDioList1_;
            }
            set
            {
                BpDioList1_ = value;
                NotifyPropertyChangedNew("BpDioList1");
            }
        }
        public BindingList<M2_SimpleDiDoModel> BpDioList2
        {
            get
            {
                return BpDioList2_;
            }
            set
            {
                BpDioList2_ = value;
                NotifyPropertyChangedNew("BpDioList2");
            }
        }
    
        /// <summary>
        /// Stays null until the DiDoModules setter assigns a collection.
        /// </summary>
        private ObservableCollection<M2_DiDoModule> diDoModules;

        public ObservableCollection<M2_DiDoModule> DiDoModules
        {
            get
            {
                return diDoModules;
            }
            set
            {
                diDoModules = value;
                NotifyPropertyChangedNew("DiDoModules");
            }
        }

        /// <summary>
        /// Коэффициент трансформации Tn для защит
        /// </summary>
        private int curTn = 2;
        /// <summary>
        /// TT_k1 для защит
        /// </summary>
        private int curTt = 2;
        /// <summary>
        /// The backing lists must exist before the Init calls, because the add methods append
        /// through the M2U, M2I and M2P properties. The name order fixed here is what UpdateData
        /// relies on when it addresses rows by index.
        /// </summary>
        public M2ModelView_IrisDin()
        {
            m2U_ = new BindingList<M2_ChannelData>();
            m2I_ = new BindingList<M2_ChannelData>();
            m2P_ = new BindingList<M2_ChannelData>();
            m2Power_ = new M2_Power();
            m2PowerDop_ = new BindingList<M2_PowerDop>();
            InitModel2U();
            InitModel2I();
            InitModel2P();
            InitModelCounter();
        }
        
       
        
        #region Поля доступа
        public BindingList<M2_PowerDop>  M2PowerDop
        {
            get
            {
                return m2PowerDop_;
            }
            set
            {
                m2PowerDop_ = value;
                NotifyPropertyChangedNew("M2PowerDop");
            }
        }
        public M2_Power M2Power
        {
            get
            {
                return m2Power_;
            }
            set
            {
                m2Power_ = value;
                NotifyPropertyChanged("M2Power");
            }
        }
        /// <summary>
        /// Each get builds a new list of the rows whose IsVisible is true. The rows are the same
        /// objects as in M2U, but adding to or removing from the returned list leaves m2U_
        /// unchanged. The setter replaces the full list, not a filtered one.
        /// </summary>
        public BindingList<M2_ChannelData> M2UFilter
        {
            get
            {
                return new BindingList<M2_ChannelData>(m2U_.Where(x => x.IsVisible).ToList());
            }
            set
            {
                m2U_ = value;
                NotifyPropertyChanged("M2U");
                NotifyPropertyChanged("M2UFilter");
            }
        }
        public BindingList<M2_ChannelData> M2U
        {
            get
            {
                return m2U_;
            }
            set
            {
                m2U_ = value;
                NotifyPropertyChanged("M2U");
                NotifyPropertyChanged("M2UFilter");
            }
        }

        /// <summary>
        /// Raises both the full and the filtered names, so views bound to M2UFilter re-run the
        /// visibility filter after IsVisible changes.
        /// </summary>
        public void UpdateM2U()
        {
            NotifyPropertyChanged("M2U");
            NotifyPropertyChanged("M2UFilter");
        }
        public void UpdateM2I()
        {
            NotifyPropertyChanged("M2I");
            NotifyPropertyChanged("M2IFilter");
        }
        public void UpdateM2P()
        {
            NotifyPropertyChanged("M2P");
            NotifyPropertyChanged("M2PFilter");
        }
        public void addM2U(string name)
        {
            var n1 = new M2_ChannelData(name);
            M2U.Add(n1);
        }
        /// <summary>
        /// Fixes the row indexes Ua=0, Ub=1, Uc=2, Uab=3, Ubc=4, Uca=5, 3U0=6, U2=7. UpdateData
        /// toggles rows 0 to 2 with Tn and writes row 7 from its own maximeter entry.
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
            addM2U("U2");
        }
        /// <summary>
        /// Resetting curTn and curTt to 2 makes the next UpdateData re-apply visibility for any Tn
        /// or Tt value other than 2. The rows are rebuilt with their default visibility, so only Ib
        /// расчёт starts hidden. The M2PowerDop counter rows and M2Power are left as they are.
        /// </summary>
        public void ReinitSettings()
        {
            curTn = 2;  //undef
            curTt = 2;
            M2U.Clear();
            InitModel2U();
            M2I.Clear();
            InitModel2I();
            M2P.Clear();
            InitModel2P();
            UpdateM2U();
            UpdateM2I();
            UpdateM2P();
        }
        /// <summary>
        /// Returns a fresh copy of only the visible current rows, built on every get in the same
        /// way as M2UFilter.
        /// </summary>
        public BindingList<M2_ChannelData> M2IFilter
        {
            get
            {
                return new BindingList<M2_ChannelData>(m2I_.Where(x => x.IsVisible).ToList());
            }
            set
            {
                m2I_ = value;
                NotifyPropertyChanged("M2I");
                NotifyPropertyChanged("M2IFilter");
            }
        }
        public BindingList<M2_ChannelData> M2I
        {
            get
            {
                return m2I_;
            }
            set
            {
                m2I_ = value;
                NotifyPropertyChanged("M2I");
            }
        }

        public void addM2I(string name)
        {
            var i1 = new M2_ChannelData(name);
            M2I.Add(i1);
        }
        /// <summary>
        /// Fixes the row indexes Ia=0, Ib=1, Ib расчёт=2, Ic=3, 3I0=4, I2=5; UpdateData switches
        /// rows 1, 2 and 4 with Tt.
        /// </summary>
        private void InitModel2I()
        {
            addM2I("Ia");
            addM2I("Ib");
            addM2I("Ib расчёт");
            addM2I("Ic");
            addM2I("3I0");
            addM2I("I2");

            // The Ib расчёт row starts hidden; UpdateData shows it only when Tt is 0.
            M2I[2].IsVisible = false;
        }
        public BindingList<M2_ChannelData> M2PFilter
        {
            get
            {
                return new BindingList<M2_ChannelData>(m2P_.Where(x => x.IsVisible).ToList());
            }
            set
            {
                m2P_ = value;
                NotifyPropertyChanged("M2P");
                NotifyPropertyChanged("M2PFilter");
            }
        }

        public BindingList<M2_ChannelData> M2P
        {
            get
            {
                return m2P_;
            }
            set
            {
                m2P_ = value;
                NotifyPropertyChanged("M2P");
            }
        }

        public void addM2P(string name)
        {
            var p1 = new M2_ChannelData(name);
            M2P.Add(p1);
        }
        private void InitModel2P()
        {
            addM2P("Pa");
            addM2P("Pb");
            addM2P("Pc");
            addM2P("Qa");
            addM2P("Qb");
            addM2P("Qc");
        }

        /// <summary>
        /// Three counter rows in the order Wp, Wq, Ws; UpdateData writes them by the indexes 0 to
        /// 2.
        /// </summary>
        private void InitModelCounter()
        {
            M2PowerDop.Add(new M2_PowerDop() { Name = "Wp" });
            M2PowerDop.Add(new M2_PowerDop() { Name = "Wq" });
            M2PowerDop.Add(new M2_PowerDop() { Name = "Ws" });
           
        }
        #endregion

        /// <summary>
        /// Fills M2Power with fixed sample values instead of reading the device and always returns
        /// true. The post-increment of i steps through the arrays: P gets 100, Q gets 1000 and S
        /// gets 10000, each formatted by the converter with m3.U2n. Cos gets 0.3 unformatted. The
        /// secondary values are plain ToString results, for example PSec = "100". m3 is only read.
        /// </summary>
        public bool UpdateDataTest(ref M3_SettingsModelView_IrisDin m3)
        {
            //    1.	при запросе показаний вкладки “Мощность и cos” на экран выводятся тестовые данные (имитация работы устройства):
            float[] values = { 100, 1000, 10000, 0.3f };
            float[] valuesSec = { 100, 1000, 10000 };
            
            int i = 0;
            M2Power.P = ConverterMeasureIrisDin.get_meas_params(MeasIrisDin.IRISDIN_ID_MEASURE_P_av, values[i++], true, false, false, m3.U2n.Value, 3);
            M2Power.Q = ConverterMeasureIrisDin.get_meas_params(MeasIrisDin.IRISDIN_ID_MEASURE_Q_av, values[i++], true, false, false, m3.U2n.Value, 3);
            M2Power.S = ConverterMeasureIrisDin.get_meas_params(MeasIrisDin.IRISDIN_ID_MEASURE_S_av, values[i++], true, false, false, m3.U2n.Value, 3);
            M2Power.Cos = values[i++];
            i = 0;
            M2Power.PSec = valuesSec[i++].ToString();
            M2Power.QSec = valuesSec[i++].ToString();
            M2Power.SSec = valuesSec[i++].ToString();
            return true;
        }

        /// <summary>
        /// Picks the measurement kind that the converter uses to format a value. Names as built by
        /// the Init methods map to the upper-case ids. Names passed through ToLower map to the
        /// lower-case ids, which is how UpdateData tells secondary values from primary ones. For
        /// example "Ib расчёт" gives Ia_av, while "ib расчёт" gives ia_av. Voltage names share the
        /// Uab kind and current names share the Ia kind; 3U0 has its own.
        /// </summary>
        public MeasIrisDin GetIrisDinIdMeasure(string name)
        {
            switch (name)
            {
                case "Ua":
                    return MeasIrisDin.IRISDIN_ID_MEASURE_Uab_av;
                case "Ub":
                    return MeasIrisDin.IRISDIN_ID_MEASURE_Uab_av;
                case "Uc":
                    return MeasIrisDin.IRISDIN_ID_MEASURE_Uab_av;
                case "Uab":
                    return MeasIrisDin.IRISDIN_ID_MEASURE_Uab_av;
                case "Ubc":
                    return MeasIrisDin.IRISDIN_ID_MEASURE_Uab_av;
                case "Uca":
                    return MeasIrisDin.IRISDIN_ID_MEASURE_Uab_av;
                case "3U0":
                    return MeasIrisDin.IRISDIN_ID_MEASURE_3U0_av;
                case "Ia":
                    return MeasIrisDin.IRISDIN_ID_MEASURE_Ia_av;
                case "Ib":
                    return MeasIrisDin.IRISDIN_ID_MEASURE_Ia_av;
                case "Ib расчёт":
                    return MeasIrisDin.IRISDIN_ID_MEASURE_Ia_av;
                case "Ic":
                    return MeasIrisDin.IRISDIN_ID_MEASURE_Ia_av;
                case "3I0":
                    return MeasIrisDin.IRISDIN_ID_MEASURE_Ia_av;



                case "ua":
                    return MeasIrisDin.IRISDIN_ID_MEASURE_uab_av;
                case "ub":
                    return MeasIrisDin.IRISDIN_ID_MEASURE_uab_av;
                case "uc":
                    return MeasIrisDin.IRISDIN_ID_MEASURE_uab_av;
                case "uab":
                    return MeasIrisDin.IRISDIN_ID_MEASURE_uab_av;
                case "ubc":
                    return MeasIrisDin.IRISDIN_ID_MEASURE_uab_av;
                case "uca":
                    return MeasIrisDin.IRISDIN_ID_MEASURE_uab_av;
                case "3u0":
                    return MeasIrisDin.IRISDIN_ID_MEASURE_uab_av;
                case "ia":
                    return MeasIrisDin.IRISDIN_ID_MEASURE_ia_av;
                case "ib":
                    return MeasIrisDin.IRISDIN_ID_MEASURE_ia_av;
                case "ib расчёт":
                    return MeasIrisDin.IRISDIN_ID_MEASURE_ia_av;
                case "ic":
                    return MeasIrisDin.IRISDIN_ID_MEASURE_ia_av;
                case "3i0":
                    return MeasIrisDin.IRISDIN_ID_MEASURE_ia_av;
                case "U2":
                    return MeasIrisDin.IRISDIN_ID_MEASURE_Uab_av;
                case "u2":
                    return MeasIrisDin.IRISDIN_ID_MEASURE_uab_av;
                case "I2":
                    return MeasIrisDin.IRISDIN_ID_MEASURE_Ia_av;
                case "i2":
                    return MeasIrisDin.IRISDIN_ID_MEASURE_ia_av;
            }

            // Any name not listed, including the power row names, falls back to the Uab kind.
            return MeasIrisDin.IRISDIN_ID_MEASURE_Uab_av;
        }

        /// <summary>
        /// Runs in sequence: visibility from Tn and Tt, then maximeters, then current values and
        /// power, then counters. On the first empty or null buffer it returns false at once.
        /// Sections already done keep their new values, and the later sections keep their old ones.
        /// </summary>
        public bool UpdateData(ref M3_SettingsModelView_IrisDin m3)
        {
            bool isreadsucsess = true;
            #region ТН
            // Tn equal to 0 hides the phase voltage rows Ua, Ub and Uc; any other value shows
            // them. The check against curTn means these IsVisible flags are only written when the
            // setting changes.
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
            // Called on every pass, so the filtered voltage view is rebuilt each cycle even when
            // Tn has not changed.
            UpdateM2U();
            #endregion
            #region ТТ
            // Tt equal to 0 hides Ib and 3I0 and shows Ib расчёт; any other value does the
            // reverse. Example: when Tt changes from 2 to 0, the visible current rows become Ia,
            // Ib расчёт, Ic and I2.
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
            #endregion
            #region Max, Cur "Текущие измерения"
            // Entries are read by fixed positions up to 13, so the list needs at least 14 entries.
            // Each entry supplies a primary value, a secondary value and a time.
            var maxBufs = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetMaximetrs();//здесь идет получение максиметров
            if (maxBufs != null && maxBufs.Count > 0)
            {
                // M2I.Count - 1 is 5, so this loop fills current rows 0 to 4 from maxBufs[0..4].
                // Row 4 (3I0) is then overwritten from maxBufs[11], and row 5 (I2) is filled from
                // maxBufs[12].
                for (int i = 0; i < M2I.Count - 1; i++)
                {
                    // The primary value is formatted with the kind for the row name as built, and
                    // the secondary value with the kind for the lower-cased name. Both use m3.U2n
                    // and the same fixed arguments.
                    M2I[i].ValMax1 = ConverterMeasureIrisDin.get_meas_params(GetIrisDinIdMeasure(M2I[i].Name), maxBufs[i].primaryVal, true, false, false, m3.U2n.Value, 3);
                    M2I[i].ValMax2 = ConverterMeasureIrisDin.get_meas_params(GetIrisDinIdMeasure(M2I[i].Name.ToLower()), maxBufs[i].secondaryVal, true, false, false, m3.U2n.Value, 3);

                    M2I[i].SetCreateTimeOsc(maxBufs[i].dateTime);
                }
                M2I[4].ValMax1 = ConverterMeasureIrisDin.get_meas_params(GetIrisDinIdMeasure(M2I[4].Name), maxBufs[11].primaryVal, true, false, false, m3.U2n.Value, 3);
                M2I[4].ValMax2 = ConverterMeasureIrisDin.get_meas_params(GetIrisDinIdMeasure(M2I[4].Name.ToLower()), maxBufs[11].secondaryVal, true, false, false, m3.U2n.Value, 3);
                M2I[4].SetCreateTimeOsc(maxBufs[11].dateTime);
                M2I[5].ValMax1 = ConverterMeasureIrisDin.get_meas_params(GetIrisDinIdMeasure(M2I[5].Name), maxBufs[12].primaryVal, true, false, false, m3.U2n.Value, 3);
                M2I[5].ValMax2 = ConverterMeasureIrisDin.get_meas_params(GetIrisDinIdMeasure(M2I[5].Name.ToLower()), maxBufs[12].secondaryVal, true, false, false, m3.U2n.Value, 3);
                M2I[5].SetCreateTimeOsc(maxBufs[12].dateTime);
                // Voltage row i takes maxBufs[i + 4], so Ua reads entry 4 and Uca (row 5) reads
                // entry 9. Row 7 (U2) reads entry 11 in the loop and is then overwritten from
                // entry 13.
                for (int i = 0; i < M2U.Count; i++)
                {
                    M2U[i].ValMax1 = ConverterMeasureIrisDin.get_meas_params(GetIrisDinIdMeasure(M2U[i].Name), maxBufs[i + 4].primaryVal, true, false, false, m3.U2n.Value, 3);
                    M2U[i].ValMax2 = ConverterMeasureIrisDin.get_meas_params(GetIrisDinIdMeasure(M2U[i].Name.ToLower()), maxBufs[i + 4].secondaryVal, true, false, false, m3.U2n.Value, 3);

                    M2U[i].SetCreateTimeOsc(maxBufs[i + 4].dateTime);
                }
                M2U[7].ValMax1 = ConverterMeasureIrisDin.get_meas_params(GetIrisDinIdMeasure(M2U[7].Name), maxBufs[13].primaryVal, true, false, false, m3.U2n.Value, 3);
                M2U[7].ValMax2 = ConverterMeasureIrisDin.get_meas_params(GetIrisDinIdMeasure(M2U[7].Name.ToLower()), maxBufs[13].secondaryVal, true, false, false, m3.U2n.Value, 3);
                M2U[7].SetCreateTimeOsc(maxBufs[13].dateTime);
            }
            else
            {
                // Leaves the current values, power and counters from the previous successful read
                // in place.
                isreadsucsess = false;
                return false;
            }




            // Both arrays are indexed by casting IdIrisDinReadSign values to int. Each must
            // therefore reach the largest index used below, including coseffic and Freq.
            float[] bufCur = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAOSPrimary();
            float[] bufCur2 = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAOSSecondary();
            if (bufCur != null && bufCur2 != null && bufCur.Length != 0 && bufCur2.Length != 0)
            {
                int i = 0;
                // List order is Ua, Ub, Uc, Uab, Ubc, Uca: the first three rows are filled
                // from U_a, U_b and U_c and the next three from U_ab, U_bc and U_ca. The name
                // picks the format kind.
                M2U[i].ValCur1 = GetValueAos(ref m3, ref bufCur, M2U[i].Name, IdIrisDinReadSign.U_a);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref bufCur2, M2U[i].Name.ToLower(), IdIrisDinReadSign.U_a);
                i++;
                M2U[i].ValCur1 = GetValueAos(ref m3, ref bufCur, M2U[i].Name, IdIrisDinReadSign.U_b);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref bufCur2, M2U[i].Name.ToLower(), IdIrisDinReadSign.U_b);
                i++;
                M2U[i].ValCur1 = GetValueAos(ref m3, ref bufCur, M2U[i].Name, IdIrisDinReadSign.U_c);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref bufCur2, M2U[i].Name.ToLower(), IdIrisDinReadSign.U_c);
                i++;
                M2U[i].ValCur1 = GetValueAos(ref m3, ref bufCur, M2U[i].Name, IdIrisDinReadSign.U_ab);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref bufCur2, M2U[i].Name.ToLower(), IdIrisDinReadSign.U_ab);
                i++;
                M2U[i].ValCur1 = GetValueAos(ref m3, ref bufCur, M2U[i].Name, IdIrisDinReadSign.U_bc);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref bufCur2, M2U[i].Name.ToLower(), IdIrisDinReadSign.U_bc);
                i++;
                M2U[i].ValCur1 = GetValueAos(ref m3, ref bufCur, M2U[i].Name, IdIrisDinReadSign.U_ca);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref bufCur2, M2U[i].Name.ToLower(), IdIrisDinReadSign.U_ca);
                i++;
                M2U[i].ValCur1 = GetValueAos(ref m3, ref bufCur, M2U[i].Name, IdIrisDinReadSign.U_0);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref bufCur2, M2U[i].Name.ToLower(), IdIrisDinReadSign.U_0);
                i++;
                M2U[i].ValCur1 = GetValueAos(ref m3, ref bufCur, M2U[i].Name, IdIrisDinReadSign.U_2);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref bufCur2, M2U[i].Name.ToLower(), IdIrisDinReadSign.U_2);

                //ток
                i = 0;
                // Current rows follow the InitModel2I order. Ib расчёт (row 2) is read from the
                // I_b_mod slot, and the ToLower name again selects the secondary format.
                M2I[i].ValCur1 = GetValueAos(ref m3, ref bufCur, M2I[i].Name, IdIrisDinReadSign.I_a);
                M2I[i].ValCur2 = GetValueAos(ref m3, ref bufCur2, M2I[i].Name.ToLower(), IdIrisDinReadSign.I_a);
                i++;
                M2I[i].ValCur1 = GetValueAos(ref m3, ref bufCur, M2I[i].Name, IdIrisDinReadSign.I_b);
                M2I[i].ValCur2 = GetValueAos(ref m3, ref bufCur2, M2I[i].Name.ToLower(), IdIrisDinReadSign.I_b);
                i++;
                M2I[i].ValCur1 = GetValueAos(ref m3, ref bufCur, M2I[i].Name, IdIrisDinReadSign.I_b_mod);
                M2I[i].ValCur2 = GetValueAos(ref m3, ref bufCur2, M2I[i].Name.ToLower(), IdIrisDinReadSign.I_b_mod);
                i++;
                M2I[i].ValCur1 = GetValueAos(ref m3, ref bufCur, M2I[i].Name, IdIrisDinReadSign.I_c);
                M2I[i].ValCur2 = GetValueAos(ref m3, ref bufCur2, M2I[i].Name.ToLower(), IdIrisDinReadSign.I_c);
                i++;
                M2I[i].ValCur1 = GetValueAos(ref m3, ref bufCur, M2I[i].Name, IdIrisDinReadSign.I_0);
                M2I[i].ValCur2 = GetValueAos(ref m3, ref bufCur2, M2I[i].Name.ToLower(), IdIrisDinReadSign.I_0);
                i++;
                M2I[i].ValCur1 = GetValueAos(ref m3, ref bufCur, M2I[i].Name, IdIrisDinReadSign.I_2);
                M2I[i].ValCur2 = GetValueAos(ref m3, ref bufCur2, M2I[i].Name.ToLower(), IdIrisDinReadSign.I_2);

                // Power values use fixed measurement kinds instead of row names. Primary P, Q and
                // S come from bufCur and the Sec values come from bufCur2.
                M2Power.P = GetValueAosPower(ref m3, ref bufCur, MeasIrisDin.IRISDIN_ID_MEASURE_P_av, IdIrisDinReadSign.P_av);
                M2Power.Q = GetValueAosPower(ref m3, ref bufCur, MeasIrisDin.IRISDIN_ID_MEASURE_Q_av, IdIrisDinReadSign.Q_av);
                M2Power.S = GetValueAosPower(ref m3, ref bufCur, MeasIrisDin.IRISDIN_ID_MEASURE_S_av, IdIrisDinReadSign.S_av);
                // Cos and Freq are taken as raw primary buffer values without passing through the
                // converter.
                M2Power.Cos = bufCur[(int)IdIrisDinReadSign.coseffic];

                M2Power.PSec = GetValueAosPower(ref m3, ref bufCur2, MeasIrisDin.IRISDIN_ID_MEASURE_P_av, IdIrisDinReadSign.P_av);
                M2Power.QSec = GetValueAosPower(ref m3, ref bufCur2, MeasIrisDin.IRISDIN_ID_MEASURE_Q_av, IdIrisDinReadSign.Q_av);
                M2Power.SSec = GetValueAosPower(ref m3, ref bufCur2, MeasIrisDin.IRISDIN_ID_MEASURE_S_av, IdIrisDinReadSign.S_av);

                M2Power.Freq = bufCur[(int)IdIrisDinReadSign.Freq];
               
            }
            else
            {
                isreadsucsess = false;
                return false;
            }
            #endregion
            #region Счетчики
            // Every counter value is divided by 1000 and formatted with "n0", which adds group
            // separators and no decimals; commas are then replaced by spaces. For example, 2500000
            // becomes 2500 and then "2,500" under a comma-grouping culture, giving "2 500 кВт*ч".
            var bufCounter = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetCounterPrimary();
            if (bufCounter != null && bufCounter.Length != 0)
            {
                // Val1 and Val2 hold the plus and minus counters for Wp and Wq; for Ws they hold
                // WattFull and WattFull2.
                M2PowerDop[0].Val1 = (bufCounter[(int)Counters.wattPlus] / 1000).ToString("n0").Replace(",", " ") + " кВт*ч";
                M2PowerDop[0].Val2 = (bufCounter[(int)Counters.wattMinus] / 1000).ToString("n0").Replace(",", " ") + " кВт*ч";
                M2PowerDop[1].Val1 = (bufCounter[(int)Counters.reactiveWattPlus] / 1000).ToString("n0").Replace(",", " ") + " квар*ч";
                M2PowerDop[1].Val2 = (bufCounter[(int)Counters.reactiveWattMinus] / 1000).ToString("n0").Replace(",", " ") + " квар*ч";
                M2PowerDop[2].Val1 = (bufCounter[(int)Counters.WattFull] / 1000).ToString("n0").Replace(",", " ") + " кВА*ч";
                M2PowerDop[2].Val2 = (bufCounter[(int)Counters.WattFull2] / 1000).ToString("n0").Replace(",", " ") + " кВА*ч";
            }
            else
            {
                isreadsucsess = false;
                return false;
            }
            #endregion
            // Only reached after all three reads succeed, so the value returned here is true.
            return isreadsucsess;
        }

        #region Функции получения значений
        /// <summary>
        /// Reads bufVal at the slot given by idReadSign and formats it with the kind chosen from
        /// name. For example, "ua" with U_a formats bufVal[(int)U_a] as the uab kind. Both ref
        /// parameters are only read.
        /// </summary>
        private string GetValueAos(ref M3_SettingsModelView_IrisDin m3, ref float[] bufVal, string name, IdIrisDinReadSign idReadSign)
        {
            return ConverterMeasureIrisDin.get_meas_params(GetIrisDinIdMeasure(name), bufVal[(int)idReadSign], true, false, false, m3.U2n.Value, 3);

        }
        /// <summary>
        /// Does the same as GetValueAos, but the caller passes the measurement kind directly
        /// instead of a row name.
        /// </summary>
        private string GetValueAosPower(ref M3_SettingsModelView_IrisDin m3, ref float[] bufVal, MeasIrisDin measId, IdIrisDinReadSign idReadSign)
        {
            return ConverterMeasureIrisDin.get_meas_params(measId, bufVal[(int)idReadSign], true, false, false, m3.U2n.Value, 3);

        }
        #endregion

        /// <summary>
        /// A named group of two I/O row lists. Both lists start empty, and the setters replace a
        /// whole list and raise its property name.
        /// </summary>
        public class M2_DiDoModule : Notifier
        {
            private string name;

            public string Name
            {
                get => name;
                set
                {
                    name = value;
                    NotifyPropertyChangedNew("Name");
                }
            }

            private ObservableCollection<M2_SimpleDiDoModel> dioModels1 = new ObservableCollection<M2_SimpleDiDoModel>();

            public ObservableCollection<M2_SimpleDiDoModel> DioModels1
            {
                get => dioModels1;
                set
                {
                    dioModels1 = value;
                    NotifyPropertyChangedNew("DioModels1");
                }
            }


            private ObservableCollection<M2_SimpleDiDoModel> dioModels2 = new ObservableCollection<M2_SimpleDiDoModel>();

            public ObservableCollection<M2_SimpleDiDoModel> DioModels2
            {
                get => dioModels2;
                set
                {
                    dioModels2 = value;
                    NotifyPropertyChangedNew("DioModels2");
                }
            }
        }
    }
}
