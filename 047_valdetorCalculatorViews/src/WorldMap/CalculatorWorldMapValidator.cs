using System.Linq;
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Calculator.Maps;
using valdetor.Engine.SuperMath;

namespace valdetor.CalculatorViews.WorldMap;

/// <summary>
/// Validator class to validate an instance of the <see cref="CalculatorWorldMap"/> class.
/// </summary>
public class CalculatorWorldMapValidator : AbstractValidator<CalculatorWorldMap>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CalculatorWorldMapValidator"/> class.
    /// </summary>
    public CalculatorWorldMapValidator()
    {
        // Each rule stops at its first failure.
        RuleLevelCascadeMode = CascadeMode.Stop;

        RuleFor( f => f.LatitudeAttribute ).NotEmpty();
        RuleFor( f => f.LongitudeAttribute ).NotEmpty();
        RuleFor( f => f.SelectedMapLevel ).NotEmpty();

        // NotEmpty also rejects an enum's default value.
        RuleFor( f => f.Function )
            .NotEmpty();

        // Count needs no value field; other aggregates do.
        When( f => f.Function != EnumAggregateFunction.Count, () =>
        {
            RuleFor( f => f.ValueAttribute )
                .NotEmpty();
        } );

        // Duration type is required only once a value field is set.
        When( f => f.ValueAttribute != null, () =>
        {
            RuleFor( f => f.TimespanAggregateDurationType )
                .NotEmpty();
        } );
    }
}
