/*
 * Exposes one analog output channel as two Setting_Model objects, a measurement id and a range
 * type, plus a percent output value. Each setting is reachable two ways: through Value directly,
 * and through SimpleValue behind the authorization delegate. A write through either route notifies
 * the paired property, because both read the same Setting_Model. The mA value is computed from the
 * stored percent.
 */
using System;

namespace IRIS.Model
{
    public class AosModel : Notifier
    {
        public delegate bool DelegateAuthorization();
        public DelegateAuthorization authorization;

        public int IdxAos { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Both settings are required for MeasId, MeasIdWithBd, Type and TypeWithBd to work. The
        /// constructor does not check them for null.
        /// </summary>
        private Setting_Model measId_;
        private Setting_Model measRange_;
        public AosModel(int i, string name, Setting_Model measId, Setting_Model measRange)
        {
            IdxAos = i;
            Name = name;
            measId_ = measId;
            measRange_ = measRange;
        }


        private double value_percent;

        public double Value_percent
        {
            get { return value_percent; }
            // Value_mA is derived from the percent, so both are notified here.
            set { value_percent = value; NotifyPropertyChangedNew("Value_percent"); NotifyPropertyChangedNew("Value_mA"); }
        }

        public double Value_mA
        {
            get
            {
                // Maps 0..100 % onto 0..20 mA, for example 50 % gives 50*20/100 = 10 mA. Values
                // outside 0..100 are not clamped.
                return value_percent*20/100;
            }
        }

        bool isNotDc_;
        public bool IsNotDc
        {
            get { return isNotDc_; }
            set { isNotDc_ = value; NotifyPropertyChangedNew("IsNotDc"); }
        }

        public int MeasId
        {
            get { return measId_.Value; }
            // Writes Value and then notifies MeasIdWithBd as well, because it reads the same
            // Setting_Model.
            set { measId_.Value = value; NotifyPropertyChangedNew("MeasId"); NotifyPropertyChangedNew("MeasIdWithBd"); }
        }

        public int MeasIdWithBd
        {
            get { return measId_.SimpleValue; }
            // authorization must be assigned before this setter runs, or Invoke throws. When it
            // returns false, nothing is written and nothing is notified.
            set { if (authorization.Invoke()) { measId_.SimpleValue = value; NotifyPropertyChangedNew("MeasIdWithBd"); } }
        }

        public int Type
        {
            get { return measRange_.Value; }
            set { measRange_.Value = value; NotifyPropertyChangedNew("Type"); NotifyPropertyChangedNew("TypeWithBd"); }
        }

        public int TypeWithBd
        {
            get { return measRange_.SimpleValue; }
            // Follows the same gate as MeasIdWithBd. A denied write leaves SimpleValue as it was
            // and raises no event.
            set { if (authorization.Invoke()) { measRange_.SimpleValue = value; NotifyPropertyChangedNew("TypeWithBd"); } }
        }
    }
}
