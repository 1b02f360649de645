namespace valdetor.SolutionIO.MCL
{
    /// <summary>
    /// Bundles the inputs for a report package import into a single payload.
    /// </summary>
    public class MclReportPackageImportArgs
    {
        /// <summary>Target project GUID.</summary>
        public required System.Guid ProjectId { get; init; }

        /// <summary>Owning tenant name.</summary>
        public required string TenantName { get; init; }

        /// <summary>Raw zip bytes.</summary>
        public required byte[] ZipBytes { get; init; }

        /// <summary>Mandatory display name.</summary>
        public required string DisplayName { get; init; }

        /// <summary>Optional header description.</summary>
        public string? Description { get; init; }

        /// <summary>Optional explicit entry point.</summary>
        public string? EntryPoint { get; init; }

        /// <summary>Optional source filename.</summary>
        public string? OriginalFilename { get; init; }
    }
}
