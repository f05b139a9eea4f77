/*
 * Builds the device information page. UpdateSettings reads the device's settings array, packs
 * selected entries into a ParamInfoNinja, and also loads the screen colour, production dates and
 * the firmware and BLE versions. From the stored ParamInfoNinja and the IsOffline flag, two
 * read-only texts are composed: an order code and a Russian description of the device.
 * SetInfoDevice replaces the info and the offline flag together and refreshes both texts.
 */
using IRIS.Model;
using Modbus.MemoryMap;
using Modbus.ModbusClientNS;
using System;
using System.Threading;

namespace IRIS.ModelView.IrisNinja
{
    /// <summary>
    /// Plain holder for the device options used by the order code and description; every field
    /// starts at zero or false.
    /// </summary>
    public class ParamInfoNinja
    {
		public int size = 0;
		public int U2nom = 0;
		public int I2nom = 0;
		public int power = 0;
		public bool isRs485 = false;
		public int dInCount = 0;
		public int dOutCount = 0;
		public bool isBargraph = false;
	}
    class NinjaInfo_ModelView : BaseModelView
    {
		/// <summary>
		/// Public field: changing it directly raises no notification, so the bound texts refresh
		/// only through SetInfoDevice.
		/// </summary>
		public bool IsOffline = false;

        private string vershionPo_ = "";
        private string vershionBle_ = "";
        /// <summary>
        /// A zero-tick DateTime marks an unknown date and is shown as an empty string.
        /// </summary>
        private DateTime dTProductionDevice_ = new DateTime(0);
        private DateTime dTProductionPO_ = new DateTime(0);
        private ParamInfoNinja maskInfo = new ParamInfoNinja();
        private int typeUstColor_ = 1;
		protected override bool UpdateSettings(CancellationToken cancellationToken)
		{
			int[] retObject = null;
			retObject = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetSettings();
			// A null read returns false and leaves every shown value as it was; a non-null array
			// must hold at least 44 entries, because index 43 is read.
			if (retObject == null)
				return false;

			// Indices 0 and 14 become flags when greater than zero; the other entries are copied
			// as numbers.
			var info = new ParamInfoNinja
			{
				dInCount = retObject[1],
				dOutCount = retObject[2],
				size = retObject[5],
				power = retObject[6],
				U2nom = retObject[28],
				I2nom = retObject[31],
				isRs485 = retObject[0] > 0,
                isBargraph = retObject[14] > 0,
            };
			// Slot 43 is the same screen-colour setting that the main Ninja page reads.
			TypeUstColor = retObject[43];
			// The online path always clears the offline flag.
			SetInfoDevice(info, false);
			SetDTProductionDevice(Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetDateTimeProductionDevice());
			SetDTProductionPO(Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetDateTimeProductionPO());
			VershionPo = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetVersionPO();
			VershionBle = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetVersionBLE();
			return true;
		}


		public string VershionPo
        {
            get { return vershionPo_;  }
            set { vershionPo_ = value;
                  NotifyPropertyChanged(nameof(VershionPo));
                }
        }

        public string VershionBle
        {
            get { return vershionBle_; }
            set { vershionBle_ = value;
                  NotifyPropertyChangedNew(nameof(VershionBle));
                }
        }

        public DateTime DTProductionDevice_DT
        {
            get { return  dTProductionDevice_;  }
            // Assignments are ignored; the value changes only through SetDTProductionDevice.
            set { }
        }

        public string DTProductionDevice
        {
            get
            {
                if (dTProductionDevice_.Ticks == 0)
                    return "";
                // The device date uses plain dots, while the software date below uses dots with
                // spaces around them.
                return dTProductionDevice_.ToString("dd.MM.yyyy");
            }
            set { }
        }

        public void SetDTProductionDevice(DateTime dt)
        {
            dTProductionDevice_ = dt;
            NotifyPropertyChanged(nameof(DTProductionDevice));
        }

