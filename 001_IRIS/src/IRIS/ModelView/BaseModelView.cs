using IRIS.Model;
using System.Threading;
using System.Windows;

namespace IRIS.ModelView
{
    /// <summary>
    /// Base of the view models that a view polls on a task: the settings are read once (or again
    /// when IsNeedUpdateSettings is raised), then the data every TimeSleep ms until the view
    /// cancels the token.
    /// </summary>
    public class BaseModelView : Notifier
    {
        /// <summary>
        /// What the device measures, as setting IRIS_USTD_MOD_COIL holds it.
        /// </summary>
        public enum ListUstLn
        {
            LUL_U1,
            LUL_U2,
            LUL_I1,
            LUL_I2,
            LUL_COMB_U2,
            LUL_COMB_I2
        }

        /// <summary>
        /// The opened page shows a model with no device behind it.
        /// </summary>
        public static bool IsOffline { get; set; }

        protected DeviceDataModel deviceData_;
        // The view (UserControl) and page that show this model; kept as DependencyObject so the
        // model loads without the WPF controls assembly.
        public DependencyObject userControl;
        public DependencyObject pageControl;
        public bool IsPause { get; set; }
        public bool IsNeedUpdateSettings { get; set; }
        public int TimeSleep { get; set; } = 1000;

        public void SetDeviceData(DeviceDataModel deviceData)
        {
            deviceData_ = deviceData;
        }

        public virtual void UpdateCurrentModel(CancellationToken cancellationToken)
        {
            if (!UpdateSettingsAlg(cancellationToken))
                return;
            while (!cancellationToken.IsCancellationRequested)
            {
                if (IsNeedUpdateSettings)
                {
                    IsNeedUpdateSettings = false;
                    UpdateSettingsAlg(cancellationToken);
                }
                if (!IsPause && !IsOffline)
                    UpdateData(cancellationToken);
                cancellationToken.WaitHandle.WaitOne(TimeSleep);
            }
            ActionExit();
        }

        protected bool UpdateSettingsAlg(CancellationToken cancellationToken)
        {
            return IsOffline ? UpdateSettingsOffline(cancellationToken) : UpdateSettings(cancellationToken);
        }

        protected virtual bool UpdateSettings(CancellationToken cancellationToken)
        {
            return !cancellationToken.IsCancellationRequested;
        }

        protected virtual bool UpdateSettingsOffline(CancellationToken cancellationToken)
        {
            return !cancellationToken.IsCancellationRequested;
        }

        protected virtual bool UpdateData(CancellationToken cancellationToken)
        {
            return !cancellationToken.IsCancellationRequested;
        }

        /// <summary>
        /// Runs when the view stops polling.
        /// </summary>
        public virtual void ActionExit()
        {
        }

        /// <summary>
        /// Offline there is nothing to protect; online the device password is asked for when the
        /// device grants no access.
        /// </summary>
        public bool checkedPass()
        {
            return IsOffline || NewEvetsAuthorization();
        }

        /// <summary>
        /// Asks for the device password when the device grants no access; true once it does.
        /// </summary>
        public bool NewEvetsAuthorization()
        {
            bool res = true;
            Application.Current.Dispatcher.Invoke(() =>
            {
                byte? access = Global.modbusClient.GetMemMap().GetAccess();
                if (access == null || access <= 0)
                {
                    Controls.AuthorizationWindow.ShowDialogAuthorization();
                    access = Global.modbusClient.GetMemMap().GetAccess();
                }
                res = access != null && access > 0;
            });
            return res;
        }

        /// <summary>
        /// Opens the link to the device again, after the device has restarted.
        /// </summary>
        public bool ReconectDevice()
        {
            return ReconectDevice(deviceData_);
        }

        internal static bool ReconectDevice(DeviceDataModel d)
        {
            if (d == null)
                return false;
            for (int i = 0; i < 10; i++)
            {
                if (Global.modbusClient.CheckDevice(d.PortName, d.AddrMb, d.Baudrate, d.StopBit, d.Parity, d.Mac))
                {
                    Global.modbusClient.SetHandlePort(d.PortName, d.AddrMb, d.Baudrate, d.Mac, d.StopBit, d.Parity);
                    return true;
                }
                Thread.Sleep(1000);
            }
            return false;
        }
    }
}
