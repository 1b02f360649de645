/*
 * Turns an InsightsChartConfig into an amCharts 4 JSON configuration and names the chart class
 * that JSON needs. BuildChartJson hands the config to one private builder chosen by chart type.
 * Each builder projects the data points into anonymous objects with truncated labels, nests them
 * with axis and series settings and serialises the result. GetChartType must be used alongside it,
 * since the export service loads the JSON with the class it returns. No state is kept between
 * calls.
 */
using System;
using System.Linq;
using System.Text.Json;

namespace valdetor.AMCharts.Services;

/// <summary>
/// Builds amCharts 4 configurations from Insights chart specifications.
/// </summary>
public static class InsightsChartBuilder
{
    /// <summary>
    /// Builds an amCharts 4 JSON configuration from chart config.
    /// </summary>
    public static string BuildChartJson(InsightsChartConfig config)
    {
        // Each named type has its own builder; every other enum value, including any not listed
        // here, falls through to the column chart.
        return config.ChartType switch
        {
            InsightsChartType.PieChart => BuildPieChartJson(config),
            InsightsChartType.BarChart => BuildBarChartJson(config),
            InsightsChartType.LineChart => BuildLineChartJson(config),
            InsightsChartType.Histogram => BuildHistogramJson(config),
            _ => BuildColumnChartJson(config)
        };
    }

    /// <summary>
    /// Gets the ChartType enum for the AmChartExportService.
    /// </summary>
    public static ChartType GetChartType(InsightsChartConfig config)
    {
        // All builders except the pie one produce category and value axes, so they map to XYChart;
        // only pie JSON needs PieChart. Keep this in step with BuildChartJson.
        return config.ChartType == InsightsChartType.PieChart
            ? ChartType.PieChart
            : ChartType.XYChart;
    }

