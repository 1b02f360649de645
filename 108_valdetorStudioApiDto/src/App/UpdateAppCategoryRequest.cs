using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.App;

/// <summary>
/// Request for updating an existing App category
/// </summary>
public record UpdateAppCategoryRequest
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
    /// The order in which the category appears
    /// </summary>
    [JsonPropertyName("categoryOrder")]
    public decimal CategoryOrder { get; init; } = 0;
}
