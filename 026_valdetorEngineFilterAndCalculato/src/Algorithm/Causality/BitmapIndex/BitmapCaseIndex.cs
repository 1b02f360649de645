using valdetor.Engine.FilterAndCalculator.Algorithm.Causality.Binning;

namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.BitmapIndex;

/// <summary>
/// A bitmap index over the case population: one bit per case per column literal,
/// each literal representing a discrete predicate on a single column (a category
/// value presence, or a single numeric bin) along with its precomputed
/// rows-with-the-predicate bitset.
///
/// <para>
/// The index is immutable after the three <c>Add*Column</c> methods have been
/// called against it and the consumer has called <see cref="Freeze"/>; the SAT
/// solver or Apriori miner then runs against the frozen instance.
/// </para>
///
/// <para>
/// Bitmaps are what makes rule discovery fast: every "how many outcome cases does
/// this clause cover" or "what is this clause's precision/recall" question reduces
/// to a bitwise AND + PopCount against the <see cref="Outcome"/> bitmap.
/// </para>
/// </summary>
public sealed class BitmapCaseIndex
{
    /// <summary>
    /// Sentinel string used to represent database null on a categorical column.
    /// Chosen to be unlikely to collide with a real category value and to read
    /// clearly on the debug page (no angle-bracket markup that Razor would
    /// HTML-escape back to the literal characters and confuse).
    /// </summary>
    public const string NullValueSentinel = "(null)";

    /// <summary>
    /// _literals and _literalBitSets are parallel lists: position i in both holds LiteralId i and
    /// its bitset. Every append must add to both together.
    /// </summary>
    private readonly List<ColumnLiteral> _literals = new();
    private readonly List<BitSet> _literalBitSets = new();
    private readonly Dictionary<string, List<ColumnLiteral>> _literalsByColumn = new(StringComparer.Ordinal);
    /// <summary>
    /// Only the Add* methods check this flag. Reads and GetBitSet work the same before and after
    /// Freeze.
    /// </summary>
    private bool _frozen;

    /// <summary>
    /// Total number of rows in the index (the case population size). Every BitSet produced
    /// by <see cref="AddCategoricalColumn"/> or <see cref="AddNumericColumn"/> has this length.
    /// </summary>
    public int CaseCount { get; }

    /// <summary>
    /// Bitmap marking which rows carry the positive (outcome) class. Length equals
    /// <see cref="CaseCount"/>; the bits are set from the constructor's <c>outcomes</c>
    /// input and unaffected by later <c>AddXxxColumn</c> calls.
    /// </summary>
    public BitSet Outcome { get; }

    /// <summary>
    /// Number of rows where <see cref="Outcome"/> is set. The complement
    /// (<see cref="CaseCount"/> - <see cref="OutcomeCount"/>) is the non-outcome population.
    /// </summary>
    public int OutcomeCount { get; }

    /// <summary>
    /// Outcome prevalence as a fraction (<see cref="OutcomeCount"/> / <see cref="CaseCount"/>).
    /// Returns 0.0 when <see cref="CaseCount"/> is 0.
    /// </summary>
    public double BaselineRate => CaseCount == 0 ? 0.0 : (double)OutcomeCount / CaseCount;

    /// <summary>
    /// All literals produced across every column added so far, in the order they were emitted.
    /// Each literal's <see cref="ColumnLiteral.LiteralId"/> is its position in this list.
    /// </summary>
    public IReadOnlyList<ColumnLiteral> Literals => _literals;

    /// <summary>
    /// Creates a new bitmap index for a population of one case per entry in <paramref name="outcomes"/>.
    /// </summary>
    /// <param name="outcomes">One boolean per case, <c>true</c> for outcome rows. The index
    /// builds the <see cref="Outcome"/> bitmap once and caches the popcount in <see cref="OutcomeCount"/>.
    /// </param>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="outcomes"/> is null.</exception>
    public BitmapCaseIndex(IReadOnlyList<bool> outcomes)
    {
        ArgumentNullException.ThrowIfNull(outcomes);

        // Fixed here for the life of the index. Every added column must supply exactly this many
        // values, and every BitSet is allocated at this length.
        CaseCount = outcomes.Count;

        var outcome = new BitSet(CaseCount);
        var outcomeCount = 0;
        for (var i = 0; i < outcomes.Count; i++)
        {
            if (outcomes[i])
            {
                outcome.Set(i);
                outcomeCount++;
            }
        }

        Outcome = outcome;
        OutcomeCount = outcomeCount;
    }

