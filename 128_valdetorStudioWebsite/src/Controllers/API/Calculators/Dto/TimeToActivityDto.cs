using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using valdetor.Engine.Model.Super;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

/// <summary>
/// Input DTO for creating a Time To Activity calculator block.
/// </summary>
public sealed class TimeToActivityDto
{
    /// <summary>
    /// Number of slowest cases to report.
    /// </summary>
    [Range(0, int.MaxValue)]
    public int SlowestCount { get; init; }

    /// <summary>
    /// Whether the working calendar is used for durations.
    /// </summary>
    public bool? UseWorkingCalendar { get; init; }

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
    /// The event column the activity values are read from.
    /// </summary>
    [Required]
    [StringLength(255, MinimumLength = 1)]
    public string ColumnName { get; init; } = string.Empty;

    /// <summary>
    /// The activity value measured to.
    /// </summary>
    [Required]
    [StringLength(255, MinimumLength = 1)]
    public string EventValue { get; init; } = string.Empty;

    /// <summary>
    /// Which occurrence of the activity is used.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public EventSelectionType SelectionType { get; init; } = EventSelectionType.First;
}
