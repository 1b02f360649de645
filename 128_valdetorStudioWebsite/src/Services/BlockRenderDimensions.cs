using System.Collections.Generic;

namespace valdetor.Studio.Website.Services
{
    /// <summary>
    /// Provides default rendering dimensions for each calculator type.
    /// Each entry holds the natural size and aspect ratio the block is rendered at.
    ///
    /// Display types:
    /// - Grid: Tabular data (no visual rendering)
    /// - Graphical: Charts and visualizations (natural dimensions)
    /// - SingleValue: Metric value display
    /// </summary>
    public static class BlockRenderDimensions
    {
        /// <summary>
        /// Dictionary of calculator type names to their natural dimensions.
        /// Width, Height, and AspectRatio (Width/Height).
        /// </summary>
        private static readonly Dictionary<string, (int Width, int Height, float AspectRatio)> _blockDimensions = new()
        {
            // Process visualization blocks
            ["CalculatorProcessFollows"] = (1200, 900, 4f / 3f),
            ["CalculatorCaseFrequencyByVariant"] = (3500, 1200, 2.9f),

            // Chart and graph blocks
            ["CalculatorTrend"] = (450, 350, 1.2857143f),
            ["CalculatorHistogram"] = (800, 500, 1.6f),

            // Information blocks (10:9 ratio)
            ["CalculatorDataInformation"] = (500, 450, 10f / 9f),

            // Overview block (6:5 ratio)
            ["CalculatorOverview"] = (600, 500, 1.2f),

            // 4:3 ratio blocks
            ["CalculatorActivityFrequency"] = (800, 600, 4f / 3f),
            ["CalculatorRate"] = (800, 600, 4f / 3f),
            ["CalculatorDuplicateCases"] = (800, 600, 4f / 3f),

            // Metric/Single value blocks
            ["CalculatorCaseDurations"] = (600, 200, 3f),
            ["CalculatorCaseCount"] = (300, 120, 2.5f),
            ["CalculatorEventCount"] = (300, 120, 2.5f),
            ["CalculatorAttributeAverage"] = (300, 120, 2.5f),
            ["CalculatorAttributeMax"] = (300, 120, 2.5f),
            ["CalculatorAttributeMedian"] = (300, 120, 2.5f),
            ["CalculatorAttributeMin"] = (300, 120, 2.5f),
            ["CalculatorSumEventColumn"] = (300, 120, 2.5f),
            ["CalculatorSumEventColumnWithValue"] = (300, 120, 2.5f),
            ["CalculatorUniqueCaseColumnValues"] = (300, 120, 2.5f),
            ["CalculatorUniqueEventColumnValues"] = (300, 120, 2.5f),
            ["CalculatorCaseDurationMax"] = (300, 120, 2.5f),
            ["CalculatorCaseDurationMean"] = (300, 120, 2.5f),
            ["CalculatorCaseDurationStdev"] = (300, 120, 2.5f),
            ["CalculatorOutstandingInvoices"] = (300, 120, 2.5f),
            ["CalculatorSingleValue"] = (300, 120, 2.5f),
        };

        // Default dimensions for calculators not in the dictionary
        private static readonly (int Width, int Height, float AspectRatio) _default = (800, 600, 4f / 3f);

