/*
 * Plain mutable holder for a decision-tree view's sort column, sort direction, selected view and
 * selected display.
 */
using valdetor.BlockViews;

namespace valdetor.CalculatorViews.AI.DecisionTree;

public class CalculatorDecisionTreeDisplaySettings
{
    public string SortedColumn { get; set; }
    public bool IsAsc { get; set; }
    public DecisionTreeViews SelectedView { get; set; }
    public DecisionTreeDisplays SelectedDisplay { get; set; }
}
