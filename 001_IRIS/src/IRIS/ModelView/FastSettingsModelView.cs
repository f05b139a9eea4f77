/*
 * Backs a quick-settings view for several device types. The constructor picks a device-specific
 * settings table by devId and builds standalone ModelSetting entries, then fills Settings from the
 * shared FastSettings id list. Callers assign the authorization and preload delegates after
 * construction and then call UpdateFuncSettings, which copies them into every Setting_Model, wires
 * change callbacks and computes initial visibility. Visibility follows two driver settings: the
 * one with IdUst 21 chooses which NumGroup is shown, and the one with IdUst 24 toggles IdUst 30.
 * The BtName setter and both visibility updates end by resetting the serial transport.
 */
using System.Collections.Generic;
using System.Linq;
using Modbus.MemoryMap;
using System.Windows;
using IRIS.Model;
using IRIS.Helpers;
using static Modbus.MemoryMap.MemoryMapDevice;
using Modbus.ModbusClientNS;
namespace IRIS.ModelView
{
    public class FastSettingsModelView : BaseModelView
    {
        /// <summary>
        /// Both delegates are null until a caller assigns them, so the constructor copies nulls
        /// into each Setting_Model and UpdateFuncSettings must run after assignment to push the
        /// real delegates through.
        /// </summary>
        public Setting_Model.DelegateAuthorization authorization = null;
        public Setting_Model.DelegatePreload preload = null;
        protected ModelSetting Tn_;
        protected ModelSetting viewsEnabled_;
        /// <summary>
        /// Assigning this field directly skips character validation, the register write and
        /// notification; only the BtName setter updates the device.
        /// </summary>
        public string btName_;
        /// <summary>
        /// Device type code fixed at construction; the constructor's branch choice and every Is*
        /// property are derived from it.
        /// </summary>
        private uint devId_ = 0;
        public ModelSetting Tn
        {
            get => Tn_;
            set
            {
                Tn_ = value;
                NotifyPropertyChanged();
            }
        }

