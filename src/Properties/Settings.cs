/*
 * Holds per-user settings on ApplicationSettingsBase: a timetable directory string and two doubles
 * for the window position. Each property reads and writes its value by key through the base
 * indexer, and the string defaults are converted to the property's type.
 */
using System.Configuration;

namespace SalaahTimes.Properties
{
    /// <summary>
    /// User settings: the timetables' directory and the window's last position
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the one shared instance so that reads and writes from several threads
        /// go through a thread-safe wrapper, and Default hands every caller that same wrapper.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The "{doc}" token in the default is returned as written; nothing in this class expands
        /// it.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue(@"{doc}\Salaah Times\")]
        public string TimeTableDirectory
        {
            get { return (string)this["TimeTableDirectory"]; }
            set { this["TimeTableDirectory"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("200")]
        public double Top
        {
            get { return (double)this["Top"]; }
            set { this["Top"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("200")]
        public double Left
        {
            get { return (double)this["Left"]; }
            set { this["Left"] = value; }
        }
    }
}
