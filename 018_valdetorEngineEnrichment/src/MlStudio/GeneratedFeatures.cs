using System.Collections.Generic;

namespace valdetor.Engine.Enrichment.MlStudio
{
    /// <summary>
    /// The feature columns generated for the cases, with their per-case values and groups.
    /// </summary>
    public sealed class GeneratedFeatures
    {
        public List<MlStudioFeatureColumn> NumericColumns { get; } = new();
        public List<MlStudioFeatureColumn> CategoricalColumns { get; } = new();
        public Dictionary<string, double[]> NumericByCase { get; } = new();
        public Dictionary<string, string[]> CategoricalByCase { get; } = new();
        public List<MlStudioFeatureGroup> Groups { get; } = new();
        public List<string> TopActivities { get; } = new();
    }
}
