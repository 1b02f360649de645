using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using valdetor.Engine.SuperMath;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

/// <summary>
/// Input DTO for creating a Sum Event Column With Value calculator block.
/// </summary>
public sealed class SumEventColumnWithValueDto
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
    /// The event column to sum.
    /// </summary>
    [Required]
    [StringLength(255, MinimumLength = 1)]
    public string EventColumnName { get; init; } = string.Empty;

    /// <summary>
    /// The activity value the events must have.
    /// </summary>
    [Required]
    [StringLength(255, MinimumLength = 1)]
    public string ActivityValue { get; init; } = string.Empty;

    /// <summary>
    /// The duration unit of the result.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public TimeSpanDurationTypeEnum DurationType { get; init; } = TimeSpanDurationTypeEnum.Days;
}
