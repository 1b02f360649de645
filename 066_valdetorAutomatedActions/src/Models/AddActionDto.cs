namespace valdetor.AutomatedActions.Models;

/// <summary>
/// Represents the input parameters for creating a new action in the system
/// </summary>
public record AddActionDto
{
    /// <summary>
    /// The unique identifier for the project that will contain this action
    /// </summary>
    public required Guid ProjectId { get; set; }

    /// <summary>
    /// The display name for the new action
    /// </summary>
    public required string ActionName { get; set; }

    /// <summary>
    /// Optional detailed description of what this action is designed to accomplish
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Indicates whether the action should be created in a disabled state
    /// </summary>
    public bool Disabled { get; set; }

    /// <summary>
    /// The maximum number of seconds this action can execute before being terminated
    /// </summary>
    public int MaxRunTime { get; set; }

    /// <summary>
    /// Optional action identifier to execute if this action fails with an error
    /// </summary>
    public Guid? OnErrorActionId { get; set; }

    /// <summary>
    /// Optional JSON definition of the input parameters this action expects to receive
    /// </summary>
    public string? ParameterJson { get; set; }

    /// <summary>
    /// Optional JSON definition of the output parameters this action will produce
    /// </summary>
    public string? OutputJson { get; set; }

    /// <summary>
    /// Collection of entities associated with this action for access control and organization
    /// </summary>
    public ActionEntityDto[]? ActionEntities { get; set; }

    /// <summary>
    /// The required collection of steps that define what this action does when executed
    /// </summary>
    public required ActionStepDto[] ActionSteps { get; set; }

    /// <summary>
    /// Optional collection of triggers that determine when this action should automatically execute
    /// </summary>
    public ActionTriggerDto[]? ActionTriggers { get; set; }
}
