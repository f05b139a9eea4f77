/*
 * Holds one user connection: two serial numbers, its Modbus client and COM-port name.
 */
using Modbus.ModbusClientNS;

namespace ModbusL
{
    public class UserClient
    {
        public int SerialNum;
        public int SerialNumEth;
        public ModbusClient modbusClient = new ModbusClient();

        public string NameComPort = "";
    }
}
