/*
 * Wraps one device's connection settings in a bindable view model and prepares the Modbus link to
 * that device. Each constructor builds a DeviceDataModel through the DeviceData property, one from
 * serial-port settings and the other from a MAC address and BLE name, then stores the shared
 * fast-settings view model. Both setters raise change notifications, so bindings refresh even
 * during construction. preload resets the serial transport of one memory map, then asks the global
 * Modbus client to check the device with the stored settings. Only if that check succeeds does it
 * make that port the client's handled port.
 */
namespace IRIS.ModelView
{
    public class DeviceModelView : BaseModelView
    {
        
        private DeviceDataModel selectedDevicesData_;
        private FastSettingsModelView FastSettings_;

        public DeviceModelView(
            string name,
            uint id,
            int addrMb,
            string portName,
            int baudrate,
            int serialNum,
            FastSettingsModelView FSet,
            int stopBit = 1,
            int parity = 0
            )
        {
            DeviceData = new DeviceDataModel(
                name,
                id,
                addrMb,
                portName,
                baudrate,
                "",
                serialNum,
                stopBit,
                parity
                );

            FastSettings = FSet;
        }

        public DeviceModelView(
            string name,
            uint id,
            int addrMb,
            int serialNum,
            long mac,
            string bleName, FastSettingsModelView FSet

             )
        {
            DeviceData = new DeviceDataModel(
                name,
                id,
                addrMb,
                serialNum,
                mac,
                bleName

                );

            FastSettings = FSet;
        }

        public DeviceDataModel DeviceData
        {
            get { return selectedDevicesData_; }
            set
            {
                selectedDevicesData_ = value;
                NotifyPropertyChanged("DeviceData");
            }
        }

        public FastSettingsModelView FastSettings
        {
            get { return FastSettings_; }
            set
            {
                FastSettings_ = value;
                NotifyPropertyChanged("FastSettings");
            }
        }
        public void preload()
        {
            // unchecked lets the constant -1 convert to DeviceId without a compile-time overflow
            // error when DeviceId's underlying type is unsigned.
            var mmap = Global.modbusClient?.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1)));

            mmap?.modbusTransport?.ResetSerial();

            if (Global.modbusClient.CheckDevice(DeviceData.PortName, DeviceData.AddrMb, DeviceData.Baudrate,DeviceData.StopBit,DeviceData.Parity, DeviceData.Mac))
            {
                Global.modbusClient.SetHandlePort(DeviceData.PortName, DeviceData.AddrMb, DeviceData.Baudrate, DeviceData.Mac, DeviceData.StopBit, DeviceData.Parity);
            }
        }

    }
}
