using System;
using System.Collections.Generic;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output;

/// <summary>
/// Output DTO for the DuplicateEvents calculator: the duplicate event count, the impacted cases,
/// and a report table.
/// </summary>
public sealed class DuplicateEventsOutputDto : CalculatorOutputResponseBase
{
    /// <summary>
    /// Total number of events in the log.
    /// </summary>
    public int TotalEventCount { get; init; }

    /// <summary>
    /// Number of events flagged as duplicates.
    /// </summary>
    public int DuplicateEventCount { get; init; }

    /// <summary>
    /// Number of cases impacted by at least one duplicate.
    /// </summary>
    public int CasesWithDuplicates { get; init; }

    /// <summary>
    /// Ordered schema for the report table.
    /// </summary>
    public TableColumnDto[] Columns { get; init; } = Array.Empty<TableColumnDto>();

    /// <summary>
    /// Row values parallel to <see cref="Columns"/>.
    /// </summary>
    public IDictionary<string, object>[] Rows { get; init; } = Array.Empty<IDictionary<string, object>>();
}
