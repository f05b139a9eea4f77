/*
 * Builds one editable Setting_Model per listed O2 setting id from the memory-map descriptors, and
 * loads their values from the device over Modbus. The constructor gives every setting the password
 * check and a callback that sets IsNeedApplySettings, then removes that callback again for the ids
 * in ListEnumSettingsWithOutApply. UpdateSettings clears the flag, reads four setting groups, and
 * copies each value into the matching dictionary entry. It then rebuilds the Bluetooth name from
 * three of those settings. ActionExit asks the user whether to apply changed settings, but only
 * while the flag is still set.
 */
using IRIS.Controls;
using IRIS.Model;
using Modbus;
using Modbus.MemoryMap;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;

namespace IRIS.ModelView.IrisO2
{
    public class O2Connect_ModelView : BaseModelView
    {
        /// <summary>
        /// Ids must be unique, because the constructor uses Dictionary.Add and a repeated id
        /// throws. The three BLENAME ids must also stay in this list, because UpdateSettings reads
        /// them by key and would otherwise throw KeyNotFoundException.
        /// </summary>
        public static MemoryMapDevice.IrisO2IdUst[] ListEnumSettings = new MemoryMapDevice.IrisO2IdUst[]{
            MemoryMapDevice.IrisO2IdUst.SET_SCHEM, //91
            MemoryMapDevice.IrisO2IdUst.ADR_MB, //92
            MemoryMapDevice.IrisO2IdUst.BAUD_MB, //93
            MemoryMapDevice.IrisO2IdUst.PARITY_MB, //94
            MemoryMapDevice.IrisO2IdUst.STOP_BIT_MB, //95
            MemoryMapDevice.IrisO2IdUst.PROT_MB, //96

            MemoryMapDevice.IrisO2IdUst.DValue, //97
            MemoryMapDevice.IrisO2IdUst.N2, //98

            MemoryMapDevice.IrisO2IdUst.ALR_L, //99

            MemoryMapDevice.IrisO2IdUst.KALR_L, //100
            MemoryMapDevice.IrisO2IdUst.TZAD_L, //101
            MemoryMapDevice.IrisO2IdUst.KOUT_L1, //102
            MemoryMapDevice.IrisO2IdUst.KOUT_L2, //103
            MemoryMapDevice.IrisO2IdUst.KIN_FA_R1, //104
            MemoryMapDevice.IrisO2IdUst.KIN_FA_R2, //105

            MemoryMapDevice.IrisO2IdUst.ALR_H, //106
            MemoryMapDevice.IrisO2IdUst.KALR_H, //107
            MemoryMapDevice.IrisO2IdUst.TZAD_H, //108
            MemoryMapDevice.IrisO2IdUst.KOUT_H1, //109
            (MemoryMapDevice.IrisO2IdUst)110,
            (MemoryMapDevice.IrisO2IdUst)111,
            MemoryMapDevice.IrisO2IdUst.KOUT_H2, //112
            MemoryMapDevice.IrisO2IdUst.KIN_FA_V1, //113
            MemoryMapDevice.IrisO2IdUst.KIN_FA_V2, //114

            MemoryMapDevice.IrisO2IdUst.Y1, //152
            MemoryMapDevice.IrisO2IdUst.X1, //153
            MemoryMapDevice.IrisO2IdUst.Y2, //154
            MemoryMapDevice.IrisO2IdUst.X2, //155
            MemoryMapDevice.IrisO2IdUst.Y3, //156
            MemoryMapDevice.IrisO2IdUst.X3, //157
            MemoryMapDevice.IrisO2IdUst.KTH, //158

            MemoryMapDevice.IrisO2IdUst.MODE_DINDOUT, //19

            MemoryMapDevice.IrisO2IdUst.FACTORYNAME_MODULE, //120

            MemoryMapDevice.IrisO2IdUst.BLENAME_7_4, //116
            MemoryMapDevice.IrisO2IdUst.BLENAME_3_0, //117
            MemoryMapDevice.IrisO2IdUst.BLENAME_11_8 //118

        };