        public ModelSetting ViewsEnabled
        {
            get => viewsEnabled_;
            set
            {
                viewsEnabled_ = value;
                NotifyPropertyChanged();
            }
        }
        public string BtName
        {
            get => btName_;
            set
            {
                // Equal values skip validation and writing, but the serial reset at the end of the
                // setter still runs.
                if (btName_ != value)
                {
                    // Only characters from space (32) up to 127 pass; a single control or
                    // non-ASCII character such as 'é' cancels the write, while the notification
                    // below is still raised.
                    bool charsOk = true;
                    foreach (char c in value)
                    {
                        if (c < ' ' || c > 127)
                        {
                            charsOk = false;
                            break;
                        }
                    }
                    if (charsOk)
                    {
                        // The name is encoded with the CP866 code page and cut or zero-padded to
                        // exactly six registers; for example, if conversion yields two words, the
                        // last four registers are written as 0, and any word past the sixth is
                        // dropped.
                        ushort[] values = IrisConverter.StrToUShortArr(value, "CP866");
                        ushort[] ust_to_write =
                        {
                            (values.Length>0)?values[0]:(ushort)0,
                            (values.Length>1)?values[1]:(ushort)0,
                            (values.Length>2)?values[2]:(ushort)0,
                            (values.Length>3)?values[3]:(ushort)0,
                            (values.Length>4)?values[4]:(ushort)0,
                            (values.Length>5)?values[5]:(ushort)0
                        };
                        // The register write at 976 and the local update happen only when an
                        // authorization delegate is set and returns true; otherwise btName_ keeps
                        // its old value.
                        if (authorization != null && authorization() == true)
                        {
                            Global.modbusClient.GetMemMap((DeviceId.UNKNOWN)).WriteRegisters(976, ust_to_write);
                            btName_ = value;
                        }
                    }
                    NotifyPropertyChangedNew();
                }
                // Runs on every assignment, whether the value changed or not, and after any write.
                Global.modbusClient.GetMemMap((DeviceId.UNKNOWN)).modbusTransport.ResetSerial();
            }
        }
        /// <summary>
        /// Filled once in the constructor in FastSettings order; the Ninja_ lookups and visibility
        /// updates search it by IdUst.
        /// </summary>
        public List<Model.Setting_Model> Settings { get; private set; } = new List<Model.Setting_Model>();
        /// <summary>
        /// Static and shared by all instances; ids of 225 and above are skipped when Settings is
        /// built.
        /// </summary>
        public static IrisNinjaIdUst[] ListEnumSettings = IrisNinjaUst.FastSettings;
        /// <summary>
        /// Each branch reads Min, Max, Step and Divider from a device table by fixed setting id.
        /// Fields a branch does not set stay null: with devId 35 only ModeView120 and ViewsEnabled
        /// are created, and with devId 33 ModeView, ModeView120 and ViewsEnabled stay null.
        /// </summary>
        public FastSettingsModelView(uint devId)
        {
            devId_ = devId;
            // IsIris120 reads devId_, so the assignment above must stay before this test.
            if (IsIris120)
            {
                const int ustId = 16;
                var st = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(ustId);
                U1n_ = new ModelSetting(ustId, st.Min, st.Max, st.Step, st.Divider);
                const int ustId2 = 17;
                var st2 = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(ustId2);
                U2n_ = new ModelSetting(ustId2, st2.Min, st2.Max, st2.Step, st2.Divider);
                const int ustId3 = 19;
                var st3 = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(ustId3);
                I1n_ = new ModelSetting(ustId3, st3.Min, st3.Max, st3.Step, st3.Divider);
                const int ustId4 = 20;
                var st4 = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(ustId4);
                I2n_ = new ModelSetting(ustId4, st4.Min, st4.Max, st4.Step, st4.Divider);
                const int ustId5 = 22;
                var st5 = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(ustId5);
                Modeview120_ = new ModelSetting(ustId5, st5.Min, st5.Max, st5.Step, st5.Divider);
                const int ustId6 = 279;
                var st6 = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(ustId6);
                viewsEnabled_ = new ModelSetting(ustId6, st6.Min, st6.Max, st6.Step, st6.Divider);
                const int ustId7 = 13;
                var st7 = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(ustId7);
                Tn_ = new ModelSetting(ustId7, st7.Min, st7.Max, st7.Step, st7.Divider);
            }
            else if (devId == 33)
            {
                const int ustId = 10;
                var st = Modbus.MemoryMap.MemoryMapDevice.IrisDinUst.GetSetting(ustId);
                U1n_ = new ModelSetting(ustId, st.Min, st.Max, st.Step, st.Divider);
                const int ustId2 = 11;
                var st2 = Modbus.MemoryMap.MemoryMapDevice.IrisDinUst.GetSetting(ustId2);
                U2n_ = new ModelSetting(ustId2, st2.Min, st2.Max, st2.Step, st2.Divider);
                const int ustId3 = 13;
                var st3 = Modbus.MemoryMap.MemoryMapDevice.IrisDinUst.GetSetting(ustId3);
                I1n_ = new ModelSetting(ustId3, st3.Min, st3.Max, st3.Step, st3.Divider);
                const int ustId4 = 14;
                var st4 = Modbus.MemoryMap.MemoryMapDevice.IrisDinUst.GetSetting(ustId4);
                I2n_ = new ModelSetting(ustId4, st4.Min, st4.Max, st4.Step, st4.Divider);
                const int ustId7 = 7;
                var st7 = Modbus.MemoryMap.MemoryMapDevice.IrisDinUst.GetSetting(ustId7);
                Tn_ = new ModelSetting(ustId7, st7.Min, st7.Max, st7.Step, st7.Divider);
            }
            else if (devId == 35)
            {
                const int ustId = 16;
                var st = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(ustId);
                Modeview120_ = new ModelSetting(ustId, st.Min, st.Max, st.Step, st.Divider);

                const int ustId2 = 17;
                var st2 = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(ustId2);
                viewsEnabled_ = new ModelSetting(ustId2, st2.Min, st2.Max, st2.Step, st2.Divider);
            }
            else
            {
                const int ustId = 16;
                var st = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(ustId);
                U1n_ = new ModelSetting(ustId, st.Min, st.Max, st.Step, st.Divider);
                const int ustId2 = 17;
                var st2 = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(ustId2);
                U2n_ = new ModelSetting(ustId2, st2.Min, st2.Max, st2.Step, st2.Divider);
                const int ustId3 = 19;
                var st3 = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(ustId3);
                I1n_ = new ModelSetting(ustId3, st3.Min, st3.Max, st3.Step, st3.Divider);
                const int ustId4 = 20;
                var st4 = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(ustId4);
                I2n_ = new ModelSetting(ustId4, st4.Min, st4.Max, st4.Step, st4.Divider);
                const int ustId5 = 22;
                var st5 = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(ustId5);
                Modeview_ = new ModelSetting(ustId5, st5.Min, st5.Max, st5.Step, st5.Divider);
            }
            // Each entry takes its names, group, Modbus address, type, range and extra text from
            // the IrisNinjaUst table.
            for (int i = 0; i < ListEnumSettings.Length; i++)
            {
                if ((int)ListEnumSettings[i] < 225)
                {
                    var setting = Modbus.MemoryMap.MemoryMapDevice.IrisNinjaUst.GetSetting(ListEnumSettings[i]);
                    Settings.Add(new Model.Setting_Model((int)ListEnumSettings[i], setting.groupID, setting.ShortName, setting.LongName, 0,
                     (int)setting.Divider, (short)setting.AddrMb, setting.Dimension,
                     (Setting_Model.EnumUstType)setting.TypeUst, 0, setting.ParamForCB)
                    { 
                        min_ = setting.Min, 
                        max_ = setting.Max,
                        DopTexBefore = setting.DopTexBefore
                    });
                    // Still null at this point in normal use; UpdateFuncSettings copies the
                    // delegates again later.
                    Settings[i].authorization = authorization;
                    Settings[i].preload = preload;
                }
            }
        }
        /// <summary>
        /// Must be called after authorization and preload are assigned. Every setting gets a
        /// callback that recomputes group visibility when its data changes, and the IdUst 24 entry
        /// gets the narrower I1n check instead. The final call sets the initial visibility.
        /// </summary>
        public void UpdateFuncSettings()
        {
            for (int i = 0; i < Settings.Count; i++)
            {
                Settings[i].authorization = authorization;
                Settings[i].preload = preload;
                Settings[i].updateOtherData = () =>
                {
                    UpdateVisibleUstAndDisconnect();
                };
                // Replaces the generic callback assigned just above, so the order of these two
                // assignments matters.
                if (Settings[i].IdUst == 24)
                {
                    Settings[i].updateOtherData = () =>
                    {
                        UpdateVisibleUstByI1nAndDisconnect();
                    };
                }
            }
            UpdateVisibleUstAndDisconnect();
        }
        /// <summary>
        /// Reads the IdUst 21 value as the selector (0 when absent; if it appears more than once,
        /// the last match wins) and applies it to every setting whose NumGroup is not -1.
        /// </summary>
        private void UpdateVisibleUstAndDisconnect()
        {
            int typeNetValue = 0;
            for (int i = 0; i < Settings.Count; i++)
            {
                if (Settings[i].IdUst == 21)
                    typeNetValue = Settings[i].Value;
            }
            foreach (var setting in Settings)
            {
                if (setting.NumGroup != -1)
                {
                    // A selector of 4 or higher shows groups 1 and 3 together; for example,
                    // selector 5 shows NumGroup 1 and 3 and hides NumGroup 2.
                    if (typeNetValue >= 4)
                        setting.IsVisible = setting.NumGroup == 1 || setting.NumGroup == 3;
                    else
                    {
                        // Below 4 only the matching group shows, so selector 2 shows only NumGroup
                        // 2; when the IdUst 24 entry is in that shown group, the IdUst 30 rule is
                        // applied again as well.
                        if (setting.IdUst == 24 && setting.NumGroup == typeNetValue)
                            UpdateVisibleUstByI1nAndDisconnect();
                        setting.IsVisible = (setting.NumGroup == typeNetValue);
                    }
                }
            }
            // Null-conditional access skips the reset when no memory map or transport is
            // available.
            Global.modbusClient.GetMemMap((DeviceId.UNKNOWN))?.modbusTransport?.ResetSerial();
        }
        /// <summary>
        /// Shows IdUst 30 only while the IdUst 24 value is below RANGE_I_NN_L, and sets no other
        /// visibility.
        /// </summary>
        private void UpdateVisibleUstByI1nAndDisconnect()
        {
            int i1n = 0;
            for (int i = 0; i < Settings.Count; i++)
            {
                if (Settings[i].IdUst == 24)
                    i1n = Settings[i].Value;
            }
            for (int i = 0; i < Settings.Count; i++)
            {
                if (Settings[i].IdUst == 30)
                    Settings[i].IsVisible = i1n < (int)(S_015M.RangeI.RANGE_I_NN_L);
            }
            Global.modbusClient.GetMemMap((DeviceId.UNKNOWN))?.modbusTransport?.ResetSerial();
        }
        /// <summary>
        /// The Is* setters ignore the assigned value; the getter always derives the result from
        /// devId_, and a set only raises a change notification so bindings read it again.
        /// </summary>
        public bool IsIris120
        {
            get => devId_ == 29;
            set
            {
                NotifyPropertyChanged();
            }
        }
        public bool IsIrisDin
        {
            get => devId_ == 33;
            set
            {
                NotifyPropertyChanged();
            }
        }
        public bool IsSopt
        {
            get => devId_ == 35;
            set
            {
                NotifyPropertyChangedNew();
            }
        }
        public bool IsIrisClassic
        {
            get
            {
                if (devId_ == 26 || devId_ == 33 || devId_ == 29 || devId_ == 31)
                    return true;
                return false;
            }
            set
            {
                NotifyPropertyChangedNew();
            }
        }
        /// <summary>
        /// Covers the same codes as IsIrisClassic except 26.
        /// </summary>
        public bool IsEditableU2nI2n
        {
            get
            {
                if (devId_ == 33 || devId_ == 29 || devId_ == 31)
                    return true;
                return false;
            }
            set
            {
                NotifyPropertyChangedNew();
            }
        }
        private ModelSetting U1n_;
        public ModelSetting U1n
        {
            get => U1n_;
            set
            {
                U1n_ = value;
                NotifyPropertyChanged();
            }
        }
        private ModelSetting I1n_;
        public ModelSetting I1n
        {
            get => I1n_;
            set
            {
                I1n_ = value;
                NotifyPropertyChanged();
            }
        }

