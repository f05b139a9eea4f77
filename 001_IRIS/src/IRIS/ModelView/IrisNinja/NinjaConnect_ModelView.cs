/*
 * Holds the editable device settings of the connection page as Setting_Model objects keyed by
 * setting id, along with Ethernet diagnostics and the Bluetooth name. The constructor builds one
 * model per id in ListEnumSettings and wires each one to the password check and to a callback that
 * marks settings as needing an apply. UpdateSettings later fills their values group by group from
 * the Modbus memory map and rebuilds the Bluetooth name from three message words. UpdateData polls
 * whether an Ethernet backpack is present and, if it is, reads its address, mask and gateway. On
 * exit, pending changes prompt the user to apply them on the device.
 */
using IRIS.Controls;
using IRIS.Model;
using Microsoft.Win32;
using NLog;
using Modbus.MemoryMap;
using Modbus.ModbusClientNS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace IRIS.ModelView.IrisNinja
{
    public class NinjaConnect_ModelView : BaseModelView
    {

        /// <summary>
        /// Backpack presence flag; GetEthBackpackAuto writes it by reference, and it is then
        /// re-assigned through HasEthBp so that bindings are notified.
        /// </summary>
        private bool hasEthBp;
        /// <summary>
        /// First entries of the Ethernet diagnostic address, mask and gateway arrays, refreshed by
        /// UpdateData while a backpack is present.
        /// </summary>
        private int DHCP_ip_;
        private int DHCP_mask_;
        private int DHCP_gw_;
        /// <summary>
        /// Bluetooth name as last read or edited; only the BlName setter also sends it to the
        /// device.
        /// </summary>
        private string BlName_;
        /// <summary>
        /// True while edited settings have not been applied on the device; code goes through
        /// IsNeedApplySettings so that each change is notified.
        /// </summary>
        public bool IsNeedApplySettings_;


        /// <summary>
        /// Every setting id that gets a Setting_Model in the constructor. An id missing here is
        /// skipped by UpdateSettings even when the device returns it, and a duplicate would make
        /// the constructor's Dictionary.Add throw.
        /// </summary>
        public static MemoryMapDevice.IrisNinjaIdUst[] ListEnumSettings = new MemoryMapDevice.IrisNinjaIdUst[]
        {
            MemoryMapDevice.IrisNinjaIdUst.Rated_Primary_Current_AC__0x1, //CT Rated Primary Current AC – Номинальный первичный ток 
            MemoryMapDevice.IrisNinjaIdUst.CT_Conversion_Ratio,           // CT Conversion Коэффициент трансформации ТТ
            MemoryMapDevice.IrisNinjaIdUst.Rated_Primary_Voltage_AC__0x5, // CT Rated Primary Voltage AC – Номинальное первичное напряжение 
            MemoryMapDevice.IrisNinjaIdUst.VT_Conversion_Ratio,           // VT Conversion Коэффициент трансформации ТН
            MemoryMapDevice.IrisNinjaIdUst.Rated_Primary_Voltage_DC_KV__0x6, // VT Rated Primary Voltage DC – Номинальное первичное напряжение постоянного тока;
            MemoryMapDevice.IrisNinjaIdUst.Rated_Secondary_Voltage_DC_V__0x7, // VT Rated Secondary Voltage DC – Вторичное номинальное напряжение постоянного тока;
            MemoryMapDevice.IrisNinjaIdUst.Overload_Threshold,            // Порог превышения тока
            MemoryMapDevice.IrisNinjaIdUst.Negative_Polarity_I,           // Включить/выключить отрицательную полярность тока
            MemoryMapDevice.IrisNinjaIdUst.Threshold_Negative_Polarity_I, // Значение отрицательного порога полярности 
            MemoryMapDevice.IrisNinjaIdUst.Positive_Polarity_I,           // Включить/выключить положительную полярность тока
            MemoryMapDevice.IrisNinjaIdUst.Threshold_Positive_Polarity_I, // Значение положительного порога полярности
            MemoryMapDevice.IrisNinjaIdUst.Negative_Polarity_U,           // Включить/выключить отрицательную полярность напряжения 
            MemoryMapDevice.IrisNinjaIdUst.Threshold_Negative_Polarity_U, // Значение отрицательного порога полярности напряжения
            MemoryMapDevice.IrisNinjaIdUst.Positive_Polarity_U,           // Включить/выключить положительную полярность напряжения 
            MemoryMapDevice.IrisNinjaIdUst.Threshold_Positive_Polarity_U, // Значение положительного порога полярности напряжения 
            MemoryMapDevice.IrisNinjaIdUst.Label_LVU_Threshold_mV,        // Метка "Порог чувствительности LVU" не вводится самим пользователем
            MemoryMapDevice.IrisNinjaIdUst.LVU_Threshold_mV,              // Порог чувствительности LVU
            MemoryMapDevice.IrisNinjaIdUst.Label_LVU_Thrh_0_01,           // Метка "Тест LVU" (0.01 В/дел) не вводится самим пользователем
            MemoryMapDevice.IrisNinjaIdUst.LVU_Thrh_0_01,                 // Тест LVU (0.01 В/дел)
            MemoryMapDevice.IrisNinjaIdUst.Label_LVU_Thrh_0_1_50Hz,       // Метка "Тест LVU (0.1 В/дел 50 Гц)" не вводится самим пользователем
            MemoryMapDevice.IrisNinjaIdUst.LVU_Thrh_0_1_50Hz,             // Тест LVU (0.1 В/дел 50 Гц)
            MemoryMapDevice.IrisNinjaIdUst.Label_LVU_Thrh_0_1_60Hz,       // Метка "Тест LVU (0.1 В/дел 60 Гц)" не вводится самим пользователем
            MemoryMapDevice.IrisNinjaIdUst.LVU_Thrh_0_1_60Hz,             // Тест LVU (0.1 В/дел 60 Гц)
            MemoryMapDevice.IrisNinjaIdUst.Threshold_50Hz,                // Indication of test signal for LVU 50Hz - Световая индикация выходного теста 0.1 V/Div 50 Гц
            MemoryMapDevice.IrisNinjaIdUst.Threshold_60Hz,                // Indication of test signal for LVU 60Hz - Световая индикация выходного теста 0.1 V/Div 60 Гц
            MemoryMapDevice.IrisNinjaIdUst.Threshold_LVU,                 // Индикация порога срабатывания LVU
            MemoryMapDevice.IrisNinjaIdUst.Threshold_V_Div,               // Индикация порога срабатывания LVU 0.01
            MemoryMapDevice.IrisNinjaIdUst.Test_LVU_Indication,           // Индикация теста LVU
            MemoryMapDevice.IrisNinjaIdUst.Threshold_Test_LVU,            // Индикация порога срабатывания теста LVU 0.01
            MemoryMapDevice.IrisNinjaIdUst.Calibration__0x83,             // Индикация состояния отладки
            MemoryMapDevice.IrisNinjaIdUst.Status_2_Word,

            MemoryMapDevice.IrisNinjaIdUst.Label_Bluetooth_Password,      // Не вводится самим пользователем
            MemoryMapDevice.IrisNinjaIdUst.Factory_Predefined_Password,   // Заводской пароль
            MemoryMapDevice.IrisNinjaIdUst.Blynk_IR_Message_1,
            MemoryMapDevice.IrisNinjaIdUst.Blynk_IR_Message_2,
            MemoryMapDevice.IrisNinjaIdUst.Blynk_IR_Message_3,

            MemoryMapDevice.IrisNinjaIdUst.DHCP_Mode,                     // DHCP Включить/выключить DHCP сервер в модуле Ethernet
            MemoryMapDevice.IrisNinjaIdUst.Blynk_Server_Address_3,        // Полная разрядность IP-адреса облака - I значимый
            MemoryMapDevice.IrisNinjaIdUst.Blynk_Server_Address_2,        // Полная разрядность IP-адреса облака - II значимый
            MemoryMapDevice.IrisNinjaIdUst.Blynk_Server_Address_1,        // Полная разрядность IP-адреса облака - III значимый

			MemoryMapDevice.IrisNinjaIdUst.ModbusTCP_Mode,      // Перевод модуля ETH из режима МЭК в режим Modbus-TCP;
			MemoryMapDevice.IrisNinjaIdUst.ETH_144,

			MemoryMapDevice.IrisNinjaIdUst.Factory_IP_Mod_Bus__0xA0, 
			MemoryMapDevice.IrisNinjaIdUst.Factory_IP_Mod_Bus__0xA1, 
			MemoryMapDevice.IrisNinjaIdUst.Factory_IP_Mod_Bus__0xA2,
			MemoryMapDevice.IrisNinjaIdUst.Factory_IP_Mod_Bus__0xA3,
			MemoryMapDevice.IrisNinjaIdUst.Factory_IP_Mod_Bus__0xA4,
			MemoryMapDevice.IrisNinjaIdUst.Factory_IP_Mod_Bus__0xA5,

            MemoryMapDevice.IrisNinjaIdUst.IP_Mask,         // IP-маска
            MemoryMapDevice.IrisNinjaIdUst.IP_Mask_1,       // IP-маска (старшее значение)
            MemoryMapDevice.IrisNinjaIdUst.IP_Address,      // IP-адрес сервера
            MemoryMapDevice.IrisNinjaIdUst.IP_Address_1,    // IP-адрес сервера (старшее значение)
            MemoryMapDevice.IrisNinjaIdUst.MAC_Address_0,   // MAC-адрес сервера
            MemoryMapDevice.IrisNinjaIdUst.MAC_Address_1,   // MAC-адрес сервера
            MemoryMapDevice.IrisNinjaIdUst.MAC_Address_2,   // MAC-адрес сервера
            MemoryMapDevice.IrisNinjaIdUst.eth0_ip_addr_static_uint32,  // the address, mask and gateway SaveIpParams writes
            MemoryMapDevice.IrisNinjaIdUst.eth0_ip_addr_mask_uint32,
            MemoryMapDevice.IrisNinjaIdUst.eth0_ip_addr_gateway_uint32,
            MemoryMapDevice.IrisNinjaIdUst.netd_ipset_flag_uint8,

            MemoryMapDevice.IrisNinjaIdUst.Analog_Output,   // Включить/выключить выходной аналоговый сигнал
            MemoryMapDevice.IrisNinjaIdUst.Low_Transmitted_Value,   // Минимальное передаваемое значение
            MemoryMapDevice.IrisNinjaIdUst.High_Transmitted_Value,  // Максимальное передаваемое значение
            MemoryMapDevice.IrisNinjaIdUst.DAC_OUT_4_MA,    // DAC OUT 4 mА
            MemoryMapDevice.IrisNinjaIdUst.DAC_OUT_20_MA,   // DAC OUT 20 mА
            MemoryMapDevice.IrisNinjaIdUst.Analog_Input,    // Включить/выключить входной аналоговый сигнал
            MemoryMapDevice.IrisNinjaIdUst.Min_Input_Param_Value,   // Минимальное входное значение
            MemoryMapDevice.IrisNinjaIdUst.Max_Input_Param_Value,   // Максимальное входное значение
            MemoryMapDevice.IrisNinjaIdUst.Min_Output_Param_Value,  // Минимальный токовый выход
            MemoryMapDevice.IrisNinjaIdUst.Max_Output_Param_Value,  // Максимальный токовый выход
            MemoryMapDevice.IrisNinjaIdUst.Min_Transmitted_Value,   // Метка “Min Трансмитт” не вводится самим пользователем
            MemoryMapDevice.IrisNinjaIdUst.Max_Transmitted_Value,   // Метка “Max Трансмитт” не вводится самим пользователем

            MemoryMapDevice.IrisNinjaIdUst.CT_DC_Real,
            MemoryMapDevice.IrisNinjaIdUst.VT_DC_Q_Real,
            MemoryMapDevice.IrisNinjaIdUst.CT_DC_Q_Real,
            MemoryMapDevice.IrisNinjaIdUst.Threshold_CT_DC_I,
            MemoryMapDevice.IrisNinjaIdUst.Threshold_NEG_CT_DC_I,
            MemoryMapDevice.IrisNinjaIdUst.Threshold_VT_DC_U,
            MemoryMapDevice.IrisNinjaIdUst.Threshold_NEG_VT_DC_U,
            MemoryMapDevice.IrisNinjaIdUst.Blynk_IR_Message_4,
            MemoryMapDevice.IrisNinjaIdUst.Blynk_IR_Message_5,
            MemoryMapDevice.IrisNinjaIdUst.Blynk_IR_Message_6,
            MemoryMapDevice.IrisNinjaIdUst.Blynk_IR_Message_7,
            MemoryMapDevice.IrisNinjaIdUst.Blynk_IR_Message_8,
            MemoryMapDevice.IrisNinjaIdUst.Blynk_IR_Message_9,
            MemoryMapDevice.IrisNinjaIdUst.Blynk_IR_Message_10,
            MemoryMapDevice.IrisNinjaIdUst.Blynk_IR_Message_11,
            MemoryMapDevice.IrisNinjaIdUst.Blynk_IR_Message_12,

            MemoryMapDevice.IrisNinjaIdUst.Value_DC_KV_Divider,
            MemoryMapDevice.IrisNinjaIdUst.Value_DC_V_Divider,
            MemoryMapDevice.IrisNinjaIdUst.Frequency_Hz_Divider
        };
        /// <summary>
        /// Subset of ListEnumSettings whose edits do not mark settings as needing an apply; each
        /// entry must also be in ListEnumSettings, or the constructor's indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public static MemoryMapDevice.IrisNinjaIdUst[] ListEnumSettingsWithOutApply = new MemoryMapDevice.IrisNinjaIdUst[]
        {
                MemoryMapDevice.IrisNinjaIdUst.Label_Bluetooth_Password,      // Не вводится самим пользователем
                MemoryMapDevice.IrisNinjaIdUst.Factory_Predefined_Password,   // Заводской пароль
                MemoryMapDevice.IrisNinjaIdUst.Blynk_IR_Message_1,
                MemoryMapDevice.IrisNinjaIdUst.Blynk_IR_Message_2,
                MemoryMapDevice.IrisNinjaIdUst.Blynk_IR_Message_3,
        };

        /// <summary>
        /// Assigning a new dictionary notifies bindings; edits to the models inside do not go
        /// through this setter.
        /// </summary>
        public Dictionary<MemoryMapDevice.IrisNinjaIdUst, Setting_Model> Settings
        {
            get => Settings_;
            set
            {
                Settings_ = value;
                NotifyPropertyChangedNew(nameof(Settings));
            }
        }
        private readonly object _collectionOfObjectsSync = new object();
        /// <summary>
        /// Backing dictionary; it starts empty and is filled by the constructor through Settings.
        /// </summary>
        public Dictionary<MemoryMapDevice.IrisNinjaIdUst, Setting_Model> Settings_ { get; private set; } = new Dictionary<MemoryMapDevice.IrisNinjaIdUst, Setting_Model>();


        public NinjaConnect_ModelView()
        {
            
            // Each model is built from the setting's static description (name, divider, Modbus
            // address, dimension, type and min/max limits) with an initial value of 0.
            for (int i = 0; i < ListEnumSettings.Length; i++)
            {
                var tmp = MemoryMapDevice.IrisNinjaUst.GetSetting(ListEnumSettings[i]);
                Settings.Add(ListEnumSettings[i], new Setting_Model((int)ListEnumSettings[i], 0, "1234", tmp.LongName, 0, (int)tmp.Divider, (short)tmp.AddrMb, tmp.Dimension, (Setting_Model.EnumUstType)tmp.TypeUst, 0, null) { min_ = tmp.Min, max_ = tmp.Max });
                // Edits are gated by the password check, and a successful edit calls
                // SetIsNeedApply to flag a pending apply.
                Settings[ListEnumSettings[i]].authorization = checkedPass;
                Settings[ListEnumSettings[i]].updateOtherData = SetIsNeedApply;
            }
            // Runs after the main loop so it can clear callbacks already set there; editing these
            // ids then leaves the pending-apply flag alone.
            for (int i = 0; i < ListEnumSettingsWithOutApply.Length; i++)
            {
                Settings[ListEnumSettingsWithOutApply[i]].updateOtherData = null;
            }
        }

        /// <summary>
        /// Callback given to each setting model; it only raises the flag, and the apply itself is
        /// offered in ActionExit.
        /// </summary>
        void SetIsNeedApply()
        {
            IsNeedApplySettings = true;
        }

        public override void ActionExit()
        {
            // Nothing is asked when no setting changed since the last read or successful apply.
            if (IsNeedApplySettings)
            {
                // The dialog runs on the view's dispatcher thread; with no attached control, the
                // prompt is skipped and the flag stays set.
                userControl?.Dispatcher.Invoke(() =>
                                    {
                                    if(MessageWindow.ShowDialogMessageYesNo("Уставки были изменены и будут применены после перезагрузки устройства. Применить сейчас?", "Предупреждение"))
                                    {
                                            // Only a "Yes" whose apply the device takes clears
                                            // the flag, so after "No" or a failed apply the
                                            // pending changes are still flagged.
                                            if (Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).ApplyUsts())
                                                IsNeedApplySettings = false;
                                    }
                                    });
            }
        }

        protected override bool UpdateSettings(System.Threading.CancellationToken cancellationToken)
        {
            // A read from the device replaces the local values, so the pending flag is cleared
            // before loading. It stays cleared even if a later group fails.
            IsNeedApplySettings = false;
            MemoryMapDevice.IrisNinjaIdUst[] SETTINGS_3_1 = MemoryMapDevice.IrisNinjaUst.s_pSETTINGS_3_1;
            // GetUstsCons returns values in the same order as the ids passed, so temp[i] belongs
            // to SETTINGS_3_1[i]; null means the read failed, and the method stops.
            int[] temp = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetUstsCons(SETTINGS_3_1);
            if (temp == null)
                return false;
            
           
            // Ids that the device group contains but this page does not model are skipped.
            for (int i = 0; i < SETTINGS_3_1.Length; i++)
            {
                if (Settings.ContainsKey(SETTINGS_3_1[i]))
                    Settings[SETTINGS_3_1[i]].Value = temp[i];
            }

            MemoryMapDevice.IrisNinjaIdUst[] SETTINGS_4 = MemoryMapDevice.IrisNinjaUst.s_pSETTINGS_4;
            temp = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetUstsCons(SETTINGS_4);
            // Failure of any group returns false at once; groups read before it keep their new
            // values.
            if (temp == null)
                return false;

            for (int i = 0; i < SETTINGS_4.Length; i++)
            {
                if (Settings.ContainsKey(SETTINGS_4[i]))
                    Settings[SETTINGS_4[i]].Value = temp[i];
            }

            MemoryMapDevice.IrisNinjaIdUst[] SETTINGS_6 = MemoryMapDevice.IrisNinjaUst.s_pSETTINGS_6;
            temp = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetUstsCons(SETTINGS_6);
            if (temp == null)
                return false;
            
            for (int i = 0; i < SETTINGS_6.Length; i++)
            {
                if (Settings.ContainsKey(SETTINGS_6[i]))
                    Settings[SETTINGS_6[i]].Value = temp[i];
            }
            MemoryMapDevice.IrisNinjaIdUst[] SETTINGS_101addition = MemoryMapDevice.IrisNinjaUst.s_pSETTINGS_101addition;
            temp = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetUstsCons(SETTINGS_101addition);
            if (temp == null)
                return false;

            for (int i = 0; i < SETTINGS_101addition.Length; i++)
            {
                if (Settings.ContainsKey(SETTINGS_101addition[i]))
                    Settings[SETTINGS_101addition[i]].Value = temp[i];
            }


            // The Bluetooth name is stored in the three message settings; their bytes are joined
            // in the order 1, 2, 3, each in the machine byte order that BitConverter uses.
            byte[] str1 = BitConverter.GetBytes(Settings[MemoryMapDevice.IrisNinjaIdUst.Blynk_IR_Message_1].Value);
            byte[] str2 = BitConverter.GetBytes(Settings[MemoryMapDevice.IrisNinjaIdUst.Blynk_IR_Message_2].Value);
            byte[] str3 = BitConverter.GetBytes(Settings[MemoryMapDevice.IrisNinjaIdUst.Blynk_IR_Message_3].Value);
            byte[] buf = new byte[str1.Length + str2.Length + str3.Length];
            Array.Copy(str1, 0, buf, 0, str1.Length);
            Array.Copy(str2, 0, buf, str1.Length, str2.Length);
            Array.Copy(str3, 0, buf, str1.Length + str2.Length, str3.Length);
            // Every zero byte is dropped, not just trailing ones, and the rest is decoded with
            // code page 866. For example, if message 1 yields bytes 41 42 00 00 and the others are
            // all zero, only those two bytes are decoded.
            var res2 = Encoding.GetEncoding(866).GetString(buf.Where(x => x != '\0').ToArray());
            // SetBlName only stores and shows the name; nothing is written back to the device
            // here.
            SetBlName(res2);



            MemoryMapDevice.IrisNinjaIdUst[] SETTINGS_ETH104 = MemoryMapDevice.IrisNinjaUst.s_pSETTINGS_ETH104;
            temp = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetUstsCons(SETTINGS_ETH104);
            if (temp == null)
                return false;

            for (int i = 0; i < SETTINGS_ETH104.Length; i++)
            {
                if (Settings.ContainsKey(SETTINGS_ETH104[i]))
                    Settings[SETTINGS_ETH104[i]].Value = temp[i];
            }
            // EthProtocol is derived from the ModbusTCP_Mode and ETH_144 values, so its binding is
            // refreshed once every group has loaded.
            NotifyPropertyChanged(nameof(EthProtocol));
			return true;
		}


        protected override bool UpdateData(System.Threading.CancellationToken cancellationToken)
        {
            // The backpack check is skipped when the base data update fails.
            if (!base.UpdateData(cancellationToken))
                return false;
            // HasEthBp is assigned only when detection succeeds, which raises its notification;
            // the check below uses the current HasEthBp value.
            if (Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetEthBackpackAuto(ref hasEthBp))
                HasEthBp = hasEthBp;
            if (HasEthBp)
            {
                // Only the first element of each diagnostic array is kept; a null result leaves
                // the previous address, mask and gateway shown.
                MMBaseDevice.EthBpInfo temp = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetEthDiag();
                if (temp != null)
                {
                    DHCP_ip = temp.ip[0];
                    DHCP_mask = temp.mask[0];
                    DHCP_gw = temp.gw[0];
                }
            }
            // Returns true even when the diagnostics could not be read.
            return true;
        }

       
        /// <summary>
        /// Эл. сеть/6
        /// </summary>
        public bool HasEthBp
        {
            get => hasEthBp;
            set
            {
                hasEthBp = value;
                NotifyPropertyChangedNew(nameof(HasEthBp));
            }
        }
        public int DHCP_ip
        {
            get => DHCP_ip_;
            set
            {
                DHCP_ip_ = value;
                NotifyPropertyChangedNew(nameof(DHCP_ip));
            }
        }
        public int DHCP_mask
        {
            get => DHCP_mask_;
            set
            {
                DHCP_mask_ = value;
                NotifyPropertyChangedNew(nameof(DHCP_mask));
            }
        }
        public int DHCP_gw
        {
            get => DHCP_gw_;
            set
            {
                DHCP_gw_ = value;
                NotifyPropertyChangedNew(nameof(DHCP_gw));
            }
        }

        public int EthProtocol 
        {
            get
            {
                // Both flags at 0 give mode 0, and ModbusTCP_Mode wins when both are set. So the
                // values (1, 1) give 1, while (0, 1) give 2.
                if (Settings[MemoryMapDevice.IrisNinjaIdUst.ModbusTCP_Mode].Value == 0 && Settings[MemoryMapDevice.IrisNinjaIdUst.ETH_144].Value == 0)
                {
                    return 0;
                }
                else if (Settings[MemoryMapDevice.IrisNinjaIdUst.ModbusTCP_Mode].Value != 0)
                {
                    return 1;
                }
                else if (Settings[MemoryMapDevice.IrisNinjaIdUst.ETH_144].Value != 0)
                {
                    return 2;
                }
                return 0;
            }
            set
			{
				// Values 1 and 2 each turn on exactly one flag; any other value, such as 0 or 5,
				// turns both off, which matches getter value 0.
				switch (value)
				{
					case 1:
                        Settings[MemoryMapDevice.IrisNinjaIdUst.ModbusTCP_Mode].ActualValue = true;
                        Settings[MemoryMapDevice.IrisNinjaIdUst.ETH_144].ActualValue = false;
						break;
					case 2:
						Settings[MemoryMapDevice.IrisNinjaIdUst.ModbusTCP_Mode].ActualValue = false;
						Settings[MemoryMapDevice.IrisNinjaIdUst.ETH_144].ActualValue = true;
						break;
					default:
                        Settings[MemoryMapDevice.IrisNinjaIdUst.ModbusTCP_Mode].ActualValue = false;
                        Settings[MemoryMapDevice.IrisNinjaIdUst.ETH_144].ActualValue = false;
						break;
				}
				NotifyPropertyChangedNew(nameof(EthProtocol));
			}
        }

        public string BlName 
        {
            get { return BlName_; }
            set
            {
                // Without a valid password, the name is not changed; the notification still fires
                // so the bound control shows the old name again.
                if (!checkedPass())
                {
                    NotifyPropertyChanged(nameof(BlName));
                    return;
                }
                BlName_ = value;
                // A permitted edit is written straight to the device through SetBluetothName.
                Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).SetBluetothName(BlName_);
                NotifyPropertyChanged(nameof(BlName));
            }
        }

        public bool IsNeedApplySettings
        {
            get => IsNeedApplySettings_;
            set
            {
                // Notifies on every assignment, even when the value is unchanged.
                IsNeedApplySettings_ = value;
                NotifyPropertyChangedNew(nameof(IsNeedApplySettings));
            }
             
        }

        /// <summary>
        /// Updates the shown name from device data with no password check and no write to the
        /// device.
        /// </summary>
        public void SetBlName(string name)
        {
            BlName_ = name;
            NotifyPropertyChanged(nameof(BlName));
        }
    }
}
