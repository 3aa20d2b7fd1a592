using System.Collections.Generic;

namespace JALNENIX.Modules.User.Models
{
    /// <summary>
    /// Machine settings read from the user settings JSON files. The built-in defaults are set by
    /// UserSettingsService when no file can be read.
    /// </summary>
    public class UserSettingsModel
    {
        /// <summary>
        /// Interval of the printer timers, in milliseconds.
        /// </summary>
        public int PrinterStatusInterval { get; set; }
        public int MaxNumberImages { get; set; }
        /// <summary>
        /// Upper-case extensions with the dot, e.g. ".JPG".
        /// </summary>
        public List<string> FileExt { get; set; }
        public string AdminPassword { get; set; }
        public string QuickSupport { get; set; }
        public int MaxImageSize { get; set; }
        public string LaunchpadAppSettings { get; set; }
    }
}
