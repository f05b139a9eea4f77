/*
 * Holds the bindable view-model for an Iris120 measurement screen: lists of voltage, current and
 * power channels, a power summary, three energy counter rows, and a small named on/off item type.
 * The constructor fills each channel list with a fixed set of names, and those positions matter,
 * because UpdateData writes values by index and by fixed register ids read from the memory map of
 * Global.modbusClient. UpdateData first sets channel visibility from the Tn and Tt settings. It
 * then fills maximum values, current values, power and counters, converting each raw reading
 * through ConverterMeasureIris120.get_meas_params with the user's scaling settings.
 * GetIris120IdMeasure picks the measurement id from a channel name, and the Filter properties hand
 * the visible subset to the view.
 */
using IRIS.Model;
using IRIS.Utilites;
using Modbus.MemoryMap;
using Modbus.ModbusClientNS;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace IRIS.ModelView.Iris120
{

    /// <summary>
    /// Named boolean item for binding; both setters raise a change notification only when the new
    /// value differs, so assigning the same value twice notifies once.
    /// </summary>
    public class M2_SimpleDiDoModel : Notifier
    {
        private string name_;
        private bool state_;

        /// <summary>
        /// State starts false by default; only the name is taken here.
        /// </summary>
        public M2_SimpleDiDoModel(string name)
        {
            name_ = name;
        }
        public string Name
        {
            get { return name_; }
            set
            {
                if (name_ != value)
                {
                    name_ = value;
                    NotifyPropertyChangedNew("Name");
                }
            }
        }
        public bool State
        {
            get { return state_; }
            set
            {
                if (state_ != value)
                {
                    state_ = value;
                    NotifyPropertyChangedNew("State");
                }
            }
        }
    }

    /// <summary>
    /// Main view-model; the three channel lists and the counter list are built once in the
    /// constructor and later rewritten in place by UpdateData, whose indices assume the order set
    /// by the InitModel methods.
    /// </summary>
    public class M2ModelView_Iris120 : Notifier
    {

        private BindingList<M2_ChannelData> m2U_;
        private BindingList<M2_ChannelData> m2I_;
        private BindingList<M2_ChannelData> m2P_;
        private M2_Power m2Power_;
        private BindingList<M2_PowerDop> m2PowerDop_;
        /// <summary>
        /// These discrete item lists start empty and nothing in this class fills them; their
        /// setters swap the whole list and notify by property name.
        /// </summary>
        private BindingList<M2_SimpleDiDoModel> BpDioList1_ = new System.ComponentModel.BindingList<M2_SimpleDiDoModel>();
        private BindingList<M2_SimpleDiDoModel> BpDioList2_ = new System.ComponentModel.BindingList<M2_SimpleDiDoModel>();
        /// <summary>
        /// Last Tn and Tt values whose visibility was applied; UpdateData touches visibility only
        /// when the setting differs from these. The start value 2 makes the first call apply
        /// visibility for any other setting value, and ReinitSettings resets them to 2 so rebuilt
        /// lists get visibility reapplied.
        /// </summary>
        private int curTn = 2;
        private int curTt = 2;

        /// <summary>
        /// Creates the backing lists before the InitModel calls, since those add through properties
        /// that return these fields; the DIO lists come from their field initializers instead.
        /// </summary>
        public M2ModelView_Iris120()
        {
            this.m2U_ = new System.ComponentModel.BindingList<M2_ChannelData>();
            this.m2I_ = new System.ComponentModel.BindingList<M2_ChannelData>();
            this.m2P_ = new System.ComponentModel.BindingList<M2_ChannelData>();
            this.m2Power_ = new M2_Power();
            this.m2PowerDop_ = new System.ComponentModel.BindingList<M2_PowerDop>();

            this.InitModel2U();
            this.InitModel2I();
            this.InitModel2P();
            this.InitModelCounter();

        }

        public BindingList<M2_SimpleDiDoModel> BpDioList1
        {
            get { return BpDioList1_; }
            set
            {
                BpDioList1_ = value;
                this.NotifyPropertyChangedNew("BpDioList1");
            }
        }

        public BindingList<M2_SimpleDiDoModel> BpDioList2
        {
            get { return BpDioList2_; }
            set
            {
                BpDioList2_ = value;
                this.NotifyPropertyChangedNew("BpDioList2");
            }
        }

        public BindingList<M2_PowerDop> M2PowerDop
        {
            get
            {
                return m2PowerDop_;
            }
            set
            {
                m2PowerDop_ = value;
                this.NotifyPropertyChangedNew("M2PowerDop");
            }
        }

        public M2_Power M2Power
        {
            get { return this.m2Power_; }
            set
            {
                this.m2Power_ = value;
                this.NotifyPropertyChanged("M2Power");
            }
        }

        /// <summary>
        /// The getter builds a new BindingList snapshot of only the visible voltage channels on
        /// each read, so edits to the returned list don't reach m2U_, and the view sees visibility
        /// changes only after a notification for M2UFilter makes it read again. The setter replaces
        /// the whole voltage list, not just the visible part.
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
                this.NotifyPropertyChanged("M2U");
                this.NotifyPropertyChanged("M2UFilter");
            }
        }

        /// <summary>
        /// Full voltage list in InitModel2U order; UpdateData writes indices 0 to 7 here.
        /// </summary>
        public BindingList<M2_ChannelData> M2U
        {
            get { return this.m2U_; }
            set
            {
                this.m2U_ = value;
                this.NotifyPropertyChanged("M2U");
                this.NotifyPropertyChanged("M2UFilter");
            }
        }

        /// <summary>
        /// Raises notifications for both the list and its filtered view so bindings re-read them
        /// after items change in place, such as IsVisible or values set by UpdateData.
        /// </summary>
        public void UpdateM2U()
        {
            this.NotifyPropertyChanged("M2U");
            this.NotifyPropertyChanged("M2UFilter");

        }

        public void UpdateM2I()
        {
            this.NotifyPropertyChanged("M2I");
            this.NotifyPropertyChanged("M2IFilter");
        }

        public void UpdateM2P()
        {
            this.NotifyPropertyChanged("M2P");
            this.NotifyPropertyChanged("M2PFilter");
        }

        /// <summary>
        /// Appends a new channel with the given name; the order of calls fixes the index UpdateData
        /// later writes to.
        /// </summary>
        public void addM2U(string name)
        {
            M2_ChannelData tempModel = new M2_ChannelData(name);
            M2U.Add(tempModel);
        }

        /// <summary>
        /// Builds eight voltage channels: Ua, Ub, Uc at 0 to 2 (hidden together when Tn is 0), Uab,
        /// Ubc, Uca at 3 to 5, 3U0 at 6 and U2 at 7.
        /// </summary>
        private void InitModel2U()
        {
            this.addM2U("Ua");
            this.addM2U("Ub");
            this.addM2U("Uc");
            this.addM2U("Uab");
            this.addM2U("Ubc");
            this.addM2U("Uca");
            this.addM2U("3U0");
            this.addM2U("U2");
        }

        /// <summary>
        /// Функция для переинициализации настроек при смене контроллера Iris130
        /// </summary>
        public void ReinitSettings()
        {
            // Resetting curTn and curTt to 2 before rebuilding makes the next UpdateData reapply
            // visibility to the fresh channels, which otherwise start from the InitModel defaults.
            // The counter list is not rebuilt here, so its three rows carry over.
            this.curTn = 2;
            this.curTt = 2;
            this.M2U.Clear();
            this.InitModel2U();
            this.M2I.Clear();
            this.InitModel2I();
            this.M2P.Clear();
            this.InitModel2P();
            // Clear and Add changed the lists in place, so these calls are what make bindings
            // rebuild the filtered views.
            this.UpdateM2U();
            this.UpdateM2I();
            this.UpdateM2P();
        }

        /// <summary>
        /// Same snapshot behaviour as M2UFilter, for the current channels.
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
                this.NotifyPropertyChanged("M2I");
                this.NotifyPropertyChanged("M2IFilter");
            }
        }

        public BindingList<M2_ChannelData> M2I
        {
            get { return this.m2I_; }
            // Unlike M2U, this setter raises only M2I, so a binding to M2IFilter refreshes on the
            // next UpdateM2I call.
            set
            {
                this.m2I_ = value;
                this.NotifyPropertyChanged("M2I");
            }
        }

        public void addM2I(string name)
        {
            M2_ChannelData tempModel = new M2_ChannelData(name);
            M2I.Add(tempModel);
        }

        /// <summary>
        /// Builds six current channels: Ia 0, Ib 1, Ib расчёт 2, Ic 3, 3I0 4, I2 5. Index 2 starts
        /// hidden, and once UpdateData applies Tt, exactly one of indices 1 and 2 is visible.
        /// </summary>
        private void InitModel2I()
        {
            this.addM2I("Ia");
            this.addM2I("Ib");
            this.addM2I("Ib расчёт");
            this.addM2I("Ic");
            this.addM2I("3I0");
            this.addM2I("I2");
            this.M2I[2].IsVisible = false;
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
                this.NotifyPropertyChanged("M2P");
                this.NotifyPropertyChanged("M2PFilter");
            }
        }

        public BindingList<M2_ChannelData> M2P
        {
            get { return this.m2P_; }
            // Like M2I, this setter raises only M2P and not M2PFilter.
            set
            {
                this.m2P_ = value;
                this.NotifyPropertyChanged("M2P");
            }
        }

        public void addM2P(string name)
        {
            M2_ChannelData tempModel = new M2_ChannelData(name);
            M2P.Add(tempModel);
        }

        /// <summary>
        /// Builds six power channels Pa, Pb, Pc, Qa, Qb, Qc; UpdateData writes no values into them,
        /// and only UpdateM2P and ReinitSettings notify them.
        /// </summary>
        private void InitModel2P()
        {

            this.addM2P("Pa");
            this.addM2P("Pb");
            this.addM2P("Pc");
            this.addM2P("Qa");
            this.addM2P("Qb");
            this.addM2P("Qc");


        }

        /// <summary>
        /// Three counter rows whose order matches the buffer pairs UpdateData reads: Wp from slots
        /// 0 and 1, Wq from 2 and 3, Ws from 4 and 5.
        /// </summary>
        private void InitModelCounter()
        {

            M2PowerDop.Add(new M2_PowerDop() { Name = "Wp" });
            M2PowerDop.Add(new M2_PowerDop() { Name = "Wq" });
            M2PowerDop.Add(new M2_PowerDop() { Name = "Ws" });
        }

        /// <summary>
        /// Fills M2Power with fixed values instead of device data, taking scaling settings from an
        /// M3_SettingsModelView rather than the Iris120 settings type UpdateData uses; it always
        /// returns true.
        /// </summary>
        public bool UpdateDataTest(ref M3_SettingsModelView m3)
        {
            float[] MaxKofPower_test = { 100, 1000, 10000, 0.3f };  //значения масштабных коэффициентов для P Q S Cos
            float[] MaxKofPowerSec_test = { 100, 1000, 10000 };

            // i walks the coefficient array in step with the assignments: P converts 100, Q 1000
            // and S 10000 through get_meas_params with their own measurement ids, and Cos takes
            // the fourth entry, 0.3, directly without conversion.
            int i = 0;
            M2Power.P = ConverterMeasureIris120.get_meas_params(MeasIris120.IRIS120_ID_MEASURE_P_av, MaxKofPower_test[i++], m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
            M2Power.Q = ConverterMeasureIris120.get_meas_params(MeasIris120.IRIS120_ID_MEASURE_Q_av, MaxKofPower_test[i++], m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
            M2Power.S = ConverterMeasureIris120.get_meas_params(MeasIris120.IRIS120_ID_MEASURE_S_av, MaxKofPower_test[i++], m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
            M2Power.Cos = MaxKofPower_test[i++];

            // Secondary values are not converted: they become the plain strings of 100, 1000 and
            // 10000, formatted by the current culture.
            i = 0;
            M2Power.PSec = MaxKofPowerSec_test[i++].ToString();
            M2Power.QSec = MaxKofPowerSec_test[i++].ToString();
            M2Power.SSec = MaxKofPowerSec_test[i++].ToString();

            return true;
        }

        /// <summary>
        /// Получить значение из примечания канала (3U0 => IRIS120_ID_MEASURE_3U0_av)
        /// Добавил для вывода значений в настройки (M3SettingsModelView_Iris120)
        /// </summary>
        /// <param name="name">Содержимое канала (например Uab)</param>
        /// <returns>Возвращает значение, которое нужно вставить как параметр во вторую функцию(ConverterMeasureIris120.get_meas_params)</returns>
        public MeasIris120 GetIris120IdMeasure(string name)
        {
            // Capitalised names map to the capitalised ids and lower-case names to the lower-case
            // ids. Callers pass Name for the primary buffer and Name.ToLower() for the secondary
            // one, e.g. "Ib расчёт" gives Ia_av and "ib расчёт" gives ia_av.
            switch (name) /// Для первичного и всесторонних вариантов написания
            {
                /// "Ua", "Ub", "Uc", "Uab", "Ubc", "Uca", "3U0", "Ia", "Ib", "Ib расчёт", "Ic", "3I0"
                case "Ua":
                    {
                        // Every voltage name from Ua to Uca returns the same Uab_av id, so all six
                        // convert with one rule.
                        return MeasIris120.IRIS120_ID_MEASURE_Uab_av;
                    }
                case "Ub":
                    {
                        return MeasIris120.IRIS120_ID_MEASURE_Uab_av;
                    }
                case "Uc":
                    {
                        return MeasIris120.IRIS120_ID_MEASURE_Uab_av;
                    }
                case "Uab":
                    {
                        return MeasIris120.IRIS120_ID_MEASURE_Uab_av;
                    }
                case "Ubc":
                    {
                        return MeasIris120.IRIS120_ID_MEASURE_Uab_av;
                    }
                case "Uca":
                    {
                        return MeasIris120.IRIS120_ID_MEASURE_Uab_av;
                    }
                case "3U0":
                    {
                        // Only this capital voltage name has its own id; its lower-case form below
                        // does not.
                        return MeasIris120.IRIS120_ID_MEASURE_3U0_av;
                    }
                case "Ia":
                    {
                        // Each capital current name, the computed Ib and 3I0 included, returns
                        // Ia_av.
                        return MeasIris120.IRIS120_ID_MEASURE_Ia_av;
                    }
                case "Ib":
                    {
                        return MeasIris120.IRIS120_ID_MEASURE_Ia_av;
                    }
                case "Ib расчёт":
                    {
                        return MeasIris120.IRIS120_ID_MEASURE_Ia_av;
                    }
                case "Ic":
                    {
                        return MeasIris120.IRIS120_ID_MEASURE_Ia_av;
                    }
                case "3I0":
                    {
                        return MeasIris120.IRIS120_ID_MEASURE_Ia_av;
                    }

                /// "ua", "ub", "uc", "uab", "ubc", "uca", "3u0", "ia", "ib", "ib расчёт", "ic", "3i0"
                case "ua":
                    {
                        return MeasIris120.IRIS120_ID_MEASURE_uab_av;
                    }
                case "ub":
                    {
                        return MeasIris120.IRIS120_ID_MEASURE_uab_av;
                    }
                case "uc":
                    {
                        return MeasIris120.IRIS120_ID_MEASURE_uab_av;
                    }
                case "uab":
                    {
                        return MeasIris120.IRIS120_ID_MEASURE_uab_av;
                    }
                case "ubc":
                    {
                        return MeasIris120.IRIS120_ID_MEASURE_uab_av;
                    }
                case "uca":
                    {
                        return MeasIris120.IRIS120_ID_MEASURE_uab_av;
                    }
                case "3u0":
                    {
                        // Lower-case 3u0 returns uab_av like the other lower-case voltages, unlike
                        // capital 3U0.
                        return MeasIris120.IRIS120_ID_MEASURE_uab_av;
                    }
                case "ia":
                    {
                        return MeasIris120.IRIS120_ID_MEASURE_ia_av;
                    }
                case "ib":
                    {
                        return MeasIris120.IRIS120_ID_MEASURE_ia_av;
                    }
                case "ib расчёт":
                    {
                        return MeasIris120.IRIS120_ID_MEASURE_ia_av;
                    }
                case "ic":
                    {
                        return MeasIris120.IRIS120_ID_MEASURE_ia_av;
                    }
                case "3i0":
                    {
                        return MeasIris120.IRIS120_ID_MEASURE_ia_av;
                    }

                /// "U2", "u2", "I2", "i2"
                case "U2":
                    {
                        // U2 and I2 follow their groups: capital forms give Uab_av and Ia_av,
                        // lower-case forms uab_av and ia_av.
                        return MeasIris120.IRIS120_ID_MEASURE_Uab_av;
                    }
                case "u2":
                    {
                        return MeasIris120.IRIS120_ID_MEASURE_uab_av;
                    }
                case "I2":
                    {
                        return MeasIris120.IRIS120_ID_MEASURE_Ia_av;
                    }
                case "i2":
                    {
                        return MeasIris120.IRIS120_ID_MEASURE_ia_av;
                    }
            }

            // Matching is exact and case-sensitive, so names such as "UA" or "Pa" also end here
            // and convert with the Uab_av id.
            return MeasIris120.IRIS120_ID_MEASURE_Uab_av;           // Если такого имени нет в списке, то возвращается стандартное измерение
        }

        /// <summary>
        /// Refreshes the screen from the memory map in a fixed order: visibility, maximum values,
        /// current values with power, then counters. A missing buffer returns false at its step, so
        /// earlier steps keep their new values and later ones their old; true means all four steps
        /// ran. The settings argument supplies Tn, Tt and the scaling flags passed to every
        /// conversion.
        /// </summary>
        public bool UpdateData(ref M3_SettingsModelView_Iris120 m3)
        {
            bool isSuccessfull = true;

            // Visibility changes only when Tn moved since the last applied value. Tn 0 hides Ua,
            // Ub and Uc; any other value shows them. Example: Tn going from 2 to 0 hides indices 0
            // to 2, and a repeat call with 0 skips this block.
            if (curTn != m3.ViewsEnabledMV.Tn.Value)
            {
                if (m3.ViewsEnabledMV.Tn.Value == 0)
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
                curTn = m3.ViewsEnabledMV.Tn.Value;
                UpdateM2U();
            }
            // Notified on every call, changed or not, because values below are written into the
            // same items.
            UpdateM2U();


            // Tt 0 hides the measured Ib and 3I0 and shows the computed Ib; any other value does
            // the reverse. No notification happens inside; the unconditional UpdateM2I after it
            // covers both cases.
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

            // Maximum readings come from the shared memory map; the indices used below need at
            // least 14 entries, while only a non-empty list is checked.
            List<MemoryMapDevice.Maximetr> MaxBuf = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetMaximetrs();

            if ((MaxBuf != null) && (MaxBuf.Count > 0))
            {
                // Runs over M2I indices 0 to 4, reading slot i for each; index 4 written here is
                // then overwritten from slot 11 below, and I2 at index 5 is filled from slot 12.
                for (int i = 0; i < M2I.Count - 1; i++)
                {
                    // The primary value converts with the capital name's id and the secondary with
                    // the lower-case name's id, so the two columns follow the two branches of
                    // GetIris120IdMeasure.
                    M2I[i].ValMax1 = ConverterMeasureIris120.get_meas_params(GetIris120IdMeasure(M2I[i].Name), MaxBuf[i].primaryVal, m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
                    M2I[i].ValMax2 = ConverterMeasureIris120.get_meas_params(GetIris120IdMeasure(M2I[i].Name.ToLower()), MaxBuf[i].secondaryVal, m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
                    M2I[i].SetCreateTimeOsc(MaxBuf[i].dateTime);
                }

                /// Для 3I0     3сами добавляем
                M2I[4].ValMax1 = ConverterMeasureIris120.get_meas_params(GetIris120IdMeasure(M2I[4].Name), MaxBuf[11].primaryVal, m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
                M2I[4].ValMax2 = ConverterMeasureIris120.get_meas_params(GetIris120IdMeasure(M2I[4].Name.ToLower()), MaxBuf[11].secondaryVal, m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
                M2I[4].SetCreateTimeOsc(MaxBuf[11].dateTime);

                /// Для I2     3сами добавляем
                M2I[5].ValMax1 = ConverterMeasureIris120.get_meas_params(GetIris120IdMeasure(M2I[5].Name), MaxBuf[12].primaryVal, m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
                M2I[5].ValMax2 = ConverterMeasureIris120.get_meas_params(GetIris120IdMeasure(M2I[5].Name.ToLower()), MaxBuf[12].secondaryVal, m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
                M2I[5].SetCreateTimeOsc(MaxBuf[12].dateTime);

                // Voltage channels read slots i + 4, e.g. Ua from 4 and U2 from 11, so slot 4
                // feeds both M2I[4] before its overwrite and M2U[0].
                for (int i = 0; i < M2U.Count; i++)
                {
                    M2U[i].ValMax1 = ConverterMeasureIris120.get_meas_params(GetIris120IdMeasure(M2U[i].Name), MaxBuf[i + 4].primaryVal, m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
                    M2U[i].ValMax2 = ConverterMeasureIris120.get_meas_params(GetIris120IdMeasure(M2U[i].Name.ToLower()), MaxBuf[i + 4].secondaryVal, m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
                    M2U[i].SetCreateTimeOsc(MaxBuf[i + 4].dateTime);
                }

                /// Для 3U0     3сами добавляем
                M2U[7].ValMax1 = ConverterMeasureIris120.get_meas_params(GetIris120IdMeasure(M2U[7].Name), MaxBuf[13].primaryVal, m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
                // Index 7 holds the channel InitModel2U names U2; these lines replace what the
                // loop took for it from slot 11 with slot 13.
                M2U[7].ValMax2 = ConverterMeasureIris120.get_meas_params(GetIris120IdMeasure(M2U[7].Name.ToLower()), MaxBuf[13].secondaryVal, m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
                M2U[7].SetCreateTimeOsc(MaxBuf[13].dateTime);
                
            }
            else
            {
                // Returning here skips the current-value, power and counter reads, so those keep
                // their previous readings.
                isSuccessfull = false;
                return false;
            }

            // Primary and secondary analog buffers are read separately; both must be non-empty
            // before any current value is written, and each is indexed by an IdIris120ReadSign id
            // cast to int.
            float[] BufVal = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAOSPrimary();
            float[] BufValSecond = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAOSSecondary();
            if (BufVal != null && BufValSecond != null && BufVal.Length > 0 && BufValSecond.Length > 0) //проверка на коннект 
            { 
                // The fixed ids must follow InitModel2U's order: i steps 0 to 7 as Ua, Ub, Uc,
                // Uab, Ubc, Uca, 3U0, U2, each pairing a primary value from BufVal with a
                // secondary one from BufValSecond for the same id.
                int i = 0;
                
                M2U[i].ValCur1 = GetValueAos(ref m3, ref BufVal, M2U[i].Name, MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_AV_BEL);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref BufValSecond, M2U[i].Name.ToLower(), MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_AV_BEL);
                i++;
                M2U[i].ValCur1 = GetValueAos(ref m3, ref BufVal, M2U[i].Name, MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_BV_BEL);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref BufValSecond, M2U[i].Name.ToLower(), MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_BV_BEL);
                i++;
                M2U[i].ValCur1 = GetValueAos(ref m3, ref BufVal, M2U[i].Name, MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_CV_BEL);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref BufValSecond, M2U[i].Name.ToLower(), MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_CV_BEL);
                i++;
                M2U[i].ValCur1 = GetValueAos(ref m3, ref BufVal, M2U[i].Name, MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_U_AB_BEL);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref BufValSecond, M2U[i].Name.ToLower(), MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_U_AB_BEL);
                i++;
                M2U[i].ValCur1 = GetValueAos(ref m3, ref BufVal, M2U[i].Name, MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_U_BC_BEL);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref BufValSecond, M2U[i].Name.ToLower(), MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_U_BC_BEL);
                i++;
                M2U[i].ValCur1 = GetValueAos(ref m3, ref BufVal, M2U[i].Name, MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_U_CA_BEL);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref BufValSecond, M2U[i].Name.ToLower(), MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_U_CA_BEL);
                i++;
                M2U[i].ValCur1 = GetValueAos(ref m3, ref BufVal, M2U[i].Name, MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_V0_BEL);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref BufValSecond, M2U[i].Name.ToLower(), MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_V0_BEL);
                i++;
                M2U[i].ValCur1 = GetValueAos(ref m3, ref BufVal, M2U[i].Name, MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_POL2);
                M2U[i].ValCur2 = GetValueAos(ref m3, ref BufValSecond, M2U[i].Name.ToLower(), MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_POL2);

                // Current channels restart at 0 and follow InitModel2I's order; the computed Ib at
                // index 2 reads its own id, so both Ib forms get values whichever one Tt hides.
                i = 0;
                M2I[i].ValCur1 = GetValueAos(ref m3, ref BufVal, M2I[i].Name, MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_I_A_BEL);
                M2I[i].ValCur2 = GetValueAos(ref m3, ref BufValSecond, M2I[i].Name.ToLower(), MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_I_A_BEL);
                i++;
                M2I[i].ValCur1 = GetValueAos(ref m3, ref BufVal, M2I[i].Name, MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_I_B_BEL);
                M2I[i].ValCur2 = GetValueAos(ref m3, ref BufValSecond, M2I[i].Name.ToLower(), MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_I_B_BEL);
                i++;
                M2I[i].ValCur1 = GetValueAos(ref m3, ref BufVal, M2I[i].Name, MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_I_b);
                M2I[i].ValCur2 = GetValueAos(ref m3, ref BufValSecond, M2I[i].Name.ToLower(), MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_I_b);
                i++;
                M2I[i].ValCur1 = GetValueAos(ref m3, ref BufVal, M2I[i].Name, MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_I_C_BEL);
                M2I[i].ValCur2 = GetValueAos(ref m3, ref BufValSecond, M2I[i].Name.ToLower(), MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_I_C_BEL);
                i++;
                M2I[i].ValCur1 = GetValueAos(ref m3, ref BufVal, M2I[i].Name, MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_I0_BEL);
                M2I[i].ValCur2 = GetValueAos(ref m3, ref BufValSecond, M2I[i].Name.ToLower(), MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_I0_BEL);
                i++;
                M2I[i].ValCur1 = GetValueAos(ref m3, ref BufVal, M2I[i].Name, MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_OP2);
                M2I[i].ValCur2 = GetValueAos(ref m3, ref BufValSecond, M2I[i].Name.ToLower(), MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_OP2);

                // Power uses fixed measurement ids rather than channel names, so P, Q and S each
                // convert with their own id.
                M2Power.P = GetValueAosPower(ref m3, ref BufVal, MeasIris120.IRIS120_ID_MEASURE_P_av, MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_PV);
                M2Power.Q = GetValueAosPower(ref m3, ref BufVal, MeasIris120.IRIS120_ID_MEASURE_Q_av, MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_QV);
                M2Power.S = GetValueAosPower(ref m3, ref BufVal, MeasIris120.IRIS120_ID_MEASURE_S_av, MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_SV);
                // Cos is copied raw from the primary buffer without conversion, unlike P, Q and S.
                M2Power.Cos = BufVal[(int)MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_COS];

                // Secondary power reads the same register ids from the secondary buffer; no
                // secondary Cos or frequency is set.
                M2Power.PSec = GetValueAosPower(ref m3, ref BufValSecond, MeasIris120.IRIS120_ID_MEASURE_P_av, MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_PV);
                M2Power.QSec = GetValueAosPower(ref m3, ref BufValSecond, MeasIris120.IRIS120_ID_MEASURE_Q_av, MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_QV);
                M2Power.SSec = GetValueAosPower(ref m3, ref BufValSecond, MeasIris120.IRIS120_ID_MEASURE_S_av, MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_SV);

                // Frequency is also taken raw from the primary buffer.
                M2Power.Freq = BufVal[(int)MemoryMapDevice.IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_FREQ_BEL];

            }
            else
            {
                isSuccessfull = false;
                return false;
            }

            // Counters are 64-bit primary values read in pairs; six entries are needed for the
            // three rows, while only a non-empty array is checked.
            UInt64[] BufValU64 = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetCounterPrimary();
            if (BufValU64 != null && BufValU64.Length > 0)
            {
                int i = 0;
                // Integer division by 1000 drops the remainder: 1234567 becomes 1234, "n0" formats
                // it with the culture's group separator, and Replace turns a comma separator into
                // a space, giving "1 234 кВт*ч".
                M2PowerDop[i].Val1 = ((BufValU64[0] / 1000)).ToString("n0").Replace(",", " ") + " кВт*ч";
                M2PowerDop[i].Val2 = ((BufValU64[1] / 1000)).ToString("n0").Replace(",", " ") + " кВт*ч";
                i++;
                M2PowerDop[i].Val1 = ((BufValU64[2] / 1000)).ToString("n0").Replace(",", " ") + " квар*ч";
                M2PowerDop[i].Val2 = ((BufValU64[3] / 1000)).ToString("n0").Replace(",", " ") + " квар*ч";
                i++;
                M2PowerDop[i].Val1 = ((BufValU64[4] / 1000)).ToString("n0").Replace(",", " ") + " кВА*ч";
                M2PowerDop[i].Val2 = ((BufValU64[5] / 1000)).ToString("n0").Replace(",", " ") + " кВА*ч";
            }
            else
            {
                // Reaching this return leaves the counter rows unchanged, while voltages, currents
                // and power already hold this call's values.
                isSuccessfull = false;
                return false;
            }


            return isSuccessfull;
        }

        //Добавил, чтобы при выводе значений в экран Аналоговые измерения (AOS) учитывались настройки пользователя 
        private string GetValueAos(ref M3_SettingsModelView_Iris120 m3, ref float[] bufVal, string name, MemoryMapDevice.IdIris120ReadSign idReadSign)
        {
            // Picks the measurement id from the channel name, so the name's case selects the
            // capital or lower-case id. It then reads the raw value at the register id and
            // converts it with the AvtoDel, MulK, MulM, U2n and PosSep settings.
            return ConverterMeasureIris120.get_meas_params(GetIris120IdMeasure(name), bufVal[(int)idReadSign], m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
        }

        private string GetValueAosPower(ref M3_SettingsModelView_Iris120 m3, ref float[] bufVal, MeasIris120 measId, MemoryMapDevice.IdIris120ReadSign idReadSign)
        {
            // Same conversion as GetValueAos, but the measurement id is given directly rather than
            // derived from a name.
            return ConverterMeasureIris120.get_meas_params(measId, bufVal[(int)idReadSign], m3.AvtoDel.BoolActualValue, m3.MulK.BoolActualValue, m3.MulM.BoolActualValue, m3.U2n.Value, m3.PosSep.Value);
        }



    }
}
