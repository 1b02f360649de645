using System.Collections.Generic;

namespace valdetor.Studio.ActionSteps.Insights;

/// <summary>
/// A single data point of a chart.
/// </summary>
public class InsightsChartDataPoint
{
    public string Category { get; set; } = string.Empty;
    public double Value { get; set; }
    /// <summary>
    /// Value2 is an optional second value per category and stays null when only one value is
    /// present.
    /// </summary>
    public double? Value2 { get; set; }
    public string? Color { get; set; }
}

/// <summary>
/// Configuration for rendering a chart.
/// </summary>
public class InsightsChartConfig
{
    public string ChartId { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public InsightsChartType ChartType { get; set; }
    public List<InsightsChartDataPoint> Data { get; set; } = new();
    /// <summary>
    /// Sizes are in pixels and default to 600 by 350 unless set.
    /// </summary>
    public int Width { get; set; } = 600;
    public int Height { get; set; } = 350;
    public string PrimaryColor { get; set; } = "#4A90A4";
    /// <summary>
    /// The default palette has ten colours. How colours are assigned to data points beyond that is
    /// left to the code that renders the chart.
    /// </summary>
    public List<string> ColorPalette { get; set; } = new() { "#4A90A4", "#6BB3C9", "#8FD4B6", "#B8E4A0", "#E6F598", "#FEE08B", "#FDAE61", "#F46D43", "#D53E4F", "#9E0142" };
    public string? CategoryAxisLabel { get; set; }
    public string? ValueAxisLabel { get; set; }
    public bool ShowLegend { get; set; }
}

/// <summary>
/// Result of chart rendering.
/// </summary>
public class InsightsChartImage
{
    public string ChartId { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string ImageBase64 { get; set; } = string.Empty;
    public int Width { get; set; }
    public int Height { get; set; }

    /// <summary>
    /// Gets the data URL for embedding in HTML img tags
    /// </summary>
    public string GetDataUrl()
    {
        // The data URL always declares PNG, so ImageBase64 must hold PNG bytes.
        return $"data:image/png;base64,{ImageBase64}";
    }
}

/// <summary>
/// Collection of chart image data for a section.
/// </summary>
public class SectionCharts
{
    public List<InsightsChartImage> ChartImages { get; set; } = new();

    /// <summary>
    /// Serializes the charts to JSON for storage
    /// </summary>
    public string ToJson()
    {
        // The output uses camelCase without indentation. FromJson reads it back with matching
        // options.
        return System.Text.Json.JsonSerializer.Serialize(this, new System.Text.Json.JsonSerializerOptions
        {
            WriteIndented = false,
            PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase
        });
    }

    /// <summary>
    /// Deserializes charts from JSON
    /// </summary>
    public static SectionCharts? FromJson(string json)
    {
        // Null, empty or whitespace input gives null rather than an exception.
        if (string.IsNullOrWhiteSpace(json))
            return null;

        // Any parse failure is swallowed and gives null.
        try
        {
            return System.Text.Json.JsonSerializer.Deserialize<SectionCharts>(json, new System.Text.Json.JsonSerializerOptions
            {
                PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase,
                PropertyNameCaseInsensitive = true
            });
        }
        catch
        {
            return null;
        }
    }
}
