namespace IrisTransport
{
    /// <summary>
    /// A byte channel to the device: serial port, TCP socket or Bluetooth LE.
    /// </summary>
    public interface ITransport
    {
        TransportType Type { get; }
        bool Connect();
        void Disconnect();
        bool IsConnected();
        void DiscardInBuffer();
        void Write(byte[] data);
        /// <summary>Reads what has come, up to count bytes; 0 when nothing came within timeoutMs.</summary>
        int Read(byte[] buffer, int offset, int count, int timeoutMs);
    }
}
