/*
 * Static helpers around a SerialPort the caller creates: open configures and opens it, write and
 * the read methods move data, and read_from_serial_until_prompt feeds bytes one at a time through
 * a line-based state machine until a prompt appears. The I/O helpers catch every exception and
 * report it through their result, which is false, 0, an empty string or a partial count. Timeouts
 * set in open govern later calls. The two line helpers change DTR or RTS and then block for 100
 * ms.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace ComHelper
{
    public class ComPortHelper
    {
        /// <summary>
        /// These are shared by every port and every call: DBG_WR is checked by the writes, DBG_RD
        /// by the reads, and DBG_HEX_FORMAT picks the branch taken.
        /// </summary>
        public static bool DBG_WR = false;
        public static bool DBG_RD = false;
        public static bool DBG_HEX_FORMAT = true;

        /// <summary>
        /// Fixes 8 data bits and applies the rest, with defaults of 115200 baud, no parity, one
        /// stop bit, and DTR and RTS off; returns false on any exception, such as an unknown or
        /// busy port name.
        /// </summary>
        public static bool open(string portName, SerialPort comPort, int baudRate = 115200, bool dtr = false, bool rts = false, Parity parity = Parity.None, StopBits stopBits = StopBits.One)
        {
            try
            {
                comPort.PortName = portName;
                comPort.BaudRate = baudRate;
                comPort.Parity = parity;
                comPort.StopBits = stopBits;
                comPort.DataBits = 8;
                comPort.DtrEnable = dtr;
                comPort.RtsEnable = rts;
                
                // With these limits ReadByte waits at most 3000 ms, and a stalled write throws
                // after 250 ms, which write reports as 0.
                comPort.ReadTimeout = 3000;
                comPort.WriteTimeout = 250;

                comPort.Open();
                if (comPort.IsOpen)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
            }

            return false;
        }

        /// <summary>
        /// Exceptions from Close or Dispose are caught, so this method never throws.
        /// </summary>
        public static void close(SerialPort comPort)
        {
            try
            {
                comPort.Close();
                comPort.Dispose();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Drops unread received bytes so that a following read or prompt wait sees only data that
        /// arrives afterwards.
        /// </summary>
        public static void discard(SerialPort comPort)
        {
            try
            {
                comPort.DiscardInBuffer();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns str.Length, a count of UTF-16 characters rather than bytes sent, or 0 when Write
        /// throws, as on the write timeout or a null string.
        /// </summary>
        public static int write(SerialPort com_port, string str)
        {
            try
            {
                com_port.Write(str);

                if (DBG_WR)
                {
                    if (DBG_HEX_FORMAT)
                    {
                        byte[] buffer = Encoding.UTF8.GetBytes(str);
                    }
                }
            }
            catch (Exception ex)
            {
                return 0;
            }

            return str.Length;
        }

        /// <summary>
        /// Returns len, or 0 on any exception, including a len larger than the buffer.
        /// </summary>
        public static int write(SerialPort com_port, byte[] buffer, int len)
        {
            try
            {
                com_port.Write(buffer, 0, len);

                if (DBG_WR)
                {
                    if (DBG_HEX_FORMAT)
                    {
                        byte[] new_buffer = new byte[len];
                        Array.Copy(buffer, new_buffer, len);
                    }
                    else
                    {
                        for (int i = 0; i < len; i++)
                        {
                            if (buffer[i] >= 32 && buffer[i] <= 126)
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return 0;
            }

            return len;
        }

        public static string readExisting(SerialPort com_port)
        {
            string str = "";
            try
            {
                str = com_port.ReadExisting();

                if (DBG_RD && str.Length > 0 && DBG_HEX_FORMAT)
                {
                    byte[] buffer = Encoding.UTF8.GetBytes(str);
                }
            }
            catch (Exception ex)
            { }

            return str;
        }

        /// <summary>
        /// Gathers up to len bytes from offset 0 until len is reached, timeout_ms has passed or a
        /// read throws, and returns the count stored. Example: with len 10, 4 bytes waiting and
        /// then 6 more, it stores 4 at offset 0, then 6 at offset 4, and returns 10.
        /// </summary>
        public static int read(SerialPort com_port, byte[] buffer, int len, int timeout_ms)
        {
            DateTime start_time = DateTime.Now;
            int bytes_read = 0;
            bool beginOut = false;

            while (bytes_read < len)
            {
                try
                {
                    // Asking for at most BytesToRead keeps Read from blocking; with nothing
                    // waiting the count is 0 and the loop simply polls again.
                    int res = com_port.Read(buffer, bytes_read, Math.Min(com_port.BytesToRead, len - bytes_read));

                    if (DBG_RD && res > 0)
                    {
                        if (!beginOut)
                            beginOut = true;

                        if (DBG_HEX_FORMAT)
                        {
                            byte[] new_buffer = new byte[res];
                            Array.Copy(buffer, bytes_read, new_buffer, 0, res);
                        }
                        else
                        {
                            for (int i = bytes_read; i < bytes_read + res; i++)
                            {
                                if (char.IsControl((char)buffer[i]))
                                    char.IsWhiteSpace((char)buffer[i]);
                            }
                        }
                    }

                    bytes_read += res;
                }
                catch (Exception ex)
                {
                    break;
                }

                // The deadline counts from the start of the call, not from the last byte, so even
                // a steady slow stream ends with a partial count.
                TimeSpan diff = DateTime.Now - start_time;

                if (diff.TotalMilliseconds >= timeout_ms)
                {
                    break;
                }
            }

            return bytes_read;
        }

        private enum BtldrParseState
        {
            WAIT_CR,
            WAIT_LF,
            WAIT_PREFIX,
            PROMPT_FOUND,
            MSG_FOUND,
            LOG_FOUND,
        }

        /// <summary>
        /// Returns true only when a line after CR LF starts with prompt_symbol followed by a space;
        /// returns false on timeout, on a read error, or once max_num_lines '*' lines have ended.
        /// Example with '$': CR, LF, '$' and a space move through WAIT_CR, WAIT_LF, WAIT_PREFIX and
        /// PROMPT_FOUND, then return true.
        /// </summary>
        public static bool read_from_serial_until_prompt(SerialPort com_port, char prompt_symbol = '$', int max_num_lines = 0, int timeout_ms = 3000)
        {
            List<string> lines = new List<string>();
            int msg_lines = 0;

            // A prompt must follow a CR LF read during this call, so a prompt at the very first
            // byte read is not matched.
            BtldrParseState state = BtldrParseState.WAIT_CR;
            StringBuilder sb = new StringBuilder();

            bool isCom_port = false;
            DateTime start_time = DateTime.Now;

            while (true)
            {
                // The deadline is checked only between bytes; a silent line ends instead in
                // ReadByte's TimeoutException after ReadTimeout (3000 ms when set by open), even
                // if timeout_ms is longer.
                TimeSpan diff = DateTime.Now - start_time;

                if (diff.TotalMilliseconds >= timeout_ms)
                {
                    return false;
                }

                byte b;
                try
                {
                    b = (byte)com_port.ReadByte();
                }
                catch (Exception ex)
                {
                    // some error reading from serial port
                    return false;
                }

                if (state == BtldrParseState.WAIT_CR)
                {
                    if (b == 13) // CR
                    {
                        state = BtldrParseState.WAIT_LF;
                    }
                }
                else if (state == BtldrParseState.WAIT_LF)
                {
                    // A repeated CR keeps waiting for LF, so CR CR LF still ends a line.
                    if (b == 10) // LF
                    {
                        state = BtldrParseState.WAIT_PREFIX;
                    }
                    else if (b != 13) // CR
                    {
                        state = BtldrParseState.WAIT_CR;
                    }
                }
                else if (state == BtldrParseState.WAIT_PREFIX)
                {
                    // The prompt symbol is tested before '*' and '>', so a prompt_symbol equal to
                    // either makes such lines prompt candidates.
                    if (b == prompt_symbol)
                    {
                        state = BtldrParseState.PROMPT_FOUND;
                    }
                    else if (b == '*') // message with '*' prefix
                    {
                        sb.Clear();

                        sb.Append(b);

                        state = BtldrParseState.MSG_FOUND;
                    }
                    else if (b == '>') // message with '>' prefix
                    {
                        sb.Clear();

                        sb.Append(b);

                        state = BtldrParseState.LOG_FOUND;
                    }
                    else
                    {
                        // no prefix - no prompt - just data
                        state = BtldrParseState.WAIT_CR;
                    }
                }
                else if (state == BtldrParseState.PROMPT_FOUND)
                {
                    // Without the trailing space the prompt symbol is treated as plain data.
                    if (b == 32) // space
                    {
                        return true; // break on prompt found
                    }
                    else
                    {
                        // no space after prompt - no prompt - just data
                        state = BtldrParseState.WAIT_CR;
                    }
                }
                else if (state == BtldrParseState.MSG_FOUND)
                {
                    // CR indicates end-of-line
                    if (b == 13)
                    {
                        lines.Add(sb.ToString());

                        // A max_num_lines of 0 means no limit; with 2, the second finished '*'
                        // line returns false.
                        if (max_num_lines > 0
                            && ++msg_lines == max_num_lines)
                        {
                            return false; // break on max number of lines is reached
                        }

                        sb.Clear();

                        state = BtldrParseState.WAIT_LF;
                    }
                    else
                    {
                        sb.Append(b);
                    }
                }
                else if (state == BtldrParseState.LOG_FOUND)
                {
                    // CR indicates end-of-message
                    if (b == 13)
                    {
                        // Lines starting with '>' end the same way but do not count toward
                        // max_num_lines.
                        lines.Add(sb.ToString());

                        sb.Clear();

                        state = BtldrParseState.WAIT_LF;
                    }
                }

                if (DBG_RD)
                {
                    if (!isCom_port)
                    {
                        isCom_port = true;
                    }
                }
            }
        }

        /// <summary>
        /// DTR is set opposite to the flag, so true turns it off; the sleep then blocks the caller
        /// for 100 ms.
        /// </summary>
        public static void FTDI_setStm32BootloaderMode(SerialPort com_port, Boolean isStm32Bootloader)
        {
            com_port.DtrEnable = !isStm32Bootloader;

            Thread.Sleep(100);
        }

        /// <summary>
        /// RTS follows isDisable directly, so true turns it on, and the caller then blocks for 100
        /// ms.
        /// </summary>
        public static void FTDI_setRest(SerialPort com_port, Boolean isDisable)
        {
            com_port.RtsEnable = isDisable;

            Thread.Sleep(100);
        }
    }
}
