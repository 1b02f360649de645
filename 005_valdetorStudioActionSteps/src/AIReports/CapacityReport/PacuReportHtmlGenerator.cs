/*
 * Renders a PACU report object into one self-contained HTML page with inline CSS and Plotly
 * charts. GenerateHtml passes a single StringBuilder through a fixed sequence of section writers.
 * Each section appends its markup and, for charts, a placeholder div followed by an inline script
 * that calls Plotly.newPlot. Chart traces and layouts are built as anonymous objects and
 * serialized with System.Text.Json, so their property names become the Plotly option keys exactly
 * as written. A section whose source collection is empty is skipped entirely. The only state kept
 * between calls is a static array of hour labels.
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
    public class PacuReportHtmlGenerator
    {
        /// <summary>
        /// Twenty-four category labels from "00:00" to "23:00", used as the heatmap's x axis. D2
        /// pads single-digit hours, so 7 becomes "07:00". The array is built once and shared by
        /// every call.
        /// </summary>
        private static readonly string[] HourLabels = Enumerable.Range(0, 24).Select(h => $"{h:D2}:00").ToArray();

        /// <summary>
        /// Returns the whole document as a string, with sections in on-page order. AppendHtmlHead
        /// opens the body element, so the closing tags written at the end must come after every
        /// other section.
        /// </summary>
        public string GenerateHtml(PacuReportOutput output, string reportTitle)
        {
            // A null report or title throws before anything is written. An empty title is accepted
            // and produces empty title and heading text.
            if (output == null) throw new ArgumentNullException(nameof(output));
            if (reportTitle == null) throw new ArgumentNullException(nameof(reportTitle));

            // The capacity of 65536 characters is only a sizing hint; the builder grows past it
            // when the serialized chart data is larger.
            var sb = new StringBuilder(65536);
            AppendHtmlHead(sb, reportTitle);
            AppendHeader(sb, output, reportTitle);
            AppendKpiCards(sb, output);
            AppendConcurrentOccupancy(sb, output);
            AppendStayDurations(sb, output);
            AppendOccupancyHeatmap(sb, output);
            AppendElectiveVsEmergency(sb, output);
            AppendDailyPeakOccupancy(sb, output);
            AppendDemandBySourceRoom(sb, output);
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
            // The title is HTML-encoded here and in the header and footer, so characters such as <
            // or & in it show as text instead of markup.
            sb.AppendLine($"    <title>{Enc(reportTitle)}</title>");
            // The Plotly library loads through a plain script tag in the head, so the global
            // Plotly object exists before the inline chart scripts in the body run. Moving this
            // tag after those scripts would leave every newPlot call undefined.
            sb.AppendLine("    <script src=\"https://cdn.plot.ly/plotly-2.35.2.min.js\"></script>");
            sb.AppendLine(GetStyles());
            sb.AppendLine("</head>");
            sb.AppendLine("<body>");
        }

        private static void AppendHeader(StringBuilder sb, PacuReportOutput output, string reportTitle)
        {
            sb.AppendLine("<div class=\"header\">");
            sb.AppendLine($"    <h1>{Enc(reportTitle)}</h1>");
            // These numbers use the current culture. N0 adds group separators and F0 rounds to
            // whole minutes, so under an English culture 1234 cases and a 42.6-minute median
            // render as "1,234" and "43".
            sb.AppendLine($"    <p>{output.TotalCases:N0} cases | Median stay {output.MedianPacuStayMinutes:F0} min | Max concurrent {output.MaxConcurrent}</p>");
            sb.AppendLine("</div>");
        }

        private static void AppendKpiCards(StringBuilder sb, PacuReportOutput output)
        {
            sb.AppendLine("<div class=\"section\">");
            sb.AppendLine("    <h2>Key Performance Indicators</h2>");
            sb.AppendLine("    <div class=\"sub\">Summary metrics for PACU throughput and occupancy</div>");
            sb.AppendLine("    <div class=\"kpi-grid\">");
            // Each card value is formatted to a string first. Stay times get an "m" suffix, and
            // AvgPeakConcurrent keeps one decimal, so 3.27 shows as "3.3".
            AppendKpiCard(sb, output.TotalCases.ToString("N0"), "Total Cases");
            AppendKpiCard(sb, $"{output.MedianPacuStayMinutes:F0}m", "Median PACU Stay");
            AppendKpiCard(sb, $"{output.AvgPacuStayMinutes:F0}m", "Avg PACU Stay");
            AppendKpiCard(sb, $"{output.P90PacuStayMinutes:F0}m", "P90 PACU Stay");
            AppendKpiCard(sb, $"{output.AvgPeakConcurrent:F1}", "Avg Peak Concurrent");
            AppendKpiCard(sb, output.MaxConcurrent.ToString(), "Max Concurrent");
            sb.AppendLine("    </div>");
            sb.AppendLine("</div>");
        }

        private static void AppendKpiCard(StringBuilder sb, string value, string label)
        {
            // Both the value and the label are HTML-encoded before insertion.
            sb.AppendLine($"        <div class=\"kpi-card\"><div class=\"value\">{Enc(value)}</div><div class=\"label\">{Enc(label)}</div></div>");
        }

        /// <summary>
        /// Draws patients in PACU across the time-of-day axis. It shows one faint line per day,
        /// plus an average line and a dashed P90 line, and all of them use TimeOfDayLabels as their
        /// x values.
        /// </summary>
        private static void AppendConcurrentOccupancy(StringBuilder sb, PacuReportOutput output)
        {
            // The section is skipped only when there are no time labels. With labels but no daily
            // traces, the chart still shows the average and P90 lines.
            if (output.TimeOfDayLabels.Count == 0) return;

            sb.AppendLine("<div class=\"section\">");
            sb.AppendLine("    <h2>Concurrent PACU Occupancy</h2>");
            sb.AppendLine("    <div class=\"sub\">Faint lines = individual days. Bold purple = weekday average. Dashed red = P90.</div>");
            sb.AppendLine("    <div id=\"chart_conc\"></div>");
            sb.AppendLine("</div>");

            // Build traces: daily lines + average + P90
            var traces = new List<object>();

            // Daily traces (faint)
            foreach (var day in output.DailyOccupancyTraces)
            {
                // Weekend days are drawn lighter than weekdays, both at 20% opacity so the bold
                // summary lines stay readable on top. Daily lines are hidden from the legend,
                // which leaves only the two summary entries.
                var color = day.IsWeekend ? "rgba(206,147,216,0.2)" : "rgba(149,117,205,0.2)";
                // The date label is HTML-encoded before it goes into the hover template. The empty
                // extra element at the end hides the trace-name box Plotly would otherwise add
                // beside the tooltip.
                traces.Add(new {
                    x = output.TimeOfDayLabels, y = day.Values, type = "scatter", mode = "lines",
                    line = new { color = color, width = 1 },
                    name = day.DateLabel, showlegend = false,
                    hovertemplate = Enc(day.DateLabel) + "<br>%{x}: %{y} patients<extra></extra>"
                });
            }

            // Average trace
            traces.Add(new {
                x = output.TimeOfDayLabels, y = output.OccupancyAverage, type = "scatter", mode = "lines",
                line = new { color = "#4a148c", width = 3 },
                name = "Weekday Average", showlegend = true,
                hovertemplate = "Average<br>%{x}: %{y:.1f} patients<extra></extra>"
            });

            // P90 trace
            traces.Add(new {
                x = output.TimeOfDayLabels, y = output.OccupancyP90, type = "scatter", mode = "lines",
                line = new { color = "#e53935", width = 2, dash = "dash" },
                name = "P90 (Weekday)", showlegend = true,
                hovertemplate = "P90<br>%{x}: %{y:.1f} patients<extra></extra>"
            });

            // On this category axis, dtick 12 labels every twelfth time slot so the rotated labels
            // don't crowd. The y axis ticks in whole patients, and the horizontal legend sits just
            // above the plot area.
            var layout = new {
                height = 450,
                margin = new { l = 60, r = 40, t = 20, b = 50 },
                xaxis = new { title = "Time of Day", tickangle = -45, dtick = 12 },
                yaxis = new { title = "Patients in PACU", dtick = 1 },
                legend = new { orientation = "h", y = 1.08, x = 0.5, xanchor = "center" },
                plot_bgcolor = "#fafafa", paper_bgcolor = "white"
            };

            // The placeholder div was appended earlier, before this script. That order is needed
            // because Plotly.newPlot looks the element up by id at the moment the inline script
            // runs.
            AppendPlotlyChartMultiTrace(sb, "chart_conc", traces, layout);
        }

        /// <summary>
        /// Draws two charts side by side: a histogram of every stay duration and box plots split by
        /// source room type.
        /// </summary>
        private static void AppendStayDurations(StringBuilder sb, PacuReportOutput output)
        {
            if (output.StayDurationValues.Count == 0) return;

            sb.AppendLine("<div class=\"section\">");
            sb.AppendLine("    <h2>PACU Stay Duration</h2>");
            // The n shown here is the count of StayDurationValues, not TotalCases.
            sb.AppendLine($"    <div class=\"sub\">Left: distribution (all cases, n={output.StayDurationValues.Count}). Right: box plot by source room type.</div>");
            sb.AppendLine("    <div class=\"two-col\">");
            sb.AppendLine("        <div><div id=\"chart_hist\"></div></div>");
            sb.AppendLine("        <div><div id=\"chart_box\"></div></div>");
            sb.AppendLine("    </div>");
            sb.AppendLine("</div>");

            // Histogram
            var histTrace = new {
                x = output.StayDurationValues, type = "histogram",
                marker = new { color = "#7b1fa2", opacity = 0.85 },
                xbins = new { size = 10 },
                hovertemplate = "%{x:.0f} min<br>Count: %{y}<extra></extra>"
            };
            // Bins are 10 minutes wide. The two shapes are vertical lines at the median and P90.
            // Their y0 and y1 are in paper coordinates, so they span the full plot height whatever
            // the bin counts are. The P90 label sits at 0.9 of the height, below the median label
            // at the top, so the two labels don't collide when the values are close.
            var histLayout = new {
                height = 340,
                margin = new { l = 60, r = 30, t = 20, b = 50 },
                xaxis = new { title = "Minutes" },
                yaxis = new { title = "Cases" },
                showlegend = false,
                plot_bgcolor = "#fafafa", paper_bgcolor = "white",
                shapes = new object[] {
                    new { type = "line", x0 = output.StayDurationMedian, x1 = output.StayDurationMedian, y0 = 0, y1 = 1, yref = "paper",
                          line = new { color = "#4a148c", width = 1.5, dash = "dot" } },
                    new { type = "line", x0 = output.StayDurationP90, x1 = output.StayDurationP90, y0 = 0, y1 = 1, yref = "paper",
                          line = new { color = "#e53935", width = 1.2, dash = "dash" } }
                },
                annotations = new object[] {
                    new { x = output.StayDurationMedian, y = 1, yref = "paper", text = $"Median {output.StayDurationMedian:F0}m",
                          showarrow = false, yanchor = "bottom", font = new { size = 10, color = "#4a148c" } },
                    new { x = output.StayDurationP90, y = 0.9, yref = "paper", text = $"P90 {output.StayDurationP90:F0}m",
                          showarrow = false, yanchor = "bottom", font = new { size = 10, color = "#e53935" } }
                }
            };
            AppendPlotlyChart(sb, "chart_hist", histTrace, histLayout);

            // Box plot by source room
            var boxColors = new Dictionary<string, string> { ["OR"] = "#4a148c", ["END"] = "#ce93d8", ["Other"] = "#ab47bc" };
            // Builds one box trace per room type. A room type that is absent from StayByRoomType,
            // or has no values, is left out.
            var boxTraces = new List<object>();
            // This fixed array sets the left-to-right box order to OR, END, Other. Any other keys
            // in StayByRoomType are not plotted.
            foreach (var room in new[] { "OR", "END", "Other" })
            {
                if (output.StayByRoomType.TryGetValue(room, out var values) && values.Count > 0)
                {
                    var color = boxColors.TryGetValue(room, out var c) ? c : "#7b1fa2";
                    // Setting boxmean to "sd" makes Plotly draw the mean and a standard-deviation
                    // marker in each box, in addition to the median and quartiles.
                    boxTraces.Add(new {
                        y = values, type = "box", name = room,
                        marker = new { color = color }, boxmean = "sd",
                        hovertemplate = Enc(room) + "<br>%{y:.0f} min<extra></extra>"
                    });
                }
            }
            var boxLayout = new {
                height = 340,
                margin = new { l = 60, r = 30, t = 20, b = 50 },
                yaxis = new { title = "Stay (minutes)" },
                showlegend = false,
                plot_bgcolor = "#fafafa", paper_bgcolor = "white"
            };
            // If none of the three room types has values, the trace list is empty and Plotly draws
            // empty axes in the right column.
            AppendPlotlyChartMultiTrace(sb, "chart_box", boxTraces, boxLayout);
        }

        /// <summary>
        /// Draws a heatmap of average occupancy. It has one row per HeatmapDayLabels entry and
        /// columns labelled by HourLabels.
        /// </summary>
        private static void AppendOccupancyHeatmap(StringBuilder sb, PacuReportOutput output)
        {
            if (output.OccupancyHeatmap.Count == 0) return;

            // Builds cell labels that run parallel to the z grid. Positive values get one decimal
            // in the current culture, so 2 becomes "2.0". Zero and negative cells get an empty
            // string and stay unlabelled.
            var textGrid = output.OccupancyHeatmap.Select(row =>
                row.Select(v => v > 0 ? $"{v:F1}" : "").ToList()
            ).ToList();

            sb.AppendLine("<div class=\"section\">");
            sb.AppendLine("    <h2>PACU Occupancy Heatmap</h2>");
            sb.AppendLine("    <div class=\"sub\">Average concurrent patients by day-of-week and hour. Darker = higher occupancy.</div>");
            sb.AppendLine("    <div id=\"chart_heatmap\"></div>");
            sb.AppendLine("</div>");

            // The colorscale maps the lowest z value to the palest stop and the highest to the
            // darkest, with middle stops at 40% and 70% of the range. The texttemplate prints the
            // textGrid strings inside the cells.
            var heatTrace = new {
                z = output.OccupancyHeatmap, x = HourLabels, y = output.HeatmapDayLabels, text = textGrid,
                texttemplate = "%{text}", type = "heatmap",
                colorscale = new object[] {
                    new object[] { 0, "#f3e5f5" }, new object[] { 0.4, "#ce93d8" }, new object[] { 0.7, "#7b1fa2" }, new object[] { 1.0, "#4a148c" }
                },
                colorbar = new { title = "Patients" },
                hovertemplate = "%{y} at %{x}: %{z:.1f} patients avg<extra></extra>"
            };
            // The wide left margin leaves room for the day labels. A dtick of 2 shows every other
            // hour label.
            var heatLayout = new {
                height = 380,
                margin = new { l = 100, r = 40, t = 20, b = 60 },
                xaxis = new { title = "Hour of Day", tickangle = -45, dtick = 2 },
                plot_bgcolor = "white", paper_bgcolor = "white"
            };
            AppendPlotlyChart(sb, "chart_heatmap", heatTrace, heatLayout);
        }

        /// <summary>
        /// Draws overlaid stay-duration histograms, one per key of StayByCaseType.
        /// </summary>
        private static void AppendElectiveVsEmergency(StringBuilder sb, PacuReportOutput output)
        {
            if (output.StayByCaseType.Count == 0) return;

            sb.AppendLine("<div class=\"section\">");
            sb.AppendLine("    <h2>PACU Stay by Case Type</h2>");
            sb.AppendLine("    <div class=\"sub\">Overlaid histogram showing stay duration distribution per case type (e.g. Elective vs Emergency).</div>");
            sb.AppendLine("    <div id=\"chart_casetype\"></div>");
            sb.AppendLine("</div>");

            // Six colours are assigned in the dictionary's enumeration order and reused in a
            // cycle. For example, the seventh case type has colorIdx 6, and 6 % 6 = 0 gives it the
            // first colour.
            var caseTypeColors = new[] { "#4a148c", "#e53935", "#ce93d8", "#ab47bc", "#7b1fa2", "#6a1b9a" };
            var traces = new List<object>();
            int colorIdx = 0;
            foreach (var kvp in output.StayByCaseType)
            {
                var color = caseTypeColors[colorIdx % caseTypeColors.Length];
                traces.Add(new {
                    x = kvp.Value, type = "histogram", name = kvp.Key, opacity = 0.7,
                    marker = new { color = color }, xbins = new { size = 10 },
                    hovertemplate = Enc(kvp.Key) + "<br>%{x:.0f} min<br>Count: %{y}<extra></extra>"
                });
                colorIdx++;
            }

            // Overlay mode stacks the histograms on top of each other rather than side by side.
            // The 0.7 trace opacity keeps overlapping bars visible, and the shared 10-minute bins
            // make the bars line up.
            var layout = new {
                barmode = "overlay",
                height = 380,
                margin = new { l = 60, r = 40, t = 20, b = 50 },
                xaxis = new { title = "Stay Duration (minutes)" },
                yaxis = new { title = "Cases" },
                legend = new { orientation = "h", yanchor = "bottom", y = 1.02, xanchor = "center", x = 0.5 },
                plot_bgcolor = "#fafafa", paper_bgcolor = "white"
            };
            AppendPlotlyChartMultiTrace(sb, "chart_casetype", traces, layout);
        }

        /// <summary>
        /// Draws a bar chart of the peak concurrent count for each day, coloured by the weekend
        /// flag.
        /// </summary>
        private static void AppendDailyPeakOccupancy(StringBuilder sb, PacuReportOutput output)
        {
            if (output.DailyPeakOccupancy.Count == 0) return;

            sb.AppendLine("<div class=\"section\">");
            sb.AppendLine("    <h2>Daily Peak Occupancy</h2>");
            sb.AppendLine("    <div class=\"sub\">Maximum concurrent patients per day. Purple = weekday, light purple = weekend.</div>");
            sb.AppendLine("    <div id=\"chart_peak\"></div>");
            sb.AppendLine("</div>");

            // These are three parallel lists projected from the same sequence, so index i in each
            // one refers to the same day.
            var dates = output.DailyPeakOccupancy.Select(d => d.DateLabel).ToList();
            var values = output.DailyPeakOccupancy.Select(d => d.PeakConcurrent).ToList();
            // Giving marker.color as a list colours each bar on its own, in the same order as the
            // dates.
            var colors = output.DailyPeakOccupancy.Select(d => d.IsWeekend ? "#ce93d8" : "#4a148c").ToList();

            var trace = new {
                x = dates, y = values, type = "bar",
                marker = new { color = colors },
                hovertemplate = "%{x}: %{y} patients<extra></extra>"
            };
            var layout = new {
                height = 350,
                margin = new { l = 60, r = 40, t = 20, b = 80 },
                xaxis = new { tickangle = -45 },
                yaxis = new { title = "Peak Concurrent Patients", dtick = 1 },
                plot_bgcolor = "#fafafa", paper_bgcolor = "white"
            };
            AppendPlotlyChart(sb, "chart_peak", trace, layout);
        }

        /// <summary>
        /// Draws two horizontal bar charts over the same room list: case count and median stay.
        /// </summary>
        private static void AppendDemandBySourceRoom(StringBuilder sb, PacuReportOutput output)
        {
            if (output.DemandByRoom.Count == 0) return;

            sb.AppendLine("<div class=\"section\">");
            sb.AppendLine("    <h2>PACU Demand by Source Room</h2>");
            sb.AppendLine("    <div class=\"sub\">Left: cases per procedural room. Right: median PACU stay per room.</div>");
            sb.AppendLine("    <div class=\"two-col\">");
            sb.AppendLine("        <div><h3 class=\"chart-subtitle\">Cases per Room</h3><div id=\"chart_room_cases\"></div></div>");
            sb.AppendLine("        <div><h3 class=\"chart-subtitle\">Median Stay per Room</h3><div id=\"chart_room_stay\"></div></div>");
            sb.AppendLine("    </div>");
            sb.AppendLine("</div>");

            // The three projections share DemandByRoom's order, which keeps each count and stay
            // aligned with its room name. On a horizontal bar chart Plotly places the first
            // category at the bottom of the y axis.
            var rooms = output.DemandByRoom.Select(r => r.RoomName).ToList();
            var cases = output.DemandByRoom.Select(r => r.CaseCount).ToList();
            var stays = output.DemandByRoom.Select(r => r.MedianStayMinutes).ToList();

            // Cases per room — horizontal bar
            var casesTrace = new {
                x = cases, y = rooms, orientation = "h", type = "bar",
                marker = new { color = "#4a148c" },
                text = cases.Select(c => c.ToString(CultureInfo.InvariantCulture)).ToList(),
                textposition = "auto",
                insidetextfont = new { color = "white", size = 11 },
                hovertemplate = "%{y}: %{x} cases<extra></extra>"
            };
            // The case labels are invariant-culture digits. Setting textposition to "auto" lets
            // Plotly place each label inside or outside its bar, depending on whether it fits.
            var casesLayout = new {
                height = 380,
                margin = new { l = 100, r = 40, t = 20, b = 50 },
                xaxis = new { title = "Cases" },
                plot_bgcolor = "#fafafa", paper_bgcolor = "white"
            };
            AppendPlotlyChart(sb, "chart_room_cases", casesTrace, casesLayout);

            // Median stay per room — horizontal bar
            var stayTrace = new {
                x = stays, y = rooms, orientation = "h", type = "bar",
                marker = new { color = "#ce93d8" },
                text = stays.Select(s => $"{s:F0}m").ToList(),
                textposition = "auto",
                insidetextfont = new { color = "#333", size = 11 },
                hovertemplate = "%{y}: %{x:.0f} min median stay<extra></extra>"
            };
            // Stay labels are rounded to whole minutes in the current culture with an "m" suffix,
            // so 37.6 becomes "38m".
            var stayLayout = new {
                height = 380,
                margin = new { l = 100, r = 40, t = 20, b = 50 },
                xaxis = new { title = "Minutes" },
                plot_bgcolor = "#fafafa", paper_bgcolor = "white"
            };
            AppendPlotlyChart(sb, "chart_room_stay", stayTrace, stayLayout);
        }

        private static void AppendFooter(StringBuilder sb, string reportTitle)
        {
            // The timestamp is UTC in a fixed invariant format. Because of it, two calls with
            // identical input still produce different output in this line.
            var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            sb.AppendLine($"<div class=\"footer\">Generated {now} UTC | {Enc(reportTitle)} | Powered by valdetor</div>");
        }

        // --- Chart helpers ---

        private static void AppendPlotlyChart(StringBuilder sb, string chartId, object trace, object layout)
        {
            // System.Text.Json's default options keep property names as declared, so members such
            // as plot_bgcolor reach Plotly unchanged. The single trace is wrapped in brackets
            // below because Plotly.newPlot expects an array of traces.
            var traceJson = System.Text.Json.JsonSerializer.Serialize(trace);
            var layoutJson = System.Text.Json.JsonSerializer.Serialize(layout);
            // The doubled braces in the interpolated string emit a literal {responsive:true}
            // config object, which makes the chart resize with its container.
            sb.AppendLine($"<script>Plotly.newPlot('{chartId}',[{traceJson}],{layoutJson},{{responsive:true}});</script>");
        }

        private static void AppendPlotlyChartMultiTrace(StringBuilder sb, string chartId, List<object> traces, object layout)
        {
            // A list already serializes to a JSON array, so no extra brackets are added around it
            // here.
            var tracesJson = System.Text.Json.JsonSerializer.Serialize(traces);
            var layoutJson = System.Text.Json.JsonSerializer.Serialize(layout);
            sb.AppendLine($"<script>Plotly.newPlot('{chartId}',{tracesJson},{layoutJson},{{responsive:true}});</script>");
        }

        /// <summary>
        /// Used for the title, the KPI text and the labels embedded in hover templates.
        /// </summary>
        private static string Enc(string text) => HttpUtility.HtmlEncode(text);

        /// <summary>
        /// Returns the page stylesheet as one verbatim string. Below a 900 px width, .two-col
        /// switches to a single column, which stacks the paired charts.
        /// </summary>
        private static string GetStyles()
        {
            return @"
<style>
    body {
        font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, sans-serif;
        margin: 0; padding: 20px; background: #f3e5f5; color: #333;
    }
    .header {
        text-align: center; padding: 30px 20px;
        background: linear-gradient(135deg, #4a148c 0%, #7b1fa2 100%);
        color: white; border-radius: 12px; margin-bottom: 24px;
    }
    .header h1 { margin: 0 0 8px 0; font-size: 28px; }
    .header p { margin: 0; opacity: 0.85; font-size: 14px; }
    .section {
        background: white; border-radius: 12px; padding: 24px;
        margin-bottom: 24px; box-shadow: 0 2px 8px rgba(74,20,140,0.1);
    }
    .section h2 { margin: 0 0 4px 0; font-size: 20px; color: #4a148c; }
    .sub { color: #777; font-size: 13px; margin-bottom: 16px; }
    .kpi-grid {
        display: grid; grid-template-columns: repeat(auto-fit, minmax(160px, 1fr));
        gap: 16px; margin-bottom: 8px;
    }
    .kpi-card {
        background: #f9f0ff; border-radius: 10px; padding: 18px;
        text-align: center; border-left: 4px solid #4a148c;
    }
    .kpi-card .value { font-size: 28px; font-weight: 700; color: #4a148c; }
    .kpi-card .label { font-size: 11px; color: #777; margin-top: 4px; text-transform: uppercase; letter-spacing: 0.5px; }
    .two-col { display: grid; grid-template-columns: 1fr 1fr; gap: 24px; }
    @media (max-width: 900px) { .two-col { grid-template-columns: 1fr; } }
    .chart-subtitle { margin: 0 0 8px; font-size: 14px; color: #555; }
    .footer {
        text-align: center; padding: 20px; color: #999; font-size: 12px;
    }
</style>";
        }
    }
}
