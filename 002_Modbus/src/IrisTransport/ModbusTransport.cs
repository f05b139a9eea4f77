/*
 * Builds Modbus requests for one transport and device address, and reduces the replies to their
 * data. SendRequestToPort builds register PDUs and SendFileRequest builds file-service PDUs. Both
 * go through Exchange, which holds a mutex across connecting, the retry loop and reply parsing.
 * Exchange chooses the framing by transport type: ExchangeTcp wraps the PDU in an MBAP header with
 * a transaction id, and ExchangeRtu adds the address and CRC and works out the reply length from
 * the function code. The transport, address, transaction counter and mutex are state shared by
 * every call.
 */
using Modbus.Utility;
using System;
using System.Threading;

namespace IrisTransport
{
    /// <summary>
    /// The request layer of a memory map: one transport and the Modbus address of the device.
    /// Frames requests as Modbus TCP (MBAP header) on Ethernet and as Modbus RTU with its CRC
    /// on serial and Bluetooth, and returns the data of the reply or null.
    /// </summary>
    public class ModbusTransport
    {
        /// <summary>
        /// The limit for each Read inside ReadExact, so a whole reply may take several times this
        /// long.
        /// </summary>
        public const int DefaultTimeoutMs = 500;
        public const int DefaultTries = 3;

        private ITransport transport;
        private uint addrMb;
        /// <summary>
        /// Incremented for each TCP request and wraps from 65535 to 0. A reply is matched to its
        /// request by this value.
        /// </summary>
        private ushort transactionId;
        /// <summary>
        /// Serialises exchanges between threads. The thread that waited on it releases it in
        /// Exchange's finally.
        /// </summary>
        private readonly Mutex mutex = new Mutex();

        public uint AddrMb => addrMb;

        /// <summary>
        /// The previous transport is closed first, so two links are never left open through this
        /// object.
        /// </summary>
        public void SetSerial(ITransport serialTransport, uint addr)
        {
            ResetSerial();
            transport = serialTransport;
            addrMb = addr;
        }

        public void SetAddrMb(uint addr)
        {
            addrMb = addr;
        }

        /// <summary>Closes and drops the transport.</summary>
        public void ResetSerial()
        {
            try
            {
                // Errors while closing are swallowed so the transport is still dropped.
                if (transport != null && transport.IsConnected())
                    transport.Disconnect();
            }
            catch (Exception)
            {
            }
            transport = null;
        }

        public bool SerialIsOpen()
        {
            return transport != null && transport.IsConnected();
        }

        public void ReleaseMutex()
        {
            try
            {
                // ReleaseMutex throws ApplicationException when the calling thread does not own
                // the mutex. That exception is ignored, so a call without a matching wait does
                // nothing.
                mutex.ReleaseMutex();
            }
            catch (ApplicationException)
            {
            }
        }

        public TransportType GetTransportType()
        {
            return transport?.Type ?? TransportType.Null;
        }

        public System.IO.Ports.SerialPort GetSerialPort()
        {
            // Only a SerialTransport exposes a port; every other link gives null.
            return (transport as SerialTransport)?.Port;
        }

        public bool IsTransportType_Eth()
        {
            return GetTransportType() == TransportType.Eth;
        }

        public byte[] SendRequest(MB_Functions mB_Functions, ushort addrMM, int count, ushort[] val = null, int timeoutMs = DefaultTimeoutMs, int tries = DefaultTries)
        {
            return SendRequestToPort(ref transport, addrMb, mB_Functions, addrMM, (ushort)count, val, timeoutMs, tries);
        }

