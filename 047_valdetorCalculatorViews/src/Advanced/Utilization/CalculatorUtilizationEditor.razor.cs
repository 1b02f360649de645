/*
 * Edits the settings of a utilization calculator: picking the attribute it groups by, checking
 * that choice, and summarizing it for display. SetDefaultValues runs at initialization. It builds
 * a fresh calculator, lists the attribute columns the case view allows, and in edit mode copies
 * the attribute from the existing block. Validation uses a FluentValidation rule that requires an
 * attribute, and reports the result to the parent editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Calculators.Advanced;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Blazor.FilterAndCalculatorComponents;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;

namespace valdetor.CalculatorViews.Advanced.Utilization
{
    public partial class CalculatorUtilizationEditor : ValdetorCalculatorEditorBase
    {
        public CalculatorUtilization Calculator { get; private set; }

        internal CalculatorUtilizationValidator Validator { get; private set; }

        public List<SuperColumn> ValidAttributeNames { get; private set; }

        protected override void OnInitialized()
        {
            SetDefaultValues(EditorWrapper.CaseView);
        }

        /// <summary>
        /// No title is generated. The returned task is already complete.
        /// </summary>
        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            try
            {
                Calculator = new CalculatorUtilization();
                Validator = new CalculatorUtilizationValidator();

                // These are the case-view columns that the calculator accepts as attributes, used
                // as the choices offered.
                ValidAttributeNames = CalculatorUtilization.GetValidAttributeSuperColumns(caseView).ToList();

                // Only AttributeName is copied from the existing block. The rest of the new
                // calculator keeps its default values.
                if (EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
                {
                    CalculatorUtilization eventsCountExisting = (EditorWrapper.ExistingBlock as CalculatorBlock).Calculator as CalculatorUtilization;

                    Calculator.AttributeName = eventsCountExisting.AttributeName;
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        /// <summary>
        /// The message list is rebuilt on each call, so old errors do not carry over. The parent is
        /// told the settings are valid only when no message was collected.
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                ValidationErrorMessages = new List<string>();

                var result = Validator.Validate(Calculator);

                if (!result.IsValid)
                {
                    ValidationErrorMessages.AddRange(result.Errors.Select(failure => failure.ErrorMessage));
                }

                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        protected override object GetCalculator()
        {
            return Calculator;
        }

        /// <summary>
        /// Returns an empty dictionary when the block holds no utilization calculator. It also
        /// returns an empty one when the cast throws.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            try
            {
                CalculatorUtilization utilization = (block as CalculatorBlock).Calculator as CalculatorUtilization;

                if (utilization != null)
                {
                    return new Dictionary<string, object>()
                    {
                        { "Attribute Name", GetAttributeDisplayName(utilization.AttributeName, block) }
                    };
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
            return new Dictionary<string, object>();
        }
    }

    /// <summary>
    /// Rejects a calculator whose AttributeName is null.
    /// </summary>
    internal class CalculatorUtilizationValidator : AbstractValidator<CalculatorUtilization>
    {
        public CalculatorUtilizationValidator()
        {
            RuleFor(f => f.AttributeName).NotNull();
        }
    }
}
