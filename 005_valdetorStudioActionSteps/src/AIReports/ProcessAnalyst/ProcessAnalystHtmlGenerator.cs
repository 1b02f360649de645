/*
 * Builds one self-contained HTML page that reports a process-mining analysis, returning it as a
 * string with its CSS inlined in the head. GenerateHtml is the only public entry point. It writes
 * every fragment into a single StringBuilder in a fixed order: the head with styles from
 * GetStyles, then the header, summary and data statistics, then the optional sections, then the
 * footer. The private section generators append to that same builder, while GetMatrixItems,
 * FormatDuration and GetConformanceClass return small strings or CSS class names for it. Text from
 * the inputs is HTML-encoded before insertion, and numbers use the current culture's formatting.
 * The class has no fields, so no state carries over between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace valdetor.Studio.ActionSteps.AIReports.ProcessAnalyst
{
    /// <summary>
    /// Generates the complete HTML report for the ProcessAnalyst agent
    /// </summary>
    public class ProcessAnalystHtmlGenerator
    {
        /// <summary>
        /// Each section is driven by one parameter. Empty lists and the Has…Data flags on the data
        /// objects decide whether a section is written at all. The conformance section is the
        /// exception: it always appears, with a setup note when there is no data. The caller must
        /// pass non-null lists and data objects, because Count and the flags are read without
        /// checks.
        /// </summary>
        public string GenerateHtml(
            string datasetName,
            string projectName,
            ProcessStatistics processStats,
            string executiveSummary,
            List<ProcessImprovement> improvements,
            BottleneckData bottleneckData,
            ReworkData reworkData,
            VariantData variantData,
            ConformanceData conformanceData,
            List<string> automationOpportunities,
            List<string> recommendedMetrics)
        {
            // A single builder collects the whole document. The private Generate…Section methods
            // receive this same instance, so their output lands between the sections written here,
            // in call order.
            var sb = new StringBuilder();

            // HTML Header
            sb.AppendLine("<!DOCTYPE html>");
            // The document declares English and UTF-8 so that encoded names and summaries
            // containing non-ASCII characters display correctly.
            sb.AppendLine("<html lang=\"en\">");
            sb.AppendLine("<head>");
            sb.AppendLine("    <meta charset=\"UTF-8\">");
            sb.AppendLine("    <meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\">");
            // The dataset name appears both in the browser title and in the header subtitle. It is
            // encoded in both places so that characters such as < or & show as text and do not
            // become markup.
            sb.AppendLine($"    <title>Process Analyst Report - {HttpUtility.HtmlEncode(datasetName)}</title>");
            // The style block is appended inside head, before any body content. The class names
            // written below (stat-card, matrix-cell, conformance-good and so on) take their look
            // only from the selectors in this block.
            sb.AppendLine(GetStyles());
            sb.AppendLine("</head>");
            sb.AppendLine("<body>");
            // This wrapper is closed near the end of GenerateHtml, after the footer. Every section
            // must be appended between these two points so the CSS max-width and centering apply
            // to it.
            sb.AppendLine("<div class=\"report-container\">");

            // Header Section
            sb.AppendLine("    <header class=\"report-header\">");
            sb.AppendLine("        <div class=\"header-content\">");
            sb.AppendLine("            <h1>Process Analyst Report</h1>");
            sb.AppendLine($"            <p class=\"subtitle\">{HttpUtility.HtmlEncode(datasetName)}</p>");
            sb.AppendLine($"            <p class=\"project-name\">{HttpUtility.HtmlEncode(projectName)}</p>");
            sb.AppendLine("        </div>");
            sb.AppendLine("        <div class=\"header-meta\">");
            // The generation time is UTC, formatted to the minute. The footer reads the clock
            // again separately, so the two stamps can differ if a minute boundary passes while the
            // report is built.
            sb.AppendLine($"            <p>Generated: {DateTime.UtcNow:yyyy-MM-dd HH:mm} UTC</p>");
            sb.AppendLine("            <p class=\"powered-by\">Powered by valdetor</p>");
            sb.AppendLine("        </div>");
            sb.AppendLine("    </header>");

            // Executive Summary
            sb.AppendLine("    <section class=\"section executive-summary\">");
            sb.AppendLine("        <h2>Executive Summary</h2>");
            // The executive summary is encoded as one block. Any markup inside it shows as literal
            // text, and its line breaks are not turned into HTML breaks, so the browser collapses
            // them into spaces.
            sb.AppendLine($"        <div class=\"summary-content\">{HttpUtility.HtmlEncode(executiveSummary)}</div>");
            sb.AppendLine("    </section>");

            // About the Data
            sb.AppendLine("    <section class=\"section key-stats\">");
            sb.AppendLine("        <h2>About the Data</h2>");
            sb.AppendLine("        <div class=\"stats-grid\">");
            // N0 adds culture group separators and drops decimals. For example, 12345 cases render
            // as 12,345 under an English culture. Activities and variants are written with no
            // format, so they show as plain numbers.
            sb.AppendLine($"            <div class=\"stat-card\"><div class=\"stat-value\">{processStats.TotalCases:N0}</div><div class=\"stat-label\">Cases</div></div>");
            sb.AppendLine($"            <div class=\"stat-card\"><div class=\"stat-value\">{processStats.TotalEvents:N0}</div><div class=\"stat-label\">Events</div></div>");
            sb.AppendLine($"            <div class=\"stat-card\"><div class=\"stat-value\">{processStats.TotalActivities}</div><div class=\"stat-label\">Activities</div></div>");
            sb.AppendLine($"            <div class=\"stat-card\"><div class=\"stat-value\">{processStats.TotalVariants}</div><div class=\"stat-label\">Variants</div></div>");
            // The median duration goes through FormatDuration, which picks minutes, hours or days
            // by size. A median of 36 hours therefore appears as 1.5d, not as a raw hour count.
            sb.AppendLine($"            <div class=\"stat-card\"><div class=\"stat-value\">{FormatDuration(processStats.MedianCaseDurationHours)}</div><div class=\"stat-label\">Median Duration</div></div>");
            // F1 keeps one decimal. An average of 7.25 events per case shows as 7.3 or 7.2
            // depending on rounding of the stored double.
            sb.AppendLine($"            <div class=\"stat-card\"><div class=\"stat-value\">{processStats.AverageEventsPerCase:F1}</div><div class=\"stat-label\">Avg Events/Case</div></div>");
            sb.AppendLine("        </div>");
            sb.AppendLine("    </section>");

            // Improvement Initiatives (Top 5)
            if (improvements.Count > 0)
            {
                // This whole section, including the matrix, is written only when at least one
                // improvement exists. An empty list leaves no heading behind.
                sb.AppendLine("    <section class=\"section improvements\">");
                sb.AppendLine("        <h2>Top Improvement Initiatives</h2>");
                sb.AppendLine("        <p class=\"section-intro\">Prioritized recommendations based on impact and effort analysis</p>");

                sb.AppendLine("        <div class=\"improvements-list\">");
                // Only the first five improvements in the order given become cards. Nothing here
                // sorts them, so the caller's order decides which five appear. The matrix below
                // still considers every improvement in the list.
                foreach (var improvement in improvements.Take(5))
                {
                    // The lower-cased levels build CSS classes such as effort-low or impact-high.
                    // Only low, medium and high have matching rules in GetStyles, so any other
                    // level renders without colouring. A null level would throw here.
                    var effortClass = improvement.EffortLevel.ToLower();
                    var impactClass = improvement.ImpactLevel.ToLower();

                    // The priority number becomes both a class and the # badge. GetStyles colours
                    // the left border only for priority-1, priority-2 and priority-3, so higher
                    // numbers keep the plain card border.
                    sb.AppendLine($"            <div class=\"improvement-card priority-{improvement.Priority}\">");
                    sb.AppendLine("                <div class=\"improvement-header\">");
                    sb.AppendLine($"                    <span class=\"priority-badge\">#{improvement.Priority}</span>");
                    sb.AppendLine($"                    <h3>{HttpUtility.HtmlEncode(improvement.Title)}</h3>");
                    sb.AppendLine($"                    <span class=\"category-badge\">{HttpUtility.HtmlEncode(improvement.Category)}</span>");
                    sb.AppendLine("                </div>");
                    sb.AppendLine($"                <p class=\"improvement-description\">{HttpUtility.HtmlEncode(improvement.Description)}</p>");
                    sb.AppendLine($"                <p class=\"improvement-impact\"><strong>Business Impact:</strong> {HttpUtility.HtmlEncode(improvement.BusinessImpact)}</p>");
                    sb.AppendLine("                <div class=\"improvement-meta\">");
                    // The class suffix and the visible label come from the same level string. The
                    // suffix is lower-cased and encoded, while the label keeps the original
                    // casing.
                    sb.AppendLine($"                    <span class=\"effort effort-{HttpUtility.HtmlEncode(effortClass)}\">Effort: {HttpUtility.HtmlEncode(improvement.EffortLevel)}</span>");
                    sb.AppendLine($"                    <span class=\"impact impact-{HttpUtility.HtmlEncode(impactClass)}\">Impact: {HttpUtility.HtmlEncode(improvement.ImpactLevel)}</span>");
                    // The savings badge is skipped when no estimate exists and also when the
                    // estimate is zero or negative. Only positive values are shown.
                    if (improvement.EstimatedSavings.HasValue && improvement.EstimatedSavings.Value > 0)
                    {
                        // The first $ is a literal currency sign outside the interpolation hole.
                        // For example, a value of 12500 renders as $12,500 with English group
                        // separators.
                        sb.AppendLine($"                    <span class=\"savings\">Est. Savings: ${improvement.EstimatedSavings.Value:N0}</span>");
                    }
                    sb.AppendLine("                </div>");
                    sb.AppendLine("            </div>");
                }
                sb.AppendLine("        </div>");

                // Effort/Impact Matrix
                sb.AppendLine("        <div class=\"matrix-section\">");
                // The matrix is a 3 by 3 grid of impact rows against effort columns, plus a header
                // row and a header column. Each inner cell lists the priority numbers of the
                // improvements whose levels match that pair.
                sb.AppendLine("            <h3>Effort/Impact Matrix</h3>");
                sb.AppendLine("            <div class=\"matrix\">");
                // The first header cell is left empty so the Low, Medium and High Effort labels
                // line up over the three data columns. This relies on the 100px-plus-three-column
                // grid in the matrix-row CSS.
                sb.AppendLine("                <div class=\"matrix-row\">");
                sb.AppendLine("                    <div class=\"matrix-cell matrix-header\"></div>");
                sb.AppendLine("                    <div class=\"matrix-cell matrix-header\">Low Effort</div>");
                sb.AppendLine("                    <div class=\"matrix-cell matrix-header\">Medium Effort</div>");
                sb.AppendLine("                    <div class=\"matrix-cell matrix-header\">High Effort</div>");
                sb.AppendLine("                </div>");
                sb.AppendLine("                <div class=\"matrix-row\">");
                sb.AppendLine("                    <div class=\"matrix-cell matrix-header\">High Impact</div>");
                // GetMatrixItems is called with the impact first and the effort second, matching
                // the row and column of each cell. For example, an improvement with High impact
                // and Low effort shows as its #priority in this top-left cell.
                sb.AppendLine($"                    <div class=\"matrix-cell quick-wins\">{GetMatrixItems(improvements, "High", "Low")}</div>");
                sb.AppendLine($"                    <div class=\"matrix-cell major-projects\">{GetMatrixItems(improvements, "High", "Medium")}</div>");
                sb.AppendLine($"                    <div class=\"matrix-cell strategic\">{GetMatrixItems(improvements, "High", "High")}</div>");
                sb.AppendLine("                </div>");
                sb.AppendLine("                <div class=\"matrix-row\">");
                sb.AppendLine("                    <div class=\"matrix-cell matrix-header\">Medium Impact</div>");
                // The cell classes in the medium and low rows (fill-ins, planned, backlog,
                // quick-fixes, deprioritize, avoid) have no rules in GetStyles. These cells keep
                // the white matrix-cell background, while only the three high-impact cells are
                // tinted.
                sb.AppendLine($"                    <div class=\"matrix-cell fill-ins\">{GetMatrixItems(improvements, "Medium", "Low")}</div>");
                sb.AppendLine($"                    <div class=\"matrix-cell planned\">{GetMatrixItems(improvements, "Medium", "Medium")}</div>");
                sb.AppendLine($"                    <div class=\"matrix-cell backlog\">{GetMatrixItems(improvements, "Medium", "High")}</div>");
                sb.AppendLine("                </div>");
                sb.AppendLine("                <div class=\"matrix-row\">");
                sb.AppendLine("                    <div class=\"matrix-cell matrix-header\">Low Impact</div>");
                sb.AppendLine($"                    <div class=\"matrix-cell quick-fixes\">{GetMatrixItems(improvements, "Low", "Low")}</div>");
                sb.AppendLine($"                    <div class=\"matrix-cell deprioritize\">{GetMatrixItems(improvements, "Low", "Medium")}</div>");
                sb.AppendLine($"                    <div class=\"matrix-cell avoid\">{GetMatrixItems(improvements, "Low", "High")}</div>");
                sb.AppendLine("                </div>");
                sb.AppendLine("            </div>");
                sb.AppendLine("        </div>");
                // The improvements section closes here, so the matrix sits inside the same
                // bordered section as the cards.
                sb.AppendLine("    </section>");
            }

            // Bottleneck Analysis
            if (bottleneckData.HasBottleneckData && bottleneckData.Bottlenecks.Count > 0)
            {
                // This table is written only when the bottleneck flag is set and the list is
                // non-empty. The same condition is checked again inside
                // GenerateWaitTimeAnalysisSection, which also draws on this data.
                sb.AppendLine("    <section class=\"section bottlenecks\">");
                sb.AppendLine("        <h2>Performance Analysis</h2>");
                sb.AppendLine("        <h3>Identified Bottlenecks</h3>");
                sb.AppendLine("        <table class=\"data-table\">");
                sb.AppendLine("            <thead>");
                sb.AppendLine("                <tr><th>Activity</th><th>Avg Wait Time</th><th>Occurrences</th><th>Impact Score</th></tr>");
                sb.AppendLine("            </thead>");
                sb.AppendLine("            <tbody>");
                // The first ten bottlenecks are listed in the order supplied, without sorting. The
                // wait-time section below sorts the same data by wait time, so the two tables can
                // rank rows differently.
                foreach (var bottleneck in bottleneckData.Bottlenecks.Take(10))
                {
                    sb.AppendLine("                <tr>");
                    sb.AppendLine($"                    <td>{HttpUtility.HtmlEncode(bottleneck.ActivityName)}</td>");
                    // The wait is shown in minutes with one decimal, taken from the TimeSpan's
                    // fractional TotalMinutes. For example, 90 seconds displays as 1.5 min.
                    sb.AppendLine($"                    <td>{bottleneck.AverageWaitTime.TotalMinutes:F1} min</td>");
                    sb.AppendLine($"                    <td>{bottleneck.OccurrenceCount:N0}</td>");
                    // The impact score is shown with two decimals exactly as supplied. It is not
                    // recomputed here.
                    sb.AppendLine($"                    <td>{bottleneck.ImpactScore:F2}</td>");
                    sb.AppendLine("                </tr>");
                }
                sb.AppendLine("            </tbody>");
                sb.AppendLine("        </table>");
                sb.AppendLine("    </section>");
            }

            // Rework Analysis
            if (reworkData.HasReworkData && reworkData.ReworkActivities.Count > 0)
            {
                // The rework section uses an h3 heading, so it reads as a subsection following the
                // Performance Analysis h2 when both are present. It is written only when the
                // rework flag is set and activities exist.
                sb.AppendLine("    <section class=\"section rework\">");
                sb.AppendLine("        <h3>Rework Analysis</h3>");
                // P1 multiplies the stored fraction by 100 and adds the culture's percent sign. A
                // rate of 0.123 therefore shows as 12.3 percent, so rates must be stored as
                // fractions, not as percentages.
                sb.AppendLine($"        <p class=\"overall-metric\">Overall Rework Rate: <strong>{reworkData.OverallReworkRate:P1}</strong></p>");
                sb.AppendLine("        <table class=\"data-table\">");
                sb.AppendLine("            <thead>");
                sb.AppendLine("                <tr><th>Activity</th><th>Rework Rate</th><th>Total Occurrences</th><th>Avg Repeats/Case</th></tr>");
                sb.AppendLine("            </thead>");
                sb.AppendLine("            <tbody>");
                // Unlike the bottleneck table, rework rows are sorted by rate from highest to
                // lowest before the first ten are taken. The activities that repeat most always
                // lead the table.
                foreach (var rework in reworkData.ReworkActivities.OrderByDescending(r => r.ReworkRate).Take(10))
                {
                    sb.AppendLine("                <tr>");
                    sb.AppendLine($"                    <td>{HttpUtility.HtmlEncode(rework.ActivityName)}</td>");
                    // Each per-activity rate uses the same fraction-to-percent formatting as the
                    // overall rate above.
                    sb.AppendLine($"                    <td>{rework.ReworkRate:P1}</td>");
                    sb.AppendLine($"                    <td>{rework.TotalOccurrences:N0}</td>");
                    sb.AppendLine($"                    <td>{rework.AverageRepeats:F2}</td>");
                    sb.AppendLine("                </tr>");
                }
                sb.AppendLine("            </tbody>");
                sb.AppendLine("        </table>");
                sb.AppendLine("    </section>");
            }

            // Wait Time Analysis Section
            GenerateWaitTimeAnalysisSection(sb, bottleneckData, processStats);

            // Variant Analysis Section
            GenerateVariantAnalysisSection(sb, variantData);

            // Conformance Section
            GenerateConformanceSection(sb, conformanceData);

            // Automation Opportunities
            if (automationOpportunities.Count > 0)
            {
                // Each opportunity becomes one encoded list item, in the order supplied. The
                // section is omitted entirely when the list is empty.
                sb.AppendLine("    <section class=\"section automation\">");
                sb.AppendLine("        <h2>Automation Opportunities</h2>");
                sb.AppendLine("        <ul class=\"opportunity-list\">");
                // No limit is applied here, so every opportunity passed in is listed. This differs
                // from the improvement and bottleneck sections, which truncate their lists.
                foreach (var opp in automationOpportunities)
                {
                    sb.AppendLine($"            <li>{HttpUtility.HtmlEncode(opp)}</li>");
                }
                sb.AppendLine("        </ul>");
                sb.AppendLine("    </section>");
            }

            // Recommended Metrics
            if (recommendedMetrics.Count > 0)
            {
                // Each metric string becomes one card. The section is skipped when the list is
                // empty.
                sb.AppendLine("    <section class=\"section metrics\">");
                sb.AppendLine("        <h2>Recommended Metrics to Track</h2>");
                sb.AppendLine("        <div class=\"metrics-grid\">");
                foreach (var metric in recommendedMetrics)
                {
                    // The limit of 2 splits only at the first " - ". For example, "Cycle Time -
                    // Start to end - per case" gives the name "Cycle Time" and the description
                    // "Start to end - per case".
                    var parts = metric.Split(" - ", 2);
                    var metricName = parts[0];
                    // A metric with no separator keeps its whole text as the name and gets an
                    // empty description. The check below then omits the paragraph.
                    var metricDesc = parts.Length > 1 ? parts[1] : "";

                    sb.AppendLine("            <div class=\"metric-card\">");
                    sb.AppendLine($"                <h4>{HttpUtility.HtmlEncode(metricName)}</h4>");
                    if (!string.IsNullOrEmpty(metricDesc))
                    {
                        sb.AppendLine($"                <p>{HttpUtility.HtmlEncode(metricDesc)}</p>");
                    }
                    sb.AppendLine("            </div>");
                }
                sb.AppendLine("        </div>");
                sb.AppendLine("    </section>");
            }

            // Footer
            sb.AppendLine("    <footer class=\"report-footer\">");
            // The footer stamp uses the same format as the header, read from the clock a second
            // time.
            sb.AppendLine($"        <p>Generated by valdetor Process Analytics | {DateTime.UtcNow:yyyy-MM-dd HH:mm} UTC</p>");
            sb.AppendLine("    </footer>");

            // This closes the report-container opened after the body tag. Anything appended after
            // it would fall outside the centred, width-limited layout.
            sb.AppendLine("</div>"); // report-container
            sb.AppendLine("</body>");
            sb.AppendLine("</html>");

            // The finished document is returned as one string. Nothing is written to disk or
            // cached here.
            return sb.ToString();
        }

        /// <summary>
        /// Collects the priority numbers of every improvement whose impact and effort both equal
        /// the given levels, ignoring case. The result is a string such as "#1, #4". A cell with no
        /// match returns "-" so it is never blank. It scans the full list, not only the first five
        /// cards, and an improvement whose levels are outside Low, Medium and High lands in no
        /// cell.
        /// </summary>
        private string GetMatrixItems(List<ProcessImprovement> improvements, string impact, string effort)
        {
            var items = improvements
                .Where(i => i.ImpactLevel.Equals(impact, StringComparison.OrdinalIgnoreCase)
                         && i.EffortLevel.Equals(effort, StringComparison.OrdinalIgnoreCase))
                .Select(i => $"#{i.Priority}")
                .ToList();

            // Matches keep the order of the input list. A cell holding priorities 3 and 1, in that
            // list order, therefore reads "#3, #1".
            return items.Count > 0 ? string.Join(", ", items) : "-";
        }

        /// <summary>
        /// Chooses a unit by size so that short and long cases both read compactly. For example,
        /// 0.5 hours gives "30m", 5.5 gives "5.5h" and 36 gives "1.5d".
        /// </summary>
        private string FormatDuration(double hours)
        {
            // Anything below one hour is converted to whole minutes. A value of 0.999 hours rounds
            // up and shows as "60m", not "1.0h".
            if (hours < 1)
                return $"{hours * 60:F0}m";
            // Values from 1 up to, but not including, 24 stay in hours with one decimal.
            if (hours < 24)
                return $"{hours:F1}h";
            // Values of 24 hours or more are divided into days. Exactly 24 shows as "1.0d".
            return $"{hours / 24:F1}d";
        }

        /// <summary>
        /// Generates the Wait Time Analysis section with proper wait time data
        /// </summary>
        private void GenerateWaitTimeAnalysisSection(StringBuilder sb, BottleneckData bottleneckData, ProcessStatistics processStats)
        {
            // With no bottleneck data the whole section is left out. In contrast, data that lacks
            // timings produces an explanatory box below.
            if (!bottleneckData.HasBottleneckData || bottleneckData.Bottlenecks.Count == 0)
                return;

            // Zero waits are dropped, and the rest are ordered by their average wait, longest
            // first. Both the summary count and the table use this filtered list.
            var bottlenecksWithTiming = bottleneckData.Bottlenecks
                .Where(b => b.AverageWaitTime > TimeSpan.Zero)
                .OrderByDescending(b => b.AverageWaitTime.TotalMinutes)
                .ToList();

            // When every bottleneck has a zero wait, an info box is written instead of figures.
            // The early return keeps the summary and table from being emitted with empty values.
            if (bottlenecksWithTiming.Count == 0)
            {
                sb.AppendLine("    <section class=\"section wait-time\">");
                sb.AppendLine("        <h2>Wait Time Analysis</h2>");
                sb.AppendLine("        <p class=\"section-intro\">Where time is lost between process activities</p>");
                sb.AppendLine("        <div class=\"info-box\">");
                sb.AppendLine("            <p>Wait time data requires activity timing information. Run the Bottleneck Analysis calculator to capture detailed wait times between activities.</p>");
                sb.AppendLine("        </div>");
                sb.AppendLine("    </section>");
                return;
            }

            // The total weights each average wait by how often it occurred. For example, 30
            // minutes times 10 plus 10 minutes times 20 gives 500 minutes.
            var totalWaitMinutes = bottlenecksWithTiming.Sum(b => b.AverageWaitTime.TotalMinutes * b.OccurrenceCount);
            // Continuing that example, 500 minutes over 100 cases gives 5.0 wait minutes per case.
            // A case count of zero yields 0 instead of dividing by zero.
            var avgWaitPerCase = processStats.TotalCases > 0 ? totalWaitMinutes / processStats.TotalCases : 0;

            sb.AppendLine("    <section class=\"section wait-time\">");
            sb.AppendLine("        <h2>Wait Time Analysis</h2>");
            sb.AppendLine("        <p class=\"section-intro\">Where time is lost between process activities</p>");

            sb.AppendLine("        <div class=\"wait-summary\">");
            // The per-case average is shown with one decimal in minutes, regardless of size.
            // FormatDuration is not applied here.
            sb.AppendLine($"            <div class=\"wait-stat\"><span class=\"wait-stat-value\">{avgWaitPerCase:F1}</span><span class=\"wait-stat-label\">Avg wait minutes/case</span></div>");
            // This counts only the bottlenecks with a positive wait, not all bottlenecks passed
            // in.
            sb.AppendLine($"            <div class=\"wait-stat\"><span class=\"wait-stat-value\">{bottlenecksWithTiming.Count}</span><span class=\"wait-stat-label\">Activities with delays</span></div>");
            sb.AppendLine("        </div>");

            sb.AppendLine("        <h3>Top Wait Time Contributors</h3>");
            sb.AppendLine("        <table class=\"data-table\">");
            sb.AppendLine("            <thead>");
            sb.AppendLine("                <tr><th>Activity Transition</th><th>Avg Wait</th><th>% of Total Wait</th><th>Occurrences</th></tr>");
            sb.AppendLine("            </thead>");
            sb.AppendLine("            <tbody>");

            // The table shows the eight longest waits. The percentages are shares of the total
            // across all timed bottlenecks, so when more than eight exist the shown percentages
            // add up to less than 100.
            foreach (var bottleneck in bottlenecksWithTiming.Take(8))
            {
                // Each share uses the same weighting as the total. In the earlier example, the
                // 30-minute, 10-occurrence activity contributes 300 of 500 minutes, which is
                // 60.0%. The guard returns 0 if the total is not positive.
                var pctOfTotal = totalWaitMinutes > 0 ? (bottleneck.AverageWaitTime.TotalMinutes * bottleneck.OccurrenceCount / totalWaitMinutes) * 100 : 0;
                sb.AppendLine("                <tr>");
                // The row is labelled as the wait before the named activity, with the name encoded
                // inside the quotes.
                sb.AppendLine($"                    <td>Before '{HttpUtility.HtmlEncode(bottleneck.ActivityName)}'</td>");
                sb.AppendLine($"                    <td>{bottleneck.AverageWaitTime.TotalMinutes:F1} min</td>");
                sb.AppendLine($"                    <td>{pctOfTotal:F1}%</td>");
                sb.AppendLine($"                    <td>{bottleneck.OccurrenceCount:N0}</td>");
                sb.AppendLine("                </tr>");
            }

            sb.AppendLine("            </tbody>");
            sb.AppendLine("        </table>");
            sb.AppendLine("    </section>");
        }

        /// <summary>
        /// Generates the Variant Analysis section
        /// </summary>
        private void GenerateVariantAnalysisSection(StringBuilder sb, VariantData variantData)
        {
            // The section is left out entirely when the variant flag is false. No placeholder is
            // written, unlike the conformance section.
            if (!variantData.HasVariantData)
                return;

            // The section has three parts: summary figures, a complexity verdict derived from the
            // variant-to-case ratio, and an optional happy-path note.
            sb.AppendLine("    <section class=\"section variants\">");
            sb.AppendLine("        <h2>Variant Analysis</h2>");
            sb.AppendLine("        <p class=\"section-intro\">Understanding process path diversity and standardization opportunities</p>");

            sb.AppendLine("        <div class=\"variant-summary\">");
            // These totals come from the variant data, not from processStats. They can therefore
            // differ from the counts in the About the Data cards if the two sources disagree.
            sb.AppendLine($"            <div class=\"variant-stat\"><span class=\"variant-value\">{variantData.TotalVariants:N0}</span><span class=\"variant-label\">Total Variants</span></div>");
            sb.AppendLine($"            <div class=\"variant-stat\"><span class=\"variant-value\">{variantData.TotalCases:N0}</span><span class=\"variant-label\">Total Cases</span></div>");
            // Coverage values are fractions shown with P1. For example, 0.62 renders as 62.0
            // percent of cases covered by the top five variants.
            sb.AppendLine($"            <div class=\"variant-stat\"><span class=\"variant-value\">{variantData.Top5Concentration:P1}</span><span class=\"variant-label\">Top 5 Coverage</span></div>");
            sb.AppendLine($"            <div class=\"variant-stat\"><span class=\"variant-value\">{variantData.Top10Concentration:P1}</span><span class=\"variant-label\">Top 10 Coverage</span></div>");
            sb.AppendLine("        </div>");

            // Process Complexity Assessment
            var variantRatio = variantData.TotalCases > 0 ? (double)variantData.TotalVariants / variantData.TotalCases : 0;
            // The complexity verdict compares variants to cases. For example, 300 variants over
            // 1000 cases is 0.3, which falls into Medium. With zero cases the ratio is taken as 0,
            // which gives Low.
            string complexityClass;
            string complexityText;

            // The thresholds are strict. A ratio of exactly 0.5 is Medium, and exactly 0.2 is Low.
            if (variantRatio > 0.5)
            {
                complexityClass = "High";
                complexityText = "High process variability with many unique paths. Consider process standardization to reduce complexity.";
            }
            else if (variantRatio > 0.2)
            {
                complexityClass = "Medium";
                complexityText = "Moderate process variability. Review top variants to identify standardization opportunities.";
            }
            else
            {
                complexityClass = "Low";
                complexityText = "Good process standardization with most cases following common paths.";
            }

            sb.AppendLine("        <div class=\"complexity-assessment\">");
            // The verdict word is lower-cased to pick complexity-high, complexity-medium or
            // complexity-low. Each of these has a colour rule in GetStyles.
            sb.AppendLine($"            <h4>Process Complexity: <span class=\"complexity-{complexityClass.ToLower()}\">{complexityClass}</span></h4>");
            sb.AppendLine($"            <p>{complexityText}</p>");
            sb.AppendLine("        </div>");

            // Happy path analysis
            if (variantData.HappyPathPercentage > 0)
            {
                // The happy-path note appears only when the most common path's share is positive.
                // A zero or negative share omits it.
                sb.AppendLine("        <div class=\"happy-path\">");
                sb.AppendLine("            <h4>Happy Path Analysis</h4>");
                sb.AppendLine($"            <p>The most common process path accounts for approximately <strong>{variantData.HappyPathPercentage:P1}</strong> of all cases.");
                // The paragraph opened above is closed on one of the two branches. Either the
                // step-count sentence ends it, or a bare closing tag does when the step count is
                // zero or less.
                if (variantData.HappyPathSteps > 0)
                {
                    sb.AppendLine($"            This path consists of <strong>{variantData.HappyPathSteps}</strong> steps.</p>");
                }
                else
                {
                    // This closing tag pairs with the paragraph left open above when no step count
                    // is available.
                    sb.AppendLine("</p>");
                }
                sb.AppendLine("        </div>");
            }

            sb.AppendLine("    </section>");
        }

        /// <summary>
        /// Generates the Conformance section with proper handling when data is unavailable
        /// </summary>
        private void GenerateConformanceSection(StringBuilder sb, ConformanceData conformanceData)
        {
            // Without conformance data, the section still appears, as an info box describing the
            // setup needed. It returns before any rate is read.
            if (!conformanceData.HasConformanceData)
            {
                sb.AppendLine("    <section class=\"section conformance\">");
                sb.AppendLine("        <h2>Compliance & Conformance</h2>");
                sb.AppendLine("        <div class=\"info-box\">");
                sb.AppendLine("            <h4>Conformance Checking Available</h4>");
                sb.AppendLine("            <p>Conformance checking compares actual process behavior against defined rules or a reference model. To enable conformance analysis:</p>");
                sb.AppendLine("            <ul class=\"conformance-setup-list\">");
                sb.AppendLine("                <li>Define expected process sequences using the Conformance Rules calculator</li>");
                sb.AppendLine("                <li>Set up business rules to flag deviations</li>");
                sb.AppendLine("                <li>Run the Conformance Analysis notebook</li>");
                sb.AppendLine("            </ul>");
                sb.AppendLine("        </div>");
                sb.AppendLine("    </section>");
                return;
            }

            // With data, the section shows the rate in a coloured circle and, when present, a list
            // of violation types.
            sb.AppendLine("    <section class=\"section conformance\">");
            sb.AppendLine("        <h2>Compliance & Conformance</h2>");
            sb.AppendLine("        <p class=\"section-intro\">How well actual process execution aligns with defined rules</p>");

            sb.AppendLine("        <div class=\"conformance-summary\">");
            // GetConformanceClass maps the rate to one of four gradient classes defined in
            // GetStyles, so the circle's colour follows the rate band.
            sb.AppendLine($"            <div class=\"conformance-rate-circle {GetConformanceClass(conformanceData.ConformanceRate)}\">");
            // P0 rounds to a whole percent. For example, a rate of 0.873 shows as 87 percent.
            sb.AppendLine($"                <span class=\"conformance-value\">{conformanceData.ConformanceRate:P0}</span>");
            sb.AppendLine("                <span class=\"conformance-label\">Conformant</span>");
            sb.AppendLine("            </div>");
            sb.AppendLine("        </div>");

            // The violation list and its heading are written only when at least one type exists.
            if (conformanceData.ViolationTypes.Count > 0)
            {
                sb.AppendLine("        <h4>Common Violation Types</h4>");
                sb.AppendLine("        <ul class=\"violation-list\">");
                // The first five violation types in the order supplied are listed, each one
                // encoded.
                foreach (var type in conformanceData.ViolationTypes.Take(5))
                {
                    sb.AppendLine($"            <li>{HttpUtility.HtmlEncode(type)}</li>");
                }
                sb.AppendLine("        </ul>");
            }

            sb.AppendLine("    </section>");
        }

        /// <summary>
        /// Maps a rate stored as a fraction to a CSS class. The relational patterns are tested top
        /// to bottom, so the first band the rate reaches wins. For example, 0.95 is excellent, 0.90
        /// is good, 0.70 is warning and 0.69 is critical.
        /// </summary>
        private string GetConformanceClass(double rate)
        {
            // The discard arm catches every rate below 0.70, including negative values.
            return rate switch
            {
                >= 0.95 => "conformance-excellent",
                >= 0.85 => "conformance-good",
                >= 0.70 => "conformance-warning",
                _ => "conformance-critical"
            };
        }

        /// <summary>
        /// Returns the full style element inserted into the head, which keeps the report
        /// self-contained with no external stylesheet. Class names emitted by the generators must
        /// match selectors here to be styled.
        /// </summary>
        private string GetStyles()
        {
            // The verbatim string keeps the CSS's line breaks and single-quoted font names as
            // written. It defines colour variables in :root that the rules reuse, and in the print
            // media block it removes shadows and avoids page breaks inside sections and
            // improvement cards.
            return @"
    <style>
        :root {
            --primary-color: #1e40af;
            --secondary-color: #3b82f6;
            --success-color: #059669;
            --warning-color: #d97706;
            --danger-color: #dc2626;
            --text-primary: #1f2937;
            --text-secondary: #6b7280;
            --bg-light: #f9fafb;
            --border-color: #e5e7eb;
        }

        * {
            margin: 0;
            padding: 0;
            box-sizing: border-box;
        }

        body {
            font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, 'Helvetica Neue', Arial, sans-serif;
            line-height: 1.6;
            color: var(--text-primary);
            background: #fff;
        }

        .report-container {
            max-width: 1000px;
            margin: 0 auto;
            padding: 20px;
        }

        .report-header {
            display: flex;
            justify-content: space-between;
            align-items: flex-start;
            padding: 30px;
            background: linear-gradient(135deg, var(--primary-color), var(--secondary-color));
            color: white;
            border-radius: 12px;
            margin-bottom: 30px;
        }

        .report-header h1 {
            font-size: 2rem;
            font-weight: 700;
            margin-bottom: 8px;
        }

        .report-header .subtitle {
            font-size: 1.25rem;
            opacity: 0.9;
        }

        .report-header .project-name {
            font-size: 0.9rem;
            opacity: 0.8;
            margin-top: 4px;
        }

        .header-meta {
            text-align: right;
            font-size: 0.85rem;
            opacity: 0.9;
        }

        .section {
            background: white;
            border-radius: 12px;
            padding: 24px;
            margin-bottom: 24px;
            box-shadow: 0 1px 3px rgba(0,0,0,0.1);
            border: 1px solid var(--border-color);
        }

        .section h2 {
            font-size: 1.5rem;
            color: var(--primary-color);
            margin-bottom: 16px;
            padding-bottom: 12px;
            border-bottom: 2px solid var(--border-color);
        }

        .section h3 {
            font-size: 1.1rem;
            color: var(--text-primary);
            margin: 20px 0 12px;
        }

        .section-intro {
            color: var(--text-secondary);
            margin-bottom: 20px;
        }

        .summary-content {
            font-size: 1.05rem;
            line-height: 1.8;
            color: var(--text-primary);
        }

        .stats-grid {
            display: grid;
            grid-template-columns: repeat(auto-fit, minmax(140px, 1fr));
            gap: 16px;
        }

        .stat-card {
            background: var(--bg-light);
            padding: 20px;
            border-radius: 8px;
            text-align: center;
        }

        .stat-value {
            font-size: 1.75rem;
            font-weight: 700;
            color: var(--primary-color);
        }

        .stat-label {
            font-size: 0.85rem;
            color: var(--text-secondary);
            margin-top: 4px;
        }

        .improvements-list {
            display: flex;
            flex-direction: column;
            gap: 16px;
        }

        .improvement-card {
            border: 1px solid var(--border-color);
            border-radius: 8px;
            padding: 20px;
            background: var(--bg-light);
        }

        .improvement-card.priority-1 {
            border-left: 4px solid var(--danger-color);
        }

        .improvement-card.priority-2 {
            border-left: 4px solid var(--warning-color);
        }

        .improvement-card.priority-3 {
            border-left: 4px solid var(--secondary-color);
        }

        .improvement-header {
            display: flex;
            align-items: center;
            gap: 12px;
            margin-bottom: 12px;
            flex-wrap: wrap;
        }

        .priority-badge {
            background: var(--primary-color);
            color: white;
            padding: 4px 10px;
            border-radius: 20px;
            font-size: 0.8rem;
            font-weight: 600;
        }

        .improvement-header h3 {
            flex: 1;
            margin: 0;
            font-size: 1.1rem;
        }

        .category-badge {
            background: var(--bg-light);
            border: 1px solid var(--border-color);
            padding: 4px 10px;
            border-radius: 4px;
            font-size: 0.75rem;
            color: var(--text-secondary);
        }

        .improvement-description {
            margin-bottom: 12px;
            color: var(--text-primary);
        }

        .improvement-impact {
            margin-bottom: 12px;
            color: var(--text-secondary);
            font-size: 0.9rem;
        }

        .improvement-meta {
            display: flex;
            gap: 16px;
            flex-wrap: wrap;
        }

        .improvement-meta span {
            font-size: 0.8rem;
            padding: 4px 8px;
            border-radius: 4px;
        }

        .effort-low { background: #d1fae5; color: #065f46; }
        .effort-medium { background: #fef3c7; color: #92400e; }
        .effort-high { background: #fee2e2; color: #991b1b; }

        .impact-low { background: #e0e7ff; color: #3730a3; }
        .impact-medium { background: #dbeafe; color: #1e40af; }
        .impact-high { background: #c7d2fe; color: #3730a3; }

        .savings { background: var(--success-color); color: white; }

        .matrix-section {
            margin-top: 30px;
        }

        .matrix {
            display: grid;
            gap: 2px;
            background: var(--border-color);
            border: 1px solid var(--border-color);
            border-radius: 8px;
            overflow: hidden;
        }

        .matrix-row {
            display: grid;
            grid-template-columns: 100px repeat(3, 1fr);
            gap: 2px;
        }

        .matrix-cell {
            background: white;
            padding: 12px;
            text-align: center;
            font-size: 0.85rem;
        }

        .matrix-header {
            background: var(--bg-light);
            font-weight: 600;
            color: var(--text-secondary);
        }

        .quick-wins { background: #d1fae5; }
        .major-projects { background: #fef3c7; }
        .strategic { background: #fee2e2; }

        .data-table {
            width: 100%;
            border-collapse: collapse;
            margin-top: 12px;
        }

        .data-table th,
        .data-table td {
            padding: 12px;
            text-align: left;
            border-bottom: 1px solid var(--border-color);
        }

        .data-table th {
            background: var(--bg-light);
            font-weight: 600;
            color: var(--text-secondary);
            font-size: 0.85rem;
        }

        .data-table tbody tr:hover {
            background: var(--bg-light);
        }

        .overall-metric {
            font-size: 1.1rem;
            margin-bottom: 16px;
        }

        .opportunity-list {
            list-style: none;
            padding: 0;
        }

        .opportunity-list li {
            padding: 12px 16px;
            margin-bottom: 8px;
            background: var(--bg-light);
            border-radius: 6px;
            border-left: 3px solid var(--secondary-color);
        }

        .metrics-grid {
            display: grid;
            grid-template-columns: repeat(auto-fit, minmax(200px, 1fr));
            gap: 16px;
        }

        .metric-card {
            background: var(--bg-light);
            padding: 16px;
            border-radius: 8px;
            border-left: 3px solid var(--success-color);
        }

        .metric-card h4 {
            font-size: 0.95rem;
            color: var(--primary-color);
            margin-bottom: 6px;
        }

        .metric-card p {
            font-size: 0.85rem;
            color: var(--text-secondary);
        }

        /* Wait Time Analysis Styles */
        .wait-summary {
            display: flex;
            gap: 24px;
            margin-bottom: 20px;
            padding: 16px;
            background: var(--bg-light);
            border-radius: 8px;
        }
        .wait-stat { text-align: center; }
        .wait-stat-value { display: block; font-size: 1.5rem; font-weight: 700; color: var(--warning-color); }
        .wait-stat-label { font-size: 0.8rem; color: var(--text-secondary); }

        /* Variant Analysis Styles */
        .variant-summary {
            display: flex;
            gap: 24px;
            margin-bottom: 20px;
            padding: 16px;
            background: var(--bg-light);
            border-radius: 8px;
        }
        .variant-stat { text-align: center; }
        .variant-value { display: block; font-size: 1.5rem; font-weight: 700; color: var(--primary-color); }
        .variant-label { font-size: 0.8rem; color: var(--text-secondary); }
        .complexity-assessment {
            padding: 16px;
            background: var(--bg-light);
            border-radius: 8px;
            margin: 16px 0;
        }
        .complexity-assessment h4 { margin-bottom: 8px; }
        .complexity-high { color: var(--danger-color); font-weight: 600; }
        .complexity-medium { color: var(--warning-color); font-weight: 600; }
        .complexity-low { color: var(--success-color); font-weight: 600; }
        .happy-path {
            padding: 12px 16px;
            background: #f0fdf4;
            border-left: 4px solid var(--success-color);
            border-radius: 4px;
            margin-top: 16px;
        }
        .happy-path h4 { margin-bottom: 8px; color: #065f46; }

        /* Conformance Section Styles */
        .conformance-summary {
            display: flex;
            justify-content: center;
            margin: 20px 0;
        }
        .conformance-rate-circle {
            width: 120px;
            height: 120px;
            border-radius: 50%;
            display: flex;
            flex-direction: column;
            align-items: center;
            justify-content: center;
            color: white;
        }
        .conformance-value { font-size: 1.75rem; font-weight: 700; }
        .conformance-label { font-size: 0.8rem; opacity: 0.9; }
        .conformance-excellent { background: linear-gradient(135deg, #059669, #10b981); }
        .conformance-good { background: linear-gradient(135deg, #0284c7, #3b82f6); }
        .conformance-warning { background: linear-gradient(135deg, #d97706, #f59e0b); }
        .conformance-critical { background: linear-gradient(135deg, #dc2626, #ef4444); }
        .violation-list {
            list-style: none;
            padding: 0;
            margin-top: 12px;
        }
        .violation-list li {
            padding: 8px 12px;
            margin-bottom: 8px;
            background: #fef2f2;
            border-left: 3px solid var(--danger-color);
            border-radius: 4px;
        }
        .conformance-setup-list {
            margin-top: 12px;
            padding-left: 20px;
        }
        .conformance-setup-list li {
            margin-bottom: 8px;
        }

        /* Info Box Style */
        .info-box {
            padding: 16px 20px;
            background: #f0f9ff;
            border-left: 4px solid var(--secondary-color);
            border-radius: 4px;
        }
        .info-box h4 { margin-bottom: 8px; color: var(--primary-color); }
        .info-box p { color: var(--text-secondary); }

        .report-footer {
            text-align: center;
            padding: 24px;
            color: var(--text-secondary);
            font-size: 0.85rem;
            border-top: 1px solid var(--border-color);
            margin-top: 30px;
        }

        @media print {
            body {
                background: white;
            }

            .report-container {
                max-width: none;
                padding: 0;
            }

            .section {
                box-shadow: none;
                page-break-inside: avoid;
            }

            .improvement-card {
                page-break-inside: avoid;
            }
        }
    </style>";
        }
    }
}
