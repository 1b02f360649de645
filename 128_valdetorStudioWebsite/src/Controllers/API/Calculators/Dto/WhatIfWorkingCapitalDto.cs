using System;
using System.ComponentModel.DataAnnotations;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

/// <summary>
/// Input DTO for creating a What-If Working Capital calculator block.
/// </summary>
public sealed class WhatIfWorkingCapitalDto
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
    /// Number of days payments are assumed to be delayed.
    /// </summary>
    [Range(0, 365)]
    public int IncreaseLateDays { get; init; } = 2;

    /// <summary>
    /// Number of months the scenario covers.
    /// </summary>
    [Range(1, 60)]
    public int NumberOfMonth { get; init; } = 12;
}
