namespace valdetor.SemanticKernel.DataDesigner.Workflows;

/// <summary>
/// Configuration for a methodology-driven workflow.
/// Workflows are processes (milestone-tracking), activities are tools.
/// </summary>
public class WorkflowConfig
{
    /// <summary>
    /// Unique identifier for this workflow (e.g., "case-attribute-creator").
    /// </summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// Display name for the workflow.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Brief description of what this workflow accomplishes.
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// The ordered list of gates/phases in this workflow.
    /// </summary>
    public List<WorkflowGate> Gates { get; set; } = new();

    /// <summary>
    /// Current gate index (0-based).
    /// </summary>
    public int CurrentGateIndex { get; set; } = 0;

    /// <summary>
    /// Data collected during the workflow (cumulative).
    /// </summary>
    public Dictionary<string, object?> CollectedData { get; set; } = new();

    /// <summary>
    /// Gets the current gate, or null if workflow is complete.
    /// </summary>
    public WorkflowGate? CurrentGate =>
        CurrentGateIndex >= 0 && CurrentGateIndex < Gates.Count
            ? Gates[CurrentGateIndex]
            : null;

    /// <summary>
    /// Gets the next gate after current, or null if at the end.
    /// </summary>
    public WorkflowGate? NextGate =>
        CurrentGateIndex >= 0 && CurrentGateIndex < Gates.Count - 1
            ? Gates[CurrentGateIndex + 1]
            : null;

    /// <summary>
    /// Returns true if the workflow has completed all gates.
    /// </summary>
    public bool IsComplete => CurrentGateIndex >= Gates.Count;

    /// <summary>
    /// Gets the percentage complete (0-100).
    /// </summary>
    public int ProgressPercentage =>
        Gates.Count > 0
            ? (int)((double)Gates.Count(g => g.IsComplete) / Gates.Count * 100)
            : 0;

    /// <summary>
    /// Gets a display string like "Step 1 of 5".
    /// </summary>
    public string ProgressDisplay =>
        Gates.Count > 0
            ? $"Step {Math.Min(CurrentGateIndex + 1, Gates.Count)} of {Gates.Count}"
            : "No steps";

    /// <summary>
    /// Attempts to advance to the next gate after completing current gate.
    /// Returns true if advanced, false if at the end of workflow.
    /// </summary>
    public bool TryAdvance()
    {
        // Advancing needs a current gate already marked complete; this method never sets
        // IsComplete itself, so callers must do that first.
        if (CurrentGate == null || !CurrentGate.IsComplete)
            return false;

        // On the last gate this moves the index to Gates.Count, which makes CurrentGate null and
        // IsComplete true; ProgressDisplay then clamps to "Step 5 of 5" for five gates.
        CurrentGateIndex++;
        return true;
    }

    /// <summary>
    /// Sets a value in the collected data dictionary.
    /// </summary>
    public void SetData(string key, object? value)
    {
        // An existing key is overwritten, so the last write wins.
        CollectedData[key] = value;
    }

    /// <summary>
    /// Gets a value from the collected data dictionary.
    /// </summary>
    public T? GetData<T>(string key)
    {
        // A missing key or a value of another type both return default, so the two cases cannot be
        // told apart from the result.
        if (CollectedData.TryGetValue(key, out var value) && value is T typedValue)
            return typedValue;
        return default;
    }

    /// <summary>
    /// Gets a string value from collected data.
    /// </summary>
    public string? GetDataString(string key)
    {
        // Returns null both for a missing key and for a stored null.
        if (CollectedData.TryGetValue(key, out var value))
            return value?.ToString();
        return null;
    }

    /// <summary>
    /// Resets the workflow to start fresh.
    /// </summary>
    public void Reset()
    {
        // Clears workflow data and every gate's fields and completion flag, but keeps the gate
        // list and its definitions.
        CurrentGateIndex = 0;
        CollectedData.Clear();

        // Reset all gate completion states
        foreach (var gate in Gates)
        {
            gate.IsComplete = false;
            gate.CollectedFields.Clear();
        }
    }

    /// <summary>
    /// Creates a deep copy of this workflow config.
    /// </summary>
    public WorkflowConfig Clone()
    {
        // Lists and dictionaries are new, but the stored values themselves are shared with the
        // original, so mutable values are not deep-copied.
        return new WorkflowConfig
        {
            Id = Id,
            Name = Name,
            Description = Description,
            Gates = Gates.Select(g => g.Clone()).ToList(),
            CollectedData = new Dictionary<string, object?>(CollectedData),
            CurrentGateIndex = CurrentGateIndex
        };
    }
}
