using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Studio.Website.Controllers.API.Filters.Dto;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

/// <summary>
/// Input DTO for creating a Rate Over Time calculator block.
/// </summary>
public sealed class RateOverTimeDto
{
    /// <summary>
    /// The date attribute the periods are built from.
    /// </summary>
    [StringLength(256)]
    public string? DateAttributeName { get; init; }

    /// <summary>
    /// The activity whose date is used, when the date comes from an activity.
    /// </summary>
    [StringLength(512)]
    public string? DateActivityName { get; init; }

    /// <summary>
    /// The column whose values are aggregated.
    /// </summary>
    [StringLength(256)]
    public string? ValueColumnName { get; init; }

    /// <summary>
    /// Optional attribute filter applied to the cases.
    /// </summary>
    public FilterAttributeDto? AttributeFilter { get; init; }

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
    /// Which occurrence of the activity is used.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public EventSelectionType ActivitySelectionType { get; init; } = EventSelectionType.First;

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
