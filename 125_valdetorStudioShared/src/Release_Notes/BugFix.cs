using System.Text.Json.Serialization;

namespace valdetor.Studio.Shared.Release_Notes;

/// <summary>
/// Represents an individual bug fix, improvement, or feature in a release.
/// </summary>
public record BugFix
{
    /// <summary>
    /// Gets or sets the work item identifier of the change.
    /// </summary>
    [JsonPropertyName("task")]
    public string Task { get; set; }

    /// <summary>
    /// Gets or sets the title of the work item.
    /// </summary>
    [JsonPropertyName("title")]
    public string Title { get; set; }

    /// <summary>
    /// Gets or sets the description of the change.
    /// </summary>
    [JsonPropertyName("description")]
    public string Description { get; set; }
}
