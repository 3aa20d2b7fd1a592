namespace JALNENIX.Modules.User.Models
{
    /// <summary>
    /// Paths for one session's images, one folder per processing stage. All are null until set. No
    /// check is made that they exist or differ.
    /// </summary>
    public class SessionImageServiceSettings
    {
        /// <summary>
        /// Gets or set the directory for the current session.
        /// </summary>
        public string SessionDirectory { get; set; }

        /// <summary>
        /// Collection of file names to ignore.
        /// </summary>
        public string[] IgnoreFileNames { get; set; }
        public string OriginalCroppedDirectory { get; set; }
        public string PreProcessedDirectory { get; set; }
        public string UserEditedDirectory { get; set; }
        public string FinalDirectory { get; set; }
        public string ThumbnailsDirectory { get; set; }
    }
}
