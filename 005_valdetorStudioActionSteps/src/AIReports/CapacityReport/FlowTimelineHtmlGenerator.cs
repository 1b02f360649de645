using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Web;
using valdetor.Engine.FilterAndCalculator.Calculators.Hospital.CaseTimeline;

namespace valdetor.Studio.ActionSteps.AIReports.CapacityReport
{
    /// <summary>
    /// The patient flow timeline page: per room, one row per case and day, each step a bar along the
    /// hours of that day (a case running past midnight goes on past 24).
    /// </summary>
    public class FlowTimelineHtmlGenerator
    {
        /// <summary>
        /// Step colours in journey order; they cycle after eight steps.
        /// </summary>
        private static readonly string[] StepColors = { "#1a237e", "#3949ab", "#00897b", "#e53935", "#fb8c00", "#8e24aa", "#6d4c41", "#43a047" };

        public string GenerateHtml(CalculatorCaseTimelineOutput output)
        {
            if (output == null) throw new ArgumentNullException(nameof(output));

            var title = output.Title;
            var stepLabels = output.RoomDateCases.Values.SelectMany(d => d.Values).SelectMany(c => c).SelectMany(c => c.Segments)
                .Select(s => s.StepLabel).Distinct().ToList();
            var dayCount = output.RoomDateCases.Values.SelectMany(d => d.Keys).Distinct().Count();

            var sb = new StringBuilder(65536);
            sb.AppendLine("<!DOCTYPE html>");
            sb.AppendLine("<html lang=\"en\">");
            sb.AppendLine("<head>");
            sb.AppendLine("    <meta charset=\"UTF-8\">");
            sb.AppendLine($"    <title>{Enc(title)}</title>");
            sb.AppendLine("    <script src=\"https://cdn.plot.ly/plotly-2.35.2.min.js\"></script>");
            sb.AppendLine(GetStyles());
            sb.AppendLine("</head>");
            sb.AppendLine("<body>");
            sb.AppendLine("<div class=\"header\">");
            sb.AppendLine($"    <h1>{Enc(title)}</h1>");
            sb.AppendLine($"    <p>{output.TotalCases:N0} cases | {output.Resources.Count} rooms | {dayCount} days</p>");
            sb.AppendLine("</div>");

            for (int r = 0; r < output.Resources.Count; r++)
            {
                AppendRoom(sb, $"chart_room_{r}", output.ResourceDisplayNames[r], output.RoomDateCases[output.Resources[r]], stepLabels);
            }

            var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            sb.AppendLine($"<div class=\"footer\">Generated {now} UTC | {Enc(title)} | Powered by valdetor</div>");
            sb.AppendLine("</body>");
            sb.AppendLine("</html>");
            return sb.ToString();
        }

        private static void AppendRoom(StringBuilder sb, string chartId, string roomName,
            Dictionary<string, List<TimelineCaseData>> dateCases, List<string> stepLabels)
        {
            var rows = dateCases.SelectMany(d => d.Value.Select(c => (Date: d.Key, Case: c))).ToList();
            if (rows.Count == 0) return;

            sb.AppendLine("<div class=\"section\">");
            sb.AppendLine($"    <h2>{Enc(roomName)}</h2>");
            sb.AppendLine($"    <div class=\"sub\">{rows.Count} cases on {dateCases.Count} days. One row per case, bars are the steps of its journey by hour of the day.</div>");
            sb.AppendLine($"    <div id=\"{chartId}\"></div>");
            sb.AppendLine("</div>");

            // One trace per step, so the legend names the steps; bars start at the hour of the day
            // the step began, counted from midnight of the case's date.
            var traces = new List<object>();
            for (int i = 0; i < stepLabels.Count; i++)
            {
                var segments = rows
                    .SelectMany(row => row.Case.Segments.Where(s => s.StepLabel == stepLabels[i]).Select(s => (Row: RowLabel(row.Date, row.Case), Segment: s, Day: DateTime.Parse(row.Date, CultureInfo.InvariantCulture))))
                    .ToList();
                if (segments.Count == 0) continue;

                traces.Add(new {
                    type = "bar", orientation = "h", name = stepLabels[i],
                    y = segments.Select(s => s.Row).ToList(),
                    @base = segments.Select(s => (s.Segment.StartTime - s.Day).TotalHours).ToList(),
                    x = segments.Select(s => (s.Segment.EndTime - s.Segment.StartTime).TotalHours).ToList(),
                    marker = new { color = StepColors[i % StepColors.Length] },
                    hovertemplate = Enc(stepLabels[i]) + "<br>%{y}<br>%{x:.2f} h<extra></extra>"
                });
            }

            var layout = new {
                barmode = "overlay",
                height = 120 + 22 * rows.Count,
                margin = new { l = 130, r = 30, t = 20, b = 50 },
                xaxis = new { title = "Hour of Day", dtick = 1 },
                yaxis = new { autorange = "reversed", type = "category" },
                legend = new { orientation = "h", y = 1.02, yanchor = "bottom" },
                plot_bgcolor = "#fafafa", paper_bgcolor = "white"
            };
            var tracesJson = JsonSerializer.Serialize(traces);
            var layoutJson = JsonSerializer.Serialize(layout);
            sb.AppendLine($"<script>Plotly.newPlot('{chartId}',{tracesJson},{layoutJson},{{responsive:true}});</script>");
        }

        /// <summary>
        /// "2024-03-01 #2": the case's day and its place that day by in-room time.
        /// </summary>
        private static string RowLabel(string date, TimelineCaseData c) => $"{date} #{c.CaseIndex}";

        private static string Enc(string text) => HttpUtility.HtmlEncode(text);

        private static string GetStyles()
        {
            return @"
<style>
    body { font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, sans-serif; margin: 0; padding: 20px; background: #e8eaf6; color: #333; }
    .header { text-align: center; padding: 30px 20px; background: linear-gradient(135deg, #1a237e 0%, #3949ab 100%); color: white; border-radius: 12px; margin-bottom: 24px; }
    .header h1 { margin: 0 0 8px 0; font-size: 28px; }
    .header p { margin: 0; opacity: 0.85; font-size: 14px; }
    .section { background: white; border-radius: 12px; padding: 24px; margin-bottom: 24px; box-shadow: 0 2px 8px rgba(26,35,126,0.1); }
    .section h2 { margin: 0 0 4px 0; font-size: 20px; color: #1a237e; }
    .sub { color: #777; font-size: 13px; margin-bottom: 16px; }
    .footer { text-align: center; padding: 20px; color: #999; font-size: 12px; }
</style>";
        }
    }
}
