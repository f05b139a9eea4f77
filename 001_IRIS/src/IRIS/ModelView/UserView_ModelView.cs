/*
 * Builds the list of settings shown in the user view, one ModelSetting for each of the registers
 * 280 to 285. Each entry takes its minimum, maximum, step and divider from Iris120Ust.GetSetting
 * for that address, and passes the same constant values for the remaining arguments.
 */
using System.Collections.Generic;
using IRIS.Model;
namespace IRIS.ModelView
{
  public class UserView_ModelView
    {

        public List<ModelSetting> userViewUst; // набор для отображения в UserView

        public UserView_ModelView()
        {
            userViewUst = new List<ModelSetting>();
            // The six blocks repeat the same pattern, so the list order matches the ascending
            // address order.
            int adress = 280;
            Modbus.MemoryMap.MemoryMapDevice.SettingsNew CtUstOption = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(adress);
            // Only the limits come from the setting table; false, "" and 0 are identical for every
            // entry.
            userViewUst.Add(new ModelSetting(adress, CtUstOption.Min, CtUstOption.Max,
                CtUstOption.Step, CtUstOption.Divider, false, "", 0));          
            adress = 281;
            CtUstOption = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(adress);
            userViewUst.Add(new ModelSetting(adress, CtUstOption.Min, CtUstOption.Max,
                CtUstOption.Step, CtUstOption.Divider, false, "", 0));
            adress = 282;
            CtUstOption = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(adress);
            userViewUst.Add(new ModelSetting(adress, CtUstOption.Min, CtUstOption.Max,
                CtUstOption.Step, CtUstOption.Divider, false, "", 0));
            adress = 283;   
            CtUstOption = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(adress);
            userViewUst.Add(new ModelSetting(adress, CtUstOption.Min, CtUstOption.Max,
                CtUstOption.Step, CtUstOption.Divider, false, "", 0));
            adress = 284;
            CtUstOption = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(adress);
            userViewUst.Add(new ModelSetting(adress, CtUstOption.Min, CtUstOption.Max,
                CtUstOption.Step, CtUstOption.Divider, false, "", 0));
            adress = 285;
            CtUstOption = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(adress);
            userViewUst.Add(new ModelSetting(adress, CtUstOption.Min, CtUstOption.Max,
                CtUstOption.Step, CtUstOption.Divider, false, "", 0));
        }
    }
}