        /// <summary>
        /// Register functions: a read returns the register bytes, a write returns the echoed
        /// start and count. An exception reply, a broken frame or no answer gives null.
        /// </summary>
        public byte[] SendRequestToPort(ref ITransport port, uint addr, MB_Functions fn, ushort start, ushort count, ushort[] data, int timeoutMs, int tries)
        {
            byte[] pdu;
            switch (fn)
            {
                case MB_Functions.MB_WRITE_SINGLE_REGISTER:
                    // Function 06 puts the value where a count would go. For example, start 10 and
                    // value 500 give 06 00 0A 01 F4.
                    pdu = new byte[] { (byte)fn, (byte)(start >> 8), (byte)start, (byte)(data[0] >> 8), (byte)data[0] };
                    break;
                case MB_Functions.MB_WRITE_MULTIPLE_REGISTERS:
                    // The PDU is fn, start, count, byte count, then the values high byte first.
                    // For example, count 2 gives 6 + 4 = 10 bytes with pdu[5] = 4. data must hold
                    // count values.
                    pdu = new byte[6 + count * 2];
                    pdu[5] = (byte)(count * 2);
                    for (int i = 0; i < count; i++)
                    {
                        pdu[6 + i * 2] = (byte)(data[i] >> 8);
                        pdu[7 + i * 2] = (byte)data[i];
                    }
                    break;
                default:
                    // Reads, like any other function here, send only fn, start and count.
                    pdu = new byte[5];
                    break;
            }
            pdu[0] = (byte)fn;
            if (fn != MB_Functions.MB_WRITE_SINGLE_REGISTER)
            {
                pdu[1] = (byte)(start >> 8);
                pdu[2] = (byte)start;
                pdu[3] = (byte)(count >> 8);
                pdu[4] = (byte)count;
            }
            byte[] reply = Exchange(ref port, addr, pdu, timeoutMs, tries);
            if (reply == null)
                return null;
            if (fn == MB_Functions.MB_READ_HOLDING_REGISTERS || fn == MB_Functions.MB_READ_INPUT_REGISTERS)
            {
                // The byte count must match the request and the reply length must be exact. A read
                // of 3 registers expects [03][06] plus 6 data bytes.
                if (reply.Length < 2 || reply[1] != count * 2 || reply.Length != 2 + count * 2)
                    return null;
                return Sub(reply, 2, count * 2);
            }
            // A write returns its echo without the function byte.
            return Sub(reply, 1, reply.Length - 1);
        }

        /// <summary>
        /// A function of the device's file service: sends [fn][length][payload] and returns the
        /// payload of the reply, or null.
        /// </summary>
        public byte[] SendFileRequest(byte[] payload, int timeoutMs, int tries)
        {
            // The file PDU is [41][n][payload]. The reply must have the same shape; for example,
            // [41][03][a b c] returns [a b c].
            byte[] pdu = new byte[payload.Length + 2];
            pdu[0] = (byte)MB_Functions.MB_FILE;
            pdu[1] = (byte)payload.Length;
            Array.Copy(payload, 0, pdu, 2, payload.Length);
            byte[] reply = Exchange(ref transport, addrMb, pdu, timeoutMs, tries);
            if (reply == null || reply.Length < 2 || reply[1] != reply.Length - 2)
                return null;
            return Sub(reply, 2, reply.Length - 2);
        }

        private byte[] Exchange(ref ITransport port, uint addr, byte[] pdu, int timeoutMs, int tries)
        {
            // With no transport set, the call fails at once without taking the mutex.
            if (port == null)
                return null;
            // Held across every try, so one caller's retries and reply parsing never interleave
            // with another caller's.
            mutex.WaitOne();
            try
            {
                for (int t = 0; t < tries; t++)
                {
                    try
                    {
                        // Connects lazily on each try. A failed Connect ends the exchange without
                        // further tries.
                        if (!port.IsConnected() && !port.Connect())
                            return null;
                        // Drops stale bytes, such as a late reply to an earlier timed-out try,
                        // before sending.
                        port.DiscardInBuffer();
                        byte[] reply = port.Type == TransportType.Eth
                            ? ExchangeTcp(port, (byte)addr, pdu, timeoutMs)
                            : ExchangeRtu(port, (byte)addr, pdu, timeoutMs);
                        // No reply or a broken reply: the request is sent again.
                        if (reply == null)
                            continue;
                        // An exception reply sets the top bit of the function code, for example
                        // 0x83 for a failed read. It ends the exchange without a retry.
                        if ((reply[0] & 0x80) != 0)
                        {
                            global::Modbus.Modbus.Debug_WriteLine(port + " exception " + (reply.Length > 1 ? reply[1] : 0) + " on function " + pdu[0]);
                            return null;
                        }
                        // A reply to another function is ignored and the request is sent again.
                        if (reply[0] != pdu[0])
                            continue;
                        return reply;
                    }
                    catch (Exception e)
                    {
                        // A transport error is logged and counts as one failed try.
                        global::Modbus.Modbus.Debug_WriteLine(port + " " + e.Message);
                    }
                }
                return null;
            }
            finally
            {
                ReleaseMutex();
            }
        }

