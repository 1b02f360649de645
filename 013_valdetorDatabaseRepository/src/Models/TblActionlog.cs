using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// An activity logged by the application (what, on which entity, by whom, how long); the
/// VwActionlog view reads these rows.
/// </summary>
public class TblActionlog
{
    public int ActionlogId { get; set; }

    public string SessionId { get; set; }

    public string ActivityName { get; set; }

    public DateOnly StartDate { get; set; }

    public TimeOnly StartTime { get; set; }

    public double? DurationMilliseconds { get; set; }

    public bool IsHighResolution { get; set; }

    public string UserEmail { get; set; }

    public string EntityType { get; set; }

    public Guid? EntityId { get; set; }

    public string EntityName { get; set; }

    public Guid? ParentEntityId { get; set; }

    public string ParentEntityName { get; set; }

    public Guid? ProjectId { get; set; }

    public string ProjectName { get; set; }

    public Guid? TenantId { get; set; }

    public string TenantName { get; set; }

    public string CustomValues { get; set; }

    public string ApplicationLayer { get; set; }

    public string Source { get; set; }

    public string MachineName { get; set; }

    public string Outcome { get; set; }

    public string ActivityDetails { get; set; }

    public string ErrorMessage { get; set; }

    public int? ProcessId { get; set; }

    public string ProcessName { get; set; }

    public long? PrivateMemorySize64 { get; set; }

    public string InstanceId { get; set; }

    public Guid? ExecutionId { get; set; }

    public int? CaseCount { get; set; }

    public int? EventCount { get; set; }

    public string EngineVersion { get; set; }

    public string WebVersion { get; set; }
}
