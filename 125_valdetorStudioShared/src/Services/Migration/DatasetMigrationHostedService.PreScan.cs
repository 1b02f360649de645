using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Parquet;
using valdetor.Engine.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace valdetor.Studio.Shared.Services.Migration;

public sealed partial class DatasetMigrationHostedService
{
    /// <summary>
    /// Reads every dataset of every tenant without changing anything: datasets of the new format
    /// count as already converted; a legacy (format_version 1) dataset is predicted to fail when its
    /// tenant has no AES key or IV, or when its legacy file is missing (CorruptDestination when an
    /// unreadable target sits where the converted file goes); every other legacy dataset will convert.
    /// </summary>
    private async Task<DatasetMigrationPreScanReport> RunPreScanAsync(CancellationToken cancellationToken)
    {
        using var scope = _scopeFactory.CreateScope();
        var context = WithMigrationTimeout(scope.ServiceProvider.GetRequiredService<ValdetorContext>());

        var alreadyConverted = await context.TblDatasets.CountAsync(d => d.FormatVersion != 1, cancellationToken);
        // The same tenants the sweep walks, so the page's "n of N tenants" and project bar end at N.
        var sweptTenants = context.TblTenants.Where(t => context.TblProjects.Any(p => p.TenantId == t.TenantId && p.FormatVersion == 1));
        var tenantsTotal = await sweptTenants.CountAsync(cancellationToken);
        var projectsTotal = await context.TblProjects.CountAsync(p => sweptTenants.Any(t => t.TenantId == p.TenantId), cancellationToken);

        var rows = await (
            from d in context.TblDatasets.AsNoTracking()
            join p in context.TblProjects.AsNoTracking() on d.ProjectId equals p.ProjectId
            join t in context.TblTenants.AsNoTracking() on p.TenantId equals t.TenantId
            where d.FormatVersion == 1
            select new PreScanRow
            {
                DatasetId = d.DatasetId,
                DatasetName = d.DatasetName ?? string.Empty,
                ProjectId = p.ProjectId,
                ProjectName = p.Name ?? string.Empty,
                TenantId = t.TenantId,
                TenantName = t.Name ?? string.Empty,
                AesKey = t.AesEncryptionKey,
                AesIv = t.AesEncryptionIv
            }).ToListAsync(cancellationToken);

        var failures = new List<DatasetMigrationPredictedFailure>();
        var willConvert = 0;
        var storage = ValdetorStorageHelper.GetTenantStorage();
        foreach (var row in rows)
        {
            cancellationToken.ThrowIfCancellationRequested();
            PredictedFailureReason? reason = null;
            string detail = null;
            var legacyPath = DatasetStoragePathHelper.GetLegacyDatasetPath(row.DatasetId);
            var targetPath = DatasetStoragePathHelper.GetEncryptedDatasetPath(row.ProjectId, row.DatasetId);

            if (row.AesKey == null || row.AesKey.Length == 0 || row.AesIv == null || row.AesIv.Length == 0)
            {
                reason = PredictedFailureReason.TenantKeyMissing;
                detail = "tenant AES key missing - migration cannot proceed";
            }
            else if (!storage.FileExists(row.TenantName, legacyPath))
            {
                if (storage.FileExists(row.TenantName, targetPath))
                {
                    var existing = await ValdetorStorageHelper.LoadDatasetEncryptedBytesAsync(
                        row.TenantName, row.ProjectId, row.DatasetId).ConfigureAwait(false);
                    if (existing == null || !ValdetorParquetEnvelope.IsValdetorEnvelope(existing))
                    {
                        reason = PredictedFailureReason.CorruptDestination;
                        detail = $"The converted file does not verify and the legacy source is missing: {ResolveAbsoluteLocation(row.TenantName, targetPath)}";
                    }
                }
                else
                {
                    reason = PredictedFailureReason.SourceMissing;
                    detail = $"Cannot find the dataset on disk: {ResolveAbsoluteLocation(row.TenantName, legacyPath)}";
                }
            }

            if (reason == null)
            {
                willConvert++;
                continue;
            }
            failures.Add(new DatasetMigrationPredictedFailure
            {
                TenantId = row.TenantId,
                TenantName = row.TenantName,
                ProjectId = row.ProjectId,
                ProjectName = row.ProjectName,
                DatasetId = row.DatasetId,
                DatasetName = row.DatasetName,
                Reason = reason.Value,
                Detail = detail
            });
        }

        Log.Information("DatasetMigrationHostedService: pre-scan read {Count} legacy dataset(s)", rows.Count);
        return new DatasetMigrationPreScanReport
        {
            TotalScanned = alreadyConverted + rows.Count,
            AlreadyConverted = alreadyConverted,
            WillConvert = willConvert,
            ProjectsTotal = projectsTotal,
            TenantsTotal = tenantsTotal,
            Failures = failures
        };
    }
}
