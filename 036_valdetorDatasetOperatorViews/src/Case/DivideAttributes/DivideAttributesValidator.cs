/*
 * Validates the divide operator: numerator column, denominator column and new attribute name must
 * each be non-empty, and CascadeMode.Stop ends each property's rule chain at its first failure.
 */
using FluentValidation;
using valdetor.Engine.Enrichment.Operators.Case.Math;

namespace valdetor.DatasetOperatorViews.Case.DivideAttributes
{
    /// <inheritdoc />
    internal class DivideAttributesValidator : AbstractValidator<OperatorDivideAtributes>
    {
        public DivideAttributesValidator()
        {
            this.RuleFor( d => d.NumeratorColumnName ).Cascade( CascadeMode.Stop ).NotEmpty();
            this.RuleFor( d => d.DenominatorColumnName ).Cascade( CascadeMode.Stop ).NotEmpty();
            this.RuleFor( d => d.NewAttributeName ).Cascade( CascadeMode.Stop ).NotEmpty();
        }
    }
}
