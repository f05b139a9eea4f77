/*
 * Builds the list of setting models shown in the user view. For setting indices 18 to 23, it reads
 * each setting's minimum, maximum, step and divider from the IrisSoptUst map and wraps them in a
 * ModelSetting, passing false, an empty string and 0 as the remaining arguments. The list is
 * filled once in the constructor and exposed through the public field userViewUst.
 */
using System.Collections.Generic;

namespace IRIS.ModelView
{
    public class UserView_ModelViewSopt
    {
        public List<IRIS.Model.ModelSetting> userViewUst;

        public UserView_ModelViewSopt()
        {
            userViewUst = new List<IRIS.Model.ModelSetting>();

            // Each block reuses _idxSet and set, and the order of the blocks is the list order;
            // adding a setting means repeating the three lines with a new index.
            int _idxSet = 18;
            var set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(_idxSet);
            userViewUst.Add(new IRIS.Model.ModelSetting(_idxSet, set.Min, set.Max, set.Step, set.Divider, false, "", 0));

            _idxSet = 19;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(_idxSet);
            userViewUst.Add(new IRIS.Model.ModelSetting(_idxSet, set.Min, set.Max, set.Step, set.Divider, false, "", 0));

            _idxSet = 20;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(_idxSet);
            userViewUst.Add(new IRIS.Model.ModelSetting(_idxSet, set.Min, set.Max, set.Step, set.Divider, false, "", 0));

            _idxSet = 21;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(_idxSet);
            userViewUst.Add(new IRIS.Model.ModelSetting(_idxSet, set.Min, set.Max, set.Step, set.Divider, false, "", 0));

            _idxSet = 22;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(_idxSet);
            userViewUst.Add(new IRIS.Model.ModelSetting(_idxSet, set.Min, set.Max, set.Step, set.Divider, false, "", 0));

            _idxSet = 23;
            set = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(_idxSet);
            userViewUst.Add(new IRIS.Model.ModelSetting(_idxSet, set.Min, set.Max, set.Step, set.Divider, false, "", 0));
        }
    }
}
