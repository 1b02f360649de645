using FluentValidation;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.Case.SubtractCaseAttributes
{
    /// <summary>
    /// Validator object for SubtractCaseAttributes Editor used to validate and display errors and inputs.
    /// </summary>
    internal class SubtractCaseAttributesValidator : AbstractValidator<OperatorSubtractCaseAtributes>
    {
        /// <summary>
        /// <see cref="SubtractCaseAttributesValidator"/> Constructor used to define the rules of validation.
        /// </summary>
        public SubtractCaseAttributesValidator()
        {
            // Stop cascade means a null name reports only the NotNull message, not a second
            // NotEmpty message as well.
            RuleFor(f => f.ColumnName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.MinusColumnName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.NewAttributeName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            // A null NumberOfDecimals passes this comparison rule, so an empty decimals box is not
            // listed as an error. Only negative numbers fail.
            RuleFor(f => f.NumberOfDecimals)
                .Cascade(CascadeMode.Stop)
                .GreaterThanOrEqualTo(0).WithMessage("Number of Decimals must be greater or equal to 0.");
        }
    }
}
