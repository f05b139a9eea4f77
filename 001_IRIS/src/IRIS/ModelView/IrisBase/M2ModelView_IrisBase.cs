/*
 * Holds the voltage, current, power and energy-counter data that the screen binds to, and
 * refreshes it from the Modbus memory map. The constructor builds fixed lists of eight voltage
 * channels, six current channels and three counters, and UpdateData addresses them by position, so
 * the order in the Init methods is part of the contract. UpdateData first sets channel visibility
 * from m3.Tn and m3.Tt, then fills maximeter values, current primary and secondary readings,
 * power, M2Power.DIMon and M2Power.DOMon, and counters. Most readings are turned into display text
 * by ConverterMeasureIrisBase using the settings carried by m3. The Filter properties expose only
 * the visible channels and are rebuilt on every read, and UpdateM2U and UpdateM2I raise the
 * notifications that make bindings re-read them.
 */
using System.ComponentModel;
using System.Linq;
using IRIS.Model;
using IRIS.Utilites;
using static Modbus.MemoryMap.MemoryMapDevice;

namespace IRIS.ModelView.IrisBase
{
    public class M2ModelView_IrisBase : Notifier
    {
        /// <summary>
        /// Last applied values of m3.Tn.Value and m3.Tt.Value; UpdateData changes visibility only
        /// when the incoming value differs from these. The starting value 2 makes the first call
        /// apply visibility whenever the device reports any other value, and ReinitSettings
        /// restores 2 for the same reason.
        /// </summary>
        private int curTn = 2, curTt = 2;

        /// <summary>
        /// Внутреннее хранилище напряжений
        /// </summary>
        private BindingList<M2_ChannelData> m2U_;

        /// <summary>
        /// Внутреннее хранилище токов
        /// </summary>
        private BindingList<M2_ChannelData> m2I_;

        /// <summary>
        /// Внутреннее хранилище мощностей
        /// </summary>
        private M2_Power m2Power_;

        /// <summary>
        /// Внутреннее хранилище дополнительной информации о мощности и счетчикам
        /// </summary>
        private BindingList<M2_PowerDop> m2PowerDop_;

        public M2ModelView_IrisBase()
        {
            // The lists must exist before the Init methods run, because those methods add through
            // the M2U, M2I and M2PowerDop getters, which return these fields.
            m2U_ = new BindingList<M2_ChannelData>();
            m2I_ = new BindingList<M2_ChannelData>();

            m2Power_ = new M2_Power();
            m2PowerDop_ = new BindingList<M2_PowerDop>();

            // After these calls M2U holds Ua to U2 at indices 0–7, M2I holds Ia to I2 at indices
            // 0–5 with the computed Ib at index 2 hidden, and M2PowerDop holds Wp, Wq and Ws at
            // 0–2.
            InitModel2U();
            InitModel2I();
            InitModelCounter();
        }

        /// <summary>
        /// Доп-ая инфо по мощности (напряжение пров-ии и пр ) и счетчики
        /// </summary>
        public BindingList<M2_PowerDop> M2PowerDop
        {
            get { return m2PowerDop_; }
            set 
            { 
                m2PowerDop_ = value; 
                NotifyPropertyChangedNew(nameof(M2PowerDop)); 
            }
        }

        /// <summary>
        /// Класс для защит входа/выхода сухие контакты
        /// </summary>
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
        /// Список для хранения всех значение напр-ия которые отображаютс на экране
        /// </summary>
        public BindingList<M2_ChannelData> M2UFilter
        {
            // Builds a new BindingList of the channels whose IsVisible is true on every read. The
            // channel objects are shared with M2U, so value changes show in both, but adding to or
            // removing from the returned list leaves the storage untouched. Example: with
            // m3.Tn.Value 0, Ua, Ub and Uc are hidden, and the list starts at Uab.
            get { return new BindingList<M2_ChannelData>(m2U_.Where(x => x.IsVisible).ToList()); }
            set
            { 
                // Assigning replaces the whole voltage storage with the given list, not only its
                // visible part, and notifies both views.
                m2U_ = value; 
                NotifyPropertyChanged(nameof(M2U)); 
                NotifyPropertyChanged(nameof(M2UFilter)); 
            }
        }

