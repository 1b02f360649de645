/*
 * Declares no rules, so FluentValidation reports every closed-case operator as valid.
 */
namespace valdetor.DatasetOperatorViews.Case.Logical;
using FluentValidation;
using valdetor.Engine.DatasetOperators.Attribute;

class CaseClosedValidator : AbstractValidator<OperatorCaseClosed>
{
}
