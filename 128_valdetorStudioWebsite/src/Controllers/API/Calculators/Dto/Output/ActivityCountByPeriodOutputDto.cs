using System;
using System.Collections.Generic;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output;

/// <summary>
/// Output DTO carrying the materialized Activity Count by Period,
/// the number of cases (or events) executed in each time period.
/// </summary>
public sealed class ActivityCountByPeriodOutputDto : CalculatorOutputResponseBase
{
    /// <summary>
    /// The time granularity of the count report.
    /// </summary>
    public string TimeSpanDurationType { get; init; } = string.Empty;

    /// <summary>
    /// Ordered schema for the report table.
    /// </summary>
    public TableColumnDto[] Columns { get; init; } = Array.Empty<TableColumnDto>();

    /// <summary>
    /// Row values parallel to <see cref="Columns"/>.
    /// </summary>
    public IDictionary<string, object>[] Rows { get; init; } = Array.Empty<IDictionary<string, object>>();
}
