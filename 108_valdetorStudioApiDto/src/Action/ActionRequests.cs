using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Action
{
    /// <summary>
    /// A new action of a project: its name, whether it runs, its time limit, its steps and its triggers.
    /// </summary>
    public record CreateActionRequest
    {
        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Name is required")]
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("description")]
        public string? Description { get; set; }

        [JsonPropertyName("isEnabled")]
        public bool IsEnabled { get; set; } = true;

        [JsonPropertyName("maxRunTime")]
        public int MaxRunTime { get; set; }

        [JsonPropertyName("steps")]
        public List<ActionStepRequest> Steps { get; set; } = new List<ActionStepRequest>();

        [JsonPropertyName("triggers")]
        public List<ActionTriggerRequest>? Triggers { get; set; }
    }

    /// <summary>
    /// One step of a new action; a step number of 0 takes the step's place in the list.
    /// </summary>
    public record ActionStepRequest
    {
        [JsonPropertyName("stepNumber")]
        public int StepNumber { get; set; }

        [JsonPropertyName("stepType")]
        public string StepType { get; set; }

        [JsonPropertyName("description")]
        public string? Description { get; set; }

        [JsonPropertyName("settings")]
        public string? Settings { get; set; }
    }

    /// <summary>
    /// One trigger of a new action (Scheduled when the type is not known); the start date is today when unset.
    /// </summary>
    public record ActionTriggerRequest
    {
        [JsonPropertyName("triggerType")]
        public string? TriggerType { get; set; }

        [JsonPropertyName("settings")]
        public string? Settings { get; set; }

        [JsonPropertyName("frequency")]
        public string? Frequency { get; set; }

        [JsonPropertyName("eventName")]
        public string? EventName { get; set; }

        [JsonPropertyName("startDate")]
        public DateOnly? StartDate { get; set; }
    }

    /// <summary>
    /// Changes to an action; a field left unset keeps its value, a list given replaces the action's steps or triggers.
    /// </summary>
    public record UpdateActionRequest
    {
        [JsonPropertyName("name")]
        public string? Name { get; set; }

        [JsonPropertyName("description")]
        public string? Description { get; set; }

        [JsonPropertyName("isEnabled")]
        public bool? IsEnabled { get; set; }

        [JsonPropertyName("maxRunTime")]
        public int? MaxRunTime { get; set; }

        [JsonPropertyName("steps")]
        public List<UpdateActionStepRequest>? Steps { get; set; }

        [JsonPropertyName("triggers")]
        public List<UpdateActionTriggerRequest>? Triggers { get; set; }
    }

    /// <summary>
    /// One step of an updated action; without an id it is a new step.
    /// </summary>
    public record UpdateActionStepRequest
    {
        [JsonPropertyName("stepId")]
        public Guid? StepId { get; set; }

        [JsonPropertyName("stepNumber")]
        public int? StepNumber { get; set; }

        [JsonPropertyName("stepType")]
        public string? StepType { get; set; }

        [JsonPropertyName("description")]
        public string? Description { get; set; }

        [JsonPropertyName("settings")]
        public string? Settings { get; set; }
    }

    /// <summary>
    /// One trigger of an updated action; without an id it is a new trigger.
    /// </summary>
    public record UpdateActionTriggerRequest
    {
        [JsonPropertyName("triggerId")]
        public Guid? TriggerId { get; set; }

        [JsonPropertyName("triggerType")]
        public string? TriggerType { get; set; }

        [JsonPropertyName("settings")]
        public string? Settings { get; set; }

        [JsonPropertyName("frequency")]
        public string? Frequency { get; set; }

        [JsonPropertyName("eventName")]
        public string? EventName { get; set; }

        [JsonPropertyName("startDate")]
        public DateOnly? StartDate { get; set; }
    }
}
