/*
 * Pairs a display label with a nullable TimeVariableEnum, so an entry can have a label but no
 * variable; callers set both only through the constructor.
 */
using valdetor.Engine.FilterAndCalculator.Filter.Date;

namespace valdetor.Studio.Blazor.FilterAndCalculatorComponents.FilterPeriod;

public record TimeVariablesPairs
{
	public TimeVariablesPairs(string displayName, TimeVariableEnum? timeVariable)
	{
		DisplayName = displayName;
		TimeVariable = timeVariable;
	}

	public string DisplayName { get; private set; }

	public TimeVariableEnum? TimeVariable { get; private set; }
}
