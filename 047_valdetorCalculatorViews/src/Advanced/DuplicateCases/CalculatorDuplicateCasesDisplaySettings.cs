
/*
 * Plain settings holder for a selected table name, a sorted column name and an ascending flag.
 */
namespace valdetor.CalculatorViews.Advanced.DuplicateCases
{
	internal class CalculatorDuplicateCasesDisplaySettings
	{
		public string SelectedTable { get; set; }
		public string SortedColumn { get; set; }
		public bool  IsAsc { get; set; }
	}
}
