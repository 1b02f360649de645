/*
 * Exposes a shared WorkflowConfig to Semantic Kernel function calling so the model can move
 * through its gates in order. advance_gate and store_workflow_data both parse a flat JSON object
 * and write each field into the current gate and into the workflow-wide data. Only advance_gate
 * then checks required fields, marks the gate complete, calls TryAdvance and raises
 * OnGateAdvanced. get_workflow_status and get_collected_data only read state. A null CurrentGate
 * is treated as a finished workflow, and every function returns a string, JSON or plain text, for
 * the model to read.
 */
using System.ComponentModel;
using System.Text.Json;
using Microsoft.SemanticKernel;
using valdetor.SemanticKernel.PiInfo.Workflows;

namespace valdetor.SemanticKernel.PiInfo.Plugins;

/// <summary>
/// Semantic Kernel plugin for PI-Info workflow operations.
/// Provides gate advancement and workflow status as callable functions for Semantic Kernel function calling.
/// </summary>
public class PiInfoWorkflowPlugin
{
    /// <summary>
    /// Shared workflow state that all four functions read or change, so each call sees earlier
    /// calls' writes.
    /// </summary>
    private readonly WorkflowConfig _workflow;

    /// <summary>
    /// Raised only after a successful advance, with the completed gate's name and the progress
    /// percentage read after TryAdvance.
    /// </summary>
    public event Action<string, int>? OnGateAdvanced;

    public PiInfoWorkflowPlugin(WorkflowConfig workflow)
    {
        _workflow = workflow;
    }

    [KernelFunction("advance_gate")]
    [Description("Advance to the next workflow gate. Pass collected data as a JSON string with the required fields for the current gate.")]
    public string AdvanceGate(
        [Description("JSON string with collected data fields for the current gate")] string collectedDataJson)
    {
        var currentGate = _workflow.CurrentGate;
        // No current gate means nothing is left to advance; the reply sets WorkflowComplete true
        // alongside Success false.
        if (currentGate == null)
        {
            return JsonSerializer.Serialize(new GateAdvanceResult
            {
                Success = false,
                Message = "Workflow is already complete.",
                WorkflowComplete = true
            });
        }

        // Parse and validate collected data
        try
        {
            // Deserialize reads the whole text before the loop, so malformed JSON or a non-object
            // top level throws here and no field is written; a literal null yields null and goes
            // straight to the required-field check.
            var data = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(collectedDataJson);
            if (data != null)
            {
                foreach (var kvp in data)
                {
                    // Numbers become double (an input of 3 is stored as 3.0), booleans stay bool,
                    // and anything else, such as a nested object or array, is kept as its JSON
                    // text.
                    object value = kvp.Value.ValueKind switch
                    {
                        JsonValueKind.String => kvp.Value.GetString() ?? string.Empty,
                        JsonValueKind.Number => kvp.Value.GetDouble(),
                        JsonValueKind.True => true,
                        JsonValueKind.False => false,
                        _ => kvp.Value.ToString()
                    };
                    // Each field goes both into the gate and into the workflow-wide data that
                    // get_collected_data returns.
                    currentGate.SetField(kvp.Key, value);
                    _workflow.SetData(kvp.Key, value);
                }
            }
        }
        catch (JsonException)
        {
            // The raw input is echoed back so the model sees exactly what it sent.
            return JsonSerializer.Serialize(new GateAdvanceResult
            {
                Success = false,
                Message = $"Invalid JSON data: {collectedDataJson}"
            });
        }

        // Check for missing required fields
        var missingFields = currentGate.RequiredFields.Where(f => !currentGate.CollectedFields.ContainsKey(f)).ToList();
        // The check reads the gate's CollectedFields rather than only this call's JSON, so fields
        // stored by earlier calls count; on a gap it returns before marking the gate complete, but
        // this call's fields stay stored.
        if (missingFields.Count > 0)
        {
            return JsonSerializer.Serialize(new GateAdvanceResult
            {
                Success = false,
                Message = $"Missing required fields: {string.Join(", ", missingFields)}",
                MissingFields = missingFields
            });
        }

        // Mark current gate complete and advance
        currentGate.IsComplete = true;
        // Completed-gate details are captured before TryAdvance because CurrentGate is read again
        // afterwards and then names the next gate.
        var previousGateName = currentGate.Name;
        var previousGateType = currentGate.Type;
        // The completed gate's action is not run here; it is handed back to the caller in
        // ActionToExecute.
        var previousAction = currentGate.OnCompleteAction;

        _workflow.TryAdvance();
        var nextGate = _workflow.CurrentGate;

        // When no gate remains, every next-gate field is null and NextGateAutoAdvance is false.
        var result = new GateAdvanceResult
        {
            Success = true,
            Message = nextGate != null
                ? $"Gate '{previousGateName}' complete. Now on: '{nextGate.Name}'"
                : $"Gate '{previousGateName}' complete. Workflow finished!",
            CompletedGateName = previousGateName,
            CompletedGateType = previousGateType,
            NextGateName = nextGate?.Name,
            NextGateType = nextGate?.Type,
            NextGateInstructions = nextGate?.PromptHint,
            NextGateAutoAdvance = nextGate?.AutoAdvance ?? false,
            WorkflowComplete = _workflow.IsComplete,
            ActionToExecute = previousAction
        };

        OnGateAdvanced?.Invoke(previousGateName, _workflow.ProgressPercentage);

        // Successful results are indented; the failure replies above are compact.
        return JsonSerializer.Serialize(result, new JsonSerializerOptions { WriteIndented = true });
    }

