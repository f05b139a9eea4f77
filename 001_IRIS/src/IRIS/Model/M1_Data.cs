/*
 * Keeps device identity data for display: firmware version strings, two production dates and a
 * ParamInfo mask. OrderFormula and InfoDevice build their text from that mask on every read, and
 * nothing is cached. The mask is replaced in one step through SetInfoDevice, which then raises
 * change notifications for both derived strings. The dates likewise change only through their Set
 * methods, because the bound property setters ignore what they are given.
 */
using Modbus.ModbusClientNS;
using System;

namespace IRIS.Model
{
    /// <summary>
    /// Plain field holder describing a device variant. OrderFormula reads deviceId, size, U2nom,
    /// I2nom, power, the port counts and the discrete I/O counts; InfoDevice also reads
    /// indicationType and devFuncType. Coded fields are compared against 0 and 1 (U2nom, I2nom) or
    /// 220 (power), and any other value falls to a default text.
    /// </summary>
    public class ParamInfo
    {
        public DeviceId deviceId;
        public int size;
        public int U2nom;
        public int I2nom;
        public int power;
        public int Rs485Count;
        public int EthCount;
        public int dInCount;
        public int dOutCount;
        public int indicationType;
        public int devFuncType;
    }

    public class M1_Data : Notifier
    {
        bool IsOffline;
        public string VershionPo
        {
            get { return vershionPo_; }
            set
            {
                vershionPo_ = value;
                NotifyPropertyChanged("VershionPo");
            }
        }
        public string VershionBle
        {
            get { return vershionBle_; }
            set
            {
                vershionBle_ = value;
                NotifyPropertyChangedNew("VershionBle");
            }
        }
        public string VershionEth
        {
            get { return vershionEth_; }
            set
            {
                vershionEth_ = value;
                NotifyPropertyChangedNew("VershionEth");
            }
        }

        private string vershionPo_ = "";
        private string vershionBle_ = "";
        private string vershionEth_ = "";
        /// <summary>
        /// A zero-tick DateTime marks "no date"; the string getters below return an empty string
        /// for it.
        /// </summary>
        private DateTime dTProductionDevice_ = new DateTime(0);
        private DateTime dTProductionPO_ = new DateTime(0);

        /// <summary>
        /// Exposes the raw production date; the empty setter lets a binding write without effect.
        /// </summary>
        public DateTime DTProductionDevice_DT
        {
            get { return dTProductionDevice_; }
            set { }
        }
        public string DTProductionDevice
        {
            get
            {
                // Zero ticks means never set, so the view shows a blank instead of a year-one
                // date.
                if (dTProductionDevice_.Ticks == 0)
                    return "";

                return dTProductionDevice_.ToString("dd.MM.yyyy");
            }
            set { }
        }
        /// <summary>
        /// The only way to change the device date; it notifies the string property, not
        /// DTProductionDevice_DT.
        /// </summary>
        public void SetDTProductionDevice(DateTime dt)
        {
            this.dTProductionDevice_ = dt;
            NotifyPropertyChanged("DTProductionDevice");
        }

        public string DTProductionPO
        {
            get
            {
                if (dTProductionPO_.Ticks == 0)
                    return "";

                // The separators carry spaces, so the text reads as day, month and year with " . "
                // between them.
                return dTProductionPO_.ToString("dd . MM . yyyy");
            }
            set { }
        }
        public void SetDTProductionPO(DateTime dt)
        {
            this.dTProductionPO_ = dt;
            NotifyPropertyChanged("DTProductionPO");
        }

        /// <summary>
        /// Starts as a fresh ParamInfo with zeroed fields, so before SetInfoDevice both strings are
        /// built from zeros.
        /// </summary>
        ParamInfo maskInfo = new ParamInfo();
        /// <summary>
        /// Built piece by piece from maskInfo. Example for a device that is neither irsopt, irdin
        /// nor ir120, with size 72, U2nom 0, I2nom 1, power 220, one RS-485 port, no Ethernet and a
        /// discrete input: prefix, then "72", "-100V-", "1A-", "220V", "-RS", "-11", giving prefix
        /// + "72-100V-1A-220V-RS-11". An irsopt device gets only its prefix and the supply voltage.
        /// </summary>
        public string OrderFormula
        {
            get
            {
                string res;
                if (maskInfo.deviceId == DeviceId.irsopt)
                    res = "ИРИС-СОПТ-";
                else if (maskInfo.deviceId == DeviceId.irdin)
                    res = "ИРИС-DIN-";
                else
                    res = "ИРИС-МИ-";

                if (maskInfo.deviceId != DeviceId.irsopt)
                {
                    // A zero size, and every irdin device, falls back to "96".
                    if (maskInfo.size != 0 && maskInfo.deviceId != DeviceId.irdin)
                        res += maskInfo.size.ToString();
                    else
                        res += "96";
                }

                if (maskInfo.deviceId != DeviceId.irsopt)
                {
                    // ir120 and irdin carry a generic "-V-A-" instead of coded nominal voltage and
                    // current; codes other than 0 or 1 give "X".
                    if (maskInfo.deviceId == DeviceId.ir120 || maskInfo.deviceId == DeviceId.irdin)
                          res += "-V-A-";
                    else
                    {
                        if (maskInfo.U2nom == 1)
                            res += "-400V-";
                        else if (maskInfo.U2nom == 0)
                            res += "-100V-";
                        else res += "-X-";

                        if (maskInfo.I2nom == 0)
                            res += "5A-";
                        else if (maskInfo.I2nom == 1)
                            res += "1A-";
                        else res += "X-";
                    }
                }

                // Any power value other than 220 is shown as 24V, including the zero default.
                if (maskInfo.power == 220)
                    res += "220V";
                else
                    res += "24V";

                if (maskInfo.deviceId != DeviceId.irsopt)
                {
                    // More than one port adds the "2" count prefix; exactly one adds the bare tag.
                    if (maskInfo.Rs485Count > 1)
                        res += "-2RS";
                    else if (maskInfo.Rs485Count > 0)
                        res += "-RS";

                    if (maskInfo.EthCount > 1)
                        res += "2TX";
                    else if (maskInfo.EthCount > 0)
                        res += "TX";

                    // Either kind of discrete I/O adds the same "-11" suffix.
                    if (maskInfo.dInCount != 0 || maskInfo.dOutCount != 0)
                        res += "-11";
                }

                return res;
            }
            set { }
        }

