/*
 * Exposes an open project's SQL scripts and documentation files to a Semantic Kernel agent as
 * kernel functions, each returning a plain string instead of throwing, so failures reach the model
 * as readable text. Every function first checks that the context has an open project. File
 * functions then take a fixed folder from the project helper, confine the requested filename to it
 * with IsInsideDirectory, and pass each written or deleted path to NotifyFileChanged. Activity and
 * CaseAttribute writes go through a reserved-word check before touching disk, while Playground
 * scripts skip it. Build and push share one connection rule: a connection stored on the project
 * wins, otherwise a named datasource is resolved through the optional database factory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.SemanticKernel;
using valdetor.DataDesigner.Common.Database;
using valdetor.DataDesigner.Common.Database.Repository;
using valdetor.Engine.TranformData;
using valdetor.Engine.TranformData.Results;
using valdetor.SemanticKernel.DataDesigner.Context;

namespace valdetor.SemanticKernel.DataDesigner.Plugins;

/// <summary>
/// Plugin for reading and writing SQL scripts in the valdetor project.
/// Provides access to CaseAttributes and Activity folders.
/// </summary>
public class ScriptPlugin
{
    /// <summary>
    /// Source of the open project (ProjectHelper), the connection flag and change notifications; a
    /// null ProjectHelper means no project is open, and every kernel function tests that before
    /// anything else.
    /// </summary>
    private readonly IDataDesignerContext _context;
    /// <summary>
    /// Optional factory for the designer database, used only to resolve a named datasource in
    /// BuildEventLog and PushEventLog; when it is null that lookup is skipped entirely.
    /// </summary>
    private readonly Func<ValdetorDataDesignerDatabase> _getDatabaseFunc;

    /// <summary>
    /// The context is required, but the database factory may be omitted, in which case builds and
    /// pushes can only use a connection string stored on the project itself.
    /// </summary>
    public ScriptPlugin(IDataDesignerContext context, Func<ValdetorDataDesignerDatabase> getDatabaseFunc = null)
    {
        // A null context fails here with ArgumentNullException instead of surfacing later inside a
        // kernel function call.
        _context = context ?? throw new ArgumentNullException(nameof(context));
        _getDatabaseFunc = getDatabaseFunc;
    }

    /// <summary>
    /// Turns an absolute path into one relative to the current project folder for display in tool
    /// results; null or empty input, no open project, no project folder, or a path outside the
    /// folder all return the input unchanged.
    /// </summary>
    private string GetRelativePath(string absolutePath)
    {
        if (_context.ProjectHelper == null || string.IsNullOrEmpty(absolutePath))
            return absolutePath;

        var projectDir = _context.ProjectHelper.CurrentProjectDirectoryPath;
        if (string.IsNullOrEmpty(projectDir))
            return absolutePath;

        // Normalize paths
        if (!projectDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            projectDir += Path.DirectorySeparatorChar;

        if (absolutePath.StartsWith(projectDir, StringComparison.OrdinalIgnoreCase))
            return absolutePath.Substring(projectDir.Length);

        return absolutePath;
    }

    /// <summary>
    /// Reports whether filePath resolves to a location under directoryPath. GetFullPath collapses
    /// .. segments first, so with a directory C:\P\Activities a filename of ..\x.sql resolves to
    /// C:\P\x.sql and the result is false.
    /// </summary>
    private static bool IsInsideDirectory(string directoryPath, string filePath)
    {
        var root = Path.GetFullPath(directoryPath);
        // The trailing separator keeps a sibling folder such as C:\P\ActivitiesOld from passing
        // the prefix test for C:\P\Activities.
        if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            root += Path.DirectorySeparatorChar;
        // The prefix comparison ignores case, so a different casing of the same folder path still
        // counts as inside.
        return Path.GetFullPath(filePath).StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Scans SQL text for entries of SqlReservedWords used unbracketed as a table name after FROM,
    /// JOIN, INTO or UPDATE, or as a qualifier before a dot, and returns a formatted error message,
    /// or null when nothing is found.
    /// </summary>
    private static string CheckForUnbracketedReservedWords(string sql)
    {
        // Null, empty or whitespace-only SQL returns null, so the callers treat it as passing and
        // go on to write the file.
        if (string.IsNullOrWhiteSpace(sql))
            return null;

        // Issues gathered here are only turned into text if at least one word is reported.
        var issues = new List<string>();

        foreach (var word in SqlReservedWords)
        {
            // Word boundaries keep FROM orders from matching the word order, and FROM
            // [transaction] does not match either because the bracket sits between the whitespace
            // and the word. The last pattern catches qualified names such as order.id.
            var patterns = new[]
            {
                @"\bFROM\s+" + word + @"\b",
                @"\bJOIN\s+" + word + @"\b",
                @"\bINTO\s+" + word + @"\b",
                @"\bUPDATE\s+" + word + @"\b",
                @"\b" + word + @"\s*\.\s*\w+"
            };

            // The first pattern that matches records the word and breaks out, so each word yields
            // at most one issue. Example: SELECT * FROM transaction matches the FROM pattern and,
            // with no [transaction] anywhere, is reported.
            foreach (var pattern in patterns)
            {
                // A word is excused entirely when its bracketed form appears anywhere in the text,
                // even if other uses of it are unbracketed; both regexes ignore case.
                if (new Regex(pattern, RegexOptions.IgnoreCase).IsMatch(sql) &&
                    !new Regex(@"\[" + word + @"\]", RegexOptions.IgnoreCase).IsMatch(sql))
                {
                    issues.Add($"'{word}' is a SQL reserved word and MUST be bracketed as [{word}]");
                    break;
                }
            }
        }

        // A null result is the callers' signal that the SQL passed and the write may go ahead.
        if (issues.Count == 0)
            return null;

        // The message goes back to the agent as the tool result, so it states the rule and a
        // wrong-versus-right example instead of a bare word list.
        var sb = new StringBuilder();
        sb.AppendLine("ERROR: SQL contains unbracketed reserved words that will cause syntax errors.");
        sb.AppendLine();
        sb.AppendLine("Issues found:");
        // Distinct only collapses repeated lines; with the break above each word already
        // contributes at most one issue.
        foreach (var issue in issues.Distinct())
        {
            sb.AppendLine($"  - {issue}");
        }
        sb.AppendLine();
        sb.AppendLine("FIX: Wrap ALL table and column names in square brackets []. Example:");
        sb.AppendLine("  WRONG: FROM transaction JOIN nexttransactionlink ON transaction.id = ...");
        sb.AppendLine("  RIGHT: FROM [transaction] JOIN [nexttransactionlink] ON [transaction].[id] = ...");
        sb.AppendLine();
        sb.AppendLine("Please regenerate the SQL with proper bracketing.");
        return sb.ToString();
    }

    /// <summary>
    /// Lists CaseAttribute .sql files as a bulleted, name-sorted list; an empty result gets its own
    /// message, and any exception from the project helper becomes an error string.
    /// </summary>
    [KernelFunction("list_case_attribute_scripts")]
    [Description("List all existing CaseAttributes SQL scripts in the project.")]
    public string ListCaseAttributeScripts()
    {
        // Returns before touching ProjectHelper, which is null whenever no project is open.
        if (_context.ProjectHelper == null)
            return "Error: No project is currently open.";

        try
        {
            // ToList materializes the query once so the count and the sorted listing see the same
            // files.
            var files = _context.ProjectHelper.GetCaseAttributeFiles("*.sql").ToList();
            if (files.Count == 0)
                return "No CaseAttribute scripts found. The CaseAttributes folder is empty.";

            var sb = new StringBuilder();
            sb.AppendLine($"Found {files.Count} CaseAttribute script(s):");
            sb.AppendLine();

            // Sorting by name keeps the listing stable between calls regardless of the order the
            // folder returns.
            foreach (var file in files.OrderBy(f => f.Name))
            {
                sb.AppendLine($"- {file.Name}");
            }

            return sb.ToString();
        }
        catch (Exception ex)
        {
            // Only the exception message is returned, so the agent sees a short reason without a
            // stack trace.
            return $"Error listing CaseAttribute scripts: {ex.Message}";
        }
    }

    /// <summary>
    /// Same shape as ListCaseAttributeScripts, but over the Activities files returned by
    /// GetActivityFiles.
    /// </summary>
    [KernelFunction("list_activity_scripts")]
    [Description("List all existing Activity SQL scripts in the project.")]
    public string ListActivityScripts()
    {
        if (_context.ProjectHelper == null)
            return "Error: No project is currently open.";

        try
        {
            // ToList lets the empty check and the listing share one enumeration.
            var files = _context.ProjectHelper.GetActivityFiles("*.sql").ToList();
            if (files.Count == 0)
                return "No Activity scripts found. The Activities folder is empty.";

            var sb = new StringBuilder();
            sb.AppendLine($"Found {files.Count} Activity script(s):");
            sb.AppendLine();

            foreach (var file in files.OrderBy(f => f.Name))
            {
                sb.AppendLine($"- {file.Name}");
            }

            return sb.ToString();
        }
        catch (Exception ex)
        {
            return $"Error listing Activity scripts: {ex.Message}";
        }
    }

    /// <summary>
    /// Lists Playground scripts, which, unlike the other two folders, are read straight from the
    /// PlaygroundDirectory DirectoryInfo.
    /// </summary>
    [KernelFunction("list_playground_scripts")]
    [Description("List all existing Playground SQL scripts in the project. Playground scripts are for testing and experimentation - they are NOT part of the build.")]
    public string ListPlaygroundScripts()
    {
        if (_context.ProjectHelper == null)
            return "Error: No project is currently open.";

        try
        {
            var playgroundDir = _context.ProjectHelper.PlaygroundDirectory;
            // Checked first because DirectoryInfo.GetFiles throws for a missing directory; a
            // missing Playground folder is reported as having no scripts.
            if (!playgroundDir.Exists)
                return "No Playground scripts found. The Playground folder does not exist.";

            // Only the top level of the folder is searched, matching the other listings.
            var files = playgroundDir.GetFiles("*.sql").ToList();
            if (files.Count == 0)
                return "No Playground scripts found. The Playground folder is empty.";

            var sb = new StringBuilder();
            sb.AppendLine($"Found {files.Count} Playground script(s):");
            sb.AppendLine();

            foreach (var file in files.OrderBy(f => f.Name))
            {
                sb.AppendLine($"- {file.Name}");
            }

            return sb.ToString();
        }
        catch (Exception ex)
        {
            return $"Error listing Playground scripts: {ex.Message}";
        }
    }

    /// <summary>
    /// Returns the text of one script from the folder chosen by scriptType, prefixed with its
    /// filename. Unlike the write, edit and delete functions it does not append .sql, so the
    /// filename must include its extension.
    /// </summary>
    [KernelFunction("read_script")]
    [Description("Read the content of a SQL script file. Use the filename from list_case_attribute_scripts or list_activity_scripts.")]
    public string ReadScript(
        [Description("Either 'activity', 'case_attribute', or 'playground'")] string scriptType,
        [Description("The filename of the script to read")] string filename)
    {
        // Checked before the filename so a missing project is always reported first.
        if (_context.ProjectHelper == null)
            return "Error: No project is currently open.";

        // A blank filename would combine to the folder itself, so it is rejected before any path
        // is built.
        if (string.IsNullOrWhiteSpace(filename))
            return "Error: filename cannot be empty.";

        try
        {
            DirectoryInfo directory;
            // The type is matched ignoring case; a null or unknown type reaches the default
            // branch, whose ArgumentException is caught below and returned as Error reading
            // script: Invalid script_type.
            switch (scriptType?.ToLowerInvariant())
            {
                case "activity":
                    directory = _context.ProjectHelper.ActivitiesDirectory;
                    break;
                case "case_attribute":
                    directory = _context.ProjectHelper.CaseAttributesDirectory;
                    break;
                case "playground":
                    directory = _context.ProjectHelper.PlaygroundDirectory;
                    break;
                default:
                    throw new ArgumentException($"Invalid script_type: {scriptType}. Use 'activity', 'case_attribute', or 'playground'.");
            }

            // Path.Combine returns the second argument unchanged when it is rooted, so an absolute
            // filename would leave the folder; the containment test rejects that case as well as
            // .. segments.
            var filePath = Path.Combine(directory.FullName, filename);
            if (!IsInsideDirectory(directory.FullName, filePath))
                return $"Error: Script file '{filename}' must be inside the {scriptType} folder.";

            // Existence is tested only after containment, so a path outside the folder is reported
            // as outside even when such a file exists.
            if (!File.Exists(filePath))
                return $"Error: Script file '{filename}' not found in {scriptType} folder.";

            // The whole file is read into memory and returned after a header line naming it.
            var content = File.ReadAllText(filePath);
            return $"Content of {filename}:\n\n{content}";
        }
        catch (Exception ex)
        {
            return $"Error reading script: {ex.Message}";
        }
    }

    /// <summary>
    /// Creates a new Activity script. Steps run in order: project check, non-blank filename,
    /// reserved-word validation of the content, .sql suffix, folder containment, refusal to
    /// overwrite, then the write and the change notification.
    /// </summary>
    [KernelFunction("write_activity_script")]
    [Description("Create a new Activity SQL script file. Activity scripts must have columns: CaseId (string), ActivityName (string), ActivityTime (datetime). This saves the script to the project's Activities folder. IMPORTANT: All table and column names MUST be wrapped in square brackets [].")]
    public string WriteActivityScript(
        [Description("The filename for the script (e.g., 'OrderCreated.sql'). Will add .sql extension if not provided.")] string filename,
        [Description("The SQL query content. IMPORTANT: All table and column names MUST be bracketed like [tablename].[columnname]")] string content)
    {
        if (_context.ProjectHelper == null)
            return "Error: No project is currently open.";

        // Checked before the suffix is added, since appending .sql to a blank name would produce a
        // file called only .sql.
        if (string.IsNullOrWhiteSpace(filename))
            return "Error: filename cannot be empty.";

        // Validate SQL for unbracketed reserved words
        var validationError = CheckForUnbracketedReservedWords(content);
        // Validation runs before the try block and before any path is built, so rejected SQL never
        // touches the disk.
        if (validationError != null)
            return validationError;

        // The suffix test ignores case: Orders becomes Orders.sql, while Orders.SQL is kept as is.
        if (!filename.EndsWith(".sql", StringComparison.OrdinalIgnoreCase))
            filename += ".sql";

        try
        {
            // The folder path is taken from the project helper at call time, so a project switch
            // between calls is picked up.
            var filePath = Path.Combine(_context.ProjectHelper.ActivitiesDirectory.FullName, filename);
            if (!IsInsideDirectory(_context.ProjectHelper.ActivitiesDirectory.FullName, filePath))
                return $"Error: File '{filename}' must be inside the Activities folder.";

            // This function only creates; an existing file is left intact and the agent is pointed
            // to edit_activity_script, keeping create and replace as separate operations.
            if (File.Exists(filePath))
                return $"Error: File '{filename}' already exists in Activities folder. Use edit_activity_script to modify it, or use a different name.";

            // The file is written only after every check above has passed.
            File.WriteAllText(filePath, content);
            // Each successful write, edit or delete passes the affected path to the context so the
            // rest of the application can react to the change.
            _context.NotifyFileChanged(filePath);
            // The path in the reply goes through GetRelativePath, so the agent sees it relative to
            // the project folder.
            return $"Successfully created Activity script: {filename}\nPath: {GetRelativePath(filePath)}";
        }
        catch (Exception ex)
        {
            return $"Error creating Activity script: {ex.Message}";
        }
    }

    /// <summary>
    /// Mirror of WriteActivityScript for the CaseAttributes folder, with the same validation,
    /// suffix, containment and no-overwrite rules.
    /// </summary>
    [KernelFunction("write_case_attribute_script")]
    [Description("Create a new CaseAttributes SQL script file. CaseAttribute scripts must have a CaseId column (string) and descriptive columns about the case. This saves the script to the project's CaseAttributes folder. IMPORTANT: All table and column names MUST be wrapped in square brackets [].")]
    public string WriteCaseAttributeScript(
        [Description("The filename for the script (e.g., 'CaseAttributes.sql'). Will add .sql extension if not provided.")] string filename,
        [Description("The SQL query content. IMPORTANT: All table and column names MUST be bracketed like [tablename].[columnname]")] string content)
    {
        if (_context.ProjectHelper == null)
            return "Error: No project is currently open.";

        if (string.IsNullOrWhiteSpace(filename))
            return "Error: filename cannot be empty.";

        // Validate SQL for unbracketed reserved words
        var validationError = CheckForUnbracketedReservedWords(content);
        // As with Activity scripts, the reserved-word error is returned as is and nothing is
        // written.
        if (validationError != null)
            return validationError;

        // Suffix handling matches the Activity writer, so CaseAttributes becomes
        // CaseAttributes.sql.
        if (!filename.EndsWith(".sql", StringComparison.OrdinalIgnoreCase))
            filename += ".sql";

        try
        {
            // Combined and tested against the same CaseAttributesDirectory path, so the
            // containment check and the write agree on the folder.
            var filePath = Path.Combine(_context.ProjectHelper.CaseAttributesDirectory.FullName, filename);
            if (!IsInsideDirectory(_context.ProjectHelper.CaseAttributesDirectory.FullName, filePath))
                return $"Error: File '{filename}' must be inside the CaseAttributes folder.";

            // An existing CaseAttributes script is never overwritten here;
            // edit_case_attribute_script replaces one.
            if (File.Exists(filePath))
                return $"Error: File '{filename}' already exists in CaseAttributes folder. Use edit_case_attribute_script to modify it, or use a different name.";

            File.WriteAllText(filePath, content);
            _context.NotifyFileChanged(filePath);
            return $"Successfully created CaseAttribute script: {filename}\nPath: {GetRelativePath(filePath)}";
        }
        catch (Exception ex)
        {
            return $"Error creating CaseAttribute script: {ex.Message}";
        }
    }

    /// <summary>
    /// Creates a Playground script with the same filename and containment rules as the other
    /// writers, but without the reserved-word check, so exploratory SQL is saved exactly as given.
    /// </summary>
    [KernelFunction("write_playground_script")]
    [Description("Create a SQL script in the Playground folder for exploratory queries. Playground scripts are NOT part of the build - use for testing, experimentation, or learning about the data.")]
    public string WritePlaygroundScript(
        [Description("The filename for the script. Will add .sql extension if not provided.")] string filename,
        [Description("The SQL query content")] string content)
    {
        if (_context.ProjectHelper == null)
            return "Error: No project is currently open.";

        if (string.IsNullOrWhiteSpace(filename))
            return "Error: filename cannot be empty.";

        if (!filename.EndsWith(".sql", StringComparison.OrdinalIgnoreCase))
            filename += ".sql";

        try
        {
            // Containment still applies, so a Playground filename cannot reach the Activities or
            // CaseAttributes folders through .. segments.
            var filePath = Path.Combine(_context.ProjectHelper.PlaygroundDirectory.FullName, filename);
            if (!IsInsideDirectory(_context.ProjectHelper.PlaygroundDirectory.FullName, filePath))
                return $"Error: File '{filename}' must be inside the Playground folder.";

            // Refuses to overwrite an existing scratch script; edit_playground_script replaces
            // one.
            if (File.Exists(filePath))
                return $"Error: File '{filename}' already exists in Playground folder. Use edit_playground_script to modify it, or use a different name.";

            File.WriteAllText(filePath, content);
            _context.NotifyFileChanged(filePath);
            return $"Successfully created Playground script: {filename}\nPath: {GetRelativePath(filePath)}";
        }
        catch (Exception ex)
        {
            return $"Error creating Playground script: {ex.Message}";
        }
    }

    /// <summary>
    /// Replaces the whole content of an existing Activity script. It is the counterpart of
    /// WriteActivityScript: the same reserved-word validation runs first, but a file that does not
    /// exist yet is refused.
    /// </summary>
    [KernelFunction("edit_activity_script")]
    [Description("Edit an existing Activity SQL script file. Use read_script first to see the current content, then provide the complete updated content. IMPORTANT: All table and column names MUST be wrapped in square brackets [].")]
    public string EditActivityScript(
        [Description("The filename of the existing script to edit (e.g., 'OrderCreated.sql')")] string filename,
        [Description("The complete new SQL query content (replaces the entire file). IMPORTANT: All table and column names MUST be bracketed like [tablename].[columnname]")] string content)
    {
        if (_context.ProjectHelper == null)
            return "Error: No project is currently open.";

        if (string.IsNullOrWhiteSpace(filename))
            return "Error: filename cannot be empty.";

        // Validate SQL for unbracketed reserved words
        var validationError = CheckForUnbracketedReservedWords(content);
        // Edits are validated exactly like creations, so an edit cannot bring unbracketed reserved
        // words into an Activity script.
        if (validationError != null)
            return validationError;

        if (!filename.EndsWith(".sql", StringComparison.OrdinalIgnoreCase))
            filename += ".sql";

        try
        {
            var filePath = Path.Combine(_context.ProjectHelper.ActivitiesDirectory.FullName, filename);
            if (!IsInsideDirectory(_context.ProjectHelper.ActivitiesDirectory.FullName, filePath))
                return $"Error: File '{filename}' must be inside the Activities folder.";

            // A missing file is an error here rather than a create, so a misspelled name cannot
            // quietly add a new script to the Activities folder.
            if (!File.Exists(filePath))
                return $"Error: File '{filename}' does not exist in Activities folder. Use write_activity_script to create a new file.";

            // WriteAllText truncates and rewrites the file, so the content must be the complete
            // script, not a fragment or a diff.
            File.WriteAllText(filePath, content);
            _context.NotifyFileChanged(filePath);
            return $"Successfully updated Activity script: {filename}\nPath: {GetRelativePath(filePath)}";
        }
        catch (Exception ex)
        {
            return $"Error updating Activity script: {ex.Message}";
        }
    }

    /// <summary>
    /// CaseAttributes counterpart of EditActivityScript: same validation, existence requirement and
    /// full replacement.
    /// </summary>
    [KernelFunction("edit_case_attribute_script")]
    [Description("Edit an existing CaseAttributes SQL script file. Use read_script first to see the current content, then provide the complete updated content. IMPORTANT: All table and column names MUST be wrapped in square brackets [].")]
    public string EditCaseAttributeScript(
        [Description("The filename of the existing script to edit (e.g., 'CaseAttributes.sql')")] string filename,
        [Description("The complete new SQL query content (replaces the entire file). IMPORTANT: All table and column names MUST be bracketed like [tablename].[columnname]")] string content)
    {
        if (_context.ProjectHelper == null)
            return "Error: No project is currently open.";

        if (string.IsNullOrWhiteSpace(filename))
            return "Error: filename cannot be empty.";

        // Validate SQL for unbracketed reserved words
        var validationError = CheckForUnbracketedReservedWords(content);
        if (validationError != null)
            return validationError;

        if (!filename.EndsWith(".sql", StringComparison.OrdinalIgnoreCase))
            filename += ".sql";

        try
        {
            var filePath = Path.Combine(_context.ProjectHelper.CaseAttributesDirectory.FullName, filename);
            if (!IsInsideDirectory(_context.ProjectHelper.CaseAttributesDirectory.FullName, filePath))
                return $"Error: File '{filename}' must be inside the CaseAttributes folder.";

            // As with Activity edits, creating through edit is refused and the agent is pointed to
            // the write function.
            if (!File.Exists(filePath))
                return $"Error: File '{filename}' does not exist in CaseAttributes folder. Use write_case_attribute_script to create a new file.";

            File.WriteAllText(filePath, content);
            _context.NotifyFileChanged(filePath);
            return $"Successfully updated CaseAttribute script: {filename}\nPath: {GetRelativePath(filePath)}";
        }
        catch (Exception ex)
        {
            return $"Error updating CaseAttribute script: {ex.Message}";
        }
    }

    /// <summary>
    /// Replaces an existing Playground script in full; as with WritePlaygroundScript no
    /// reserved-word validation is applied.
    /// </summary>
    [KernelFunction("edit_playground_script")]
    [Description("Edit an existing Playground SQL script file. Use read_script first to see the current content, then provide the complete updated content.")]
    public string EditPlaygroundScript(
        [Description("The filename of the existing script to edit")] string filename,
        [Description("The complete new SQL query content (replaces the entire file)")] string content)
    {
        if (_context.ProjectHelper == null)
            return "Error: No project is currently open.";

        if (string.IsNullOrWhiteSpace(filename))
            return "Error: filename cannot be empty.";

        if (!filename.EndsWith(".sql", StringComparison.OrdinalIgnoreCase))
            filename += ".sql";

        try
        {
            // Same containment rule as the Playground writer, resolved against
            // PlaygroundDirectory.
            var filePath = Path.Combine(_context.ProjectHelper.PlaygroundDirectory.FullName, filename);
            if (!IsInsideDirectory(_context.ProjectHelper.PlaygroundDirectory.FullName, filePath))
                return $"Error: File '{filename}' must be inside the Playground folder.";

            // Requires the file to exist, mirroring the other edit functions.
            if (!File.Exists(filePath))
                return $"Error: File '{filename}' does not exist in Playground folder. Use write_playground_script to create a new file.";

            File.WriteAllText(filePath, content);
            _context.NotifyFileChanged(filePath);
            return $"Successfully updated Playground script: {filename}\nPath: {GetRelativePath(filePath)}";
        }
        catch (Exception ex)
        {
            return $"Error updating Playground script: {ex.Message}";
        }
    }

    /// <summary>
    /// Deletes one Activity script after the usual filename, .sql suffix, containment and existence
    /// checks, then passes the removed path to the context.
    /// </summary>
    [KernelFunction("delete_activity_script")]
    [Description("Delete an existing Activity SQL script file from the project.")]
    public string DeleteActivityScript(
        [Description("The filename of the script to delete (e.g., 'OrderCreated.sql')")] string filename)
    {
        if (_context.ProjectHelper == null)
            return "Error: No project is currently open.";

        if (string.IsNullOrWhiteSpace(filename))
            return "Error: filename cannot be empty.";

        if (!filename.EndsWith(".sql", StringComparison.OrdinalIgnoreCase))
            filename += ".sql";

        try
        {
            var filePath = Path.Combine(_context.ProjectHelper.ActivitiesDirectory.FullName, filename);
            if (!IsInsideDirectory(_context.ProjectHelper.ActivitiesDirectory.FullName, filePath))
                return $"Error: File '{filename}' must be inside the Activities folder.";

            if (!File.Exists(filePath))
                return $"Error: File '{filename}' does not exist in Activities folder.";

            // Deletion happens only after containment has been confirmed, so a filename with ..
            // segments cannot remove files elsewhere in the project.
            File.Delete(filePath);
            _context.NotifyFileChanged(filePath);
            return $"Successfully deleted Activity script: {filename}";
        }
        catch (Exception ex)
        {
            return $"Error deleting Activity script: {ex.Message}";
        }
    }

    /// <summary>
    /// CaseAttributes counterpart of DeleteActivityScript, with the same checks in the same order.
    /// </summary>
    [KernelFunction("delete_case_attribute_script")]
    [Description("Delete an existing CaseAttributes SQL script file from the project.")]
    public string DeleteCaseAttributeScript(
        [Description("The filename of the script to delete (e.g., 'CaseAttributes.sql')")] string filename)
    {
        if (_context.ProjectHelper == null)
            return "Error: No project is currently open.";

        if (string.IsNullOrWhiteSpace(filename))
            return "Error: filename cannot be empty.";

        if (!filename.EndsWith(".sql", StringComparison.OrdinalIgnoreCase))
            filename += ".sql";

        try
        {
            var filePath = Path.Combine(_context.ProjectHelper.CaseAttributesDirectory.FullName, filename);
            if (!IsInsideDirectory(_context.ProjectHelper.CaseAttributesDirectory.FullName, filePath))
                return $"Error: File '{filename}' must be inside the CaseAttributes folder.";

            if (!File.Exists(filePath))
                return $"Error: File '{filename}' does not exist in CaseAttributes folder.";

            File.Delete(filePath);
            _context.NotifyFileChanged(filePath);
            return $"Successfully deleted CaseAttribute script: {filename}";
        }
        catch (Exception ex)
        {
            return $"Error deleting CaseAttribute script: {ex.Message}";
        }
    }

    /// <summary>
    /// Playground counterpart of DeleteActivityScript, with the same checks in the same order.
    /// </summary>
    [KernelFunction("delete_playground_script")]
    [Description("Delete an existing Playground SQL script file from the project.")]
    public string DeletePlaygroundScript(
        [Description("The filename of the script to delete")] string filename)
    {
        if (_context.ProjectHelper == null)
            return "Error: No project is currently open.";

        if (string.IsNullOrWhiteSpace(filename))
            return "Error: filename cannot be empty.";

        if (!filename.EndsWith(".sql", StringComparison.OrdinalIgnoreCase))
            filename += ".sql";

        try
        {
            var filePath = Path.Combine(_context.ProjectHelper.PlaygroundDirectory.FullName, filename);
            if (!IsInsideDirectory(_context.ProjectHelper.PlaygroundDirectory.FullName, filePath))
                return $"Error: File '{filename}' must be inside the Playground folder.";

            if (!File.Exists(filePath))
                return $"Error: File '{filename}' does not exist in Playground folder.";

            File.Delete(filePath);
            _context.NotifyFileChanged(filePath);
            return $"Successfully deleted Playground script: {filename}";
        }
        catch (Exception ex)
        {
            return $"Error deleting Playground script: {ex.Message}";
        }
    }

    /// <summary>
    /// Deletes every .sql file in the Activities, CaseAttributes and Playground folders whose
    /// content is empty or whitespace only, and lists each removal as Folder/name.
    /// </summary>
    [KernelFunction("remove_empty_files")]
    [Description("Remove all empty SQL files from the project directories. Call this before building to clean up any empty files that would cause build errors.")]
    public string RemoveEmptyFiles()
    {
        if (_context.ProjectHelper == null)
            return "Error: No project is currently open.";

        var removedFiles = new List<string>();

        // Each tuple pairs a folder's full path with the label used in the summary, giving entries
        // such as Activities/Empty.sql.
        var directories = new[]
        {
            (_context.ProjectHelper.ActivitiesDirectory.FullName, "Activities"),
            (_context.ProjectHelper.CaseAttributesDirectory.FullName, "CaseAttributes"),
            (_context.ProjectHelper.PlaygroundDirectory.FullName, "Playground")
        };

        foreach (var (dir, label) in directories)
        {
            // A missing folder is skipped, since Directory.GetFiles would throw for it.
            if (!Directory.Exists(dir))
                continue;

            foreach (var file in Directory.GetFiles(dir, "*.sql"))
            {
                // The whole file is read to test for emptiness, so a file holding only spaces or
                // newlines counts as empty and is deleted.
                var content = File.ReadAllText(file);
                if (string.IsNullOrWhiteSpace(content))
                {
                    File.Delete(file);
                    removedFiles.Add($"{label}/{Path.GetFileName(file)}");
                    // Each deleted file is reported to the context individually, with its full
                    // path.
                    _context.NotifyFileChanged(file);
                }
            }
        }

        // With nothing deleted, a single short message is returned instead of an empty list.
        if (removedFiles.Count == 0)
            return "No empty files found.";

        // Removed files are joined one per line, each indented with a dash.
        return $"Removed {removedFiles.Count} empty file(s):\n" + string.Join("\n", removedFiles.Select(f => $"  - {f}"));
    }

    /// <summary>
    /// Summarizes the open project: folder name, data source name when the configuration loads, the
    /// context's connection flag, and counts of CaseAttribute and Activity scripts; Playground
    /// scripts are not counted.
    /// </summary>
    [KernelFunction("get_project_status")]
    [Description("Get the current project status including datasource name and connection status.")]
    public string GetProjectStatus()
    {
        if (_context.ProjectHelper == null)
            return "No project is currently open.";

        var sb = new StringBuilder();
        // The project name is the name of the project folder itself.
        sb.AppendLine($"Project: {_context.ProjectHelper.ProjectDirectoryInfo.Name}");

        var projectConfig = _context.ProjectHelper.GetTransformProject();
        // When the configuration cannot be loaded the Data Source line is left out, rather than
        // shown as not configured.
        if (projectConfig != null)
        {
            sb.AppendLine($"Data Source: {projectConfig.DataSourceName ?? "Not configured"}");
        }

        // Connection state comes from the context's HasDatabaseConnection flag; no connection is
        // attempted here.
        sb.AppendLine($"Database Connection: {(_context.HasDatabaseConnection ? "Connected" : "Not connected")}");

        // Count enumerates the helper's results directly, without materializing them.
        var caseFiles = _context.ProjectHelper.GetCaseAttributeFiles("*.sql").Count();
        var activityFiles = _context.ProjectHelper.GetActivityFiles("*.sql").Count();

        sb.AppendLine($"CaseAttribute Scripts: {caseFiles}");
        sb.AppendLine($"Activity Scripts: {activityFiles}");

        return sb.ToString();
    }

    /// <summary>
    /// Runs the full transform for the open project and returns a text report. It refuses to start
    /// unless the configuration loads and both CaseAttribute and Activity scripts exist, then
    /// resolves a connection, subscribes to the engine's progress events, awaits RunTransformAsync
    /// and formats the result with capped lists.
    /// </summary>
    [KernelFunction("build_event_log")]
    [Description("Build the event log from the SQL scripts. This runs all CaseAttribute and Activity queries and creates the event log. Returns success status, any errors that occurred, and build statistics. Use this to verify your scripts work correctly.")]
    public async Task<string> BuildEventLog()
        {
            if (_context.ProjectHelper == null)
                return "Error: No project is currently open.";

            // A configuration that cannot be loaded ends the build before any script or connection
            // checks.
            var project = _context.ProjectHelper.GetTransformProject();
            if (project == null)
                return "Error: Could not load project configuration.";

            // Check if we have scripts to process
            var caseFiles = _context.ProjectHelper.GetCaseAttributeFiles("*.sql").ToList();
            // Both lists are materialized once; their counts are reused in the report after the
            // run.
            var activityFiles = _context.ProjectHelper.GetActivityFiles("*.sql").ToList();

            // The combined check comes first so a project with no scripts at all gets one message
            // instead of the CaseAttributes one.
            if (caseFiles.Count == 0 && activityFiles.Count == 0)
                return "Error: No SQL scripts found. Create CaseAttribute and Activity scripts first.";

            // CRITICAL: Validate that CaseAttributes scripts exist BEFORE attempting to build
            if (caseFiles.Count == 0)
                return "Error: No CaseAttributes script found. You MUST create CaseAttributes/CaseAttributes.sql first.\n" +
                       "The CaseAttributes query defines the Case ID and case-level attributes.\n" +
                       "Use create_case_attributes_script to create it before building.";

            // Reached only when CaseAttribute scripts exist but no Activity script does.
            if (activityFiles.Count == 0)
                return "Error: No Activity scripts found. Create at least one Activity script before building.\n" +
                       "Use create_activity_script to create activity queries.";

            // Get connection info - prefer project's stored connection, fallback to named datasource
            string connectionString = null;
            string dataSourceType = null;

            // First try to use the connection string stored in the project file
            if (!string.IsNullOrEmpty(project.ConnectionString) && !string.IsNullOrEmpty(project.DataSourceType))
            {
                // A stored connection is used only when both the connection string and the data
                // source type are set; either one alone falls through to the named-datasource
                // lookup.
                connectionString = project.ConnectionString;
                dataSourceType = project.DataSourceType;
            }
            // Fallback to looking up the named datasource from the database
            else if (!string.IsNullOrEmpty(project.DataSourceName) && _getDatabaseFunc != null)
            {
                try
                {
                    // The named lookup needs both a DataSourceName and the database factory from
                    // the constructor; without the factory connectionString stays null and the
                    // check below returns the configuration error.
                    var database = _getDatabaseFunc();
                    var repository = new EtlDatasourceRepository(database);
                    var connectionInfo = repository.GetConnectionInfo(project.DataSourceName);
                    connectionString = connectionInfo.connectionString;
                    dataSourceType = connectionInfo.connectorType;
                }
                catch (Exception ex)
                {
                    // A failed lookup ends the build here, naming the datasource in the message.
                    return $"Error: Could not get connection info for datasource '{project.DataSourceName}': {ex.Message}";
                }
            }

            // Only the connection string is tested; dataSourceType is passed on as found.
            if (string.IsNullOrEmpty(connectionString))
                return "Error: No database connection configured. Use configure_project_datasource to set up the connection, or configure a named datasource in the Data Designer application.";

            // These lists are filled by the event handlers during the run; progressMessages feeds
            // the Build log section of the report.
            var progressMessages = new List<string>();
            var errorMessages = new List<string>();

            try
            {
                // Create a transform project helper
                var projectHelper = new Engine.TranformData.TransformProjectHelper(
                    _context.ProjectHelper.CurrentProjectDirectoryPath,
                    dataSourceType,
                    connectionString);

                // Capture progress
                projectHelper.Progress += (message) => progressMessages.Add(message);
                // Handlers are attached before RunTransformAsync so messages raised during the run
                // are captured; file progress is tagged with [File] to tell it apart in the log.
                projectHelper.FileProgress += (message) => progressMessages.Add($"[File] {message}");
                projectHelper.ErrorOccurred += (message) => errorMessages.Add(message);

                // Run the transform
                var result = await projectHelper.RunTransformAsync(false, "Agent");

                // Build summary
                var sb = new StringBuilder();

                // The outcome header reflects result.Success; the script counts printed below are
                // the file counts gathered before the run.
                if (result.Success)
                {
                    sb.AppendLine("BUILD SUCCESSFUL");
                    sb.AppendLine();
                }
                else
                {
                    sb.AppendLine("BUILD FAILED");
                    sb.AppendLine();
                }

                sb.AppendLine($"Scripts processed:");
                sb.AppendLine($"  - CaseAttribute scripts: {caseFiles.Count}");
                sb.AppendLine($"  - Activity scripts: {activityFiles.Count}");
                sb.AppendLine();

                // At most 20 errors are listed; with 73 errors the report shows 20 and then ...
                // and 53 more errors.
                if (result.ErrorMessageList.Count > 0)
                {
                    sb.AppendLine("ERRORS:");
                    foreach (var error in result.ErrorMessageList.Take(20))
                    {
                        sb.AppendLine($"  - {error}");
                    }
                    // The overflow line points to Build/TransformOutput.txt, which
                    // read_build_output parses.
                    if (result.ErrorMessageList.Count > 20)
                    {
                        sb.AppendLine($"  - ... and {result.ErrorMessageList.Count - 20} more errors (see Build/TransformOutput.txt)");
                    }
                    sb.AppendLine();
                }

                // Save warnings to file instead of including them in the output
                if (result.WarningMessageList.Count > 0)
                {
                    // Warnings are only counted in the report; their full text goes to
                    // Build/BuildWarnings.txt so a long warning list does not crowd the agent's
                    // output.
                    sb.AppendLine($"WARNINGS: {result.WarningMessageList.Count} warnings (see Build/BuildWarnings.txt for details)");
                    sb.AppendLine();

                    // Save warnings to BuildWarnings.txt
                    try
                    {
                        var buildDir = _context.ProjectHelper.BuildDirectory;
                        // The Build directory is created if needed before writing.
                        if (!buildDir.Exists)
                            buildDir.Create();

                        var warningsPath = Path.Combine(buildDir.FullName, "BuildWarnings.txt");
                        // Any failure while writing the warnings file is swallowed by the empty
                        // catch, so it cannot turn a finished build into an error result.
                        File.WriteAllLines(warningsPath, result.WarningMessageList);
                    }
                    catch
                    {
                        // Don't fail if we can't write warnings file
                    }
                }

                // Statistics need both a successful result and an event log; RowCount of the event
                // table gives total events and of the case table the number of cases.
                if (result.Success && result.EventLog != null)
                {
                    sb.AppendLine("Event Log Statistics:");
                    sb.AppendLine($"  - Total events: {result.EventLog.EventTable.RowCount}");
                    sb.AppendLine($"  - Unique cases: {result.EventLog.CaseTable.RowCount}");

                    // A null ActivityNames becomes an empty array, which skips the activity
                    // section; otherwise at most 20 names are shown, so 25 names print 20 plus ...
                    // and 5 more.
                    var activityNames = result.EventLog.ActivityNames ?? Array.Empty<string>();
                    if (activityNames.Length > 0)
                    {
                        sb.AppendLine($"  - Activity types: {activityNames.Length}");
                        sb.AppendLine();
                        sb.AppendLine("Activities found:");
                        foreach (var activity in activityNames.Take(20))
                        {
                            sb.AppendLine($"  - {activity}");
                        }
                        if (activityNames.Length > 20)
                        {
                            sb.AppendLine($"  ... and {activityNames.Length - 20} more");
                        }
                    }
                }

                // The captured build log is capped at 50 lines, with the remainder given as a
                // count.
                if (progressMessages.Count > 0)
                {
                    sb.AppendLine();
                    sb.AppendLine("Build log:");
                    foreach (var message in progressMessages.Take(50))
                    {
                        sb.AppendLine($"  {message}");
                    }
                    if (progressMessages.Count > 50)
                    {
                        sb.AppendLine($"  ... and {progressMessages.Count - 50} more messages");
                    }
                }

                return sb.ToString();
            }
            catch (Exception ex)
            {
                // Unlike the other functions, the build error includes the stack trace along with
                // the message.
                return $"Error during build: {ex.Message}\n\nStack trace: {ex.StackTrace}";
            }
        }

    /// <summary>
    /// Uploads the built event log to one of the project's target datasets and reports the outcome.
    /// The target is matched by name ignoring case or defaults to the first; the engine-built file
    /// is preferred over the Python-built one; a newly returned dataset ID is written back to the
    /// project configuration.
    /// </summary>
    [KernelFunction("push_event_log")]
    [Description("Push the built event log to a configured target dataset in valdetor Studio. The project must have been built first using build_event_log. Uses the first configured target dataset unless a target name is specified. Returns the result of the push operation including any errors.")]
    public string PushEventLog(
        [Description("Optional target dataset name. If not specified, uses the first configured target.")] string targetName = null)
    {
        if (_context.ProjectHelper == null)
            return "Error: No project is currently open.";

        var project = _context.ProjectHelper.GetTransformProject();
        if (project == null)
            return "Error: Could not load project configuration.";

        // With no targets configured there is nothing to push to, so this is checked before any
        // file or connection work.
        if (project.TargetDatasets.Count == 0)
            return "Error: No target datasets configured. Configure a target dataset in the project first.";

        // Find the target dataset
        TargetDataset targetDataset = null;
        if (!string.IsNullOrEmpty(targetName))
        {
            // Names are compared ignoring case; on no match the error lists the non-empty target
            // names so the agent can retry with a valid one.
            targetDataset = project.TargetDatasets.FirstOrDefault(t =>
                string.Equals(t.TargetName, targetName, StringComparison.OrdinalIgnoreCase));
            if (targetDataset == null)
            {
                var names = string.Join(", ", project.TargetDatasets.Where(t => !string.IsNullOrEmpty(t.TargetName)).Select(t => t.TargetName));
                return $"Error: Target dataset '{targetName}' not found. Available targets: {names}";
            }
        }
        else
        {
            // With no name given the first configured target is used; the count check above
            // guarantees there is one.
            targetDataset = project.TargetDatasets[0];
        }

        // Check if build output exists
        var eventLogPath = Path.Combine(_context.ProjectHelper.BuildDirectory.FullName, "event_log.mzz");
        // Two build outputs are looked for: event_log.mzz in the Build folder and event_log.csv in
        // the Python folder.
        var pythonDataPath = Path.Combine(_context.ProjectHelper.PythonDirectory.FullName, "event_log.csv");

        bool hasOutput = File.Exists(eventLogPath);
        bool hasPythonData = File.Exists(pythonDataPath);

        // At least one of the two outputs must exist before any connection is resolved.
        if (!hasOutput && !hasPythonData)
            return "Error: No build output found. Run build_event_log first to create the event log.";

        try
        {
            // Get connection info - prefer project's stored connection, fallback to named datasource
            string connectionString = null;
            string dataSourceType = null;

            // Same connection choice as BuildEventLog, but here a lookup failure is caught by the
            // surrounding try and reported as Error during push; if neither source applies, null
            // connection values are passed to the helper.
            if (!string.IsNullOrEmpty(project.ConnectionString) && !string.IsNullOrEmpty(project.DataSourceType))
            {
                connectionString = project.ConnectionString;
                dataSourceType = project.DataSourceType;
            }
            else if (!string.IsNullOrEmpty(project.DataSourceName) && _getDatabaseFunc != null)
            {
                var database = _getDatabaseFunc();
                var repository = new EtlDatasourceRepository(database);
                var connectionInfo = repository.GetConnectionInfo(project.DataSourceName);
                connectionString = connectionInfo.connectionString;
                dataSourceType = connectionInfo.connectorType;
            }

            // Create a transform project helper
            var projectHelper = new Engine.TranformData.TransformProjectHelper(
                _context.ProjectHelper.CurrentProjectDirectoryPath,
                dataSourceType,
                connectionString);

            // A fresh TransformResult collects the success flag, errors and output text from
            // whichever push method runs.
            var transformResult = new TransformResult();

            // Determine which file to push
            Guid? pushedDatasetId;
            // When both files exist the event_log.mzz file wins; the CSV push takes no path
            // argument.
            if (hasOutput)
            {
                // Push the Engine-built event_log.mzz
                pushedDatasetId = projectHelper.PushDatasetToServer(eventLogPath, targetDataset, transformResult);
            }
            else
            {
                // Push the Python-built event_log.csv
                pushedDatasetId = projectHelper.PushPythonDatasetToServer(targetDataset, transformResult);
            }

            var sb = new StringBuilder();

            if (transformResult.Success)
            {
                sb.AppendLine("PUSH SUCCESSFUL");

                // Only a present, non-empty GUID is stored: it becomes the target's DatasetId
                // before the project is saved.
                if (pushedDatasetId.HasValue && pushedDatasetId.Value != Guid.Empty)
                {
                    sb.AppendLine($"New dataset created with ID: {pushedDatasetId.Value}");

                    // Save the new DatasetId back to the project file
                    targetDataset.DatasetId = pushedDatasetId.Value;
                    // Saving writes the whole project configuration, including the updated target,
                    // so later pushes see the new ID.
                    _context.ProjectHelper.SaveProject(project);
                    sb.AppendLine("Project file updated with new dataset ID.");
                }
            }
            else
            {
                // On failure each error from the result is listed; the result's output text is
                // appended after either outcome.
                sb.AppendLine("PUSH FAILED");
                foreach (var error in transformResult.ErrorMessageList)
                {
                    sb.AppendLine($"  - {error}");
                }
            }

            sb.AppendLine();
            sb.AppendLine(transformResult.GetOutputText());

            return sb.ToString();
        }
        catch (Exception ex)
        {
            return $"Error during push: {ex.Message}";
        }
    }

    /// <summary>
    /// Reads Build/TransformOutput.txt under the project folder and returns a Markdown summary:
    /// lines sorted into errors and warnings by keyword, followed by the first 200 raw lines of the
    /// log.
    /// </summary>
    [KernelFunction("read_build_output")]
    [Description("Read the build output log from the last build_event_log execution. This shows detailed validation results including which queries passed or failed, CaseId matching, ActivityName/ActivityTime validation, and any errors. Use this to diagnose build failures and understand what needs to be fixed.")]
    public string ReadBuildOutput()
    {
        if (_context.ProjectHelper == null)
            return "Error: No project is currently open.";

        try
        {
            // The path is built from CurrentProjectDirectoryPath plus Build rather than from
            // BuildDirectory.
            var buildDir = Path.Combine(_context.ProjectHelper.CurrentProjectDirectoryPath, "Build");
            var outputFile = Path.Combine(buildDir, "TransformOutput.txt");

            if (!File.Exists(outputFile))
                return "No build output found. Run build_event_log first to generate the output.";

            var content = File.ReadAllText(outputFile);
            if (string.IsNullOrWhiteSpace(content))
                return "Build output file exists but is empty. Run build_event_log to generate output.";

            // Splitting on \n alone leaves a trailing \r on CRLF lines; classification trims them,
            // while the raw log section prints them untrimmed.
            var lines = content.Split('\n');

            // Extract key information
            var errorLines = new List<string>();
            var warningLines = new List<string>();
            var checkingLines = new List<string>();

            foreach (var line in lines)
            {
                var trimmed = line.Trim();
                if (string.IsNullOrEmpty(trimmed)) continue;

                // Checks run in order, so a line containing both Error and Warning counts only as
                // an error. The tests ignore case, so a line such as CaseId match: false is also
                // classed as an error.
                if (trimmed.Contains("Error", StringComparison.OrdinalIgnoreCase) ||
                    trimmed.Contains("FAILED", StringComparison.OrdinalIgnoreCase) ||
                    trimmed.Contains("FALSE", StringComparison.OrdinalIgnoreCase))
                {
                    errorLines.Add(trimmed);
                }
                else if (trimmed.Contains("Warning", StringComparison.OrdinalIgnoreCase))
                {
                    warningLines.Add(trimmed);
                }
                else if (trimmed.Contains("Checking", StringComparison.OrdinalIgnoreCase))
                {
                    checkingLines.Add(trimmed);
                }
            }

            var sb = new StringBuilder();
            sb.AppendLine("## Build Output Analysis");
            sb.AppendLine();

            // Errors are capped at 20 and warnings at 10, each followed by a count of the rest.
            if (errorLines.Count > 0)
            {
                sb.AppendLine($"### ERRORS FOUND ({errorLines.Count})");
                sb.AppendLine();
                sb.AppendLine("These issues must be fixed:");
                sb.AppendLine();
                foreach (var error in errorLines.Take(20))
                {
                    sb.AppendLine($"- {error}");
                }
                if (errorLines.Count > 20)
                {
                    sb.AppendLine($"- ... and {errorLines.Count - 20} more errors");
                }
                sb.AppendLine();
            }

            if (warningLines.Count > 0)
            {
                sb.AppendLine($"### Warnings ({warningLines.Count})");
                sb.AppendLine();
                foreach (var warning in warningLines.Take(10))
                {
                    sb.AppendLine($"- {warning}");
                }
                if (warningLines.Count > 10)
                {
                    sb.AppendLine($"- ... and {warningLines.Count - 10} more warnings");
                }
                sb.AppendLine();
            }

            sb.AppendLine("### Build Log (first 200 lines)");
            sb.AppendLine();
            sb.AppendLine("```");
            // The raw log is cut at 200 entries of the split array, blank lines included; a
            // 250-line log prints 200 lines and then a truncation note for the other 50.
            foreach (var line in lines.Take(200))
            {
                sb.AppendLine(line);
            }
            if (lines.Length > 200)
            {
                sb.AppendLine($"... truncated ({lines.Length - 200} more lines in Build/TransformOutput.txt)");
            }
            sb.AppendLine("```");

            return sb.ToString();
        }
        catch (Exception ex)
        {
            return $"Error reading build output: {ex.Message}";
        }
    }

    /// <summary>
    /// Words that CheckForUnbracketedReservedWords searches for. The set ignores case, so one
    /// lowercase entry covers every casing, and a word listed twice is stored once. Each entry is
    /// pasted into a regex unescaped, so entries must stay plain letters.
    /// </summary>
    private static readonly HashSet<string> SqlReservedWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "transaction", "order", "user", "index", "table", "column", "group", "key",
        "select", "insert", "update", "delete", "create", "drop", "where", "from",
        "join", "on", "and", "or", "not", "null", "in", "like", "between", "exists",
        "case", "when", "then", "else", "end", "as", "by", "having", "distinct", "all",
        "any", "some", "union", "except", "intersect", "into", "values", "set", "default",
        "check", "primary", "foreign", "references", "unique", "constraint", "alter",
        "add", "modify", "rename", "truncate", "grant", "revoke", "commit", "rollback",
        "begin", "end", "if", "while", "for", "return", "function", "procedure", "trigger",
        "view", "database", "schema", "date", "time", "timestamp", "datetime", "year",
        "month", "day", "hour", "minute", "second"
    };

    /// <summary>
    /// Overwrites Documentation/ProcessMiningPlan.md with the given Markdown on every call; nothing
    /// is merged with earlier content.
    /// </summary>
    [KernelFunction("write_planning_document")]
    [Description("Write or update the Process Mining Plan document in the project's Documentation folder. This document captures the ETL strategy and decisions.")]
    public string WritePlanningDocument(
        [Description("The markdown content for the planning document")] string content)
    {
        if (_context.ProjectHelper == null)
            return "Error: No project is currently open.";

        try
        {
            var docsDir = _context.ProjectHelper.DocumentationDirectory;
            var filePath = Path.Combine(docsDir.FullName, "ProcessMiningPlan.md");

            // The Documentation folder is not created here; if it is missing WriteAllText throws
            // and the catch returns the error text.
            File.WriteAllText(filePath, content);

            _context.NotifyFileChanged(filePath);

            return $"Successfully saved Process Mining Plan to: {GetRelativePath(filePath)}";
        }
        catch (Exception ex)
        {
            return $"Error saving planning document: {ex.Message}";
        }
    }

    /// <summary>
    /// Returns the plan written by WritePlanningDocument, prefixed with a title line.
    /// </summary>
    [KernelFunction("read_planning_document")]
    [Description("Read the Process Mining Plan document from the project's Documentation folder.")]
    public string ReadPlanningDocument()
    {
        if (_context.ProjectHelper == null)
            return "Error: No project is currently open.";

        try
        {
            var docsDir = _context.ProjectHelper.DocumentationDirectory;
            var filePath = Path.Combine(docsDir.FullName, "ProcessMiningPlan.md");

            // A missing plan is not an error; the reply points the agent to
            // write_planning_document.
            if (!File.Exists(filePath))
                return "No Process Mining Plan document found. Use write_planning_document to create one.";

            var content = File.ReadAllText(filePath);
            return $"Process Mining Plan:\n\n{content}";
        }
        catch (Exception ex)
        {
            return $"Error reading planning document: {ex.Message}";
        }
    }

    /// <summary>
    /// Appends a timestamped entry for one source to Documentation/ResearchLinks.md, creating the
    /// file with a header on first use.
    /// </summary>
    [KernelFunction("save_research_link")]
    [Description("Save a research link or finding to the project's Documentation/ResearchLinks.md file. Call this after every search_web result to build a reference of sources used. Also use for grep_tables findings worth remembering.")]
    public string SaveResearchLink(
        [Description("The URL or source (e.g., 'https://docs.microsoft.com/...' or 'grep_tables(sales)')")] string source,
        [Description("Brief description of what was found (e.g., 'Dynamics AX O2C tables: SALESTABLE, SALESLINE, CUSTINVOICEJOUR')")] string finding)
    {
        if (_context.ProjectHelper == null)
            return "Error: No project is currently open.";

        // Both arguments must be non-blank; either one missing rejects the call before any file
        // access.
        if (string.IsNullOrWhiteSpace(source) || string.IsNullOrWhiteSpace(finding))
            return "Error: Both source and finding are required.";

        try
        {
            var docsDir = _context.ProjectHelper.DocumentationDirectory;
            var filePath = Path.Combine(docsDir.FullName, "ResearchLinks.md");

            if (!File.Exists(filePath))
            {
                // On first use the context is notified once for the header and again after the
                // entry is appended.
                File.WriteAllText(filePath, "# Research Links\n\nResearch findings and references collected during project setup.\n\n---\n\n");
                _context.NotifyFileChanged(filePath);
            }

            // Local time is used; each entry is a level-three heading holding the bracketed
            // timestamp and the source, then the finding and a --- separator.
            var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            var entry = $"### [{timestamp}] {source}\n\n{finding}\n\n---\n\n";

            // Entries are only appended, so earlier findings are kept in call order.
            File.AppendAllText(filePath, entry);
            _context.NotifyFileChanged(filePath);

            return $"Research link saved to {GetRelativePath(filePath)}";
        }
        catch (Exception ex)
        {
            return $"Error saving research link: {ex.Message}";
        }
    }

    /// <summary>
    /// Writes Documentation/SystemDetection.md from scratch on each call, so only the latest
    /// detection is kept. Three fields are required; the process type and warnings are optional,
    /// and a recognized system name adds a guidance section with example SQL.
    /// </summary>
    [KernelFunction("log_system_detection")]
    [Description("Log the detected source system. Call this after identifying the ERP system to document your finding. Creates Documentation/SystemDetection.md with system-specific guidance.")]
    public string LogSystemDetection(
        [Description("Detected system name: NetSuite, SAP, Oracle, Dynamics, Unknown")] string systemName,
        [Description("Confidence: HIGH (user confirmed), MEDIUM (detected from schema), LOW (guessing)")] string confidence,
        [Description("How the system was identified (e.g., 'User confirmed', 'Detected transaction/entity/customer tables', 'Schema pattern matching')")] string detectionMethod,
        [Description("The business process being analyzed (e.g., 'Order-to-Cash', 'Purchase-to-Pay'). Leave empty if not yet determined -- process selection happens in a later gate.")] string processType = null,
        [Description("Any warnings or caveats about the detection")] string warnings = null)
    {
        if (_context.ProjectHelper == null)
            return "Error: No project is currently open.";

        // The three required fields are checked in order, and the first blank one decides the
        // error message.
        if (string.IsNullOrWhiteSpace(systemName))
            return "Error: systemName cannot be empty.";

        if (string.IsNullOrWhiteSpace(confidence))
            return "Error: confidence cannot be empty. Use 'HIGH', 'MEDIUM', or 'LOW'.";

        if (string.IsNullOrWhiteSpace(detectionMethod))
            return "Error: detectionMethod cannot be empty.";

        try
        {
            var docsDir = _context.ProjectHelper.DocumentationDirectory;
            var filePath = Path.Combine(docsDir.FullName, "SystemDetection.md");

            var content = new StringBuilder();
            content.AppendLine("# Source System Detection");
            content.AppendLine();
            content.AppendLine($"**System:** {systemName}");
            content.AppendLine($"**Confidence:** {confidence}");
            // A blank processType is shown as Not yet determined, both in the file and in the
            // returned summary.
            content.AppendLine($"**Process Type:** {(string.IsNullOrWhiteSpace(processType) ? "Not yet determined" : processType)}");
            content.AppendLine($"**Detection Method:** {detectionMethod}");
            content.AppendLine($"**Detected At:** {DateTime.Now:yyyy-MM-dd HH:mm:ss}");

            // Warnings are tested with IsNullOrEmpty, so whitespace-only warnings still produce
            // the Warnings section.
            if (!string.IsNullOrEmpty(warnings))
            {
                content.AppendLine();
                content.AppendLine("**Warnings:**");
                content.AppendLine(warnings);
            }

            // Add system-specific guidance
            var systemLower = systemName.ToLower().Trim();
            // The system name is lower-cased and trimmed before an exact comparison, so names
            // matching the literals below in any casing add guidance; any other name gets the
            // header fields only.
            if (systemLower == "netsuite")
            {
                content.AppendLine();
                content.AppendLine("## NetSuite-Specific Reminders");
                content.AppendLine();
                content.AppendLine("**CRITICAL: The `transaction` table contains MULTIPLE record types.**");
                content.AppendLine();
                content.AppendLine("You MUST add a WHERE clause to filter by `type` in ALL queries.");
                content.AppendLine();
                content.AppendLine("### Transaction Types by Process");
                content.AppendLine();
                content.AppendLine("| Process | Type Values |");
                content.AppendLine("|---------|-------------|");
                content.AppendLine("| Order-to-Cash (O2C) | `SalesOrd`, `ItemShip`, `CustInvc`, `CashSale`, `Deposit` |");
                content.AppendLine("| Purchase-to-Pay (P2P) | `PurchOrd`, `ItemRcpt`, `VendBill`, `Check` |");
                content.AppendLine("| Quote-to-Order | `Estimate`, `SalesOrd` |");
                content.AppendLine();

                // A null processType becomes an empty string, which matches neither process branch
                // and leaves only the transaction-type table.
                var processLower = processType?.ToLower() ?? "";
                // && binds tighter than ||, so this reads (order and cash) or o2c: Order-to-Cash
                // matches through the first part and O2C through the second.
                if (processLower.Contains("order") && processLower.Contains("cash") || processLower.Contains("o2c"))
                {
                    content.AppendLine("### Required WHERE Clause for Order-to-Cash");
                    content.AppendLine();
                    content.AppendLine("**Case Attributes query:**");
                    content.AppendLine("```sql");
                    content.AppendLine("SELECT CAST([transaction].[id] AS TEXT) AS [CaseId], ...");
                    content.AppendLine("FROM [transaction]");
                    content.AppendLine("WHERE [transaction].[type] = 'SalesOrd'");
                    content.AppendLine("```");
                    content.AppendLine();
                    content.AppendLine("**Activity queries from transaction table:**");
                    content.AppendLine("```sql");
                    content.AppendLine("SELECT CAST([transaction].[id] AS TEXT) AS [CaseId], ...");
                    content.AppendLine("FROM [transaction]");
                    content.AppendLine("WHERE [transaction].[type] = 'SalesOrd'");
                    content.AppendLine("  AND [transaction].[createddate] IS NOT NULL");
                    content.AppendLine("```");
                    content.AppendLine();
                    content.AppendLine("**Activity queries from related tables (e.g., transactionhistory):**");
                    content.AppendLine("```sql");
                    content.AppendLine("SELECT CAST([transaction].[id] AS TEXT) AS [CaseId], ...");
                    content.AppendLine("FROM [transactionhistory]");
                    content.AppendLine("INNER JOIN [transaction] ON [transaction].[id] = [transactionhistory].[transaction]");
                    content.AppendLine("WHERE [transaction].[type] = 'SalesOrd'");
                    content.AppendLine("  AND [transactionhistory].[datetime] IS NOT NULL");
                    content.AppendLine("```");
                }
                else if (processLower.Contains("purchase") || processLower.Contains("p2p") || processLower.Contains("procure"))
                {
                    // Reached for any process containing purchase, p2p or procure, such as
                    // Procure-to-Pay, once the order-to-cash test has failed.
                    content.AppendLine("### Required WHERE Clause for Purchase-to-Pay");
                    content.AppendLine();
                    content.AppendLine("**Case Attributes query:**");
                    content.AppendLine("```sql");
                    content.AppendLine("SELECT CAST([transaction].[id] AS TEXT) AS [CaseId], ...");
                    content.AppendLine("FROM [transaction]");
                    content.AppendLine("WHERE [transaction].[type] = 'PurchOrd'");
                    content.AppendLine("```");
                    content.AppendLine();
                    content.AppendLine("**Activity queries must include the same filter:**");
                    content.AppendLine("```sql");
                    content.AppendLine("WHERE [transaction].[type] = 'PurchOrd'");
                    content.AppendLine("```");
                }
            }
            else if (systemLower == "sap")
            {
                // This branch ignores processType and always emits the same reminders and example
                // clause.
                content.AppendLine();
                content.AppendLine("## SAP-Specific Reminders");
                content.AppendLine();
                content.AppendLine("- SAP uses separate tables per document type");
                content.AppendLine("- May need MANDT (client) filter if multi-client");
                content.AppendLine("- May need company code (BUKRS) or sales org (VKORG) filter");
                content.AppendLine();
                content.AppendLine("### Example WHERE Clause");
                content.AppendLine("```sql");
                content.AppendLine("WHERE [VBAK].[MANDT] = '100'");
                content.AppendLine("  AND [VBAK].[VKORG] = '1000'");
                content.AppendLine("```");
            }
            else if (systemLower == "unknown" || systemLower == "custom")
            {
                // Unknown and custom share the generic checklist for finding record-type columns.
                content.AppendLine();
                content.AppendLine("## Unknown System Reminders");
                content.AppendLine();
                content.AppendLine("Since the system is unknown:");
                content.AppendLine("1. Check for 'type', 'recordtype', 'doctype', or 'category' columns");
                content.AppendLine("2. Preview data to understand what record types exist");
                content.AppendLine("3. Ask user which record types should be included");
                content.AppendLine("4. Document any filters applied");
            }

            // The file is written only after the whole text is built, replacing any earlier
            // detection.
            File.WriteAllText(filePath, content.ToString());
            _context.NotifyFileChanged(filePath);

            return $"System detection logged to Documentation/SystemDetection.md:\n- System: {systemName}\n- Confidence: {confidence}\n- Process: {(string.IsNullOrWhiteSpace(processType) ? "Not yet determined" : processType)}";
        }
        catch (Exception ex)
        {
            return $"Error logging system detection: {ex.Message}";
        }
    }

    /// <summary>
    /// Appends a timestamped, category-headed entry to Documentation/InvestigationLog.md, creating
    /// the file with a header first when it is missing.
    /// </summary>
    [KernelFunction("append_investigation_log")]
    [Description("Append an entry to the investigation log. Use this to track your exploration steps, findings, and decisions throughout the ETL process.")]
    public string AppendInvestigationLog(
        [Description("Category: 'exploration' for discovering data, 'decision' for choices made, 'validation' for test results, 'note' for general observations")] string category,
        [Description("Description of what was found, decided, or observed")] string message)
    {
        if (_context.ProjectHelper == null)
            return "Error: No project is currently open.";

        if (string.IsNullOrWhiteSpace(category))
            return "Error: category cannot be empty. Use 'exploration', 'decision', 'validation', or 'note'.";

        if (string.IsNullOrWhiteSpace(message))
            return "Error: message cannot be empty.";

        try
        {
            var docsDir = _context.ProjectHelper.DocumentationDirectory;
            var filePath = Path.Combine(docsDir.FullName, "InvestigationLog.md");

            // Format the log entry
            var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // The category is upper-cased in the heading, and the entry starts with a newline so
            // it stays apart from the previous one.
            var logEntry = $"\n### [{timestamp}] {category.ToUpper()}\n{message}\n";

            // Create file with header if it doesn't exist
            if (!File.Exists(filePath))
            {
                var header = "# Investigation Log\n\nThis log tracks the agent's exploration and decision-making process.\n";
                // The header is written once; later calls only append.
                File.WriteAllText(filePath, header);
            }

            // Append the log entry
            File.AppendAllText(filePath, logEntry);

            _context.NotifyFileChanged(filePath);

            // The reply echoes at most 50 characters of the message: an 80-character message
            // returns its first 50 characters plus an ellipsis.
            var shortMessage = message.Length > 50 ? message.Substring(0, 50) + "..." : message;
            return $"Logged to InvestigationLog.md: [{category.ToUpper()}] {shortMessage}";
        }
        catch (Exception ex)
        {
            return $"Error appending to investigation log: {ex.Message}";
        }
    }

    /// <summary>
    /// Appends one row to the Markdown table in Documentation/ActivityDecisions.md, recording a
    /// candidate activity, its coverage and an INCLUDE or EXCLUDE decision;
    /// GenerateWalkthroughReport later counts these rows.
    /// </summary>
    [KernelFunction("log_activity_decision")]
    [Description("Log a decision about whether to include an activity. You MUST call this for EVERY potential activity found during exploration to create a complete record of what was considered.")]
    public string LogActivityDecision(
        [Description("Table and column name (e.g., 'transaction.createddate' or 'salesorder.approveddate')")] string sourceColumn,
        [Description("The proposed business-friendly activity name (e.g., 'Order Created', 'Invoice Approved')")] string activityName,
        [Description("Data coverage percentage (0-100). Use get_datetime_column_stats to get this value.")] int coveragePercent,
        [Description("Your decision: 'INCLUDE' to create a query for this activity, or 'EXCLUDE' to skip it")] string decision,
        [Description("Explanation of why this activity should be included or excluded")] string reason)
    {
        if (_context.ProjectHelper == null)
            return "Error: No project is currently open.";

        if (string.IsNullOrWhiteSpace(sourceColumn))
            return "Error: sourceColumn cannot be empty.";

        if (string.IsNullOrWhiteSpace(activityName))
            return "Error: activityName cannot be empty.";

        // Decision is upper-cased and trimmed, so ' include ' is accepted as INCLUDE; a null
        // decision stays null and fails the check.
        var normalizedDecision = decision?.ToUpper()?.Trim();
        if (normalizedDecision != "INCLUDE" && normalizedDecision != "EXCLUDE")
            return "Error: decision must be 'INCLUDE' or 'EXCLUDE'.";

        if (string.IsNullOrWhiteSpace(reason))
            return "Error: reason cannot be empty. Explain why this activity should be included or excluded.";

        try
        {
            var docsDir = _context.ProjectHelper.DocumentationDirectory;
            var filePath = Path.Combine(docsDir.FullName, "ActivityDecisions.md");

            // Create file with table header if it doesn't exist
            if (!File.Exists(filePath))
            {
                var header = "# Activity Decisions\r\n\r\nThis document records all potential activities discovered and the decisions made about each one.\r\n\r\n" +
                            "| Source Column | Activity Name | Coverage | Decision | Reason |\r\n" +
                            "|---------------|---------------|----------|----------|--------|\r\n";
                // The header, column row and separator are written only when the file is new, so
                // every later call adds rows under the same table.
                File.WriteAllText(filePath, header);
            }

            // Escape any pipe characters in the reason to prevent table breaking
            var escapedReason = reason.Replace("|", "\\|").Replace("\n", " ").Replace("\r", "");

            // Format the table row
            var row = $"| {sourceColumn} | {activityName} | {coveragePercent}% | {normalizedDecision} | {escapedReason} |\n";

            // Append the row
            File.AppendAllText(filePath, row);

            // The reason in the appended row has been escaped: a|b, then a CRLF line break, then c
            // becomes a\|b c, keeping the row on one line. Coverage is written as given, so 87
            // appears as 87%.
            _context.NotifyFileChanged(filePath);

            return $"Logged activity decision: {activityName} -> {normalizedDecision} (Coverage: {coveragePercent}%)";
        }
        catch (Exception ex)
        {
            return $"Error logging activity decision: {ex.Message}";
        }
    }

    /// <summary>
    /// Builds Documentation/WalkthroughReport.md from the current state: project name and data
    /// source, sorted CaseAttribute and Activity script names, a decision summary from
    /// ActivityDecisions.md, and pointers to the plan and investigation log when those files exist.
    /// The report is regenerated in full on each call.
    /// </summary>
    [KernelFunction("generate_walkthrough_report")]
    [Description("Generate a final walkthrough report summarizing all work done. Call this AFTER all queries are created and validated to provide the user with a complete summary.")]
    public string GenerateWalkthroughReport()
    {
        if (_context.ProjectHelper == null)
            return "Error: No project is currently open.";

        try
        {
            var docsDir = _context.ProjectHelper.DocumentationDirectory;
            var filePath = Path.Combine(docsDir.FullName, "WalkthroughReport.md");
            var sb = new StringBuilder();

            // Header with timestamp
            sb.AppendLine("# ETL Walkthrough Report");
            sb.AppendLine();
            sb.AppendLine($"Generated: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            sb.AppendLine();

            // Project info
            sb.AppendLine("## Project Information");
            sb.AppendLine();
            sb.AppendLine($"- **Project:** {_context.ProjectHelper.ProjectDirectoryInfo.Name}");

            var projectConfig = _context.ProjectHelper.GetTransformProject();
            // The data source line is written only when the configuration loads and names one.
            if (projectConfig != null && !string.IsNullOrEmpty(projectConfig.DataSourceName))
            {
                sb.AppendLine($"- **Data Source:** {projectConfig.DataSourceName}");
            }
            sb.AppendLine();

            // List Case Attributes
            sb.AppendLine("## Case Attributes");
            sb.AppendLine();
            var caseDir = _context.ProjectHelper.CaseAttributesDirectory;
            // Folders are read directly through their DirectoryInfo, so a missing folder is
            // reported in the text instead of throwing.
            if (caseDir.Exists)
            {
                var caseFiles = caseDir.GetFiles("*.sql");
                if (caseFiles.Length > 0)
                {
                    foreach (var file in caseFiles.OrderBy(f => f.Name))
                    {
                        sb.AppendLine($"- {file.Name}");
                    }
                }
                else
                {
                    sb.AppendLine("*No case attribute scripts found.*");
                }
            }
            else
            {
                sb.AppendLine("*CaseAttributes folder does not exist.*");
            }
            sb.AppendLine();

            // List Activities
            sb.AppendLine("## Activities Created");
            sb.AppendLine();
            var activitiesDir = _context.ProjectHelper.ActivitiesDirectory;
            if (activitiesDir.Exists)
            {
                var activityFiles = activitiesDir.GetFiles("*.sql");
                if (activityFiles.Length > 0)
                {
                    foreach (var file in activityFiles.OrderBy(f => f.Name))
                    {
                        sb.AppendLine($"- {file.Name}");
                    }
                }
                else
                {
                    sb.AppendLine("*No activity scripts found.*");
                }
            }
            else
            {
                sb.AppendLine("*Activities folder does not exist.*");
            }
            sb.AppendLine();

            // Activity Decision Summary
            var decisionsPath = Path.Combine(docsDir.FullName, "ActivityDecisions.md");
            if (File.Exists(decisionsPath))
            {
                sb.AppendLine("## Activity Decision Summary");
                sb.AppendLine();

                var decisionsContent = File.ReadAllText(decisionsPath);
                // The counts below depend on the exact row format written by LogActivityDecision,
                // where the decision cell appears as | INCLUDE | or | EXCLUDE |; changing that
                // format changes these counts.
                var lines = decisionsContent.Split('\n');

                // Count decisions
                int includes = lines.Count(l => l.Contains("| INCLUDE |"));
                int excludes = lines.Count(l => l.Contains("| EXCLUDE |"));

                sb.AppendLine($"- **Activities Included:** {includes}");
                sb.AppendLine($"- **Activities Excluded:** {excludes}");
                sb.AppendLine();

                // Include the full decisions table
                sb.AppendLine("### Full Decision Log");
                sb.AppendLine();
                // The decisions file is copied in whole, header included, beneath the summary.
                sb.AppendLine(decisionsContent);
            }

            // Reference to other documentation
            var planPath = Path.Combine(docsDir.FullName, "ProcessMiningPlan.md");
            // Planning and investigation documents are only referenced by name, not copied into
            // the report.
            if (File.Exists(planPath))
            {
                sb.AppendLine("## Planning Document");
                sb.AppendLine();
                sb.AppendLine("See `ProcessMiningPlan.md` for the detailed planning document.");
                sb.AppendLine();
            }

            var logPath = Path.Combine(docsDir.FullName, "InvestigationLog.md");
            if (File.Exists(logPath))
            {
                sb.AppendLine("## Investigation Log");
                sb.AppendLine();
                sb.AppendLine("See `InvestigationLog.md` for the complete exploration and decision-making log.");
                sb.AppendLine();
            }

            // Next steps
            sb.AppendLine("## Next Steps");
            sb.AppendLine();
            sb.AppendLine("1. Review the activity decisions above");
            sb.AppendLine("2. Run `build_event_log` to compile the event log");
            sb.AppendLine("3. Validate the results in cyraNex");
            sb.AppendLine("4. Add additional activities if needed");
            sb.AppendLine();

            // Write the report
            File.WriteAllText(filePath, sb.ToString());

            _context.NotifyFileChanged(filePath);

            // The reply lists the report's sections in fixed wording, whether or not the optional
            // sections were written.
            return $"Walkthrough report generated: {GetRelativePath(filePath)}\n\n" +
                   "The report includes:\n" +
                   "- Project information\n" +
                   "- Case attributes list\n" +
                   "- Activities created\n" +
                   "- Activity decision summary\n" +
                   "- References to planning and investigation logs";
        }
        catch (Exception ex)
        {
            return $"Error generating walkthrough report: {ex.Message}";
        }
    }
}
