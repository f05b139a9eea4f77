/*
 * Keeps the list of devices shown on the main page and a counter of how many were added. Each
 * addDevicesData overload builds a DeviceModelView, appends it to DevicesData and increments
 * CountDev. Clear empties that list and resets the counter, leaving DevicesDataOffline untouched.
 * IsFindAuto mirrors its flag into the current user's registry before notifying, and
 * startAuthorization delegates to whatever handler the owner assigned to EventAuthorization.
 */
using Ionic.Zip;
using IRIS.Model;
using System.Collections.ObjectModel;
using System.Security;
using System.Security.Cryptography;
using OxyPlot.Axes;
using System.Windows;

namespace IRIS.ModelView
{
    public class MainPageModelView : Notifier
    {
        ObservableCollection<DeviceModelView> selectedDevicesDataOffline_ = new ObservableCollection<DeviceModelView>();

        public ObservableCollection<DeviceModelView> DevicesDataOffline
        {
            get { return selectedDevicesDataOffline_; }
            // Unlike DevicesData, replacing this collection raises no change notification, so
            // bound views keep showing the old instance.
            set { selectedDevicesDataOffline_ = value; }
        }

        private bool isWriteUst_;

        public bool IsWriteUst
        {
            get { return isWriteUst_; }
            set
            {
                isWriteUst_ = value;
                NotifyPropertyChangedNew("IsWriteUst");
            }
        }

        private uint countDev_;

        public uint CountDev
        {
            get { return countDev_; }
            set
            {
                countDev_ = value;
                NotifyPropertyChanged("CountDev");
            }
        }

        private bool isFindAuto_ = false;

        public bool IsFindAuto
        {
            get { return isFindAuto_; }
            set
            {
                isFindAuto_ = value;
                // Persisted on every set, even when the value is unchanged.
                SetDataAutoPoiskToReg(isFindAuto_);
                NotifyPropertyChanged("IsFindAuto");
            }
        }
        /// <summary>
        /// Writes HKCU\PRIRONOR\KIWI\IsFindAuto as 1 or 0, creating either key when absent. Every
        /// exception is swallowed, so a registry failure leaves only the in-memory flag changed.
        /// </summary>
        private void SetDataAutoPoiskToReg(bool valAutoPoisk)
        {
            try
            {
                Microsoft.Win32.RegistryKey key;
                Microsoft.Win32.RegistryKey key0 = Microsoft.Win32.Registry.CurrentUser;
                /*HKEY_CURRENT_USER*/
                Microsoft.Win32.RegistryKey key1;
                // Both keys are opened writable (true) because SetValue below fails on a read-only
                // key.
                key = key0.OpenSubKey("PRIRONOR", true);
                if (key == null)
                {
                    key = key0.CreateSubKey("PRIRONOR", true);
                }

                key1 = key.OpenSubKey("KIWI", true);
                if (key1 == null)
                {
                    key1 = key.CreateSubKey("KIWI", true);
                }

                // A boxed int is stored as a REG_DWORD value.
                key1.SetValue("IsFindAuto", valAutoPoisk ? 1 : 0);

            }
            catch
            {
            }
        }

        

        ObservableCollection<DeviceModelView> selectedDevicesData_ = new ObservableCollection<DeviceModelView>();
        public ObservableCollection<DeviceModelView> DevicesData
        {
            get { return selectedDevicesData_; }
            set
            {
                selectedDevicesData_ = value;
              
                NotifyPropertyChanged("DevicesData");
            }
        }

        /// <summary>
        /// Nothing in this class assigns it after initialisation, so devices added through the BLE
        /// branch or the void overload always get id 0.
        /// </summary>
        private ushort IdDevice = 0;

        public delegate bool dEventAuthorization();
        public dEventAuthorization EventAuthorization;

        public MainPageModelView()
        {
            selectedDevicesData_ = new ObservableCollection<DeviceModelView>();
        }



        /// <summary>
        /// When a call supplies at most the first eight arguments, C# prefers the void overload
        /// below, which needs no defaults filled in, so this overload is picked only when idDev or
        /// isBle is passed. With isBle set, the port, baudrate, stop bit, parity and idDev are
        /// ignored, and the device gets MAC 0 and the name "BLE".
        /// </summary>
        public DeviceModelView addDevicesData(string name, int addrMb, string portName, int baudrate, int serialNum, FastSettingsModelView FSet, int stopBit = 1, int parity = 0, uint idDev = 0, bool isBle=false )
        {
            CountDev++;
            DeviceModelView dmv;

            if (!isBle)
            dmv = new DeviceModelView(
                name,
                idDev,
                addrMb,
                portName,
                baudrate,
                serialNum,
                FSet, stopBit, parity
                );
            else
            dmv = new DeviceModelView(
                name,
                (uint)IdDevice,
                addrMb,                
                serialNum,
                0, "BLE",FSet
                );

            DevicesData.Add(dmv);
            return dmv;
        }

        public void addDevicesData(string name, int addrMb, string portName, int baudrate, int serialNum, FastSettingsModelView FSet, int stopBit = 1, int parity = 0)
        {
            CountDev++;
            DeviceModelView dmv = new DeviceModelView(
                name,
                (uint)IdDevice,
                addrMb,
                portName,
                baudrate,
                serialNum,
                FSet, stopBit, parity
                );
            DevicesData.Add(dmv );
        }

        /// <summary>
        /// Builds a BLE-style entry with the caller's id and MAC, unlike the isBle branch above.
        /// </summary>
        public DeviceModelView addDevicesData(string name, uint idDev, int addrMb, int serialNum, long mac, string bleName, FastSettingsModelView FSet)
        {
            CountDev++;
            DeviceModelView dmv = new DeviceModelView(
                name,
                idDev,
                addrMb,                
                serialNum,
                mac,
                bleName,                
                FSet
                );
            DevicesData.Add(dmv);
            return dmv;
        }
        public void Clear()
        {
            DevicesData.Clear();            
            // Reset together with the list so CountDev keeps matching the number of entries added
            // since the last Clear.
            CountDev = 0;
        }

        public bool InitValueUst()
        {
            return true;
        }

        /// <summary>
        /// EventAuthorization must be assigned first, because invoking a null delegate throws
        /// NullReferenceException. With several handlers combined, only the last one's result is
        /// returned.
        /// </summary>
        public bool startAuthorization()
        {
            return EventAuthorization();
        }

    }
}
