/*
 * Checks an OperatorDurationCategorization before use: both attribute names must be present, and
 * the durations must run Fast ≤ Normal ≤ Slow, with each duration checked against the other two.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.Case.DurationCategorization {
	internal class DurationCategorizationValidator : AbstractValidator<OperatorDurationCategorization> {

		public DurationCategorizationValidator () {
			RuleFor ( f => f.NewAttributeName).Cascade(CascadeMode.Stop).NotNull().NotEmpty () ;
			RuleFor ( f => f.AttributeName).Cascade(CascadeMode.Stop).NotNull().NotEmpty () ;
			// Cascade Stop ends each property's chain at its first failure, so a null duration
			// reports only the null error; equal durations pass.
			RuleFor ( f => f.FastDuration).Cascade(CascadeMode.Stop).NotNull().LessThanOrEqualTo(o => o.SlowDuration).WithMessage("Fast Duration must be less than Slow Duration").LessThanOrEqualTo(o => o.NormalDuration).WithMessage("Fast Duration must be less than Normal Duration");
			// With Fast 5, Normal 3 and Slow 10, Fast and Normal each report an error and Slow
			// passes.
			RuleFor ( f => f.NormalDuration).Cascade(CascadeMode.Stop).NotNull().GreaterThanOrEqualTo(o => o.FastDuration).WithMessage("Normal Duration must be greater than Fast Duration").LessThanOrEqualTo(o => o.SlowDuration).WithMessage("Normal Duration must be less than Slow Duration");
			RuleFor ( f => f.SlowDuration).Cascade(CascadeMode.Stop).NotNull().GreaterThanOrEqualTo(o => o.FastDuration).WithMessage("Slow Duration must be greater than Fast Duration").GreaterThanOrEqualTo(o => o.NormalDuration).WithMessage("Slow Duration must be greater than Normal Duration");
		}
	}
}
