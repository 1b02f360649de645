using System;
using System.Collections.Generic;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output;

/// <summary>
/// Output DTO carrying the materialized Find Text table (FindTextInAttributes calculator).
/// </summary>
public sealed class FindTextInAttributesOutputDto : CalculatorOutputResponseBase
{
    /// <summary>
    /// The text configured to be found (echoed back for display).
    /// </summary>
    public string? FindText { get; init; }

    /// <summary>
    /// Ordered schema for the result table.
    /// </summary>
    public TableColumnDto[] Columns { get; init; } = Array.Empty<TableColumnDto>();

    /// <summary>
    /// Row values parallel to <see cref="Columns"/>.
    /// </summary>
    public IDictionary<string, object>[] Rows { get; init; } = Array.Empty<IDictionary<string, object>>();
}
