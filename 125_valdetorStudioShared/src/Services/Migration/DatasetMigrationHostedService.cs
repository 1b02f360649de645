using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Parquet;
using valdetor.Engine.Storage;
using valdetor.IO.Binary;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace valdetor.Studio.Shared.Services.Migration;

/// <summary>
/// Background worker that walks the legacy <c>.mz6</c> datasets in <c>tbl_project</c> /
/// <c>tbl_dataset</c> at format_version=1, decrypts each via
/// <see cref="BinaryHelper.LoadFromPackedArray"/>, re-encrypts via
/// <see cref="ValdetorStorageHelper.SaveDatasetBytesEncryptedAsync"/> as a <c>.mzp</c> envelope, and flips
/// the per-dataset version to 3. When no dataset row within a project is left at version 1, the
/// project itself is flipped to 2 with migration metadata.
/// </summary>
public sealed partial class DatasetMigrationHostedService : Microsoft.Extensions.Hosting.BackgroundService
{
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly IDatasetMigrationStatusWriter _status;

    /// <summary>
    /// How long the worker waits for explicit operator confirmation (via the System Admin UI) after
    /// the pre-scan before it proceeds with the sweep anyway.
    /// </summary>
    private static readonly TimeSpan PreScanConfirmationTimeout = TimeSpan.FromHours(1);

    /// <summary>
    /// Number of tenants the sweep can process concurrently: at most 4, leaving at least one core
    /// free for request serving, and never fewer than 1.
    /// </summary>
    internal static readonly int ConcurrentTenantWorkers = Math.Max(1, Math.Min(4, Environment.ProcessorCount - 1));

    /// <summary>
    /// Staleness threshold for the TempBinData cleanup at startup: temp files older than this are
    /// deleted.
    /// </summary>
    internal static readonly TimeSpan TempBinDataStaleAge = TimeSpan.FromHours(1);

    public DatasetMigrationHostedService(IServiceScopeFactory scopeFactory, IDatasetMigrationStatusWriter status)
    {
        ArgumentNullException.ThrowIfNull(scopeFactory);
        ArgumentNullException.ThrowIfNull(status);
        _scopeFactory = scopeFactory;
        _status = status;
    }

    private static readonly string StudioAssemblyVersion = ResolveAssemblyVersion();

    /// <summary>
    /// Command timeout applied to every migration-worker DbContext query/save. EF Core's default is 30s,
    /// which trips on legacy tenants with hundreds of thousands of rows. 5 minutes is comfortably above
    /// the worst-case bulk query we run.
    /// </summary>
    private static readonly TimeSpan MigrationCommandTimeout = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Maximum number of tenants for which a deployment with no predicted failures proceeds
    /// without operator confirmation.
    /// </summary>
    internal const int MultiTenantBackgroundEligibilityThreshold = 3;

    /// <summary>
    /// Hours a failed dataset waits before the sweep retries it.
    /// </summary>
    internal const int FailedDatasetRetryHours = 24;

