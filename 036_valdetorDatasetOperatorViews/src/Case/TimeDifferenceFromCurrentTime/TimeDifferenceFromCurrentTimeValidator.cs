/*
 * Defines the checks that ValidateInputSettings runs on the operator. AttributeName and
 * NewAttributeName must be non-null and non-empty, and DurationType must be non-null.
 * CascadeMode.Stop ends each property's chain at its first failure, so each property reports at
 * most one message.
 */
using FluentValidation;
using FluentValidation.Results;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.Case.TimeDifferenceFromCurrentTime
{
    internal class TimeDifferenceFromCurrentTimeValidator : AbstractValidator<OperatorTimeDifferenceFromCurrentTime>
    {
        /// <summary>
        /// Rules in the Validation of the Operator.
        /// </summary>
        public TimeDifferenceFromCurrentTimeValidator()
        {
            RuleFor(f => f.AttributeName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.DurationType).Cascade(CascadeMode.Stop).NotNull();
            RuleFor(f => f.NewAttributeName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
        }
    }
}
