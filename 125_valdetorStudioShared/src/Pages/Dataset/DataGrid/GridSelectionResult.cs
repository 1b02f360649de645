/*
 * Bundles a grid selection's value and mode with the DataRow and DataColumn it came from.
 */
using System.Data;

namespace valdetor.Studio.Shared.Pages.Dataset.DataGrid
{
    public class GridSelectionResult
    {
        public object Value { get; set; }

        public GridSelectionMode SelectionMode { get; set; }

        public DataRow Row { get; set; }

        public DataColumn Column { get; set; }
    }
}
