using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.AiInvestigation;

/// <summary>
/// Metadata record returned for a single AI Investigation (cluster-backed
/// investigation). Drives the list/detail views in the AI Investigation
/// page.
/// </summary>
public record AiInvestigationReturn
{
    /// <summary>
    /// Primary key of the AiInvestigation row.
    /// </summary>
    [JsonPropertyName("aiInvestigationId")]
    public required Guid AiInvestigationId { get; set; }

    /// <summary>
    /// Tenant the investigation belongs to.
    /// </summary>
    [JsonPropertyName("tenantId")]
    public required Guid TenantId { get; set; }

    /// <summary>
    /// Project the investigation lives in. Together with AiInvestigationId
    /// this pins the investigation to a (db tenant, db project) DB pair,
    /// which SyncService uses to resolve the target DataManager.
    /// </summary>
    [JsonPropertyName("projectId")]
    public required Guid ProjectId { get; set; }

    /// <summary>
    /// Human-readable name set by the user in the Quick / Custom launch UI.
    /// Surfaced in the portal Study dropdown and on the investigation
    /// list / status pages.
    /// </summary>
    [JsonPropertyName("name")]
    public required string Name { get; set; }

    /// <summary>
    /// Optional free-text description typed by the user. Null when left
    /// empty in the UI; kept distinct from the empty-string case so the
    /// detail page can hide the row rather than showing a blank one.
    /// </summary>
    [JsonPropertyName("description")]
    public string? Description { get; set; }

    /// <summary>
    /// Reporting package id the Claude session ran against (e.g. "ocel").
    /// Null for legacy rows; the container's CLAUDE.md names a
    /// default package in that case.
    /// </summary>
    [JsonPropertyName("reportingPackage")]
    public string? ReportingPackage { get; set; }

    /// <summary>
    /// Studio-side path of the local sandbox for this investigation
    /// (Stage C syncs artifacts back down into this directory).
    /// </summary>
    [JsonPropertyName("sandboxPath")]
    public required string SandboxPath { get; set; }

    /// <summary>
    /// Lens backend the container used (anthropic, anthropic-codex,
    /// openai-chat, openai-codex, gemini-code-assist,
    /// or oauth-cli-chatgpt). Surfaced so the run summary can show
    /// what ran.
    /// </summary>
    [JsonPropertyName("agentBackend")]
    public string? AgentBackend { get; set; }

    /// <summary>
    /// Effective model id the backend actually used (overridden via
    /// backend config / provider config if the caller didn't pin one).
    /// </summary>
    [JsonPropertyName("agentModel")]
    public string? AgentModel { get; set; }

    /// <summary>
    /// One of `queued`, `running`, `succeeded`, `failed`, `killed`.
    /// Denormalized from the latest AiInvestigationRun so the list /
    /// detail views can drive the badge without another call.
    /// </summary>
    [JsonPropertyName("lastRunStatus")]
    public string? LastRunStatus { get; set; }

    /// <summary>
    /// Nullable, so it is written as JSON null when unset rather than as DateTime.MinValue. Read it
    /// alongside LastRunStatus, which comes from the same latest run.
    /// </summary>
    [JsonPropertyName("lastRunStartedAt")]
    public DateTime? LastRunStartedAt { get; set; }

    /// <summary>
    /// Nullable independently of LastRunStartedAt, so a start time with no finish time is a valid
    /// shape.
    /// </summary>
    [JsonPropertyName("lastRunFinishedAt")]
    public DateTime? LastRunFinishedAt { get; set; }

    /// <summary>
    /// Required: an object initializer must set it, and System.Text.Json in .NET 8 throws when
    /// deserializing a payload that omits it. Guid.Empty still passes that check.
    /// </summary>
    [JsonPropertyName("createdBy")]
    public required Guid CreatedBy { get; set; }

    /// <summary>
    /// System.Text.Json writes DateTime as ISO 8601 and appends "Z" only when Kind is Utc; an
    /// Unspecified value goes out with no offset, so the client may read it as local time.
    /// </summary>
    [JsonPropertyName("dateCreated")]
    public required DateTime DateCreated { get; set; }

    /// <summary>
    /// Required like DateCreated, and the same Kind rule decides whether the value carries an
    /// offset.
    /// </summary>
    [JsonPropertyName("dateModified")]
    public required DateTime DateModified { get; set; }

    /// <summary>
    /// Count of AiInvestigationInput rows tied to this investigation.
    /// </summary>
    [JsonPropertyName("inputCount")]
    public required int InputCount { get; set; }

    /// <summary>
    /// Count of AiInvestigationReport rows tied to this investigation.
    /// </summary>
    [JsonPropertyName("reportCount")]
    public required int ReportCount { get; set; }
}
