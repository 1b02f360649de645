using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// A data source reached through a gateway machine, holding run hours and timezone data for its
/// jobs.
/// </summary>
public class TblGatewayDatasource
{
    public Guid DatasourceId { get; set; }

    public Guid TenantId { get; set; }

    public string MachineName { get; set; }

    public string DatasourceName { get; set; }

    public string DatasourceType { get; set; }

    public string Description { get; set; }

    /// <summary>
    /// Run hours stored as JSON text, read against LocalTimezoneId.
    /// </summary>
    public string RunhoursJson { get; set; }

    public string LocalTimezoneId { get; set; }

    public DateTime DateCreated { get; set; }

    public string CreatedBy { get; set; }

    public DateTime? DateModified { get; set; }

    public string DatasourceSettings { get; set; }

    /// <summary>
    /// Local Timezone Id
    /// </summary>
    public string DatasourceTimezoneId { get; set; }

    /// <summary>
    /// Numer of concurrent jobs that can be run on the same datasource, if this is null then only one job can be run at a time
    /// </summary>
    public int? ConcurrentJobs { get; set; }

    public virtual ICollection<TblGatewayJobGroup> TblGatewayJobGroups { get; set; } = new List<TblGatewayJobGroup>();

    public virtual ICollection<TblGatewayJob> TblGatewayJobs { get; set; } = new List<TblGatewayJob>();
}
