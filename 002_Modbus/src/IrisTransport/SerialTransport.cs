/*
 * Wraps a SerialPort supplied by the caller for Modbus RTU. Connect opens the port, and Read turns
 * a read timeout into 0. A static list tells which COM names belong to the Bluetooth serial
 * driver. UpdateBtSerialPortList rebuilds that list from the registry, and btLock guards it for
 * IsBtSerialPort.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace IrisTransport
{
    /// <summary>
    /// Modbus RTU over a serial port (USB or Bluetooth serial).
    /// </summary>
    public class SerialTransport : ITransport
    {
        private static readonly object btLock = new object();
        /// <summary>
        /// The whole list is replaced under btLock, never edited in place, so readers always see a
        /// complete list.
        /// </summary>
        private static List<string> btSerialPorts = new List<string>();
        private readonly SerialPort port;

        public SerialTransport(SerialPort serialPort)
        {
            port = serialPort;
        }

        public TransportType Type => TransportType.Serial;

        public SerialPort Port => port;

        /// <summary>
        /// Re-reads which COM ports belong to the Bluetooth serial driver (SERIALCOMM entries of BthModem devices).
        /// </summary>
        public static void UpdateBtSerialPortList()
        {
            var list = new List<string>();
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM"))
                {
                    if (key != null)
                    {
                        foreach (var name in key.GetValueNames())
                        {
                            // Only value names containing BthModem count. Their values are the
                            // port names, such as COM5.
                            if (name.IndexOf("BthModem", StringComparison.OrdinalIgnoreCase) >= 0)
                                list.Add(key.GetValue(name)?.ToString());
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // This assignment runs even after a registry error, so a failure leaves an empty list.
            lock (btLock)
                btSerialPorts = list;
        }

        public static bool IsBtSerialPort(string portName)
        {
            lock (btLock)
                return btSerialPorts.Contains(portName);
        }

        public bool Connect()
        {
            try
            {
                if (!port.IsOpen)
                    port.Open();
                // Checks IsOpen again so the result is the real state after Open.
                return port.IsOpen;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Disconnect()
        {
            port.Close();
        }

        public bool IsConnected()
        {
            return port.IsOpen;
        }

        public void DiscardInBuffer()
        {
            port.DiscardInBuffer();
        }

        public void Write(byte[] data)
        {
            port.Write(data, 0, data.Length);
        }

        public int Read(byte[] buffer, int offset, int count, int timeoutMs)
        {
            // Set on every call because each exchange may pass a different timeout.
            port.ReadTimeout = timeoutMs;
            try
            {
                return port.Read(buffer, offset, count);
            }
            catch (TimeoutException)
            {
                // A timeout becomes 0, the ITransport signal for no data.
                return 0;
            }
        }

        public override string ToString()
        {
            return port.PortName;
        }
    }
}
