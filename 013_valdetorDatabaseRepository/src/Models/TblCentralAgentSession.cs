/*
 * Records one agent session per row, storing the feature, license, tenant and project it ran for,
 * with both the ids and the names. It also holds the agent model, task ARN, state, notification
 * time, and created, started, stopped and modified timestamps. Its activity events, artifacts,
 * chat messages, lifecycle events and email notifications each point back through SessionId and
 * start as empty lists.
 */
using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Hunter investigation tracking. One row per Start-the-agent invocation. Central writes all columns.
/// Mirrors the shape of TblCentralBackgroundTask, but scoped to Hunter rather than generic background tasks.
/// </summary>
public partial class TblCentralAgentSession
{
    public Guid SessionId { get; set; }

    public string FeatureKind { get; set; } = null!;

    public Guid FeatureId { get; set; }

    public string LicenseKey { get; set; } = null!;

    public Guid TenantId { get; set; }

    public string TenantName { get; set; } = null!;

    public Guid ProjectId { get; set; }

    public string ProjectName { get; set; } = null!;

    public string InvestigationName { get; set; } = null!;

    public Guid? CreatedByUserId { get; set; }

    public string? CreatedByUserEmail { get; set; }

    public string? SourceKind { get; set; }

    public string? SourceIdentifier { get; set; }

    public string? AgentVariant { get; set; }

    public string AgentModel { get; set; } = null!;

    /// <summary>
    /// TaskArn is nullable here and on each TblCentralAgentLifecycleEvent, so both the session row
    /// and its individual events can carry one.
    /// </summary>
    public string? TaskArn { get; set; }

    /// <summary>
    /// State is a plain string rather than an enum, so whatever value a writer supplies is stored
    /// as is.
    /// </summary>
    public string State { get; set; } = null!;

    /// <summary>
    /// NotificationSentAt stays null until it is set; the individual email attempts are logged
    /// separately in TblCentralEmailNotifications.
    /// </summary>
    public DateTime? NotificationSentAt { get; set; }

    /// <summary>
    /// DateCreated and DateModified are required, while DateStarted and DateStopped are nullable,
    /// so a row can exist before the session has started or stopped.
    /// </summary>
    public DateTime DateCreated { get; set; }

    public DateTime? DateStarted { get; set; }

    public DateTime? DateStopped { get; set; }

    public DateTime DateModified { get; set; }

    /// <summary>
    /// Retained for the LicenseEmail backfill -- unrelated to the composite LicenseKey.
    /// </summary>
    public string? LicenseEmail { get; set; }

    public virtual ICollection<TblCentralAgentActivityEvent> TblCentralAgentActivityEvents { get; set; } = new List<TblCentralAgentActivityEvent>();

    public virtual ICollection<TblCentralAgentArtifact> TblCentralAgentArtifacts { get; set; } = new List<TblCentralAgentArtifact>();

    public virtual ICollection<TblCentralAgentChatMessage> TblCentralAgentChatMessages { get; set; } = new List<TblCentralAgentChatMessage>();

    public virtual ICollection<TblCentralAgentLifecycleEvent> TblCentralAgentLifecycleEvents { get; set; } = new List<TblCentralAgentLifecycleEvent>();

    public virtual ICollection<TblCentralEmailNotification> TblCentralEmailNotifications { get; set; } = new List<TblCentralEmailNotification>();
}
