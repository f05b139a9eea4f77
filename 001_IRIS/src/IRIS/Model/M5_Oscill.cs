/*
 * Bindable record of one entry listed from a device, holding its index, id, name, duration,
 * reasons, creation time and source device, plus the download progress shown while it is fetched.
 * The constructor fills everything at once, with the creation time going through SetCreateTimeOsc.
 * CreateTimeOsc and NameOscForPk are recomputed from the stored time on every read. Both return an
 * empty string while that time is default, and their setters discard the value.
 */
using System;

namespace IRIS.Model
{
    public class M5_Oscill : Notifier
    {
        /// <summary>
        /// The constructor overwrites these with its arguments. NameOscForPk reads
        /// DeviceSerialNum.Length, so devSN must not be null.
        /// </summary>
        string deviceName = "";
        string deviceSerialNum = "";

        /// <summary>
        /// The device fields are assigned directly, after SetCreateTimeOsc, so no DeviceName or
        /// DeviceSerialNum notification fires during construction.
        /// </summary>
        public M5_Oscill(uint idx, uint id, string name, float duration, DateTime creatTimeOsc,
            string reason, string reasonShort, string devName, string devSN)
        {
            IdxOsc = idx;
            IdOsc = id;
            Name = name;
            Duaration = duration;
            Reason = reason;
            ReasonShort = reasonShort;
            SetCreateTimeOsc(creatTimeOsc);
            deviceName = devName;
            deviceSerialNum = devSN;
        }


        bool isDownloaded = false;
        bool isSelected = false;

        uint id_;

        public uint IdxOsc
        {
            get
            {
                return idx_;
            }
            set
            {
                idx_ = value;
                NotifyPropertyChanged("IdxOsc");
            }
        }
        uint idx_;

        public uint IdOsc
        {
            get
            {
                return id_;
            }
            set
            {
                id_ = value;
                NotifyPropertyChanged("IdOsc");
            }
        }

        string name_;
        public string Name
        {
            get
            {
                return name_;
            }
            set
            {
                name_ = value;
                NotifyPropertyChanged("Name");
            }
        }


        public string DeviceName
        {
            get
            {
                return deviceName;
            }
            set
            {
                deviceName = value;
                NotifyPropertyChangedNew("DeviceName");
            }
        }
        public string DeviceSerialNum
        {
            get
            {
                return deviceSerialNum;
            }
            set
            {
                deviceSerialNum = value;
                NotifyPropertyChangedNew("DeviceSerialNum");
            }
        }


        string reason_;
        public string Reason
        {
            get
            {
                return reason_;
            }
            set
            {
                reason_ = value;
                NotifyPropertyChanged("Reason");
            }
        }

        string reasonShort_;
        public string ReasonShort
        {
            get
            {
                return reasonShort_;
            }
            set
            {
                reasonShort_ = value;
                NotifyPropertyChanged("ReasonShort");
            }
        }


        float duration_;
        public float Duaration
        {
            get
            {
                return duration_;
            }
            set
            {
                duration_ = value;
                NotifyPropertyChanged("Duaration");
            }
        }

        DateTime creatTimeOsc_;


        /// <summary>
        /// Ticks of 0 is default(DateTime), so an unset time shows as empty; otherwise the text is
        /// hours, minutes and seconds, then day, month and four-digit year. The empty setter leaves
        /// SetCreateTimeOsc as the only way to change the time.
        /// </summary>
        public string CreateTimeOsc
        {
            get
            {
                if(creatTimeOsc_.Ticks == 0)
                {
                    return "";
                }
                return creatTimeOsc_.ToString("HH:mm:ss | dd.MM.yyyy");
            }
            set
            {
            }
        }

        public bool IsDownloaded
        {
            get
            {
                return isDownloaded;
            }
            set
            {
                isDownloaded = value;
                NotifyPropertyChangedNew("IsDownloaded");
            }
        }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                NotifyPropertyChangedNew("IsSelected");
            }
        }


        /// <summary>
        /// Joins a year-first timestamp, the device part and ReasonShort with commas. For example,
        /// device name Dev, serial 12 and reason R give "&lt;time&gt;,Dev_12,R", while an empty
        /// serial collapses the device part to a bare comma, giving "&lt;time&gt;,,R".
        /// </summary>
        public string NameOscForPk
        {
            get
            {
                if (creatTimeOsc_.Ticks == 0)
                {
                    return "";
                }
                return creatTimeOsc_.ToString("yyyy-MM-dd,HH.mm.ss,") + 
                    (DeviceSerialNum.Length>0? (DeviceName + "_" + DeviceSerialNum + "," ) : ",") + ReasonShort;
            }
            set
            {
            }
        }

        /// <summary>
        /// Returns the raw DateTime, whereas CreateTimeOsc returns formatted text.
        /// </summary>
        public DateTime GetCreateTimeOsc()
        {
            return creatTimeOsc_;
        }
        /// <summary>
        /// Raises only CreateTimeOsc, so bindings on NameOscForPk are not refreshed when the time
        /// changes.
        /// </summary>
        public void SetCreateTimeOsc(DateTime dt)
        {
            creatTimeOsc_ = dt;
            NotifyPropertyChanged("CreateTimeOsc");
        }


        /// <summary>
        /// No range check is made; values are stored as given.
        /// </summary>
        double percentDownload_;

        public double PercentDownload
        {
            get
            {
                return percentDownload_;
            }
            set
            {
                percentDownload_ = value;
                NotifyPropertyChangedNew("PercentDownload");
            }
        }

        /// <summary>
        /// Independent of IsDownloaded and PercentDownload; nothing here clears one when another
        /// changes.
        /// </summary>
        bool isStartDonwloadOsc_ = false;

        public bool IsStartDonwloadOsc
        {
            get
            {
                return isStartDonwloadOsc_;
            }
            set
            {
                isStartDonwloadOsc_ = value;
                NotifyPropertyChangedNew("IsStartDonwloadOsc");
            }
        }
    }
}
