/*
 * Models the settings and live state for each SoptProtect element, each measurement channel and
 * each signal row. SoptProtect builds its enable, pickup, release and two delay settings from
 * MemoryMapDevice.IrisSoptUst limits. It derives labels, units, measurement and a computed level
 * from its PROT_TYPE, and copies setting values to and from a flat array indexed by setting id.
 * M2_ChannelDataSopt carries one measured value with names and a unit. M4_PoSignNinja maps one bit
 * of shared mask settings to enable and inversion checkboxes, and its row kind decides which
 * features it exposes.
 */
using System;
using System.Linq;
using System.ComponentModel;

using Modbus.MemoryMap;
using Modbus.Utility;

using IRIS.ModelView;
using IRIS.Model;
using IRIS.Utilites;


using IRIS;

namespace IRIS.Model
{
    /// <summary>
    /// The parameterless constructor leaves every ModelSetting property null and ProtType at HIGHT.
    /// UvozCalculated, GetAllUstValues and SetAllUstValues therefore need the full constructor, or
    /// the settings assigned first.
    /// </summary>
    public class SoptProtect : Notifier
    {
        /// <summary>
        /// The constructor casts a member to int for IdxPo and IdxOut, so member order gives those
        /// indices: HIGHT is 0 and SKEW is 5. PROT_TYPE_COUNT counts the six kinds.
        /// </summary>
        public enum PROT_TYPE
        {
            HIGHT,
            LOW,
            DISCHARGE,
            PULSE,
            ASYMMETRY,
            SKEW,
            PROT_TYPE_COUNT
        }

        /// <summary>
        /// The first six members sit at the same positions, 0 to 5, as the matching PROT_TYPE
        /// members. The four comparison outputs follow at 6 to 9.
        /// </summary>
        public enum SIGNAL_OUT
        {
            HIGHT,
            LOW,
            DISCHARGE,
            PULSES,
            ASYMMETRY,
            SKEW,
            U1_GT_U2,
            U2_GT_U1,
            U1g_GT_U2g,
            U2g_GT_U1g,
            SIGNAL_OUT_COUNT
        }


        /// <summary>
        /// Set only by the full constructor and exposed read-only through ProtType, so every label
        /// derived from it is fixed for the object's life.
        /// </summary>
        PROT_TYPE prot;
        public PROT_TYPE ProtType
        {
            get { return prot; }
        }

        /// <summary>
        /// The release-delay field is shown only for PULSE.
        /// </summary>
        public bool IsReleaseDelayVisible
        {
            get
            {
                if (prot == PROT_TYPE.PULSE)
                {
                    return true;
                }
                return false;
            }

        }

        /// <summary>
        /// PULSE thresholds are in percent and all others in volts. This matches
        /// M2_ChannelDataSopt.Dimenshion for the kpUab_av measurement that MeasType picks for
        /// PULSE.
        /// </summary>
        public string UstUnits
        {
            get
            {
                if (prot == PROT_TYPE.PULSE)
                {
                    return "%";
                }
                else
                {
                    return "В";
                }
            }
        }
        /// <summary>
        /// SKEW switches both input labels to the Ug forms; every other kind uses U+ and U-.
        /// </summary>
        public string U1Name
        {
            get
            {
                if (prot == PROT_TYPE.SKEW)
                {
                    return "Ug+";
                }
                return "U+";
            }
        }
        public string U2Name
        {
            get
            {
                if (prot == PROT_TYPE.SKEW)
                {
                    return "Ug-";
                }
                return "U-";
            }
        }
        /// <summary>
        /// Label for the second input with its offset term added, switched the same way as U2Name.
        /// </summary>
        public string U2NameCompen
        {
            get
            {
                if (prot == PROT_TYPE.SKEW)
                {
                    return "Ug- + ΔUg0";
                }
                return "U- + ΔU0";
            }
        }
        public string UstPrefix
        {
            get
            {
                if (prot == PROT_TYPE.PULSE)
                {
                    return "%";
                }
                return "U";
            }
        }

