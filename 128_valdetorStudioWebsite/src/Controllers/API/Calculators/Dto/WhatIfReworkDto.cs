using System;
using System.ComponentModel.DataAnnotations;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

/// <summary>
/// Input DTO for creating a What-If Rework calculator block.
/// </summary>
public sealed class WhatIfReworkDto
{
    /// <summary>
    /// The average time a change takes.
    /// </summary>
    public string? AverageChangeTime { get; init; }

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
    /// The average hourly salary used to cost the rework.
    /// </summary>
    public double AverageSalary { get; init; } = 40d;

    /// <summary>
    /// The fraction by which rework is assumed to be reduced, between 0 and 1.
    /// </summary>
    [Range(0d, 1d)]
    public double ReductionPercent { get; init; } = 0.2;
}
