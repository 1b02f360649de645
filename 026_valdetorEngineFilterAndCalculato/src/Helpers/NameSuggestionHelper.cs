using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using valdetor.Types.Helpers;

namespace valdetor.Engine.FilterAndCalculator.Helpers;

/// <summary>
/// Provides validation and suggestion functionality for attribute and value names by matching them against valid columns.
/// Uses fuzzy string matching to suggest corrections when exact matches are not found.
/// </summary>
public static class NameSuggestionHelper
{
    /// <summary>
    /// Same inclusive distance threshold: a score of at most 0.75 is accepted.
    /// </summary>
    private const float ThresholdScore = 0.75f;

    /// <summary>
    /// Validates and suggests a correction for an attribute name based on valid columns.
    /// </summary>
    /// <param name="name">The attribute name to validate.</param>
    /// <param name="validColumns">The collection of valid columns to match against.</param>
    /// <param name="memberName">The caller's argument expression for error messages.</param>
    /// <returns>A <see cref="NameSuggestionResult{SuperColumn}"/> containing the matched column or error details.</returns>
    public static NameSuggestionResult<SuperColumn> SuggestColumn(string name, IEnumerable<SuperColumn> validColumns, [CallerArgumentExpression(nameof(name))] string memberName = "")
    {
        // memberName comes from CallerArgumentExpression. For example, calling with
        // settings.Column puts "settings.Column" into every message.
        if (name == null)
        {
            return new NameSuggestionResult<SuperColumn>(ValidationAndSuggestionResultEnum.InvalidSettings, "name can't be null");
        }

        NameSuggestionResult<SuperColumn> result = new NameSuggestionResult<SuperColumn>(ValidationAndSuggestionResultEnum.UnknowResult);

        // An exact case-insensitive match on DisplayName or ColumnName returns Success with no
        // SuggestionText, so ValueWasChanged stays false.
        if (AlreadyContainsColumnName(name, validColumns, out var suggestionResultResult))
        {
            return suggestionResultResult;
        }

        (double bestScore, SuperColumn? bestColumn) = GetColumnsBestScore(name, validColumns);

        // A good score implies some column was scored, so bestColumn is non-null here. With no
        // usable columns the score stays Double.MaxValue and fails.
        if (IsGoodScore(bestScore))
        {
            result.Result = ValidationAndSuggestionResultEnum.SuccessWithChanges;
            result.SuggestedItem = bestColumn;
            result.SuggestionText.Add($"[{memberName}] was changed from '{name}' to '{bestColumn.DisplayName}'");
        }
        else
        {
            // The result is replaced rather than updated so that no near-miss column is returned
            // with the error.
            result = new NameSuggestionResult<SuperColumn>(ValidationAndSuggestionResultEnum.InvalidSettings, $"[{memberName}]. No good suggestion found for '{name}'");
        }

        return result;
    }

