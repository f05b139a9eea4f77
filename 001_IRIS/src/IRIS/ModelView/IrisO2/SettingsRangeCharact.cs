/*
 * Bindable model of one setting's range, holding a nominal value, a nominal offset and a position
 * given in percent. It turns that percentage into units of measure between NominalOffset and
 * Nominal and picks a colour brush from the application resources by index. The setters raise
 * change notices, and changing the nominal, the offset nominal or the percentage also re-notifies
 * ValueInMeasure.
 */
using IRIS;
using IRIS.Model;
using static Modbus.MemoryMap.MemoryMapDevice;
using System.Windows;
using System.Windows.Media;

namespace IRIS.ModelView.IrisO2
{
    /// <summary>
    /// Моделька для хранения характеристик уставок
    /// </summary>
    public class SettingsRangeCharact : Notifier
    {
        private float Nominal_ = 1f;
        private float NominalOffset_ = 0f;
        private float valueInPercent_ = 0f;
        private string Dimenshion_ = "";
        private int idxColorRange_ = 0;
        int offset_ = 0;

        /// <summary>
        /// Смещение в процентах
        /// </summary>
        public int Offset
        {
            get { return offset_; }
            set { offset_ = value; NotifyPropertyChangedNew("Offset"); }
        }
        /// <summary>
        /// Размерность Номинала
        /// </summary>
        public string Dimenshion
        {
            get { return Dimenshion_; }
            set { Dimenshion_ = value; NotifyPropertyChangedNew("Dimenshion"); }
        }
        /// <summary>
        /// Номинал
        /// </summary>
        public float Nominal
        {
            get { return Nominal_; }
            set { Nominal_ = value; NotifyPropertyChangedNew("Nominal"); NotifyPropertyChangedNew("ValueInMeasure"); }
        }
        /// <summary>
        /// Номинал смешения
        /// </summary>
        public float NominalOffset
        {
            get { return NominalOffset_; }
            set { NominalOffset_ = value; NotifyPropertyChangedNew("NominalOffset"); NotifyPropertyChangedNew("ValueInMeasure"); }
        }
        /// <summary>
        /// Значение в единицах измерения
        /// </summary>
        public float ValueInMeasure
        {
            // Offset is added as is, then the percentage places the value between NominalOffset
            // and Nominal. With Offset 0, NominalOffset 20, Nominal 100 and 50 percent, the result
            // is 20 + 80 * 50 / 100 = 60. The empty setter discards values written through a
            // binding.
            get { return Offset + (NominalOffset + (Nominal_ - NominalOffset) * valueInPercent_ / 100); }
            set { }
        }
        /// <summary>
        /// Значение в процентах
        /// </summary>
        public float ValueInPercent
        {
            get { return valueInPercent_; }
            set { valueInPercent_ = value; NotifyPropertyChangedNew("ValueInPercent"); NotifyPropertyChangedNew("ValueInMeasure"); }
        }

        public int IdxColorRange
        {
            get { return idxColorRange_; }
            set { idxColorRange_ = value; NotifyPropertyChangedNew("IdxColorRange"); NotifyPropertyChanged("ColorRange"); }
        }

        public SolidColorBrush ColorRange
        {
            get
            {
                // Index 1 maps to the green resource and 2 to the red one. Index 0 and any other
                // value map to the "YeelowColor" key. The brush is looked up in
                // Application.Current.Resources on every read.
                switch (idxColorRange_)
                {
                    case 0:
                        return (SolidColorBrush)Application.Current.Resources["YeelowColor"];
                    case 1:
                        return (SolidColorBrush)Application.Current.Resources["GreenColor"];
                    case 2:
                        return (SolidColorBrush)Application.Current.Resources["RedColor"];
                    default:
                        return (SolidColorBrush)Application.Current.Resources["YeelowColor"];
                }
            }
            set { }
        }
    }
}
