/*
 * Edits the settings of a duplicate-events calculator: whether a timestamp is included and how
 * many rows to return. On initialization it creates a fresh working calculator and, in edit mode,
 * copies those two values from the existing block's calculator. ValidateInputSettings runs the
 * FluentValidation rules on the working calculator, collects their messages and tells the parent
 * whether the settings are valid. GetCalculator hands that working instance to the base class, and
 * GetParameters renders any block's settings as labelled values.
 */
using FluentValidation;
using FluentValidation.Results;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.DataQuality;
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.CalculatorViews.DataQuality
{
    public partial class CalculatorDuplicateEventsEditor : ValdetorCalculatorEditorBase
    {
        CalculatorDuplicateEvents Calculator { get; set; }

        CalculatorDuplicateEventsValidator Validator { get; set; }

        protected override void OnInitialized()
        {
            Calculator = new CalculatorDuplicateEvents();
            Validator = new CalculatorDuplicateEventsValidator();
            SetDefaultValues(EditorWrapper.CaseView);
        }

        /// <summary>
        /// No title is generated for this calculator.
        /// </summary>
        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            try
            {
                if (EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
                {
                    // In edit mode the existing block must be a CalculatorBlock holding this
                    // calculator type; otherwise the property access throws and the error goes to
                    // RaiseException.
                    CalculatorDuplicateEvents calculator = (EditorWrapper.ExistingBlock as CalculatorBlock).Calculator as CalculatorDuplicateEvents;
                    Calculator.IncludeTimestamp = calculator.IncludeTimestamp;
                    Calculator.MaxRowsToReturn = calculator.MaxRowsToReturn;
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            try
            {
                var calculator = (block as CalculatorBlock)?.Calculator as CalculatorDuplicateEvents;
                if (calculator != null)
                {
                    // For example, IncludeTimestamp true and MaxRowsToReturn 100 give "Include
                    // Timestamp" = "Yes" and "Max Rows" = 100.
                    return new Dictionary<string, object>()
                    {
                        { "Include Timestamp", calculator.IncludeTimestamp ? "Yes" : "No" },
                        { "Max Rows", calculator.MaxRowsToReturn }
                    };
                }
            }
            catch(Exception error)
            {
                RaiseException(error);
            }
            // Null is returned when the block holds another calculator type or an error occurred.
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
                // The list is recreated on each call so that messages from earlier validations do
                // not accumulate.
                ValidationErrorMessages = new List<string>();
                ValidationResult result = Validator.Validate(Calculator);
                if (!result.IsValid)
                {
                    ValidationErrorMessages.AddRange(result.Errors.Select(failure => failure.ErrorMessage));
                }

                // The parent receives true only when no validation messages were collected.
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }
    }

    internal class CalculatorDuplicateEventsValidator : AbstractValidator<CalculatorDuplicateEvents>
    {
        public CalculatorDuplicateEventsValidator()
        {
            // Both bounds are inclusive: 1 and 5000 pass, while 0 and 5001 fail.
            RuleFor(r => r.MaxRowsToReturn)
                .Must(r => r > 0 && r <= 5000)
                .WithMessage("Max Rows should be between 1 and 5000");
        }
    }
}
