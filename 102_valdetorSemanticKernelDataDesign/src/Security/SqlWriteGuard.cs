/*
 * Classifies a SQL string as read-only or as containing a write by matching keyword patterns
 * against its text, without parsing the SQL. Analyze strips comments, collapses whitespace and
 * uppercases the text. It then runs four check groups in a fixed order (destructive, modification,
 * structural, procedure calls) and returns the first non-null result. FormatConfirmationWarning
 * turns such a result into a message that asks the user to confirm.
 */
using System;
using System.Text.RegularExpressions;

namespace valdetor.SemanticKernel.DataDesigner.Security;

/// <summary>
/// Detects write operations (INSERT, UPDATE, DELETE, DROP, ALTER, TRUNCATE, etc.)
/// in SQL queries and controls whether they can be executed.
///
/// Detected write operations are described in a warning that asks for explicit
/// user confirmation.
/// </summary>
public static class SqlWriteGuard
{
    /// <summary>
    /// Represents the result of analyzing a SQL query for write operations.
    /// </summary>
    public record SqlAnalysisResult
    {
        /// <summary>
        /// Defaults to true, so a result that sets no fields reads as read-only. Every write result
        /// sets it to false explicitly.
        /// </summary>
        public bool IsReadOnly { get; init; } = true;
        /// <summary>
        /// Both text fields stay null on read-only results.
        /// </summary>
        public string? WriteOperation { get; init; }
        public string? WarningMessage { get; init; }
    }

    /// <summary>
    /// Analyzes a SQL query to determine if it contains write operations.
    /// </summary>
    /// <param name="sql">The SQL query to analyze</param>
    /// <returns>Analysis result indicating whether the query is read-only and details of write operations</returns>
    public static SqlAnalysisResult Analyze(string sql)
    {
        // Null, empty or whitespace-only input counts as read-only with no operation named.
        if (string.IsNullOrWhiteSpace(sql))
        {
            return new SqlAnalysisResult { IsReadOnly = true };
        }

        // Normalize the SQL for analysis
        var normalized = StripComments(sql).Trim();
        // Collapsing whitespace keeps object names and warning text on one line, so a DROP and a
        // TABLE separated by a newline and a tab become "DROP TABLE T".
        normalized = Regex.Replace(normalized, @"\s+", " "); // Collapse whitespace
        // Every pattern is written in uppercase and relies on this step. Names shown in warnings
        // are therefore uppercased too: "drop table dbo.Orders" reports 'DBO.ORDERS'.
        var upper = normalized.ToUpperInvariant();

        // Check for specific write operations with context
        var destructive = CheckDestructivePatterns(upper);
        // Group order decides what is reported when several kinds of statement appear. For
        // example, "TRUNCATE TABLE T; INSERT INTO T VALUES (1)" yields TRUNCATE TABLE because the
        // destructive check runs first.
        if (destructive != null)
            return destructive;

        var modification = CheckModificationPatterns(upper);
        if (modification != null)
            return modification;

        var structural = CheckStructuralPatterns(upper);
        if (structural != null)
            return structural;

        // Procedure calls are checked last, so an EXEC alongside a DROP, INSERT or ALTER is
        // reported as that other statement.
        var procedure = CheckDangerousProcedures(upper);
        if (procedure != null)
            return procedure;

        // All patterns checked - no write operations found
        return new SqlAnalysisResult { IsReadOnly = true };
    }

    /// <summary>
    /// Formats a user-facing warning message for a detected write operation.
    /// </summary>
    public static string FormatConfirmationWarning(SqlAnalysisResult analysis)
    {
        // Meant for results with IsReadOnly false. It reads only WriteOperation and
        // WarningMessage, and null values there interpolate as empty text.
        return $"WARNING: This query contains a {analysis.WriteOperation} operation.\n\n" +
               $"{analysis.WarningMessage}\n\n" +
               "If you want to proceed, confirm by saying 'yes, run it' or 'confirmed'. " +
               "The query will only execute after your explicit confirmation.";
    }

