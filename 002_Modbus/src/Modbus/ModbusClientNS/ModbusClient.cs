/*
 * Finds and talks to Modbus devices over serial, TCP or Bluetooth LE, keeping one memory map per
 * supported device kind and tracking which one is current. SelectMemMap and GetMemMap switch the
 * current map by device id and reset the old map's transport. SetHandlePort and FindComPort attach
 * an opened transport to the current map, so SendRequest goes through it. A second path uses the
 * SerialTransport field instead: OpenComPort or OpenEth opens it, IsDefinitionDevice reads the id,
 * switches the map and builds a DevData, and CloseComPort releases it. Reading an id during any
 * probe switches the current map as a side effect.
 */
using IrisTransport;
using Modbus.MemoryMap;
using static Modbus.MemoryMap.MemoryMapDevice;
using Modbus.Utility;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using static Modbus.ModbusClientNS.ModbusClient;

namespace Modbus.ModbusClientNS
{
    public class ModbusClient
    {
        private delegate byte[] SendRequestThread(MB_Functions mB_Functions, ushort addrMM, int count, ushort[] val);
        /// <summary>
        /// Transport owned by the probing path (OpenComPort, OpenEth, IsDefinitionDevice,
        /// CloseComPort). It is separate from the transport each memory map holds, which
        /// SendRequest uses.
        /// </summary>
        private ITransport SerialTransport = null;
        /// <summary>
        /// One map per supported device kind, filled in the constructor; SelectMemMap looks entries
        /// up by IdDevice.
        /// </summary>
        private ObservableCollection<MMBaseDevice> MMBaseDevices = new ObservableCollection<MMBaseDevice>();
        private List<string> portnamesBusy = new List<string>();
        /// <summary>
        /// Starts as UNKNOWN while MemoryMap_ starts as the first map, so until a device is
        /// selected GetMemMap() returns the MMIris map.
        /// </summary>
        private DeviceId current_DeviceID = DeviceId.UNKNOWN;
        /// <summary>Asks GetMemMap for the current device.</summary>
        public const int UL_UST_ID = (int)DeviceId.UNKNOWN;
        public string LastBleConnectError { get; private set; }
        public string LastBleProfile { get; private set; }


        public DeviceId DeviceID { get { return current_DeviceID; } }
        /// <summary>
        /// Null when no map is current or the map has no transport; otherwise it is the transport's
        /// own ToString text.
        /// </summary>
        public string current_ConnectionString { get { return GetMemMap()?.modbusTransport?.ToString(); } }
        private MMBaseDevice MemoryMap_;

        /// <summary>
        /// Order matters for the default: the entry at index 0 becomes the initial map.
        /// </summary>
        public ModbusClient()
        {
            MMBaseDevices.Add(new MMIris());
            MMBaseDevices.Add(new MMIrisNinja());
            MMBaseDevices.Add(new MMIrisSopt());
            MMBaseDevices.Add(new MMIrisDin());
            MMBaseDevices.Add(new MMIris120());
            MMBaseDevices.Add(new MMIrisBase());
            MMBaseDevices.Add(new MMIrisO2());
            MemoryMap_ = MMBaseDevices[0];
        }
        public void Dispose()
        {

        }

        /// <summary>
        /// Does nothing when the id equals the current one, so repeat calls keep the transport as
        /// it is. On a change it takes the first map whose IdDevice matches, and it resets the old
        /// map's transport only if the map object actually changes. It records the id even when no
        /// map matches. In that case MemoryMap_ becomes null and the call returns false, and later
        /// calls with the same id return false again without searching.
        /// </summary>
        public bool SelectMemMap(DeviceId _id_device)
        {
            if (this.current_DeviceID != _id_device)
            {
                var MemoryMap_N = MMBaseDevices.Where(x => x.IdDevice == (uint)_id_device).FirstOrDefault();
                if (MemoryMap_ != MemoryMap_N)
                {
                    MemoryMap_?.modbusTransport?.ResetSerial();
                }
                MemoryMap_ = MemoryMap_N;

                this.current_DeviceID = _id_device;
            }
            return MemoryMap_ != null;
        }

