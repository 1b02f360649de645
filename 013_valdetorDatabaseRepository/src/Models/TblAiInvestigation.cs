using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>An AI investigation of a project, with its inputs and the reports it produced.</summary>
public class TblAiInvestigation
{
    public Guid AiInvestigationId { get; set; }

    public Guid ProjectId { get; set; }

    public Guid TenantId { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public string AgentBackend { get; set; }

    public string AgentModel { get; set; }

    public string ReportingPackage { get; set; }

    public string SandboxPath { get; set; }

    public DateTime? LastRunStartedAt { get; set; }

    public DateTime? LastRunFinishedAt { get; set; }

    public bool EmailWhenDone { get; set; }

    public Guid? CreatedBy { get; set; }

    public string LastRunStatus { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateModified { get; set; }

    public virtual TblProject Project { get; set; }

    public virtual ICollection<TblAiInvestigationInput> TblAiInvestigationInputs { get; set; } = new List<TblAiInvestigationInput>();

    public virtual ICollection<TblAiReport> TblAiReports { get; set; } = new List<TblAiReport>();
}
