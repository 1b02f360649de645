/*
 * Request settings for a find-text block: required search text of 1 to 255 characters, a
 * case-sensitivity flag that is off when omitted, and the shared title, description and insert
 * position.
 */
using System.ComponentModel.DataAnnotations;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

public sealed class FindTextInAttributesDto
{
    [Required]
    [StringLength(255, MinimumLength = 1)]
    public string FindText { get; init; } = string.Empty;

    public bool CaseSensitive { get; init; }

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}
