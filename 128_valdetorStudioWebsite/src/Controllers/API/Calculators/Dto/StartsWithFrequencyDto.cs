using System;
using System.ComponentModel.DataAnnotations;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

/// <summary>
/// Input DTO for creating a Starts With Frequency calculator block.
/// </summary>
public sealed class StartsWithFrequencyDto
{
    /// <summary>
    /// Optional block title.
    /// </summary>
    [StringLength(255)]
    public string? BlockTitle { get; init; }

    /// <summary>
    /// Optional block description.
    /// </summary>
    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    /// <summary>
    /// Optional block the new block is inserted after.
    /// </summary>
    public Guid? InsertAfterBlockId { get; init; }

    /// <summary>
    /// The event column whose first values are counted.
    /// </summary>
    [Required]
    [StringLength(255, MinimumLength = 1)]
    public string ColumnName { get; init; } = string.Empty;
}
