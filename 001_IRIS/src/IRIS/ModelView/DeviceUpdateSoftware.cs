/*
 * Two update error cases at 0 and 1; DUS_COUNT equals 2, their count.
 */
namespace IRIS.ModelView
{
    public enum DeviceUpdateSoftware
    {
        DUS_ERR_UPDATE_STM32 = 0,
        DUS_ERR_UPDATE_ESP32,
        DUS_COUNT
    }
}
