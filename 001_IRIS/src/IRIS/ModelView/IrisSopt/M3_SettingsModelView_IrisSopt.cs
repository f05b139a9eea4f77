/*
 * Builds the settings-page view model for the device. Each editable parameter becomes a
 * ModelSetting whose Min, Max, Step and Divider are copied from the entry with the same number in
 * MemoryMapDevice.IrisSoptUst. The six protections are described as SoptProtect objects, each
 * bound to a group of five register numbers. The constructor does all of this in one pass;
 * afterwards the properties only swap whole ModelSetting instances and raise change notifications.
 * ButtonDeltaRevert shows ButtonDelta through the mirror mapping 265 minus the value, and
 * UserViewsList supplies the labels offered for the six user-view settings.
 */
using System;
using System.Windows.Controls;
using IRIS.Model;
using Window = System.Windows.Window;
using System.Collections.Generic;
using Modbus.MemoryMap;

namespace IRIS.ModelView.IrisSopt
{
    public class M3_SettingsModelView_IrisSopt : Base_M3_SettingsModelView
    {
        /// <summary>
        /// The six user-view settings are read from settings 18 through 23, in name order 0_0, 0_1,
        /// 0_2, 1_0, 1_1, 1_2.
        /// </summary>
        protected ModelSetting userView_0_0_;
        protected ModelSetting userView_0_1_;
        protected ModelSetting userView_0_2_;

        protected ModelSetting userView_1_0_;
        protected ModelSetting userView_1_1_;
        protected ModelSetting userView_1_2_;
        protected ModelSetting MenuAutoRoll_;
         

        /// <summary>
        /// Also exposed through ViewsEnabledMV. Writing this public field directly raises no change
        /// notification.
        /// </summary>
        public ViewEnabledModelView viewsEnabledMV_;

    

       


        /// <summary>
        /// Created in the constructor from settings 121, 13, 249, 250 and 251 respectively.
        /// </summary>
        protected ModelSetting ButtonDelta_;
        protected ModelSetting unom_;
        protected ModelSetting compen_;
        protected ModelSetting dU0_;
        protected ModelSetting dUg0_;
        

