/*
 * Checks CalculatorBpmn settings: Eta and Ebsilon must each lie between 0 and 1 with both ends
 * allowed, and errors name them "Edge Frequency" and "Concurrency".
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Calculator.BPMN;

namespace valdetor.CalculatorViews.Bpmn;

public class CalculatorBpmnValidator
    : AbstractValidator<CalculatorBpmn>
{
    public CalculatorBpmnValidator()
    {
        RuleFor(c => c.Eta).InclusiveBetween(0.00, 1.00).WithName("Edge Frequency");
        RuleFor(c => c.Ebsilon).InclusiveBetween(0.00, 1.00).WithName("Concurrency");
    }
}
