/*
 * Aggregation choices numbered from 1, so default value 0 is unnamed.
 */
namespace valdetor.Engine.DatasetOperators.Attribute
{
	public enum CalculationMethod
	{
		First = 1,
		Latest = 2,
		Sum = 3,
		Average = 4,
		Max = 5,
		Min = 6,
	}
}
