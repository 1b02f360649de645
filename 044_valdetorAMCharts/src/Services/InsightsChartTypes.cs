using System.Collections.Generic;

namespace valdetor.AMCharts.Services;

/// <summary>
/// Configuration for generating an Insights chart.
/// </summary>
public class InsightsChartConfig
{
    /// <summary>Unique identifier for this chart.</summary>
    public string ChartId { get; set; } = string.Empty;

    /// <summary>Title displayed on the chart.</summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>Type of chart to generate.</summary>
    public InsightsChartType ChartType { get; set; }

    /// <summary>Data points for the chart.</summary>
    public List<InsightsDataPoint> Data { get; set; } = new();

    /// <summary>Width of the chart image in pixels.</summary>
    public int Width { get; set; } = 600;

    /// <summary>Height of the chart image in pixels.</summary>
    public int Height { get; set; } = 350;

    /// <summary>Primary color for single-series charts (hex with #).</summary>
    public string PrimaryColor { get; set; } = "#4A90A4";

    /// <summary>Color palette for multi-series/pie charts.</summary>
    public List<string> ColorPalette { get; set; } = new()
    {
        "#4A90A4", "#6BB3C9", "#8FD4B6", "#B8E4A0", "#E6F598",
        "#FEE08B", "#FDAE61", "#F46D43", "#D53E4F", "#9E0142"
    };

    /// <summary>Label for the category (X) axis.</summary>
    public string? CategoryAxisLabel { get; set; }

    /// <summary>Label for the value (Y) axis.</summary>
    public string? ValueAxisLabel { get; set; }

    /// <summary>Whether to show a legend.</summary>
    public bool ShowLegend { get; set; }
}

/// <summary>
/// A data point for Insights charts.
/// </summary>
public class InsightsDataPoint
{
    /// <summary>Category label (X-axis for column/bar, slice name for pie).</summary>
    public string Category { get; set; } = string.Empty;

    /// <summary>Value (Y-axis for column/bar, slice size for pie).</summary>
    public double Value { get; set; }

    /// <summary>Optional color for this specific data point.</summary>
    public string? Color { get; set; }
}

/// <summary>
/// Result of chart image generation.
/// </summary>
public class InsightsChartImage
{
    /// <summary>Chart identifier.</summary>
    public string ChartId { get; set; } = string.Empty;

    /// <summary>Chart title.</summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>Base64-encoded PNG image data.</summary>
    public string ImageBase64 { get; set; } = string.Empty;

    /// <summary>Width of the generated image.</summary>
    public int Width { get; set; }

    /// <summary>Height of the generated image.</summary>
    public int Height { get; set; }

    /// <summary>Gets the data URL for embedding in HTML.</summary>
    public string GetDataUrl() => $"data:image/png;base64,{ImageBase64}";
}
