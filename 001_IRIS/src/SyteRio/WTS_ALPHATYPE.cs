namespace SyteRio
{
    /// <summary>What a thumbnail's alpha channel means, as IThumbnailProvider reports it.</summary>
    public enum WTS_ALPHATYPE
    {
        WTSAT_UNKNOWN = 0,
        WTSAT_RGB = 1,
        WTSAT_ARGB = 2
    }
}
