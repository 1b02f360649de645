/*
 * Request settings for a frequency-by-attribute block, naming one column plus the shared optional
 * title, description and insert position.
 */
using System.ComponentModel.DataAnnotations;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

public sealed class FrequencyByAttributeDto
{
    /// <summary>
    /// Required fails on null, empty or whitespace-only text. This limit is 256 characters, while
    /// the title is limited to 255.
    /// </summary>
    [Required]
    [StringLength(256, MinimumLength = 1)]
    public string ColumnName { get; init; } = string.Empty;

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}
