/*
 * Scans for nearby Bluetooth devices with two DeviceWatchers, one for classic and one for LE, and
 * lists only those whose address prefix maps to a known IRIS model, so the user can pair or unpair
 * them. Watcher callbacks arrive off the UI thread: they update KnownDevices under a lock and hand
 * new list entries to the dispatcher for FindDevices, which is the ListView's source. A set of
 * finished watchers decides when the scan animation is hidden. Each list entry wraps a
 * DeviceInformation and pairs through static helpers that auto-accept confirmation requests.
 * Watchers start in the constructor and stop when the window closes.
 */
using IRIS.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Windows.Devices.Enumeration;

namespace IRIS
{
    /// <summary>
    /// Interaction logic for PairingWindow.xaml
    /// </summary>
    public partial class PairingWindow : Window
    {
        /// <summary>
        /// Watchers for classic Bluetooth and Bluetooth LE
        /// </summary>
        private DeviceWatcher deviceWatcher;
        /// <summary>
        /// Null when the LE watcher could not be created; MarkWatcherFinished then counts only the
        /// classic watcher as active.
        /// </summary>
        private DeviceWatcher leDeviceWatcher;

        // Device info list that's always up to date with device info from Watchers
        ObservableCollection<DeviceInformation> KnownDevices = new ObservableCollection<DeviceInformation>();

        /// <summary>
        /// Watchers that reported EnumerationCompleted or Stopped; being a set, repeat reports from
        /// one watcher count once.
        /// </summary>
        readonly HashSet<DeviceWatcher> finishedWatchers = new HashSet<DeviceWatcher>();

        /// <summary>
        /// Bound to the ListView in the constructor, so it is only changed through the dispatcher
        /// on the UI thread.
        /// </summary>
        public ObservableCollection<PairingDeviceInfo> FindDevices = new ObservableCollection<PairingDeviceInfo>();
        /// <summary>
        /// Extra properties requested from each watcher; the device address is what GetMac reads.
        /// </summary>
        internal static readonly string[] WatcherProperties = new string[] {
          "System.Devices.Aep.DeviceAddress",
          "System.Devices.Aep.IsConnected",
          "System.Devices.Aep.Bluetooth.Le.IsConnectable",
        };

        // AQS filter for classic Bluetooth
        const string AqsClassicBt =
          "(System.Devices.Aep.ProtocolId:=\"{e0cbf06c-cd8b-4647-bb8a-263b43f0f974}\")";

        // AQS filter for Bluetooth LE
        internal const string AqsBle =
            "(System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\")";

        private void StartBtDeviceWatcher()
        {
            // Both collections are reset before new watchers exist, so entries and completion
            // marks from a previous scan cannot carry over.
            KnownDevices.Clear();
            finishedWatchers.Clear();

            deviceWatcher = CreateAndStartWatcher(AqsClassicBt);

            // Tolerate failure of the BLE watcher so the classic BT watcher keeps running
            // and the user can still pair classic devices.
            try
            {
                leDeviceWatcher = CreateAndStartWatcher(AqsBle);
            }
            catch (Exception)
            {
                leDeviceWatcher = null;
            }
        }

        /// <summary>
        /// Handlers are attached before Start so events raised as soon as the watcher starts are
        /// not lost.
        /// </summary>
        private DeviceWatcher CreateAndStartWatcher(string aqs)
        {
            var watcher = DeviceInformation.CreateWatcher(
                aqs,
                WatcherProperties,
                DeviceInformationKind.AssociationEndpoint);
            watcher.Added += DeviceWatcher_Added;
            watcher.Updated += DeviceWatcher_Updated;
            watcher.Removed += DeviceWatcher_Removed;
            watcher.EnumerationCompleted += DeviceWatcher_EnumerationCompleted;
            watcher.Stopped += DeviceWatcher_Stopped;
            watcher.Start();
            return watcher;
        }

        /// <summary>
        /// Compares by reference against the current fields; a watcher whose field was nulled by
        /// StopOneWatcher or a failed LE start is rejected.
        /// </summary>
        private bool IsOurWatcher(DeviceWatcher sender) =>
            sender != null && (sender == deviceWatcher || sender == leDeviceWatcher);

        /// <summary>
        /// Stops watching for all nearby Bluetooth devices.
        /// </summary>
        private void StopDeviceWatchers()
        {
            StopOneWatcher(ref deviceWatcher);
            StopOneWatcher(ref leDeviceWatcher);
        }

