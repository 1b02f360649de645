/*
 * Exposes Semantic Kernel functions that check the SQL used to build an event log, and each one
 * returns a plain-text or Markdown report instead of throwing. ValidateCaseAttributes and
 * ValidateActivityQuery run a query through the shared context's Connector and inspect the
 * returned DataTable. CheckDuplicateCaseIds builds its own grouping query for one column.
 * ReviewQueries and GetCaseAttributeWhereClause read .sql files from the ProjectHelper's
 * directories. ReviewSingleQuery applies regex heuristics to a query string and also calls
 * GetCaseAttributeWhereClause, parsing its report text. Every entry point first checks whichever
 * context member it needs, because Connector and ProjectHelper may be null when a function is
 * called.
 */
using System.ComponentModel;
using System.Text;
using Microsoft.SemanticKernel;
using valdetor.SemanticKernel.DataDesigner.Context;

namespace valdetor.SemanticKernel.DataDesigner.Plugins;

/// <summary>
/// Kernel plugin providing query validation capabilities.
/// Validates that queries return the expected column structure for Event Logs and Case Attributes.
/// </summary>
public class ValidationPlugin
{
    /// <summary>
    /// Shared by every function. Its Connector and ProjectHelper are read fresh on each call, and
    /// either may be null, so each method tests the one it needs before using it.
    /// </summary>
    private readonly IDataDesignerContext _context;

