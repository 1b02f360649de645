using jalleTia;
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
