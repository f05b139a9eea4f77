/*
 * Builds the settings view-model for one device model. Each ModelSetting is created from the entry
 * that MemoryMapDevice.Iris120Ust.GetSetting returns for a fixed index, copying that entry's Min,
 * Max, Step and Divider. The constructor fills the inherited setting fields and the ones declared
 * here. It then calls InitGrans, which copies the Gran limits into separate result objects and so
 * has to run after those settings exist. UpdateVoltageGrans pulls an int array from the Modbus
 * memory map into the ColorU and GranU settings and then calls NotifierRes, which refreshes the
 * result objects and raises change notifications for the derived properties.
 */
using System;
using System.Linq;
using System.IO.Ports;
using Modbus.ModbusClientNS;
using Modbus.MemoryMap;
using NLog;
using IRIS;
using IRIS.View;
using static Modbus.MemoryMap.MemoryMapDevice;
using Settings = IRIS.Properties.Settings;

using IRIS.Model;

namespace IRIS.ModelView.Iris120
{
    /// <summary>
    /// Adds the six user-view settings, MenuAutoRoll, ShowSecondaryValues, ButtonDelta and
    /// ViewsEnabledMV to the base view-model. The other setting fields the constructor assigns,
    /// such as U1n_ or GranI1_, come from the base class.
    /// </summary>
    public class M3_SettingsModelView_Iris120 : Base_M3_SettingsModelView
    {

        #region Для исполнений
        /// <summary>
        /// Each of these is assigned once, in the constructor, from its own index: 280 to 285 for
        /// the user views, 286 for MenuAutoRoll_ and 475 for ShowSecondaryValues_. They are null
        /// until then.
        /// </summary>
        protected ModelSetting userView_0_0_;
        protected ModelSetting userView_0_1_;
        protected ModelSetting userView_0_2_;
        protected ModelSetting userView_1_0_;
        protected ModelSetting userView_1_1_;
        protected ModelSetting userView_1_2_;
        protected ModelSetting MenuAutoRoll_;
        protected ModelSetting ShowSecondaryValues_;


        /// <summary>
        /// Replacing the object raises the change through NotifyPropertyChangedNew, while TestBool,
        /// MenuAutoRoll and ShowSecondaryValues use NotifyPropertyChanged. None of these setters
        /// calls SetMv on the new object the way the constructor does.
        /// </summary>
        public ModelSetting UserView_0_0
        {
            get { return userView_0_0_; }
            set
            {
                userView_0_0_ = value;
                NotifyPropertyChangedNew("UserView_0_0");
            }
        }
        public ModelSetting UserView_0_1
        {
            get { return userView_0_1_; }
            set
            {
                userView_0_1_ = value;
                NotifyPropertyChangedNew("UserView_0_1");
            }
        }
        public ModelSetting UserView_0_2
        {
            get { return userView_0_2_; }
            set
            {
                userView_0_2_ = value;
                NotifyPropertyChangedNew("UserView_0_2");
            }
        }
        public ModelSetting UserView_1_0
        {
            get { return userView_1_0_; }
            set
            {
                userView_1_0_ = value;
                NotifyPropertyChangedNew("UserView_1_0");
            }
        }
        public ModelSetting UserView_1_1
        {
            get { return userView_1_1_; }
            set
            {
                userView_1_1_ = value;
                NotifyPropertyChangedNew("UserView_1_1");
            }
        }
        public ModelSetting UserView_1_2
        {
            get { return userView_1_2_; }
            set
            {
                userView_1_2_ = value;
                NotifyPropertyChangedNew("UserView_1_2");
            }
        }

        /// <summary>
        /// Starts as true; the setter raises the change for bindings.
        /// </summary>
        private bool testBool_ = true;
        public bool TestBool
        {
            get { return testBool_; }
            set
            {
                testBool_ = value;
                NotifyPropertyChanged("TestBool");
            }
        }
        public ModelSetting MenuAutoRoll
        {
            get { return MenuAutoRoll_; }
            set
            {
                MenuAutoRoll_ = value;
                NotifyPropertyChanged("MenuAutoRoll");
            }
        }

        public ModelSetting ShowSecondaryValues { get { return ShowSecondaryValues_; } set { ShowSecondaryValues_ = value; NotifyPropertyChanged("ShowSecondaryValues"); } }

