namespace TortaNex
{
    /// <summary>
    /// Voltage connection setting (Tn) of the device: 0 line voltages, 1 phase voltages.
    /// </summary>
    public enum UstTn
    {
        Line = 0,
        Phase = 1
    };
}