    /// <summary>
    /// Bins a categorical column by emitting one <see cref="ColumnLiteral"/> per distinct
    /// value on the column, with each literal backed by a rows-with-this-value BitSet. Null
    /// inputs are grouped under the <see cref="NullValueSentinel"/> sentinel literal.
    /// </summary>
    /// <param name="columnName">Name of the column. Becomes part of every emitted literal's <see cref="ColumnLiteral.DisplayText"/>.</param>
    /// <param name="values">One entry per case; <c>null</c> entries are accepted and become sentinel-valued literals.</param>
    /// <param name="minOccurrences">Skip categories with fewer occurrences than this. Default 1 keeps every category with at least one row.</param>
    /// <exception cref="ArgumentException">Thrown when <paramref name="columnName"/> is null/empty, <paramref name="values"/> is null, or the value count differs from <see cref="CaseCount"/>.</exception>
    /// <exception cref="InvalidOperationException">Thrown when the index has been frozen or the column was already added.</exception>
    public void AddCategoricalColumn(string columnName, IReadOnlyList<string?> values, int minOccurrences = 1)
    {
        // All validation runs before anything is appended, so a rejected add leaves the literal
        // lists and column map unchanged.
        ValidateColumnAdd(columnName, values);
        ArgumentOutOfRangeException.ThrowIfLessThan(minOccurrences, 1, nameof(minOccurrences));

        // Bucket rows per value once, so the bitmap construction stays O(CaseCount * categoryCount)
        // rather than O(CaseCount * literalCount).
        var bitsByValue = new Dictionary<string, BitSet>(StringComparer.Ordinal);
        var countByValue = new Dictionary<string, int>(StringComparer.Ordinal);

        for (var row = 0; row < values.Count; row++)
        {
            // A real value equal to the sentinel text shares this bucket and is displayed as "is
            // null".
            var key = values[row] ?? NullValueSentinel;
            if (!bitsByValue.TryGetValue(key, out var bits))
            {
                // One BitSet per distinct value costs CaseCount / 64 words. For example, 100,000
                // cases give 1,563 words, about 12.5 KB per value.
                bits = new BitSet(CaseCount);
                bitsByValue[key] = bits;
                countByValue[key] = 0;
            }

            bits.Set(row);
            countByValue[key]++;
        }

        // Materialise literals in a deterministic, value-sorted order so that BitmapIndex.Literals
        // is stable across runs. Ordinal sort keeps the display order byte-stable.
        var literalsForColumn = new List<ColumnLiteral>();
        // LiteralIds are handed out in this sorted order, so one column's literals occupy a
        // contiguous id range. Skipped categories consume no id.
        foreach (var kvp in bitsByValue.OrderBy(e => e.Key, StringComparer.Ordinal))
        {
            if (countByValue[kvp.Key] < minOccurrences)
            {
                continue;
            }

            var displayText = kvp.Key == NullValueSentinel
                ? $"{columnName} is null"
                : $"{columnName} = {kvp.Key}";

            var literal = new ColumnLiteral
            {
                LiteralId = _literals.Count,
                ColumnName = columnName,
                Kind = LiteralKind.Categorical,
                Value = kvp.Key,
                Interval = null,
                DisplayText = displayText
            };

            _literals.Add(literal);
            // The same BitSet instance is stored and later returned by GetBitSet without copying,
            // so a caller mutating it changes the index.
            _literalBitSets.Add(kvp.Value);
            literalsForColumn.Add(literal);
        }

        // A column that yields no literals is not recorded, so the duplicate check in
        // ValidateColumnAdd does not fire for it on a later add.
        if (literalsForColumn.Count > 0)
        {
            _literalsByColumn[columnName] = literalsForColumn;
        }
    }

