using System.Configuration;

namespace Calranex.Integration.UI.Common.Properties
{
    /// <summary>
    /// Application settings, overridden in the host's configuration file.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>The software download site's catalogue of driver packages.</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("https://software.calranex.com/download/catalogue")]
        public string CatalogueUrl
        {
            get { return (string)this["CatalogueUrl"]; }
        }
    }
}
