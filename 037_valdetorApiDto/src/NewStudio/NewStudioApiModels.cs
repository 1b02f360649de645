using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace valdetor.Api.Dto.NewStudio
{
    /// <summary>
    /// The state of one run of a project container.
    /// </summary>
    public class NewStudioTaskStateDto
    {
        /// <summary>Whether the task exists.</summary>
        public bool Exists { get; set; }

        /// <summary>Whether the run is healthy.</summary>
        public bool Healthy { get; set; }

        /// <summary>Why the task stopped, or null when running.</summary>
        public string? StoppedReason { get; set; }

        /// <summary>Whether the task was stopped at its memory limit.</summary>
        public bool StoppedOutOfMemory { get; set; }

        /// <summary>The memory limit, in bytes.</summary>
        public long? MemoryLimitBytes { get; set; }

        /// <summary>When the run started.</summary>
        public DateTime? StartedAtUtc { get; set; }

        /// <summary>Events in the project's event series.</summary>
        public long? EventCount { get; set; }

        /// <summary>Cases in the project's event series.</summary>
        public long? CaseCount { get; set; }

        /// <summary>The commit the running process was built from.</summary>
        public string? BuildCommit { get; set; }

        /// <summary>The digest of the image that is running.</summary>
        public string? BuildDigest { get; set; }

        /// <summary>The number of reports.</summary>
        public int? ReportCount { get; set; }

        /// <summary>When the most recent report was written.</summary>
        public DateTime? LatestReportUtc { get; set; }

        /// <summary>The image the container is running.</summary>
        public string? Image { get; set; }

        /// <summary>The project this run was started for, or null when unknown.</summary>
        public Guid? PiProjectId { get; set; }

        /// <summary>
        /// Empty until the run is known. With Exists false, the other fields carry no run.
        /// </summary>
        public string TaskArn { get; set; } = string.Empty;

        public string LastStatus { get; set; } = string.Empty;
    }

    /// <summary>
    /// What a project needs to run.
    /// </summary>
    public class NewStudioStartRequestDto
    {
        public string TaskDefinition { get; set; } = string.Empty;

        /// <summary>
        /// Required even though a Guid cannot be null. An unset value is Guid.Empty and does not
        /// name a project.
        /// </summary>
        public Guid PiProjectId { get; set; }

        public Guid TenantId { get; set; }

        /// <summary>
        /// How long the container keeps running after its session closes, in minutes. Null means the
        /// container's own default.
        /// </summary>
        public int? IdleMinutes { get; set; }

        /// <summary>
        /// The agent to run, or null for none.
        /// </summary>
        public NewStudioAgentDto? Agent { get; set; }

        /// <summary>
        /// Whether to size the container's memory for the project.
        /// </summary>
        public bool AutoSize { get; set; }
    }

    /// <summary>
    /// One agent for the container a project runs in.
    /// </summary>
    public class NewStudioAgentDto
    {
        public string? Model { get; set; }
        public string? BaseUrl { get; set; }
        public string? Api { get; set; }
        public string? ApiKey { get; set; }

        /// <summary>
        /// Prices per million tokens. They become the MZ_AGENT_PRICE_*_PER_MTOK variables,
        /// formatted with the invariant culture. A null leaves the variable unset.
        /// </summary>
        public decimal? InputPricePerMillionTokens { get; set; }
        public decimal? OutputPricePerMillionTokens { get; set; }
        public decimal? CacheReadPricePerMillionTokens { get; set; }
        public decimal? CacheWritePricePerMillionTokens { get; set; }

        /// <summary>
        /// The model's context window, in tokens.
        /// </summary>
        public int? ContextWindow { get; set; }

        public int? MaxOutputTokens { get; set; }

        /// <summary>Whether the model accepts image input.</summary>
        public bool? SupportsVision { get; set; }

        /// <summary>
        /// The cost units one US dollar buys, for this run.
        /// </summary>
        public decimal? CostUnitsPerUsd { get; set; }

        /// <summary>
        /// The ceiling on the run's wall-clock time, in minutes.
        /// </summary>
        public string? MaxRunMinutes { get; set; }

        /// <summary>
        /// Whether the context check runs.
        /// </summary>
        public bool CheckContext { get; set; }

        /// <summary>
        /// The host a withheld call went to.
        /// </summary>
        public string? OfflineRefusedHost { get; set; }

        /// <summary>
        /// Where the AI was turned off for this run, if it was. See NewStudioAgentVariables.AiTurnedOff.
        /// </summary>
        public string? AiTurnedOff { get; set; }

        /// <summary>
        /// Where to ask the licence server what is left on the tenant's credit meter. Full URL.
        /// </summary>
        public string? LicenseCreditsUrl { get; set; }

        /// <summary>
        /// True when this run uses the tenant's own provider settings.
        /// </summary>
        public bool OnTenantsOwnProvider { get; set; }
    }

    public class NewStudioStopRequestDto
    {
        public string TaskArn { get; set; } = string.Empty;
    }

    /// <summary>
    /// A request to register the task definition a project runs.
    /// </summary>
    public class NewStudioRegisterDefinitionRequestDto
    {
        public string Name { get; set; } = string.Empty;

        public Guid PiProjectId { get; set; }

        public Guid TenantId { get; set; }

        /// <summary>
        /// The project's size, when known.
        /// </summary>
        public NewStudioProjectSizeDto? Size { get; set; }
    }

    /// <summary>
    /// A registered task definition and the image it runs.
    /// </summary>
    public class NewStudioDefinitionDto
    {
        public string TaskDefinition { get; set; } = string.Empty;

        public string Family { get; set; } = string.Empty;

        public string Image { get; set; } = string.Empty;

        public string RootDirectory { get; set; } = string.Empty;

        /// <summary>The numeric revision of the registered definition.</summary>
        public int Revision { get; set; }
    }

    /// <summary>
    /// A time-limited URL the browser loads the project file from, in either direction.
    /// </summary>
    public class NewStudioHandoffDto
    {
        /// <summary>Where the file is, for the caller to carry it forward.</summary>
        public string Key { get; set; } = string.Empty;

        /// <summary>
        /// Present only for an upload. The PUT must carry <see cref="UploadHeaders"/> verbatim.
        /// </summary>
        public string UploadUrl { get; set; } = string.Empty;

        /// <summary>The value the browser must send as <c>Content-Type</c>. Empty for a download.</summary>
        public string UploadContentType { get; set; } = string.Empty;

        /// <summary>Every header the PUT must carry, name to value. Empty for a download.</summary>
        public Dictionary<string, string> UploadHeaders { get; set; } = new(StringComparer.Ordinal);

        /// <summary>
        /// Empty for an upload.
        /// </summary>
        public string DownloadUrl { get; set; } = string.Empty;

        /// <summary>
        /// After this time the URLs can no longer be expected to work. The caller must ask for a
        /// new handoff.
        /// </summary>
        public DateTime ExpiresUtc { get; set; }
    }

    // =========================================================
    // Init
    // =========================================================

    /// <summary>
    /// Start a new, empty project.
    /// </summary>
    public class NewStudioInitRequestDto
    {
        public string ProjectName { get; set; } = string.Empty;

        public Guid PiProjectId { get; set; }

        public Guid TenantId { get; set; }
    }

    /// <summary>
    /// Bring a source file into the project.
    /// </summary>
    public class NewStudioIngestRequestDto
    {
        public string ProjectName { get; set; } = string.Empty;

        public Guid PiProjectId { get; set; }

        public Guid TenantId { get; set; }

        /// <summary>
        /// The name for the case notion. Null keeps ingest's own default.
        /// </summary>
        public string? CaseNotion { get; set; }

        /// <summary>
        /// Add this source to the project's existing event series rather than replacing it.
        /// </summary>
        public bool IntoExistingProject { get; set; }

        public string SourceUrl { get; set; } = string.Empty;

        /// <summary>
        /// Includes the leading dot. Left unset, the source is taken as Parquet.
        /// </summary>
        public string SourceExtension { get; set; } = ".parquet";
    }

    public class NewStudioMintRequestDto
    {
        public string TaskArn { get; set; } = string.Empty;
        public string Hostname { get; set; } = string.Empty;
        public string ProjectName { get; set; } = string.Empty;
        public string Subject { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
    }

    public class NewStudioOpenUrlDto
    {
        public string OpenUrl { get; set; } = string.Empty;
    }

    public class NewStudioJobResultDto
    {
        public bool Finished { get; set; }
        /// <summary>
        /// Null while the job has not finished.
        /// </summary>
        public int? ExitCode { get; set; }
        public bool Succeeded { get; set; }
        public long? EventCount { get; set; }
        public long? CaseCount { get; set; }
        /// <summary>The operation that last saved the event series.</summary>
        public string? Operation { get; set; }
        /// <summary>Distinct object type names.</summary>
        public List<string> ObjectTypes { get; set; } = new();
        public string? Error { get; set; }
        /// <summary>Bytes of the saved file.</summary>
        public long? FileBytes { get; set; }
        /// <summary>Number of files saved.</summary>
        public int? FileCount { get; set; }
        /// <summary>SHA-256 of the saved file.</summary>
        public string? FileSha256 { get; set; }
    }

    /// <summary>
    /// Whether a project has been idle past its limit.
    /// </summary>
    public class NewStudioProjectIdleDto
    {
        /// <summary>
        /// True when the idle time could be read. Otherwise <see cref="Unverified"/> says why.
        /// </summary>
        public bool Verified { get; set; }

        /// <summary>
        /// Both values are in seconds. A project counts as idle past its limit when IdleSeconds is
        /// greater than LimitSeconds.
        /// </summary>
        public double? IdleSeconds { get; set; }
        public double? LimitSeconds { get; set; }

        /// <summary>Lanes still busy.</summary>
        public int? BusyLanes { get; set; }

        /// <summary>
        /// True when the project was never opened.
        /// </summary>
        public bool NeverOpened { get; set; }

        /// <summary>
        /// Why the answer could not be verified. Null when Verified is true.
        /// </summary>
        public string? Unverified { get; set; }

        /// <summary>The reason the answer could not be verified.</summary>
        public string? UnverifiedReason { get; set; }
    }

    /// <summary>
    /// Where to read a project's file from.
    /// </summary>
    public class NewStudioProjectFileSourceDto
    {
        /// <summary>
        /// The project's environment name.
        /// </summary>
        public string? Environment { get; set; }

        /// <summary>
        /// The project's own id.
        /// </summary>
        public Guid? PiProjectId { get; set; }

        /// <summary>
        /// The commit of the image the project runs.
        /// </summary>
        public string? ImageCommit { get; set; }
    }

    public class NewStudioBackupSaveRequestDto
    {
        public Guid PiProjectId { get; set; }
        public Guid TenantId { get; set; }
        public Guid BackupId { get; set; }
        public NewStudioProjectFileSourceDto? Source { get; set; }
    }

    public class NewStudioBackupRestoreRequestDto
    {
        public Guid PiProjectId { get; set; }
        public Guid TenantId { get; set; }
        public Guid BackupId { get; set; }
        /// <summary>
        /// The digest the backup is expected to have, used to match the file being restored.
        /// </summary>
        public string Sha256 { get; set; } = string.Empty;
        public string ProjectName { get; set; } = string.Empty;
        /// <summary>
        /// The id under which the project's current state is saved before the restore overwrites
        /// it.
        /// </summary>
        public Guid SafetyBackupId { get; set; }
        /// <summary>
        /// The upper limit, in bytes, on what the backup may unpack to.
        /// </summary>
        public long MaxUnpackedBytes { get; set; }
        public NewStudioProjectFileSourceDto? Source { get; set; }
    }

    public class NewStudioBackupJobDto
    {
        public string TaskArn { get; set; } = string.Empty;
        public string ObjectKey { get; set; } = string.Empty;
    }

    public class NewStudioBackupDownloadRequestDto
    {
        public Guid PiProjectId { get; set; }
        public Guid TenantId { get; set; }
        public Guid BackupId { get; set; }
        public string FileName { get; set; } = string.Empty;
    }

    public class NewStudioBackupDownloadDto
    {
        public string DownloadUrl { get; set; } = string.Empty;
        public DateTime ExpiresUtc { get; set; }
    }

    public class NewStudioProjectFileUploadDto
    {
        public Guid UploadId { get; set; }
        public string UploadUrl { get; set; } = string.Empty;
        public string UploadContentType { get; set; } = string.Empty;
        /// <summary>
        /// Every header the PUT must carry, as in NewStudioHandoffDto. Names are compared
        /// ordinally.
        /// </summary>
        public Dictionary<string, string> UploadHeaders { get; set; } = new(StringComparer.Ordinal);
        public DateTime ExpiresUtc { get; set; }
    }

    public class NewStudioProjectFileImportRequestDto
    {
        public Guid PiProjectId { get; set; }
        public Guid TenantId { get; set; }
        public Guid UploadId { get; set; }
        public string ProjectName { get; set; } = string.Empty;
        /// <summary>
        /// The upper limit, in bytes, on what the uploaded file may unpack to.
        /// </summary>
        public long MaxUnpackedBytes { get; set; }
    }

    /// <summary>A rename of a project.</summary>
    public class NewStudioRenameRequestDto
    {
        public Guid PiProjectId { get; set; }

        public Guid TenantId { get; set; }

        public string NewName { get; set; } = string.Empty;
    }

    /// <summary>
    /// A project being deleted.
    /// </summary>
    public class NewStudioRemoveRequestDto
    {
        public Guid PiProjectId { get; set; }

        public Guid TenantId { get; set; }
    }
}
