/*
 * Validates regression predictor settings: it requires both names, positive case limits, a minimum
 * no greater than the maximum, and MinValueFactor of at least 1.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.Case.RegressionPredictor;

internal class RegressionPredictorValidator : AbstractValidator<OperatorRegressionPredictorV1>
    {
        public RegressionPredictorValidator()
        {
            // Each rule stops at its first failing check, so a null name reports only the NotNull
            // failure.
            this.RuleLevelCascadeMode = CascadeMode.Stop;

            RuleFor(x => x.NewAttributeName).NotNull().NotEmpty();
            RuleFor(x => x.DependantAttributeName).NotNull().NotEmpty();
            RuleFor(x => x.MinimumCases).GreaterThan(0);
            RuleFor(x => x.MaximumCases).GreaterThan(0);
            // For example, minimum 10 and maximum 5 fails with this message, while 5 and 5 passes.
            RuleFor(x => new
            {
                x.MinimumCases,
                x.MaximumCases
            }).Must(x => x.MinimumCases <= x.MaximumCases).WithMessage("Minimum Cases must be less than or equal to Maximum Cases");

            RuleFor(x => x.MinValueFactor).GreaterThanOrEqualTo(1);
        }
    }
