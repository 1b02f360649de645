using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>A dashboard built from an AI report.</summary>
public class TblAiDashboard
{
    public Guid AiDashboardId { get; set; }

    public Guid AiReportId { get; set; }

    public string Name { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateModified { get; set; }
}
