namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.ColumnSelection;

/// <summary>
/// Why a column was excluded from the LAMP input column set.
/// Every excluded column carries one reason plus an optional detail string.
/// </summary>
public sealed record ColumnExclusion
{
    /// <summary>
    /// The name of the excluded column, exactly as it appears in the Super Log.
    /// </summary>
    public required string ColumnName { get; init; }

    /// <summary>
    /// The machine-readable reason the column was excluded.
    /// </summary>
    public required ColumnExclusionReason Reason { get; init; }

    /// <summary>
    /// Human-readable detail. Populated for the structural exclusion reasons
    /// (<see cref="ColumnExclusionReason.DefinitionalMatch"/> names the matched value
    /// and its coverage). May be null for value-based exclusions where no extra detail helps.
    /// </summary>
    public string? Detail { get; init; }
}
