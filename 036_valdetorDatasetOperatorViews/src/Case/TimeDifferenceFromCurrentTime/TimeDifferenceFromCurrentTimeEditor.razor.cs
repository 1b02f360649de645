/*
 * Blazor editor for an operator that adds a new attribute holding the time difference between a
 * chosen datetime attribute and the current time. On initialization it loads the allowed column
 * names and duration types from the case view, and it either adopts the wrapper's existing
 * operator or starts a new one. Each input handler writes its value into that operator and then
 * calls SaveOperator, which copies both the object and its serialized settings back to the
 * wrapper; most handlers then regenerate the title. ValidateInputSettings runs the
 * FluentValidation rules and reports the outcome to the parent. BuildRenderTree draws the inputs
 * by hand and shows the working-calendar option only when the log defines a calendar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Super.Components.Select;

namespace valdetor.DatasetOperatorViews.Case.TimeDifferenceFromCurrentTime
{
    /// <summary>
    /// Editor for the TimeDifferenceFromCurrentTime case operator.
    /// The user selects a datetime attribute and a duration type, and names the new attribute
    /// that receives the time difference from the current time.
    /// </summary>
    public class TimeDifferenceFromCurrentTimeEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// The operator being edited. It stays null until SetDefaultValuesOnInitialized runs, and
        /// BuildRenderTree renders nothing while it is null.
        /// </summary>
        private OperatorTimeDifferenceFromCurrentTime Operator { get; set; }

        private TimeDifferenceFromCurrentTimeValidator Validator { get; set; }
        /// <summary>
        /// Filled once at initialization from the case view; each entry becomes one option in the
        /// attribute select.
        /// </summary>
        public List<string> ValidColumnNames { get; set; }
        public List<TimeSpanDurationTypeEnum> ValidDurationTypes { get; set; }

        /// <summary>
        /// The operator's own nullable setting wins. When it is unset, the log's default is used,
        /// and false if the wrapper, case view or log is null. For example, with UseWorkingCalendar
        /// null and a log default of true, the box shows checked even though the operator still
        /// holds null until the user toggles it.
        /// </summary>
        private bool UseWorkingCalendarEnabled
        {
            get
            {
                var value = Operator?.UseWorkingCalendar;
                if (value.HasValue)
                    return value.Value;
                return DatasetOperatorEditorWrapper?.CaseView?.Log?.UseWorkingCalendarByDefault ?? false;
            }
        }

        /// <summary>
        /// Only a bool payload is stored and saved. Any other value leaves the operator untouched,
        /// and this handler does not regenerate the title.
        /// </summary>
        private async Task HandleUseWorkingCalendarChanged(ChangeEventArgs args)
        {
            if (Operator != null)
            {
                if (args.Value is bool boolValue)
                {
                    Operator.UseWorkingCalendar = boolValue;
                    SaveOperator();
                }
            }
        }

        /// <summary>
        /// Failures are routed to RaiseException instead of escaping the lifecycle method.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception exc)
            {
                RaiseException(exc);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            ValidColumnNames = OperatorTimeDifferenceFromCurrentTime.GetValidAttributeName(caseView).ToList();
            ValidDurationTypes = OperatorTimeDifferenceFromCurrentTime.GetValidDurationTypes().ToList();
            Validator = new TimeDifferenceFromCurrentTimeValidator();
            // Reusing the wrapper's operator when it has this type lets existing settings be
            // edited. A newly created operator reaches the wrapper only on the first SaveOperator
            // call.
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorTimeDifferenceFromCurrentTime;
            if (Operator == null)
            {
                Operator = new OperatorTimeDifferenceFromCurrentTime();
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // A new list on each run keeps messages from earlier validations from
                // accumulating.
                ValidationErrorMessages = new List<string>();
                ValidationResult results = Validator.Validate(Operator);

                if (!results.IsValid)
                {
                    ValidationErrorMessages.AddRange(results.Errors.Select(failure => failure.ErrorMessage));
                }
                // The parent gets true only when the validator produced no messages.
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception exc)
            {
                RaiseException(exc);
            }
        }

        /// <summary>
        /// Every handler calls this after changing the operator, so the wrapper's object and its
        /// settings string stay in step.
        /// </summary>
        private void SaveOperator()
        {
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }


        private async Task HandleOnAttributeNameChanged(string value)
        {
            try
            {
                Operator.AttributeName = value;
                SaveOperator();
                // The title is regenerated after saving so that it reflects the new attribute.
                await AutoGenerateTitle();
            }
            catch (Exception exc)
            {
                RaiseException(exc);
            }
        }

        private async Task HandleOnDurationTypeChanged(string value)
        {
            try
            {
                // A string that does not parse, such as an empty selection, leaves DurationType
                // unchanged and skips the save and the title update.
                if (Enum.TryParse(value, out TimeSpanDurationTypeEnum durationValue))
                {
                    Operator.DurationType = durationValue;
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception exc)
            {
                RaiseException(exc);
            }
        }


        private async Task HandleOnAttributeValueAsLastTimeChanged(ChangeEventArgs args)
        {
            try
            {
                // A null argument resets the flag to false, and the result is saved either way.
                if (args != null)
                {
                    Operator.AttributeValueAsLastTime = (bool)args.Value;
                }
                else
                {
                    Operator.AttributeValueAsLastTime = false;
                }
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception exc)
            {
                RaiseException(exc);
            }
        }

        private async Task HandleOnAllowFractionalPeriodsChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null)
                {
                    Operator.AllowFractionalPeriods = (bool)args.Value;
                }
                else
                {
                    Operator.AllowFractionalPeriods = false;
                }

                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception exc)
            {
                RaiseException(exc);
            }
        }

        private async Task HandleOnNewAttributeNameChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null)
                {
                    // Interpolation turns a null value into an empty string, which the validator's
                    // NotEmpty rule then rejects.
                    Operator.NewAttributeName = $"{args.Value}";
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch(Exception exc)
            {
                RaiseException(exc);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Guards against rendering before initialization has set the operator.
            if (Operator == null)
                return;

            // New attribute name
            builder.OpenElement(0, "div");
            // Blazor diffs the tree by these sequence numbers, so each call site keeps a constant,
            // unique number.
            builder.AddMarkupContent(1, "<label for=\"newAttributeName\">New Attribute Name</label>");
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "type", "text");
            builder.AddAttribute(4, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
            builder.AddAttribute(5, "id", "newAttributeName");
            builder.AddAttribute(6, "value", Operator.NewAttributeName);
            builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnNewAttributeNameChanged));
            builder.CloseElement();
            builder.CloseElement();

            // Attribute and duration type selection
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-flex tw-space-x-2");
            if (ValidColumnNames != null)
            {
                // The options carry only text and no value attribute, so the browser uses the text
                // as the value and the handler receives the column name itself.
                RenderFragment columnOptions = optionBuilder =>
                {
                    foreach (string columnName in ValidColumnNames)
                    {
                        // Sequence numbers inside the fragment belong to the fragment's own
                        // builder and only need to stay constant within it.
                        optionBuilder.OpenElement(17, "option");
                        optionBuilder.AddContent(18, columnName);
                        optionBuilder.CloseElement();
                    }
                };

                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "form-group tw-w-1/2");
                builder.AddMarkupContent(12, "<label>Attribute Name</label>");
                builder.OpenComponent<SuperSelect<string[]>>(13);
                builder.AddComponentParameter(14, "Value", Operator.AttributeName);
                builder.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnAttributeNameChanged));
                builder.AddAttribute(16, "ChildContent", columnOptions);
                builder.CloseComponent();
                builder.CloseElement();
            }
            if (ValidDurationTypes != null)
            {
                // When the current duration type is not among the valid ones, an empty string is
                // passed so the select shows no selection instead of an unsupported value.
                string selectedDurationType = ValidDurationTypes.Contains(Operator.DurationType) ? Operator.DurationType.ToString() : "";
                RenderFragment durationOptions = optionBuilder =>
                {
                    foreach (TimeSpanDurationTypeEnum durationType in ValidDurationTypes)
                    {
                        optionBuilder.OpenElement(26, "option");
                        // The enum's name is rendered as the option text, and
                        // HandleOnDurationTypeChanged parses that same name back with
                        // Enum.TryParse.
                        optionBuilder.AddContent(27, durationType);
                        optionBuilder.CloseElement();
                    }
                };

                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "form-group tw-w-1/2");
                builder.AddMarkupContent(21, "<label>Duration Type</label>");
                builder.OpenComponent<SuperSelect<string[]>>(22);
                builder.AddComponentParameter(23, "Value", selectedDurationType);
                builder.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnDurationTypeChanged));
                builder.AddAttribute(25, "ChildContent", durationOptions);
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();

            // Attribute value as last time
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "form-check tw-mb-2");
            builder.OpenElement(30, "input");
            builder.AddAttribute(31, "type", "checkbox");
            builder.AddAttribute(32, "class", "form-check-input");
            builder.AddAttribute(33, "id", "attributeValueAsLastTime");
            // The checkbox state comes from the operator on every render, so it follows the saved
            // value after each change.
            builder.AddAttribute(34, "checked", Operator.AttributeValueAsLastTime);
            builder.AddAttribute(35, "value", Operator.AttributeValueAsLastTime);
            builder.AddAttribute(36, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnAttributeValueAsLastTimeChanged));
            builder.CloseElement();
            builder.AddMarkupContent(38, "<label class=\"form-check-label\" for=\"attributeValueAsLastTime\">Attribute Value As Last Time</label>");
            builder.CloseElement();

            // Allow fractional periods
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "form-check");
            builder.OpenElement(41, "input");
            builder.AddAttribute(42, "type", "checkbox");
            builder.AddAttribute(43, "class", "form-check-input");
            builder.AddAttribute(44, "id", "allowFractionalPeriods");
            builder.AddAttribute(45, "checked", Operator.AllowFractionalPeriods);
            builder.AddAttribute(46, "value", Operator.AllowFractionalPeriods);
            builder.AddAttribute(47, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnAllowFractionalPeriodsChanged));
            builder.CloseElement();
            builder.AddMarkupContent(49, "<label class=\"form-check-label\" for=\"allowFractionalPeriods\">Allow FractionalPeriods</label>");
            builder.CloseElement();

            // Working calendar, only when the log defines one
            if (DatasetOperatorEditorWrapper?.CaseView?.Log?.WorkingCalendar != null)
            {
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "form-group tw-mt-4");
                builder.AddMarkupContent(52, "<label class=\"tw-text-sm tw-text-muted tw-mb-1\">Duration Calculation Mode</label>");
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "form-check");
                builder.OpenElement(55, "input");
                builder.AddAttribute(56, "type", "checkbox");
                builder.AddAttribute(57, "class", "form-check-input");
                builder.AddAttribute(58, "id", "useWorkingCalendar");
                // Binds to the derived property so that the log's default appears while the
                // operator's own setting is still unset.
                builder.AddAttribute(59, "checked", UseWorkingCalendarEnabled);
                builder.AddAttribute(60, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleUseWorkingCalendarChanged));
                builder.CloseElement();
                builder.AddMarkupContent(62, "<label class=\"form-check-label\" for=\"useWorkingCalendar\">Use Working Calendar (business hours only)</label>");
                builder.CloseElement();
                builder.AddMarkupContent(64, "<small class=\"tw-text-muted\">When enabled, durations exclude nights, weekends, and holidays defined in the working calendar.</small>");
                builder.CloseElement();
            }
        }
    }
}
