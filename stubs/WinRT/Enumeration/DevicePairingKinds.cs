// Stands in for Windows.Devices.Enumeration.DevicePairingKinds (WinRT).
using System;

namespace Windows.Devices.Enumeration
{
    [Flags]
    public enum DevicePairingKinds
    {
        None = 0,
        ConfirmOnly = 1,
        DisplayPin = 2,
        ProvidePin = 4,
        /// <summary>
        /// Unlike WinRT, this stub has no ProvidePasswordCredential (16) flag.
        /// </summary>
        ConfirmPinMatch = 8
    }
}
