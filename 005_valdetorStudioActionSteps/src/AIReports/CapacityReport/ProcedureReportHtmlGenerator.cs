/*
 * Builds one self-contained HTML page from a ProcedureReportOutput: GenerateHtml calls a fixed
 * sequence of section writers that all append to a single StringBuilder, and each chart section
 * writes an empty div followed by an inline script that draws a Plotly chart into it. The chart
 * data is built as anonymous objects, serialized to JSON and passed to Plotly.newPlot, so property
 * names on those objects become Plotly trace and layout keys. Sections whose source list is empty
 * are left out entirely, and free text such as the title and procedure codes is HTML-encoded on
 * its way into markup.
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
    /// Holds no instance state, so one instance can produce any number of reports; every helper is
    /// static and takes the StringBuilder it writes to.
    /// </summary>
    public class ProcedureReportHtmlGenerator
    {
        private const string HeaderColor = "#311b92";
        /// <summary>
        /// Blue for elective cases, reused by the volume and case-type bars and as the high end of
        /// the capacity bubble colour scale.
        /// </summary>
        private const string ElectiveColor = "#2196F3";
        /// <summary>
        /// Red for emergency cases, also used as the lowest colour in the capacity scale and for
        /// high-variability CV bars and threshold lines.
        /// </summary>
        private const string EmergencyColor = "#F44336";

        /// <summary>
        /// Returns the complete document as one string; reportTitle appears in the page title, the
        /// banner and the footer.
        /// </summary>
        public string GenerateHtml(ProcedureReportOutput output, string reportTitle = "Procedure Type Breakdown Report")
        {
            if (output == null) throw new ArgumentNullException(nameof(output));
            // Starting capacity of 64K characters cuts down on buffer regrowth while the many
            // chart scripts are appended.
            var sb = new StringBuilder(65536);

            // Call order is page order; the head writer also opens body, so the body and html tags
            // must be closed last, after the footer.
            AppendHtmlHead(sb, reportTitle);
            AppendHeader(sb, output, reportTitle);
            AppendKpiCards(sb, output);
            AppendCaseVolumeByProcedure(sb, output);
            AppendSurgeryDurationDistributions(sb, output);
            AppendCapacityImpact(sb, output);
            AppendTimeBreakdown(sb, output);
            AppendDurationVariability(sb, output);
            AppendCaseTypeAndRecovery(sb, output);
            AppendSchedulingReferenceTable(sb, output);
            AppendFooter(sb, reportTitle);

            sb.AppendLine("</body>");
            sb.AppendLine("</html>");
            return sb.ToString();
        }

        private static void AppendHtmlHead(StringBuilder sb, string reportTitle)
        {
            sb.AppendLine("<!DOCTYPE html>");
            sb.AppendLine("<html lang=\"en\">");
            sb.AppendLine("<head>");
            sb.AppendLine("    <meta charset=\"UTF-8\">");
            sb.AppendLine("    <meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\">");
            // The title is caller-supplied, so it is encoded before being placed in markup.
            sb.AppendLine($"    <title>{Enc(reportTitle)}</title>");
            // Plotly has to be loaded in the head because the inline chart scripts further down
            // call Plotly.newPlot as soon as they are parsed.
            sb.AppendLine("    <script src=\"https://cdn.plot.ly/plotly-2.35.2.min.js\"></script>");
            sb.AppendLine(GetStyles());
            sb.AppendLine("</head>");
            sb.AppendLine("<body>");
        }

        private static void AppendHeader(StringBuilder sb, ProcedureReportOutput output, string reportTitle)
        {
            sb.AppendLine("<div class=\"header\">");
            sb.AppendLine($"    <h1>{Enc(reportTitle)}</h1>");
            // The ≥5 cases in the text only describes the data; this code does no filtering on
            // case counts.
            sb.AppendLine($"    <p>{output.TotalCases:N0} total cases | {output.ProcedureTypeCount} procedure types (&ge;5 cases)</p>");
            sb.AppendLine("</div>");
        }

        private static void AppendKpiCards(StringBuilder sb, ProcedureReportOutput output)
        {
            sb.AppendLine("<div class=\"section\">");
            sb.AppendLine("    <h2>Key Performance Indicators</h2>");
            sb.AppendLine("    <div class=\"kpi-grid\">");
            // Counts are formatted with thousands separators in the invariant culture, e.g. 12345
            // becomes "12,345".
            AppendKpiCard(sb, output.TotalCases.ToString("N0", CultureInfo.InvariantCulture), "Total Cases");
            AppendKpiCard(sb, output.ProcedureTypeCount.ToString("N0", CultureInfo.InvariantCulture), "Procedure Types (≥5 cases)");
            // The value is encoded here because AppendKpiCard writes its value argument unencoded;
            // the code is shortened to 35 characters first.
            AppendKpiCard(sb, Enc(Truncate(output.MostCommonProcedure, 35)), $"Top Procedure ({output.MostCommonProcedureCount} cases)");
            // F0 rounds to whole minutes, e.g. 87.6 shows as "88m".
            AppendKpiCard(sb, $"{output.AvgCaseDurationMinutes:F0}m", "Avg Surgery Duration");
            sb.AppendLine("    </div>");
            sb.AppendLine("</div>");
        }

        private static void AppendKpiCard(StringBuilder sb, string value, string label)
        {
            // Only the label is encoded here; value goes in as given, so callers pass text that is
            // already fit for HTML.
            sb.AppendLine($"        <div class=\"kpi-card\"><div class=\"value\">{value}</div><div class=\"label\">{Enc(label)}</div></div>");
        }

        private static void AppendCaseVolumeByProcedure(StringBuilder sb, ProcedureReportOutput output)
        {
            // An empty list leaves out both the section markup and its script, so no script points
            // at a missing div.
            if (output.CaseVolumeByProcedure.Count == 0) return;
            sb.AppendLine("<div class=\"section\">");
            sb.AppendLine("    <h2>Case Volume by Procedure</h2>");
            sb.AppendLine("    <div class=\"sub\">Top 20 procedures by total volume. Blue = elective, red = emergency/urgent.</div>");
            sb.AppendLine("    <div id=\"chart_volume\"></div>");
            sb.AppendLine("</div>");

            // Plotly draws the first category of a horizontal bar chart at the bottom, so
            // reversing the list puts the first input row at the top.
            var reversed = output.CaseVolumeByProcedure.AsEnumerable().Reverse().ToList();
            var labels = reversed.Select(r => Truncate(r.ProcedureCode, 35)).ToList();
            var electives = reversed.Select(r => r.ElectiveCases).ToList();
            var emergencies = reversed.Select(r => r.EmergencyCases).ToList();

            // The two traces share the same label list and have aligned x lists, which is what
            // lets them stack per procedure; <extra></extra> hides Plotly's secondary trace-name
            // box on hover.
            var trace1 = new { name = "Elective", y = labels, x = electives, orientation = "h", type = "bar", marker = new { color = ElectiveColor }, hovertemplate = "Elective: %{x}<extra></extra>" };
            var trace2 = new { name = "Emergency / Urgent", y = labels, x = emergencies, orientation = "h", type = "bar", marker = new { color = EmergencyColor }, hovertemplate = "Emergency: %{x}<extra></extra>" };
            // A left margin of 260 pixels leaves room for labels of up to 35 characters; stack
            // mode lays the emergency bar after the elective bar on each row.
            var layout = new { barmode = "stack", height = 600, margin = new { l = 260, r = 60, t = 20, b = 50 }, xaxis = new { title = "Cases" }, legend = new { orientation = "h", yanchor = "bottom", y = 1.02, xanchor = "center", x = 0.5 }, plot_bgcolor = "#fafafa", paper_bgcolor = "white" };
            AppendPlotlyChartMultiTrace(sb, "chart_volume", new List<object> { trace1, trace2 }, layout);
        }

        private static void AppendSurgeryDurationDistributions(StringBuilder sb, ProcedureReportOutput output)
        {
            if (output.SurgeryDurationDistributions.Count == 0) return;
            sb.AppendLine("<div class=\"section\">");
            sb.AppendLine("    <h2>Surgery Duration Distributions</h2>");
            sb.AppendLine("    <div class=\"sub\">Top 12 procedures by volume. Black dot = median, red dashed = P90.</div>");

            // All histograms sit inside one section; each one gets its own heading, div and
            // script.
            for (int i = 0; i < output.SurgeryDurationDistributions.Count; i++)
            {
                var item = output.SurgeryDurationDistributions[i];
                // Items with no durations are skipped, but chart ids still come from the list
                // index, so ids stay unique even when numbering has gaps.
                if (item.Durations.Count == 0) continue;
                var chartId = $"chart_dist_{i}";
                var shortCode = Truncate(item.ProcedureCode, 35);
                // The stats line shows the precomputed Median, P90 and Mean rounded to whole
                // minutes, with n taken from the number of durations.
                sb.AppendLine($"    <h3 class=\"hist-title\">{Enc(shortCode)} <span class=\"hist-stats\">Median: {item.Median:F0}m | P90: {item.P90:F0}m | Avg: {item.Mean:F0}m | n={item.Durations.Count}</span></h3>");
                sb.AppendLine($"    <div id=\"{chartId}\"></div>");

                // Bin width grows with the median so short and long procedures get about the same
                // number of bars, e.g. median 45 is not below 30 but is below 80, so 10-minute
                // bins.
                var binSize = item.Median < 30 ? 5 : item.Median < 80 ? 10 : item.Median < 150 ? 15 : 20;
                var trace = new { x = item.Durations, type = "histogram", marker = new { color = "#5e35b1", opacity = 0.85 }, xbins = new { size = binSize }, hovertemplate = "%{x:.0f} min<br>Count: %{y}<extra></extra>" };
                // Both reference lines use yref "paper" with y from 0 to 1, so they run the full
                // plot height whatever the bar counts are.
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
                        new { type = "line", x0 = item.Median, x1 = item.Median, y0 = 0, y1 = 1, yref = "paper", line = new { color = "black", width = 1.5, dash = "dot" } },
                        new { type = "line", x0 = item.P90, x1 = item.P90, y0 = 0, y1 = 1, yref = "paper", line = new { color = "red", width = 1.2, dash = "dash" } }
                    }
                };
                AppendPlotlyChart(sb, chartId, trace, layout);
            }
            // Closes the section opened above, after the loop, so it wraps every histogram.
            sb.AppendLine("</div>");
        }

        private static void AppendCapacityImpact(StringBuilder sb, ProcedureReportOutput output)
        {
            if (output.CapacityImpact.Count == 0) return;
            sb.AppendLine("<div class=\"section\">");
            sb.AppendLine("    <h2>Capacity Impact</h2>");
            sb.AppendLine("    <div class=\"sub\">Bubble size = total OR hours. X-axis = volume (log scale). Y-axis = avg surgery duration. Color = elective %.</div>");
            sb.AppendLine("    <div id=\"chart_capacity\"></div>");
            sb.AppendLine("</div>");

            // The five lists come from one pass order over CapacityImpact, so index k in each
            // refers to the same procedure.
            var labels = output.CapacityImpact.Select(r => Truncate(r.ProcedureCode, 35)).ToList();
            var caseCounts = output.CapacityImpact.Select(r => r.CaseCount).ToList();
            var avgDurs = output.CapacityImpact.Select(r => r.AvgDurationMinutes).ToList();
            var orHours = output.CapacityImpact.Select(r => r.TotalOrHours).ToList();
            var electivePcts = output.CapacityImpact.Select(r => r.ElectivePercent).ToList();

            // The largest OR-hours value sets the bubble scale; a maximum of zero is changed to 1
            // so the division below never divides by zero.
            var maxHours = orHours.Count > 0 ? orHours.Max() : 1;
            if (maxHours == 0) maxHours = 1;
            // Sizes run linearly from 8 to 50 pixels, e.g. with a maximum of 200 hours a procedure
            // with 50 hours gets 8 + 0.25 * 42 = 18.5.
            var sizeScale = orHours.Select(h => 8 + (h / maxHours) * 42).ToList();
            // Hover text keeps HTML line breaks; the JSON serializer escapes the angle brackets,
            // and JavaScript turns them back into <br> before Plotly reads them.
            var bubbleTexts = output.CapacityImpact.Select(r => $"{Truncate(r.ProcedureCode, 35)}<br>Cases: {r.CaseCount}<br>Avg Dur: {r.AvgDurationMinutes:F0}m<br>OR Hours: {r.TotalOrHours:F1}<br>Elective: {r.ElectivePercent:F0}%").ToList();

            // Without cmin or cmax, Plotly stretches the two-stop colour scale over the actual
            // range of elective percentages, so the lowest value shows red and the highest blue.
            var trace = new
            {
                x = caseCounts,
                y = avgDurs,
                text = labels,
                mode = "markers+text",
                type = "scatter",
                textposition = "top center",
                textfont = new { size = 9 },
                hovertext = bubbleTexts,
                hovertemplate = "%{hovertext}<extra></extra>",
                marker = new { size = sizeScale, color = electivePcts, colorscale = new object[] { new object[] { 0, EmergencyColor }, new object[] { 1, ElectiveColor } }, colorbar = new { title = "Elective %" }, opacity = 0.8, line = new { color = "white", width = 1 } }
            };
            // The log x-axis keeps low-volume procedures from bunching at the left when a few
            // procedures have far more cases.
            var layout = new { height = 500, margin = new { l = 60, r = 60, t = 20, b = 60 }, xaxis = new { title = "Case Volume", type = "log" }, yaxis = new { title = "Avg Surgery Duration (min)" }, plot_bgcolor = "#fafafa", paper_bgcolor = "white" };
            AppendPlotlyChart(sb, "chart_capacity", trace, layout);
        }

        private static void AppendTimeBreakdown(StringBuilder sb, ProcedureReportOutput output)
        {
            if (output.TimeBreakdown.Count == 0) return;
            sb.AppendLine("<div class=\"section\">");
            sb.AppendLine("    <h2>Time Breakdown by Step</h2>");
            sb.AppendLine("    <div class=\"sub\">Median minutes per process step for top 15 procedures by volume.</div>");

            sb.AppendLine("    <div class=\"step-legend\">");
            // The step list comes from OtReportPreset, and position s in it must match index s of
            // each row's StepMedians.
            var steps = OtReportPreset.OtSteps;
            for (int i = 0; i < steps.Count; i++)
                sb.AppendLine($"        <div class=\"step-legend-item\"><span class=\"dot\" style=\"background:{steps[i].Color}\"></span><span>{i + 1}. {Enc(steps[i].Label)}</span></div>");
            sb.AppendLine("    </div>");
            sb.AppendLine("    <div id=\"chart_breakdown\"></div>");
            sb.AppendLine("</div>");

            var reversed = output.TimeBreakdown.AsEnumerable().Reverse().ToList();
            var labels = reversed.Select(r => Truncate(r.ProcedureCode, 35)).ToList();
            var traces = new List<object>();
            for (int s = 0; s < steps.Count; s++)
            {
                // The loop index is copied into a local that the selector lambda captures.
                var stepIndex = s;
                // Rows with fewer medians than there are steps show 0 for the missing steps rather
                // than failing on an index.
                var stepValues = reversed.Select(r => r.StepMedians.Count > stepIndex ? r.StepMedians[stepIndex] : 0.0).ToList();
                // One trace per step, all sharing the procedure labels, so stack mode adds the
                // step medians into one bar per procedure.
                traces.Add(new { name = steps[s].Label, y = labels, x = stepValues, orientation = "h", type = "bar", marker = new { color = steps[s].Color }, hovertemplate = Enc(steps[s].Label) + ": %{x:.0f} min<extra></extra>" });
            }
            var layout = new { barmode = "stack", height = 520, margin = new { l = 260, r = 60, t = 20, b = 50 }, xaxis = new { title = "Minutes" }, legend = new { orientation = "h", yanchor = "bottom", y = 1.02, xanchor = "center", x = 0.5, font = new { size = 11 } }, plot_bgcolor = "#fafafa", paper_bgcolor = "white" };
            AppendPlotlyChartMultiTrace(sb, "chart_breakdown", traces, layout);
        }

        private static void AppendDurationVariability(StringBuilder sb, ProcedureReportOutput output)
        {
            if (output.DurationVariability.Count == 0) return;
            sb.AppendLine("<div class=\"section\">");
            sb.AppendLine("    <h2>Surgery Duration Variability</h2>");
            sb.AppendLine("    <div class=\"sub\">Coefficient of Variation (CV = stdev/mean * 100). Green &lt;30% = consistent, orange 30-50% = moderate, red &gt;50% = high variability.</div>");
            sb.AppendLine("    <div id=\"chart_variability\"></div>");
            sb.AppendLine("</div>");

            // Sorting descending and then reversing gives ascending CV, so after Plotly's
            // bottom-up drawing the highest variability is at the top.
            var reversed = output.DurationVariability.OrderByDescending(r => r.CoefficientOfVariation).ToList().AsEnumerable().Reverse().ToList();
            var labels = reversed.Select(r => Truncate(r.ProcedureCode, 35)).ToList();
            var cvValues = reversed.Select(r => r.CoefficientOfVariation).ToList();
            // Bands are lower-inclusive: CV 29.9 is green, 30 is orange and 50 is red.
            var barColors = cvValues.Select(cv => cv < 30 ? "#4CAF50" : cv < 50 ? "#FF9800" : EmergencyColor).ToList();
            // One decimal place, e.g. 42.345 is shown on the bar as "42.3%".
            var barTexts = cvValues.Select(v => $"{v:F1}%").ToList();
            var hoverTexts = reversed.Select(r => $"{Truncate(r.ProcedureCode, 35)}<br>CV: {r.CoefficientOfVariation:F1}%<br>Cases: {r.CaseCount}").ToList();

            var trace = new
            {
                y = labels,
                x = cvValues,
                orientation = "h",
                type = "bar",
                marker = new { color = barColors },
                hovertext = hoverTexts,
                hovertemplate = "%{hovertext}<extra></extra>",
                text = barTexts,
                textposition = "auto",
                textfont = new { size = 11, color = "white" }
            };
            // The two dotted vertical lines at 30 and 50 mark the same band edges the bar colours
            // use.
            var layout = new
            {
                height = 500,
                margin = new { l = 260, r = 60, t = 20, b = 50 },
                xaxis = new { title = "CV %" },
                shapes = new object[]
                {
                    new { type = "line", x0 = 30, x1 = 30, y0 = 0, y1 = 1, yref = "paper", line = new { color = "#FF9800", width = 1.5, dash = "dot" } },
                    new { type = "line", x0 = 50, x1 = 50, y0 = 0, y1 = 1, yref = "paper", line = new { color = EmergencyColor, width = 1.5, dash = "dot" } }
                },
                plot_bgcolor = "#fafafa",
                paper_bgcolor = "white"
            };
            AppendPlotlyChart(sb, "chart_variability", trace, layout);
        }

        private static void AppendCaseTypeAndRecovery(StringBuilder sb, ProcedureReportOutput output)
        {
            if (output.CaseTypeAndRecovery.Count == 0) return;
            sb.AppendLine("<div class=\"section\">");
            sb.AppendLine("    <h2>Case Type &amp; Recovery</h2>");
            sb.AppendLine("    <div class=\"sub\">Top 15 procedures by volume. Left: elective vs emergency split. Right: median PACU stay.</div>");
            sb.AppendLine("    <div class=\"two-col\">");
            sb.AppendLine("        <div><h3 class=\"chart-subtitle\">Elective vs Emergency Split</h3><div id=\"chart_casetype\"></div></div>");
            sb.AppendLine("        <div><h3 class=\"chart-subtitle\">Median PACU Stay (min)</h3><div id=\"chart_pacu\"></div></div>");
            sb.AppendLine("    </div>");
            sb.AppendLine("</div>");

            var reversed = output.CaseTypeAndRecovery.AsEnumerable().Reverse().ToList();
            var labels = reversed.Select(r => Truncate(r.ProcedureCode, 35)).ToList();
            var electiveValues = reversed.Select(r => r.ElectivePercent).ToList();
            // Emergency share is taken as the remainder of elective share, so the two bars always
            // add up to 100 and fill the fixed 0–100 axis.
            var emergencyValues = reversed.Select(r => 100 - r.ElectivePercent).ToList();

            var trace1 = new { name = "Elective", y = labels, x = electiveValues, orientation = "h", type = "bar", marker = new { color = ElectiveColor }, hovertemplate = "Elective: %{x:.0f}%<extra></extra>" };
            var trace2 = new { name = "Emergency", y = labels, x = emergencyValues, orientation = "h", type = "bar", marker = new { color = EmergencyColor }, hovertemplate = "Emergency: %{x:.0f}%<extra></extra>" };
            var layout1 = new { barmode = "stack", height = 480, margin = new { l = 260, r = 20, t = 20, b = 50 }, xaxis = new { title = "%", range = new[] { 0, 100 } }, legend = new { orientation = "h", yanchor = "bottom", y = 1.02, xanchor = "center", x = 0.5 }, plot_bgcolor = "#fafafa", paper_bgcolor = "white" };
            AppendPlotlyChartMultiTrace(sb, "chart_casetype", new List<object> { trace1, trace2 }, layout1);

            // Reuses the reversed labels so both charts list procedures in the same top-to-bottom
            // order.
            var pacuValues = reversed.Select(r => r.MedianPacuMinutes).ToList();
            var pacuTexts = pacuValues.Select(v => $"{v:F0}m").ToList();
            var trace3 = new { y = labels, x = pacuValues, orientation = "h", type = "bar", marker = new { color = "#7b1fa2" }, text = pacuTexts, textposition = "auto", textfont = new { size = 11, color = "white" }, hovertemplate = "Median PACU: %{x:.0f} min<extra></extra>" };
            var layout2 = new { height = 480, margin = new { l = 260, r = 20, t = 20, b = 50 }, xaxis = new { title = "Minutes" }, plot_bgcolor = "#fafafa", paper_bgcolor = "white" };
            AppendPlotlyChart(sb, "chart_pacu", trace3, layout2);
        }

        private static void AppendSchedulingReferenceTable(StringBuilder sb, ProcedureReportOutput output)
        {
            if (output.SchedulingReference.Count == 0) return;
            sb.AppendLine("<div class=\"section\">");
            sb.AppendLine("    <h2>Scheduling Reference</h2>");
            sb.AppendLine("    <div class=\"sub\">All procedures with &ge;5 cases. CV color: green &lt;30%, orange 30-50%, red &gt;50%.</div>");
            sb.AppendLine("    <div style=\"overflow-x:auto\">");
            sb.AppendLine("    <table class=\"summary-table\">");
            sb.AppendLine("    <thead><tr>");
            sb.AppendLine("        <th>Procedure Code</th>");
            sb.AppendLine("        <th>Cases</th>");
            sb.AppendLine("        <th>Median (m)</th>");
            sb.AppendLine("        <th>P75 (m)</th>");
            sb.AppendLine("        <th>P90 (m)</th>");
            sb.AppendLine("        <th>CV %</th>");
            sb.AppendLine("        <th>Elective %</th>");
            sb.AppendLine("        <th>Median PACU (m)</th>");
            sb.AppendLine("        <th>Rooms</th>");
            sb.AppendLine("    </tr></thead>");
            sb.AppendLine("    <tbody>");
            // Rows are written in list order with no sorting here, and backgrounds alternate
            // between white and light grey by row index.
            for (int i = 0; i < output.SchedulingReference.Count; i++)
            {
                var r = output.SchedulingReference[i];
                var bg = i % 2 == 0 ? "white" : "#f8f9fa";
                // The same 30 and 50 thresholds as the variability chart, in darker shades so the
                // text stays readable on white.
                var cvColor = r.CoefficientOfVariation < 30 ? "#388e3c" : r.CoefficientOfVariation < 50 ? "#e65100" : "#c62828";
                sb.Append($"    <tr style=\"background:{bg}\">");
                // The table shows the full procedure code, encoded, while the charts show a
                // 35-character version.
                sb.Append($"<td style=\"font-weight:600\">{Enc(r.ProcedureCode)}</td>");
                sb.Append($"<td>{r.CaseCount}</td>");
                sb.Append($"<td>{r.MedianDurationMinutes:F0}</td>");
                sb.Append($"<td>{r.P75DurationMinutes:F0}</td>");
                sb.Append($"<td>{r.P90DurationMinutes:F0}</td>");
                sb.Append($"<td style=\"color:{cvColor};font-weight:600\">{r.CoefficientOfVariation:F1}%</td>");
                sb.Append($"<td>{r.ElectivePercent:F0}%</td>");
                sb.Append($"<td>{r.MedianPacuMinutes:F0}</td>");
                sb.Append($"<td>{r.RoomCount}</td>");
                sb.AppendLine("</tr>");
            }
            sb.AppendLine("    </tbody></table>");
            sb.AppendLine("    </div>");
            sb.AppendLine("</div>");
        }

        private static void AppendFooter(StringBuilder sb, string reportTitle)
        {
            // Timestamp is taken in UTC with invariant formatting, so the footer looks the same
            // whatever the server locale.
            var generatedDate = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            sb.AppendLine($"<div class=\"footer\">Generated {generatedDate} UTC | {Enc(reportTitle)} | Powered by valdetor</div>");
        }

        private static void AppendPlotlyChart(StringBuilder sb, string chartId, object trace, object layout)
        {
            // Default serializer options keep property names as declared, so keys such as
            // plot_bgcolor reach Plotly unchanged; the single trace is put inside brackets because
            // newPlot expects an array of traces.
            var traceJson = JsonSerializer.Serialize(trace, (JsonSerializerOptions)null);
            var layoutJson = JsonSerializer.Serialize(layout, (JsonSerializerOptions)null);
            // Doubled braces in the interpolated string produce the literal object
            // {responsive:true}, which makes the chart resize with its container.
            sb.AppendLine($"<script>Plotly.newPlot('{chartId}',[{traceJson}],{layoutJson},{{responsive:true}});</script>");
        }

        private static void AppendPlotlyChartMultiTrace(StringBuilder sb, string chartId, List<object> traces, object layout)
        {
            // The list already serializes to a JSON array, so unlike the single-trace helper no
            // brackets are added around it.
            var tracesJson = JsonSerializer.Serialize(traces, (JsonSerializerOptions)null);
            var layoutJson = JsonSerializer.Serialize(layout, (JsonSerializerOptions)null);
            sb.AppendLine($"<script>Plotly.newPlot('{chartId}',{tracesJson},{layoutJson},{{responsive:true}});</script>");
        }

        /// <summary>
        /// HTML-encodes text that is put into markup, and also the step labels used in hover
        /// templates.
        /// </summary>
        private static string Enc(string text) => HttpUtility.HtmlEncode(text);

        /// <summary>
        /// Cuts text to at most maxLength characters with no ellipsis, e.g. a 40-character code
        /// keeps its first 35. The text must not be null, because its Length is read.
        /// </summary>
        private static string Truncate(string text, int maxLength)
        {
            if (text.Length <= maxLength) return text;
            return text.Substring(0, maxLength);
        }

        /// <summary>
        /// All styling is inline, so apart from the Plotly script the page needs no other files;
        /// the media rule stacks the two side-by-side charts into one column below 900 pixels.
        /// </summary>
        private static string GetStyles() => @"
<style>
    body {
        font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, sans-serif;
        margin: 0; padding: 20px; background: #f5f5f5; color: #333;
    }
    .header {
        text-align: center; padding: 30px 20px;
        background: linear-gradient(135deg, #311b92 0%, #4527a0 100%);
        color: white; border-radius: 12px; margin-bottom: 24px;
    }
    .header h1 { margin: 0 0 8px 0; font-size: 28px; }
    .header p { margin: 0; opacity: 0.85; font-size: 14px; }
    .section {
        background: white; border-radius: 12px; padding: 24px;
        margin-bottom: 24px; box-shadow: 0 2px 8px rgba(0,0,0,0.08);
    }
    .section h2 { margin: 0 0 4px 0; font-size: 20px; color: #311b92; }
    .sub { color: #777; font-size: 13px; margin-bottom: 16px; }
    .kpi-grid {
        display: grid; grid-template-columns: repeat(auto-fit, minmax(180px, 1fr));
        gap: 16px; margin-bottom: 8px;
    }
    .kpi-card {
        background: #f8f9fa; border-radius: 10px; padding: 18px;
        text-align: center; border-left: 4px solid #311b92;
    }
    .kpi-card .value { font-size: 26px; font-weight: 700; color: #311b92; }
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
    .summary-table thead tr { background: #311b92; color: white; }
    .summary-table th { padding: 10px; text-align: right; }
    .summary-table th:first-child { text-align: left; }
    .summary-table td { padding: 8px; text-align: right; }
    .summary-table td:first-child { text-align: left; }
    .footer {
        text-align: center; padding: 20px; color: #999; font-size: 12px;
    }
</style>";
    }
}
