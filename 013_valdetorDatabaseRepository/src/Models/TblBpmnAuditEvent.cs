using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Tenant-scoped audit log of BPMN lifecycle / content / approval events. JSON details are kept
/// for future per-event-type shape evolution.
/// </summary>
public partial class TblBpmnAuditEvent
{
    public Guid BpmnAuditEventId { get; set; }

    public Guid TenantId { get; set; }

    /// <summary>
    /// Nullable so tenant-level events not tied to a single diagram can still be logged.
    /// </summary>
    public Guid? BpmnDiagramId { get; set; }

    public string EventType { get; set; } = null!;

    public Guid? ActorUserId { get; set; }

    public DateTime At { get; set; }

    public string? DetailsJson { get; set; }

    public virtual TblTenant Tenant { get; set; } = null!;
}
