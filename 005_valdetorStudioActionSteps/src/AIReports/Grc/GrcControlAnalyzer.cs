using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;

namespace valdetor.Studio.ActionSteps.AIReports.Grc
{
    /// <summary>
    /// Analyzes Boolean control columns in an enriched event log to identify violations.
    /// Identifies columns created by AI-Grc-Backbone the rule execution block.
    /// </summary>
    public class GrcControlAnalyzer
    {
        /// <summary>
        /// Analyzes all Boolean control columns in the log.
        /// Only analyzes AI-Grc-Backbone rules columns defined in the case table.
        /// </summary>
        /// <param name="log">The enriched SuperLog to analyze</param>
        /// <returns>List of control analysis results sorted by violation count descending</returns>
        public List<GrcControlResult> AnalyzeControls(SuperLog log)
        {
            var results = new List<GrcControlResult>();

            // Get control columns from the case table
            var caseTableResults = AnalyzeCaseTableControls(log);
            results.AddRange(caseTableResults);

            // Sort by violation percentage descending
            return results.OrderByDescending(r => r.ViolationPercentage).ToList();
        }

        /// <summary>
        /// Analyzes control columns in the case table.
        /// </summary>
        private List<GrcControlResult> AnalyzeCaseTableControls(SuperLog log)
        {
            var results = new List<GrcControlResult>();
            var caseTable = log.CaseTable;

            // Find the Case ID column to use for reporting
            var caseIdColumn = caseTable.ColumnList.FirstOrDefault(c =>
                c.ColumnName?.Equals("CaseId", StringComparison.OrdinalIgnoreCase) == true ||
                c.ColumnName?.Equals("Case ID", StringComparison.OrdinalIgnoreCase) == true ||
                c.ColumnName?.Equals("_CaseId", StringComparison.OrdinalIgnoreCase) == true);

            // Find Boolean columns that likely represent control rules
            // AI-Grc-Backbone typically creates Boolean columns for rule violations
            foreach (var column in caseTable.ColumnList)
            {
                if (!IsBooleanControlColumn(column))
                {
                    continue;
                }

                // A null result means the scan threw. The column is then left out of the report
                // and does not show up as zero violations.
                var result = AnalyzeControlColumn(caseTable, column, caseIdColumn);
                if (result != null)
                {
                    results.Add(result);
                    Log.Debug($"[GrcControlAnalyzer] Found control: {result.ControlName} - {result.ViolationCount}/{result.TotalCases} violations ({result.ViolationPercentage:F1}%)");
                }
            }

            return results;
        }

