/*
 * Builds the settings of the measurement module for the IrisDin variant. For each setting, the
 * constructor reads a descriptor from the IrisDinUst table by its index and wraps that
 * descriptor's limits in a ModelSetting stored in a field of the base model-view. Eight of the
 * thirteen settings are then given this model-view through SetMv, while the other five are not.
 * NotifierRes raises change notifications for the UnRes and InRes properties.
 */
using IRIS.Model;
using Modbus.MemoryMap;
using System.Runtime.CompilerServices;
using static Modbus.MemoryMap.MemoryMapDevice;

namespace IRIS.ModelView.IrisDin
{
    /// <summary>
    /// Модель-представление настроек модуля измерения
    /// </summary>
    public class M3_SettingsModelView_IrisDin : Base_M3_SettingsModelView
    {
        /// <summary>
        /// Модель-представление настроек модуля измерения
        /// </summary>
        public M3_SettingsModelView_IrisDin()
        {
            // ind is reused by every block: each block sets it, reads that index's descriptor, and
            // passes the same index to ModelSetting, so a setting and its limits always come from
            // one table entry.
            int ind = 10;
            var topt = IrisDinUst.GetSetting(ind);
            // Min, Max, Step and Divider are copied from the descriptor; the remaining four
            // arguments are the same fixed values for all thirteen settings.
            U1n_ = new ModelSetting(ind, topt.Min, topt.Max, topt.Step, topt.Divider, false, "", 0);
            // SetMv passes this model-view to the setting.
            U1n_.SetMv(this);

            ind = 11;
            topt = IrisDinUst.GetSetting(ind);
            U2n_ = new ModelSetting(ind, topt.Min, topt.Max, topt.Step, topt.Divider, false, "", 0);
            U2n_.SetMv(this);

            ind = 12;
            topt = IrisDinUst.GetSetting(ind);
            // SetMv is not called for U2nDop_, nor for Dsp_, PeriodAver_, Bright_ and ZeroZone_
            // below.
            U2nDop_ = new ModelSetting(ind, topt.Min, topt.Max, topt.Step, topt.Divider, false, "", 0);

            ind = 13;
            topt = IrisDinUst.GetSetting(ind);
            I1n_ = new ModelSetting(ind, topt.Min, topt.Max, topt.Step, topt.Divider, false, "", 0);
            I1n_.SetMv(this);
            
            ind = 14;
            topt = IrisDinUst.GetSetting(ind);
            I2n_ = new ModelSetting(ind, topt.Min, topt.Max, topt.Step, topt.Divider, false, "", 0);
            I2n_.SetMv(this);
            
            ind = 26;
            topt = IrisDinUst.GetSetting(ind);
            Dsp_ = new ModelSetting(ind, topt.Min, topt.Max, topt.Step, topt.Divider, false, "", 0);

            ind = 29;
            topt = IrisDinUst.GetSetting(ind);
            PeriodAver_ = new ModelSetting(ind, topt.Min, topt.Max, topt.Step, topt.Divider, false, "", 0);

            ind = 28;
            topt = IrisDinUst.GetSetting(ind);
            Bright_ = new ModelSetting(ind, topt.Min, topt.Max, topt.Step, topt.Divider, false, "", 0);
            
            ind = 27;
            topt = IrisDinUst.GetSetting(ind);
            ZeroZone_ = new ModelSetting(ind, topt.Min, topt.Max, topt.Step, topt.Divider, false, "", 0);
            
            ind = 16;
            topt = IrisDinUst.GetSetting(ind);
            FreqSetting_ = new ModelSetting(ind, topt.Min, topt.Max, topt.Step, topt.Divider, false, "", 0);
            FreqSetting_.SetMv(this);

            ind = 7;
            topt = IrisDinUst.GetSetting(ind);
            Tn_ = new ModelSetting(ind, topt.Min, topt.Max, topt.Step, topt.Divider, false, "", 0);
            Tn_.SetMv(this);
            
            ind = 8;
            topt = IrisDinUst.GetSetting(ind);
            Tt_ = new ModelSetting(ind, topt.Min, topt.Max, topt.Step, topt.Divider, false, "", 0);
            Tt_.SetMv(this);

            ind = 135;
            topt = IrisDinUst.GetSetting(ind);
            MaskIInv_ = new ModelSetting(ind, topt.Min, topt.Max, topt.Step, topt.Divider, false, "", 0);
            MaskIInv_.SetMv(this);
        }
               

        /// <inheritdoc/>
        public override void NotifierRes()
        {
            // The names are passed as strings, so they have to match the UnRes and InRes property
            // names exactly for a binding to react to the change.
            NotifyPropertyChanged("UnRes");
            NotifyPropertyChanged("InRes");
        }
    }
}