        /// <summary>
        /// HIGHT, LOW and DISCHARGE all read the same measurement. ISOPT_ID_MEASURE_COUNT is
        /// returned only for PROT_TYPE_COUNT or a value outside the enum.
        /// </summary>
        public MeasIrisSopt MeasType
        {
            get
            {
                switch (prot)
                {
                    case PROT_TYPE.HIGHT:
                        return MeasIrisSopt.ISOPT_ID_MEASURE_Uab_av;
                     
                    case PROT_TYPE.LOW:
                        return MeasIrisSopt.ISOPT_ID_MEASURE_Uab_av;
                     
                    case PROT_TYPE.DISCHARGE:
                        return MeasIrisSopt.ISOPT_ID_MEASURE_Uab_av;

                    case PROT_TYPE.PULSE:
                        return MeasIrisSopt.ISOPT_ID_MEASURE_kpUab_av;

                    case PROT_TYPE.ASYMMETRY:
                        return MeasIrisSopt.ISOPT_ID_MEASURE_Uabasym_abs_av;
                       
                    case PROT_TYPE.SKEW:
                        return MeasIrisSopt.ISOPT_ID_MEASURE_Uabskew_abs_av;
                      
                    default:
                        return MeasIrisSopt.ISOPT_ID_MEASURE_COUNT;
                }
            }
        }

        public SoptProtect()
        { }

        /// <summary>
        /// Each ust argument is a setting id. GetSetting on it supplies the Min, Max, Step and
        /// Divider for the ModelSetting built with that same id, and GetAllUstValues later uses
        /// that id as the array index.
        /// </summary>
        public SoptProtect(PROT_TYPE p, string srabText, string vozText, string tSrabText_, string tVozText_, string name, string inputName, string outputName,
                int ustEn, int ustUsrab, int ustUvoz, int ustTsrab, int ustTvoz, bool useU1U2)
        {
            // Both indices start at the kind's position in PROT_TYPE; for example, ASYMMETRY gives
            // 4.
            IdxPo = IdxOut = (int)p;
            prot = p;
            Name = name;
            inputName_ = inputName;

            outputName_ = outputName;
            uSrabText = srabText;
            uVozText = vozText;

            tSrabText = tSrabText_;
            tVozText = tVozText_;

            MemoryMapDevice.SettingsNew setting;
            setting = MemoryMapDevice.IrisSoptUst.GetSetting(ustEn);
            IsEnabled = new ModelSetting(ustEn, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);
            setting = MemoryMapDevice.IrisSoptUst.GetSetting(ustUsrab);
            Usrab = new ModelSetting(ustUsrab, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);
            setting = MemoryMapDevice.IrisSoptUst.GetSetting(ustUvoz);
            Uvoz = new ModelSetting(ustUvoz, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);

            // Only Usrab and Uvoz feed UvozCalculated, so only their changes are forwarded.
            Usrab.PropertyChanged += Child_PropertyChanged;
            Uvoz.PropertyChanged += Child_PropertyChanged;
            setting = MemoryMapDevice.IrisSoptUst.GetSetting(ustTsrab);
            Tsrab = new ModelSetting(ustTsrab, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);
            setting = MemoryMapDevice.IrisSoptUst.GetSetting(ustTvoz);
            Tvoz = new ModelSetting(ustTvoz, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);

            IsWithU1U2 = useU1U2;
        }

        /// <summary>
        /// Any property change on either setting, whatever its name, raises UvozCalculated so a
        /// bound view recomputes it.
        /// </summary>
        private void Child_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("UvozCalculated");
        }

        bool isVisible_;
        public bool IsVisible
        {
            get { return isVisible_; }
            set
            {
                isVisible_ = value;
                NotifyPropertyChangedNew("IsVisible");
            }
        }

        string name_;
        public string Name
        {
            get { return name_; }
            set
            {
                name_ = value;
                NotifyPropertyChangedNew("Name");
            }
        }

        string inputName_;
        public string InputName
        {
            get { return inputName_; }
            set
            {
                inputName_ = value;
                NotifyPropertyChangedNew("InputName");
            }
        }

        string outputName_;
        public string OutputName
        {
            get { return outputName_; }
            set
            {
                outputName_ = value;
                NotifyPropertyChangedNew("OutputName");
            }
        }

        ModelSetting usrab_;
        public ModelSetting Usrab
        {
            get { return usrab_; }
            set
            {
                usrab_ = value;
                NotifyPropertyChangedNew("Usrab");
            }
        }

