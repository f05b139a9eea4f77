/*
 * Builds the settings view model for one device page by turning register descriptors into
 * ModelSetting objects. The constructor looks up the limit descriptor (Min, Max, Step, Divider) of
 * each numbered setting in MemoryMapDevice.IvaUst and wraps it in a ModelSetting. InitGrans then
 * copies the limits of the six Gran settings into separate M3_SettingsSecToPrimaryVal objects.
 * Only some settings are linked back to this view through SetMv(this); the rest are built without
 * that link. NotifierRes is the refresh hook: it runs UpdateSettingsGran and then raises change
 * notifications for the derived Res properties.
 */
using IRIS.Model;
using System;
using System.Net.NetworkInformation;
using System.Linq;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Threading;
using Modbus.ModbusClientNS;
using Modbus.MemoryMap;
using IRIS.Utilites;

namespace IRIS.ModelView
{
    /// <summary>
    /// The setting fields it assigns are not declared in this class, so they come from
    /// Base_M3_SettingsModelView; this class only fills them and overrides NotifierRes.
    /// </summary>
    public class M3_SettingsModelView : Base_M3_SettingsModelView
    {
        /// <summary>
        /// The single id variable is reused for every setting, so each GetSetting call must come
        /// after its own id assignment or it would read the previous register's descriptor.
        /// </summary>
        public M3_SettingsModelView()
            : base()
        {
            UInt16 id = 16;
            var settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            // The last three constructor arguments are the same false, "" and 0 for every setting
            // built here; only the descriptor-derived limits and the id differ from one setting to
            // the next.
            U1n_ = new ModelSetting(
              id
              , settings.Min
              , settings.Max
              , settings.Step
              , settings.Divider
              , false
              , ""
              , 0);
            // SetMv hands this view model to the setting. U1n_, U2n_, I1n_, I2n_, Modeview_, the
            // six Gran settings, FreqSetting_, Tn_, Tt_, MaskIInv_ and Time2_ receive it, and the
            // other settings in this constructor do not.
            U1n_.SetMv(this);
            id = 17;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            U2n_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);
            U2n_.SetMv(this);
            id = 18;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            U2nDop_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);

            id = 19;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            I1n_ = new ModelSetting(
              id
              , settings.Min
              , settings.Max
              , settings.Step
              , settings.Divider
              , false
              , ""
              , 0);
            I1n_.SetMv(this);
            id = 20;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            I2n_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);
            I2n_.SetMv(this);
            id = 22;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            Modeview_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);
            Modeview_.SetMv(this);
            id = 44;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            Fix_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);

            id = 45;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            ColorDiods_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);

            //set_global

            id = 38;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            Dsp_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);

            id = 43;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            PeriodAver_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);

            id = 27;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            AvtoDel_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);

            id = 25;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            MulM_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);

            id = 26;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            MulK_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);

            id = 23;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            PosSep_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);

            id = 42;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            Bright_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);

            id = 40;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            PerUpdate_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);

            id = 41;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            Hyst_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);

            id = 39;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            ZeroZone_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);

            id = 44;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            ColorMode_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);

            id = 46;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            ColorI1_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);

            id = 47;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            ColorI2_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);

            id = 48;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            ColorI3_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);

            id = 49;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            ColorU1_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);

            id = 50;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            ColorU2_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);

            id = 51;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            ColorU3_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);

            id = 52;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            ColorU4_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);

            id = 53;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            ColorU5_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);

            //graf
            id = 54;
            // The six Gran settings built from here on are the sources InitGrans copies its limits
            // from, so they must stay ahead of the InitGrans call at the end.
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            GranI1_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);
            GranI1_.SetMv(this);

            id = 55;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            GranI2_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);
            GranI2_.SetMv(this);

            id = 56;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            GranU1_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);
            GranU1_.SetMv(this);

            id = 57;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            GranU2_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);
            GranU2_.SetMv(this);

            id = 58;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            GranU3_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);
            GranU3_.SetMv(this);

            id = 59;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            GranU4_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);
            GranU4_.SetMv(this);

            id = 24;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            FreqSetting_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);
            FreqSetting_.SetMv(this);

            id = 13;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            Tn_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);
            Tn_.SetMv(this);

            id = 14;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            Tt_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);
            Tt_.SetMv(this);

            id = 126;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            MaskIInv_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);
            MaskIInv_.SetMv(this);

            id = 4;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            Time2_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "", 0);
            Time2_.SetMv(this);

            // InitGrans reads GranI1_ through GranU4_, so it must run after they are assigned
            // here; calling it earlier would read those fields before this constructor has set
            // them.
            InitGrans();
        }

        /// <summary>
        /// Creates one M3_SettingsSecToPrimaryVal per Gran setting and gives it the Max, Min and
        /// Step of that setting; Divider is not carried over. Calling this again replaces all six
        /// objects with new ones, so anything holding the old objects keeps the old limits.
        /// </summary>
        public void InitGrans()
        {
            // The new object is stored in the GranI1ResSetting_ field and then filled through the
            // GranI1ResSetting property, so that property has to expose this same field for the
            // limits to land on the new object; the same holds for the other five pairs below.
            GranI1ResSetting_ = new M3_SettingsSecToPrimaryVal();
            GranI1ResSetting.Max = GranI1_.Max;
            GranI1ResSetting.Min = GranI1_.Min;
            GranI1ResSetting.Step = GranI1_.Step;
            GranI2ResSetting_ = new M3_SettingsSecToPrimaryVal();
            GranI2ResSetting.Max = GranI2_.Max;
            GranI2ResSetting.Min = GranI2_.Min;
            GranI2ResSetting.Step = GranI2_.Step;

            GranU1ResSetting_ = new M3_SettingsSecToPrimaryVal();
            GranU1ResSetting.Max = GranU1_.Max;
            GranU1ResSetting.Min = GranU1_.Min;
            GranU1ResSetting.Step = GranU1_.Step;
            GranU2ResSetting_ = new M3_SettingsSecToPrimaryVal();
            GranU2ResSetting.Max = GranU2_.Max;
            GranU2ResSetting.Min = GranU2_.Min;
            GranU2ResSetting.Step = GranU2_.Step;
            GranU3ResSetting_ = new M3_SettingsSecToPrimaryVal();
            GranU3ResSetting.Max = GranU3_.Max;
            GranU3ResSetting.Min = GranU3_.Min;
            GranU3ResSetting.Step = GranU3_.Step;
            GranU4ResSetting_ = new M3_SettingsSecToPrimaryVal();
            GranU4ResSetting.Max = GranU4_.Max;
            GranU4ResSetting.Min = GranU4_.Min;
            GranU4ResSetting.Step = GranU4_.Step;

        }


        /// <summary>
        /// Runs UpdateSettingsGran before raising any notification, so bindings that re-read UnRes,
        /// InRes and the six Gran*Res properties in response see the values after that call. The
        /// names are plain strings that must match the property names exactly; a renamed property
        /// would silently stop refreshing in the view.
        /// </summary>
        public override void NotifierRes()
        {
            UpdateSettingsGran();
            NotifyPropertyChanged("UnRes");
            NotifyPropertyChanged("InRes");

            NotifyPropertyChanged("GranI1Res");
            NotifyPropertyChanged("GranI2Res");

            NotifyPropertyChanged("GranU1Res");
            NotifyPropertyChanged("GranU2Res");
            NotifyPropertyChanged("GranU3Res");
            NotifyPropertyChanged("GranU4Res");
        }

    }
}
