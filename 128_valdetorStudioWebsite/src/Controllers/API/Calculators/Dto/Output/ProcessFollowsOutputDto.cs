using System;
using System.Collections.Generic;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output;

/// <summary>
/// Output DTO carrying the materialized Process Follows result table (ProcessFollows calculator).
/// </summary>
public sealed class ProcessFollowsOutputDto : CalculatorOutputResponseBase
{
    /// <summary>
    /// Default number of most-frequent variants consumers should render.
    /// </summary>
    public int DefaultTopNVariants { get; init; }

    /// <summary>
    /// Ordered schema for the result table.
    /// </summary>
    public TableColumnDto[] Columns { get; init; } = Array.Empty<TableColumnDto>();

    /// <summary>
    /// Row values parallel to <see cref="Columns"/>.
    /// </summary>
    public IDictionary<string, object>[] Rows { get; init; } = Array.Empty<IDictionary<string, object>>();
}
