using System;

namespace valdetor.Gateway.Models.Datasource
{
    /// <summary>
    /// Only the id, the name and the settings JSON can be changed through this request.
    /// </summary>
    public class UpdateDatasourceRequest
    {
        public Guid DatasourceId { get; set; }

        /// <summary>
        /// Used for renaming the datasource
        /// </summary>
        public string DatasourceName { get; set; }

        /// <summary>
        /// Used for updating datasource settings (Options)
        /// </summary>
        public string DatasourceSettings { get; set; }
    }
}
