/*
 * Provides the Blazor editor that configures an OperatorCountUniqueAttributeValues. On
 * initialization it takes the operator from the wrapper or creates a new one, lists the selectable
 * attribute names from the case view, and prepares a filter list and a validator. The render tree
 * shows a filter component, a text input for the new attribute name, a select for the source
 * attribute and an allow-null checkbox. Each change handler writes into the operator, stores the
 * operator and its serialized settings on the wrapper through SaveOperator, and then awaits
 * AutoGenerateTitle. ValidateInputSettings runs the FluentValidation rules and reports pass or
 * fail to the parent.
 */
using FluentValidation;
using FluentValidation.Results;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.Filter;
using valdetor.Engine.Enrichment;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Select;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatasetOperatorViews.Case.CountUniqueAttributeValues
{
    public class CountUniqueAttributeValuesEditor : ValdetorDatasetOperatorEditorBase
    {
        private const string InputClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";

        /// <summary>
        /// Working copy edited by every handler. It stays null only if initialization threw before
        /// it was assigned, and in that case BuildRenderTree emits nothing.
        /// </summary>
        private OperatorCountUniqueAttributeValues Operator { get; set; }

        private CountUniqueAttributeValuesValidator Validator { get; set; }
        /// <summary>
        /// Passed to the SuperFilter component as its Filters parameter, and replaced whenever that
        /// component reports a change.
        /// </summary>
        public SuperFilterList FilterList { get; private set; }

        /// <summary>
        /// Options for the attribute select. While this is null, the whole select section is left
        /// out of the render tree.
        /// </summary>
        public List<string> ValidAttributeNames { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                // Any exception from setup is routed to RaiseException rather than escaping
                // OnInitialized, which can leave Operator unset.
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            // The names are computed once, here at initialization, and every later render reuses
            // this list.
            ValidAttributeNames = OperatorCountUniqueAttributeValues.GetValidAttributeName(caseView).ToList();
            FilterList = new SuperFilterList();
            Validator = new CountUniqueAttributeValuesValidator();
            // Reuses the operator the wrapper already holds when it has this type. A different
            // type, or no operator, makes the cast yield null, and a fresh operator is created
            // below.
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorCountUniqueAttributeValues;
            if (Operator == null)
            {
                Operator = new OperatorCountUniqueAttributeValues();
            }
            // Saved filter settings are loaded into the new list only when the operator already
            // carries a filter list; otherwise the freshly constructed list is kept.
            if (Operator.FilterList != null)
            {
                FilterList.LoadSettingsFromText(Operator.FilterListSettings);
            }
        }

        /// <summary>
        /// Runs the validator against the current operator and reports the outcome to the parent.
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                // A new list on each call keeps messages from earlier runs from lingering. Every
                // failed rule adds its ErrorMessage.
                ValidationErrorMessages = new List<string>();
                ValidationResult result = Validator.Validate(Operator);

                if (result.IsValid == false)
                {
                    ValidationErrorMessages.AddRange(result.Errors.Select(failure => failure.ErrorMessage)
                        .ToList());
                }

                // The parent receives true only when no message was collected.
                NotifyParent(ValidationErrorMessages.Any() ? false : true);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }



        /// <summary>
        /// Every handler calls this before AutoGenerateTitle. By the time the title is generated,
        /// the wrapper holds both the operator object and its serialized settings.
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
                // An empty or null selection is ignored. The previous attribute name stays on the
                // operator and nothing is saved.
                if (!string.IsNullOrEmpty(value))
                {
                    Operator.AttributeName = value; ;
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async Task HandleOnFilterListChanged(SuperFilterList filterList)
        {
            try
            {
                // Stored both here, where rendering reads it, and on the operator, whose settings
                // SaveOperator serializes.
                FilterList = filterList;
                Operator.FilterList = FilterList;
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async Task HandleOnNewAttributeNameChanged(Microsoft.AspNetCore.Components.ChangeEventArgs args)
        {
            try
            {
                if (args != null)
                {
                    if (args.Value != null)
                    {
                        // Interpolation turns the raw value into a string. An empty text box gives
                        // an empty string, which is stored and later rejected by the validator's
                        // NotEmpty rule.
                        Operator.NewAttributeName = $"{args.Value}";
                        SaveOperator();
                        await AutoGenerateTitle();
                    }
                }

            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async Task HandleOnAllowNullChanged(Microsoft.AspNetCore.Components.ChangeEventArgs args)
        {
            try
            {
                if (args != null)
                {
                    if (args.Value != null)
                    {
                        bool value;
                        // Only values that bool.TryParse accepts, such as "True" or "false" in any
                        // letter case, change AllowNull. Anything else leaves both the flag and
                        // the saved settings untouched.
                        if (bool.TryParse($"{args.Value}", out value))
                        {
                            Operator.AllowNull = value;
                            SaveOperator();
                            await AutoGenerateTitle();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Builds the markup by hand with fixed sequence numbers. Blazor diffs renders by these
        /// numbers, so each source position keeps one constant number, and the optional select
        /// block keeps 12 to 19 whether or not it is emitted.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Operator == null)
            {
                return;
            }

            // The filter editor comes first, and its change callback goes through
            // HandleOnFilterListChanged.
            builder.OpenComponent<SuperFilter>(0);
            builder.AddComponentParameter(1, "Filters", FilterList);
            builder.AddComponentParameter(2, "CaseView", DatasetOperatorEditorWrapper.CaseView);
            builder.AddComponentParameter(3, "OnFiltersChanged", EventCallback.Factory.Create<SuperFilterList>(this, HandleOnFilterListChanged));
            builder.CloseComponent();

            builder.OpenElement(4, "div");
            builder.AddMarkupContent(5, "<label for=\"newAttributeName\">New Attribute Name</label>\r\n        ");
            builder.OpenElement(6, "input");
            builder.AddAttribute(7, "type", "text");
            builder.AddAttribute(8, "class", InputClass);
            builder.AddAttribute(9, "id", "newAttributeName");
            builder.AddAttribute(10, "value", Operator.NewAttributeName);
            builder.AddAttribute(11, "onchange", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, HandleOnNewAttributeNameChanged));
            builder.CloseElement();
            builder.CloseElement();

            if (ValidAttributeNames != null)
            {
                builder.OpenElement(12, "div");
                builder.AddMarkupContent(13, "<label>Attribute Name</label>\r\n            ");
                builder.OpenComponent<SuperSelect<string[]>>(14);
                builder.AddComponentParameter(15, "Value", Operator.AttributeName);
                builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnAttributeNameChanged));
                // Each option reuses sequence numbers 18 and 19 inside the loop, which Blazor
                // accepts for repeated content from one source position. An option without a value
                // attribute submits its text, so the attribute name is also the selected value.
                builder.AddAttribute(17, "ChildContent", (RenderFragment)(optionBuilder =>
                {
                    foreach (string attributeName in ValidAttributeNames)
                    {
                        optionBuilder.OpenElement(18, "option");
                        optionBuilder.AddContent(19, attributeName);
                        optionBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "form-check");
            builder.OpenElement(22, "input");
            builder.AddAttribute(23, "type", "checkbox");
            builder.AddAttribute(24, "class", "form-check-input");
            builder.AddAttribute(25, "id", "allowNull");
            // The checkbox state is read from AllowNull on every render, and its change event
            // reaches HandleOnAllowNullChanged.
            builder.AddAttribute(26, "checked", Operator.AllowNull);
            builder.AddAttribute(27, "value", Operator.AllowNull);
            builder.AddAttribute(28, "onchange", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, HandleOnAllowNullChanged));
            builder.CloseElement();
            builder.AddMarkupContent(29, "\r\n        ");
            builder.AddMarkupContent(30, "<label class=\"form-check-label\" for=\"allowNull\">Allow Null</label>");
            builder.CloseElement();
        }
    }
}
