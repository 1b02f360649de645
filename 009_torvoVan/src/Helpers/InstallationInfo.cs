namespace torvoVan.Helpers
{
    /// <summary>An installation found by <see cref="InstallationDetector"/>: where, which version, and whether its files are there.</summary>
    public class InstallationInfo
    {
        public string InstallPath { get; set; }

        public string? Version { get; set; }

        /// <summary>True when the files the installation needs exist at <see cref="InstallPath"/>.</summary>
        public bool IsValid { get; set; }
    }
}
