/*
 * Describes one device the program can talk to, either over a serial port (port, baud rate,
 * parity, stop bits) or over BLE (MAC and BLE name). IsNotBle records which constructor filled it.
 * Baudrate is the only property here that raises a change notification, so bindings see updates to
 * it alone.
 */
namespace IRIS
{
    public class DeviceDataModel : Model.Notifier
    {
        public DeviceDataModel(string name, uint id, int addrMb,
                           string portName, int baudrate,
                           string imagename, int serialNum,
                           int stopBit = 1, int parity = 0)
        {
            Name = name;
            Id = id;
            AddrMb = addrMb;
            PortName = portName;
            Baudrate = baudrate;
            SerialNum = serialNum;
            Parity = parity;
            StopBit = stopBit;

            IsNotBle = true;
        }

        /// <summary>
        /// BLE variant: PortName is the fixed text "BLE", while Baudrate, Parity and StopBit keep
        /// their default of 0.
        /// </summary>
        public DeviceDataModel(string name, uint id, int addrMb, int serialNum, long mac, string bleName)
        {
            Name = name;
            Id = id;
            AddrMb = addrMb;
            PortName = "BLE";
            SerialNum = serialNum;
            Mac = mac;
            IsNotBle = false;
            BleName = bleName;
        }
        /// <summary>
        /// Starts StopBit at 1, matching the serial constructor's default.
        /// </summary>
        public DeviceDataModel() { StopBit = 1; }

        public uint Id { get; set; }

        public string ImageName { get; set; }

        public string Name { get; set; }

        public int AddrMb { get; set; }

        public string PortName { get; set; }

        int Baudrate_;
        public int Baudrate
        {
            get { return Baudrate_; }
            set { Baudrate_ = value; NotifyPropertyChangedNew("Baudrate"); }
        }
        public int SerialNum { get; set; }
        public int Parity { get; set; }
        public int StopBit { get; set; }
        public long Mac { get; set; }

        public bool IsNotBle { get; set; }

        public string BleName { get; set; }
    }
}