    private static string BuildColumnChartJson(InsightsChartConfig config)
    {
        // The index from Select cycles the palette for points without their own Color: with the
        // ten default colours, the twelfth point (i = 11) takes palette[1]. Such points need a
        // non-empty palette, since i % 0 throws.
        var dataPoints = config.Data.Select((d, i) => new
        {
            category = TruncateLabel(d.Category, 25),
            value = d.Value,
            color = d.Color ?? config.ColorPalette[i % config.ColorPalette.Count]
        }).ToList();

        // The chart-level colour list takes one palette entry per point, capped at the palette
        // length: three points get three colours, fifteen points get ten.
        var chartConfig = new
        {
            data = dataPoints,
            colors = new
            {
                list = config.ColorPalette.Take(config.Data.Count).ToList()
            },
            xAxes = new[]
            {
                new
                {
                    // Labels tilt to -45 degrees only above six points: seven categories tilt, six
                    // stay level.
                    type = "CategoryAxis",
                    dataFields = new { category = "category" },
                    renderer = new
                    {
                        minGridDistance = 30,
                        labels = new
                        {
                            rotation = config.Data.Count > 6 ? -45 : 0,
                            truncate = true,
                            maxWidth = 100
                        }
                    }
                }
            },
            yAxes = new[]
            {
                new
                {
                    // Pinning the minimum at 0 keeps column heights proportional to the values.
                    type = "ValueAxis",
                    min = 0
                }
            },
            series = new[]
            {
                new
                {
                    // The "color" in propertyFields names the data field set above, so both must be
                    // renamed together.
                    type = "ColumnSeries",
                    dataFields = new { valueY = "value", categoryX = "category" },
                    columns = new
                    {
                        template = new
                        {
                            propertyFields = new { fill = "color", stroke = "color" },
                            strokeOpacity = 0,
                            cornerRadiusTopLeft = 3,
                            cornerRadiusTopRight = 3,
                            tooltipText = "{categoryX}: {valueY}"
                        }
                    }
                }
            }
        };

        // The camel-case policy renames only property names, which are already lower case here.
        // String values such as "ColumnSeries" pass through unchanged, and a null label is written
        // as JSON null.
        return JsonSerializer.Serialize(chartConfig, new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = false
        });
    }

    /// <summary>
    /// Horizontal columns: the category axis moves to yAxes and the value axis to xAxes, and the
    /// series reads valueX and categoryY to match.
    /// </summary>
    private static string BuildBarChartJson(InsightsChartConfig config)
    {
        // Same colour rule as the column chart, but labels keep up to 30 characters.
        var dataPoints = config.Data.Select((d, i) => new
        {
            category = TruncateLabel(d.Category, 30),
            value = d.Value,
            color = d.Color ?? config.ColorPalette[i % config.ColorPalette.Count]
        }).ToList();

        var chartConfig = new
        {
            data = dataPoints,
            colors = new
            {
                list = config.ColorPalette.Take(config.Data.Count).ToList()
            },
            yAxes = new[]
            {
                new
                {
                    // With inside set, category labels are drawn within the plot area. A grid
                    // distance of 20 pixels, below the column chart's 30, lets more category
                    // labels show at once.
                    type = "CategoryAxis",
                    dataFields = new { category = "category" },
                    renderer = new
                    {
                        inside = true,
                        minGridDistance = 20,
                        labels = new
                        {
                            truncate = true,
                            maxWidth = 150
                        }
                    }
                }
            },
            xAxes = new[]
            {
                new
                {
                    type = "ValueAxis",
                    min = 0
                }
            },
            series = new[]
            {
                new
                {
                    // Corners are rounded on the right, the free end of each bar, which grows
                    // rightwards from zero.
                    type = "ColumnSeries",
                    dataFields = new { valueX = "value", categoryY = "category" },
                    columns = new
                    {
                        template = new
                        {
                            propertyFields = new { fill = "color", stroke = "color" },
                            strokeOpacity = 0,
                            cornerRadiusTopRight = 3,
                            cornerRadiusBottomRight = 3,
                            tooltipText = "{categoryY}: {valueX}"
                        }
                    }
                }
            }
        };

        return JsonSerializer.Serialize(chartConfig, new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = false
        });
    }

    private static string BuildLineChartJson(InsightsChartConfig config)
    {
        var dataPoints = config.Data.Select(d => new
        {
            category = TruncateLabel(d.Category, 25),
            value = d.Value
        }).ToList();

        // There are no per-point colours here: the line, its fill and its bullets all use
        // PrimaryColor. The trailing cursor serialises as an empty object, so it is a cursor with
        // no settings of its own.
        var chartConfig = new
        {
            data = dataPoints,
            xAxes = new[]
            {
                new
                {
                    // Labels always tilt -45 degrees, whatever the point count, with a wider
                    // 50-pixel grid distance than the column chart.
                    type = "CategoryAxis",
                    dataFields = new { category = "category" },
                    renderer = new
                    {
                        minGridDistance = 50,
                        labels = new
                        {
                            rotation = -45,
                            truncate = true,
                            maxWidth = 100
                        }
                    }
                }
            },
            yAxes = new[]
            {
                new
                {
                    type = "ValueAxis",
                    min = 0
                }
            },
            series = new[]
            {
                new
                {
                    type = "LineSeries",
                    dataFields = new { valueY = "value", categoryX = "category" },
                    stroke = config.PrimaryColor,
                    fill = config.PrimaryColor,
                    strokeWidth = 2,
                    tooltipText = "{categoryX}: {valueY}",
                    bullets = new[]
                    {
                        new
                        {
                            // Each point gets a 4-pixel circle in PrimaryColor with a white
                            // 2-pixel ring, which sets it off from the line of the same colour.
                            type = "CircleBullet",
                            circle = new
                            {
                                radius = 4,
                                fill = config.PrimaryColor,
                                stroke = "#ffffff",
                                strokeWidth = 2
                            }
                        }
                    }
                }
            },
            cursor = new { }
        };

        return JsonSerializer.Serialize(chartConfig, new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = false
        });
    }

    private static string BuildPieChartJson(InsightsChartConfig config)
    {
        // Labels stop at 20 characters, the shortest limit of all the builders. The colour rule,
        // palette requirement included, matches the column chart.
        var dataPoints = config.Data.Select((d, i) => new
        {
            category = TruncateLabel(d.Category, 20), // Shorter for pie slices
            value = d.Value,
            color = d.Color ?? config.ColorPalette[i % config.ColorPalette.Count]
        }).ToList();

        // Nine or more slices switch the ticks off; eight or fewer keep them.
        var disableTicks = config.Data.Count > 8; // Hide ticks if many slices

        var chartConfig = new
        {
            data = dataPoints,
            series = new[]
            {
                new
                {
                    // Slices take each point's color with a white 2-pixel border. The tooltip
                    // shows the slice's share of the total to one decimal, so a value of 1 out of
                    // a total of 3 shows 33.3%.
                    type = "PieSeries",
                    dataFields = new { value = "value", category = "category" },
                    slices = new
                    {
                        template = new
                        {
                            propertyFields = new { fill = "color" },
                            stroke = "#ffffff",
                            strokeWidth = 2,
                            tooltipText = "{category}: {value.percent.formatNumber('#.0')}%"
                        }
                    },
                    labels = new
                    {
                        template = new
                        {
                            text = "{category}",
                            truncate = true,
                            maxWidth = 100
                        }
                    },
                    ticks = new
                    {
                        template = new { disabled = disableTicks }
                    }
                }
            }
        };

        return JsonSerializer.Serialize(chartConfig, new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = false
        });
    }

    /// <summary>
    /// All columns share one colour unless a point sets its own: the fallback is PrimaryColor, not
    /// the palette.
    /// </summary>
    private static string BuildHistogramJson(InsightsChartConfig config)
    {
        // Histogram is similar to bar chart with adjacent bars
        var dataPoints = config.Data.Select((d, i) => new
        {
            category = TruncateLabel(d.Category, 25),
            value = d.Value,
            color = d.Color ?? config.PrimaryColor
        }).ToList();

        // Unlike the column chart, no chart-level colour list or corner rounding is written, and
        // labels always tilt -45 degrees.
        var chartConfig = new
        {
            data = dataPoints,
            xAxes = new[]
            {
                new
                {
                    type = "CategoryAxis",
                    dataFields = new { category = "category" },
                    renderer = new
                    {
                        minGridDistance = 30,
                        labels = new
                        {
                            rotation = -45,
                            truncate = true,
                            maxWidth = 100
                        }
                    }
                }
            },
            yAxes = new[]
            {
                new
                {
                    type = "ValueAxis",
                    min = 0
                }
            },
            series = new[]
            {
                new
                {
                    type = "ColumnSeries",
                    dataFields = new { valueY = "value", categoryX = "category" },
                    columns = new
                    {
                        template = new
                        {
                            propertyFields = new { fill = "color", stroke = "color" },
                            strokeOpacity = 0,
                            tooltipText = "{categoryX}: {valueY}"
                        }
                    }
                }
            }
        };

        return JsonSerializer.Serialize(chartConfig, new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = false
        });
    }

    /// <summary>
    /// Cuts a label to at most maxLength characters, ending it with three dots: a 30-character
    /// label with maxLength 25 becomes its first 22 characters plus "...", 25 in all.
    /// </summary>
    private static string TruncateLabel(string label, int maxLength)
    {
        // Null and empty labels come back unchanged, so a null Category stays null.
        if (string.IsNullOrEmpty(label) || label.Length <= maxLength)
            return label;

        // A maxLength below 3 would make the Substring length negative and throw; every caller
        // passes 20 or more.
        return label.Substring(0, maxLength - 3) + "...";
    }
}
