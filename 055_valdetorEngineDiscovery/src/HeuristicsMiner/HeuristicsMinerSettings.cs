using System;

namespace valdetor.Engine.Discovery.HeuristicsMiner
{
    /// <summary>
    /// Settings for the Heuristics Miner algorithm.
    /// Controls dependency thresholds and noise filtering.
    /// </summary>
    public class HeuristicsMinerSettings
    {
        /// <summary>
        /// Gets or sets the dependency threshold.
        /// Dependencies below this value are not included in the model.
        /// Default is 0.5, range is 0 to 1.
        /// Higher values = more conservative, fewer dependencies included.
        /// Lower values = more permissive, more dependencies included.
        /// </summary>
        public double DependencyThreshold { get; set; } = 0.5;

        /// <summary>
        /// Gets or sets the relative-to-best threshold.
        /// A dependency must be at least this fraction of the best dependency for the activity.
        /// This helps filter spurious dependencies caused by noise.
        /// Range is 0 to 1. Higher = more filtering, lower = less filtering.
        /// Default is 0.05 (5%).
        /// </summary>
        public double RelativeToBestThreshold { get; set; } = 0.05;

        /// <summary>
        /// Gets or sets the minimum frequency threshold.
        /// Dependencies supported by fewer occurrences are not included.
        /// This helps filter noise.
        /// </summary>
        public int MinActivityCount { get; set; } = 1;

        /// <summary>
        /// Gets or sets the threshold for length-2 loop patterns (A B A).
        /// </summary>
        public double Length2LoopThreshold { get; set; } = 0.5;

        /// <summary>
        /// Gets or sets the threshold for length-1 loop patterns (A A).
        /// </summary>
        public double Length1LoopThreshold { get; set; } = 0.5;

        /// <summary>
        /// Gets or sets whether to detect long-distance dependencies.
        /// </summary>
        public bool UseLongDistanceDependencies { get; set; } = true;

        /// <summary>
        /// Creates default settings.
        /// </summary>
        public HeuristicsMinerSettings() { }

        /// <summary>
        /// Default settings with typical values.
        /// Dependency threshold 0.5 is a common default that balances completeness and noise filtering.
        /// </summary>
        public static HeuristicsMinerSettings Default => new HeuristicsMinerSettings();

        /// <summary>
        /// Strict settings that produce simpler models.
        /// Higher thresholds exclude more dependencies, potentially missing some valid behavior.
        /// </summary>
        public static HeuristicsMinerSettings Strict => new HeuristicsMinerSettings
        {
            DependencyThreshold = 0.9,
            RelativeToBestThreshold = 0.1,
            MinActivityCount = 2
        };

        /// <summary>
        /// Loose settings that include more dependencies.
        /// Lower thresholds may include noise but capture more activity relationships.
        /// </summary>
        public static HeuristicsMinerSettings Loose => new HeuristicsMinerSettings
        {
            DependencyThreshold = 0.3,
            RelativeToBestThreshold = 0.01,
            MinActivityCount = 1
        };
    }
}
