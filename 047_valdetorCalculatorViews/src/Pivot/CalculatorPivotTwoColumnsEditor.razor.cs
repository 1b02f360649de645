/*
 * Drives the settings editor for a two-column pivot calculator. SetDefaultValues builds a fresh
 * calculator and fills the category and value column lists from the case view. It then applies
 * add-mode defaults or copies the settings of an existing block. The view handlers reset dependent
 * choices when a category, function or value column changes, recompute the allowed functions and
 * regenerate the title. ValidateInputSettings runs FluentValidation on the calculator and hands
 * EditorWrapper either a new CalculatorBlock or the error messages. GetParameters turns a saved
 * block into a label-to-value summary for the edit page.
 */
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;
using valdetor.Engine.FilterAndCalculator.Calculator.Advanced;
using valdetor.Engine.FilterAndCalculator.Calculators.Pivot;
using valdetor.Engine.Model;
using valdetor.Engine.SuperMath;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;

namespace valdetor.CalculatorViews.Pivot
{
    public partial class CalculatorPivotTwoColumnsEditor : ValdetorCalculatorEditorBase
    {
        #region Properties

        /// <summary>
        /// The object the editor changes. SetDefaultValues replaces it on every initialization, and
        /// NotifyParent wraps this same instance in the block it passes to EditorWrapper.
        /// </summary>
        public CalculatorPivotTwoColumns Calculator { get; set; }

        /// <summary>
        /// Holds only category-eligible columns that have at least one non-null value, sorted by
        /// ColumnName. The dropdown helpers re-sort them by DisplayName.
        /// </summary>
        public SuperColumn[] CategoryColumns { get; private set; }

        public List<SuperColumn> ValueColumns { get; private set; }

        public CalculatorPivotTwoColumnsValidator CalculatorValidator { get; private set; }

        /// <summary>
        /// Recomputed from both category names whenever either category changes, because the
        /// allowed functions depend on that pair.
        /// </summary>
        private List<EnumAggregateFunction> ValidSummaryFunctions { get; set; }

        public bool RefreshAggregateFunctionDropdown { get; private set; }

        /// <summary>
        /// Set from the chosen value column's data type, so time-span-specific choices can depend
        /// on it.
        /// </summary>
        private bool SelectedValueColumnIsTimeSpan { get; set; }
        /// <summary>
        /// A fixed list from Seconds up to Years, built once per initialization.
        /// </summary>
        private List<TimeSpanDurationTypeEnum> ValidTimeDuration { get; set; }

        /// <summary>
        /// Refreshed after the first category changes, so its options, which exclude the first
        /// category, are rebuilt.
        /// </summary>
        public ValdetorDropdownAttributesSingle SecondCategoryAttributeDropdownRef { get; set; }
        public ValdetorDropdownAttributesSingle ValueAttributeDropdownRef { get; set; }
        public ValdetorDropdownEnumSingle<EnumAggregateFunction> AggregateFunctionDropdownRef { get; set; }

        public bool RefreshingValueDropDown { get; private set; }

        #endregion

        #region Initialize Methods

        /// <summary>
        /// Errors during setup are passed to RaiseException instead of escaping the component
        /// lifecycle.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                SetDefaultValues(EditorWrapper.CaseView);
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        /// <summary>
        /// Does nothing unless EditorWrapper.AutoTitle is set. Otherwise the title is built from
        /// the calculator's current settings.
        /// </summary>
        public override async Task AutoGenerateTitle()
        {
            if (EditorWrapper.AutoTitle)
            {
                var titleGenerator = new CalculatorPivotTwoColumnsTitleGenerator(Calculator);
                await EditorWrapper.UpdateTitle(titleGenerator.GenerateTitle());
            }
        }

        /// <summary>
        /// The column lists and validator are prepared before the switch. ValidSummaryFunctions
        /// comes last, so in Edit mode it uses the copied category names. In Add mode both names
        /// are still null at that point.
        /// </summary>
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            Calculator = new CalculatorPivotTwoColumns();
            // Drops columns with no data. For example, a valid category column whose value is null
            // on every row or event never appears in either category dropdown.
            CategoryColumns = CalculatorPivotTwoColumns
                .GetValidCategoryColums(caseView)
                .Where(p => HasData(p.ColumnName, caseView))
                .OrderBy(c => c.ColumnName)
                .ToArray();

