/*
 * Pairs a DataColumn with a single filter value to apply to it.
 */
using System.Data;

namespace valdetor.Super.Components.Grid.SuperDataTable
{
	public class GridFilterResult
	{
		public DataColumn Column { get; set; }
		public object Value { get; set; }
	}
}
