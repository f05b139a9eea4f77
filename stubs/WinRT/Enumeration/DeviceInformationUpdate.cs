// Stands in for Windows.Devices.Enumeration.DeviceInformationUpdate (WinRT).
using System.Collections.Generic;

namespace Windows.Devices.Enumeration
{
    /// <summary>
    /// Id stays null and Properties empty, as nothing here sets them; WinRT fills both.
    /// </summary>
    public class DeviceInformationUpdate
    {
        public string Id { get; private set; }

        public IReadOnlyDictionary<string, object> Properties { get; private set; } = new Dictionary<string, object>();
    }
}