        /// <summary>
        /// Taking the field by ref lets it be set to null, which makes IsOurWatcher ignore any
        /// callback still in flight from this watcher.
        /// </summary>
        private void StopOneWatcher(ref DeviceWatcher watcher)
        {
            if (watcher == null)
                return;
            watcher.Added -= DeviceWatcher_Added;
            watcher.Updated -= DeviceWatcher_Updated;
            watcher.Removed -= DeviceWatcher_Removed;
            watcher.EnumerationCompleted -= DeviceWatcher_EnumerationCompleted;
            watcher.Stopped -= DeviceWatcher_Stopped;
            // Stop is only called in the states where a running watcher can be stopped; other
            // states are left as they are.
            if (watcher.Status == DeviceWatcherStatus.Started || watcher.Status == DeviceWatcherStatus.EnumerationCompleted)
                watcher.Stop();
            watcher = null;
        }

        /// <summary>
        /// Linear search by Id across devices from both watchers, returning null when none match;
        /// used to skip devices already added.
        /// </summary>
        private DeviceInformation FindBluetoothLEDeviceDisplay(string id)
        {
            foreach (DeviceInformation deviceInfoDisp in KnownDevices)
            {
                if (deviceInfoDisp.Id == id)
                {
                    return deviceInfoDisp;
                }
            }
            return null;
        }

        /// <summary>
        /// Convert MAC Address to UINT_64
        /// </summary>
        /// <param name="macAddress"></param>
        /// <returns></returns>
        public static UInt64 MAC2NUM(string macAddress)
        {
            // Stays 0 when the address is null or does not parse, e.g. "aa:bb:cc:dd:ee:ff" becomes
            // "aabbccddeeff" and parses to 0xAABBCCDDEEFF, while "zz:…" gives 0.
            UInt64 u = 0;
            if (macAddress != null)
            {
                UInt64.TryParse(macAddress.Replace(":", ""), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out u);
            }
            return u;
        }

        public static UInt64 GetMac(DeviceInformation deviceInfo)
        {
            UInt64 u = 0;
            object value = null;
            // Returns 0 when the info is null, the address property is absent, or its value is not
            // a string.
            if (deviceInfo != null && deviceInfo.Properties.TryGetValue("System.Devices.Aep.DeviceAddress", out value))
            {
                u = MAC2NUM(value as string);
            }
            return u;
        }

        /// <summary>
        /// One row of the device list: the watcher's DeviceInformation, which watcher found it, and
        /// a cached pairing flag that is raised through NotifyPropertyChanged.
        /// </summary>
        public class PairingDeviceInfo : Notifier
        {
            public DeviceInformation deviceInfo;

            /// <summary>
            /// True if this entry came from the Bluetooth LE watcher.
            /// </summary>
            public bool IsLe { get; private set; }

            public PairingDeviceInfo(DeviceInformation deviceInfo_, bool isLe = false)
            {
                IsLe = isLe;
                Update(deviceInfo_);
            }

            /// <summary>
            /// Caches Pairing.IsPaired as of this call; afterwards the flag changes only through
            /// Pair and Unpair.
            /// </summary>
            public void Update(DeviceInformation deviceInfo_)
            {
                deviceInfo = deviceInfo_;
                if (deviceInfo != null)
                {
                    isPaired = deviceInfo.Pairing.IsPaired;
                    NotifyPairingChanged();
                }
            }

            public static string GetIrisNameByMac(UInt64 mac)
            {
                // Each test masks off the most significant of the six address bytes and compares
                // it with a fixed prefix; the lower five bytes are ignored, and an unmatched
                // prefix returns null.
                if ((mac & 0xFF0000000000L) == 0x120000000000L)
                    return "ИРИС-МИ(96)";
                if ((mac & 0xFF0000000000L) == 0x320000000000L)
                    return "ИРИС-О";
                if ((mac & 0xFF0000000000L) == 0x620000000000L)
                    return "ИРИС-МИ(96)";
                if ((mac & 0xFF0000000000L) == 0x720000000000L)
                    return "ИРИС-МИ(120)";
                if ((mac & 0xFF0000000000L) == 0x820000000000L)
                    return "ИРИС-О-2";
                if ((mac & 0xFF0000000000L) == 0xA20000000000L)
                    return "IRIS-DIN";
                if ((mac & 0xFF0000000000L) == 0xD20000000000L)
                    return "IRIS-SOPT";
                return null;
            }

