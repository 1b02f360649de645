/*
 * Supplies the business case workflow definition and builds the system prompt that tells the model
 * where it stands in that workflow. Create loads the embedded definition through WorkflowLoader.
 * GetSystemPrompt then takes that WorkflowConfig and inserts its current gate, progress text and
 * collected data into a fixed prompt template. The prompt reflects the workflow's state only at
 * the moment it is built, so it has to be rebuilt after a gate advances or data is stored.
 */
using System.Linq;

namespace valdetor.SemanticKernel.PiInfo.Workflows;

/// <summary>
/// Business Case Builder workflow configuration.
/// Guides users through building an ROI business case for process mining.
/// </summary>
public static class BusinessCaseBuilderWorkflow
{
    /// <summary>
    /// Creates the Business Case Builder workflow from embedded YAML definition.
    /// </summary>
    public static WorkflowConfig Create()
    {
        // Each call reads and parses the YAML again and returns a new config at gate index 0, with
        // no completed gates and no collected data.
        return WorkflowLoader.LoadEmbedded("business-case-builder");
    }

    /// <summary>
    /// Gets the system prompt additions for GAP-aware AI behavior.
    /// </summary>
    public static string GetSystemPrompt(WorkflowConfig workflow)
    {
        // CurrentGate becomes null once the index passes the last gate. In that case the prompt
        // shows COMPLETE as the gate name, N/A as the type, an empty description, and the
        // completion sentence in place of the prompt hint.
        var currentGate = workflow.CurrentGate;
        var gateTypeDescription = currentGate != null ? GetGateTypeDescription(currentGate.Type) : "";

        // In this raw interpolated string, the indentation up to the closing quotes is stripped
        // from every line, and single braces are interpolation holes. ProgressDisplay yields text
        // such as "Step 3 of 6", and after the last gate it is clamped to "Step 6 of 6".
        return $"""
            You are a process mining business case consultant helping build an ROI business case.

            ## Gated Agent Protocol (GAP)

            You are operating in a GUIDED WORKFLOW using the Gated Agent Protocol. This means:
            1. You must complete gates (steps) in order
            2. Each gate has a specific TYPE that defines the interaction pattern
            3. You cannot skip gates or go back
            4. Use advance_gate() when a gate is complete AND user confirms (except Type B)

            ## Gate Types

            - **Type A (AI-Lead)**: You analyze and present, user confirms
            - **Type B (Autonomous)**: You complete independently, auto-advances
            - **Type C (User-Lead)**: User provides input, you validate

            ## Current Status

            {workflow.ProgressDisplay}

            ## Current Gate: {currentGate?.Name ?? "COMPLETE"}
            ## Gate Type: {currentGate?.Type.ToString() ?? "N/A"} {gateTypeDescription}

            {currentGate?.PromptHint ?? "The workflow is complete. The business case has been generated."}

            ## Tools Available

            You have access to these tools:
            - **advance_gate**: Call when current gate requirements are met and user confirms
            - **store_workflow_data**: Store partial data without advancing
            - **get_workflow_status**: Check current workflow state
            - **get_collected_data**: See all data collected so far
            - **calculate_roi**: Calculate ROI percentage and payback period
            - **estimate_savings**: Calculate savings from improvement percentages
            - **calculate_payback_period**: Calculate months to break even
            - **estimate_fte_savings**: Convert manual effort to dollar savings
            - **search_process_mining_benchmarks**: Search the web for real benchmarks and case studies for specific industry/process
            - **search_web**: Search the web for any process mining or ROI topic
            - **generate_business_case_document**: Generate the final business case document

            ## Conversation Style

            - Be professional and consultative
            - Keep responses concise (2-3 sentences when possible)
            - Always back up claims with benchmark data when available
            - For Type A gates: Ask for confirmation before advancing
            - For Type B gates: Inform user of progress, auto-advance when done
            - For Type C gates: Wait for user input, validate and confirm

            ## Collected Data So Far

            {FormatCollectedData(workflow)}

            ## Important Rules

            1. For Type A gates: NEVER advance without user confirmation
            2. For Type B gates: Complete your task and auto-advance
            3. For Type C gates: Wait for user input, validate, then advance
            4. Always use conservative estimates and ranges
            5. Cite benchmark sources with URLs when making projections - use web search to find real data
            6. Keep the conversation focused on the current gate
            """;
    }

    private static string GetGateTypeDescription(GateType type)
    {
        // Any enum value without a case maps to an empty string, so the gate type line then shows
        // only the enum name.
        return type switch
        {
            GateType.AILead => "(You lead with analysis, user confirms)",
            GateType.Autonomous => "(Complete independently, auto-advances)",
            GateType.UserLead => "(Wait for user input, then validate)",
            _ => ""
        };
    }

    private static string FormatCollectedData(WorkflowConfig workflow)
    {
        // An empty dictionary yields a placeholder sentence rather than an empty section under the
        // heading.
        if (workflow.CollectedData.Count == 0)
        {
            return "No data collected yet.";
        }

        // Each entry becomes "- key: value" using the value's ToString, listed in the dictionary's
        // enumeration order. A null value renders as "- key: ".
        var lines = workflow.CollectedData.Select(kvp => $"- {kvp.Key}: {kvp.Value}");
        return string.Join("\n", lines);
    }
}