        ModelSetting uvoz_;
        public ModelSetting Uvoz
        {
            get { return uvoz_; }
            set
            {
                uvoz_ = value;
                NotifyPropertyChangedNew("Uvoz");
            }
        }

        ModelSetting tsrab_;
        public ModelSetting Tsrab
        {
            get { return tsrab_; }
            set
            {
                tsrab_ = value;
                NotifyPropertyChangedNew("Tsrab");
            }
        }

        ModelSetting tvoz_;
        public ModelSetting Tvoz
        {
            get { return tvoz_; }
            set
            {
                tvoz_ = value;
                NotifyPropertyChangedNew("Tvoz");
            }
        }

        string uSrabText;
        public string USrabText
        {
            get { return uSrabText; }
            set
            {
                uSrabText = value;
                NotifyPropertyChangedNew("USrabText");
            }
        }

        string uVozText;
        public string UVozText
        {
            get { return uVozText; }
            set
            {
                uVozText = value;
                NotifyPropertyChangedNew("UVozText");
            }
        }

        string tSrabText;
        public string TSrabText
        {
            get { return tSrabText; }
            set
            {
                tSrabText = value;
                NotifyPropertyChangedNew("TSrabText");
            }
        }

        string tVozText;
        public string TVozText
        {
            get { return tVozText; }
            set
            {
                tVozText = value;
                NotifyPropertyChangedNew("TVozText");
            }
        }

        ModelSetting isEnabled_;
        public ModelSetting IsEnabled
        {
            get { return isEnabled_; }
            set
            {
                isEnabled_ = value;
                NotifyPropertyChangedNew("IsEnabled");
            }
        }

        bool isPoSrab_;
        //РО сработало
        public bool IsPoSrab
        {
            get { return isPoSrab_; }
            set
            {
                isPoSrab_ = value;
                NotifyPropertyChangedNew("IsPoSrab");
            }
        }

        bool isProtectSrab_;
        //Защита сработала
        public bool IsProtectSrab
        {
            get { return isProtectSrab_; }
            set
            {
                isProtectSrab_ = value;
                NotifyPropertyChangedNew("IsProtectSrab");

                // Both output flags combine a voltage comparison with this flag, so they are
                // refreshed here too.
                NotifyPropertyChanged("IsU1GtU2Out");
                NotifyPropertyChanged("IsU2GtU1Out");
            }
        }


        public int IdxPo;   //PoFlag - что сработало (индекс в маске)
        public int IdxOut;  //PoFlagDo - на что выход

        bool isWithU1U2_;
        public bool IsWithU1U2
        {
            get { return isWithU1U2_; }
            set
            {
                isWithU1U2_ = value;
                NotifyPropertyChangedNew("IsWithU1U2");
            }
        }

        float u1_;
        public float U1
        {
            get { return u1_; }
            set
            {
                u1_ = value;
                NotifyPropertyChangedNew("U1");
                // U1 feeds all three comparison properties, which keep no stored state of their
                // own.
                NotifyPropertyChanged("IsU1GtU2");
                NotifyPropertyChanged("IsU1GtU2Out");
                NotifyPropertyChanged("IsU2GtU1Out");
            }
        }

        float u2_;
        public float U2
        {
            get { return u2_; }
            set
            {
                u2_ = value;
                NotifyPropertyChangedNew("U2");            
                NotifyPropertyChanged("IsU1GtU2");
                NotifyPropertyChanged("IsU1GtU2Out");
                NotifyPropertyChanged("IsU2GtU1Out");
            }
        }

        /// <summary>
        /// The comparisons are strict: with U1 = U2 = 5, all three comparison flags are false.
        /// </summary>
        public bool IsU1GtU2
        {
            get { return U1 > U2; }
        }

        public bool IsU1GtU2Out
        {
            get { return U1 > U2 && IsProtectSrab; }
        }

        public bool IsU2GtU1Out
        {
            get { return U2 > U1 && IsProtectSrab; }
        }

