using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// An "AI→BPMN from files" investigation: valdetor-next provisions the per-investigation identity
/// (this row, schema <c>bpmai</c>) and the shared SalesAIAgents sandbox for an external agent
/// (desktop daemon today, a cloud runtime later). This NEVER drives a localhost server.
/// </summary>
public partial class TblBpmnAiInvestigation
{
    public Guid BpmnAiInvestigationId { get; set; }

    public Guid TenantId { get; set; }

    /// <summary>
    /// Required project; every investigation sits under one project.
    /// </summary>
    public Guid ProjectId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    /// <summary>
    /// Local path of the shared SalesAIAgents checkout this investigation runs in. Single shared
    /// sandbox for now; per-investigation sandboxes are a later change.
    /// </summary>
    public string SandboxPath { get; set; } = null!;

    /// <summary>
    /// AgentModel is optional, so a backend may run with its own default model.
    /// </summary>
    public string AgentBackend { get; set; } = null!;

    public string? AgentModel { get; set; }

    /// <summary>Convenience cache of the derived status (NotStarted/Running/WaitingForReview/Completed/Failed). Enum is NEVER persisted — set as literal strings.</summary>
    public string LastRunStatus { get; set; } = null!;

    /// <summary>
    /// Null until the first run starts; LastRunFinishedAt stays null while a run is in progress.
    /// </summary>
    public DateTime? LastRunStartedAt { get; set; }

    public DateTime? LastRunFinishedAt { get; set; }

    /// <summary>
    /// Unlike most CreatedBy columns here, this one is required.
    /// </summary>
    public Guid CreatedBy { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime DateModified { get; set; }

    /// <summary>When the daemon last pushed the bpmai_* output rows to valdetor-next; drives the "last synced" display. Null until the first sync.</summary>
    public DateTime? LastOutputsSyncedAt { get; set; }

    /// <summary>
    /// When set, a notification is expected once the run reaches a finished status.
    /// </summary>
    public bool EmailWhenDone { get; set; }

    public virtual TblProject Project { get; set; } = null!;

    public virtual ICollection<TblBpmnAiInvestigationInput> TblBpmnAiInvestigationInputs { get; set; } = new List<TblBpmnAiInvestigationInput>();

    public virtual ICollection<TblBpmnAiInvestigationOutput> TblBpmnAiInvestigationOutputs { get; set; } = new List<TblBpmnAiInvestigationOutput>();
}
