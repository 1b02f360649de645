using System.Globalization;
using System.Text.RegularExpressions;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.ColumnSelection;

/// <summary>
/// Screens a candidate column set down to the columns worth showing to LAMP as
/// potential rule inputs. The input column set defines LAMP's model: a rule can
/// only ever name a column that appears here.
/// </summary>
/// <remarks>
/// This first version is an explicit, ordered screen list. It is intentionally
/// not "everything minus the outcome," because "minus the outcome" leaks and the
/// debug page needs to show every exclusion together with the reason, which an
/// inline skip inside the discovery loop cannot do.
/// </remarks>
public sealed class InputColumnSelector
{
    /// <summary>The default number of distinct non-null values above which a categorical column is excluded as high-cardinality.</summary>
    public const int DefaultHighCardinalityThreshold = 200;

    /// <summary>
    /// The default fraction of outcome cases that must carry a specific column
    /// value before the column is deemed nearly a copy of the outcome.
    /// </summary>
    public const double DefaultDefinitionalOutcomeCoverage = 0.99;

    /// <summary>
    /// The default largest fraction of non-outcome cases that may carry that value
    /// for the column still to be deemed nearly a copy of the outcome.
    /// </summary>
    public const double DefaultDefinitionalNonOutcomeCoverage = 0.01;

    /// <summary>
    /// Set once in the constructor and read by every Select call, so one instance applies the same
    /// thresholds to every column it screens.
    /// </summary>
    private readonly int _highCardinalityThreshold;
    private readonly double _definitionalOutcomeCoverage;
    private readonly double _definitionalNonOutcomeCoverage;

    /// <summary>
    /// Creates a new <see cref="InputColumnSelector"/> with the screening thresholds to apply.
    /// </summary>
    /// <param name="highCardinalityThreshold">Distinct non-null values above which a categorical column is no longer safe to treat as categorical. Must be at least 2. Default <see cref="DefaultHighCardinalityThreshold"/> (200).</param>
    /// <param name="definitionalOutcomeCoverage">Fraction of outcome cases that must carry a specific column value before that value is treated as near-copying the outcome. Default <see cref="DefaultDefinitionalOutcomeCoverage"/> (0.99).</param>
    /// <param name="definitionalNonOutcomeCoverage">Largest fraction of non-outcome cases that may carry that value for it still to count as near-copying the outcome. Default <see cref="DefaultDefinitionalNonOutcomeCoverage"/> (0.01).</param>
    public InputColumnSelector(int highCardinalityThreshold = DefaultHighCardinalityThreshold,
        double definitionalOutcomeCoverage = DefaultDefinitionalOutcomeCoverage,
        double definitionalNonOutcomeCoverage = DefaultDefinitionalNonOutcomeCoverage)
    {
        // A threshold of 1 would leave no room for a two-valued column, which is the smallest
        // column that can separate outcome from non-outcome cases.
        ArgumentOutOfRangeException.ThrowIfLessThan(highCardinalityThreshold, 2, nameof(highCardinalityThreshold));
        // definitionalOutcomeCoverage is the fraction of outcome cases carrying a value. A value at or below 50%
        // isn't strong enough evidence of "definitional" overlap to throw away the column, so reject anything <= 0.5.
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(definitionalOutcomeCoverage, 0.5, nameof(definitionalOutcomeCoverage));
        ArgumentOutOfRangeException.ThrowIfGreaterThan(definitionalOutcomeCoverage, 1.0, nameof(definitionalOutcomeCoverage));
        // definitionalNonOutcomeCoverage is the largest fraction of non-outcome cases a value may appear in. A value
        // found in half or more of the non-outcome cases is no definitive marker of the outcome, so reject anything >= 0.5.
        ArgumentOutOfRangeException.ThrowIfLessThan(definitionalNonOutcomeCoverage, 0.0, nameof(definitionalNonOutcomeCoverage));
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(definitionalNonOutcomeCoverage, 0.5, nameof(definitionalNonOutcomeCoverage));

        _highCardinalityThreshold = highCardinalityThreshold;
        _definitionalOutcomeCoverage = definitionalOutcomeCoverage;
        _definitionalNonOutcomeCoverage = definitionalNonOutcomeCoverage;
    }

