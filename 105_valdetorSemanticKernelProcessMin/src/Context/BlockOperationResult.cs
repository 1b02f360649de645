using System;

namespace valdetor.SemanticKernel.ProcessMining.Context;

/// <summary>
/// Result of adding a filter block.
/// </summary>
public class BlockAddResult
{
    /// <summary>
    /// Success, HasWarning and HasError are separate flags; a block can succeed and still carry a
    /// warning message.
    /// </summary>
    public Guid BlockId { get; set; }
    public bool Success { get; set; }
    public bool HasWarning { get; set; }
    public bool HasError { get; set; }
    public string? WarningMessage { get; set; }
    public string? ErrorMessage { get; set; }
    public int CasesBefore { get; set; }
    public int CasesAfter { get; set; }
}

/// <summary>
/// Result of updating a filter block.
/// </summary>
public class BlockUpdateResult
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public int CasesBefore { get; set; }
    public int CasesAfter { get; set; }
    /// <summary>
    /// Set when a change means later blocks have to be recomputed from this block's new output.
    /// </summary>
    public bool RequiresReExecution { get; set; }
}

/// <summary>
/// Result of modifying a calculator block.
/// </summary>
public class CalculatorModifyResult
{
    public bool HasError { get; set; }
    public string? ErrorMessage { get; set; }
    public string? CalculatorName { get; set; }
    public string? BlockId { get; set; }
}