        /// <summary>
        /// Список для хранения всех значение напр-ия
        /// </summary>
        public BindingList<M2_ChannelData> M2U
        {
            get { return m2U_; }
            set { 
                m2U_ = value; 
                NotifyPropertyChanged(nameof(M2U));
                NotifyPropertyChanged(nameof(M2UFilter));
            }
        }

        /// <summary>
        /// Bindings to the filter must be told to re-read, because its getter builds a new list
        /// each time; call this after changing values or IsVisible of voltage channels.
        /// </summary>
        public void UpdateM2U()
        {
            NotifyPropertyChanged(nameof(M2U));
            NotifyPropertyChanged(nameof(M2UFilter));
        }

        public void UpdateM2I()
        {
            NotifyPropertyChanged(nameof(M2I));
            NotifyPropertyChanged(nameof(M2IFilter));
        }

        #region Инициализация основной информации по каналу напр-ия

        /// <summary>
        /// The name becomes the channel's Name, which later selects the conversion kind in
        /// GetIrisBaseIdMeasure, so it must match one of its cases or the Uab kind is used.
        /// </summary>
        public void addM2U(string name)
        {
            M2_ChannelData m2 = new M2_ChannelData(name);
            M2U.Add(m2);
        }

        /// <summary>
        /// This order fixes indices 0–7, which UpdateData relies on for visibility (0–2), for
        /// maximeter entries (i + 4, and 13 for index 7) and for current readings.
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
        /// Для смены устройства
        /// </summary>
        public void ReinitSettings()
        {
            // Resetting to 2 makes the next UpdateData apply the new device's settings to the
            // rebuilt channels.
            curTn = 2;
            curTt = 2;

            // Clearing and re-adding in place keeps the same BindingList instances, so existing
            // bindings to M2U and M2I stay attached; the counter list is left as it is.
            M2U.Clear();
            InitModel2U();

            M2I.Clear();
            InitModel2I();

            UpdateM2U();
            UpdateM2I();
        }

        #endregion

        /// <summary>
        /// Список для хранения всех значений тока которые отображаются на экране
        /// </summary>
        public BindingList<M2_ChannelData> M2IFilter
        {
            // Built anew on each read from the current channels whose IsVisible is true, like
            // M2UFilter; call UpdateM2I so bindings pick up visibility changes.
            get { return new BindingList<M2_ChannelData>(m2I_.Where(x => x.IsVisible).ToList()); }
            set
            { 
                m2I_ = value; 
                NotifyPropertyChanged(nameof(M2I)); 
                NotifyPropertyChanged(nameof(M2IFilter)); 
            }
        }

        /// <summary>
        /// Список для хранения всех значений тока
        /// </summary>
        public BindingList<M2_ChannelData> M2I
        {
            get
            {
                return m2I_;
            }

            // This setter raises a change only for M2I; call UpdateM2I when views bound to
            // M2IFilter must refresh too.
            set { 
                m2I_ = value; 
                NotifyPropertyChanged(nameof(M2I));
            }
        }

        #region Инициализация основной информации по каналу тока

        public void addM2I(string name)
        {
            M2_ChannelData m2 = new M2_ChannelData(name);
            M2I.Add(m2);
        }

        /// <summary>
        /// This order fixes indices 0–5 used by UpdateData. Index 2, the computed Ib, starts hidden
        /// and is shown only when m3.Tt.Value is 0.
        /// </summary>
        private void InitModel2I()
        {
            addM2I("Ia");
            addM2I("Ib");
            addM2I("Ib расчёт");
            addM2I("Ic");
            addM2I("3I0");
            addM2I("I2");
            M2I[2].IsVisible = false;
        }

        #endregion

        /// <summary>
        /// Indices 0–2 receive the counter pairs counters[0..1], [2..3] and [4..5] in UpdateData.
        /// </summary>
        private void InitModelCounter()
        {
            M2PowerDop.Add(new M2_PowerDop { Name = "Wp" });
            M2PowerDop.Add(new M2_PowerDop { Name = "Wq" });
            M2PowerDop.Add(new M2_PowerDop { Name = "Ws" });
        }

