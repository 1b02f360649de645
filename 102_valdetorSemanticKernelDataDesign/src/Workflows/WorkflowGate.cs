namespace valdetor.SemanticKernel.DataDesigner.Workflows;

/// <summary>
/// Defines a gate/phase within a workflow.
/// Gates represent major milestones that must be completed to progress.
/// </summary>
public class WorkflowGate
{
    /// <summary>
    /// Unique identifier for this gate (e.g., "gate-1-pattern-selection").
    /// </summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// Display name for the gate.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Short name for compact display (e.g., "Pattern").
    /// </summary>
    public string ShortName { get; set; } = string.Empty;

    /// <summary>
    /// Type of gate determines agent behavior: AILead, Autonomous, or UserLead.
    /// </summary>
    public GateType Type { get; set; } = GateType.AILead;

    /// <summary>
    /// If true, this gate completes automatically without agent/user interaction.
    /// </summary>
    public bool AutoAdvance { get; set; } = false;

    /// <summary>
    /// Prompt text explaining what the agent should do at this gate.
    /// </summary>
    public string PromptHint { get; set; } = string.Empty;

    /// <summary>
    /// Fields that must be collected before this gate is considered complete.
    /// </summary>
    public List<string> RequiredFields { get; set; } = new();

    /// <summary>
    /// Questions the agent should ask to gather required information.
    /// </summary>
    public List<string> SuggestedQuestions { get; set; } = new();

    /// <summary>
    /// Data collected at this gate (cumulative across workflow).
    /// </summary>
    public Dictionary<string, object?> CollectedFields { get; set; } = new();

    /// <summary>
    /// Whether this gate has been completed.
    /// </summary>
    public bool IsComplete { get; set; } = false;

    /// <summary>
    /// Step action to execute when this gate completes (optional).
    /// </summary>
    public string? OnCompleteAction { get; set; }

    /// <summary>
    /// Returns true if all required fields have been collected.
    /// </summary>
    public bool HasAllRequiredFields =>
        RequiredFields.All(f => CollectedFields.ContainsKey(f));

    /// <summary>
    /// Gets percentage of required fields collected.
    /// </summary>
    public int FieldProgress =>
        RequiredFields.Count > 0
            ? (int)((double)RequiredFields.Count(f => CollectedFields.ContainsKey(f)) / RequiredFields.Count * 100)
            : 100;

    /// <summary>
    /// Sets a field value.
    /// </summary>
    public void SetField(string fieldName, object? value)
    {
        // An existing field is overwritten; a stored null still counts as collected for
        // HasAllRequiredFields and FieldProgress.
        CollectedFields[fieldName] = value;
    }

    /// <summary>
    /// Gets a field value, or default if not present.
    /// </summary>
    public T? GetField<T>(string fieldName)
    {
        // A missing field and a value of another type both return default.
        if (CollectedFields.TryGetValue(fieldName, out var value) && value is T typedValue)
            return typedValue;
        return default;
    }

    /// <summary>
    /// Creates a deep copy of this gate.
    /// </summary>
    public WorkflowGate Clone()
    {
        // Collections are copied, but the objects held in CollectedFields are shared with the
        // original gate.
        return new WorkflowGate
        {
            Id = Id,
            Name = Name,
            ShortName = ShortName,
            Type = Type,
            AutoAdvance = AutoAdvance,
            PromptHint = PromptHint,
            RequiredFields = new List<string>(RequiredFields),
            SuggestedQuestions = new List<string>(SuggestedQuestions),
            IsComplete = IsComplete,
            CollectedFields = new Dictionary<string, object?>(CollectedFields),
            OnCompleteAction = OnCompleteAction
        };
    }
}

/// <summary>
/// Result of attempting to advance through a workflow gate.
/// </summary>
public class GateAdvanceResult
{
    /// <summary>
    /// Whether the advancement was successful.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Message describing the result.
    /// </summary>
    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// The gate that was just completed (if any).
    /// </summary>
    public string? CompletedGateName { get; set; }

    /// <summary>
    /// The new current gate after advancement (if any).
    /// </summary>
    public string? NextGateName { get; set; }

    /// <summary>
    /// Gate type of the completed gate.
    /// </summary>
    public GateType? CompletedGateType { get; set; }

    /// <summary>
    /// Gate type of the next gate.
    /// </summary>
    public GateType? NextGateType { get; set; }

    /// <summary>
    /// Instructions for the next gate.
    /// </summary>
    public string? NextGateInstructions { get; set; }

    /// <summary>
    /// Whether the next gate will auto-advance.
    /// </summary>
    public bool NextGateAutoAdvance { get; set; }

    /// <summary>
    /// Fields that are missing for gate completion.
    /// </summary>
    public List<string> MissingFields { get; set; } = new();

    /// <summary>
    /// Whether the entire workflow is now complete.
    /// </summary>
    public bool WorkflowComplete { get; set; }

    /// <summary>
    /// Step action to execute (if gate has OnCompleteAction).
    /// </summary>
    public string? ActionToExecute { get; set; }
}
