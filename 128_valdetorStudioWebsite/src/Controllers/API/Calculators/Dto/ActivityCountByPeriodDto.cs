/*
 * Request settings for an activity-count-by-period block: the shared optional title, description
 * and insert position, plus the duration unit for the counts.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using valdetor.Engine.SuperMath;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

public sealed class ActivityCountByPeriodDto
{
    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }

    /// <summary>
    /// The converter reads the enum member name as text, and an omitted field leaves Days.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public TimeSpanDurationTypeEnum TimeSpanDurationType { get; init; } = TimeSpanDurationTypeEnum.Days;
}