        #endregion


        /// <summary>
        /// Every block repeats one pattern: set ix, look up its entry, and build a ModelSetting
        /// with the same index and the entry's Min, Max, Step and Divider. Some blocks then call
        /// SetMv(this) to hand the setting this view-model. Because ix is reused, each GetSetting
        /// call must directly follow its own ix assignment, or a setting would be paired with the
        /// wrong index's limits.
        /// </summary>
        public M3_SettingsModelView_Iris120() : base()
        {
            // The indices are not in ascending order. Each number is the key into the settings
            // table, not a position.
            int ix = 16;
            MemoryMapDevice.SettingsNew setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            U1n_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);
            U1n_.SetMv(this);


            ix = 17;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            U2n_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);
            U2n_.SetMv(this);

            // U2nDop_ gets no SetMv call. Neither do the blocks from Fix_ through ColorU5_; only
            // the settings followed by SetMv(this) receive this instance.
            ix = 18;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            U2nDop_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);

            ix = 19;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            I1n_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);
            I1n_.SetMv(this);

            ix = 20;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            I2n_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);
            I2n_.SetMv(this);


            ix = 43;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            Fix_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);

            ix = 44;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            ColorDiods_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);


            ix = 37;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            Dsp_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);

            ix = 42;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            PeriodAver_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);

            ix = 27;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            AvtoDel_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);


            ix = 25;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            MulM_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);


            ix = 26;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            MulK_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);


            ix = 23;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            PosSep_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);


            ix = 41;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            Bright_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);

            ix = 39;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            PerUpdate_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);

            ix = 40;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            Hyst_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);


            ix = 38;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            ZeroZone_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);

            ix = 43;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            ColorMode_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);

            ix = 45;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            ColorI1_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);

            ix = 46;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            ColorI2_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);

            ix = 47;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            ColorI3_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);

            ix = 48;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            ColorU1_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);

            ix = 49;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            ColorU2_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);

            ix = 50;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            ColorU3_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);

            ix = 51;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            ColorU4_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);

            ix = 52;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            ColorU5_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);

            // ButtonDelta_ is declared in this class. Its value is also what ButtonDeltaRevert
            // reads and writes.
            ix = 388;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            ButtonDelta_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);
            ButtonDelta_.SetMv(this);

            // GranI1_ through GranU4_ must exist before the InitGrans call at the end of the
            // constructor, which reads their Max, Min and Step.
            ix = 53;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            GranI1_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);
            GranI1_.SetMv(this);

            ix = 54;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            GranI2_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);
            GranI2_.SetMv(this);


            ix = 55;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            GranU1_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);
            GranU1_.SetMv(this);

            ix = 56;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            GranU2_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);
            GranU2_.SetMv(this);

            ix = 57;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            GranU3_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);
            GranU3_.SetMv(this);

            ix = 58;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            GranU4_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);
            GranU4_.SetMv(this);

            ix = 24;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            FreqSetting_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);
            FreqSetting_.SetMv(this);

            ix = 14;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            Tt_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);
            Tt_.SetMv(this);

            ix = 164;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            MaskIInv_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);//битовая маска
            MaskIInv_.SetMv(this);

            ix = 4;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            Time2_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);
            Time2_.SetMv(this);

            ix = 280;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            userView_0_0_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);
            userView_0_0_.SetMv(this);

            ix = 281;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            userView_0_1_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);
            userView_0_1_.SetMv(this);

            ix = 282;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            userView_0_2_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);
            userView_0_2_.SetMv(this);

            ix = 283;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            userView_1_0_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);
            userView_1_0_.SetMv(this);

            ix = 284;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            userView_1_1_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);
            userView_1_1_.SetMv(this);

            ix = 285;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            userView_1_2_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);
            userView_1_2_.SetMv(this);

            // Created only after the six user-view settings are assigned, so the instance it
            // receives already has those fields set. Moving it earlier would hand it this object
            // while they are still null.
            viewsEnabledMV_ = new ViewEnabledModelView(this);

            ix = 286;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            MenuAutoRoll_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);
            MenuAutoRoll_.SetMv(this);

            ix = 475;
            setTmp = MemoryMapDevice.Iris120Ust.GetSetting(ix);
            ShowSecondaryValues_ = new ModelSetting(ix, setTmp.Min, setTmp.Max, setTmp.Step, setTmp.Divider);
            ShowSecondaryValues_.SetMv(this);

            // Runs last because it dereferences GranI1_ through GranU4_. If it were called before
            // they are built, it would throw NullReferenceException.
            InitGrans();
        }

        /// <summary>
        /// Creates fresh result objects and copies limits into them. The six plain ones take Max,
        /// Min and Step unchanged; the four _v3 ones divide Max and Min by √3 but keep Step. No
        /// coefficient or secondary flag is set here; the _v3 objects get those later in
        /// UpdateSettingsGran_v3.
        /// </summary>
        public void InitGrans()
        {
            GranI1ResSetting_ = new M3_SettingsSecToPrimaryVal();
            GranI1ResSetting.Max = GranI1_.Max;
            GranI1ResSetting.Min = GranI1_.Min;
            GranI1ResSetting.Step = GranI1_.Step;

            GranI2ResSetting_ = new M3_SettingsSecToPrimaryVal();
            GranI2ResSetting.Max = GranI2_.Max;
            GranI2ResSetting.Min = GranI2_.Min;
            GranI2ResSetting.Step = GranI2_.Step;

            GranU1ResSetting_ = new M3_SettingsSecToPrimaryVal();
            GranU1ResSetting.Max = GranU1_.Max;
            GranU1ResSetting.Min = GranU1_.Min;
            GranU1ResSetting.Step = GranU1_.Step;

            GranU2ResSetting_ = new M3_SettingsSecToPrimaryVal();
            GranU2ResSetting.Max = GranU2_.Max;
            GranU2ResSetting.Min = GranU2_.Min;
            GranU2ResSetting.Step = GranU2_.Step;

            GranU3ResSetting_ = new M3_SettingsSecToPrimaryVal();
            GranU3ResSetting.Max = GranU3_.Max;
            GranU3ResSetting.Min = GranU3_.Min;
            GranU3ResSetting.Step = GranU3_.Step;

            GranU4ResSetting_ = new M3_SettingsSecToPrimaryVal();
            GranU4ResSetting.Max = GranU4_.Max;
            GranU4ResSetting.Min = GranU4_.Min;
            GranU4ResSetting.Step = GranU4_.Step;

            GranU1v3ResSetting_ = new M3_SettingsSecToPrimaryVal_v3();
            // For a GranU1_.Max of 400 this gives 400 / 1.7320… ≈ 230.94, and a Min of 0 stays 0.
            // Step is not scaled, so the scaled range need not be a whole number of steps.
            GranU1v3ResSetting.Max = GranU1_.Max / Math.Sqrt(3);
            GranU1v3ResSetting.Min = GranU1_.Min / Math.Sqrt(3);
            GranU1v3ResSetting.Step = GranU1_.Step;

            GranU2v3ResSetting_ = new M3_SettingsSecToPrimaryVal_v3();
            GranU2v3ResSetting.Max = GranU2_.Max / Math.Sqrt(3);
            GranU2v3ResSetting.Min = GranU2_.Min / Math.Sqrt(3);
            GranU2v3ResSetting.Step = GranU2_.Step;

            GranU3v3ResSetting_ = new M3_SettingsSecToPrimaryVal_v3();
            GranU3v3ResSetting.Max = GranU3_.Max / Math.Sqrt(3);
            GranU3v3ResSetting.Min = GranU3_.Min / Math.Sqrt(3);
            GranU3v3ResSetting.Step = GranU3_.Step;

            GranU4v3ResSetting_ = new M3_SettingsSecToPrimaryVal_v3();
            GranU4v3ResSetting.Max = GranU4_.Max / Math.Sqrt(3);
            GranU4v3ResSetting.Min = GranU4_.Min / Math.Sqrt(3);
            GranU4v3ResSetting.Step = GranU4_.Step;
        }
        #region Костыли для 3
        /// <summary>
        /// Pushes the current GetKoefU() result and IsSecondaryValue into each of the four _v3
        /// objects, calling GetKoefU once per object. It relies on InitGrans having created these
        /// objects, which the constructor does before any caller can reach this method.
        /// </summary>
        public void UpdateSettingsGran_v3()
        {
            GranU1v3ResSetting_.SetKoef(GetKoefU());
            GranU1v3ResSetting_.SetIsSecondary(IsSecondaryValue);
            GranU2v3ResSetting_.SetKoef(GetKoefU());
            GranU2v3ResSetting_.SetIsSecondary(IsSecondaryValue);
            GranU3v3ResSetting_.SetKoef(GetKoefU());
            GranU3v3ResSetting_.SetIsSecondary(IsSecondaryValue);
            GranU4v3ResSetting_.SetKoef(GetKoefU());
            GranU4v3ResSetting_.SetIsSecondary(IsSecondaryValue);
        }
        #endregion

        /// <summary>
        /// Copies one array from the memory map into existing settings, so the objects bound to
        /// views stay the same and only their values change. Afterwards NotifierRes refreshes the
        /// dependent result objects and tells bindings to reread them.
        /// </summary>
        public void UpdateVoltageGrans()
        {
            // Elements 0–3 go to GranU1–GranU4 and 4–8 to ColorU1–ColorU5. The array therefore
            // needs at least nine elements, or the indexing throws IndexOutOfRangeException. For
            // example, val[6] lands in ColorU3 and val[2] in GranU3.
            int[] val = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetVoltageColors();
            ColorU1.Value = val[4];
            ColorU2.Value = val[5];
            ColorU3.Value = val[6];
            ColorU4.Value = val[7];
            ColorU5.Value = val[8];
            GranU1.Value = val[0];
            GranU2.Value = val[1];
            GranU3.Value = val[2];
            GranU4.Value = val[3];
            NotifierRes();
        }
        /// <summary>
        /// Refreshes the plain result objects through the base UpdateSettingsGran and the _v3 ones
        /// through UpdateSettingsGran_v3, then raises a change for each derived name. The refresh
        /// must come before the notifications, otherwise bound views would reread the old values.
        /// </summary>
        public override void NotifierRes()
        {
            UpdateSettingsGran();
            UpdateSettingsGran_v3();
            NotifyPropertyChanged("UnRes");
            NotifyPropertyChanged("InRes");
            NotifyPropertyChanged("GranI1Res");
            NotifyPropertyChanged("GranI2Res");
            NotifyPropertyChanged("GranU1Res");
            NotifyPropertyChanged("GranU2Res");
            NotifyPropertyChanged("GranU3Res");
            NotifyPropertyChanged("GranU4Res");
            NotifyPropertyChanged("GranU1v3Res");
            NotifyPropertyChanged("GranU2v3Res");
            NotifyPropertyChanged("GranU3v3Res");
            NotifyPropertyChanged("GranU4v3Res");
        }

        /// <summary>
        /// Public as a field as well as through the property. Assigning the field directly skips
        /// the change notification that the property setter raises.
        /// </summary>
        public ViewEnabledModelView viewsEnabledMV_;

        public ViewEnabledModelView ViewsEnabledMV
        {
            get { return viewsEnabledMV_; }
            set
            {
                viewsEnabledMV_ = value;
                NotifyPropertyChanged("ViewsEnabledMV");
            }
        }

        protected ModelSetting ButtonDelta_;
        /// <summary>
        /// Also raises ButtonDeltaRevert, because that value is computed from ButtonDelta_ and
        /// changes whenever the object is replaced.
        /// </summary>
        public ModelSetting ButtonDelta
        {
            get { return ButtonDelta_; }
            set
            {
                ButtonDelta_ = value;
                NotifyPropertyChangedNew("ButtonDelta");
                NotifyPropertyChanged("ButtonDeltaRevert");
            }
        }

        /// <summary>
        /// Maps the stored value v to 265 − v in both directions (255 plus 0x0A, which is 10). A
        /// stored 20 reads as 245, and writing 245 stores 255 − 245 + 10 = 20, so the setter
        /// exactly inverts the getter. Both directions throw NullReferenceException if ButtonDelta
        /// was set to null.
        /// </summary>
        public int ButtonDeltaRevert
        {
            get { return (255 - ButtonDelta_.IntActualValue) + (int)0x0A; }
            set { ButtonDelta_.IntActualValue = (255 - value) + 0x0A; NotifyPropertyChangedNew("ButtonDeltaRevert"); }
        }
    }
}
