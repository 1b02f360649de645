namespace valdetor.AutomatedActions.Models;

/// <summary>
/// Represents a single step of an action,
/// containing its position, type and settings
/// </summary>
public record ActionStepDto
{
    /// <summary>
    /// The unique identifier for this action step
    /// </summary>
    public Guid ActionStepId { get; set; }

    /// <summary>
    /// The order position of this step within the action
    /// </summary>
    public int ActionStepNumber { get; set; }

    /// <summary>
    /// A human-readable description of what this action step does
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// The fully qualified .NET type name of the action step implementation
    /// </summary>
    public string? ActionStepType { get; set; }

    /// <summary>
    /// JSON-serialized configuration settings specific to this action step type
    /// </summary>
    public string? ActionStepSettings { get; set; }
}
