/*
 * Editor for the rework what-if calculator: SetDefaultValues builds a new calculator and
 * validator, copies the four stored settings from the existing block in edit mode, and validates.
 * ValidateInputSettings reports validity to the parent through NotifyParent and routes exceptions
 * to RaiseException. GetParameters exposes only the month count of a matching block.
 */
using FluentValidation;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.WhatIf;
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.CalculatorViews.WhatIf.Rework
{
    public partial class CalculatorWhatIfReworkEditor : ValdetorCalculatorEditorBase
    {
        public CalculatorWhatIfRework Calculator { get; set; }

        private CalculatorWhatIfReworkValidator CalculatorValidator { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                // Calculator is created inside SetDefaultValues, so this call must come before
                // anything reads it; any exception, including one raised while validating, goes to
                // RaiseException.
                SetDefaultValues(EditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            // Each call replaces the calculator and validator, so calling this again discards any
            // edits made since.
            Calculator = new CalculatorWhatIfRework();
            CalculatorValidator = new CalculatorWhatIfReworkValidator();
            if (EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
            {
                var exsistingCalculator = (EditorWrapper.ExistingBlock as CalculatorBlock).Calculator as CalculatorWhatIfRework;

                Calculator.AverageChangeTime = exsistingCalculator.AverageChangeTime;
                Calculator.AverageSalary = exsistingCalculator.AverageSalary;
                Calculator.ReductionPercent = exsistingCalculator.ReductionPercent;
                Calculator.NumberOfMonth = exsistingCalculator.NumberOfMonth;
            }
            ValidateInputSettings();
        }

        public override Task AutoGenerateTitle()
        {
            // Completes immediately; no title is generated.
            return Task.CompletedTask;
        }

        public override void ValidateInputSettings()
        {
            try
            {
                var result = CalculatorValidator.Validate(Calculator);
                // Messages are only set when validation fails; NotifyParent receives the flag
                // either way.
                if (!result.IsValid)
                {
                    ValidationErrorMessages = result.Errors.Select(failure => failure.ErrorMessage).ToList();
                }
                NotifyParent(result.IsValid);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override object GetCalculator()
        {
            return Calculator;
        }

        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            // Only the month count is reported; unlike the variant editor, a non-matching block
            // yields null rather than an empty map, so callers must handle null.
            if (block is CalculatorBlock blocktype && blocktype.Calculator is CalculatorWhatIfRework calculator)
            {
                return new Dictionary<string, object>
                {
                    { "Number of Months", calculator.NumberOfMonth }
                };
            }
            return null;
        }
    }
}