    /// <summary>
    /// Apply the longer migration command timeout to a context. Called immediately after every
    /// <see cref="ValdetorContext"/> is resolved from the worker scope.
    /// </summary>
    private static ValdetorContext WithMigrationTimeout(ValdetorContext db)
    {
        // The timeout is set per context instance, so it must be applied to every newly resolved
        // context.
        db.Database.SetCommandTimeout((int)MigrationCommandTimeout.TotalSeconds);
        return db;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Give the host a few seconds to finish startup before the heavy sweep kicks off.
        try
        {
            await Task.Delay(TimeSpan.FromSeconds(5), stoppingToken);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        // 0. TempBinData startup purge: wipe stale temp files left over from the previous process.
        //    Cheap when there are none.
        try
        {
            var purged = BinaryHelper.PurgeStaleTempFiles(TempBinDataStaleAge);
            if (purged > 0)
            {
                Log.Information(
                    "DatasetMigrationHostedService: purged {Count} stale TempBinData files at startup",
                    purged);
            }
        }
        catch (System.Exception ex)
        {
            Log.Warning(ex, "DatasetMigrationHostedService: TempBinData startup purge failed (non-fatal)");
        }

        // 1. Schema probe - if the DB is stale, this service steps aside.
        using (var schemaScope = _scopeFactory.CreateScope())
        {
            var db = WithMigrationTimeout(schemaScope.ServiceProvider.GetRequiredService<ValdetorContext>());
            var schemaStatus = await SchemaVersionProbe.CheckAsync(db, stoppingToken).ConfigureAwait(false);
            if (schemaStatus == SchemaStatus.Stale)
            {
                Log.Warning(
                    "DatasetMigrationHostedService: database schema is stale (tbl_project.format_version missing). "
                    + "Worker will not run until the schema script is applied.");
                return;
            }
            if (schemaStatus == SchemaStatus.Unknown)
            {
                Log.Warning("DatasetMigrationHostedService: schema probe returned Unknown (DB connectivity issue?). "
                    + "Attempting the sweep anyway - any DB errors will surface from the pre-scan.");
            }
        }

        try
        {
            // Step 1.5: silent path for clean deployments. If there are no legacy v=1 projects the
            // worker has nothing to migrate, so we mark the sweep complete and release the gate latch
            // immediately. The full pre-scan only fires when there's real work to do.
            using (var quickScope = _scopeFactory.CreateScope())
            {
                var quickDb = WithMigrationTimeout(quickScope.ServiceProvider.GetRequiredService<ValdetorContext>());
                var anyLegacyProject = await quickDb.TblProjects
                    .AnyAsync(p => p.FormatVersion == 1, stoppingToken);

                if (!anyLegacyProject)
                {
                    var completion0 = quickScope.ServiceProvider.GetRequiredService<MigrationSweepCompletionSettings>();
                    await completion0.MarkCompletedAsync(quickDb, stoppingToken).ConfigureAwait(false);

                    MigrationGateMiddleware.MarkConverted();
                    _status.SetWorkerState(DatasetMigrationWorkerState.Completed);
                    Log.Information(
                        "DatasetMigrationHostedService: no legacy projects detected on startup - skipping sweep, gating latch released");
                    return;
                }
            }

            // 2. Pre-scan - always run, report to UI.
            _status.SetWorkerState(DatasetMigrationWorkerState.PreScanning);
            Log.Information("DatasetMigrationHostedService: starting pre-scan");
            var report = await RunPreScanAsync(stoppingToken).ConfigureAwait(false);
            _status.SetPreScanReport(report);
            _status.SetWorkerState(DatasetMigrationWorkerState.PreScanComplete);
            Log.Information(
                "DatasetMigrationHostedService: pre-scan done - already_converted={Already}, will_convert={WillConvert}, will_fail={WillFail}",
                report.AlreadyConverted, report.WillConvert, report.WillFail);

            // 3. Decide whether to proceed without a manual confirmation step.
            //    A persisted Background mode resumes straight away; a small deployment with no
            //    predicted failures proceeds silently; everything else waits for the operator.
            using (var tenantScope = _scopeFactory.CreateScope())
            {
                var countDb = WithMigrationTimeout(
                    tenantScope.ServiceProvider.GetRequiredService<ValdetorContext>());
                var modeSettings = tenantScope.ServiceProvider.GetRequiredService<MigrationModeSettings>();
                var legacyTenantCount = await countDb.TblTenants.CountAsync(stoppingToken);
                var currentMode = await modeSettings.GetModeAsync(countDb, stoppingToken);

                // A Background mode was saved by an earlier run, so the operator already chose it
                // and the sweep resumes without asking again (Unset means nobody has chosen yet).
                if (currentMode == MigrationMode.Background)
                {
                    Log.Information(
                        "DatasetMigrationHostedService: resuming with persisted mode {Mode} (mid-sweep restart, {TenantCount} tenants)",
                        currentMode, legacyTenantCount);
                    _status.ConfirmProceed();
                }
                else if (report.WillFail == 0 && legacyTenantCount <= MultiTenantBackgroundEligibilityThreshold)
                {
                    Log.Information(
                        "DatasetMigrationHostedService: small deployment ({TenantCount} tenants) with no predicted failures - auto-proceeding in Locked mode without confirmation",
                        legacyTenantCount);
                    _status.ConfirmProceed();
                }
                else
                {
                    _status.SetWorkerState(DatasetMigrationWorkerState.AwaitingUserConfirmation);
                    Log.Warning(
                        "DatasetMigrationHostedService: pre-scan complete ({WillFail} predicted failure(s), {TenantCount} tenants) - waiting up to {Timeout} for operator confirmation",
                        report.WillFail, legacyTenantCount, PreScanConfirmationTimeout);
                    var confirmed = await _status.WaitForProceedConfirmationAsync(
                        PreScanConfirmationTimeout, stoppingToken).ConfigureAwait(false);
                    if (!confirmed)
                    {
                        Log.Warning(
                            "DatasetMigrationHostedService: no user confirmation after {Timeout} - proceeding anyway. Server stayed available via bridge-read during the wait.",
                            PreScanConfirmationTimeout);
                        // When the timeout ends without a reply, the sweep goes ahead anyway; the
                        // wait only delays it by up to PreScanConfirmationTimeout.
                        _status.ConfirmProceed();
                    }
                    else
                    {
                        Log.Information("DatasetMigrationHostedService: user confirmed - proceeding with sweep");
                    }
                }
            }

            // 4. Cooldown reset on new-version deploy. If the running Studio assembly version differs from
            //    the last one stamped, clear migration_attempted_at on every previously-failed v=1 dataset
            //    so any bug fix in this deploy takes effect immediately instead of waiting out the 24h
            //    retry cooldown.
            await ClearCooldownOnNewDeployAsync(stoppingToken).ConfigureAwait(false);

            // 5. Sweep.
            _status.SetWorkerState(DatasetMigrationWorkerState.Running);
            _status.MarkStartedNow();
            Log.Information("DatasetMigrationHostedService: starting v360 cutover sweep");
            await RunSweepAsync(stoppingToken).ConfigureAwait(false);
            _status.MarkFinishedNow();
            _status.SetWorkerState(DatasetMigrationWorkerState.Completed);
            Log.Information("DatasetMigrationHostedService: sweep completed");

            // 6. Persist the completion latch so subsequent app restarts skip the gate.
            using (var latchScope = _scopeFactory.CreateScope())
            {
                var db = WithMigrationTimeout(latchScope.ServiceProvider.GetRequiredService<ValdetorContext>());
                var completion = latchScope.ServiceProvider.GetRequiredService<MigrationSweepCompletionSettings>();
                // The completion latch is persisted before the in-memory gate is released, so a
                // restart after unlocking never locks the application again.
                await completion.MarkCompletedAsync(db, stoppingToken).ConfigureAwait(false);
            }

            // 7. Release the in-memory gate latch. From here on, the middleware short-circuits.
            MigrationGateMiddleware.MarkConverted();
            Log.Information("DatasetMigrationHostedService: gating latch released - Studio is unlocked");

            // 8. Enrichment output-node upgrade sweep.
            await RunEnrichmentOutputUpgradeSweepAsync(stoppingToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            _status.MarkFinishedNow();
            Log.Information("DatasetMigrationHostedService: cancelled");
        }
        catch (System.Exception ex)
        {
            _status.MarkFinishedNow();
            Log.Error(ex, "DatasetMigrationHostedService: sweep failed");
            _status.SetWorkerState(DatasetMigrationWorkerState.Failed, ex.Message);
        }
    }

    private static string ResolveAbsoluteLocation(string tenantName, string relativePath)
    {
        var baseDir = TenantStorageDirectory.BaseDirectory;
        // With no base directory configured, this returns a display-only relative string and keeps
        // the tenant name's original casing. The result is used only for status and error text.
        if (baseDir == null) return $"{tenantName}/{relativePath}";
        return Path.Combine(baseDir, tenantName.ToLowerInvariant(), relativePath.Replace('/', Path.DirectorySeparatorChar));
    }

    private sealed record PreScanRow
    {
        public required Guid DatasetId { get; init; }
        public required string DatasetName { get; init; }
        public required Guid ProjectId { get; init; }
        public required string ProjectName { get; init; }
        public required Guid TenantId { get; init; }
        public required string TenantName { get; init; }
        public byte[]? AesKey { get; init; }
        public byte[]? AesIv { get; init; }
    }

    private static string FriendlyErrorMessage(Exception ex, string legacyAbsolutePath)
    {
        // Most common migration failure: the legacy .mz6 file isn't on disk under the path the
        // dataset row points to. These exception shapes all mean "the legacy bytes aren't where we
        // expected them to be":
        //   - FileNotFoundException
        //   - "Requested file doesn't exist: <legacy-relative-path>"
        //   - "Requested blob doesn't exist: <legacy-relative-path>"
        //   - "source .mz6 not found for dataset ..."
        var msg = ex.Message ?? string.Empty;
        // These checks match on message text. If the messages thrown by the storage layer are
        // reworded, such failures fall through to the generic "Type: message" form.
        if (ex is FileNotFoundException
            || msg.Contains("Requested file doesn't exist", StringComparison.OrdinalIgnoreCase)
            || msg.Contains("Requested blob doesn't exist", StringComparison.OrdinalIgnoreCase)
            || msg.Contains("source .mz6 not found", StringComparison.OrdinalIgnoreCase))
        {
            return $"Cannot find the dataset on disk: {legacyAbsolutePath}";
        }
        return $"{ex.GetType().Name}: {msg}";
    }

    // ------------------------------------------------------------------
    // Sweep
    // ------------------------------------------------------------------

    private async Task RunSweepAsync(CancellationToken cancellationToken)
    {
        var tenantIds = await ListTenantsWithLegacyDataAsync(cancellationToken).ConfigureAwait(false);

        // ConcurrentTenantWorkers workers, each pulling one tenant from a shared queue until empty.
        // Status writer state aggregates from all workers; Interlocked.Increment keeps the
        // completed-tenant counter safe under contention.
        var workerCount = ConcurrentTenantWorkers;
        Log.Information(
            "DatasetMigrationHostedService: {TenantCount} tenant(s) to migrate, using {WorkerCount} parallel worker(s)",
            tenantIds.Length, workerCount);

        var queue = new ConcurrentQueue<Guid>(tenantIds);
        int completedTenants = 0;

        try
        {
            var workers = new Task[workerCount];
            for (var w = 0; w < workerCount; w++)
            {
                var workerNum = w + 1;
                workers[w] = Task.Run(
                    () => RunWorkerAsync(
                        workerNum,
                        queue,
                        onTenantCompleted: () =>
                        {
                            // Several workers call this at once. Interlocked gives each one a
                            // distinct index, e.g. 1 through 4 with four workers, with none lost.
                            var newIndex = Interlocked.Increment(ref completedTenants);
                            _status.SetCurrentTenantIndex(newIndex);
                        },
                        cancellationToken: cancellationToken),
                    cancellationToken);
            }

            await Task.WhenAll(workers).ConfigureAwait(false);
        }
        finally
        {
            // Resetting to 0 tells the status screen no tenant is in progress, including when the
            // sweep ends by cancellation.
            _status.SetCurrentTenantIndex(0);
        }
    }

    /// <summary>
    /// One worker loop. Each iteration dequeues a tenant and processes it via <see cref="ProcessTenantAsync"/>.
    /// The queue is drained until empty; cancellation knocks the loop out at the next dequeue boundary.
    /// Per-tenant elapsed time is logged for capacity planning.
    /// </summary>
    private async Task RunWorkerAsync(
        int workerNum,
        ConcurrentQueue<Guid> queue,
        Action onTenantCompleted,
        CancellationToken cancellationToken)
    {
        Log.Information("DatasetMigrationHostedService: worker #{WorkerNum} started", workerNum);

        // Cancellation is checked only after a dequeue, so a tenant taken at that moment is
        // dropped without being counted; it still has version 1 rows and is picked up on the next
        // start.
        while (queue.TryDequeue(out var tenantId))
        {
            if (cancellationToken.IsCancellationRequested)
            {
                Log.Information("DatasetMigrationHostedService: worker #{WorkerNum} cancelled", workerNum);
                return;
            }

            var sw = Stopwatch.StartNew();
            Log.Information(
                "DatasetMigrationHostedService: worker #{WorkerNum} picked up tenant {TenantId}",
                workerNum, tenantId);

            try
            {
                await ProcessTenantAsync(tenantId, cancellationToken).ConfigureAwait(false);
            }
            catch (System.Exception ex)
            {
                Log.Error(ex,
                    "DatasetMigrationHostedService: worker #{WorkerNum} hit an unhandled exception on tenant {TenantId}; continuing with next",
                    workerNum, tenantId);
            }
            finally
            {
                sw.Stop();
                // Counted in the finally, so a tenant that threw still moves the progress index
                // forward.
                onTenantCompleted();
                Log.Information(
                    "DatasetMigrationHostedService: worker #{WorkerNum} finished tenant {TenantId} in {ElapsedSeconds:F1}s",
                    workerNum, tenantId, sw.Elapsed.TotalSeconds);
            }
        }

        Log.Information("DatasetMigrationHostedService: worker #{WorkerNum} exiting - queue empty", workerNum);
    }

    private async Task<Guid[]> ListTenantsWithLegacyDataAsync(CancellationToken cancellationToken)
    {
        // Dispose the discovery scope immediately so the pooled context and its SQL Server
        // connection aren't held for the whole sweep.
        using var scope = _scopeFactory.CreateScope();
        var context = WithMigrationTimeout(scope.ServiceProvider.GetRequiredService<ValdetorContext>());

        // Tenants with at least one legacy (format_version=1) project, most recently active first,
        // then newest first.
        return await context.TblTenants
            .AsNoTracking()
            .Where(t => context.TblProjects.Any(p =>
                p.TenantId == t.TenantId
                && p.FormatVersion == 1))
            .OrderByDescending(t => context.TblActionlogs
                .Where(a => a.TenantId == t.TenantId)
                .Max(a => (DateOnly?)a.StartDate))
            .ThenByDescending(t => t.DateCreated)
            .Select(t => t.TenantId)
            .ToArrayAsync(cancellationToken);
    }

    /// <summary>
    /// Per-tenant pass: rewrite each legacy v=1 project's v=1 datasets as .mzp, flip dataset version
    /// to 3 per dataset, and flip project version to 2 when no v=1 dataset is left.
    /// </summary>
    private async Task ProcessTenantAsync(Guid tenantId, CancellationToken cancellationToken)
    {
        using var scope = _scopeFactory.CreateScope();
        var context = WithMigrationTimeout(scope.ServiceProvider.GetRequiredService<ValdetorContext>());
        var tenant = await context.TblTenants
            .AsNoTracking()
            .FirstOrDefaultAsync(t => t.TenantId == tenantId, cancellationToken);
        if (tenant == null)
        {
            Log.Warning("DatasetMigrationHostedService: tenant {TenantId} not found, skipping", tenantId);
            return;
        }

        Log.Information(
            "DatasetMigrationHostedService: processing tenant {TenantName} ({TenantId})",
            tenant.Name, tenantId);

        // No dataset can be decrypted without both the key and the IV. Every version 1 row is
        // stamped with an error, so those projects count as failed rather than pending.
        if (tenant.AesEncryptionKey == null || tenant.AesEncryptionKey.Length == 0)
        {
            Log.Error(
                "DatasetMigrationHostedService: tenant {TenantName} has no AES encryption key",
                tenant.Name);

            await StampTenantKeyMissingAsync(context, tenantId, cancellationToken).ConfigureAwait(false);
            await RefreshTenantStatusAsync(context, tenantId, tenant.Name, cancellationToken);
            return;
        }

        if (tenant.AesEncryptionIv == null || tenant.AesEncryptionIv.Length == 0)
        {
            Log.Error(
                "DatasetMigrationHostedService: tenant {TenantName} has no AES IV for legacy decrypt",
                tenant.Name);
            await StampTenantKeyMissingAsync(context, tenantId, cancellationToken).ConfigureAwait(false);
            await RefreshTenantStatusAsync(context, tenantId, tenant.Name, cancellationToken);
            return;
        }

        // Initial pass to populate projects-total in the status snapshot before per-project work.
        await RefreshTenantStatusAsync(context, tenantId, tenant.Name, cancellationToken);

        var projectTaskList = await context.TblProjects
            .Where(p => p.TenantId == tenantId && p.FormatVersion == 1)
            .Select(p => p.ProjectId)
            .ToArrayAsync(cancellationToken);

        foreach (var projectId in projectTaskList)
        {
            if (cancellationToken.IsCancellationRequested) return;
            await ProcessProjectAsync(context, tenant, projectId, cancellationToken);
            await RefreshTenantStatusAsync(context, tenantId, tenant.Name, cancellationToken);
        }
    }

    private async Task ProcessProjectAsync(
        ValdetorContext context,
        TblTenant tenant,
        Guid projectId,
        CancellationToken cancellationToken)
    {
        var project = await context.TblProjects
            .FirstOrDefaultAsync(p => p.ProjectId == projectId, cancellationToken);
        if (project == null) return;

        var retryCutoffUtc = DateTime.UtcNow.AddHours(-FailedDatasetRetryHours);
        // Example with FailedDatasetRetryHours = 24: a row that failed at 10:00 yesterday becomes
        // eligible again after 10:00 today. ClearCooldownOnNewDeployAsync nulls the stamp, so
        // every failed row becomes eligible at once.
        var legacyDatasetIds = await context.TblDatasets
            .Where(d => d.ProjectId == projectId
                        && d.FormatVersion == 1
                        && (d.MigrationError == null
                            || d.MigrationAttemptedAt == null
                            || d.MigrationAttemptedAt < retryCutoffUtc))
            .Select(d => d.DatasetId)
            .ToArrayAsync(cancellationToken);

        foreach (var datasetId in legacyDatasetIds)
        {
            if (cancellationToken.IsCancellationRequested) return;
            await ConvertDatasetAsync(context, tenant, project, datasetId, cancellationToken);
        }

        // After the per-dataset loop, if no v=1 datasets remain on this project, flip the
        // project version. Projects that still hold v=1 datasets stay at v=1 until a later sweep.
        var anyLegacyRemaining = await context.TblDatasets
            .AnyAsync(d => d.ProjectId == projectId
                           && d.FormatVersion == 1,
                cancellationToken);

        if (!anyLegacyRemaining)
        {
            project.FormatVersion = 2;
            project.FormatVersionUpdatedAt = DateTime.UtcNow;
            project.MigratedByStudioVersion = StudioAssemblyVersion;
            await context.SaveChangesAsync(cancellationToken);
            Log.Information(
                "DatasetMigrationHostedService: project {ProjectId} flipped to format_version=2 ({Studio})",
                projectId, StudioAssemblyVersion);
        }
    }

    private async Task ConvertDatasetAsync(
        ValdetorContext context,
        TblTenant tenant,
        TblProject project,
        Guid datasetId,
        CancellationToken cancellationToken)
    {
        var dataset = await context.TblDatasets
            .FirstOrDefaultAsync(d => d.DatasetId == datasetId, cancellationToken);
        if (dataset == null) return;

        var tenantName = tenant.Name ?? string.Empty;
        var projectName = project.Name ?? string.Empty;
        var legacyPath = ResolveAbsoluteLocation(tenantName, DatasetStoragePathHelper.GetLegacyDatasetPath(datasetId));

        _status.SetCurrentlyConverting(tenant.TenantId, new DatasetMigrationCurrentItem
        {
            ProjectId = project.ProjectId,
            ProjectName = projectName,
            DatasetId = datasetId,
            DatasetName = dataset.DatasetName
        });

        _status.RecordActivity(new ActivityLogEntry
        {
            TimestampUtc = DateTime.UtcNow,
            Kind = ActivityLogEntryKind.Start,
            TenantName = tenantName,
            ProjectName = projectName,
            DatasetId = datasetId,
            DatasetName = dataset.DatasetName,
            Path = legacyPath
        });

        // Written before the try so a crash mid-conversion still leaves a timestamp; a row with an
        // error set is then skipped by ProcessProjectAsync until FailedDatasetRetryHours have
        // passed since this stamp.
        dataset.MigrationAttemptedAt = DateTime.UtcNow;
        await context.SaveChangesAsync(cancellationToken);

        var sw = Stopwatch.StartNew();
        try
        {
            var outcome = await ConvertDatasetCoreAsync(tenant, project, dataset, cancellationToken);
            // The row is flipped only after ConvertDatasetCoreAsync returns, which happens only
            // once the target has read back as a valid envelope. A failure in this save lands in
            // the catch and leaves the dataset at version 1, so the next run takes the adopt path.
            dataset.FormatVersion = 3;
            dataset.MigrationError = null;
            await context.SaveChangesAsync(cancellationToken);

            // Relocate the legacy artifacts now that the dataset has been converted.
            await LegacyArtifactRelocator.RelocateAsync(tenantName, project.ProjectId, dataset.DatasetId);

            sw.Stop();
            _status.RecordActivity(new ActivityLogEntry
            {
                TimestampUtc = DateTime.UtcNow,
                Kind = ActivityLogEntryKind.Success,
                TenantName = tenantName,
                ProjectName = projectName,
                DatasetId = datasetId,
                DatasetName = dataset.DatasetName,
                Path = ResolveAbsoluteLocation(tenantName,
                    DatasetStoragePathHelper.GetEncryptedDatasetPath(project.ProjectId, datasetId)),
                Bytes = outcome.WrittenBytes,
                Duration = sw.Elapsed,
                Adopted = outcome.Adopted
            });
            Log.Information(
                "DatasetMigrationHostedService: dataset {DatasetId} ({DatasetName}) {Action} to .mzp",
                datasetId, dataset.DatasetName, outcome.Adopted ? "adopted" : "migrated");
        }
        catch (Exception ex)
        {
            sw.Stop();

            var error = FriendlyErrorMessage(ex, legacyPath);
            dataset.MigrationError = error;
            // Saving the error text together with the earlier attempt stamp starts the retry
            // cooldown. A row whose error is null is retried on every sweep whatever its stamp.
            await context.SaveChangesAsync(cancellationToken);

            _status.RecordFailure(
                tenant.TenantId,
                new DatasetMigrationFailure
                {
                    ProjectId = project.ProjectId,
                    ProjectName = projectName,
                    DatasetId = datasetId,
                    DatasetName = dataset.DatasetName,
                    ErrorMessage = error
                });

            _status.RecordActivity(new ActivityLogEntry
            {
                TimestampUtc = DateTime.UtcNow,
                Kind = ActivityLogEntryKind.Failure,
                TenantName = tenantName,
                ProjectName = projectName,
                DatasetId = datasetId,
                DatasetName = dataset.DatasetName,
                Path = legacyPath,
                Error = error,
                Duration = sw.Elapsed
            });

            Log.Error(
                ex,
                "DatasetMigrationHostedService: dataset {DatasetId} ({DatasetName}) migration failed: {Error}",
                datasetId, dataset.DatasetName, error);
        }
        finally
        {
            // Cleared in the finally so the status screen never keeps showing a dataset after the
            // worker has moved on, whether it succeeded or failed.
            _status.SetCurrentlyConverting(tenant.TenantId, null);
        }
    }

    /// <summary>
    /// Result of one dataset conversion: the number of bytes in the verified .mzp and whether an
    /// existing .mzp was adopted instead of being rewritten.
    /// </summary>
    private readonly record struct ConvertOutcome(long WrittenBytes, bool Adopted);

    private static async Task<ConvertOutcome> ConvertDatasetCoreAsync(
        TblTenant tenant,
        TblProject project,
        TblDataset dataset,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(tenant.Name);
        ArgumentNullException.ThrowIfNull(tenant.AesEncryptionKey);
        ArgumentNullException.ThrowIfNull(tenant.AesEncryptionIv);

        var tenantStorage = ValdetorStorageHelper.GetTenantStorage();
        var newPath = DatasetStoragePathHelper.GetEncryptedDatasetPath(project.ProjectId, dataset.DatasetId);

        // Adopt-existing path: a previous migration run wrote the .mzp but never flipped
        // dataset.FormatVersion (cancellation, transient DB error, etc.). When the target verifies,
        // treat it as already-converted: no load, no re-encode - the caller just flips the dataset row.
        if (tenantStorage.FileExists(tenant.Name, newPath))
        {
            var existing = await ValdetorStorageHelper.LoadDatasetEncryptedBytesAsync(
                    tenant.Name, project.ProjectId, dataset.DatasetId)
                .ConfigureAwait(false);
            // A file that exists but fails the envelope check falls through and is overwritten
            // from the legacy source.
            if (existing != null && ValdetorParquetEnvelope.IsValdetorEnvelope(existing))
            {
                Log.Information(
                    "DatasetMigrationHostedService: dataset {DatasetId} ({DatasetName}) already converted at {Path} ({Bytes} bytes) - adopting without re-conversion",
                    dataset.DatasetId, dataset.DatasetName, newPath, existing.Length);
                return new ConvertOutcome(existing.Length, Adopted: true);
            }
            Log.Warning(
                "DatasetMigrationHostedService: dataset {DatasetId} ({DatasetName}) has a .mzp at {Path} but the envelope did not verify - reconverting from legacy source",
                dataset.DatasetId, dataset.DatasetName, newPath);
        }

        // ---- Load the legacy bytes ---------------------------------------------------------
        var legacyBytes = await ValdetorStorageHelper.LoadDatasetBytesAsync(tenant.Name, dataset.DatasetId).ConfigureAwait(false);
        // An empty array is treated like a missing file, so FriendlyErrorMessage reports it as
        // "Cannot find the dataset on disk".
        if (legacyBytes == null || legacyBytes.Length == 0)
        {
            throw new FileNotFoundException(
                $"source .mz6 not found for dataset {dataset.DatasetId} at legacy path");
        }

        // ---- Decrypt the legacy packed bytes -----------------------------------------------
        var superLog = BinaryHelper.LoadFromPackedArray(legacyBytes, tenant.AesEncryptionKey, tenant.AesEncryptionIv);

        // ---- Save as .mzp at project-scoped path -------------------------------------------
        await ValdetorStorageHelper.SaveDatasetBytesEncryptedAsync(
                tenantName: tenant.Name,
                projectId: project.ProjectId,
                datasetId: dataset.DatasetId,
                log: superLog,
                aesKey: tenant.AesEncryptionKey,
                enrichment: null)
            .ConfigureAwait(false);

        // ---- Verify round-trip ------------------------------------------------------------
        var writtenBytes = await ValdetorStorageHelper.LoadDatasetEncryptedBytesAsync(
                tenant.Name, project.ProjectId, dataset.DatasetId)
            .ConfigureAwait(false);
        // The file is read back from storage rather than trusting the save. A missing file or a
        // bad header throws, and the dataset row stays at version 1.
        if (writtenBytes == null || !ValdetorParquetEnvelope.IsValdetorEnvelope(writtenBytes))
        {
            throw new InvalidDataException(
                $"verification failed: target .mzp at {project.ProjectId}/{dataset.DatasetId} "
                + "does not start with MZP1");
        }

        return new ConvertOutcome(writtenBytes.Length, Adopted: false);
    }

    /// <summary>
    /// Stamp a tenant failure when the tenant has no AES key or IV on file. We can't decrypt the legacy
    /// .mz6 files for that tenant, so we mark every legacy v=1 dataset row with a clear migration_error
    /// so the operator can see exactly why.
    /// </summary>
    private async Task StampTenantKeyMissingAsync(
        ValdetorContext context,
        Guid tenantId,
        CancellationToken cancellationToken)
    {
        var rows = await (
            from d in context.TblDatasets
            join p in context.TblProjects on d.ProjectId equals p.ProjectId
            where p.TenantId == tenantId && d.FormatVersion == 1
            select d
        ).ToListAsync(cancellationToken);
        foreach (var row in rows)
        {
            row.MigrationError = "tenant AES key missing - migration cannot proceed";
            row.MigrationAttemptedAt = DateTime.UtcNow;
        }
        await context.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Count the project + dataset rows for one tenant and push an aggregate snapshot into the
    /// status writer. Cheap (<c>COUNT</c>-style queries) so we can call after every project conversion
    /// without hammering the DB.
    /// </summary>
    private async Task RefreshTenantStatusAsync(
        ValdetorContext context,
        Guid tenantId,
        string tenantName,
        CancellationToken cancellationToken)
    {
        var projectsTotal = await context.TblProjects.CountAsync(
            p => p.TenantId == tenantId,
            cancellationToken);
        var projectsLegacy = await context.TblProjects.CountAsync(
            p => p.TenantId == tenantId && p.FormatVersion == 1,
            cancellationToken);

        var datasetsTotal = await (
            from d in context.TblDatasets
            join p in context.TblProjects on d.ProjectId equals p.ProjectId
            where p.TenantId == tenantId
            select d
        ).CountAsync(cancellationToken);
        var datasetsLegacy = await (
            from d in context.TblDatasets
            join p in context.TblProjects on d.ProjectId equals p.ProjectId
            where p.TenantId == tenantId && d.FormatVersion == 1
            select d
        ).CountAsync(cancellationToken);
        var datasetsFailed = await (
            from d in context.TblDatasets
            join p in context.TblProjects on d.ProjectId equals p.ProjectId
            where p.TenantId == tenantId && d.FormatVersion == 1 && d.MigrationError != null
            select d
        ).CountAsync(cancellationToken);

        // A legacy project counts as failed when none of its v=1 datasets is still free of errors.
        var projectsFailed = await context.TblProjects
            .Where(p => p.TenantId == tenantId
                        && p.FormatVersion == 1
                        && !context.TblDatasets.Any(d => d.ProjectId == p.ProjectId
                                                         && d.FormatVersion == 1
                                                         && d.MigrationError == null))
            .Select(p => p.ProjectId)
            .CountAsync(cancellationToken);

        _status.SetTenantStatus(new DatasetMigrationTenantStatus
        {
            TenantId = tenantId,
            TenantName = tenantName ?? string.Empty,
            ProjectsTotal = projectsTotal,
            ProjectsConverted = projectsTotal - projectsLegacy,
            ProjectsFailed = projectsFailed,
            DatasetsTotal = datasetsTotal,
            DatasetsConverted = datasetsTotal - datasetsLegacy,
            DatasetsFailed = datasetsFailed
        });
    }

    private static string ResolveAssemblyVersion()
    {
        var assembly = Assembly.GetExecutingAssembly();
        var version = assembly.GetName().Version;
        return version?.ToString() ?? "unknown";
    }

    /// <summary>
    /// <c>tbl_server_setting</c> key for the last Studio version that completed a dataset sweep.
    /// </summary>
    private const string MigrationLastSweepStudioVersionKey = "MigrationLastSweepStudioVersion";
    private const string MigrationLastSweepStudioVersionCategory = "Migration";

    /// <summary>
    /// On each app start, compares the running assembly version with the stamped version.
    /// When they differ, every previously-failed v=1 dataset is reset to
    /// retry-eligible (migration_attempted_at = NULL). Any bug fix in the new build then runs against
    /// those rows on the upcoming sweep, instead of being shielded by the 24h per-dataset cooldown.
    /// The new version is then stamped so this reset fires exactly once per deploy.
    /// </summary>
    private async Task ClearCooldownOnNewDeployAsync(CancellationToken cancellationToken)
    {
        using var scope = _scopeFactory.CreateScope();
        var context = WithMigrationTimeout(scope.ServiceProvider.GetRequiredService<ValdetorContext>());

        var lastVersion = await ReadServerSettingValueAsync(
            context, MigrationLastSweepStudioVersionKey, cancellationToken).ConfigureAwait(false);

        // The stamp is written only after the reset, so a crash in between repeats the reset on
        // the next start, which does no harm. A null value, meaning no setting row yet, never
        // equals the version, so the first run always resets.
        if (string.Equals(lastVersion, StudioAssemblyVersion, StringComparison.Ordinal))
        {
            return;
        }

        var clearedCount = await context.Database.ExecuteSqlRawAsync(
            "UPDATE tbl_dataset SET migration_attempted_at = NULL "
            + "WHERE format_version = 1 AND migration_error IS NOT NULL",
            cancellationToken).ConfigureAwait(false);

        Log.Information(
            "DatasetMigrationHostedService: new Studio version {Version} (was {LastVersion}) - cleared cooldown on {Count} previously-failed v=1 dataset(s)",
            StudioAssemblyVersion, string.IsNullOrEmpty(lastVersion) ? "(none)" : lastVersion, clearedCount);

        await UpsertServerSettingAsync(
            context,
            MigrationLastSweepStudioVersionKey,
            StudioAssemblyVersion,
            "Stamps the StudioAssemblyVersion that ran the most recent dataset migration sweep. On startup, if the running version differs, the migration worker clears migration_attempted_at on previously-failed v=1 rows so any migration-related bug fix in this deploy takes effect immediately instead of waiting out the 24h retry cooldown.",
            MigrationLastSweepStudioVersionCategory,
            cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Raw read against <c>ValdetorContext</c> via GetDbConnection so we don't need a DbSet
    /// just to query a single server setting row.
    /// </summary>
    private static async Task<string?> ReadServerSettingValueAsync(
        ValdetorContext context, string key, CancellationToken cancellationToken)
    {
        var connection = context.Database.GetDbConnection();
        var openedConnection = false;
        // A connection that EF had already opened is left open, and only one opened here is closed
        // again, so EF's connection handling is left as it found it.
        if (connection.State != System.Data.ConnectionState.Open)
        {
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
            openedConnection = true;
        }
        try
        {
            await using var cmd = connection.CreateCommand();
            cmd.CommandText = "SELECT setting_value FROM tbl_server_setting WHERE setting_key = @key";
            var param = cmd.CreateParameter();
            param.ParameterName = "@key";
            param.Value = key;
            cmd.Parameters.Add(param);
            var result = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            // A missing row, or a SQL NULL returned as DBNull, both become null here.
            return result as string;
        }
        finally
        {
            if (openedConnection)
            {
                await connection.CloseAsync().ConfigureAwait(false);
            }
        }
    }

    private static async Task UpsertServerSettingAsync(
        ValdetorContext context,
        string key,
        string value,
        string description,
        string category,
        CancellationToken cancellationToken)
    {
        var nowUtc = DateTime.UtcNow;
        var updated = await context.Database.ExecuteSqlRawAsync(
            "UPDATE tbl_server_setting SET setting_value = {0}, date_modified = {1} WHERE setting_key = {2}",
            new object[] { value, nowUtc, key },
            cancellationToken).ConfigureAwait(false);

        // When no row was updated the key is not yet there, so a new one is inserted. Two
        // processes running this at once could both reach the insert.
        if (updated == 0)
        {
            await context.Database.ExecuteSqlRawAsync(
                "INSERT INTO tbl_server_setting (setting_key, setting_name, setting_description, setting_value, setting_type, is_encrypted, category, date_created, date_modified) "
                + "VALUES ({0}, {1}, {2}, {3}, 'String', 0, {4}, {5}, {6})",
                new object[] { key, key, description, value, category, nowUtc, nowUtc },
                cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Build a minimal <see cref="ValdetorEnrichment"/> holding one notebook with a block for every
    /// <c>OperatorDurationBetweenActivities</c> operator of the given enrichment. Only the notebook +
    /// block structure is populated; nothing is run.
    /// </summary>
    private static ValdetorEnrichment LoadEnrichmentMinimal(ValdetorContext context, Guid enrichmentId)
    {
        var enrichment = new ValdetorEnrichment();
        var notebook = new ValdetorEnrichmentNotebook { Name = "FooterRecovery" };
        enrichment.AddNotebook(notebook);

        var blocks = context.TblEnrichmentBlocks.AsNoTracking()
            .Where(block => block.OperatorName == "OperatorDurationBetweenActivities"
                            && context.TblEnrichmentNotebooks.Any(nb => nb.EnrichmentId == enrichmentId
                                                               && block.EnrichmentNotebookId == nb.EnrichmentNotebookId))
            .ToArray();

        foreach (var block in blocks)
        {
            // Blank settings are skipped, and so is JSON that will not parse, so one bad block
            // never stops the rest.
            if (string.IsNullOrWhiteSpace(block.OperatorSettings)) continue;
            try
            {
                var legacy = Newtonsoft.Json.JsonConvert
                    .DeserializeObject<valdetor.Engine.Enrichment.OperatorDurationBetweenActivities>(block.OperatorSettings);
                if (legacy == null) continue;

                // Mount the operator as a raw block; it is not run here.
                notebook.AddLast(new EnrichmentBlock(legacy));
            }
            catch (Newtonsoft.Json.JsonException jex)
            {
                Log.Warning(jex,
                    "DatasetMigrationHostedService: enrichment-output upgrade could not parse operator settings - block skipped");
            }
        }

        return enrichment;
    }

    private sealed class UpgradeCandidate
    {
        public required Guid DatasetId { get; init; }
        public required string DatasetName { get; init; }
        public required Guid ProjectId { get; init; }
        public required Guid EnrichmentId { get; init; }
        public required Guid TenantId { get; init; }
        public required string TenantName { get; init; }
        public required byte[] AesKey { get; init; }
    }
}
