/*
 * Defines a FluentValidation validator for CalculatorShowData; its constructor registers no rules,
 * so validation reports no errors.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Calculator.Info;

namespace valdetor.CalculatorViews.Info.ShowData
{
    public class CalculatorShowDataValidator: AbstractValidator<CalculatorShowData>
    {
        public CalculatorShowDataValidator()
        {
        }
    }
}
