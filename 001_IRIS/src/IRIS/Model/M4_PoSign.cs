/*
 * Bindable description of one signal row in a settings table. It carries display texts, visibility
 * and lock flags, one or two current readings, and links to the device settings that hold its flag
 * bits. Each property with a backing field stores the value and raises a change under its own
 * name, with no validation and no effect on other properties. The computed IsCheckedCheckbox reads
 * bit NumBitPo of the value behind pPoFlagsDo, so both must be set before it is read.
 * Rs485NumBitPo, Rs485pPoFlagsDo and IsRs485 are stored alongside and play no part in
 * IsCheckedCheckbox.
 */
using static Modbus.MemoryMap.MemoryMapDevice;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace IRIS.Model
{
    /// <summary>
    /// Derives from Notifier; NotifyPropertyChangedNew is the only notification call used in this
    /// class.
    /// </summary>
    public class M4_PoSign : Notifier
    {
        /// <summary>
        /// Common is pinned to 0, so default(PoType), and Type on a new object, is Common.
        /// PowerQuality and DI follow as 1 and 2.
        /// </summary>
        public enum PoType
        {
            Common = 0, PowerQuality, DI
        }

        /// <summary>
        /// Auto property with no notification, so a binding will not refresh if Type changes after
        /// binding.
        /// </summary>
        public PoType Type { get; set; }

        /// <summary>
        /// The visibility flags default to true and the other boolean flags default to false.
        /// </summary>
        bool isVisibleInTable_ = true;
        public bool IsVisibleInTable
        {
            get
            {
                return isVisibleInTable_;
            }
            set
            {
                isVisibleInTable_ = value;
                NotifyPropertyChangedNew("IsVisibleInTable");
            }
        }

        bool isInvertable_ = false;
        public bool IsInvertable
        {
            get
            {
                return isInvertable_;
            }
            set
            {
                isInvertable_ = value;
                NotifyPropertyChangedNew("IsInvertable");
            }
        }

        /// <summary>
        /// Stored only; this class does not check it against IsInvertable or pPoFlagsDiInvert.
        /// </summary>
        bool isInverted_ = false;
        public bool IsInverted
        {
            get
            {
                return isInverted_;
            }
            set
            {
                isInverted_ = value;
                NotifyPropertyChangedNew("IsInverted");
            }
        }

        bool Po_ = false;
        public bool Po
        {
            get
            {
                return Po_;
            }
            set
            {
                Po_ = value;
                NotifyPropertyChangedNew("Po");
            }
        }

        /// <summary>
        /// Held as the concrete ModelSetting, while the flag settings below are typed as
        /// IModelSetting.
        /// </summary>
        ModelSetting GranSignPo_;
        public ModelSetting GranSignPo
        {
            get
            {
                return GranSignPo_;
            }
            set
            {
                GranSignPo_ = value;
                NotifyPropertyChangedNew("GranSignPo");
            }
        }

        double CurValueSign_ = 0;
        public double CurValueSign
        {
            get
            {
                return CurValueSign_;
            }
            set
            {
                CurValueSign_ = value;
                NotifyPropertyChangedNew("CurValueSign");
            }
        }

        /// <summary>
        /// Second reading. HasTwoValue only flags that it applies; nothing here ties the two values
        /// together.
        /// </summary>
        double CurValueSign2_ = 0;
        public double CurValueSign2
        {
            get
            {
                return CurValueSign2_;
            }
            set
            {
                CurValueSign2_ = value;
                NotifyPropertyChangedNew("CurValueSign2");
            }
        }

        bool HasTwoValue_ = false;
        public bool HasTwoValue
        {
            get
            {
                return HasTwoValue_;
            }
            set
            {
                HasTwoValue_ = value;
                NotifyPropertyChangedNew("HasTwoValue");
            }
        }

        /// <summary>
        /// Source of the flag word for IsCheckedCheckbox. It is null until assigned, and reading
        /// IsCheckedCheckbox before then throws NullReferenceException.
        /// </summary>
        public IModelSetting pPoFlagsDo { get; set; }
        public IModelSetting pPoFlagsDiInvert { get; set; }


        bool IsVisible_ = true;
        public bool IsVisible
        {
            get
            {
                return IsVisible_;
            }
            set
            {
                IsVisible_ = value;
                NotifyPropertyChangedNew("IsVisible");
            }
        }

        bool IsVisibleCurValue_ = true;
        public bool IsVisibleCurValue
        {
            get
            {
                return IsVisibleCurValue_;
            }
            set
            {
                IsVisibleCurValue_ = value;
                NotifyPropertyChangedNew("IsVisibleCurValue");
            }
        }

        /// <summary>
        /// Independent of NumBitPo; nothing here derives one from the other.
        /// </summary>
        int NumSIgnForView_;
        public int NumSIgnForView
        {
            get
            {
                return NumSIgnForView_;
            }
            set
            {
                NumSIgnForView_ = value;
                NotifyPropertyChangedNew("NumSIgnForView");
            }
        }

        /// <summary>
        /// Bit position within pPoFlagsDo.Value. Setting it raises NumBitPo only, not
        /// IsCheckedCheckbox.
        /// </summary>
        int NumBitPo_;
        public int NumBitPo
        {
            get
            {
                return NumBitPo_;
            }
            set
            {
                NumBitPo_ = value;
                NotifyPropertyChangedNew("NumBitPo");
            }
        }

        string Name_;
        public string Name
        {
            get
            {
                return Name_;
            }
            set
            {
                Name_ = value;
                NotifyPropertyChangedNew("Name");
            }
        }

        string SignBigLittle_;
        public string SignBigLittle
        {
            get
            {
                return SignBigLittle_;
            }
            set
            {
                SignBigLittle_ = value;
                NotifyPropertyChangedNew("SignBigLittle");
            }
        }

        string Dimenshion_;
        public string Dimenshion
        {
            get
            {
                return Dimenshion_;
            }
            set
            {
                Dimenshion_ = value;
                NotifyPropertyChangedNew("Dimenshion");
            }
        }

        string Tip_;
        public string Tip
        {
            get
            {
                return Tip_;
            }
            set
            {
                Tip_ = value;
                NotifyPropertyChangedNew("Tip");
            }
        }

        bool IsListUst_ = false;
        public bool IsListUst
        {
            get
            {
                return IsListUst_;
            }
            set
            {
                IsListUst_ = value;
                NotifyPropertyChangedNew("IsListUst");
            }
        }

        bool IsCosValue_;
        public bool IsCosValue
        {
            get
            {
                return IsCosValue_;
            }
            set
            {
                IsCosValue_ = value;
                NotifyPropertyChangedNew("IsCosValue");
            }
        }

        string BlockedTooltip_;
        public string BlockedTooltip
        {
            get
            {
                return BlockedTooltip_;
            }
            set
            {
                BlockedTooltip_ = value;
                NotifyPropertyChangedNew("BlockedTooltip");
            }
        }

        bool IsBlocked_ = false;
        public bool IsBlocked
        {
            get
            {
                return IsBlocked_;
            }
            set
            {
                IsBlocked_ = value;
                NotifyPropertyChangedNew("IsBlocked");
            }
        }

        bool IsBlockedVisible_ = false;
        public bool IsBlockedVisible
        {
            get
            {
                return IsBlockedVisible_;
            }
            set
            {
                IsBlockedVisible_ = value;
                NotifyPropertyChangedNew("IsBlockedVisible");
            }
        }

        /// <summary>
        /// Computed on each read with mask 1 &lt;&lt; NumBitPo_. With NumBitPo 3 and flags 10, the
        /// mask is 8 and 10 &amp; 8 is 8, so the result is true; with NumBitPo 2, the mask is 4 and
        /// 10 &amp; 4 is 0, so it is false. Shifting an int uses the count modulo 32. This class
        /// never raises a change for this property.
        /// </summary>
        public bool IsCheckedCheckbox
        {
            get
            {
                return (pPoFlagsDo.Value & (1 << NumBitPo_)) != 0;
            }
        }

        bool IsVisibleSostPo_ = true;
        public bool IsVisibleSostPo
        {
            get
            {
                return IsVisibleSostPo_;
            }
            set
            {
                IsVisibleSostPo_ = value;
                NotifyPropertyChangedNew("IsVisibleSostPo");
            }
        }

        bool IsVisibleUstBolsheRavno_ = true;
        public bool IsVisibleUstBolsheRavno
        {
            get
            {
                return IsVisibleUstBolsheRavno_;
            }
            set
            {
                IsVisibleUstBolsheRavno_ = value;
                NotifyPropertyChangedNew("IsVisibleUstBolsheRavno");
            }
        }

        /// <summary>
        /// Defaults to true and is kept separately from IsBlocked; nothing here keeps the two
        /// consistent.
        /// </summary>
        bool IsNotBlockForEdit_ = true;
        public bool IsNotBlockForEdit
        {
            get
            {
                return IsNotBlockForEdit_;
            }
            set
            {
                IsNotBlockForEdit_ = value;
                NotifyPropertyChangedNew("IsNotBlockForEdit");
            }
        }

        bool IsVisiblePo_ = true;
        public bool IsVisiblePo
        {
            get
            {
                return IsVisiblePo_;
            }
            set
            {
                IsVisiblePo_ = value;
                NotifyPropertyChangedNew("IsVisiblePo");
            }
        }

        /// <summary>
        /// Flag only; setting it does not switch IsCheckedCheckbox to the Rs485 bit and setting.
        /// </summary>
        bool isRs485 = false;

        public bool IsRs485
        {
            get
            {
                return isRs485;
            }
            set
            {
                isRs485 = value;
                NotifyPropertyChangedNew("IsRs485");
            }
        }

        /// <summary>
        /// Bit position paired with Rs485pPoFlagsDo, kept separate from NumBitPo.
        /// </summary>
        int Rs485NumBitPo_ = 0;
        public int Rs485NumBitPo
        {
            get
            {
                return Rs485NumBitPo_;
            }
            set
            {
                Rs485NumBitPo_ = value;
                NotifyPropertyChangedNew("Rs485NumBitPo");
            }
        }

        /// <summary>
        /// Auto property with no notification, null until assigned.
        /// </summary>
        public IModelSetting Rs485pPoFlagsDo { get; set; }

        /// <summary>
        /// Not created here; it stays null until a caller assigns a collection.
        /// </summary>
        public ObservableCollection<ModelSetting> DopSettings { get; set; }
    }
}