        private byte[] ExchangeTcp(ITransport port, byte addr, byte[] pdu, int timeoutMs)
        {
            ushort tid = ++transactionId;
            byte[] frame = new byte[7 + pdu.Length];
            frame[0] = (byte)(tid >> 8);
            frame[1] = (byte)tid;
            // The MBAP length counts the unit id plus the PDU, and bytes 2 and 3 stay 0. A 5-byte
            // read PDU gives length 6 and a 12-byte frame.
            frame[4] = (byte)((pdu.Length + 1) >> 8);
            frame[5] = (byte)(pdu.Length + 1);
            frame[6] = addr;
            Array.Copy(pdu, 0, frame, 7, pdu.Length);
            port.Write(frame);

            byte[] head = new byte[7];
            while (true)
            {
                if (!ReadExact(port, head, 0, 7, timeoutMs))
                    return null;
                int len = (head[4] << 8) | head[5];
                // len includes the unit id, so a value of at least 2 means a function byte
                // follows. The upper bound limits the body buffer.
                if (len < 2 || len > 254)
                    return null;
                byte[] body = new byte[len - 1];
                if (!ReadExact(port, body, 0, body.Length, timeoutMs))
                    return null;
                // A late answer to an earlier try is skipped.
                if (((head[0] << 8) | head[1]) != tid)
                    continue;
                // A reply with the right transaction id but another unit gives null, and Exchange
                // tries again.
                return head[6] == addr ? body : null;
            }
        }

        private byte[] ExchangeRtu(ITransport port, byte addr, byte[] pdu, int timeoutMs)
        {
            // The frame is address, PDU and 2 CRC bytes, so a 5-byte read PDU makes an 8-byte
            // frame.
            byte[] frame = new byte[pdu.Length + 3];
            frame[0] = addr;
            Array.Copy(pdu, 0, frame, 1, pdu.Length);
            AddCrc(frame);
            port.Write(frame);

            // 260 bytes covers the largest reply this method reads: 5 + 255.
            byte[] buf = new byte[260];
            if (!ReadExact(port, buf, 0, 3, timeoutMs))
                return null;
            int total;
            byte fn = buf[1];
            // An exception reply is address, code, exception number and CRC: 5 bytes. A write echo
            // is address, fn, 4 bytes and CRC: 8 bytes. Any other reply carries a byte count, so
            // reading 3 registers (byte count 6) totals 11.
            if ((fn & 0x80) != 0)
                total = 5;
            else if (fn == (byte)MB_Functions.MB_WRITE_SINGLE_REGISTER || fn == (byte)MB_Functions.MB_WRITE_MULTIPLE_REGISTERS)
                total = 8;
            else
                total = 5 + buf[2];
            if (!ReadExact(port, buf, 3, total - 3, timeoutMs))
                return null;
            if (!Crc.crcCheck(buf, 0, total))
            {
                global::Modbus.Modbus.Debug_WriteLine(port + " CRC error");
                return null;
            }
            if (buf[0] != addr)
                return null;
            // Removes the address and CRC, leaving the function byte first, as Exchange expects.
            return Sub(buf, 1, total - 3);
        }

        private static void AddCrc(byte[] frame)
        {
            // The CRC is stored low byte first, unlike the register data.
            ushort crc = Crc.CRC16(frame, 0, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
        }

        private static bool ReadExact(ITransport port, byte[] buf, int offset, int count, int timeoutMs)
        {
            while (count > 0)
            {
                // Read may return fewer bytes than asked for, so this loops. Each call gets its
                // own full timeoutMs.
                int n = port.Read(buf, offset, count, timeoutMs);
                // 0 means nothing arrived within timeoutMs, and the whole read fails.
                if (n <= 0)
                    return false;
                offset += n;
                count -= n;
            }
            return true;
        }

        private static byte[] Sub(byte[] data, int index, int length)
        {
            byte[] r = new byte[length];
            Array.Copy(data, index, r, 0, length);
            return r;
        }

        public override string ToString()
        {
            return transport?.ToString() ?? "";
        }
    }
}
