/*
 * Request shapes for filter settings, one sealed class per filter kind, with init-only properties
 * so values are fixed once the object is built. Data-annotation attributes carry the per-field
 * checks: Required, StringLength, MinLength and Range. Enum properties marked with
 * JsonStringEnumConverter are read and written by name. Every filter class ends with the same
 * optional BlockTitle, BlockDescription and InsertAfterBlockId properties. The last two classes
 * describe a validation problem as a list of issues, each with a field, a code and a message.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Text;
using valdetor.Engine.FilterAndCalculator.Filter.Time;
using valdetor.Engine.FilterAndCalculator.Filter.Frequency;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;
using ERangeType = valdetor.Engine.FilterAndCalculator.Filter.ERangeType;

namespace valdetor.Studio.Website.Controllers.API.Filters.Dto;

// ============================================================================
// FILTER DTOs
// ============================================================================

public sealed class FilterPeriodDto
{
    /// <summary>
    /// Required cannot fail on a non-nullable enum, so an omitted property keeps the PeriodMonth
    /// default. By default the converter also accepts numeric enum values as well as names.
    /// </summary>
    [Required]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public FilterPeriodEnum PeriodType { get; init; } = FilterPeriodEnum.PeriodMonth;

    /// <summary>
    /// At least one period is needed, so zero or a negative count fails validation. The default is
    /// 1.
    /// </summary>
    [Range(1, int.MaxValue)]
    public int NumberOfPeriods { get; init; } = 1;

    /// <summary>
    /// Defaults to Intersecting when the property is omitted.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ETimeFilterType FilterType { get; init; } = ETimeFilterType.Intersecting;

    public bool OnlyCompletedPeriods { get; init; } = false;

    public bool RemoveFilter { get; init; } = false;

    /// <summary>
    /// StringLength only caps the length here, so a null ActivityName passes, as do the nullable
    /// titles and descriptions throughout.
    /// </summary>
    [StringLength(512)]
    public string? ActivityName { get; init; }

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    /// <summary>
    /// Nullable, so an omitted value deserializes to null. The same holds for every
    /// InsertAfterBlockId below.
    /// </summary>
    public Guid? InsertAfterBlockId { get; init; }
}

public sealed class FilterRangesDto
{
    /// <summary>
    /// Both bounds are percentages from 0 to 100. The defaults of 0 and 100 span the whole range.
    /// </summary>
    [Range(0.0, 100.0)]
    public double LowerRangePercent { get; init; } = 0.0;

    [Range(0.0, 100.0)]
    public double UpperRangePercent { get; init; } = 100.0;

    /// <summary>
    /// Defaults to Duration when the request leaves it out.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ERangeType RangeType { get; init; } = ERangeType.Duration;

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}

public sealed class FilterRemoveActivityIfSameDayDto
{
    /// <summary>
    /// Required already rejects null, empty and whitespace-only text. MinimumLength = 1 repeats the
    /// empty check, and 512 caps the length of the name.
    /// </summary>
    [Required]
    [StringLength(512, MinimumLength = 1)]
    public string ActivityToRemove { get; init; } = string.Empty;

    [Required]
    [StringLength(512, MinimumLength = 1)]
    public string ActivityToCompareTo { get; init; } = string.Empty;

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}

public sealed class FilterRemoveActivityIfSimilarTimeDto
{
    [Required]
    [StringLength(512, MinimumLength = 1)]
    public string ActivityToRemove { get; init; } = string.Empty;

    [Required]
    [StringLength(512, MinimumLength = 1)]
    public string ActivityToCompareTo { get; init; } = string.Empty;

    /// <summary>
    /// Any non-negative number passes. With both defaults the threshold is 5 in
    /// TimeSpanDurationTypeEnum.Days.
    /// </summary>
    [Range(0.0, double.MaxValue)]
    public double ThresholdValue { get; init; } = 5.0;

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public TimeSpanDurationTypeEnum ThresholdUnit { get; init; } = TimeSpanDurationTypeEnum.Days;

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}

public sealed class FilterRemoveDateOutliersDto
{
    public bool FilterEvents { get; init; } = false;

    /// <summary>
    /// Defaults to Threshold, and FilterEvents defaults to false.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ActiveRangeMethodEnum Method { get; init; } = ActiveRangeMethodEnum.Threshold;

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}

public sealed class FilterRemoveSingleEventCasesDto
{
    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}

public sealed class FilterRemoveZeroDurationCasesDto
{
    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}

public sealed class FilterSameDayActivitiesDto
{
    public bool RemoveFilter { get; init; } = false;

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}

public sealed class FilterSameTimeActivitiesDto
{
    public bool RemoveFilter { get; init; } = false;

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}

public sealed class FilterSelectedVariantDto
{
    /// <summary>
    /// Variant text may run to 1024 characters, twice the 512 limit on activity names.
    /// </summary>
    [Required]
    [StringLength(1024, MinimumLength = 1)]
    public string Variant { get; init; } = string.Empty;

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}

public sealed class FilterSelectedVariantsDto
{
    /// <summary>
    /// Required rejects a null array and MinLength(1) rejects an empty one. The individual names
    /// carry no length check.
    /// </summary>
    [Required]
    [MinLength(1)]
    public string[] VariantNames { get; init; } = Array.Empty<string>();

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}

public sealed class FilterSmallEndsDto
{
    /// <summary>
    /// Both factors are fractions from 0 to 1. EndFactor has no initializer, so an omitted value is
    /// 0.0, the same as StartFactor's default.
    /// </summary>
    [Range(0.0, 1.0)]
    public double StartFactor { get; init; } = 0.0;

    [Range(0.0, 1.0)]
    public double EndFactor { get; init; }

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}

public sealed class FilterStartsWithDto
{
    [Required]
    [StringLength(256, MinimumLength = 1)]
    public string ColumnName { get; init; } = string.Empty;

    /// <summary>
    /// As with VariantNames, at least one value is needed, and the strings inside the array are not
    /// checked.
    /// </summary>
    [Required]
    [MinLength(1)]
    public string[] ColumnValues { get; init; } = Array.Empty<string>();

    public bool RemoveFilter { get; init; } = false;

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}

public sealed class FilterSuperTextDto
{
    /// <summary>
    /// Search text of up to 2048 characters, the longest string limit among these filters.
    /// </summary>
    [Required]
    [StringLength(2048, MinimumLength = 1)]
    public string SearchText { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to CasesAndEvent for SearchSource and to Case for FilterType when these are
    /// omitted.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public SearchSourceEnum SearchSource { get; init; } = SearchSourceEnum.CasesAndEvent;

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public SourceEnum FilterType { get; init; } = SourceEnum.Case;

    public bool CaseSensitive { get; init; } = false;

    public bool RemoveFilter { get; init; } = false;

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}

public sealed class FilterTimeBetweenActivitiesDto
{
    [Required]
    [StringLength(512, MinimumLength = 1)]
    public string ActivityName1 { get; init; } = string.Empty;

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public FirstOrLastEnum ActivityNameFirstLast1 { get; init; } = FirstOrLastEnum.First;

    [Required]
    [StringLength(512, MinimumLength = 1)]
    public string ActivityName2 { get; init; } = string.Empty;

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public FirstOrLastEnum ActivityNameFirstLast2 { get; init; } = FirstOrLastEnum.Last;

    /// <summary>
    /// Has no initializer, so an omitted CompareMethod keeps the enum's zero value. Required cannot
    /// catch that on a value type.
    /// </summary>
    [Required]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public CompareMethodEnum CompareMethod { get; init; }

    [Range(0.0, double.MaxValue)]
    public double DurationValue { get; init; }

    /// <summary>
    /// DurationValue defaults to 0. A null DurationValueUpper passes Range, so only a value that is
    /// actually sent gets checked.
    /// </summary>
    [Range(0.0, double.MaxValue)]
    public double? DurationValueUpper { get; init; }

    [Required]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public TimeSpanDurationTypeEnum DurationUnit { get; init; } = TimeSpanDurationTypeEnum.Time;

    /// <summary>
    /// A nullable bool, so the request can leave it unset (null) rather than choose true or false.
    /// </summary>
    public bool? UseWorkingCalendar { get; init; }

    public bool RemoveFilter { get; init; } = false;

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}

public sealed class FilterTopVariantsDto
{
    [Required]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public FilterTopVariantsModeEnum FilterMode { get; init; } = FilterTopVariantsModeEnum.CasePercent;

    /// <summary>
    /// The number is read according to FilterMode. The default of 10 pairs with CasePercent mode.
    /// </summary>
    [Range(0.0, double.MaxValue)]
    public double ThresholdValue { get; init; } = 10.0;

    /// <summary>
    /// False unless the request sets it, like the RemoveFilter flag on the other filter classes.
    /// </summary>
    public bool RemoveFilter { get; init; } = false;

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}

public sealed class FilterValueFrequencyDto
{
    [Required]
    [StringLength(256, MinimumLength = 1)]
    public string ColumnName { get; init; } = string.Empty;

    [Required]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public CompareMethodEnum CompareMethod { get; init; } = CompareMethodEnum.Equal;

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ThresholdTypeEnum ThresholdType { get; init; } = ThresholdTypeEnum.Count;

    /// <summary>
    /// Carries no Range attribute, so any double, including a negative one, passes the annotation
    /// checks.
    /// </summary>
    public double CompareThreshold { get; init; }

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}

public sealed class FilterVariantFrequencyDto
{
    /// <summary>
    /// Percent bounds from 0 to 100, with defaults that span the full range.
    /// </summary>
    [Range(0.0, 100.0)]
    public double MinimumPercent { get; init; } = 0.0;

    [Range(0.0, 100.0)]
    public double MaximumPercent { get; init; } = 100.0;

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}

public sealed class FilterValidationProblemDto
{
    /// <summary>
    /// Error defaults to the text SemanticValidation. FilterType starts empty, and Issues starts as
    /// an empty array rather than null.
    /// </summary>
    public string Error { get; init; } = "SemanticValidation";
    public string FilterType { get; init; } = string.Empty;
    public FilterValidationIssue[] Issues { get; init; } = Array.Empty<FilterValidationIssue>();
}

public sealed class FilterValidationIssue
{
    /// <summary>
    /// Each issue pairs a field name with a code and a readable message, and all three default to
    /// empty strings.
    /// </summary>
    public string Field { get; init; } = string.Empty;
    public string Code { get; init; } = string.Empty;
    public string Message { get; init; } = string.Empty;
}
