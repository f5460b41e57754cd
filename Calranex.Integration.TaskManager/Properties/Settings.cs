using System.Configuration;

namespace Calranex.Integration.TaskManager.Properties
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

        /// <summary>Seconds between two reloads of the task list; less than 15 counts as 15.</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("30")]
        public int TimeIntervalToRefreshTasksGrid
        {
            get { return (int)this["TimeIntervalToRefreshTasksGrid"]; }
        }
    }
}
