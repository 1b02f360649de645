/*
 * Request settings for a duplicate-events block: a timestamp flag that is on by default, a row cap
 * of 1 to 100000, and the shared title, description and insert position.
 */
using System.ComponentModel.DataAnnotations;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

public sealed class DuplicateEventsDto
{
    public bool IncludeTimestamp { get; init; } = true;

    [Range(1, 100000)]
    public int MaxRowsToReturn { get; init; } = 1000;

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}
