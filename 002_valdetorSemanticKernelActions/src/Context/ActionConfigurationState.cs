using System;
using System.Collections.Generic;
using System.Text;

namespace valdetor.SemanticKernel.Actions.Context
{
    /// <summary>
    /// Tracks the incremental state of the Action being configured.
    /// </summary>
    public class ActionConfigurationState
    {
        /// <summary>
        /// The name/title for the action being created
        /// </summary>
        public string? ActionName { get; set; }

        /// <summary>
        /// The action step type (e.g., "ActionStepInsightsReport", "ActionStepAIAutoReport")
        /// </summary>
        public string? ActionStepType { get; set; }

        /// <summary>
        /// Display name for the action step type
        /// </summary>
        public string? ActionStepDisplayName { get; set; }

        // === Method 1: Email Report Actions (Insights, AI Auto Report, Process Analyst) ===

        /// <summary>
        /// The dataset ID to use for the report
        /// </summary>
        public Guid? DatasetId { get; set; }

        /// <summary>
        /// The dataset name (for display)
        /// </summary>
        public string? DatasetName { get; set; }

        /// <summary>
        /// User IDs who will receive the report via email
        /// </summary>
        public List<Guid> RecipientUserIds { get; set; } = new List<Guid>();

        /// <summary>
        /// User names (for display)
        /// </summary>
        public List<string> RecipientNames { get; set; } = new List<string>();

        /// <summary>
        /// The language for the report
        /// </summary>
        public string? Language { get; set; }

        /// <summary>
        /// Email subject line for the report
        /// </summary>
        public string? EmailSubject { get; set; }

        /// <summary>
        /// Whether to include a list of cases in the report
        /// </summary>
        public bool? IncludeCaseList { get; set; }

        // === GRC/SOP specific ===

        /// <summary>
        /// The process name for compliance/SOP reports
        /// </summary>
        public string? ProcessName { get; set; }

        // === Insights-specific ===

        /// <summary>
        /// Whether to include resource analysis in insights report
        /// </summary>
        public bool? IncludeResourceAnalysis { get; set; }

        // === Process Analyst Report-specific ===

        /// <summary>
        /// Whether to generate BPMN process model
        /// </summary>
        public bool? GenerateBpmn { get; set; }

        /// <summary>
        /// AI model ID to use for report generation
        /// </summary>
        public string? SelectedModelId { get; set; }

        // === Method 2: Python Script Actions ===

        /// <summary>
        /// The Python script for the action
        /// </summary>
        public string? PythonScript { get; set; }

        // === Method 3: Data Designer Project ===

        /// <summary>
        /// The Data Designer Project ID
        /// </summary>
        public Guid? DataDesignerProjectId { get; set; }

        /// <summary>
        /// The Data Designer Project name (for display)
        /// </summary>
        public string? DataDesignerProjectName { get; set; }

        // === Method 4: Error/Warning Report-specific ===

        /// <summary>
        /// Whether to include errors in the error/warning report
        /// </summary>
        public bool? IncludeErrors { get; set; }

        /// <summary>
        /// Whether to include warnings in the error/warning report
        /// </summary>
        public bool? IncludeWarnings { get; set; }

        /// <summary>
        /// Whether to include long-running notebooks in the report
        /// </summary>
        public bool? IncludeLongRunning { get; set; }

        /// <summary>
        /// Type-specific additional settings
        /// </summary>
        public Dictionary<string, object?> TypeSpecificSettings { get; set; } = new Dictionary<string, object?>();

        /// <summary>
        /// Returns true if the action step type has been selected
        /// </summary>
        public bool IsStarted => !string.IsNullOrEmpty(ActionStepType);

