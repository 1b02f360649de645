/*
 * Holds display options for the causal-analysis view, defaulting to three top rules.
 */
namespace valdetor.CalculatorViews.AI.CausalAnalysis
{
    public class CalculatorCausalAnalysisDisplaySettings
    {
        public CausalAnalysisDisplays SelectedDisplay { get; set; }
        public bool IsAdvancedView { get; set; }
        public int TopRulesToShow { get; set; } = 3;
    }
}
