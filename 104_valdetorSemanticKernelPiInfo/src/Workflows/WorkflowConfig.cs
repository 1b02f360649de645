using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.SemanticKernel.PiInfo.Workflows;

/// <summary>
/// Defines the type of interaction pattern for a workflow gate.
/// Based on the Gated Agent Protocol (GAP).
/// </summary>
public enum GateType
{
    /// <summary>
    /// Type A: AI leads the interaction, presents analysis, user confirms.
    /// Examples: Walkthrough, Identify, Qualify, Validate
    /// </summary>
    AILead,

    /// <summary>
    /// Type B: AI completes independently, no user interaction needed.
    /// Examples: Rubric evaluation, report generation
    /// </summary>
    Autonomous,

    /// <summary>
    /// Type C: User leads with input, AI validates.
    /// Examples: KPI mapping, threshold setting
    /// </summary>
    UserLead
}

/// <summary>
/// Represents a workflow configuration containing ordered gates.
/// </summary>
public class WorkflowConfig
{
    /// <summary>
    /// Unique identifier for the workflow (e.g., "business-case-builder").
    /// </summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// Display name for the workflow (e.g., "Business Case Builder").
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Brief description of what the workflow does.
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Ordered list of gates that must be completed in sequence.
    /// </summary>
    public List<WorkflowGate> Gates { get; set; } = new();

    /// <summary>
    /// Index of the current gate (0-based).
    /// </summary>
    public int CurrentGateIndex { get; set; }

    /// <summary>
    /// Gets the current gate, or null if workflow is complete.
    /// </summary>
    public WorkflowGate? CurrentGate =>
        CurrentGateIndex >= 0 && CurrentGateIndex < Gates.Count
            ? Gates[CurrentGateIndex]
            : null;

    /// <summary>
    /// Gets the next gate after the current one, or null if at the end.
    /// </summary>
    public WorkflowGate? NextGate =>
        CurrentGateIndex >= 0 && CurrentGateIndex < Gates.Count - 1
            ? Gates[CurrentGateIndex + 1]
            : null;

    /// <summary>
    /// Whether the workflow is complete (all gates done).
    /// </summary>
    public bool IsComplete => CurrentGateIndex >= Gates.Count;

    /// <summary>
    /// Progress percentage (0-100) based on completed gates.
    /// </summary>
    public int ProgressPercentage =>
        Gates.Count > 0
            ? (int)((double)Gates.Count(g => g.IsComplete) / Gates.Count * 100)
            : 0;

    /// <summary>
    /// Progress display string (e.g., "Step 2 of 6").
    /// </summary>
    public string ProgressDisplay =>
        Gates.Count > 0
            ? $"Step {Math.Min(CurrentGateIndex + 1, Gates.Count)} of {Gates.Count}"
            : "No steps";

    /// <summary>
    /// Collected data from gates, keyed by data key.
    /// </summary>
    public Dictionary<string, object> CollectedData { get; set; } = new();

    /// <summary>
    /// Attempts to advance to the next gate.
    /// Returns true only if there is a current gate and it is complete.
    /// </summary>
    public bool TryAdvance()
    {
        // Advancing needs the gate's own IsComplete flag; required fields alone are not enough.
        // Past the last gate CurrentGate is null, so repeated calls return false and the index
        // never goes beyond Gates.Count.
        if (CurrentGate == null || !CurrentGate.IsComplete)
        {
            return false;
        }

        // Stepping past the last gate sets the index to Gates.Count, which makes IsComplete true
        // and CurrentGate null. Example: 6 gates, index 5 becomes 6.
        CurrentGateIndex++;
        return true;
    }

    /// <summary>
    /// Sets a data value that will be stored in the workflow.
    /// </summary>
    public void SetData(string key, object value)
    {
        // Writing an existing key replaces its value without warning.
        CollectedData[key] = value;
    }

    /// <summary>
    /// Gets a typed data value, or default if not found.
    /// </summary>
    public T? GetData<T>(string key)
    {
        // A stored value of another type is treated as missing, not converted; a boxed int read as
        // long returns default.
        if (CollectedData.TryGetValue(key, out var value) && value is T typedValue)
        {
            return typedValue;
        }
        // For value types this gives zero or false, which cannot be told apart from a stored zero;
        // use a nullable type argument to detect absence.
        return default;
    }

    /// <summary>
    /// Gets a string representation of data (for prompt injection).
    /// </summary>
    public string? GetDataString(string key)
    {
        if (CollectedData.TryGetValue(key, out var value))
        {
            // A key stored with a null value returns null, the same as a missing key.
            return value?.ToString();
        }
        return null;
    }

    /// <summary>
    /// Resets the workflow to the first gate with no collected data.
    /// </summary>
    public void Reset()
    {
        // Gates themselves are kept; only progress and answers are cleared, so the same definition
        // can be run again.
        CurrentGateIndex = 0;
        CollectedData.Clear();
        foreach (var gate in Gates)
        {
            gate.IsComplete = false;
            gate.CollectedFields.Clear();
        }
    }

    /// <summary>
    /// Creates a deep copy of the workflow configuration.
    /// </summary>
    public WorkflowConfig Clone()
    {
        // Gates and both dictionaries are copied, but the stored values are shared references, so
        // a mutable value changed through the clone also changes in the original.
        return new WorkflowConfig
        {
            Id = Id,
            Name = Name,
            Description = Description,
            Gates = Gates.Select(g => g.Clone()).ToList(),
            CollectedData = new Dictionary<string, object>(CollectedData),
            CurrentGateIndex = CurrentGateIndex
        };
    }
}
