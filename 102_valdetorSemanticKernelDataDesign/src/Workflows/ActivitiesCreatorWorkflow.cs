using valdetor.SemanticKernel.DataDesigner.Prompts;

namespace valdetor.SemanticKernel.DataDesigner.Workflows;

/// <summary>
/// Helper class for running the Activities Creator workflow.
/// Loads from YAML configuration file.
/// </summary>
public static class ActivitiesCreatorWorkflow
{
    /// <summary>
    /// Creates the Activities Creator workflow configuration from embedded YAML.
    /// </summary>
    public static WorkflowConfig Create()
    {
        // The id must match an embedded resource name; a missing resource throws
        // FileNotFoundException from the loader.
        return WorkflowLoader.LoadEmbedded("activities-creator");
    }

    /// <summary>
    /// Gets the combined system prompt with ETL methodology and workflow-specific content.
    /// </summary>
    public static string GetSystemPrompt(WorkflowConfig workflow, string dataContext)
    {
        // CurrentGate is null once the index passes the last gate, so every gate-derived part of
        // the prompt falls back to completion text.
        var currentGate = workflow.CurrentGate;
        var gateTypeDescription = currentGate != null ? GetGateTypeDescription(currentGate.Type) : "";

        // Section order here is the order the model reads: methodology first, then workflow text,
        // status, gate, context and collected data.
        return $"""
            ## ETL Methodology Reference

            {PromptLoader.EtlMethodology}

            ---

            {PromptLoader.WorkflowActivitiesCreator}

            ## Current Status

            {workflow.ProgressDisplay}

            ## Current Gate: {currentGate?.Name ?? "COMPLETE"}
            ## Gate Type: {currentGate?.Type.ToString() ?? "N/A"} {gateTypeDescription}

            {currentGate?.PromptHint ?? "The workflow is complete."}

            ## Data Context

            {dataContext}

            ## Collected Data So Far

            {FormatCollectedData(workflow)}
            """;
    }

    /// <summary>
    /// Unknown enum values yield an empty string so the gate type line still renders.
    /// </summary>
    private static string GetGateTypeDescription(GateType type) => type switch
    {
        GateType.AILead => "(You lead with analysis, user confirms)",
        GateType.Autonomous => "(Complete independently, auto-advances)",
        GateType.UserLead => "(Wait for user input, then validate)",
        _ => ""
    };

    /// <summary>
    /// Values are written with their default ToString, so a null value prints as an empty string
    /// after the colon.
    /// </summary>
    private static string FormatCollectedData(WorkflowConfig workflow)
    {
        // An empty dictionary gets a placeholder line instead of an empty section.
        if (workflow.CollectedData.Count == 0)
            return "No data collected yet.";

        var lines = workflow.CollectedData.Select(kvp => $"- {kvp.Key}: {kvp.Value}");
        return string.Join("\n", lines);
    }
}