        /// <summary>
        /// Every ModelSetting is built the same way: look up the setting by number, copy its Min,
        /// Max, Step and Divider, and pass the same trailing values false, "" and 0. The number
        /// given to ModelSetting is the same one used for the lookup, so changing one without the
        /// other would pair a setting with another setting's limits.
        /// </summary>
        public M3_SettingsModelView_IrisSopt()
        {
            int num = 40;
            var sett = MemoryMapDevice.IrisSoptUst.GetSetting(num);

            // Fix_, ColorDiods_, PeriodAver_, AvtoDel_, PosSep_, Bright_, PerUpdate_, Hyst_,
            // ZeroZone_, ColorMode_ and Time2_ are not declared in this class, so they come from
            // Base_M3_SettingsModelView.
            this.Fix_                     = new ModelSetting(  num,       sett.Min,       sett.Max,      sett.Step,        sett.Divider,               false, "", 0);

            num = 41;
            sett = MemoryMapDevice.IrisSoptUst.GetSetting(num);
            this.ColorDiods_              = new ModelSetting(  num,       sett.Min,       sett.Max,      sett.Step,        sett.Divider,               false, "", 0);

            num = 39;
            sett = MemoryMapDevice.IrisSoptUst.GetSetting(num);
            this.PeriodAver_              = new ModelSetting(  num,       sett.Min,       sett.Max,      sett.Step,        sett.Divider,               false, "", 0);

            

            num = 25;
            sett = MemoryMapDevice.IrisSoptUst.GetSetting(num);
            this.AvtoDel_                 = new ModelSetting(  num,       sett.Min,       sett.Max,      sett.Step,        sett.Divider,               false, "", 0);

            num = 24;
            sett = MemoryMapDevice.IrisSoptUst.GetSetting(num);
            this.PosSep_                  = new ModelSetting(  num,       sett.Min,       sett.Max,      sett.Step,        sett.Divider,               false, "", 0);


            num = 38;
            sett = MemoryMapDevice.IrisSoptUst.GetSetting(num);
            Bright_                = new ModelSetting(   num,       sett.Min,       sett.Max,      sett.Step,        sett.Divider,               false, "", 0);
            num = 36;
            sett = MemoryMapDevice.IrisSoptUst.GetSetting(num);
            PerUpdate_             = new ModelSetting(   num,       sett.Min,       sett.Max,      sett.Step,        sett.Divider,               false, "", 0);
            num = 37;
            sett = MemoryMapDevice.IrisSoptUst.GetSetting(num);
            Hyst_                  = new ModelSetting(   num,       sett.Min,       sett.Max,      sett.Step,        sett.Divider,               false, "", 0);
            num = 35;
            sett = MemoryMapDevice.IrisSoptUst.GetSetting(num);
            ZeroZone_              = new ModelSetting(   num,       sett.Min,       sett.Max,      sett.Step,        sett.Divider,               false, "", 0);

            num = 40;
            sett = MemoryMapDevice.IrisSoptUst.GetSetting(num);
            // Setting 40 is looked up again here. ColorMode_ therefore gets the same limits as
            // Fix_, but it is a separate ModelSetting instance.
            ColorMode_ = new ModelSetting(    num,      sett.Min,      sett.Max,       sett.Step,        sett.Divider,                false, "", 0);

            num = 121;
            sett = MemoryMapDevice.IrisSoptUst.GetSetting(num);
            ButtonDelta_ = new ModelSetting( num,       sett.Min,      sett.Max,       sett.Step,        sett.Divider,                false, "", 0);                       
            // Only the settings built from this point on are given this through SetMv; the ones
            // built above are not.
            ButtonDelta_.SetMv(this);

            num = 4;
            sett = MemoryMapDevice.IrisSoptUst.GetSetting(num);
            Time2_ = new ModelSetting( num,             sett.Min,      sett.Max,       sett.Step,        sett.Divider,                false, "", 0);
            Time2_.SetMv( this);

            num = 18;
            sett = MemoryMapDevice.IrisSoptUst.GetSetting(num);
            userView_0_0_ = new ModelSetting(num,   sett.Min,      sett.Max,       sett.Step,        sett.Divider,               false, "", 0);
            userView_0_0_.SetMv(this);
            num = 19;
            sett = MemoryMapDevice.IrisSoptUst.GetSetting(num);
            userView_0_1_ = new ModelSetting(num,   sett.Min,      sett.Max,       sett.Step,        sett.Divider,               false, "", 0);
            userView_0_1_.SetMv(this);
            num = 20;
            sett = MemoryMapDevice.IrisSoptUst.GetSetting(num);
            userView_0_2_ = new ModelSetting(num,   sett.Min,      sett.Max,       sett.Step,        sett.Divider,               false, "", 0);
            userView_0_2_.SetMv(this);

            num = 21;
            sett = MemoryMapDevice.IrisSoptUst.GetSetting(num);
            userView_1_0_ = new ModelSetting(num,   sett.Min,      sett.Max,       sett.Step,        sett.Divider,               false, "", 0);
            userView_1_0_.SetMv(this);
            num = 22;
            sett = MemoryMapDevice.IrisSoptUst.GetSetting(num);
            userView_1_1_ = new ModelSetting(num,   sett.Min,      sett.Max,       sett.Step,        sett.Divider,               false, "", 0);
            userView_1_1_.SetMv(this);
            num = 23;
            sett = MemoryMapDevice.IrisSoptUst.GetSetting(num);
            userView_1_2_ = new ModelSetting(num,   sett.Min,      sett.Max,       sett.Step,        sett.Divider,               false, "", 0);
            userView_1_2_.SetMv(this);

            // Constructed after all six user-view settings are assigned. Constructing it earlier
            // would hand it this while those fields are still null.
            viewsEnabledMV_ = new ViewEnabledModelView(this);

            num = 15;
            sett = MemoryMapDevice.IrisSoptUst.GetSetting(num);
            MenuAutoRoll_ = new ModelSetting(num,   sett.Min,      sett.Max,       sett.Step,        sett.Divider,               false, "", 0);
            MenuAutoRoll_.SetMv(this);

            num = 13;
            sett = MemoryMapDevice.IrisSoptUst.GetSetting(num);
            unom_ = new ModelSetting(num,   sett.Min,      sett.Max,       sett.Step,        sett.Divider,               false, "", 0);
            unom_.SetMv(this);

            num = 249;
            sett = MemoryMapDevice.IrisSoptUst.GetSetting(num);
            compen_ = new ModelSetting(num,   sett.Min,      sett.Max,       sett.Step,        sett.Divider,               false, "", 0);
            compen_.SetMv(this);

            num = 250;
            sett = MemoryMapDevice.IrisSoptUst.GetSetting(num);
            dU0_ = new ModelSetting(num,   sett.Min,      sett.Max,       sett.Step,        sett.Divider,               false, "", 0);
            dU0_.SetMv(this);

            num = 251;
            sett = MemoryMapDevice.IrisSoptUst.GetSetting(num);
            dUg0_ = new ModelSetting(num,   sett.Min,      sett.Max,       sett.Step,        sett.Divider,               false, "", 0);
            dUg0_.SetMv(this);

            // Each SoptProtect takes five consecutive register numbers, from 219–223 for the first
            // entry up to 244–248 for the sixth. Only the asymmetry and skew entries pass true as
            // the last argument. The second and third number of each group equal UstId and
            // UstIdHyst of the same protection in SoptProtectDef.SoptProtectsList, e.g. 220 and
            // 221 for the first.
            ProtectList = new List<SoptProtect>();
            ProtectList.Add(new SoptProtect(SoptProtect.PROT_TYPE.HIGHT, "Uмакс", "Uмакс в", "Tмакс",    "Tмакс в",     "Зaщита повышенного напряжения АБ", "UАБ",   "Высокое U",           219,220,221,222,223, false));
            ProtectList.Add(new SoptProtect(SoptProtect.PROT_TYPE.LOW,  "Uмин",  "Uмин в",  "Tмин",     "Tмин в",      "Защита минимального напряжения АБ", "UАБ",    "Низкое U",            224,225,226,227,228, false));
            ProtectList.Add(new SoptProtect(SoptProtect.PROT_TYPE.DISCHARGE, "Uразряд",  "Uразряд в",  "Tразряд",     "Tразряд в",      "Защита от глубокого разряда АБ", "UАБ",    "Глубокий разряд",          229,230,231,232,233, false));
            ProtectList.Add(new SoptProtect(SoptProtect.PROT_TYPE.PULSE, "Kпульсации",  "Kпульсации в",  "Tпульсации",     "Tпульсации в",      "Защита повышенного уровня пульсации напряжения АБ", "КпU",    "Высокие пульсации U",          234,235,236,237,238, false));
            ProtectList.Add(new SoptProtect(SoptProtect.PROT_TYPE.ASYMMETRY, "Uнесимметрии",  "Uнесимметрии в",  "Tнесимметрии",     "Tнесимметрии в",      "Контроль симметрии напряжения АБ", "|∆U|",    "Несимметрия АБ", 239,240,241,242,243,true));
            ProtectList.Add(new SoptProtect(SoptProtect.PROT_TYPE.SKEW, "Uперекоса",  "Uперекоса в",  "Tперекоса",     "Tперекоса в",      "Контроль перекоса полюсов напряжения относительно земли", "|∆Ug|",    "Перекос полюсов", 244,245,246,247,248,true));

            // Visibility is set once, at construction, from each protection's enabled value:
            // nonzero shows it and zero hides it. This loop does not run again when IsEnabled
            // changes later.
            for (int i = 0; i < ProtectList.Count; i++)
                ProtectList[i].IsVisible = (ProtectList[i].IsEnabled.Value != 0);
        }

