/*
 * Holds display choices; the generic display writes SelectedTable when the user switches tables.
 */
namespace valdetor.CalculatorViews.Generic;

public class CalculatorGenericDisplaySettings
{
    public string SelectedTable { get; set; }
    public string SortedColumn { get; set; }
    public bool IsAsc { get; set; }
}
