/*
 * Keeps the per-user flag AdBannerNeverShow, false by default, through ApplicationSettingsBase;
 * Default is one shared instance wrapped by Synchronized so access from several threads is
 * serialized.
 */
using System.Configuration;

namespace IRIS.Properties
{
    /// <summary>
    /// User settings of the program, kept between runs.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AdBannerNeverShow
        {
            get { return (bool)this[nameof(AdBannerNeverShow)]; }
            set { this[nameof(AdBannerNeverShow)] = value; }
        }
    }
}
