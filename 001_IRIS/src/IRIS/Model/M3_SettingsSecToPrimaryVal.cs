/*
 * Describes a numeric input range kept in secondary units and shown either as is or scaled by
 * koef. Min, Max and Step store what they are given, and while SetIsSecondary(false) is in effect
 * their getters multiply by koef. SetKoef raises no notification, so it should be called before
 * SetIsSecondary to get bound views refreshed with the new factor.
 */
using System;

namespace IRIS.Model
{
    public class M3_SettingsSecToPrimaryVal : Notifier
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
                // Default number formatting shows as many digits as the scaled product has.
                return "Диапазон " + this.Min + " - " + this.Max;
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

        /// <summary>
        /// Scaled steps are rounded half-to-even and never go below 1. Step 0.25 with koef 10 gives
        /// 2.5, returned as 2; step 0.05 with koef 10 gives 0.5, returned as 1.0.
        /// </summary>
        public double Step
        {
            get
            {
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
        /// Only switches the mode flag; the stored values are unchanged, so switching back restores
        /// the unscaled range.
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
