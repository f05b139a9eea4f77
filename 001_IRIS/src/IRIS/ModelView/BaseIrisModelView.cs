using IRIS.Model;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;

namespace IRIS.ModelView
{
    /// <summary>
    /// Base of the device view models of the IRIS family pages: the device, the flags of the poll
    /// thread, and the password check.
    /// </summary>
    public class BaseIrisModelView : Notifier
    {
        public BaseIrisModelView()
        {
        }

        public DeviceDataModel DeviceData { get; private set; }

        // The device page; kept as DependencyObject so the model loads without the WPF controls
        // assembly.
        public DependencyObject pageControl;

        public ObservableCollection<PoDoCheckedModel> userViewPoList = new ObservableCollection<PoDoCheckedModel>();

        public bool IsPauseThreadUpdate { get; set; }
        public bool IsPauseThreadUpdate1 { get; set; }
        public bool IsStopThreadUpdate { get; set; } = true;
        public bool IsPause { get; set; }
        public bool IsHaveUpdate { get; set; }
        public bool IsNeedApplySettings { get; set; }

        public void SetDeviceData(DeviceDataModel deviceData)
        {
            DeviceData = deviceData;
        }

        /// <summary>
        /// Asks the page for the device password; the page hands in its dialog through the
        /// derived view model.
        /// </summary>
        public virtual bool startAuthorization()
        {
            return false;
        }

        /// <summary>
        /// Refreshes the values that depend on the settings; called when a setting changes.
        /// </summary>
        public virtual void NotifierRes()
        {
        }

        /// <summary>
        /// True when the device grants access, or when the password asked for is accepted.
        /// Offline nothing is written, so nothing is asked.
        /// </summary>
        public bool checkedPass()
        {
            if (BaseModelView.IsOffline)
                return true;
            byte? access = Global.modbusClient.GetMemMap().GetAccess();
            if (access == null || access <= 0)
                return startAuthorization();
            return true;
        }

        /// <summary>
        /// Folder the user last chose for files, kept in HKCU\MT\KIWI\Path; null when none.
        /// </summary>
        public string GetPathReg()
        {
            return GlobalSettings.GetRegistryValue("Path")?.ToString();
        }

        /// <summary>
        /// Opens the link to the device again, after the device has restarted.
        /// </summary>
        public bool ReconectDevice()
        {
            return BaseModelView.ReconectDevice(DeviceData);
        }
    }
}
