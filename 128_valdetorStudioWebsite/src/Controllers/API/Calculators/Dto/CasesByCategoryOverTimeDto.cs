/*
 * Request settings for a cases-by-category-over-time block. It holds a required category column,
 * an optional date source given by attribute or activity name, the period and aggregation choices,
 * category limits and ordering, and the shared title, description and insert position. Enum fields
 * are read by member name. Any field left out of the body keeps the initializer shown.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using valdetor.Engine.FilterAndCalculator.Calculator.Advanced;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

public sealed class CasesByCategoryOverTimeDto
{
    /// <summary>
    /// Required fails on null, empty or whitespace-only text. This limit is 256 characters, while
    /// the title is limited to 255.
    /// </summary>
    [Required]
    [StringLength(256, MinimumLength = 1)]
    public string CategoryColumnName { get; init; } = string.Empty;

    [StringLength(256)]
    public string? DateAttributeName { get; init; }

    [StringLength(512)]
    public string? DateActivityName { get; init; }

    /// <summary>
    /// The range allows 0, which is also the value when the field is omitted.
    /// </summary>
    [Range(0, 1000)]
    public int MaxTimePeriods { get; init; }

    [StringLength(256)]
    public string? ValueColumnName { get; init; }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public EventSelectionType ActivitySelectionType { get; init; } = EventSelectionType.First;

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public DatePeriodEnum OverTimePeriod { get; init; } = DatePeriodEnum.PeriodWeek;

    public bool AutomaticDurationCalculation { get; init; }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public EnumAggregateFunction Function { get; init; } = EnumAggregateFunction.AbsoluteFrequency;

    public string? FilterListSettings { get; init; }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public TimeSpanDurationTypeEnum TimespanAggregateDurationType { get; init; } = TimeSpanDurationTypeEnum.Days;

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
    /// <summary>
    /// No Range check applies here, so any double passes validation.
    /// </summary>
    public double MinimumRate { get; init; } = 0.5;

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public EnumOrdering CategoryOrdering { get; init; } = EnumOrdering.Descending;

    /// <summary>
    /// Validation accepts 1 to 100 categories; a value such as 0 or 101 is rejected before the
    /// block is built.
    /// </summary>
    [Range(1, 100)]
    public int MaxCategories { get; init; } = 10;
}