        /// <summary>
        /// The first group returns Usrab minus Uvoz and the second Usrab plus Uvoz. HIGHT with 230
        /// and 10 gives 220, LOW with 180 and 10 gives 190, and HIGHT with 5 and 10 gives -5, which
        /// is clamped to 0. PROT_TYPE_COUNT throws.
        /// </summary>
        public double UvozCalculated
        {
            get
            {
                double ret;
                switch (ProtType)
                {
                    case PROT_TYPE.HIGHT:
                    case PROT_TYPE.PULSE:
                    case PROT_TYPE.ASYMMETRY:
                    case PROT_TYPE.SKEW:
                        ret = Usrab.DoubleActualValue - Uvoz.DoubleActualValue;
                        break;

                    case PROT_TYPE.LOW:
                    case PROT_TYPE.DISCHARGE:
                        ret = Usrab.DoubleActualValue + Uvoz.DoubleActualValue;
                        break;

                    default:
                        throw new Exception("Unknown protect");
                }

                if (ret < 0.0)
                {
                    ret = 0.0;
                }
                return ret;
            }
        }

        /// <summary>
        /// Grouped exactly as in UvozCalculated: ≥ for the kinds that subtract Uvoz and ≤ for those
        /// that add it.
        /// </summary>
        public string CompareSign
        {
            get
            {
                switch (ProtType)
                {
                    case PROT_TYPE.HIGHT:
                    case PROT_TYPE.PULSE:
                    case PROT_TYPE.ASYMMETRY:
                    case PROT_TYPE.SKEW:
                        return "≥";
                       
                    case PROT_TYPE.LOW:
                    case PROT_TYPE.DISCHARGE:
                        return "≤";
                    default:
                        throw new Exception("Unknown protect");
                }
            }
        }

        float measVal_;
        public float MeasVal
        {
            get { return measVal_; }
            set
            {
                measVal_ = value;
                NotifyPropertyChangedNew("MeasVal");
            }
        }

        /// <summary>
        /// Writes each of the five settings' Value into the slot named by its Id, leaving other
        /// slots untouched. The array must be longer than the largest of the five ids, or an
        /// IndexOutOfRangeException is thrown.
        /// </summary>
        public void GetAllUstValues(ref int[] allUstValue)
        {
            allUstValue[IsEnabled.Id] = IsEnabled.Value;
            allUstValue[Usrab.Id] = Usrab.Value;
            allUstValue[Uvoz.Id] = Uvoz.Value;
            allUstValue[Tsrab.Id] = Tsrab.Value;
            allUstValue[Tvoz.Id] = Tvoz.Value;
        }

