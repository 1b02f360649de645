using System.Security.Cryptography;
using jalleTia;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks.Factory;
using valdetor.Engine.ConfigurationLanguage.Configuration;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.IO.Csv;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Storage;
using valdetor.SolutionIO.Helpers;
using valdetor.SolutionIO.MCL;
using valdetor.Studio.DatasetPipelines;
using valdetor.Tests.Database;

namespace valdetor.Tests.EventLogIO;

/// <summary>
/// A dataset pipeline as the Studio and jalleTia run it: a CSV log stored as a tenant's encrypted
/// dataset, a pipeline made for it by DatasetPipelineIO, and the enriched target dataset it gives.
/// </summary>
// One at a time: these set the static connection string and storage folder.
[Collection("DatasetPipelineStatics")]
public class DatasetPipelineTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory("w3pipe").FullName;
    private readonly SqliteTestDatabase db = new();

    public void Dispose()
    {
        db.Dispose();
        Directory.Delete(dir, true);
    }

    /// <summary>A tenant, project and dataset whose log (read from a CSV file) is in storage.</summary>
    internal static async Task<(TblTenant Tenant, TblDataset Dataset)> StoreCsvDatasetAsync(SqliteTestDatabase db, string dir, bool storeLog = true)
    {
        var database = db.AsSystem();
        ValdetorDatabase.StaticConnectionString = db.ConnectionString;
        ValdetorStorageHelper.Initialize(StorageLocationType.FileStorage, Path.Combine(dir, "storage"));
        var tenant = await database.Tenants.AddTenantAsync("acme", "acme", "test tenant", RandomNumberGenerator.GetBytes(16), RandomNumberGenerator.GetBytes(32),
            false, false, false, false, false, 10, 10, false);
        var project = database.Projects.AddProject(tenant.TenantId, "Process", "");
        var dataset = database.Datasets.Add(new TblDataset
        {
            DatasetId = Guid.NewGuid(), ProjectId = project.ProjectId, DatasetName = "Orders", DateCreated = DateTime.UtcNow,
            CaseIdColumnName = "Case", ActivityColumnName = "Activity", TimeColumnName = "Time", FormatVersion = 3, Source = "Csv", ProcessName = "Orders"
        });
        if (storeLog)
        {
            string file = Path.Combine(dir, "orders.csv");
            File.WriteAllText(file, "Case,Activity,Time,Region\nA1,Create,2024-04-03 08:00,  North \nA1,Approve,2024-04-05 09:30,North\nB2,Create,2024-04-13 10:00,South\n");
            var settings = new CsvFileSettings(CsvHelper.DetectEncodingEtc(file)) { CaseIdColumnName = "Case", ActivityColumnName = "Activity", ActivityTimeColumnName = "Time" };
            var log = new CsvHelper().ConvertCsvFileToEventLog(file, settings, CancellationToken.None).EventLog;
            await ValdetorStorageHelper.SaveDatasetBytesEncryptedAsync(tenant.Name, project.ProjectId, dataset.DatasetId, log, tenant.AesEncryptionKey);
        }
        return (tenant, dataset);
    }

    [Fact]
    public async Task CreateAndRun_OnACsvLog_StoresTheEnrichedTargetDataset()
    {
        var database = db.AsSystem();
        var (tenant, source) = await StoreCsvDatasetAsync(db, dir);
        var loaded = new List<EnrichmentBlockProgress>();
        var finished = new List<EnrichmentBlockProgress>();

        var result = await DatasetPipelineHelper.CreateAndRunPipelineInline(database, source.DatasetId, null,
            blocks => loaded.AddRange(blocks), p => { if (p.Status != EnrichmentBlockProgressStatus.Started) finished.Add(p); });

        Assert.True(result.Success, result.ErrorMessage);
        Assert.NotNull(result.Pipeline);
        // The engine notebook's trim block ran and was reported.
        Assert.Contains(loaded, b => b.OperatorName == "TrimStringAttributes");
        Assert.Equal(loaded.Count, finished.Count);
        Assert.All(finished, p => Assert.Equal(EnrichmentBlockProgressStatus.Completed, p.Status));

        var target = database.Datasets.Get(result.Pipeline!.TargetDatasetId);
        Assert.Equal("Orders - Enriched", target.DatasetName);
        Assert.True(target.BinaryFileSize > 0);
        var stored = await ValdetorStorageHelper.LoadDatasetBytesEncryptedAsync(tenant.Name, target.ProjectId, target.DatasetId, tenant.AesEncryptionKey);
        Assert.Equal(new[] { "A1", "B2" }, stored.CaseView.Rows.Select(c => c.CaseIdString).OrderBy(c => c));
        var a1 = stored.CaseView.Rows.Single(c => c.CaseIdString == "A1");
        Assert.Equal(new[] { "Create", "Approve" }, a1.Events.Select(e => e.Activity));
        Assert.Equal("North", a1.GetValue("Region"));
    }

    [Fact]
    public async Task ANewPipelinesEnrichment_TakesAFurtherNotebookLast()
    {
        var (_, source) = await StoreCsvDatasetAsync(db, dir);
        var enrichment = new DatasetPipelineIO(db.AsSystem()).CreatePipelineStructure(source.DatasetId, null).Pipeline!.Enrichment!;

        // As the case-closure and conformance wizards add their notebook.
        var added = enrichment.AddNotebook(new ValdetorEnrichmentNotebook { Name = "Case closure" });

        Assert.True(enrichment.NotebookList.All(n => n == added || n.NotebookOrder < added.NotebookOrder));
    }

    [Fact]
    public async Task Run_WithoutTheSourceLogInStorage_IsAnErrorAndStoresNothing()
    {
        var database = db.AsSystem();
        var (_, source) = await StoreCsvDatasetAsync(db, dir, storeLog: false);
        var created = new DatasetPipelineIO(database).CreatePipelineStructure(source.DatasetId, null);

        var result = await DatasetPipelineHelper.RunPipeLine(database, created.DatasetPipelineId, Guid.NewGuid());

        Assert.True(result.HasError);
        Assert.False(result.Success);
        Assert.Null(result.Log);
        Assert.Equal(0, database.Datasets.Get(created.TargetDatasetId).BinaryFileSize);
    }

    [Fact]
    public async Task Run_OfAnUnknownPipeline_IsAnError()
    {
        var result = await DatasetPipelineHelper.RunPipeLine(db.AsSystem(), Guid.NewGuid(), Guid.NewGuid());

        Assert.True(result.HasError);
        Assert.Contains("Couldn't load pipelineId", result.ErrorMessage);
    }

    [Fact]
    public async Task AQueuedPipeline_IsHandedToOneRunOnly()
    {
        var database = db.AsSystem();
        var (_, source) = await StoreCsvDatasetAsync(db, dir, storeLog: false);
        var created = new DatasetPipelineIO(database).CreatePipelineStructure(source.DatasetId, null);
        var queued = database.DatasetPipelineQueue.AddPipelineToQueue(created.DatasetPipelineId, null, "test");

        var first = database.DatasetPipelineQueue.GrabQueueItem(queued.DatasetPipelineQueueId);
        var second = db.AsSystem().DatasetPipelineQueue.GrabQueueItem(queued.DatasetPipelineQueueId);

        Assert.Equal(created.DatasetPipelineId, first.DatasetPipelineId);
        Assert.Null(second);
        Assert.Empty(db.AsSystem().DatasetPipelineQueue.GetNewItems());
    }

    private sealed class FailingOperator : IEnrichmentOperator
    {
        public string OperatorName => "Failing";
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings) => throw new InvalidOperationException("boom");
        public string SaveSettingsToString() => "";
        public void LoadSettingsFromText(string text) { }
        public bool IsAlreadyCalculated(SuperLog log) => false;
    }

    [Fact]
    public async Task ABlockThatFails_IsReportedAndTheLogIsStillSaved()
    {
        var database = db.AsSystem();
        var (_, source) = await StoreCsvDatasetAsync(db, dir);
        var io = new DatasetPipelineIO(database);
        var pipeline = io.CreatePipelineStructure(source.DatasetId, null).Pipeline!;
        io.CreateTargetDatasetFromSourceIfMissing(pipeline.TargetDatasetId, source.DatasetId);
        // Last to run; the made pipeline's CleanUp and Conformance notebooks share one order, so AddNotebook would refuse.
        var broken = new ValdetorEnrichmentNotebook { Name = "Broken", NotebookOrder = 100000, Enrichment = pipeline.Enrichment };
        pipeline.Enrichment!.NotebookList.Add(broken);
        broken.AddLast(new EnrichmentBlock(new FailingOperator()) { Title = "Broken block" });
        var progress = new List<(string Name, EnrichmentBlockProgressStatus Status, string? Error)>();
        SuperLog? beforeSave = null;

        var result = await pipeline.RunPipeline(Guid.NewGuid(), log => { beforeSave = log; return Task.CompletedTask; }, null,
            p => progress.Add((p.BlockName, p.Status, p.ErrorMessage)));

        Assert.False(result.Success);
        Assert.True(result.CompletedWithErrors);
        Assert.Contains("boom", result.ErrorMessage);
        Assert.Same(result.Log, beforeSave);
        Assert.Equal(EnrichmentBlockProgressStatus.Failed, progress.Last().Status);
        Assert.Equal("Broken block", progress.Last().Name);
        Assert.Contains("boom", progress.Last().Error);
        Assert.True(result.BinaryFilesize > 0);
    }

    [Fact]
    public async Task APipelinesEnrichment_ExportedAndImportedAgain_RunsAsANewPipeline()
    {
        var database = db.AsSystem();
        var (_, source) = await StoreCsvDatasetAsync(db, dir);
        var created = new DatasetPipelineIO(database).CreatePipelineStructure(source.DatasetId, null);
        Assert.True((await DatasetPipelineHelper.RunPipeLine(database, created.DatasetPipelineId, Guid.NewGuid())).Success);

        var json = new MclEnrichmentWriter().CreateEnrichmentMclJson(created.EnrichmentId);
        // The import reads the same source dataset; every other id is new.
        var ids = new ReplaceGuidsList();
        ids.ReplaceList[source.DatasetId] = source.DatasetId;
        var imported = new MclEnrichmentReader(ids, database, source.ProjectId).CreateEnrichmentFromMCL(Newtonsoft.Json.JsonConvert.DeserializeObject<MclConfiguration>(json)!,
            new DatasetConfiguration { DatasetId = source.DatasetId, CaseIdColumnName = "Case", ActivityColumnName = "Activity", ActivityTimeColumnName = "Time" });
        var pipeline = database.DatasetPipelines.GetPipelineFromEnrichment(imported.EnrichmentId);

        Assert.NotEqual(created.EnrichmentId, imported.EnrichmentId);
        Assert.NotEqual(created.TargetDatasetId, pipeline.TargetDatasetId);
        var result = await DatasetPipelineHelper.RunPipeLine(database, pipeline.DatasetPipelineId, Guid.NewGuid());
        Assert.True(result.Success, result.ErrorMessage);
        Assert.Contains("Trim All String Attributes(TrimStringAttributes)", result.EnrichmentTimingText);
        var target = database.Datasets.Get(pipeline.TargetDatasetId);
        Assert.Equal("Orders - Enriched 2", target.DatasetName);
        Assert.True(target.BinaryFileSize > 0);
    }
}
