/*
 * Link kinds: Eth uses Modbus TCP framing, Serial and Ble use RTU. Null means no transport.
 */
namespace IrisTransport
{
    public enum TransportType
    {
        Null,
        Serial,
        Eth,
        Ble,
    }
}
