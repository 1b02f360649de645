using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.SemanticKernel.PiInfo.Workflows;

/// <summary>
/// Represents a single gate/step in a guided workflow.
/// </summary>
public class WorkflowGate
{
    /// <summary>
    /// Unique identifier for the gate (e.g., "discover", "identify").
    /// </summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// Display name for the gate (e.g., "Discover the Process").
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Short name for progress display (e.g., "Discover").
    /// </summary>
    public string ShortName { get; set; } = string.Empty;

    /// <summary>
    /// Type of interaction pattern for this gate.
    /// </summary>
    public GateType Type { get; set; }

    /// <summary>
    /// Prompt hint injected into AI context when this gate is active.
    /// </summary>
    public string PromptHint { get; set; } = string.Empty;

    /// <summary>
    /// Fields that must be collected before gate can complete.
    /// </summary>
    public List<string> RequiredFields { get; set; } = new();

    /// <summary>
    /// Suggested questions the AI can ask to help collect required fields.
    /// </summary>
    public List<string> SuggestedQuestions { get; set; } = new();

    /// <summary>
    /// Whether this gate is complete (all required fields collected and confirmed).
    /// </summary>
    public bool IsComplete { get; set; }

    /// <summary>
    /// Dictionary of field values collected for this gate.
    /// Key = field name, Value = collected value.
    /// </summary>
    public Dictionary<string, object> CollectedFields { get; set; } = new();

    /// <summary>
    /// Whether this gate is a Type B (autonomous) gate that should auto-advance.
    /// </summary>
    public bool AutoAdvance { get; set; }

    /// <summary>
    /// Action to execute on gate completion (e.g., "generate_document").
    /// </summary>
    public string? OnCompleteAction { get; set; }

    /// <summary>
    /// Checks if all required fields have been collected.
    /// </summary>
    public bool HasAllRequiredFields =>
        RequiredFields.All(f => CollectedFields.ContainsKey(f));

    /// <summary>
    /// Gets the progress of field collection (0-100).
    /// </summary>
    public int FieldProgress =>
        RequiredFields.Count > 0
            ? (int)((double)RequiredFields.Count(f => CollectedFields.ContainsKey(f)) / RequiredFields.Count * 100)
            : 100;

    /// <summary>
    /// Sets a field value that will be submitted when gate advances.
    /// </summary>
    public void SetField(string fieldName, object value)
    {
        // The field is only recorded here; it does not mark the gate complete or copy the value
        // into the workflow's CollectedData.
        CollectedFields[fieldName] = value;
    }

    /// <summary>
    /// Gets a typed field value, or default if not found.
    /// </summary>
    public T? GetField<T>(string fieldName)
    {
        // Matching is by runtime type only: a value stored as a string is not parsed into a
        // number, and a mismatch returns default.
        if (CollectedFields.TryGetValue(fieldName, out var value) && value is T typedValue)
        {
            return typedValue;
        }
        return default;
    }

    /// <summary>
    /// Creates a deep copy of the gate.
    /// </summary>
    public WorkflowGate Clone()
    {
        // Lists and the field dictionary are new instances, so adding to them on the copy leaves
        // the source gate untouched; the field values themselves are still shared references.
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
            CollectedFields = new Dictionary<string, object>(CollectedFields),
            OnCompleteAction = OnCompleteAction
        };
    }
}

/// <summary>
/// Result of attempting to advance through a gate.
/// </summary>
public class GateAdvanceResult
{
    /// <summary>
    /// Whether the advancement was successful.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Message explaining the result.
    /// </summary>
    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// The completed gate (null if advancement failed).
    /// </summary>
    public string? CompletedGateName { get; set; }

    /// <summary>
    /// Type of the completed gate.
    /// </summary>
    public GateType? CompletedGateType { get; set; }

    /// <summary>
    /// The new current gate after advancement.
    /// </summary>
    public string? NextGateName { get; set; }

    /// <summary>
    /// Type of the next gate.
    /// </summary>
    public GateType? NextGateType { get; set; }

    /// <summary>
    /// Prompt hint for the next gate's instructions.
    /// </summary>
    public string? NextGateInstructions { get; set; }

    /// <summary>
    /// Missing fields if advancement failed due to incomplete data.
    /// </summary>
    public List<string> MissingFields { get; set; } = new();

    /// <summary>
    /// Whether this was a Type B gate that needs auto-advance.
    /// </summary>
    public bool NextGateAutoAdvance { get; set; }

    /// <summary>
    /// Whether the workflow is now complete.
    /// </summary>
    public bool WorkflowComplete { get; set; }

    /// <summary>
    /// Action to execute if any (from OnCompleteAction).
    /// </summary>
    public string? ActionToExecute { get; set; }
}
