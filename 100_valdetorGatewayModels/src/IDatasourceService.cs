/*
 * Declares the asynchronous add, delete, find and update operations on datasources. Each takes a
 * request object or a Guid and returns a response with IsSuccess and Message.
 */
using System;
using System.Threading.Tasks;
using valdetor.Gateway.Models.Datasource;

namespace valdetor.Gateway.Models
{
    public interface IDatasourceService
    {
        Task<AddDatasourceResponse> AddDatasourceAsync(AddDatasourceRequest addDatasourceRequest);
        Task<DeleteDatasourceResponse> DeleteDatasourceAsync(DeleteDatasourceRequest deleteDatasourceRequest);
        Task<FindDatasourceResponse> FindDatasourceAsync(Guid datasourceId);
        Task<FindMultipleDatasourcesResponse> FindDatasourcesByTenantIdAsync(Guid tenantId);
        Task<UpdateDatasourceResponse> UpdateDatasourceAsync(UpdateDatasourceRequest updateDatasourceRequest);
    }
}
