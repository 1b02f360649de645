using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.SuperMath;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

/// <summary>
/// Input DTO for creating a Value Over Time calculator block.
/// </summary>
public sealed class ValueOverTimeDto
{
    /// <summary>
    /// The activity whose date is used, when the date comes from an activity.
    /// </summary>
    [StringLength(255)]
    public string? DateActivityName { get; init; }

    /// <summary>
    /// The column whose values are aggregated.
    /// </summary>
    [StringLength(255)]
    public string? ValueColumnName { get; init; }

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
    /// The date attribute the periods are built from.
    /// </summary>
    [Required]
    [StringLength(255, MinimumLength = 1)]
    public string DateAttributeName { get; init; } = string.Empty;

    /// <summary>
    /// The period granularity.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public DatePeriodEnum OverTimePeriod { get; init; } = DatePeriodEnum.PeriodMonth;

    /// <summary>
    /// The aggregate function applied per period.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public EnumAggregateFunction Function { get; init; } = EnumAggregateFunction.Sum;
}
