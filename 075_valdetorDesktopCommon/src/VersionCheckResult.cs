namespace valdetor.Desktop.Common
{
    /// <summary>
    /// Provides the results of checking the versions of the asemblies.
    /// </summary>
    public class VersionCheckResult
    {
        /// <summary>
        /// The is a new version available
        /// </summary>
        public bool IsNewVersionAvailable { get; set; }

        /// <summary>
        /// The available version
        /// </summary>
        public string AvailableVersion { get; set; }

        /// <summary>
        /// The current file version
        /// </summary>
        public string FileVersion { get; set; }
    }
}
