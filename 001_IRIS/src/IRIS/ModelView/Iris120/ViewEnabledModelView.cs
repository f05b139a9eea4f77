/*
 * Builds three device settings, each from the Iris120 memory-map entry found at a register
 * address, and exposes them as properties that raise a change notification when replaced. The
 * constructor hands the same base model view to every setting.
 */
using System.Linq;
using IRIS.Model;

namespace IRIS.ModelView.Iris120
{
    public class ViewEnabledModelView : Notifier
    {
        protected ModelSetting viewsEnabled_;
        public ModelSetting ViewsEnabled
        {
            get { return viewsEnabled_; }
            // If this property is renamed, the notified name string must be changed with it.
            set { viewsEnabled_ = value; NotifyPropertyChangedNew("ViewsEnabled"); }
        }

        protected ModelSetting Modeview120_;
        public ModelSetting ModeView120
        {
            get { return Modeview120_; }
            set { Modeview120_ = value; NotifyPropertyChangedNew("ModeView120"); }
        }

        protected ModelSetting Tn_;
        public ModelSetting Tn
        {
            get { return Tn_; }
            set { Tn_ = value; NotifyPropertyChangedNew("Tn"); }
        }

        public ViewEnabledModelView(Base_M3_SettingsModelView baseModelView)
        {
            // addr is reused for each lookup, and each ModelSetting must get the same address that
            // was passed to GetSetting.
            int addr = 22;
            Modbus.MemoryMap.MemoryMapDevice.SettingsNew setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(addr);

            // Limits, step and divider come from the memory-map entry; the last four arguments are
            // the same for all three settings.
            this.Modeview120_ = new ModelSetting(addr, setting.Min, setting.Max, setting.Step, setting.Divider, false, string.Empty, 0);
            this.Modeview120_.SetMv(baseModelView);

            addr = 279;
            setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(addr);
            this.viewsEnabled_ = new ModelSetting(addr, setting.Min, setting.Max, setting.Step, setting.Divider, false, string.Empty, 0);
            this.viewsEnabled_.SetMv(baseModelView);

            addr = 13;
            setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(addr);
            this.Tn_ = new ModelSetting(addr, setting.Min, setting.Max, setting.Step, setting.Divider, false, string.Empty, 0);
            this.Tn_.SetMv(baseModelView);
        }

    }
}
