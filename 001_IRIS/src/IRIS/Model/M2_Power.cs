/*
 * Holds live power readings for data binding: frequency, cos, two sets of P, Q and S strings (the
 * second set with the Sec suffix), and discrete output and input monitor flags with their names.
 * Each setter stores the value and raises a change notification for its own property. The two name
 * setters skip the notification when the value is unchanged. Readings are stored as given, with no
 * numeric conversion.
 */
namespace IRIS.Model
{
    public class M2_Power : Notifier
    {
        public double Freq
        {
            get { return freq_; }
            set
            {
                freq_ = value;
                NotifyPropertyChanged("Freq");
            }
        }

        /// <summary>
        /// Stored as text exactly as supplied; no formatting happens here.
        /// </summary>
        public string P
        {
            get { return p_; }
            set
            {
                p_ = value;
                NotifyPropertyChanged("P");
            }
        }

        public string Q
        {
            get { return q_; }
            set
            {
                q_ = value;
                NotifyPropertyChanged("Q");
            }
        }

        public string S
        {
            get { return s_; }
            set
            {
                s_ = value;
                NotifyPropertyChanged("S");
            }
        }

        public float Cos
        {
            get { return cos_; }
            set
            {
                cos_ = value;
                NotifyPropertyChanged("Cos");
            }
        }


        public string PSec
        {
            get { return pSec_; }
            set
            {
                pSec_ = value;
                NotifyPropertyChanged("PSec");
            }
        }

        public string QSec
        {
            get { return qSec_; }
            set
            {
                qSec_ = value;
                NotifyPropertyChanged("QSec");
            }
        }

        public string SSec
        {
            get { return sSec_; }
            set
            {
                sSec_ = value;
                NotifyPropertyChanged("SSec");
            }
        }

        /// <summary>
        /// Both monitor flags start true until a caller sets them.
        /// </summary>
        public bool DOMon
        {
            get { return do_; }
            set
            {
                do_ = value;
                NotifyPropertyChanged("DOMon");
            }
        }

        public bool DIMon
        {
            get { return di_; }
            set
            {
                di_ = value;
                NotifyPropertyChanged("DIMon");
            }
        }

        /// <summary>
        /// The equality check means repeated writes of the same name raise no notification.
        /// </summary>
        public string DOMonName
        {
            get { return doName_; }
            set
            {
                if (doName_ != value)
                {
                    doName_ = value;
                    NotifyPropertyChangedNew("DOMonName");
                }
            }
        }

        public string DIMonName
        {
            get { return diName_; }
            set
            {
                if (diName_ != value)
                {
                    diName_ = value;
                    NotifyPropertyChangedNew("DIMonName");
                }
            }
        }

        private string doName_;
        private string diName_;
        private double freq_;
        private bool do_ = true;
        private bool di_ = true;
        private string p_;
        private string q_;
        private string s_;
        private float cos_;
        private string pSec_;
        private string qSec_;
        private string sSec_;

    }
}
