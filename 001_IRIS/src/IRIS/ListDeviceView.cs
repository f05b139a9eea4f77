/*
 * Keeps the list of devices shown for selection and a count of them. Each DeviceDataModel is built
 * through one of two add methods, one for serial devices and one for BLE devices.
 */
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Windows;

namespace IRIS
{
    public class ListDeviceView : Model.Notifier
    {
        public ListDeviceView()
        {
            selectedDevicesData_ = new ObservableCollection<DeviceDataModel>();
        }

        /// <summary>
        /// Changed only by the add methods and Clear; replacing DevicesData or editing the
        /// collection directly leaves it unchanged.
        /// </summary>
        uint countDev_;
        public uint CountDev
        {
            get { return countDev_; }
            set { countDev_ = value; NotifyPropertyChanged("CountDev"); }
        }

        ObservableCollection<DeviceDataModel> selectedDevicesData_;
        public ObservableCollection<DeviceDataModel> DevicesData
        {
            get { return selectedDevicesData_; }
            set { selectedDevicesData_ = value; NotifyPropertyChanged("DevicesData"); }
        }

        ushort IdDevice;

        public void addDevicesData(string name, int addrMb,
                                   string portName, int baudrate,
                                   int serialNum,
                                   string imageName = "", int stopBit = 1, int parity = 0)
        {
            // The count is raised, with its change notification, before the device is added, so
            // listeners see the new count first.
            CountDev++;
            DeviceDataModel devicedata = new DeviceDataModel(name, (uint)IdDevice, addrMb,
                                                               portName, baudrate,
                                                               imageName, serialNum, stopBit, parity);
            DevicesData.Add(devicedata);
        }

        /// <summary>
        /// The int mac widens to the long that the BLE constructor takes.
        /// </summary>
        public void addDevicesData(string name, int addrMb,
                                   int serialNum, int mac, string bleName)
        {
            CountDev++;
            DeviceDataModel devicedata = new DeviceDataModel(name, (uint)IdDevice, addrMb,
                                                               serialNum, mac, bleName);
            DevicesData.Add(devicedata);
        }

        /// <summary>
        /// Empties the existing collection in place, so bindings to it stay attached, and resets
        /// the count.
        /// </summary>
        public void Clear()
        {
            DevicesData.Clear();
            CountDev = 0;
        }
    }
}
