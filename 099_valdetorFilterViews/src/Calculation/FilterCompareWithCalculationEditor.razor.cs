/*
 * Builds an editor form for a FilterCompareWithCalculation. The form collects a first operator
 * column, a second operator column, a result column, an operation and a keep-records mode.
 * OnInitialized creates an empty filter and a validator. After the first render, SetDefaultValues
 * fills the first-column and operation choices from the case view and, when editing, copies the
 * saved filter's settings. Choosing a first column limits the second-column and result-column
 * choices to columns from the same source, case or event, and hides those selects while the lists
 * are rebuilt. ValidateInputSettings reports to the parent whether the settings pass, and
 * GetParameters lists a saved filter's settings as label and value pairs.
 */
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Calculation;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Super.Components.Select;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.FilterViews.Calculation
{
    /// <summary>
    /// Works on its own Filter instance and never edits the saved block's filter directly. In Edit
    /// mode the saved values are copied into that instance.
    /// </summary>
    public class FilterCompareWithCalculationEditor : ValdetorFilterEditorBase
    {
        #region Private Properties
        /// <summary>
        /// GetFilter returns this same instance, so the values set by the change handlers are what
        /// the caller receives.
        /// </summary>
        private FilterCompareWithCalculation Filter { get; set; }
        private IEnumerable<string> ValidFirstOperatorColumns { get; set; }
        private IEnumerable<string> ValidSecondOperatorColumns { get; set; }
        private IEnumerable<string> ValidResultColumns { get; set; }
        private IEnumerable<OperatorationTypeEnum> ValidOperations { get; set; }
        /// <summary>
        /// Kept after SetValidFirstOperatorColumns so the first-column handler can look up which
        /// source a chosen column name belongs to.
        /// </summary>
        private SuperColumn[] AvailableCaseColumns { get; set; }
        private SuperColumn[] AvailableEventColumns { get; set; }
        /// <summary>
        /// Remembers the previous first column so the handler can tell whether the source changed.
        /// It is null until the first successful pick, and while null nothing is cleared.
        /// </summary>
        private SuperColumn CurrentSelectedFirstOperatorColumn { get; set; }
        /// <summary>
        /// While true, BuildRenderTree leaves out the second-column and result-column selects, so
        /// they are dropped and then built again with new lists and values.
        /// </summary>
        private bool ResetDependentColumns { get; set; } = false;
        private FilterCompareWithCalculationValidator Validator { get; set; }
        #endregion

        #region Service Overrides
        /// <summary>
        /// Only Filter and Validator are created here. The option lists stay null, so the first
        /// render shows just the Keep Records select.
        /// </summary>
        protected override void OnInitialized()
        {
            Filter = new FilterCompareWithCalculation();
            Validator = new FilterCompareWithCalculationValidator();
        }

        /// <summary>
        /// Defaults are loaded only after the first render. The re-render afterwards then shows the
        /// selects whose lists were still null during that render.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    SetDefaultValues(EditorWrapper.CaseView);
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
                catch (Exception ex)
                {
                    RaiseException(ex);
                }
            }
        }

        #endregion Service Overrides

        #region Private Methods

        /// <summary>
        /// The first-column and operation lists are filled before the switch, because the Edit
        /// branch needs AvailableCaseColumns and AvailableEventColumns to already be set.
        /// </summary>
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            try
            {
                SetValidFirstOperatorColumns(caseView);
                SetValidOperations();

                switch (EditorWrapper.SettingsViewState)
                {
                    case BlockViews.ESettingsViewState.Add:
                        // A new filter starts with Different as its keep mode. The columns and
                        // operation stay unset until the user picks them.
                        Filter.KeepRecords = KeepRecordsEnum.Different;
                        break;

                    case BlockViews.ESettingsViewState.Edit:
                        // When the saved block's filter is a different filter type, the as-cast
                        // yields null and nothing is copied.
                        FilterCompareWithCalculation filter = (EditorWrapper.ExistingBlock as Engine.Blocks.FilterBlock).Filter as FilterCompareWithCalculation;
                        if (filter != null)
                        {
                            // The first column goes through the change handler so the
                            // second-column and result-column lists are built from its source. The
                            // handler is not awaited: it returns at its first Task.Delay, the
                            // following lines copy the remaining values, and when it resumes
                            // CurrentSelectedFirstOperatorColumn is still null, so the copied
                            // values are not cleared.
                            HandleOnFirstOperatorColumnChanged(filter.Operator1ColumnName);
                            Filter.Operator2ColumnName = filter.Operator2ColumnName;
                            Filter.ResultColumnName = filter.ResultColumnName;
                            Filter.OperatorationType = filter.OperatorationType;
                            Filter.KeepRecords = filter.KeepRecords;
                        }
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// No title is generated; the task completes at once.
        /// </summary>
        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        protected override IFilter GetFilter()
        {
            return Filter;
        }

        /// <summary>
        /// Old messages are cleared first so errors from an earlier run do not linger. NotifyParent
        /// receives true only when the validator produced no messages.
        /// </summary>
        public override void ValidateInputSettings()
        {
            ValidationErrorMessages.Clear();
            ValidationResult validationResult = Validator.Validate(Filter);

            if (!validationResult.IsValid)
            {
                ValidationErrorMessages.AddRange(validationResult.Errors.Select(e => e.ErrorMessage));
            }

            NotifyParent(!ValidationErrorMessages.Any());
        }

        /// <summary>
        /// Reads the block passed in, not this editor's Filter. Returns null when the block is not
        /// a FilterBlock holding this filter type, or when an exception is raised. Enum values
        /// appear as their names through string interpolation.
        /// </summary>
        public override Dictionary<string, object> GetParameters(Engine.Blocks.BaseBlock block)
        {
            try
            {
                FilterCompareWithCalculation filter = (block as Engine.Blocks.FilterBlock)?.Filter as FilterCompareWithCalculation;
                if (filter != null)
                {
                    return new Dictionary<string, object>()
                    {
                        {"First Operation Column", filter.Operator1ColumnName },
                        {"Second Operation Column", filter.Operator2ColumnName },
                        {"Result Column", filter.ResultColumnName },
                        {"Operation", $"{filter.OperatorationType}" },
                        {"Keep Records", $"{filter.KeepRecords}" }
                    };
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
            return null;
        }

        /// <summary>
        /// Set First Valid columns i.e. Case and Event columns.
        /// </summary>
        /// <param name="caseView"></param>
        private void SetValidFirstOperatorColumns(SuperCaseView caseView)
        {
            // Either helper result may be null or empty; both cases are handled below.
            AvailableCaseColumns = FilterCompareWithCalculation.GetValidCaseColumns(caseView);
            AvailableEventColumns = FilterCompareWithCalculation.GetValidEventColumns(caseView);

            // Case column names come first, then event names. For example, case columns A and B
            // with event column C give A, B, C. A name present in both sets appears twice.
            List<string> columns = new List<string>();

            if (AvailableCaseColumns != null && AvailableCaseColumns.Length > 0)
            {
                columns.AddRange(AvailableCaseColumns.Select(s => s.ColumnName));
            }

            if (AvailableEventColumns != null && AvailableEventColumns.Length > 0)
            {
                columns.AddRange(AvailableEventColumns.Select(s => s.ColumnName));
            }

            ValidFirstOperatorColumns = columns;
        }

        /// <summary>
        /// Valid Second operator columns is the column name without the first operator column.
        /// </summary>
        /// <param name="columns"></param>
        private void SetValidSecondOperatorColumns(SuperColumn[] columns)
        {
            // With a null or empty array, the previous list is left as it was.
            if(columns != null && columns.Length > 0)
            {
                // Drops the current first column by exact string match. For example, case columns
                // Amount, Cost and Tax with Amount chosen first give Cost and Tax.
                ValidSecondOperatorColumns = columns.Where(c => !c.ColumnName.Equals(Filter.Operator1ColumnName))
                    .Select(c => c.ColumnName).ToList();
            }
        }

        /// <summary>
        /// Valid Result columns is the column name without the first operator column.
        /// </summary>
        /// <param name="columns"></param>
        private void SetValidResultColumns(SuperColumn[] columns)
        {
            if (columns != null && columns.Length > 0)
            {
                // Uses the same rule as the second-column list, so both lists hold the same names.
                ValidResultColumns = columns.Where(c => !c.ColumnName.Equals(Filter.Operator1ColumnName))
                    .Select(c => c.ColumnName).ToList();
            }
        }

        /// <summary>
        /// Sets valid operations is all the possile operator enumerator.
        /// </summary>
        private void SetValidOperations()
        {
            // Only these four values are offered. If the filter's type is any other value, the
            // Operation select shows no selection.
            ValidOperations = new List<OperatorationTypeEnum>() { OperatorationTypeEnum.Add, OperatorationTypeEnum.Subtract, OperatorationTypeEnum.Multiply, OperatorationTypeEnum.Divide };
        }

        /// <summary>
        /// Event Handler for first operator column changes.
        /// In this event column name is set to Filter test and also valid second operator and Result columns are updated based on selected column. 
        /// </summary>
        /// <param name="args"></param>
        private async Task HandleOnFirstOperatorColumnChanged(string args)
        {
            try
            {
                // A null or empty pick is ignored, and the previous first column and lists stay in
                // place.
                if (!string.IsNullOrEmpty(args))
                {
                    Filter.Operator1ColumnName = args;
                    // The dependent selects are hidden and re-rendered before their lists change.
                    ResetDependentColumns = true;

                    // Give time to UI to understand that the second operator column nad result column is being changed.
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);

                    SuperColumn column = null;
                    // Case columns are searched first, so a name that exists in both sets resolves
                    // to the case column.
                    if (AvailableCaseColumns != null && AvailableCaseColumns.Length > 0)
                    {
                        column = AvailableCaseColumns.FirstOrDefault(a => a.ColumnName.Equals(args));
                    }

                    if (column == null && AvailableEventColumns != null && AvailableEventColumns.Length > 0)
                    {
                        column = AvailableEventColumns.FirstOrDefault(a => a.ColumnName.Equals(args));
                    }

                    // A name found in neither set leaves the second-column and result-column lists
                    // unchanged.
                    if (column != null)
                    {
                        if (column.Source == SourceEnum.Case)
                        {
                            SetValidSecondOperatorColumns(AvailableCaseColumns);
                            SetValidResultColumns(AvailableCaseColumns);
                        }
                        else
                        {
                            SetValidSecondOperatorColumns(AvailableEventColumns);
                            SetValidResultColumns(AvailableEventColumns);
                        }
                    }
                
                    // Reset second  nad result column if the source of newly selected column is different from the previous one. 
                    if (CurrentSelectedFirstOperatorColumn != null && column != null && CurrentSelectedFirstOperatorColumn.Source != column.Source)
                    {
                        // Clearing happens only on a source change. For example, moving from a
                        // case column to an event column empties both values. Moving between two
                        // case columns keeps them.
                        Filter.Operator2ColumnName = string.Empty;
                        Filter.ResultColumnName = string.Empty;
                    }

                    // Set even when column is null, so the next pick is compared against no
                    // previous column and nothing is cleared.
                    CurrentSelectedFirstOperatorColumn = column;

                    // The dependent selects reappear with the rebuilt lists and current values.
                    ResetDependentColumns = false;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void HandleOnOperationTypeChanged(string args)
        {
            try
            {
                // Text that does not parse as an OperatorationTypeEnum leaves the current
                // operation unchanged.
                if (Enum.TryParse(args, out OperatorationTypeEnum operatoration))
                {
                    Filter.OperatorationType = operatoration;
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void HandleOnKeepRecordsChanged(string args)
        {
            try
            {
                // Text that does not parse leaves the keep mode unchanged.
                if (Enum.TryParse(args, out KeepRecordsEnum keepRecords))
                {
                    Filter.KeepRecords = keepRecords;
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void HandleOnOperator2ColumnNameChanged(string args)
        {
            try
            {
                // Stored as given; no check against ValidSecondOperatorColumns happens here.
                Filter.Operator2ColumnName = args;
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void HandleOnResultColumnNameChanged(string args)
        {
            try
            {
                // Stored as given; the validator checks the values later.
                Filter.ResultColumnName = args;
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
    #endregion

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Each select is rendered only once its option list exists. The fixed sequence numbers
            // let Blazor match frames between renders, and options built in loops reuse the same
            // numbers.
            if (ValidFirstOperatorColumns != null)
            {
                builder.OpenElement(0, "div");
                builder.AddMarkupContent(1, "<label for=\"firstOperator\">First Operator Column</label>\r\n        ");
                builder.OpenComponent<SuperSelect<string>>(2);
                builder.AddComponentParameter(3, "Id", "firstOperator");
                builder.AddComponentParameter(4, "Value", Filter.Operator1ColumnName);
                // Bound to the async handler, which can re-render the component twice during one
                // change.
                builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnFirstOperatorColumnChanged));
                builder.AddAttribute(6, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    foreach (string column in ValidFirstOperatorColumns)
                    {
                        childBuilder.OpenElement(7, "option");
                        childBuilder.AddContent(8, column);
                        childBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // Skipped while the first-column handler is rebuilding the dependent lists.
            if (!ResetDependentColumns)
            {
                if (ValidSecondOperatorColumns != null)
                {
                    builder.OpenElement(9, "div");
                    builder.AddMarkupContent(10, "<label for=\"secondOperator\">Second Operator Column</label>\r\n            ");
                    builder.OpenComponent<SuperSelect<string>>(11);
                    builder.AddComponentParameter(12, "Id", "secondOperator");
                    builder.AddComponentParameter(13, "Value", Filter.Operator2ColumnName);
                    builder.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnOperator2ColumnNameChanged));
                    builder.AddAttribute(15, "ChildContent", (RenderFragment)(childBuilder =>
                    {
                        foreach (string column in ValidSecondOperatorColumns)
                        {
                            childBuilder.OpenElement(16, "option");
                            childBuilder.AddContent(17, column);
                            childBuilder.CloseElement();
                        }
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                if (ValidResultColumns != null)
                {
                    builder.OpenElement(18, "div");
                    builder.AddMarkupContent(19, "<label for=\"resultColumn\">Result Column</label>\r\n            ");
                    builder.OpenComponent<SuperSelect<string>>(20);
                    builder.AddComponentParameter(21, "Id", "resultColumn");
                    builder.AddComponentParameter(22, "Value", Filter.ResultColumnName);
                    builder.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnResultColumnNameChanged));
                    builder.AddAttribute(24, "ChildContent", (RenderFragment)(childBuilder =>
                    {
                        foreach (string column in ValidResultColumns)
                        {
                            childBuilder.OpenElement(25, "option");
                            childBuilder.AddContent(26, column);
                            childBuilder.CloseElement();
                        }
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
            }

            if (ValidOperations != null)
            {
                builder.OpenElement(27, "div");
                builder.AddMarkupContent(28, "<label for=\"operation\">Operation</label>\r\n        ");
                builder.OpenComponent<SuperSelect<string>>(29);
                builder.AddComponentParameter(30, "Id", "operation");
                // An empty string is passed when the filter's type is not one of the four offered
                // operations, so no option is marked as chosen.
                builder.AddComponentParameter(31, "Value", ValidOperations.Contains(Filter.OperatorationType) ? Filter.OperatorationType.ToString() : "");
                builder.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnOperationTypeChanged));
                builder.AddAttribute(33, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    foreach (OperatorationTypeEnum operation in ValidOperations)
                    {
                        childBuilder.OpenElement(34, "option");
                        // The option content is the enum value, which renders as its name and
                        // matches the string HandleOnOperationTypeChanged parses.
                        childBuilder.AddContent(35, operation);
                        childBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // Always rendered, with one option for every name in KeepRecordsEnum. Its value comes
            // from Filter.KeepRecords, which the Add branch sets to Different.
            builder.OpenElement(36, "div");
            builder.AddMarkupContent(37, "<label for=\"keepRecord\">Keep Records</label>\r\n    ");
            builder.OpenComponent<SuperSelect<string>>(38);
            builder.AddComponentParameter(39, "Id", "keepRecord");
            builder.AddComponentParameter(40, "Value", Filter.KeepRecords.ToString());
            builder.AddComponentParameter(41, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnKeepRecordsChanged));
            builder.AddAttribute(42, "ChildContent", (RenderFragment)(childBuilder =>
            {
                foreach (string keepRecords in Enum.GetNames<KeepRecordsEnum>())
                {
                    childBuilder.OpenElement(43, "option");
                    childBuilder.AddContent(44, keepRecords);
                    childBuilder.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