        /// <summary>
        /// Заполняем информацию  Напряжения, токи  для тестирования
        /// </summary>
        /// <returns></returns>
        public bool UpdateDataTest(ref Base_M3_SettingsModelView m3)
        {
            float[] arrData = new float[4]
            { 
                100, 1000, 10000,
                0.3f 
            };

            float[] arrDataKORECT = new float[3]
            { 
                100, 1000, 10000 
            };

            // P, Q and S take the first three values through the same converter and settings as
            // live data, while Cos takes the fourth value as is.
            int i = 0;
            M2Power.P = ConverterMeasureIrisBase.get_meas_params(MeasIrisBase.IRIS_BASE_ID_MEASURE_P_av, arrData[i++], m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
            M2Power.Q = ConverterMeasureIrisBase.get_meas_params(MeasIrisBase.IRIS_BASE_ID_MEASURE_Q_av, arrData[i++], m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
            M2Power.S = ConverterMeasureIrisBase.get_meas_params(MeasIrisBase.IRIS_BASE_ID_MEASURE_S_av, arrData[i++], m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
            M2Power.Cos = arrData[i++];

            // Secondary power is set to the plain ToString of each value without conversion, so
            // 100 becomes "100"; the method always returns true.
            i = 0;
            M2Power.PSec = arrDataKORECT[i++].ToString();
            M2Power.QSec = arrDataKORECT[i++].ToString();
            M2Power.SSec = arrDataKORECT[i++].ToString();

            return true;
        }

        /// <summary>
        /// Получаем индекс измерений , которая нужна для конвертоции в читабельную физическую величину
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public MeasIrisBase GetIrisBaseIdMeasure(string name)
        {
            // Matching is exact and case-sensitive. Names as added by the Init methods select the
            // kinds used for ValMax1 and ValCur1, and the lower-cased forms that callers pass for
            // ValMax2 and ValCur2 select the lower-case kinds. Example: "Ib расчёт" gives Ia_av,
            // and "ib расчёт" gives ia_av.
            switch (name)
            {
                case "Ua": return MeasIrisBase.IRIS_BASE_ID_MEASURE_Uab_av;
                case "Ub": return MeasIrisBase.IRIS_BASE_ID_MEASURE_Uab_av;
                case "Uc": return MeasIrisBase.IRIS_BASE_ID_MEASURE_Uab_av;
                case "Uab": return MeasIrisBase.IRIS_BASE_ID_MEASURE_Uab_av;
                case "Ubc": return MeasIrisBase.IRIS_BASE_ID_MEASURE_Uab_av;
                case "Uca": return MeasIrisBase.IRIS_BASE_ID_MEASURE_Uab_av;
                // 3U0 has its own kind for the first value, but its lower-case form "3u0" maps to
                // uab_av like the other voltages.
                case "3U0": return MeasIrisBase.IRIS_BASE_ID_MEASURE_3U0_av;

                case "Ia": return MeasIrisBase.IRIS_BASE_ID_MEASURE_Ia_av;
                case "Ib": return MeasIrisBase.IRIS_BASE_ID_MEASURE_Ia_av;
                case "Ib расчёт": return MeasIrisBase.IRIS_BASE_ID_MEASURE_Ia_av;
                case "Ic": return MeasIrisBase.IRIS_BASE_ID_MEASURE_Ia_av;
                case "3I0": return MeasIrisBase.IRIS_BASE_ID_MEASURE_Ia_av;


                case "ua": return MeasIrisBase.IRIS_BASE_ID_MEASURE_uab_av;
                case "ub": return MeasIrisBase.IRIS_BASE_ID_MEASURE_uab_av;
                case "uc": return MeasIrisBase.IRIS_BASE_ID_MEASURE_uab_av;
                case "uab": return MeasIrisBase.IRIS_BASE_ID_MEASURE_uab_av;
                case "ubc": return MeasIrisBase.IRIS_BASE_ID_MEASURE_uab_av;
                case "uca": return MeasIrisBase.IRIS_BASE_ID_MEASURE_uab_av;
                case "3u0": return MeasIrisBase.IRIS_BASE_ID_MEASURE_uab_av;

                case "ia": return MeasIrisBase.IRIS_BASE_ID_MEASURE_ia_av;
                case "ib": return MeasIrisBase.IRIS_BASE_ID_MEASURE_ia_av;
                case "ib расчёт": return MeasIrisBase.IRIS_BASE_ID_MEASURE_ia_av;
                case "ic": return MeasIrisBase.IRIS_BASE_ID_MEASURE_ia_av;
                case "3i0": return MeasIrisBase.IRIS_BASE_ID_MEASURE_ia_av;

                //Обратная последовательность
                case "U2": return MeasIrisBase.IRIS_BASE_ID_MEASURE_Uab_av;
                case "u2": return MeasIrisBase.IRIS_BASE_ID_MEASURE_uab_av;

                case "I2": return MeasIrisBase.IRIS_BASE_ID_MEASURE_Ia_av;
                case "i2": return MeasIrisBase.IRIS_BASE_ID_MEASURE_ia_av;
            }

            // Any name not listed, in either case, falls back to the Uab kind.
            return MeasIrisBase.IRIS_BASE_ID_MEASURE_Uab_av;
        }

        /// <summary>
        /// Заполняем информацию  Напряжения, токи
        /// </summary>
        /// <returns></returns>
        public bool UpdateData(ref M3_SettingsModelView_IrisBase m3)
        {
            // Sections run in order, and the method returns false at the first data source that is
            // missing. Sections already finished keep their new values, so a false result can
            // leave the view partly updated. res is changed only just before returning false, so
            // reaching the end returns true.
            bool res = true;

            #region Видимость по номиналам ТТ

            // With m3.Tn.Value 0, channels 0–2 (Ua, Ub, Uc) are hidden; with any other value they
            // are shown.
            if (curTn != m3.Tn.Value)
            {
                if (m3.Tn.Value == 0) /* Номинал 100*/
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
            // This call runs on every poll and not only on a change, so voltage bindings re-read
            // after each update; when the value changed it runs twice.
            UpdateM2U();

            // Example: with m3.Tt.Value 0, Ia, the computed Ib, Ic and I2 are visible and Ib and
            // 3I0 are hidden; with any other value Ib and 3I0 are shown and the computed Ib is
            // hidden.
            if (curTt != m3.Tt.Value)
            {
                if (m3.Tt.Value == 0) /* Номинал 100*/
                {
                    M2I[1].IsVisible = false;
                    M2I[2].IsVisible = true; //Ib = Ia+Ic расчетный параметр.
                    M2I[4].IsVisible = false;
                }
                else
                {
                    M2I[1].IsVisible = true;
                    M2I[2].IsVisible = false; //Ib = Ia+Ic расчетный параметр.
                    M2I[4].IsVisible = true;
                }
                curTt = m3.Tt.Value;
            }
            UpdateM2I();
            #endregion


            #region Измерения

            // Only null and Count > 0 are checked, but entries up to index 13 are read, so the
            // list must hold at least 14 entries.
            var measMaximetr = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetMaximetrs();

            if (measMaximetr != null && measMaximetr.Count > 0)
            {
                // The loop stops at M2I.Count - 1 and fills M2I 0–4 from maximeter entries 0–4.
                // M2I 4 and 5 are then set from entries 11 and 12, which replaces what the loop
                // wrote to index 4.
                for (int i = 0; i < M2I.Count - 1; i++)
                {
                    // Each value goes through ConverterMeasureIrisBase with the kind from the
                    // channel name: the name as is for primaryVal and lower-cased for
                    // secondaryVal, together with the AvtoDel, MulK, MulM, U2n and PosSep settings
                    // from m3.
                    M2I[i].ValMax1 = ConverterMeasureIrisBase.get_meas_params(GetIrisBaseIdMeasure(M2I[i].Name), measMaximetr[i].primaryVal, m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
                    M2I[i].ValMax2 = ConverterMeasureIrisBase.get_meas_params(GetIrisBaseIdMeasure(M2I[i].Name.ToLower()), measMaximetr[i].secondaryVal, m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
                    M2I[i].SetCreateTimeOsc(measMaximetr[i].dateTime);
                }
                M2I[4].ValMax1 = ConverterMeasureIrisBase.get_meas_params(GetIrisBaseIdMeasure(M2I[4].Name), measMaximetr[11].primaryVal, m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
                M2I[4].ValMax2 = ConverterMeasureIrisBase.get_meas_params(GetIrisBaseIdMeasure(M2I[4].Name.ToLower()), measMaximetr[11].secondaryVal, m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
                M2I[4].SetCreateTimeOsc(measMaximetr[11].dateTime);

                M2I[5].ValMax1 = ConverterMeasureIrisBase.get_meas_params(GetIrisBaseIdMeasure(M2I[5].Name), measMaximetr[12].primaryVal, m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
                M2I[5].ValMax2 = ConverterMeasureIrisBase.get_meas_params(GetIrisBaseIdMeasure(M2I[5].Name.ToLower()), measMaximetr[12].secondaryVal, m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
                M2I[5].SetCreateTimeOsc(measMaximetr[12].dateTime);

                // Voltage channel i reads maximeter entry i + 4, so Ua to U2 use entries 4–11;
                // index 7 is then rewritten from entry 13.
                for (int i = 0; i < M2U.Count; i++)
                {
                    M2U[i].ValMax1 = ConverterMeasureIrisBase.get_meas_params(GetIrisBaseIdMeasure(M2U[i].Name), measMaximetr[i + 4].primaryVal, m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
                    M2U[i].ValMax2 = ConverterMeasureIrisBase.get_meas_params(GetIrisBaseIdMeasure(M2U[i].Name.ToLower()), measMaximetr[i + 4].secondaryVal, m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
                    M2U[i].SetCreateTimeOsc(measMaximetr[i + 4].dateTime);
                }

                M2U[7].ValMax1 = ConverterMeasureIrisBase.get_meas_params(GetIrisBaseIdMeasure(M2U[7].Name), measMaximetr[13].primaryVal, m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
                M2U[7].ValMax2 = ConverterMeasureIrisBase.get_meas_params(GetIrisBaseIdMeasure(M2U[7].Name.ToLower()), measMaximetr[13].secondaryVal, m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
                M2U[7].SetCreateTimeOsc(measMaximetr[13].dateTime);
            }
            else
            {
                res = false;
                return false;
            }
            #endregion

            #region ТЕКУЩИЕ ИЗМЕРЕНИЯ
            // Both buffers are indexed by the numeric values of IdIrisBaseReadSign members and by
            // the fixed positions 34 and 42, so each must be long enough for all of them; only a
            // non-zero length is checked.
            var curPrim = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetAOSPrimary();
            var curSec = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetAOSSecondary();
            if (curPrim != null && curSec != null && curPrim.Length > 0 && curSec.Length > 0)
            {
                int i = 0;

                // Each voltage channel is paired with the read-sign written in its own call, in
                // this order. The trailing comments name the channel at the index after the
                // increment. ValCur1 comes from the primary buffer with the name as is, and
                // ValCur2 comes from the secondary buffer with the lower-cased name.
                M2U[i].ValCur1 = GetValueAos(ref m3, ref curPrim, M2U[i].Name, IdIrisBaseReadSign.IdIrisBaseReadSign_current_value_uAB);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref curSec, M2U[i].Name.ToLower(), IdIrisBaseReadSign.IdIrisBaseReadSign_current_value_uAB);
                i++; //Ub
                M2U[i].ValCur1 = GetValueAos(ref m3, ref curPrim, M2U[i].Name, IdIrisBaseReadSign.IdIrisBaseReadSign_current_value_uBC);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref curSec, M2U[i].Name.ToLower(), IdIrisBaseReadSign.IdIrisBaseReadSign_current_value_uBC);
                i++; //Uс
                M2U[i].ValCur1 = GetValueAos(ref m3, ref curPrim, M2U[i].Name, IdIrisBaseReadSign.IdIrisBaseReadSign_current_value_uca);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref curSec, M2U[i].Name.ToLower(), IdIrisBaseReadSign.IdIrisBaseReadSign_current_value_uca);
                i++; //Uаb
                M2U[i].ValCur1 = GetValueAos(ref m3, ref curPrim, M2U[i].Name, IdIrisBaseReadSign.IdIrisBaseReadSign_current_value_Ua);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref curSec, M2U[i].Name.ToLower(), IdIrisBaseReadSign.IdIrisBaseReadSign_current_value_Ua);
                i++; //Ubc
                M2U[i].ValCur1 = GetValueAos(ref m3, ref curPrim, M2U[i].Name, IdIrisBaseReadSign.IdIrisBaseReadSign_current_value_Ub);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref curSec, M2U[i].Name.ToLower(), IdIrisBaseReadSign.IdIrisBaseReadSign_current_value_Ub);
                i++; //Uca
                M2U[i].ValCur1 = GetValueAos(ref m3, ref curPrim, M2U[i].Name, IdIrisBaseReadSign.IdIrisBaseReadSign_current_value_Uc);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref curSec, M2U[i].Name.ToLower(), IdIrisBaseReadSign.IdIrisBaseReadSign_current_value_Uc);
                i++; //3U0
                M2U[i].ValCur1 = GetValueAos(ref m3, ref curPrim, M2U[i].Name, IdIrisBaseReadSign.IdIrisBaseReadSign_current_value_U2);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref curSec, M2U[i].Name.ToLower(), IdIrisBaseReadSign.IdIrisBaseReadSign_current_value_U2);
                i++; //U2
                M2U[i].ValCur1 = GetValueAos(ref m3, ref curPrim, M2U[i].Name, IdIrisBaseReadSign.IdIrisBaseReadSign_current_value_U0);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref curSec, M2U[i].Name.ToLower(), IdIrisBaseReadSign.IdIrisBaseReadSign_current_value_U0);

                i = 0;

                // Currents follow the same pattern for M2I indices 0–5, including the computed Ib
                // at index 2, which is filled whether or not it is visible.
                M2I[i].ValCur1 = GetValueAos(ref m3, ref curPrim, M2I[i].Name, IdIrisBaseReadSign.IdIrisBaseReadSign_current_value_Ip);
                M2I[i].ValCur2 = GetValueAos(ref m3, ref curSec, M2I[i].Name.ToLower(), IdIrisBaseReadSign.IdIrisBaseReadSign_current_value_Ip);
                i++;  //Ib
                M2I[i].ValCur1 = GetValueAos(ref m3, ref curPrim, M2I[i].Name, IdIrisBaseReadSign.IdIrisBaseReadSign_current_value_Iq);
                M2I[i].ValCur2 = GetValueAos(ref m3, ref curSec, M2I[i].Name.ToLower(), IdIrisBaseReadSign.IdIrisBaseReadSign_current_value_Iq);
                    
                i++;  //Ib расчёт
                M2I[i].ValCur1 = GetValueAos(ref m3, ref curPrim, M2I[i].Name, IdIrisBaseReadSign.IdIrisBaseReadSign_current_value_Ia);
                M2I[i].ValCur2 = GetValueAos(ref m3, ref curSec, M2I[i].Name.ToLower(), IdIrisBaseReadSign.IdIrisBaseReadSign_current_value_Ia);
                    
                i++;  //Ic
                M2I[i].ValCur1 = GetValueAos(ref m3, ref curPrim, M2I[i].Name, IdIrisBaseReadSign.IdIrisBaseReadSign_current_value_Ib);
                M2I[i].ValCur2 = GetValueAos(ref m3, ref curSec, M2I[i].Name.ToLower(), IdIrisBaseReadSign.IdIrisBaseReadSign_current_value_Ib);
                    
                i++;  //3I0
                M2I[i].ValCur1 = GetValueAos(ref m3, ref curPrim, M2I[i].Name, IdIrisBaseReadSign.IdIrisBaseReadSign_current_value_Ic);
                M2I[i].ValCur2 = GetValueAos(ref m3, ref curSec, M2I[i].Name.ToLower(), IdIrisBaseReadSign.IdIrisBaseReadSign_current_value_Ic);
                    
                i++;  //I2
                M2I[i].ValCur1 = GetValueAos(ref m3, ref curPrim, M2I[i].Name, IdIrisBaseReadSign.IdIrisBaseReadSign_current_value_I0);
                M2I[i].ValCur2 = GetValueAos(ref m3, ref curSec, M2I[i].Name.ToLower(), IdIrisBaseReadSign.IdIrisBaseReadSign_current_value_I0);

                //Мощность
                M2Power.P = GetValueAosPower(ref m3, ref curPrim, MeasIrisBase.IRIS_BASE_ID_MEASURE_P_av, IdIrisBaseReadSign.IdIrisBaseReadSignCurrent_value_P);
                // P, set just above, and Q and S use fixed power conversion kinds rather than a
                // channel name, so GetIrisBaseIdMeasure is not involved.
                M2Power.Q = GetValueAosPower(ref m3, ref curPrim, MeasIrisBase.IRIS_BASE_ID_MEASURE_Q_av, IdIrisBaseReadSign.IdIrisBaseReadSignCurrent_value_Q);
                M2Power.S = GetValueAosPower(ref m3, ref curPrim, MeasIrisBase.IRIS_BASE_ID_MEASURE_S_av, IdIrisBaseReadSign.IdIrisBaseReadSignCurrent_value_S);
                // Cos is copied from position 42 of the primary buffer without conversion, and
                // Freq below is copied the same way from position 34.
                M2Power.Cos = curPrim[42];
                //Мощность вторичная
                M2Power.PSec = GetValueAosPower(ref m3, ref curSec, MeasIrisBase.IRIS_BASE_ID_MEASURE_P_av, IdIrisBaseReadSign.IdIrisBaseReadSignCurrent_value_P);
                // The secondary P, set above, and Q and S use the same kinds as the primary ones,
                // only with the secondary buffer as input.
                M2Power.QSec = GetValueAosPower(ref m3, ref curSec, MeasIrisBase.IRIS_BASE_ID_MEASURE_Q_av, IdIrisBaseReadSign.IdIrisBaseReadSignCurrent_value_Q);
                M2Power.SSec = GetValueAosPower(ref m3, ref curSec, MeasIrisBase.IRIS_BASE_ID_MEASURE_S_av, IdIrisBaseReadSign.IdIrisBaseReadSignCurrent_value_S);

                //Частота
                M2Power.Freq = curPrim[34];
            }
            else
            {
                res = false;
                return false;
            }

            #endregion

            #region Inputs/Outputs
            var di = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetDI();
            var doR = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetDO();

            // Only null is checked and only the first element of each array is used, so an empty
            // array makes di[0] or doR[0] throw IndexOutOfRangeException.
            if (di != null && doR != null)
            {
                M2Power.DIMon = di[0];
                M2Power.DOMon = doR[0];
            }
            else
            {
                res = false;
                return false;
            }

            #endregion

            #region Счетчики активной и реактивной мощности

            var counters = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetCounterPrimary();
            // At least six counters are needed, since indices 0–5 are read while only a non-zero
            // length is checked.
            if (counters != null && counters.Length > 0)
            {
                // Each count is divided by 1000 and formatted with "n0", which gives no decimals
                // and group separators from the current culture, and commas are then replaced with
                // spaces. Example: 12345000 / 1000 = 12345, which gives "12,345" with a comma
                // separator and is shown as "12 345 кВт*ч".
                M2PowerDop[0].Val1 = (counters[0] / 1000).ToString("n0").Replace(",", " ") + " кВт*ч";
                M2PowerDop[0].Val2 = (counters[1] / 1000).ToString("n0").Replace(",", " ") + " кВт*ч";

                M2PowerDop[1].Val1 = (counters[2] / 1000).ToString("n0").Replace(",", " ") + " квар*ч";
                M2PowerDop[1].Val2 = (counters[3] / 1000).ToString("n0").Replace(",", " ") + " квар*ч";

                M2PowerDop[2].Val1 = (counters[4] / 1000).ToString("n0").Replace(",", " ") + " кВА*ч";
                M2PowerDop[2].Val2 = (counters[5] / 1000).ToString("n0").Replace(",", " ") + " кВА*ч";
            }
            else
            {
                res = false;
                return false;
            }
            #endregion

            return res;
        }
            
        /// <summary>
        /// Converts one reading by indexing bufVal with the numeric value of idReadSign. The
        /// conversion kind comes from name, so callers choose the upper- or lower-case kind through
        /// the case of name.
        /// </summary>
        private string GetValueAos(ref M3_SettingsModelView_IrisBase m3, ref float[] bufVal, string name, IdIrisBaseReadSign idReadSign)
        {
            return ConverterMeasureIrisBase.get_meas_params(GetIrisBaseIdMeasure(name), bufVal[(int)idReadSign], m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
        }

        /// <summary>
        /// Works like GetValueAos but takes the conversion kind directly; it is used for power
        /// values, which have no channel entry.
        /// </summary>
        private string GetValueAosPower(ref M3_SettingsModelView_IrisBase m3, ref float[] bufVal, MeasIrisBase measId, IdIrisBaseReadSign idReadSign)
        {
            return ConverterMeasureIrisBase.get_meas_params(measId, bufVal[(int)idReadSign], m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
        }
    }
}