    /// <summary>
    /// Validates and suggests corrections for multiple attribute names based on valid columns.
    /// </summary>
    /// <param name="names">The array of attribute names to validate.</param>
    /// <param name="validColumns">The collection of valid columns to match against.</param>
    /// <param name="memberName">The caller's argument expression for error messages.</param>
    /// <returns>A <see cref="NameSuggestionResult{List{SuperColumn}}"/> containing the matched columns or error details.</returns>
    public static NameSuggestionResult<List<SuperColumn>> SuggestColumn(string[] names, IEnumerable<SuperColumn> validColumns, [CallerArgumentExpression(nameof(names))] string memberName = "")
    {
        // A null or empty array is the only case rejected up front; each element is then checked
        // on its own.
        if (names == null || !names.Any())
        {
            return new NameSuggestionResult<List<SuperColumn>>(ValidationAndSuggestionResultEnum.InvalidSettings, "names can't be empty");
        }

        // Result starts at Success and drops to SuccessWithChanges at the first corrected or
        // unmatched name. It never goes back.
        NameSuggestionResult<List<SuperColumn>> result = new NameSuggestionResult<List<SuperColumn>>(ValidationAndSuggestionResultEnum.Success);
        result.SuggestedItem = new List<SuperColumn>();

        foreach (string name in names)
        {
            // memberName is passed on so that messages name the array argument, not "name".
            NameSuggestionResult<SuperColumn> nameSuggestion = SuggestColumn(name, validColumns, memberName);
            result.SuggestionText.AddRange(nameSuggestion.SuggestionText);
            if (!nameSuggestion.HasError)
            {
                result.SuggestedItem.Add(nameSuggestion.SuggestedItem);
                // For example, the sequence Success, SuccessWithChanges, Success ends as
                // SuccessWithChanges.
                if (result.Result == ValidationAndSuggestionResultEnum.Success)
                    result.Result = nameSuggestion.Result;
            }
            else
            {
                // An unmatched name is dropped, so SuggestedItem can be shorter than names and its
                // positions need not line up with them.
                result.Result = ValidationAndSuggestionResultEnum.SuccessWithChanges;
                result.SuggestionText.Add($"[{memberName}]. Couldn't find a good match for '{name}'");
            }
        }

        // The whole call fails only when no name matched at all; ErrorMessage then lists every
        // input.
        if (!result.SuggestedItem.Any())
        {
            result.Result = ValidationAndSuggestionResultEnum.InvalidSettings;
            result.ErrorMessage = $"[{memberName}]. Couldn't find any match for {String.Join(',', names)}.";
        }

        return result;
    }

    /// <summary>
    /// Validates and suggests a correction for a single value against a list of valid names.
    /// </summary>
    /// <param name="name">The value to validate.</param>
    /// <param name="validNames">The array of valid names to match against.</param>
    /// <param name="memberName">The caller's argument expression for error messages.</param>
    /// <returns>A <see cref="NameSuggestionResult{String}"/> containing the matched value or error details.</returns>
    public static NameSuggestionResult<string> SuggestValue(string? name, string[] validNames, [CallerArgumentExpression(nameof(name))] string memberName = "")
    {
        // Empty and whitespace-only names are rejected as well, with the same message as null.
        if (String.IsNullOrWhiteSpace(name))
        {
            return new NameSuggestionResult<string>(ValidationAndSuggestionResultEnum.InvalidSettings, "name can't be null");
        }

        // Null entries are removed before matching, so a list of only nulls counts as empty.
        var validNames2 = validNames?.Where(a => a is not null).ToArray();
        // validNames is tested first because validNames2 is null whenever validNames is.
        if (validNames == null || !validNames2.Any())
        {
            return new NameSuggestionResult<string>(ValidationAndSuggestionResultEnum.InvalidSettings, $"[{memberName}]. The collection of valid names is empty");
        }

        // On an exact match, SuggestedItem is the input string as given, not the entry from
        // validNames.
        if (AlreadyContainsName(name, validNames2, out var suggestionResultResult))
        {
            return suggestionResultResult;
        }

        if (!TryGetBestMatch(name, validNames2, out var bestMatch))
        {
            return new NameSuggestionResult<string>(ValidationAndSuggestionResultEnum.InvalidSettings, $"[{memberName}]. No good suggestion found for '{name}'");
        }

        return new NameSuggestionResult<string>
        {
            Result = ValidationAndSuggestionResultEnum.SuccessWithChanges,
            SuggestedItem = bestMatch,
            SuggestionText = new() { $"[{memberName}] was changed from '{name}' to '{bestMatch}'" },
        };
    }

