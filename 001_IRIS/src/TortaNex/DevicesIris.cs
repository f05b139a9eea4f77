/*
 * Seven device families numbered 0 to 6, from IrisClassic to IrisSopt.
 */
namespace TortaNex
{
    public enum DevicesIris
    {
        IrisClassic = 0,
        IrisNinja,
        Iris120,
        IrisBase,
        IrisO2,
        IrisDin,
        IrisSopt
    };
}
