namespace IRIS.Model
{
    // Параметры настроек, относящиеся к конпкам ДО (переключатели)
    public enum ListSettingsDo
    {
        LSD_DOlogic = 0,
        LSD_DOttype,
        LSD_DOrtype,
        LSD_DOinv,
        LSD_DOttime,
        LSD_DOrtime,
        LSD_PoMask,
        LSD_FlagAsu,
        LSD_DI,
        LSD_DIinv,
    };
}
