// Stands in for the IRIS device's Ethernet port: Modbus TCP (MBAP header) on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace IrisDevice
{
    public class TcpSlave : IDisposable
    {
        private readonly IrisDevice device;
        private readonly TcpListener listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();

        public TcpSlave(IrisDevice device, int port)
        {
            this.device = device;
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Start()
        {
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (clients)
                        clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    byte[] head = new byte[7];
                    while (ReadExact(stream, head, 7))
                    {
                        int len = (head[4] << 8) | head[5];
                        if (len < 2)
                            break;
                        byte[] pdu = new byte[len - 1];
                        if (!ReadExact(stream, pdu, pdu.Length))
                            break;
                        byte[] reply = device.Process(head[6], pdu);
                        if (reply == null)
                            continue;
                        byte[] frame = new byte[7 + reply.Length];
                        Array.Copy(head, frame, 4);
                        frame[4] = (byte)((reply.Length + 1) >> 8);
                        frame[5] = (byte)(reply.Length + 1);
                        frame[6] = head[6];
                        Array.Copy(reply, 0, frame, 7, reply.Length);
                        stream.Write(frame, 0, frame.Length);
                    }
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                }
            }
        }

        private static bool ReadExact(Stream stream, byte[] buf, int count)
        {
            int offset = 0;
            while (offset < count)
            {
                int n = stream.Read(buf, offset, count - offset);
                if (n <= 0)
                    return false;
                offset += n;
            }
            return true;
        }

        /// <summary>Switches the device off: no more connections, open ones are closed.</summary>
        public void Dispose()
        {
            listener.Stop();
            lock (clients)
            {
                foreach (var client in clients)
                    client.Close();
                clients.Clear();
            }
        }
    }
}
