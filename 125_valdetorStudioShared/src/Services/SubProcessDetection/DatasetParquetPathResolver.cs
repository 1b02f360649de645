using valdetor.DatabaseRepository;
using valdetor.Engine.Storage;

namespace valdetor.Studio.Shared.Services.SubProcessDetection;

/// <summary>
/// Finds the encrypted parquet file of a dataset in the tenant's file storage
/// (the per-project event_log.mzp). Throws HealthCheckException when the tenant, the dataset or
/// the file is not there.
/// </summary>
public class DatasetParquetPathResolver : IDatasetParquetPathResolver
{
    private readonly ValdetorDbService _dbService;

    public DatasetParquetPathResolver(ValdetorDbService dbService)
    {
        _dbService = dbService;
    }

    public Task<string> ResolveAsync(Guid tenantId, Guid projectId, Guid datasetId, CancellationToken cancellationToken)
    {
        var tenant = _dbService.Database.Tenants.GetTenantById(tenantId)
            ?? throw new HealthCheckException(tenantId, projectId, datasetId, $"Tenant {tenantId} not found.");
        var dataset = _dbService.Database.Datasets.Get(datasetId);
        if (dataset == null || dataset.ProjectId != projectId)
        {
            throw new HealthCheckException(tenantId, projectId, datasetId, $"Dataset {datasetId} not found in project {projectId}.");
        }
        var relativePath = DatasetStoragePathHelper.GetEncryptedDatasetPath(projectId, datasetId);
        var path = Path.Combine(TenantStorageDirectory.BaseDirectory ?? ".", tenant.Name.ToLowerInvariant(), relativePath.Replace('/', Path.DirectorySeparatorChar));
        if (!File.Exists(path))
        {
            throw new HealthCheckException(tenantId, projectId, datasetId, $"The dataset's parquet file was not found: {relativePath}");
        }
        return Task.FromResult(path);
    }
}
