using System;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;

namespace valdetor.Shared.Components.VariantList
{
    /// <summary>
    /// Universal model for displaying variants in VariantListDisplay component
    /// Supports severity, editing and rich activity data
    /// </summary>
    public class VariantListItem
    {
        /// <summary>
        /// Row number for display (1-based)
        /// </summary>
        public int RowNumber { get; set; }

        /// <summary>
        /// Optional variant name/label
        /// </summary>
        public string VariantName { get; set; }

        /// <summary>
        /// Optional variant identifier, shown when no name is set
        /// </summary>
        public string VariantId { get; set; }

        /// <summary>
        /// Conformance status (null = no conformance display)
        /// </summary>
        public bool? IsConforming { get; set; }

        /// <summary>
        /// Number of cases in this variant
        /// </summary>
        public int CaseCount { get; set; }

        /// <summary>
        /// Percentage of total cases this represents
        /// </summary>
        public double Percentage { get; set; }

        /// <summary>
        /// Activities in this variant (simple string array)
        /// </summary>
        public string[] Activities { get; set; } = Array.Empty<string>();

        /// <summary>
        /// Processed activities with rich tooltip data (for activity stage display)
        /// </summary>
        public ActivityBadgeItem[] ProcessedActivities { get; set; }

        /// <summary>
        /// Fitness score for conformance checking
        /// </summary>
        public double? FitnessScore { get; set; }

        /// <summary>
        /// Average duration for variant
        /// </summary>
        public TimeSpan? AverageDuration { get; set; }

        /// <summary>
        /// Conformance classification level
        /// </summary>
        public VariantConformanceLevel ConformanceLevel { get; set; } = VariantConformanceLevel.Unknown;

        /// <summary>
        /// Severity indicator
        /// </summary>
        public string? Severity { get; set; }

        /// <summary>
        /// Original VariantInfo object
        /// </summary>
        public VariantInfo? SourceVariantInfo { get; set; }

        /// <summary>
        /// Sample case from this variant
        /// </summary>
        public SuperCaseRow? SampleCase { get; set; }

        /// <summary>
        /// Generic tag object for page-specific data
        /// </summary>
        public object? Tag { get; set; }
    }
}
