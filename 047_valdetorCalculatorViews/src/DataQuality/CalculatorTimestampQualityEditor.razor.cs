/*
 * Blazor editor for a timestamp data-quality calculator. On initialization it builds a fresh
 * calculator and validator, and when editing an existing block it copies that block's four
 * settings into the fresh calculator. Validation runs the FluentValidation rules below and reports
 * pass or fail to the parent through NotifyParent. GetParameters summarizes a block's settings for
 * display, and GetCalculator hands back the edited instance. Exceptions in defaulting, summarizing
 * and validating go to RaiseException rather than propagating.
 */
using FluentValidation;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.DataQuality;
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace valdetor.CalculatorViews.DataQuality
{
    public partial class CalculatorTimestampQualityEditor : ValdetorCalculatorEditorBase
    {
        private CalculatorTimestampQuality Calculator { get; set; }
        private CalculatorTimestampQualityValidator Validator { get; set; }

        protected override void OnInitialized()
        {
            Calculator = new CalculatorTimestampQuality();
            Validator = new CalculatorTimestampQualityValidator();

            // Must run after Calculator is created, since SetDefaultValues writes into it.
            SetDefaultValues(EditorWrapper.CaseView);
        }

        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            try
            {
                if (EditorWrapper.SettingsViewState == valdetor.BlockViews.ESettingsViewState.Edit)
                {
                    // If the existing block does not hold this calculator type, the cast yields
                    // null, the property reads below throw, and the new instance keeps its own
                    // defaults.
                    var originalCalculator = ((CalculatorBlock)EditorWrapper.ExistingBlock).Calculator as CalculatorTimestampQuality;

                    Calculator.CheckFutureTimestamps = originalCalculator.CheckFutureTimestamps;
                    Calculator.CheckDefaultTimestamps = originalCalculator.CheckDefaultTimestamps;
                    Calculator.CheckSameTimestamps = originalCalculator.CheckSameTimestamps;
                    Calculator.MaxRowsToReturn = originalCalculator.MaxRowsToReturn;
                }
            }
            catch (Exception excep)
            {
                RaiseException(excep);
            }
        }

        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            try
            {
                var cBlock = block as CalculatorBlock;
                var calc = cBlock?.Calculator as CalculatorTimestampQuality;
                if (calc != null)
                {
                    // Labels the enabled checks in a fixed order; for example, Future and
                    // Same-Time enabled gives "Future, Same-Time", and none enabled gives an empty
                    // string.
                    var checks = new List<string>();
                    if (calc.CheckFutureTimestamps) checks.Add("Future");
                    if (calc.CheckDefaultTimestamps) checks.Add("Default");
                    if (calc.CheckSameTimestamps) checks.Add("Same-Time");

                    return new Dictionary<string, object>
                   {
                       { "Checks", string.Join(", ", checks) },
                       { "Max Rows", calc.MaxRowsToReturn }
                   };
                }
            }
            catch (Exception excep)
            {
                RaiseException(excep);
            }
            // Reached when the block is not a calculator block of this type or when an exception
            // was raised, so callers get null instead of a dictionary.
            return null;
        }

        protected override object GetCalculator()
        {
            return Calculator;
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // Reset on every call so messages from an earlier validation do not linger.
                ValidationErrorMessages = new List<string>();
                var result = Validator.Validate(Calculator);
                if (!result.IsValid)
                {
                    ValidationErrorMessages.AddRange(result.Errors.Select(failure => failure.ErrorMessage));
                }
                // Passes true only when no rule failed.
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception excep)
            {
                RaiseException(excep);
            }
        }
    }

    internal class CalculatorTimestampQualityValidator : AbstractValidator<CalculatorTimestampQuality>
    {
        public CalculatorTimestampQualityValidator()
        {
            // Rule on the whole object that fails only when all three checks are off.
            RuleFor(r => r).Must(r => r.CheckFutureTimestamps || r.CheckDefaultTimestamps || r.CheckSameTimestamps)
                .WithMessage("At least one timestamp check must be enabled");
            // Accepts 1 through 5000 inclusive, so 0 or 5001 fail.
            RuleFor(r => r.MaxRowsToReturn).Must(r => r > 0 && r <= 5000).WithMessage("Max Rows should be between 1 and 5000");
        }
    }
}
