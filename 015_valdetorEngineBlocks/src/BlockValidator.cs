/*
 * Checks a block described by JSON by building it through the block factory, running it once
 * against a given case view, and reporting the outcome, the errors and the re-saved JSON.
 * ValidateJson runs a single pass. ValidateAndRefineJson runs a second pass only when the first
 * ends with a warning, after rewriting column display names in the operator settings to column
 * names. Decision-tree calculators run beneath a chain of executed filter blocks rather than
 * directly on the case view.
 */
namespace valdetor.Engine.Blocks
{
    using valdetor.Engine.Blocks.Factory;
    using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
    using valdetor.Engine.FilterAndCalculator.Filter;
    using valdetor.Engine.FilterAndCalculator.Calculator.AI;
    using valdetor.Engine.FilterAndCalculator;
    using valdetor.Engine.Model.Super;
    using valdetor.SuperLogging;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using valdetor.Engine.Helpers;

    /// <summary>
    /// Outcome of one validation pass; as built by this validator, ErrorMessages holds zero or one
    /// message.
    /// </summary>
    public record BlockValidationReturn
    {
        public BlockResultTypeEnum ExecutionResult { get; init; }

        public string[] ErrorMessages { get; init; } = new string[] { };

        /// <summary>
        /// Joins the messages with the platform newline, and returns null rather than an empty
        /// string when there are none.
        /// </summary>
        public string? GetAllErrorText()
        {
            if (ErrorMessages == null || ErrorMessages.Length == 0)
                return null;
            return string.Join(System.Environment.NewLine, ErrorMessages);
        }

        /// <summary>
        /// JSON from SaveToJson of the block after it executed; left null when the factory could
        /// not create a block.
        /// </summary>
        public string? Block { get; init; }
    }

    public static class BlockValidator
    {
        public static BlockValidationReturn ValidateAndRefineJson([System.Diagnostics.CodeAnalysis.NotNull] SuperCaseView caseView, [System.Diagnostics.CodeAnalysis.NotNull] string jsonText)
        {
            ArgumentNullException.ThrowIfNull(caseView);
            ArgumentException.ThrowIfNullOrEmpty(jsonText);

            var result = ValidateJsonInternal(caseView, jsonText);

            // Only a Warning triggers refinement, while Error and Success are returned as is; when
            // refinement changes nothing the first result stands, otherwise the second pass
            // replaces it entirely.
            if (result.ExecutionResult == BlockResultTypeEnum.Warning)
            {
                // Hidden columns are excluded, so their display names are never rewritten.
                var visibleColumns = caseView.Log.GetAllColumns().Where(p => p.Hidden == false);
                var (wasRefined, refinedJsonText) = TryToRefineJson(jsonText, visibleColumns);

                if (wasRefined)
                {
                    result = ValidateJsonInternal(caseView, refinedJsonText);
                }
            }
            return result;
        }

        public static BlockValidationReturn ValidateJson([System.Diagnostics.CodeAnalysis.NotNull] SuperCaseView caseView, [System.Diagnostics.CodeAnalysis.NotNull] string jsonText)
        {
            ArgumentNullException.ThrowIfNull(caseView);
            ArgumentException.ThrowIfNullOrEmpty(jsonText);

            return ValidateJsonInternal(caseView, jsonText);
        }

        /// <summary>
        /// A function that attempts to refine incorrect filter, calculator, or report object querries. To be able to refine the 
        /// operator, it's settings string must be valid. If so then it will replace any display names with the column names and try
        /// again.
        /// </summary>
        /// <param name="jsonText">The json settings the validator was given</param>
        /// <param name="columns">All the visible columns in the case view</param>
        /// <returns>Tuple - bool whether the string was refined, string the refined json</returns>
        private static (bool, string) TryToRefineJson(string jsonText, IEnumerable<SuperColumn> columns)
        {
            // JObject.Parse throws when the text is not a JSON object, and nothing here catches
            // it, so the exception reaches the caller.
            JObject o1 = JObject.Parse(jsonText);
            // OperatorSettings is itself a JSON string nested inside the block JSON; when the
            // property is absent nothing is refined.
            var operatorSettings = o1.SelectToken("OperatorSettings")?.ToString();

            if (operatorSettings == null)
                return (false, null);

            var (wasRefined, refinedJsonText) = ReplaceDisplayNamesWithColumnNames(operatorSettings, columns);

            if (wasRefined)
            {
                // The refined settings go back in as a string value, keeping the nested-string
                // shape of the input.
                o1["OperatorSettings"] = refinedJsonText;
                return (true, o1.ToString());
            }
            else
            {
                return (false, o1.ToString());
            }
        }

