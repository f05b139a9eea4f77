/*
 * Scale selectors per device family, each numbered 0 to 2. Most use one, kilo and mega, while
 * DimensionNinja and DimensionO2 put milli at 2, so a stored 2 depends on the enum it is cast to.
 */
namespace IRIS.Utilites
{
    public enum Dimension
    {
        K_ONE = 0,
        K_KILO,
        K_MEGA
    }
    public enum DimensionIris120
    {
        K_ONE = 0,
        K_KILO,
        K_MEGA
    }
    public enum DimensionIrisBase
    {
        K_ONE = 0,
        K_KILO,
        K_MEGA
    }
    public enum DimensionIrisDin
    {
        K_ONE = 0,
        K_KILO,
        K_MEGA
    }
    public enum DimensionIrisSopt
    {
        K_ONE = 0,
        K_KILO,
        K_MEGA
    }
    public enum DimensionNinja
    {
        K_ONE = 0,
        K_KILO,
        K_MILI
    }
    public enum DimensionO2
    {
        K_ONE = 0,
        K_KILO,
        K_MILI
    }
}
