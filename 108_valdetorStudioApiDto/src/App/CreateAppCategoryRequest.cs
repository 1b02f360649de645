using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.App;

/// <summary>
/// Request for creating a new App category
/// </summary>
public record CreateAppCategoryRequest
{
    /// <summary>
    /// The title of the category
    /// </summary>
    [Required]
    [JsonPropertyName("title")]
    public required string Title { get; init; }

    /// <summary>
    /// Optional description of the category
    /// </summary>
    [JsonPropertyName("description")]
    public string? Description { get; init; }

    /// <summary>
    /// The order in which the category appears (default: 0, auto-calculated if not provided)
    /// </summary>
    [JsonPropertyName("categoryOrder")]
    public decimal CategoryOrder { get; init; } = 0;
}
