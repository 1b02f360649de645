using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// A single decision (or comment) recorded against a BPMN approval. <c>DeciderRole</c> is one of
/// <c>responsible</c>, <c>examiner</c>, <c>observer</c> — the role of the user at the time they
/// acted (mirrors the v38 TaskDrafter <c>ApprovalDecision.DeciderRole</c> string convention).
/// <c>Decision</c> is one of <c>approve</c>, <c>reject</c>, <c>revise_and_approve</c>,
/// <c>comment</c> (a comment is recorded without an outcome change).
/// </summary>
public partial class TblBpmnApprovalDecision
{
    public Guid BpmnApprovalDecisionId { get; set; }

    public Guid BpmnApprovalId { get; set; }

    /// <summary>
    /// DeciderRole is text and Decision is text; each decision row stands alone, so one user may
    /// leave several.
    /// </summary>
    public Guid DeciderUserId { get; set; }

    public string DeciderRole { get; set; } = null!;

    public string Decision { get; set; } = null!;

    public string? Comment { get; set; }

    public DateTime DecidedAt { get; set; }

    public virtual TblBpmnApproval BpmnApproval { get; set; } = null!;
}
