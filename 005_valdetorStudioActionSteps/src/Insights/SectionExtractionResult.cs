using System.Collections.Generic;
using System.Linq;

namespace valdetor.Studio.ActionSteps.Insights;

/// <summary>
/// Result of extracting data for an Insights section
/// </summary>
public class SectionExtractionResult
{
    /// <summary>
    /// The original section specification
    /// </summary>
    public InsightsSectionSpec Specification { get; set; } = new();

    /// <summary>
    /// The execution results from running the notebook (if applicable)
    /// </summary>
    public InsightsSectionResult ExecutionResult { get; set; }

    /// <summary>
    /// The extracted metrics organized by type
    /// </summary>
    public List<ExtractedMetric> ExtractedMetrics { get; set; } = new();

    /// <summary>
    /// Whether the extraction has execution data
    /// </summary>
    public bool HasExecutionData => ExecutionResult != null;

    /// <summary>
    /// Gets the metrics grouped by category for display
    /// </summary>
    public Dictionary<string, List<ExtractedMetric>> GetMetricsByCategory()
    {
        // Each distinct Category becomes one key. ToDictionary throws if a metric's Category is
        // null, because a null key cannot be added.
        return ExtractedMetrics
            .GroupBy(m => m.Category)
            .ToDictionary(g => g.Key, g => g.ToList());
    }

    /// <summary>
    /// Gets the number of metrics successfully extracted
    /// </summary>
    public int AvailableMetricCount => ExtractedMetrics.Count(m => m.IsAvailable);

    /// <summary>
    /// Gets the number of metrics that couldn't be extracted
    /// </summary>
    public int UnavailableMetricCount => ExtractedMetrics.Count(m => !m.IsAvailable);

    /// <summary>
    /// Gets the percentage of metrics successfully extracted
    /// </summary>
    public double CompletionPercentage =>
        ExtractedMetrics.Count > 0
            ? (double)AvailableMetricCount / ExtractedMetrics.Count * 100
            : 0;
}