    /// <summary>
    /// Bins a numeric column against a pre-computed <see cref="BinnedColumn"/> (typically from
    /// <see cref="NumericBinner"/>) by emitting one <see cref="ColumnLiteral"/> per interval, each
    /// backed by a rows-in-this-interval BitSet. NaN entries in <paramref name="values"/>
    /// are skipped; a numeric column never produces a null literal.
    /// </summary>
    /// <exception cref="ArgumentException">Thrown when <paramref name="columnName"/> is null/empty, <paramref name="values"/> or <paramref name="binnedColumn"/> is null, or the value count differs from <see cref="CaseCount"/>.</exception>
    /// <exception cref="InvalidOperationException">Thrown when the index has been frozen or the column was already added.</exception>
    public void AddNumericColumn(string columnName, IReadOnlyList<double> values, BinnedColumn binnedColumn, int minOccurrences = 1)
    {
        ValidateColumnAdd(columnName, values);
        ArgumentNullException.ThrowIfNull(binnedColumn);
        ArgumentOutOfRangeException.ThrowIfLessThan(minOccurrences, 1, nameof(minOccurrences));

        // One bitset per interval is allocated before the scan, even for intervals later dropped
        // by minOccurrences.
        var bitsPerInterval = new BitSet[binnedColumn.Intervals.Count];
        var countByInterval = new int[binnedColumn.Intervals.Count];
        for (var i = 0; i < bitsPerInterval.Length; i++)
        {
            bitsPerInterval[i] = new BitSet(CaseCount);
        }

        for (var row = 0; row < values.Count; row++)
        {
            var raw = values[row];
            // NaN rows belong to no literal of this column. Infinities are not skipped and go to
            // FindIntervalIndex.
            if (double.IsNaN(raw))
            {
                continue;
            }

            var intervalIndex = binnedColumn.FindIntervalIndex(raw);
            // The returned index is used directly. A value outside 0 to Intervals.Count - 1 throws
            // from the array access.
            bitsPerInterval[intervalIndex].Set(row);
            countByInterval[intervalIndex]++;
        }

        // Materialise literals only for intervals meeting the occurrence floor; unmet intervals are
        // dropped entirely rather than emitted with sparse or empty bitsets.
        var literalsForColumn = new List<ColumnLiteral>();
        // Intervals are emitted in their binned order, not sorted, so LiteralIds follow Intervals
        // order.
        for (var intervalIndex = 0; intervalIndex < bitsPerInterval.Length; intervalIndex++)
        {
            if (countByInterval[intervalIndex] < minOccurrences)
            {
                continue;
            }

            var interval = binnedColumn.Intervals[intervalIndex];
            var displayText = columnName + " " + interval.FormatRange(null);
            var literal = new ColumnLiteral
            {
                LiteralId = _literals.Count,
                ColumnName = columnName,
                Kind = LiteralKind.BinRange,
                Value = null,
                Interval = interval,
                DisplayText = displayText
            };

            _literals.Add(literal);
            _literalBitSets.Add(bitsPerInterval[intervalIndex]);
            literalsForColumn.Add(literal);
        }

        if (literalsForColumn.Count > 0)
        {
            _literalsByColumn[columnName] = literalsForColumn;
        }
    }

