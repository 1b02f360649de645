using valdetor.Engine.FilterAndCalculator.Algorithm.Causality.Binning;

namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.BitmapIndex;

/// <summary>
/// A single discrete predicate on one column - either a category assertion (for
/// string / boolean / other equality columns) or a bin range assertion (for
/// numeric columns). The <see cref="BitmapCaseIndex"/> emits one per distinct value
/// or bin of every column added to it.
///
/// <para>
/// Literals are immutable, owned by the <see cref="BitmapCaseIndex"/>, and
/// referenced by their index into that index's literal list. The DisplayText is the
/// form shown to analysts.
/// </para>
/// </summary>
public sealed record ColumnLiteral
{
    /// <summary>
    /// The literal's index into <see cref="BitmapCaseIndex.Literals"/>. Stable for the
    /// lifetime of the index and the natural key for the literal's
    /// <see cref="BitmapCaseIndex.GetBitSet"/> bitset.
    /// </summary>
    public required int LiteralId { get; init; }

    /// <summary>The column the literal predicates on.</summary>
    public required string ColumnName { get; init; }

    /// <summary>Whether the literal is a categorical match (<c>= value</c>) or a numeric bin range.</summary>
    public required LiteralKind Kind { get; init; }

    /// <summary>
    /// The category value the literal matches on. Non-null only when
    /// <see cref="Kind"/> is <see cref="LiteralKind.Categorical"/>; <c>null</c> for bin-range literals.
    /// </summary>
    public string? Value { get; init; }

    /// <summary>
    /// The numeric interval the literal covers. Non-null only when
    /// <see cref="Kind"/> is <see cref="LiteralKind.BinRange"/>; <c>null</c> for categorical literals.
    /// </summary>
    public BinInterval? Interval { get; init; }

    /// <summary>
    /// Pre-rendered display string (e.g. <c>"PRIORITY = urgent"</c> or <c>"PRIORITY is null"</c>).
    /// </summary>
    public required string DisplayText { get; init; }
}
