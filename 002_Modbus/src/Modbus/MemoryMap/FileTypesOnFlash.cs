namespace Modbus.MemoryMap
{
    /// <summary>
    /// Where OpenFile looks for a file: the memory card, mode 2, where the pages read their logs and
    /// oscillograms.
    /// </summary>
    public enum FileTypesOnFlash : byte
    {
        FILE_TYPE_ON_MICROSD = 2,
    }
}
