/*
 * Provides the settings editor for a calculator that sums an event column for a chosen activity
 * value. SetDefaultValues builds a fresh calculator and fills three option lists from the case
 * view: valid event columns, activity values taken from each row's first field, and allowed
 * duration types. In edit mode it copies the stored column, activity value and duration type, then
 * decides whether the duration picker applies. The column dropdown re-runs that decision on
 * change, so the picker is shown only for TimeSpan columns. Validation and GetCalculator work on
 * the same Calculator instance the dropdowns write into.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using valdetor.BlockViews;
using valdetor.ComponentBus;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.SingleValue;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;

namespace valdetor.CalculatorViews.SingleValue.SumEventColumnWithValue
{
    public class CalculatorSumEventColumnWithValueEditor : ValdetorCalculatorEditorBase
    {
        public CalculatorSumEventColumnWithValue Calculator { get; set; }
        public CalculatorSumEventColumnWithValueValidator CalculatorValidator { get; set; }

        public List<string> EventColumns { get; set; }
        private List<string> ActivityValues { get; set; }
        public List<TimeSpanDurationTypeEnum> ValidTimeSpanDurationTypes { get; private set; }
        /// <summary>
        /// Decides whether BuildRenderTree adds the duration-type dropdown; only
        /// UpdateShowDurationDropdown sets it, and it starts false.
        /// </summary>
        public bool ShowTimeSpanDurationType { get; private set; }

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

        private SuperCaseView GetCaseView()
        {
            return EditorWrapper.CaseView;
        }

        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Supplies the labels shown for a saved block; blocks of any other type get null.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            if (block is CalculatorBlock calculatorBlock && calculatorBlock.Calculator is CalculatorSumEventColumnWithValue calculator)
            {
                return new Dictionary<string, object>
                {
                    { "Activity Attribute", calculator.EventColumnName },
                    { "Activity Value", calculator.ActivityValue }
                };
            }
            return null;
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            Calculator = new CalculatorSumEventColumnWithValue();
            CalculatorValidator = new CalculatorSumEventColumnWithValueValidator();

            EventColumns = [.. CalculatorSumEventColumnWithValue.GetValidEventColumns(EditorWrapper.CaseView)];

            var activityValues = CalculatorSumEventColumnWithValue.GetValidActivityValues(EditorWrapper.CaseView);
            // When the lookup returns null, ActivityValues stays null and that null is what the
            // activity-value dropdown receives.
            if (activityValues != null)
            {
                // Each row contributes the string form of its first field, so a row ("Approve", 3)
                // gives "Approve"; a null first field or an empty ItemArray gives "" because
                // interpolating null yields an empty string.
                ActivityValues = activityValues.AsEnumerable().Select(x => $"{x.ItemArray?.FirstOrDefault()}").ToList();
            }

            ValidTimeSpanDurationTypes = [.. CalculatorSumEventColumnWithValue.GetValidDurationTypes()];

            // Only Edit mode needs extra work; in any other state the new calculator stays empty
            // and the duration picker stays hidden until a TimeSpan column is chosen.
            switch (EditorWrapper.SettingsViewState)
            {
                case ESettingsViewState.Edit:
                    var calculator = (EditorWrapper.ExistingBlock as CalculatorBlock).Calculator as CalculatorSumEventColumnWithValue;
                    Calculator.EventColumnName = calculator.EventColumnName;
                    Calculator.ActivityValue = calculator.ActivityValue;
                    Calculator.DurationType = calculator.DurationType;
                    // This must run after the column name is copied, since it looks that name up
                    // in the case log.
                    UpdateShowDurationDropdown();
                    break;
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                ValidationResult validationResult = CalculatorValidator.Validate(Calculator);
                if (!validationResult.IsValid)
                {
                    // Messages are replaced only on failure, and the parent is notified of the
                    // result either way.
                    ValidationErrorMessages = [.. validationResult.Errors.Select(failure => failure.ErrorMessage)];
                    NotifyParent(validationResult.IsValid);
                }
                else
                {
                    NotifyParent(validationResult.IsValid);
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override Object GetCalculator()
        {
            return Calculator;
        }

        /// <summary>
        /// Looks up the selected column in the case log and shows the duration picker only when its
        /// data type is TimeSpan; if the log has no column by that name, the flag keeps its
        /// previous value.
        /// </summary>
        private void UpdateShowDurationDropdown()
        {
            var log = EditorWrapper.CaseView.Log;
            if (log.HasColumn(Calculator.EventColumnName))
            {
                var column = log.GetColumn(Calculator.EventColumnName);
                ShowTimeSpanDurationType = column.DataType == TypeEnum.TimeSpan;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-w-full tw-space-x-4");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex-1");
            builder.OpenComponent<ValdetorDropdownTextSingle>(4);
            builder.AddComponentParameter(5, "LabelText", "Activity Attribute");
            builder.AddComponentParameter(6, "Items", EventColumns);
            // This callback ignores the selected value and re-reads Calculator.EventColumnName, so
            // it depends on that property already holding the new column when it runs.
            builder.AddComponentParameter(7, "OnSelectedItemChanged", EventCallback.Factory.Create<string>(this, UpdateShowDurationDropdown));
            builder.AddComponentParameter(8, "SelectedItem", Calculator.EventColumnName);
            builder.AddComponentParameter(9, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, value => Calculator.EventColumnName = value));
            builder.CloseComponent();
            builder.CloseElement();

            // When the picker is hidden, Calculator.DurationType is left as it was rather than
            // cleared.
            if (ShowTimeSpanDurationType)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "tw-w-1/4");
                builder.OpenComponent<ValdetorDropdownEnumSingle<TimeSpanDurationTypeEnum>>(12);
                builder.AddComponentParameter(13, "LabelText", "Duration Type");
                builder.AddComponentParameter(14, "Items", ValidTimeSpanDurationTypes);
                builder.AddComponentParameter(15, "SelectedItem", Calculator.DurationType);
                builder.AddComponentParameter(16, "SelectedItemChanged", EventCallback.Factory.Create<TimeSpanDurationTypeEnum>(this, value => Calculator.DurationType = value));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
            // The literal line breaks add whitespace between the column row and the activity-value
            // dropdown.
            builder.AddMarkupContent(17, "\r\n\r\n\r\n");

            builder.OpenComponent<ValdetorDropdownTextSingle>(18);
            builder.AddComponentParameter(19, "LabelText", "Activity Value");
            builder.AddComponentParameter(20, "Items", ActivityValues);
            builder.AddComponentParameter(21, "SelectedItem", Calculator.ActivityValue);
            builder.AddComponentParameter(22, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, value => Calculator.ActivityValue = value));
            builder.CloseComponent();
        }
    }

    public class CalculatorSumEventColumnWithValueValidator : AbstractValidator<CalculatorSumEventColumnWithValue>
    {
        public CalculatorSumEventColumnWithValueValidator()
        {
            // NotNull lets an empty string through, unlike the NotEmpty rule of the plain sum
            // editor, so only an unset selection fails.
            RuleFor(c => c.ActivityValue).NotNull();
            RuleFor(c => c.EventColumnName).NotNull();
        }
    }
}
