/*
 * Builds or edits a dashboard block that is driven by a recommendation selector. On initialization
 * the selector is either seeded with defaults (add) or filled from the existing block's selector
 * (edit). The selector's output for the previous day is then previewed, and the panel types able
 * to display that output are derived from it. Validation wraps the selector in a new
 * DashboardBlock and hands it to the editor wrapper, together with the title and description, or
 * passes the validation errors up instead. The sort toggle keeps the selector's SortAscending and
 * the Tailwind toggle class in step.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Selectors;
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace valdetor.MiscellaneousViews.Dashboard
{
    public partial class RecommendationDashboardBlockEditor : ValdetorEditorBase
    {
        [Inject]
        private ILogger<RecommendationDashboardBlockEditor> Log { get; set; }

        public SelectorRecommendation RecommendationSelector { get; set; }

        public DashboardPanelBase[] DashboardPanelTypes { get; set; }

        public SelectorOutput OutputValue { get; set;   }

        public CalculatorBlock ParentBlock { get; set; }

        public DashboardBlock Block { get; set; }

        private string Title { get; set; }

        private string Description { get; set; }

        private int MaxCount { get; set; }

        public bool SortAscending { get; set; }

        // tailwind class based on sort stats
        public string ToggleClass { get; private set; }

        protected override void OnInitialized()
        {
            try
            {
                // Runs once per component instance; any failure is logged and shown rather than
                // thrown, so the fields may be only partly set.
                SetDefaultValues(EditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(ex);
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

        protected override void NotifyParent(bool success)
        {
            try
            {
                if (success == true)
                {
                    // A new block is built on every successful validation, even when editing, so
                    // the wrapper receives a fresh instance carrying the current parent and
                    // selector rather than the modified Block.
                    var block = new DashboardBlock()
                    {
                        ParentBlock = ParentBlock,
                        // assign selector to block
                        DataSelector = RecommendationSelector,
                    };
                    // Title and Description travel through the wrapper rather than being set on
                    // the new block.
                    EditorWrapper.Title = Title;
                    EditorWrapper.Description = Description;
                    EditorWrapper.SetValidBlock(block);
                }
                else
                {
                    // Hands up the messages collected by ValidateInputSettings.
                    EditorWrapper.AggregateValidationErrors(ValidationErrorMessages);
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
            }
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            // Reset on every call so that messages from an earlier load do not persist.
            ValidationErrorMessages = new List<string>();

            // Baseline objects; Add replaces them, while Edit copies the stored values into this
            // new selector, so the existing block's selector is not modified.
            RecommendationSelector = new SelectorRecommendation();
            OutputValue = new SelectorOutput();

            // set defaults based on how the block editor is being opened
            switch (EditorWrapper.SettingsViewState)
            {
                case ESettingsViewState.Add:

                    ParentBlock = EditorWrapper.ParentBlock as CalculatorBlock;

                    RecommendationSelector = new SelectorRecommendation
                    {
                        MaxCount = 4,
                        SortAscending = true
                    };

                    OutputValue = new SelectorOutput();

                    // Forces ascending order and sets the matching ToggleClass for a new block.
                    SetSortOrder(true);

                    break;

                case ESettingsViewState.Edit:

                    Block = EditorWrapper.ExistingBlock as DashboardBlock;
                    // Edit requires ExistingBlock to be a DashboardBlock whose DataSelector is a
                    // SelectorRecommendation; otherwise panelSelector is null, the copy below
                    // throws, and OnInitialized logs and shows the error.
                    ParentBlock = EditorWrapper.ExistingBlock.ParentBlock as CalculatorBlock;

                    var panelSelector = Block.DataSelector as SelectorRecommendation;

                    // selector
                    RecommendationSelector.MaxCount = panelSelector.MaxCount;
                    RecommendationSelector.DefaultPanelType = panelSelector.DefaultPanelType;
                    RecommendationSelector.DefaultPanelSize = panelSelector.DefaultPanelSize;
                    RecommendationSelector.SortAscending = panelSelector.SortAscending;

                    // block
                    Title = Block.Title;
                    Description = Block.Description;

                    // Reapplies the stored direction so that the toggle styling matches the loaded
                    // setting.
                    SetSortOrder(panelSelector.SortAscending);
                    break;
                // Any other state keeps the blank selector and output created above.
                default:
                    break;
            }

            // Previews output only after the selector is fully configured, because panel validity
            // depends on that output.
            GetOutput();
        }

        public void GetOutput()
        {
            try
            {
                // Evaluates the selector at the current local time minus one day.
                OutputValue = RecommendationSelector.SelectDate(DateTime.Now.AddDays(-1));

                GetValidPanelTypes();
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(ex);
            }
        }

        private void GetValidPanelTypes()
        {
            try
            {
                // The result is cast with as, so a non-array result becomes null, and the Length
                // check below throws into the catch.
                DashboardPanelTypes = DashboardPanelFactory.Instance.GetValidPanels(OutputValue.OutputValue) as DashboardPanelBase[];

                // base data selector default type to first valid panel if it is null
                if (DashboardPanelTypes.Length > 0 && string.IsNullOrEmpty(RecommendationSelector.DefaultPanelType))
                {
                    // Only an empty DefaultPanelType is filled, so an edited block keeps its
                    // stored panel type; the stored value is the type's simple class name.
                    var panel = DashboardPanelTypes.FirstOrDefault();
                    RecommendationSelector.DefaultPanelType = panel?.GetType().Name;
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(ex);
            }
        }

        public override void ValidateInputSettings()
        {
            // Cleared first so that repeated validations do not accumulate duplicate messages.
            ValidationErrorMessages.Clear();

            if (RecommendationSelector == null)
            {
                ValidationErrorMessages.Add("Valid data is required");
            }

            // With no errors the block is published; otherwise the errors go to the wrapper
            // instead.
            if (!ValidationErrorMessages.Any())
            {
                NotifyParent(true);
                return;
            }

            NotifyParent(false);

            return;
        }

        /// <summary>
        /// Passing a value forces the direction, while passing nothing flips it: for example,
        /// SetSortOrder() with SortAscending true makes it false.
        /// </summary>
        private void SetSortOrder(bool? initialState = null)
        {
            if (initialState != null)
            {
                RecommendationSelector.SortAscending = (bool)initialState;
            }
            else
            {
                RecommendationSelector.SortAscending = !RecommendationSelector.SortAscending;
            }


            // Chosen after the update so the class always reflects the new state; following the
            // flip above, the class becomes the start-aligned gray variant.
            if (RecommendationSelector.SortAscending)
            {
                ToggleClass = $"tw-justify-end tw-bg-primary";
            }
            else
            {
                ToggleClass = $"tw-justify-start tw-bg-gray-300";
            }
        }
    }
}
