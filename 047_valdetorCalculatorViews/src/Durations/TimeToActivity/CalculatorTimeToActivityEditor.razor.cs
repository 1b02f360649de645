/*
 * Edits the settings of a time-to-activity calculator. On initialization it builds a fresh
 * CalculatorTimeToActivity and fills the column and selection-type lists from the case view; in
 * edit mode it also copies the existing block's calculator values into it. Dropdown callbacks then
 * update the column, end value and selection type, and a column change reloads the list of values
 * and clears the chosen value. ValidateInputSettings checks the calculator against the validator
 * and reports the result to the parent, while GetCalculator hands the edited instance back. A
 * working-calendar checkbox appears only when the log defines a working calendar.
 */
using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using valdetor.BlockViews;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.Durations;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Extensions;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.CalculatorViews.Durations.TimeToActivity
{
    public class CalculatorTimeToActivityEditor : ValdetorCalculatorEditorBase
    {
        [Inject] ILogger<CalculatorTimeToActivityEditor> Log { get; set; }

        public CalculatorTimeToActivity Calculator { get; set; }
        public CalculatorTimeToActivityValidator CalculatorValidator { get; set; }

        public List<SuperColumn> EventColumns { get; set; }
        public List<EventSelectionType> EventSelections { get; private set; }
        public List<string> EventValues { get; set; }

        /// <summary>
        /// A value from the calculator takes precedence; otherwise the log's
        /// UseWorkingCalendarByDefault is used, and the result is false when the wrapper, case view
        /// or log is null.
        /// </summary>
        private bool UseWorkingCalendarEnabled
        {
            get => Calculator?.UseWorkingCalendar ?? EditorWrapper?.CaseView?.Log?.UseWorkingCalendarByDefault ?? false;
        }

        /// <summary>
        /// Only a boolean change value is applied; any other value, or a null calculator, leaves
        /// the setting unchanged.
        /// </summary>
        private void HandleUseWorkingCalendarChanged(ChangeEventArgs args)
        {
            if (Calculator != null)
            {
                if (args.Value is bool isChecked)
                {
                    Calculator.UseWorkingCalendar = isChecked;
                }
            }
        }

        /// <summary>
        /// A failure while loading defaults, including a null EditorWrapper, is reported through
        /// RaiseException instead of escaping the lifecycle method.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                SetDefaultValues(EditorWrapper.CaseView);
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

        /// <summary>
        /// Builds label/value pairs that describe a block's settings; a block that is not a
        /// CalculatorBlock holding a CalculatorTimeToActivity yields an empty dictionary.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            CalculatorTimeToActivity calculator = (block as CalculatorBlock)?.Calculator as CalculatorTimeToActivity;

            if (calculator != null)
            {
                // The column is shown by its display name rather than its raw name, and the
                // selection type by its enum name.
                return new Dictionary<string, object>() { { "Column Name", GetAttributeDisplayName(calculator.ColumnName, block) }, { "End Activity", calculator.EventValue }, { "Type", calculator.SelectionType.GetEnumName() }, { "Slowest Count", calculator.SlowestCount } };
            }
            else return new Dictionary<string, object>();
        }

        /// <summary>
        /// Starts from a new calculator on every call, so earlier edits are discarded; values from
        /// the existing block are copied only in edit mode.
        /// </summary>
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            try
            {
                Calculator = new CalculatorTimeToActivity();
                CalculatorValidator = new CalculatorTimeToActivityValidator();

                EventColumns = CalculatorTimeToActivity.GetValidEventSuperColumn(caseView).ToList();
                EventSelections = Enum.GetValues<EventSelectionType>().ToList();

                // Default for new calculators; in edit mode it is overwritten with the block's own
                // value below.
                Calculator.SlowestCount = 1000000;

                if (EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
                {
                    // Edit mode requires the existing block to be a CalculatorBlock holding a
                    // CalculatorTimeToActivity; otherwise a null reference is thrown on the next
                    // line and reported by the catch.
                    var calculatorFromBlock = (EditorWrapper.ExistingBlock as CalculatorBlock).Calculator as CalculatorTimeToActivity;

                    Calculator.ColumnName = calculatorFromBlock.ColumnName;
                    // The value list is loaded from the copied column before the event value is
                    // set, so the values dropdown already has its items when the editor opens in
                    // edit mode.
                    EventValues = CalculatorTimeToActivity.GetValidEventValues(caseView, Calculator.ColumnName).ToList();
                    Calculator.EventValue = calculatorFromBlock.EventValue;
                    Calculator.SelectionType = calculatorFromBlock.SelectionType;
                    Calculator.SlowestCount = calculatorFromBlock.SlowestCount;
                    Calculator.UseWorkingCalendar = calculatorFromBlock.UseWorkingCalendar;
                    // Passing the stored value through the change handler turns a null or empty
                    // value into an empty string.
                    OnCalculatorEventValueChanged(Calculator.EventValue);
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// A non-empty column reloads its values, while an empty or null one clears both the column
        /// and the list, which hides the values and selection-type dropdowns. In both cases the
        /// chosen value is reset to empty because it belonged to the old column, and validation
        /// then fails until a new value is picked.
        /// </summary>
        private void OnColumnNameChanged(string args)
        {
            try
            {
                if (!String.IsNullOrEmpty(args))
                {
                    Calculator.ColumnName = args;
                    EventValues = CalculatorTimeToActivity.GetValidEventValues(EditorWrapper.CaseView, Calculator.ColumnName).ToList();
                    Calculator.EventValue = "";
                }
                else
                {
                    Calculator.ColumnName = null;
                    EventValues = null;
                    Calculator.EventValue = "";
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// A missing choice is stored as an empty string, which the validator's NotEmpty rule
        /// rejects.
        /// </summary>
        private void OnCalculatorEventValueChanged(string args)
        {
            try
            {
                if (!String.IsNullOrEmpty(args))
                {
                    Calculator.EventValue = args;
                }
                else
                {
                    Calculator.EventValue = "";
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// When validation fails, the message of each failed rule is stored in
        /// ValidationErrorMessages before the parent is notified; when it passes, the parent is
        /// notified and this method leaves ValidationErrorMessages as it is.
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                var validationResult = CalculatorValidator.Validate(Calculator);
                if (validationResult.IsValid == false)
                {
                    ValidationErrorMessages = validationResult.Errors.Select(failure => failure.ErrorMessage).ToList();
                    NotifyParent(validationResult.IsValid);
                    return;
                }
                NotifyParent(validationResult.IsValid);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
            return;
        }

        /// <summary>
        /// Returns the same instance the editor modifies, so later edits are visible to whoever
        /// holds it.
        /// </summary>
        protected override object GetCalculator()
        {
            return this.Calculator;
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Nothing renders until SetDefaultValues has created the calculator.
            if (Calculator != null)
            {
                if (EventColumns != null)
                {
                    __builder.OpenComponent<ValdetorDropdownAttributesSingle>(0);
                    __builder.AddComponentParameter(1, "LabelText", "Column Name");
                    __builder.AddComponentParameter(2, "Items", RuntimeHelpers.TypeCheck<List<SuperColumn>>(EventColumns));
                    // Besides the direct two-way assignment below, column changes are routed to
                    // OnColumnNameChanged, which also reloads the value list and clears the chosen
                    // value.
                    __builder.AddComponentParameter(3, "OnSelectedItemNameChanged", RuntimeHelpers.TypeCheck<EventCallback<string>>(EventCallback.Factory.Create<string>(this, OnColumnNameChanged)));
                    __builder.AddComponentParameter(4, "SelectedItemName", RuntimeHelpers.TypeCheck<string>(Calculator.ColumnName));
                    __builder.AddComponentParameter(5, "SelectedItemNameChanged", RuntimeHelpers.TypeCheck<EventCallback<string>>(EventCallback.Factory.Create<string>(this, RuntimeHelpers.CreateInferredEventCallback<string>(this, (string __value) =>
                    {
                        Calculator.ColumnName = __value;
                    }, Calculator.ColumnName))));
                    __builder.CloseComponent();
                }
                // The values and selection-type dropdowns appear only after a column has loaded
                // its values, so a selection type cannot be picked before a column is chosen.
                if (EventValues != null)
                {
                    __builder.OpenComponent<ValdetorDropdownTextSingle>(6);
                    __builder.AddComponentParameter(7, "LabelText", "Column Values");
                    __builder.AddComponentParameter(8, "Items", RuntimeHelpers.TypeCheck<List<string>>(EventValues));
                    __builder.AddComponentParameter(9, "OnSelectedItemChanged", RuntimeHelpers.TypeCheck<EventCallback<string>>(EventCallback.Factory.Create<string>(this, OnCalculatorEventValueChanged)));
                    __builder.AddComponentParameter(10, "SelectedItem", RuntimeHelpers.TypeCheck<string>(Calculator.EventValue));
                    __builder.AddComponentParameter(11, "SelectedItemChanged", RuntimeHelpers.TypeCheck<EventCallback<string>>(EventCallback.Factory.Create<string>(this, RuntimeHelpers.CreateInferredEventCallback<string>(this, (string __value) =>
                    {
                        Calculator.EventValue = __value;
                    }, Calculator.EventValue))));
                    __builder.CloseComponent();
                    __builder.OpenComponent<ValdetorDropdownEnumSingle<EventSelectionType>>(12);
                    __builder.AddComponentParameter(13, "LabelText", "Selection Type");
                    __builder.AddComponentParameter(14, "Items", EventSelections);
                    __builder.AddComponentParameter(15, "SelectedItem", Calculator.SelectionType);
                    __builder.AddComponentParameter(16, "SelectedItemChanged", EventCallback.Factory.Create<EventSelectionType>(this, RuntimeHelpers.CreateInferredEventCallback<EventSelectionType>(this, (EventSelectionType __value) =>
                    {
                        Calculator.SelectionType = __value;
                    }, Calculator.SelectionType)));
                    __builder.CloseComponent();
                }

                // Use Working Calendar option (only show if log has a working calendar)
                if (EditorWrapper?.CaseView?.Log?.WorkingCalendar != null)
                {
                    __builder.OpenElement(17, "div");
                    __builder.AddAttribute(18, "class", "form-group tw-mt-4");
                    __builder.AddMarkupContent(19, "<label class=\"tw-text-sm tw-text-muted tw-mb-1\">Duration Calculation Mode</label>\r\n            ");
                    __builder.OpenElement(20, "div");
                    __builder.AddAttribute(21, "class", "form-check");
                    __builder.OpenElement(22, "input");
                    __builder.AddAttribute(23, "type", "checkbox");
                    __builder.AddAttribute(24, "class", "form-check-input");
                    __builder.AddAttribute(25, "id", "useWorkingCalendar");
                    __builder.AddAttribute(26, "checked", UseWorkingCalendarEnabled);
                    // Changes go through HandleUseWorkingCalendarChanged, which writes only
                    // boolean values to the calculator.
                    __builder.AddAttribute<ChangeEventArgs>(27, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleUseWorkingCalendarChanged));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(28, "\r\n                ");
                    __builder.AddMarkupContent(29, "<label class=\"form-check-label\" for=\"useWorkingCalendar\">\r\n                    Use Working Calendar (business hours only)\r\n                </label>");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(30, "\r\n            ");
                    __builder.AddMarkupContent(31, "<small class=\"tw-text-muted\">\r\n                When enabled, durations exclude nights, weekends, and holidays defined in the working calendar.\r\n            </small>");
                    __builder.CloseElement();
                }
            }
        }
    }
}
