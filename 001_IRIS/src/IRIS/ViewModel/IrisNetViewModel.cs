namespace IRIS.ViewModel
{
    /// <summary>Names of the energy counters, in the order GetCounterPrimary returns them.</summary>
    public static class IrisNetViewModel
    {
        public enum Counters
        {
            wattPlus,
            wattMinus,
            reactiveWattPlus,
            reactiveWattMinus,
            WattFull,
            WattFull2,
        }
    }
}
