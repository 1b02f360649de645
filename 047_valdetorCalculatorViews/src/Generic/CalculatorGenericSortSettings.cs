/*
 * Shape of the SortBy entry; a SortOrder of 1 means ascending, and any other value means
 * descending.
 */
namespace valdetor.CalculatorViews.Generic;

public class CalculatorGenericSortSettings
{
	public string ColumnName { get; set; }
	public int SortOrder{ get; set; }
}
