using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.AiInvestigation;

/// <summary>
/// API return model for an Investigation Report produced by ReportGeneratorAgent.
/// Mirrors the per-report subset of the plugin's IAiReport view-model so the
/// frontend does not need to know about the plugin namespace.
/// </summary>
public record AiReportReturn
{
    /// <summary>
    /// Gets or sets the report ID.
    /// </summary>
    [JsonPropertyName ("aiReportId")]
    public required Guid AiReportId { get; set; }

    /// <summary>
    /// Gets or sets the AI investigation ID.
    /// </summary>
    [JsonPropertyName ("aiInvestigationId")]
    public required Guid AiInvestigationId { get; set; }

    /// <summary>
    /// Gets or sets the display name.
    /// </summary>
    [JsonPropertyName ("name")]
    public required string Name { get; set; }

    /// <summary>
    /// Gets or sets the output base path identifying the report folder.
    /// </summary>
    [JsonPropertyName ("htmlPath")]
    public required string HtmlPath { get; set; }

    /// <summary>
    /// Gets or sets the AI dashboard ID, when present.
    /// </summary>
    [JsonPropertyName ("aiDashboardId")]
    public Guid? AiDashboardId { get; set; }

    /// <summary>
    /// Gets or sets the creation time.
    /// </summary>
    [JsonPropertyName ("dateCreated")]
    public required DateTime DateCreated { get; set; }

    /// <summary>
    /// Gets or sets the last-modified time.
    /// </summary>
    [JsonPropertyName ("dateModified")]
    public required DateTime DateModified { get; set; }
}