        /// <summary>
        /// The reverse of GetAllUstValues. Each setting takes its Value from its slot, then has
        /// SetMvCommon called with irisModel before the next setting is handled.
        /// </summary>
        public void SetAllUstValues(ref int[] allUstValue, BaseIrisModelView irisModel)
        {
            IsEnabled.Value = allUstValue[IsEnabled.Id];
            IsEnabled.SetMvCommon(irisModel);


            Usrab.Value = allUstValue[Usrab.Id];
            Usrab.SetMvCommon(irisModel);

            Uvoz.Value = allUstValue[Uvoz.Id];
            Uvoz.SetMvCommon(irisModel);

            Tsrab.Value = allUstValue[Tsrab.Id];
            Tsrab.SetMvCommon(irisModel);

            Tvoz.Value = allUstValue[Tvoz.Id];
            Tvoz.SetMvCommon(irisModel);

        }
    }

    //MeasData_LogInfo.cs - нумерация ISOPT_ID_MEASURE_... 
    //для логов из arim (файл measlog) используется нумерация LM_[0..8] (индекс соотвествует LogModel)
    public class M2_ChannelDataSopt : Notifier
    {
        string name_;
        string name2_;
        double val_;
        string nameExt_;
        MeasIrisSopt meas_;
        /// <summary>
        /// Visible by default; the constructor starts Val at 0.0 and does not touch visibility.
        /// </summary>
        bool isVisible_ = true; 

        public M2_ChannelDataSopt(MeasIrisSopt meas, string name, string name2, string nameExt)
        {
            meas_ = meas;
            name_ = name;
            name2_ = name2;
            nameExt_ = nameExt;
            val_ = 0.0;
        }
        public MeasIrisSopt Meas
        {
            get { return meas_; }
            set
            {
                meas_ = value;
                NotifyPropertyChangedNew("Meas");
            }
        }

        public string Name
        {
            get { return name_; }
            set
            {
                name_ = value;
                NotifyPropertyChangedNew("Name");
            }
        }

        public string Name2
        {
            get { return name2_; }
            set
            {
                name2_ = value;
                NotifyPropertyChangedNew("Name2");
            }
        }

        public string NameExt
        {
            get { return nameExt_; }
            set
            {
                nameExt_ = value;
                NotifyPropertyChangedNew("NameExt");
            }
        }

        public double Val
        {
            get { return val_; }
            set
            {
                val_ = value;
                NotifyPropertyChangedNew("Val");
            }
        }

        /// <summary>
        /// Percent only for the kpUab_av measurement and volts for all others. The Meas setter does
        /// not raise Dimenshion.
        /// </summary>
        public string Dimenshion
        {
            get
            {
                if (meas_ == MeasIrisSopt.ISOPT_ID_MEASURE_kpUab_av)
                {
                    return "%";
                }
                return "В";
            }
        }

        public bool IsVisible
        {
            get { return isVisible_; }
            set
            {
                isVisible_ = value;
                NotifyPropertyChangedNew("IsVisible");
            }
        }
    }

    /// <summary>
    /// One row that maps bit NumBitPo of shared mask settings to checkboxes. The NinjaPoType given
    /// to the constructor decides which checkboxes and readouts the row exposes.
    /// </summary>
    public class M4_PoSignNinja : Notifier
    {
        public enum NinjaPoType
        {
            Common,
            Tele,
            Di
        }
        /// <summary>
        /// Set only through the constructor, so the four capability flags below never change for a
        /// row.
        /// </summary>
        NinjaPoType poType = NinjaPoType.Common;

        private Setting_Model pPoFlagsDo_;
        private Setting_Model diInvertUst_;


        public M4_PoSignNinja(NinjaPoType type)
        {
            poType = type;
        }

        void ExecuteCheckBoxCommand(String obj)
        { 
        
        }

        /// <summary>
        /// Moves the change handler from the old mask to the new one, so only the current mask's
        /// ActualValue changes raise IsEnabled; replacing the mask raises it too. A null mask is
        /// accepted here, but IsEnabled then cannot be read.
        /// </summary>
        public Setting_Model pPoFlagsDo
        {
            get { return pPoFlagsDo_; }
            set
            {
                if (pPoFlagsDo_ != null) pPoFlagsDo_.PropertyChanged -= PoFlagsDo_PropertyChanged;
                pPoFlagsDo_ = value;
                if (pPoFlagsDo_ != null) pPoFlagsDo_.PropertyChanged += PoFlagsDo_PropertyChanged;
                NotifyPropertyChangedNew("pPoFlagsDo");
                NotifyPropertyChanged("IsEnabled");
            }
        }

        // IsEnabled reads the mask's bit, so a new value of the mask (the settings read) is a new IsEnabled.
        void PoFlagsDo_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualValue") NotifyPropertyChanged("IsEnabled");
        }

        /// <summary>
        /// Replacing the inversion mask raises IsInverted. No handler is attached to it, though, so
        /// changes inside the mask object do not.
        /// </summary>
        public Setting_Model DiInvertUst
        {
            get { return diInvertUst_; }
            set
            {
                diInvertUst_ = value;
                NotifyPropertyChangedNew("DiInvertUst");
                NotifyPropertyChanged("IsInverted");
            }
        }

     
        bool Po_ = false;
        public bool Po
        {
            get { return Po_; }
            set
            {
                Po_ = value;
                NotifyPropertyChangedNew("Po");
            }
        }

        Setting_Model GranSignPo_;
        public Setting_Model GranSignPo
        {
            get { return GranSignPo_; }
            set
            {
                GranSignPo_ = value;
                NotifyPropertyChangedNew("GranSignPo");
            }
        }

        double CurValueSign_;
        public double CurValueSign
        {
            get { return CurValueSign_; }
            set
            {
                CurValueSign_ = value;
                NotifyPropertyChangedNew("CurValueSign");
            }
        }

        bool IsVisible_ = true;
        public bool IsVisible
        {
            get { return IsVisible_; }
            set
            {
                IsVisible_ = value;
                NotifyPropertyChangedNew("IsVisible");
            }
        }

        bool IsVisibleCurValue_ = true;
        public bool IsVisibleCurValue
        {
            get { return IsVisibleCurValue_; }
            set
            {
                IsVisibleCurValue_ = value;
                NotifyPropertyChangedNew("IsVisibleCurValue");
            }
        }

        int NumSIgnForView_;
        public int NumSIgnForView
        {
            get { return NumSIgnForView_; }
            set
            {
                NumSIgnForView_ = value;
                NotifyPropertyChangedNew("NumSIgnForView");
            }
        }

        /// <summary>
        /// A plain auto-property with no change notification.
        /// </summary>
        public int NumDo{ get; set; }

        /// <summary>
        /// The bit position used by both IsEnabled and IsInverted; changing it raises neither of
        /// them. C# uses only the low five bits of an int shift count, so only 0 to 31 give
        /// distinct bits.
        /// </summary>
        int NumBitPo_;
        public int NumBitPo
        {
            get { return NumBitPo_; }
            set
            {
                NumBitPo_ = value;
                NotifyPropertyChangedNew("NumBitPo");
            }
        }

        string Name_;
        public string Name
        {
            get { return Name_; }
            set
            {
                Name_ = value;
                NotifyPropertyChangedNew("Name");
            }
        }

        string SignBigLittle_;
        public string SignBigLittle
        {
            get { return SignBigLittle_; }
            set
            {
                SignBigLittle_ = value;
                NotifyPropertyChangedNew("SignBigLittle");
            }
        }

        string Dimenshion_;
        public string Dimenshion
        {
            get { return Dimenshion_; }
            set
            {
                Dimenshion_ = value;
                NotifyPropertyChangedNew("Dimenshion");
            }
        }


        string Tip_;
        public string Tip
        {
            get { return Tip_; }
            set
            {
                Tip_ = value;
                NotifyPropertyChangedNew("Tip");
            }
        }

        /// <summary>
        /// Common rows show measure and state, Tele rows only the RS-485 part, and Di rows state
        /// and inversion.
        /// </summary>
        public bool IsShowMeasure { get { return (poType == NinjaPoType.Common); } }
        public bool IsShowState { get { return (poType != NinjaPoType.Tele); } }
        public bool IsInvertable { get { return (poType == NinjaPoType.Di); } }
        public bool IsRs485 { get { return (poType == NinjaPoType.Tele); } }
        /// <summary>
        /// Only Di rows read or write the inversion mask. For other kinds the getter returns false
        /// without touching DiInvertUst, and the setter does nothing. With NumBitPo 3 and mask 5,
        /// setting true stores 5 | 8 = 13, and setting false from 13 stores 13 &amp; ~8 = 5.
        /// </summary>
        public bool IsInverted
        {
            get
            {
                if (poType == NinjaPoType.Di && ((DiInvertUst.SimpleValue & (1 << NumBitPo)) != 0))
                {
                    return true;
                }
                return false;
            }
            set
            {
                if (poType == NinjaPoType.Di)
                {
                    int newVal = 0;
                    if (value == true)
                    {
                        newVal = DiInvertUst.SimpleValue | (1 << NumBitPo);
                    }
                    else
                    {
                        newVal = DiInvertUst.SimpleValue & ~(1 << NumBitPo);
                    }

                    // The mask is written only when the bit actually changes, yet IsInverted is
                    // announced either way.
                    if (newVal != DiInvertUst.SimpleValue)
                    {
                        DiInvertUst.SimpleValue = newVal;                        
                    }
                    NotifyPropertyChangedNew("IsInverted");
                }
            }
        }

        /// <summary>
        /// Same bit logic as IsInverted, but for every row kind, and pPoFlagsDo must be set. With
        /// NumBitPo 0 and mask 6 the getter returns false, and setting true stores 7.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                if ((pPoFlagsDo.SimpleValue & (1 << NumBitPo)) != 0)
                {
                    return true;
                }
                return false;
            }
            set
            {
                    int newVal = 0;
                    if (value == true)
                    {
                        newVal = pPoFlagsDo.SimpleValue | (1 << NumBitPo);
                    }
                    else
                    {
                        newVal = pPoFlagsDo.SimpleValue & ~(1 << NumBitPo);
                    }

                    // The mask is written only on a real change, and IsEnabled is announced
                    // regardless.
                    if (newVal != pPoFlagsDo.SimpleValue)
                    {
                        pPoFlagsDo.SimpleValue = newVal;

                    }
                    NotifyPropertyChangedNew("IsEnabled");
            }
        }




    }
}
