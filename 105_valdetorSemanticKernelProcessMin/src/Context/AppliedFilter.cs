/*
 * Holds one applied filter's identity, names, serialized settings, optional live IFilter instance,
 * and case counts before and after filtering.
 */
using System;
using valdetor.Engine.FilterAndCalculator.Filter;

namespace valdetor.SemanticKernel.ProcessMining.Context;

/// <summary>
/// Represents a filter applied to the data.
/// </summary>
public class AppliedFilter
{
    /// <summary>
    /// Each instance gets a fresh random Guid unless overwritten.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();
    public string OperatorName { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Settings { get; set; } = string.Empty;
    public IFilter? FilterInstance { get; set; }
    public int CasesBefore { get; set; }
    public int CasesAfter { get; set; }
}
