/*
 * Edits the settings of a causal-analysis calculator in a Blazor editor. OnInitialized creates a
 * working calculator with automatic input. After the first render, SetDefaultValues runs on a
 * background task: it resets the calculator for a new block or copies settings from the block
 * being edited, then asks for a re-render. Filter changes from the UI go through
 * HandleOnFilterListChanged, which stores the list and its settings string on the calculator,
 * refreshes a preview count of matching cases and rederives the outcome name.
 * ValidateInputSettings reports validator errors to the parent, and GetParameters summarizes a
 * saved block's key settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews.CommonViews.Filter;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.AI.CausalAnalysis;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.Model.Super;

namespace valdetor.CalculatorViews.AI.CausalAnalysis
{
    public partial class CalculatorCausalAnalysisEditor : ValdetorCalculatorEditorBase
    {
        /// <summary>
        /// Working instance that the editor changes in place; GetCalculator hands out this same
        /// object.
        /// </summary>
        private CalculatorCausalAnalysis Calculator { get; set; }

        private CalculatorCausalAnalysisValidator Validator { get; set; }

        /// <summary>
        /// Turned off in Edit mode when the existing calculator has a positive NumberOfFilters.
        /// </summary>
        private bool ShowSuperFilters { get; set; }

        private SuperFilterList FilterList { get; set; }

        /// <summary>
        /// Null when computing the preview throws.
        /// </summary>
        private string PreviewText { get; set; }

        protected override void OnInitialized()
        {
            Calculator = new CalculatorCausalAnalysis()
            {
                AutoInput = true,
                InputColumnNames = null
            };
            Validator = new CalculatorCausalAnalysisValidator();
        }

        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                // The task is discarded, so its exceptions surface only through RaiseException
                // below. The work runs off the renderer's context, so StateHasChanged is called
                // through InvokeAsync.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        SetDefaultValues(EditorWrapper.CaseView);
                        await Task.Delay(1);
                        await InvokeAsync(StateHasChanged);
                    }
                    catch (Exception exc)
                    {
                        RaiseException(exc);
                    }
                });
            }
        }

        /// <summary>
        /// Every call resets ShowSuperFilters and FilterList before the mode-specific branch, even
        /// in Edit mode when the block does not match.
        /// </summary>
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            if (Calculator == null)
            {
                return;
            }
            ShowSuperFilters = true;
            // The UI list is a separate object from the calculator's; in Edit mode it is rebuilt
            // from the saved settings string.
            FilterList = new SuperFilterList();

            switch (EditorWrapper.SettingsViewState)
            {
                case BlockViews.ESettingsViewState.Add:
                    Calculator.AutoInput = true;
                    Calculator.InputColumnNames = null;
                    UpdatePreviewText(caseView);
                    break;
                case BlockViews.ESettingsViewState.Edit:
                    // If the existing block is not a causal-analysis calculator, nothing is copied
                    // and the preview is not refreshed.
                    if (EditorWrapper.ExistingBlock is CalculatorBlock existingCalculatorBlock &&
                        existingCalculatorBlock.Calculator is CalculatorCausalAnalysis existingCalculator)
                    {
                        Calculator.InputColumnNames = existingCalculator.InputColumnNames;
                        Calculator.AutoInput = existingCalculator.AutoInput;
                        Calculator.OutcomeName = existingCalculator.OutcomeName;
                        Calculator.NumberOfFilters = existingCalculator.NumberOfFilters;
                        Calculator.BeamWidth = existingCalculator.BeamWidth;
                        Calculator.MaxDepth = existingCalculator.MaxDepth;
                        Calculator.MinCoverageCases = existingCalculator.MinCoverageCases;
                        Calculator.MinCoverageFraction = existingCalculator.MinCoverageFraction;
                        Calculator.MinLift = existingCalculator.MinLift;
                        Calculator.FdrAlpha = existingCalculator.FdrAlpha;
                        Calculator.MaxReturned = existingCalculator.MaxReturned;
                        Calculator.RedundancyJaccard = existingCalculator.RedundancyJaccard;
                        Calculator.SamplingThreshold = existingCalculator.SamplingThreshold;

                        // A positive NumberOfFilters hides the filter panel and leaves the
                        // existing FilterList unused. Otherwise the filter list is restored.
                        if (existingCalculator.NumberOfFilters > 0)
                        {
                            ShowSuperFilters = false;
                        }
                        else if (existingCalculator.FilterList != null)
                        {
                            Calculator.FilterList = existingCalculator.FilterList;
                            var settings = existingCalculator.FilterList.SaveSettingsToString();
                            // A blank settings string leaves FilterListSettings unchanged and the
                            // UI list empty.
                            if (!string.IsNullOrWhiteSpace(settings))
                            {
                                Calculator.FilterListSettings = settings;
                                FilterList.LoadSettingsFromText(settings);
                            }
                        }
                        UpdatePreviewText(caseView);
                    }
                    break;
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // A new list on each call keeps errors from earlier runs from piling up.
                ValidationErrorMessages = new List<string>();

                if (Validator != null && Calculator != null)
                {
                    var result = Validator.Validate(Calculator);
                    if (!result.IsValid)
                    {
                        ValidationErrorMessages.AddRange(result.Errors);
                    }
                }

                // If Validator or Calculator is null, no errors are collected and the parent is
                // told the settings are valid.
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception exc)
            {
                RaiseException(exc);
            }
        }

        protected override object GetCalculator()
        {
            if (Calculator == null)
            {
                throw new InvalidOperationException("GetCalculator called before OnInitialized - Calculator is null.");
            }
            return Calculator;
        }

        /// <summary>
        /// Returns null for any other block type or on an exception. Outcome appears only when it
        /// is non-empty; Max Depth and Min Lift are always present.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            try
            {
                if (!(block is CalculatorBlock calculatorBlock) ||
                    !(calculatorBlock.Calculator is CalculatorCausalAnalysis calculator))
                {
                    return null;
                }

                var parameters = new Dictionary<string, object>();
                if (!string.IsNullOrEmpty(calculator.OutcomeName))
                {
                    parameters.Add("Outcome", calculator.OutcomeName);
                }
                parameters.Add("Max Depth", calculator.MaxDepth);
                parameters.Add("Min Lift", calculator.MinLift);
                return parameters;
            }
            catch (Exception exc)
            {
                RaiseException(exc);
                return null;
            }
        }

        /// <summary>
        /// Sets OutcomeName instead of a title. For example, three filters whose first is on column
        /// "Age" give "Age (+2 more)", and no usable name gives "the outcome". Nothing happens if
        /// EditorWrapper is null.
        /// </summary>
        public override Task AutoGenerateTitle()
        {
            if (Calculator != null && EditorWrapper != null)
            {
                Calculator.OutcomeName = DeriveOutcomeName(Calculator.FilterList) ?? "the outcome";
            }
            return Task.CompletedTask;
        }

        private async Task HandleOnFilterListChanged(SuperFilterList filterList)
        {
            try
            {
                FilterList = filterList;
                if (Calculator != null)
                {
                    // A null list from the UI becomes an empty list so the settings save and the
                    // preview have an object to work on. The FilterList property above still holds
                    // the null.
                    Calculator.FilterList = filterList ?? new SuperFilterList();
                    Calculator.FilterListSettings = Calculator.FilterList.SaveSettingsToString();
                    UpdatePreviewText(EditorWrapper?.CaseView);
                }
                await AutoGenerateTitle();
            }
            catch (Exception exc)
            {
                RaiseException(exc);
            }
        }

        private void UpdatePreviewText(SuperCaseView caseView)
        {
            try
            {
                // Without a case view or filters the full row count is shown, formatted with the
                // current culture. For example, 1234 rows read "1,234 cases (no filter applied)."
                // in an English culture.
                if (caseView == null || Calculator?.FilterList == null || Calculator.FilterList.List.Count == 0)
                {
                    PreviewText = $"{caseView?.Rows.Count ?? 0:N0} cases (no filter applied).";
                    return;
                }

                var filtered = Calculator.FilterList.Execute(caseView);
                int total = caseView.Rows.Count;
                int matched = filtered.Rows.Count;
                // Guards against division by zero. For example, 25 matches out of 200 give 0.125,
                // shown under the invariant culture as "25 of 200 cases (12.5 %) match this
                // filter."
                double fraction = total == 0 ? 0 : (double)matched / total;
                PreviewText = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0:N0} of {1:N0} cases ({2:P1}) match this filter.",
                    matched, total, fraction);
            }
            catch
            {
                // Any failure while running the filter blanks the preview instead of propagating.
                PreviewText = null;
            }
        }

        private static string DeriveOutcomeName(SuperFilterList filterList)
        {
            if (filterList == null || filterList.List.Count == 0)
            {
                return null;
            }
            // Only the first filter is inspected. If it is not a FilterAttribute or has no column
            // name, the result is null.
            var firstFilter = filterList.List[0] as FilterAttribute;
            string name = firstFilter?.ColumnName;
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            if (filterList.List.Count > 1)
            {
                return $"{name} (+{filterList.List.Count - 1} more)";
            }
            return name;
        }

        /// <summary>
        /// Parses the event value with the invariant culture and returns the fallback for null or
        /// unparsable input. For example, "1,000" fails because NumberStyles.Integer allows no
        /// thousands separator.
        /// </summary>
        private static int ParseInt(ChangeEventArgs e, int fallback)
        {
            return int.TryParse(e.Value?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
                ? value
                : fallback;
        }

        /// <summary>
        /// "0.05" parses to 0.05 whatever the user's culture is. "0,05" fails because
        /// NumberStyles.Float allows no thousands separator, so the fallback is returned.
        /// </summary>
        private static double ParseDouble(ChangeEventArgs e, double fallback)
        {
            return double.TryParse(e.Value?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var value)
                ? value
                : fallback;
        }
    }
}
