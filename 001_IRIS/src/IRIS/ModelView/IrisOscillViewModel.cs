namespace IRIS.ModelView
{
    /// <summary>
    /// Codes of the oscillogram settings: the length (OscD: ×1, ×2, ×0.5, ×0.25 of 500 ms) and the
    /// channel set (ListChannels), with the values Iris120ModelView.SetDurationOscillOffline reads.
    /// </summary>
    public static class IrisOscillViewModel
    {
        public enum ENUM_Duration { OSC_500MSEK = 0, OSC_1SEC = 1, OSC_250MSEK = 2, OSC_125MSEK = 3 }

        public enum ENUM_Config { DIG = 7, ANALOG = 56 }
    }
}
