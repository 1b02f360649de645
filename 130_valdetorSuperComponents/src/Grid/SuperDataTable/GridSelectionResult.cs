/*
 * Bundles one selection on DataTable-backed grid data: the chosen value with its DataRow and
 * DataColumn, plus the selection mode, mouse event and cell size.
 */
using System.Data;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Super.Components.Grid.SuperDataTable
{
	public class GridSelectionResult
	{
		public object Value { get; set; }
		public GridSelectionMode SelectionMode { get; set; }
		public DataRow Row { get; set; }
		public DataColumn Column { get; set; }
		public MouseEventArgs MouseArgs { get; set; }
		public double CellSize { get; set; }
	}
}
