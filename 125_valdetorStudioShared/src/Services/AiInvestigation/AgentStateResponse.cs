using System.Collections.Generic;

namespace valdetor.Studio.Shared.Services.AiInvestigation;

/// <summary>
/// Response model for agent current state endpoint.
/// Returns the current agent state including project, data types, and uploaded files.
/// </summary>
public record AgentStateResponse(
    bool HasProject,
    string? Slug,
    string? DataType,
    List<string?>? UploadedFiles,
    int? ReportCount,
    string? ProjectTitle,
    bool AgentBusy)
{
    /// <summary>
    /// Whether the agent has an active project.
    /// </summary>
    public bool HasProject { get; init; } = HasProject;

    /// <summary>
    /// Project slug (URL-friendly identifier).
    /// </summary>
    public string? Slug { get; init; } = Slug;

    /// <summary>
    /// Data type name.
    /// </summary>
    public string? DataType { get; init; } = DataType;

    /// <summary>
    /// List of uploaded filenames in the project.
    /// </summary>
    public List<string?>? UploadedFiles { get; init; } = UploadedFiles;

    /// <summary>
    /// Number of reports created.
    /// </summary>
    public int? ReportCount { get; init; } = ReportCount;

    /// <summary>
    /// Project display title/name.
    /// </summary>
    public string? ProjectTitle { get; init; } = ProjectTitle;

    /// <summary>
    /// Whether the agent is currently busy processing.
    /// </summary>
    public bool AgentBusy { get; init; } = AgentBusy;
}
