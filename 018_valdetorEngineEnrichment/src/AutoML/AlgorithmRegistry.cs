using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Enrichment.AutoML.Algorithms;

namespace valdetor.Engine.Enrichment.AutoML
{
    /// <summary>
    /// Registry of available ML.NET Fast-* algorithms for activity prediction.
    /// </summary>
    /// <remarks>
    /// The registry provides:
    /// - Centralized access to all available algorithms
    /// - Factory methods for creating algorithm instances
    /// - Default recommendations based on dataset characteristics
    /// </remarks>
    public static class AlgorithmRegistry
    {
        /// <summary>
        /// All core algorithm names that are always available.
        /// </summary>
        public static readonly string[] AllAlgorithmNames = new[]
        {
            "FastForest",
            "LightGBM",
            "FastTree",
            "Linear"
        };

        /// <summary>
        /// Gets all registered algorithm predictors.
        /// </summary>
        /// <returns>List of all algorithm predictor instances.</returns>
        public static List<IActivityPredictor> GetAllAlgorithms()
        {
            // New instances are created on each call, so callers never share predictor state.
            return new List<IActivityPredictor>
            {
                new FastForestPredictor(),
                new LightGbmPredictor(),
                new FastTreePredictor(),
                new LinearPredictor()
            };
        }

        /// <summary>
        /// Gets algorithms enabled in the provided configuration.
        /// </summary>
        /// <param name="config">AutoML configuration.</param>
        /// <returns>List of enabled algorithm predictors.</returns>
        public static List<IActivityPredictor> GetEnabledAlgorithms(AutoMLConfig config)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config));

            var algorithms = new List<IActivityPredictor>();

            // The order here (FastForest, LightGBM, FastTree, Linear) sets the order in which
            // algorithms are tried; an empty list is possible when all are off.
            if (config.EnableFastForest)
                algorithms.Add(new FastForestPredictor());

            if (config.EnableLightGbm)
                algorithms.Add(new LightGbmPredictor());

            if (config.EnableFastTree)
                algorithms.Add(new FastTreePredictor());

            if (config.EnableLinear)
                algorithms.Add(new LinearPredictor());

            return algorithms;
        }

        /// <summary>
        /// Gets a specific algorithm by name.
        /// </summary>
        /// <param name="algorithmName">Algorithm name (case-insensitive).</param>
        /// <returns>Algorithm predictor or null if not found.</returns>
        public static IActivityPredictor GetAlgorithm(string algorithmName)
        {
            // Throws on a null name and returns null for an unknown one.
            return algorithmName.ToLowerInvariant() switch
            {
                "fastforest" => new FastForestPredictor(),
                "lightgbm" => new LightGbmPredictor(),
                "fasttree" => new FastTreePredictor(),
                "linear" => new LinearPredictor(),
                _ => null
            };
        }

        /// <summary>
        /// Gets the default algorithm recommended for most use cases.
        /// </summary>
        /// <returns>FastForest predictor (default recommendation).</returns>
        public static IActivityPredictor GetDefaultAlgorithm()
        {
            return new FastForestPredictor();
        }

        /// <summary>
        /// Gets recommended algorithm for large datasets (>100K samples).
        /// </summary>
        /// <returns>LightGBM predictor (best scaling).</returns>
        public static IActivityPredictor GetRecommendedForLargeDatasets()
        {
            return new LightGbmPredictor();
        }

        /// <summary>
        /// Gets a list of algorithm names with their descriptions.
        /// </summary>
        /// <returns>Dictionary mapping algorithm names to descriptions.</returns>
        public static Dictionary<string, string> GetAlgorithmDescriptions()
        {
            // Throws if two predictors report the same AlgorithmName.
            return GetAllAlgorithms().ToDictionary(
                a => a.AlgorithmName,
                a => a.Description
            );
        }

        /// <summary>
        /// Calculates total configuration count for an algorithm set.
        /// </summary>
        /// <param name="config">AutoML configuration.</param>
        /// <returns>Total number of configurations to test.</returns>
        public static int GetTotalConfigurationCount(AutoMLConfig config)
        {
            var algorithms = GetEnabledAlgorithms(config);
            // Every in-sample length is paired with every out-of-sample length; for example, 3 by
            // 2 lengths give 6 windows.
            var timeWindowCount = config.InSampleMonths.Length * config.OutOfSampleMonths.Length;

            var totalCount = 0;
            foreach (var algorithm in algorithms)
            {
                var grid = algorithm.GetHyperparameterGrid(config.SearchIntensity);
                // For example, 6 windows and a grid of 10 add 60 for that algorithm.
                totalCount += timeWindowCount * grid.Length;
            }

            // Apply max configurations cap if set
            if (config.MaxConfigurationsPerAlgorithm > 0)
            {
                // The cap is applied to the total, not per algorithm: with a cap of 5, 6 windows
                // and 2 algorithms, the limit is 60, so an algorithm with a small grid leaves room
                // that a large one can use.
                var maxTotal = config.MaxConfigurationsPerAlgorithm * timeWindowCount;
                totalCount = Math.Min(totalCount, maxTotal * algorithms.Count);
            }

            return totalCount;
        }
    }
}
