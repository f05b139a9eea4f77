/*
 * Value carrier for four link settings (Parity, StopBit, AddrMb, IdxSpeed), set together by the
 * constructor. As a struct, it is copied on assignment.
 */
namespace IRIS.Model
{
    public struct SettingsDevices_Model
    {
        public int Parity;
        public int StopBit;
        public int AddrMb;
        public int IdxSpeed;

        public SettingsDevices_Model(int parity, int stopBit, int addrMb, int idxSpeed)
        {
            Parity = parity;
            StopBit = stopBit;
            AddrMb = addrMb;
            IdxSpeed = idxSpeed;
        }
    }
}
