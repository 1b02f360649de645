/*
 * Validates a FilterValueFrequency. A column name is required and ThresholdType must be a defined
 * enum value; CompareThreshold must lie in 0 to 1 for Percent (the message scales it, so 1.5 reads
 * 150) or be non-negative for Count.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Filter.Frequency;

namespace valdetor.FilterViews.Frequency
{
    public class FilterValueFrequencyValidator : AbstractValidator<FilterValueFrequency>
    {
        public FilterValueFrequencyValidator()
        {
            RuleFor(f => f.ColumnName).NotNull().NotEmpty();
            RuleFor(f => f.ThresholdType).IsInEnum();
            RuleFor(f => f.CompareThreshold)
                .InclusiveBetween(0, 1)
                .When(f => f.ThresholdType == ThresholdTypeEnum.Percent)
                .WithMessage(f => $"'Compare Threshold' must be between 0 and 100. You entered {f.CompareThreshold * 100}.");
            RuleFor(f => f.CompareThreshold)
                .GreaterThanOrEqualTo(0)
                .When(f => f.ThresholdType == ThresholdTypeEnum.Count);
        }
    }
}
