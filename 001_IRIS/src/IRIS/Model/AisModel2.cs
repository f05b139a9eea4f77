/*
 * Holds the settings and live reading of one analog input channel. The limit, decimal-place and
 * text settings are each a Setting_Model with its own change notification. Value_mA is the stored
 * reading and Value_percent is derived from it on every read, so only the mA value is ever
 * written. The constructor fills the backing fields directly, so building an instance raises no
 * notifications.
 */
using System;

namespace IRIS.Model
{
    public class AisModel2 : Notifier
    {
        public delegate bool DelegateAuthorization();
        public DelegateAuthorization authorization;

        public int IdxAis { get; set; }
        public string Name { get; set; }

        private Setting_Model minS_;
        public Setting_Model MinS
        {
            get { return minS_; }
            set { minS_ = value; NotifyPropertyChangedNew("MinS"); }
        }

        private Setting_Model maxS_;
        public Setting_Model MaxS
        {
            get { return maxS_; }
            set { maxS_ = value; NotifyPropertyChangedNew("MaxS"); }
        }

        private Setting_Model minP_;
        public Setting_Model MinP
        {
            get { return minP_; }
            set { minP_ = value; NotifyPropertyChangedNew("MinP"); }
        }

        private Setting_Model maxP_;
        public Setting_Model MaxP
        {
            get { return maxP_; }
            set { maxP_ = value; NotifyPropertyChangedNew("MaxP"); }
        }

        private Setting_Model measDp_;
        public Setting_Model MeasDp
        {
            get { return measDp_; }
            set { measDp_ = value; NotifyPropertyChangedNew("MeasDp"); }
        }

        private Setting_Model measText_;
        public Setting_Model MeasText
        {
            get { return measText_; }
            set { measText_ = value; NotifyPropertyChangedNew("MeasText"); }
        }

        /// <summary>
        /// Optional setting that stays null when the constructor is called without it. Unlike the
        /// other settings, its setter raises no notification.
        /// </summary>
        public Setting_Model AiUserNameUst { get; set; }

        /// <summary>
        /// Only i and name are plain values. The Setting_Model arguments are stored as given, so
        /// this object works with the same instances the caller passes in.
        /// </summary>
        public AisModel2(
            int i, 
            string name, 
            Setting_Model minS,
            Setting_Model maxS, 
            Setting_Model minP,
            Setting_Model maxP, 
            Setting_Model measDp, 
            Setting_Model measText,
            Setting_Model aiUserNameUst = null)
        {
            IdxAis = i;
            Name = name;
            minS_ = minS;
            maxS_ = maxS;
            minP_ = minP;
            maxP_ = maxP;
            measDp_ = measDp;
            measText_ = measText;
            AiUserNameUst = aiUserNameUst;
        }

        private double value_mA;
        /// <summary>
        /// The mA value as a share of 0..20 mA, as AosModel2 maps percent onto mA.
        /// </summary>
        public double Value_percent
        {
            get
            {
                // Scales 0..20 mA onto 0..100 with no clamping. For example, 12 mA gives 12*100/20
                // = 60, and 25 mA gives 125.
                return value_mA * 100 / 20;
            }
        }

        public double Value_mA
        {
            get { return value_mA; }
            // Value_percent has no field of its own, so changing the mA value must also notify it.
            // Otherwise bindings to the percent would keep showing the old value.
            set { value_mA = value; NotifyPropertyChangedNew("Value_mA"); NotifyPropertyChanged("Value_percent"); }
        }

        bool is20mA = true;
        public bool Is20mA
        {
            get { return is20mA; }
            set {
                // Raises Is20mA only on an actual change, so assigning the same flag again is
                // silent. The flag starts out true.
                if (is20mA != value)
                {
                    is20mA = value;
                    NotifyPropertyChangedNew("Is20mA");
                }
            }
        }
    }
}
