/*
 * Models one analog output channel for binding. It holds a measurement-id setting, min/max
 * settings, an optional user name, a percent output value and a list of selectable output
 * bindings. The percent is the only stored value; Value_mA is computed from it on each read.
 * Picking an entry in FlSelectedAnalogOutput drives IsFlOutSelected, which counts an entry as a
 * real selection only if its FlId is not uint.MaxValue.
 */
using IRIS.ModelView;
using System.Collections.ObjectModel;

namespace IRIS.Model
{
    public class AosModel2 : Notifier
    {
        public delegate bool DelegateAuthorization();
        public DelegateAuthorization authorization;

        public int IdxAos { get; set; }
        public string Name { get; set; }

        private Setting_Model measId_;
        public Setting_Model MeasId
        {
            get { return measId_; }
            set { measId_ = value; NotifyPropertyChangedNew("MeasId"); }
        }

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

        /// <summary>
        /// Optional setting that is null when omitted from the constructor. Its setter raises no
        /// notification.
        /// </summary>
        public Setting_Model AoUserNameUst { get; set; }

        /// <summary>
        /// Starts as an empty collection, so bindings never see null unless a null list is assigned
        /// later.
        /// </summary>
        private ObservableCollection<FlOutputBindingModel> flAnalogOutputsBindingList 
            = new ObservableCollection<FlOutputBindingModel>();

        /// <summary>
        /// Settings are stored in the backing fields without notifications. The binding list and
        /// selection are left at their defaults: an empty list and a null selection.
        /// </summary>
        public AosModel2(
            int i, 
            string name, 
            Setting_Model measId, 
            Setting_Model minS,
            Setting_Model maxS, 
            Setting_Model minP, 
            Setting_Model maxP,
            Setting_Model aoUserNameUst = null)
        {
            IdxAos = i;
            Name = name;
            measId_ = measId;
            minS_ = minS;
            maxS_ = maxS;
            minP_ = minP;
            maxP_ = maxP;
            AoUserNameUst = aoUserNameUst;
        }


        private double value_percent;

        public double Value_percent
        {
            get { return value_percent; }
            // Value_mA has no field and depends on this value, so it is notified too.
            set { value_percent = value; NotifyPropertyChangedNew("Value_percent"); NotifyPropertyChangedNew("Value_mA"); }
        }

        public double Value_mA
        {
            get
            {
                // Converts percent to mA on a 0..20 scale, for example 75 % gives 15 mA. There is
                // no clamping.
                return value_percent*20/100;
            }
        }

        /// <summary>
        /// Replacing the whole collection raises FlAnalogOutputsBindingList. Adding to or removing
        /// from the current collection notifies through the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<FlOutputBindingModel> FlAnalogOutputsBindingList
        {
            get { return flAnalogOutputsBindingList; }
            set {
                flAnalogOutputsBindingList = value;
                NotifyPropertyChangedNew("FlAnalogOutputsBindingList");
            }
        }

        private FlOutputBindingModel flSelectedAnalogOutput;
        public FlOutputBindingModel FlSelectedAnalogOutput
        {
            get { return flSelectedAnalogOutput; }
            // IsFlOutSelected is computed from this field, so a new selection must notify it as
            // well.
            set { 
                flSelectedAnalogOutput = value;
                NotifyPropertyChangedNew("FlSelectedAnalogOutput");
                NotifyPropertyChanged("IsFlOutSelected");
            }
        }

        bool isVisible;
        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                // Notifies only when the flag really changes.
                if (isVisible != value)
                {
                    isVisible = value;
                    NotifyPropertyChangedNew("IsVisible");
                }
            }
        }

        /// <summary>
        /// Gives false both for a null selection and for an entry whose FlId equals uint.MaxValue.
        /// That value is treated as "no output" rather than as a real binding.
        /// </summary>
        public bool IsFlOutSelected
        {
            get { 
                if(
                    flSelectedAnalogOutput != null
                    && flSelectedAnalogOutput.FlId != uint.MaxValue)
                    return true;
                else
                    return false;
            }
        }
    }
}
