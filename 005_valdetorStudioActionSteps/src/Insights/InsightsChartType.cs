/*
 * Lists chart kinds, which System.Text.Json writes as member-name strings rather than numbers.
 */
using System.Text.Json.Serialization;

namespace valdetor.Studio.ActionSteps.Insights;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum InsightsChartType
{
    ColumnChart,
    BarChart,
    LineChart,
    PieChart,
    Histogram
}