        /// <summary>
        /// Returns true if the configuration has all required fields for the action step type
        /// </summary>
        public bool IsComplete
        {
            // Both the name and the step type are required for every type, so this check comes
            // before the per-type rules and short-circuits to false.
            get
            {
                // An empty string counts the same as null here, so a name set to "" still leaves
                // the configuration incomplete.
                if (string.IsNullOrEmpty(ActionName) || string.IsNullOrEmpty(ActionStepType))
                    return false;

                // Each case must list exactly the fields that MissingFields reports for the same
                // type, or the summary can say "Ready to create!" while this returns false, or the
                // reverse. An unknown step type is never complete.
                return ActionStepType switch
                {
                    // Method 1: Email Report Actions - need dataset, recipients
                    "ActionStepInsightsReport" => DatasetId.HasValue && RecipientUserIds.Count > 0,
                    "ActionStepAIAutoReport" => DatasetId.HasValue && RecipientUserIds.Count > 0 && !string.IsNullOrEmpty(Language),
                    "ActionStepProcessAnalystReport" => DatasetId.HasValue && RecipientUserIds.Count > 0 && !string.IsNullOrEmpty(Language),
                    "ActionStepGrcReport" => DatasetId.HasValue && RecipientUserIds.Count > 0 && !string.IsNullOrEmpty(Language),
                    "ActionStepSopFramework" => DatasetId.HasValue && RecipientUserIds.Count > 0 && !string.IsNullOrEmpty(Language) && !string.IsNullOrEmpty(ProcessName),

                    // Method 4: Error/Warning Report - needs recipients
                    "ErrorWarningReportEmailActionStep" => RecipientUserIds.Count > 0,

                    // Method 5: Data Grid Email Report - needs dataset and recipients
                    "DataGridEmailActionStep" => DatasetId.HasValue && RecipientUserIds.Count > 0,

                    // Method 2: Python Script - needs script
                    "ActionStepPythonScript" => !string.IsNullOrEmpty(PythonScript),

                    // Method 3: Data Designer - needs project
                    "ActionStepRunDataDesigner" => DataDesignerProjectId.HasValue,

                    _ => false
                };
            }
        }

        /// <summary>
        /// Returns a list of missing fields required to complete the action configuration
        /// </summary>
        public List<string> MissingFields
        {
            // The result is rebuilt on each read, so callers that use it more than once should
            // keep the list rather than read the property again.
            get
            {
                var missing = new List<string>();

                if (string.IsNullOrEmpty(ActionName))
                    missing.Add("Action Name");

                // Without a type there are no type-specific rules to check, so the list stops at
                // the name and type entries. A configuration with no name and no type yields
                // exactly two entries.
                if (string.IsNullOrEmpty(ActionStepType))
                {
                    missing.Add("Action Type");
                    return missing;
                }

                // A step type not listed here adds nothing, so the list can be empty while
                // IsComplete is still false for that type.
                switch (ActionStepType)
                {
                    // Language is not required here, and IsComplete agrees on that.
                    case "ActionStepInsightsReport":
                        if (!DatasetId.HasValue) missing.Add("Dataset");
                        if (RecipientUserIds.Count == 0) missing.Add("Email Recipients");
                        // Language is optional for insights report
                        break;

                    case "ActionStepAIAutoReport":
                        if (!DatasetId.HasValue) missing.Add("Dataset");
                        if (RecipientUserIds.Count == 0) missing.Add("Email Recipients");
                        if (string.IsNullOrEmpty(Language)) missing.Add("Language");
                        break;

                    case "ActionStepProcessAnalystReport":
                        if (!DatasetId.HasValue) missing.Add("Dataset");
                        if (RecipientUserIds.Count == 0) missing.Add("Email Recipients");
                        if (string.IsNullOrEmpty(Language)) missing.Add("Language");
                        break;

                    case "ActionStepGrcReport":
                        if (!DatasetId.HasValue) missing.Add("Dataset");
                        if (RecipientUserIds.Count == 0) missing.Add("Email Recipients");
                        if (string.IsNullOrEmpty(Language)) missing.Add("Language");
                        break;

                    // This is the only type that also needs a process name, so with nothing set it
                    // reports four fields: Dataset, Email Recipients, Language and Process Name.
                    case "ActionStepSopFramework":
                        if (!DatasetId.HasValue) missing.Add("Dataset");
                        if (RecipientUserIds.Count == 0) missing.Add("Email Recipients");
                        if (string.IsNullOrEmpty(Language)) missing.Add("Language");
                        if (string.IsNullOrEmpty(ProcessName)) missing.Add("Process Name");
                        break;

                    // This type needs no dataset, and recipients are its only requirement.
                    case "ErrorWarningReportEmailActionStep":
                        if (RecipientUserIds.Count == 0) missing.Add("Email Recipients");
                        break;

                    case "DataGridEmailActionStep":
                        if (!DatasetId.HasValue) missing.Add("Dataset");
                        if (RecipientUserIds.Count == 0) missing.Add("Email Recipients");
                        break;

                    case "ActionStepPythonScript":
                        if (string.IsNullOrEmpty(PythonScript)) missing.Add("Python Script");
                        break;

                    case "ActionStepRunDataDesigner":
                        if (!DataDesignerProjectId.HasValue) missing.Add("Data Designer Project");
                        break;
                }

                return missing;
            }
        }

