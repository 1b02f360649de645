using System;

namespace valdetor.DataDesigner.Common.Models
{
    /// <summary>
    /// A named ETL data source stored in the tenant's data-designer database. ConnectionString
    /// holds the encrypted form (see EtlDatasourceRepository.GetConnectionInfo).
    /// </summary>
    public class TblEtlDatasource
    {
        public Guid EtlDatasourceId { get; set; } = Guid.NewGuid();
        public string DatasourceName { get; set; } = null!;
        public string DatasourceType { get; set; } = null!;
        public string ConnectionString { get; set; } = null!;
        public string? Description { get; set; }
        public string CreatedBy { get; set; } = null!;
    }
}
