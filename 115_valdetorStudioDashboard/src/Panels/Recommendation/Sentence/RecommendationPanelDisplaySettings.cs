/*
 * Display flags, read from a block's JSON, that choose sentence ranking and layout.
 */
namespace valdetor.Studio.Dashboard.Panels.Recommendation.Sentence
{
    public class RecommendationPanelDisplaySettings
    {
        public bool HighestValue { get; set; }

        public bool HighestLikelihood { get; set; }
    }
}
