namespace valdetor.AutomatedActions.Models;

/// <summary>
/// Data transfer object representing an action trigger configuration
/// </summary>
public record ActionTriggerDto
{
    /// <summary>
    /// The unique identifier for the action trigger
    /// </summary>
    public Guid ActionTriggerId { get; init; }

    /// <summary>
    /// The type of trigger that determines when the action should execute
    /// </summary>
    public required ActionTriggerType ActionTriggerType { get; set; }

    /// <summary>
    /// The date and time when this trigger should become active
    /// </summary>
    public DateTime StartDate { get; set; }

    /// <summary>
    /// Trigger-specific configuration as a JSON string
    /// </summary>
    public string? Settings { get; set; }

    /// <summary>
    /// Frequency configuration for scheduled triggers
    /// </summary>
    public string? Frequency { get; set; }

    /// <summary>
    /// Name of the event for event-based triggers
    /// </summary>
    public string? EventName { get; set; }
}