        /// <summary>
        /// Declared with new, so it hides the base member: code holding the object as
        /// Base_M3_SettingsModelView gets the base property, not this list. The same holds for the
        /// six UserView properties below.
        /// </summary>
        new public List<string> UserViewsList { get { return userViewsList;} }

        /// <summary>
        /// Static, so every instance shares one list. Its delta labels use a different Unicode
        /// character from the ∆ in the M2U channel names, and "UАБ" differs from the channel name
        /// "U", so these labels do not match channel names by string equality.
        /// </summary>
        private static List<string> userViewsList = new List<string>()
        {
            "U+", "U-", "Ug","UАБ", "Ug+", "Ug-", "ΔU", "ΔUg", "КпU", "Пусто"
        };

        
        /// <summary>
        /// Each user-view setter replaces the whole ModelSetting instance and raises a change with
        /// no equality check.
        /// </summary>
        new public ModelSetting UserView_0_0 {
            get { return userView_0_0_; }
            set
            {
                userView_0_0_ = value;
                NotifyPropertyChangedNew("UserView_0_0");
            }
        }
        new public ModelSetting UserView_0_1
        {
            get { return userView_0_1_; }
            set
            {
                userView_0_1_ = value;
                NotifyPropertyChangedNew("UserView_0_1");
            }
        }
        new public ModelSetting UserView_0_2
        {
            get { return userView_0_2_; }
            set
            {
                userView_0_2_ = value;
                NotifyPropertyChangedNew("UserView_0_2");
            }
        }


