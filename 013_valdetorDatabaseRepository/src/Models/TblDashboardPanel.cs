/*
 * Holds one panel on a dashboard: its class name, title, description, linked block, settings text,
 * grid size and position, and audit users.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public class TblDashboardPanel
{
    public Guid DashboardPanelId { get; set; }

    public string DashboardPanelClassname { get; set; }

    public Guid DashboardId { get; set; }

    public string Title { get; set; }

    public string Descrition { get; set; }

    public Guid BlockId { get; set; }

    public string SpecialSettings { get; set; }

    /// <summary>
    /// SizeX, SizeY, Row and Column are plain integers, and nothing here checks their range.
    /// </summary>
    public int SizeX { get; set; }

    public int SizeY { get; set; }

    public int Row { get; set; }

    public int Column { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateModified { get; set; }

    public Guid? CreatedBy { get; set; }

    public Guid? ModifiedBy { get; set; }

    public virtual TblUser CreatedByNavigation { get; set; }

    public virtual TblDashboard Dashboard { get; set; }

    public virtual TblUser ModifiedByNavigation { get; set; }
}