    // Matches id, key, guid, uuid, hash and pk tokens on underscore, dash, whitespace
    // or camelCase boundaries, and names that consist of one such token in upper case.
    private static readonly Regex IdShapedNameRegex = new(
        @"(?:^|[_\-\s])(?:id|key|guid|uuid|hash|pk)(?:$|[_\-\s])|" +
        @"(?:^|[_\-\s])(?:ID|KEY|GUID|UUID|HASH|PK)(?:$|[_\-\s])|" +
        @"[a-z](?:Id|Key|Guid|Uuid|Hash|Pk)$|" +
        @"^(?:ID|KEY|GUID|UUID|HASH|PK)$",
        RegexOptions.Compiled);

    /// <summary>
    /// Returns true when <paramref name="columnName"/> carries an id, key or hash-like pattern and
    /// should therefore be excluded from LAMP / Apriori input screening.
    /// </summary>
    /// <param name="columnName">The candidate column name. A null or empty string is never treated as an id.</param>
    /// <returns><c>true</c> when the name matches the id / key / guid / uuid / hash / pk patterns; otherwise <c>false</c>.</returns>
    /// <remarks>
    /// Matching is anchored on underscore, dash, whitespace or camelCase boundaries so ordinary
    /// words containing these letters ("grid", "monkey") are not excluded. The method is
    /// static so it can be unit tested without constructing a selector or a view.
    /// </remarks>
    public static bool IsIdShapedName(string? columnName)
    {
        if (string.IsNullOrEmpty(columnName))
        {
            return false;
        }

        // The match is case-sensitive on the listed token forms. "order_id", "ORDER_KEY",
        // "customerGuid" and "PK" match. "grid" and "Identity" do not.
        return IdShapedNameRegex.IsMatch(columnName);
    }

    /// <summary>
    /// Screens the candidate columns against the activity view and outcome flags.
    /// </summary>
    /// <param name="caseView">The view the candidates will be read from.</param>
    /// <param name="candidateColumns">The columns the caller wants screened, in the order they should be reported. Columns in <paramref name="outcomeColumnNames"/> are reported as excluded.</param>
    /// <param name="outcomeFlags">One boolean per analysis row (after <paramref name="sampleIndices"/> is applied), <c>true</c> for outcome rows and <c>false</c> for everything else. The length must equal the number of analysis rows; a mismatched length throws <see cref="System.ArgumentException"/>.</param>
    /// <param name="outcomeColumnNames">Column names referenced by the outcome filter. They are excluded as definitional matches and surfaced in the result so the caller can see why. Defaults to an empty case-sensitive set.</param>
    /// <param name="sampleIndices">When the engine has pre-sampled the view, the indices of the analysis rows to read. <c>null</c> reads every row in <paramref name="caseView"/>.</param>
    /// <returns>An <see cref="InputColumnSelectionResult"/> describing the path every candidate took, included or excluded, in candidate order.</returns>
    /// <exception cref="System.ArgumentNullException">Thrown when <paramref name="caseView"/> or <paramref name="candidateColumns"/> is null.</exception>
    /// <exception cref="System.ArgumentException">Thrown when <paramref name="outcomeFlags"/> length does not match the analysis-row count.</exception>
    public InputColumnSelectionResult Select(SuperCaseView caseView,
        IReadOnlyList<string> candidateColumns,
        bool[] outcomeFlags,
        IReadOnlyCollection<string>? outcomeColumnNames = null,
        int[]? sampleIndices = null)
    {
        ArgumentNullException.ThrowIfNull(caseView);
        ArgumentNullException.ThrowIfNull(candidateColumns);

        // The set is rebuilt with an ordinal comparer whatever comparer the caller's collection
        // uses, so outcome column names must match candidate names exactly, case included.
        var outcomeColumns = outcomeColumnNames == null
            ? new HashSet<string>(StringComparer.Ordinal)
            : new HashSet<string>(outcomeColumnNames, StringComparer.Ordinal);

        var included = new List<string>();
        var excluded = new List<ColumnExclusion>();
        // A null case-id column name becomes a non-null string so the ordinal comparison in
        // TryExclude has a non-null operand.
        var caseIdColumnName = caseView.Log.CaseTable.CaseIdColumnName ?? string.Empty;

        // Each candidate ends up in exactly one of the two lists, and both lists keep candidate
        // order. That order is what the result promises.
        foreach (var columnName in candidateColumns)
        {
            var exclusion = TryExclude(caseView, columnName, outcomeFlags, outcomeColumns, caseIdColumnName, sampleIndices);

            if (exclusion != null)
            {
                excluded.Add(exclusion);
            }
            else
            {
                included.Add(columnName);
            }
        }

        return new InputColumnSelectionResult
        {
            IncludedColumns = included,
            ExcludedColumns = excluded
        };
    }

