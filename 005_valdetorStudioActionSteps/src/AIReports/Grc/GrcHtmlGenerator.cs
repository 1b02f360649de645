/*
 * Builds one self-contained HTML document from GRC compliance results that were computed
 * elsewhere, and returns it as a string. GenerateHtml appends every part to a single StringBuilder
 * in a fixed top-to-bottom order. It writes most sections itself, and hands each per-category deep
 * dive and the drift section to two private helpers that write into the same builder. Small
 * mapping helpers turn categories, severities and numeric rates into display labels and CSS class
 * names, which take effect only because GetStyles embeds matching selectors in the page. Free text
 * from the inputs is HtmlEncoded; enum names, fixed labels and formatted numbers are written as
 * they are. The class has no fields, so one instance can render any number of reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace valdetor.Studio.ActionSteps.AIReports.Grc
{
    /// <summary>
    /// Generates professional HTML reports for GRC compliance analysis.
    /// Designed for auditors, compliance managers, and GRC teams.
    /// </summary>
    public class GrcHtmlGenerator
    {
        /// <summary>
        /// Generates a complete HTML report for GRC compliance analysis.
        /// </summary>
        public string GenerateHtml(
            string datasetName,
            string projectName,
            List<GrcControlResult> controlResults,
            GrcReportSummary summary,
            string executiveSummary,
            List<string> recommendations,
            List<GrcCategoryAnalysis> categoryAnalyses,
            GrcProcessDriftAnalysis driftAnalysis,
            List<GrcConsolidatedCaseViolation> caseViolations)
        {
            // Every section appends to this one builder, and the helper methods receive it and
            // write in place, so the order of calls below is exactly the order of sections in the
            // page.
            var sb = new StringBuilder();

            sb.AppendLine("<!DOCTYPE html>");
            sb.AppendLine("<html lang=\"en\">");
            sb.AppendLine("<head>");
            sb.AppendLine("    <meta charset=\"UTF-8\">");
            sb.AppendLine("    <meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\">");
            // The dataset name is encoded here and again in the header subtitle, so markup
            // characters in it show as plain text in both the browser tab and the page.
            sb.AppendLine($"    <title>GRC Compliance Report - {System.Web.HttpUtility.HtmlEncode(datasetName)}</title>");
            // The stylesheet is inlined into the head, so the report needs no external files.
            // Every class name the helpers return needs a matching selector there, or the element
            // stays unstyled.
            sb.AppendLine(GetStyles());
            sb.AppendLine("</head>");
            sb.AppendLine("<body>");
            sb.AppendLine("<div class=\"report-container\">");

            // Header
            sb.AppendLine("    <header class=\"report-header\">");
            sb.AppendLine("        <div class=\"header-content\">");
            sb.AppendLine("            <h1>GRC Compliance Report</h1>");
            sb.AppendLine($"            <p class=\"subtitle\">{System.Web.HttpUtility.HtmlEncode(datasetName)}</p>");
            sb.AppendLine($"            <p class=\"project-name\">{System.Web.HttpUtility.HtmlEncode(projectName)}</p>");
            sb.AppendLine("        </div>");
            sb.AppendLine("        <div class=\"header-meta\">");
            // The timestamp comes from the clock at render time, in UTC, and not from the input
            // data.
            sb.AppendLine($"            <p>Generated: {DateTime.UtcNow:yyyy-MM-dd HH:mm} UTC</p>");
            // The risk level is encoded as badge text but mapped to a fixed CSS class, so only
            // known values change the colour.
            sb.AppendLine($"            <div class=\"compliance-badge {GetRiskClass(summary.RiskLevel)}\">");
            sb.AppendLine($"                <span class=\"badge-label\">Risk Level</span>");
            sb.AppendLine($"                <span class=\"badge-value\">{System.Web.HttpUtility.HtmlEncode(summary.RiskLevel)}</span>");
            sb.AppendLine("            </div>");
            sb.AppendLine("        </div>");
            sb.AppendLine("    </header>");

            // Compliance Score Card
            sb.AppendLine("    <section class=\"section compliance-scorecard\">");
            sb.AppendLine("        <div class=\"score-main\">");
            // The circle's colour band uses the same fraction as the label below; for example,
            // 0.873 lies between 0.85 and 0.95, so it gets compliance-good.
            sb.AppendLine($"            <div class=\"score-circle {GetComplianceClass(summary.OverallComplianceRate)}\">");
            // P0 multiplies the fraction by 100 and rounds to a whole percent, so 0.873 shows as
            // 87% under an English culture; spacing and symbol follow the current culture.
            sb.AppendLine($"                <span class=\"score-value\">{summary.OverallComplianceRate:P0}</span>");
            sb.AppendLine($"                <span class=\"score-label\">Compliance</span>");
            sb.AppendLine("            </div>");
            sb.AppendLine("        </div>");
            sb.AppendLine("        <div class=\"score-details\">");
            // These counts come straight from the summary and are not recomputed from
            // controlResults, so they match the tables below only if the caller built both from
            // the same data.
            sb.AppendLine($"            <div class=\"score-stat\"><span class=\"stat-value\">{summary.TotalControls}</span><span class=\"stat-label\">Controls</span></div>");
            sb.AppendLine($"            <div class=\"score-stat\"><span class=\"stat-value\">{summary.ControlsWithViolations}</span><span class=\"stat-label\">With Violations</span></div>");
            // N0 adds the current culture's group separators and no decimals; for example, 12345
            // renders as 12,345 under an English culture.
            sb.AppendLine($"            <div class=\"score-stat\"><span class=\"stat-value\">{summary.TotalViolations:N0}</span><span class=\"stat-label\">Total Violations</span></div>");
            sb.AppendLine("        </div>");
            sb.AppendLine("    </section>");

            // Executive Summary
            sb.AppendLine("    <section class=\"section executive-summary\">");
            sb.AppendLine("        <h2>Executive Summary</h2>");
            // The executive summary is encoded as one block of text, so any markup inside it
            // appears literally rather than being rendered.
            sb.AppendLine($"        <div class=\"summary-content\">{System.Web.HttpUtility.HtmlEncode(executiveSummary)}</div>");
            sb.AppendLine("    </section>");

            // Category Heat Map
            sb.AppendLine("    <section class=\"section category-heatmap\">");
            sb.AppendLine("        <h2>Compliance Dashboard</h2>");
            sb.AppendLine("        <h3>Violations by Category</h3>");
            sb.AppendLine("        <div class=\"category-grid\">");

            // Looping over the enum rather than the data gives every category a card, including
            // categories with no controls and no violations, which then show zero counts.
            foreach (GrcControlCategory category in Enum.GetValues<GrcControlCategory>())
            {
                // A category missing from ViolationsByCategory counts as zero instead of throwing.
                int categoryViolations = summary.ViolationsByCategory.GetValueOrDefault(category, 0);
                // Controls per category are recounted from controlResults here, separately from
                // the summary's per-category violation totals.
                List<GrcControlResult> categoryControls = controlResults.Where(c => c.Category == category).ToList();
                // The card colour depends on this category's share of all violations; GetHeatClass
                // holds the bands and a worked example.
                string heatClass = GetHeatClass(categoryViolations, summary.TotalViolations);

                sb.AppendLine($"            <div class=\"category-card {heatClass}\">");
                sb.AppendLine($"                <div class=\"category-name\">{FormatCategoryName(category)}</div>");
                sb.AppendLine($"                <div class=\"category-violations\">{categoryViolations:N0}</div>");
                sb.AppendLine($"                <div class=\"category-label\">violations</div>");
                // This figure counts every control in the category, not only the controls that
                // have violations.
                sb.AppendLine($"                <div class=\"category-controls\">{categoryControls.Count} controls</div>");
                sb.AppendLine("            </div>");
            }

            sb.AppendLine("        </div>");

            // Category breakdown table
            sb.AppendLine("        <h3>Compliance Summary by Category</h3>");
            sb.AppendLine("        <table class=\"data-table\">");
            sb.AppendLine("            <thead>");
            sb.AppendLine("                <tr>");
            sb.AppendLine("                    <th>Category</th>");
            sb.AppendLine("                    <th>Controls</th>");
            sb.AppendLine("                    <th>Violations</th>");
            sb.AppendLine("                    <th>% of Total</th>");
            sb.AppendLine("                    <th>Avg Rate</th>");
            sb.AppendLine("                </tr>");
            sb.AppendLine("            </thead>");
            sb.AppendLine("            <tbody>");

            // This second pass over the enum rebuilds the same per-category figures as the cards
            // above, because the card grid and the table are written in separate loops.
            foreach (GrcControlCategory category in Enum.GetValues<GrcControlCategory>())
            {
                int categoryViolations = summary.ViolationsByCategory.GetValueOrDefault(category, 0);
                List<GrcControlResult> categoryControls = controlResults.Where(c => c.Category == category).ToList();
                // Avg Rate is the plain mean of each control's ViolationPercentage and is not
                // weighted by case count: controls at 10 and 30 give 20.0 whatever their case
                // totals. A category with no controls reports 0.
                double avgRate = categoryControls.Any() ? categoryControls.Average(c => c.ViolationPercentage) : 0;
                // The share is guarded against a zero total, which yields 0; for example, 45 of
                // 300 violations gives 15.0.
                double violationShare = summary.TotalViolations > 0
                    ? (double)categoryViolations / summary.TotalViolations * 100 : 0;

                // Skip categories with neither controls nor violations
                if (categoryControls.Count == 0 && categoryViolations == 0)
                {
                    // Because of this skip, the table can have fewer rows than the card grid
                    // above, which always shows every category.
                    continue;
                }

                sb.AppendLine($"                <tr>");
                sb.AppendLine($"                    <td>{FormatCategoryName(category)}</td>");
                sb.AppendLine($"                    <td>{categoryControls.Count}</td>");
                sb.AppendLine($"                    <td>{categoryViolations:N0}</td>");
                // F1 gives one decimal place, and the percent sign is added as literal text
                // because the value is already scaled to 0–100.
                sb.AppendLine($"                    <td>{violationShare:F1}%</td>");
                sb.AppendLine($"                    <td>{avgRate:F1}%</td>");
                sb.AppendLine("                </tr>");
            }

            sb.AppendLine("            </tbody>");
            sb.AppendLine("        </table>");
            sb.AppendLine("    </section>");

            // Category Deep Dive Sections
            foreach (var analysis in categoryAnalyses)
            {
                // Deep-dive sections appear in the order the caller supplied categoryAnalyses,
                // with no sorting or filtering here.
                GenerateCategorySection(sb, analysis);
            }

            // Process Drift Analysis
            GenerateProcessDriftSection(sb, driftAnalysis);

            // Control Details
            sb.AppendLine("    <section class=\"section control-details\">");
            sb.AppendLine("        <h2>Control Analysis</h2>");
            sb.AppendLine("        <table class=\"data-table\">");
            sb.AppendLine("            <thead>");
            sb.AppendLine("                <tr>");
            sb.AppendLine("                    <th>Control</th>");
            sb.AppendLine("                    <th>Category</th>");
            sb.AppendLine("                    <th>Violations</th>");
            sb.AppendLine("                    <th>Compliance</th>");
            sb.AppendLine("                    <th>Severity</th>");
            sb.AppendLine("                </tr>");
            sb.AppendLine("            </thead>");
            sb.AppendLine("            <tbody>");

            // Controls are listed worst first by ViolationPercentage. LINQ's OrderByDescending is
            // a stable sort, so controls with equal percentages keep their input order.
            foreach (var control in controlResults.OrderByDescending(c => c.ViolationPercentage))
            {
                string severityClass = GetSeverityClass(control.Severity);
                // GetComplianceBar reads its argument on a 0–100 scale, so ComplianceRate is drawn
                // here as a percentage, unlike the 0–1 overall rate used in the score card.
                string complianceBar = GetComplianceBar(control.ComplianceRate);

                sb.AppendLine("                <tr>");
                sb.AppendLine($"                    <td>{System.Web.HttpUtility.HtmlEncode(control.ControlName)}</td>");
                sb.AppendLine($"                    <td><span class=\"category-badge\">{FormatCategoryName(control.Category)}</span></td>");
                // Shows raw counts as violations over cases, for example 12 / 480, next to the
                // bar's percentage.
                sb.AppendLine($"                    <td>{control.ViolationCount:N0} / {control.TotalCases:N0}</td>");
                sb.AppendLine($"                    <td>{complianceBar}</td>");
                // The severity text is the enum member's name; only the badge colour goes through
                // GetSeverityClass.
                sb.AppendLine($"                    <td><span class=\"severity-badge {severityClass}\">{control.Severity}</span></td>");
                sb.AppendLine("                </tr>");
            }

            sb.AppendLine("            </tbody>");
            sb.AppendLine("        </table>");
            sb.AppendLine("    </section>");

            // Recommendations
            if (recommendations.Count > 0)
            {
                // The whole section is left out when there are no recommendations, so no empty
                // heading appears.
                sb.AppendLine("    <section class=\"section recommendations\">");
                sb.AppendLine("        <h2>Recommendations</h2>");
                // An ordered list numbers the recommendations in the order the caller supplied
                // them.
                sb.AppendLine("        <ol class=\"recommendations-list\">");

                foreach (var rec in recommendations)
                {
                    // Each recommendation is encoded on its own, so text containing angle brackets
                    // appears literally in its list item.
                    sb.AppendLine($"            <li>{System.Web.HttpUtility.HtmlEncode(rec)}</li>");
                }

                sb.AppendLine("        </ol>");
                sb.AppendLine("    </section>");
            }

            // Sample Cases with Violations
            var samplesWithData = controlResults.Where(c => c.SampleCaseIds.Count > 0 && c.Severity >= GrcSeverity.Medium).Take(5).ToList();
            // When no control qualifies, the whole sample section is omitted.
            if (samplesWithData.Count > 0)
            {
                sb.AppendLine("    <section class=\"section sample-violations\">");
                sb.AppendLine("        <h2>Sample Violations</h2>");
                // The limit of 10 in this text matches the Take(10) below; changing one without
                // the other makes the intro wrong.
                sb.AppendLine("        <p class=\"section-intro\">Sample case IDs for investigation (up to 10 per control)</p>");

                foreach (var control in samplesWithData)
                {
                    sb.AppendLine("        <div class=\"sample-group\">");
                    sb.AppendLine($"            <h4>{System.Web.HttpUtility.HtmlEncode(control.ControlName)}</h4>");
                    sb.AppendLine("            <div class=\"case-ids\">");
                    // Only the first ten IDs of each control are shown, and each is encoded
                    // separately.
                    foreach (var caseId in control.SampleCaseIds.Take(10))
                    {
                        sb.AppendLine($"                <span class=\"case-id\">{System.Web.HttpUtility.HtmlEncode(caseId)}</span>");
                    }
                    sb.AppendLine("            </div>");
                    sb.AppendLine("        </div>");
                }

                sb.AppendLine("    </section>");
            }

            // Case Violation List - Cases with compliance violations
            if (caseViolations.Count > 0)
            {
                // This section is written only when at least one case violation exists.
                sb.AppendLine("    <section class=\"section case-violation-list\">");
                sb.AppendLine("        <h2>Case Violation List</h2>");
                // The shown count is capped at 100 to match the Take(100) below; for example, 250
                // cases reads "showing 100 of 250 total".
                sb.AppendLine($"        <p class=\"section-intro\">Cases with compliance violations (showing {Math.Min(100, caseViolations.Count)} of {caseViolations.Count} total)</p>");
                sb.AppendLine("        <table class=\"data-table\">");
                sb.AppendLine("            <thead>");
                sb.AppendLine("                <tr>");
                sb.AppendLine("                    <th>Case ID</th>");
                sb.AppendLine("                    <th>Violations</th>");
                sb.AppendLine("                    <th>Categories</th>");
                sb.AppendLine("                    <th>Risk</th>");
                sb.AppendLine("                </tr>");
                sb.AppendLine("            </thead>");
                sb.AppendLine("            <tbody>");

                // Rows keep the caller's order, and only the first 100 are written; no sorting
                // happens here.
                foreach (var caseViolation in caseViolations.Take(100))
                {
                    // The Risk column takes HighestSeverity both for the badge colour and, as the
                    // enum name, for the badge text.
                    string severityClass = GetSeverityClass(caseViolation.HighestSeverity);
                    // Long lists are shortened: with five violations the cell shows the first
                    // three joined by commas plus " (+2 more)". With three or fewer, the
                    // precomputed ViolationsString is used, so the format then depends on that
                    // property.
                    string violationsDisplay = caseViolation.Violations.Count > 3
                        ? string.Join(", ", caseViolation.Violations.Take(3)) + $" (+{caseViolation.Violations.Count - 3} more)"
                        : caseViolation.ViolationsString;

                    sb.AppendLine("                <tr>");
                    sb.AppendLine($"                    <td><code>{System.Web.HttpUtility.HtmlEncode(caseViolation.CaseId)}</code></td>");
                    // Encoding happens after the join, so the violation names and the "more"
                    // suffix are escaped together.
                    sb.AppendLine($"                    <td>{System.Web.HttpUtility.HtmlEncode(violationsDisplay)}</td>");
                    sb.AppendLine($"                    <td>{System.Web.HttpUtility.HtmlEncode(caseViolation.CategoriesString)}</td>");
                    sb.AppendLine($"                    <td><span class=\"severity-badge {severityClass}\">{caseViolation.HighestSeverity}</span></td>");
                    sb.AppendLine("                </tr>");
                }

                sb.AppendLine("            </tbody>");
                sb.AppendLine("        </table>");

                // The note appears only when rows were actually cut, meaning more than 100 cases.
                if (caseViolations.Count > 100)
                {
                    sb.AppendLine($"        <p class=\"table-note\">Showing first 100 cases. Full list available in Excel export ({caseViolations.Count} total cases with violations).</p>");
                }

                sb.AppendLine("    </section>");
            }

            // Footer
            sb.AppendLine("    <footer class=\"report-footer\">");
            // This reads the clock a second time, so the footer time can differ from the header
            // time if rendering crosses a minute boundary.
            sb.AppendLine($"        <p>Generated by valdetor GRC Analytics | {DateTime.UtcNow:yyyy-MM-dd HH:mm} UTC</p>");
            sb.AppendLine("    </footer>");

            sb.AppendLine("</div>");
            sb.AppendLine("</body>");
            sb.AppendLine("</html>");

            // The result is the complete document as one string; nothing is written to disk here.
            return sb.ToString();
        }

        /// <summary>
        /// Appends one deep-dive section for a single category to the shared builder. The border
        /// colour follows the category's average violation rate, and the stats row is always
        /// written. The risk text, root-cause text, controls table and action list each appear only
        /// when their data is present.
        /// </summary>
        private void GenerateCategorySection(StringBuilder sb, GrcCategoryAnalysis analysis)
        {
            // The icon is a bracketed text tag such as [SEQ] rather than an image, so it needs
            // neither encoding nor an external asset.
            string categoryIcon = GetCategoryIcon(analysis.Category);
            // ViolationRate is read on a 0–100 scale here; for example, 12.5 falls into
            // category-high.
            string categoryClass = GetCategoryRiskClass(analysis.ViolationRate);

            sb.AppendLine($"    <section class=\"section category-section {categoryClass}\">");
            sb.AppendLine($"        <h2>{categoryIcon} {System.Web.HttpUtility.HtmlEncode(analysis.CategoryDisplayName)}</h2>");

            // Category Summary Stats
            sb.AppendLine("        <div class=\"category-stats\">");
            sb.AppendLine($"            <div class=\"cat-stat\"><span class=\"cat-stat-value\">{analysis.TotalViolations:N0}</span><span class=\"cat-stat-label\">Violations</span></div>");
            sb.AppendLine($"            <div class=\"cat-stat\"><span class=\"cat-stat-value\">{analysis.ControlCount}</span><span class=\"cat-stat-label\">Controls</span></div>");
            // Printed with one decimal and a literal percent sign, on the same percent scale that
            // chose the section's class.
            sb.AppendLine($"            <div class=\"cat-stat\"><span class=\"cat-stat-value\">{analysis.ViolationRate:F1}%</span><span class=\"cat-stat-label\">Avg Rate</span></div>");
            sb.AppendLine("        </div>");

            // Risk Assessment
            if (!string.IsNullOrEmpty(analysis.RiskAssessment))
            {
                // IsNullOrEmpty skips null and empty text, but whitespace-only text still produces
                // a visible block.
                sb.AppendLine("        <div class=\"risk-assessment\">");
                sb.AppendLine("            <h4>Risk Assessment</h4>");
                sb.AppendLine($"            <p>{System.Web.HttpUtility.HtmlEncode(analysis.RiskAssessment)}</p>");
                sb.AppendLine("        </div>");
            }

            // Root Cause Analysis
            if (!string.IsNullOrEmpty(analysis.RootCauseHypothesis))
            {
                sb.AppendLine("        <div class=\"root-cause\">");
                sb.AppendLine("            <h4>Likely Root Causes</h4>");
                sb.AppendLine($"            <p>{System.Web.HttpUtility.HtmlEncode(analysis.RootCauseHypothesis)}</p>");
                sb.AppendLine("        </div>");
            }

            // Controls with Violations in this Category
            if (analysis.ControlsWithViolations.Count > 0)
            {
                // The table appears only when the analysis lists at least one control with
                // violations.
                sb.AppendLine("        <div class=\"category-controls-table\">");
                sb.AppendLine("            <h4>Controls in this Category</h4>");
                sb.AppendLine("            <table class=\"data-table compact\">");
                sb.AppendLine("                <thead><tr><th>Control</th><th>Violations</th><th>Rate</th><th>Severity</th></tr></thead>");
                sb.AppendLine("                <tbody>");

                // At most five controls are listed, worst first by ViolationPercentage, so a
                // category with more controls shows only its top five.
                foreach (var control in analysis.ControlsWithViolations.OrderByDescending(c => c.ViolationPercentage).Take(5))
                {
                    string severityClass = GetSeverityClass(control.Severity);
                    sb.AppendLine("                <tr>");
                    sb.AppendLine($"                    <td>{System.Web.HttpUtility.HtmlEncode(control.ControlName)}</td>");
                    sb.AppendLine($"                    <td>{control.ViolationCount:N0}</td>");
                    sb.AppendLine($"                    <td>{control.ViolationPercentage:F1}%</td>");
                    sb.AppendLine($"                    <td><span class=\"severity-badge {severityClass}\">{control.Severity}</span></td>");
                    sb.AppendLine("                </tr>");
                }

                sb.AppendLine("                </tbody>");
                sb.AppendLine("            </table>");
                sb.AppendLine("        </div>");
            }

            // Recommended Actions
            if (analysis.RecommendedActions.Count > 0)
            {
                // Actions use an unordered list, unlike the numbered recommendations in the main
                // report.
                sb.AppendLine("        <div class=\"category-actions\">");
                sb.AppendLine("            <h4>Recommended Actions</h4>");
                sb.AppendLine("            <ul>");
                foreach (var action in analysis.RecommendedActions)
                {
                    sb.AppendLine($"                <li>{System.Web.HttpUtility.HtmlEncode(action)}</li>");
                }
                sb.AppendLine("            </ul>");
                sb.AppendLine("        </div>");
            }

            sb.AppendLine("    </section>");
        }

        /// <summary>
        /// Writes the drift section, which is always emitted; when both control lists are empty,
        /// only the trend and assessment text appear. The 15% and 2% figures in the explanatory
        /// sentences are fixed text, because this method lists the names the analysis provides and
        /// tests no rate itself.
        /// </summary>
        private void GenerateProcessDriftSection(StringBuilder sb, GrcProcessDriftAnalysis driftAnalysis)
        {
            sb.AppendLine("    <section class=\"section drift-analysis\">");
            sb.AppendLine("        <h2>Process Drift Analysis</h2>");

            // Overall Assessment
            sb.AppendLine("        <div class=\"drift-summary\">");
            // The trend is shown as encoded text with one fixed style; unlike the risk badge, its
            // value does not choose a colour.
            sb.AppendLine($"            <div class=\"drift-trend\">Overall Trend: <span class=\"trend-indicator\">{System.Web.HttpUtility.HtmlEncode(driftAnalysis.OverallTrend)}</span></div>");
            sb.AppendLine($"            <p>{System.Web.HttpUtility.HtmlEncode(driftAnalysis.DriftAssessment)}</p>");
            sb.AppendLine("        </div>");

            // Degrading Controls Alert
            if (driftAnalysis.DegradingControls.Count > 0)
            {
                sb.AppendLine("        <div class=\"drift-alerts\">");
                sb.AppendLine("            <h4>Controls Requiring Attention</h4>");
                sb.AppendLine("            <p class=\"drift-warning\">These controls show violation rates exceeding 15% and may indicate process degradation:</p>");
                sb.AppendLine("            <ul class=\"alert-list\">");
                // Each entry becomes its own encoded list item, in the order the analysis
                // supplies.
                foreach (var control in driftAnalysis.DegradingControls)
                {
                    sb.AppendLine($"                <li class=\"alert-item\">{System.Web.HttpUtility.HtmlEncode(control)}</li>");
                }
                sb.AppendLine("            </ul>");
                sb.AppendLine("        </div>");
            }

            // Well-Performing Controls
            if (driftAnalysis.ImprovingControls.Count > 0)
            {
                sb.AppendLine("        <div class=\"drift-stable\">");
                sb.AppendLine("            <h4>Well-Performing Controls</h4>");
                sb.AppendLine("            <p>These controls show low violation rates (under 2%) indicating strong compliance:</p>");
                sb.AppendLine("            <ul class=\"stable-list\">");
                // The list named ImprovingControls is shown under the well-performing heading,
                // with each entry encoded separately.
                foreach (var control in driftAnalysis.ImprovingControls)
                {
                    sb.AppendLine($"                <li class=\"stable-item\">{System.Web.HttpUtility.HtmlEncode(control)}</li>");
                }
                sb.AppendLine("            </ul>");
                sb.AppendLine("        </div>");
            }

            sb.AppendLine("    </section>");
        }

        /// <summary>
        /// Maps each listed category to a short bracketed tag; any enum value not listed here falls
        /// back to [OTHER].
        /// </summary>
        private string GetCategoryIcon(GrcControlCategory category)
        {
            return category switch
            {
                GrcControlCategory.SequencePolicy => "[SEQ]",
                GrcControlCategory.TimeSla => "[TIME]",
                GrcControlCategory.DataThreshold => "[DATA]",
                GrcControlCategory.UserRole => "[USER]",
                _ => "[OTHER]"
            };
        }

        /// <summary>
        /// Bands use strict greater-than, so exactly 20 is category-high and exactly 5 is
        /// category-low; the input is on a 0–100 scale.
        /// </summary>
        private string GetCategoryRiskClass(double violationRate)
        {
            if (violationRate > 20) return "category-critical";
            if (violationRate > 10) return "category-high";
            if (violationRate > 5) return "category-medium";
            return "category-low";
        }

        /// <summary>
        /// Display labels for categories. These fixed strings go into the HTML without encoding, so
        /// they must stay free of markup characters.
        /// </summary>
        private string FormatCategoryName(GrcControlCategory category)
        {
            return category switch
            {
                GrcControlCategory.SequencePolicy => "Sequence/Policy",
                GrcControlCategory.TimeSla => "Time/SLA",
                GrcControlCategory.DataThreshold => "Data/Threshold",
                GrcControlCategory.UserRole => "User/Role",
                _ => "Other"
            };
        }

        private string GetRiskClass(string riskLevel)
        {
            // ToLower makes the match case-insensitive, so "High" and "HIGH" both map to
            // risk-high. Any other text, including unknown levels, gets risk-low, which the
            // stylesheet colours green.
            return riskLevel.ToLower() switch
            {
                "critical" => "risk-critical",
                "high" => "risk-high",
                "medium" => "risk-medium",
                _ => "risk-low"
            };
        }

        /// <summary>
        /// Expects a fraction from 0 to 1: 0.95 or more is excellent, 0.85 up to 0.95 is good, 0.70
        /// up to 0.85 is warning, and anything below 0.70 is critical.
        /// </summary>
        private string GetComplianceClass(double rate)
        {
            if (rate >= 0.95) return "compliance-excellent";
            if (rate >= 0.85) return "compliance-good";
            if (rate >= 0.70) return "compliance-warning";
            return "compliance-critical";
        }

        private string GetHeatClass(int violations, int totalViolations)
        {
            // A zero total returns heat-none before dividing, so a report with no violations shows
            // every card in the grey heat-none style.
            if (totalViolations == 0) return "heat-none";
            // For example, 30 of 120 violations is exactly 25%, which is not above 25, so the card
            // is heat-medium; 31 of 120 (about 25.8%) would be heat-high.
            double percentage = (double)violations / totalViolations * 100;
            if (percentage > 40) return "heat-critical";
            if (percentage > 25) return "heat-high";
            if (percentage > 10) return "heat-medium";
            if (percentage > 0) return "heat-low";
            return "heat-none";
        }

        private string GetSeverityClass(GrcSeverity severity)
        {
            // Any severity not listed here maps to severity-none, which the stylesheet colours
            // grey.
            return severity switch
            {
                GrcSeverity.Critical => "severity-critical",
                GrcSeverity.High => "severity-high",
                GrcSeverity.Medium => "severity-medium",
                GrcSeverity.Low => "severity-low",
                _ => "severity-none"
            };
        }

        private string GetComplianceBar(double complianceRate)
        {
            // The width is clamped to 0–100 so the bar can be neither wider than its track nor
            // negative, while the label still prints the unclamped value.
            double barWidth = Math.Min(100, Math.Max(0, complianceRate));
            // The thresholds are on a 0–100 scale. For example, 92.4 gives bar-good, a width of
            // 92% (F0 rounds) and the label 92.4%.
            string barClass = complianceRate >= 95 ? "bar-excellent" :
                              complianceRate >= 85 ? "bar-good" :
                              complianceRate >= 70 ? "bar-warning" : "bar-critical";

            // The fill is an inner div sized by an inline width. The compliance-text rule
            // positions the percentage text absolutely over the right end of the bar.
            return $"<div class=\"compliance-bar\"><div class=\"compliance-fill {barClass}\" style=\"width: {barWidth:F0}%\"></div><span class=\"compliance-text\">{complianceRate:F1}%</span></div>";
        }

        private string GetStyles()
        {
            // Returned as a verbatim string, so any double quote in the CSS would have to be
            // doubled; font names use single quotes. The :root custom properties set the shared
            // palette. The risk-, compliance-, heat-, category-, severity- and bar- classes match
            // the names the helper methods return. The print rule asks the browser not to split a
            // section across pages.
            return @"
    <style>
        :root {
            --primary-color: #1e40af;
            --success-color: #059669;
            --warning-color: #d97706;
            --danger-color: #dc2626;
            --text-primary: #1f2937;
            --text-secondary: #6b7280;
            --bg-light: #f9fafb;
            --border-color: #e5e7eb;
        }

        * { margin: 0; padding: 0; box-sizing: border-box; }

        body {
            font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, 'Helvetica Neue', Arial, sans-serif;
            line-height: 1.6;
            color: var(--text-primary);
            background: #fff;
        }

        .report-container { max-width: 1000px; margin: 0 auto; padding: 20px; }

        .report-header {
            display: flex;
            justify-content: space-between;
            align-items: flex-start;
            padding: 30px;
            background: linear-gradient(135deg, #1e3a5f, #2563eb);
            color: white;
            border-radius: 12px;
            margin-bottom: 30px;
        }

        .report-header h1 { font-size: 2rem; font-weight: 700; margin-bottom: 8px; }
        .report-header .subtitle { font-size: 1.25rem; opacity: 0.9; }
        .report-header .project-name { font-size: 0.9rem; opacity: 0.8; margin-top: 4px; }
        .header-meta { text-align: right; }

        .compliance-badge {
            display: inline-block;
            padding: 8px 16px;
            border-radius: 8px;
            text-align: center;
            margin-top: 8px;
        }
        .compliance-badge .badge-label { display: block; font-size: 0.7rem; opacity: 0.9; }
        .compliance-badge .badge-value { display: block; font-size: 1.2rem; font-weight: 700; }
        .risk-critical { background: rgba(220, 38, 38, 0.9); }
        .risk-high { background: rgba(234, 88, 12, 0.9); }
        .risk-medium { background: rgba(217, 119, 6, 0.9); }
        .risk-low { background: rgba(5, 150, 105, 0.9); }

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

        .section h3 { font-size: 1.1rem; color: var(--text-primary); margin: 16px 0 12px; }
        .section h4 { font-size: 1rem; color: var(--text-primary); margin: 12px 0 8px; }

        .compliance-scorecard {
            display: flex;
            align-items: center;
            gap: 40px;
            padding: 32px;
        }

        .score-circle {
            width: 150px;
            height: 150px;
            border-radius: 50%;
            display: flex;
            flex-direction: column;
            align-items: center;
            justify-content: center;
            color: white;
        }
        .score-value { font-size: 2.5rem; font-weight: 700; }
        .score-label { font-size: 0.9rem; opacity: 0.9; }
        .compliance-excellent { background: linear-gradient(135deg, #059669, #10b981); }
        .compliance-good { background: linear-gradient(135deg, #0284c7, #3b82f6); }
        .compliance-warning { background: linear-gradient(135deg, #d97706, #f59e0b); }
        .compliance-critical { background: linear-gradient(135deg, #dc2626, #ef4444); }

        .score-details { display: flex; gap: 32px; }
        .score-stat { text-align: center; }
        .score-stat .stat-value { display: block; font-size: 2rem; font-weight: 700; color: var(--primary-color); }
        .score-stat .stat-label { font-size: 0.85rem; color: var(--text-secondary); }

        .category-grid { display: grid; grid-template-columns: repeat(auto-fit, minmax(150px, 1fr)); gap: 16px; }
        .category-card {
            padding: 20px;
            border-radius: 8px;
            text-align: center;
            color: white;
        }
        .category-name { font-weight: 600; margin-bottom: 8px; }
        .category-violations { font-size: 2rem; font-weight: 700; }
        .category-label { font-size: 0.75rem; opacity: 0.9; }
        .category-controls { font-size: 0.7rem; margin-top: 8px; opacity: 0.8; }

        .heat-critical { background: linear-gradient(135deg, #dc2626, #b91c1c); }
        .heat-high { background: linear-gradient(135deg, #ea580c, #c2410c); }
        .heat-medium { background: linear-gradient(135deg, #d97706, #b45309); }
        .heat-low { background: linear-gradient(135deg, #0284c7, #0369a1); }
        .heat-none { background: linear-gradient(135deg, #6b7280, #4b5563); }

        /* Category Section Styles */
        .category-section { border-left: 4px solid var(--primary-color); }
        .category-section.category-critical { border-left-color: #dc2626; }
        .category-section.category-high { border-left-color: #ea580c; }
        .category-section.category-medium { border-left-color: #d97706; }
        .category-section.category-low { border-left-color: #059669; }

        .category-stats {
            display: flex;
            gap: 24px;
            margin-bottom: 20px;
            padding: 16px;
            background: var(--bg-light);
            border-radius: 8px;
        }
        .cat-stat { text-align: center; }
        .cat-stat-value { display: block; font-size: 1.5rem; font-weight: 700; color: var(--primary-color); }
        .cat-stat-label { font-size: 0.8rem; color: var(--text-secondary); }

        .risk-assessment, .root-cause, .category-actions {
            margin: 16px 0;
            padding: 12px 16px;
            background: var(--bg-light);
            border-radius: 6px;
        }
        .risk-assessment h4, .root-cause h4, .category-actions h4 { margin-top: 0; }

        .category-controls-table { margin-top: 16px; }

        /* Drift Analysis Styles */
        .drift-analysis .drift-summary {
            padding: 16px;
            background: var(--bg-light);
            border-radius: 8px;
            margin-bottom: 20px;
        }
        .drift-trend {
            font-size: 1.1rem;
            margin-bottom: 12px;
        }
        .trend-indicator {
            font-weight: 700;
            padding: 4px 12px;
            border-radius: 4px;
            background: var(--primary-color);
            color: white;
        }
        .drift-alerts, .drift-stable {
            margin: 16px 0;
            padding: 12px 16px;
            border-radius: 6px;
        }
        .drift-alerts {
            background: #fef2f2;
            border-left: 4px solid #dc2626;
        }
        .drift-warning { color: #991b1b; font-size: 0.9rem; }
        .drift-stable {
            background: #f0fdf4;
            border-left: 4px solid #059669;
        }
        .alert-list, .stable-list {
            list-style: none;
            padding: 0;
            margin-top: 8px;
        }
        .alert-item {
            padding: 6px 12px;
            margin: 4px 0;
            background: white;
            border-radius: 4px;
            font-size: 0.9rem;
        }
        .stable-item {
            padding: 6px 12px;
            margin: 4px 0;
            background: white;
            border-radius: 4px;
            font-size: 0.9rem;
        }

        .data-table { width: 100%; border-collapse: collapse; margin-top: 12px; }
        .data-table th, .data-table td { padding: 12px; text-align: left; border-bottom: 1px solid var(--border-color); }
        .data-table th { background: var(--bg-light); font-weight: 600; color: var(--text-secondary); font-size: 0.85rem; }
        .data-table tbody tr:hover { background: var(--bg-light); }
        .data-table.compact th, .data-table.compact td { padding: 8px; font-size: 0.9rem; }

        .category-badge {
            display: inline-block;
            padding: 2px 8px;
            border-radius: 4px;
            font-size: 0.75rem;
            background: var(--bg-light);
            color: var(--text-secondary);
        }

        .severity-badge {
            display: inline-block;
            padding: 4px 10px;
            border-radius: 4px;
            font-size: 0.75rem;
            font-weight: 600;
            color: white;
        }
        .severity-critical { background: #dc2626; }
        .severity-high { background: #ea580c; }
        .severity-medium { background: #d97706; }
        .severity-low { background: #0284c7; }
        .severity-none { background: #6b7280; }

        .compliance-bar {
            position: relative;
            height: 20px;
            background: #e5e7eb;
            border-radius: 10px;
            overflow: hidden;
            min-width: 100px;
        }
        .compliance-fill { height: 100%; border-radius: 10px; }
        .compliance-text {
            position: absolute;
            right: 8px;
            top: 50%;
            transform: translateY(-50%);
            font-size: 0.75rem;
            font-weight: 600;
        }
        .bar-excellent { background: #059669; }
        .bar-good { background: #0284c7; }
        .bar-warning { background: #d97706; }
        .bar-critical { background: #dc2626; }

        .recommendations-list { padding-left: 24px; }
        .recommendations-list li { padding: 8px 0; margin-bottom: 8px; }

        .sample-group { margin-bottom: 20px; }
        .sample-group h4 { font-size: 0.95rem; margin-bottom: 8px; color: var(--text-primary); }
        .case-ids { display: flex; flex-wrap: wrap; gap: 8px; }
        .case-id {
            display: inline-block;
            padding: 4px 10px;
            background: var(--bg-light);
            border-radius: 4px;
            font-size: 0.8rem;
            font-family: monospace;
        }

        .report-footer {
            text-align: center;
            padding: 24px;
            color: var(--text-secondary);
            font-size: 0.85rem;
            border-top: 1px solid var(--border-color);
            margin-top: 30px;
        }

        .section-intro {
            color: var(--text-secondary);
            margin-bottom: 16px;
        }

        .table-note {
            font-size: 0.85rem;
            color: var(--text-secondary);
            margin-top: 12px;
            font-style: italic;
        }

        .case-violation-list code {
            background: var(--bg-light);
            padding: 2px 6px;
            border-radius: 4px;
            font-size: 0.85rem;
        }

        @media print {
            .section { page-break-inside: avoid; }
        }
    </style>";
        }
    }
}