    /// <summary>
    /// Initializes a new instance of the <see cref="ValidationPlugin"/> class.
    /// </summary>
    /// <param name="context">The Data Designer context.</param>
    public ValidationPlugin(IDataDesignerContext context)
    {
        // A null context fails here at construction, which lets the later methods dereference
        // _context without checking it.
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    /// <summary>
    /// Validates a Case Attribute query by executing it and checking the result.
    /// Verifies that each CaseId appears exactly once.
    /// </summary>
    /// <param name="query">The SQL query to validate.</param>
    /// <returns>Validation result with specific issues found.</returns>
    [KernelFunction("validate_case_attributes")]
    [Description("Validate a Case Attribute query by executing it and verifying that each CaseId appears exactly once. This is a critical check - Case Attribute queries MUST have exactly one row per CaseId.")]
    public string ValidateCaseAttributes(
        [Description("The SQL query to validate. Must have a CaseId column.")] string query)
    {
        // Both precondition checks sit outside the try block, so they return these short Error
        // messages instead of the VALIDATION ERROR text.
        if (_context.Connector == null)
        {
            return "Error: No database connection available.";
        }

        if (string.IsNullOrWhiteSpace(query))
        {
            return "Error: query cannot be empty.";
        }

        // Any exception from execution or inspection is caught below and turned into a VALIDATION
        // ERROR report, so the kernel function always returns a string.
        try
        {
            // First execute the query without a row limit
            var dataTable = _context.Connector.ExecuteToDataTable(query, maxRows: 0); // 0 = no limit

            // Zero rows counts as a failure rather than a pass, even though an empty result
            // trivially has no duplicates.
            if (dataTable.Rows.Count == 0)
            {
                return """
                    VALIDATION FAILED: Query returned ZERO rows.

                    This means the CaseId column is likely NULL for all rows, or the WHERE filter is too restrictive.
                    DO NOT proceed with this query. Fix it first:
                    1. Check if the CaseId column has data: SELECT COUNT([column]) FROM [table]
                    2. If the column is mostly NULL, choose a different column as CaseId
                    3. If using a WHERE filter, remove or broaden it
                    """;
            }

            // Find the CaseId column
            var caseIdColumn = dataTable.Columns.Cast<System.Data.DataColumn>()
                .FirstOrDefault(c => c.ColumnName.Equals("CaseId", StringComparison.OrdinalIgnoreCase));

            // The CaseId column was found case-insensitively, so caseid or CASEID also passes. The
            // failure text lists the real column names to show what came back instead.
            if (caseIdColumn == null)
            {
                return $"""
                    VALIDATION FAILED: No [CaseId] column found in query results.

                    The Case Attribute query MUST include a column named [CaseId].
                    Columns found: {string.Join(", ", dataTable.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName))}
                    """;
            }

            // Check for duplicates
            var caseIdGroups = dataTable.Rows.Cast<System.Data.DataRow>()
                .GroupBy(row => row[caseIdColumn.ColumnName]?.ToString() ?? "")
                .Where(g => g.Count() > 1)
                .Select(g => new { CaseId = g.Key, Count = g.Count() })
                .OrderByDescending(x => x.Count)
                .ToList();

            // Grouping keys are the string forms of CaseId values, with null read as empty; a
            // database NULL also converts to empty text, so all NULL and empty CaseIds fall into
            // one group. caseIdGroups keeps only keys seen more than once, largest count first.
            // For example, CaseIds 1,1,1,2,2,3 give [(1,3),(2,2)], with totalRows 6.
            var totalRows = dataTable.Rows.Count;
            // uniqueCases counts every distinct key, whether duplicated or not. For the rows
            // 1,1,1,2,2,3 it is 3.
            var uniqueCases = dataTable.Rows.Cast<System.Data.DataRow>()
                .Select(row => row[caseIdColumn.ColumnName]?.ToString() ?? "")
                .Distinct()
                .Count();

            // An empty duplicate list means every key occurred exactly once, which is the only
            // passing outcome.
            if (caseIdGroups.Count == 0)
            {
                // No duplicates - success!
                var successResult = new StringBuilder();
                successResult.AppendLine("VALIDATION PASSED: All CaseIds are unique.");
                successResult.AppendLine();
                // N0 prints the count with group separators for the current culture, for example
                // 12345 as 12,345 under an English culture.
                successResult.AppendLine($"Total rows: {totalRows:N0}");
                successResult.AppendLine($"Unique CaseIds: {uniqueCases:N0}");
                successResult.AppendLine();
                successResult.AppendLine("The Case Attribute query is valid and ready to use.");
                return successResult.ToString();
            }

            // Check which columns have varying values for duplicate CaseIds
            var columnVariance = new Dictionary<string, int>(); // column -> number of CaseIds with different values
            // Each non-CaseId column lands in exactly one of these two collections. It goes into
            // columnVariance when it differs within at least one inspected duplicate group, and
            // into columnConsistent otherwise.
            var columnConsistent = new List<string>(); // columns with same value for each CaseId

            foreach (var col in dataTable.Columns.Cast<System.Data.DataColumn>())
            {
                // Skips the key column, using the same case-insensitive name match as the lookup
                // above.
                if (col.ColumnName.Equals("CaseId", StringComparison.OrdinalIgnoreCase)) continue;

                int varianceCount = 0;
                // Only the first 100 duplicate groups are inspected, and these are the most
                // repeated ones. This bounds the work, because each group rescans every row of the
                // table to collect its members.
                foreach (var dupInfo in caseIdGroups.Take(100))
                {
                    var rowsForCase = dataTable.Rows.Cast<System.Data.DataRow>()
                        .Where(r => r[caseIdColumn.ColumnName]?.ToString() == dupInfo.CaseId)
                        .ToList();

                    if (rowsForCase.Count >= 2)
                    {
                        // Values are compared by their string form, with null read as empty. A
                        // group counts once for this column when any later row's text differs from
                        // the first row's; for example, Amount 10, 10, 20 under one CaseId adds 1.
                        var firstValue = rowsForCase[0][col]?.ToString() ?? "";
                        if (rowsForCase.Skip(1).Any(r => (r[col]?.ToString() ?? "") != firstValue))
                        {
                            varianceCount++;
                        }
                    }
                }

                // A column that matched in every inspected group is listed as consistent, even if
                // it varies in groups beyond the first 100.
                if (varianceCount > 0)
                {
                    columnVariance[col.ColumnName] = varianceCount;
                }
                else
                {
                    columnConsistent.Add(col.ColumnName);
                }
            }

            // From here on the query has failed. The report lists, in order: varying columns,
            // consistent columns, sample duplicate CaseIds and advice.
            var errorResult = new StringBuilder();
            errorResult.AppendLine("VALIDATION FAILED: Duplicate CaseIds found.");
            errorResult.AppendLine();
            errorResult.AppendLine($"Total rows: {totalRows:N0}");
            errorResult.AppendLine($"Unique CaseIds: {uniqueCases:N0}");
            errorResult.AppendLine($"CaseIds with duplicates: {caseIdGroups.Count:N0}");

            // Report all columns with their variance
            if (columnVariance.Count > 0)
            {
                errorResult.AppendLine();
                errorResult.AppendLine("COLUMNS CAUSING DUPLICATES (different values for same CaseId):");
                foreach (var kvp in columnVariance.OrderByDescending(x => x.Value))
                {
                    // The denominator is the number of groups actually inspected, capped at 100 to
                    // match the loop above, and integer division truncates. For example, a column
                    // differing in 3 of 7 inspected groups gives 300 / 7 = 42%.
                    var pct = kvp.Value * 100 / Math.Min(caseIdGroups.Count, 100);
                    errorResult.AppendLine($"  [!] {kvp.Key} - differs in {kvp.Value} groups ({pct}%)");
                    errorResult.AppendLine($"      -> Likely from a one-to-many join");
                }
            }

            if (columnConsistent.Count > 0)
            {
                errorResult.AppendLine();
                errorResult.AppendLine("CONSISTENT COLUMNS (same value for same CaseId - safe):");
                // Only the first ten consistent columns are named, and the remainder is summed in
                // one line.
                foreach (var col in columnConsistent.Take(10))
                {
                    errorResult.AppendLine($"  [OK] {col}");
                }
                if (columnConsistent.Count > 10)
                {
                    errorResult.AppendLine($"  ... and {columnConsistent.Count - 10} more");
                }
            }

            errorResult.AppendLine();
            errorResult.AppendLine("The following CaseIds appear more than once:");
            // Samples come from the list sorted by count, so the ten most repeated CaseIds are
            // shown first.
            foreach (var dup in caseIdGroups.Take(10))
            {
                errorResult.AppendLine($"  - CaseId \"{dup.CaseId}\" appears {dup.Count} times");
            }

            if (caseIdGroups.Count > 10)
            {
                errorResult.AppendLine($"  ... and {caseIdGroups.Count - 10} more CaseIds with duplicates");
            }

            errorResult.AppendLine();
            errorResult.AppendLine("RECOMMENDATION:");
            // The advice depends on whether any column varied. With none, the duplicate rows were
            // identical in every inspected column, so generic causes are listed instead.
            if (columnVariance.Count > 0)
            {
                // Names at most five varying columns. They are taken from the dictionary's keys,
                // not from the count-sorted order used in the listing above.
                errorResult.AppendLine($"Remove or aggregate these columns: {string.Join(", ", columnVariance.Keys.Take(5))}");
                errorResult.AppendLine();
                errorResult.AppendLine("Options:");
                errorResult.AppendLine("1. Remove these columns (move to Activity query if needed)");
                errorResult.AppendLine("2. Use aggregation: MAX([column]), SUM([amount])");
                errorResult.AppendLine("3. Add WHERE clause to select only one row per case");
            }
            else
            {
                errorResult.AppendLine("1. Joining to a table with a one-to-many relationship (e.g., multiple invoices per order)");
                errorResult.AppendLine("2. Missing WHERE clause to filter specific records");
                errorResult.AppendLine("3. Need to use GROUP BY or DISTINCT to aggregate");
            }

            return errorResult.ToString();
        }
        catch (Exception ex)
        {
            // ex.Message is passed through as is, so the caller sees the error text raised during
            // execution.
            return $"""
                VALIDATION ERROR: Query execution failed.

                SQL Error: {ex.Message}

                Fix the SQL syntax and try again.
                """;
        }
    }

    /// <summary>
    /// Validates an Activity query by executing it and checking the result.
    /// </summary>
    /// <param name="query">The SQL query to validate.</param>
    /// <returns>Validation result with specific issues found.</returns>
    [KernelFunction("validate_activity_query")]
    [Description("Validate an Activity query by executing it and checking that it has the required columns: CaseId (string), ActivityName (string), and ActivityTime (datetime). Also checks that ActivityTime values are not null.")]
    public string ValidateActivityQuery(
        [Description("The SQL query to validate. Must have CaseId, ActivityName, and ActivityTime columns.")] string query)
    {
        // Same preconditions as ValidateCaseAttributes: a connector and a non-blank query.
        if (_context.Connector == null)
        {
            return "Error: No database connection available.";
        }

        if (string.IsNullOrWhiteSpace(query))
        {
            return "Error: query cannot be empty.";
        }

        // Failures during execution or inspection return the same VALIDATION ERROR text as the
        // other executing validator.
        try
        {
            // First execute the query (with a reasonable limit for validation)
            var dataTable = _context.Connector.ExecuteToDataTable(query, maxRows: 1000);

            // Only up to maxRows: 1000 rows are requested, so every count and percentage below
            // covers the returned rows, not necessarily the whole result. Unlike
            // ValidateCaseAttributes, an empty result is a warning rather than a failure.
            if (dataTable.Rows.Count == 0)
            {
                return "VALIDATION WARNING: Query returned no rows. Is this expected?";
            }

            // Check for required columns
            var issues = new StringBuilder();
            // All three column checks run before any return, so a single report names every
            // missing column at once.
            var hasIssues = false;

            // Column names are gathered once, and each required name is matched
            // case-insensitively. The matched name is kept so that rows are indexed by its real
            // spelling.
            var columns = dataTable.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName).ToList();

            // Check for CaseId
            var caseIdColumn = columns.FirstOrDefault(c => c.Equals("CaseId", StringComparison.OrdinalIgnoreCase));
            if (caseIdColumn == null)
            {
                issues.AppendLine("ERROR: Missing [CaseId] column.");
                issues.AppendLine("  Activity queries MUST have a [CaseId] column that links to Case Attributes.");
                hasIssues = true;
            }

            // Check for ActivityName
            var activityNameColumn = columns.FirstOrDefault(c => c.Equals("ActivityName", StringComparison.OrdinalIgnoreCase));
            if (activityNameColumn == null)
            {
                issues.AppendLine("ERROR: Missing [ActivityName] column.");
                issues.AppendLine("  Activity queries MUST have an [ActivityName] column (e.g., 'Order Created').");
                hasIssues = true;
            }

            // Check for ActivityTime
            var activityTimeColumn = columns.FirstOrDefault(c => c.Equals("ActivityTime", StringComparison.OrdinalIgnoreCase));
            if (activityTimeColumn == null)
            {
                issues.AppendLine("ERROR: Missing [ActivityTime] column.");
                issues.AppendLine("  Activity queries MUST have an [ActivityTime] column with the timestamp.");
                hasIssues = true;
            }

            // Any missing column returns before the row checks run. That ordering is what lets the
            // later lookups apply the ! operator to the found names.
            if (hasIssues)
            {
                issues.AppendLine();
                issues.AppendLine($"Columns found: {string.Join(", ", columns)}");
                issues.AppendLine();
                issues.AppendLine("REQUIRED COLUMNS:");
                issues.AppendLine("  - [CaseId] - STRING - Must match the CaseId from Case Attributes");
                issues.AppendLine("  - [ActivityName] - STRING - The name of the activity");
                issues.AppendLine("  - [ActivityTime] - DATETIME - When the activity occurred");

                // Hard failures are prefixed with VALIDATION FAILED. The NULL warnings never
                // appear on this path because they are computed afterwards.
                return $"VALIDATION FAILED\n\n{issues.ToString()}";
            }

            // Check for NULL ActivityTime values
            var nullActivityTimeCount = dataTable.Rows.Cast<System.Data.DataRow>()
                .Count(row => row[activityTimeColumn!] == DBNull.Value || row[activityTimeColumn!] == null);

            // totalRows is at least 1 here because empty results returned earlier, so the
            // percentage divisions below never divide by zero.
            var totalRows = dataTable.Rows.Count;

            // A null ActivityTime is only a warning, and the query still passes. For example, 25
            // nulls in 1000 rows prints 2.5%, and validRows later becomes 975.
            if (nullActivityTimeCount > 0)
            {
                issues.AppendLine("WARNING: Some ActivityTime values are NULL.");
                issues.AppendLine($"  Null values: {nullActivityTimeCount:N0} out of {totalRows:N0} rows ({(nullActivityTimeCount * 100.0 / totalRows):F1}%)");
                issues.AppendLine("  Rows with NULL ActivityTime will be excluded from the event log.");
                issues.AppendLine("  Consider adding WHERE [YourTimestampColumn] IS NOT NULL to the query.");
                issues.AppendLine();
            }

            // Check for NULL CaseId values
            var nullCaseIdCount = dataTable.Rows.Cast<System.Data.DataRow>()
                .Count(row => row[caseIdColumn!] == DBNull.Value || row[caseIdColumn!] == null || string.IsNullOrEmpty(row[caseIdColumn!].ToString()));

            // Unlike the ActivityTime check, this one also counts values whose string form is
            // empty, such as an empty-string CaseId.
            if (nullCaseIdCount > 0)
            {
                issues.AppendLine("WARNING: Some CaseId values are NULL or empty.");
                issues.AppendLine($"  Null/empty values: {nullCaseIdCount:N0} out of {totalRows:N0} rows ({(nullCaseIdCount * 100.0 / totalRows):F1}%)");
                issues.AppendLine("  Rows with NULL CaseId cannot be linked to cases and may cause issues.");
                issues.AppendLine();
            }

            // validRows subtracts only rows with a null ActivityTime. Rows with a null or empty
            // CaseId still count as valid events.
            var validRows = totalRows - nullActivityTimeCount;

            // Build success message, keeping any warnings below the header
            issues.Insert(0, "VALIDATION PASSED: All required columns present.\n\n");
            // Totals are appended after any warnings already in the builder.
            issues.AppendLine($"Total rows: {totalRows:N0}");
            issues.AppendLine($"Valid events (non-null ActivityTime): {validRows:N0}");

            // Show sample activity names
            if (activityNameColumn != null)
            {
                // Distinct runs before Take, so up to ten different names are shown, in order of
                // first appearance. The number printed in the heading is therefore at most 10,
                // even when more names exist.
                var sampleActivities = dataTable.Rows.Cast<System.Data.DataRow>()
                    .Select(row => row[activityNameColumn]?.ToString() ?? "(null)")
                    .Distinct()
                    .Take(10)
                    .ToList();

                issues.AppendLine();
                issues.AppendLine($"Activity names found ({sampleActivities.Count} unique):");
                foreach (var activity in sampleActivities)
                {
                    issues.AppendLine($"  - {activity}");
                }
            }

            return issues.ToString();
        }
        catch (Exception ex)
        {
            return $"""
                VALIDATION ERROR: Query execution failed.

                SQL Error: {ex.Message}

                Fix the SQL syntax and try again.
                """;
        }
    }

