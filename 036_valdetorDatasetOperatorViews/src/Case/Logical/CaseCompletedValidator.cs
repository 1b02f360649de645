/*
 * Has no rules, so every case-completed operator passes validation.
 */
namespace valdetor.DatasetOperatorViews.Case.Logical;
using FluentValidation;
using valdetor.Engine.DatasetOperators.Attribute;

class CaseCompletedValidator : AbstractValidator<OperatorCaseCompleted>
{
}
