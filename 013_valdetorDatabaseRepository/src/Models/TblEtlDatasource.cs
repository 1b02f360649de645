/*
 * Holds a tenant's ETL data source: its name, type, connection string, description and audit
 * fields.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public class TblEtlDatasource
{
    public Guid EtlDatasourceId { get; set; }

    public Guid TenantId { get; set; }

    /// <summary>
    /// The null! initializer only silences nullable warnings, so these strings stay null until they
    /// are assigned.
    /// </summary>
    public string DatasourceName { get; set; } = null!;

    public string DatasourceType { get; set; } = null!;

    public string ConnectionString { get; set; } = null!;

    public string? Description { get; set; }

    public DateTime DateCreated { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime? DateModified { get; set; }
}
