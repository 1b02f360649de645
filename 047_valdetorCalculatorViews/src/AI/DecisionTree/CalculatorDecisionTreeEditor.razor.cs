/*
 * Backs a Blazor editor for a decision-tree calculator block by keeping a working
 * CalculatorDecisionTree in step with the form and returning it from GetCalculator. After the
 * first render, SetDefaultValues fills that calculator. For a new block it uses fixed defaults;
 * for an existing block it copies the stored settings. It then computes the valid input columns,
 * and the automatic ones when Auto is on. Each UI handler writes its edit straight into the
 * calculator, storing percent fields as fractions while keeping the typed percent for display.
 * Several handlers force the input-field dropdown or the Auto toggle to be rebuilt by flipping a
 * refresh flag across two renders.
 */
using FluentValidation.Results;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.AI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Blazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.CalculatorViews.AI.DecisionTree
{
    public partial class CalculatorDecisionTreeEditor : ValdetorCalculatorEditorBase
    {
        #region Private Properties
        /// <summary>
        /// Working calculator that every handler edits; in Edit mode the existing block's values
        /// are assigned into this separate instance field by field.
        /// </summary>
        private CalculatorDecisionTree Calculator { get; set; }
        /// <summary>
        /// Checked against Calculator in ValidateInputSettings; each failure's message becomes one
        /// entry in ValidationErrorMessages.
        /// </summary>
        private CalculatorDecisionTreeValidator Validator { get; set; }

        /// <summary>
        /// Titles of filter blocks found by walking up the parent chain, nearest ancestor first;
        /// SetSelectedFilter takes a leading part of it.
        /// </summary>
        private List<string> ParentFilters { get; set; }
        /// <summary>
        /// Titles listed under "Filters used"; null until SetSelectedFilter first runs, which
        /// leaves that list out of the page.
        /// </summary>
        private List<string> SelectedFilters { get; set; }
        /// <summary>
        /// Percent values as typed (0.1 means 0.1%), kept for the Advanced inputs because the
        /// calculator stores each of them divided by 100.
        /// </summary>
        private double CalculatedPercentThreshold { get; set; }
        private double CalculatedMinPercent { get; set; }
        private double CalculatedCategoryPercentThreshold { get; set; }
        #endregion

        /// <summary>
        /// Active tab; Basic and Advanced each render a different part of the form.
        /// </summary>
        private SettingType CurrentSettingType { get; set; }

        /// <summary>
        /// While true the input-field dropdown renders without its selection bindings under another
        /// sequence number, so it is dropped and recreated from InputColumnNames once the flag
        /// clears.
        /// </summary>
        private bool RefreshInputColumn { get; set; }


        /// <summary>
        /// Tabs of the editor; GetSettingCss highlights the one equal to CurrentSettingType.
        /// </summary>
        private enum SettingType
        {
            Basic,
            Advanced
        }
        #region Override Methods
        /// <summary>
        /// Only creates an empty calculator and validator and picks the Basic tab; values are
        /// loaded later from OnAfterRender.
        /// </summary>
        protected override void OnInitialized()
        {
            Calculator = new CalculatorDecisionTree();
            Validator = new CalculatorDecisionTreeValidator();
            CurrentSettingType = SettingType.Basic;
        }

        /// <summary>
        /// Returns without changing anything; HandleOnFilterListChanged still awaits it after each
        /// filter change.
        /// </summary>
        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Defaults are applied once, after the first render, on a background task. The short
        /// delays yield before and after loading, and InvokeAsync marshals StateHasChanged back to
        /// the renderer so the loaded values appear. Exceptions there go to RaiseException rather
        /// than being lost on the unobserved task.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                Task.Run(async () =>
                {
                    try
                    {
                        await Task.Delay(1);
                        SetDefaultValues(EditorWrapper.CaseView);
                        await Task.Delay(1);
                        await this.InvokeAsync(StateHasChanged);
                    }
                    catch (Exception ex)
                    {
                        RaiseException(ex);
                    }
                }
                );
            }
        }
        /// <summary>
        /// Add mode uses fixed defaults; Edit mode copies from the existing block and turns stored
        /// fractions back into percents (MinPercent 0.01 shows as 1). Both paths end by calling
        /// HandleAutoColumns with the loaded AutoInput, which replaces the loaded columns with the
        /// automatic ones when Auto is on.
        /// </summary>
        protected override async void SetDefaultValues(SuperCaseView caseView)
        {
            try
            {
                // Filter-builder mode is the default; only an existing block with NumberOfFilters
                // above zero switches to the number-of-filters view.
                ShowSuperFilters = true;
                // A fresh list, so filters from any earlier load do not carry over.
                FilterList = new SuperFilterList();
                // The dropdown section stays hidden until this list has items, so it is filled
                // before either mode's setup.
                SetValidInputColumns(caseView);
                switch (EditorWrapper.SettingsViewState)
                {
                    case ESettingsViewState.Add:
                        // For a new block the parent comes from the notebook's output block, whose
                        // ancestors supply the filter titles.
                        SetParentFilters(((BaseBlock)EditorWrapper.Notebook.OutputBlock).ParentBlock);
                        Calculator.MinCaseCount = 2;
                        Calculator.LikelihoodIncreaseThreshold = 1.1;
                        // These arguments are percents: 0.1 becomes PercentExplainedThreshold
                        // 0.001, 1 becomes MinPercent 0.01, and 100 becomes
                        // CategoryPercentThreshold 1.0.
                        this.HandleOnPercentExplainedThresholdChanged(0.1);
                        Calculator.MaximumRootCauses = 20;
                        Calculator.AutoInput = false;
                        this.HandleOnMinPercentChanged(1);
                        this.HandleOnCategoryPercentThresholdChanged(100);
                        break;
                    case ESettingsViewState.Edit:
                        SetParentFilters(EditorWrapper.ExistingBlock.ParentBlock);
                        // Edit mode expects the existing block to be a CalculatorBlock holding a
                        // CalculatorDecisionTree.
                        var calculatorDecisionTree = (EditorWrapper.ExistingBlock as CalculatorBlock).Calculator as CalculatorDecisionTree;
                        Calculator.InputColumnNames = calculatorDecisionTree.InputColumnNames;
                        // The calculator keeps the stored names unchanged, while the dropdown
                        // selection only keeps names that still resolve to a column.
                        this.SetInputColumns(calculatorDecisionTree.InputColumnNames, caseView);
                        this.HandleOnMinPercentChanged(calculatorDecisionTree.MinPercent * 100);
                        Calculator.OutcomeName = calculatorDecisionTree.OutcomeName;
                        Calculator.NumberOfFilters = calculatorDecisionTree.NumberOfFilters;
                        // A positive filter count takes priority: the stored filter list is then
                        // not loaded and the number input replaces the filter builder.
                        if (Calculator.NumberOfFilters > 0)
                        {
                            ShowSuperFilters = false;
                        }
                        else if (calculatorDecisionTree.FilterList != null)
                        {
                            Calculator.FilterList = calculatorDecisionTree.FilterList;
                            // The editor's FilterList is rebuilt from the serialized settings
                            // rather than sharing the stored list; blank settings leave it empty.
                            var settings = calculatorDecisionTree.FilterList.SaveSettingsToString();
                            if (!string.IsNullOrWhiteSpace(settings))
                            {
                                Calculator.FilterListSettings = settings;
                                FilterList.LoadSettingsFromText(settings);
                            }
                        }
                        Calculator.MinCaseCount = calculatorDecisionTree.MinCaseCount;
                        Calculator.LikelihoodIncreaseThreshold = calculatorDecisionTree.LikelihoodIncreaseThreshold;
                        Calculator.AutoInput = calculatorDecisionTree.AutoInput;
                        // Stored fractions are multiplied back to percents, so 0.001 shows as 0.1.
                        this.HandleOnPercentExplainedThresholdChanged(calculatorDecisionTree.PercentExplainedThreshold * 100);
                        Calculator.MaximumRootCauses = calculatorDecisionTree.MaximumRootCauses;
                        this.HandleOnCategoryPercentThresholdChanged(calculatorDecisionTree.CategoryPercentThreshold * 100);
                        break;
                }
                // Selected filters are only shown in the number-of-filters view.
                if (!ShowSuperFilters)
                {
                    SetSelectedFilter();
                }
                // With Auto on this recomputes the input columns from the case view, overriding
                // those copied above; with Auto off it only sets AutoInput.
                await this.HandleAutoColumns(Calculator.AutoInput);
            }
            catch (Exception ex)
            {
                this.RaiseException(ex);
            }
        }

        /// <summary>
        /// Resolves each stored name against the case view's log, dropping names with no matching
        /// column and empty names. Example: ["Age", "Gone", ""] with only Age in the log gives
        /// ["Age"]; a null array gives an empty selection.
        /// </summary>
        private void SetInputColumns(string[] inputColumnNames, SuperCaseView caseView)
        {
            List<SuperColumn> selectedColumns = new List<SuperColumn>();
            if (inputColumnNames != null)
            {
                foreach (var columnName in inputColumnNames)
                {
                    var column = caseView.Log.GetColumn(columnName);
                    if (column != null)
                    {
                        selectedColumns.Add(column);
                    }
                }
            }
            this.InputColumnNames = selectedColumns.Select(x => x.ColumnName ?? "").Where(n => n.Length > 0).ToArray();
        }
        /// <summary>
        /// Rebuilds the error list on every call so earlier messages never linger; NotifyParent
        /// receives true only when the validator reported no failures.
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                ValidationErrorMessages = new List<string>();

                var validation = Validator.Validate(Calculator);
                if (!validation.IsValid)
                {
                    this.ValidationErrorMessages.AddRange(validation.Errors.Select(failure => failure.ErrorMessage));
                }

                this.NotifyParent(!this.ValidationErrorMessages.Any());
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
        protected override object GetCalculator()
        {
            return this.Calculator;
        }

        /// <summary>
        /// Summarizes a block's settings. The filter count comes from NumberOfFilters when
        /// positive, otherwise from the filter list's size; the outcome appears only when set.
        /// Example: count 0, three filters, outcome "Churn", five inputs gives 3, "Churn" and "5
        /// selected". Returns null for other block or calculator types, or after an exception.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            try
            {
                if (block is CalculatorBlock calculatorBlock)
                {
                    CalculatorDecisionTree calculatorDecisionTree = calculatorBlock?.Calculator as CalculatorDecisionTree;
                    if (calculatorDecisionTree != null)
                    {
                        Dictionary<string, object> parameters = new Dictionary<string, object>();
                        if (calculatorDecisionTree.NumberOfFilters > 0)
                        {
                            parameters.Add("Number of Filters", calculatorDecisionTree.NumberOfFilters);
                        }
                        else if (calculatorDecisionTree?.FilterList != null)
                        {
                            parameters.Add("Number of Filters", calculatorDecisionTree.FilterList.List.Count);
                        }
                        if (!string.IsNullOrEmpty(calculatorDecisionTree.OutcomeName))
                        {
                            parameters.Add("Outcome", calculatorDecisionTree.OutcomeName);
                        }
                        parameters.Add("Input Columns", $"{calculatorDecisionTree.InputColumnNames.Count()} selected");

                        return parameters;
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
            return null;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Stores the new list on the editor and on the calculator, giving the calculator an empty
        /// list when null, and keeps FilterListSettings as the serialized form (null for a null
        /// list).
        /// </summary>
        private async Task HandleOnFilterListChanged(SuperFilterList filterList)
        {
            try
            {
                FilterList = filterList;
                if (Calculator != null)
                {
                    if (FilterList != null)
                    {
                        Calculator.FilterList = FilterList;
                    }
                    else
                    {
                        Calculator.FilterList = new SuperFilterList();
                    }
                    Calculator.FilterListSettings = FilterList?.SaveSettingsToString();
                }

                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
        /// <summary>
        /// Selects every valid column, then rebuilds the dropdown in two renders: first with
        /// RefreshInputColumn set so the old instance is dropped, then cleared so a new one starts
        /// from the full selection.
        /// </summary>
        private async Task HandleOnSelectAllInputColumns()
        {
            try
            {
                InputColumnNames = ValidInputColumns?.Select(x => x.ColumnName ?? "")?.ToArray();
                if (Calculator != null)
                {
                    Calculator.InputColumnNames = InputColumnNames;
                }
                RefreshInputColumn = true;
                await Task.Delay(1);
                await this.InvokeAsync(StateHasChanged);
                RefreshInputColumn = false;
                await Task.Delay(1);
                await this.InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// A manual pick turns Auto off, and the toggle is rebuilt through RefreshAutoInput the
        /// same way the dropdown is, so it shows the off state.
        /// </summary>
        private async Task HandleInputColumnsChanged(SuperColumn[] columns)
        {
            try
            {
                InputColumnNames = columns?.Select(x => x.ColumnName ?? "")?.ToArray();
                if (Calculator != null)
                {
                    Calculator.InputColumnNames = InputColumnNames;
                    if (Calculator.AutoInput)
                    {
                        Calculator.AutoInput = false;
                        RefreshAutoInput = true;
                        await Task.Delay(1);
                        await this.InvokeAsync(StateHasChanged);
                        RefreshAutoInput = false;
                        await Task.Delay(1);
                        await this.InvokeAsync(StateHasChanged);
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Returns early only when both the calculator's and the editor's lists are already empty
        /// arrays; a null list on either side does not count, since null?.Length == 0 is false, so
        /// clearing goes ahead.
        /// </summary>
        private async Task HandleOnClearSelectedInputColumns()
        {
            try
            {
                if (Calculator?.InputColumnNames?.Length == 0)
                {
                    if (InputColumnNames?.Length == 0)
                        return;
                }
                if (Calculator != null)
                {
                    Calculator.InputColumnNames = Array.Empty<string>();
                }

                InputColumnNames = Array.Empty<string>();
                RefreshInputColumn = true;
                await Task.Delay(1);
                await this.InvokeAsync(StateHasChanged);
                RefreshInputColumn = false;
                await Task.Delay(1);
                await this.InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
        /// <summary>
        /// Bound to the Auto toggle and also called at load. Turning Auto off keeps the current
        /// columns; turning it on replaces them with the automatic columns for the current case
        /// view and rebuilds the dropdown. Failures show a message to the user instead of going to
        /// RaiseException.
        /// </summary>
        private async Task HandleAutoColumns(bool autoEnabled)
        {
            try
            {
                if (Calculator != null)
                {
                    Calculator.AutoInput = autoEnabled;
                    if (Calculator.AutoInput)
                    {
                        var digmaCause = CalculatorDecisionTree.GetAutoInputColumns(EditorWrapper.CaseView);
                        InputColumnNames = digmaCause?.Select(x => x.ColumnName ?? "")?.ToArray();
                        Calculator.InputColumnNames = InputColumnNames;
                        RefreshInputColumn = true;

                        await Task.Delay(1);
                        await this.InvokeAsync(StateHasChanged);
                        RefreshInputColumn = false;
                        await Task.Delay(1);
                        await this.InvokeAsync(StateHasChanged);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageService?.ShowError("Unable to set auto columns. Ensure all mandatory data is populated then try again.", ex);
            }
        }

        /// <summary>
        /// Computed only once a calculator exists; the dropdown section stays hidden until this
        /// list has items.
        /// </summary>
        private void SetValidInputColumns(SuperCaseView caseView)
        {
            if (this.Calculator != null)
            {
                ValidInputColumns = CalculatorDecisionTree.GetValidInputColumns(caseView).ToList();
            }
        }
        /// <summary>
        /// Walks from the given block up through each ParentBlock, keeping titles of filter blocks.
        /// Example: if the parent is filter A, whose parent is a calculator, whose parent is filter
        /// B, the result is [A, B]; a null parent gives an empty list.
        /// </summary>
        private void SetParentFilters(BaseBlock parentBlock)
        {
            List<string> parentFilters = new List<string>();
            if (parentBlock != null)
            {
                BaseBlock? parentBlockTemp=parentBlock;
                while (parentBlockTemp!=null)
                {
                    if (parentBlockTemp is FilterBlock filterBlock)
                    {
                        parentFilters.Add(((BaseBlock)filterBlock).Title);
                    }
                    parentBlockTemp= parentBlockTemp.ParentBlock;
                }
            }
            ParentFilters = parentFilters;
        }

        /// <summary>
        /// Takes the first NumberOfFilters parent filters, capped at how many exist. With parents
        /// [A, B, C], a count of 2 gives [A, B], 5 gives all three and 0 gives none. With no parent
        /// filters the selection becomes empty; with filters but no calculator it is left as is.
        /// </summary>
        private void SetSelectedFilter()
        {
            if (ParentFilters != null && ParentFilters.Any())
            {
                if (this.Calculator != null)
                {
                    if (this.Calculator.NumberOfFilters > ParentFilters.Count())
                    {
                        this.SelectedFilters = ParentFilters;
                    }
                    else
                    {
                        this.SelectedFilters = ParentFilters.Take(this.Calculator.NumberOfFilters).ToList();
                    }
                }
                else
                {
                    return;
                }
            }
            else
            {
                this.SelectedFilters = new List<string>();
            }
        }

        #endregion

        #region Private Render Methods
        /// <summary>
        /// Returns highlighted classes for the active tab and plain ones otherwise; the caller
        /// prefixes them with the shared tab classes.
        /// </summary>
        private string GetSettingCss(SettingType settngType)
        {
            if (this.CurrentSettingType == settngType)
            {
                return "tw-bg-primary tw-text-white";
            }
            return "tw-bg-background tw-text-primary";
        }


        #endregion

        #region Private Events
        /// <summary>
        /// Text that is not an integer sets the count to 0, which selects no filters; a null value
        /// changes nothing. The "Filters used" list is refreshed after each change.
        /// </summary>
        private void HandleOnNumberOfFiltersChanged(Microsoft.AspNetCore.Components.ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    if (int.TryParse(args?.Value?.ToString(), out var numberOfFilters))
                    {
                        Calculator.NumberOfFilters = numberOfFilters;
                    }
                    else
                    {
                        Calculator.NumberOfFilters = 0;
                    }
                    SetSelectedFilter();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
        /// <summary>
        /// Keeps the typed percent for display and stores it divided by 100, so 25 becomes 0.25;
        /// the two handlers below follow the same rule.
        /// </summary>
        private void HandleOnPercentExplainedThresholdChanged(double args)
        {
            try
            {
                CalculatedPercentThreshold = args;
                Calculator.PercentExplainedThreshold = args / 100;
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
        private void HandleOnMinPercentChanged(double args)
        {
            try
            {
                CalculatedMinPercent = args;
                Calculator.MinPercent = args / 100;
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
        private void HandleOnCategoryPercentThresholdChanged(double args)
        {
            try
            {
                CalculatedCategoryPercentThreshold = args;
                Calculator.CategoryPercentThreshold = args / 100;
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
        /// <summary>
        /// Lets the embedded threshold inputs report errors through the same RaiseException path as
        /// the handlers.
        /// </summary>
        private void HandleOnException(Exception ex)
        {
            RaiseException(ex);
        }
        private void HandleOnSettingItemClicked(SettingType settingType)
        {
            this.CurrentSettingType = settingType;
        }
        /// <summary>
        /// Assigns the names directly, without rebuilding the dropdown or touching AutoInput.
        /// </summary>
        private void HandleOnInputColumnNamesChanged(string[] args)
        {
            try
            {
                Calculator.InputColumnNames = args;
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Stored as a plain multiplier with no percent conversion, such as the Add default 1.1.
        /// </summary>
        private void HandleOnLikelihoodIncreaseThresholdChanged(double args)
        {
            try
            {
                Calculator.LikelihoodIncreaseThreshold = args;
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// A case count, stored as given; the Add default is 2.
        /// </summary>
        private void HandleOnMinCaseCountChanged(double args)
        {
            try
            {
                Calculator.MinCaseCount = args;
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
        private void HandleOnMaximumRootCausesChanged(int args)
        {
            try
            {
                Calculator.MaximumRootCauses = args;
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }


        private void HandleCausalityClicked()
        {
            Console.WriteLine("Causality button clicked.");
        }
        /// <summary>
        /// Turns Auto off and replaces the input columns with those returned by
        /// GetCausalColumnNames for the current case view, then rebuilds the dropdown through the
        /// two-render RefreshInputColumn cycle.
        /// </summary>
        private async Task HandleOnCausalityChanged()
        {
            try
            {
                if (Calculator != null && EditorWrapper != null)
                {
                    Calculator.AutoInput = false;
                    InputColumnNames = Calculator.GetCausalColumnNames(EditorWrapper.CaseView);
                    Calculator.InputColumnNames = InputColumnNames;
                    RefreshInputColumn = true;
                    await Task.Delay(1);
                    await this.InvokeAsync(StateHasChanged);
                    RefreshInputColumn = false;
                    await Task.Delay(1);
                    await this.InvokeAsync(StateHasChanged);
                }

            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }



        #endregion

    }
}
