using System;
using System.Collections.Generic;

namespace valdetor.Engine.Enrichment.MlStudio
{
    /// <summary>
    /// Chooses which case feature groups a prediction model may use and which single columns are
    /// left out.
    /// </summary>
    public sealed class MlFeatureSelection
    {
        /// <summary>The route-signature pattern flags (activity sequence patterns).</summary>
        public bool ActivityPatterns { get; set; } = true;

        /// <summary>Step structure plus the typical-pace, low-performer and rework-depth signals these read.</summary>
        public bool FlowAndRework { get; set; } = true;

        /// <summary>Elapsed and worked time, remaining-time context and process durations.</summary>
        public bool Timing { get; set; } = true;

        /// <summary>The case resource count.</summary>
        public bool Resources { get; set; } = true;

        /// <summary>
        /// The case's own non-activity attributes exactly as loaded, no types changed. Off by default.
        /// </summary>
        public bool RawAttributes { get; set; } = false;
        /// <summary>
        /// Returns a new instance each time, so changing it never affects other callers.
        /// </summary>
        public static MlFeatureSelection Default { get { return new MlFeatureSelection(); } }
        /// <summary>
        /// Raw attributes have no group kind here, so any kind without a case, raw included,
        /// reports false.
        /// </summary>
        public bool IsGroupEnabled(MlFeatureGroupKind kind)
        {
            switch (kind)
            {
                case MlFeatureGroupKind.ActivityPatterns: return ActivityPatterns;
                case MlFeatureGroupKind.FlowAndRework: return FlowAndRework;
                case MlFeatureGroupKind.Timing: return Timing;
                case MlFeatureGroupKind.Resources: return Resources;
                default: return false;
            }
        }

        /// <summary>
        /// The columns removed from the candidate pool.
        /// </summary>
        public HashSet<string> ExcludedEnrichmentColumns { get; } = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Column names match case-sensitively in every exclusion set.
        /// </summary>
        public HashSet<string> ExcludedRawColumns { get; } = new HashSet<string>(StringComparer.Ordinal);
        public HashSet<string> ExcludedGeneratedColumns { get; } = new HashSet<string>(StringComparer.Ordinal);
        public bool IsEnrichmentIncluded(string columnName)
        {
            // Null or empty names throw instead of counting as included.
            ArgumentException.ThrowIfNullOrEmpty(columnName);
            return !ExcludedEnrichmentColumns.Contains(columnName);
        }
        public bool IsRawIncluded(string columnName)
        {
            ArgumentException.ThrowIfNullOrEmpty(columnName);
            return !ExcludedRawColumns.Contains(columnName);
        }
        public bool IsGeneratedIncluded(string columnName)
        {
            ArgumentException.ThrowIfNullOrEmpty(columnName);
            return !ExcludedGeneratedColumns.Contains(columnName);
        }
    }

    /// <summary>
    /// Where a case is cut for prediction; the step counts apply by kind, and a milestone activity
    /// is only meaningful for milestone cuts.
    /// </summary>
    public sealed record MlPredictionCut(
        MlCutKind Kind,
        string MilestoneActivity = null,
        int AfterNSteps = 3,
        int MinimumSteps = 0)
    {
        /// <summary>
        /// A shared instance with default steps; records compare by value, so equal settings equal
        /// it.
        /// </summary>
        public static MlPredictionCut Continuous { get; } = new MlPredictionCut(MlCutKind.Continuous);
    }
}
