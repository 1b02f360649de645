/*
 * FluentValidation rules for a performance category operator: both attribute names must be
 * present, and the three durations must be non-null and ordered fast ≤ normal ≤ slow.
 */
using valdetor.Engine.Enrichment.Operators.Performance;
using FluentValidation;

namespace valdetor.DatasetOperatorViews.Performance.PerformanceFilterCategory
{
    internal class PerformanceFilterCategoryValidator : AbstractValidator<OperatorPerformanceFilterCategory>
    {
        public PerformanceFilterCategoryValidator()
        {
            // CascadeMode.Stop ends a property's chain at its first failure, so a null name
            // reports only the NotNull error.
            RuleFor(f => f.NewAttributeName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.AttributeName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            // Each ordering is checked from both sides: fast 10, normal 5, slow 20 fails on
            // FastDuration and NormalDuration alike, while equal durations pass because the
            // comparisons are inclusive.
            RuleFor(f => f.FastDuration).Cascade(CascadeMode.Stop).NotNull()
                .LessThanOrEqualTo(o => o.SlowDuration).WithMessage("Fast Duration must be less than Slow Duration")
                .LessThanOrEqualTo(o => o.NormalDuration).WithMessage("Fast Duration must be less than Normal Duration");
            RuleFor(f => f.NormalDuration).Cascade(CascadeMode.Stop).NotNull()
                .GreaterThanOrEqualTo(o => o.FastDuration).WithMessage("Normal Duration must be greater than Fast Duration")
                .LessThanOrEqualTo(o => o.SlowDuration).WithMessage("Normal Duration must be less than Slow Duration");
            RuleFor(f => f.SlowDuration).Cascade(CascadeMode.Stop).NotNull()
                .GreaterThanOrEqualTo(o => o.FastDuration).WithMessage("Slow Duration must be greater than Fast Duration")
                .GreaterThanOrEqualTo(o => o.NormalDuration).WithMessage("Slow Duration must be greater than Normal Duration");
        }
    }
}
