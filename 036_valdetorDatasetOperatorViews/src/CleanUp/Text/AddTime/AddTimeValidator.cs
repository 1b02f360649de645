/*
 * Requires the add type and the add value to be non-empty. For these value-type properties,
 * NotEmpty fails on the type's default, so an AddValue of 0 is rejected. RuleLevelCascadeMode Stop
 * ends each rule at its first failure.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.CleanUp.Text.AddTime
{
    /// <summary>
    /// Validator for the add time operator
    /// </summary>
    internal class AddTimeValidator : AbstractValidator<OperatorAddTime>
    {
        public AddTimeValidator()
        {
            RuleLevelCascadeMode = CascadeMode.Stop;
            RuleFor(f => f.AddType)
                .NotEmpty();

            RuleFor(f => f.AddValue)
                .NotEmpty();
        }
    }
}
