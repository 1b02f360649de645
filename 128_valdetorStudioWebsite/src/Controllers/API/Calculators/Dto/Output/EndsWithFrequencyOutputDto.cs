using System;
using System.Collections.Generic;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output;

/// <summary>
/// Output DTO carrying the materialized response for the EndsWithFrequency calculator.
/// </summary>
public sealed class EndsWithFrequencyOutputDto : CalculatorOutputResponseBase
{
    /// <summary>
    /// The configured event/activity column name (echoed back for display).
    /// </summary>
    public string ColumnName { get; init; } = string.Empty;

    /// <summary>
    /// Ordered schema for the report table.
    /// </summary>
    public TableColumnDto[] Columns { get; init; } = Array.Empty<TableColumnDto>();

    /// <summary>
    /// Row values parallel to <see cref="Columns"/>.
    /// </summary>
    public IDictionary<string, object>[] Rows { get; init; } = Array.Empty<IDictionary<string, object>>();
}
