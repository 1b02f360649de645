/*
 * Holds a column name and which of its filter values are selected.
 */
using System.Collections.Generic;

namespace valdetor.Studio.Blazor.Grid.DataTable
{
  internal class DataColumnFilter
  {
    public string ColumnName { get; set; }
    public Dictionary<ColumnFilterValue, bool> Filters { get; set; }
  }
}
