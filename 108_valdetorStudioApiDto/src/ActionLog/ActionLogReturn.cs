using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.ActionLog
{
    /// <summary>
    /// One action log entry: what was done, by whom, on which entity, when, how long it took and how it ended.
    /// </summary>
    public record ActionLogReturn
    {
        [JsonPropertyName("actionLogId")]
        public int ActionLogId { get; set; }

        [JsonPropertyName("sessionId")]
        public string? SessionId { get; set; }

        [JsonPropertyName("activityName")]
        public string? ActivityName { get; set; }

        [JsonPropertyName("startDate")]
        public DateOnly StartDate { get; set; }

        [JsonPropertyName("startTime")]
        public TimeOnly StartTime { get; set; }

        [JsonPropertyName("durationMilliseconds")]
        public double? DurationMilliseconds { get; set; }

        [JsonPropertyName("userEmail")]
        public string? UserEmail { get; set; }

        [JsonPropertyName("entityType")]
        public string? EntityType { get; set; }

        [JsonPropertyName("entityId")]
        public Guid? EntityId { get; set; }

        [JsonPropertyName("entityName")]
        public string? EntityName { get; set; }

        [JsonPropertyName("parentEntityId")]
        public Guid? ParentEntityId { get; set; }

        [JsonPropertyName("parentEntityName")]
        public string? ParentEntityName { get; set; }

        [JsonPropertyName("projectId")]
        public Guid? ProjectId { get; set; }

        [JsonPropertyName("projectName")]
        public string? ProjectName { get; set; }

        [JsonPropertyName("outcome")]
        public string? Outcome { get; set; }

        [JsonPropertyName("errorMessage")]
        public string? ErrorMessage { get; set; }

        [JsonPropertyName("source")]
        public string? Source { get; set; }

        [JsonPropertyName("applicationLayer")]
        public string? ApplicationLayer { get; set; }

        [JsonPropertyName("machineName")]
        public string? MachineName { get; set; }

        [JsonPropertyName("activityDetails")]
        public string? ActivityDetails { get; set; }

        [JsonPropertyName("executionId")]
        public Guid? ExecutionId { get; set; }

        [JsonPropertyName("caseCount")]
        public int? CaseCount { get; set; }

        [JsonPropertyName("eventCount")]
        public int? EventCount { get; set; }
    }

    /// <summary>
    /// One page of action log entries and the number of entries matching the query.
    /// </summary>
    public record ActionLogListReturn
    {
        [JsonPropertyName("logs")]
        public List<ActionLogReturn> Logs { get; set; } = new List<ActionLogReturn>();

        [JsonPropertyName("totalCount")]
        public int TotalCount { get; set; }

        [JsonPropertyName("page")]
        public int Page { get; set; }

        [JsonPropertyName("pageSize")]
        public int PageSize { get; set; }
    }
}
