using System;
using System.Collections.Generic;
using System.Text.Json;

namespace valdetor.Studio.ActionSteps.Insights;

/// <summary>
/// AI-generated executive summary for an Insights report.
/// Aggregates insights from all sections to provide a high-level overview.
/// </summary>
public class ExecutiveSummaryNarrative
{
    /// <summary>
    /// 2-3 paragraph high-level overview of the process performance
    /// </summary>
    public string Overview { get; set; } = string.Empty;

    /// <summary>
    /// 3-5 bullet points of the most critical findings
    /// </summary>
    public List<string> KeyFindings { get; set; } = new();

    /// <summary>
    /// Top 3-5 recommendations with owner suggestions
    /// </summary>
    public List<string> TopRecommendations { get; set; } = new();

    /// <summary>
    /// Overall process health rating: Excellent, Good, Fair, or Poor
    /// </summary>
    public string OverallAssessment { get; set; } = string.Empty;

    /// <summary>
    /// Model ID used to generate this narrative
    /// </summary>
    public string? ModelId { get; set; }

    /// <summary>
    /// When this narrative was generated
    /// </summary>
    public DateTime GeneratedDate { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Serializes the narrative to JSON for storage
    /// </summary>
    public string ToJson()
    {
        // The output uses camelCase without indentation. FromJson reads it back with matching
        // options.
        return JsonSerializer.Serialize(this, new JsonSerializerOptions
        {
            WriteIndented = false,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        });
    }

    /// <summary>
    /// Deserializes a narrative from JSON
    /// </summary>
    public static ExecutiveSummaryNarrative? FromJson(string json)
    {
        // Null, empty or whitespace input gives null rather than an exception.
        if (string.IsNullOrWhiteSpace(json))
            return null;

        // Any parse failure is swallowed and gives null, so callers cannot tell malformed JSON
        // from missing JSON.
        try
        {
            return JsonSerializer.Deserialize<ExecutiveSummaryNarrative>(json, new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                PropertyNameCaseInsensitive = true
            });
        }
        catch
        {
            return null;
        }
    }
}
