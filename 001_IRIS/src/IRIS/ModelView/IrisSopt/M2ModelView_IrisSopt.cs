/*
 * Keeps the list of measurement channels for the view and refreshes their values from the Modbus
 * memory map. M2ModelView_IrisSopt fills M2U with one M2_ChannelDataSopt per measurement when it
 * is constructed. UpdateData later copies each channel's value out of the primary analog array,
 * using the channel's MeasIrisSopt value as the index. getM2U reads one value back by measurement.
 * M2_SimpleDiDoModel is a named on/off item held in the two DIO lists, which this class creates
 * empty and never fills.
 */
using System;
using System.ComponentModel;
using System.Windows;
using IRIS.Model;
using IRIS.Utilites;
using MessageBox = System.Windows.Forms.MessageBox;

namespace IRIS.ModelView.IrisSopt
{
    /// <summary>
    /// Both setters compare first and raise a change notification only when the value differs, so
    /// assigning the same value twice notifies at most once.
    /// </summary>
    public class M2_SimpleDiDoModel : Notifier
    {
        private string name_;
        private bool state_;

        /// <summary>
        /// Only the name is taken here, so State starts false.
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

    public class M2ModelView_IrisSopt : Notifier
    {
        /// <summary>
        /// Channel order is the order of the addM2U calls in InitModel2U.
        /// </summary>
        private BindingList<M2_ChannelDataSopt> m2U_;
        /// <summary>
        /// Replacing either DIO list through its property raises a change for the whole list, not
        /// for individual items.
        /// </summary>
        private BindingList<M2_SimpleDiDoModel> BpDioList1_ = new BindingList<M2_SimpleDiDoModel>();
        private BindingList<M2_SimpleDiDoModel> BpDioList2_ = new BindingList<M2_SimpleDiDoModel>();

        public M2ModelView_IrisSopt()
        {
            m2U_ = new BindingList<M2_ChannelDataSopt>();
            InitModel2U();
        }

        public BindingList<M2_SimpleDiDoModel> BpDioList1
        {
            get { return BpDioList1_; }
            set
            {
                BpDioList1_ = value;
                NotifyPropertyChangedNew("BpDioList1");
            }
        }

        public BindingList<M2_SimpleDiDoModel> BpDioList2
        {
            get { return BpDioList2_; }
            set
            {
                BpDioList2_ = value;
                NotifyPropertyChangedNew("BpDioList2");
            }
        }

        public BindingList<M2_ChannelDataSopt> M2U
        {
            get { return m2U_; }
            set
            {
                m2U_ = value;
                NotifyPropertyChangedNew("M2U");
            }
        }

        /// <summary>
        /// Wraps the four arguments in a new channel and appends it without looking for an existing
        /// channel with the same measurement, so calling it twice for one MeasIrisSopt leaves two
        /// entries.
        /// </summary>
        public void addM2U(MeasIrisSopt meas, string name, string name2, string nameExt)
        {
            M2_ChannelDataSopt newChannel = new M2_ChannelDataSopt(meas, name, name2, nameExt);
            M2U.Add(newChannel);
        }

        /// <summary>
        /// Linear search that returns the Val of the first channel whose Meas matches. With no
        /// match it returns 0.0, which a caller cannot tell apart from a real zero reading.
        /// </summary>
        public double getM2U(MeasIrisSopt meas)
        {
            foreach (var m2 in M2U)
            {
                if (m2.Meas == meas)
                {
                    return m2.Val;
                }
            }
            return 0.0d;
        }

        /// <summary>
        /// Registers the nine fixed channels, then raises one list-level change for M2U after all
        /// of them are added.
        /// </summary>
        private void InitModel2U()
        {
// статика
            addM2U(MeasIrisSopt.ISOPT_ID_MEASURE_Uab_av, "U", "АБ", "Напряжение АБ");
            addM2U(MeasIrisSopt.ISOPT_ID_MEASURE_U1_av, "U+", "", "Напряжение положительного полюса АБ относительно средней точки");
            addM2U(MeasIrisSopt.ISOPT_ID_MEASURE_U2_av, "U-", "", "Напряжение отрицательного полюса АБ относительно средней точки");
            addM2U(MeasIrisSopt.ISOPT_ID_MEASURE_Ug0_av, "Ug", "", "Земля");
            addM2U(MeasIrisSopt.ISOPT_ID_MEASURE_U1g_av, "Ug+", "", "Напряжение положительного полюса АБ относительно земли");
            addM2U(MeasIrisSopt.ISOPT_ID_MEASURE_U2g_av, "Ug-", "", "Напряжение отрицательного полюса АБ относительно земли");
            addM2U(MeasIrisSopt.ISOPT_ID_MEASURE_Uabasym_av, "∆U", "", "Напряжение асимметрии");
            addM2U(MeasIrisSopt.ISOPT_ID_MEASURE_Uabskew_av, "∆Ug", "", "Напряжение перекоса полюсов относительно земли");
            addM2U(MeasIrisSopt.ISOPT_ID_MEASURE_kpUab_av, "КпU", "", "Напряжение пульсации");
            NotifyPropertyChanged("M2U");
        }

        /// <summary>
        /// The Clear must come before InitModel2U. Without it the nine channels would be appended
        /// again, and getM2U would keep finding the old first copies.
        /// </summary>
        public void ReinitSettings()
        {
            M2U.Clear();

            // статика
            InitModel2U();
        }

        /// <summary>
        /// Every case, including default, returns ISOPT_ID_MEASURE_Uab_av, so the result does not
        /// depend on the name passed in.
        /// </summary>
        public MeasIrisSopt GetIrisSoptIdMeasure_todo(string name)
        {
            switch (name)
            {
                case "Ua":
                    return MeasIrisSopt.ISOPT_ID_MEASURE_Uab_av;
                case "Ub":
                    return MeasIrisSopt.ISOPT_ID_MEASURE_Uab_av;
                case "Uc":
                    return MeasIrisSopt.ISOPT_ID_MEASURE_Uab_av;
                case "Uab":
                    return MeasIrisSopt.ISOPT_ID_MEASURE_Uab_av;
                default:
                    return MeasIrisSopt.ISOPT_ID_MEASURE_Uab_av;
            }
        }

        /// <summary>
        /// If the memory map has no primary analog data (null or empty), it returns false and
        /// leaves every channel's Val unchanged. Otherwise it overwrites all channels and returns
        /// true.
        /// </summary>
        public Boolean UpdateData(ref M3_SettingsModelView_IrisSopt m3)
        {
            var res = true;
            var map = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN);
            var aOSPrimary = map.GetAOSPrimary();


            if ((aOSPrimary == null) || (aOSPrimary.Length == 0))
            {
                res = false;
                return false;
            }

            // Each MeasIrisSopt is cast to int and used as the array index, so the array must be
            // longer than the largest measurement value in M2U. For example, a channel whose Meas
            // is 5 reads aOSPrimary[5].
            for (int i = 0; i < M2U.Count; i++)
                M2U[i].Val = aOSPrimary[(int) M2U[i].Meas];

            
               return res;
        }
    }
}
