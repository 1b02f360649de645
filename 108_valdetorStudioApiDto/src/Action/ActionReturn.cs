using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Action
{
    /// <summary>
    /// Data transfer object for returning one action with its triggers and steps.
    /// </summary>
    public record ActionReturn
    {
        [JsonPropertyName("actionId")]
        public Guid ActionId { get; set; }

        [JsonPropertyName("projectId")]
        public Guid ProjectId { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; } = string.Empty;

        [JsonPropertyName("description")]
        public string? Description { get; set; }

        [JsonPropertyName("isEnabled")]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets the longest run time allowed for the action.
        /// </summary>
        [JsonPropertyName("maxRunTime")]
        public int MaxRunTime { get; set; }

        [JsonPropertyName("actionStatus")]
        public string? ActionStatus { get; set; }

        [JsonPropertyName("nextRunTime")]
        public DateTime? NextRunTime { get; set; }

        [JsonPropertyName("lastRunTime")]
        public DateTime? LastRunTime { get; set; }

        [JsonPropertyName("lastRunResult")]
        public string? LastRunResult { get; set; }

        [JsonPropertyName("dateCreated")]
        public DateTime DateCreated { get; set; }

        [JsonPropertyName("dateModified")]
        public DateTime? DateModified { get; set; }

        [JsonPropertyName("createdBy")]
        public Guid? CreatedBy { get; set; }

        [JsonPropertyName("modifiedBy")]
        public Guid? ModifiedBy { get; set; }

        [JsonPropertyName("triggers")]
        public List<ActionTriggerReturn> Triggers { get; set; } = new List<ActionTriggerReturn>();

        [JsonPropertyName("steps")]
        public List<ActionStepReturn> Steps { get; set; } = new List<ActionStepReturn>();
    }

    /// <summary>
    /// Data transfer object for returning a trigger of an action.
    /// </summary>
    public record ActionTriggerReturn
    {
        [JsonPropertyName("triggerId")]
        public Guid TriggerId { get; set; }

        [JsonPropertyName("actionId")]
        public Guid ActionId { get; set; }

        /// <summary>
        /// Gets or sets the trigger type, by name.
        /// </summary>
        [JsonPropertyName("triggerType")]
        public string TriggerType { get; set; } = string.Empty;

        [JsonPropertyName("settings")]
        public string? Settings { get; set; }

        [JsonPropertyName("frequency")]
        public string? Frequency { get; set; }

        [JsonPropertyName("eventName")]
        public string? EventName { get; set; }

        [JsonPropertyName("startDate")]
        public DateOnly StartDate { get; set; }

        [JsonPropertyName("dateCreated")]
        public DateTime DateCreated { get; set; }
    }

    /// <summary>
    /// Data transfer object for returning a step of an action.
    /// </summary>
    public record ActionStepReturn
    {
        [JsonPropertyName("stepId")]
        public Guid StepId { get; set; }

        [JsonPropertyName("actionId")]
        public Guid ActionId { get; set; }

        [JsonPropertyName("stepNumber")]
        public int StepNumber { get; set; }

        [JsonPropertyName("stepType")]
        public string? StepType { get; set; }

        [JsonPropertyName("description")]
        public string? Description { get; set; }

        [JsonPropertyName("settings")]
        public string? Settings { get; set; }

        [JsonPropertyName("dateCreated")]
        public DateTime DateCreated { get; set; }
    }
}
