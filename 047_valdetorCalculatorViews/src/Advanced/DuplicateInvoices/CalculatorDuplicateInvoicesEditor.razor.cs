/*
 * Blazor editor that lets a user choose which case-view columns feed a duplicate-invoice
 * calculator. On initialization it creates a new calculator and loads the allowed columns for each
 * dropdown. When an existing block is being edited, it also copies that block's column choices in.
 * BuildRenderTree shows five dropdowns whose change callbacks write straight into the calculator.
 * ValidateInputSettings runs the companion validator over that calculator and reports the result
 * to the parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.AccountsPayable;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;

namespace valdetor.CalculatorViews.Advanced.DuplicateInvoices
{
    public class CalculatorDuplicateInvoicesEditor : ValdetorCalculatorEditorBase
    {
        /// <summary>
        /// Working copy that the dropdowns edit and GetCalculator hands out; null until
        /// SetDefaultValues assigns it.
        /// </summary>
        private CalculatorDuplicateInvoices Calculator { get; set; }

        private CalculatorDuplicateInvoicesValidator Validator { get; set; }

        /// <summary>
        /// Choices shared by the vendor and invoice-number dropdowns; null if GetValidAttributes
        /// returns null.
        /// </summary>
        public List<SuperColumn> ValidVendorAndInvoiceNumberColumns  { get; private set; }

        public List<SuperColumn> ValidInvoiceAmountColumns { get; private set; }

        /// <summary>
        /// Choices shared by the invoice-date and due-date dropdowns.
        /// </summary>
        public List<SuperColumn> ValidInvoiceDateAndDueDateColumns { get; private set; }

        protected override void OnInitialized()
        {
            try
            {
                // Setup failures go to RaiseException rather than escaping the lifecycle method.
                SetDefaultValues(EditorWrapper.CaseView);
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        public override Task AutoGenerateTitle()
        {
            // No title is generated; the returned task is already complete.
            return Task.CompletedTask;
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            try
            {
                Calculator = new CalculatorDuplicateInvoices();

                Validator = new CalculatorDuplicateInvoicesValidator();

                // Each list is looked up by the name of a calculator property. The invoice-number
                // dropdown reuses the vendor lookup, and the due-date and invoice-date dropdowns
                // share one lookup.
                ValidVendorAndInvoiceNumberColumns = CalculatorDuplicateInvoices.GetValidAttributes(EditorWrapper.CaseView, nameof(Calculator.VendorColumnName))?.ToList<SuperColumn>();;

                ValidInvoiceAmountColumns = CalculatorDuplicateInvoices.GetValidAttributes(EditorWrapper.CaseView, nameof(Calculator.InvoiceAmountColumnName))?.ToList<SuperColumn>();

                ValidInvoiceDateAndDueDateColumns = CalculatorDuplicateInvoices.GetValidAttributes(EditorWrapper.CaseView, nameof(Calculator.DueDateColumnName))?.ToList<SuperColumn>();

                // In edit mode the five column names are copied from the saved block's calculator
                // into the new instance, so dropdown changes touch only this copy.
                if (EditorWrapper.SettingsViewState == valdetor.BlockViews.ESettingsViewState.Edit)
                {
                    var currentCalculator = (EditorWrapper.ExistingBlock as CalculatorBlock).Calculator as CalculatorDuplicateInvoices;

                    Calculator.DueDateColumnName = currentCalculator.DueDateColumnName;
                    Calculator.InvoiceNumberColumnName = currentCalculator.InvoiceNumberColumnName;
                    Calculator.VendorColumnName = currentCalculator.VendorColumnName;
                    Calculator.InvoiceDateColumnName = currentCalculator.InvoiceDateColumnName;
                    Calculator.InvoiceAmountColumnName = currentCalculator.InvoiceAmountColumnName;
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // A new list on every call drops messages left from an earlier run.
                ValidationErrorMessages = new List<string>();

                // FluentValidation checks every rule, so all failing columns are reported together
                // rather than only the first.
                var validateResults = Validator.Validate(Calculator);

                if (!validateResults.IsValid)
                {
                    ValidationErrorMessages.AddRange(validateResults.Errors.Select(failure => failure.ErrorMessage));
                }

                // The parent gets true only when no failures were found. For example, an empty
                // vendor column yields one message and false.
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        protected override object GetCalculator()
        {
            // Returns the same instance the dropdowns edit, so later selections show up in it.
            return Calculator;
        }

        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            try
            {
                // No parameters are produced; callers get an empty dictionary here and in the
                // catch path alike.
                var parameters = new Dictionary<string, object>();

                return parameters;
            }
            catch (Exception e)
            {
                RaiseException(e);               
            }

            return new Dictionary<string, object>();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing renders until a calculator exists, for example when setup threw before
            // assigning it.
            if (Calculator != null)
            {
                // Sequence numbers 0 to 25 are fixed literals so Blazor's diffing can match each
                // frame across renders. Keep them constant and increasing when adding parameters.
                builder.OpenComponent<ValdetorDropdownAttributesSingle>(0);
                builder.AddComponentParameter(1, "LabelText", "Vendor Attribute");
                builder.AddComponentParameter(2, "Items", ValidVendorAndInvoiceNumberColumns);
                builder.AddComponentParameter(3, "SelectedItemName", Calculator.VendorColumnName);
                // The callback writes the chosen column name back into the calculator, which is
                // the object ValidateInputSettings later checks.
                builder.AddComponentParameter(4, "SelectedItemNameChanged", EventCallback.Factory.Create<string>(this, value => Calculator.VendorColumnName = value));
                builder.CloseComponent();

                builder.OpenComponent<ValdetorDropdownAttributesSingle>(5);
                builder.AddComponentParameter(6, "LabelText", "Invoice Number Attribute");
                builder.AddComponentParameter(7, "Items", ValidVendorAndInvoiceNumberColumns);
                builder.AddComponentParameter(8, "SelectedItemName", Calculator.InvoiceNumberColumnName);
                builder.AddComponentParameter(9, "SelectedItemNameChanged", EventCallback.Factory.Create<string>(this, value => Calculator.InvoiceNumberColumnName = value));
                builder.CloseComponent();

                builder.OpenComponent<ValdetorDropdownAttributesSingle>(10);
                builder.AddComponentParameter(11, "LabelText", "Invoice Amount Attribute");
                builder.AddComponentParameter(12, "Items", ValidInvoiceAmountColumns);
                builder.AddComponentParameter(13, "SelectedItemName", Calculator.InvoiceAmountColumnName);
                builder.AddComponentParameter(14, "SelectedItemNameChanged", EventCallback.Factory.Create<string>(this, value => Calculator.InvoiceAmountColumnName = value));
                builder.CloseComponent();

                builder.OpenComponent<ValdetorDropdownAttributesSingle>(15);
                builder.AddComponentParameter(16, "LabelText", "Invoice Date Attribute");
                builder.AddComponentParameter(17, "Items", ValidInvoiceDateAndDueDateColumns);
                builder.AddComponentParameter(18, "SelectedItemName", Calculator.InvoiceDateColumnName);
                builder.AddComponentParameter(19, "SelectedItemNameChanged", EventCallback.Factory.Create<string>(this, value => Calculator.InvoiceDateColumnName = value));
                builder.CloseComponent();

                builder.OpenComponent<ValdetorDropdownAttributesSingle>(20);
                builder.AddComponentParameter(21, "LabelText", "Due Date Attribute (Optional)");
                // Only this dropdown allows an empty selection, matching the validator, which has
                // no rule for the due-date column.
                builder.AddComponentParameter(22, "AllowNulls", true);
                builder.AddComponentParameter(23, "Items", ValidInvoiceDateAndDueDateColumns);
                builder.AddComponentParameter(24, "SelectedItemName", Calculator.DueDateColumnName);
                builder.AddComponentParameter(25, "SelectedItemNameChanged", EventCallback.Factory.Create<string>(this, value => Calculator.DueDateColumnName = value));
                builder.CloseComponent();
            }
        }
    }
}
