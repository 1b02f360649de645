/*
 * Holds, per column name, the CSS classes a frozen column applies to its header cell and its body
 * cells.
 */
namespace valdetor.Super.Components.Grid.SuperDataTable
{
	public class SuperDataTableFreezeColumnStyle
	{
		public string ColumnName { get; set; }
		public string ColumnHeaderStyle { get; set; }
		public string ColumnCellStyle { get; set; }
	}
}
