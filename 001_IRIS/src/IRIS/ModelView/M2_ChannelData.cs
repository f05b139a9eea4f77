/*
 * Holds one channel's display strings for binding, each setter raising a change notification
 * through Notifier so bound views refresh. The time of the maximum is kept as a DateTime and shown
 * only through the read-only CreateTimeOsc, which SetCreateTimeOsc updates.
 */
using System;
using IRIS.Model;

namespace IRIS.ModelView
{
    /// <summary>
    /// One measured channel on the readings page: present values and maximums, primary (1) and
    /// secondary (2), with the time of the maximum.
    /// </summary>
    public class M2_ChannelData : Notifier
    {
        private string name_;
        private string valCur1_ = "";
        private string valCur2_ = "";
        private string valMax1_ = "";
        private string valMax2_ = "";
        private bool isVisible_ = true;
        /// <summary>
        /// A default DateTime has Ticks 0, so CreateTimeOsc gives an empty string until
        /// SetCreateTimeOsc is called.
        /// </summary>
        private DateTime createTimeOsc_;

        public M2_ChannelData(string name)
        {
            name_ = name;
        }

        public string Name
        {
            get { return name_; }
            set { name_ = value; NotifyPropertyChangedNew(); }
        }

        /// <summary>
        /// Plain auto-properties, unlike the values below: setting them raises no notification.
        /// </summary>
        public string Dimenshion { get; set; } = "";

        public string DimenshionPrimary { get; set; } = "";

        public bool IsVisible
        {
            get { return isVisible_; }
            set { isVisible_ = value; NotifyPropertyChangedNew(); }
        }

        public string ValCur1
        {
            get { return valCur1_; }
            set { valCur1_ = value; NotifyPropertyChangedNew(); }
        }

        public string ValCur2
        {
            get { return valCur2_; }
            set { valCur2_ = value; NotifyPropertyChangedNew(); }
        }

        public string ValMax1
        {
            get { return valMax1_; }
            set { valMax1_ = value; NotifyPropertyChangedNew(); }
        }

        public string ValMax2
        {
            get { return valMax2_; }
            set { valMax2_ = value; NotifyPropertyChangedNew(); }
        }

        /// <summary>
        /// Time of the maximum; empty while it is unknown.
        /// </summary>
        public string CreateTimeOsc
        {
            // The format puts the 24-hour time first, then day.month.year after a bar.
            get { return createTimeOsc_.Ticks == 0 ? "" : createTimeOsc_.ToString("HH:mm:ss | dd.MM.yyyy"); }
        }

        public void SetCreateTimeOsc(DateTime dt)
        {
            createTimeOsc_ = dt;
            // CreateTimeOsc has no setter, so its change is announced here by name.
            NotifyPropertyChanged(nameof(CreateTimeOsc));
        }
    }
}