        /// <summary>
        /// Each id here must also appear in ListEnumSettings, because the constructor looks these
        /// entries up with the indexer. Changing one of these settings does not raise
        /// IsNeedApplySettings.
        /// </summary>
        public static MemoryMapDevice.IrisO2IdUst[] ListEnumSettingsWithOutApply = new MemoryMapDevice.IrisO2IdUst[]{
            MemoryMapDevice.IrisO2IdUst.MODE_DINDOUT, //19
            MemoryMapDevice.IrisO2IdUst.FACTORYNAME_MODULE, //120

            MemoryMapDevice.IrisO2IdUst.BLENAME_7_4, //116
            MemoryMapDevice.IrisO2IdUst.BLENAME_3_0, //117
            MemoryMapDevice.IrisO2IdUst.BLENAME_11_8 //118
        };

        /// <summary>
        /// Assigning a new dictionary replaces every entry at once and notifies bindings under the
        /// name Settings.
        /// </summary>
        public Dictionary<MemoryMapDevice.IrisO2IdUst, Setting_Model> Settings
        {
            get { return Settings_; }
            set
            {
                Settings_ = value;
                NotifyPropertyChangedNew("Settings");
            }
        }
        private readonly object _collectionOfObjectsSync = new object();

        /// <summary>
        /// The dictionary is created inline so the constructor can Add to it before anything is
        /// assigned.
        /// </summary>
        public Dictionary<MemoryMapDevice.IrisO2IdUst, Setting_Model> Settings_
        {
            get;
            private set;
        } = new Dictionary<MemoryMapDevice.IrisO2IdUst, Setting_Model>();

        /// <summary>
        /// Writing this field directly skips the change notification that the IsNeedApplySettings
        /// property raises.
        /// </summary>
        public bool IsNeedApplySettings_;
        public O2Connect_ModelView()
        {
            for (int i = 0; i < ListEnumSettings.Length; i++)
            {
                var Ust_ = MemoryMapDevice.IrisO2Ust.GetSetting(ListEnumSettings[i]);
                // Each setting starts at value 0, with its name, divider, Modbus address,
                // dimension, type, min and max copied from the descriptor; the divider is cast to
                // int and the address to short.
                Settings.Add(ListEnumSettings[i], new Setting_Model((int)ListEnumSettings[i], 0, "1234", Ust_.LongName, 0, (int)Ust_.Divider, (short)Ust_.AddrMb, Ust_.Dimension, (Setting_Model.EnumUstType)Ust_.TypeUst, 0, null) { min_ = Ust_.Min, max_ = Ust_.Max });
                Settings[ListEnumSettings[i]].authorization = checkedPass;
                // In the code shown, SetIsNeedApply is the only path that sets IsNeedApplySettings
                // to true, so this callback is how an edited setting asks to be applied.
                Settings[ListEnumSettings[i]].updateOtherData = SetIsNeedApply;
            }

            // This loop must run after the first one, so that its null overwrites the callback
            // just assigned.
            for (int i = 0; i < ListEnumSettingsWithOutApply.Length; i++)
            {
                Settings[ListEnumSettingsWithOutApply[i]].updateOtherData = null;
            }
        }

        private void SetIsNeedApply()
        {
            // Goes through the property rather than the field so that bound controls are notified.
            IsNeedApplySettings = true;
        }

        public override void ActionExit()
        {
            if (IsNeedApplySettings)
            {
                // The dialog is shown on the dispatcher of userControl; if userControl is null
                // nothing is shown and the flag stays set.
                userControl?.Dispatcher.Invoke(new ThreadStart(() =>
                {
                    if (MessageWindow.ShowDialogMessageYesNo("Уставки были изменены и будут применены после перезагрузки устройства. Применить сейчас?",
                    "Предупреждение"))
                    {
                        // The flag is cleared only when ApplyUsts reports success, so a failed
                        // apply prompts again on the next exit.
                        if (Global.modbusClient.GetMemMap().ApplyUsts())
                            IsNeedApplySettings = false;
                    }
                }));
            }
        }

        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
            // The flag is cleared first because the values about to load come straight from the
            // device.
            IsNeedApplySettings = false;
            var ustData = MemoryMapDevice.IrisO2Ust.s_pSETTINGS_3_1;
            // ustsCons[i] is the value for ustData[i]. Ids in the group that have no entry in
            // Settings are skipped.
            var ustsCons = Global.modbusClient.GetMemMap().GetUstsCons(ustData);
            // A null read stops at once: groups copied earlier keep their new values, and the
            // Bluetooth name is left unchanged.
            if (ustsCons == null) return false;

