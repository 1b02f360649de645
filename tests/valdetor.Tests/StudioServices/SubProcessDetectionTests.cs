using Microsoft.Extensions.DependencyInjection;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.IO.Csv;
using valdetor.Engine.Storage;
using valdetor.Studio.Shared.Services.SubProcessDetection;
using valdetor.Tests.Database;

namespace valdetor.Tests.StudioServices;

/// <summary>
/// The log health check of sub-process detection as the web site registers it, on a dataset
/// stored encrypted in the tenant's file storage.
/// </summary>
[Collection("DatasetPipelineStatics")]
public sealed class SubProcessDetectionTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("valdetor-health-").FullName;
    private readonly SqliteTestDatabase _db = new();

    public void Dispose()
    {
        _db.Dispose();
        Directory.Delete(_dir, true);
    }

    private async Task<(Guid Tenant, Guid Project, Guid Dataset)> StoreAsync(string csv, bool store = true)
    {
        var database = _db.AsSystem();
        ValdetorDatabase.StaticConnectionString = _db.ConnectionString;
        ValdetorStorageHelper.Initialize(StorageLocationType.FileStorage, Path.Combine(_dir, "storage"));
        var tenant = await database.Tenants.AddTenantAsync("acme", "acme", "test tenant", new byte[16], new byte[32], false, false, false, false, false, 10, 10, false);
        var project = database.Projects.AddProject(tenant.TenantId, "Process", "");
        var dataset = database.Datasets.Add(new TblDataset
        {
            DatasetId = Guid.NewGuid(), ProjectId = project.ProjectId, DatasetName = "Log", DateCreated = DateTime.UtcNow,
            CaseIdColumnName = "Case", ActivityColumnName = "Activity", TimeColumnName = "Time", FormatVersion = 3, Source = "Csv"
        });
        if (store)
        {
            var file = Path.Combine(_dir, "log.csv");
            File.WriteAllText(file, csv);
            var settings = new CsvFileSettings(CsvHelper.DetectEncodingEtc(file)) { CaseIdColumnName = "Case", ActivityColumnName = "Activity", ActivityTimeColumnName = "Time" };
            var log = new CsvHelper().ConvertCsvFileToEventLog(file, settings, CancellationToken.None).EventLog;
            await ValdetorStorageHelper.SaveDatasetBytesEncryptedAsync(tenant.Name, project.ProjectId, dataset.DatasetId, log, tenant.AesEncryptionKey);
        }
        return (tenant.TenantId, project.ProjectId, dataset.DatasetId);
    }

    private IHealthCheckService Service() => new ServiceCollection()
        .AddLogging()
        .AddScoped(_ => new ValdetorDbService(_db.AsSystem()))
        .AddScoped<EngineDiagnosticsClient>()
        .AddScoped<IDatasetParquetPathResolver, DatasetParquetPathResolver>()
        .AddScoped<IHealthCheckService, HealthCheckService>()
        .BuildServiceProvider()
        .GetRequiredService<IHealthCheckService>();

    private static string Cases(string prefix, string[] activities, int count) => string.Concat(Enumerable.Range(1, count).SelectMany(c =>
        activities.Select((a, i) => $"{prefix}{c},{a},2024-03-{c:00} {8 + i:00}:00\n")));

    [Fact]
    public async Task A_log_holding_two_separate_processes_is_reported_as_two_flows()
    {
        var csv = "Case,Activity,Time\n" + Cases("P", new[] { "Create PO", "Approve PO", "Pay" }, 4) + Cases("T", new[] { "Open Ticket", "Resolve" }, 2);
        var (tenant, project, dataset) = await StoreAsync(csv);

        var report = await Service().RunHealthCheckAsync(tenant, project, dataset);

        Assert.Equal((6, 16, 5), (report.LogSummary.CaseCount, report.LogSummary.EventCount, report.LogSummary.DistinctActivityCount));
        var finding = Assert.Single(report.Findings);
        Assert.Equal(("disconnected_components", HealthFindingSeverity.Yellow), (finding.SignalId, finding.Severity));
        Assert.Equal(SuggestedActionKind.SplitByComponent, finding.Action.Kind);
        Assert.Equal(new[] { (4, "Create PO"), (2, "Open Ticket") }, finding.Action.Cohorts.Select(c => (c.CaseCount, c.TopActivities[0])));
    }

    [Fact]
    public async Task One_process_with_one_path_has_no_findings_and_a_dataset_without_its_file_fails_by_name()
    {
        var (tenant, project, dataset) = await StoreAsync("Case,Activity,Time\n" + Cases("P", new[] { "Create PO", "Approve PO", "Pay" }, 5));
        Assert.Empty((await Service().RunHealthCheckAsync(tenant, project, dataset)).Findings);

        var missing = Guid.NewGuid();
        var error = await Assert.ThrowsAsync<HealthCheckException>(() => Service().RunHealthCheckAsync(tenant, project, missing));
        Assert.Equal(missing, error.DatasetId);
    }
}
