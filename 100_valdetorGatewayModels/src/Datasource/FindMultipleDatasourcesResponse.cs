/*
 * Result of FindDatasourcesByTenantIdAsync, carrying the tenant's datasources as a List alongside
 * a success flag and message.
 */
using System.Collections.Generic;

namespace valdetor.Gateway.Models.Datasource
{
    public class FindMultipleDatasourcesResponse
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public List<Datasource> Datasources { get; set; }
    }
}
