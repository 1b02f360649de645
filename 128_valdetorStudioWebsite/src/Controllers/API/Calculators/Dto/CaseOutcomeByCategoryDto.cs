/*
 * Request settings for a case-outcome-by-category block, naming one attribute plus the shared
 * optional title, description and insert position.
 */
using System.ComponentModel.DataAnnotations;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

public sealed class CaseOutcomeByCategoryDto
{
    /// <summary>
    /// Required fails on null, empty or whitespace-only text, so the empty default never passes
    /// validation.
    /// </summary>
    [Required]
    [StringLength(255, MinimumLength = 1)]
    public string AttributeName { get; init; } = string.Empty;

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}
