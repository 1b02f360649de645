/*
 * Edits the settings of a MatchActivityValues dataset operator and keeps the wrapper in step with
 * each edit. On initialization it reads activity names and valid attribute columns from the case
 * view. It then takes the wrapper's existing operator or creates a new one, and restores any saved
 * filter settings. The render tree shows a filter component, a new-attribute-name input, two
 * activity/attribute select pairs and a distinct-values checkbox. Each change handler writes into
 * Operator, calls SaveOperator to push the operator and its serialized settings back to
 * DatasetOperatorEditorWrapper, then regenerates the title. Initialization, validation and every
 * change handler send exceptions to RaiseException instead of letting them escape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using valdetor.BlockViews;
using valdetor.Engine.Enrichment.Operators.Case.Lookup;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Super.Components.Select;

using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;


namespace valdetor.DatasetOperatorViews.Case.MatchActivity.Values
{
    /// <summary>
    /// Match Activity Values Editor Block
    /// Contains activity and attributes selector
    /// Can use filters
    /// </summary>   
    public class MatchActivityValuesEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// The operator being edited: either the instance the wrapper already held or a new default
        /// one; handlers mutate it in place and then save it.
        /// </summary>
        private MatchActivityValues Operator { get; set; }

        /// <summary>
        /// Built once during initialization and reused by every ValidateInputSettings call.
        /// </summary>
        private MatchActivityValuesValidator Validator { get; set; }

        /// <summary>
        /// Filter set bound to the SuperFilter component; each change replaces it wholesale and the
        /// same instance is assigned to Operator.FilterList.
        /// </summary>
        public SuperFilterList FilterList { get; private set; }

        /// <summary>
        /// Options for both activity selects, taken once from the case view at initialization.
        /// </summary>
        public List<string> ValidActivityNames { get; set; }

        /// <summary>
        /// Options for both attribute selects; null until initialization succeeds, which keeps the
        /// select rows hidden.
        /// </summary>
        public List<string> ValidAttributes { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                // If initialization throws, the error goes to RaiseException and some fields may
                // stay null, which is why BuildRenderTree checks Operator and both option lists
                // before rendering.
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        protected override void SetDefaultValuesOnInitialized(Engine.Model.Super.SuperCaseView caseView)
        {
            // Materialized into a list so the option fragments enumerate a fixed snapshot rather
            // than re-querying the case view on every render.
            ValidActivityNames = caseView.GetAllActivities(false).ToList();
            SetValidAttributes(caseView);
            FilterList = new SuperFilterList();
            Validator = new MatchActivityValuesValidator();

            // The `as` cast yields null when the wrapper holds no operator or one of another type;
            // either way a default operator replaces it, so handlers never see a null Operator.
            Operator = DatasetOperatorEditorWrapper.Operator as MatchActivityValues;
            if (Operator == null)
            {
                Operator = new MatchActivityValues();
            }

            // When the operator already carries a filter list, its stored settings text is loaded
            // into the new SuperFilterList so the filter UI opens with the saved filters instead
            // of empty.
            if (Operator.FilterList != null)
            {
                FilterList.LoadSettingsFromText(Operator.FilterListSettings);
            }
        }

        private void SetValidAttributes(Engine.Model.Super.SuperCaseView caseView)
        {
            ValidAttributes = MatchActivityValues.GetValidAttributes(caseView).Select(c => c.ColumnName).ToList();
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // Recreated on each call so messages from an earlier validation never carry over.
                ValidationErrorMessages = new List<string>();
                ValidationResult validationResult = Validator.Validate(Operator);
                if (!validationResult.IsValid)
                {
                    ValidationErrorMessages.AddRange(validationResult.Errors.Select(failure => failure.ErrorMessage));
                }
                // The parent gets true only when no message was collected; for example, an empty
                // Activity2 alone yields one message and false.
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        /// <summary>
        /// Stores both the operator object and its serialized settings string on the wrapper; every
        /// handler calls this after mutating Operator so the two never drift apart.
        /// </summary>
        private void SaveOperator()
        {
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        private async Task HandleOnFilterListChanged(SuperFilterList filterList)
        {
            try
            {
                // The component field and the operator now share one list instance, so a later
                // render shows exactly what was saved.
                FilterList = filterList;
                Operator.FilterList = FilterList;

                SaveOperator();
                // Every handler regenerates the title only after saving, so it runs against the
                // updated wrapper state.
                await AutoGenerateTitle();
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        private async Task HandleOnNewAttributeNameChanged(ChangeEventArgs args)
        {
            try
            {
                // String interpolation turns a null Value into an empty string, which the
                // validator then rejects as empty.
                Operator.NewAttributeName = $"{args.Value}";

                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        private async Task HandleOnActivity1Changed(string value)
        {
            try
            {
                Operator.Activity1 = value;

                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        private async Task HandleOnAttribute1Changed(string value)
        {
            try
            {
                Operator.Attribute1 = value;
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        private async Task HandleOnActivity2Changed(string value)
        {
            try
            {
                Operator.Activity2 = value;

                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        private async Task HandleOnAttribute2Changed(string value)
        {
            try
            {
                Operator.Attribute2 = value;
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        private async Task HandleOnUseDistinctValuesChanged(ChangeEventArgs args)
        {
            try
            {
                // Only a present value is cast; a non-bool value makes the cast throw and ends in
                // RaiseException, while an absent value still re-saves the unchanged flag.
                if (args != null && args.Value != null)
                {
                    Operator.UseDistinctValues = (bool)args.Value;
                }

                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        /// <summary>
        /// Nothing renders until initialization has produced an operator; sequence numbers are
        /// fixed literals per call site so Blazor can diff renders reliably.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Operator != null)
            {
                builder.OpenComponent<BlockViews.CommonViews.Filter.SuperFilter>(0);
                builder.AddAttribute(1, "Filters", FilterList);
                builder.AddAttribute(2, "CaseView", DatasetOperatorEditorWrapper.CaseView);
                builder.AddAttribute(3, "OnFiltersChanged", EventCallback.Factory.Create<SuperFilterList>(this, HandleOnFilterListChanged));
                builder.CloseComponent();

                builder.OpenElement(5, "div");
                builder.AddMarkupContent(6, "<label for=\"newAttributeName\">New Attribute Name</label>");
                builder.OpenElement(7, "input");
                builder.AddAttribute(8, "type", "text");
                builder.AddAttribute(9, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                builder.AddAttribute(10, "id", "newAttributeName");
                builder.AddAttribute(11, "value", Operator.NewAttributeName);
                builder.AddAttribute(12, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnNewAttributeNameChanged));
                builder.CloseElement();
                builder.CloseElement();

                // Both select rows render only once both option lists exist, since each row needs
                // one of each.
                if (ValidActivityNames != null && ValidAttributes != null)
                {
                    builder.OpenElement(13, "div");
                    builder.AddAttribute(14, "class", "tw-flex tw-space-x-2");

                    builder.OpenElement(15, "div");
                    builder.AddAttribute(16, "class", "form-group tw-w-1/2");
                    builder.AddMarkupContent(17, "<label>Activity 1</label>");
                    builder.OpenComponent<SuperSelect<string>>(18);
                    builder.AddAttribute(19, "Value", Operator.Activity1);
                    builder.AddAttribute(20, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnActivity1Changed));
                    // Activity 1 and Activity 2 share ValidActivityNames, just as the two
                    // attribute selects share ValidAttributes.
                    builder.AddAttribute(21, "ChildContent", RenderOptions(ValidActivityNames));
                    builder.CloseComponent();
                    builder.CloseElement();

                    builder.OpenElement(25, "div");
                    builder.AddAttribute(26, "class", "form-group tw-w-1/2");
                    builder.AddMarkupContent(27, "<label>Attribute 1</label>");
                    builder.OpenComponent<SuperSelect<string>>(28);
                    builder.AddAttribute(29, "Value", Operator.Attribute1);
                    builder.AddAttribute(30, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnAttribute1Changed));
                    builder.AddAttribute(31, "ChildContent", RenderOptions(ValidAttributes));
                    builder.CloseComponent();
                    builder.CloseElement();

                    builder.CloseElement();

                    builder.OpenElement(34, "div");
                    builder.AddAttribute(35, "class", "tw-flex tw-space-x-2");

                    builder.OpenElement(36, "div");
                    builder.AddAttribute(37, "class", "form-group tw-w-1/2");
                    builder.AddMarkupContent(38, "<label>Activity 2</label>");
                    builder.OpenComponent<SuperSelect<string>>(39);
                    builder.AddAttribute(40, "Value", Operator.Activity2);
                    builder.AddAttribute(41, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnActivity2Changed));
                    builder.AddAttribute(42, "ChildContent", RenderOptions(ValidActivityNames));
                    builder.CloseComponent();
                    builder.CloseElement();

                    builder.OpenElement(46, "div");
                    builder.AddAttribute(47, "class", "form-group tw-w-1/2");
                    builder.AddMarkupContent(48, "<label>Attribute 2</label>");
                    builder.OpenComponent<SuperSelect<string>>(49);
                    builder.AddAttribute(50, "Value", Operator.Attribute2);
                    builder.AddAttribute(51, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnAttribute2Changed));
                    builder.AddAttribute(52, "ChildContent", RenderOptions(ValidAttributes));
                    builder.CloseComponent();
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.OpenElement(55, "div");
                builder.AddAttribute(56, "class", "form-check");
                builder.OpenElement(57, "input");
                builder.AddAttribute(58, "type", "checkbox");
                builder.AddAttribute(59, "class", "form-check-input");
                builder.AddAttribute(60, "id", "useDistinctValues");
                // The checked state mirrors the operator flag, so a re-render after a save shows
                // the stored value.
                builder.AddAttribute(61, "checked", Operator.UseDistinctValues);
                builder.AddAttribute(62, "value", Operator.UseDistinctValues);
                builder.AddAttribute(63, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnUseDistinctValuesChanged));
                builder.CloseElement();
                builder.AddMarkupContent(65, "<label class=\"form-check-label\" for=\"useDistinctValues\">Use Distinct Values</label>");
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Returns a fragment that emits one option element per value, in list order; it captures
        /// the list reference, so it renders whatever the list holds at render time.
        /// </summary>
        private static RenderFragment RenderOptions(List<string> values)
        {
            return optionsBuilder =>
            {
                foreach (string value in values)
                {
                    optionsBuilder.OpenElement(0, "option");
                    optionsBuilder.AddContent(1, value);
                    optionsBuilder.CloseElement();
                }
            };
        }
    }

    /// <summary>
    /// All five operator fields must be non-empty; FluentValidation's NotEmpty rejects null, empty
    /// and whitespace-only strings.
    /// </summary>
    class MatchActivityValuesValidator : AbstractValidator<MatchActivityValues>
    {
        public MatchActivityValuesValidator()
        {
            // Each rule stops at its first failure; with one check per rule, this gives at most
            // one message per field, so up to five in total.
            RuleLevelCascadeMode = CascadeMode.Stop;
            RuleFor(f => f.Activity1).NotEmpty();
            RuleFor(f => f.Activity2).NotEmpty();
            RuleFor(f => f.Attribute1).NotEmpty();
            RuleFor(f => f.Attribute2).NotEmpty();
            RuleFor(f => f.NewAttributeName).NotEmpty();
        }
    }
}
