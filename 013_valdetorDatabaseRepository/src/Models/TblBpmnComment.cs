using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Threaded comment on a BPMN diagram (or, via <c>ElementId</c>, on a specific element inside it).
/// <c>ParentCommentId</c> = null for a top-level comment; a reply points at its parent. Soft-deleted
/// comments keep their body so threads don't collapse — mirrors the notebook block-comment shape.
/// </summary>
public partial class TblBpmnComment
{
    public Guid BpmnCommentId { get; set; }

    public Guid BpmnDiagramId { get; set; }

    /// <summary>
    /// A reply's parent must be on the same diagram for threads to render together.
    /// </summary>
    public Guid? ParentCommentId { get; set; }

    public string? ElementId { get; set; }

    public Guid AuthorUserId { get; set; }

    public string Body { get; set; } = null!;

    /// <summary>
    /// Resolution is a flag on the comment, not a status change on the diagram.
    /// </summary>
    public bool IsResolved { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateModified { get; set; }

    public virtual TblBpmnDiagram BpmnDiagram { get; set; } = null!;
}
