/*
 * Plain holder for one device's connection settings: name, id, Modbus address, serial port, baud
 * rate, serial number, parity and stop bits. Unlike DeviceDataModel, it keeps the address as text.
 */
using System;

namespace IRIS
{
    public class DeviceData1 : Model.Notifier
    {
        public DeviceData1(string name, uint id, int addrMb,
                           string portName, int baudrate,
                           string imagename, int serialNum,
                           int stopBit = 1, int parity = 0)
        {
            Name = name;
            Id = id;
            // The integer address is stored as its decimal text, so 17 becomes "17".
            AddrMb1 = Convert.ToString(addrMb);
            PortName = portName;
            Baudrate = baudrate;
            SerialNum = serialNum;
            Parity = parity;
            StopBit = stopBit;
        }

        /// <summary>
        /// Leaves every property at its default, including StopBit at 0 rather than 1.
        /// </summary>
        public DeviceData1()
        {
        }

        public uint Id { get; set; }

        public string ImageName { get; set; }

        public string Name { get; set; }

        public string AddrMb1 { get; set; }

        public string PortName { get; set; }

        public int Baudrate { get; set; }
        public int SerialNum { get; set; }
        public int Parity { get; set; }
        public int StopBit { get; set; }

    }
}