    /// <summary>
    /// Reviews queries for potential issues before building.
    /// Checks for common mistakes like missing type filters, inconsistent CaseId expressions, etc.
    /// </summary>
    /// <returns>Review results with issues and recommendations.</returns>
    [KernelFunction("review_queries")]
    [Description("Review all queries for potential issues before building. Checks for missing filters (NetSuite type filters, SAP client filters), consistency between queries, and system-specific requirements. Call this BEFORE build_event_log to catch problems early.")]
    public string ReviewQueries()
    {
        // Never touches the database. It needs only an open project, and reads files from the
        // project's directories.
        if (_context.ProjectHelper == null)
        {
            return "Error: No project is currently open.";
        }

        // Findings go into three lists. criticalIssues and warnings decide whether the review
        // passes, while info is only echoed in the Configuration section.
        var criticalIssues = new List<string>();
        var warnings = new List<string>();
        var info = new List<string>();

        // Check system detection first
        var systemDetectionFile = Path.Combine(
            _context.ProjectHelper.DocumentationDirectory.FullName,
            "SystemDetection.md");

        string? detectedSystem = null;
        string? processType = null;

        // A missing detection file is only a warning. In that case detectedSystem stays null, so
        // none of the system-specific checks below run.
        if (File.Exists(systemDetectionFile))
        {
            // The system markers are tested case-insensitively in a fixed order, and the first hit
            // wins, so a file holding two markers takes the one tested first. detectedSystem keeps
            // the exact spellings that the later == comparisons expect.
            var logContent = File.ReadAllText(systemDetectionFile);

            // Parse system from the file - format is "**System:** NetSuite"
            if (logContent.Contains("**System:** NetSuite", StringComparison.OrdinalIgnoreCase))
                detectedSystem = "NetSuite";
            else if (logContent.Contains("**System:** SAP", StringComparison.OrdinalIgnoreCase))
                detectedSystem = "SAP";
            else if (logContent.Contains("**System:** Oracle", StringComparison.OrdinalIgnoreCase))
                detectedSystem = "Oracle";
            else if (logContent.Contains("**System:** Dynamics", StringComparison.OrdinalIgnoreCase))
                detectedSystem = "Dynamics";

            // Parse process type - format is "**Process Type:** Order-to-Cash"
            var processMatch = System.Text.RegularExpressions.Regex.Match(logContent, @"\*\*Process Type:\*\*\s*(.+)");
            // The capture runs to the end of its line, because . does not match a newline. Trim
            // drops surrounding spaces and a trailing carriage return, so '**Process Type:**
            // Order-to-Cash\r' yields Order-to-Cash.
            if (processMatch.Success)
                processType = processMatch.Groups[1].Value.Trim();

            // Both lines are added whenever the file exists, with Unknown for any marker that was
            // not found.
            info.Add($"Detected System: {detectedSystem ?? "Unknown"}");
            info.Add($"Process Type: {processType ?? "Unknown"}");
        }
        else
        {
            warnings.Add("No SystemDetection.md found. Run detect_source_system and log_system_detection first.");
        }

        // Get query files
        var caDir = _context.ProjectHelper.CaseAttributesDirectory;
        var actDir = _context.ProjectHelper.ActivitiesDirectory;

        // A missing directory counts as zero scripts rather than an error. Only the top level of
        // each directory is searched for *.sql.
        var caFiles = caDir.Exists ? caDir.GetFiles("*.sql") : Array.Empty<FileInfo>();
        var actFiles = actDir.Exists ? actDir.GetFiles("*.sql") : Array.Empty<FileInfo>();

        // With no scripts at all, the method returns a short message and skips the report. With
        // only one kind missing, it continues and records a critical issue.
        if (caFiles.Length == 0 && actFiles.Length == 0)
        {
            return "No SQL scripts found. Create CaseAttribute and Activity scripts first.";
        }

        if (caFiles.Length == 0)
        {
            // This test is on the presence of any .sql file, not on the CaseAttributes.sql name
            // that the message mentions.
            criticalIssues.Add("CRITICAL: No CaseAttributes script found. Create CaseAttributes/CaseAttributes.sql BEFORE building.");
        }

        if (actFiles.Length == 0)
        {
            criticalIssues.Add("CRITICAL: No Activity scripts found. Create at least one Activity script.");
        }

        info.Add($"Case Attribute Scripts: {caFiles.Length}");
        info.Add($"Activity Scripts: {actFiles.Length}");

        // Read and check each query
        var caseIdExpressions = new List<(string Name, string Expression)>();
        // Case attribute files are read before activity files. Each file is checked on its own;
        // the only cross-file comparison is the CaseId consistency check after the loop.
        foreach (var file in caFiles.Concat(actFiles))
        {
            var content = File.ReadAllText(file.FullName);
            // Most checks use this lowercased copy with plain substring tests, so a keyword inside
            // a comment or a string literal also counts.
            var normalized = content.ToLower();
            var name = file.Name;
            // A file counts as an activity script when its directory path contains Activities,
            // matched case-sensitively.
            var isActivity = file.DirectoryName?.Contains("Activities") ?? false;

            // Collect the CaseId expression for the consistency check
            var caseIdMatch = System.Text.RegularExpressions.Regex.Match(content,
                @"(CAST\s*\([^)]+\)\s*AS\s*\[?CaseId\]?)",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Only the first CAST(...) AS CaseId in the file is collected. The pattern needs a
            // CAST whose argument has no closing parenthesis before AS CaseId. Files without such
            // a match take no part in the consistency check.
            if (caseIdMatch.Success)
            {
                // Expressions are normalized before they are stored, so differences in spacing or
                // letter case do not make two identical expressions look different.
                caseIdExpressions.Add((name, NormalizeSql(caseIdMatch.Value)));
            }

            // NetSuite-specific checks
            if (detectedSystem == "NetSuite")
            {
                // Check queries that access the transaction table
                if (normalized.Contains("[transaction]") ||
                    System.Text.RegularExpressions.Regex.IsMatch(normalized, @"\bfrom\s+transaction\b"))
                {
                    // Check for type filter - NetSuite has multiple transaction types in one table
                    bool hasTypeFilter = normalized.Contains("[type]") ||
                                         normalized.Contains("[transaction].[type]") ||
                                         System.Text.RegularExpressions.Regex.IsMatch(normalized, @"transaction\s*\.\s*type");

                    // hasTypeFilter accepts any [type] token or transaction.type reference, even
                    // one in the SELECT list. hasWhereClause looks for the text where anywhere in
                    // the file.
                    bool hasWhereClause = normalized.Contains("where");

                    // A missing type filter is critical. A filter present with no WHERE anywhere
                    // in the file is only a warning.
                    if (!hasTypeFilter)
                    {
                        criticalIssues.Add($"[{name}] CRITICAL: Queries [transaction] table but has NO [type] filter. " +
                            "NetSuite stores multiple record types (Sales Orders, Invoices, POs, etc.) in this table. " +
                            "Add WHERE [transaction].[type] = 'SalesOrd' (or appropriate type).");
                    }
                    else if (!hasWhereClause)
                    {
                        warnings.Add($"[{name}] Queries [transaction] table. Verify [type] filter is in a WHERE clause, not just SELECT.");
                    }
                }

                // Also check transactionhistory, transactionline, systemnote if they join to transaction
                foreach (var historyTable in new[] { "transactionhistory", "transactionline", "systemnote" })
                {
                    // '[transactionline]' does not contain the substring '[transaction]', and the
                    // \b in the earlier regex stops 'from transactionline' from matching there.
                    // These related tables are therefore checked only in this loop.
                    if (normalized.Contains($"[{historyTable}]") || normalized.Contains($"from {historyTable}"))
                    {
                        // These tables always join to transaction - need type filter
                        bool joinsToTransaction = normalized.Contains("join [transaction]") ||
                                                  normalized.Contains("join transaction");

                        // A related table read without a join to transaction raises nothing. With
                        // the join present, only a transaction-qualified type reference counts as
                        // the filter; a bare [type] does not.
                        if (joinsToTransaction)
                        {
                            bool hasTypeFilter = normalized.Contains("[transaction].[type]") ||
                                                 System.Text.RegularExpressions.Regex.IsMatch(normalized, @"transaction\s*\.\s*type");

                            if (!hasTypeFilter)
                            {
                                criticalIssues.Add($"[{name}] CRITICAL: Joins to [transaction] from [{historyTable}] but has NO [transaction].[type] filter. " +
                                    "This will include activities from ALL transaction types (Sales Orders, Invoices, POs, etc.).");
                            }
                        }
                    }
                }
            }

            // SAP-specific checks
            if (detectedSystem == "SAP")
            {
                // Check for common SAP tables
                var sapTables = new[] { "vbak", "vbap", "ekko", "ekpo", "likp", "lips", "bkpf", "bseg" };
                // Each listed table, found in bracketed or 'from name' form, is checked for the
                // text mandt anywhere in the file, so one MANDT reference covers every table. Each
                // table lacking it adds its own warning.
                foreach (var sapTable in sapTables)
                {
                    if (normalized.Contains($"[{sapTable}]") || normalized.Contains($"from {sapTable}"))
                    {
                        if (!normalized.Contains("mandt"))
                        {
                            warnings.Add($"[{name}] Queries SAP table [{sapTable.ToUpper()}] without MANDT filter. " +
                                $"If this is a multi-client system, add WHERE [{sapTable.ToUpper()}].[MANDT] = '100'");
                        }
                    }
                }
            }

            // Check for missing NULL timestamp filter in Activity queries
            if (isActivity)
            {
                bool hasActivityTime = normalized.Contains("activitytime");
                bool hasNullFilter = normalized.Contains("is not null");

                // Warns when the text activitytime appears but 'is not null' appears nowhere. A
                // null filter on any column, even inside a subquery, satisfies the check.
                if (hasActivityTime && !hasNullFilter)
                {
                    warnings.Add($"[{name}] Activity query may not filter NULL timestamps. " +
                        "Add 'WHERE [timestamp_column] IS NOT NULL' to prevent orphan events.");
                }
            }
        }

        // Cross-query CaseId consistency check
        if (caseIdExpressions.Count > 1)
        {
            // Needs at least two collected expressions. Any second distinct normalized form
            // triggers a warning that lists every form with the files using it. For example,
            // 'cast([id] as text) as [caseid]' in two files and 'cast([no] as text) as [caseid]'
            // in one give two groups.
            var distinctCaseIds = caseIdExpressions.Select(q => q.Expression).Distinct().ToList();
            if (distinctCaseIds.Count > 1)
            {
                warnings.Add("INCONSISTENT CaseId expressions detected across queries:");
                foreach (var group in caseIdExpressions.GroupBy(q => q.Expression))
                {
                    warnings.Add($"  Expression: {group.Key}");
                    warnings.Add($"    Used in: {string.Join(", ", group.Select(q => q.Name))}");
                }
                warnings.Add("All queries should use the EXACT same CaseId expression.");
            }
        }

        // Build result
        var result = new StringBuilder();
        result.AppendLine("## Query Review Results");
        result.AppendLine();

        if (info.Count > 0)
        {
            result.AppendLine("### Configuration");
            foreach (var i in info)
            {
                result.AppendLine($"- {i}");
            }
            result.AppendLine();
        }

        // The review passes only when both criticalIssues and warnings are empty; info lines never
        // affect the verdict.
        if (criticalIssues.Count == 0 && warnings.Count == 0)
        {
            result.AppendLine("[OK] All queries passed review.");
            result.AppendLine();
            result.AppendLine("Queries are ready for build_event_log.");
        }
        else
        {
            if (criticalIssues.Count > 0)
            {
                result.AppendLine($"### CRITICAL Issues ({criticalIssues.Count})");
                result.AppendLine();
                result.AppendLine("**These MUST be fixed before building:**");
                result.AppendLine();
                foreach (var issue in criticalIssues)
                {
                    // Each critical entry is followed by a blank line, while warnings below are
                    // listed without gaps.
                    result.AppendLine($"- {issue}");
                    result.AppendLine();
                }
            }

            if (warnings.Count > 0)
            {
                result.AppendLine($"### Warnings ({warnings.Count})");
                result.AppendLine();
                result.AppendLine("**Review these potential issues:**");
                result.AppendLine();
                foreach (var warning in warnings)
                {
                    result.AppendLine($"- {warning}");
                }
                result.AppendLine();
            }

            // Required Actions appear only when there are critical issues. With warnings alone,
            // the report ends after their list.
            if (criticalIssues.Count > 0)
            {
                result.AppendLine("### Required Actions");
                result.AppendLine();
                result.AppendLine("1. Fix the CRITICAL issues listed above");
                result.AppendLine("2. Use edit_case_attribute_script or edit_activity_script to update the files");
                result.AppendLine("3. Run review_queries again to verify fixes");
                result.AppendLine("4. Then run build_event_log");
            }
        }

        return result.ToString();
    }

    /// <summary>
    /// Normalizes SQL for comparison by collapsing whitespace and lowercasing.
    /// </summary>
    private static string NormalizeSql(string sql)
    {
        // Lowercases, collapses each run of whitespace to a single space, and trims. For example,
        // 'CAST( [Id]\n  AS TEXT) AS [CaseId]' becomes 'cast( [id] as text) as [caseid]'.
        return System.Text.RegularExpressions.Regex.Replace(sql.ToLower(), @"\s+", " ").Trim();
    }

    /// <summary>
    /// Validates that a non-key case attribute does not cause duplicate CaseIds.
    /// This is a critical validation - case attributes must be constant per case.
    /// </summary>
    /// <param name="tableName">The table name.</param>
    /// <param name="columnName">The column name being added as a case attribute.</param>
    /// <param name="caseIdExpression">The CaseId expression (e.g., "transaction.id").</param>
    /// <returns>Validation result indicating if the column is safe to use.</returns>
    [KernelFunction("check_duplicate_case_ids")]
    [Description("Check if adding a specific column to the case attribute query would cause duplicate CaseIds. This is a critical validation - case attributes must be constant per case (one value per CaseId).")]
    public string CheckDuplicateCaseIds(
        [Description("The table name to check")] string tableName,
        [Description("The column name to add as a case attribute")] string columnName,
        [Description("The CaseId column expression (e.g., 'transaction.id' or 'CAST([order_id] AS TEXT)')")] string caseIdExpression)
    {
        // All four inputs are required, and a blank one stops the call before any SQL is built.
        if (_context.Connector == null)
        {
            return "Error: No database connection available.";
        }

        if (string.IsNullOrWhiteSpace(tableName))
        {
            return "Error: table_name cannot be empty.";
        }

        if (string.IsNullOrWhiteSpace(columnName))
        {
            return "Error: column_name cannot be empty.";
        }

        if (string.IsNullOrWhiteSpace(caseIdExpression))
        {
            return "Error: case_id_expression cannot be empty.";
        }

        try
        {
            // Escape closing brackets so the names stay inside their quoted identifiers
            var safeTableName = tableName.Replace("]", "]]");
            // caseIdExpression is inserted into the SQL as given, so it must be a valid expression
            // over the single table named in FROM.
            var safeColumnName = columnName.Replace("]", "]]");

            // Query to find CaseIds with multiple distinct values for this column
            var checkQuery = $@"
SELECT
    {caseIdExpression} AS [CaseId],
    COUNT(DISTINCT [{safeColumnName}]) AS [DistinctValues]
FROM [{safeTableName}]
WHERE {caseIdExpression} IS NOT NULL
GROUP BY {caseIdExpression}
HAVING COUNT(DISTINCT [{safeColumnName}]) > 1";

            // The query returns one row per CaseId that holds two or more distinct non-null values
            // of the column. NULL keys are excluded by the WHERE clause, and COUNT(DISTINCT)
            // ignores NULLs, so a case with value A plus NULLs passes. At most 100 such rows are
            // requested.
            var dataTable = _context.Connector.ExecuteToDataTable(checkQuery, maxRows: 100);

            // No rows means no CaseId carries more than one distinct value. For example, case 42
            // with values A, A, NULL passes, while case 42 with A and B would return a row with
            // DistinctValues 2.
            if (dataTable.Rows.Count == 0)
            {
                // No duplicates found - the column is safe to use as a case attribute
                var successResult = new StringBuilder();
                successResult.AppendLine("VALIDATION PASSED: Column is safe to add as case attribute.");
                successResult.AppendLine();
                successResult.AppendLine($"Column: [{tableName}].[{columnName}]");
                successResult.AppendLine("Result: Each CaseId has at most one distinct value for this column.");
                successResult.AppendLine();
                successResult.AppendLine("This column will NOT cause duplicate CaseIds and can be safely added to the case attribute query.");

                return successResult.ToString();
            }

            // Found CaseIds with multiple values - this would cause duplicates
            var result = new StringBuilder();
            result.AppendLine("VALIDATION FAILED: Column would cause duplicate CaseIds.");
            result.AppendLine();
            result.AppendLine($"Column: [{tableName}].[{columnName}]");
            // This is the number of rows returned, which the row cap can limit, so it is printed
            // as a lower bound with a plus sign.
            result.AppendLine($"CaseIds with multiple values: {dataTable.Rows.Count}+");
            result.AppendLine();
            result.AppendLine("Examples of CaseIds with multiple distinct values:");

            // Cells are read by the aliases CaseId and DistinctValues assigned in the query above,
            // so renaming either alias there breaks these lookups.
            for (int i = 0; i < Math.Min(5, dataTable.Rows.Count); i++)
            {
                var row = dataTable.Rows[i];
                result.AppendLine($"  - CaseId '{row["CaseId"]}' has {row["DistinctValues"]} distinct values");
            }

            if (dataTable.Rows.Count > 5)
            {
                result.AppendLine($"  ... and {dataTable.Rows.Count - 5} more");
            }

            result.AppendLine();
            result.AppendLine("RECOMMENDATION:");
            result.AppendLine("This column changes within a case and is NOT a case attribute.");
            result.AppendLine("Options:");
            result.AppendLine("1. Comment out this column in the case attribute query");
            result.AppendLine("2. Use it in an Activity query instead if it has datetime context");
            result.AppendLine("3. Use aggregation (MAX, MIN, or a specific value) if you need one value per case");

            return result.ToString();
        }
        catch (Exception ex)
        {
            // Any failure, including an unknown table or column, returns this text instead of
            // throwing.
            return $"""
                VALIDATION ERROR: Query execution failed.

                SQL Error: {ex.Message}

                This may indicate the column doesn't exist or there's a syntax issue.
                """;
        }
    }

    /// <summary>
    /// Extracts the WHERE clause from the main case attribute query.
    /// This is needed to ensure activity queries use the same filters.
    /// </summary>
    /// <returns>The WHERE clause text or an explanation if not found.</returns>
    [KernelFunction("get_case_attribute_where_clause")]
    [Description("Extract the WHERE clause from the main case attribute query. Activity queries MUST use the same WHERE clause to ensure consistency.")]
    public string GetCaseAttributeWhereClause()
    {
        // Reads the script from disk only; no database connection is needed.
        if (_context.ProjectHelper == null)
        {
            return "Error: No project is currently open.";
        }

        try
        {
            var caseAttributesDir = _context.ProjectHelper.CaseAttributesDirectory;
            // A missing directory and an empty one both return text starting with Error.
            // ReviewSingleQuery relies on that prefix to skip its consistency check.
            if (!caseAttributesDir.Exists)
            {
                return "Error: CaseAttributes directory does not exist. Create a case attribute query first.";
            }

            var scripts = caseAttributesDir.GetFiles("*.sql").ToList();
            if (scripts.Count == 0)
            {
                return "Error: No case attribute scripts found. Create a case attribute query first.";
            }

            // Use the main CaseAttributes.sql file (not any marker file)
            var mainScript = scripts.FirstOrDefault(f => f.Name.Equals("CaseAttributes.sql", StringComparison.OrdinalIgnoreCase))
                             ?? scripts.First();
            // CaseAttributes.sql is preferred, matched case-insensitively; otherwise the first
            // file in the directory listing is read.
            var content = File.ReadAllText(mainScript.FullName);

            // Extract WHERE clause - look for WHERE keyword followed by conditions
            // Handles both before or after GROUP BY/ORDER BY
            var whereMatch = System.Text.RegularExpressions.Regex.Match(
                content,
                @"\bWHERE\s+(.+?)(?:\bGROUP\s+BY\b|\bORDER\s+BY\b|\bHAVING\b|$)",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);

            // The pattern takes the first WHERE in the file and lazily captures up to the next
            // GROUP BY, ORDER BY or HAVING, or to the end of the text; Singleline lets the capture
            // span lines. For example, 'WHERE [a] = 1\nAND [b] IS NOT NULL\nGROUP BY [c]' captures
            // '[a] = 1\nAND [b] IS NOT NULL' plus the line break.
            if (!whereMatch.Success)
            {
                var result = new StringBuilder();
                // ReviewSingleQuery searches for this exact phrase, so rewording it changes how
                // that caller reacts.
                result.AppendLine("No WHERE clause found in case attribute query.");
                result.AppendLine();
                result.AppendLine($"Source file: {mainScript.Name}");
                result.AppendLine();
                result.AppendLine("If the case attribute query has no WHERE clause, activity queries may not need one either.");
                result.AppendLine("However, activity queries should still filter NULL timestamps:");
                result.AppendLine();
                result.AppendLine("  WHERE [timestamp_column] IS NOT NULL");
                return result.ToString();
            }

            // Trim removes the line break before GROUP BY and any trailing whitespace, so the
            // clause reads cleanly after WHERE in the output.
            var whereClause = whereMatch.Groups[1].Value.Trim();

            var output = new StringBuilder();
            output.AppendLine("WHERE clause from case attribute query:");
            output.AppendLine();
            output.AppendLine($"Source file: {mainScript.Name}");
            output.AppendLine();
            output.AppendLine("```sql");
            output.AppendLine($"WHERE {whereClause}");
            output.AppendLine("```");
            output.AppendLine();
            output.AppendLine("IMPORTANT: Activity queries MUST include this same WHERE clause");
            output.AppendLine("to ensure activities only appear for cases in the event log.");
            output.AppendLine();
            output.AppendLine("For activity queries, also add timestamp filter:");
            output.AppendLine();
            output.AppendLine("```sql");
            // The clause is printed twice: once as found, and once extended with a timestamp null
            // filter for activity queries.
            output.AppendLine($"WHERE {whereClause}");
            output.AppendLine("  AND [your_timestamp_column] IS NOT NULL");
            output.AppendLine("```");

            return output.ToString();
        }
        catch (Exception ex)
        {
            // Read failures also come back as text starting with Error, which ReviewSingleQuery
            // treats the same as a missing directory.
            return $"Error extracting WHERE clause: {ex.Message}";
        }
    }

    /// <summary>
    /// Performs a code review on a single SQL query.
    /// </summary>
    /// <param name="queryContent">The SQL query content to review.</param>
    /// <param name="queryType">The type of query: "activity" or "case_attribute".</param>
    /// <returns>Review results with specific issues found.</returns>
    [KernelFunction("review_single_query")]
    [Description("Perform a code review on a single SQL query. Checks correctness, performance, consistency, and style. Returns issues categorized by severity.")]
    public string ReviewSingleQuery(
        [Description("The SQL query content to review")] string queryContent,
        [Description("The type of query: 'activity' or 'case_attribute'")] string queryType)
    {
        // Purely textual: no SQL is executed. Only the activity path touches the project, through
        // GetCaseAttributeWhereClause.
        if (string.IsNullOrWhiteSpace(queryContent))
        {
            return "Error: query_content cannot be empty.";
        }

        // A null queryType is treated as activity. Other values are compared after lowercasing, so
        // CASE_ATTRIBUTE is accepted.
        var normalizedType = queryType?.ToLowerInvariant() ?? "activity";
        if (normalizedType != "activity" && normalizedType != "case_attribute")
        {
            return "Error: query_type must be 'activity' or 'case_attribute'.";
        }

        var critical = new List<string>();
        var warnings = new List<string>();
        var suggestions = new List<string>();

        var lowerQuery = queryContent.ToLower();

        // Critical checks - query structure
        if (normalizedType == "activity")
        {
            // Required columns are detected by an AS alias anywhere in the text, with brackets
            // optional. A column selected under its own name without AS does not satisfy these
            // checks.
            if (!System.Text.RegularExpressions.Regex.IsMatch(queryContent, @"\bAS\s+\[?CaseId\]?", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                critical.Add("Missing [CaseId] column alias. Activity queries must have: CaseId, ActivityName, ActivityTime");
            }
            if (!System.Text.RegularExpressions.Regex.IsMatch(queryContent, @"\bAS\s+\[?ActivityName\]?", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                critical.Add("Missing [ActivityName] column alias. Activity queries must have: CaseId, ActivityName, ActivityTime");
            }
            if (!System.Text.RegularExpressions.Regex.IsMatch(queryContent, @"\bAS\s+\[?ActivityTime\]?", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                critical.Add("Missing [ActivityTime] column alias. Activity queries must have: CaseId, ActivityName, ActivityTime");
            }
        }
        else // case_attribute
        {
            if (!System.Text.RegularExpressions.Regex.IsMatch(queryContent, @"\bAS\s+\[?CaseId\]?", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                critical.Add("Missing [CaseId] column alias. Case attribute queries must have a CaseId column.");
            }
        }

        // Check for unbalanced brackets
        var openBrackets = queryContent.Count(c => c == '[');
        var closeBrackets = queryContent.Count(c => c == ']');
        // Brackets are counted over the raw text, including any inside string literals or
        // comments, so only the totals must agree, not their nesting.
        if (openBrackets != closeBrackets)
        {
            critical.Add($"Unbalanced square brackets: {openBrackets} '[' vs {closeBrackets} ']'. Check bracket syntax.");
        }

        // Warnings - potential issues
        if (System.Text.RegularExpressions.Regex.IsMatch(queryContent, @"\bSELECT\s+\*", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
        {
            warnings.Add("SELECT * found. Specify explicit column names for better performance and clarity.");
        }

        // Check for mixed JOIN syntax
        if (lowerQuery.Contains("join") && System.Text.RegularExpressions.Regex.IsMatch(lowerQuery, @"\bfrom\s+[\w\.\[\]]+(\s+(as\s+)?\w+)?\s*,"))
        {
            // Fires only when the word join appears somewhere and some FROM item, with an optional
            // alias, is directly followed by a comma, as in 'from [a] x, [b] join [c] on ...'.
            warnings.Add("Mixed JOIN and comma-separated tables detected. This may cause a Cartesian product. Use explicit JOIN syntax.");
        }

        // Check for duplicate DISTINCT or GROUP BY
        if (lowerQuery.Contains("distinct") && lowerQuery.Contains("group by"))
        {
            suggestions.Add("Both DISTINCT and GROUP BY used. The DISTINCT may be redundant.");
        }

        // Check for table aliases (simple table name followed by space then alias, but not in AS clause or column contexts)
        // Pattern: FROM/JOIN table_name alias_name (ON|WHERE|INNER|LEFT|RIGHT|OUTER|CROSS)
        var aliasPattern = @"\b(FROM|JOIN)\s+\[?[\w]+\]?\s+AS\s+\w+|\b(FROM|JOIN)\s+\[?[\w]+\]?\s+\w+\s+(ON|WHERE|INNER|LEFT|RIGHT|OUTER|CROSS|AND)";
        // The first alternative flags any FROM or JOIN table given an AS alias. The second flags a
        // bare word between the table and a following ON, WHERE, join keyword or AND, as in 'FROM
        // [transaction] t WHERE'.
        var aliasMatch = System.Text.RegularExpressions.Regex.Match(queryContent, aliasPattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        // Also check for short lowercase aliases right after table names in FROM/JOIN
        var shortAliasPattern = @"\b(FROM|JOIN)\s+\[?[\w]+\]?\s+([a-z]{1,3})\s+(ON|WHERE|INNER|LEFT|RIGHT)";
        // IgnoreCase also applies to the [a-z]{1,3} class, so a one-to-three letter alias in any
        // letter case matches. This largely overlaps the second alternative above.
        var shortAliasMatch = System.Text.RegularExpressions.Regex.Match(queryContent, shortAliasPattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        // Either pattern adds a single warning, however many aliases the query has.
        if (aliasMatch.Success || shortAliasMatch.Success)
        {
            warnings.Add("Table aliases detected. Style guide requires NO table aliases - use full table names like [transaction].[column].");
        }

        // Style suggestions
        // Check for uppercase keywords
        if (System.Text.RegularExpressions.Regex.IsMatch(queryContent, @"\b(select|from|where|join|inner|left|right|on|and|or|as|group|order|by)\b"))
        {
            // The keyword test has no IgnoreCase, so any all-lowercase keyword as a whole word
            // triggers it, even inside a string literal such as 'on hold'. Mixed-case words such
            // as Select do not.
            suggestions.Add("SQL keywords should be UPPERCASE (SELECT, FROM, WHERE, etc.).");
        }

        // Check for implicit joins
        if (System.Text.RegularExpressions.Regex.IsMatch(queryContent, @"FROM\s+\[?\w+\]?\s*,", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
        {
            // A comma right after the first FROM table gives this warning whether or not a JOIN is
            // present. Unlike the mixed-join test, it allows no alias between the table and the
            // comma.
            warnings.Add("Implicit join (comma syntax) detected. Use explicit JOIN syntax for clarity.");
        }

        // If activity query, try to check WHERE consistency with case attribute
        if (normalizedType == "activity" && _context.ProjectHelper != null)
        {
            // GetCaseAttributeWhereClause already catches its own exceptions, so this try mainly
            // guards the parsing that follows.
            try
            {
                var caWhereClause = GetCaseAttributeWhereClause();
                // Depends on the exact texts produced by GetCaseAttributeWhereClause: the No WHERE
                // clause found phrase and the Error prefix. Its success text always contains a
                // fenced sql block, so the match below normally succeeds.
                if (!caWhereClause.Contains("No WHERE clause found") && !caWhereClause.StartsWith("Error"))
                {
                    // Extract the WHERE clause from the suggestion
                    var whereMatch = System.Text.RegularExpressions.Regex.Match(caWhereClause, @"WHERE\s+(.+?)```", System.Text.RegularExpressions.RegexOptions.Singleline);
                    if (whereMatch.Success)
                    {
                        // Only the presence of a WHERE in the activity query is tested; its
                        // conditions are not compared with the case attribute clause.
                        var hasWhere = lowerQuery.Contains("where");
                        if (!hasWhere)
                        {
                            warnings.Add("Activity query has no WHERE clause. It should match the case attribute query's WHERE clause for consistency.");
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Just skip this check if we can't get the case attribute WHERE clause
            }
        }

        // Build result
        var result = new StringBuilder();
        result.AppendLine("## Query Review Results");
        result.AppendLine();

        // A query with no findings at any severity returns early with the short pass text and no
        // Summary section.
        if (critical.Count == 0 && warnings.Count == 0 && suggestions.Count == 0)
        {
            result.AppendLine("[OK] Query passed all checks.");
            result.AppendLine();
            result.AppendLine("The query follows best practices and is ready to use.");
            return result.ToString();
        }

        if (critical.Count > 0)
        {
            result.AppendLine($"### CRITICAL ({critical.Count})");
            result.AppendLine("These MUST be fixed:");
            result.AppendLine();
            foreach (var issue in critical)
            {
                result.AppendLine($"- {issue}");
            }
            result.AppendLine();
        }

        if (warnings.Count > 0)
        {
            result.AppendLine($"### WARNINGS ({warnings.Count})");
            result.AppendLine("Should be addressed:");
            result.AppendLine();
            foreach (var warning in warnings)
            {
                result.AppendLine($"- {warning}");
            }
            result.AppendLine();
        }

        if (suggestions.Count > 0)
        {
            result.AppendLine($"### SUGGESTIONS ({suggestions.Count})");
            result.AppendLine("Optional improvements:");
            result.AppendLine();
            foreach (var suggestion in suggestions)
            {
                result.AppendLine($"- {suggestion}");
            }
            result.AppendLine();
        }

        // The summary reflects the most severe non-empty list: critical first, then warnings, and
        // otherwise suggestions only.
        result.AppendLine("### Summary");
        if (critical.Count > 0)
        {
            result.AppendLine("Fix the critical issues before using this query.");
        }
        else if (warnings.Count > 0)
        {
            result.AppendLine("Query is usable but has style/performance issues to consider.");
        }
        else
        {
            result.AppendLine("Query is good with minor suggestions for improvement.");
        }

        return result.ToString();
    }
}