        private ModelSetting Modeview_;
        public ModelSetting ModeView
        {
            get => Modeview_;
            set
            {
                Modeview_ = value;
                NotifyPropertyChanged();
            }
        }
        private ModelSetting Modeview120_;
        public ModelSetting ModeView120
        {
            get => Modeview120_;
            set
            {
                Modeview120_ = value;
                NotifyPropertyChangedNew();
            }
        }
        private ModelSetting I2n_;
        public ModelSetting I2n
        {
            get => I2n_;
            set
            {
                I2n_ = value;
                NotifyPropertyChanged();
            }
        }
        private ModelSetting U2n_;
        public ModelSetting U2n
        {
            get => U2n_;
            set
            {
                U2n_ = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// Each Ninja_ property scans Settings for one IdUst and returns the first match, or null
        /// when that id was never built, for instance when it is missing from FastSettings or is
        /// 225 or more.
        /// </summary>
        public Setting_Model Ninja_In
        {
            get
            {
                foreach (var setting in Settings)
                {
                    if (setting.IdUst == 21)
                        return setting;
                }
                return null;
            }
        }
        public Setting_Model Ninja_U1n
        {
            get
            {
                foreach (var setting in Settings)
                {
                    if (setting.IdUst == 27)
                        return setting;
                }
                return null;
            }
        }
        public Setting_Model Ninja_DISP_P_1U
        {
            get
            {
                foreach (var setting in Settings)
                {
                    if (setting.IdUst == 59)
                        return setting;
                }
                return null;
            }
        }
        public Setting_Model Ninja_u1_nom
        {
            get
            {
                foreach (var setting in Settings)
                {
                    if (setting.IdUst == 22)
                        return setting;
                }
                return null;
            }
        }
        public Setting_Model Ninja_U2n
        {
            get
            {
                foreach (var setting in Settings)
                {
                    if (setting.IdUst == 28)
                        return setting;
                }
                return null;
            }
        }
        public Setting_Model Ninja_u2_nom
        {
            get
            {
                foreach (var setting in Settings)
                {
                    if (setting.IdUst == 23)
                        return setting;
                }
                return null;
            }
        }
        public Setting_Model Ninja_I1n_low
        {
            get
            {
                foreach (var setting in Settings)
                {
                    if (setting.IdUst == 30)
                        return setting;
                }
                return null;
            }
        }
        public Setting_Model Ninja_I1n
        {
            get
            {
                foreach (var setting in Settings)
                {
                    if (setting.IdUst == 29)
                        return setting;
                }
                return null;
            }
        }
        public Setting_Model Ninja_DISP_P_1I
        {
            get
            {
                foreach (var setting in Settings)
                {
                    if (setting.IdUst == 60)
                        return setting;
                }
                return null;
            }
        }
        public Setting_Model Ninja_i1_nom
        {
            get
            {
                foreach (var setting in Settings)
                {
                    if (setting.IdUst == 24)
                        return setting;
                }
                return null;
            }
        }
        public Setting_Model Ninja_I2n
        {
            get
            {
                foreach (var setting in Settings)
                {
                    if (setting.IdUst == 31)
                        return setting;
                }
                return null;
            }
        }
        public Setting_Model Ninja_i2_nom
        {
            get
            {
                foreach (var setting in Settings)
                {
                    if (setting.IdUst == 25)
                        return setting;
                }
                return null;
            }
        }
    }
}
