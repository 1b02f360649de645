using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.ColumnSelection;

/// <summary>
/// The output of an <see cref="InputColumnSelector"/> run: the columns to use as
/// rule inputs and the columns that were rejected, each with a reason.
/// </summary>
public sealed class InputColumnSelectionResult
{
    /// <summary>
    /// The columns that passed every screen, in the same order they were supplied.
    /// </summary>
    public required IReadOnlyList<string> IncludedColumns { get; init; }

    /// <summary>
    /// The columns that were rejected, in the same order they were supplied.
    /// </summary>
    public required IReadOnlyList<ColumnExclusion> ExcludedColumns { get; init; }
}