            CalculatorValidator = new CalculatorPivotTwoColumnsValidator();
            SetValidTimeDuration();
            SetValueColumns(caseView);

            switch (EditorWrapper.SettingsViewState)
            {
                case ESettingsViewState.Add:
                    {
                        // Add mode starts with up to 20 categories, the Count function and
                        // day-based time-span aggregation.
                        Calculator.MaxCategories = 20;
                        Calculator.Function = EnumAggregateFunction.Count;
                        Calculator.TimespanAggregateDurationType = TimeSpanDurationTypeEnum.Days;
                    }

                    break;

                case ESettingsViewState.Edit:
                    {
                        // Settings are copied field by field onto the new Calculator rather than
                        // reusing the saved instance. Edits therefore happen on a separate object
                        // from the block's calculator.
                        var calc = ((CalculatorBlock)EditorWrapper.ExistingBlock).Calculator as CalculatorPivotTwoColumns;
                        Calculator.ColumnName1 = calc.ColumnName1;
                        Calculator.ColumnName2 = calc.ColumnName2;
                        Calculator.ValueColumnName = calc.ValueColumnName;
                        Calculator.MaxCategories = calc.MaxCategories;
                        Calculator.MinNodeSizeThreshold = calc.MinNodeSizeThreshold;
                        Calculator.Function = calc.Function;
                        Calculator.CategoryOrdering = calc.CategoryOrdering;
                        Calculator.AllowNull = calc.AllowNull;
                        Calculator.TimespanAggregateDurationType = calc.TimespanAggregateDurationType;
                        // Brings the time-span flag in line with the value column that was just
                        // loaded.
                        VerifySelectedValueColumnIsTimeSpan();
                    }
                    break;
            }
            ValidSummaryFunctions = SetValidSummaryFunctions(Calculator.ColumnName1, Calculator.ColumnName2).ToList();
        }

        private void SetValueColumns(valdetor.Engine.Model.Super.SuperCaseView caseView)
        {
            ValueColumns = CalculatorPivotTwoColumns.GetValidValueColums(caseView).ToList();
        }
        /// <summary>
        /// Despite its name, this only returns the functions the calculator allows for the pair.
        /// Callers store the result themselves.
        /// </summary>
        private EnumAggregateFunction[] SetValidSummaryFunctions(string columnName1, string columnName2)
        {
            return CalculatorPivotTwoColumns.GetValidFunctions(EditorWrapper.CaseView, columnName1, columnName2);
        }

        private void SetValidTimeDuration()
        {

            ValidTimeDuration = new List<TimeSpanDurationTypeEnum>()
                {
                    TimeSpanDurationTypeEnum.Seconds,
                    TimeSpanDurationTypeEnum.Minutes,
                    TimeSpanDurationTypeEnum.Hours,
                    TimeSpanDurationTypeEnum.Days,
                    TimeSpanDurationTypeEnum.Weeks,
                    TimeSpanDurationTypeEnum.Months,
                    TimeSpanDurationTypeEnum.Years,
                };
        }

        #endregion

        #region Input Validation

