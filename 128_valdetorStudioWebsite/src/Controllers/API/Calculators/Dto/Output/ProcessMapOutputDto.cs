using System;
using System.Collections.Generic;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output;

/// <summary>
/// Output DTO carrying the materialized Process Map result table (ProcessMap calculator).
/// </summary>
public sealed class ProcessMapOutputDto : CalculatorOutputResponseBase
{
    /// <summary>
    /// The variant sort method recommended for downstream rendering.
    /// </summary>
    public string VariantSortMethod { get; init; } = string.Empty;

    /// <summary>
    /// Ordered schema for the result table.
    /// </summary>
    public TableColumnDto[] Columns { get; init; } = Array.Empty<TableColumnDto>();

    /// <summary>
    /// Row values parallel to <see cref="Columns"/>.
    /// </summary>
    public IDictionary<string, object>[] Rows { get; init; } = Array.Empty<IDictionary<string, object>>();
}
