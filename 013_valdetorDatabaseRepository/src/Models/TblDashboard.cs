/*
 * Describes one project dashboard: name, description, thumbnail, ordering, type flags, last view
 * time and an optional compressed package byte array. It also carries the creating and modifying
 * users and the panels it contains.
 */
using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

public class TblDashboard
{
    public Guid DashboardId { get; set; }

    public Guid ProjectId { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateModified { get; set; }

    public Guid CreatedBy { get; set; }

    public Guid? ModifiedBy { get; set; }

    public string ThumbnailUrl { get; set; }

    /// <summary>
    /// This is a decimal, so a value such as 1.5 can sit between orders 1 and 2.
    /// </summary>
    public decimal DashboardOrder { get; set; }

    public bool IsNotebookDashboard { get; set; }

    public bool IsOperationCenter { get; set; }

    public DateTime LastViewTime { get; set; }

    public int CopilotInitialStatus { get; set; }

    public int? DashboardType { get; set; }

    /// <summary>
    /// Stores the compressed .mwb dashboard template package (zstd-compressed bytes).
    /// Only populated when DashboardType == 1 (WorkingDashboard).
    /// </summary>
    public byte[] DashboardPackage { get; set; }

    /// <summary>
    /// These hold the user rows named by CreatedBy and ModifiedBy; CreatedBy is required, while
    /// ModifiedBy may be null.
    /// </summary>
    public virtual TblUser CreatedByNavigation { get; set; }

    public virtual TblUser ModifiedByNavigation { get; set; }

    public virtual TblProject Project { get; set; }

    public virtual ICollection<TblDashboardPanel> TblDashboardPanels { get; set; } = new List<TblDashboardPanel>();
}