    /// <summary>
    /// Examines a single column and returns an exclusion if it fails any screen,
    /// or <c>null</c> if it should be included.
    /// </summary>
    private ColumnExclusion? TryExclude(SuperCaseView caseView,
        string columnName,
        bool[] outcomeFlags,
        HashSet<string> outcomeColumns,
        string caseIdColumnName,
        int[]? sampleIndices)
    {
        // Screens run cheapest first and the first failing screen decides the reported reason. The
        // value scan runs last because it reads every analysis row.
        if (string.Equals(columnName, caseIdColumnName, StringComparison.Ordinal))
        {
            return new ColumnExclusion { ColumnName = columnName, Reason = ColumnExclusionReason.CaseIdColumn };
        }

        // A column the outcome filter references would only restate the outcome.
        if (outcomeColumns.Contains(columnName))
        {
            return new ColumnExclusion
            {
                ColumnName = columnName,
                Reason = ColumnExclusionReason.DefinitionalMatch,
                Detail = "Column is referenced by the outcome filter; excluded to avoid tautological rules."
            };
        }

        // A column the log has no metadata for is returned as included, with no type, name or
        // value screening.
        var metadata = caseView.Log.GetColumn(columnName);
        if (metadata == null)
        {
            return null;
        }

        if (metadata.Hidden)
        {
            return new ColumnExclusion { ColumnName = columnName, Reason = ColumnExclusionReason.Hidden };
        }

        // This check must stay ahead of IsSupportedType. Time is not a supported type, so moving
        // it later would report these columns as UnsupportedType instead of RawTimestamp.
        if (metadata.DataType == TypeEnum.TimeSpan)
        {
            return new ColumnExclusion
            {
                ColumnName = columnName,
                Reason = ColumnExclusionReason.RawTimestamp,
                Detail = "Raw datetime columns are not useful as discrete attributes; derive month / day-of-week / hour first."
            };
        }

        if (!IsSupportedType(metadata.DataType))
        {
            return new ColumnExclusion
            {
                ColumnName = columnName,
                Reason = ColumnExclusionReason.UnsupportedType,
                Detail = $"Data type '{metadata.DataType}' is not supported by causal analysis."
            };
        }

        // Id-, key- and hash-shaped names are excluded regardless of their values. They are
        // not informative attributes and become high-cardinality noise in the bitmap index.
        if (IsIdShapedName(columnName))
        {
            return new ColumnExclusion
            {
                ColumnName = columnName,
                Reason = ColumnExclusionReason.IdShapedName,
                Detail = "Column name matches an id/key/guid/hash/uuid pattern."
            };
        }

        // Only supported, non-id-shaped columns reach the per-row value scan.
        return ExamineValues(caseView, columnName, metadata, outcomeFlags, sampleIndices);
    }

