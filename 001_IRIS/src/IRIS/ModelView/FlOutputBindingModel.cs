/*
 * A bindable id and name pair. Each setter raises PropertyChanged under its own name, even when
 * the value does not change.
 */
using IRIS.Model;

namespace IRIS.ModelView
{
    public class FlOutputBindingModel : Notifier
    {
        private uint flId;
        private string flName;

        public uint FlId
        {
            get { return flId; }
            set
            {
                flId = value;
                NotifyPropertyChangedNew("FlId");
            }
        }

        public string FlName
        {
            get { return flName; }
            set
            {
                flName = value;
                NotifyPropertyChangedNew("FlName");
            }
        }
    }
}
