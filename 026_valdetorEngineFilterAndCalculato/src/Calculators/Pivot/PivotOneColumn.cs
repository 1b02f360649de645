/*
 * One record's category and value, keyed by its record identifier.
 */
namespace valdetor.Engine.FilterAndCalculator.Calculators.Pivot
{
	public class PivotOneColumn
	{
		public string RecordId { get; set; }
		public object Category { get; set; }
		public object Value { get; set; }
	}
}
