/*
 * Code-behind for the editor of a case stage calculator, which collects medium and high time
 * thresholds, the time unit, the time column, a filter list, list and detail attributes and a
 * message template into a CalculatorCaseStage. On initialization, SetDefaultValues builds fresh
 * editor state from the case view. In edit mode it also copies the settings of the existing
 * block's calculator and turns its stored TimeSpan thresholds into plain numbers in the chosen
 * unit. ValidateInputSettings turns those numbers back into TimeSpans, runs the validator plus a
 * four-column check, and tells the parent whether the settings are valid. Change handlers keep the
 * calculator in step with the filter and column selections, and exceptions are passed to
 * RaiseException instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.Performance;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;
using valdetor.Super.Components.Button;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.CalculatorViews.Performance.CaseStage;

namespace valdetor.CalculatorViews.Performance.CaseStage
{
    public partial class CalculatorCaseStageEditor
    {


        /// <summary>
        /// Case view columns accepted as list or detail attributes; in edit mode the saved
        /// attribute names are matched against this list to rebuild the selected column objects.
        /// </summary>
        private List<SuperColumn> ValidCaseColumns { get; set; }
        private CalculatorCaseStage Calculator { get; set; }
        private CalculatorCaseStageValidator Validator { get; set; }
        public List<EnumAggregateFunction> ValidAggregateFunctions { get; private set; }
        public List<TimeSpanDurationTypeEnum> AllDurationTypes { get; private set; } = new List<TimeSpanDurationTypeEnum>();
        public List<SuperColumn> ValidTimeColumns { get; private set; }

        private bool ShowValueColumns { get; set; }
        public SuperCaseView CaseView { get; private set; }
        public SuperFilterList FilterList { get; private set; }
        public List<SuperColumn> ListCaseColumns { get; private set; } = new List<SuperColumn>();
        public List<SuperColumn> DetailsCaseColumns { get; private set; } = new List<SuperColumn>();
        /// <summary>
        /// Threshold values shown in the editor, expressed in Calculator.TimeSpanUnits; for example
        /// MediumTime 2 with Hours becomes a two-hour TimeSpan when settings are validated.
        /// </summary>
        public double MediumTime { get; set; }
        public double HighTime { get; set; }

        public bool MessageTemplateDialogVisible { get; private set; }
        protected override void OnInitialized()
        {
            /// Now initialize our inputs
            try
            {
                // EditorWrapper.CaseView supplies the columns that the dropdown lists are built
                // from.
                SetDefaultValues(EditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Returns a completed task, so the await in HandleOnFilterListChanged does nothing here;
        /// the stage name is taken from the wrapper title during validation instead.
        /// </summary>
        public override Task AutoGenerateTitle()
        {
            //No auto title generation for case stage
            return Task.CompletedTask;
        }

        /// <summary>
        /// Set default editor values
        /// </summary>
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            try
            {
                // Each call replaces the calculator, filter list and validator with new instances,
                // so any values set on the previous ones are dropped.
                CaseView = caseView;
                FilterList = new SuperFilterList();
                Calculator = new CalculatorCaseStage();

                // Initialize validator
                Validator = new CalculatorCaseStageValidator();

                ValidCaseColumns = CalculatorCaseStage.GetValidListColumns(caseView).ToList();

                // Units offered in the editor; GetTimespanValue and GetTimespanAsDouble each have
                // a case for every one of them.
                AllDurationTypes = new List<TimeSpanDurationTypeEnum>
                {
                    TimeSpanDurationTypeEnum.Days,
                    TimeSpanDurationTypeEnum.Hours,
                    TimeSpanDurationTypeEnum.Minutes,
                    TimeSpanDurationTypeEnum.Seconds,
                    TimeSpanDurationTypeEnum.Weeks,
                    TimeSpanDurationTypeEnum.Months,
                    TimeSpanDurationTypeEnum.Years // no milliseconds
                };

                ValidTimeColumns = CalculatorCaseStage.GetValidTimeColumns(caseView).ToList();

                /// Init parameters for edit dialog
                if (EditorWrapper.SettingsViewState == valdetor.BlockViews.ESettingsViewState.Edit)
                {
                    /// Open edit dialog
                    var block = EditorWrapper.ExistingBlock as CalculatorBlock;
                    // Both casts use "as", so a block of another type gives null here and the next
                    // member access throws, which is caught below and passed to RaiseException.
                    var calculator = block.Calculator as CalculatorCaseStage;

                    /// Sets up new calculator
                    Calculator.StageName = calculator.StageName;
                    Calculator.MediumThreshold = calculator.MediumThreshold;
                    Calculator.HighThreshold = calculator.HighThreshold;
                    Calculator.TimeColumnName = calculator.TimeColumnName;
                    // The unit must be copied before the thresholds are converted, because
                    // GetTimespanAsDouble reads Calculator.TimeSpanUnits; for example a 90-minute
                    // threshold with Hours becomes 1.5.
                    Calculator.TimeSpanUnits = calculator.TimeSpanUnits;
                    Calculator.StageName = calculator.StageName;
                    Calculator.MessageTemplate = calculator.MessageTemplate;

                    MediumTime = GetTimespanAsDouble(Calculator.MediumThreshold);
                    HighTime = GetTimespanAsDouble(Calculator.HighThreshold);

                    // The editor's own FilterList is a separate instance filled from the saved
                    // calculator's serialized settings, so edits in the filter UI go into that
                    // instance until SaveCalculator copies them.
                    if (calculator.FilterList is not null)
                    {
                        Calculator.FilterList = calculator.FilterList;
                        var listSettings = calculator.FilterList.SaveSettingsToString();

                        if (!string.IsNullOrWhiteSpace(listSettings))
                        {
                            Calculator.FilterListSettings = listSettings;
                            FilterList.LoadSettingsFromText(listSettings);
                        }
                    }

                    ValidTimeColumns = CalculatorCaseStage.GetValidTimeColumns(caseView).ToList();

                    /// Init Existing Case Columns Attributes
                    Calculator.ListAttributes = SetInitListCaseColumnNames(calculator.ListAttributes, ValidCaseColumns);
                    Calculator.DetailAttributes = SetInitDetailsCaseColumnNames(calculator.DetailAttributes, ValidCaseColumns);
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                this.ValidationErrorMessages = new List<String>();
                ValidationResult results;

                if (Validator is null)
                {
                    Validator = new CalculatorCaseStageValidator();
                }

                if (Calculator is null)
                {
                    throw new ArgumentNullException("Calculator");
                }

                // The numbers are converted with the unit current at validation time, so a unit
                // change after typing is still applied; for example MediumTime 3 with Weeks gives
                // 21 days.
                Calculator.MediumThreshold = GetTimespanValue(MediumTime);
                Calculator.HighThreshold = GetTimespanValue(HighTime);

                // The stage name always follows the editor title rather than a separate input.
                Calculator.StageName = EditorWrapper.Title;
                results = Validator.Validate(Calculator);

                // This limit is checked outside the validator, so its message comes before the
                // validator's messages in the list.
                if (Calculator.ListAttributes.Length > 4)
                {
                    ValidationErrorMessages.Add("List attributes should be no more than 4 columns.");
                }

                if (!results.IsValid)
                {
                    this.ValidationErrorMessages.AddRange(results.Errors.Select(failure => failure.ErrorMessage));
                }

                // The parent is told the settings are valid only when no message was collected
                // from either source.
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override Object GetCalculator()
        {
            return this.Calculator;
        }

        /// <summary>
        /// Builds the summary shown for a block: the display name of the time column (empty when
        /// the column can't be found) and the number of filters. For any other block type, or after
        /// an exception, an empty dictionary is returned.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            try
            { 
                if (block is CalculatorBlock calculatorBlock && calculatorBlock.Calculator is CalculatorCaseStage calculatorCaseStage)
                {
                    var parameters = new Dictionary<string, object>();

                    if (!String.IsNullOrEmpty(calculatorCaseStage?.TimeColumnName))
                    {
                        parameters.Add("Time Attribute", block?.OutputCaseView?.Log?.GetColumn(calculatorCaseStage.TimeColumnName)?.DisplayName ?? "");
                    }

                    if (calculatorCaseStage?.FilterList is not null)
                    {
                        parameters.Add("Filters", calculatorCaseStage.FilterList.List.Count);
                    }

                    return parameters;
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }

            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Adopts the filter list from the filter component and copies it into the calculator
        /// straight away, so the calculator holds the latest filters before validation.
        /// </summary>
        private async Task HandleOnFilterListChanged(SuperFilterList filterList)
        {
            try
            {
                FilterList = filterList;
                SaveCalculator();
                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Weeks, months and years are turned into days at 7, 30 and 365 days each; for example 2
        /// with Months gives 60 days. A unit outside the switch is treated as days.
        /// </summary>
        private TimeSpan GetTimespanValue(double input)
        {
            ArgumentNullException.ThrowIfNull(Calculator, "Calculator");

            return Calculator.TimeSpanUnits switch
            {
                TimeSpanDurationTypeEnum.Days => TimeSpan.FromDays(input),
                TimeSpanDurationTypeEnum.Hours => TimeSpan.FromHours(input),
                TimeSpanDurationTypeEnum.Minutes => TimeSpan.FromMinutes(input),
                TimeSpanDurationTypeEnum.Seconds => TimeSpan.FromSeconds(input),
                TimeSpanDurationTypeEnum.Weeks => TimeSpan.FromDays(input * 7),
                TimeSpanDurationTypeEnum.Months => TimeSpan.FromDays(input * 30),
                TimeSpanDurationTypeEnum.Years => TimeSpan.FromDays(input * 365),
                _ => TimeSpan.FromDays(input)
            };
        }

        /// <summary>
        /// Inverse of GetTimespanValue for the same unit, so a value that is converted one way and
        /// then back returns the same number; a unit outside the switch gives NaN.
        /// </summary>
        private double GetTimespanAsDouble(TimeSpan value)
        {
            ArgumentNullException.ThrowIfNull(Calculator, "Calculator");

            return Calculator.TimeSpanUnits switch
            {
                TimeSpanDurationTypeEnum.Days => value.TotalDays,
                TimeSpanDurationTypeEnum.Hours => value.TotalHours,
                TimeSpanDurationTypeEnum.Minutes => value.TotalMinutes,
                TimeSpanDurationTypeEnum.Seconds => value.TotalSeconds,
                TimeSpanDurationTypeEnum.Weeks => value.TotalDays / 7,
                TimeSpanDurationTypeEnum.Months => value.TotalDays / 30,
                TimeSpanDurationTypeEnum.Years => value.TotalDays / 365,
                _ => double.NaN
            };
        }

        /// <summary>
        /// Afterwards Calculator.FilterList is either the editor's FilterList reloaded from its own
        /// serialized settings, or a new empty list when FilterList is null or serializes to blank
        /// text.
        /// </summary>
        private void SaveCalculator()
        {
            /// Update json before submitting so the other options are saved as part of the block
            if (Calculator is not null)
            {
                if (FilterList is not null)
                {
                    Calculator.FilterList = FilterList;
                }
                else
                {
                    Calculator.FilterList = new SuperFilterList();
                }

                // A null FilterList gives null settings here, which takes the branch below that
                // resets the calculator to an empty list.
                Calculator.FilterListSettings = FilterList?.SaveSettingsToString();

                if (String.IsNullOrWhiteSpace(Calculator.FilterListSettings))
                {
                    Calculator.FilterList = new SuperFilterList();
                }
                else
                {
                    /// Since we have text - loads in the settings saved in the editor
                    Calculator.FilterList.LoadSettingsFromText(FilterList.SaveSettingsToString());
                }
            }
        }

        /// <summary>
        /// Null column names become empty strings; a null sequence gives null rather than an empty
        /// array.
        /// </summary>
        private string[] GetColumnNames(IEnumerable<SuperColumn> columns) => columns?.Select(x => x.ColumnName ?? "")?.ToArray();

        private void HandleOnListColumnNamesChanged(SuperColumn[] columns)
        {
            try
            {
                if (Calculator is null)
                {
                    throw new ArgumentNullException("Calculator");
                }

                // The UI selection and the calculator's names are set from the same array, so both
                // keep the order in which the columns were picked.
                ListCaseColumns = columns.ToList();
                Calculator.ListAttributes = columns?.Select(x => x.ColumnName ?? "")?.ToArray() ?? Array.Empty<string>();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void HandleOnDetailsColumnNamesChanged(SuperColumn[] columns)
        {
            try
            {
                if (Calculator is null)
                {
                    throw new ArgumentNullException("Calculator");
                }

                DetailsCaseColumns = columns.ToList();
                Calculator.DetailAttributes = columns?.Select(x => x.ColumnName ?? "")?.ToArray() ?? Array.Empty<string>();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Matches by exact, case-sensitive ColumnName and takes the first valid column with that
        /// name; a name that appears twice in the input adds the same column twice.
        /// </summary>
        private string[] SetInitListCaseColumnNames(string[] caseColumnNames, List<SuperColumn> validCaseColumns)
        {
            var selectedCaseColumns = new List<SuperColumn>();
            if (caseColumnNames != null && validCaseColumns != null)
            {
                foreach (var name in caseColumnNames)
                {
                    var column = validCaseColumns.FirstOrDefault(x => x.ColumnName == name);
                    if (column != null)
                    {
                        selectedCaseColumns.Add(column);
                    }
                }
            }

            ListCaseColumns = selectedCaseColumns;

            return caseColumnNames ?? Array.Empty<string>();
        }

        /// <summary>
        /// Same matching as SetInitListCaseColumnNames, but the result fills DetailsCaseColumns
        /// instead.
        /// </summary>
        private string[] SetInitDetailsCaseColumnNames(string[] caseColumnNames, List<SuperColumn> validCaseColumns)
        {
            var selectedCaseColumns = new List<SuperColumn>();
            if (caseColumnNames != null && validCaseColumns != null)
            {
                foreach (var name in caseColumnNames)
                {
                    var column = validCaseColumns.FirstOrDefault(x => x.ColumnName == name);
                    if (column != null)
                    {
                        selectedCaseColumns.Add(column);
                    }
                }
            }

            DetailsCaseColumns = selectedCaseColumns;

            return caseColumnNames ?? Array.Empty<string>();
        }

        private async Task OpenMessageTemplateDialog()
        {
            // InvokeAsync runs StateHasChanged on the renderer's synchronization context, so the
            // dialog appears even when this is called from outside a UI event.
            MessageTemplateDialogVisible = true;
            await InvokeAsync(StateHasChanged);
        }

        private async Task CloseMessageTemplateDialog()
        {
            // Hiding the dialog goes through the same re-render path as opening it.
            MessageTemplateDialogVisible = false;
            await InvokeAsync(StateHasChanged);
        }
    }
}
