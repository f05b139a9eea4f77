/*
 * Wraps two Sopt device settings, ids 16 and 17, as ModelSetting objects. Each takes its limits,
 * step and divider from the setting descriptor and is attached to the given settings view model.
 * Tn is never assigned here and stays null until set from outside.
 */
using IRIS.Model;
using Modbus;
using Modbus.MemoryMap;
using System.Windows.Controls;

namespace IRIS.ModelView.IrisSopt
{
    public class ViewEnabledModelView : Notifier
    {
        protected ModelSetting viewsEnabled_;
        public ModelSetting ViewsEnabled
        {
            get { return viewsEnabled_; }
            set
            {
                viewsEnabled_ = value;
                NotifyPropertyChangedNew("ViewsEnabled");
            }
        }

        protected ModelSetting Modeview_;
        public ModelSetting ModeView
        {
            get { return Modeview_; }
            set
            {
                Modeview_ = value;
                NotifyPropertyChangedNew("ModeView");
            }
        }

        protected ModelSetting Tn_;
        public ModelSetting Tn
        {
            get { return Tn_; }
            set
            {
                Tn_ = value;
                NotifyPropertyChangedNew("Tn");
            }
        }

        public ViewEnabledModelView(Base_M3_SettingsModelView baseModelView)
        {

            int idUst = 16;
            MemoryMapDevice.SettingsNew Ust_ = MemoryMapDevice.IrisSoptUst.GetSetting(idUst);
            // The backing fields are assigned directly, so no change notification is raised during
            // construction.
            Modeview_ = new ModelSetting(idUst, Ust_.Min, Ust_.Max, Ust_.Step, Ust_.Divider, false, "", 0);
            // SetMv links the setting to the view model passed to the constructor, the same
            // instance for both settings.
            Modeview_.SetMv(baseModelView);

            idUst = 17;
            Ust_ = MemoryMapDevice.IrisSoptUst.GetSetting(idUst);
            viewsEnabled_ = new ModelSetting(idUst, Ust_.Min, Ust_.Max, Ust_.Step, Ust_.Divider, false, "", 0);
            viewsEnabled_.SetMv(baseModelView);
        }
    }
}
