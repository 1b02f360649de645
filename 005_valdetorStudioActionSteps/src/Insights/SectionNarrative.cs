using System;
using System.Collections.Generic;
using System.Text.Json;

namespace valdetor.Studio.ActionSteps.Insights;

/// <summary>
/// AI-generated narrative content for an Insights executive report section.
/// Stores the prose sections like summary, what this means, assessment, etc.
/// </summary>
public class SectionNarrative
{
    /// <summary>
    /// Brief 2-3 sentence summary of the section
    /// </summary>
    public string Summary { get; set; } = string.Empty;

    /// <summary>
    /// Plain-language explanation of the section's significance
    /// </summary>
    public string WhatThisMeans { get; set; } = string.Empty;

    /// <summary>
    /// Overall health rating: Excellent, Good, Fair, or Poor
    /// </summary>
    public string Assessment { get; set; } = string.Empty;

    /// <summary>
    /// Direct factors contributing to this section's findings, based on available data.
    /// </summary>
    public string RootCauses { get; set; } = string.Empty;

    /// <summary>
    /// Data-driven factual observations, citing specific numbers and activity names.
    /// </summary>
    public string Findings { get; set; } = string.Empty;

    /// <summary>
    /// List of specific, actionable recommendations
    /// </summary>
    public List<string> Recommendations { get; set; } = new();

    /// <summary>
    /// Model ID used to generate this narrative (for audit/reproducibility)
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
    public static SectionNarrative? FromJson(string json)
    {
        // Null, empty or whitespace input gives null rather than an exception.
        if (string.IsNullOrWhiteSpace(json))
            return null;

        // Any parse failure is swallowed and gives null, so callers cannot tell malformed JSON
        // from missing JSON.
        try
        {
            return JsonSerializer.Deserialize<SectionNarrative>(json, new JsonSerializerOptions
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
