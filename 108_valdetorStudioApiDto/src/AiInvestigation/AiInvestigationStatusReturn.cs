using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.AiInvestigation;

/// <summary>
/// Lightweight status snapshot returned by the status poll endpoint. The
/// portal polls this once per second on the status page; it intentionally
/// carries no transcript content, only counts + the most recent state hint.
/// </summary>
public record AiInvestigationStatusReturn
{
    /// <summary>
    /// Required, like State, so every poll response names its investigation even when all later
    /// fields are null.
    /// </summary>
    [JsonPropertyName("aiInvestigationId")]
    public required Guid AiInvestigationId { get; set; }

    /// <summary>
    /// Investigation-level state derived from the latest run row.
    /// One of `pending`, `queued`, `running`, `succeeded`, `failed`,
    /// `killed`. (`pending` / no run row yet is treated as not-yet-launched.)
    /// </summary>
    [JsonPropertyName("state")]
    public required string State { get; set; }

    /// <summary>
    /// Backend that actually ran (resolved at launch). Surfaces the
    /// effective choice on the status page.
    /// </summary>
    [JsonPropertyName("resolvedBackend")]
    public string? ResolvedBackend { get; set; }

    /// <summary>
    /// Model id the backend chose. Null until the backend's resolution
    /// pass has run (some backends emit it mid-stream).
    /// </summary>
    [JsonPropertyName("resolvedModel")]
    public string? ResolvedModel { get; set; }

    [JsonPropertyName("containerName")]
    public string? ContainerName { get; set; }

    [JsonPropertyName("startedAt")]
    public DateTime? StartedAt { get; set; }

    [JsonPropertyName("lastActivityAt")]
    public DateTime? LastActivityAt { get; set; }

    /// <summary>
    /// Nullable like the fields above it. Under default System.Text.Json options a null is still
    /// written as "errorMessage": null rather than being dropped.
    /// </summary>
    [JsonPropertyName("errorMessage")]
    public string? ErrorMessage { get; set; }
}
