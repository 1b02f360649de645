/*
 * Edits the settings of an OperatorSumEventsAtribute dataset operator through a hand-built Blazor
 * render tree. Setup reads the event attribute names offered by the case view, then reuses the
 * operator held by the DatasetOperatorEditorWrapper or creates a default one, and restores the
 * filter list from the operator's stored filter text. Each change handler writes one field onto
 * the operator, copies the operator and its serialized settings back to the wrapper, and then
 * regenerates the title. ValidateInputSettings runs the FluentValidation rules and tells the
 * parent whether any messages were produced.
 */
using System;
using System.Collections.Generic;
using FluentValidation;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.Filter;
using valdetor.Engine.Enrichment.Operators.Case.Math;
using valdetor.Super.Components.Select;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Engine.FilterAndCalculator.Filter;

namespace valdetor.DatasetOperatorViews.Case.SumEventsAttribute
{
    /// <summary>
    /// Keeps its working state in Operator; the wrapper is written only through SaveOperator.
    /// </summary>
    public class SumEventsAttributeEditor : ValdetorDatasetOperatorEditorBase
    {
        private const string InputCssClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";

        private OperatorSumEventsAtribute Operator { get; set; }

        private SumEventsAttributeValidator Validator { get; set; }

        /// <summary>
        /// Filter set shown by the SuperFilter component, replaced wholesale whenever that
        /// component reports a change.
        /// </summary>
        public SuperFilterList FilterList { get; private set; }

        /// <summary>
        /// Names offered in the attribute select; when null, BuildRenderTree leaves the select out
        /// entirely.
        /// </summary>
        public List<string> ValidAttributeNames { get; set; }

        /// <summary>
        /// Setup failures are handed to RaiseException instead of propagating out of OnInitialized.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void SetDefaultValuesOnInitialized(Engine.Model.Super.SuperCaseView caseView)
        {
            // ValidAttributeNames, FilterList and Validator are assigned before Operator, and
            // BuildRenderTree renders nothing until Operator is set.
            ValidAttributeNames = OperatorSumEventsAtribute.GetValidEventAttributeName(caseView).ToList();
            FilterList = new SuperFilterList();
            Validator = new SumEventsAttributeValidator();

            // The as cast yields null when the wrapper holds no operator or one of another type;
            // either way a fresh operator is used, so later handlers never see a null Operator.
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorSumEventsAtribute;
            if (Operator == null)
            {
                Operator = new OperatorSumEventsAtribute();
            }

            // FilterList was just created empty, so when this check passes its contents come from
            // the operator's stored filter text rather than from the live object.
            if (Operator.FilterList != null)
            {
                FilterList.LoadSettingsFromText(Operator.FilterListSettings);
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // A new list on each call stops messages from earlier runs accumulating; an empty
                // EventAttributeName, for example, yields one message and NotifyParent(false).
                ValidationErrorMessages = new List<string>();
                var validationResult = Validator.Validate(Operator);
                if (!validationResult.IsValid)
                {
                    ValidationErrorMessages.AddRange(validationResult.Errors.Select(failure => failure.ErrorMessage));
                }
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void SaveOperator()
        {
            // Keeps the wrapper's operator reference and its serialized Settings in step; every
            // handler calls this before AutoGenerateTitle.
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        private async Task HandleOnAttributeNameChanged(string value)
        {
            try
            {
                // An empty selection is ignored, leaving the previous attribute name and the saved
                // settings untouched.
                if (!string.IsNullOrEmpty(value))
                {
                    Operator.EventAttributeName = value;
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
                // The component and the operator end up referring to the same list object handed
                // back by SuperFilter.
                this.FilterList = filterList;
                Operator.FilterList = FilterList;
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async Task HandleOnNewAttributeNameChanged(ChangeEventArgs args)
        {
            try
            {
                // A null value skips the update; otherwise interpolation turns the raw event value
                // into a string.
                if (args != null && args.Value != null)
                {
                    Operator.NewAttributeName = $"{args.Value}";
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Until setup has produced an operator, the component renders nothing.
            if (Operator == null)
            {
                return;
            }

            // Sequence numbers are fixed literals so Blazor's diff can match frames between
            // renders; they must stay unique and in source order within this method.
            builder.OpenComponent<SuperFilter>(0);
            builder.AddComponentParameter(1, "Filters", FilterList);
            builder.AddComponentParameter(2, "CaseView", DatasetOperatorEditorWrapper.CaseView);
            builder.AddComponentParameter(3, "OnFiltersChanged", EventCallback.Factory.Create<SuperFilterList>(this, HandleOnFilterListChanged));
            builder.CloseComponent();

            builder.OpenElement(4, "div");
            builder.AddMarkupContent(5, "<label for=\"newAttributeName\">New Attribute Name</label>");
            builder.OpenElement(6, "input");
            builder.AddAttribute(7, "type", "text");
            builder.AddAttribute(8, "class", InputCssClass);
            builder.AddAttribute(9, "id", "newAttributeName");
            builder.AddAttribute(10, "value", Operator.NewAttributeName);
            builder.AddAttribute(11, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnNewAttributeNameChanged));
            builder.CloseElement();
            builder.CloseElement();

            if (ValidAttributeNames != null)
            {
                builder.OpenElement(12, "div");
                builder.AddMarkupContent(13, "<label>Attribute Name</label>");
                builder.OpenComponent<SuperSelect<string[]>>(14);
                builder.AddComponentParameter(15, "Value", Operator.EventAttributeName);
                builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnAttributeNameChanged));
                // The options loop reuses sequence numbers 18 and 19 for every name, the usual
                // pattern for repeated frames inside one fragment.
                builder.AddAttribute(17, "ChildContent", (RenderFragment)(optionsBuilder =>
                {
                    foreach (var attributeName in ValidAttributeNames)
                    {
                        optionsBuilder.OpenElement(18, "option");
                        optionsBuilder.AddContent(19, attributeName);
                        optionsBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
    }

    /// <summary>
    /// Both names must be non-null and non-empty; CascadeMode.Stop ends each property's chain at
    /// its first failure.
    /// </summary>
    internal class SumEventsAttributeValidator : AbstractValidator<OperatorSumEventsAtribute>
    {
        public SumEventsAttributeValidator()
        {
            RuleFor(f => f.EventAttributeName).Cascade(CascadeMode.Stop).NotEmpty();
            RuleFor(f => f.NewAttributeName).Cascade(CascadeMode.Stop).NotEmpty();
        }
    }
}
