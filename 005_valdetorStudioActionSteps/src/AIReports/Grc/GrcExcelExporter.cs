/*
 * Builds an Excel workbook in memory with ClosedXML from a list of GRC case violations and a
 * precomputed summary, and returns the saved file as a byte array. GenerateExcel adds three sheets
 * in a fixed tab order: Summary, Case Violations and By Category. Each sheet is filled by its own
 * private method. The Summary sheet reads only the summary object, while the other two sheets
 * count from the violation list. Shared helpers turn categories, severities and risk-level strings
 * into display labels and fill colors. The class has no fields, so nothing carries over between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using valdetor.SuperLogging;

namespace valdetor.Studio.ActionSteps.AIReports.Grc
{
    /// <summary>
    /// Generates Excel reports from GRC compliance check results.
    /// Creates a formatted Excel workbook with violations, summaries, and category breakdowns.
    /// </summary>
    public class GrcExcelExporter
    {
        /// <summary>
        /// Generate an Excel report from GRC compliance check results
        /// </summary>
        public byte[] GenerateExcel(List<GrcCaseViolation> violations, GrcReportSummary summary, string datasetName)
        {
            // Any exception from building or saving the workbook is logged and then rethrown with
            // a bare throw, which keeps the original stack trace, so callers still see the
            // failure.
            try
            {
                // Sheets appear as tabs in the order they are added, so Summary opens first. The
                // workbook is disposed only after its bytes have been copied out.
                using (var workbook = new XLWorkbook())
                {
                    // Create Summary worksheet
                    CreateSummarySheet(workbook, summary, datasetName);

                    // Create Case Violations worksheet (flat list for filtering/analysis)
                    CreateViolationsSheet(workbook, violations);

                    // Create breakdown sheet (by category, by control)
                    CreateCategoryBreakdownSheet(workbook, violations);

                    // Save to memory stream and return bytes
                    using (var stream = new MemoryStream())
                    {
                        // SaveAs must finish before ToArray, which copies the whole stream buffer
                        // whatever the stream position is.
                        workbook.SaveAs(stream);
                        return stream.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "[GrcExcelExporter] Failed to generate Excel");
                throw;
            }
        }

        private void CreateSummarySheet(XLWorkbook workbook, GrcReportSummary summary, string datasetName)
        {
            var sheet = workbook.Worksheets.Add("Summary");

            // Title
            sheet.Cell("A1").Value = "GRC Compliance Report";
            sheet.Cell("A1").Style.Font.Bold = true;
            sheet.Cell("A1").Style.Font.FontSize = 16;
            // Merging A1:D1 lets the title span four columns, while its value and style stay on
            // A1.
            sheet.Range("A1:D1").Merge();

            sheet.Cell("A2").Value = datasetName;
            sheet.Cell("A2").Style.Font.Italic = true;
            sheet.Range("A2:D2").Merge();

            // The timestamp is taken at export time in UTC with minute precision, so exports made
            // in the same minute show the same text.
            sheet.Cell("A3").Value = $"Generated: {DateTime.UtcNow:yyyy-MM-dd HH:mm} UTC";
            sheet.Range("A3:D3").Merge();

            // Key Metrics
            int row = 5;
            // The layout is fixed: row 5 is the heading, rows 6–10 hold the five metrics, row 11
            // stays blank, row 12 is the category heading, row 13 holds the column headers and
            // category rows start at 14.
            sheet.Cell($"A{row}").Value = "Overall Metrics";
            sheet.Cell($"A{row}").Style.Font.Bold = true;
            row++;

            sheet.Cell($"A{row}").Value = "Compliance Rate";
            sheet.Cell($"B{row}").Value = summary.OverallComplianceRate;
            // The "0.0%" format multiplies by 100 for display, so the rate must be a fraction:
            // 0.873 shows as 87.3%, but 87.3 would show as 8730.0%.
            sheet.Cell($"B{row}").Style.NumberFormat.Format = "0.0%";
            row++;

            sheet.Cell($"A{row}").Value = "Risk Level";
            sheet.Cell($"B{row}").Value = summary.RiskLevel;
            // The risk color is chosen from the string in ApplyRiskFormatting, which calls ToLower
            // on it, so a null RiskLevel throws here.
            ApplyRiskFormatting(sheet.Cell($"B{row}"), summary.RiskLevel);
            row++;

            sheet.Cell($"A{row}").Value = "Total Controls";
            sheet.Cell($"B{row}").Value = summary.TotalControls;
            row++;

            sheet.Cell($"A{row}").Value = "Controls with Violations";
            sheet.Cell($"B{row}").Value = summary.ControlsWithViolations;
            row++;

            sheet.Cell($"A{row}").Value = "Total Violations";
            sheet.Cell($"B{row}").Value = summary.TotalViolations;
            row += 2;

            // Violations by Category
            sheet.Cell($"A{row}").Value = "Violations by Category";
            sheet.Cell($"A{row}").Style.Font.Bold = true;
            row++;

            sheet.Cell($"A{row}").Value = "Category";
            sheet.Cell($"B{row}").Value = "Violations";
            sheet.Range($"A{row}:B{row}").Style.Font.Bold = true;
            sheet.Range($"A{row}:B{row}").Style.Fill.BackgroundColor = XLColor.LightGray;
            row++;

            // Categories are listed by count, largest first. Every value outside the four named
            // categories is labeled "Other", so more than one row can read "Other".
            foreach (var kvp in summary.ViolationsByCategory.OrderByDescending(v => v.Value))
            {
                sheet.Cell($"A{row}").Value = FormatCategoryName(kvp.Key);
                sheet.Cell($"B{row}").Value = kvp.Value;
                row++;
            }

            // Auto-fit columns
            sheet.Columns().AdjustToContents();
        }

        private void CreateViolationsSheet(XLWorkbook workbook, List<GrcCaseViolation> violations)
        {
            var sheet = workbook.Worksheets.Add("Case Violations");

            // Headers
            var baseHeaders = new[] { "Case ID", "Control", "Category", "Severity", "Status" };

            // Collect case attributes if any
            var attributeCols = violations
                .SelectMany(v => v.CaseAttributes.Keys)
                .Distinct()
                .Take(5) // Limit to first 5 attribute columns
                .ToList();

            // Row 1 holds the headers: the five fixed columns fill A–E, and attribute columns
            // start at F.
            int col = 1;
            foreach (var header in baseHeaders)
            {
                sheet.Cell(1, col).Value = header;
                sheet.Cell(1, col).Style.Font.Bold = true;
                sheet.Cell(1, col).Style.Fill.BackgroundColor = XLColor.LightGray;
                col++;
            }

            foreach (var attr in attributeCols)
            {
                sheet.Cell(1, col).Value = attr;
                sheet.Cell(1, col).Style.Font.Bold = true;
                sheet.Cell(1, col).Style.Fill.BackgroundColor = XLColor.LightGray;
                col++;
            }

            // Data rows
            var row = 2;
            // Sorting by case and then by control keeps all rows for one case next to each other.
            foreach (var violation in violations.OrderBy(v => v.CaseId).ThenBy(v => v.ControlName))
            {
                col = 1;
                sheet.Cell(row, col++).Value = violation.CaseId;
                sheet.Cell(row, col++).Value = violation.ControlName;
                sheet.Cell(row, col++).Value = FormatCategoryName(violation.Category);

                var severityCell = sheet.Cell(row, col++);
                // The severity cell shows the enum member name as text, not its number.
                severityCell.Value = violation.Severity.ToString();
                ApplySeverityFormatting(severityCell, violation.Severity);

                sheet.Cell(row, col++).Value = violation.Status;

                // Add case attributes
                foreach (var attr in attributeCols)
                {
                    // A violation without a given attribute leaves that cell empty. The column
                    // counter still advances, so later attributes stay under their own headers.
                    if (violation.CaseAttributes.TryGetValue(attr, out var value))
                    {
                        sheet.Cell(row, col).Value = value;
                    }
                    col++;
                }

                row++;
            }

            // Add auto-filter
            sheet.RangeUsed()?.SetAutoFilter();

            // Auto-fit columns
            sheet.Columns().AdjustToContents();
        }

        private void CreateCategoryBreakdownSheet(XLWorkbook workbook, List<GrcCaseViolation> violations)
        {
            var sheet = workbook.Worksheets.Add("By Category");

            // Group violations by category
            var byCategory = violations.GroupBy(v => v.Category).OrderByDescending(g => g.Count()).ToList();

            int row = 1;
            foreach (var categoryGroup in byCategory)
            {
                // Category header
                sheet.Cell(row, 1).Value = FormatCategoryName(categoryGroup.Key);
                sheet.Cell(row, 1).Style.Font.Bold = true;
                sheet.Cell(row, 1).Style.Font.FontSize = 14;
                sheet.Range(row, 1, row, 4).Merge();
                // The fill is set on A1 after the merge of columns A–D, which colors the merged
                // header band.
                sheet.Cell(row, 1).Style.Fill.BackgroundColor = GetCategoryColor(categoryGroup.Key);
                row++;

                // Category summary
                sheet.Cell(row, 1).Value = $"{categoryGroup.Count()} violations across {categoryGroup.Select(v => v.CaseId).Distinct().Count()} cases";
                sheet.Cell(row, 1).Style.Font.Italic = true;
                sheet.Range(row, 1, row, 4).Merge();
                // Adding two leaves one blank row before the control table.
                row += 2;

                // Breakdown by control within category
                var byControl = categoryGroup.GroupBy(v => v.ControlName).OrderByDescending(g => g.Count());

                sheet.Cell(row, 1).Value = "Control";
                sheet.Cell(row, 2).Value = "Violations";
                sheet.Cell(row, 3).Value = "Affected Cases";
                sheet.Range(row, 1, row, 3).Style.Font.Bold = true;
                row++;

                foreach (var controlGroup in byControl)
                {
                    sheet.Cell(row, 1).Value = controlGroup.Key;
                    sheet.Cell(row, 2).Value = controlGroup.Count();
                    sheet.Cell(row, 3).Value = controlGroup.Select(v => v.CaseId).Distinct().Count();
                    row++;
                }

                // The row already points past the last control row, so adding two leaves two blank
                // rows before the next category header.
                row += 2;
            }

            // Auto-fit columns
            sheet.Columns().AdjustToContents();
        }

        private string FormatCategoryName(GrcControlCategory category)
        {
            // All three sheets use this mapping, so category labels read the same everywhere.
            return category switch
            {
                GrcControlCategory.SequencePolicy => "Sequence/Policy",
                GrcControlCategory.TimeSla => "Time/SLA",
                GrcControlCategory.DataThreshold => "Data/Threshold",
                GrcControlCategory.UserRole => "User/Role",
                _ => "Other"
            };
        }

        private void ApplyRiskFormatting(IXLCell cell, string riskLevel)
        {
            // The match ignores case. Any string other than critical, high or medium, including
            // "low" and unknown values, is shown green.
            var color = riskLevel.ToLower() switch
            {
                "critical" => XLColor.Red,
                "high" => XLColor.OrangeRed,
                "medium" => XLColor.Orange,
                _ => XLColor.Green
            };

            cell.Style.Fill.BackgroundColor = color;
            cell.Style.Font.FontColor = XLColor.White;
            cell.Style.Font.Bold = true;
        }

        private void ApplySeverityFormatting(IXLCell cell, GrcSeverity severity)
        {
            var color = severity switch
            {
                GrcSeverity.Critical => XLColor.Red,
                GrcSeverity.High => XLColor.OrangeRed,
                GrcSeverity.Medium => XLColor.Orange,
                GrcSeverity.Low => XLColor.CornflowerBlue,
                _ => XLColor.LightGray
            };

            cell.Style.Fill.BackgroundColor = color;
            // The comparison uses the enum's underlying values, so which severities get white text
            // depends on the declaration order of GrcSeverity.
            if (severity >= GrcSeverity.High)
            {
                cell.Style.Font.FontColor = XLColor.White;
            }
        }

        private XLColor GetCategoryColor(GrcControlCategory category)
        {
            // Categories outside the four named ones get the same light gray, which matches their
            // shared "Other" label.
            return category switch
            {
                GrcControlCategory.SequencePolicy => XLColor.LightSteelBlue,
                GrcControlCategory.TimeSla => XLColor.LightSalmon,
                GrcControlCategory.DataThreshold => XLColor.LightGoldenrodYellow,
                GrcControlCategory.UserRole => XLColor.LightSeaGreen,
                _ => XLColor.LightGray
            };
        }
    }
}
