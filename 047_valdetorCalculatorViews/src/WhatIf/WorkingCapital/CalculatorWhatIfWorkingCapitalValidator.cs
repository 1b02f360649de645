/*
 * Accepts a working-capital what-if calculator only when NumberOfMonth lies from 3 through 36,
 * inclusive.
 */
using FluentValidation;

using valdetor.Engine.FilterAndCalculator.Calculators.WhatIf;

namespace valdetor.CalculatorViews.WhatIf.WorkingCapital
{
    public class CalculatorWhatIfWorkingCapitalValidator: AbstractValidator<CalculatorWhatIfWorkingCapital>
    {
        public CalculatorWhatIfWorkingCapitalValidator()
        {
            RuleFor(c => c.NumberOfMonth).GreaterThanOrEqualTo(3).LessThanOrEqualTo(36);
        }
    }
}
