using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// A review pass over one revision of a diagram: who must decide (responsible + examiners) and
/// what they decide. Status: Pending → Approved | Rejected (terminal). Distinct from
/// TblBpmnApprovalDecision.DeciderRole, which records the role an actual decider acted in.
/// </summary>
public partial class TblBpmnApproval
{
    public Guid BpmnApprovalId { get; set; }

    public Guid BpmnDiagramId { get; set; }

    /// <summary>
    /// Ties the pass to one revision; a later revision needs its own approval row.
    /// </summary>
    public int RevisionNumber { get; set; }

    /// <summary>Pending | Approved | Rejected (set as literal strings — the model enum is NEVER persisted).</summary>
    public string Status { get; set; } = null!;

    public DateTime SubmittedAt { get; set; }

    public Guid? SubmittedByUserId { get; set; }

    /// <summary>
    /// DecidedAt and DecidedByUserId stay null while Status is Pending.
    /// </summary>
    public DateTime? DecidedAt { get; set; }

    public Guid? DecidedByUserId { get; set; }

    /// <summary>Aggregate reviewer comment recorded at the terminal outcome (per-decider comments live on TblBpmnApprovalDecision).</summary>
    public string? Comment { get; set; }

    public Guid? ResponsibleUserId { get; set; }

    /// <summary>
    /// Examiner and observer ids are stored as JSON text, not as join rows, so they cannot be
    /// constrained by foreign keys.
    /// </summary>
    public string? ExaminerUserIdsJson { get; set; }

    public string? ObserverUserIdsJson { get; set; }

    /// <summary>Free-text instructions from the responsible to the examiners for this pass.</summary>
    public string? Note { get; set; }

    /// <summary>Optional deadline for this pass; drives the "overdue" badge on the diagram list.</summary>
    public DateTime? DueAt { get; set; }

    public virtual TblBpmnDiagram BpmnDiagram { get; set; } = null!;

    public virtual ICollection<TblBpmnApprovalDecision> TblBpmnApprovalDecisions { get; set; } = new List<TblBpmnApprovalDecision>();
}
