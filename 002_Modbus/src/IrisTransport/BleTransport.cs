/*
 * Opens a Bluetooth LE device by its address, finds the RX and TX characteristics of the UART
 * service, and subscribes to TX notifications. Requests are written to RX; replies come back as
 * notifications. The notification handler and Read share the received queue. Both lock on the
 * queue, and the handler pulses it to wake a waiting Read. Connect must succeed before Write,
 * because rx stays null until then.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace IrisTransport
{
    /// <summary>
    /// Modbus RTU over Bluetooth LE: the device's serial-over-GATT service (Nordic UART profile);
    /// requests go to the RX characteristic, replies come as notifications of the TX one.
    /// </summary>
    public class BleTransport : ITransport
    {
        private static readonly Guid UartService = new Guid("6E400001-B5A3-F393-E0A9-E50E24DCCA9E");
        private static readonly Guid UartRx = new Guid("6E400002-B5A3-F393-E0A9-E50E24DCCA9E");
        private static readonly Guid UartTx = new Guid("6E400003-B5A3-F393-E0A9-E50E24DCCA9E");
        private const string UartProfile = "NUS";

        /// <summary>
        /// The Bluetooth address. It is cast to ulong for the lookup and printed as 12 hex digits.
        /// </summary>
        private readonly long mac;
        /// <summary>
        /// Holds notification bytes that Read has not taken yet. It is also the lock and monitor
        /// object that the handler and Read share.
        /// </summary>
        private readonly Queue<byte> received = new Queue<byte>();
        private BluetoothLEDevice device;
        private GattCharacteristic rx;
        private GattCharacteristic tx;

        public BleTransport(long mac)
        {
            this.mac = mac;
        }

        public TransportType Type => TransportType.Ble;
        public string LastError { get; private set; }
        public string Profile { get; private set; }

        public bool Connect()
        {
            // rx is left set only after every step below succeeds; each failure path clears it
            // through Disconnect.
            if (IsConnected())
                return true;
            try
            {
                // Blocks the calling thread on the WinRT lookup. A null result means no device
                // answers at that address.
                device = BluetoothLEDevice.FromBluetoothAddressAsync((ulong)mac).GetAwaiter().GetResult();
                if (device == null)
                {
                    LastError = "устройство не найдено";
                    return false;
                }
                var service = device.GetGattService(UartService);
                if (service == null)
                {
                    LastError = "нет сервиса " + UartProfile;
                    // Disposes the device so a failed Connect leaves nothing half-open and
                    // IsConnected stays false.
                    Disconnect();
                    return false;
                }
                var rxList = service.GetCharacteristics(UartRx);
                var txList = service.GetCharacteristics(UartTx);
                if (rxList.Count == 0 || txList.Count == 0)
                {
                    LastError = "нет характеристик " + UartProfile;
                    Disconnect();
                    return false;
                }
                rx = rxList[0];
                tx = txList[0];
                // The handler is attached before notifications are enabled, so bytes that arrive
                // right after enabling reach the queue.
                tx.ValueChanged += Tx_ValueChanged;
                // Writing Notify to the client configuration descriptor makes the device push TX
                // changes. Without it, no reply arrives.
                var status = tx.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify).GetAwaiter().GetResult();
                if (status != GattCommunicationStatus.Success)
                {
                    LastError = "подписка не принята: " + status;
                    Disconnect();
                    return false;
                }
                Profile = UartProfile;
                LastError = null;
                return true;
            }
            catch (Exception e)
            {
                LastError = e.Message;
                Disconnect();
                return false;
            }
        }

        private void Tx_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            // A notification may carry only part of a Modbus reply. Bytes are appended in arrival
            // order, and ReadExact in the request layer gathers a whole frame.
            byte[] data = args.CharacteristicValue.ToArray();
            lock (received)
            {
                foreach (var b in data)
                    received.Enqueue(b);
                // Wakes a Read blocked in Monitor.Wait on the same queue.
                Monitor.PulseAll(received);
            }
        }

        public void Disconnect()
        {
            // Detaching stops a dropped characteristic from feeding the queue. Stale bytes are
            // cleared by DiscardInBuffer before the next exchange.
            if (tx != null)
                tx.ValueChanged -= Tx_ValueChanged;
            rx = null;
            tx = null;
            device?.Dispose();
            device = null;
        }

        public bool IsConnected()
        {
            return rx != null;
        }

        public void DiscardInBuffer()
        {
            lock (received)
                received.Clear();
        }

        public void Write(byte[] data)
        {
            // Any status other than Success throws. Exchange catches the exception and counts the
            // try as failed.
            var status = rx.WriteValueAsync(data.AsBuffer()).GetAwaiter().GetResult();
            if (status != GattCommunicationStatus.Success)
                throw new InvalidOperationException("BLE: " + status);
        }

        public int Read(byte[] buffer, int offset, int count, int timeoutMs)
        {
            lock (received)
            {
                // Waits only on an empty queue. Wait releases the lock so the handler can enqueue,
                // and it returns on a pulse or after timeoutMs. After a timeout with nothing
                // queued, the loop copies nothing and 0 is returned, which ReadExact takes as no
                // answer.
                if (received.Count == 0)
                    Monitor.Wait(received, timeoutMs);
                int n = 0;
                while (n < count && received.Count > 0)
                    buffer[offset + n++] = received.Dequeue();
                return n;
            }
        }

        public override string ToString()
        {
            // For example, mac 0x1A2B3C4D5E6F gives "BLE 1A2B3C4D5E6F".
            return "BLE " + mac.ToString("X12");
        }
    }
}
