/*
 * Carries what a caller passes to IDatasourceService.AddDatasourceAsync; DatasourceSettings holds
 * the type-specific options as one string, as Datasource does.
 */
using System;

namespace valdetor.Gateway.Models.Datasource
{
    public class AddDatasourceRequest
    {
        public Guid TenantId { get; set; }
        public string MachineName { get; set; }
        public string DatasourceName { get; set; }
        public DatasourceType DatasourceType { get; set; }
        public string Description { get; set; }
        public string LocalTimeZoneId { get; set; }

        public Guid CreatedBy { get; set; }
        public string DatasourceSettings { get; set; }
    }
}