        /// <summary>
        /// UNKNOWN (the value of UL_UST_ID) keeps the current device; any other id switches to it
        /// through SelectMemMap. May return null when the selected id has no map.
        /// </summary>
        public MMBaseDevice GetMemMap(DeviceId _id_device = DeviceId.UNKNOWN)
        {
            if (_id_device == DeviceId.UNKNOWN)
            {
                this.SelectMemMap(this.current_DeviceID);
            }
            else
            {
                this.SelectMemMap(_id_device);
            }
            return MemoryMap_;
        }

        /// <summary>
        /// Opens a new transport and attaches it, with the Modbus address, to the current map's
        /// transport only when Connect succeeds; SendRequest then uses it. "BLE" with mac 0 creates
        /// nothing and leaves the map untouched, and so does a failed connect. A current map is
        /// required here.
        /// </summary>
        public void SetHandlePort(string portName, int addrMb, int baudrate, long mac = 0, int stopBit = 1, int parity = 0)
        {
            bool bres = false;
            ITransport serialTransport = null;


            if (portName.Contains(":"))
            {
                // Splits at the first colon: "dev:502" gives host "dev" and port 502. A port part
                // that does not parse leaves tcpPort at 0.
                string ipStr = portName.Substring(0, portName.IndexOf(":"));
                string tcpPortStr = portName.Substring(portName.IndexOf(":") + 1);

                int tcpPort = 0;
                bool parseResult = int.TryParse(tcpPortStr, out tcpPort);

                serialTransport = new TcpTransport(ipStr, tcpPort);
                bres = serialTransport.Connect();
                if (bres)
                {
                    Modbus.Debug_WriteLine(serialTransport.ToString() + " Connect");
                }
                else
                {
                    Modbus.Debug_WriteLine(serialTransport.ToString() + " ERROR: Can't Connect!");
                }
            }
            else if (portName != "BLE")
            {
                // A stop-bit value of 0 would cast to StopBits.None, so it is raised to 1.
                if (stopBit == 0) stopBit = 1;
                // Parity and stop bits are cast straight to the System.IO.Ports enums, e.g. parity
                // 2 is Parity.Even; data bits are fixed at 8.
                serialTransport = new SerialTransport(new SerialPort(portName, baudrate, (Parity)parity, 8, (StopBits)stopBit) { WriteTimeout = 500, ReadTimeout = 500 });
                bres = serialTransport.Connect();
            }
            else if (mac != 0)
            {
                serialTransport = new BleTransport(mac);
                bres = serialTransport.Connect();
            }

            if (bres)
                MemoryMap_.modbusTransport.SetSerial(serialTransport, (uint)addrMb);
        }

        /// <summary>
        /// Keeps the caller's list reference, so later edits by the caller change which ports
        /// FindComPort skips.
        /// </summary>
        public void SetListBusyComPort(List<string> listBusy)
        {
            this.portnamesBusy = listBusy;
        }
        /// <summary>
        /// Goes through the current map's transport, which SetHandlePort or FindComPort must have
        /// attached first.
        /// </summary>
        public byte[] SendRequest(MB_Functions mB_Functions, UInt16 addrMM, int count, ushort[] val = null)
        {
            return MemoryMap_.modbusTransport.SendRequest(mB_Functions, addrMM, count, val);
        }



