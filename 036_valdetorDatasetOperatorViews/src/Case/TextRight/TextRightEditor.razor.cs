/*
 * Backs a Blazor editor for an OperatorTextRight. On initialization it takes the operator from the
 * shared wrapper, or a new one, fills the attribute-name choices from the case view, and writes
 * the operator and its serialized settings straight back to the wrapper. ValidateInputSettings
 * saves again, runs the TextRightValidator rules and reports success to the parent only when no
 * message arises. Exceptions on both paths go to RaiseException instead of propagating.
 */
using System.Collections.Generic;
using System.Linq;
using FluentValidation;
using FluentValidation.Results;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Model.Super;
using Microsoft.AspNetCore.Components;

namespace valdetor.DatasetOperatorViews.Case.TextRight
{
    public partial class TextRightEditor : ValdetorDatasetOperatorEditorBase
    {
        private OperatorTextRight Operator { get; set; }

        private TextRightValidator Validator { get; set; }

        public List<string> ValidAttributeNames { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                Validator = new TextRightValidator();
                // The cast yields null when the wrapper holds no operator or one of another type,
                // and a new default operator takes its place; this must happen before the defaults
                // are set, because SaveOperator dereferences Operator.
                Operator = DatasetOperatorEditorWrapper.Operator as OperatorTextRight ?? new OperatorTextRight();
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (System.Exception except)
            {
                RaiseException(except);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            // Set the valid attribute names based on the case view
            ValidAttributeNames = OperatorTextRight.GetValidAttributeName(caseView).ToList();

            // Ensure settings are saved with defaults
            SaveOperator();
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // Save current state
                SaveOperator();

                // A fresh list on each run, so messages from an earlier validation do not linger.
                ValidationErrorMessages = new List<string>();
                var validationResult = Validator.Validate(Operator);
                if (!validationResult.IsValid)
                {
                    ValidationErrorMessages.AddRange(validationResult.Errors.Select(failure => failure.ErrorMessage));
                }

                // True only when the list is empty; for example, an empty ColumnName together with
                // Length 0 gives two messages and false.
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (System.Exception except)
            {
                RaiseException(except);
            }
        }

        private void SaveOperator()
        {
            // Update the wrapper with current Operator state
            DatasetOperatorEditorWrapper.Operator = Operator;
            // The object and its string form are both stored on every save, which keeps them in
            // step.
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }
    }

    internal class TextRightValidator : AbstractValidator<OperatorTextRight>
    {
        /// <summary>
        /// CascadeMode.Stop ends each property's chain at its first failure, so a null Length
        /// reports only the NotNull message and not GreaterThanOrEqualTo as well.
        /// </summary>
        public TextRightValidator()
        {
            // Validate ColumnName is not empty
            RuleFor(f => f.ColumnName).Cascade(CascadeMode.Stop).NotEmpty();

            // Validate Length is greater than 0
            RuleFor(f => f.Length).Cascade(CascadeMode.Stop).NotNull().GreaterThanOrEqualTo(1);

            // Validate NewAttributeName is not empty
            RuleFor(f => f.NewAttributeName).Cascade(CascadeMode.Stop).NotEmpty();
        }
    }
}