        public override void ValidateInputSettings()
        {
            try
            {
                // Any single validator error makes the whole input count as invalid.
                ValidationResult results = CalculatorValidator.Validate(Calculator);
                ValidationErrorMessages = results.Errors.Select(failure => failure.ErrorMessage).ToList();
                if (ValidationErrorMessages.Any())
                {
                    NotifyParent(false);
                }
                else
                {
                    NotifyParent(true);
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        #endregion

        #region Parent Component Communication

        protected override void NotifyParent(bool success)
        {
            try
            {
                // On success a new block wraps the edited calculator. Saved settings text, if any,
                // is applied to it through a dynamic call that resolves LoadSettingsFromText at
                // runtime.
                if (success)
                {
                    var calculatorBlock = new CalculatorBlock()
                    {
                        Calculator = Calculator
                    };

                    if (!string.IsNullOrEmpty(EditorWrapper.Settings))
                    {
                        ((dynamic)calculatorBlock.Calculator).LoadSettingsFromText(EditorWrapper.Settings);
                    }

                    EditorWrapper.SetValidBlock(calculatorBlock);
                }
                else
                {
                    // On failure, the messages gathered in ValidateInputSettings are passed up
                    // instead of a block.
                    EditorWrapper.AggregateValidationErrors(ValidationErrorMessages);
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        #endregion

        #region Edit Page Summary Methods

        /// <summary>
        /// Returns an empty dictionary when the block is not a CalculatorBlock holding this
        /// calculator type. For example, a Count pivot with no second category yields only First
        /// Category Attribute, Aggregate Function "Count" and Max Category.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            var calculator = (block as CalculatorBlock)?.Calculator as CalculatorPivotTwoColumns;

            if (calculator != null)
            {
                var parameters = new Dictionary<string, object>
                {
                    { "First Category Attribute", GetAttributeDisplayName(calculator.ColumnName1, block) }
                };

                if (!string.IsNullOrEmpty(calculator.ColumnName2))
                {
                    parameters.Add("Second Category Attribute", GetAttributeDisplayName(calculator.ColumnName2, block));
                }

                // Enum.GetName returns null for a value outside the enum, which is replaced with
                // an empty string.
                parameters.Add("Aggregate Function", Enum.GetName(typeof(EnumAggregateFunction), calculator.Function) ?? "");

                // A value attribute is listed only for functions other than Count, because Count
                // needs no value column.
                if (calculator.Function != EnumAggregateFunction.Count)
                {
                    parameters.Add("Value Attribute", GetAttributeDisplayName(calculator.ValueColumnName, block));
                }

                parameters.Add("Max Category", calculator.MaxCategories);
                return parameters;
            }
            else
            {
                return new Dictionary<string, object>();
            }
        }

        protected override object GetCalculator()
        {
            return Calculator;
        }

        #endregion

        #region Auto Selection Management

        /// <summary>
        /// Case-level columns are checked against the case rows, and other columns against all
        /// events. An exception is reported and treated as no data, so that column is left out of
        /// CategoryColumns.
        /// </summary>
        private bool HasData(string columnName, SuperCaseView caseView)
        {
            try
            {
                if (caseView.Log.GetColumn(columnName).Source == SourceEnum.Case)
                {
                    return caseView.Rows.Where(c => c.GetValue(columnName) != null).Any();
                }
                return caseView.GetAllEvents().Where(e => e.GetValue(columnName) != null).Any();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
                return false;
            }
        }

        /// <summary>
        /// This function is executed when the first category attribute value was changed from the views
        /// Resets the other attributes
        /// </summary>
        private async Task HandleOnFirstCategoryChanged(string args)
        {
            // The new first category makes the second category and value column invalid, so both
            // are cleared. The allowed functions are then recomputed from the new name alone, with
            // no second category.
            try
            {
                Calculator.ColumnName2 = null;
                Calculator.ValueColumnName = null;
                ValidSummaryFunctions = SetValidSummaryFunctions(args, null).ToList();

                SetFunctionSelection(args);

                await AutoGenerateTitle();
                if (SecondCategoryAttributeDropdownRef != null)
                {
                    await SecondCategoryAttributeDropdownRef.Refresh();
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        /// <summary>
        /// For example, choosing a case column defaults the function to Count. Choosing any other
        /// column, including an empty name, defaults it to CountDistinct.
        /// </summary>
        private void SetFunctionSelection(string columnName)
        {
            if (IsCaseColumn(columnName))
            {
                Calculator.Function = EnumAggregateFunction.Count;
            }
            else
            {
                Calculator.Function = EnumAggregateFunction.CountDistinct;
            }
        }

        private async Task HandleOnSecondCategoryChanged(string args)
        {
            try
            {
                // Reads both names from Calculator, so ColumnName2 must already hold the new
                // selection when this runs.
                ValidSummaryFunctions = SetValidSummaryFunctions(Calculator.ColumnName1, Calculator.ColumnName2).ToList();
                SetFunctionSelection(Calculator.ColumnName1, Calculator.ColumnName2);
                await AutoGenerateTitle();
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        /// <summary>
        /// The function is CountDistinct only when neither category is a case column. If either one
        /// is a case column, it is Count.
        /// </summary>
        private void SetFunctionSelection(string columnName1, string columnName2)
        {
            if (!IsCaseColumn(columnName1) && !IsCaseColumn(columnName2))
            {
                Calculator.Function = EnumAggregateFunction.CountDistinct;
            }
            else
            {
                Calculator.Function = EnumAggregateFunction.Count;
            }
        }

        /// <summary>
        /// Returns true only when a first category is chosen and the function is neither Count nor
        /// CountDistinct. Every false result also sets ValueColumnName to an empty string, so
        /// evaluating this while rendering clears the value for count functions.
        /// </summary>
        private bool ShowValueAttributeSelector()
        {
            if (!string.IsNullOrEmpty(Calculator.ColumnName1) && Calculator.Function != EnumAggregateFunction.CountDistinct && Calculator.Function != EnumAggregateFunction.Count)
            {
                return true;
            }

            Calculator.ValueColumnName = string.Empty;
            return false;
        }

        #endregion

        #region View Selector Management

        private List<SuperColumn> GetFirstCategoryAttributes()
            => CategoryColumns?.OrderBy(x => x.DisplayName).ToList();

        /// <summary>
        /// Starts from a copy of the first-category list and removes the column chosen as first
        /// category. For example, with columns A, B and C and A chosen first, it returns B and C.
        /// </summary>
        private List<SuperColumn> GetSecondCategoryAttributes()
        {
            var secondCategoryColumns = GetFirstCategoryAttributes()?.ToList();
            // An empty string stands in when no first category is set, so normally nothing is
            // removed.
            var toRemove = CategoryColumns?.FirstOrDefault(x => x.ColumnName == (Calculator?.ColumnName1 ?? ""));
            if (toRemove != null)
            {
                secondCategoryColumns?.Remove(toRemove);
            }

            return secondCategoryColumns?.OrderBy(x => x.DisplayName).ToList();
        }

        #endregion

        #region Updates called from views

        private async Task HandleOnFunctionChange(EnumAggregateFunction value)
        {
            try
            {
                Calculator.Function = value;
                if (Calculator.Function == EnumAggregateFunction.Count || Calculator.Function == EnumAggregateFunction.CountDistinct)
                {
                    // The value column is cleared for every new function, since the valid value
                    // columns may differ.
                    Calculator.ValueColumnName = null;
                }

                Calculator.ValueColumnName = null;
                // The flag is raised and a render requested, then lowered and a render requested
                // again, so markup bound to it goes through both states. Each one-millisecond
                // delay yields before the render.
                RefreshingValueDropDown = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                RefreshingValueDropDown = false;

                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                await AutoGenerateTitle();
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        private async Task HandleOnValueColumnNameChanged(string args)
        {
            try
            {
                Calculator.ValueColumnName = args;
                VerifySelectedValueColumnIsTimeSpan();
                await AutoGenerateTitle();
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        private void VerifySelectedValueColumnIsTimeSpan()
        {
            // The flag is updated only when a value column is named and exists in the log.
            if (!string.IsNullOrEmpty(Calculator.ValueColumnName))
            {
                if (EditorWrapper.CaseView.Log.HasColumn(Calculator.ValueColumnName))
                {
                    SelectedValueColumnIsTimeSpan = EditorWrapper.CaseView.Log.GetColumn(Calculator.ValueColumnName).DataType == TypeEnum.TimeSpan;
                }
            }
        }

        private bool IsCaseColumn(string columnName)
            => !string.IsNullOrEmpty(columnName) && EditorWrapper.CaseView.Log.HasColumn(columnName) && EditorWrapper.CaseView.Log.IsCaseColumn(columnName);
        #endregion
    }
}