    /// <summary>
    /// Scans the values of a single column in one pass and returns an exclusion when the column is
    /// empty, constant, of too high cardinality or carries a value that nearly copies the outcome;
    /// otherwise <c>null</c>.
    /// </summary>
    private ColumnExclusion? ExamineValues(SuperCaseView caseView,
        string columnName,
        SuperColumn column,
        bool[] outcomeFlags,
        int[]? sampleIndices)
    {
        // Categorical candidates are bounded by the cardinality threshold; for numeric
        // types NaN is treated as null.
        var isCategoricalCandidate = column.DataType == TypeEnum.String
            || column.DataType == TypeEnum.Double
            || column.DataType == TypeEnum.Double
            || column.DataType == TypeEnum.Boolean;
        // Currency and Duration are numeric but not categorical candidates, so no cardinality
        // screen ever applies to them.
        var isNumeric = column.DataType == TypeEnum.Double
            || column.DataType == TypeEnum.Double
            || column.DataType == TypeEnum.Double
            || column.DataType == TypeEnum.TimeSpan;

        // With sampleIndices the analysis rows are the sampled rows. Otherwise they are every row
        // in the view.
        var totalRows = sampleIndices?.Length ?? caseView.Rows.Count;
        if (totalRows == 0)
        {
            return new ColumnExclusion
            {
                ColumnName = columnName,
                Reason = ColumnExclusionReason.AllNull
            };
        }

        // The length is checked here, once per column. It is only enforced when at least one
        // column reaches the value scan. A null outcomeFlags skips the check and later returns
        // before the definitional screen.
        if (outcomeFlags != null && outcomeFlags.Length != totalRows)
        {
            throw new ArgumentException(
                $"outcomeFlags length {outcomeFlags.Length} does not match " +
                $"the expected sample/view size {totalRows}.",
                nameof(outcomeFlags));
        }

        // Count the outcome rows.
        var totalOutcomeRows = 0;
        if (outcomeFlags != null)
        {
            for (var i = 0; i < outcomeFlags.Length; i++)
            {
                if (outcomeFlags[i])
                {
                    totalOutcomeRows++;
                }
            }
        }

        var totalNonOutcomeRows = totalRows - totalOutcomeRows;

        // Per-value: (total count, outcome count). Categorical candidates stop early at the
        // cardinality threshold so a wide column cannot balloon the dictionary.
        var valueDistribution = new Dictionary<string, (int totalCount, int outcomeCount)>(StringComparer.Ordinal);
        var nullCount = 0;

        for (var row = 0; row < totalRows; row++)
        {
            // outcomeFlags is indexed by analysis row (row), not by the view row read here. A flag
            // array built against view rows would misattribute outcomes once sampling is applied.
            var sourceRowIndex = sampleIndices?[row] ?? row;
            // The cast throws InvalidCastException if the view holds a row that is not a SuperRow.
            var raw = ((SuperRow)caseView.Rows[sourceRowIndex]).GetValue(columnName);
            string? key = NormaliseValueKey(raw, isNumeric);

            if (key == null)
            {
                nullCount++;
                continue;
            }

            if (!valueDistribution.TryGetValue(key, out var stats))
            {
                // A categorical candidate with too many distinct values would dominate the
                // bitmap index, so stop as soon as the dictionary is past the threshold.
                if (isCategoricalCandidate && valueDistribution.Count >= _highCardinalityThreshold + 1)
                {
                    return new ColumnExclusion
                    {
                        ColumnName = columnName,
                        Reason = ColumnExclusionReason.HighCardinality,
                        Detail = $"More than {_highCardinalityThreshold} distinct values."
                    };
                }

                stats = (0, 0);
            }

            var updatedOutcome = stats.outcomeCount;
            if (outcomeFlags != null && outcomeFlags[row])
            {
                updatedOutcome++;
            }

            // Value tuples are copies, so the updated pair must be written back to the dictionary.
            valueDistribution[key] = (stats.totalCount + 1, updatedOutcome);
        }

        // --- Exclusion checks ---
        if (nullCount == totalRows)
        {
            return new ColumnExclusion
            {
                ColumnName = columnName,
                Reason = ColumnExclusionReason.AllNull
            };
        }

        // Nulls are not counted as a value, so a column holding one value plus nulls is reported
        // as Constant. Zero distinct values cannot reach here, because that case returned AllNull
        // above.
        if (valueDistribution.Count <= 1)
        {
            // A column with a single value cannot separate outcome from non-outcome cases.
            return new ColumnExclusion
            {
                ColumnName = columnName,
                Reason = ColumnExclusionReason.Constant,
                Detail = nullCount == 0 ? "All rows share the same value." : $"Only one non-null value across {totalRows} rows."
            };
        }

        // Without both outcome and non-outcome rows no value can be judged against the outcome.
        if (outcomeFlags == null || totalOutcomeRows == 0 || totalNonOutcomeRows == 0)
        {
            // Columns reaching this point with only one class present are included without the
            // high-cardinality or definitional screens below.
            return null;
        }

        // Non-numeric categorical columns above the threshold are excluded here as well.
        if (isCategoricalCandidate && !isNumeric && valueDistribution.Count > _highCardinalityThreshold)
        {
            return new ColumnExclusion
            {
                ColumnName = columnName,
                Reason = ColumnExclusionReason.HighCardinality,
                Detail = $"{valueDistribution.Count:N0} distinct values exceed the {_highCardinalityThreshold} threshold."
            };
        }

        // A value carried by nearly all outcome cases and almost no non-outcome cases
        // is a definitive outcome marker, not an input.
        foreach (var pair in valueDistribution)
        {
            var outcomeHits = pair.Value.outcomeCount;
            var nonOutcomeHits = pair.Value.totalCount - outcomeHits;

            // Both denominators are non-zero here, guaranteed by the return on zero outcome or
            // non-outcome rows above. Example: 100 outcome and 900 non-outcome rows; a value in 99
            // outcome rows and 8 non-outcome rows gives 0.99 and about 0.0089, so with the
            // defaults the column is excluded.
            var outcomeCoverage = (double)outcomeHits / totalOutcomeRows;
            var nonOutcomeCoverage = (double)nonOutcomeHits / totalNonOutcomeRows;

            if (outcomeCoverage >= _definitionalOutcomeCoverage && nonOutcomeCoverage <= _definitionalNonOutcomeCoverage)
            {
                return new ColumnExclusion
                {
                    ColumnName = columnName,
                    Reason = ColumnExclusionReason.DefinitionalMatch,
                    Detail = string.Format(CultureInfo.InvariantCulture,
                        "Value '{0}' present in {1:P1} of outcome cases and {2:P1} of non-outcome cases.",
                        Truncate(pair.Key, 40),
                        outcomeCoverage,
                        nonOutcomeCoverage)
                };
            }
        }

        return null;
    }

