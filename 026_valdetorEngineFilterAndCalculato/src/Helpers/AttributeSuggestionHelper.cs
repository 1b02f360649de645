using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

namespace valdetor.Engine.FilterAndCalculator.Helpers;

/// <summary>
/// Provides validation and suggestion functionality for attribute names by matching them against valid columns.
/// Uses fuzzy string matching to suggest corrections when exact matches are not found.
/// </summary>
public static class AttributeSuggestionHelper
{
    /// <summary>
    /// Fuzzy scores are distances, so lower means closer. A score of at most 0.75, inclusive,
    /// counts as a usable suggestion.
    /// </summary>
    private const float ThresholdScore = 0.75f;

    /// <summary>
    /// Validates and suggests corrections for an attribute name based on valid columns.
    /// Attempts exact match first (case-insensitive), then falls back to fuzzy matching.
    /// </summary>
    /// <param name="attributeName">The attribute name to validate and potentially correct.</param>
    /// <param name="validColumns">The collection of valid columns to match against.</param>
    /// <param name="attributeDescription">Description of the attribute for error messages.</param>
    /// <returns>An <see cref="AttributeSuggestionResult"/> containing the matched column or error details.</returns>
    public static AttributeSuggestionResult SuggestAttribute(string attributeName, IEnumerable<SuperColumn> validColumns, string attributeDescription)
    {
        // A null name returns InvalidSettings at once rather than reaching the comparisons below.
        if (attributeName == null)
        {
            return new AttributeSuggestionResult(ValidationAndSuggestionResultEnum.InvalidSettings, "attributeName can't be null");
        }

        AttributeSuggestionResult result = new AttributeSuggestionResult(ValidationAndSuggestionResultEnum.UnknowResult);

        // Check for exact match (case-insensitive) first
        SuperColumn exactMatch = validColumns.FirstOrDefault(c =>
            String.Compare(c.ColumnName, attributeName, true) == 0 ||
            String.Compare(c.DisplayName, attributeName, true) == 0);

        // A match on either ColumnName or DisplayName wins, and the first such column in
        // enumeration order is returned. validColumns is enumerated again below, so it must yield
        // the same columns both times.
        if (exactMatch != null)
        {
            result.Result = ValidationAndSuggestionResultEnum.Success;
            result.ValueWasChanged = false;
            result.SuggestedColumn = exactMatch;
            return result;
        }

        // Double.MaxValue means no column was scored. It never passes IsGoodScore, so an empty
        // list, or one with only null ColumnNames, ends as InvalidSettings.
        double bestScore = Double.MaxValue;

        foreach (SuperColumn column in validColumns)
        {
            // A column with a null ColumnName is skipped entirely, even if it has a DisplayName.
            if (column.ColumnName != null)
            {
                double score = StringHelper.CalculateFuzzyMatchScore(attributeName, column.ColumnName);
                // Strict less-than keeps the earlier column on a tie.
                if (score < bestScore)
                {
                    bestScore = score;
                    result.SuggestedColumn = column;
                }

                // DisplayName is scored only when it differs from ColumnName, so the same string
                // is never scored twice.
                if (column.DisplayName != null && column.ColumnName != column.DisplayName)
                {
                    double displayScore = StringHelper.CalculateFuzzyMatchScore(attributeName, column.DisplayName);
                    if (displayScore < bestScore)
                    {
                        bestScore = displayScore;
                        result.SuggestedColumn = column;
                    }
                }
            }
        }

        if (IsGoodScore(bestScore) && result.SuggestedColumn != null)
        {
            result.Result = ValidationAndSuggestionResultEnum.SuccessWithChanges;
            result.ValueWasChanged = true;
            // The message shows DisplayName even when ColumnName was the closer match.
            result.SuggestionText = $"{attributeDescription} was changed from '{attributeName}' to '{result.SuggestedColumn.DisplayName}'";
        }
        else
        {
            // A new object is used so the near-miss SuggestedColumn from the loop is not returned
            // with the error.
            result = new AttributeSuggestionResult(ValidationAndSuggestionResultEnum.InvalidSettings, $"[{attributeDescription}]. No good suggestion found for '{attributeName}'");
        }

        return result;
    }

    private static bool IsGoodScore(double score)
    {
        return (score <= ThresholdScore);
    }
}
