/*
 * Code-behind for an editor component that configures an operator which adds case attributes. On
 * initialization it collects the attribute names valid for the case view, creates an empty filter
 * list and a validator, and takes the operator from the wrapper or makes a new one. Each event
 * handler writes one user change into that operator, calls SaveOperator to copy the operator and
 * its serialized settings back to the wrapper, then regenerates the title. ValidateInputSettings
 * runs the validator and tells the parent whether any errors were found. Handlers pass exceptions
 * to RaiseException instead of letting them escape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Select;

namespace valdetor.DatasetOperatorViews.Case.AddCaseAttributes
{
    public partial class AddCaseAttributesEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// The operator being edited, shared by every handler and written back to the wrapper by
        /// SaveOperator.
        /// </summary>
        private OperatorAddCaseAtributes Operator { get; set; }
        private AddCaseAttributesValidator Validator { get; set; }
        public SuperFilterList FilterList { get; private set; }
        public List<string> ValidAttributeNames { get; set; }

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
            // Filled from the case view before the operator is resolved, so the name list exists
            // even when the wrapper holds no operator.
            ValidAttributeNames = OperatorAddCaseAtributes.GetValidAttributeNames(caseView).ToList();
            FilterList = new SuperFilterList();
            Validator = new AddCaseAttributesValidator();
            // The `as` cast yields null when the wrapper holds no operator or one of another type,
            // and a fresh operator is used in that case.
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorAddCaseAtributes;
            if (Operator == null)
            {
                Operator = new OperatorAddCaseAtributes();
            }

            if (Operator.FilterList != null)
            {
                FilterList.LoadSettingsFromText(Operator.FilterListSettings);
            }
        }
        public override void ValidateInputSettings()
        {
            try
            {
                // A new list on each call keeps errors from an earlier validation from carrying
                // over.
                ValidationErrorMessages = new List<string>();
                var result = Validator.Validate(Operator);

                if (!result.IsValid)
                {
                    ValidationErrorMessages.AddRange(result.Errors.Select(failure => failure.ErrorMessage));
                }

                // The parent gets true only when no messages were collected; for example, two
                // selected attributes and a non-empty name give true.
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void SetValidAttributeAddDays(SuperCaseView caseView)
        {
            if (caseView != null)
            {
                var attribs = caseView.GetAllActivities();
                ValidAttributeNames = attribs.ToList();
            }
        }

        #region StateManagement

        void SaveOperator()
        {
            // The wrapper receives both the operator instance and its settings string serialized
            // from that same instance, so the two stay in step after each change.
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }
        #endregion

        #region EventDispatchers

        private async Task HandleOnFilterListChanged(SuperFilterList filterList)
        {
            try
            {
                // The new list is stored on both the editor and the operator before saving, so the
                // saved settings include it.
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
        #endregion

        #region EventHandlers

        async Task HandleOnAttributeNamesChanged(string[] values)
        {
            try
            {
                // A null selection is ignored and leaves the previous attribute names in place.
                if (values != null)
                {
                    Operator.AttributeNames = values;
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        async Task HandleOnNewAttributeNameChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    // Interpolation turns the input value into a string, and an empty string still
                    // gets through here; the validator's NotEmpty rule reports it later.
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
        #endregion
    }
}
