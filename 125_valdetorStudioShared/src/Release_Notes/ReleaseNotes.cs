using System;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Shared.Release_Notes;

/// <summary>
/// Represents the release notes for a software component.
/// Contains version information, release date, and lists of changes organized by category.
/// </summary>
public record ReleaseNotes
{
    /// <summary>
    /// Gets or sets the version number of this release.
    /// </summary>
    [JsonPropertyName("version")]
    public string Version { get; set; }

    /// <summary>
    /// Gets or sets the date this version was released.
    /// </summary>
    [JsonPropertyName("release_date")]
    public DateTime ReleaseDate { get; set; }

    /// <summary>
    /// Gets or sets the list of new features added in this release.
    /// </summary>
    [JsonPropertyName("features")]
    public BugFix[] Features { get; set; } = [];

    /// <summary>
    /// Gets or sets the list of improvements made in this release.
    /// </summary>
    [JsonPropertyName("improvements")]
    public BugFix[] Improvements { get; set; } = [];

    /// <summary>
    /// Gets or sets the list of bug fixes included in this release.
    /// </summary>
    [JsonPropertyName("bug_fixes")]
    public BugFix[] BugFixes { get; set; } = [];
}
