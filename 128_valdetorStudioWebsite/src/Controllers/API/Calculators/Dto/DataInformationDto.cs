/*
 * Request settings for a data-information block: only an optional title, an optional description
 * and the block to insert after.
 */
using System.ComponentModel.DataAnnotations;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

public sealed class DataInformationDto
{
    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}
