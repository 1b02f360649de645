/*
 * Holds settable display state for a two-column pivot view: sort column and direction, chart type,
 * value-axis inversion and displayed grid column.
 */
#nullable enable

namespace valdetor.CalculatorViews.Pivot
{
    public class CalculatorPivotTwoColumnsDisplaySettings
    {
        public string? SortedColumn { get; set; }

        public bool IsAsc { get; set; }

        public PivotChartType SelectedChartType { get; set; }

        public bool IsValueAxisInversed { get; set; }

        public string? GridColumnDisplayed { get; set; }
    }
}