            for (int i = 0; i < ustData.Length; i++)
            {
                if (Settings.ContainsKey(ustData[i]))
                {
                    Settings[ustData[i]].Value = ustsCons[i];
                }
            }


            ustData = MemoryMapDevice.IrisO2Ust.s_pSETTINGS_4;
            ustsCons = Global.modbusClient.GetMemMap().GetUstsCons(ustData);
            if (ustsCons == null) return false;

            for (int i = 0; i < ustData.Length; i++)
            {
                if (Settings.ContainsKey(ustData[i]))
                {
                    Settings[ustData[i]].Value = ustsCons[i];
                }
            }

            ustData = MemoryMapDevice.IrisO2Ust.s_pSETTINGS_6;
            ustsCons = Global.modbusClient.GetMemMap().GetUstsCons(ustData);
            if (ustsCons == null) return false;

            for (int i = 0; i < ustData.Length; i++)
            {
                if (Settings.ContainsKey(ustData[i]))
                {
                    Settings[ustData[i]].Value = ustsCons[i];
                }
            }

            ustData = MemoryMapDevice.IrisO2Ust.s_pSETTINGS_101addition;
            ustsCons = Global.modbusClient.GetMemMap().GetUstsCons(ustData);
            if (ustsCons == null) return false;

            for (int i = 0; i < ustData.Length; i++)
            {
                if (Settings.ContainsKey(ustData[i]))
                {
                    Settings[ustData[i]].Value = ustsCons[i];
                }
            }

            // The bytes are joined in the order 7_4, 3_0, 11_8, each in the machine's byte order.
            // If each Value is a 4-byte int, the buffer is 12 bytes long.
            byte[] bTemp1 = BitConverter.GetBytes(Settings[MemoryMapDevice.IrisO2IdUst.BLENAME_7_4].Value);
            byte[] bTemp2 = BitConverter.GetBytes(Settings[MemoryMapDevice.IrisO2IdUst.BLENAME_3_0].Value);
            byte[] bTemp3 = BitConverter.GetBytes(Settings[MemoryMapDevice.IrisO2IdUst.BLENAME_11_8].Value);
            byte[] bTemp = new byte[bTemp1.Length + bTemp2.Length + bTemp3.Length];

            System.Buffer.BlockCopy(bTemp1, 0, bTemp, 0, bTemp1.Length);
            System.Buffer.BlockCopy(bTemp2, 0, bTemp, bTemp1.Length, bTemp2.Length);
            System.Buffer.BlockCopy(bTemp3, 0, bTemp, bTemp1.Length + bTemp2.Length, bTemp3.Length);
            // Zero bytes are dropped before decoding with CP866, the code page SetBluetothName
            // writes, so padding is removed. A zero byte inside the name is removed as well.
            string s = Encoding.GetEncoding(866).GetString(bTemp.Where(x => x != 0).ToArray());
            // Uses SetBlName rather than the BlName setter, so a name read from the device is not
            // written back and needs no password.
            SetBlName(s);

            return true;
        }

        private string BlName_ = "";
        public string BlName
        {
            get { return BlName_; }
            set
            {

                // When the password check fails, the value is dropped, but the change is still
                // announced so a bound control shows the old name again.
                if (!checkedPass())
                {
                    NotifyPropertyChanged("BlName");
                    return;
                }
                BlName_ = value;
                Global.modbusClient.GetMemMap().SetBluetothName(BlName_); //записываем значение ModBus сразу, не дожидшись ответа от пользователя
                NotifyPropertyChanged("BlName");
            }
        }

        public bool IsNeedApplySettings
        {
            get { return IsNeedApplySettings_; }
            set
            {
                IsNeedApplySettings_ = value;
                NotifyPropertyChangedNew("IsNeedApplySettings");
            }
        }

        /// <summary>
        /// Updates the displayed name only; nothing is written to the device and no password is
        /// checked.
        /// </summary>
        public void SetBlName(string name)
        {
            BlName_ = name;
            NotifyPropertyChanged("BlName");
        }
    }
}
