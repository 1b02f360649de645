using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.AiInvestigation;

/// <summary>
/// API return model for a valdetor_studio data set available as an investigation input.
/// </summary>
public record AvailableDatasetReturn
{
    /// <summary>
    /// Gets or sets the data set ID.
    /// </summary>
    [JsonPropertyName ("datasetId")]
    public required Guid DatasetId { get; set; }

    /// <summary>
    /// Gets or sets the display name of the data set.
    /// </summary>
    [JsonPropertyName ("name")]
    public required string Name { get; set; }

    /// <summary>
    /// Gets or sets the last-modified time of the data set.
    /// </summary>
    [JsonPropertyName ("dateModified")]
    public required DateTime DateModified { get; set; }
}
