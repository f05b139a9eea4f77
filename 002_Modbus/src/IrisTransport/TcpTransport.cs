/*
 * Opens a TCP connection to ip:port, limiting the connect to ConnectTimeoutMs with a non-blocking
 * connect and a poll, then uses the blocking stream. Read polls for readability with the caller's
 * timeout. A 0-byte read after a successful poll means the peer closed, so the connection is
 * dropped and the next exchange reconnects.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace IrisTransport
{
    /// <summary>
    /// Modbus TCP to ip:port.
    /// </summary>
    public class TcpTransport : ITransport
    {
        private const int ConnectTimeoutMs = 1000;
        private readonly string ip;
        private readonly int port;
        private TcpClient client;
        private NetworkStream stream;

        public TcpTransport(string ip, int port)
        {
            this.ip = ip;
            this.port = port;
        }

        public TransportType Type => TransportType.Eth;

        public bool Connect()
        {
            if (IsConnected())
                return true;
            try
            {
                client = new TcpClient();
                Socket socket = client.Client;
                // Non-blocking mode makes Connect return at once, leaving Poll to bound the wait.
                socket.Blocking = false;
                try
                {
                    socket.Connect(ip, port);
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.WouldBlock || e.SocketErrorCode == SocketError.InProgress)
                {
                }
                // Poll takes microseconds, so 1000 ms becomes 1,000,000. The connection counts as
                // made only when the socket is both writable and Connected.
                if (!socket.Poll(ConnectTimeoutMs * 1000, SelectMode.SelectWrite) || !socket.Connected)
                {
                    Disconnect();
                    return false;
                }
                // Switches back to blocking mode for the stream's reads and writes.
                socket.Blocking = true;
                // Sends the small request frames at once instead of holding them back.
                client.NoDelay = true;
                stream = client.GetStream();
                return true;
            }
            catch (Exception)
            {
                Disconnect();
                return false;
            }
        }

        public void Disconnect()
        {
            stream = null;
            client?.Close();
            client = null;
        }

        public bool IsConnected()
        {
            return client != null && client.Connected;
        }

        public void DiscardInBuffer()
        {
            var buf = new byte[256];
            // Drops only bytes that have already arrived; it never waits.
            while (stream != null && stream.DataAvailable)
                stream.Read(buf, 0, buf.Length);
        }

        public void Write(byte[] data)
        {
            stream.Write(data, 0, data.Length);
        }

        public int Read(byte[] buffer, int offset, int count, int timeoutMs)
        {
            try
            {
                // timeoutMs is converted to microseconds. If nothing becomes readable in time, the
                // result is 0.
                if (!client.Client.Poll(timeoutMs * 1000, SelectMode.SelectRead))
                    return 0;
                int n = stream.Read(buffer, offset, count);
                // A readable socket that yields 0 bytes means the peer closed the connection.
                if (n == 0)
                    Disconnect();
                return n;
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is NullReferenceException)
            {
                // Errors from a closed or missing connection give 0, like a timeout.
                return 0;
            }
        }

        public override string ToString()
        {
            return ip + ":" + port;
        }
    }
}
