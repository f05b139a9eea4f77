/*
 * Holds per-channel calibration data for binding and pushes edits into a Modbus memory map.
 * M7_Calibr describes one channel: its name, channel-wide offsets and gains, and a BindingList of
 * RangeCalibr entries that InitRange fills during construction. Each RangeCalibr holds one range's
 * left boundary and its K and B coefficients. The plain properties only store a value and raise
 * notifications. The …View setters also write the new value to the memory map fetched from
 * Global.modbusClient. The SetXxx methods write to a memory map that the caller passes in.
 */
using Modbus.ModbusClientNS;
using System;
using System.ComponentModel;

namespace IRIS.Model
{
    /// <summary>
    /// One calibration range of one channel, identified by IdxChan and IdxRange, which pick the
    /// slot each memory map write targets. For channel index 6, writes to the boundary and to B go
    /// through the Cos setters, which take only the range index.
    /// </summary>
    public class RangeCalibr : Notifier
    {
        /// <summary>
        /// Leaves the boundary and both coefficients at 0. InitRange builds ranges this way, and
        /// the copy constructor then fills them through the plain setters.
        /// </summary>
        public RangeCalibr(uint idxChanel, uint idxRange)
        {
            this.IdxChan = idxChanel;
            this.IdxRange = idxRange;
        }

        /// <summary>
        /// Assigns the backing fields directly, so it raises no change notification and writes
        /// nothing to the memory map.
        /// </summary>
        public RangeCalibr(uint idxChanel, uint idxRange, float leftGran, float koefK, float koefB)
        {
            this.IdxChan = idxChanel;
            this.IdxRange = idxRange;
            this.leftGran_ = leftGran;
            this.koefK_ = koefK;
            this.koefB_ = koefB;
        }

        float leftGran_ = 0f;
        /// <summary>
        /// Stores the value and notifies without touching the device. It raises both LeftGran and
        /// LeftGranView, so controls bound to either name refresh.
        /// </summary>
        public float LeftGran
        {
            get
            {
                return leftGran_;
            }
            set
            {
                leftGran_ = value;
                NotifyPropertyChangedNew("LeftGran");
                NotifyPropertyChanged("LeftGranView");
            }
        }



        float koefK_ = 0f;
        /// <summary>
        /// Same pattern as LeftGran. The M7_Calibr copy constructor uses these plain setters, so
        /// copying a channel never writes to the memory map.
        /// </summary>
        public float KoefK
        {
            get
            {
                return koefK_;
            }
            set
            {
                koefK_ = value;
                NotifyPropertyChanged("KoefKView");
                NotifyPropertyChangedNew("KoefK");
            }
        }

        float koefB_ = 0f;
        public float KoefB
        {
            get
            {
                return koefB_;
            }
            set
            {
                koefB_ = value;
                NotifyPropertyChanged("KoefBView");
                NotifyPropertyChangedNew("KoefB");
            }
        }


