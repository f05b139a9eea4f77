// Stands in for Windows.Devices.Enumeration.DeviceWatcher (WinRT). This machine has no Bluetooth
// radio: a started watcher reports, from another thread as WinRT does, that its enumeration
// completed without finding a device.
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public class DeviceWatcher
    {
        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;
        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;
        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        public DeviceWatcherStatus Status { get; private set; } = DeviceWatcherStatus.Created;

        public void Start()
        {
            Status = DeviceWatcherStatus.Started;
            Task.Run(() =>
            {
                Status = DeviceWatcherStatus.EnumerationCompleted;
                EnumerationCompleted?.Invoke(this, null);
            });
        }

        public void Stop()
        {
            Status = DeviceWatcherStatus.Stopped;
            Stopped?.Invoke(this, null);
        }
    }
}