        /// <summary>
        /// Determines if a column is a Boolean control column from AI-Grc-Backbone.
        /// Uses stricter filtering to only select columns that look like control rules.
        /// </summary>
        private bool IsBooleanControlColumn(SuperColumn column)
        {
            if (column == null)
            {
                return false;
            }

            // Must be Boolean type
            if (column.DataType != valdetor.Engine.Model.TypeEnum.Boolean)
            {
                return false;
            }

            // Get safe column name
            string columnName = column.ColumnName?.ToLower() ?? "";

            // Exclude internal/system columns
            if (columnName.StartsWith("_") || columnName.StartsWith("~calc~"))
            {
                return false;
            }

            // Must match one of the control keywords to be considered a control rule
            // This ensures we only analyze actual control/rule columns
            if (ControlKeywords.Any(keyword => columnName.Contains(keyword, StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }

            // Also accept columns with ":" in the name (python, expression, etc - typical of rule columns)
            if (columnName.Contains(":"))
            {
                return true;
            }

            // Don't accept other Boolean columns - be conservative
            return false;
        }

        /// <summary>
        /// Analyzes a single Boolean control column.
        /// </summary>
        private GrcControlResult AnalyzeControlColumn(valdetor.Engine.Model.Super.SuperCaseTable caseTable, SuperColumn column, SuperColumn caseIdColumn)
        {
            // Any exception while reading this column is caught, logged and turned into a null
            // result, so one unreadable column does not stop the analysis of the others.
            try
            {
                var result = new GrcControlResult
                {
                    ColumnName = column.ColumnName ?? "Unknown",
                    ControlName = FormatControlName(column.ColumnName ?? "Unknown"),
                    TotalCases = caseTable.RowCount,
                    Category = InferCategory(column.ColumnName ?? "")
                };

                int violationCount = 0;
                var sampleCaseIds = new List<string>();

                // Count violations and collect sample case IDs
                for (int i = 0; i < caseTable.RowCount; i++)
                {
                    var value = column.GetValue(i);
                    // Only a boxed true counts as a violation. False, null and any non-bool value
                    // are treated as compliant, so a null in the column lowers the rate instead of
                    // being excluded from TotalCases.
                    if (value is bool isViolation && isViolation)
                    {
                        violationCount++;

                        // Collect sample case IDs (up to 10)
                        if (sampleCaseIds.Count < 10 && caseIdColumn != null)
                        {
                            var caseId = GetCaseId(caseIdColumn, i);
                            if (!string.IsNullOrEmpty(caseId))
                            {
                                sampleCaseIds.Add(caseId);
                            }
                        }
                    }
                }

                result.ViolationCount = violationCount;
                result.SampleCaseIds = sampleCaseIds;

                return result;
            }
            catch (Exception ex)
            {
                Log.Warning($"[GrcControlAnalyzer] Error analyzing column {column.ColumnName}: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Gets the case ID value from the specified column at the given row index.
        /// </summary>
        private string GetCaseId(SuperColumn caseIdColumn, int rowIndex)
        {
            try
            {
                var value = caseIdColumn.GetValue(rowIndex);
                return value?.ToString();
            }
            catch
            {
                // Ignore errors when retrieving case ID
            }

            return null;
        }

        /// <summary>
        /// Formats a column name into a user-friendly control name.
        /// </summary>
        private string FormatControlName(string columnName)
        {
            // Remove common prefixes/suffixes
            string formatted = columnName;

            // Remove violation-related suffixes
            formatted = formatted.Replace("_violation", "", StringComparison.OrdinalIgnoreCase)
                                .Replace("_fail", "", StringComparison.OrdinalIgnoreCase)
                                .Replace("_error", "", StringComparison.OrdinalIgnoreCase);

            // Replace underscores with spaces
            formatted = formatted.Replace("_", " ");

            // Normalize multiple spaces
            while (formatted.Contains("  "))
            {
                formatted = formatted.Replace("  ", " ");
            }

            // Trim
            formatted = formatted.Trim();

            // Title case, but preserve acronyms like ZATCA, VAT, SLA, SOD
            formatted = ToTitleCasePreservingAcronyms(formatted);

            // Add "Violation" suffix if it doesn't contain violation-like words
            if (!formatted.Contains("Violation", StringComparison.OrdinalIgnoreCase) &&
                !formatted.Contains("Breach", StringComparison.OrdinalIgnoreCase) &&
                !formatted.Contains("Issue", StringComparison.OrdinalIgnoreCase))
            {
                // The check runs after title casing and ignores case. For example, "vat_missing"
                // becomes "VAT Missing Violation", and "sla_breach" stays "SLA Breach".
                formatted += " Violation";
            }

            return formatted;
        }

        /// <summary>
        /// Converts text to title case while preserving known acronyms in all caps.
        /// </summary>
        private string ToTitleCasePreservingAcronyms(string input)
        {
            // Known acronyms that should stay uppercase
            var acronyms = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "ZATCA", "VAT", "SLA", "SOD", "KSA", "SAR", "ID", "XML", "API", "ERP"
            };

            var words = input.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var result = new List<string>();

            foreach (var word in words)
            {
                if (acronyms.Contains(word))
                {
                    // Keep known acronyms as-is (uppercase)
                    result.Add(word.ToUpperInvariant());
                }
                else if (word.All(char.IsUpper) && word.Length <= 5)
                {
                    // Keep short all-caps words as-is (likely acronyms)
                    result.Add(word);
                }
                else if (word.Length > 0)
                {
                    // Title case: first letter upper, rest lower
                    result.Add(char.ToUpper(word[0]) + word.Substring(1).ToLower());
                }
            }

            return string.Join(" ", result);
        }

        /// <summary>
        /// Infers the control category based on column name keywords.
        /// </summary>
        private GrcControlCategory InferCategory(string columnName)
        {
            var lowerName = columnName.ToLower();

            // Check each category's keywords
            foreach (var category in CategoryKeywords)
            {
                // CategoryKeywords is walked in insertion order and the first hit wins, so a name
                // matching several categories gets the earliest one. For example, "late_approval"
                // contains "approval" and becomes SequencePolicy rather than TimeSla. Reordering
                // the dictionary changes categories.
                if (category.Value.Any(keyword => lowerName.Contains(keyword)))
                {
                    return category.Key;
                }
            }

            return GrcControlCategory.Other;
        }

        /// <summary>
        /// Gets all violating cases across all controls.
        /// </summary>
        public List<GrcCaseViolation> GetAllCaseViolations(SuperLog log, List<GrcControlResult> controlResults)
        {
            var violations = new List<GrcCaseViolation>();
            var caseTable = log.CaseTable;

            // Find the Case ID column
            var caseIdColumn = caseTable.ColumnList.FirstOrDefault(c =>
                c.ColumnName?.Equals("CaseId", StringComparison.OrdinalIgnoreCase) == true ||
                c.ColumnName?.Equals("Case ID", StringComparison.OrdinalIgnoreCase) == true ||
                c.ColumnName?.Equals("_CaseId", StringComparison.OrdinalIgnoreCase) == true);

            // Get meaningful case attribute columns to include (first 5 non-technical columns)
            var caseAttributeColumns = caseTable.ColumnList
                .Where(c => c.ColumnName?.StartsWith("_") == false &&
                           !ControlKeywords.Any(k => c.ColumnName?.Contains(k, StringComparison.OrdinalIgnoreCase) == true))
                .Take(5)
                .ToList();

            // For each control with violations, find violating cases
            foreach (var control in controlResults.Where(c => c.ViolationCount > 0))
            {
                // Columns are matched back by exact, case-sensitive name. If the case table holds
                // duplicate names, only the first one is read, and a result whose column has been
                // removed is skipped silently.
                var column = caseTable.ColumnList.FirstOrDefault(c => c.ColumnName == control.ColumnName);
                if (column == null) continue;

                for (int i = 0; i < caseTable.RowCount; i++)
                {
                    var value = column.GetValue(i);
                    if (value is bool isViolation && isViolation)
                    {
                        var violation = new GrcCaseViolation
                        {
                            CaseId = GetCaseId(caseIdColumn, i) ?? $"Case_{i}",
                            ControlName = control.ControlName,
                            Category = control.Category,
                            Severity = control.Severity
                        };

                        // Add case attributes
                        foreach (var attrColumn in caseAttributeColumns)
                        {
                            var attrValue = GetColumnValue(attrColumn, i);
                            if (!string.IsNullOrEmpty(attrValue))
                            {
                                violation.CaseAttributes[attrColumn.ColumnName ?? "Unknown"] = attrValue;
                            }
                        }

                        violations.Add(violation);
                    }
                }
            }

            return violations;
        }

        /// <summary>
        /// Gets the string value of a column at a given row index.
        /// Dates and numbers are formatted for display.
        /// </summary>
        private string GetColumnValue(SuperColumn column, int rowIndex)
        {
            try
            {
                var value = column.GetValue(rowIndex);
                // A null value returns null, and the caller then leaves this attribute out of the
                // violation rather than storing an empty entry.
                if (value == null)
                {
                    return null;
                }

                return column.DataType switch
                {
                    valdetor.Engine.Model.TypeEnum.DateTime => value is DateTime dateValue ? dateValue.ToString("yyyy-MM-dd HH:mm") : value.ToString(),
                    valdetor.Engine.Model.TypeEnum.Double => value is double numberValue ? numberValue.ToString("F2") : value.ToString(),
                    _ => value.ToString()
                };
            }
            catch
            {
                return null;
            }
        }

        // Keywords that indicate a Boolean column is actually a control/violation rule
        private static readonly string[] ControlKeywords = new[]
        {
            // Violation/Status keywords
            "violation", "breach", "fail", "error", "missing", "exceeded",
            "unauthorized", "invalid", "overdue", "late", "sla", "compliance",
            "rejected", "denied", "blocked", "risk", "control", "check", "sod",
            "segregation", "approval", "duplicate", "fraud", "flag", "issue",
            "alert", "warning", "exception", "anomaly", "incomplete", "effectiveness",
            "dispute", "credit", "zatca"
        };

        // Keywords for category inference
        private static readonly Dictionary<GrcControlCategory, string[]> CategoryKeywords = new()
        {
            { GrcControlCategory.SequencePolicy, new[] { "sequence", "order", "approval", "authorized", "sod", "segregation", "policy", "missing_step", "skipped", "bypass", "rejected", "zatca", "flow", "effectiveness", "compliance", "submitted", "received" } },
            { GrcControlCategory.TimeSla, new[] { "sla", "time", "late", "overdue", "deadline", "duration", "timeout", "delay", "response_time", "turnaround", "timeliness" } },
            { GrcControlCategory.DataThreshold, new[] { "amount", "threshold", "limit", "exceeded", "value", "missing_data", "invalid", "format", "required", "mandatory", "range", "missing", "ref", "vat", "buyer", "delivery", "incomplete", "data" } },
            { GrcControlCategory.UserRole, new[] { "user", "role", "permission", "unauthorized", "access", "same_person", "conflict", "identity", "actor", "resource", "fraud" } }
        };
    }
}