    /// <summary>
    /// Receives the uppercased text from Analyze despite the parameter name. DROP is tested before
    /// TRUNCATE.
    /// </summary>
    private static SqlAnalysisResult? CheckDestructivePatterns(string normalized)
    {
        // DROP TABLE/DATABASE/SCHEMA - most destructive
        if (Regex.IsMatch(normalized, @"\bDROP\s+(TABLE|DATABASE|SCHEMA|INDEX|VIEW|PROCEDURE|FUNCTION|TRIGGER)\b"))
        {
            // This pattern also captures the object name, skipping an optional IF EXISTS. A name
            // is word characters and dots with an optional bracket on each side, so "DROP TABLE
            // [DBO].[T]" captures "[DBO]" and "DROP TABLE IF EXISTS DBO.T" captures "DBO.T".
            var match = Regex.Match(normalized, @"\bDROP\s+(TABLE|DATABASE|SCHEMA|INDEX|VIEW|PROCEDURE|FUNCTION|TRIGGER)\s+(?:IF\s+EXISTS\s+)?(\[?[\w.]+\]?)", RegexOptions.None, TimeSpan.FromMilliseconds(100));
            // When the name pattern fails, for example on a name starting with #, which [\w.] does
            // not cover, the warning says 'unknown'.
            var objectName = match.Success ? match.Groups[2].Value : "unknown";

            return new SqlAnalysisResult
            {
                IsReadOnly = false,
                WriteOperation = $"DROP {match.Groups[1].Value}",
                WarningMessage = $"This will permanently DROP {match.Groups[1].Value} '{objectName}'. " +
                               "This action is IRREVERSIBLE -- the object and all its data will be deleted."
            };
        }

        // TRUNCATE TABLE - removes all rows
        if (Regex.IsMatch(normalized, @"\bTRUNCATE\s+TABLE\b"))
        {
            // Uses the same name capture as the DROP case, so "TRUNCATE TABLE DBO.LOG" reports
            // 'DBO.LOG'.
            var match = Regex.Match(normalized, @"\bTRUNCATE\s+TABLE\s+(\[?[\w.]+\]?)", RegexOptions.None, TimeSpan.FromMilliseconds(100));
            var tableName = match.Success ? match.Groups[1].Value : "unknown";

            return new SqlAnalysisResult
            {
                IsReadOnly = false,
                WriteOperation = "TRUNCATE TABLE",
                WarningMessage = $"This will REMOVE ALL ROWS from table '{tableName}'. " +
                               "This action is IRREVERSIBLE -- all data in the table will be deleted immediately."
            };
        }

        // Null means no destructive statement was found, and Analyze moves on to the next group.
        return null;
    }

    private static SqlAnalysisResult? CheckModificationPatterns(string normalized)
    {
        // INSERT INTO
        if (Regex.IsMatch(normalized, @"\bINSERT\s+(INTO\s+)?(\[?[\w.]+\]?)"))
        {
            // INTO is optional, so both "INSERT INTO DBO.T (A) VALUES (1)" and "INSERT DBO.T"
            // capture "DBO.T". The name stops at the first character that is not a word character,
            // dot or bracket.
            var match = Regex.Match(normalized, @"\bINSERT\s+(?:INTO\s+)?(\[?[\w.]+\]?)", RegexOptions.None, TimeSpan.FromMilliseconds(100));
            var tableName = match.Success ? match.Groups[1].Value : "unknown";

            return new SqlAnalysisResult
            {
                IsReadOnly = false,
                WriteOperation = "INSERT",
                WarningMessage = $"This will INSERT new rows into table '{tableName}'. " +
                               "New data will be added to the table."
            };
        }

        // UPDATE ... SET
        if (Regex.IsMatch(normalized, @"\bUPDATE\s+(\[?[\w.]+\]?)"))
        {
            var match = Regex.Match(normalized, @"\bUPDATE\s+(\[?[\w.]+\]?)", RegexOptions.None, TimeSpan.FromMilliseconds(100));
            var tableName = match.Success ? match.Groups[1].Value : "unknown";
            // The WHERE test scans the whole normalized text, not only the UPDATE statement, so a
            // WHERE anywhere in the input selects the 'Matching rows' wording.
            var scope = Regex.IsMatch(normalized, @"\bWHERE\b")
                ? "Matching rows"
                : "ALL ROWS (no WHERE clause)";

            return new SqlAnalysisResult
            {
                IsReadOnly = false,
                WriteOperation = "UPDATE",
                WarningMessage = $"This will UPDATE data in table '{tableName}'. {scope} will be modified."
            };
        }

        // DELETE FROM
        if (Regex.IsMatch(normalized, @"\bDELETE\s+(FROM\s+)?(\[?[\w.]+\]?)"))
        {
            // FROM is optional, like INSERT's INTO, and the scope wording uses the same whole-text
            // WHERE test as UPDATE.
            var match = Regex.Match(normalized, @"\bDELETE\s+(?:FROM\s+)?(\[?[\w.]+\]?)", RegexOptions.None, TimeSpan.FromMilliseconds(100));
            var tableName = match.Success ? match.Groups[1].Value : "unknown";
            var scope = Regex.IsMatch(normalized, @"\bWHERE\b")
                ? "Matching rows"
                : "ALL ROWS (no WHERE clause -- this deletes everything)";

            return new SqlAnalysisResult
            {
                IsReadOnly = false,
                WriteOperation = "DELETE",
                WarningMessage = $"This will DELETE rows from table '{tableName}'. {scope} will be removed."
            };
        }

        // MERGE - potentially writes to multiple tables
        if (Regex.IsMatch(normalized, @"\bMERGE\s+(INTO\s+)?(\[?[\w.]+\]?)"))
        {
            // No target name is captured for MERGE, so the warning reads the same for any target.
            return new SqlAnalysisResult
            {
                IsReadOnly = false,
                WriteOperation = "MERGE",
                WarningMessage = "This MERGE statement can INSERT, UPDATE, and DELETE rows in the target table."
            };
        }

        return null;
    }