    [KernelFunction("store_workflow_data")]
    [Description("Store partial data for the current gate without advancing to the next gate.")]
    public string StoreWorkflowData(
        [Description("JSON string with data fields to store")] string dataJson)
    {
        var currentGate = _workflow.CurrentGate;
        if (currentGate == null)
        {
            return "Error: No current gate. Workflow may be complete.";
        }

        try
        {
            var data = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(dataJson);
            if (data != null)
            {
                foreach (var kvp in data)
                {
                    object value = kvp.Value.ValueKind switch
                    {
                        JsonValueKind.String => kvp.Value.GetString() ?? string.Empty,
                        JsonValueKind.Number => kvp.Value.GetDouble(),
                        JsonValueKind.True => true,
                        JsonValueKind.False => false,
                        _ => kvp.Value.ToString()
                    };
                    currentGate.SetField(kvp.Key, value);
                    _workflow.SetData(kvp.Key, value);
                }
            }
        }
        catch (JsonException)
        {
            return $"Error: Invalid JSON data: {dataJson}";
        }

        // Reports progress only; it neither checks which keys are required nor advances the gate.
        var collectedCount = currentGate.CollectedFields.Count;
        var requiredCount = currentGate.RequiredFields.Count;

        return $"Data stored. Gate '{currentGate.Name}': {collectedCount}/{requiredCount} fields collected.";
    }

    [KernelFunction("get_workflow_status")]
    [Description("Get the current workflow status including progress and current gate information.")]
    public string GetWorkflowStatus()
    {
        var currentGate = _workflow.CurrentGate;

        // Gate list entries use ShortName while CurrentGate uses Name; MissingFields is computed
        // the same way as in AdvanceGate.
        var status = new
        {
            WorkflowId = _workflow.Id,
            WorkflowName = _workflow.Name,
            IsComplete = _workflow.IsComplete,
            Progress = _workflow.ProgressDisplay,
            ProgressPercentage = _workflow.ProgressPercentage,
            CurrentGate = currentGate == null ? null : new
            {
                Name = currentGate.Name,
                Type = currentGate.Type.ToString(),
                Fields = $"{currentGate.CollectedFields.Count}/{currentGate.RequiredFields.Count} fields",
                MissingFields = currentGate.RequiredFields.Where(f => !currentGate.CollectedFields.ContainsKey(f)).ToList()
            },
            Gates = _workflow.Gates.Select(g => new
            {
                Name = g.ShortName,
                IsComplete = g.IsComplete,
                IsCurrent = g == currentGate
            }).ToList()
        };

        return JsonSerializer.Serialize(status, new JsonSerializerOptions { WriteIndented = true });
    }

    [KernelFunction("get_collected_data")]
    [Description("Get all data collected so far across all workflow gates.")]
    public string GetCollectedData()
    {
        // An empty store returns plain text rather than an empty JSON object.
        if (_workflow.CollectedData.Count == 0)
        {
            return "No data collected yet.";
        }

        return JsonSerializer.Serialize(_workflow.CollectedData, new JsonSerializerOptions { WriteIndented = true });
    }
}
