using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.Filter;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.Enrichment.Operators.Apps;
using valdetor.Engine.FilterAndCalculator.Calculator.AccountsPayable;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown;

namespace valdetor.DatasetOperatorViews.Case.DuplicateInvoices
{
    /// <summary>
    /// The inner component that is designed that edits the Operator. The non generic base class is used so this can be called by a case operator editor
    /// for testing.
    /// </summary>
    public partial class DuplicateInvoicesEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// The Operator that we are editing
        /// </summary>
        OperatorFindDuplicateInvoices Operator { get; set; }

        /// <summary>
        /// The validator used to validate the operator inputs.
        /// </summary>
        DuplicateInvoicesValidator Validator { get; set; }

        public SuperFilterList FilterList { get; private set; }

        /// <summary>
        /// Vendor and invoice number share one list, and invoice date and due date share another,
        /// because each pair draws on the same calculator input slot.
        /// </summary>
        public List<SuperColumn> ValidVendorAndInvoiceNumberColumns { get; private set; }
        public List<SuperColumn> ValidInvoiceAmountColumns { get; private set; }
        public List<SuperColumn> ValidInvoiceDateAndDueDateColumns { get; private set; }

		/// <summary>
		/// Method invoked when the component is ready to start, having received its initial parameters from its parent in the render tree.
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

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            // A fresh list is built on every initialization and then filled from the operator's
            // saved text, so earlier edits in this component are not carried over.
            FilterList = new SuperFilterList();


            Validator = new DuplicateInvoicesValidator();
            // When the wrapper holds no operator or one of another type, a new empty operator is
            // edited instead.
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorFindDuplicateInvoices;
            if (Operator == null)
                Operator = new OperatorFindDuplicateInvoices();

            // Null saved settings are passed as empty text so loading does not receive null.
            FilterList?.LoadSettingsFromText(Operator.FilterListSettings ?? "");

            // The property names pick which calculator input the columns must suit; a null
            // result leaves the dropdown list null.
            ValidVendorAndInvoiceNumberColumns = CalculatorDuplicateInvoices.GetValidAttributes(DatasetOperatorEditorWrapper.CaseView, nameOfProperty: "InvoiceNumberColumnName")?.ToList();
            ValidInvoiceAmountColumns = CalculatorDuplicateInvoices.GetValidAttributes(DatasetOperatorEditorWrapper.CaseView, nameOfProperty: "InvoiceAmountColumnName")?.ToList();
            ValidInvoiceDateAndDueDateColumns = CalculatorDuplicateInvoices.GetValidAttributes(DatasetOperatorEditorWrapper.CaseView, nameOfProperty: "InvoiceDateColumnName")?.ToList();
        }

		/// <summary>
		/// Method invoked to verify that the options have been set, and perform any last cleanup as needed by the Operator if the the Options are correct.
		/// </summary>
		public override void ValidateInputSettings()
		{
			try
			{
                ValidationErrorMessages = new List<string>();
                ValidationResult results = Validator?.Validate(Operator);
                if ((results != null) && (!results.IsValid))
                {
                    ValidationErrorMessages.AddRange(results.Errors.Select(failure => failure.ErrorMessage));
                }

                // The operator is saved even when validation fails, so incomplete choices are kept
                // in the wrapper.
                SaveOperator();

                // The parent is told the step is valid only when no messages were collected.
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception ex) 
			{ 
				RaiseException(ex); 
			}
		}

        private void SaveOperator()
        {
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator?.SaveSettingsToString();
        }

        private async Task HandleOnFilterListChanged(SuperFilterList filterList)
        {
            try
            {
                FilterList = filterList;
                // The operator must hold the new filters before saving, or the saved settings
                // would keep the old ones.
                Operator.FilterList = FilterList;

                SaveOperator();

                // The title is regenerated after saving so it reflects the updated filters.
                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
    }
}
