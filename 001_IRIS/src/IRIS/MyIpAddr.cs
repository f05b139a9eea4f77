namespace IRIS
{
    /// <summary>
    /// An IPv4 address and port to probe. The address is packed with its first byte lowest, the
    /// way IpTextBox gives it, so the last byte sits in bits 24-31.
    /// </summary>
    public class MyIpAddr
    {
        public MyIpAddr(int packedIp, int port)
        {
            Ip = packedIp;
            Port = port;
        }

        public int Ip { get; }

        public int Port { get; }

        public string IpStr
        {
            get { return (Ip & 0xff) + "." + (Ip >> 8 & 0xff) + "." + (Ip >> 16 & 0xff) + "." + (Ip >> 24 & 0xff); }
        }
    }
}
