/*
 * A named on/off row whose Name and State setters raise a change notification only when the new
 * value differs, so repeated writes of the same state raise none.
 */
using IRIS.Model;

namespace IRIS.ModelView.IrisDin
{
    public class M2_SimpleDiDoModel : Notifier
    {
        private string name_;
        private bool state_;
        public M2_SimpleDiDoModel(string name)
        {
            name_ = name;
        }

        public string Name
        {
            get => name_;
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
            get => state_;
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
}
