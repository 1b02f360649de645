using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Tenant-scoped BPMN process diagram with version history and a draft→review→published
/// lifecycle. <c>CurrentRevisionNumber</c> is the mutable head; every save snapshots a new row
/// in TblBpmnDiagramRevision.
/// </summary>
public partial class TblBpmnDiagram
{
    public Guid BpmnDiagramId { get; set; }

    public Guid TenantId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    /// <summary>
    /// Draft | InReview | Published (set as literal strings — the model enum is NEVER persisted as an integer).
    /// </summary>
    public string LifecycleState { get; set; } = null!;

    public Guid? OwnerUserId { get; set; }

    public DateTime CreatedAt { get; set; }

    public Guid? CreatedByUserId { get; set; }

    public DateTime? DateModified { get; set; }

    public Guid? ModifiedByUserId { get; set; }

    /// <summary>
    /// Must always match a RevisionNumber row in TblBpmnDiagramRevision for this diagram.
    /// </summary>
    public int CurrentRevisionNumber { get; set; }

    public DateTime? SubmittedForReviewAt { get; set; }

    public DateTime? PublishedAt { get; set; }

    /// <summary>
    /// Set together with ReapprovalCadenceDays; a null cadence means no recurring reapproval.
    /// </summary>
    public DateTime? NextReapprovalDueAt { get; set; }

    public int? ReapprovalCadenceDays { get; set; }

    /// <summary>
    /// The owning project. Required.
    /// </summary>
    public Guid ProjectId { get; set; }

    public virtual ICollection<TblBpmnApproval> TblBpmnApprovals { get; set; } = new List<TblBpmnApproval>();

    public virtual ICollection<TblBpmnComment> TblBpmnComments { get; set; } = new List<TblBpmnComment>();

    public virtual ICollection<TblBpmnDiagramRevision> TblBpmnDiagramRevisions { get; set; } = new List<TblBpmnDiagramRevision>();

    public virtual TblProject Project { get; set; } = null!;
}