        /// <summary>
        /// Shares leftGran_ with LeftGran, so both always read the same value. This setter writes
        /// to the memory map first and then raises only LeftGranView.
        /// </summary>
        public float LeftGranView
        {
            get
            {
                return leftGran_;
            }
            set
            {
                leftGran_ = value;
                // For example, IdxChan 6 with IdxRange 3 calls SetLeftGranRangeCos(3, value),
                // while IdxChan 2 with IdxRange 3 calls SetLeftGranRange(2, 3, value).
                if(IdxChan != 6)
                {
                    // The memory map is fetched again on every set, for the DeviceId produced by
                    // casting -1 unchecked, and the uint indices are cast to int.
                    Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).SetLeftGranRange((int)IdxChan, (int)IdxRange, leftGran_);
                } else
                {
                    Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).SetLeftGranRangeCos((int)IdxRange, leftGran_);
                }
                NotifyPropertyChangedNew("LeftGranView");
            }
        }

        /// <summary>
        /// Unlike LeftGranView and KoefBView, this setter has no channel-6 branch and always calls
        /// SetKoefKRange with both indices.
        /// </summary>
        public float KoefKView
        {
            get
            {
                return koefK_;
            }
            set
            {
                koefK_ = value;
                Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).SetKoefKRange((int)IdxChan, (int)IdxRange, koefK_);
                NotifyPropertyChangedNew("KoefKView");
            }
        }

        /// <summary>
        /// Uses the same channel-6 routing as LeftGranView but writes to the memory map passed in
        /// rather than the global one. It always returns true, so the result carries no outcome.
        /// </summary>
        public bool SetLeftGran(Modbus.MemoryMap.MemoryMapDevice.MMIris mMIris, float value)
        {
            leftGran_ = value;
            if (IdxChan != 6)
            {
                mMIris.SetLeftGranRange((int)IdxChan, (int)IdxRange, leftGran_);
            }
            else
            {
                mMIris.SetLeftGranRangeCos((int)IdxRange, leftGran_);
            }
            NotifyPropertyChangedNew("LeftGranView");
            return true;
        }

        /// <summary>
        /// Writes to the caller's map with both indices regardless of channel, then raises
        /// KoefKView, and always returns true.
        /// </summary>
        public bool SetKoefK(Modbus.MemoryMap.MemoryMapDevice.MMIris mMIris, float value)
        {
            koefK_ = value;
            mMIris.SetKoefKRange((int)IdxChan, (int)IdxRange, koefK_);
            NotifyPropertyChangedNew("KoefKView");
            return true;
        }
        
        /// <summary>
        /// Mirrors KoefBView's channel-6 routing on the caller's map and returns true in every
        /// case.
        /// </summary>
        public bool SetKoefB(Modbus.MemoryMap.MemoryMapDevice.MMIris mMIris, float value)
        {
            koefB_ = value;

            if (IdxChan != 6)
            {
                mMIris.SetKoefBRange((int)IdxChan, (int)IdxRange, koefB_);
            }
            else
            {
                mMIris.SetKoefBRangeCos((int)IdxRange, koefB_);
            }
            NotifyPropertyChangedNew("KoefBView");
            return true;
        }

        /// <summary>
        /// Shares koefB_ with KoefB; setting it writes to the global memory map before raising
        /// KoefBView.
        /// </summary>
        public float KoefBView
        {
            get
            {
                return koefB_;
            }
            set
            {
                koefB_ = value;

                if (IdxChan != 6)
                {
                    Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).SetKoefBRange((int)IdxChan, (int)IdxRange, koefB_);
                }
                else
                {
                    Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).SetKoefBRangeCos((int)IdxRange, koefB_);
                }
                NotifyPropertyChangedNew("KoefBView");
            }
        }

        /// <summary>
        /// Only stored and notified here. The copy constructor carries it over, and no code in this
        /// class writes it to the device.
        /// </summary>
        bool isActive_ = false;
        public bool IsActive
        {
            get
            {
                return isActive_;
            }
            set
            {
                isActive_ = value;
                NotifyPropertyChangedNew("IsActive");
            }
        }

        /// <summary>
        /// Settable after construction; a new value redirects later memory map writes but leaves
        /// the stored values where they are.
        /// </summary>
        public uint IdxChan
        {
            get;
            set;
        }
        public uint IdxRange
        {
            get;
            set;
        }
    }


    /// <summary>
    /// One measurement channel's calibration: channel-wide offsets and gains plus a list of
    /// per-range coefficients whose count depends on IsTok and IsCos.
    /// </summary>
    public class M7_Calibr : Notifier
    {
        /// <summary>
        /// InitRange reads this public field, so it must be set before InitRange runs, because the
        /// range count is fixed at that point.
        /// </summary>
        public bool IsCos = false;

        /// <summary>
        /// The fields are assigned before InitRange, so each created range carries this IdxChan and
        /// the count matches isTok and isCos.
        /// </summary>
        public M7_Calibr(bool isTok, uint idx, string name, bool isCos = false)
        {
            this.IsCos = isCos;
            this.IsTok_ = isTok;
            this.IdxChan = idx;
            this.Name = name;

            InitRange();
        }

        /// <summary>
        /// This overload leaves IsTok_ and IsCos at false, so InitRange builds COUNT_RANGE_U
        /// ranges.
        /// </summary>
        public M7_Calibr(uint idxChan, uint num, string terminals, string name, string chanelType, bool basa, float value
            , float offsetKoef, float aMin, float aMax, float ku1, float value1)
        {
            this.Name = name;
            this.Value = value;
            this.OffsetKoef = offsetKoef;
            this.AMin = aMin;
            this.AMax = aMax;
            this.Ku1 = ku1;
            this.IdxChan = idxChan;
            InitRange();
        }

        /// <summary>
        /// The copy gets new RangeCalibr objects holding the source's boundaries and coefficients,
        /// and the same IsTok and IsCos, so it holds the same number of ranges.
        /// </summary>
        public M7_Calibr(M7_Calibr item)
        {
            this.IsCos = item.IsCos;
            this.IsTok_ = item.IsTok_;
            this.OffsetKoefT = item.OffsetKoefT;
            this.KuT = item.KuT;
            this.Name = item.Name;
            this.Value = item.Value;
            this.OffsetKoef = item.OffsetKoef;
            this.AMin = item.AMin;
            this.AMax = item.AMax;
            this.Ku1 = item.Ku1;
            this.IdxChan = item.IdxChan;
            InitRange();
            // Copies through the plain setters, so nothing reaches the memory map. Bounding by
            // both counts keeps the index valid if the source's Range list was replaced with one
            // of another length.
            for (int i = 0; i < range_.Count && i < item.Range.Count; i++)
            {
                range_[i].LeftGran = item.Range[i].LeftGran;
                range_[i].KoefK = item.Range[i].KoefK;
                range_[i].KoefB = item.Range[i].KoefB;
                range_[i].IsActive = item.Range[i].IsActive;
            }
        }

        bool IsTok_;

        /// <summary>
        /// Range counts: 9 when IsTok is false, 20 when it is true, and 30 whenever IsCos is set,
        /// which overrides IsTok. These are static and writable, so a change affects only objects
        /// built afterwards.
        /// </summary>
        public static int COUNT_RANGE_U = 9;
        public static int COUNT_RANGE_I = 20;
        public static int COUNT_RANGE_COS = 30;

        /// <summary>
        /// Appends to range_ rather than replacing it, so it must run once per object. For example,
        /// IsTok true and IsCos false gives 20 entries with IdxRange 0 to 19, all sharing IdxChan.
        /// </summary>
        private void InitRange()
        {
            int CountRange = IsTok_ ? COUNT_RANGE_I : COUNT_RANGE_U;
            if(IsCos)
            {
                CountRange = COUNT_RANGE_COS;
            }

            for(int i=0; i< CountRange; i++)
            {
                range_.Add(new RangeCalibr(IdxChan, (uint)i));
            }
        }

        public float CurValue
        {
            get
            {
                return curValue_;
            }
            set
            {
                curValue_ = value;
                NotifyPropertyChanged("CurValue");
            }
        }
        float curValue_ = 0f;
        public float Value
        {
            get
            {
                return value_;
            }
            set
            {
                value_ = value;
                NotifyPropertyChanged("Value");
            }
        }
        float value_ = 0f;

        /// <summary>
        /// Plain field with no notification, so bindings do not see changes to it.
        /// </summary>
        public float CurValueTheory;

        public uint IdxChan
        {
            get;
            set;
        }

        public string Name
        {
            get
            {
                return Name_;
            }
            set
            {
                Name_ = value;
                NotifyPropertyChanged("Name");
            }
        }
        string Name_;

        public float AMin
        {
            get
            {
                return AMin_;
            }
            set
            {
                AMin_ = value;
                NotifyPropertyChanged("AMin");
            }
        }
        float AMin_ = 0;

        public float AMax
        {
            get
            {
                return AMax_;
            }
            set
            {
                AMax_ = value;
                NotifyPropertyChanged("AMax");
            }
        }
        float AMax_ = 0;


        /// <summary>
        /// The setter discards the value, so the kind fixed at construction, and with it the range
        /// count, cannot change through this property.
        /// </summary>
        public bool IsTok
        {
            get
            {
                return IsTok_;
            }
            set
            {
            }
        }

        /// <summary>
        /// Stores and notifies both names without writing to the device. OffsetKoefView shares
        /// offsetKoef_ and is the path that writes.
        /// </summary>
        public float OffsetKoef
        {
            get
            {
                return offsetKoef_;
            }
            set
            {
                offsetKoef_ = value;
                NotifyPropertyChanged("OffsetKoef");
                NotifyPropertyChanged("OffsetKoefView");
            }
        }
        float offsetKoef_ = 0f;

        /// <summary>
        /// Same store-and-notify pattern; OffsetKoefTView shares offsetKoefT_ and performs the
        /// write.
        /// </summary>
        public float OffsetKoefT
        {
            get
            {
                return offsetKoefT_;
            }
            set
            {
                offsetKoefT_ = value;
                NotifyPropertyChanged("OffsetKoefTView");
                NotifyPropertyChanged("OffsetKoefT");
            }
        }
        float offsetKoefT_ = 0f;

        /// <summary>
        /// Same pattern; Ku1View shares ku1_ and performs the write.
        /// </summary>
        public float Ku1
        {
            get
            {
                return ku1_;
            }
            set
            {
                ku1_ = value;
                NotifyPropertyChanged("Ku1");
                NotifyPropertyChanged("Ku1View");
            }
        }
        float ku1_ = 0f;

        /// <summary>
        /// Same pattern; KuTView shares kuT_ and performs the write.
        /// </summary>
        public float KuT
        {
            get
            {
                return kuT_;
            }
            set
            {
                kuT_ = value;
                NotifyPropertyChanged("KuT");
                NotifyPropertyChanged("KuTView");
            }
        }
        float kuT_ = 0f;


        /// <summary>
        /// Writes through SetKoef with the channel index only, then raises OffsetKoefView alone.
        /// </summary>
        public float OffsetKoefView
        {
            get
            {
                return offsetKoef_;
            }
            set
            {
                offsetKoef_ = value;
                Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).SetKoef((int)IdxChan, offsetKoef_);
                NotifyPropertyChangedNew("OffsetKoefView");
            }
        }


        /// <summary>
        /// Writes through SetKoefT with the channel index only, then raises OffsetKoefTView.
        /// </summary>
        public float OffsetKoefTView
        {
            get
            {
                return offsetKoefT_;
            }
            set
            {
                offsetKoefT_ = value;
                Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).SetKoefT((int)IdxChan, offsetKoefT_);
                NotifyPropertyChangedNew("OffsetKoefTView");
            }
        }


        /// <summary>
        /// Notifies before writing, the reverse order of the offset views. The value goes to
        /// SetKoefGarmonic with a constant 0 as the last argument.
        /// </summary>
        public float Ku1View
        {
            get
            {
                return ku1_;
            }
            set
            {
                ku1_ = value;
                NotifyPropertyChangedNew("Ku1View");
                Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).SetKoefGarmonic((int)IdxChan, ku1_, 0);
            }
        }

        /// <summary>
        /// Notifies first, then writes through SetKoefTransformT with the channel index.
        /// </summary>
        public float KuTView
        {
            get
            {
                return kuT_;
            }
            set
            {
                kuT_ = value;
                NotifyPropertyChangedNew("KuTView");
                Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).SetKoefTransformT((int)IdxChan, kuT_);
            }
        }


        /// <summary>
        /// Created at declaration so InitRange can append during construction. As a BindingList, it
        /// lets bound lists see ranges being added or removed.
        /// </summary>
        BindingList<RangeCalibr> range_ = new BindingList<RangeCalibr>();
        public BindingList<RangeCalibr> Range
        {
            get
            {
                return range_;
            }
            // The new list may hold any number of ranges; the copy constructor's bounded loop
            // copes with such lists.
            set
            {
                range_ = value;
                NotifyPropertyChangedNew("Range");
            }
        }
    }
}