            public string DeviceName
            {
                get
                {
                    // Entries in this window only get here with a matched prefix, since
                    // DeviceWatcher_Added skips the rest; the fallback covers a missing or changed
                    // deviceInfo.
                    UInt64 u = GetMac(deviceInfo);
                    if (GetIrisNameByMac(u) != null)
                        return GetIrisNameByMac(u);
                    else
                        return "UnknownDevName";
                }
            }

            public string BluetoothName
            {
                get { return deviceInfo != null ? deviceInfo.Name : "UnknownBtName"; }
            }

            public string MAC
            {
                get
                {
                    // Prints the six low bytes from most to least significant as two lowercase hex
                    // digits each, so an address that failed to parse shows as
                    // "00:00:00:00:00:00".
                    UInt64 u = GetMac(deviceInfo);
                    return ((u >> 5 * 8) & 0xFF).ToString("x2") + ":" +
                        ((u >> 4 * 8) & 0xFF).ToString("x2") + ":" +
                        ((u >> 3 * 8) & 0xFF).ToString("x2") + ":" +
                        ((u >> 2 * 8) & 0xFF).ToString("x2") + ":" +
                        ((u >> 1 * 8) & 0xFF).ToString("x2") + ":" +
                        ((u >> 0 * 8) & 0xFF).ToString("x2");
                }
            }

            public UInt64 MAC_UintValue()
            {
                return GetMac(deviceInfo);
            }

            private bool isPaired;
            public bool IsPaired
            {
                get { return isPaired; }
                set { }
            }

            /// <summary>
            /// "Bluetooth" for classic AEP entries, "Bluetooth LE" for Bluetooth LE entries.
            /// </summary>
            public string TransportLabel => IsLe ? "Bluetooth LE" : "Bluetooth";

            public string PairingStr
            {
                get
                {
                    if (IsPaired == true)
                        return "Сопряжен";
                    else
                        return "Не сопряжен";
                }
            }

            /// <summary>
            /// Both names are raised because PairingStr is derived from IsPaired.
            /// </summary>
            public void NotifyPairingChanged()
            {
                NotifyPropertyChanged("IsPaired");
                NotifyPropertyChanged("PairingStr");
            }

            public async void Pair()
            {
                // The cached flag only changes on success, but the notification is raised either
                // way so bound views re-read the state after a failed attempt too.
                if (await PairDevice(deviceInfo))
                {
                    isPaired = true;
                }
                NotifyPairingChanged();
            }

            public async void Unpair()
            {
                // AlreadyUnpaired also counts as success in UnpairDevice, so the flag is cleared
                // in that case as well.
                if (await UnpairDevice(deviceInfo))
                {
                    isPaired = false;
                }
                NotifyPairingChanged();
            }
        };

        private void DeviceWatcher_Added(DeviceWatcher sender, DeviceInformation deviceInfo)
        {
            // Runs on a watcher thread; the lock serializes access to KnownDevices and the watcher
            // fields with the other callbacks.
            lock (this)
            {
                // Only accept events from watchers that are still ours; a late-arriving callback
                // from an abandoned watcher could otherwise race with StartBtDeviceWatcher's Clear().
                if (!IsOurWatcher(sender))
                    return;

                // Ignore already-discovered devices.
                if (FindBluetoothLEDeviceDisplay(deviceInfo.Id) != null)
                    return;

                var mac = GetMac(deviceInfo);
                // Evaluated inside the lock so it reflects the current field, and captured for the
                // deferred delegate below.
                bool isLe = (sender == leDeviceWatcher);
                if (PairingDeviceInfo.GetIrisNameByMac(mac) != null)
                {
                    // Devices without a known prefix are not recorded, so the same device can pass
                    // through this filter again on a later Added event.
                    KnownDevices.Add(deviceInfo);
                    // FindDevices is the ListView's source, so the entry is added on the UI
                    // thread; BeginInvoke queues it without blocking the watcher thread.
                    Dispatcher.BeginInvoke((ThreadStart)delegate
                    {
                        FindDevices.Add(new PairingDeviceInfo(deviceInfo, isLe));
                    });
                }
            } // lock end
        }