    /// <summary>Column data types a LAMP rule can target. Id-shaped columns are screened separately.</summary>
    private static bool IsSupportedType(TypeEnum type)
    {
        return type == TypeEnum.String
            || type == TypeEnum.Double
            || type == TypeEnum.Double
            || type == TypeEnum.Double
            || type == TypeEnum.TimeSpan
            || type == TypeEnum.Boolean;
    }

    /// <summary>
    /// Normalises a raw value to a stable string key for distinct counting. Returns
    /// <c>null</c> for null and for NaN on numeric columns so they share the null bucket.
    /// </summary>
    private static string? NormaliseValueKey(object? value, bool isNumeric)
    {
        if (value == null)
        {
            return null;
        }

        // NaN can only arrive boxed as double or float. Other boxed numeric types have no NaN and
        // fall through to ToString.
        if (isNumeric && value is double d && double.IsNaN(d))
        {
            return null;
        }

        if (isNumeric && value is float f && float.IsNaN(f))
        {
            return null;
        }

        return value.ToString();
    }

    private static string Truncate(string text, int maxLength)
    {
        if (text.Length <= maxLength)
        {
            return text;
        }

        // The result is exactly maxLength characters: 37 kept plus "..." for the 40 used above.
        // maxLength must be at least 3.
        return text.Substring(0, maxLength - 3) + "...";
    }
}
