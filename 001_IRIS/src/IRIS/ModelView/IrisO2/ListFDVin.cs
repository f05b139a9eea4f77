namespace IRIS.ModelView.IrisO2
{
    /// <summary>
    /// Sampling rate of the oscillograph as setting s_SAMPL_FREQ holds it: the base rate times
    /// 1, 2, 1/2 or 1/4 (O2Oscilograph_ModelView).
    /// </summary>
    public enum ListFDVin
    {
        LFDV_1X,
        LFDV_2X,
        LFDV_05X,
        LFDV_025X
    }
}
