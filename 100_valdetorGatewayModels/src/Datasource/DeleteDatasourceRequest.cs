/*
 * Names, by DatasourceId, the datasource that DeleteDatasourceAsync removes.
 */
using System;

namespace valdetor.Gateway.Models.Datasource
{
    public class DeleteDatasourceRequest
    {
        public Guid DatasourceId { get; set; }
    }
}
