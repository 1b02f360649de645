using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace valdetor.Studio.Shared.Services.Migration;

public sealed partial class DatasetMigrationHostedService
{
    private const string EnrichmentOutputUpgradeVersionKey = "EnrichmentOutputUpgradeStudioVersion";

    /// <summary>
    /// Once per Studio version: every converted pipeline output dataset whose enrichment holds
    /// duration-between-activities blocks is saved again with those blocks
    /// (LoadEnrichmentMinimal), so its .mzp carries their output columns. A dataset that fails is
    /// logged and skipped; the sweep never throws.
    /// </summary>
    private async Task RunEnrichmentOutputUpgradeSweepAsync(CancellationToken cancellationToken)
    {
        using var scope = _scopeFactory.CreateScope();
        var context = WithMigrationTimeout(scope.ServiceProvider.GetRequiredService<ValdetorContext>());
        if (string.Equals(await ReadServerSettingValueAsync(context, EnrichmentOutputUpgradeVersionKey, cancellationToken).ConfigureAwait(false),
                StudioAssemblyVersion, StringComparison.Ordinal))
        {
            return;
        }

        var candidates = await (
            from pipeline in context.TblDatasetPipelines.AsNoTracking()
            join d in context.TblDatasets.AsNoTracking() on pipeline.TargetDatasetId equals d.DatasetId
            join p in context.TblProjects.AsNoTracking() on d.ProjectId equals p.ProjectId
            join t in context.TblTenants.AsNoTracking() on p.TenantId equals t.TenantId
            where d.FormatVersion == 3 && t.AesEncryptionKey != null
                  && context.TblEnrichmentBlocks.Any(b => b.OperatorName == "OperatorDurationBetweenActivities"
                      && context.TblEnrichmentNotebooks.Any(nb => nb.EnrichmentId == pipeline.EnrichmentId && nb.EnrichmentNotebookId == b.EnrichmentNotebookId))
            select new UpgradeCandidate
            {
                DatasetId = d.DatasetId,
                DatasetName = d.DatasetName ?? string.Empty,
                ProjectId = p.ProjectId,
                EnrichmentId = pipeline.EnrichmentId,
                TenantId = t.TenantId,
                TenantName = t.Name,
                AesKey = t.AesEncryptionKey
            }).ToListAsync(cancellationToken);

        foreach (var candidate in candidates)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                var log = await ValdetorStorageHelper.LoadDatasetBytesEncryptedAsync(
                    candidate.TenantName, candidate.ProjectId, candidate.DatasetId, candidate.AesKey).ConfigureAwait(false);
                await ValdetorStorageHelper.SaveDatasetBytesEncryptedAsync(candidate.TenantName, candidate.ProjectId, candidate.DatasetId,
                    log, candidate.AesKey, LoadEnrichmentMinimal(context, candidate.EnrichmentId)).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Log.Warning(ex, "DatasetMigrationHostedService: enrichment-output upgrade of dataset {DatasetId} ({DatasetName}) failed - skipped",
                    candidate.DatasetId, candidate.DatasetName);
            }
        }

        await UpsertServerSettingAsync(context, EnrichmentOutputUpgradeVersionKey, StudioAssemblyVersion,
            "Stamps the StudioAssemblyVersion whose enrichment-output upgrade sweep has run.",
            MigrationLastSweepStudioVersionCategory, cancellationToken).ConfigureAwait(false);
        Log.Information("DatasetMigrationHostedService: enrichment-output upgrade sweep done ({Count} dataset(s))", candidates.Count);
    }
}
