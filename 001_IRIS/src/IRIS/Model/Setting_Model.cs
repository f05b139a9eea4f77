/*
 * Represents one device setting in the settings views. It keeps a raw integer or string value,
 * presents it in the form UstType selects, and writes edits to the memory map from
 * Global.modbusClient, keyed by IdUst. SimpleValue, MaskValue, ValueByMask and ActualValue each
 * run preload, then authorization, and write only when authorization returns true or is unset;
 * ValueModbus writes without either step. Only ActualValue checks the write result, skips the
 * device while offline and restores the old value on failure.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace IRIS.Model
{
    public class Setting_Model : Notifier, ISetting_Model
    {
        /// <summary>
        /// Declaration order gives the integers UstType is compared against: 0 is numeric scaled by
        /// Divider, 1 and 2 are flags, 3 is text and 4 is a raw integer.
        /// </summary>
        public enum EnumUstType
        {
            EUT_Dounble,
            EUT_Bool,
            EUT_Sign,
            EUT_String,
            EUT_CB
        }

        public string DopTexBefore { get; set; } = "";

        private ObservableCollection<string> itemSourceCb_ = new ObservableCollection<string>();
        private string ShortName_ = "";
        private string LongName_ = "";
        private int Value_;
        private string StringValue_ = "";
        private double Divider_ = 1;
        private string Dimension_ = "";
        private int UstType_;
        private int IdUst_;
        private int NumGroup_;
        private int NumBit;
        public string PredToolTip_;
        private bool isVisible_ = true;

        public Setting_Model()
        { }

        /// <summary>
        /// Sets each field through its property, so each assignment raises a notification; a
        /// non-null itemParam becomes the itemSourceCb list.
        /// </summary>
        public Setting_Model(int idUst, int numGroup, string shortName, string longName, int value, int divider,
            short addr = 0, string dimension = "", EnumUstType ustType = EnumUstType.EUT_Dounble, int numBit = 0,
            string[] itemParam = null)
        {
            ShortName = shortName;
            LongName = longName;
            Divider = divider;
            Dimension = dimension;
            UstType = (int)ustType;
            IdUst = idUst;
            NumGroup = numGroup;
            NumBit = numBit;
            if (itemParam != null)
            {
                itemSourceCb = new ObservableCollection<string>(itemParam.ToList<string>());
            }
        }

        public ObservableCollection<string> itemSourceCb
        {
            get
            {
                return itemSourceCb_;
            }
            set
            {
                itemSourceCb_ = value;
                NotifyPropertyChangedNew("itemSourceCb");
            }
        }
        public string ShortName
        {
            get { return ShortName_; }
            set
            {
                ShortName_ = value;
                NotifyPropertyChangedNew("ShortName");
            }
        }
        public string LongName
        {
            get { return LongName_; }
            set
            {
                LongName_ = value;
                NotifyPropertyChangedNew("LongName");
            }
        }
        /// <summary>
        /// Raw stored value. Setting it notifies every property derived from it, so all bound forms
        /// refresh together; it does not write to the device.
        /// </summary>
        public int Value
        {
            get
            {
                return Value_;
            }
            set
            {
                Value_ = value;
                NotifyPropertyChangedNew("Value");
                NotifyPropertyChanged("ActualValue");
                NotifyPropertyChanged("StringValue");
                NotifyPropertyChanged("StringActualValue");
                NotifyPropertyChanged("MaskValue");
                NotifyPropertyChanged("ValueByMask");
                NotifyPropertyChanged("SimpleValue");
            }
        }
        /// <summary>
        /// Notifies only on an actual change.
        /// </summary>
        public string StringValue
        {
            get
            {
                return StringValue_;
            }
            set
            {
                if (StringValue_ != value)
                {
                    StringValue_ = value;
                    NotifyPropertyChangedNew("StringValue");
                    NotifyPropertyChanged("ActualValue");
                }
            }
        }

        /// <summary>
        /// Здесь происходит установка значения с двойной записью
        /// </summary>
        public int SimpleValue
        {
            get { return Value_; }
            set
            {
                // preload runs before the authorization check, even when the write is then
                // refused.
                preload?.Invoke();

                // A missing authorization delegate counts as permission.
                bool modbusSuccess = true;
                if (authorization != null)
                    modbusSuccess = authorization();

                if (modbusSuccess)
                {
                    Value = value;
                    // Writes to the memory map without checking the result. The notifications
                    // below run whether or not the write was allowed, so the view re-reads the
                    // unchanged value after a refusal.
                    Global.modbusClient.GetMemMap().SetUst(IdUst, this.Value_);
                }

                NotifyPropertyChangedNew("SimpleValue");
                NotifyPropertyChanged("ActualValue");
            }
        }
        public int MaskValue
        {
            get
            {
                return Value_;
            }
            set
            {
                preload?.Invoke();

                bool modbusSuccess = true;
                if (authorization != null)
                    modbusSuccess = authorization();

                if (modbusSuccess)
                {
                    // Toggles the bits in value: if none of them are set, all are added; otherwise
                    // all are cleared. With Value 0b0101, value 0b0100 gives 0b0001 and value
                    // 0b0010 gives 0b0111.
                    if ((value & this.Value) == 0)
                        this.Value = this.Value | value;
                    else
                        this.Value = this.Value & (~value);

                    Global.modbusClient.GetMemMap().SetUst(IdUst, Value_);
                }

                NotifyPropertyChangedNew("MaskValue");
                NotifyPropertyChanged("ActualValue");
            }
        }

        /// <summary>
        /// Presents a one-hot value as a 1-based bit number, with 0 meaning no bit. The lowest set
        /// bit wins, so Value 12 (0b1100) reads as 3.
        /// </summary>
        public int ValueByMask
        {
            get
            {
                if (Value_ == 0) return 0;
                int j = 0;
                for (int i = 0; i < 32; i++)
                    if ((Value_ & (1 << i)) > 0)
                    {
                        j = i + 1;
                        break;
                    }

                return j;
            }
            set
            {
                preload?.Invoke();

                bool modbusSuccess = true;
                if (authorization != null)
                    modbusSuccess = authorization();

                if (modbusSuccess)
                {
                    // Reverse mapping: 3 stores 1 << 2 = 4, and 0 stores 0.
                    if (value != 0)
                        this.Value = 1 << (value - 1);
                    else
                        this.Value = 0;

                    // The null-conditional means a missing memory map skips the write instead of
                    // throwing.
                    Global.modbusClient.GetMemMap()?.SetUst(IdUst, Value_);
                }

                NotifyPropertyChangedNew("ValueByMask");
                NotifyPropertyChanged("ActualValue");
            }
        }

        /// <summary>
        /// Text form of ActualValue. The setter passes the string to ActualValue's setter, which
        /// converts it according to UstType.
        /// </summary>
        public string StringActualValue
        {
            get
            {
                return this.ActualValue.ToString();
            }
            set
            {
                this.ActualValue = value;
                NotifyPropertyChangedNew("StringActualValue");
                NotifyPropertyChanged("ActualValue");
            }
        }

        /// <summary>
        /// Writes straight to the memory map with no preload or authorization step.
        /// </summary>
        public int ValueModbus
        {
            get { return Value; }
            set
            {
                Value = value;
                Global.modbusClient.GetMemMap().SetUst(IdUst, Value);
            }
        }

        /// <summary>
        /// Invoked after each authorized ActualValue write attempt, whether it succeeded or not, so
        /// dependent data can refresh.
        /// </summary>
        public delegate void UpdateOtherData();
        public UpdateOtherData updateOtherData;

        public object ActualValue
        {
            get
            {
                // Types not listed, including 0, fall to the default: Value_ 2345 with Divider 100
                // reads as 23.45. Flags read true for any value of 1 or more.
                switch (UstType)
                {
                    default: return Value_ / (double)Divider;
                    case 4: return Value_;
                    case 1:
                    case 2:
                        return Value >= 1;
                    case 3:
                        return StringValue;
                }
            }
            set
            {
                preload?.Invoke();

                bool modbusSuccess = true;
                if (authorization != null)
                    modbusSuccess = authorization();

                if (modbusSuccess)
                {
                    // Saved so a failed device write can be undone.
                    var prevValue = Value_;
                    var prevStringValue = StringValue_;

                    // Fields are set directly, so the Value and StringValue notifications do not
                    // fire; only ActualValue is announced at the end.
                    switch (UstType)
                    {
                        case 0:
                        case 4:
                            // The value is parsed from its string form, so a non-numeric input
                            // throws here. Scaling rounds to the nearest stored unit.
                            Value_ = (int)System.Math.Round(double.Parse(value.ToString()) * Divider);
                            // In offline mode only the local value changes, and modbusSuccess
                            // stays true.
                            if (IRIS.ModelView.BaseModelView.IsOffline == false)
                                modbusSuccess &= Global.modbusClient.GetMemMap().SetUst(IdUst, Value_);
                            break;
                        case 1:
                            Value_ = (bool)value == true ? 1 : 0;
                            if (IRIS.ModelView.BaseModelView.IsOffline == false)
                                modbusSuccess &= Global.modbusClient.GetMemMap().SetUst(IdUst, Value_);
                            break;
                        // Type 2 writes the single bit NumBit of the setting, not the whole
                        // integer.
                        case 2:
                            Value_ = (bool)value == true ? 1 : 0;
                            if (IRIS.ModelView.BaseModelView.IsOffline == false)
                                modbusSuccess &= Global.modbusClient.GetMemMap().SetUst(IdUst, (bool)value, NumBit);
                            break;
                        case 3:
                            StringValue_ = (string)value;
                            if (IRIS.ModelView.BaseModelView.IsOffline == false)
                                modbusSuccess &= Global.modbusClient.GetMemMap().SetUst(IdUst, StringValue_);
                            break;
                    }

                    // Either field may have changed above, so both are restored together.
                    if (modbusSuccess == false)
                    {
                        // целостность memMap/device
                        Value_ = prevValue;
                        StringValue_ = prevStringValue;
                    }

                    updateOtherData?.Invoke();
                }
                // Notified even when authorization fails, so the view drops an edit that was not
                // applied.
                NotifyPropertyChangedNew("ActualValue");
            }
        }
        /// <summary>
        /// Divides the raw value for display, scales entered numbers back, and sets Step.
        /// </summary>
        public double Divider
        {
            get { return Divider_; }
            set
            {
                Divider_ = value;
                NotifyPropertyChangedNew("Divider");
            }
        }
        public string Dimension
        {
            get { return Dimension_; }
            set
            {
                Dimension_ = value;
                NotifyPropertyChangedNew("Dimension");
            }
        }

        public int UstType
        {
            get { return UstType_; }
            set
            {
                UstType_ = value;
                NotifyPropertyChangedNew("UstType");
            }
        }
        public int IdUst
        {
            get { return IdUst_; }
            set
            {
                IdUst_ = value;
                NotifyPropertyChangedNew("IdUst");
            }
        }

        public int NumGroup
        {
            get { return NumGroup_; }
            set
            {
                NumGroup_ = value;
                NotifyPropertyChangedNew("NumGroup");
            }
        }

        public double max_ { get; set; }
        public double Max
        {
            get { return max_ * 1; }
            set
            {
                max_ = value;
                NotifyPropertyChangedNew("Max");
                NotifyPropertyChangedNew("ToolTip");
            }
        }
        /// <summary>
        /// One raw unit in display terms, so Divider 100 gives 0.01; writes are ignored.
        /// </summary>
        public double Step
        {
            get { return 1 / Divider; }
            set { }
        }
        public double min_ { get; set; }
        public double Min
        {
            get { return min_ * 1; }
            set
            {
                min_ = value;
                NotifyPropertyChangedNew("Min");
                NotifyPropertyChangedNew("ToolTip");
            }
        }

        /// <summary>
        /// Text placed before the range in ToolTip; setting it refreshes ToolTip.
        /// </summary>
        public string PredToolTip
        {
            get
            {
                return PredToolTip_;
            }
            set
            {
                PredToolTip_ = value;
                NotifyPropertyChangedNew("ToolTip");
            }
        }
        /// <summary>
        /// PredToolTip "A. " with Min 0 and Max 10 gives "A. Диапазон 0 - 10"; a null prefix
        /// concatenates as empty.
        /// </summary>
        public string ToolTip
        {
            get
            {
                return PredToolTip + "Диапазон " + this.Min + " - " + this.Max;
            }
            set { }
        }

        public bool IsVisible
        {
            get { return isVisible_; }
            set
            {
                isVisible_ = value;
                NotifyPropertyChangedNew("IsVisible");
            }
        }

        /// <summary>
        /// Consulted before every editing write except ValueModbus; false leaves the value
        /// unchanged.
        /// </summary>
        public delegate bool DelegateAuthorization();
        public DelegateAuthorization authorization;

        /// <summary>
        /// Runs first in each editing setter, before authorization.
        /// </summary>
        public delegate void DelegatePreload();
        public DelegatePreload preload;
    }
}
