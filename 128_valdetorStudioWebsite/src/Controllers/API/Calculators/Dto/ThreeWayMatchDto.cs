using System;
using System.ComponentModel.DataAnnotations;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

/// <summary>
/// Input DTO for creating a Three Way Match calculator block.
/// </summary>
public sealed class ThreeWayMatchDto
{
    /// <summary>
    /// The value difference tolerated between the matched documents.
    /// </summary>
    public double ValueThreshold { get; init; }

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
    /// The first activity of the match.
    /// </summary>
    [Required]
    [StringLength(255, MinimumLength = 1)]
    public string Activity1Name { get; init; } = string.Empty;

    /// <summary>
    /// The second activity of the match.
    /// </summary>
    [Required]
    [StringLength(255, MinimumLength = 1)]
    public string Activity2Name { get; init; } = string.Empty;

    /// <summary>
    /// The third activity of the match.
    /// </summary>
    [Required]
    [StringLength(255, MinimumLength = 1)]
    public string Activity3Name { get; init; } = string.Empty;

    /// <summary>
    /// The quantity column compared across the activities.
    /// </summary>
    [Required]
    [StringLength(255, MinimumLength = 1)]
    public string QuantityColumnName { get; init; } = string.Empty;

    /// <summary>
    /// The value column compared across the activities.
    /// </summary>
    [Required]
    [StringLength(255, MinimumLength = 1)]
    public string ValueColumnName { get; init; } = string.Empty;
}