        private void DeviceWatcher_Updated(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
        {
        }

        private async void DeviceWatcher_Removed(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
        {
            lock (this)
            {
                object value = null;
                deviceInfoUpdate.Properties.TryGetValue("System.Devices.Aep.DeviceAddress", out value);
                if (!IsOurWatcher(sender))
                    return;
                // Removing the matching KnownDevices entry lets a later Added event with the same
                // Id be accepted again.
                DeviceInformation deviceInfo = FindBluetoothLEDeviceDisplay(deviceInfoUpdate.Id);
                if (deviceInfo != null)
                {
                    KnownDevices.Remove(deviceInfo);
                }
            } // lock end
        }

        /// <summary>
        /// Flags a watcher as done (Stopped or EnumerationCompleted) and hides the scan animation
        /// once every active watcher has reported back. Uses a set so repeat callbacks can't overcount.
        /// Ignores callbacks from watchers that aren't ours, so a stale event can't skew completion counts.
        /// </summary>
        private void MarkWatcherFinished(DeviceWatcher sender)
        {
            // Checked before the lock so callbacks from stopped or replaced watchers return early.
            if (!IsOurWatcher(sender))
                return;

            lock (this)
            {
                finishedWatchers.Add(sender);
                // Counts the watchers that exist now: with both running, the first to finish
                // leaves 1 < 2 and returns, and the second makes 2, which hides the animation.
                int activeCount = 0;
                if (deviceWatcher != null) activeCount++;
                if (leDeviceWatcher != null) activeCount++;
                if (finishedWatchers.Count < activeCount)
                    return;
            }

            // UI elements may only be touched from the UI thread, so the change is queued to the
            // dispatcher.
            Dispatcher.BeginInvoke((ThreadStart)delegate
            {
                ScanAnimation.Visibility = Visibility.Collapsed;
            });
        }

        private void DeviceWatcher_EnumerationCompleted(DeviceWatcher sender, object e)
        {
            MarkWatcherFinished(sender);
        }

        /// <summary>
        /// Watches for when device watcher has stopped or has completed.
        /// </summary>
        private void DeviceWatcher_Stopped(DeviceWatcher sender, object e)
        {
            MarkWatcherFinished(sender);
        }

        /*
        Register the DeviceInformation.Pairing.PairingRequested event to handle
        */
        private static void PairingRequestedHandler(DeviceInformationCustomPairing sender, DevicePairingRequestedEventArgs args)
        {
            // Confirmation-type requests are accepted without asking the user; any other kind is
            // left unanswered and the request is not accepted.
            switch (args.PairingKind)
            {
                case DevicePairingKinds.ConfirmOnly:
                    args.Accept();
                    break;
                case DevicePairingKinds.ConfirmPinMatch:
                    args.Accept();
                    break;
                default:
                    break;
            }
        }

        /*
        Pair device without specific pin handling
        */
        private async static Task<bool> PairDevice(DeviceInformation deviceInfo)
        {
            // Handler is attached only around this PairAsync call and detached afterwards; success
            // means exactly the Paired status.
            DeviceInformationCustomPairing customPairing = deviceInfo.Pairing.Custom;
            customPairing.PairingRequested += PairingRequestedHandler;
            var result = await customPairing.PairAsync(DevicePairingKinds.ConfirmOnly);
            customPairing.PairingRequested -= PairingRequestedHandler;
            if (result.Status == DevicePairingResultStatus.Paired)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /*
        Unpair device
        */
        private async static Task<bool> UnpairDevice(DeviceInformation deviceInfo)
        {
            if (deviceInfo != null)
            {
                var result = await deviceInfo.Pairing.UnpairAsync();
                // A device that is already unpaired counts as success; a null info returns false
                // without a call.
                if (result.Status == DeviceUnpairingResultStatus.Unpaired || result.Status == DeviceUnpairingResultStatus.AlreadyUnpaired)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Контсруктор
        /// </summary>
        public PairingWindow()
        {
            InitializeComponent();
            // The source is set before the watchers start, so entries dispatched from the first
            // Added events appear in the list.
            LvFindDevicesList.ItemsSource = FindDevices;
            StartBtDeviceWatcher();
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Switches a maximized window straight back to Normal, so it never stays maximized.
            if (this.WindowState == System.Windows.WindowState.Maximized)
                this.WindowState = System.Windows.WindowState.Normal;
        }

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            PairingDeviceInfo device = (sender as ToggleButton).DataContext as PairingDeviceInfo;
            // IsChecked has already flipped by the time Click fires, so true means the device was
            // unpaired before the click and is now to be paired.
            if ((sender as ToggleButton).IsChecked.Value)
                device.Pair();
            else
                device.Unpair();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Stops both watchers and detaches their handlers so callbacks no longer update this
            // window after it closes.
            StopDeviceWatchers();
        }

        private void PairAllButton_Click(object sender, RoutedEventArgs e)
        {
            // Starts pairing for every listed entry, including already paired ones; each Pair runs
            // on its own without waiting for the previous one.
            foreach (var d in FindDevices)
            {
                d.Pair();
            }
        }
    }
}