    /// <summary>
    /// Validates and suggests corrections for multiple values against a list of valid names.
    /// </summary>
    /// <param name="names">The array of values to validate.</param>
    /// <param name="validNames">The array of valid names to match against.</param>
    /// <param name="memberName">The caller's argument expression for error messages.</param>
    /// <returns>A <see cref="NameSuggestionResult{List{String}}"/> containing the matched values or error details.</returns>
    public static NameSuggestionResult<List<string>> SuggestValues(string?[] names, string[] validNames, [CallerArgumentExpression(nameof(names))] string memberName = "")
    {
        // Only validNames is checked here. Null entries in names are passed on and rejected by
        // SuggestValue.
        if (validNames == null || !validNames.Any())
        {
            return new NameSuggestionResult<List<string>>(ValidationAndSuggestionResultEnum.InvalidSettings, "names can't be empty");
        }

        NameSuggestionResult<List<string>> result = new NameSuggestionResult<List<string>>(ValidationAndSuggestionResultEnum.Success);
        result.SuggestedItem = new List<string>();

        foreach (var name in names)
        {
            // Unlike the column overload, a rejected or unmatched value adds no SuggestionText and
            // leaves Result unchanged. It is simply missing from SuggestedItem.
            NameSuggestionResult<string> nameSuggestion = SuggestValue(name!, validNames, memberName);
            result.SuggestionText.AddRange(nameSuggestion.SuggestionText);
            if (!nameSuggestion.HasError)
            {
                result.SuggestedItem.Add(nameSuggestion.SuggestedItem);
                if (result.Result == ValidationAndSuggestionResultEnum.Success)
                    result.Result = nameSuggestion.Result;
            }
        }

        if (!result.SuggestedItem.Any())
        {
            result.Result = ValidationAndSuggestionResultEnum.InvalidSettings;
            result.ErrorMessage = $"[{memberName}]. Couldn't find any match for {String.Join(',', names)}.";
        }

        return result;
    }

    private static bool IsGoodScore(double score)
    {
        return (score <= ThresholdScore);
    }

    private static bool TryGetBestMatch(string name, string[] validNames, [NotNullWhen(true)] out string bestMatch)
    {
        StringScore bestScore = valdetor.Engine.Helpers.StringHelper.GetBestScore(name, validNames);
        // GetBestScore may return null, which counts as no match.
        if (bestScore != null && IsGoodScore(bestScore.Score))
        {
            bestMatch = bestScore.Value;
            return true;
        }

        bestMatch = null;
        return false;
    }

    private static bool AlreadyContainsColumnName(string name, IEnumerable<SuperColumn> validColumns, [NotNullWhen(true)] out NameSuggestionResult<SuperColumn>? suggestionResult)
    {
        suggestionResult = null;
        SuperColumn exactMatch = validColumns.FirstOrDefault(c => name.EqualsIgnoreCase(c.DisplayName) || name.EqualsIgnoreCase(c.ColumnName));
        if (exactMatch != null)
        {
            suggestionResult = new NameSuggestionResult<SuperColumn>
            {
                Result = ValidationAndSuggestionResultEnum.Success,
                SuggestedItem = exactMatch,
            };
            return true;
        }

        return false;
    }

    private static bool AlreadyContainsName(string name, string[] validNames, [NotNullWhen(true)] out NameSuggestionResult<string>? suggestionResult)
    {
        suggestionResult = null;
        if (validNames.ContainsIgnoreCase(name))
        {
            suggestionResult = new NameSuggestionResult<string>
            {
                Result = ValidationAndSuggestionResultEnum.Success,
                SuggestedItem = name,
            };

            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns (Double.MaxValue, null) when no column has a ColumnName. On a tie, the earlier
    /// column is kept.
    /// </summary>
    private static (double bestScore, SuperColumn? bestColumn) GetColumnsBestScore(string name, IEnumerable<SuperColumn> validColumns)
    {
        double bestScore = Double.MaxValue;
        SuperColumn? bestColumn = null;
        foreach (SuperColumn column in validColumns)
        {
            if (column.ColumnName != null)
            {
                double score = valdetor.Engine.Helpers.StringHelper.CalculateFuzzyMatchScore(name, column.ColumnName);
                if (score < bestScore)
                {
                    bestScore = score;
                    bestColumn = column;
                }

                if (column.DisplayName != null && column.ColumnName != column.DisplayName)
                {
                    double displayScore = valdetor.Engine.Helpers.StringHelper.CalculateFuzzyMatchScore(name, column.DisplayName);
                    if (displayScore < bestScore)
                    {
                        bestScore = displayScore;
                        bestColumn = column;
                    }
                }
            }
        }

        return (bestScore, bestColumn);
    }
}
