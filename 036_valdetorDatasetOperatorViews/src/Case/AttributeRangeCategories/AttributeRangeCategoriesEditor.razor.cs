/*
 * Backs the editor for an operator that needs a source attribute name and a new attribute name. On
 * initialization it collects column names from the case view's log as the choices for the source
 * attribute and takes the operator from the shared wrapper, creating one if none fits. Each change
 * handler updates the operator, writes it and its serialized settings back to the wrapper, and
 * regenerates the title. Validation runs the operator's rules and reports a pass or fail to the
 * parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Model.Super;
using IEnrichmentOperator = valdetor.Engine.EnrichmentAPI.IEnrichmentOperator;
namespace valdetor.DatasetOperatorViews.Case.AttributeRangeCategories
{
    public partial class AttributeRangeCategoriesEditor : ValdetorDatasetOperatorEditorBase
    {
        private OperatorAttributeRangeCategories Operator { get; set; }
        private AttributeRangeCategoriesValidator Validator { get; set; }
        public List<string> ValidAttributeNames { get; private set; }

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
            SetValidAttributeNames(caseView);
            // The validator is created here rather than at declaration, so it exists only after
            // initialization has run.
            Validator = new AttributeRangeCategoriesValidator();
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorAttributeRangeCategories;
           
            if(Operator is null)
            {
                // A null cast result covers both an empty wrapper and an operator of another type.
                Operator = new OperatorAttributeRangeCategories();
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // A fresh message list on each call keeps earlier errors out of the new result.
                ValidationErrorMessages = new List<string>();
                ValidationResult result = Validator.Validate(Operator);

                if (!result.IsValid)
                {
                    ValidationErrorMessages.AddRange(result.Errors.Select(failure => failure.ErrorMessage));
                }

                if (!ValidationErrorMessages.Any())
                {
                    NotifyParent(true);
                }
                else
                {
                    NotifyParent(false);
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void SetValidAttributeNames(SuperCaseView caseView)
        {
            // With a null case view, ValidAttributeNames keeps its previous value, which is null
            // on first initialization.
            if(caseView != null) {
                ValidAttributeNames = OperatorAttributeRangeCategories.GetValidColumns(caseView.Log).Select(c => c.ColumnName).ToList();
            }
        }

        private void SaveOperator()
        {
            DatasetOperatorEditorWrapper.Operator = (IEnrichmentOperator)Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        private async Task HandleOnAttributeNameChanged(string value)
        {
            try
            {
                // An empty or null selection is ignored entirely. The operator keeps its previous
                // attribute name and nothing is saved.
                if (!String.IsNullOrEmpty(value))
                {
                    Operator.AttributeName = value;
                    SaveOperator();
                    await this.AutoGenerateTitle();
                }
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
                // The raw event value is formatted into a string. An empty string is still stored
                // and saved, and the validator later reports it.
                if (args != null && args.Value != null)
                {
                    Operator.NewAttributeName = (string)$"{args.Value}";
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
    }
}
