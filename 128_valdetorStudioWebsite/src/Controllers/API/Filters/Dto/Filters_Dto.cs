/*
 * Defines the JSON request bodies for creating filter blocks, plus one generic response envelope;
 * the types hold data and have no behaviour. Each request type carries its filter's settings, and
 * most end with the same optional BlockTitle, BlockDescription and InsertAfterBlockId.
 * Data-annotation attributes state the limits that model validation checks, and enum properties
 * marked with JsonStringEnumConverter are written as member names rather than numbers. Every
 * property is init-only with an initializer where a default matters, so a field left out of the
 * JSON keeps that initializer value. DateSelectionDto is nested twice inside FilterDateDto, and
 * FilterBlockResponseDto wraps any of the others as its Config.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Date;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.FilterAndCalculator.Filter.Time;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;

namespace valdetor.Studio.Website.Controllers.API.Filters.Dto
{
    /// <summary>
    /// One bound of a date selection; FilterDateDto holds a start and an end copy. No validation
    /// attributes sit on any of its properties, so every combination of values passes annotation
    /// checks.
    /// </summary>
    public sealed class DateSelectionDto
    {
        /// <summary>
        /// Left null when the JSON omits it or sends null, and nothing here requires it.
        /// </summary>
        public DateTime? Time { get; init; }

        /// <summary>
        /// Has no initializer, so an omitted Variable becomes the enum's zero member rather than
        /// any chosen default.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public TimeVariableEnum Variable { get; init; }

        /// <summary>
        /// Has no Range attribute, so zero and negative counts pass validation, and an omitted
        /// value arrives as 0.
        /// </summary>
        public int NumberOfPeriods { get; init; }

        /// <summary>
        /// System.Text.Json sets only the properties present in the JSON, so an omitted direction
        /// keeps Past instead of the enum's zero value.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public TimeDirectionEnum TimeDirection { get; init; } = TimeDirectionEnum.Past;
    }

    /// <summary>
    /// Keeps a percent window on a 0 to 100 scale. Range is inclusive at both ends, so 0 and 100
    /// pass and 100.5 fails. Each bound is checked on its own, so nothing in this class requires
    /// MinimumPercent to be at most MaximumPercent. With both fields omitted the window is 0 to
    /// 100.
    /// </summary>
    public sealed class FilterActivityFrequencyDto
    {
        /// <summary>
        /// An omitted value stays 0, the lower end of the allowed range.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Range(0.0, 100.0)]
        public double MinimumPercent { get; init; }

        /// <summary>
        /// Starts at 100 so that omitting the field leaves the upper bound fully open.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Range(0.0, 100.0)]
        public double MaximumPercent { get; init; } = 100.0;

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        /// <summary>
        /// Null when omitted; no attribute checks the id, so any Guid passes validation here.
        /// </summary>
        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Apart from the shared block fields, the only setting is the deduplication method, whose
    /// default is set below.
    /// </summary>
    public sealed class FilterActivityLoopsDto
    {
        /// <summary>
        /// An omitted method keeps GlobalDeduplication, not the enum's zero member.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public DeduplicationMethodEnum DeduplicationMethod { get; init; } = DeduplicationMethodEnum.GlobalDeduplication;

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Names one activity value and a count to compare against.
    /// </summary>
    public sealed class FilterActivityMoreThanDto
    {
        /// <summary>
        /// Required rejects null, "" and whitespace-only strings such as "  ", and StringLength
        /// adds a 1 to 512 character limit. Because the initializer is string.Empty, omitting the
        /// field fails Required rather than slipping through.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(512, MinimumLength = 1)]
        public string ActivityValue { get; init; } = string.Empty;

        /// <summary>
        /// Range(0, int.MaxValue) rejects negatives; an omitted count stays 0, which passes.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Range(0, int.MaxValue)]
        public int MoreThanCount { get; init; }

        /// <summary>
        /// Defaults to true, so only an explicit false in the JSON turns it off.
        /// </summary>
        public bool KeepSelected { get; init; } = true;

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Carries a single required activity value plus the shared block fields.
    /// </summary>
    public sealed class FilterActivityNotPresentDto
    {
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(512, MinimumLength = 1)]
        public string ActivityValue { get; init; } = string.Empty;

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Has exactly the fields of FilterActivityNotPresentDto; only the class name tells the two
    /// apart.
    /// </summary>
    public sealed class FilterActivityOnceDto
    {
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(512, MinimumLength = 1)]
        public string ActivityValue { get; init; } = string.Empty;

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Wraps a single settings string. The string's contents are not parsed or checked here.
    /// </summary>
    public sealed class FilterAndDto
    {
        /// <summary>
        /// Required fails on the string.Empty default, so a request without this field is rejected.
        /// Unlike most strings in this file it has no length limit.
        /// </summary>
        [Required]
        public string FilterListSettings { get; init; } = string.Empty;

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Compares one column against values. No attribute ties the value fields to CompareMethod, so
    /// any mix of CompareValue, CompareArray, LowerValue and UpperValue, including none, passes
    /// validation.
    /// </summary>
    public sealed class FilterAttributeDto
    {
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(256, MinimumLength = 1)]
        public string ColumnName { get; init; } = string.Empty;

        /// <summary>
        /// Required can never fail on a non-nullable enum: an omitted CompareMethod becomes the
        /// enum's zero member and still counts as present.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public CompareMethodEnum CompareMethod { get; init; }

        /// <summary>
        /// Typed as object, so System.Text.Json stores any non-null JSON value here as a
        /// JsonElement rather than converting it to a number, string or date; JSON null gives null.
        /// </summary>
        public object? CompareValue { get; init; }
        /// <summary>
        /// Each element of a JSON array lands as a JsonElement, and a missing or null array stays
        /// null.
        /// </summary>
        public object[]? CompareArray { get; init; }
        public object? LowerValue { get; init; }
        public object? UpperValue { get; init; }

        /// <summary>
        /// Units default to Days when the field is omitted.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public TimeSpanDurationTypeEnum TimeSpanUnits { get; init; } = TimeSpanDurationTypeEnum.Days;

        /// <summary>Optional. For use when ColumnName refers to an event attribute. Specifies the activity name.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(512)]
        public string? ActivityNameIfEventAttribute { get; init; }

        /// <summary>
        /// Defaults to false, the bool default, when omitted.
        /// </summary>
        public bool RemoveFilter { get; init; }

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Mirrors FilterAttributeDto without LowerValue, UpperValue and the activity name, so only
    /// single-value and array comparisons can be expressed.
    /// </summary>
    public sealed class FilterAttributeEventsDto
    {
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(256, MinimumLength = 1)]
        public string ColumnName { get; init; } = string.Empty;

        [System.ComponentModel.DataAnnotations.Required]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public CompareMethodEnum CompareMethod { get; init; }

        /// <summary>
        /// As in FilterAttributeDto, a non-null value arrives as a JsonElement.
        /// </summary>
        public object? CompareValue { get; init; }
        public object[]? CompareArray { get; init; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public TimeSpanDurationTypeEnum TimeSpanUnits { get; init; } = TimeSpanDurationTypeEnum.Days;

        public bool RemoveFilter { get; init; }

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Generic response envelope for one filter block. The class constraint on TConfig lets Config
    /// be declared nullable, so the same shape can carry any of the request types above or no
    /// config at all.
    /// </summary>
    public sealed class FilterBlockResponseDto<TConfig>
        where TConfig : class
    {
        /// <summary>
        /// Starts empty rather than null, so the serialized response always holds a string here.
        /// </summary>
        public string FilterType { get; init; } = string.Empty;
        public Guid BlockId { get; init; }
        /// <summary>
        /// Null when no config is attached.
        /// </summary>
        public TConfig? Config { get; init; }
        public string? EnglishText { get; init; }
        public DateTime DateCreated { get; init; }
        /// <summary>
        /// Nullable, unlike DateCreated, so the value can be absent.
        /// </summary>
        public DateTime? DateModified { get; init; }
        /// <summary>
        /// Starts as an empty array, so a block without warnings serializes as [] rather than null.
        /// </summary>
        public string[] Warnings { get; init; } = Array.Empty<string>();
    }

    /// <summary>
    /// Free-text search against a case column. SearchForText allows up to 2048 characters, four
    /// times the activity-name limit used elsewhere.
    /// </summary>
    public sealed class FilterCaseAttributeContainDto
    {
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(256, MinimumLength = 1)]
        public string CaseColumnName { get; init; } = string.Empty;

        /// <summary>
        /// Required together with MinimumLength = 1 means "" and whitespace-only text are both
        /// rejected.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(2048, MinimumLength = 1)]
        public string SearchForText { get; init; } = string.Empty;

        public bool KeepSelected { get; init; } = true;

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Matches a case column against a value that is not required.
    /// </summary>
    public sealed class FilterCaseAttributeDto
    {
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(256, MinimumLength = 1)]
        public string CaseColumnName { get; init; } = string.Empty;

        /// <summary>
        /// Optional; when present it arrives as a JsonElement because the property is typed object.
        /// </summary>
        public object? CaseValue { get; init; }

        public bool KeepSelected { get; init; } = true;

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Duration window in the chosen unit. Both bounds default so a request that sets neither
    /// covers every non-negative duration: MinDuration 0 and MaxDuration double.MaxValue.
    /// </summary>
    public sealed class FilterCaseDurationDto
    {
        [System.ComponentModel.DataAnnotations.Range(0.0, double.MaxValue)]
        public double MinDuration { get; init; }

        /// <summary>
        /// The double.MaxValue default sits exactly on the Range limit and therefore passes.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Range(0.0, double.MaxValue)]
        public double MaxDuration { get; init; } = double.MaxValue;

        /// <summary>
        /// Defaults to Hours, while the attribute DTOs default their units to Days.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public TimeSpanDurationTypeEnum DurationUnit { get; init; } = TimeSpanDurationTypeEnum.Hours;

        /// <summary>
        /// Nullable, so an omitted value (null) stays distinct from an explicit false.
        /// </summary>
        public bool? UseWorkingCalendar { get; init; }
        public bool RemoveFilter { get; init; }

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// All three names are required and limited to 1 to 256 or 1 to 512 characters; empty or
    /// whitespace-only names fail.
    /// </summary>
    public sealed class FilterCasesNotMatchingEventAttributesDto
    {
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(256, MinimumLength = 1)]
        public string EventColumnName { get; init; } = string.Empty;

        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(512, MinimumLength = 1)]
        public string Activity1 { get; init; } = string.Empty;

        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(512, MinimumLength = 1)]
        public string Activity2 { get; init; } = string.Empty;

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Unlike the other request types, nothing here carries a validation attribute, so no length or
    /// presence limit is checked on any of its fields.
    /// </summary>
    public sealed class FilterDateDto
    {
        /// <summary>
        /// Has no initializer, so each selection is null when omitted from the JSON.
        /// </summary>
        public DateSelectionDto StartDateSelection { get; init; }
        public DateSelectionDto EndDateSelection { get; init; }

        /// <summary>
        /// This filter defaults to Contained, while the date range and past-months filters default to
        /// Intersecting.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ETimeFilterType FilterType { get; init; } = ETimeFilterType.Contained;

        /// <summary>
        /// Without initializers these strings stay null when omitted, and their length is
        /// unchecked.
        /// </summary>
        public string ActivityName { get; init; }
        public string AttributeName { get; init; }
        public bool RemoveFilter { get; init; }
        public string BlockTitle { get; init; }
        public string BlockDescription { get; init; }
        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Deadline search settings. SearchType has no initializer, so an omitted value becomes the
    /// enum's zero member, while FilterDiscountDateDto and FilterDueDateDto fall back to
    /// ActivityTimeGreaterThan.
    /// </summary>
    public sealed class FilterDeadlineDto
    {
        [System.ComponentModel.DataAnnotations.Required]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public DeadlineSearchType SearchType { get; init; }

        /// <summary>
        /// Optional with no minimum length, so "" passes as well as null.
        /// </summary>
        [System.ComponentModel.DataAnnotations.StringLength(512)]
        public string? ActivityName { get; init; }

        /// <summary>
        /// Capped at 256 characters, matching the other column-name limits.
        /// </summary>
        [System.ComponentModel.DataAnnotations.StringLength(256)]
        public string? AttributeTimeName { get; init; }

        public bool RemoveFilter { get; init; }

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Carries timing and error or warning text alongside the shared block fields.
    /// </summary>
    public sealed class FilterDebugDto
    {
        /// <summary>
        /// No Range attribute, so any double, negative included, passes validation.
        /// </summary>
        public double ExecutionSeconds { get; init; }
        public bool HasError { get; init; }

        /// <summary>
        /// Limited to 1000 characters; null is allowed.
        /// </summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? ErrorMessage { get; init; }

        public bool HasWarning { get; init; }

        /// <summary>
        /// Same 1000-character cap as ErrorMessage.
        /// </summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? WarningMessage { get; init; }

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Defaults to ActivityTimeGreaterThan, so Required is always met even when the field is omitted.
    /// </summary>
    public sealed class FilterDiscountDateDto
    {
        [System.ComponentModel.DataAnnotations.Required]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public DeadlineSearchType SearchType { get; init; } = DeadlineSearchType.ActivityTimeGreaterThan;

        public bool RemoveFilter { get; init; }

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Defaults to ActivityTimeGreaterThan when the search type is omitted.
    /// </summary>
    public sealed class FilterDueDateDto
    {
        [System.ComponentModel.DataAnnotations.Required]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public DeadlineSearchType SearchType { get; init; } = DeadlineSearchType.ActivityTimeGreaterThan;

        public bool RemoveFilter { get; init; }

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Required rejects a null array and MinLength(1) rejects []. The elements themselves are
    /// unchecked, so [""] passes.
    /// </summary>
    public sealed class FilterDuplicatesDto
    {
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.MinLength(1)]
        public string[] ColumnNames { get; init; } = Array.Empty<string>();

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Column name plus a list of values to match against.
    /// </summary>
    public sealed class FilterEndsWithDto
    {
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(256, MinimumLength = 1)]
        public string ColumnName { get; init; } = string.Empty;

        /// <summary>
        /// Same rule as ColumnNames in FilterDuplicatesDto: null and [] fail, but empty elements
        /// are not checked.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.MinLength(1)]
        public string[] ColumnValues { get; init; } = Array.Empty<string>();

        /// <summary>
        /// Defaults to false when omitted.
        /// </summary>
        public bool RemoveFilter { get; init; }

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Event-column counterpart of FilterCaseAttributeContainDto, with the same 2048-character
    /// search limit and KeepSelected default.
    /// </summary>
    public sealed class FilterEventAttributeContainDto
    {
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(256, MinimumLength = 1)]
        public string EventColumnName { get; init; } = string.Empty;

        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(2048, MinimumLength = 1)]
        public string SearchForText { get; init; } = string.Empty;

        public bool KeepSelected { get; init; } = true;

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Event-column counterpart of FilterCaseAttributeDto; EventValue is optional and arrives as a
    /// JsonElement when set.
    /// </summary>
    public sealed class FilterEventAttributeDto
    {
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(256, MinimumLength = 1)]
        public string EventColumnName { get; init; } = string.Empty;

        public object? EventValue { get; init; }

        public bool KeepSelected { get; init; } = true;

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Names one case column and one event column, each required with 1 to 256 characters.
    /// </summary>
    public sealed class FilterEventAttributeSameAsCaseAttributeDto
    {
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(256, MinimumLength = 1)]
        public string CaseColumnName { get; init; } = string.Empty;

        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(256, MinimumLength = 1)]
        public string EventColumnName { get; init; } = string.Empty;

        /// <summary>
        /// Defaults to true, so only an explicit false changes it.
        /// </summary>
        public bool KeepEventIfNull { get; init; } = true;

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Shares its exact fields with FilterEventAttributesNotAllTheSameDto; the class name alone
    /// distinguishes them.
    /// </summary>
    public sealed class FilterEventAttributesMustAllBeTheSameDto
    {
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(256, MinimumLength = 1)]
        public string EventColumnName { get; init; } = string.Empty;

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Same single required event column as FilterEventAttributesMustAllBeTheSameDto.
    /// </summary>
    public sealed class FilterEventAttributesNotAllTheSameDto
    {
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(256, MinimumLength = 1)]
        public string EventColumnName { get; init; } = string.Empty;

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Count window whose defaults, 0 and int.MaxValue, admit every non-negative count. Each bound
    /// is range-checked separately.
    /// </summary>
    public sealed class FilterEventCountPerCaseDto
    {
        [System.ComponentModel.DataAnnotations.Range(0, int.MaxValue)]
        public int MinCount { get; init; }

        [System.ComponentModel.DataAnnotations.Range(0, int.MaxValue)]
        public int MaxCount { get; init; } = int.MaxValue;

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Event date window. Because both dates are nullable, Required has real effect: an omitted or
    /// null date fails validation, unlike Required on the enums in this file.
    /// </summary>
    public sealed class FilterEventDateRangeDto
    {
        [System.ComponentModel.DataAnnotations.Required]
        public DateTime? StartDate { get; init; }

        [System.ComponentModel.DataAnnotations.Required]
        public DateTime? EndDate { get; init; }

        /// <summary>
        /// Defaults to Intersecting when omitted.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ETimeFilterType FilterType { get; init; } = ETimeFilterType.Intersecting;

        /// <summary>
        /// Optional, so null or "" passes; only the 512-character cap applies.
        /// </summary>
        [System.ComponentModel.DataAnnotations.StringLength(512)]
        public string? ActivityName { get; init; }

        public bool RemoveFilter { get; init; }

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Positions events relative to one required activity and one optional second activity.
    /// </summary>
    public sealed class FilterEventsBeforeOrAfterActivityDto
    {
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(512, MinimumLength = 1)]
        public string ActivityName { get; init; } = string.Empty;

        /// <summary>
        /// Defaults to Before, so Required is met even when the field is omitted.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public BeforeOrAfterEnum BeforeOrAfterSelection { get; init; } = BeforeOrAfterEnum.Before;

        /// <summary>
        /// Optional with no minimum length, unlike ActivityName above.
        /// </summary>
        [System.ComponentModel.DataAnnotations.StringLength(512)]
        public string? ActivityName2 { get; init; }

        /// <summary>
        /// Named RemoveEvents here rather than RemoveFilter; omitted means false.
        /// </summary>
        public bool RemoveEvents { get; init; }

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Limits a selection to a number of cases.
    /// </summary>
    public sealed class FilterFirstCasesDto
    {
        /// <summary>
        /// Defaults to 100; Range(1, int.MaxValue) rejects 0 and negatives.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Range(1, int.MaxValue)]
        public int NumberOfCases { get; init; } = 100;

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Two required activity names and a method, plus optional attribute names.
    /// </summary>
    public sealed class FilterFollowsDto
    {
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(512, MinimumLength = 1)]
        public string ActivityFirst { get; init; } = string.Empty;

        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(512, MinimumLength = 1)]
        public string ActivityFollows { get; init; } = string.Empty;

        /// <summary>
        /// No initializer, so an omitted method becomes the enum's zero member and still satisfies
        /// Required.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public FollowMethodEnum FollowMethod { get; init; }

        /// <summary>
        /// Optional column names, each capped at 256 characters; null and "" both pass.
        /// </summary>
        [System.ComponentModel.DataAnnotations.StringLength(256)]
        public string? AttributeName { get; init; }

        [System.ComponentModel.DataAnnotations.StringLength(256)]
        public string? CompareAttributeName { get; init; }

        /// <summary>
        /// Defaults to false when omitted.
        /// </summary>
        public bool UseDateIfNoTime { get; init; }
        public bool RemoveFilter { get; init; }

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Holds a single required end time.
    /// </summary>
    public sealed class FilterMaxEndTimeDto
    {
        /// <summary>
        /// Nullable, so a missing or null EndTime fails Required instead of silently becoming
        /// DateTime.MinValue.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public DateTime? EndTime { get; init; }

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Holds a single required start time.
    /// </summary>
    public sealed class FilterMinStartTimeDto
    {
        /// <summary>
        /// Same nullable-plus-Required rule as EndTime in FilterMaxEndTimeDto.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public DateTime? StartTime { get; init; }

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Has the same shape as FilterAndDto and the same Required rule on FilterListSettings.
    /// </summary>
    public sealed class FilterOrDto
    {
        [System.ComponentModel.DataAnnotations.Required]
        public string FilterListSettings { get; init; } = string.Empty;

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }

    /// <summary>
    /// Relative window counted in months back.
    /// </summary>
    public sealed class FilterPastMonthsDto
    {
        /// <summary>
        /// Defaults to 12; Range(1, int.MaxValue) rejects 0 and negatives.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Range(1, int.MaxValue)]
        public int NumberOfMonths { get; init; } = 12;

        /// <summary>
        /// Defaults to false when omitted.
        /// </summary>
        public bool OnlyCompletedMonths { get; init; }

        /// <summary>
        /// Defaults to Intersecting, the same default as FilterEventDateRangeDto.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ETimeFilterType FilterType { get; init; } = ETimeFilterType.Intersecting;

        /// <summary>Optional. Max 255 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? BlockTitle { get; init; }

        /// <summary>Optional. Max 1,000 characters.</summary>
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? BlockDescription { get; init; }

        public Guid? InsertAfterBlockId { get; init; }
    }
}
