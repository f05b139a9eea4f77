namespace IRIS.Helpers
{
    /// <summary>
    /// Display name for device-found lists.
    /// </summary>
    internal static class DeviceFoundDisplayName
    {
        /// <summary>Use the <c>Name</c> field from the response to the global broadcast <c>GET_PARTIAL_LIST</c>.</summary>
        internal static string ForModbusFoundDevice(uint id, string nameFromModbus)
        {
            // Returns the Modbus name unchanged, so a null or empty name reaches the list as is.
            return nameFromModbus;
        }
    }
}
