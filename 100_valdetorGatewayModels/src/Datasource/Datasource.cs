using System;

namespace valdetor.Gateway.Models.Datasource
{
    /// <summary>
    /// One stored datasource; DateModified stays null until a change is made.
    /// </summary>
    public class Datasource
    {
        public Guid DatasourceId { get; set; }
        public Guid TenantId { get; set; }
        public string MachineName { get; set; }
        public string DatasourceName { get; set; }
        public DatasourceType DatasourceType { get; set; }
        public string Description { get; set; }
        public string LocalTimeZoneId { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime? DateModified { get; set; }
        public Guid CreatedBy { get; set; }
        
        /// <summary>
        /// Contains JSON encoded datasource Options that are deserialized depending on the specified Datasource type.
        /// </summary>
        public string DatasourceSettings { get; set; }
    }
}