        /// <summary>
        /// Builds a Russian description sentence from maskInfo. devFuncType selects the opening
        /// phrase, and irsopt replaces the whole text with a fixed feature list. irdin appends a
        /// fixed DIN description, and other devices append size, measuring ranges, supply, RS-485
        /// presence and discrete I/O.
        /// </summary>
        public string InfoDevice
        {
            get
            {
                string res = "Многофункциональный измерительный прибор ";

                if(maskInfo.devFuncType != 0)
                {
                    res = "Прибор телемеханики многофункциональный цифровой ";
                }

                if (maskInfo.deviceId == DeviceId.irsopt)
                {
                    res = "Цифровой измерительный прибор ИРИС-СОПТ предназначен для измерения и отображения параметров систем оперативного постоянного тока и защиты аккумуляторных батарей от ненормальных режимов работы:\n\u2022 защита от максимального, минимального напряжения и глубокого разряда АБ\n\u2022 защита от повышенного уровня пульсаций напряжения АБ\n\u2022 контроль симметрии напряжения АБ\n\u2022 контроль перекоса полюсов АБ относительно земли";
                }
                else if (maskInfo.deviceId == DeviceId.irdin)
                {
                    res += "в исполнении DIN, измеряет 100/400 В и 1/5 А, питается от сети ";
                    if(maskInfo.power == 220)
                    {
                        res += "220\u00A0В";
                    }
                    else
                    {
                        res += "24\u00A0В";
                    }
                    // indicationType selects the Ethernet wording here: 0 gives one port, and any
                    // other value gives two.
                    if (maskInfo.indicationType == 0)
                    {
                        res += ", имеет два RS-485 и Ethernet.";
                    }
                    else
                    {
                        res += ", имеет два RS-485 и два порта Ethernet.";
                    }
                }
                else
                {
                    res += "имеет ";

                    // With size 0, no number is inserted before the size word.
                    if (maskInfo.size != 0)
                        res += maskInfo.size.ToString();

                    res += " габарит, ";

                    if (maskInfo.deviceId == DeviceId.ir120)
                        res += "измеряет 100/400 В и 1/5 А, ";
                    else
                    {
                        // Codes other than 0 or 1 append no measuring text.
                        if (maskInfo.U2nom == 1)
                            res += "измеряет 400 В ";
                        else if (maskInfo.U2nom == 0)
                            res += "измеряет 100 В ";

                        if (maskInfo.I2nom == 1)
                            res += "и 1 А, ";
                        else if (maskInfo.I2nom == 0)
                            res += "и 5 А, ";
                    }

                    res += "питается от сети ";
                    if (maskInfo.power == 220)
                        res += "220\u00A0В";
                    else
                        res += "24 В";

                    if (maskInfo.Rs485Count > 0)
                        res += ", имеет ";
                    else
                        res += ", отсутствует ";
                    res += "RS-485, ";

                    if (maskInfo.dInCount != 0 || maskInfo.dOutCount != 0)
                        res += "а так же в нем есть дискретный вход/выход";
                    else
                        res += "нет дискретного входа/выхода";
                }

                return res;
            }
            set { }
        }
        /// <summary>
        /// Stores the mask reference as given, not a copy, then notifies so bound views re-read
        /// both derived strings. Later edits to the same ParamInfo object are not announced until
        /// this is called again.
        /// </summary>
        public void SetInfoDevice(ParamInfo mask, bool isOffline = false)
        {
            this.IsOffline = isOffline;
            this.maskInfo = mask;
            NotifyPropertyChanged("InfoDevice");
            NotifyPropertyChanged("OrderFormula");
        }

        /// <summary>
        /// Returns the same object the derived strings read, so edits to it change them directly
        /// but raise no notification.
        /// </summary>
        public ParamInfo GetInfodeviceMask()
        {
            return maskInfo;
        }

    }
}
