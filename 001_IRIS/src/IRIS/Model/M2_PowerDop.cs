/*
 * One named row holding two text values for binding; each setter stores its value and notifies its
 * own property. Val1 is kept in p_ and Val2 in pSec_.
 */
namespace IRIS.Model
{
    public class M2_PowerDop : Notifier
    {
        public string Name
        {
            get { return name_; }
            set
            {
                name_ = value;
                NotifyPropertyChanged("Name");
            }
        }

        public string Val1
        {
            get { return p_; }
            set
            {
                p_ = value;
                NotifyPropertyChangedNew("Val1");
            }
        }
        public string Val2
        {
            get { return pSec_; }
            set
            {
                pSec_ = value;
                NotifyPropertyChangedNew("Val2");
            }
        }

        private string name_;
        private string p_;
        private string pSec_;



    }
}
