using System.ComponentModel.DataAnnotations;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

/// <summary>
/// Request body for a case-durations block.
/// </summary>
public sealed class CaseDurationsDto
{
    /// <summary>
    /// Indicates whether to use the working calendar when calculating case durations.
    /// </summary>
    public bool? UseWorkingCalendar { get; init; }

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}