    /// <summary>
    /// Booleans are routed through <see cref="AddCategoricalColumn"/> by string-encoding
    /// each value as <c>"True"</c> / <c>"False"</c> (the <c>bool.ToString()</c> form);
    /// a <c>null</c> input stays null and so lands in the <see cref="NullValueSentinel"/>
    /// literal bucket rather than being silently lumped with the <c>False</c> bucket.
    /// </summary>
    /// <exception cref="ArgumentException">Thrown when <paramref name="columnName"/> is null/empty, <paramref name="values"/> is null, or the value count differs from <see cref="CaseCount"/>.</exception>
    /// <exception cref="InvalidOperationException">Thrown when the index has been frozen or the column was already added.</exception>
    public void AddBooleanColumn(string columnName, IReadOnlyList<bool?> values, int minOccurrences = 1)
    {
        // Checked here because values.Count is read before AddCategoricalColumn runs its own
        // validation.
        ArgumentNullException.ThrowIfNull(values);

        var asStrings = new string?[values.Count];
        for (var i = 0; i < values.Count; i++)
        {
            // bool.ToString is culture-independent. Under the ordinal sort the literals come out
            // as "(null)", "False", "True", because '(' sorts before the letters.
            asStrings[i] = values[i]?.ToString();
        }

        AddCategoricalColumn(columnName, asStrings, minOccurrences);
    }

    /// <summary>
    /// Returns the rows-with-this-literal <see cref="BitSet"/> previously registered through
    /// <see cref="AddCategoricalColumn"/> or <see cref="AddNumericColumn"/>. The returned
    /// instance must be treated as read-only; its length matches <see cref="CaseCount"/>.
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="literalId"/> is out of range.</exception>
    public BitSet GetBitSet(int literalId)
    {
        // Valid ids run from 0 to Literals.Count - 1, across all columns added so far.
        ArgumentOutOfRangeException.ThrowIfNegative(literalId);
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(literalId, _literalBitSets.Count);
        return _literalBitSets[literalId];
    }

    /// <summary>
    /// Returns every literal previously registered for the named column, in the same order
    /// <see cref="AddCategoricalColumn"/> / <see cref="AddNumericColumn"/> produced them.
    /// Empty array when the column name is unrecognised; callers can probe without exception handling.
    /// </summary>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="columnName"/> is null.</exception>
    public IReadOnlyList<ColumnLiteral> GetLiteralsForColumn(string columnName)
    {
        ArgumentNullException.ThrowIfNull(columnName);
        // Returns the index's own list, not a copy.
        return _literalsByColumn.TryGetValue(columnName, out var literals)
            ? literals
            : Array.Empty<ColumnLiteral>();
    }

    /// <summary>
    /// Every column name that has had at least one literal registered. Order
    /// is unspecified (the underlying <c>Dictionary</c> enumeration order).
    /// </summary>
    public IEnumerable<string> ColumnNames => _literalsByColumn.Keys;

    /// <summary>
    /// Locks the index against further <see cref="AddCategoricalColumn"/> /
    /// <see cref="AddNumericColumn"/> / <see cref="AddBooleanColumn"/> calls, signalling that
    /// the literal count and bitset contents are final. Calling a mutator after freezing
    /// throws <see cref="InvalidOperationException"/> from <see cref="ValidateColumnAdd{T}"/>.
    /// </summary>
    public void Freeze()
    {
        // There is no way to unfreeze. Once set, every later Add* call throws.
        _frozen = true;
    }

    /// <summary>
    /// Shared argument guard for the Add* methods. Throws when the column name is
    /// null/empty, when the values list is null, when the index has been frozen, when the
    /// row count disagrees with the index, or when the column has already been registered.
    /// </summary>
    private void ValidateColumnAdd<T>(string columnName, IReadOnlyList<T> values)
    {
        ArgumentException.ThrowIfNullOrEmpty(columnName);
        ArgumentNullException.ThrowIfNull(values);

        // The frozen check comes before the length check, so a frozen index always reports the
        // freeze first.
        if (_frozen)
        {
            throw new InvalidOperationException("Cannot add columns to a BitmapCaseIndex that has been frozen.");
        }

        if (values.Count != CaseCount)
        {
            throw new ArgumentException(
                $"Column '{columnName}' has {values.Count} values, expected {CaseCount}.",
                nameof(values));
        }

        // Duplicates are detected through the column map, which only holds columns that produced
        // at least one literal.
        if (_literalsByColumn.ContainsKey(columnName))
        {
            throw new InvalidOperationException($"Column '{columnName}' has already been added to this index.");
        }
    }
}
