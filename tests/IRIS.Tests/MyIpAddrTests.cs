using System.Linq;
using Xunit;

namespace IRIS.Tests
{
    public class MyIpAddrTests
    {
        // The Modbus-TCP search walks the last byte (bits 24-31) from the address typed in,
        // at most up to .255 of that subnet.
        [Fact]
        public void EthernetSearchWalksLastByteWithinSubnet()
        {
            int ipValue = 192 | 168 << 8 | 1 << 16 | 250 << 24;
            int ipAddrCount = 10;
            if (ipAddrCount > 256 - (ipValue >> 24 & 0xff))
                ipAddrCount = 256 - (ipValue >> 24 & 0xff);

            var addrs = Enumerable.Range(0, ipAddrCount).Select(i => new MyIpAddr(ipValue + (i << 24), 502)).ToList();

            Assert.Equal(new[] { "192.168.1.250", "192.168.1.251", "192.168.1.252", "192.168.1.253", "192.168.1.254", "192.168.1.255" },
                addrs.Select(a => a.IpStr));
            Assert.All(addrs, a => Assert.Equal(502, a.Port));
        }
    }
}
