/*
 * Edits a regression predictor operator held by the wrapper: initialization takes the operator,
 * builds a filter list and validator, and loads the allowed attribute names and aggregate
 * functions from the case view. Each UI change handler writes one property on the operator, calls
 * SaveOperator to copy both the object and its serialized settings back to the wrapper, then
 * awaits AutoGenerateTitle. Any exception in a handler goes to RaiseException instead of escaping
 * to the renderer. ValidateInputSettings runs the FluentValidation validator on the operator and
 * reports the pass or fail state to the parent.
 */
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatasetOperatorViews.Case.RegressionPredictor
{
    public partial class RegressionPredictorEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// Cast from the wrapper's operator at initialization; every handler writes into this same
        /// instance.
        /// </summary>
        OperatorRegressionPredictorV1 Operator { get; set; }

        /// <summary>
        /// Starts empty and is replaced wholesale by HandleOnFilterListChanged, which also assigns
        /// it to the operator.
        /// </summary>
        SuperFilterList FilterList { get; set; }

        /// <summary>
        /// These option lists are filled only during initialization, so they reflect the case view
        /// as it was when the editor opened.
        /// </summary>
        IEnumerable<EnumAggregateFunction> ValidAggregateFunctions { get; set; }

        IEnumerable<string> ValidInputAttributeNames { get; set; }

        IEnumerable<string> ValidDependentAttributeNames { get; set; }

        /// <summary>
        /// Raised only for the duration of HandleOnDependantAttributeNameChanged, so the component
        /// renders once with it true and once with it false around each dependent-attribute change.
        /// </summary>
        bool RefreshMinValAttributeName { get; set; }

        RegressionPredictorValidator Validator { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                // The as cast yields null if the wrapper holds another operator type; the later
                // Operator access then throws and the catch below passes it to RaiseException.
                Operator = DatasetOperatorEditorWrapper.Operator as OperatorRegressionPredictorV1;

                FilterList = new SuperFilterList();
                RefreshMinValAttributeName = false;
                Validator = new RegressionPredictorValidator();

                // Called last because it reads Operator and fills FilterList, both assigned just
                // above.
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            SetValidInputAttributeNames(DatasetOperatorEditorWrapper.CaseView);
            SetValidDependentAttributeNames(DatasetOperatorEditorWrapper.CaseView);
            SetValidAggregateFunction(DatasetOperatorEditorWrapper.CaseView);

            // When the operator already has a filter list, the editor's list is rebuilt from the
            // operator's saved settings text rather than sharing the instance.
            if (Operator.FilterList != null)
                FilterList.LoadSettingsFromText(Operator.FilterListSettings);
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // Cleared first so messages from an earlier validation run do not pile up.
                ValidationErrorMessages.Clear();

                ValidationResult results = Validator.Validate(Operator);

                // Only the message text of each failure is kept, so property names and error codes
                // are dropped.
                if (!results.IsValid)
                    ValidationErrorMessages.AddRange(results.Errors.Select(failure => failure.ErrorMessage));

                // The parent receives true only when the list is empty after this run.
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        void SetValidAggregateFunction(SuperCaseView caseView)
        {
            ValidAggregateFunctions = OperatorRegressionPredictorV1.GetValidAggregateFunction(caseView);
        }

        void SetValidDependentAttributeNames(SuperCaseView caseView)
        {
            ValidDependentAttributeNames = OperatorRegressionPredictorV1.GetValidDependantAttributeName(caseView);
        }

        void SetValidInputAttributeNames(SuperCaseView caseView)
        {
            ValidInputAttributeNames = OperatorRegressionPredictorV1.GetValidInputAttributeNames(caseView);
        }

        void SaveOperator()
        {
            // Both the live object and its string form are written, so the wrapper's Settings
            // always matches the latest edit.
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        async Task HandleOnFilterListChanged(SuperFilterList args)
        {
            try
            {
                // The incoming list replaces the editor's list and the operator's list in one
                // step, so both refer to the same instance afterwards.
                FilterList = args;
                Operator.FilterList = FilterList;

                SaveOperator();
                await AutoGenerateTitle();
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
                // A missing event or value clears the name to null instead of storing an empty
                // string.
                if (args != null && args.Value != null)
                {
                    Operator.NewAttributeName = args.Value.ToString();
                }
                else
                {
                    Operator.NewAttributeName = null;
                }

                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        async Task HandleOnAlgorithmNameChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    Operator.AlgorithmName = args.Value.ToString();
                }
                else
                {
                    Operator.AlgorithmName = null;
                }

                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        async Task HandleOnInputAttributeNamesChanged(string[] args)
        {
            try
            {
                // The array is stored as passed, so later changes to that array would show through
                // the operator.
                Operator.InputAttributeNames = args;

                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        async Task HandleOnDependantAttributeNameChanged(string args)
        {
            try
            {
                // Set and rendered before the dependent attribute changes; Task.Delay(1) yields so
                // the render can run before the update continues.
                RefreshMinValAttributeName = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                Operator.DependantAttributeName = args;

                // Prevents the minimum-value attribute from naming the dependent attribute: with
                // both set to "Price", choosing "Price" as dependent clears the minimum-value
                // attribute to null.
                if (Operator.DependantAttributeName == Operator.MinimumValueAttributeName)
                {
                    Operator.MinimumValueAttributeName = null;
                }

                SaveOperator();
                await AutoGenerateTitle();

                // Reset and rendered again only after the operator is saved, so the second render
                // sees the final attribute values.
                RefreshMinValAttributeName = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        async Task HandleOnMinValueAttributeNameChanged(string args)
        {
            try
            {
                Operator.MinimumValueAttributeName = args;

                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        async Task HandleOnAggregateFunctionChanged(string args)
        {
            try
            {
                // Enum.TryParse is case-sensitive by default and also accepts numeric strings;
                // text that does not parse leaves the function unchanged and skips saving.
                if (Enum.TryParse(args, out EnumAggregateFunction aggregateFunction))
                {
                    Operator.AggregateFunction = aggregateFunction;

                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        async Task HandleOnMinimumCasesChanged(ChangeEventArgs args)
        {
            try
            {
                // Input such as "abc" or an empty box fails int.TryParse, so MinimumCases keeps
                // its old value and nothing is saved; "12" sets it to 12.
                if (args != null && args.Value != null && int.TryParse(args.Value.ToString(), out int value))
                {
                    Operator.MinimumCases = value;

                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        async Task HandleOnMaximumCasesChanged(ChangeEventArgs args)
        {
            try
            {
                // Same rule as the minimum: unparsable text is ignored without saving. No check
                // against MinimumCases is made here; that is left to the validator.
                if (args != null && args.Value != null && int.TryParse(args.Value.ToString(), out int value))
                {
                    Operator.MaximumCases = value;

                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        async Task HandleOnMinValueConstantChanged(ChangeEventArgs args)
        {
            try
            {
                // double.TryParse uses the current culture, so whether "1,5" or "1.5" reads as one
                // and a half depends on the user's locale.
                if (args != null && args.Value != null && double.TryParse(args.Value.ToString(), out double value))
                {
                    Operator.MinValueConstant = value;

                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        async Task HandleOnMinValueFactorChanged(ChangeEventArgs args)
        {
            try
            {
                // Unparsable input leaves MinValueFactor and the saved settings untouched, as with
                // the constant above.
                if (args != null && args.Value != null && double.TryParse(args.Value.ToString(), out double value))
                {
                    Operator.MinValueFactor = value;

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
