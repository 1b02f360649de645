/*
 * Request settings for a process-follows block: a legacy-map flag that is off by default, a
 * top-variant count of 1 to 1000, and the shared title, description and insert position.
 */
using System.ComponentModel.DataAnnotations;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

public sealed class ProcessFollowsDto
{
    public bool IsLegacyMap { get; init; }

    [Range(1, 1000)]
    public int DefaultTopNVariants { get; init; } = 5;

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}
