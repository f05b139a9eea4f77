// Stands in for Windows.Devices.Enumeration.DevicePairingRequestedEventArgs (WinRT).
namespace Windows.Devices.Enumeration
{
    public class DevicePairingRequestedEventArgs
    {
        public DevicePairingKinds PairingKind { get; private set; }

        public bool IsAccepted { get; private set; }

        /// <summary>
        /// Only sets IsAccepted, which WinRT lacks; nothing goes on to pair.
        /// </summary>
        public void Accept()
        {
            IsAccepted = true;
        }
    }
}
