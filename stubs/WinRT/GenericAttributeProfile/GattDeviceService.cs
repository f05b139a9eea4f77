// Stands in for Windows.Devices.Bluetooth.GenericAttributeProfile.GattDeviceService (WinRT).
using System;
using System.Collections.Generic;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public class GattDeviceService : IDisposable
    {
        private readonly List<GattCharacteristic> characteristics = new List<GattCharacteristic>();

        public IReadOnlyList<GattCharacteristic> GetCharacteristics(Guid characteristicUuid)
        {
            // Always empty here, unlike WinRT, which returns the service's matching
            // characteristics.
            return characteristics.FindAll(c => c.Uuid == characteristicUuid);
        }

        public void Dispose()
        {
        }
    }
}
