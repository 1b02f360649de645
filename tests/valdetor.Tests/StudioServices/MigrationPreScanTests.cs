using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Storage;
using valdetor.Studio.Shared.Services.Migration;
using valdetor.Tests.Database;

namespace valdetor.Tests.StudioServices;

/// <summary>
/// The dataset migration worker as the web site registers it (status singleton, mode and
/// completion settings, the EF context on SQLite), run until its pre-scan reports.
/// </summary>
[Collection("DatasetPipelineStatics")]
public sealed class MigrationPreScanTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("valdetor-migr-").FullName;
    private readonly SqliteTestDatabase _db = new();

    public void Dispose()
    {
        _db.Dispose();
        Directory.Delete(_dir, true);
    }

    private Guid Dataset(ValdetorDatabase database, Guid projectId, string name, byte formatVersion) => database.Datasets.Add(new TblDataset
    {
        DatasetId = Guid.NewGuid(), ProjectId = projectId, DatasetName = name, DateCreated = DateTime.UtcNow,
        CaseIdColumnName = "Case", ActivityColumnName = "Activity", TimeColumnName = "Time", FormatVersion = formatVersion, Source = "Csv"
    }).DatasetId;

    private ServiceProvider Services() => new ServiceCollection()
        .AddDbContext<ValdetorContext>(o => o.UseSqlite(_db.ConnectionString))
        .AddSingleton<DatasetMigrationStatusService>()
        .AddSingleton<IDatasetMigrationStatusService>(sp => sp.GetRequiredService<DatasetMigrationStatusService>())
        .AddSingleton<IDatasetMigrationStatusWriter>(sp => sp.GetRequiredService<DatasetMigrationStatusService>())
        .AddSingleton<MigrationModeSettings>()
        .AddSingleton<MigrationSweepCompletionSettings>()
        .AddHostedService<DatasetMigrationHostedService>()
        .BuildServiceProvider();

    [Fact]
    public async Task A_database_without_legacy_projects_skips_the_pre_scan_and_completes()
    {
        await using var services = Services();
        var status = services.GetRequiredService<IDatasetMigrationStatusService>();
        var worker = services.GetServices<Microsoft.Extensions.Hosting.IHostedService>().Single();

        await worker.StartAsync(CancellationToken.None);
        for (var i = 0; i < 300 && status.WorkerState != DatasetMigrationWorkerState.Completed; i++)
        {
            await Task.Delay(100);
        }
        await worker.StopAsync(CancellationToken.None);

        Assert.Equal(DatasetMigrationWorkerState.Completed, status.WorkerState);
        Assert.Null(status.PreScanReport);
    }

    [Fact]
    public async Task Pre_scan_reports_each_tenants_datasets_and_why_some_will_fail()
    {
        ValdetorStorageHelper.Initialize(StorageLocationType.FileStorage, _dir);
        var database = _db.AsSystem();
        var acme = await database.Tenants.AddTenantAsync("acme", "acme", "test tenant", new byte[16], new byte[32], false, false, false, false, false, 10, 10, false);
        var nokey = await database.Tenants.AddTenantAsync("nokey", "nokey", "test tenant", Array.Empty<byte>(), Array.Empty<byte>(), false, false, false, false, false, 10, 10, false);
        var project = database.Projects.AddProject(acme.TenantId, "Orders", "");
        var otherProject = database.Projects.AddProject(nokey.TenantId, "Claims", "");
        var present = Dataset(database, project.ProjectId, "Present", 1);
        var missing = Dataset(database, project.ProjectId, "Missing", 1);
        Dataset(database, project.ProjectId, "Converted", 3);
        var keyless = Dataset(database, otherProject.ProjectId, "Keyless", 1);
        new TenantStorageDirectory().SaveBytes("acme", DatasetStoragePathHelper.GetLegacyDatasetPath(present), new byte[] { 1, 2, 3 });

        var services = Services();
        await using (var context = services.CreateScope().ServiceProvider.GetRequiredService<ValdetorContext>())
        {
            await context.TblProjects.Where(p => p.ProjectId == project.ProjectId || p.ProjectId == otherProject.ProjectId)
                .ExecuteUpdateAsync(s => s.SetProperty(p => p.FormatVersion, (byte)1));
        }
        var status = services.GetRequiredService<IDatasetMigrationStatusService>();
        var worker = services.GetServices<Microsoft.Extensions.Hosting.IHostedService>().Single();

        await worker.StartAsync(CancellationToken.None);
        for (var i = 0; i < 300 && status.PreScanReport == null; i++)
        {
            await Task.Delay(100);
        }
        await worker.StopAsync(CancellationToken.None);

        var report = status.PreScanReport;
        Assert.NotNull(report);
        Assert.Equal((4, 1, 1, 2), (report.TotalScanned, report.AlreadyConverted, report.WillConvert, report.WillFail));
        Assert.Equal(new[] { (missing, "acme", PredictedFailureReason.SourceMissing), (keyless, "nokey", PredictedFailureReason.TenantKeyMissing) },
            report.Failures.Select(f => (f.DatasetId, f.TenantName, f.Reason)).OrderBy(f => f.TenantName));
        Assert.Contains(DatasetStoragePathHelper.GetLegacyDatasetPath(missing), report.Failures.Single(f => f.DatasetId == missing).Detail.Replace('\\', '/'));
        await services.DisposeAsync();
    }

    [Fact]
    public async Task A_request_that_fails_after_passing_the_gate_runs_once_and_keeps_its_error()
    {
        var calls = 0;
        var gate = new MigrationGateMiddleware(_ => { calls++; throw new InvalidOperationException("page failed"); },
            new MemoryCache(new MemoryCacheOptions()), new MigrationModeSettings(), new MigrationSweepCompletionSettings());
        var context = new DefaultHttpContext();
        context.Request.Path = "/css/site.css";

        await Assert.ThrowsAsync<InvalidOperationException>(() => gate.InvokeAsync(context, null!));
        Assert.Equal(1, calls);
    }
}
