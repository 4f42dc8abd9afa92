/*
 * Per-user settings reached through one Default instance. Each of the two tools keeps its recently
 * used file list as a StringCollection, stored under the name of its property.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace SPA.Tools.Properties
{
    /// <summary>
    /// The tools' user settings: the recently used project files of each tool
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes from several threads take a
        /// lock.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        public StringCollection DCMAMRU
        {
            get { return (StringCollection)this["DCMAMRU"]; }
            set { this["DCMAMRU"] = value; }
        }

        [UserScopedSetting]
        public StringCollection LongestPathMRU
        {
            get { return (StringCollection)this["LongestPathMRU"]; }
            set { this["LongestPathMRU"] = value; }
        }
    }
}
