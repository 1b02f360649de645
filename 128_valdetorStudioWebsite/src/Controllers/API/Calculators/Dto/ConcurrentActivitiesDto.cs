/*
 * Request settings for a concurrent-activities block: a case-share threshold in the range 0 to 1,
 * a self-loop flag that is on by default, and the shared optional title, description and insert
 * position.
 */
using System.ComponentModel.DataAnnotations;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

public sealed class ConcurrentActivitiesDto
{
    [Range(0.0, 1.0)]
    public double MinCasePercentThreshold { get; init; } = 0.05;

    public bool IncludeSelfLoops { get; init; } = true;

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}
