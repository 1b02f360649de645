using System;
using System.Collections.Generic;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output;

/// <summary>
/// Output DTO carrying the materialized Cases By Category Over Time result (CasesByCategoryOverTime calculator).
/// </summary>
public sealed class CasesByCategoryOverTimeOutputDto : CalculatorOutputResponseBase
{
    /// <summary>
    /// The granularity the buckets were built at, serialized as the
    /// <see cref="valdetor.Engine.FilterAndCalculator.Calculators.DatePeriodEnum"/> name.
    /// A consumer reads this to label the X-axis of a stacked-column chart.
    /// </summary>
    public string Period { get; init; } = string.Empty;

    /// <summary>
    /// The category labels. A consumer reads this to build the chart's series list; the per-bucket
    /// <see cref="CasesByCategoryOverTimeBucketDto.Values"/> dictionary keys are these same labels.
    /// </summary>
    public string[] Categories { get; init; } = Array.Empty<string>();

    /// <summary>
    /// One bucket per period.
    /// </summary>
    public CasesByCategoryOverTimeBucketDto[] Buckets { get; init; } = Array.Empty<CasesByCategoryOverTimeBucketDto>();
}

/// <summary>
/// One bucket on the CasesByCategoryOverTime calculator's output. <see cref="PeriodStart"/> is the period start
/// timestamp. <see cref="Values"/> maps each category label to its value during the period.
/// </summary>
public sealed class CasesByCategoryOverTimeBucketDto
{
    /// <summary>
    /// The start timestamp of the period this bucket covers.
    /// </summary>
    public DateTime PeriodStart { get; init; }

    /// <summary>
    /// Category-label to value map for this period.
    /// </summary>
    public Dictionary<string, double> Values { get; init; } = new Dictionary<string, double>();
}
