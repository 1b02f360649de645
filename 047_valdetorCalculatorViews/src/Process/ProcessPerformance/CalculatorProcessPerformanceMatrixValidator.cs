/*
 * FluentValidation rules that reject a calculator unless both the conformance issue attribute and
 * the performance attribute name are non-empty, so null, empty or whitespace-only values fail.
 */
using valdetor.Engine.FilterAndCalculator.Calculators.Process;
using FluentValidation;

namespace  valdetor.CalculatorViews.Process.ProcessPerformance
{
    internal class CalculatorProcessPerformanceMatrixValidator : AbstractValidator<CalculatorProcessPerformanceMatrix>
    {
        public CalculatorProcessPerformanceMatrixValidator()
        {
            RuleFor(r => r.ConformanceIssueAttribute).NotEmpty();
            RuleFor(r => r.PerformanceAttributeName).NotEmpty();
        }
    }
}
