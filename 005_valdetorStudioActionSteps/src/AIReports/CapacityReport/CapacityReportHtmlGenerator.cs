/*
 * Turns an already computed CapacityReportOutput and its CapacityReportConfig into one HTML page
 * string of KPI cards, Plotly charts and a summary table. GenerateHtml is the only public entry
 * point. It passes one StringBuilder through a fixed sequence of private Append methods, and each
 * one writes a section's markup followed by an inline script that calls Plotly.newPlot on the div
 * it just wrote. Chart data is built as C# anonymous objects and serialized to JSON, so their
 * property names are the Plotly attribute names. The header, KPI cards, patient journey and case
 * volume sections always render, while the other data sections return early when their input is
 * empty. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Web;

namespace valdetor.Studio.ActionSteps.AIReports.CapacityReport
{
    /// <summary>
    /// Generates an interactive HTML dashboard for a Surgical Suite Capacity Analysis.
    ///
    /// ASCII layout:
    /// +------------------------------------------------------------------+
    /// |  Header (dates, totals)                                           |
    /// |  KPI row: Cases | Cases/Weekday | Avg Duration | Utilisation | ... |
    /// |  Patient Journey (horizontal bar, one bar per step)               |
    /// |  Step-by-Resource Heatmap + Stacked Bar                           |
    /// |  Step Duration Histograms (median and P90 markers)                |
    /// |  Utilisation Bar + Cases/Weekday Bar                              |
    /// |  Concurrent Usage (scatter + average + P90)                       |
    /// |  Resource Occupancy by Hour (heatmap)                             |
    /// |  Case Volume: Day of Week | Hour by Category                      |
    /// |  Case Mix by Resource (category and specialty)                    |
    /// |  Resource-Hours per Day (bar with max marker)                     |
    /// |  Case Distribution Heatmap                                        |
    /// |  Summary Table                                                    |
    /// |  Footer                                                           |
    /// +------------------------------------------------------------------+
    /// </summary>
    public class CapacityReportHtmlGenerator
    {
        private static readonly string[] DayNamesShort = new[] { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
        /// <summary>
        /// Monday-first day names used as x labels of the day-of-week chart; their order must match
        /// dowOrder in AppendCaseVolumePatterns, and the first five positions are coloured as
        /// weekdays.
        /// </summary>
        private static readonly string[] DayNamesFull = new[] { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };

        /// <summary>
        /// Generates the complete HTML document from pre-computed report output and configuration.
        /// </summary>
        public string GenerateHtml(CapacityReportOutput output, CapacityReportConfig config)
        {
            // Almost every section reads both arguments, so null is rejected before anything is
            // written.
            ArgumentNullException.ThrowIfNull(output);
            ArgumentNullException.ThrowIfNull(config);

            // Preallocates 64K characters because the page carries the full stylesheet and many
            // serialized chart payloads; the builder still grows if the report is larger.
            var sb = new StringBuilder(65536);

            // The call order is the page order: the head, with the stylesheet and the Plotly
            // script tag, must come first so every later inline chart script finds Plotly defined.
            AppendHtmlHead(sb, config);
            AppendHeader(sb, output, config);
            AppendKpiCards(sb, output, config);
            AppendPatientJourney(sb, output, config);
            AppendStepByResourceHeatmap(sb, output, config);
            AppendStepHistograms(sb, output, config);
            AppendUtilizationThroughput(sb, output, config);
            AppendConcurrentUsage(sb, output, config);
            // The only section that works from output alone and takes no config.
            AppendResourceByHourHeatmap(sb, output);
            AppendCaseVolumePatterns(sb, output, config);
            AppendCategorySpecialtyMix(sb, output, config);
            AppendDailyResourceData(sb, output, config);
            AppendSummaryTable(sb, output, config);
            AppendFooter(sb, config);
            // The body and html elements opened in AppendHtmlHead are closed only here, so nothing
            // may be appended after these two lines.
            sb.AppendLine("</body>");
            sb.AppendLine("</html>");

            return sb.ToString();
        }

        #region HTML Structure

        /// <summary>
        /// Writes everything from the doctype through the opening body tag; the title is
        /// HTML-encoded, and Plotly is loaded by a plain synchronous script tag so it exists before
        /// any inline chart script below runs.
        /// </summary>
        private static void AppendHtmlHead(StringBuilder sb, CapacityReportConfig config)
        {
            sb.AppendLine("<!DOCTYPE html>");
            sb.AppendLine("<html lang=\"en\">");
            sb.AppendLine("<head>");
            sb.AppendLine("    <meta charset=\"UTF-8\">");
            sb.AppendLine("    <meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\">");
            sb.AppendLine($"    <title>{Enc(config.ReportTitle)}</title>");
            sb.AppendLine("    <script src=\"https://cdn.plot.ly/plotly-2.35.2.min.js\"></script>");
            sb.AppendLine(GetStyles());
            sb.AppendLine("</head>");
            sb.AppendLine("<body>");
        }

        private static void AppendHeader(StringBuilder sb, CapacityReportOutput output, CapacityReportConfig config)
        {
            var term = config.ResourceTerm;
            // The plural is made by appending "s" to ResourceTerm, so "room" becomes "rooms".
            var termPlural = term + "s";
            sb.AppendLine("<div class=\"header\">");
            sb.AppendLine($"    <h1>{Enc(config.ReportTitle)}</h1>");
            // F0 rounds total resource hours to whole hours, e.g. 1234.6 is shown as 1235.
            sb.AppendLine($"    <p>{Enc(output.DateRangeDisplay)} | {output.TotalCases} cases across {output.TotalResources} {termPlural} | {output.TotalResourceHours:F0} total {term} hours</p>");
            sb.AppendLine("</div>");
        }

        #endregion

        #region KPI Cards

        /// <summary>
        /// Writes four cards that always appear (total cases, cases per weekday, average duration,
        /// utilisation), then up to three step-median cards found by label, then an elective-share
        /// card gated on the category column.
        /// </summary>
        private static void AppendKpiCards(StringBuilder sb, CapacityReportOutput output, CapacityReportConfig config)
        {
            var term = config.ResourceTerm;
            var termPlural = term + "s";
            sb.AppendLine("<div class=\"section\">");
            sb.AppendLine("    <h2>Key Performance Indicators</h2>");
            sb.AppendLine($"    <div class=\"sub\">Summary metrics across all {output.TotalResources} {termPlural}</div>");
            sb.AppendLine("    <div class=\"kpi-grid\">");

            AppendKpiCard(sb, $"{output.TotalCases}", "Total Cases");
            // F1 keeps one decimal for cases per weekday, and F0 rounds duration to whole minutes
            // and utilisation to whole percent, e.g. an average of 87.6 minutes shows as 88m.
            AppendKpiCard(sb, $"{output.CasesPerWeekday:F1}", "Cases / Weekday");
            AppendKpiCard(sb, $"{output.AverageCaseDurationMinutes:F0}m", "Avg Case Duration");
            AppendKpiCard(sb, $"{output.OverallUtilizationPercent:F0}%", "Avg Utilisation");

            // Step KPIs are found by exact, case-sensitive label match; if no step carries that
            // label, FirstOrDefault returns null and the card is left out instead of failing.
            var surgeryKpi = output.StepKpis.FirstOrDefault(k => k.Label == "Surgery");
            var recoveryKpi = output.StepKpis.FirstOrDefault(k => k.Label == "Recovery");
            var clearanceKpi = output.StepKpis.FirstOrDefault(k => k.Label == "Room Clearance");

            if (surgeryKpi != null)
                AppendKpiCard(sb, $"{surgeryKpi.MedianMinutes:F0}m", "Median Surgery");
            if (recoveryKpi != null)
                AppendKpiCard(sb, $"{recoveryKpi.MedianMinutes:F0}m", "Median Recovery");
            if (clearanceKpi != null)
                AppendKpiCard(sb, $"{clearanceKpi.MedianMinutes:F0}m", $"Median {char.ToUpper(term[0])}{term[1..]} Clearance");

            // Ties the elective card to the presence of a category column name, whatever value
            // ElectivePercent holds.
            if (config.CategoryColumnName != null)
                AppendKpiCard(sb, $"{output.ElectivePercent:F0}%", "Elective Cases");

            sb.AppendLine("    </div>");
            sb.AppendLine("</div>");
        }

        /// <summary>
        /// Both value and label pass through Enc, so even the numeric strings are HTML-encoded
        /// before going into the card markup.
        /// </summary>
        private static void AppendKpiCard(StringBuilder sb, string value, string label)
        {
            sb.AppendLine($"        <div class=\"kpi-card\"><div class=\"value\">{Enc(value)}</div><div class=\"label\">{Enc(label)}</div></div>");
        }

        #endregion

        #region Patient Journey

        /// <summary>
        /// The bars come from the medians in output.StepDurations, while the coloured legend above
        /// them is built from config.Steps, so both lists are expected to describe the same steps
        /// in the same order.
        /// </summary>
        private static void AppendPatientJourney(StringBuilder sb, CapacityReportOutput output, CapacityReportConfig config)
        {
            // Adds up the per-step medians, e.g. medians of 15, 90 and 40 minutes give a 145
            // minute journey; this is a sum of medians, not the median of whole-journey times.
            var journeyTotal = output.StepDurations.Sum(s => s.Median);
            var legend = new StringBuilder();
            for (var i = 0; i < config.Steps.Count; i++)
            {
                // Legend numbering is 1-based and follows the config step order.
                legend.Append($"<div class=\"step-legend-item\"><span class=\"dot\" style=\"background:{config.Steps[i].Color}\"></span>");
                legend.Append($"<span>{i + 1}. {Enc(config.Steps[i].Label)}</span></div>");
            }

            sb.AppendLine("<div class=\"section\">");
            sb.AppendLine("    <h2>Patient Journey - The 8 Steps</h2>");
            sb.AppendLine($"    <div class=\"sub\">Median duration of each step across all {config.ResourceTerm}s (total median journey: {journeyTotal:F0} min)</div>");
            sb.AppendLine($"    <div class=\"step-legend\">{legend}</div>");
            sb.AppendLine("    <div id=\"chart_journey\"></div>");
            sb.AppendLine("</div>");

            // Labels, values and colours are all reversed in the same way, so index i still pairs
            // the same label, bar length and colour after the flip.
            var reversedLabels = output.StepDurations.Select(s => s.Label).Reverse().ToList();
            var reversedValues = output.StepDurations.Select(s => s.Median).Reverse().ToList();
            var reversedColors = output.StepDurations.Select(s => s.Color).Reverse().ToList();
            // Bar text shows whole minutes, e.g. 42.6 becomes "43 min", while the hover template
            // keeps one decimal.
            var textValues = reversedValues.Select(v => (string)$"{v:F0} min").ToList();

            // Horizontal bar, reversed so the first step is shown at the top
            var trace = new
            {
                y = reversedLabels,
                x = reversedValues,
                orientation = "h",
                type = "bar",
                marker = new { color = reversedColors },
                text = textValues,
                textposition = "auto",
                textfont = new { color = "white", size = 13 },
                hovertemplate = "%{y}: %{x:.1f} min<extra></extra>",
            };

            // The wide left margin leaves room for the step names on the y axis.
            var layout = new
            {
                xaxis = new { title = "Minutes" },
                height = 380,
                margin = new { l = 160, r = 40, t = 20, b = 50 },
                plot_bgcolor = "#fafafa",
                paper_bgcolor = "white",
            };

            // AppendPlotlyChart wraps this single trace in an array for Plotly.newPlot.
            AppendPlotlyChart(sb, "chart_journey", trace, layout);
        }

        #endregion

        #region Step by Resource Heatmap

        /// <summary>
        /// Draws two views of one matrix: rows of StepByResourceMedians are resources, paired with
        /// ResourceDisplayNames, and columns are steps, paired with config.Steps. The first view is
        /// a heatmap and the second a stacked bar. The section is skipped when there are no
        /// resources or no matrix rows.
        /// </summary>
        private static void AppendStepByResourceHeatmap(StringBuilder sb, CapacityReportOutput output, CapacityReportConfig config)
        {
            if (output.Resources.Count == 0 || output.StepByResourceMedians.Count == 0)
                return;

            var stepLabels = config.Steps.Select(s => s.Label).ToList();

            var zValues = output.StepByResourceMedians;
            // Cell text is whole minutes with an "m" suffix, e.g. 27.4 shows "27m", and Plotly
            // draws it on each cell through the "%{text}" template.
            var textValues = output.StepByResourceMedians.Select(
                row => row.Select(v => (string)$"{v:F0}m").ToList()).ToList();

            sb.AppendLine("<div class=\"section\">");
            // Uses the same capitalisation as the clearance KPI card, so ResourceTerm must be
            // non-empty here too.
            sb.AppendLine($"    <h2>Step Duration by Operating {char.ToUpper(config.ResourceTerm[0])}{config.ResourceTerm[1..]}</h2>");
            sb.AppendLine("    <div class=\"sub\">Left: median minutes per step per resource (darker = longer). Right: stacked step breakdown.</div>");
            sb.AppendLine("    <div class=\"two-col\">");
            sb.AppendLine("        <div><div id=\"chart_heatmap\"></div></div>");
            sb.AppendLine("        <div><div id=\"chart_stacked\"></div></div>");
            sb.AppendLine("    </div>");
            sb.AppendLine("</div>");

            var heatTrace = new
            {
                z = zValues,
                x = stepLabels,
                y = output.ResourceDisplayNames,
                text = textValues,
                texttemplate = "%{text}",
                type = "heatmap",
                colorscale = "YlOrRd",
                colorbar = new { title = "Minutes" },
                hovertemplate = "Resource: %{y}<br>Step: %{x}<br>Median: %{z:.1f} min<extra></extra>",
            };

            var heatLayout = new
            {
                height = 400,
                margin = new { l = 100, r = 40, t = 20, b = 80 },
                xaxis = new { tickangle = -30 },
                plot_bgcolor = "white",
                paper_bgcolor = "white",
            };

            AppendPlotlyChart(sb, "chart_heatmap", heatTrace, heatLayout);

            // Stacked bar (one trace per step)
            var stackedTraces = new List<object>();
            // One trace per step, each taking column stepIdx from every resource row; with barmode
            // "stack" each resource's bar height is the sum of its step medians. Every row needs
            // at least config.Steps.Count entries or row[stepIndex] throws.
            for (var stepIdx = 0; stepIdx < config.Steps.Count; stepIdx++)
            {
                // The lambda reads this local copy, and ToList runs it right away, so each trace
                // gets its own step's column.
                var stepIndex = stepIdx;
                var rawValues = output.StepByResourceMedians.Select(row => row[stepIndex]).ToList();
                stackedTraces.Add(new
                {
                    name = config.Steps[stepIdx].Label,
                    x = output.ResourceDisplayNames,
                    y = rawValues,
                    type = "bar",
                    marker = new { color = config.Steps[stepIdx].Color },
                    hovertemplate = config.Steps[stepIdx].Label + ": %{y:.0f} min<extra></extra>",
                });
            }

            // The horizontal legend is anchored just above the plot area (y 1.02 in paper units),
            // so the step names take no width from the bars.
            var stackLayout = new
            {
                barmode = "stack",
                height = 400,
                margin = new { l = 60, r = 40, t = 20, b = 50 },
                yaxis = new { title = "Total Median Minutes" },
                legend = new { orientation = "h", yanchor = "bottom", y = 1.02, xanchor = "center", x = 0.5 },
                plot_bgcolor = "#fafafa",
                paper_bgcolor = "white",
            };

            AppendPlotlyChartMultiTrace(sb, "chart_stacked", stackedTraces, stackLayout);
        }

        #endregion

        #region Step Histograms

        /// <summary>
        /// One small histogram per step, all inside one section card. A step whose Values list is
        /// empty is skipped, but the loop index still numbers the chart ids, so ids stay unique.
        /// </summary>
        private static void AppendStepHistograms(StringBuilder sb, CapacityReportOutput output, CapacityReportConfig config)
        {
            if (output.StepHistograms.Count == 0)
                return;

            sb.AppendLine("<div class=\"section\">");
            sb.AppendLine("    <h2>Step Duration Distributions</h2>");
            sb.AppendLine("    <div class=\"sub\">Histogram for each step - dotted line = median, dashed red = P90</div>");

            for (var idx = 0; idx < output.StepHistograms.Count; idx++)
            {
                var hist = output.StepHistograms[idx];
                if (hist.Values.Count == 0)
                    continue;

                var chartId = $"chart_hist_{idx}";
                // The median, P90 and mean come precomputed on the histogram object; n is the
                // count of raw values being binned.
                sb.AppendLine($"    <h3 class=\"hist-title\">{Enc(hist.Label)} <span class=\"hist-stats\">Median: {hist.Median:F0}m | P90: {hist.P90:F0}m | Avg: {hist.Mean:F0}m | n={hist.Values.Count}</span></h3>");
                sb.AppendLine($"    <div id=\"{chartId}\"></div>");

                // Bin width grows with the step's median: under 30 minutes gives 5, under 100
                // gives 10, anything else 15; e.g. a median of 45 gives 10-minute bins and a
                // median of 120 gives 15.
                var binSize = hist.Median < 30 ? 5 : hist.Median < 100 ? 10 : 15;

                var trace = new
                {
                    x = hist.Values,
                    type = "histogram",
                    marker = new { color = hist.Color, opacity = 0.85 },
                    xbins = new { size = binSize },
                    hovertemplate = "%{x:.0f} min<br>Count: %{y}<extra></extra>",
                };

                // The two shapes use yref "paper" with y0 0 and y1 1, so each vertical marker
                // spans the full plot height whatever the bar counts: dotted black at the median
                // and dashed red at P90.
                var layout = new
                {
                    height = 220,
                    margin = new { l = 50, r = 30, t = 10, b = 40 },
                    xaxis = new { title = "Minutes" },
                    yaxis = new { title = "Cases" },
                    showlegend = false,
                    plot_bgcolor = "#fafafa",
                    paper_bgcolor = "white",
                    shapes = new object[]
                    {
                        new { type = "line", x0 = hist.Median, x1 = hist.Median, y0 = 0, y1 = 1, yref = "paper", line = new { color = "black", width = 1.5, dash = "dot" } },
                        new { type = "line", x0 = hist.P90, x1 = hist.P90, y0 = 0, y1 = 1, yref = "paper", line = new { color = "red", width = 1.2, dash = "dash" } },
                    },
                };

                AppendPlotlyChart(sb, chartId, trace, layout);
            }

            // Closes the section div opened before the loop.
            sb.AppendLine("</div>");
        }

        #endregion

        #region Utilization & Throughput

        /// <summary>
        /// Draws paired per-resource bar charts from ResourceUtilizations: utilisation coloured by
        /// band, and cases per weekday. The section is skipped when the list is empty.
        /// </summary>
        private static void AppendUtilizationThroughput(StringBuilder sb, CapacityReportOutput output, CapacityReportConfig config)
        {
            if (output.ResourceUtilizations.Count == 0)
                return;

            sb.AppendLine("<div class=\"section\">");
            sb.AppendLine("    <h2>OR Utilisation &amp; Throughput</h2>");
            // Available hours per day come from the configured operating window, e.g. 07:30 to
            // 17:30 gives 10 hours; here the value only feeds the caption.
            var dayHours = (config.OperatingDayEnd - config.OperatingDayStart).TotalHours;
            sb.AppendLine($"    <div class=\"sub\">Based on in-room time vs available hours ({output.TotalWeekdays} weekdays x {dayHours:F0} hrs). Green &ge;75%, Orange &ge;50%, Red &lt;50%</div>");
            sb.AppendLine("    <div class=\"two-col\">");
            sb.AppendLine("        <div><h3 class=\"chart-subtitle\">Utilisation Rate</h3><div id=\"chart_util\"></div></div>");
            sb.AppendLine("        <div><h3 class=\"chart-subtitle\">Cases per Weekday</h3><div id=\"chart_cpd\"></div></div>");
            sb.AppendLine("    </div>");
            sb.AppendLine("</div>");

            // Labels come from config.FormatResourceName rather than ResourceDisplayNames, so both
            // charts follow the order of ResourceUtilizations.
            var resLabels = output.ResourceUtilizations.Select(r => config.FormatResourceName(r.ResourceName)).ToList();
            var utilValues = output.ResourceUtilizations.Select(r => r.UtilizationPercent).ToList();
            // Colour bands: 75 and above is green, 50 up to 75 is orange, below 50 is red; e.g. 82
            // is green, 63 is orange and 49.9 is red.
            var utilColors = utilValues.Select(u => u >= 75 ? "#4CAF50" : u >= 50 ? "#FF9800" : "#F44336").ToList();
            var utilText = utilValues.Select(u => (string)$"{u:F0}%").ToList();

            // Utilization bar
            var utilTrace = new
            {
                x = resLabels,
                y = utilValues,
                type = "bar",
                marker = new { color = utilColors },
                text = utilText,
                textposition = "auto",
                textfont = new { size = 13, color = "white" },
                hovertemplate = "%{x}: %{y:.1f}% utilisation<extra></extra>",
            };

            var utilLayout = new
            {
                height = 350,
                margin = new { l = 60, r = 40, t = 20, b = 50 },
                yaxis = new { title = "Utilisation %", range = new[] { 0, 100 } },
                plot_bgcolor = "#fafafa",
                paper_bgcolor = "white",
            };

            AppendPlotlyChart(sb, "chart_util", utilTrace, utilLayout);

            // Cases per weekday
            var cpdValues = output.ResourceUtilizations.Select(r => r.CasesPerWeekday).ToList();
            // Bar text keeps one decimal, e.g. 3.24 shows as "3.2".
            var cpdText = cpdValues.Select(c => (string)$"{c:F1}").ToList();

            var cpdTrace = new
            {
                x = resLabels,
                y = cpdValues,
                type = "bar",
                marker = new { color = "#1a237e" },
                text = cpdText,
                textposition = "auto",
                textfont = new { size = 13, color = "white" },
                hovertemplate = "%{x}: %{y:.1f} cases/day<extra></extra>",
            };

            var cpdLayout = new
            {
                height = 350,
                margin = new { l = 60, r = 40, t = 20, b = 50 },
                yaxis = new { title = "Cases per Weekday" },
                plot_bgcolor = "#fafafa",
                paper_bgcolor = "white",
            };

            AppendPlotlyChart(sb, "chart_cpd", cpdTrace, cpdLayout);
        }

        #endregion

        #region Concurrent Usage

        private static void AppendConcurrentUsage(StringBuilder sb, CapacityReportOutput output, CapacityReportConfig config)
        {
            if (output.TimeOfDayLabels.Count == 0)
                return;

            sb.AppendLine("<div class=\"section\">");
            sb.AppendLine("    <h2>Concurrent Room Usage Throughout the Day</h2>");
            sb.AppendLine("    <div class=\"sub\">Faint blue = individual weekdays, faint red = weekends. Bold navy = weekday average. Dashed red = P90.</div>");
            sb.AppendLine("    <div id=\"chart_conc\"></div>");
            sb.AppendLine("</div>");

            // Plotly draws traces in list order, so the per-day lines are added first and the
            // average and P90 lines are appended last to sit on top of them.
            var traces = new List<object>();

            // Individual daily traces
            foreach (var day in output.DailyUsageTraces)
            {
                // Weekdays and weekends get different translucent colours; the 0.15 alpha lets
                // many overlapping days build up visible density.
                var color = day.IsWeekend ? "rgba(239,83,80,0.15)" : "rgba(66,165,245,0.15)";
                // The inner "line = new { color, ... }" uses a projection initializer, so the
                // local becomes a JSON property named color.
                traces.Add(new
                {
                    x = output.TimeOfDayLabels,
                    y = day.Values,
                    type = "scatter",
                    mode = "lines",
                    line = new { color, width = 1 },
                    name = day.DateLabel,
                    showlegend = false,
                    hovertemplate = day.DateLabel + "<br>%{x}: %{y} resources<extra></extra>",
                });
            }

            // Weekday average
            traces.Add(new
            {
                x = output.TimeOfDayLabels,
                y = output.ConcurrentUsageAverage,
                type = "scatter",
                mode = "lines",
                line = new { color = "#1a237e", width = 3 },
                name = "Weekday Average",
                showlegend = true,
                hovertemplate = "Average<br>%{x}: %{y:.1f} resources<extra></extra>",
            });

            // P90
            traces.Add(new
            {
                x = output.TimeOfDayLabels,
                y = output.ConcurrentUsageP90,
                type = "scatter",
                mode = "lines",
                line = new { color = "#e53935", width = 2, dash = "dash" },
                name = "P90 (Weekday)",
                showlegend = true,
                hovertemplate = "P90<br>%{x}: %{y} resources<extra></extra>",
            });

            // The y range runs to TotalResources + 0.5, so the dotted capacity line at
            // TotalResources (e.g. 6 for six rooms) sits just below the top edge instead of on it.
            // On the y axis, dtick 1 gives one gridline per resource; on the category x axis,
            // dtick 12 labels every twelfth time slot.
            var layout = new
            {
                height = 450,
                margin = new { l = 60, r = 40, t = 20, b = 50 },
                xaxis = new { title = "Time of Day", tickangle = -45, dtick = 12 },
                yaxis = new { title = "Resources Occupied", range = new[] { 0, output.TotalResources + 0.5 }, dtick = 1 },
                shapes = new object[]
                {
                    new { type = "line", xref = "paper", x0 = 0, x1 = 1, yref = "y", y0 = output.TotalResources, y1 = output.TotalResources, line = new { color = "#999", width = 2, dash = "dot" } },
                },
                annotations = new object[]
                {
                    new { x = 1, xref = "paper", y = output.TotalResources, yref = "y", text = $"Max Capacity ({output.TotalResources})", showarrow = false, xanchor = "right", font = new { size = 11, color = "#999" } },
                },
                legend = new { orientation = "h", y = 1.08, x = 0.5, xanchor = "center" },
                plot_bgcolor = "#fafafa",
                paper_bgcolor = "white",
            };

            AppendPlotlyChartMultiTrace(sb, "chart_conc", traces, layout);
        }

        #endregion

        #region Resource by Hour Heatmap

        /// <summary>
        /// Heatmap of resources by clock hour. Each row of ResourceByHourOccupancy is one resource,
        /// paired with ResourceDisplayNames, and is expected to hold 24 percentages, one for each
        /// hour from 00:00 to 23:00.
        /// </summary>
        private static void AppendResourceByHourHeatmap(StringBuilder sb, CapacityReportOutput output)
        {
            if (output.ResourceByHourOccupancy.Count == 0)
                return;

            // Hour labels are zero-padded, e.g. 7 becomes "07:00".
            var hourLabels = Enumerable.Range(0, 24).Select(h => (string)$"{h:D2}:00").ToList();
            var textValues = output.ResourceByHourOccupancy.Select(
                row => row.Select(v => (string)$"{v:F0}%").ToList()).ToList();
            var zValues = output.ResourceByHourOccupancy;

            sb.AppendLine("<div class=\"section\">");
            sb.AppendLine("    <h2>Room Occupancy by Hour</h2>");
            sb.AppendLine("    <div class=\"sub\">Percentage of weekdays each resource is occupied during each hour. Darker = busier.</div>");
            sb.AppendLine("    <div id=\"chart_roomhour\"></div>");
            sb.AppendLine("</div>");

            // The colour-scale stops at 0, 0.5 and 1 are relative to the data's own minimum and
            // maximum rather than fixed percentages, so the darkest blue marks the busiest cell
            // present.
            var trace = new
            {
                z = zValues,
                x = hourLabels,
                y = output.ResourceDisplayNames,
                text = textValues,
                texttemplate = "%{text}",
                type = "heatmap",
                colorscale = new object[]
                {
                    new object[] { 0, "#f5f5f5" },
                    new object[] { 0.5, "#42a5f5" },
                    new object[] { 1.0, "#0d47a1" },
                },
                colorbar = new { title = "% Occupied" },
                hovertemplate = "%{y} at %{x}: %{z:.0f}% occupied<extra></extra>",
            };

            // dtick 2 shows every second hour label so the 24 labels do not crowd.
            var layout = new
            {
                height = 380,
                margin = new { l = 100, r = 40, t = 20, b = 60 },
                xaxis = new { title = "Hour of Day", tickangle = -45, dtick = 2 },
                plot_bgcolor = "white",
                paper_bgcolor = "white",
            };

            AppendPlotlyChart(sb, "chart_roomhour", trace, layout);
        }

        #endregion

        #region Case Volume Patterns

        /// <summary>
        /// Always renders, even with no data: a day-of-week bar chart and an hour-of-day stacked
        /// bar with one trace per category in CasesByHourByCategory.
        /// </summary>
        private static void AppendCaseVolumePatterns(StringBuilder sb, CapacityReportOutput output, CapacityReportConfig config)
        {
            sb.AppendLine("<div class=\"section\">");
            sb.AppendLine("    <h2>Case Volume Patterns</h2>");
            sb.AppendLine("    <div class=\"sub\">When are the resources busiest?</div>");
            sb.AppendLine("    <div class=\"two-col\">");
            sb.AppendLine("        <div><h3 class=\"chart-subtitle\">By Day of Week</h3><div id=\"chart_dow\"></div></div>");
            sb.AppendLine("        <div><h3 class=\"chart-subtitle\">By Hour (Elective vs Emergency)</h3><div id=\"chart_hour\"></div></div>");
            sb.AppendLine("    </div>");
            sb.AppendLine("</div>");

            // Day of week - C# index 0=Sun..6=Sat, display order Mon..Sun
            var dowOrder = new[] { 1, 2, 3, 4, 5, 6, 0 }; // Mon..Sun
            // Reorders the Sunday-first source into Monday-first display order: source index 1
            // (Monday) goes to position 0, and index 0 (Sunday) goes to position 6.
            // CasesByDayOfWeek must hold at least 7 entries.
            var dowValues = dowOrder.Select(i => output.CasesByDayOfWeek[i]).ToArray();
            // Display positions 0 to 4 are Monday to Friday and get the dark weekday colour;
            // positions 5 and 6, Saturday and Sunday, get the light one.
            var dowBarColors = DayNamesFull.Select((_, i) => i < 5 ? "#1a237e" : "#90CAF9").ToList();

            var dowTrace = new
            {
                x = DayNamesFull,
                y = dowValues,
                type = "bar",
                marker = new { color = dowBarColors },
                hovertemplate = "%{x}: %{y} cases<extra></extra>",
            };

            var dowLayout = new
            {
                height = 350,
                margin = new { l = 60, r = 40, t = 20, b = 50 },
                yaxis = new { title = "Cases" },
                plot_bgcolor = "#fafafa",
                paper_bgcolor = "white",
            };

            AppendPlotlyChart(sb, "chart_dow", dowTrace, dowLayout);

            // Hour broken by category
            var hourLabels = Enumerable.Range(0, 24).Select(h => (string)$"{h:D2}:00").ToList();
            // Colours cycle by trace index, so with more than six categories the seventh reuses
            // the first colour.
            var categoryColors = new[] { "#2196F3", "#F44336", "#4CAF50", "#FF9800", "#9C27B0", "#00BCD4" };

            var hourTraces = new List<object>();
            var colorIdx = 0;
            // The dictionary's enumeration order sets both stacking order and colour assignment;
            // each value list is plotted against the 24 hour labels.
            foreach (var kvp in output.CasesByHourByCategory)
            {
                hourTraces.Add(new
                {
                    name = kvp.Key,
                    x = hourLabels,
                    y = kvp.Value,
                    type = "bar",
                    marker = new { color = categoryColors[colorIdx % categoryColors.Length] },
                });
                colorIdx++;
            }

            var hourLayout = new
            {
                barmode = "stack",
                height = 350,
                margin = new { l = 60, r = 40, t = 20, b = 50 },
                yaxis = new { title = "Cases" },
                legend = new { orientation = "h", yanchor = "bottom", y = 1.02, xanchor = "center", x = 0.5 },
                plot_bgcolor = "#fafafa",
                paper_bgcolor = "white",
            };

            AppendPlotlyChartMultiTrace(sb, "chart_hour", hourTraces, hourLayout);
        }

        #endregion

        #region Category / Specialty Mix

        /// <summary>
        /// Draws stacked case-count bars per resource, by category and by specialty. Which mixes
        /// have data decides whether the section uses two columns, a single chart, or is skipped
        /// entirely.
        /// </summary>
        private static void AppendCategorySpecialtyMix(StringBuilder sb, CapacityReportOutput output, CapacityReportConfig config)
        {
            var hasCaseMix = output.CategoryMixByResource.Count > 0;
            var hasSpecialtyMix = output.SpecialtyMixByResource.Count > 0;

            if (!hasCaseMix && !hasSpecialtyMix)
                return;

            sb.AppendLine("<div class=\"section\">");
            sb.AppendLine("    <h2>Case Mix by Operating Room</h2>");

            // Container divs are written before either script, and each script is emitted only for
            // a mix that has data, so every newPlot call finds its element.
            if (hasCaseMix && hasSpecialtyMix)
            {
                sb.AppendLine("    <div class=\"sub\">Left: elective vs emergency. Right: specialty distribution.</div>");
                sb.AppendLine("    <div class=\"two-col\">");
                sb.AppendLine("        <div><div id=\"chart_catmix\"></div></div>");
                sb.AppendLine("        <div><div id=\"chart_specmix\"></div></div>");
                sb.AppendLine("    </div>");
            }
            else if (hasCaseMix)
            {
                sb.AppendLine("    <div id=\"chart_catmix\"></div>");
            }
            else
            {
                sb.AppendLine("    <div id=\"chart_specmix\"></div>");
            }

            sb.AppendLine("</div>");

            var categoryColors = new[] { "#2196F3", "#F44336", "#4CAF50", "#FF9800", "#9C27B0", "#00BCD4" };
            // A separate eight-shade blue palette for specialties, cycled by index in the same way
            // as the category colours.
            var specialtyColors = new[] { "#1a237e", "#283593", "#3949ab", "#5c6bc0", "#7986cb", "#9fa8da", "#c5cae9", "#e8eaf6" };

            if (hasCaseMix)
            {
                var catTraces = new List<object>();
                var colorIdx = 0;
                // Each dictionary entry becomes one stack layer; its value list is plotted against
                // ResourceDisplayNames and so is expected in that resource order.
                foreach (var kvp in output.CategoryMixByResource)
                {
                    catTraces.Add(new
                    {
                        name = kvp.Key,
                        x = output.ResourceDisplayNames,
                        y = kvp.Value,
                        type = "bar",
                        marker = new { color = categoryColors[colorIdx % categoryColors.Length] },
                    });
                    colorIdx++;
                }

                var catLayout = new
                {
                    barmode = "stack",
                    height = 380,
                    margin = new { l = 60, r = 40, t = 20, b = 50 },
                    yaxis = new { title = "Cases" },
                    legend = new { orientation = "h", yanchor = "bottom", y = 1.02, xanchor = "center", x = 0.5 },
                    plot_bgcolor = "#fafafa",
                    paper_bgcolor = "white",
                };

                AppendPlotlyChartMultiTrace(sb, "chart_catmix", catTraces, catLayout);
            }

            if (hasSpecialtyMix)
            {
                var specTraces = new List<object>();
                var colorIdx = 0;
                foreach (var kvp in output.SpecialtyMixByResource)
                {
                    specTraces.Add(new
                    {
                        name = kvp.Key,
                        x = output.ResourceDisplayNames,
                        y = kvp.Value,
                        type = "bar",
                        marker = new { color = specialtyColors[colorIdx % specialtyColors.Length] },
                    });
                    colorIdx++;
                }

                var specLayout = new
                {
                    barmode = "stack",
                    height = 380,
                    margin = new { l = 60, r = 40, t = 20, b = 50 },
                    yaxis = new { title = "Cases" },
                    legend = new { orientation = "h", yanchor = "bottom", y = 1.02, xanchor = "center", x = 0.5, font = new { size = 10 } },
                    plot_bgcolor = "#fafafa",
                    paper_bgcolor = "white",
                };

                AppendPlotlyChartMultiTrace(sb, "chart_specmix", specTraces, specLayout);
            }
        }

        #endregion

        #region Daily Resource Data

        /// <summary>
        /// Draws two charts over the days in DailyResourceData: resource-hours used per day against
        /// the daily maximum, and a resource-by-day heatmap of case counts. The section is skipped
        /// when there are no days.
        /// </summary>
        private static void AppendDailyResourceData(StringBuilder sb, CapacityReportOutput output, CapacityReportConfig config)
        {
            if (output.DailyResourceData.Count == 0)
                return;

            sb.AppendLine("<div class=\"section\">");
            sb.AppendLine("    <h2>Daily Room-Hours &amp; Case Distribution</h2>");
            sb.AppendLine("    <div class=\"sub\">Top: resource-hours per day (navy = weekday, pink = weekend). Bottom: cases per resource per day.</div>");
            sb.AppendLine("    <div id=\"chart_drh\"></div>");
            sb.AppendLine("    <div style=\"height:16px\"></div>");
            sb.AppendLine("    <div id=\"chart_rdc\"></div>");
            sb.AppendLine("</div>");

            // Resource-Hours per day
            var dateLabels = output.DailyResourceData.Select(d => d.DateLabel).ToList();
            var rhValues = output.DailyResourceData.Select(d => d.ResourceHours).ToList();
            var barColors = output.DailyResourceData.Select(d => d.IsWeekend ? "#ef9a9a" : "#1a237e").ToList();

            var dayHours = (config.OperatingDayEnd - config.OperatingDayStart).TotalHours;
            // The reference line assumes every resource is in use for the full operating window,
            // e.g. 6 resources × 10 hours = 60 resource-hours.
            var maxPossible = output.TotalResources * dayHours;

            var drhTrace = new
            {
                x = dateLabels,
                y = rhValues,
                type = "bar",
                marker = new { color = barColors },
                hovertemplate = "%{x}: %{y:.1f} resource-hours<extra></extra>",
            };

            // The annotation spells out that maximum, e.g. "Max (6x10h=60h)", right-aligned at the
            // end of the dotted line.
            var drhLayout = new
            {
                height = 350,
                margin = new { l = 60, r = 40, t = 20, b = 80 },
                yaxis = new { title = "Resource-Hours Used" },
                xaxis = new { tickangle = -45 },
                shapes = new object[]
                {
                    new { type = "line", xref = "paper", x0 = 0, x1 = 1, yref = "y", y0 = maxPossible, y1 = maxPossible, line = new { color = "#999", width = 2, dash = "dot" } },
                },
                annotations = new object[]
                {
                    new { x = 1, xref = "paper", y = maxPossible, yref = "y", text = $"Max ({output.TotalResources}x{dayHours:F0}h={maxPossible:F0}h)", showarrow = false, xanchor = "right", font = new { size = 11, color = "#999" } },
                },
                plot_bgcolor = "#fafafa",
                paper_bgcolor = "white",
            };

            AppendPlotlyChart(sb, "chart_drh", drhTrace, drhLayout);

            // Per-resource case distribution over time
            if (output.Resources.Count > 0)
            {
                // Transposes the per-day data into resource rows: row ri takes
                // CasesPerResource[ri] from each day, and a day whose list is too short gives 0.
                // For example, with three resources and a day holding [2, 5], the third resource
                // gets 0 for that day.
                var csMatrix = output.Resources.Select((resource, ri) =>
                    output.DailyResourceData.Select(d =>
                        d.CasesPerResource.Count > ri ? d.CasesPerResource[ri] : 0).ToList()).ToList();
                // Zero cells get empty text, so only days with cases show a number; counts are
                // written in invariant culture.
                var csText = csMatrix.Select(row => row.Select(v => v > 0 ? v.ToString(CultureInfo.InvariantCulture) : "").ToList()).ToList();

                var csHeatTrace = new
                {
                    z = csMatrix,
                    x = dateLabels,
                    y = output.ResourceDisplayNames,
                    text = csText,
                    texttemplate = "%{text}",
                    type = "heatmap",
                    colorscale = new object[]
                    {
                        new object[] { 0, "#fafafa" },
                        new object[] { 0.3, "#a5d6a7" },
                        new object[] { 0.6, "#ff9800" },
                        new object[] { 1.0, "#d32f2f" },
                    },
                    colorbar = new { title = "Cases" },
                    hovertemplate = "%{y} on %{x}: %{z} cases<extra></extra>",
                };

                var csHeatLayout = new
                {
                    height = 380,
                    margin = new { l = 100, r = 40, t = 20, b = 80 },
                    xaxis = new { tickangle = -45 },
                    plot_bgcolor = "white",
                    paper_bgcolor = "white",
                };

                AppendPlotlyChart(sb, "chart_rdc", csHeatTrace, csHeatLayout);
            }
        }

        #endregion

        #region Summary Table

        /// <summary>
        /// One table row per ResourceSummaryRows entry: fixed OR, Cases and Util% columns, then one
        /// column per configured step, then Total. The table is skipped when there are no rows.
        /// </summary>
        private static void AppendSummaryTable(StringBuilder sb, CapacityReportOutput output, CapacityReportConfig config)
        {
            if (output.ResourceSummaryRows.Count == 0)
                return;

            sb.AppendLine("<div class=\"section\">");
            sb.AppendLine("    <h2>Detailed OR Summary</h2>");
            sb.AppendLine("    <div class=\"sub\">Per-resource statistics for all steps (median minutes)</div>");
            sb.AppendLine("    <div style=\"overflow-x:auto\">");
            sb.AppendLine("    <table class=\"summary-table\">");
            sb.AppendLine("    <thead><tr>");
            sb.AppendLine("        <th>OR</th><th>Cases</th><th>Util%</th>");
            // Step headers come from config.Steps, while each row's cells come from its own
            // StepMedians, so columns line up only when both follow the same step order and count.
            foreach (var step in config.Steps)
                sb.AppendLine($"        <th>{Enc(step.Label)}</th>");
            sb.AppendLine("        <th style=\"font-weight:bold\">Total</th>");
            sb.AppendLine("    </tr></thead>");
            sb.AppendLine("    <tbody>");

            for (var i = 0; i < output.ResourceSummaryRows.Count; i++)
            {
                var row = output.ResourceSummaryRows[i];
                // Alternating row shading: even indices are white and odd ones light grey, so the
                // first row is white.
                var bg = i % 2 == 0 ? "white" : "#f8f9fa";
                sb.Append($"    <tr style=\"background:{bg}\">");
                sb.Append($"<td style=\"font-weight:600\">{Enc(config.FormatResourceName(row.ResourceName))}</td>");
                sb.Append($"<td>{row.CaseCount}</td>");
                sb.Append($"<td>{row.UtilizationPercent:F0}%</td>");
                foreach (var step in row.StepMedians)
                    sb.Append($"<td>{step:F0}m</td>");
                // The Total cell shows the row's precomputed TotalJourneyMedian rather than a sum
                // made here.
                sb.Append($"<td style=\"font-weight:600\">{row.TotalJourneyMedian:F0}m</td>");
                sb.AppendLine("</tr>");
            }

            sb.AppendLine("    </tbody></table>");
            sb.AppendLine("    </div>");
            sb.AppendLine("</div>");
        }

        #endregion

        #region Footer

        /// <summary>
        /// The timestamp uses UTC and invariant culture, so its text does not depend on the
        /// server's locale or time zone.
        /// </summary>
        private static void AppendFooter(StringBuilder sb, CapacityReportConfig config)
        {
            var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            sb.AppendLine($"<div class=\"footer\">Generated {now} UTC | {Enc(config.ReportTitle)} | Powered by valdetor</div>");
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The trace is serialized by its runtime type, so anonymous-type property names reach
        /// Plotly as written. The single trace is wrapped in brackets because Plotly.newPlot takes
        /// an array of traces, and the doubled braces emit a literal {responsive:true} config.
        /// </summary>
        private static void AppendPlotlyChart(StringBuilder sb, string chartId, object trace, object layout)
        {
            var traceJson = JsonSerializer.Serialize(trace);
            var layoutJson = JsonSerializer.Serialize(layout);
            sb.AppendLine($"<script>Plotly.newPlot('{chartId}',[{traceJson}],{layoutJson},{{responsive:true}});</script>");
        }

        /// <summary>
        /// Works like AppendPlotlyChart, except the list already serializes as a JSON array, so no
        /// extra brackets are added.
        /// </summary>
        private static void AppendPlotlyChartMultiTrace(StringBuilder sb, string chartId, List<object> traces, object layout)
        {
            var tracesJson = JsonSerializer.Serialize(traces);
            var layoutJson = JsonSerializer.Serialize(layout);
            sb.AppendLine($"<script>Plotly.newPlot('{chartId}',{tracesJson},{layoutJson},{{responsive:true}});</script>");
        }

        /// <summary>
        /// Used for text placed directly into HTML markup; chart labels skip it because they travel
        /// inside the JSON payload instead.
        /// </summary>
        private static string Enc(string text)
        {
            return HttpUtility.HtmlEncode(text);
        }

        #endregion

        #region CSS Styles

        /// <summary>
        /// The stylesheet is a raw string literal, so CSS braces and quotes need no escaping;
        /// .two-col collapses to a single column at widths of 900px or less.
        /// </summary>
        private static string GetStyles()
        {
            return """

<style>
    body {
        font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, sans-serif;
        margin: 0; padding: 20px; background: #f5f5f5; color: #333;
    }
    .header {
        text-align: center; padding: 30px 20px;
        background: linear-gradient(135deg, #1a237e 0%, #283593 100%);
        color: white; border-radius: 12px; margin-bottom: 24px;
    }
    .header h1 { margin: 0 0 8px 0; font-size: 28px; }
    .header p { margin: 0; opacity: 0.85; font-size: 14px; }
    .section {
        background: white; border-radius: 12px; padding: 24px;
        margin-bottom: 24px; box-shadow: 0 2px 8px rgba(0,0,0,0.08);
    }
    .section h2 { margin: 0 0 4px 0; font-size: 20px; color: #1a237e; }
    .sub { color: #777; font-size: 13px; margin-bottom: 16px; }
    .kpi-grid {
        display: grid; grid-template-columns: repeat(auto-fit, minmax(160px, 1fr));
        gap: 16px; margin-bottom: 24px;
    }
    .kpi-card {
        background: #f8f9fa; border-radius: 10px; padding: 18px;
        text-align: center; border-left: 4px solid #1a237e;
    }
    .kpi-card .value { font-size: 28px; font-weight: 700; color: #1a237e; }
    .kpi-card .label { font-size: 11px; color: #777; margin-top: 4px; text-transform: uppercase; letter-spacing: 0.5px; }
    .step-legend { display: flex; flex-wrap: wrap; gap: 12px; justify-content: center; margin: 16px 0; }
    .step-legend-item { display: flex; align-items: center; gap: 6px; font-size: 12px; }
    .step-legend-item .dot { width: 14px; height: 14px; border-radius: 3px; display: inline-block; }
    .two-col { display: grid; grid-template-columns: 1fr 1fr; gap: 24px; }
    @media (max-width: 900px) { .two-col { grid-template-columns: 1fr; } }
    .chart-subtitle { margin: 0 0 8px; font-size: 14px; color: #555; }
    .hist-title { font-size: 14px; color: #333; margin: 16px 0 4px; }
    .hist-stats { font-size: 11px; color: #777; font-weight: normal; }
    .summary-table {
        width: 100%; border-collapse: collapse; font-size: 13px;
    }
    .summary-table thead tr { background: #1a237e; color: white; }
    .summary-table th { padding: 10px; text-align: right; }
    .summary-table th:first-child { text-align: left; }
    .summary-table td { padding: 8px; text-align: right; }
    .summary-table td:first-child { text-align: left; }
    .footer {
        text-align: center; padding: 20px; color: #999; font-size: 12px;
    }
</style>
""";
        }

        #endregion
    }
}
