using System;
using System.Collections.Generic;
using System.Text.Json;

namespace valdetor.Studio.ActionSteps.Insights;

/// <summary>
/// A single cross-section insight connecting observations from multiple sections.
/// </summary>
public class CrossSectionInsight
{
    /// <summary>
    /// The synthesized insight connecting multiple section findings
    /// </summary>
    public string Insight { get; set; } = string.Empty;

    /// <summary>
    /// Section names that contribute to this insight
    /// </summary>
    public List<string> RelatedSections { get; set; } = new();

    /// <summary>
    /// Business impact description
    /// </summary>
    public string Impact { get; set; } = string.Empty;

    /// <summary>
    /// Suggested action based on this cross-section insight
    /// </summary>
    public string SuggestedAction { get; set; } = string.Empty;
}

/// <summary>
/// AI-generated cross-section synthesis holding patterns that span 2+ report sections.
/// Placed after the appendix to connect observations and provide holistic understanding.
/// </summary>
public class CrossSectionSynthesis
{
    /// <summary>
    /// Introductory paragraph explaining the synthesis
    /// </summary>
    public string Introduction { get; set; } = string.Empty;

    /// <summary>
    /// List of cross-section patterns and insights discovered
    /// </summary>
    public List<CrossSectionInsight> Insights { get; set; } = new();

    /// <summary>
    /// Model ID used to generate this synthesis
    /// </summary>
    public string? ModelId { get; set; }

    /// <summary>
    /// When this synthesis was generated
    /// </summary>
    public DateTime GeneratedDate { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Serializes the synthesis to JSON for storage
    /// </summary>
    public string ToJson()
    {
        // The output uses camelCase without indentation, including the nested insight objects.
        // FromJson reads it back with matching options.
        return JsonSerializer.Serialize(this, new JsonSerializerOptions
        {
            WriteIndented = false,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        });
    }

    /// <summary>
    /// Deserializes a synthesis from JSON
    /// </summary>
    public static CrossSectionSynthesis? FromJson(string json)
    {
        // Null, empty or whitespace input gives null rather than an exception.
        if (string.IsNullOrWhiteSpace(json))
            return null;

        // Any parse failure is swallowed and gives null. Missing properties keep their defaults,
        // such as empty strings and empty lists.
        try
        {
            return JsonSerializer.Deserialize<CrossSectionSynthesis>(json, new JsonSerializerOptions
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
