/*
 * Request settings for a histogram block. It holds a required column, the bin count, a calculation
 * mode, optional minimum and maximum bounds, duration units, an optional value column or activity,
 * and the aggregate function with the event selection. Enum fields bind by member name.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

public sealed class HistogramDto
{
    [Required]
    [StringLength(256, MinimumLength = 1)]
    public string ColumnName { get; init; } = string.Empty;

    [Range(1, 1000)]
    public int NumberOfBins { get; init; } = 16;

    /// <summary>
    /// This field has no initializer, so an omitted mode is the enum's zero value. The same holds
    /// for both duration-unit fields.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public CalculationModeEnum CalculationMode { get; init; }

    /// <summary>
    /// Null leaves a bound unset. No check requires MinValue to be below MaxValue.
    /// </summary>
    public double? MinValue { get; init; }
    public double? MaxValue { get; init; }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public TimeSpanDurationTypeEnum TimespanDurationType { get; init; }

    [StringLength(256)]
    public string? ValueColumnName { get; init; }

    [StringLength(512)]
    public string? ValueActivityName { get; init; }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public EnumAggregateFunction Function { get; init; } = EnumAggregateFunction.Count;

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public EventSelectionType ActivitySelectionType { get; init; } = EventSelectionType.All;

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public TimeSpanDurationTypeEnum TimespanAggregateDurationType { get; init; }

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}