        /// <summary>
        /// Dictionary of calculator type names to their display type.
        /// </summary>
        private static readonly Dictionary<string, BlockDisplayType> _displayTypes = new()
        {
            // ===== GRAPHICAL VISUALIZATIONS =====
            // Process & Architecture
            ["CalculatorProcessFollows"] = BlockDisplayType.Graphical,
            ["CalculatorBpmn"] = BlockDisplayType.Graphical,
            ["CalculatorWorldMap"] = BlockDisplayType.Graphical,

            // Charts & Graphs
            ["CalculatorHistogram"] = BlockDisplayType.Graphical,
            ["CalculatorCasesByCategoryOverTime"] = BlockDisplayType.Graphical,
            ["CalculatorRateOverTime"] = BlockDisplayType.Graphical,
            ["CalculatorValueOverTime"] = BlockDisplayType.Graphical,
            ["CalculatorEventFrequencyByDay"] = BlockDisplayType.Graphical,
            ["CalculatorActiveCaseCountByDay"] = BlockDisplayType.Graphical,
            ["CalculatorDurationFrequency"] = BlockDisplayType.Graphical,

            // Analysis
            ["CalculatorAdvancedDuplicateCases"] = BlockDisplayType.Graphical,
            ["CalculatorAdvancedDuplicateInvoices"] = BlockDisplayType.Graphical,
            ["CalculatorChairUsage"] = BlockDisplayType.Graphical,
            ["CalculatorActivityFrequency"] = BlockDisplayType.Graphical,
            ["CalculatorCaseFrequencyByCaseColumn"] = BlockDisplayType.Graphical,
            ["CalculatorUtilization"] = BlockDisplayType.Graphical,
            ["CalculatorProcessPerformanceMatrix"] = BlockDisplayType.Graphical,
            ["CalculatorCaseStage"] = BlockDisplayType.Graphical,
            ["CalculatorDecisionTree"] = BlockDisplayType.Graphical,

            // Trends & Performance
            ["CalculatorTrend"] = BlockDisplayType.Graphical,
            ["CalculatorVariantPerformance"] = BlockDisplayType.Graphical,
            ["CalculatorCaseFrequencyByVariant"] = BlockDisplayType.Graphical,
            ["CalculatorRate"] = BlockDisplayType.Graphical,
            ["CalculatorAutomation"] = BlockDisplayType.Graphical,

            // ===== TABULAR DATA (Grid) =====
            ["CalculatorShowCaseData"] = BlockDisplayType.Grid,
            ["CalculatorShowData"] = BlockDisplayType.Grid,
            ["CalculatorDuplicateEvents"] = BlockDisplayType.Grid,
            ["CalculatorTimestampQuality"] = BlockDisplayType.Grid,
            ["CalculatorReworkGeneric"] = BlockDisplayType.Grid,
            ["CalculatorProcessStandardsChecker"] = BlockDisplayType.Grid,
            ["CalculatorGeneric"] = BlockDisplayType.Grid,

            // Information blocks
            ["CalculatorDataInformation"] = BlockDisplayType.Grid,
            ["CalculatorColumnInfo"] = BlockDisplayType.Grid,
            ["CalculatorActivityInfo"] = BlockDisplayType.Grid,
            ["CalculatorOverview"] = BlockDisplayType.Grid,

            // Metrics with table output
            ["CalculatorCaseDurations"] = BlockDisplayType.Grid,
            ["CalculatorPivotOneRow"] = BlockDisplayType.Grid,
            ["CalculatorPivotTwoColumns"] = BlockDisplayType.Grid,
            ["CalculatorResourceAllocation"] = BlockDisplayType.Grid,
            ["CalculatorDuplicateCases"] = BlockDisplayType.Grid,
            ["CalculatorPairPerformance"] = BlockDisplayType.Grid,
            ["CalculatorTimeFromActivityToActivity"] = BlockDisplayType.Grid,

            // ===== SINGLE VALUE METRICS =====
            ["CalculatorCaseCount"] = BlockDisplayType.SingleValue,
            ["CalculatorEventCount"] = BlockDisplayType.SingleValue,
            ["CalculatorAttributeAverage"] = BlockDisplayType.SingleValue,
            ["CalculatorAttributeMax"] = BlockDisplayType.SingleValue,
            ["CalculatorAttributeMin"] = BlockDisplayType.SingleValue,
            ["CalculatorAttributeMedian"] = BlockDisplayType.SingleValue,
            ["CalculatorSumEventColumn"] = BlockDisplayType.SingleValue,
            ["CalculatorSumEventColumnWithValue"] = BlockDisplayType.SingleValue,
            ["CalculatorUniqueCaseColumnValues"] = BlockDisplayType.SingleValue,
            ["CalculatorUniqueEventColumnValues"] = BlockDisplayType.SingleValue,
            ["CalculatorCaseDurationMax"] = BlockDisplayType.SingleValue,
            ["CalculatorCaseDurationMean"] = BlockDisplayType.SingleValue,
            ["CalculatorCaseDurationStdev"] = BlockDisplayType.SingleValue,
            ["CalculatorOutstandingInvoices"] = BlockDisplayType.SingleValue,
            ["CalculatorSingleValue"] = BlockDisplayType.SingleValue,
        };

