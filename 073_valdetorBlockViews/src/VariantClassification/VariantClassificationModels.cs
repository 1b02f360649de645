using System;
using System.Collections.Generic;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;

namespace valdetor.BlockViews.VariantClassification
{
    /// <summary>
    /// Result of variant classification analysis.
    /// </summary>
    public class VariantClassificationResult
    {
        /// <summary>
        /// Whether the classification was successful.
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Error message if classification failed.
        /// </summary>
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// Classification details for each variant.
        /// </summary>
        public List<VariantClassificationItem> Classifications { get; set; } = new List<VariantClassificationItem>();

        /// <summary>
        /// Transitions found in the process model built from good variants.
        /// Format: "{predecessor}|{successor}" using technical names (~Start, ~End for boundaries)
        /// </summary>
        public HashSet<string> ModelTransitions { get; set; } = new HashSet<string>();

        /// <summary>
        /// The fitness threshold used for classification.
        /// </summary>
        public double FitnessThreshold { get; set; }

        /// <summary>
        /// Total number of cases analyzed.
        /// </summary>
        public int TotalCaseCount { get; set; }

        /// <summary>
        /// Total number of good cases.
        /// </summary>
        public int GoodCaseCount { get; set; }

        /// <summary>
        /// Total number of bad cases.
        /// </summary>
        public int BadCaseCount { get; set; }

        /// <summary>
        /// Number of good variants.
        /// </summary>
        public int GoodVariantCount { get; set; }

        /// <summary>
        /// Number of bad variants.
        /// </summary>
        public int BadVariantCount { get; set; }

        /// <summary>
        /// Percentage of good cases.
        /// </summary>
        public double GoodPercentage => TotalCaseCount > 0 ? (GoodCaseCount * 100.0 / TotalCaseCount) : 0;

        /// <summary>
        /// Percentage of bad cases.
        /// </summary>
        public double BadPercentage => TotalCaseCount > 0 ? (BadCaseCount * 100.0 / TotalCaseCount) : 0;
    }

    /// <summary>
    /// Classification details for a single variant.
    /// </summary>
    public class VariantClassificationItem
    {
        /// <summary>
        /// The activity sequence string (using vertical bar delimiter).
        /// </summary>
        public string Variant { get; set; } = "";

        /// <summary>
        /// Full variant string with arrows for display.
        /// </summary>
        public string VariantFullString { get; set; } = "";

        /// <summary>
        /// Variant name if assigned.
        /// </summary>
        public string VariantName { get; set; } = "";

        /// <summary>
        /// Number of cases with this variant.
        /// </summary>
        public int CaseCount { get; set; }

        /// <summary>
        /// Percentage of total cases.
        /// </summary>
        public double Percentage { get; set; }

        /// <summary>
        /// Number of unique events/activities.
        /// </summary>
        public int EventCount { get; set; }

        /// <summary>
        /// Average duration of cases with this variant.
        /// </summary>
        public TimeSpan? AverageDuration { get; set; }

        /// <summary>
        /// Calculated fitness score (strict cut - any missing activities result in lower fitness).
        /// </summary>
        public double FitnessScore { get; set; }

        /// <summary>
        /// Whether this variant is classified as "good" (conforming to the model).
        /// </summary>
        public bool IsGood { get; set; }

        /// <summary>
        /// How the classification was determined.
        /// </summary>
        public ClassificationSource Source { get; set; }
    }
}
