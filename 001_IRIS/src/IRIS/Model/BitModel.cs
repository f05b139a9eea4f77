/*
 * Presents one bit of a Setting_Model's SimpleValue as a bindable bool, plus a highlight level
 * that picks a background brush. Writes go straight into the shared setting's SimpleValue. The
 * cached bool is then re-read from it. Changes to the setting made elsewhere reach this object
 * only through UpdateBySetting.
 */
using System.Windows.Media;

namespace IRIS.Model
{
    public class BitModel : Notifier
    {
        
        /// <summary>
        /// Highlight levels 1 and 2 map to these two opaque brushes. Any other level, including the
        /// default 0, maps to the fully transparent brush.
        /// </summary>
        private Brush BrushHighlight1 = new SolidColorBrush(Color.FromArgb(255, 225, 248, 210));
        private Brush BrushHighlight2 = new SolidColorBrush(Color.FromArgb(255, 154, 223, 103));
        private Brush BrushTransparent = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));

        private Setting_Model setting;
        private int bitIdx;
        private bool val;

        public bool BitValue 
        {
            get { return val; }
            set 
            {
                // Skips the work when the cached value already matches, so re-assigning the same
                // bool does not touch the setting.
                if (val != value)
                {
                    // Sets or clears only bit bitIdx and keeps the other bits. For example, with
                    // bitIdx 3 and SimpleValue 0, writing true gives 0 | 8 = 8.
                    if (value)
                        setting.SimpleValue |= (1 << bitIdx);
                    else
                        setting.SimpleValue &= ~(1 << bitIdx);

                    // Re-reads the bit from the setting rather than trusting the requested value.
                    // The cache then reflects whatever SimpleValue actually holds after the write.
                    if ((setting.SimpleValue & (1 << bitIdx)) != 0)
                        val = true;
                    else
                        val = false;

                    // Notifies only when the read-back bit equals the requested value. If the
                    // setting did not keep the bit, the cache is updated silently.
                    if(val == value)
                        NotifyPropertyChangedNew("BitValue");
                }
            }
        }

        /// <summary>
        /// Refreshes the cached bit after SimpleValue has been changed by something other than
        /// BitValue. It always raises BitValue, even when the bit is unchanged.
        /// </summary>
        public void UpdateBySetting()
        {
            if ((setting.SimpleValue & (1 << bitIdx)) != 0)
                val = true;
            else
                val = false;

            NotifyPropertyChanged("BitValue");
        }

        public BitModel(int idx, Setting_Model set)
        {
            bitIdx = idx;
            setting = set;
        }

        public int BitIdx
        {
            get { return bitIdx; }
        }

        private int highlighted;
        public int Highlighted 
        {
            get { return highlighted; }
            set 
            {
                if (highlighted != value)
                {
                    highlighted = value;
                    NotifyPropertyChanged("MyBackground");
                }
            }
        }

        /// <summary>
        /// Computed from highlighted, which is why the Highlighted setter raises MyBackground.
        /// </summary>
        public Brush MyBackground
        {
            get
            {
                if (highlighted == 1)
                    return BrushHighlight1;
                else if (highlighted == 2)
                    return BrushHighlight2;
                else
                    return BrushTransparent;
            }
            // The assigned value is ignored; assigning only re-raises MyBackground.
            set { NotifyPropertyChanged("MyBackground"); }
        }

    }
}
