using System.Diagnostics;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.Engine.Parquet;

namespace valdetor.Studio.Shared.Services.SubProcessDetection;

/// <summary>
/// Log health check for sub-process detection: reads the dataset's parquet file with the tenant
/// key, computes the diagnostic primitives and lets HealthCheckThresholds compose the findings.
/// Any failure comes back as a HealthCheckException naming the dataset.
/// </summary>
public class HealthCheckService : IHealthCheckService
{
    private readonly EngineDiagnosticsClient _diagnostics;
    private readonly IDatasetParquetPathResolver _pathResolver;
    private readonly ValdetorDbService _dbService;
    private readonly ILogger<HealthCheckService> _logger;

    public HealthCheckService(EngineDiagnosticsClient diagnostics, IDatasetParquetPathResolver pathResolver, ValdetorDbService dbService, ILogger<HealthCheckService> logger)
    {
        _diagnostics = diagnostics;
        _pathResolver = pathResolver;
        _dbService = dbService;
        _logger = logger;
    }

    public async Task<HealthReport> RunHealthCheckAsync(Guid tenantId, Guid projectId, Guid datasetId, CancellationToken cancellationToken = default)
    {
        var stopwatch = Stopwatch.StartNew();
        try
        {
            var path = await _pathResolver.ResolveAsync(tenantId, projectId, datasetId, cancellationToken);
            var tenant = _dbService.Database.Tenants.GetTenantById(tenantId);
            var log = await ValdetorParquetReader.ReadEncryptedAsync(path, tenant.AesEncryptionKey);
            cancellationToken.ThrowIfCancellationRequested();

            var report = HealthCheckThresholds.Compose(
                _diagnostics.GetLogSummary(log),
                _diagnostics.GetComponents(log),
                _diagnostics.GetStartActivities(log),
                _diagnostics.GetSystemJaccards(log),
                _diagnostics.GetVariantRatio(log),
                _diagnostics.GetDurations(log),
                _diagnostics.GetAttributeScores(log),
                stopwatch.Elapsed.TotalSeconds);
            _logger.LogInformation("Health check of dataset {DatasetId}: {Count} finding(s) in {Seconds:F1}s", datasetId, report.Findings.Count, report.RuntimeSeconds);
            return report;
        }
        catch (Exception ex) when (ex is not HealthCheckException && ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Health check of dataset {DatasetId} failed", datasetId);
            throw new HealthCheckException(tenantId, projectId, datasetId, $"Health check failed: {ex.Message}", ex);
        }
    }
}
