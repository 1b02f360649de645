/*
 * A Semantic Kernel plugin whose kernel functions describe a fixed catalog of action types, held
 * in a static array, as Markdown-style text for a model to read. The listing and detail functions
 * format catalog entries. The name lookups return the first entry in array order whose names match
 * case-insensitively, and display names also match by substring. The suggestion function checks a
 * lowercased goal for keywords, collects the matching catalog entries, removes duplicates and
 * keeps at most three. Only the current-state function uses the injected context, and it passes
 * the text of its action summary through.
 */
using valdetor.SemanticKernel.Actions.Context;
using Microsoft.SemanticKernel;
using System.ComponentModel;

namespace valdetor.SemanticKernel.Actions.Plugins;

/// <summary>
/// Plugin providing information about available action types and current state.
/// </summary>
public class ActionsExplorerPlugin
{
    /// <summary>
    /// Read only by GetCurrentState; none of the catalog functions touch it.
    /// </summary>
    private readonly IActionsContext _context;

    public ActionsExplorerPlugin(IActionsContext context)
    {
        // The null check here lets GetCurrentState dereference the context with no checks of its
        // own.
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    [KernelFunction("list_action_types")]
    [Description("Lists all available action types that can be created, organized by category.")]
    public string ListActionTypes()
    {
        var result = new System.Text.StringBuilder();
        result.AppendLine("# Available Action Types");
        result.AppendLine();

        // Categories are sorted by name (Code, Email, Misc, Report). Inside a group, entries keep
        // their array order, so Email lists AI Automatic Report, then Error & Warning Report
        // Email, then Grid Email.
        foreach (var group in ActionTypes.GroupBy(a => a.Category).OrderBy(g => g.Key))
        {
            result.AppendLine($"## {group.Key}");
            result.AppendLine();
            foreach (var action in group)
            {
                result.AppendLine($"**{action.DisplayName}**");
                result.AppendLine($"  {action.Description}");
                // Only required settings appear in the listing; optional ones are shown by
                // GetActionTypeInfo.
                result.AppendLine($"  Required: {string.Join(", ", action.RequiredSettings)}");
                result.AppendLine();
            }
        }

        return result.ToString();
    }

    [KernelFunction("get_action_type_info")]
    [Description("Gets detailed information about a specific action type, including all required and optional settings.")]
    public string GetActionTypeInfo(
        [Description("The name or display name of the action type (e.g., 'AI Insights Report' or 'ActionStepInsightsReport')")] string actionTypeName)
    {
        // The first entry that passes any of the three tests wins, so an earlier substring hit
        // beats a later exact match. For example, "Report" returns AI Insights Report and "Email"
        // returns Error & Warning Report Email. An empty string matches the first entry. A null
        // argument fails none of the Equals tests but makes string.Contains throw
        // ArgumentNullException.
        var action = ActionTypes.FirstOrDefault(a =>
            a.TypeName.Equals(actionTypeName, StringComparison.OrdinalIgnoreCase) ||
            a.DisplayName.Equals(actionTypeName, StringComparison.OrdinalIgnoreCase) ||
            a.DisplayName.Contains(actionTypeName, StringComparison.OrdinalIgnoreCase));

        if (action == null)
        {
            // The fallback lists display names only, not type names, though either is accepted as
            // input.
            var available = string.Join(", ", ActionTypes.Select(a => a.DisplayName));
            return $"Action type '{actionTypeName}' not found. Available types: {available}";
        }

        var result = new System.Text.StringBuilder();
        result.AppendLine($"# {action.DisplayName}");
        result.AppendLine();
        result.AppendLine($"**Category:** {action.Category}");
        result.AppendLine();
        result.AppendLine("**Description:**");
        result.AppendLine(action.Description);
        result.AppendLine();
        result.AppendLine("**Required Settings:**");
        foreach (var setting in action.RequiredSettings)
        {
            result.AppendLine($"- {setting}");
        }
        result.AppendLine();
        // The heading is skipped when there are no optional settings, as for Python Script and Run
        // Data Designer Project.
        if (action.OptionalSettings.Length > 0)
        {
            result.AppendLine("**Optional Settings:**");
            foreach (var setting in action.OptionalSettings)
            {
                result.AppendLine($"- {setting}");
            }
            result.AppendLine();
        }
        result.AppendLine($"**Requires Dataset:** {(action.RequiresDataset ? "Yes" : "No")}");
        result.AppendLine($"**Requires Email Recipients:** {(action.RequiresRecipients ? "Yes" : "No")}");

        return result.ToString();
    }

    [KernelFunction("get_action_type_name")]
    [Description("Gets the internal type name for an action given its display name.")]
    public string GetActionTypeName(
        [Description("The display name of the action (e.g., 'AI Insights Report')")] string displayName)
    {
        // Unlike GetActionTypeInfo, this does not test TypeName, so passing
        // "ActionStepPythonScript" gives the not-found text. A substring such as "AI" returns the
        // first entry, ActionStepInsightsReport.
        var action = ActionTypes.FirstOrDefault(a =>
            a.DisplayName.Equals(displayName, StringComparison.OrdinalIgnoreCase) ||
            a.DisplayName.Contains(displayName, StringComparison.OrdinalIgnoreCase));

        if (action == null)
        {
            // Success and failure both come back as plain strings, so the caller can only tell
            // them apart by the text.
            return $"Action type '{displayName}' not found.";
        }

        return action.TypeName;
    }

    [KernelFunction("get_available_languages")]
    [Description("Gets the list of available languages for AI report generation.")]
    public string GetAvailableLanguages()
    {
        // A fixed list, separate from the catalog; no entry refers to it.
        var languages = new[]
        {
            "English", "Arabic", "Chinese (Simplified)", "Chinese (Traditional)",
            "Czech", "Danish", "Dutch", "Finnish", "French", "German", "Greek",
            "Hebrew", "Hindi", "Hungarian", "Indonesian", "Italian", "Japanese",
            "Korean", "Norwegian", "Polish", "Portuguese", "Romanian", "Russian",
            "Spanish", "Swedish", "Thai", "Turkish", "Vietnamese"
        };

        return string.Join(", ", languages);
    }

    [KernelFunction("get_current_state")]
    [Description("Gets a summary of the current action being configured, if any.")]
    public string GetCurrentState()
    {
        return _context.CurrentActionState.GetSummary();
    }

    [KernelFunction("suggest_action_type")]
    [Description("Suggests the best action type for a user's goal.")]
    public string SuggestActionType(
        [Description("What the user wants to accomplish (e.g., 'send a weekly process report', 'monitor for errors', 'run ETL')")] string userGoal)
    {
        var suggestions = new System.Text.StringBuilder();
        // Lowercasing the goal makes all keyword tests below case-insensitive. A null goal would
        // throw here.
        var goal = userGoal.ToLowerInvariant();

        // Entries are appended in the order of the checks below, and that order decides which
        // three survive Take(3) later.
        var matches = new List<ActionTypeInfo>();

        // Match based on keywords
        if (goal.Contains("insight") || goal.Contains("comprehensive") || goal.Contains("analysis"))
        {
            // First throws InvalidOperationException if the type name is missing from ActionTypes,
            // so each literal here must match a catalog TypeName exactly.
            matches.Add(ActionTypes.First(a => a.TypeName == "ActionStepInsightsReport"));
        }

        // Any report-like goal adds the automatic report and also the insights report. For "send a
        // weekly process report" the result is AI Automatic Report, then AI Insights Report.
        if (goal.Contains("report") || goal.Contains("summary") || goal.Contains("executive"))
        {
            matches.Add(ActionTypes.First(a => a.TypeName == "ActionStepAIAutoReport"));
            // This guard keeps the insights report from being added twice when an insight keyword
            // already matched; Distinct below would also drop it.
            if (!matches.Any(m => m.TypeName == "ActionStepInsightsReport"))
                matches.Add(ActionTypes.First(a => a.TypeName == "ActionStepInsightsReport"));
        }

        if (goal.Contains("analyst") || goal.Contains("improvement") || goal.Contains("recommendation"))
        {
            matches.Add(ActionTypes.First(a => a.TypeName == "ActionStepProcessAnalystReport"));
        }

        // The keyword tests are plain substrings, so a keyword embedded in a longer word also
        // matches.
        if (goal.Contains("compliance") || goal.Contains("grc") || goal.Contains("risk") || goal.Contains("audit"))
        {
            matches.Add(ActionTypes.First(a => a.TypeName == "ActionStepGrcReport"));
        }

        if (goal.Contains("sop") || goal.Contains("procedure") || goal.Contains("documentation"))
        {
            matches.Add(ActionTypes.First(a => a.TypeName == "ActionStepSopFramework"));
        }

        // "monitor for errors" matches only here and yields just the Error & Warning Report Email
        // entry.
        if (goal.Contains("error") || goal.Contains("warning") || goal.Contains("monitor"))
        {
            matches.Add(ActionTypes.First(a => a.TypeName == "ErrorWarningReportEmailActionStep"));
        }

        if (goal.Contains("grid") || goal.Contains("table") || goal.Contains("data email"))
        {
            matches.Add(ActionTypes.First(a => a.TypeName == "DataGridEmailActionStep"));
        }

        if (goal.Contains("python") || goal.Contains("script") || goal.Contains("custom"))
        {
            matches.Add(ActionTypes.First(a => a.TypeName == "ActionStepPythonScript"));
        }

        if (goal.Contains("etl") || goal.Contains("data designer") || goal.Contains("refresh"))
        {
            matches.Add(ActionTypes.First(a => a.TypeName == "ActionStepRunDataDesigner"));
        }

        // When no keyword hits, the reply offers three hard-coded options and asks the user for
        // more detail, instead of naming catalog entries.
        if (matches.Count == 0)
        {
            suggestions.AppendLine("Based on your goal, here are some options:");
            suggestions.AppendLine();
            suggestions.AppendLine("- **AI Insights Report**: Best for comprehensive process analysis");
            suggestions.AppendLine("- **AI Automatic Report**: Best for operational insights with AI summaries");
            suggestions.AppendLine("- **Error & Warning Report**: Best for monitoring automated processes");
            suggestions.AppendLine();
            suggestions.AppendLine("Could you tell me more about what you want to accomplish?");
        }
        else
        {
            suggestions.AppendLine("Based on your goal, I recommend:");
            suggestions.AppendLine();
            // Record equality compares the array fields by reference; each match here is the same
            // instance from ActionTypes, so duplicates still collapse. For "audit report with
            // python script" the matches are AI Automatic Report, AI Insights Report, AI GRC
            // Report and Python Script, and Take(3) drops Python Script.
            foreach (var match in matches.Distinct().Take(3))
            {
                suggestions.AppendLine($"**{match.DisplayName}**");
                suggestions.AppendLine($"  {match.Description}");
                suggestions.AppendLine();
            }
        }

        return suggestions.ToString();
    }

    /// <summary>
    /// RequiredSettings and OptionalSettings are arrays, so the compiler-generated equality
    /// compares them by reference, not by content.
    /// </summary>
    private record ActionTypeInfo(
        string TypeName,
        string DisplayName,
        string Category,
        string Description,
        string[] RequiredSettings,
        string[] OptionalSettings,
        bool RequiresDataset,
        bool RequiresRecipients);

    /// <summary>
    /// Array order matters: it decides which entry a substring lookup returns first and the order
    /// of entries within each category in ListActionTypes. The TypeName strings must stay in step
    /// with the literals in SuggestActionType.
    /// </summary>
    private static readonly ActionTypeInfo[] ActionTypes =
    {
        new("ActionStepInsightsReport", "AI Insights Report", "Report",
            "Generates a comprehensive process analysis with 9 sections including metrics, bottlenecks, variants, and trends. Creates both HTML and PDF reports.",
            new[] { "Dataset", "Email Recipients" },
            new[] { "Email Subject" },
            true, true),

        new("ActionStepAIAutoReport", "AI Automatic Report", "Email",
            "Delivers operational insights to your organization using AI to analyze notebooks and generate executive summaries.",
            new[] { "Dataset", "Email Recipients", "Language" },
            new[] { "Subject", "Base Instructions", "Extra Sections", "Model Selection" },
            true, true),

        new("ActionStepProcessAnalystReport", "AI Process Analyst Report", "Report",
            "Generates executive-ready improvement recommendations with quantified business impact and effort/impact matrix.",
            new[] { "Dataset", "Email Recipients", "Language" },
            new[] { "Email Subject" },
            true, true),

        new("ActionStepGrcReport", "AI GRC Report", "Report",
            "Compliance violations and risk assessment by analyzing enrichment control columns. Helps identify governance, risk, and compliance issues.",
            new[] { "Dataset", "Email Recipients", "Language" },
            new[] { "Include Case List" },
            true, true),

        new("ActionStepSopFramework", "AI SOP Framework", "Report",
            "Generates an editable Word document with Standard Operating Procedure structure based on discovered process.",
            new[] { "Dataset", "Process Name", "Email Recipients", "Language" },
            new[] { "Include Resource Analysis", "Generate BPMN" },
            true, true),

        new("ErrorWarningReportEmailActionStep", "Error & Warning Report Email", "Email",
            "Generates email reports of all errors and warnings from executed notebooks. Useful for monitoring automated processes.",
            new[] { "Email Recipients" },
            new[] { "Include Errors", "Include Warnings", "Include Long Running" },
            false, true),

        new("DataGridEmailActionStep", "Grid Email", "Email",
            "Generates emails from calculator blocks with grids. Allows sending specific data tables to stakeholders.",
            new[] { "Dataset", "Table Selectors", "Email Recipients" },
            new[] { "Include as Attachment", "Excel Format" },
            true, true),

        new("ActionStepPythonScript", "Python Script", "Code",
            "Allows running custom Python scripts against data. Great for custom analytics, data transformations, or integrations.",
            new[] { "Python Code" },
            Array.Empty<string>(),
            false, false),

        new("ActionStepRunDataDesigner", "Run Data Designer Project", "Misc",
            "Executes a Data Designer project to refresh or transform data. Use for scheduled ETL workflows.",
            new[] { "Data Designer Project" },
            Array.Empty<string>(),
            false, false),
    };
}
