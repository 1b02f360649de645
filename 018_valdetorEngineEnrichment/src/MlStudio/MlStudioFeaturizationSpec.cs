using System.Collections.Generic;

namespace valdetor.Engine.Enrichment.MlStudio
{
    /// <summary>
    /// Metadata describing a featurized dataset — the raw column names, the fitted per-column numeric
    /// statistics, and the categorical vocabularies.
    /// </summary>
    public sealed class MlStudioFeaturizationSpec
    {
        /// <summary>The total feature width the featurization produced.</summary>
        public int TotalWidth { get; set; }

        /// <summary>Discovered positive class for the target column, or null.</summary>
        public string BinaryPositiveClass { get; set; }

        /// <summary>Discovered negative class for the target column, or null.</summary>
        public string BinaryNegativeClass { get; set; }

        /// <summary>
        /// Whether the prepared target stream used zero-based key values for
        /// <see cref="BinaryPositiveClass"/> and <see cref="BinaryNegativeClass"/>.
        /// </summary>
        public bool UsesZeroBasedClassIds { get; set; }

        /// <summary>Numeric feature column names in declared order (parallel to <see cref="NumericMeans"/> / <see cref="NumericStdDevs"/>).</summary>
        public List<string> NumericColumnNames { get; set; } = new List<string>();

        /// <summary>Categorical feature column names in declared order (parallel to <see cref="CategoricalVocabs"/>).</summary>
        public List<string> CategoricalColumnNames { get; set; } = new List<string>();

        /// <summary>Per-numeric-column fitted mean (parallel to <see cref="NumericColumnNames"/>).</summary>
        public double[] NumericMeans { get; set; } = System.Array.Empty<double>();

        /// <summary>Per-numeric-column fitted standard deviation (parallel to <see cref="NumericColumnNames"/>).</summary>
        public double[] NumericStdDevs { get; set; } = System.Array.Empty<double>();

        /// <summary>
        /// Per-categorical-column vocabularies (parallel to <see cref="CategoricalColumnNames"/>).
        /// </summary>
        public List<string[]> CategoricalVocabs { get; set; } = new List<string[]>();

        /// <summary>Prediction-target class names. Null or empty for regression.</summary>
        public List<string> ClassNames { get; set; } = new List<string>();
    }
}
