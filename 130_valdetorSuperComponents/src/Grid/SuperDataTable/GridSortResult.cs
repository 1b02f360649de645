/*
 * Pairs a DataColumn with the GridSortOrder to apply to it.
 */
using System.Data;

namespace valdetor.Super.Components.Grid.SuperDataTable
{
	public class GridSortResult
	{
		public DataColumn Column { get; set; }
		public GridSortOrder SortOrder { get; set; }
	}
}