        new public ModelSetting UserView_1_0 {
            get { return userView_1_0_; }
            set
            {
                userView_1_0_ = value;
                NotifyPropertyChangedNew("UserView_1_0");
            }
        }

        new public ModelSetting UserView_1_1
        {
            get { return userView_1_1_; }
            set
            {
                userView_1_1_ = value;
                NotifyPropertyChangedNew("UserView_1_1");
            }
        }
        new public ModelSetting UserView_1_2
        {
            get { return userView_1_2_; }
            set
            {
                userView_1_2_ = value;
                NotifyPropertyChangedNew("UserView_1_2");
            }
        }

        /// <summary>
        /// Starts true.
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

        /// <summary>
        /// Raises through NotifyPropertyChanged rather than NotifyPropertyChangedNew, as TestBool
        /// and ViewsEnabledMV also do.
        /// </summary>
        public ModelSetting MenuAutoRoll
        {
            get { return MenuAutoRoll_; }
            set
            {
                MenuAutoRoll_ = value;
                NotifyPropertyChanged("MenuAutoRoll");
            }
        }

        public ViewEnabledModelView ViewsEnabledMV
        {
            get { return viewsEnabledMV_; }
            set
            {
                viewsEnabledMV_ = value;
                NotifyPropertyChanged("ViewsEnabledMV");
            }
        }

   
        /// <summary>
        /// Also raises ButtonDeltaRevert, because that property is computed from ButtonDelta_ and a
        /// bound view would otherwise keep showing the old mirrored value.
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
        /// Maps v to 265 − v in both directions, so the mapping is its own inverse. An actual value
        /// of 100 reads as 165, and writing 165 stores 100; values from 10 to 255 map onto that
        /// same range. The setter changes ButtonDelta_ in place and raises only ButtonDeltaRevert,
        /// not ButtonDelta.
        /// </summary>
        public Int32 ButtonDeltaRevert
        {
            get { return 255 - ButtonDelta_.IntActualValue + 10; }
            set
            {
                ButtonDelta_.IntActualValue = 255 - value + 10;
                NotifyPropertyChangedNew("ButtonDeltaRevert");
            }
        }


        /// <summary>
        /// Filled with six entries in the constructor. Assigning a new list raises no change
        /// notification.
        /// </summary>
        public List<SoptProtect> ProtectList { get; set; }

 

        /// <summary>
        /// UNom, Compen, dU0 and dUg0 follow one pattern: the setter swaps the instance and raises
        /// a change under the property's own name.
        /// </summary>
        public ModelSetting UNom
        {
            get { return unom_; }
            set
            {
                unom_ = value;
                NotifyPropertyChangedNew("UNom");
            }
        }

        public ModelSetting Compen
        {
            get { return compen_; }
            set
            {
                compen_ = value;
                NotifyPropertyChangedNew("Compen");
            }
        }

        public ModelSetting dU0
        {
            get { return dU0_; }
            set
            {
                dU0_ = value;
                NotifyPropertyChangedNew("dU0");
            }
        }

        public ModelSetting dUg0
        {
            get { return dUg0_; }
            set
            {
                dUg0_ = value;
                NotifyPropertyChangedNew("dUg0");
            }
        }
    }
}
