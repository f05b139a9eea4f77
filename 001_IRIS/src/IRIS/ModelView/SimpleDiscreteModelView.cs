/*
 * View models for discrete inputs and outputs. SimpleDiscreteModelView is one channel: its name, a
 * fixed global index, an optional user-name setting, a state flag, and a list of output bindings
 * with one selected. SimpleDiDoModule_Model_IrisDin groups a module name with two collections of
 * such channels. Setters raise NotifyPropertyChangedNew. Name, UserNameUst and State notify only
 * when the value changes; the collection and selection setters always notify.
 */
using IRIS.Model;
using System.Collections.ObjectModel;


using IRIS.Controls;

namespace IRIS.ModelView
{
    public class SimpleDiscreteModelView : Notifier //Он же МДВВ для SimpleDiDoModule_Model_IrisDin
    {
        /// <summary>
        /// Set only by the constructor; it has no setter.
        /// </summary>
        private int idxGlobal;
        public int IdxGlobal
        {
            get
            {
                return idxGlobal;
            }
        }

        /// <summary>
        /// Public field behind UserNameUst; assigning it directly skips the change notification.
        /// </summary>
        public Setting_Model userNameUst_;

        private string name_;

        private bool state_;

        private FlOutputBindingModel flSelectedBinaryOutput;

        /// <summary>
        /// Starts as an empty collection, so the getter returns null only if the setter is given
        /// null.
        /// </summary>
        private ObservableCollection<FlOutputBindingModel> flBinaryOutputsBindingList = new ObservableCollection<FlOutputBindingModel>();

        /// <summary>
        /// userNameUst is optional and defaults to null.
        /// </summary>
        public SimpleDiscreteModelView(string name, int idx, Setting_Model userNameUst = null)
        {
            name_ = name;
            idxGlobal = idx;
            userNameUst_ = userNameUst;
        }


        public string Name
        {
            get
            {
                return name_;
            }
            set
            {
                // Notifies only on a real change, so assigning the same text raises no event.
                if (name_ !=value)
                {
                    name_ = value;
                    NotifyPropertyChangedNew("Name");
                }

            }
        }


        public Setting_Model UserNameUst
        {
            get
            {
                return userNameUst_;
            }
            set
            {
                // Notifies only when the != comparison finds a different value.
                if (userNameUst_ != value)
                {
                    userNameUst_ = value;
                    NotifyPropertyChangedNew("UserNameUst");
                }

            }
        }



        public bool State
        {
            get
            {
                return state_;
            }
            set
            {
                // Avoids a redundant notification when the state is set to the value it already
                // has.
                if (state_ != value)
                {
                    state_ = value;
                    NotifyPropertyChangedNew("State");
                }
            }
        }

        public ObservableCollection<FlOutputBindingModel> FlBinaryOutputsBindingList
        {
            get
            {
                return flBinaryOutputsBindingList;
            }
            set
            {
                // Replaces the whole collection and always notifies, even for the same instance.
                flBinaryOutputsBindingList = value;
                NotifyPropertyChangedNew("FlBinaryOutputsBindingList");
            }
        }

        public FlOutputBindingModel FlSelectedBinaryOutput
        {
            get
            {
                return flSelectedBinaryOutput;
            }
            set
            {
                // Always notifies, even when the same binding is selected again.
                flSelectedBinaryOutput = value;
                NotifyPropertyChangedNew("FlSelectedBinaryOutput");
            }
        }

    }

    /// <summary>
    /// Both channel lists start null until they are assigned.
    /// </summary>
    public class SimpleDiDoModule_Model_IrisDin : Notifier
    {
        private string name;

        private ObservableCollection<SimpleDiscreteModelView> discreteList1;

        private ObservableCollection<SimpleDiscreteModelView> discreteList2;

        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                // Always notifies, unlike SimpleDiscreteModelView.Name.
                name = value;
                NotifyPropertyChangedNew("Name");
            }
        }


        public ObservableCollection<SimpleDiscreteModelView> DiscreteList1
        {
            get
            {
                return discreteList1;
            }

            set
            {
                discreteList1 = value;
                NotifyPropertyChangedNew("DiscreteList1");
            }
        }

        public ObservableCollection<SimpleDiscreteModelView> DiscreteList2
        {
            get
            {
                return discreteList2;
            }

            set
            {
                discreteList2 = value;
                NotifyPropertyChangedNew("DiscreteList2");
            }
        }
    }
}