        /// <summary>
        /// Get the default rendering dimensions for a calculator type.
        /// Maintains the aspect ratio from the block's natural dimensions.
        /// </summary>
        /// <param name="operatorName">The calculator type name (from BlockOperatorName)</param>
        /// <param name="requestedWidth">Optional user-specified width</param>
        /// <param name="requestedHeight">Optional user-specified height</param>
        /// <returns>Tuple of (width, height) maintaining aspect ratio if only one dimension provided</returns>
        public static (int Width, int Height) GetDimensions(string operatorName, int? requestedWidth, int? requestedHeight)
        {
            // Passing both sizes is rejected rather than honoured, because the second value would
            // break the block's aspect ratio; a caller must send one or neither.
            if (requestedWidth.HasValue && requestedHeight.HasValue)
            {
                throw new System.ArgumentException("Specify width OR height, not both. The other dimension is calculated from the block's aspect ratio.");
            }

            // Get the natural dimensions for this calculator
            var natural = string.IsNullOrEmpty(operatorName)
                ? _default
                : _blockDimensions.GetValueOrDefault(operatorName, _default);

            // If width is specified, calculate height from aspect ratio
            if (requestedWidth.HasValue)
            {
                // The cast truncates toward zero, so height may be one pixel short. Example: width
                // 1000 on CalculatorTrend (ratio 1.2857143) gives 777.77, stored as 777.
                var calculatedHeight = (int)(requestedWidth.Value / natural.AspectRatio);
                // A zero or negative width passes straight through; no lower bound is checked
                // here.
                return (requestedWidth.Value, calculatedHeight);
            }

            // If height is specified, calculate width from aspect ratio
            if (requestedHeight.HasValue)
            {
                // Width is also truncated. Example: height 100 on CalculatorCaseCount (ratio 2.5)
                // gives exactly 250, while height 100 on CalculatorDataInformation (ratio 10/9)
                // gives 111.
                var calculatedWidth = (int)(requestedHeight.Value * natural.AspectRatio);
                return (calculatedWidth, requestedHeight.Value);
            }

            // Return natural dimensions
            return (natural.Width, natural.Height);
        }

        /// <summary>
        /// Get the default dimensions without specifying requested dimensions.
        /// </summary>
        public static (int Width, int Height) GetDefaultDimensions(string operatorName)
        {
            // With neither size given this always returns the table's natural width and height, or
            // 800x600 for names not in the table.
            return GetDimensions(operatorName, null, null);
        }

        /// <summary>
        /// Get the aspect ratio for a specific calculator block.
        /// </summary>
        public static float GetAspectRatio(string operatorName)
        {
            // Null and empty names are caught first because Dictionary lookups throw on a null
            // key.
            if (string.IsNullOrEmpty(operatorName))
            {
                return _default.AspectRatio;
            }

            // Unknown names fall back to the 4:3 default ratio, the same default GetDimensions
            // uses.
            return _blockDimensions.TryGetValue(operatorName, out var dimensions)
                ? dimensions.AspectRatio
                : _default.AspectRatio;
        }

        /// <summary>
        /// Get the display type for a specific calculator block.
        /// </summary>
        /// <param name="operatorName">The calculator type name</param>
        /// <returns>BlockDisplayType indicating Grid, Graphical, or SingleValue</returns>
        public static BlockDisplayType GetDisplayType(string operatorName)
        {
            // Null and empty names return Grid before the lookup, because a null key would throw.
            if (string.IsNullOrEmpty(operatorName))
            {
                // Grid is the fallback for any unlisted name, so a new graphical calculator shows
                // as a table until it is added to _displayTypes.
                return BlockDisplayType.Grid; // Default to Grid for unknown types
            }

            // The display-type table and the size table are kept separately; a name can appear in
            // one only, so its kind and its size come from unrelated entries.
            return _displayTypes.GetValueOrDefault(operatorName, BlockDisplayType.Grid);
        }

        /// <summary>
        /// Check if a calculator produces graphical visualization output.
        /// </summary>
        public static bool IsGraphical(string operatorName)
        {
            // Only Graphical counts here; Grid and SingleValue both give false.
            return GetDisplayType(operatorName) == BlockDisplayType.Graphical;
        }
    }
}
