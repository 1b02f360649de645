/*
 * Edits two settings of a duration-threshold calculator: the attribute to group by and a threshold
 * in days. On initialization it builds a fresh calculator instance and loads the attribute names
 * valid for the current case view. When editing, it also copies the existing block's settings into
 * that instance. The rendered form writes straight into the instance. ValidateInputSettings runs
 * the FluentValidation rules against it and reports the outcome to the parent, GetCalculator hands
 * it back, and GetParameters turns a saved block's settings into labelled values.
 */
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.Durations;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Select;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace valdetor.CalculatorViews.Durations.CaseDurationAboveThresholdGroupByAttribute
{
    public class CalculatorCaseDurationAboveThresholdGroupByAttributeEditor : ValdetorCalculatorEditorBase
    {
        private const string InputClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";

        [Inject] private ILogger<CalculatorCaseDurationAboveThresholdGroupByAttributeEditor> Log { get; set; }

        public CalculatorCaseDurationAboveThresholdGroupByAttribute Calculator { get; set; }

        public CalculatorCaseDurationAboveThresholdGroupByAttributeValidator CalculatorValidator { get; set; }

        public string[] ValidAttributeNames { get; set; }

        /// <summary>
        /// Failures while setting defaults are logged with the type and method name and shown to
        /// the user instead of propagating, so the editor keeps whatever state was set before the
        /// exception.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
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

        /// <summary>
        /// Maps display labels to the saved threshold and attribute name; a null block, a
        /// non-calculator block or a calculator of another type yields null.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            var calculatorBlock = block as CalculatorBlock;
            var calculator = calculatorBlock?.Calculator as CalculatorCaseDurationAboveThresholdGroupByAttribute;
            if (calculator != null)
            {
                return new Dictionary<string, object>
                {
                    { "Duration Threshold Days", calculator.DurationThresholdInDays },
                    { "Group By Attribute", calculator.GroupByAttributeName }
                };
            }

            return null;
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            Calculator = new CalculatorCaseDurationAboveThresholdGroupByAttribute();
            CalculatorValidator = new CalculatorCaseDurationAboveThresholdGroupByAttributeValidator();
            // Null means the case view offers no groupable attribute, and BuildRenderTree then
            // renders only a notice; otherwise sorting puts the dropdown options in alphabetical
            // order.
            ValidAttributeNames = CalculatorCaseDurationAboveThresholdGroupByAttribute.GetValidGroupByAttributeNames(caseView);
            if (ValidAttributeNames != null)
            {
                Array.Sort(ValidAttributeNames);
            }

            switch (EditorWrapper.SettingsViewState)
            {
                case ESettingsViewState.Edit:
                    // Edit mode expects ExistingBlock to be a CalculatorBlock holding this
                    // calculator type. The two values are copied onto the new instance, so changes
                    // in the form don't touch the existing block's calculator.
                    var existingCalculatorBlock = EditorWrapper.ExistingBlock as CalculatorBlock;
                    var calculator = existingCalculatorBlock.Calculator as CalculatorCaseDurationAboveThresholdGroupByAttribute;
                    Calculator.GroupByAttributeName = calculator.GroupByAttributeName;
                    Calculator.DurationThresholdInDays = calculator.DurationThresholdInDays;
                    break;
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                ValidationResult result = CalculatorValidator.Validate(Calculator);
                if (!result.IsValid)
                {
                    // On failure every rule's message is gathered for display before the parent is
                    // told the settings are invalid.
                    ValidationErrorMessages = result.Errors.Select(failure => failure.ErrorMessage).ToList();
                    NotifyParent(result.IsValid);
                }
                else
                {
                    NotifyParent(result.IsValid);
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(ex);
            }
        }
        /// <summary>
        /// Returns the instance the form edits, whether or not it has passed validation.
        /// </summary>
        protected override object GetCalculator()
        {
            return Calculator;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ValidAttributeNames == null)
            {
                // With no attribute names the inputs are omitted entirely; sequence 33 is not used
                // by any other call site in this method.
                builder.AddMarkupContent(33, "<div>Cannot find any valid attribute names.</div>");
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", " tw-flex tw-flex-col tw-space-y-2");
            builder.AddMarkupContent(2, "<span>Attribute Name</span>\r\n        ");
            builder.OpenComponent<SuperSelect<string>>(3);
            builder.AddComponentParameter(4, "Value", Calculator.GroupByAttributeName);
            // Value plus ValueChanged gives two-way binding, so picking an option writes the name
            // directly into Calculator.
            builder.AddComponentParameter(5, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => Calculator.GroupByAttributeName = value));
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(optionsBuilder =>
            {
                // Every option reuses sequences 7 to 9 on each pass, which is how Blazor expects
                // elements built in a loop to be numbered.
                foreach (var attributeName in ValidAttributeNames)
                {
                    optionsBuilder.OpenElement(7, "option");
                    optionsBuilder.AddAttribute(8, "value", attributeName);
                    optionsBuilder.AddContent(9, attributeName);
                    optionsBuilder.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(10, "\r\n    ");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "form-row d-flex ");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", " col-10");
            builder.AddMarkupContent(15, "<label for=\"threshold\">Threshold</label>\r\n            ");
            builder.OpenElement(16, "input");
            builder.AddAttribute(17, "type", "number");
            builder.AddAttribute(18, "min", "0");
            builder.AddAttribute(19, "step", "1");
            builder.AddAttribute(20, "class", InputClass);
            // Invariant culture keeps '.' as the decimal separator, so 2.5 is shown and parsed as
            // 2.5 whatever the user's locale. The min and step attributes only guide the browser,
            // while the binder accepts any value that parses as a double.
            builder.AddAttribute(21, "value", BindConverter.FormatValue(Calculator.DurationThresholdInDays, CultureInfo.InvariantCulture));
            builder.AddAttribute(22, "onchange", EventCallback.Factory.CreateBinder(this,
                (double value) => Calculator.DurationThresholdInDays = value,
                Calculator.DurationThresholdInDays, CultureInfo.InvariantCulture));
            // Marks the value attribute as updated by onchange, so a re-render does not overwrite
            // what the user typed.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(23, "\r\n        ");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", " col-2");
            builder.AddMarkupContent(26, "<label for=\"thresholdType\">&nbsp;</label>\r\n            ");
            // This select has a single Days option and is not bound to any setting; it only labels
            // the unit of the threshold.
            builder.OpenElement(27, "select");
            builder.AddAttribute(28, "id", "thresholdType");
            builder.AddAttribute(29, "class", InputClass);
            builder.OpenElement(30, "option");
            builder.AddAttribute(31, "value");
            builder.AddContent(32, "Days");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
