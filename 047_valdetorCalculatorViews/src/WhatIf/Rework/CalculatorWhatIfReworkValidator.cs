/*
 * Checks a CalculatorWhatIfRework through FluentValidation rules that are registered in the
 * constructor.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Calculators.WhatIf;

namespace valdetor.CalculatorViews.WhatIf.Rework
{
    public class CalculatorWhatIfReworkValidator : AbstractValidator<CalculatorWhatIfRework>
    {
        public CalculatorWhatIfReworkValidator()
        {
            // Both bounds are inclusive, so 3 and 36 pass while 2 and 37 fail.
            RuleFor(c => c.NumberOfMonth).GreaterThanOrEqualTo(3).LessThanOrEqualTo(36);
        }
    }
}
