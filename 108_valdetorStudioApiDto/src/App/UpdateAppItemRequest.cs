using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.App;

/// <summary>
/// Request for updating an existing App item
/// </summary>
public record UpdateAppItemRequest
{
    /// <summary>
    /// Optional custom title (if empty, uses the linked entity's title)
    /// </summary>
    [JsonPropertyName("title")]
    public string? Title { get; init; }

    /// <summary>
    /// Optional custom description (if empty, uses the linked entity's description)
    /// </summary>
    [JsonPropertyName("description")]
    public string? Description { get; init; }

    /// <summary>
    /// Optional category ID (null = final item not in a category)
    /// </summary>
    [JsonPropertyName("appItemCategoryId")]
    public Guid? AppItemCategoryId { get; init; }

    /// <summary>
    /// The order in which the item appears within its category
    /// </summary>
    [JsonPropertyName("itemOrder")]
    public decimal ItemOrder { get; init; } = 0;
}
