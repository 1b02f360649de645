using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// One row per PI project for a tenant. This is the platform side of a
/// PI project: the workspace, binding (studio project, source dataset,
/// case notion), running ECS info, and lifecycle state. The per-project
/// database lives independently in the shared SqlInstanceB as
/// valdetor_PI_&lt;tenantId-dashed&gt;_&lt;piProjectId-dashed&gt;; when the project ends
/// that database is emptied and its schema kept as a shell.
/// </summary>
public partial class TblPiProject
{
    /// <summary>
    /// A tenant can hold several PI projects; the per-project database name is built from the
    /// dashed tenant and project ids.
    /// </summary>
    public Guid PiProjectId { get; set; }

    public Guid TenantId { get; set; }

    public string Name { get; set; }

    public Guid StudioProjectId { get; set; }

    public Guid SourceDatasetId { get; set; }

    /// <summary>
    /// Studio project name, cached for display.
    /// </summary>
    public string StudioProjectName { get; set; }

    public string SourceDatasetName { get; set; }

    /// <summary>
    /// Comma-separated list of attributes that make up the case notion.
    /// </summary>
    public string CaseNotion { get; set; }

    /// <summary>
    /// The attributes offered as case-notion choices (from the notebook code);
    /// CaseNotion is the subset chosen.
    /// </summary>
    public string CaseNotionOptions { get; set; }

    public string Size { get; set; }

    /// <summary>
    /// NotSetup | Available | Starting | Running | Stopping | Ending | Ended | Error
    /// </summary>
    public string State { get; set; }

    public string DirectoryName { get; set; }

    public string Hostname { get; set; }

    public string TaskDefinition { get; set; }

    /// <summary>
    /// TaskArn identifies the running container task; these fields describe the current running
    /// instance.
    /// </summary>
    public string TaskArn { get; set; }

    /// <summary>
    /// The counts are nullable, so they stay null until the project has been counted.
    /// </summary>
    public long? EventCount { get; set; }

    public long? CaseCount { get; set; }

    public string RunningImage { get; set; }

    public string RunningBuildCommit { get; set; }

    public string RunningBuildDigest { get; set; }

    public string LastError { get; set; }

    public Guid? CreatedBy { get; set; }

    public DateTime DateCreated { get; set; }

    /// <summary>
    /// Changed on each state move; DateStateVerified records the last confirmation of the state.
    /// </summary>
    public DateTime DateStateChanged { get; set; }

    public DateTime? DateRunningSince { get; set; }

    public DateTime? DateLastUsed { get; set; }

    public DateTime? DateStateVerified { get; set; }

    /// <summary>
    /// Optional link to a platform project, separate from StudioProjectId.
    /// </summary>
    public Guid? ProjectId { get; set; }

    /// <summary>
    /// Report count for the current window (counted on restart, batched by
    /// the backfill background service afterwards).
    /// </summary>
    public int? ReportCount { get; set; }

    /// <summary>
    /// The latest created_utc among the current-window reports - the
    /// watermark used to incrementally count new reports.
    /// </summary>
    public DateTime? ReportLatestUtc { get; set; }

    /// <summary>
    /// Records when the report count was last refreshed.
    /// </summary>
    public DateTime? DateReportsCounted { get; set; }

    /// <summary>
    /// Change flow state: Idle | Dumping | Restoring | Failed.
    /// </summary>
    public string Operation { get; set; }

    public string OperationTaskArn { get; set; }

    /// <summary>
    /// For a deferred switch: the project that starts once the dump completes.
    /// </summary>
    public string OperationNewName { get; set; }

    /// <summary>
    /// Marks when the current operation started.
    /// </summary>
    public DateTime? DateOperationBegan { get; set; }

    /// <summary>
    /// Size management: when enabled the platform nudges the user onto a
    /// better-suited size and moves the project automatically (with a grace
    /// period carried by the usual allow/deny approval flow).
    /// </summary>
    public bool AutoSize { get; set; }

    /// <summary>
    /// The size the most recent recommendation says to move to (null =
    /// already well-sized). Set by the recommendation check, cleared when a
    /// move is requested.
    /// </summary>
    public string SizeMoveTo { get; set; }

    /// <summary>
    /// The recommendation reason behind the pending or last automatic move.
    /// </summary>
    public string SizeMoveReason { get; set; }

    /// <summary>
    /// Set when an automatic move is requested, once SizeMoveTo has been cleared.
    /// </summary>
    public DateTime? DateSizeMoveRequested { get; set; }

    /// <summary>
    /// The size the last completed move moved away from.
    /// </summary>
    public string SizeMovedFrom { get; set; }

    /// <summary>
    /// Reason and date of the last completed move, kept alongside SizeMovedFrom.
    /// </summary>
    public string SizeMovedReason { get; set; }

    public DateTime? DateSizeMoved { get; set; }
}