        private static (bool, string) ReplaceDisplayNamesWithColumnNames(string text, IEnumerable<SuperColumn> columns)
        {
            // Keys are column names and values are display names; ToDictionary throws when two
            // visible columns share a ColumnName, and matching is case-insensitive.
            var dic = columns.ToDictionary(item => item.ColumnName, item => item.DisplayName);
            return StringHelper.ReplaceValuesWithKeys(text, dic, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        private static BlockValidationReturn ValidateJsonInternal(SuperCaseView caseView, string jsonText)
        {
            // The block under test needs a parent whose OutputCaseView is the input; this bare
            // BaseBlock supplies it and is never executed itself.
            var blockForData = new BaseBlock();
            blockForData.OutputCaseView = caseView;
            var block = BlockFactory.CreateBlockFromJsonSetting(jsonText, null);
            if (block == null)
            {
                Log.Debug($"Couldn't create a block from the json '{jsonText}'");
                return new BlockValidationReturn()
                {
                    ExecutionResult = BlockResultTypeEnum.Error,
                    ErrorMessages = GetErrorMsgs("Couldn't create a block from the json").ToArray()
                };
            }

            if (block.GetOperatorTypeName() == "CalculatorDecisionTree")
            {
                // For decision trees we have to do another level of spoofing.  The filters in the decision tree can't be cases in the
                // standard case with selection view as they are derivted data.
                var decisionTree = (block as CalculatorBlock)?.Calculator as CalculatorDecisionTree;
                // Example: a NumberOfFilters of 3 builds three chained FilterBlocks and the last
                // becomes the parent; a missing calculator or tree falls back to one.
                blockForData = GetDummyFilterBlock(blockForData, decisionTree?.NumberOfFilters ?? 1);
            }
            block.ParentBlock = blockForData;
            // The HasError and HasWarning flags the block sets on itself during execution decide
            // ExecutionResult, with Error checked before Warning.
            block.Execute(System.Guid.NewGuid());

            // On failure the error message is preferred and the warning message is used only when
            // it is null; success yields no messages.
            var errors = block.ExecutionResult == BlockResultTypeEnum.Success ? [] : GetErrorMsgs(block.ErrorMessage ?? block.WarningMessage);

            var result = new BlockValidationReturn()
            {
                ExecutionResult = block.ExecutionResult,
                ErrorMessages = errors.ToArray(),
                Block = block.SaveToJson()
            };

            return result;
        }

        /// <summary>
        /// Wraps a possibly null message so that null becomes an empty list rather than a null
        /// entry.
        /// </summary>
        private static List<string> GetErrorMsgs(string? errorMessage)
        {
            var errorMessages = new List<string>();
            if (errorMessage != null)
                errorMessages.Add(errorMessage);
            return errorMessages;
        }

        private static string? GetBlockType(string? jsonString)
        {
            if (jsonString == null)
                return null;

            var block = Newtonsoft.Json.Linq.JToken.Parse(jsonString);
            var blockTypeName = block["BlockTypeName"];
            return blockTypeName?.ToString();
        }

        /// <summary>
        /// Each iteration parents a new filter block to the previous one, gives it a fixed
        /// greater-than attribute filter and executes it at once, so its OutputCaseView is ready
        /// for the next link.
        /// </summary>
        private static FilterBlock GetDummyFilterBlock(BaseBlock lastBlock, int count)
        {
            FilterBlock block = new FilterBlock();
            for (int i = 0; i < count; i++)
            {
                block = new FilterBlock();
                block.ParentBlock = lastBlock;
                block.Filter = new FilterAttribute()
                {
                    ColumnName = "~calc~NumberOfActivities",
                    CompareMethod = CompareMethodEnum.GreaterThan,
                    CompareValue = 3
                };
                block.Execute(System.Guid.NewGuid());
                lastBlock = block;
            }
            return block;
        }
    }
}
