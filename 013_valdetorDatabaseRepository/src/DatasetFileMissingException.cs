using System;

namespace valdetor.DatabaseRepository
{
    /// <summary>
    /// Thrown when a dataset metadata row exists but the underlying SuperLog file cannot be
    /// located in storage via the expected format-version-specific path.
    /// Carries the tenant identity so the call site can surface tenant_id / tenant_name in
    /// structured logs.
    /// </summary>
    public sealed class DatasetFileMissingException : Exception
    {
        /// <summary>
        /// Exposed as separate properties so handlers can log tenant and dataset identity without
        /// parsing Message.
        /// </summary>
        public Guid TenantId { get; }
        public string TenantName { get; }
        public Guid ProjectId { get; }
        public Guid DatasetId { get; }
        public string DatasetName { get; }
        public int FormatVersion { get; }
        public string ExpectedPath { get; }

        public DatasetFileMissingException(
            Guid tenantId,
            string tenantName,
            Guid projectId,
            Guid datasetId,
            string datasetName,
            int formatVersion,
            string expectedPath,
            Exception innerException = null)
            : base(BuildMessage(tenantName, datasetName, datasetId, formatVersion, expectedPath), innerException)
        {
            // The message is built in the base call before these checks run, so a null there would
            // show as empty text in the message rather than fail first.
            ArgumentNullException.ThrowIfNull(tenantName);
            ArgumentNullException.ThrowIfNull(datasetName);
            ArgumentNullException.ThrowIfNull(expectedPath);

            TenantId = tenantId;
            TenantName = tenantName;
            ProjectId = projectId;
            DatasetId = datasetId;
            DatasetName = datasetName;
            FormatVersion = formatVersion;
            ExpectedPath = expectedPath;
        }

        /// <summary>
        /// Example: "Dataset file missing for 'Orders' (id=..., tenant=acme, format_version=2).
        /// Expected at: &lt;path&gt;".
        /// </summary>
        private static string BuildMessage(
            string tenantName,
            string datasetName,
            Guid datasetId,
            int formatVersion,
            string expectedPath)
        {
            return $"Dataset file missing for '{datasetName}' (id={datasetId}, tenant={tenantName}, " +
                   $"format_version={formatVersion}). Expected at: {expectedPath}";
        }
    }
}
