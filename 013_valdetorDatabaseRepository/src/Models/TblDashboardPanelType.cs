/*
 * Stores a panel type's class name and creation time, with a set of related panels.
 */
using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

public class TblDashboardPanelType
{
    public Guid DashboardPanelTypeId { get; set; }

    public string ClassName { get; set; }

    public DateTime DateCreated { get; set; }

    public virtual ICollection<TblDashboardPanel> TblDashboardPanel { get; set; } = new HashSet<TblDashboardPanel>();
}
