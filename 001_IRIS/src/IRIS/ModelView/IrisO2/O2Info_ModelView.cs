/*
 * Shows the identity data of an O2 device: an order code, a description, production dates,
 * firmware versions and a status image. UpdateSettings reads a settings array through the memory
 * map and picks fixed indices into a ParamInfoO2. It then sets the color type and pulls dates and
 * versions through further memory-map calls. The display strings are computed on each read from
 * private state. Their setters do nothing, so only the Set methods and UpdateSettings change what
 * is shown, and those methods also raise the notifications.
 */
using Modbus;
using Modbus.MemoryMap;
using System;
using System.Threading;

namespace IRIS.ModelView.IrisO2
{
    /// <summary>
    /// A plain holder for the decoded values. Of its fields, only power and isRs485 are read by the
    /// text properties shown here.
    /// </summary>
    public class ParamInfoO2
    {
        public int size;
        public int U2nom;
        public int I2nom;
        public int power;
        public bool isRs485;
        public int dInCount;
        public int dOutCount;
        public bool isBargraph;
    }
    class O2Info_ModelView : BaseModelView
    {
        public bool IsOffline;
        private string vershionPo_ = "";
        public string VershionPo
        {
            get { return vershionPo_; }
            set
            {
                vershionPo_ = value;
                NotifyPropertyChanged("VershionPo");
            }
        }

        private String vershionBle_ = "";
        public String VershionBle
        {
            get { return vershionBle_; }
            set
            {
                vershionBle_ = value;
                NotifyPropertyChangedNew("VershionBle");
            }
        }

        private DateTime dTProductionDevice_ = new DateTime(0);
        /// <summary>
        /// The setter ignores its value, and SetDTProductionDevice does not raise a notification
        /// for this property's name.
        /// </summary>
        public DateTime DTProductionDevice_DT
        {
            get { return dTProductionDevice_; }
            set
            {
            }
        }
        public string DTProductionDevice
        {
            get
            {
                // Zero ticks is the initial value, which means no date has been set yet, so an
                // empty string is shown.
                if (dTProductionDevice_.Ticks == 0)
                {
                    return "";
                }
                return dTProductionDevice_.ToString("dd.MM.yyyy");
            }
            set
            {
            }
        }

        public void SetDTProductionDevice(DateTime dt)
        {
            dTProductionDevice_ = dt;
            NotifyPropertyChanged("DTProductionDevice");
        }

        private DateTime dTProductionPO_ = new DateTime(0);
        public string DTProductionPO
        {
            get
            {
                if (dTProductionPO_.Ticks == 0)
                {
                    return "";
                }
                // This date uses spaced separators, unlike the device production date.
                return dTProductionPO_.ToString("dd . MM . yyyy");
            }
            set
            {
            }
        }

        public void SetDTProductionPO(DateTime dt)
        {
            dTProductionPO_ = dt;
            NotifyPropertyChanged("DTProductionPO");
        }

        private ParamInfoO2 maskInfo = new ParamInfoO2();
        public string OrderFormula
        {
            // With power 220 and isRs485 true the result is "ИРИС-О-2-V-A-220V-RS". Any other
            // power, including 0 before the first read, yields 24V.
            get
            {
                string temp = "ИРИС-О-2-V-A-";
                if (maskInfo.power == 220)
                {
                    temp += "220V";
                }
                else
                {
                    temp += "24V";
                }
                if (maskInfo.isRs485)
                {
                    temp += "-RS";
                }
                return temp;
            }
            set
            {
            }
        }

        /// <summary>
        /// While offline the text is empty. The RS485 phrase is added only when isRs485 is set.
        /// </summary>
        public string InfoDevice
        {
            get
            {
                if (IsOffline)
                {
                    return "";
                }
                string s = "Он является однофазным прибором измерения постоянного или переменного тока и напряжения, имеет габарит 96x48, питается от сети ";
                if (maskInfo.power == 220)
                {
                    s += "220В";
                }
                else
                {
                    s += "24В";
                }

                s += maskInfo.isRs485 ? ", имеет RS485." : ".";
                return s;
            }
            set
            {
            }
        }

        /// <summary>
        /// Replaces the mask and announces both derived strings. Because isOffline defaults to
        /// false, a call from UpdateSettings brings the description back.
        /// </summary>
        public void SetInfoDevice(ParamInfoO2 mask, bool isOffline = false)
        {
            IsOffline = isOffline;
            maskInfo = mask;
            NotifyPropertyChanged("InfoDevice");
            NotifyPropertyChanged("OrderFormula");
        }

        /// <summary>
        /// Starts at 1, so the green image is shown before the first read.
        /// </summary>
        private int typeUstColor_ = 1;
        public int TypeUstColor
        {
            get { return typeUstColor_; }
            set
            {
                typeUstColor_ = value;
                NotifyPropertyChangedNew("TypeUstColor");
                // The image path is derived from this value, so its binding must be notified as
                // well.
                NotifyPropertyChanged("SostBackgrountImages");
            }
        }

        public string SostBackgrountImages
        {
            get
            {
                switch (typeUstColor_)
                {
                    case 0:
                        return "/Resources/Images/O2_Yellow.png";
                    case 1:
                        return "/Resources/Images/O2_Green.png";
                    case 2:
                        return "/Resources/Images/O2_Red.png";
                    // Any value outside 0 to 2 selects the disconnected image.
                    default:
                        return "/Resources/Images/bg_lvDatchikDisconect.svg";
                }
            }
        }

        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
            int[] res = null;
            res = Global.modbusClient.GetMemMap().GetSettings();
            // A failed read returns before any state changes.
            if (res == null)
            {
                return false;
            }

            ParamInfoO2 maskInfo_ = new ParamInfoO2();
            // The array must have at least 44 entries, because index 43 is read below. A flag
            // counts as set only when its value is positive, so 0 and negative values give false.
            maskInfo_.dInCount = res[1];
            maskInfo_.dOutCount = res[2];
            maskInfo_.size = res[5];
            maskInfo_.power = res[6];
            maskInfo_.U2nom = res[28];
            maskInfo_.I2nom = res[31];
            maskInfo_.isRs485 = res[0] > 0;
            maskInfo_.isBargraph = res[14] > 0;
            TypeUstColor = res[43];
            SetInfoDevice(maskInfo_);
            // The date and version calls are not checked for failure; their results are passed
            // straight to the setters.
            SetDTProductionDevice(Global.modbusClient.GetMemMap().GetDateTimeProductionDevice());
            SetDTProductionPO(Global.modbusClient.GetMemMap().GetDateTimeProductionPO());
            VershionPo = Global.modbusClient.GetMemMap().GetVersionPO();
            VershionBle = Global.modbusClient.GetMemMap().GetVersionBLE();
            return true;
        }
    }
}
