/*
 * Exposes a device's settings as bindable ModelSetting properties and converts the range-limit
 * settings between secondary and primary units. GetKoefU and GetKoefI derive a ratio from the
 * nominal primary setting (U1n or I1n), scaled by its Divider and divided by a secondary nominal
 * chosen from the U2n or I2n code. Each Gran*Res property reads or writes the matching GranI or
 * GranU setting, whose DoubleActualValue is treated as the secondary value, and multiplies or
 * divides by that ratio unless IsSecondaryValue is true. The v3 variants apply an extra factor of
 * the square root of three to the same underlying settings. UpdateSettingsGran copies the current
 * ratios and the secondary flag into the per-limit M3_SettingsSecToPrimaryVal objects, so those
 * objects and U1n, U2n, I1n and I2n must be assigned before it runs.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

using NLog;

using IRIS.Model;

namespace IRIS.ModelView
{
    /// <summary>
    /// Base view model for the settings screen; it raises change notifications through the
    /// inherited NotifyPropertyChanged and NotifyPropertyChangedNew and lets a subclass react to a
    /// unit-mode switch by overriding NotifierRes.
    /// </summary>
    public class Base_M3_SettingsModelView : Notifier
    {
        /// <summary>
        /// False by default, so the Gran*Res properties start in primary units, multiplying the
        /// stored value by the ratio on read.
        /// </summary>
        private bool IsSecondaryValue_ = false;  // показания вторичные если true
        /// <summary>
        /// These public fields are also wrapped by the Gran*ResSetting properties below; writing
        /// the field directly sets the same object but raises no change notification.
        /// </summary>
        public M3_SettingsSecToPrimaryVal GranI1ResSetting_; // Уставки Ограничения I-1 1-я обмотка
        public M3_SettingsSecToPrimaryVal GranI2ResSetting_; // Уставки Ограничения I-1 2-я обмотка
        public M3_SettingsSecToPrimaryVal GranU1ResSetting_; // Уставки Ограничения U-1 1-я обмотка
        public M3_SettingsSecToPrimaryVal GranU2ResSetting_; // Уставки Ограничения U-2 2-я обмотка
        public M3_SettingsSecToPrimaryVal GranU3ResSetting_; // Уставки Ограничения U-3 3-я обмотка
        public M3_SettingsSecToPrimaryVal GranU4ResSetting_; // Уставки Ограничения U-4 4-я обмотка

        /// <summary>
        /// The v3 setting objects are held alongside the plain ones but are not refreshed by
        /// UpdateSettingsGran.
        /// </summary>
        public M3_SettingsSecToPrimaryVal_v3 GranU1v3ResSetting_; // Уставки Ограничения U-1 1-я обмотка
        public M3_SettingsSecToPrimaryVal_v3 GranU2v3ResSetting_; // Уставки Ограничения U-2 2-я обмотка
        public M3_SettingsSecToPrimaryVal_v3 GranU3v3ResSetting_; // Уставки Ограничения U-3 3-я обмотка
        public M3_SettingsSecToPrimaryVal_v3 GranU4v3ResSetting_; // Уставки Ограничения U-4 4-я обмотка


        /// <summary>
        /// Empty hook called from the IsSecondaryValue setter after the flag is stored, so an
        /// override sees the new mode and can refresh values that depend on it.
        /// </summary>
        public virtual void NotifierRes()
        {
        }

        /// <summary>
        /// Returns the voltage ratio used to turn a secondary voltage into a primary one: U1n
        /// scaled by its Divider, divided by the secondary nominal selected by the U2n code.
        /// </summary>
        public double GetKoefU()
        {
            double tmp = 1;
            // U2n code 0 selects a secondary nominal of 100 and code 1 selects 400; any other code
            // keeps tmp at 1, so the ratio equals the scaled U1n itself.
            if (U2n.Value == 0)
            {
                tmp = 100;
            }
            else if (U2n.Value == 1)
            {
                tmp = 400;
            }
            // Example: U1n.Value 6000, Divider 1, U2n.Value 0 gives 6000 / 1 / 100 = 60; with
            // U2n.Value 1 it gives 6000 / 400 = 15. A zero Divider makes the double division
            // infinite or NaN.
            return (((double)U1n.Value) / U1n.Divider) / tmp;
        }
        /// <summary>
        /// Returns the current ratio used to turn a secondary current into a primary one: I1n
        /// scaled by its Divider, divided by the secondary nominal selected by the I2n code.
        /// </summary>
        public double GetKoefI()
        {
            double tmp = 1;
            // I2n code 0 selects a secondary nominal of 5 and code 1 selects 1; any other code
            // also leaves tmp at 1.
            if (I2n.Value == 0)
            {
                tmp = 5;
            }
            else if (I2n.Value == 1)
            {
                tmp = 1;
            }
            // Example: I1n.Value 600, Divider 1, I2n.Value 0 gives 600 / 1 / 5 = 120; with
            // I2n.Value 1 the ratio is 600.
            return (((double)I1n.Value) / I1n.Divider) / tmp;
        }

        /// <summary>
        /// Read-only voltage ratio for display. It uses the same 100/400/1 mapping from U2n as
        /// GetKoefU, divides U1n.Value by its Divider and then by that value, and is recomputed on
        /// every read.
        /// </summary>
        public double UnResDouble
        {
            get {
                double tmp = 1;
                if (U2n.Value == 0)
                {
                    tmp = 100;
                }
                else if (U2n.Value == 1)
                {
                    tmp = 400;
                }
                return (U1n.Value / U1n.Divider) / tmp;
            }
        }

        /// <summary>
        /// Text form of UnResDouble with at most two decimals, for example 57.735 shown as "57.74"
        /// and 60 shown as "60".
        /// </summary>
        public string UnRes
        {
            get { return UnResDouble.ToString("0.##"); }
            // The setter ignores the assigned value and only raises a change notification, so
            // assigning anything to UnRes makes bindings re-read the recomputed text.
            set { NotifyPropertyChanged("UnRes"); }
        }
        /// <summary>
        /// Read-only current ratio for display, built from I1n, its Divider and the 5/1/1 mapping
        /// from I2n; it is recomputed on every read.
        /// </summary>
        public double InResDouble
        {
            get {
                double tmp = 1;
                if (I2n.Value == 0)
                {
                    tmp = 5;
                }
                else if (I2n.Value == 1)
                {
                    tmp = 1;
                }
                return (I1n.Value / I1n.Divider) / tmp;
            }
        }

        /// <summary>
        /// Text form of InResDouble with up to two decimals; like UnRes it has no stored value of
        /// its own.
        /// </summary>
        public string InRes
        {
            get { return InResDouble.ToString("0.##"); }
            // Assigning any value only raises the notification so bindings refresh after I1n or
            // I2n change.
            set { NotifyPropertyChanged("InRes"); }
        }

        /// <summary>
        /// Selects whether the Gran*Res properties show stored values unchanged (true, secondary)
        /// or multiplied by the ratio (false, primary).
        /// </summary>
        public bool IsSecondaryValue {
            get
            {
                return IsSecondaryValue_;
            }
            set
            {
                this.IsSecondaryValue_ = value;
				// NotifierRes runs before the change notification, so an override has updated its
				// dependent values by the time listeners read them.
				NotifierRes ();
				NotifyPropertyChangedNew("IsSecondaryValue");
            }
        }

		/// <summary>
		/// Copies the current voltage and current ratios and the unit mode into the six plain
		/// limit-setting objects. Each call recomputes GetKoefI or GetKoefU, so it reflects U1n,
		/// U2n, I1n and I2n as they are at call time; the objects keep their old ratio until it
		/// runs again.
		/// </summary>
		public void UpdateSettingsGran()
		{
			// The first current limit is reached through the property and the rest through their
			// fields; both point at the same objects, and neither path raises a notification here.
			GranI1ResSetting.SetKoef (GetKoefI()); 		// передаем 1-й обмотке параметры Кофф пересчета во вторичные данные
			GranI1ResSetting.SetIsSecondary(IsSecondaryValue);
			GranI2ResSetting_.SetKoef (GetKoefI()); 	// передаем 2-й обмотке параметры Кофф пересчета во вторичные данные
			GranI2ResSetting_.SetIsSecondary(IsSecondaryValue);
			GranU1ResSetting_.SetKoef (GetKoefU()); 	// передаем 1-й обмотке параметры Кофф пересчета во вторичные данные
			GranU1ResSetting_.SetIsSecondary(IsSecondaryValue);
			GranU2ResSetting_.SetKoef (GetKoefU());  	// передаем 2-й обмотке параметры Кофф пересчета во вторичные данные
			GranU2ResSetting_.SetIsSecondary(IsSecondaryValue);
			GranU3ResSetting_.SetKoef (GetKoefU()); 	// передаем 3-й обмотке параметры Кофф пересчета во вторичные данные
			GranU3ResSetting_.SetIsSecondary(IsSecondaryValue);
			GranU4ResSetting_.SetKoef (GetKoefU());  	// передаем 4-й обмотке параметры Кофф пересчета во вторичные данные
			GranU4ResSetting_.SetIsSecondary(IsSecondaryValue);
		}

        //------------------ Работа с уставками для ограничений диапозонов

        /// <summary>
        ///Уставки Ограничения I-1 1-я обмотка
        /// </summary>
        public M3_SettingsSecToPrimaryVal GranI1ResSetting
        {
            // Per-limit conversion object for the first current limit; replacing it raises a
            // notification, but the new object gets the current ratio only after
            // UpdateSettingsGran runs.
            get
            {
                return GranI1ResSetting_;
            }
            set
            {
                GranI1ResSetting_ = value;
                NotifyPropertyChangedNew("GranI1ResSetting");
            }
        }

        /// <summary>
        /// Ограничения I-1 1-я обмотка Res
        /// </summary>
        public double GranI1Res
        {
            // In secondary mode the stored value is returned unchanged; in primary mode it is
            // multiplied by the current ratio, for example 5 with a ratio of 120 reads as 600.
            get
            {
                if (this.IsSecondaryValue)
                {
                    return (this.GranI1.DoubleActualValue);
                }
                else
                {
                    return (this.GranI1.DoubleActualValue * GetKoefI());
                }
            }
            // Reverses the getter so a value typed in the displayed unit is stored in secondary
            // units: 600 entered in primary mode with a ratio of 120 is stored as 5. A ratio of 0,
            // as with I1n.Value 0, makes the stored double infinite or NaN.
            set
            {
                if (this.IsSecondaryValue)
                {
                    this.GranI1.DoubleActualValue = value;
                }
                else
                {
                    this.GranI1.DoubleActualValue = value / (GetKoefI());
                }
                // Only GranI1Res is announced; bindings to GranI1 itself are not notified by this
                // setter.
                NotifyPropertyChangedNew("GranI1Res");
            }
        }
        /// <summary>
        ///Уставки Ограничения I-1 2-я обмотка
        /// </summary>
        public M3_SettingsSecToPrimaryVal GranI2ResSetting
        {
            // Conversion object for the second current limit, handled the same way as the first
            // and refreshed by UpdateSettingsGran.
            get
            {
                return GranI2ResSetting_;
            }
            set
            {
                GranI2ResSetting_ = value;
                NotifyPropertyChangedNew("GranI2ResSetting");
            }
        }

        /// <summary>
        /// Ограничения I-1 2-я обмотка Res
        /// </summary>
        public double GranI2Res
        {
            // Same conversion as GranI1Res, applied to GranI2 with the current ratio from
            // GetKoefI.
            get
            {
                if (this.IsSecondaryValue)
                {
                    return (this.GranI2.DoubleActualValue);
                }
                else
                {
                    return (this.GranI2.DoubleActualValue * GetKoefI());
                }
            }
            // Divides by the current ratio in primary mode so GranI2 keeps its secondary-unit
            // value.
            set
            {
                if (this.IsSecondaryValue)
                {
                    this.GranI2.DoubleActualValue = value;
                }
                else
                {
                    this.GranI2.DoubleActualValue = value / (GetKoefI());
                }
                NotifyPropertyChangedNew("GranI2Res");
            }
        }
        /// <summary>
        ///Уставки Ограничения U-1 1-я обмотка
        /// </summary>
        public M3_SettingsSecToPrimaryVal GranU1ResSetting
        {
            // Conversion object for the first voltage limit; it receives the voltage ratio from
            // GetKoefU in UpdateSettingsGran.
            get
            {
                return GranU1ResSetting_;
            }
            set
            {
                GranU1ResSetting_ = value;
                NotifyPropertyChangedNew("GranU1ResSetting");
            }
        }

        /// <summary>
        /// Уставки Ограничения U-1 1-я обмотка
        /// </summary>
        public double GranU1Res
        {
            // Reads GranU1 and, in primary mode, multiplies by the voltage ratio: a stored 110
            // with a ratio of 60 reads as 6600.
            get
            {
                if (this.IsSecondaryValue)
                {
                    return this.GranU1.DoubleActualValue;
                }
                else
                {
                    return this.GranU1.DoubleActualValue * GetKoefU();
                }

            }
            // Converts a displayed voltage back to secondary units before storing it: 6600 in
            // primary mode with a ratio of 60 stores 110.
            set
            {
                if (this.IsSecondaryValue)
                {
                    this.GranU1.DoubleActualValue = value;
                }
                else
                {
                    this.GranU1.DoubleActualValue = value / GetKoefU();
                }
                // GranU1v3Res reads the same GranU1 value but is not announced here, so a binding
                // to it refreshes only when it is notified from elsewhere.
                NotifyPropertyChangedNew("GranU1Res");
            }
        }
        /// <summary>
        ///Уставки Ограничения U-2 2-я обмотка
        /// </summary>
        public M3_SettingsSecToPrimaryVal GranU2ResSetting
        {
            // Conversion object for the second voltage limit, updated with the voltage ratio in
            // UpdateSettingsGran.
            get
            {
                return GranU2ResSetting_;
            }
            set
            {
                GranU2ResSetting_ = value;
                NotifyPropertyChangedNew("GranU2ResSetting");
            }
        }

        /// <summary>
        /// Уставки Ограничения U-2 2-я обмотка
        /// </summary>
        public double GranU2Res
        {
            // Same secondary-or-primary conversion as GranU1Res, applied to GranU2.
            get
            {
                if (this.IsSecondaryValue)
                {
                    return (this.GranU2.DoubleActualValue);
                }
                else
                {
                    return this.GranU2.DoubleActualValue * GetKoefU();
                }
            }
            // Stores the secondary-unit value in GranU2, dividing by GetKoefU in primary mode.
            set
            {
                if (this.IsSecondaryValue)
                {
                    this.GranU2.DoubleActualValue = value;
                }
                else
                {
                    this.GranU2.DoubleActualValue = value / GetKoefU();
                }
                NotifyPropertyChangedNew("GranU2Res");
            }
        }
        /// <summary>
        ///Уставки Ограничения U-3 3-я обмотка
        /// </summary>
        public M3_SettingsSecToPrimaryVal GranU3ResSetting
        {
            // Conversion object for the third voltage limit, updated with the voltage ratio in
            // UpdateSettingsGran.
            get
            {
                return GranU3ResSetting_;
            }
            set
            {
                GranU3ResSetting_ = value;
                NotifyPropertyChangedNew("GranU3ResSetting");
            }
        }

        /// <summary>
        /// Уставки Ограничения U-3 3-я обмотка
        /// </summary>
        public double GranU3Res
        {
            // Returns GranU3 unchanged in secondary mode or multiplied by the voltage ratio in
            // primary mode.
            get
            {
                if (this.IsSecondaryValue)
                {
                    return this.GranU3.DoubleActualValue;
                }
                else
                {
                    return this.GranU3.DoubleActualValue * GetKoefU();
                }

            }
            // Stores the value into GranU3 in secondary units, dividing by GetKoefU in primary
            // mode.
            set
            {
                if (this.IsSecondaryValue)
                {
                    this.GranU3.DoubleActualValue = value;
                }
                else
                {
                    this.GranU3.DoubleActualValue = value / GetKoefU();
                }
                NotifyPropertyChangedNew("GranU3Res");
            }
        }
        /// <summary>
        ///Уставки Ограничения U-4 4-я обмотка
        /// </summary>
        public M3_SettingsSecToPrimaryVal GranU4ResSetting
        {
            // Conversion object for the fourth voltage limit, updated with the voltage ratio in
            // UpdateSettingsGran.
            get
            {
                return GranU4ResSetting_;
            }
            set
            {
                GranU4ResSetting_ = value;
                NotifyPropertyChangedNew("GranU4ResSetting");
            }
        }
        /// <summary>
        /// Уставки Ограничения U-4 4-я обмотка
        /// </summary>
        public double GranU4Res
        {
            // Returns GranU4 unchanged in secondary mode or multiplied by the voltage ratio in
            // primary mode.
            get
            {
                if (this.IsSecondaryValue)
                {
                    return this.GranU4.DoubleActualValue;
                }
                else
                {
                    return this.GranU4.DoubleActualValue * GetKoefU();
                }

            }
            // Stores the value into GranU4 in secondary units, dividing by GetKoefU in primary
            // mode.
            set
            {
                if (this.IsSecondaryValue)
                {
                    this.GranU4.DoubleActualValue = value;
                }
                else
                {
                    this.GranU4.DoubleActualValue = value / GetKoefU();
                }
                NotifyPropertyChangedNew("GranU4Res");
            }
        }


        /// <summary>
        /// Conversion object paired with GranU1v3Res; UpdateSettingsGran does not pass it a ratio
        /// or the secondary flag.
        /// </summary>
        public M3_SettingsSecToPrimaryVal_v3 GranU1v3ResSetting
        {
            get
            {
                return GranU1v3ResSetting_;
            }
            set
            {
                GranU1v3ResSetting_ = value;
                NotifyPropertyChangedNew("GranU1v3ResSetting");
            }
        }

        /// <summary>
        /// Уставки Ограничения U-1 1-я обмотка v3
        /// </summary>
        public double GranU1v3Res
        {
            // Shows the first voltage limit divided by the square root of three, the phase value
            // for a stored line value. It holds no value of its own and always derives from
            // GranU1.
            get
            {


                if (this.IsSecondaryValue)
                {
                    // Example: a stored 100 reads as 100 / 1.732 = 57.74 in secondary mode.
                    return (this.GranU1.DoubleActualValue / Math.Sqrt(3.0d));
                }
                else
                {
                    // In primary mode the divided value is also multiplied by the voltage ratio:
                    // 100 with a ratio of 60 reads as 57.74 * 60 = 3464.1.
                    return (this.GranU1.DoubleActualValue / Math.Sqrt(3.0d)) * GetKoefU();
                }
            }
            // Multiplies by the square root of three, and divides by the ratio in primary mode, so
            // the stored GranU1 stays a secondary line value: 57.74 entered in secondary mode
            // stores about 100.
            set
            {
                if (this.IsSecondaryValue)
                {
                    this.GranU1.DoubleActualValue = (value * Math.Sqrt(3.0d));
                }
                else
                {
                    this.GranU1.DoubleActualValue = (value * Math.Sqrt(3.0d)) / GetKoefU();
                }
                // Both names are announced because GranU1Res reads the same GranU1 value this
                // setter just changed.
                NotifyPropertyChangedNew("GranU1v3Res");
                NotifyPropertyChanged("GranU1Res");
            }
        }
        /// <summary>
        ///Уставки Ограничения U-2 2-я обмотка v3
        /// </summary>
        public M3_SettingsSecToPrimaryVal_v3 GranU2v3ResSetting
        {
            // Conversion object paired with GranU2v3Res; it is not updated by UpdateSettingsGran.
            get
            {
                return GranU2v3ResSetting_;
            }
            set
            {
                GranU2v3ResSetting_ = value;
                NotifyPropertyChangedNew("GranU2v3ResSetting");
            }
        }

        /// <summary>
        /// Уставки Ограничения U-2 2-я обмотка v3
        /// </summary>
        public double GranU2v3Res
        {
            // Phase form of the second voltage limit: GranU2 divided by the square root of three,
            // then multiplied by the voltage ratio in primary mode.
            get
            {
                if (this.IsSecondaryValue)
                {
                    return (this.GranU2.DoubleActualValue / Math.Sqrt(3.0d));
                }
                else
                {
                    return (this.GranU2.DoubleActualValue / Math.Sqrt(3.0d)) * GetKoefU();
                }
            }
            // Multiplies back by the square root of three, and divides by GetKoefU in primary
            // mode, before storing into GranU2.
            set
            {
                if (this.IsSecondaryValue)
                {
                    this.GranU2.DoubleActualValue = (value * Math.Sqrt(3.0d));
                }
                else
                {
                    this.GranU2.DoubleActualValue = (value * Math.Sqrt(3.0d)) / GetKoefU();
                }
                // GranU2Res shares the GranU2 value, so it is announced too.
                NotifyPropertyChangedNew("GranU2v3Res");
                NotifyPropertyChanged("GranU2Res");
            }
        }
        /// <summary>
        ///Уставки Ограничения U-3 3-я обмотка v3
        /// </summary>
        public M3_SettingsSecToPrimaryVal_v3 GranU3v3ResSetting
        {
            // Conversion object paired with GranU3v3Res; it is not updated by UpdateSettingsGran.
            get
            {
                return GranU3v3ResSetting_;
            }
            set
            {
                GranU3v3ResSetting_ = value;
                NotifyPropertyChangedNew("GranU3v3ResSetting");
            }
        }

        /// <summary>
        /// Уставки Ограничения U-3 3-я обмотка v3
        /// </summary>
        public double GranU3v3Res
        {
            // Phase form of the third voltage limit, derived from GranU3 with the same
            // square-root-of-three and ratio steps as GranU1v3Res.
            get
            {
                if (this.IsSecondaryValue)
                {
                    return (this.GranU3.DoubleActualValue / Math.Sqrt(3.0d));
                }
                else
                {
                    return (this.GranU3.DoubleActualValue / Math.Sqrt(3.0d)) * GetKoefU();
                }
            }
            // Restores the line value in secondary units before writing GranU3.
            set
            {
                if (this.IsSecondaryValue)
                {
                    this.GranU3.DoubleActualValue = (value * Math.Sqrt(3.0d));
                }

                else
                {
                    this.GranU3.DoubleActualValue = (value * Math.Sqrt(3.0d)) / GetKoefU();
                }
                // GranU3Res shares the GranU3 value, so it is announced too.
                NotifyPropertyChangedNew("GranU3v3Res");
                NotifyPropertyChanged("GranU3Res");
            }
        }
        /// <summary>
        ///Уставки Ограничения U-4 4-я обмотка v3
        /// </summary>
        public M3_SettingsSecToPrimaryVal_v3 GranU4v3ResSetting
        {
            // Conversion object paired with GranU4v3Res; it is not updated by UpdateSettingsGran.
            get
            {
                return GranU4v3ResSetting_;
            }
            set
            {
                GranU4v3ResSetting_ = value;
                NotifyPropertyChangedNew("GranU4v3ResSetting");
            }
        }
        /// <summary>
        /// Уставки Ограничения U-4 4-я обмотка v3
        /// </summary>
        public double GranU4v3Res
        {
            // Phase form of the fourth voltage limit, derived from GranU4 with the same
            // square-root-of-three and ratio steps as GranU1v3Res.
            get
            {
                if (this.IsSecondaryValue)
                {
                    return (this.GranU4.DoubleActualValue / Math.Sqrt(3.0d));
                }
                else
                {
                    return (this.GranU4.DoubleActualValue / Math.Sqrt(3.0d)) * GetKoefU();
                }

            }
            // Restores the line value in secondary units before writing GranU4.
            set
            {
                if (this.IsSecondaryValue)
                {
                    this.GranU4.DoubleActualValue = (value * Math.Sqrt(3.0d));
                }
                else
                {
                    this.GranU4.DoubleActualValue = (value * Math.Sqrt(3.0d)) / GetKoefU();
                }
                // GranU4Res shares the GranU4 value, so it is announced too.
                NotifyPropertyChangedNew("GranU4v3Res");
                NotifyPropertyChanged("GranU4Res");
            }
        }

        //------------------ Конец работы с уставками для ограничений диапозонов

        //---------------- Вкладка «Настройки»

        protected ModelSetting Time2_;
        /// <summary>
        /// Backing fields for the Settings tab; they are protected so a subclass can assign them
        /// without raising notifications.
        /// </summary>
        protected ModelSetting Tt_;
        protected ModelSetting Tn_;
        protected ModelSetting U1n_;
        protected ModelSetting U2n_;
        protected ModelSetting U2nDop_;
        protected ModelSetting I1n_;
        protected ModelSetting I2n_;
        protected ModelSetting Modeview_;
        protected ModelSetting Fix_;
        protected ModelSetting ColorDiods_;

        /// <summary>
        /// Время2
        /// 1
        /// 0.01;1;1сек
        /// </summary>
        public ModelSetting Time2
        {
            get
            {
                return Time2_;
            }
            // Replacing the setting raises a notification for Time2 only; no other property here
            // depends on it.
            set
            {
                Time2_ = value;
                NotifyPropertyChanged("Time2");
            }
        }

        /// <summary>
        /// Первичный ток ТТ
        /// 5
        /// 1;5;А
        /// </summary>
        public ModelSetting Tt
        {
            get
            {
                return Tt_;
            }
            set
            {
                Tt_ = value;
                NotifyPropertyChangedNew("Tt");
            }
        }

        /// <summary>
        /// Первичный ток нулевой пос.ТТ
        /// 5
        /// 5000;5000;А
        /// </summary>
        public ModelSetting Tn
        {
            get
            {
                return Tn_;
            }
            set
            {
                Tn_ = value;
                NotifyPropertyChangedNew("Tn");
            }
        }

        /// <summary>
        /// Прим.: U1n_ =  10 000,  01 => 100,00 В 
        /// </summary>
        public ModelSetting U1n
        {
            // Read by GetKoefU and UnResDouble through Value and Divider. Replacing it does not
            // recompute the Gran*Res values or the ratio objects; UpdateSettingsGran and a
            // notification on the Res properties are needed for them to follow.
            get
            {
                return U1n_;
            }
            set
            {
                U1n_ = value;

                NotifyPropertyChangedNew("U1n");
            }
        }

        /// <summary>
        /// Вторичный номинальный "линейный" ТН
        /// </summary>
        public ModelSetting U2n
        {
            get
            {
                return U2n_;
            }
            // Its Value picks the secondary nominal used by GetKoefU and UnResDouble: 0 for 100, 1
            // for 400, any other value for 1.
            set
            {
                U2n_ = value;
                NotifyPropertyChanged("U2n");
            }
        }

        /// <summary>
        /// Класс ТНД
        /// </summary>
        public ModelSetting U2nDop
        {
            get
            {
                return U2nDop_;
            }
            // U2nDop is not used by any conversion here.
            set
            {
                U2nDop_ = value;
                NotifyPropertyChanged("U2nDop");
            }
        }

        /// <summary>
        /// Номинальный "фазный" ток ТТ
        /// </summary>
        public ModelSetting I1n
        {
            get
            {
                return I1n_;
            }
            // Read by GetKoefI and InResDouble as the primary nominal, scaled by its Divider.
            set
            {
                I1n_ = value;
                NotifyPropertyChanged("I1n");
            }
        }

        /// <summary>
        /// Вторичный номинальный ток ТТ
        /// </summary>
        public ModelSetting I2n
        {
            get
            {
                return I2n_;
            }
            // Its Value picks the secondary nominal for GetKoefI and InResDouble: 0 for 5, 1 or
            // any other value for 1.
            set
            {
                I2n_ = value;
                NotifyPropertyChanged("I2n");
            }
        }

        /// <summary>
        /// Режим индикации «P1+P2+ или (P1+|P1-)»
        /// </summary>
        public ModelSetting ModeView
        {
            get
            {
                return Modeview_;

            }
            set
            {
                Modeview_ = value;
                NotifyPropertyChanged("ModeView");
            }
        }

        /// <summary>
        /// Фиксация значения фР
        /// </summary>
        public ModelSetting Fix
        {
            get
            {
                return Fix_;
            }
            set
            {
                Fix_ = value;
                NotifyPropertyChanged("Fix");
            }
        }

        /// <summary>
        /// Цвет включенного светодиода
        /// 1
        ///  
        /// </summary>
        public ModelSetting ColorDiods
        {
            get
            {
                return ColorDiods_;
            }
            set
            {
                ColorDiods_ = value;
                NotifyPropertyChanged("ColorDiods");
            }
        }

        /// <summary>
        /// Further device settings; only the GranI1, GranI2 and GranU1 to GranU4 values take part
        /// in unit conversion here.
        /// </summary>
        protected ModelSetting Dsp_;
        protected ModelSetting PeriodAver_;
        protected ModelSetting AvtoDel_;
        protected ModelSetting MulM_;
        protected ModelSetting MulK_;
        protected ModelSetting PosSep_;
        protected ModelSetting Bright_;
        protected ModelSetting PerUpdate_;
        protected ModelSetting Hyst_;
        protected ModelSetting ZeroZone_;
        protected ModelSetting ColorMode_;

        protected ModelSetting ColorI1_;
        protected ModelSetting ColorI2_;
        protected ModelSetting ColorI3_;
        protected ModelSetting ColorU1_;
        protected ModelSetting ColorU2_;
        protected ModelSetting ColorU3_;
        protected ModelSetting ColorU4_;
        protected ModelSetting ColorU5_;

        protected ModelSetting IRabNom_;
        /// <summary>
        /// GranI1_ and GranI2_ hold the values that the GranI1Res and GranI2Res properties convert;
        /// GranI3_ and GranI4_ are exposed as they are.
        /// </summary>
        protected ModelSetting GranI1_;
        protected ModelSetting GranI2_;
        protected ModelSetting GranI3_;
        protected ModelSetting GranI4_;

        protected ModelSetting URabNom_;
        /// <summary>
        /// Each GranU value is shared by two views, the plain GranU*Res and the
        /// square-root-of-three GranU*v3Res.
        /// </summary>
        protected ModelSetting GranU1_;
        protected ModelSetting GranU2_;
        protected ModelSetting GranU3_;
        protected ModelSetting GranU4_;

        protected ModelSetting FreqSetting_;

        protected ModelSetting MaskIInv_;


        /// <summary>
        /// Яркость встроенного дисплея
        /// </summary>
        public ModelSetting Dsp
        {
            get { return 
                    Dsp_; }
            set { Dsp_ = value;
                NotifyPropertyChanged("Dsp"); }
        }

        /// <summary>
        /// Период обновления экрана
        /// </summary>
        public ModelSetting PeriodAver
        {
            get { return 
                    PeriodAver_; }
            set { PeriodAver_ = value;
                NotifyPropertyChanged("PeriodAver"); }
        }

        /// <summary>
        /// 0-Свобод./1-Автом.удал.базы EEPROM
        /// </summary>
        public ModelSetting AvtoDel
        {
            get { return 
                    AvtoDel_; }
            set { AvtoDel_ = value;
                NotifyPropertyChanged("AvtoDel"); }
        }

        /// <summary>
        /// Множитель М
        /// </summary>
        public ModelSetting MulM
        {
            get { return MulM_; }
            set { MulM_ = value;
                NotifyPropertyChanged("MulM"); }
        }

        /// <summary>
        /// Множитель К
        /// </summary>
        public ModelSetting MulK
        {
            get { return MulK_; }
            set { MulK_ = value;
                NotifyPropertyChanged("MulK"); }
        }

        /// <summary>
        /// Разделение
        /// 10
        /// 
        /// 10 123.4
        /// 05 123.45
        /// </summary>
        public ModelSetting PosSep
        {
            get { return 
                    PosSep_; }
            set { PosSep_ = value;
                NotifyPropertyChanged("PosSep"); }
        }

        /// <summary>
        /// Яркость внешнего индикатора
        /// </summary>
        public ModelSetting Bright
        {
            get { return 
                    Bright_; }
            set { Bright_ = value;
                NotifyPropertyChanged("Bright"); }
        }

        /// <summary>
        /// Интервал опроса, мс
        /// </summary>
        public ModelSetting PerUpdate
        {
            get { return 
                    PerUpdate_; }
            set { PerUpdate_ = value;
                NotifyPropertyChanged("PerUpdate"); }
        }

        /// <summary>
        /// Гистерезис
        /// </summary>
        public ModelSetting Hyst
        {
            get
            {
                return
                    Hyst_;
            }
            set
            {
                Hyst_ = value;
                NotifyPropertyChanged("Hyst");
            }
        }

        /// <summary>
        /// 0-Интегрирован./
        /// 1-Скользящ.
        /// </summary>
        public ModelSetting ZeroZone
        {
            get { return 
                    ZeroZone_; }
            set { ZeroZone_ = value;
                NotifyPropertyChanged("ZeroZone"); }
        }

        /// <summary>
        /// Вид индикации цвета светодиодов
        /// 1
        /// 1-Непрерывное свечение
        /// 0-Моргающее свечение
        /// </summary>
        public ModelSetting ColorMode
        {
            get
            {
                return
                    ColorMode_;
            }
            set
            {
                ColorMode_ = value;
                NotifyPropertyChanged("ColorMode");
            }
        }

        /// <summary>
        /// Цвет индикации уровня I1
        /// </summary>
        public ModelSetting ColorI1
        {
            get { return 
                    ColorI1_; }
            set { ColorI1_ = value;
                NotifyPropertyChanged("ColorI1"); }
        }

        /// <summary>
        /// Цвет индикации уровня I2
        /// </summary>
        public ModelSetting ColorI2
        {
            get { return 
                    ColorI2_; }
            set { ColorI2_ = value;
                NotifyPropertyChanged("ColorI2"); }
        }

        /// <summary>
        /// Цвет индикации уровня I3
        /// </summary>
        public ModelSetting ColorI3
        {
            get { return 
                    ColorI3_; }
            set { ColorI3_ = value;
                NotifyPropertyChanged("ColorI3"); }
        }

        public ModelSetting ColorU1
        {
            get { return 
                    ColorU1_; }
            set { ColorU1_ = value;
                NotifyPropertyChanged("ColorU1"); }
        }

        public ModelSetting ColorU2
        {
            get { return 
                    ColorU2_; }
            set { ColorU2_ = value;
                NotifyPropertyChanged("ColorU2"); }
        }

        public ModelSetting ColorU3
        {
            get { return 
                    ColorU3_; }
            set { ColorU3_ = value;
                NotifyPropertyChanged("ColorU3"); }
        }

        public ModelSetting ColorU4
        {
            get
            {
                return
                    ColorU4_;
            }
            set
            {
                ColorU4_ = value;
                NotifyPropertyChangedNew("ColorU4");
            }
        }

        public ModelSetting ColorU5
        {
            get
            {
                return
                    ColorU5_;
            }
            set
            {
                ColorU5_ = value;
                NotifyPropertyChangedNew("ColorU5");
            }
        }

        /// <summary>
        /// Номинальный ток вторичный — IRAS СТАРОЕ!!
        /// </summary>
        public ModelSetting IRabNom
        {
            get { return 
                    IRabNom_; }
            set { IRabNom_ = value;
                NotifyPropertyChanged("IRabNom"); }
        }

        /// <summary>
        /// Ограничение I-1: IS1_Upr
        /// </summary>
        public ModelSetting GranI1
        {
            // Holds the secondary-unit value read and written by GranI1Res; replacing the whole
            // setting announces only GranI1, not GranI1Res.
            get { return 
                    GranI1_; }
            set { GranI1_ = value;
                NotifyPropertyChanged("GranI1"); }
        }

        /// <summary>
        /// Ограничение I-2: IS2_Upr
        /// </summary>
        public ModelSetting GranI2
        {
            // Holds the secondary-unit value behind GranI2Res; replacing it announces only GranI2.
            get { return 
                    GranI2_; }
            set { GranI2_ = value;
                NotifyPropertyChanged("GranI2"); }
        }

        /// <summary>
        /// Аварийно допустимый ток РЗА
        /// </summary>
        public ModelSetting GranI3
        {
            // No Res conversion exists for this limit, so it is shown in the setting's own units
            // whatever IsSecondaryValue is.
            get
            {
                return
                    GranI3_;
            }
            set
            {
                GranI3_ = value;
                NotifyPropertyChangedNew("GranI3");
            }
        }

        /// <summary>
        /// Предельный измеряемый ток
        /// </summary>
        public ModelSetting GranI4
        {
            // Like GranI3, this limit has no primary-unit view here.
            get
            {
                return
                    GranI4_;
            }
            set
            {
                GranI4_ = value;
                NotifyPropertyChangedNew("GranI4");
            }
        }

        /// <summary>
        /// Номинальное напряжение вторичное — URAS
        /// </summary>
        public ModelSetting URabNom
        {
            get { return 
                    URabNom_; }
            set { URabNom_ = value;
                NotifyPropertyChanged("URabNom"); }
        }

        /// <summary>
        /// Ограничение U-1: U1U2U3_Upr
        /// </summary>
        public ModelSetting GranU1
        {
            // Backing setting for both GranU1Res and GranU1v3Res; replacing it announces only
            // GranU1.
            get { return 
                    GranU1_; }
            set { GranU1_ = value;
                NotifyPropertyChanged("GranU1"); }
        }

        /// <summary>
        /// Ограничение U-2: U1U3_Upr
        /// </summary>
        public ModelSetting GranU2
        {
            // Backing setting for both GranU2Res and GranU2v3Res; replacing it announces only
            // GranU2.
            get { return 
                    GranU2_; }
            set { GranU2_ = value;
                NotifyPropertyChanged("GranU2"); }
        }

        /// <summary>
        /// Ограничение U-3 Uном+10%
        /// </summary>
        public ModelSetting GranU3
        {
            get
            {
                return
                    GranU3_;
            }
            set
            {
                // Backing setting for GranU3Res and GranU3v3Res; replacing it announces only
                // GranU3.
                GranU3_ = value;
                NotifyPropertyChangedNew("GranU3");
            }
        }

        /// <summary>
        /// Ограничение U-4 2Uном
        /// </summary>
        public ModelSetting GranU4
        {
            get
            {
                return
                    GranU4_;
            }
            set
            {
                // Backing setting for GranU4Res and GranU4v3Res; replacing it announces only
                // GranU4.
                GranU4_ = value;
                NotifyPropertyChangedNew("GranU4");
            }
        }
        /// <summary>
        /// Диапазон измерения частоты 45-55Гц или 55-65Гц
        /// </summary>
        public ModelSetting FreqSetting
        {
            get
            {
                return FreqSetting_;
            }
            set
            {
                FreqSetting_ = value;
                NotifyPropertyChangedNew("FreqSetting");
            }
        }

        /// <summary>
        /// MaskIInv is a plain stored setting with no conversion here; its setter announces only
        /// MaskIInv.
        /// </summary>
        public ModelSetting MaskIInv
        {
            get
            {
                return MaskIInv_;
            }
            set
            {
                MaskIInv_ = value;
                NotifyPropertyChangedNew("MaskIInv");
            }
        }
    }
}
