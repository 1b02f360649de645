using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Immutable snapshot of a BPMN diagram at a point in time. The snapshot is taken on every save
/// so TblBpmnDiagram.CurrentRevisionNumber always has a matching row. The optional reviewer
/// comment (set during revision approval) lives on TblBpmnApproval, not here.
/// </summary>
public partial class TblBpmnDiagramRevision
{
    public Guid BpmnRevisionId { get; set; }

    public Guid BpmnDiagramId { get; set; }

    /// <summary>
    /// Unique per diagram; each save adds the next number, for example 3 after 2.
    /// </summary>
    public int RevisionNumber { get; set; }

    /// <summary>
    /// Serialized bpmn-moddle XML. The browser is the source of truth per L6 — never a JSON tree.
    /// </summary>
    public string BpmnXml { get; set; } = null!;

    public string? Comment { get; set; }

    public DateTime CreatedAt { get; set; }

    public Guid? CreatedByUserId { get; set; }

    public virtual TblBpmnDiagram BpmnDiagram { get; set; } = null!;
}
