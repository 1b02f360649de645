using System;
using System.Collections.Generic;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output;

/// <summary>
/// Output DTO carrying the materialized Case Frequency result table for the
/// CaseFrequencyByFirstEvent calculator.
/// </summary>
public sealed class CaseFrequencyByFirstEventOutputDto : CalculatorOutputResponseBase
{
    /// <summary>
    /// The configured event column name (echoed back for display).
    /// </summary>
    public string EventColumnName { get; init; } = string.Empty;

    /// <summary>
    /// Ordered schema for the report table.
    /// </summary>
    public TableColumnDto[] Columns { get; init; } = Array.Empty<TableColumnDto>();

    /// <summary>
    /// Row values parallel to <see cref="Columns"/>.
    /// </summary>
    public IDictionary<string, object>[] Rows { get; init; } = Array.Empty<IDictionary<string, object>>();
}

/// <summary>
/// Output DTO for the CaseFrequencyByLastEvent calculator. Identical shape to
/// <see cref="CaseFrequencyByFirstEventOutputDto"/>.
/// </summary>
public sealed class CaseFrequencyByLastEventOutputDto : CalculatorOutputResponseBase
{
    /// <summary>
    /// The configured event column name (echoed back for display).
    /// </summary>
    public string EventColumnName { get; init; } = string.Empty;

    /// <summary>
    /// Ordered schema for the report table.
    /// </summary>
    public TableColumnDto[] Columns { get; init; } = Array.Empty<TableColumnDto>();

    /// <summary>
    /// Row values parallel to <see cref="Columns"/>.
    /// </summary>
    public IDictionary<string, object>[] Rows { get; init; } = Array.Empty<IDictionary<string, object>>();
}
