using System;
using System.Collections.Generic;
using System.Text.Json;

namespace valdetor.Studio.ActionSteps.Insights;

/// <summary>
/// AI-generated executive overview for a Discovery Audit report.
/// Dual-audience narrative with verdict, audience-specific findings, strengths, and red flags.
/// </summary>
public class ExecutiveOverviewNarrative
{
    /// <summary>
    /// One-sentence actionable conclusion
    /// </summary>
    public string Verdict { get; set; } = string.Empty;

    /// <summary>
    /// 2-3 paragraph overview of data quality assessment
    /// </summary>
    public string Overview { get; set; } = string.Empty;

    /// <summary>
    /// 3-5 bullets for data scientists (technical readiness)
    /// </summary>
    public List<string> ForDataScientists { get; set; } = new();

    /// <summary>
    /// 3-5 bullets for business leaders (business context)
    /// </summary>
    public List<string> ForBusinessLeaders { get; set; } = new();

    /// <summary>
    /// 2-4 things the data does well
    /// </summary>
    public List<string> Strengths { get; set; } = new();

    /// <summary>
    /// 2-4 critical issues ordered by severity
    /// </summary>
    public List<string> RedFlags { get; set; } = new();

    /// <summary>
    /// One clear statement of whether analytics are recommended
    /// </summary>
    public string Conclusion { get; set; } = string.Empty;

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
    public static ExecutiveOverviewNarrative? FromJson(string json)
    {
        // Null, empty or whitespace input gives null rather than an exception.
        if (string.IsNullOrWhiteSpace(json))
            return null;

        // Any parse failure is swallowed and gives null. Properties missing from the JSON keep
        // their defaults, such as empty strings and lists.
        try
        {
            return JsonSerializer.Deserialize<ExecutiveOverviewNarrative>(json, new JsonSerializerOptions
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
