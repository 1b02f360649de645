/*
 * Picks cell or row selection in the data grid; Cell is the zero default.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator;

namespace valdetor.Studio.Shared.Pages.Dataset.DataGrid
{
    /// <summary>
    /// Grid selection mode
    /// </summary>
    public enum GridSelectionMode
    {
        Cell,
        Row
    }
}
