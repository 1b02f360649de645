/*
 * Provides the settings editor for a working-capital what-if calculator. It builds its own
 * calculator instance, which starts from defaults when adding a block or is copied from the
 * existing block when editing. It also loads the lists of case-view attributes each dropdown may
 * offer. The rendered inputs write straight into that instance. ValidateInputSettings runs the
 * FluentValidation rules and reports the outcome through NotifyParent, and GetCalculator hands the
 * edited instance back to the base class.
 */
using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.WhatIf;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.CalculatorViews.WhatIf.WorkingCapital
{
    public class CalculatorWhatIfWorkingCapitalEditor : ValdetorCalculatorEditorBase
    {
        /// <summary>
        /// Working copy being edited; it is never the calculator object held by an existing block,
        /// since Edit mode copies values field by field.
        /// </summary>
        private CalculatorWhatIfWorkingCapital Calculator { get; set; }
        private CalculatorWhatIfWorkingCapitalValidator CalculatorValidator { get; set; }
        /// <summary>
        /// Options offered by the dropdowns; filled by SetDefaultValues and null until then.
        /// </summary>
        public List<SuperColumn> ValidPaymentTimelinessAttributes { get; private set; }
        public List<SuperColumn> ValidDateAttributes { get; private set; }
        public List<SuperColumn> ValidTotalAmountValueBaseAttributes { get; private set; }

        protected override void OnInitialized()
        {
            try
            {
                // Any failure while loading defaults, including a bad cast in Edit mode, goes to
                // RaiseException rather than breaking the render.
                SetDefaultValues(EditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            // Calculator is assigned before the attribute lists, so if a list lookup throws,
            // Calculator is non-null while some lists stay null; BuildRenderTree then skips those
            // dropdowns.
            Calculator = new CalculatorWhatIfWorkingCapital();
            CalculatorValidator = new CalculatorWhatIfWorkingCapitalValidator();

            ValidPaymentTimelinessAttributes = CalculatorWhatIfWorkingCapital.GetValidPaymentTimelinessAttributes(caseView).ToList();
            ValidDateAttributes = CalculatorWhatIfWorkingCapital.GetValidDateAttributes(caseView).ToList();
            ValidTotalAmountValueBaseAttributes = CalculatorWhatIfWorkingCapital.GetValidTotalAmountValueBaseAttribute(caseView).ToList();

            // Any state other than Add or Edit leaves the calculator at its constructor defaults,
            // and it is still validated below.
            switch (EditorWrapper.SettingsViewState)
            {
                case ESettingsViewState.Add:
                    Calculator.IncreaseLateDays = 0;
                    Calculator.SetDefaultValues(caseView);
                    break;
                case ESettingsViewState.Edit:
                    // If the existing block is not a CalculatorBlock holding this calculator type,
                    // an as-cast yields null and the next line throws.
                    var calculatorWhatIfWorkingCapital = (EditorWrapper.ExistingBlock as CalculatorBlock).Calculator as CalculatorWhatIfWorkingCapital;
                    Calculator.IncreaseLateDays = calculatorWhatIfWorkingCapital.IncreaseLateDays;
                    Calculator.NumberOfMonth = calculatorWhatIfWorkingCapital.NumberOfMonth;
                    Calculator.PaidLateIsBad = calculatorWhatIfWorkingCapital.PaidLateIsBad;
  
                    // The four attributes are treated as one group: they are replaced by defaults
                    // only when all four are empty, so one saved attribute keeps all four as
                    // stored, empty ones included.
                    if(IsAttributeGroupNull(calculatorWhatIfWorkingCapital))
                    {
                        Calculator.SetDefaultValues(caseView);
                    } else
                    {
                        Calculator.PaymentTimelinessAttribute = calculatorWhatIfWorkingCapital.PaymentTimelinessAttribute;
                        Calculator.DueDateAttribute = calculatorWhatIfWorkingCapital.DueDateAttribute;
                        Calculator.InvoicePaidDateAttribute = calculatorWhatIfWorkingCapital.InvoicePaidDateAttribute;
                        Calculator.TotalAmountValueBaseAttribute = calculatorWhatIfWorkingCapital.TotalAmountValueBaseAttribute;
                    }

                    break;
            }

            // Validates at once so the parent learns whether the initial settings are acceptable
            // before the user edits anything.
            ValidateInputSettings();
        }

        /// <summary>
        /// True only if every one of the four attribute names is null or empty; for example, a set
        /// DueDateAttribute alone makes it false.
        /// </summary>
        private bool IsAttributeGroupNull(CalculatorWhatIfWorkingCapital calculator)
        {
            return string.IsNullOrEmpty(calculator.PaymentTimelinessAttribute)
                && string.IsNullOrEmpty(calculator.DueDateAttribute)
                && string.IsNullOrEmpty(calculator.InvoicePaidDateAttribute)
                && string.IsNullOrEmpty(calculator.TotalAmountValueBaseAttribute);
        }

        /// <summary>
        /// No title is generated for this calculator; the task completes immediately.
        /// </summary>
        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // With the current rules, a NumberOfMonth of 2 fails with one error message and
                // leads to NotifyParent(false), while 12 passes and leads to NotifyParent(true).
                var validationResult = CalculatorValidator.Validate(Calculator);

                // Output validation errors
                if (!validationResult.IsValid)
                {
                    // Error messages are assigned only when validation fails.
                    ValidationErrorMessages = validationResult.Errors.Select(failure => failure.ErrorMessage).ToList();
                }

                NotifyParent(validationResult.IsValid);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Returns the working copy, so edits made through the inputs are what the base class
        /// receives.
        /// </summary>
        protected override object GetCalculator()
        {
            return Calculator;
        }

        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            // Blocks that are not this calculator type get an empty dictionary instead of an
            // exception.
            if (block is not CalculatorBlock calcBlock || calcBlock.Calculator is not CalculatorWhatIfWorkingCapital calc)
            {
                return new Dictionary<string, object>();
            }

            // NumberOfMonth is turned into text before lookup, for example 12 becomes "12".
            return new Dictionary<string, object>
            {
                { "Number of Months", GetAttributeDisplayName(calc.NumberOfMonth.ToString(), block)}
            };
        }

        /// <summary>
        /// Sequence numbers are fixed literals from 0 to 27 so that Blazor's diffing stays stable
        /// when a conditional dropdown is skipped.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing renders until SetDefaultValues has created the calculator.
            if (Calculator == null)
            {
                return;
            }

            if (ValidPaymentTimelinessAttributes != null)
            {
                builder.OpenComponent<ValdetorDropdownAttributesSingle>(0);
                builder.AddComponentParameter(1, "LabelText", "Payment Timeliness Attribute");
                builder.AddComponentParameter(2, "Items", ValidPaymentTimelinessAttributes);
                builder.AddComponentParameter(3, "SelectedItemName", Calculator.PaymentTimelinessAttribute);
                builder.AddComponentParameter(4, "SelectedItemNameChanged",
                    EventCallback.Factory.Create<string>(this, value => Calculator.PaymentTimelinessAttribute = value));
                builder.CloseComponent();
            }

            if (ValidDateAttributes != null)
            {
                builder.OpenComponent<ValdetorDropdownAttributesSingle>(5);
                builder.AddComponentParameter(6, "LabelText", "Due Date Attribute");
                builder.AddComponentParameter(7, "Items", ValidDateAttributes);
                builder.AddComponentParameter(8, "SelectedItemName", Calculator.DueDateAttribute);
                builder.AddComponentParameter(9, "SelectedItemNameChanged",
                    EventCallback.Factory.Create<string>(this, value => Calculator.DueDateAttribute = value));
                builder.CloseComponent();

                // Both date dropdowns share the same ValidDateAttributes list, so due date and
                // paid date offer identical choices.
                builder.OpenComponent<ValdetorDropdownAttributesSingle>(10);
                builder.AddComponentParameter(11, "LabelText", "Invoice Paid Date Attribute");
                builder.AddComponentParameter(12, "Items", ValidDateAttributes);
                builder.AddComponentParameter(13, "SelectedItemName", Calculator.InvoicePaidDateAttribute);
                builder.AddComponentParameter(14, "SelectedItemNameChanged",
                    EventCallback.Factory.Create<string>(this, value => Calculator.InvoicePaidDateAttribute = value));
                builder.CloseComponent();
            }

            if (ValidTotalAmountValueBaseAttributes != null)
            {
                builder.OpenComponent<ValdetorDropdownAttributesSingle>(15);
                builder.AddComponentParameter(16, "LabelText", "Total Amount Value Base Attribute");
                builder.AddComponentParameter(17, "Items", ValidTotalAmountValueBaseAttributes);
                builder.AddComponentParameter(18, "SelectedItemName", Calculator.TotalAmountValueBaseAttribute);
                builder.AddComponentParameter(19, "SelectedItemNameChanged",
                    EventCallback.Factory.Create<string>(this, value => Calculator.TotalAmountValueBaseAttribute = value));
                builder.CloseComponent();
            }

            // The input accepts any int; only the validator enforces the 3 to 36 range.
            builder.OpenComponent<ValdetorSimpleInputNumber<int>>(20);
            builder.AddComponentParameter(21, "LabelText", "Number of Months");
            builder.AddComponentParameter(22, "Value", Calculator.NumberOfMonth);
            builder.AddComponentParameter(23, "ValueChanged",
                EventCallback.Factory.Create<int>(this, value => Calculator.NumberOfMonth = value));
            builder.CloseComponent();

            // The checkbox is always shown, whichever attribute lists are present.
            builder.OpenComponent<ValdetorSimpleInputCheckbox>(24);
            builder.AddComponentParameter(25, "LabelText", "Paid Late Is Bad");
            builder.AddComponentParameter(26, "Value", Calculator.PaidLateIsBad);
            builder.AddComponentParameter(27, "ValueChanged",
                EventCallback.Factory.Create<bool>(this, value => Calculator.PaidLateIsBad = value));
            builder.CloseComponent();
        }
    }
}
