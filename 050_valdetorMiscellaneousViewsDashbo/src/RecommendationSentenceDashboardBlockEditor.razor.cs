/*
 * Editor for a dashboard block that shows a recommendation sentence built from a calculator
 * block's output. OnInitialized calls SetDefaultValues, which creates a fresh multi-column
 * selector and sets the default title, description and choices. ValidateInputSettings collects
 * error messages and passes the outcome to NotifyParent. On success, NotifyParent points the
 * selector at the output table that matches the chosen recommendation, serializes the display
 * flags to JSON and hands a DashboardBlock to the wrapper; otherwise it forwards the errors.
 * Exceptions in these steps go to RaiseException.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Forms;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using System.Data;
using valdetor.Studio.Dashboard.Panels.Recommendation.Sentence;
using valdetor.Engine.Blocks.Selectors;
using valdetor.Engine.FilterAndCalculator.Calculators;
using System.Text.Json;

namespace valdetor.MiscellaneousViews.Dashboard
{
    public partial class RecommendationSentenceDashboardBlockEditor : ValdetorEditorBase
    {
        private string Title { get; set; }
        private string Description { get; set; }
        private SelectorMultiColumns Selector { get; set; }
        private CalculatorBlock ParentBlock { get; set; }
        private RecommendationPanelDisplaySettings DisplaySettings { get; set; }
        private DisplayedRecommendation SelectedDisplayedRecommendation { get; set; }

        /// <summary>
        /// Decides which calculator output table the selector reads and which display flag is
        /// turned on.
        /// </summary>
        private enum DisplayedRecommendation
        {
            HighestLikelihood,
            HighestValue,
        }

        protected override void OnInitialized()
        {
            try
            {
                SetDefaultValues(EditorWrapper?.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void SetDefaultValues(Engine.Model.Super.SuperCaseView caseView)
        {
            try
            {
                Selector = new SelectorMultiColumns();
                // The as cast gives null when the parent is not a CalculatorBlock, and
                // SetSelectorData then leaves the selector's table and columns unset.
                ParentBlock = EditorWrapper.ParentBlock as CalculatorBlock;
                Title = string.Empty;
                Description = string.Empty;
                // Default of 20 rows; validation rejects any value of zero or less.
                Selector.MaxRows = 20;
                SelectedDisplayedRecommendation = DisplayedRecommendation.HighestLikelihood;

                // Only fills the panel type when the new selector does not already supply one.
                if (string.IsNullOrEmpty(Selector.DefaultPanelType))
                {
                    Selector.DefaultPanelType = "DashboardPanelRecommendationSentence";
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            return null;
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // Cleared first so messages from an earlier run do not carry over, because success
                // is judged by this list being empty.
                ValidationErrorMessages.Clear();

                if (string.IsNullOrEmpty(Title))
                {
                    ValidationErrorMessages.Add("Title should not be empty");
                }

                if (Selector.MaxRows <= 0)
                {
                    ValidationErrorMessages.Add("Max Row Count should be greater than 0");
                }

                if (Selector == null)
                {
                    ValidationErrorMessages.Add("Valid data is required");
                }

                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void NotifyParent(bool success)
        {
            try
            {
                if (success)
                {
                    // Runs before the block is built so the block's DataSelector carries the
                    // matched table index and columns.
                    SetSelectorData();

                    // The enum has two values, so exactly one of these two flags is true.
                    DisplaySettings = new RecommendationPanelDisplaySettings
                    {
                        HighestLikelihood = SelectedDisplayedRecommendation == DisplayedRecommendation.HighestLikelihood,
                        HighestValue = SelectedDisplayedRecommendation == DisplayedRecommendation.HighestValue
                    };

                    // The block stores its display settings as a JSON string rather than as the
                    // settings object.
                    var displaySettingsJson = JsonSerializer.Serialize(DisplaySettings); 
                    
                    var block = new DashboardBlock
                    {
                        ParentBlock = ParentBlock,
                        DataSelector = Selector,
                        DisplaySettings = displaySettingsJson
                    };

                    // Title and description go to the wrapper before the block is handed over.
                    EditorWrapper.Title = Title;
                    EditorWrapper.Description = Description;

                    EditorWrapper.SetValidBlock(block);
                }
                else
                {
                    EditorWrapper.AggregateValidationErrors(ValidationErrorMessages);
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void SetSelectorData()
        {
            if (ParentBlock != null && ParentBlock.OutputData != null)
            {
                var calculatorOutput = ParentBlock.OutputData;
                // An index of -1 means no table matched.
                int tableIndex = -1;
                DataTable table = null;

                for (int i = 0; i < calculatorOutput.TableCount; i++)
                {
                    // Because && binds tighter than ||, each table name is paired with its own
                    // choice. The names are compared case-sensitively and the first match wins.
                    // For example, with HighestValue and tables named "Outcome Likelihood" and
                    // "Outcome Value", i = 1 is chosen.
                    if (calculatorOutput.Tables[i].TableName.Equals("Outcome Likelihood") && SelectedDisplayedRecommendation == DisplayedRecommendation.HighestLikelihood
                        || calculatorOutput.Tables[i].TableName.Equals("Outcome Value") && SelectedDisplayedRecommendation == DisplayedRecommendation.HighestValue
                        )
                    {
                        tableIndex = i;
                        table = calculatorOutput.Tables[i];
                        break;
                    }
                }

                // When nothing matches, the selector keeps its previous TableIndex, ColumnNames
                // and SortColumnName.
                if (tableIndex >= 0 && table != null)
                {
                    this.Selector.TableIndex = tableIndex;
                    Selector.ColumnNames = SelectorMultiColumns.GetValidColumnNames(table)?.ToList();
                    // Sorts on the first valid column, or null when there are no columns.
                    Selector.SortColumnName = Selector.ColumnNames?.FirstOrDefault();
                }
            }
        }
    }
}
