/*
 * Describes a numeric input range stored in secondary units and shown either unchanged or
 * multiplied by koef. The setters store raw values, and while SetIsSecondary(false) is in effect
 * the getters scale them. The tooltip shows both ends with two decimals. SetKoef raises no
 * notification, so it should come before SetIsSecondary for bound views to pick up the new factor.
 */
using System;

namespace IRIS.Model
{
    public class M3_SettingsSecToPrimaryVal_v3 : Notifier
    {
        private double minSec_ { get; set; }
        private double maxSec_ { get; set; }
        private double stepSec_ { get; set; }
        private double koef = 1;
        private bool IsSecondary_ = true;
        public string ToolTip
        {
            get
            {
                // Formats with two decimals in the current culture. For example, Min 0 and Max 150
                // give "Диапазон 0.00 - 150.00" where the culture uses a dot.
                return "Диапазон " + this.Min.ToString("0.00") + " - " + this.Max.ToString("0.00");
            }
            set
            {
                NotifyPropertyChangedNew("ToolTip");
            }
        }

        public double Max
        {
            get
            {
                if (!IsSecondary_)
                    return maxSec_ * koef;
                return maxSec_;
            }
            set
            {
                this.maxSec_ = value;
                NotifyPropertyChangedNew("Max");
            }
        }

        public double Min
        {
            get
            {
                if (!IsSecondary_)
                    return minSec_ * koef;
                return minSec_;
            }
            set
            {
                this.minSec_ = value;
                NotifyPropertyChangedNew("Min");
            }
        }

        public double Step
        {
            get
            {
                // Scaled steps round half-to-even with a floor of 1. Step 0.25 with koef 10 gives
                // 2.5, returned as 2; step 0.05 with koef 10 gives 0.5, returned as 1.0.
                if (!IsSecondary_)
                {
                    if (stepSec_ * koef > 1)
                        return Math.Round(stepSec_ * koef, MidpointRounding.ToEven);
                    else
                        return 1.0;
                }

                return stepSec_;
            }
            set
            {
                this.stepSec_ = value;
                NotifyPropertyChangedNew("Step");
            }
        }

        /// <summary>
        /// Only the mode flag changes; the stored values stay as set, so the scaling is reversible.
        /// </summary>
        public void SetIsSecondary(bool isSecondary)
        {
            this.IsSecondary_ = isSecondary;
            NotifyPropertyChanged("Max");
            NotifyPropertyChanged("Min");
            NotifyPropertyChanged("Step");
            NotifyPropertyChanged("ToolTip");
        }

        public void SetKoef(double k = 1)
        {
            this.koef = k;
        }
    }
}