        /// <summary>
        /// Returns a summary of the current configuration state for display
        /// </summary>
        public string GetSummary()
        {
            // Started means only that a step type is set. A name alone does not produce a summary.
            if (!IsStarted)
                return "No action configuration in progress.";

            var sb = new StringBuilder();
            // The name can still be missing once the type is chosen, so a placeholder is shown in
            // its place.
            sb.AppendLine($"**{ActionName ?? "(No name yet)"}**");
            sb.AppendLine($"Type: {ActionStepDisplayName ?? ActionStepType}");

            // The line depends on the ID, not the name, so a dataset set without a name prints an
            // empty value after the label.
            if (DatasetId.HasValue)
                sb.AppendLine($"Dataset: {DatasetName}");

            // Recipients are listed from the display names, while completeness is judged on
            // RecipientUserIds, so the two lists can differ if only one is filled.
            if (RecipientNames.Count > 0)
                sb.AppendLine($"Recipients: {string.Join(", ", RecipientNames)}");

            if (!string.IsNullOrEmpty(Language))
                sb.AppendLine($"Language: {Language}");

            if (!string.IsNullOrEmpty(ProcessName))
                sb.AppendLine($"Process Name: {ProcessName}");

            if (DataDesignerProjectId.HasValue)
                sb.AppendLine($"Data Designer Project: {DataDesignerProjectName}");

            // This is read once into a local, because each read of the property builds a new list.
            var missing = MissingFields;
            if (missing.Count > 0)
            {
                sb.AppendLine();
                sb.AppendLine($"**Still needed:** {string.Join(", ", missing)}");
            }
            else
            {
                sb.AppendLine();
                sb.AppendLine("**Ready to create!**");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Resets the configuration state
        /// </summary>
        public void Reset()
        {
            // Every field is cleared, including SelectedModelId and TypeSpecificSettings. A
            // property added to the class must also be added here, or it carries over into the
            // next configuration.
            ActionName = null;
            ActionStepType = null;
            ActionStepDisplayName = null;
            DatasetId = null;
            DatasetName = null;
            // The lists and the dictionary are cleared in place rather than replaced, so any
            // reference already held to them stays attached to this state.
            RecipientUserIds.Clear();
            RecipientNames.Clear();
            Language = null;
            EmailSubject = null;
            IncludeCaseList = null;
            ProcessName = null;
            IncludeResourceAnalysis = null;
            GenerateBpmn = null;
            PythonScript = null;
            DataDesignerProjectId = null;
            DataDesignerProjectName = null;
            IncludeErrors = null;
            IncludeWarnings = null;
            IncludeLongRunning = null;
            SelectedModelId = null;
            TypeSpecificSettings.Clear();
        }
    }
}
