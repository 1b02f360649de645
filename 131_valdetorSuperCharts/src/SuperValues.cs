/*
 * Enumerations for chart options: sorting, legend placement, time units, duration formats, chart
 * types and world map regions.
 */
using System.ComponentModel;

namespace valdetor.SuperCharts
{
    public enum SortBy
    {
        NoSort,
        Value,
        Category
    }
    public enum SortOrder
    {
        Ascending,
        Descending
    }
    /// <summary>
    /// TreemapChart lowercases the member name, so Right becomes the string "right" passed to the
    /// legend.
    /// </summary>
    public enum SuperLegendAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2
    }

    public enum SuperLegendPosition
    {
        Top = 0,
        Left = 1, 
        Bottom = 2,
        Right = 3
    }

    /// <summary>
    /// Each unit except None carries a duration format pattern in its Description, read by
    /// AsDurationFormat; None has none, so it yields an empty string.
    /// </summary>
    public enum TimeUnit
    {
        None = 0,
        [Description("S 'milliseconds'")]
        Milliseconds = 1,
        [Description("s.SS 'seconds'")]
        Seconds = 2,
        [Description("m:ss 'minutes'")]
        Minutes = 3,
        [Description("h:mm 'hours'")]
        Hours = 4,
        [Description("d 'days'")]
        Days = 5,
        [Description("w 'weeks'")]
        Weeks = 6,
        [Description("m 'months'")]
        Months = 7,
        [Description("y 'years'")]
        Years = 8
    }

    /// <summary>
    /// Members 1 to 4 share TimeUnit's patterns, but from Days on each pattern adds the next
    /// smaller unit (Days is "d.hh"), and members 9 to 15 are compound layouts such as "h:mm:ss".
    /// </summary>
    public enum DurationFormat
    {
        None = 0,
        [Description("S 'milliseconds'")]
        Milliseconds = 1,
        [Description("s.SS 'seconds'")]
        Seconds = 2,
        [Description("m:ss 'minutes'")]
        Minutes = 3,
        [Description("h:mm 'hours'")]
        Hours = 4,
        [Description("d.hh 'days'")]
        Days = 5,
        [Description("w.dd 'weeks'")]
        Weeks = 6,
        [Description("M.ww 'months'")]
        Months = 7,
        [Description("y.MM 'years'")]
        Years = 8,
        [Description("S'ms'")]
        XMillisecondYmillisecond = 9,
        [Description("h:mm:ss")]
        XhourYminuteZsecond = 10,
        [Description("h:mm")]
        XhourYminute = 11,
        [Description("d'd' hh:mm")]
        XdayYhourZminute = 12,
        [Description("w'w' d'd' hh:mm")]
        XweekYdayZhour = 13,
        [Description("w'w' d'd'")]
        XweekYday = 14,
        [Description("M'M' w'w' d'd' hh:mm")]
        XmonthYweekZday = 15
    }

    public enum ValdetorChartType
    {
        Column = 1,
        StackedColumn = 2,
        Bar = 3,
        StackedBar = 4,
        Line = 5,
        Pie = 6,
        Donut = 7,
        Tree = 8,
        DefaultLine = 9,
        /// <summary>
        /// An alias: line has the same value 5 as Line, so the two compare equal and cannot be told
        /// apart once stored.
        /// </summary>
        line = Line,
        line_dotted = 10,
        VariableColumn = 11,
        AssistantLine = 12,
        /// <summary>A line series with the area under it filled.</summary>
        Area = 13
    }

    public enum ValdetorWorldMapType
    {
        Canada,
        USA,
        UAE,
        Europe,
        NorthAmerica,
        World
    }

}
