/*
 * Pairs a raw object value with its display text; both start null.
 */
namespace valdetor.Studio.Blazor.Grid
{
	public class ColumnFilterValue
	{
		public object Value { get; set; } = null;
		public string DisplayValue { get; set; } = null;
	}
}
