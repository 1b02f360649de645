/*
 * An editor for resource allocation calculator settings. On initialization it creates a fresh
 * calculator and validator and loads the valid attribute choices from the editor's case view. In
 * Edit mode it also copies settings from the existing block's calculator. Rendering binds two
 * dropdowns and three integer inputs directly to the calculator's properties through callbacks, so
 * user edits change that instance in place. ValidateInputSettings runs the FluentValidation rules
 * and tells the parent whether no errors remain. GetCalculator hands out the same instance, and
 * GetParameters summarizes any block's calculator settings as labeled values.
 */
using FluentValidation;
using valdetor.BlockViews;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.CalculatorViews.Resource {
    public class CalculatorResourceAllocationEditor : ValdetorCalculatorEditorBase {
        private Engine.FilterAndCalculator.Calculator.Resource.CalculatorResourceAllocation Calculator { get; set; }
        private CalculatorResourceAllocationValidator Validator { get; set; }

        /// <summary>
        /// These lists stay null until SetDefaultValues succeeds. BuildRenderTree skips a dropdown
        /// while its list is null.
        /// </summary>
        public List<string> ValidCategoryAttributes { get; private set; }
        public List<string> ValidWorkAttributes { get; private set; }

        protected override void OnInitialized() {
            Calculator = new Engine.FilterAndCalculator.Calculator.Resource.CalculatorResourceAllocation();
            Validator = new CalculatorResourceAllocationValidator();

            // The calculator must exist before this call, because SetDefaultValues reads and
            // writes it.
            SetDefaultValues(EditorWrapper.CaseView);
        }

        /// <summary>
        /// No title is generated; the task completes at once.
        /// </summary>
        public override Task AutoGenerateTitle() {
            return Task.CompletedTask;
        }

        protected override void SetDefaultValues(SuperCaseView caseView) {
            try {
                ValidCategoryAttributes = Calculator.GetValidCategoryAttributes(caseView).ToList();
                ValidWorkAttributes = Calculator.GetValidWorkAttributes(caseView).ToList();

                // Only Edit copies existing settings. Every other state keeps the new calculator's
                // defaults. The attribute lists are filled before this point, so the dropdowns
                // still render if the cast below fails and RaiseException is called.
                switch (EditorWrapper.SettingsViewState) {
                    case ESettingsViewState.Edit:
                        var calculatorAllocation = (EditorWrapper.ExistingBlock as CalculatorBlock).Calculator as Engine.FilterAndCalculator.Calculator.Resource.CalculatorResourceAllocation;

                        // Values are copied one by one instead of sharing the block's calculator,
                        // so edits in this editor change only this editor's instance.
                        Calculator.CategoryAttribute = calculatorAllocation.CategoryAttribute;
                        Calculator.WorkAttribute = calculatorAllocation.WorkAttribute;

                        Calculator.NumberOfResources = calculatorAllocation.NumberOfResources;
                        Calculator.MinResourcesOnOneCategory = calculatorAllocation.MinResourcesOnOneCategory;
                        Calculator.MaxResourcesOnOneCategory = calculatorAllocation.MaxResourcesOnOneCategory;
                        break;
                }
            }
            catch (Exception ex) {
                RaiseException(ex);
            }
        }

        public override void ValidateInputSettings() {
            try {
                // A new list is made on each call, so messages from an earlier validation do not
                // pile up.
                this.ValidationErrorMessages = new List<string>();

                var results = Validator.Validate(Calculator);

                if (!results.IsValid)
                    this.ValidationErrorMessages.AddRange(results.Errors.Select(failure => failure.ErrorMessage));

                // The parent receives true only when there are no messages.
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception ex) {
                RaiseException(ex);
            }
        }

        protected override object GetCalculator() {
            return Calculator;
        }

        /// <summary>
        /// This reads the block passed in, not the editor's calculator. If that block is not a
        /// CalculatorBlock holding a resource allocation calculator, the as-casts give null and an
        /// empty dictionary is returned.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block) {
            try {
                var existingBlock = block as CalculatorBlock;
                var calculatorAllocation = existingBlock?.Calculator as Engine.FilterAndCalculator.Calculator.Resource.CalculatorResourceAllocation;
                if (calculatorAllocation != null)
                    return new Dictionary<string, object> {
                        { "Category Attribute", calculatorAllocation.CategoryAttribute },
                        { "Work Attribute", calculatorAllocation.WorkAttribute },
                        { "Number of Resource", calculatorAllocation.NumberOfResources },
                        { "Min on One Category", calculatorAllocation.MinResourcesOnOneCategory },
                        { "Max on One Category", calculatorAllocation.MaxResourcesOnOneCategory }
                    };
            }
            catch (Exception ex) {
                RaiseException(ex);
            }

            return new Dictionary<string, object>();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            if (ValidCategoryAttributes != null)
                AddAttributeDropdown(builder, 0, "Category Attribute", ValidCategoryAttributes, Calculator.CategoryAttribute, value => Calculator.CategoryAttribute = value);

            if (ValidWorkAttributes != null)
                AddAttributeDropdown(builder, 1, "Work Attribute", ValidWorkAttributes, Calculator.WorkAttribute, value => Calculator.WorkAttribute = value);

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-space-x-2");
            AddNumberInput(builder, 4, "Number of Resources", Calculator.NumberOfResources, value => Calculator.NumberOfResources = value);
            AddNumberInput(builder, 5, "Min Resources On One Category", Calculator.MinResourcesOnOneCategory, value => Calculator.MinResourcesOnOneCategory = value);
            AddNumberInput(builder, 6, "Max Resources On One Category", Calculator.MaxResourcesOnOneCategory, value => Calculator.MaxResourcesOnOneCategory = value);
            builder.CloseElement();
        }

        private void AddAttributeDropdown(RenderTreeBuilder builder, int sequence, string label, List<string> items, string selectedItem, Action<string> setSelectedItem) {
            builder.OpenRegion(sequence);
            builder.OpenComponent<ValdetorDropdownTextSingle>(0);
            builder.AddComponentParameter(1, "LabelText", label);
            builder.AddComponentParameter(2, "Items", items);
            builder.AddComponentParameter(3, "SelectedItem", selectedItem);
            // The callback is created with this component as receiver, so Blazor re-renders the
            // editor after the selection changes the calculator.
            builder.AddComponentParameter(4, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, setSelectedItem));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void AddNumberInput(RenderTreeBuilder builder, int sequence, string label, int value, Action<int> setValue) {
            builder.OpenRegion(sequence);
            builder.OpenComponent<ValdetorSimpleInputNumber<int>>(0);
            builder.AddComponentParameter(1, "LabelText", label);
            builder.AddComponentParameter(2, "placeholder", "Enter Max Rows");
            builder.AddComponentParameter(3, "Value", value);
            builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<int>(this, setValue));
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }

    /// <summary>
    /// RuleLevelCascadeMode Stop ends each rule at its first failed check, so each property yields
    /// at most one message. Because NotEmpty rejects an int's default value, 0 fails with
    /// NotEmpty's message before any range check runs.
    /// </summary>
    class CalculatorResourceAllocationValidator : AbstractValidator<Engine.FilterAndCalculator.Calculator.Resource.CalculatorResourceAllocation>
    {
        public CalculatorResourceAllocationValidator () {
            RuleLevelCascadeMode = CascadeMode.Stop;
            RuleFor(f => f.CategoryAttribute).NotEmpty();
            RuleFor(f => f.WorkAttribute).NotEmpty();
            // At least two resources are needed.
            RuleFor(f => f.NumberOfResources).NotEmpty().GreaterThanOrEqualTo(2);
            // Each WithMessage applies to the check just before it, so both bounds report the same
            // text. For example, Number 4, Min 3, Max 2 fails here (3 > 2) and also fails the Max
            // rule below.
            RuleFor(f => f.MinResourcesOnOneCategory).NotEmpty().GreaterThanOrEqualTo(1).WithMessage("Min Resource On One Category must be between 1 and the Max Resource").LessThanOrEqualTo(f => f.MaxResourcesOnOneCategory).WithMessage("Min Resource On One Category must be between 1 and the Max Resource");
            // Together with the Min rule, this requires 1 ≤ Min ≤ Max ≤ Number. For example,
            // Number 5, Min 1, Max 3 passes, while Max 6 with Number 5 fails.
            RuleFor(f => f.MaxResourcesOnOneCategory).NotEmpty().GreaterThanOrEqualTo(f => f.MinResourcesOnOneCategory).WithMessage("Max Resource On One Category must be between Min Resource and the Number of Resources").LessThanOrEqualTo(f => f.NumberOfResources).WithMessage("Max Resource On One Category must be between Min Resource and the Number of Resources");
        }
    }
}
