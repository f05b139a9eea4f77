/*
 * Three application-wide enums, each numbered by position from 0; TYPE_RUKZAK runs from TR_NOT at
 * 0 to TR_EXTRA_FOR_OFFLINE at 5.
 */
using ComHelper;
using IRIS.ModelView;

namespace IRIS
{
    public enum SostUpdate
    {
        SU_NotAction,
        SU_DialogUpdate,
        SU_EndDown
    }

    public enum IRIS_LOG
    {
        PowerQuality,
        PowerCounter,
        Events,
        Measures,
    }

    public enum TYPE_RUKZAK
    {
        TR_NOT = 0,
        TR_HAVE_AUTOFIND,
        TR_DI_DO,
        TR_DI_AO,
        TR_DI,
        TR_EXTRA_FOR_OFFLINE
    }
}
