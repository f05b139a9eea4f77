/*
 * Declares eight named list settings, numbered zero to seven in order.
 */
namespace IRIS.ModelView.IrisNinja
{
    internal enum ListSettingsDo
    {
        LSD_DOlogic,
        LSD_DOttype,
        LSD_DOrtype,
        LSD_DOinv,
        LSD_DOttime,
        LSD_DOrtime,
        LSD_PoMask,
        LSD_FlagAsu,
    }
}