        public string DTProductionPO
        {
            get
            {
                if (dTProductionPO_.Ticks == 0)
                    return "";
                return dTProductionPO_.ToString("dd . MM . yyyy");
            }
            set { }
        }

        public void SetDTProductionPO(DateTime dt)
        {
            dTProductionPO_ = dt;
            NotifyPropertyChanged(nameof(DTProductionPO));
        }

        public string OrderFormula
        {
            get
            {
                // With size 0, a bargraph, online, power 220 and RS485, the result is
                // ИРИС-О-115Б-V-A-220V-RS; offline, with size 0 and no bargraph, it is
                // ИРИС-О-115-X-X-X-X-X.
                var retStr = "ИРИС-О-";
                // A size of 0 falls back to 115, here and in InfoDevice.
                if(maskInfo.size != 0)
                {
                    retStr += maskInfo.size.ToString();
                }
                else
                {
                    retStr += "115";
                }
				if (maskInfo.isBargraph)
				{
					retStr += "Б";
				}


				// Offline, the size and bargraph parts are still shown, but every later part is
				// replaced by X placeholders.
				if (IsOffline)
				{
					retStr += "-X-X-X-X-X";
					return retStr;
				}

				retStr += "-V-";

				retStr += "A-";

				// Only exactly 220 gives 220V; every other power value, including 0, is written as
				// 24V.
				if (maskInfo.power == 220)
				{
					retStr += "220V";
				}
				else
				{
					retStr += "24V";
				}
				if(maskInfo.isRs485)
				{
					retStr += "-RS";
				}

				return retStr;
            }
            set { }
        }

        public string InfoDevice
        {
            get
            {
                // Offline there is no description at all, while OrderFormula still shows the size
                // and bargraph.
                if (IsOffline)
                    return "";
                var retStr = "Однофазный прибор для измерения постоянного или переменного тока и напряжения имеет ";
                if (maskInfo.size != 0)
                {
                    retStr += maskInfo.size.ToString();
                }
                else
                {
                    retStr += "115";
                }
                retStr += " габарит";
				if (maskInfo.isBargraph)
				{
					retStr += " с функцией барграфа";
				}
                retStr += ", ";
                retStr += "питается от сети ";

                // As in OrderFormula, any power other than 220 is described as 24 V.
                if (maskInfo.power == 220)
                {
                    retStr += "220 В";
                }
                else
                {
                    retStr += "24 В";
                }
                if (maskInfo.isRs485)
                {
                    retStr += ", имеет ";
                }
                else
                {
                    retStr += ", отсутствует ";
                }
                retStr += "RS485.";
                return retStr;
            }
            set { }
        }
        /// <summary>
        /// The info object is kept by reference; later changes to its fields reach the view only
        /// after another notification.
        /// </summary>
        public void SetInfoDevice(ParamInfoNinja mask, bool isOffline = false)
        {
			IsOffline = isOffline;
			maskInfo = mask;
            NotifyPropertyChanged(nameof(InfoDevice));
            NotifyPropertyChanged(nameof(OrderFormula));
        }
        public int TypeUstColor
        {
            get => typeUstColor_;
            set
            {
                typeUstColor_ = value;
                NotifyPropertyChangedNew(nameof(TypeUstColor));
                // The background image follows the colour, so its binding is refreshed together
                // with it.
                NotifyPropertyChanged(nameof(SostBackgrountImages));
            }
        }
        public string SostBackgrountImages
        {
            get
            {
                // Same mapping as on the main Ninja page: 0, 1 and 2 give I-1, I-3 and I-2, and
                // anything else gives the disconnected SVG.
                if (typeUstColor_ == 0)
                {
                    return @"/Resources/Images/I-1.png";
                }
                else if (typeUstColor_ == 1)
                {
                    return @"/Resources/Images/I-3.png";
                }
                else if (typeUstColor_ == 2)
                {
                    return @"/Resources/Images/I-2.png";
                }
                else
                {
                    return @"/Resources/Images/bg_lvDatchikDisconect.svg";
                }
            }
        }
    }
}
