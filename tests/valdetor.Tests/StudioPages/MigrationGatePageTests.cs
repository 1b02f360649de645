using Bunit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Storage;
using valdetor.Studio.Shared.Pages.Migration;
using valdetor.Studio.Shared.Services.Migration;
using valdetor.Tests.Database;

namespace valdetor.Tests.StudioPages;

/// <summary>The migration gate page over the migration worker and services as the web site registers them, on SQLite.</summary>
[Collection("DatasetPipelineStatics")]
public class MigrationGatePageTests : BunitContext
{
    private readonly SqliteTestDatabase db = new();
    private readonly string dir = Directory.CreateTempSubdirectory("valdetor-gate-").FullName;

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        MigrationModeSettings.ResetCacheForTesting();
        db.Dispose();
        Directory.Delete(dir, true);
    }

    [Fact]
    public async Task The_gate_shows_the_pre_scan_runs_on_confirmation_and_retry_drops_only_failed_steps()
    {
        MigrationModeSettings.ResetCacheForTesting();
        ValdetorStorageHelper.Initialize(StorageLocationType.FileStorage, dir);
        var database = db.AsSystem();
        var acme = await database.Tenants.AddTenantAsync("acme", "acme", "test tenant", new byte[16], new byte[32], false, false, false, false, false, 10, 10, false);
        var legacy = database.Projects.AddProject(acme.TenantId, "Orders", "").ProjectId;
        database.Projects.AddProject(acme.TenantId, "Claims", "");
        foreach (var (name, version) in new[] { ("Missing", (byte)1), ("Converted", (byte)3) })
        {
            database.Datasets.Add(new TblDataset
            {
                DatasetId = Guid.NewGuid(), ProjectId = legacy, DatasetName = name, DateCreated = DateTime.UtcNow,
                CaseIdColumnName = "Case", ActivityColumnName = "Activity", TimeColumnName = "Time", FormatVersion = version, Source = "Csv"
            });
        }
        Services.AddDbContext<ValdetorContext>(o => o.UseSqlite(db.ConnectionString));
        Services.AddSingleton<DatasetMigrationStatusService>();
        Services.AddSingleton<IDatasetMigrationStatusService>(sp => sp.GetRequiredService<DatasetMigrationStatusService>());
        Services.AddSingleton<IDatasetMigrationStatusWriter>(sp => sp.GetRequiredService<DatasetMigrationStatusService>());
        Services.AddSingleton<MigrationModeSettings>();
        Services.AddSingleton<MigrationSweepCompletionSettings>();
        Services.AddHostedService<DatasetMigrationHostedService>();
        AddAuthorization();
        JSInterop.Mode = JSRuntimeMode.Loose;
        await using (var context = new ValdetorContext(new DbContextOptionsBuilder<ValdetorContext>().UseSqlite(db.ConnectionString).Options))
        {
            await context.TblProjects.Where(p => p.ProjectId == legacy).ExecuteUpdateAsync(s => s.SetProperty(p => p.FormatVersion, (byte)1));
        }
        var status = Services.GetRequiredService<IDatasetMigrationStatusService>();
        var worker = Services.GetServices<IHostedService>().Single();
        await worker.StartAsync(CancellationToken.None);
        try
        {
            for (var i = 0; i < 300 && status.WorkerState != DatasetMigrationWorkerState.AwaitingUserConfirmation; i++)
            {
                await Task.Delay(100);
            }

            var cut = Render<MigrationGatePage>();
            cut.WaitForAssertion(() => Assert.Equal("Pre-scan complete — 2 datasets to consider", cut.Find("h2").TextContent));
            Assert.Equal(["1", "0", "1"], cut.FindAll("div.tw-text-2xl").Select(d => d.TextContent));
            Assert.Contains("Missing", cut.Find("tbody").TextContent);
            Assert.Equal((2, 1), (status.PreScanReport.ProjectsTotal, status.PreScanReport.TenantsTotal));

            await cut.FindAll("button").Single(b => b.TextContent == "Run migration").ClickAsync(new());
            await cut.FindAll("button").Single(b => b.TextContent == "Continue").ClickAsync(new());
            cut.WaitForAssertion(() => Assert.Contains("Completed with failures", cut.Markup), TimeSpan.FromSeconds(30));
            Assert.Contains("Cannot find the dataset on disk", cut.Markup);
            // The page's 2-second poll reloads its failures on the same context; let that load end first.
            await Task.Delay(500);

            var steps = new[] { (0, "source missing"), (1, "source missing"), (0, null) }
                .Select(s => new TblDatasetStep { DatasetStepId = Guid.NewGuid(), IsCompleted = s.Item1, HumanRecognizedError = s.Item2 }).ToArray();
            await using (var context = new ValdetorContext(new DbContextOptionsBuilder<ValdetorContext>().UseSqlite(db.ConnectionString).Options))
            {
                context.TblDatasetSteps.AddRange(steps);
                await context.SaveChangesAsync();
                await cut.FindAll("button").Single(b => b.TextContent == "Retry failed datasets").ClickAsync(new());
                Assert.Contains("Retry was requested in the database", cut.Markup);
                Assert.Equal(steps.Skip(1).Select(s => s.DatasetStepId).Order(), context.TblDatasetSteps.Select(s => s.DatasetStepId).AsEnumerable().Order());
            }
        }
        finally
        {
            await worker.StopAsync(CancellationToken.None);
        }
    }
}