    private static SqlAnalysisResult? CheckStructuralPatterns(string normalized)
    {
        // ALTER - structural changes
        if (Regex.IsMatch(normalized, @"\bALTER\s+(TABLE|DATABASE|SCHEMA|INDEX|VIEW|PROCEDURE|FUNCTION)\b"))
        {
            // ALTER is checked before CREATE, so "CREATE OR ALTER PROCEDURE P" is reported as
            // ALTER PROCEDURE 'P'. The CREATE pattern needs the object type directly after CREATE
            // and would not match that text.
            var match = Regex.Match(normalized, @"\bALTER\s+(TABLE|DATABASE|SCHEMA|INDEX|VIEW|PROCEDURE|FUNCTION)\s+(\[?[\w.]+\]?)", RegexOptions.None, TimeSpan.FromMilliseconds(100));

            return new SqlAnalysisResult
            {
                IsReadOnly = false,
                WriteOperation = $"ALTER {match.Groups[1].Value}",
                WarningMessage = $"This will ALTER the structure of {match.Groups[1].Value} '{match.Groups[2].Value}'. " +
                               "This modifies the database schema."
            };
        }

        // CREATE - structural creation
        if (Regex.IsMatch(normalized, @"\bCREATE\s+(TABLE|DATABASE|SCHEMA|INDEX|VIEW|PROCEDURE|FUNCTION|TRIGGER)\b"))
        {
            // An optional IF NOT EXISTS is skipped before the name, so "CREATE TABLE IF NOT EXISTS
            // DBO.T (A INT)" names 'DBO.T'.
            var match = Regex.Match(normalized, @"\bCREATE\s+(TABLE|DATABASE|SCHEMA|INDEX|VIEW|PROCEDURE|FUNCTION|TRIGGER)\s+(?:IF\s+NOT\s+EXISTS\s+)?(\[?[\w.]+\]?)", RegexOptions.None, TimeSpan.FromMilliseconds(100));

            return new SqlAnalysisResult
            {
                IsReadOnly = false,
                WriteOperation = $"CREATE {match.Groups[1].Value}",
                WarningMessage = $"This will CREATE a new {match.Groups[1].Value} named '{match.Groups[2].Value}' in the database."
            };
        }

        return null;
    }

    /// <summary>
    /// The named extended procedures are tested before the general EXEC case, so they get the
    /// operating-system warning instead of the generic one.
    /// </summary>
    private static SqlAnalysisResult? CheckDangerousProcedures(string normalized)
    {
        // EXEC/EXECUTE - dangerous if used with xp_cmdshell or dynamic SQL
        if (Regex.IsMatch(normalized, @"\b(EXEC|EXECUTE)\s+(XP_CMDSHELL|XP_DIRTREE|XP_FILEEXIST|XP_SUBDIRS|XP_REGREAD|XP_SERVICECONTROL)\b"))
        {
            return new SqlAnalysisResult
            {
                IsReadOnly = false,
                WriteOperation = "EXEC (dangerous procedure)",
                WarningMessage = "This executes a system stored procedure that can access the server's operating system. " +
                               "This is a security-sensitive operation."
            };
        }

        // Check for any EXEC/EXECUTE (general)
        if (Regex.IsMatch(normalized, @"\b(EXEC|EXECUTE)\s+"))
        {
            // Any EXEC or EXECUTE followed by whitespace lands here, whatever the procedure, so
            // even a call that only reads data is marked non-read-only.
            return new SqlAnalysisResult
            {
                IsReadOnly = false,
                WriteOperation = "EXEC",
                WarningMessage = "This executes a stored procedure. The procedure may read or modify data depending on its implementation."
            };
        }

        // Null here means no pattern in any group matched, and Analyze reports the input as
        // read-only.
        return null;
    }

    /// <summary>
    /// Strips SQL comments to prevent bypass by hiding keywords in comments.
    /// e.g., "DROP/*comment*/ TABLE" becomes "DROP TABLE"
    /// </summary>
    private static string StripComments(string sql)
    {
        // Remove single-line comments (-- to end of line)
        var result = Regex.Replace(sql, @"--[^\r\n]*", "", RegexOptions.None, TimeSpan.FromMilliseconds(200));

        // Remove multi-line comments (/* ... */)
        result = Regex.Replace(result, @"/\*[\s\S]*?\*/", "", RegexOptions.None, TimeSpan.FromMilliseconds(200));

        return result;
    }
}
