/*
 * Blazor editor code for a pair performance calculator whose only edited setting is the case
 * percent threshold. The threshold is stored as a fraction but shown and entered as a percentage.
 * OnInitialized builds a fresh calculator and validator, then SetDefaultValues fills it in from
 * the existing block when editing. The input handler writes user changes back into the calculator,
 * and ValidateInputSettings reports validity to the parent. GetParameters renders any block's
 * threshold as percent text.
 */
namespace valdetor.CalculatorViews.Performance
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using valdetor.Engine.Blocks;
    using valdetor.Engine.FilterAndCalculator.Calculator.Performance;
    using valdetor.Engine.Model;
    using valdetor.Engine.Model.Super;
    using valdetor.Engine.SuperMath;
    using valdetor.Types.Formatters;
    using valdetor.BlockViews;
    using valdetor.Blazor.SimpleComponents.Inputs;
    using valdetor.Studio.Helpers;
    using valdetor.Studio.Blazor.Grid;

    public partial class CalculatorPairPerformanceEditor : ValdetorCalculatorEditorBase
    {
        private CalculatorPairPerformance Calculator { get; set; }

        private CalculatorPairPerformanceValidator Validator { get; set; }

        public string CurrentFollowMethod { get; set; }

        public double CasePercentThreshold { get; private set; }

        /// <summary>
        /// Calculator must exist before SetDefaultValues runs, because that method writes into it;
        /// failures go to RaiseException instead of propagating.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                Calculator = new CalculatorPairPerformance();
                Validator = new CalculatorPairPerformanceValidator();
                SetDefaultValues(this.EditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        } // OnInitialized()

        /// <summary>
        /// Add mode keeps the new calculator's own default threshold, while Edit mode copies only
        /// the threshold from the existing block. The cast chain expects that block to be a
        /// CalculatorBlock holding a CalculatorPairPerformance.
        /// </summary>
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            switch (this.EditorWrapper.SettingsViewState)
            {
                case ESettingsViewState.Add:
                    break;
                case ESettingsViewState.Edit:
                    CalculatorPairPerformance existingCalculator = (this.EditorWrapper.ExistingBlock as CalculatorBlock).Calculator as CalculatorPairPerformance;
                    this.Calculator.CasePercentThreshold = existingCalculator.CasePercentThreshold;
                    break;
            }

            // Converts the stored fraction to the percent shown in the input, e.g. 0.25 becomes
            // 25.
            this.CasePercentThreshold = this.Calculator.CasePercentThreshold * 100;
        }

        /// <summary>
        /// The parent is told the settings are valid only when the validator produces no error
        /// messages.
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                var result = Validator.Validate(Calculator);

                this.ValidationErrorMessages = result.Errors.Select(failure => failure.ErrorMessage).ToList();

                if (this.ValidationErrorMessages.Any())
                    NotifyParent(false);
                else
                    NotifyParent(true);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        } // ValidateInputSettings()

        public override Task AutoGenerateTitle()
        {
            // no Title to set
            return Task.CompletedTask;
        }
        protected override object GetCalculator()
        {
            return Calculator;
        }
        /// <summary>
        /// A block that is not a CalculatorBlock with a pair performance calculator yields an empty
        /// dictionary. Otherwise the fraction is shown as a percent with up to two decimals, e.g.
        /// 0.125 gives "12.5" and 0.33333 gives "33.33".
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            var calculatorBlock = block as CalculatorBlock;
            var calc = calculatorBlock?.Calculator as CalculatorPairPerformance;
            if (calc != null)
            {
                return new Dictionary<string, object>{
                { "Case Percent Threshold", (calc.CasePercentThreshold * 100).ToString("0.##") }
                };
            }
            else
            {
                return new Dictionary<string, object>();
            }
        } // GetParameters()

        /// <summary>
        /// Input arrives as a percent and is stored as a fraction, e.g. 40 becomes 0.4. The
        /// editor's own CasePercentThreshold property is not updated here.
        /// </summary>
        public void HandleOnCasePercentThresholdChanged(double args)
        {
            try
            {
                this.Calculator.CasePercentThreshold = args / 100;
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
    }
}
