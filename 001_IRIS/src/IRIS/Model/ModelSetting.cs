using System;
using System.Globalization;
using IRIS.ModelView;

namespace IRIS.Model
{
    /// <summary>
    /// One device setting. Value is the number the device holds; the ActualValue forms show it
    /// divided by Divider and, when set, check it against Min..Max (in shown units), ask for
    /// access through the view model it is attached to, and write it to the device.
    /// </summary>
    public class ModelSetting : Notifier, IModelSetting
    {
        private int value_;
        private string toolTip_;
        private readonly int numBit_;
        private Base_M3_SettingsModelView m3_;
        private BaseIrisModelView irisModel_;
        private Func<bool> authorization_;

        public ModelSetting(int id = 0, double min = 0, double max = 0, double step = 1, uint divider = 1,
            bool isNeedApply = false, string name = "", int numBit = 0)
        {
            Id = id;
            Divider = divider;
            Min = min;
            Max = max;
            step_ = (uint)step;
            IsNeedApply = isNeedApply;
            Name = name;
            numBit_ = numBit;
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public uint Divider { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public uint step_ { get; set; }
        public uint Unit { get; set; }
        public bool IsNeedApply { get; set; }
        public bool IsSelect { get; set; }
        public string Dimenshion { get; set; } = "";
        public string Tip { get; set; } = "";

        /// <summary>
        /// Bounds in device units.
        /// </summary>
        public int min_
        {
            get { return (int)Math.Round(Min * Divider); }
            set { Min = (double)value / Divider; }
        }

        public int max_
        {
            get { return (int)Math.Round(Max * Divider); }
            set { Max = (double)value / Divider; }
        }

        /// <summary>
        /// Step in shown units.
        /// </summary>
        public double Step
        {
            get { return (double)step_ / Divider; }
            set { step_ = (uint)Math.Round(value * Divider); }
        }

        public string ToolTip
        {
            get { return toolTip_ ?? "Диапазон " + Min + " - " + Max; }
            set { toolTip_ = value; }
        }

        /// <summary>
        /// The device's value. Setting it only changes the model (as after a read from the device).
        /// </summary>
        public int Value
        {
            get { return value_; }
            set
            {
                value_ = value;
                Update();
                m3_?.NotifierRes();
                irisModel_?.NotifierRes();
            }
        }

        public double DoubleActualValue
        {
            get { return (double)value_ / Divider; }
            set { SetDeviceValue((int)Math.Round(value * Divider), true); }
        }

        public int IntActualValue
        {
            get { return (int)DoubleActualValue; }
            set { DoubleActualValue = value; }
        }

        public string ActualValue
        {
            get { return DoubleActualValue.ToString(CultureInfo.CurrentCulture); }
            set
            {
                if (double.TryParse(value?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
                    DoubleActualValue = d;
                else
                    Update();
            }
        }

        /// <summary>
        /// Bit numBit of the value.
        /// </summary>
        public bool BoolActualValue
        {
            get { return (value_ >> numBit_ & 1) != 0; }
            set { SetDeviceValue(value ? value_ | 1 << numBit_ : value_ & ~(1 << numBit_), false); }
        }

        /// <summary>
        /// The value as bits; setting a mask switches those bits over (sets them when none is set,
        /// clears them otherwise).
        /// </summary>
        public uint MaskValue
        {
            get { return (uint)value_; }
            set { SetDeviceValue((int)(((uint)value_ & value) == 0 ? (uint)value_ | value : (uint)value_ & ~value), false); }
        }

        public void SetMv(Base_M3_SettingsModelView m3_)
        {
            this.m3_ = m3_;
        }

        public void SetMvCommon(BaseIrisModelView irisModel)
        {
            irisModel_ = irisModel;
            authorization_ = irisModel.checkedPass;
        }

        public void SetMvCommon(MainPageModelView fastSettings)
        {
            authorization_ = fastSettings.startAuthorization;
        }

        /// <summary>
        /// May the value be written: offline always; online the view model it is attached to
        /// asks for the device password when needed.
        /// </summary>
        public bool CheckAccess()
        {
            if (BaseModelView.IsOffline)
                return true;
            return authorization_ == null || authorization_();
        }

        /// <summary>
        /// Writes Value to the device (nothing offline); false when the device refused it.
        /// </summary>
        public bool SetUstValToModbus()
        {
            if (BaseModelView.IsOffline)
                return true;
            return Global.modbusClient.GetMemMap().SetUst(Id, value_);
        }

        /// <summary>
        /// Raises the change of every form of the value, so the bindings read it again.
        /// </summary>
        public void Update()
        {
            NotifyPropertyChanged(nameof(Value));
            NotifyPropertyChanged(nameof(ActualValue));
            NotifyPropertyChanged(nameof(DoubleActualValue));
            NotifyPropertyChanged(nameof(IntActualValue));
            NotifyPropertyChanged(nameof(BoolActualValue));
            NotifyPropertyChanged(nameof(MaskValue));
        }

        private void SetDeviceValue(int newValue, bool checkRange)
        {
            if ((!checkRange || (newValue >= min_ && newValue <= max_)) && CheckAccess())
            {
                int prevValue = value_;
                Value = newValue;
                if (!SetUstValToModbus())
                    Value = prevValue;
                else if (IsNeedApply && irisModel_ != null)
                    irisModel_.IsNeedApplySettings = true;
            }
            else
                Update();
        }
    }
}