        /// <summary>
        /// Scans the system port names in order at a fixed 115200 baud, skips busy names, and stops
        /// at the first port where a device answers with a known id. CheckDevice closes its probe
        /// transport and, through SelectMemMap, makes the found device's map current. SetHandlePort
        /// then opens the port again and attaches it to that map. An exception on one port moves on
        /// to the next; the method returns false when no port matched.
        /// </summary>
        public bool FindComPort(int MbAddr = 2)
        {
            String[] ports = SerialPort.GetPortNames();
            int baudrate = 115200;
            foreach (var portName in ports)
            {
                try
                {
                    // Find returns null when the name is not in the list, so only listed names are
                    // skipped.
                    if (portnamesBusy.Find(x => x == portName) != null)
                        continue;

                    if (CheckDevice(portName, MbAddr, baudrate))//ищем первое устройство с таким портом и адресом
                    {
                        SetHandlePort(portName, MbAddr, baudrate);
                        return true;
                    }
                }
                catch (Exception)
                {
                    continue;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a Bluetooth LE transport to mac for "BLE"; a name with ':' gives a TCP transport, and anything else gives a
        /// serial port with 8 data bits and 500 ms timeouts.
        /// </summary>
        public static ITransport GetTrasport(string portName, int baudrate, int stopBit, int parity, long mac = 0)
        {
            bool bres = portName == "BLE";
            ITransport serialTransport = null;

            bool isTcpIp = portName.Contains(":");
            if (isTcpIp)
            {
                string ipStr = portName.Substring(0, portName.IndexOf(":"));
                string tcpPortStr = portName.Substring(portName.IndexOf(":") + 1);

                int tcpPort = 0;
                bool parseResult = int.TryParse(tcpPortStr, out tcpPort);

                serialTransport = new TcpTransport(ipStr, tcpPort);
            }
            else if (!bres)
            {
                serialTransport = new SerialTransport(new SerialPort(portName, baudrate, (Parity)parity, 8, (StopBits)stopBit) { WriteTimeout = 500, ReadTimeout = 500 });
            }
            else
            {
                serialTransport = new BleTransport(mac);
            }

            // The transport is returned unconnected; callers do the Connect.
            return serialTransport;
        }
        /// <summary>
        /// Probes one port on a temporary transport, then tries to disconnect it and swallows any
        /// error from that. The result is true only when an id was read and a map exists for it. As
        /// a side effect the current map switches to the detected device; when no id is read, the
        /// current map stays as it was.
        /// </summary>
        public bool CheckDevice(string portName, int addrMb, int baudrate, int stopBit = 1, int parity = 0, long mac = 0)
        {
            bool bres = portName == "BLE";

            if (bres && mac == 0)
            {
                // BLE with no device address is accepted without any probe or id check.
                return true;
            }


            if (stopBit == 0) stopBit = 1;


            // GetTrasport only builds the transport; the overload below does the Connect and the
            // id check.
            ITransport serialTransport = GetTrasport(portName, baudrate, stopBit, parity, mac);
            bres = CheckDevice(addrMb, ref serialTransport);

            try
            {
                if (serialTransport.IsConnected())
                {
                    Modbus.Debug_WriteLine(serialTransport.ToString() + " Disconnect");
                    serialTransport?.Disconnect();
                }
            }
            catch (Exception)
            {
            }
            return bres;
        }

        /// <summary>
        /// Connects the given transport and leaves it open whatever the outcome, so the caller must
        /// disconnect it. When an id is read but SelectMemMap has no map for it, the result is
        /// false, yet the current device still moves to that id.
        /// </summary>
        public bool CheckDevice(int addrMb, ref ITransport serialTransport)
        {
            bool result = false;
            if (serialTransport.Connect())
            {
                Modbus.Debug_WriteLine(serialTransport.ToString() + " Connect");
                UInt16? id = MMBaseDevice.GetId(serialTransport, (uint)addrMb);
                if (id != null && SelectMemMap((DeviceId)id))//если пришел верный id-применить карту
                {
                    result = true;
                }
            }
            else
            {
                Modbus.Debug_WriteLine(serialTransport.ToString() + " Can't Connect!");
            }

            return result;
        }
        /// <summary>
        /// This Bluetooth variant differs only in its longer default timeout, 1000 ms instead of
        /// 250.
        /// </summary>
        public DevData CheckDeviceAndGetDataBluetooth(string portName, int addrMb, int baudrate, int stopBit = 1, int parity = 0, int timeoutMs = 1000)
        {
            return CheckDeviceAndGetDataCommon(true, portName, addrMb, baudrate, stopBit, parity, timeoutMs);
        }
        public DevData CheckDeviceAndGetData(string portName, int addrMb, int baudrate, int stopBit = 1, int parity = 0, int timeoutMs = 250)
        {
            return CheckDeviceAndGetDataCommon(false, portName, addrMb, baudrate, stopBit, parity, timeoutMs);
        }

        /// <summary>
        /// Resets the current map's transport, waits 20 ms, then opens its own transport in
        /// SerialTransport, identifies the device and closes that transport again. Returns null
        /// when the port does not open or no known device answers.
        /// </summary>
        public DevData CheckDeviceAndGetDataCommon(bool IsFindBluetooth, string portName, int addrMb, int baudrate, int stopBit = 1, int parity = 0, int timeoutMs = 250)
        {
            DevData result = null;

            MemoryMap_?.modbusTransport?.ResetSerial();
            Thread.Sleep(20);
            if (stopBit == 0) stopBit = 1;
            if (OpenComPort(portName, baudrate, stopBit, parity))
            {
                result = IsDefinitionDevice(addrMb, portName, baudrate, stopBit, parity, timeoutMs);
                CloseComPort();
            }

            return result;
        }
        /// <summary>
        /// Probes a TCP endpoint with Modbus address 1, stop bits 1, parity 0 and a 250 ms timeout;
        /// the 115200 baud is only recorded in the returned DevData. The stored port name is built
        /// as "ip:port", the same form SetHandlePort splits.
        /// </summary>
        public DevData CheckDeviceAndGetDataEth(string strIp, int port)
        {
            DevData result = null;
            if (OpenEth(strIp, port))
            {
                int part = 1;
                int baud = 115200;
                var portName = strIp + ":" + port;

                result = IsDefinitionDevice(part, portName, baud, 1, 0, 250);
                CloseEth();
            }

            return result;
        }
        /// <summary>
        /// Overwrites SerialTransport without closing the old value, so callers pair each open with
        /// CloseComPort. For Bluetooth, the transport's last error and profile are copied out after
        /// the connect attempt, whether or not it succeeded.
        /// </summary>
        public bool OpenComPort(string portName, int baudrate, int stopBit = 1, int parity = 0, long mac = 0)
        {
            SerialTransport = GetTrasport(portName, baudrate, stopBit, parity, mac);
            bool bres = SerialTransport.Connect();
            if (SerialTransport is BleTransport ble)
            {
                LastBleConnectError = ble.LastError;
                LastBleProfile = ble.Profile;
            }
            return bres;
        }
        /// <summary>
        /// Errors from the connection check or from Disconnect are swallowed. The field is cleared
        /// in every case, so IsDefinitionDevice has no transport until another open.
        /// </summary>
        public void CloseComPort()
        {
            try
            {
                if (SerialTransport != null && SerialTransport.IsConnected())
                {
                    SerialTransport?.Disconnect();
                    Modbus.Debug_WriteLine(SerialTransport.ToString() + " Close");
                }
            }
            catch (Exception)
            {
            }
            SerialTransport = null;
        }
        /// <summary>
        /// Needs SerialTransport opened by OpenComPort or OpenEth. It reads the device id and
        /// switches the current map to it. For each of the seven IdDevice values it handles, it
        /// reads 64 holding registers from address 256, takes the serial number from that reply at
        /// index 2, and fills FastSettings from the map's GetFastSettings. Returns null when no id
        /// is read, no branch matches, or the register read gives no reply.
        /// </summary>
        public DevData IsDefinitionDevice(int addrMb, string portName, int baudrate, int stopBit = 1, int parity = 0, int timeoutMs = 250)
        {
            DevData result = null;

            UInt16? idA = MMBaseDevice.GetId(SerialTransport, (uint)addrMb);
            // Widens the 16-bit id to uint? and keeps null as null.
            uint? idMM = idA == null ? null : (uint?)idA;

            if (idMM != null)
            {
                // Each branch calls GetMemMap with the same id. Only the first call can switch
                // maps; the later ones return the map that is already current.
                if (((MMBaseDevice)this.GetMemMap((DeviceId)idMM))?.IdDevice == 26)//IRIS-MI
                {
                    // SerialTransport is passed by ref, so the callee can change the field itself.
                    byte[] buffer = this.MemoryMap_.modbusTransport.SendRequestToPort(ref SerialTransport, (uint)addrMb, MB_Functions.MB_READ_HOLDING_REGISTERS, 256, 64, null, timeoutMs, 3);
                    if (buffer == null)
                        return null;//не нашелся

                    result = new DevData(DeviceId.ir120)
                    {
                        Id = (uint)idMM,
                        Name = "ИРИС-МИ",
                        Baudrate = baudrate,
                        AddrMb = addrMb,
                        PortName = portName,
                        Parity = parity,
                        StopBit = stopBit,
                        SerialNum = Utility.Convert.GetDWord(buffer, 2),
                    };
                    // The length of result.FastSettings drives the loop, and each slot takes the
                    // st entry at the index its matching IvaUst.FastSettings member casts to. So
                    // st must reach every such index, and IvaUst.FastSettings must be at least as
                    // long as the result array.
                    int[] st = this.MemoryMap_.GetFastSettings(ref SerialTransport, (uint)addrMb);
                    for (int i = 0; i < result.FastSettings.Length; i++)
                    {
                        result.FastSettings[i] = st[(int)IvaUst.FastSettings[i]];
                    }
                }
                else if (((MMBaseDevice)this.GetMemMap((DeviceId)idMM))?.IdDevice == 28)//IRIS-NINJA
                {
                    byte[] buffer = this.MemoryMap_.modbusTransport.SendRequestToPort(ref SerialTransport, (uint)addrMb, MB_Functions.MB_READ_HOLDING_REGISTERS, 256, 64, null, timeoutMs, 3);
                    if (buffer == null)
                        return null;//не нашелся

                    result = new DevData(DeviceId.ir125)
                    {
                        Id = (uint)idMM,
                        Name = "ИРИС-О",
                        Baudrate = baudrate,
                        AddrMb = addrMb,
                        PortName = portName,
                        Parity = parity,
                        StopBit = stopBit,
                        SerialNum = Utility.Convert.GetDWord(buffer, 2),
                    };
                    int[] st = this.MemoryMap_.GetFastSettings(ref SerialTransport, (uint)addrMb);
                    for (int i = 0; i < result.FastSettings.Length; i++)
                    {
                        // In this branch and the O2 one, settings copy by position: slot i takes
                        // st[i], so st needs at least FastSettings.Length entries.
                        result.FastSettings[i] = st[i];
                    }
                }
                else if (((MMBaseDevice)this.GetMemMap((DeviceId)idMM))?.IdDevice == 33)//IRIS-DIN
                {
                    byte[] buffer = this.MemoryMap_.modbusTransport.SendRequestToPort(ref SerialTransport, (uint)addrMb, MB_Functions.MB_READ_HOLDING_REGISTERS, 256, 64, null, timeoutMs, 3);
                    if (buffer == null)
                        return null;//не нашелся

                    result = new DevData(DeviceId.irdin)
                    {
                        Id = (uint)idMM,
                        Name = "ИРИС-DIN",
                        Baudrate = baudrate,
                        AddrMb = addrMb,
                        PortName = portName,
                        Parity = parity,
                        StopBit = stopBit,
                        SerialNum = Utility.Convert.GetDWord(buffer, 2),
                    };
                    int[] st = this.MemoryMap_.GetFastSettings(ref SerialTransport, (uint)addrMb);
                    for (int i = 0; i < result.FastSettings.Length; i++)
                    {
                        result.FastSettings[i] = st[(int)IrisDinUst.FastSettings[i]];
                    }
                }
                else if (((MMBaseDevice)this.GetMemMap((DeviceId)idMM))?.IdDevice == 29)//IRIS-120
                {
                    byte[] buffer = this.MemoryMap_.modbusTransport.SendRequestToPort(ref SerialTransport, (uint)addrMb, MB_Functions.MB_READ_HOLDING_REGISTERS, 256, 64, null, timeoutMs, 3);
                    if (buffer == null)
                        return null;//не нашелся

                    result = new DevData(DeviceId.ir129)
                    {
                        Id = (uint)idMM,
                        Name = "ИРИС-120",
                        Baudrate = baudrate,
                        AddrMb = addrMb,
                        PortName = portName,
                        Parity = parity,
                        StopBit = stopBit,
                        SerialNum = Utility.Convert.GetDWord(buffer, 2),
                    };
                    int[] st = this.MemoryMap_.GetFastSettings(ref SerialTransport, (uint)addrMb);
                    for (int i = 0; i < result.FastSettings.Length; i++)
                    {
                        result.FastSettings[i] = st[(int)Iris120Ust.FastSettings[i]];
                    }
                }
                else if (((MMBaseDevice)this.GetMemMap((DeviceId)idMM))?.IdDevice == 31)//IRIS BASE
                {
                    byte[] buffer = this.MemoryMap_.modbusTransport.SendRequestToPort(ref SerialTransport, (uint)addrMb, MB_Functions.MB_READ_HOLDING_REGISTERS, 256, 64, null, timeoutMs, 3);
                    if (buffer == null)
                        return null;//не нашелся

                    result = new DevData(DeviceId.ir306)
                    {
                        Id = (uint)idMM,
                        Name = "ИРИС-96",
                        Baudrate = baudrate,
                        AddrMb = addrMb,
                        PortName = portName,
                        Parity = parity,
                        StopBit = stopBit,
                        SerialNum = Utility.Convert.GetDWord(buffer, 2),
                    };
                    int[] st = this.MemoryMap_.GetFastSettings(ref SerialTransport, (uint)addrMb);
                    for (int i = 0; i < result.FastSettings.Length; i++)
                    {
                        result.FastSettings[i] = st[(int)IrisBaseUst.FastSettings[i]];
                    }
                }
                else if (((MMBaseDevice)this.GetMemMap((DeviceId)idMM))?.IdDevice == 30)//IRIS O2
                {
                    byte[] buffer = this.MemoryMap_.modbusTransport.SendRequestToPort(ref SerialTransport, (uint)addrMb, MB_Functions.MB_READ_HOLDING_REGISTERS, 256, 64, null, timeoutMs, 3);
                    if (buffer == null)
                        return null;//не нашелся

                    result = new DevData(DeviceId.ir096)
                    {
                        Id = (uint)idMM,
                        Name = "ИРИС-О2",
                        Baudrate = baudrate,
                        AddrMb = addrMb,
                        PortName = portName,
                        Parity = parity,
                        StopBit = stopBit,
                        SerialNum = Utility.Convert.GetDWord(buffer, 2),
                    };
                    int[] st = this.MemoryMap_.GetFastSettings(ref SerialTransport, (uint)addrMb);
                    for (int i = 0; i < result.FastSettings.Length; i++)
                    {
                        result.FastSettings[i] = st[i];
                    }
                }
                else if (((MMBaseDevice)this.GetMemMap((DeviceId)idMM))?.IdDevice == 35)//IRIS SOPT
                {
                    byte[] buffer = this.MemoryMap_.modbusTransport.SendRequestToPort(ref SerialTransport, (uint)addrMb, MB_Functions.MB_READ_HOLDING_REGISTERS, 256, 64, null, timeoutMs, 3);
                    if (buffer == null)
                        return null;//не нашелся

                    result = new DevData(DeviceId.irsopt)
                    {
                        Id = (uint)idMM,
                        Name = "ИРИС-СОПТ",
                        Baudrate = baudrate,
                        AddrMb = addrMb,
                        PortName = portName,
                        Parity = parity,
                        StopBit = stopBit,
                        SerialNum = Utility.Convert.GetDWord(buffer, 2),
                    };
                    int[] st = this.MemoryMap_.GetFastSettings(ref SerialTransport, (uint)addrMb);
                    for (int i = 0; i < result.FastSettings.Length; i++)
                    {
                        result.FastSettings[i] = st[(int)IrisSoptUst.FastSettings[i]];
                    }
                }
            }
            return result;
        }



        /// <summary>
        /// Overload used by OpenEth; builds an unconnected TCP transport.
        /// </summary>
        public static ITransport GetTrasport(string ipStr, int tcpPort)
        {
            return new TcpTransport(ipStr, tcpPort);
        }
        /// <summary>
        /// Opens the client's probe transport over TCP and logs on success; like OpenComPort, it
        /// overwrites SerialTransport without closing the old value.
        /// </summary>
        public bool OpenEth(string ipStr, int tcpPort)
        {
            SerialTransport = GetTrasport(ipStr, tcpPort);
            if (SerialTransport.Connect())
            {
                Modbus.Debug_WriteLine(SerialTransport.ToString() + " Open");
                return true;
            }
            return false;
        }
        /// <summary>
        /// TCP goes through the same close path as serial, since both live in SerialTransport.
        /// </summary>
        public void CloseEth()
        {
            CloseComPort();
        }
    }
}
