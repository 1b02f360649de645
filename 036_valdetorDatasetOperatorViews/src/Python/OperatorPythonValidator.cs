/*
 * Declares a FluentValidation validator for OperatorPython whose body adds no rules.
 */
using FluentValidation;
using valdetor.Engine.Enrichment.Operators.Python;

namespace valdetor.DatasetOperatorViews.Python
{
    public class OperatorPythonValidator : AbstractValidator<OperatorPython>
    {
    }
}
