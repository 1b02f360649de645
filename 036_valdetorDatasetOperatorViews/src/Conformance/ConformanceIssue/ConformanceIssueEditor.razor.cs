/*
 * Edits a conformance-issue operator made of a rule name, a rule group name, a severity, a
 * control-flow flag and a filter list. Setup builds the validator and the operator, creating a new
 * operator when the wrapper holds none of this type. It also builds a separate filter list, filled
 * from the operator's settings text. Each change handler writes one field and calls SaveOperator,
 * which copies the filter list onto the operator and pushes the object and its serialized settings
 * to the wrapper before the title is regenerated. Ready becomes true only after the first render,
 * and ValidateInputSettings tells the parent whether the validator found no errors.
 */
using FluentValidation;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Types;
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatasetOperatorViews.Conformance.ConformanceIssue
{
    public partial class ConformanceIssueEditor : ValdetorDatasetOperatorEditorBase
    {
        private valdetor.Engine.Enrichment.OperatorConformanceIssue Operator { get; set; }
        public SuperFilterList FilterList { get; private set; }
        private ConformanceIssueValidator Validator { get; set; }
        public bool Ready { get; private set; }
        public string GroupName { get; set; }
        public string RuleName { get; set; }

        protected override void OnInitialized()
        {
            try
            {

                // An exception during setup is handed to RaiseException rather than leaving
                // OnInitialized.
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (System.Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void SetDefaultValuesOnInitialized(valdetor.Engine.Model.Super.SuperCaseView caseView)
        {
            Validator = new ConformanceIssueValidator();

            Operator = DatasetOperatorEditorWrapper.Operator as valdetor.Engine.Enrichment.OperatorConformanceIssue;
            // FilterList always starts empty and is the object the editor changes; it reaches the
            // operator only in SaveOperator.
            FilterList = new SuperFilterList();

            // Covers a wrapper holding nothing or another operator type, so the handlers below
            // have an operator to write into.
            if (Operator == null)
                Operator = new valdetor.Engine.Enrichment.OperatorConformanceIssue();

            // The settings text is loaded only when the operator already has a filter list;
            // otherwise FilterList stays empty, and the validator rejects it until a filter is
            // added.
            if (Operator.FilterList != null)
                FilterList.LoadSettingsFromText(Operator.FilterListSettings);
        }

        protected async override Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Ready is set after the first render and shown through the re-render queued
                // below.
                Ready = true;

                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // A new list replaces the earlier messages instead of clearing them in place.
                ValidationErrorMessages = new List<string>();
                var ValidationErrors = Validator.Validate(Operator);
                if (!ValidationErrors.IsValid)
                {
                    ValidationErrorMessages.AddRange(ValidationErrors.Errors.Select(failure => failure.ErrorMessage));
                }
                NotifyParent(!ValidationErrorMessages.Any());

            }
            catch (System.Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void SaveOperator()
        {
            // Copying the editor's list before serializing makes the saved settings include the
            // latest filters.
            Operator.FilterList = FilterList;
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        private async Task HandleOnFilterListChanged(SuperFilterList filterList)
        {
            try
            {
                // Replacing the editor's reference means saves made later by other handlers also
                // carry this list.
                FilterList = filterList;
                var filterCount = FilterList.List.Count;
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (System.Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async Task HandleOnRuleNameChanged(ChangeEventArgs args)
        {
            try
            {
                // A null event or value leaves the rule name unchanged and saves nothing;
                // interpolation turns the value into text.
                if (args != null && args.Value != null)
                {
                    Operator.RuleName = $"{args.Value}";
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (System.Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async Task HandleOnRuleGroupNameChanged(ChangeEventArgs args)
        {
            try
            {
                // Same guard as the rule name: nothing is written or saved without a value.
                if (args != null && args.Value != null)
                {
                    Operator.RuleGroupName = $"{args.Value}";
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (System.Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async Task HandleOnSeverityChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    SeverityEnum selectedSeverity;
                    // TryParse accepts an enum member name or a numeric string such as "2"; text
                    // that fails to parse leaves the severity and the saved settings untouched.
                    if (System.Enum.TryParse($"{args.Value}", out selectedSeverity))
                    {
                        Operator.Severity = selectedSeverity;
                        SaveOperator();
                        await AutoGenerateTitle();
                    }
                }
            }
            catch (System.Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async void HandleOnControlFlowIssueChanged(ChangeEventArgs args)
        {
            try
            {
                // A null event resets the flag to false; a value that is not a boxed bool throws
                // in the cast and goes to RaiseException before anything is saved.
                if (args != null)
                {
                    Operator.ControlFlowIssue = (bool)args.Value;
                }
                else
                {
                    Operator.ControlFlowIssue = false;
                }

                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (System.Exception ex)
            {
                RaiseException(ex);
            }
        }
    }
}
