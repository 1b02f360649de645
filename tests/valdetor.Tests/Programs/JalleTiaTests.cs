using jalleTia;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.FilterAndCalculator.Calculator.Performance;
using valdetor.Tests.EventLogIO;

namespace valdetor.Tests.Programs;

/// <summary>
/// jalleTia (135) as its user starts it: it takes the first queued dataset pipeline of the vault's
/// database and runs it, or stops on a mistake its code checks for.
/// </summary>
// One at a time: these set the static connection string and storage folder.
[Collection("DatasetPipelineStatics")]
public class JalleTiaTests
{
    [Fact]
    public async Task QueuedPipeline_IsRunAndItsResultStored()
    {
        using var run = new ProgramRun("135_jalleTia", "jalleTia");
        var storage = run.Secrets.GetSecretValue("LocalStorageDirectory");
        var (_, source) = await DatasetPipelineTests.StoreCsvDatasetAsync(run.Database, Path.GetDirectoryName(storage)!);
        var database = run.Database.AsSystem();
        var created = new DatasetPipelineIO(database).CreatePipelineStructure(source.DatasetId, null);
        var queued = database.DatasetPipelineQueue.AddPipelineToQueue(created.DatasetPipelineId, null, "test");

        var output = run.Run();

        Assert.Contains("got item from queue. Count: 1", output);
        Assert.Contains("[OK]  [ 1/2] Trim All String Attributes", output);
        // The copilot's language model waits on the licence, which the stand-in refuses; the run goes on without it.
        Assert.Contains("No valid valdetor license found", output);
        var item = run.Database.AsSystem().DatasetPipelineQueue.Get(queued.DatasetPipelineQueueId);
        Assert.Equal("Success", item.RunResult);
        Assert.Contains("Trim All String Attributes(TrimStringAttributes)", item.OutputText);
        Assert.True(run.Database.AsSystem().Datasets.Get(created.TargetDatasetId).BinaryFileSize > 0);
    }

    [Fact]
    public async Task AStageCalculatorSetToGenerateAlarms_RaisesAlarmsOnTheEnrichedDataset()
    {
        using var run = new ProgramRun("135_jalleTia", "jalleTia");
        var storage = run.Secrets.GetSecretValue("LocalStorageDirectory");
        var (_, source) = await DatasetPipelineTests.StoreCsvDatasetAsync(run.Database, Path.GetDirectoryName(storage)!);
        var database = run.Database.AsSystem();
        var io = new DatasetPipelineIO(database);
        var created = io.CreatePipelineStructure(source.DatasetId, null);
        io.CreateTargetDatasetFromSourceIfMissing(created.TargetDatasetId, source.DatasetId);
        // An investigation on the enriched dataset whose notebook bands case durations: A1 (two days) medium, B2 normal.
        var investigation = database.Investigations.Add(new TblInvestigation { InvestigationId = Guid.NewGuid(), ProjectId = source.ProjectId, DatasetId = created.TargetDatasetId, InvestigationName = "Stages", DateCreated = DateTime.UtcNow });
        var notebook = database.Notebooks.Add(new TblNotebook { NotebookId = Guid.NewGuid(), InvestigationId = investigation.InvestigationId, Name = "Stages", NotebookOrder = 1, DateCreated = DateTime.UtcNow, LastViewTime = DateTime.UtcNow });
        var stage = new CalculatorCaseStage { TimeColumnName = "~calc~CaseDuration", StageName = "Approval", MediumThreshold = TimeSpan.FromDays(1), HighThreshold = TimeSpan.FromDays(3) };
        database.Blocks.Add(new TblBlock { BlockId = Guid.NewGuid(), NotebookId = notebook.NotebookId, ParentId = investigation.InvestigationId, BlocktypeId = TblBlock.Calculator,
            BlockTitle = "Approval", BlockDescription = "", BlockOperatorName = nameof(CalculatorCaseStage), BlockSettings = stage.SaveSettingsToString(), GenerateAlarms = true, DateCreated = DateTime.UtcNow });
        database.DatasetPipelineQueue.AddPipelineToQueue(created.DatasetPipelineId, null, "test");

        var output = run.Run();

        var alarms = run.Database.AsSystem().Alarms.LoadDatasetAlarms(created.TargetDatasetId);
        Assert.True(alarms.Length == 2, output);
        Assert.Equal((byte)2, alarms.Single(a => a.CaseId == "A1").AlarmLevel);
        Assert.Equal((byte)1, alarms.Single(a => a.CaseId == "B2").AlarmLevel);
        Assert.All(alarms, a => Assert.Equal("Approval", a.UniqueName));
    }

    [Fact]
    public async Task QueuedPipelineWhoseLogIsMissing_IsMarkedError()
    {
        using var run = new ProgramRun("135_jalleTia", "jalleTia");
        var storage = run.Secrets.GetSecretValue("LocalStorageDirectory");
        var (_, source) = await DatasetPipelineTests.StoreCsvDatasetAsync(run.Database, Path.GetDirectoryName(storage)!, storeLog: false);
        var database = run.Database.AsSystem();
        var created = new DatasetPipelineIO(database).CreatePipelineStructure(source.DatasetId, null);
        var queued = database.DatasetPipelineQueue.AddPipelineToQueue(created.DatasetPipelineId, null, "test");

        var output = run.Run();

        var item = run.Database.AsSystem().DatasetPipelineQueue.Get(queued.DatasetPipelineQueueId);
        Assert.Equal("Error", item.RunResult);
        Assert.False(string.IsNullOrEmpty(item.ErrorText));
        Assert.DoesNotContain("Executing base knowledge", output);
    }

    [Fact]
    public void WithoutAVaultName_ItStopsBeforeAnyWork()
    {
        using var run = new ProgramRun("135_jalleTia", "jalleTia", vaultName: "");

        var output = run.Run();

        Assert.Contains("Unable to load vault name", output);
        Assert.DoesNotContain("Checking for new items", output);
    }
}
