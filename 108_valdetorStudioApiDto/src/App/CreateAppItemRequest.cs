using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.App;

/// <summary>
/// Request for creating a new App item
/// </summary>
public record CreateAppItemRequest
{
    /// <summary>
    /// Custom title (if empty, uses the linked entity's title)
    /// </summary>
    [JsonPropertyName("title")]
    public required string? Title { get; init; }

    /// <summary>
    /// Optional custom description (if empty, uses the linked entity's description)
    /// </summary>
    [JsonPropertyName("description")]
    public string? Description { get; init; }

    /// <summary>
    /// The type of entity (1 = Notebook, 3 = Report)
    /// </summary>
    [Required]
    [JsonPropertyName("entityType")]
    public required byte EntityType { get; init; }

    /// <summary>
    /// The ID of the notebook or report
    /// </summary>
    [Required]
    [JsonPropertyName("entityId")]
    public required Guid EntityId { get; init; }

    /// <summary>
    /// Optional category ID (null = final item not in a category)
    /// </summary>
    [JsonPropertyName("appItemCategoryId")]
    public Guid? AppItemCategoryId { get; init; }

    /// <summary>
    /// The order in which the item appears within its category (default: 0, auto-calculated if not provided)
    /// </summary>
    [JsonPropertyName("itemOrder")]
    public decimal ItemOrder { get; init; } = 0;
}
