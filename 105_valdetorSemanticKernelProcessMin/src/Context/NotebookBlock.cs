/*
 * Describes one notebook block: type, operator, names, serialized settings and summary, plus an
 * optional output case view, filter instance or calculator result text, case counts before and
 * after, and a disabled flag.
 */
using System;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;

namespace valdetor.SemanticKernel.ProcessMining.Context;

/// <summary>
/// Represents a block in the notebook.
/// </summary>
public class NotebookBlock
{
    /// <summary>
    /// Defaults to a new Guid in string form, different for each instance.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Type { get; set; } = string.Empty;
    public string OperatorName { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string Settings { get; set; } = string.Empty;
    public string Summary { get; set; } = string.Empty;
    public SuperCaseView? OutputView { get; set; }
    public IFilter? FilterInstance { get; set; }
    public string? CalculatorResult { get; set; }
    public int CasesBefore { get; set; }
    public int CasesAfter { get; set; }
    public bool IsDisabled { get; set; }
}
