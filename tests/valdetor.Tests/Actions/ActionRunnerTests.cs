using valdetor.AutomatedActions;
using valdetor.AutomatedActions.Models;
using valdetor.AutomatedActions.Runner;
using valdetor.DatabaseRepository;
using valdetor.Tests.Database;

namespace valdetor.Tests.Actions;

/// <summary>
/// A queued automated action taken from the queue and run by ActionRunner (067), joined the way
/// galreRex joins them behind its licence check.
/// </summary>
public sealed class ActionRunnerTests : IDisposable
{
    private readonly SqliteTestDatabase db = new();
    private readonly ActionDomainService domain;
    private readonly ActionRunner runner;

    public ActionRunnerTests()
    {
        var dbService = new ValdetorDbService();
        dbService.InitFullPermissions(db.ConnectionString);
        domain = new ActionDomainService(dbService);
        ActionRunner.BaseApiUrl = ActionRunner.BaseUrl = "http://127.0.0.1:4330/";
        runner = new ActionRunner(domain, dbService);
    }

    private async Task<Guid> QueueActionAsync(string errorType)
    {
        var tenant = await db.AsSystem().Tenants.AddTenantAsync("acme", "acme", "test tenant", new byte[16], new byte[32],
            false, false, false, false, false, 10, 10, false);
        var project = db.AsSystem().Projects.AddProject(tenant.TenantId, "Process", "");
        var actionId = domain.Add(new AddActionDto
        {
            ProjectId = project.ProjectId,
            ActionName = "Nightly",
            ActionSteps = new[]
            {
                new ActionStepDto { ActionStepNumber = 1, ActionStepType = "ActionStepValdetorError", ActionStepSettings = $"{{\"ErrorType\":\"{errorType}\"}}" },
                new ActionStepDto { ActionStepNumber = 2, ActionStepType = "ActionStepSavePackage", ActionStepSettings = "{}" },
            },
        });
        domain.AddToExecutionQueueOnly(actionId, ActionTriggerByType.Manual);
        return actionId;
    }

    private async Task<(Guid ExecutionId, valdetor.Engine.Actions.ActionExecuteResult Result)> RunNextAsync()
    {
        var item = domain.PopExecutionQueueItem()!;
        var result = await runner.Execute(item.ActionId, "user", "key", item.ActionExecutionId);
        domain.UpdateExecutionQueueResult(item.ActionExecutionId, result.HasError ? "Error" : "Success", item.DateStarted!.Value, DateTime.UtcNow, result.GetCombinedErrorMessage());
        return (item.ActionExecutionId, result);
    }

    [Fact]
    public async Task QueuedAction_RunsItsSteps_AndWritesItsActionLog()
    {
        var actionId = await QueueActionAsync("Disabled");

        var (executionId, result) = await RunNextAsync();

        Assert.False(result.HasError, result.GetCombinedErrorMessage());
        var logs = await db.AsSystem().ActionExecutionLogs.GetLogs(executionId);
        Assert.Equal(new[] { (1, "Success"), (2, "Success") }, logs.Select(l => (l.ActionStepNumber!.Value, l.Result)).OrderBy(l => l.Item1));
        Assert.Contains($"{executionId}.zip", logs.Single(l => l.ActionStepNumber == 2).Notes);
        Assert.Equal("Success", db.AsSystem().ActionExecutionQueues.Get(executionId).Status);
        Assert.Equal("Success", domain.Find(actionId)!.LastRunResult);
    }

    [Fact]
    public async Task FailingStep_IsLoggedAsAnError_AndEndsTheRunAsError()
    {
        var actionId = await QueueActionAsync("LoggedError");

        var (executionId, result) = await RunNextAsync();

        Assert.True(result.HasError);
        var log = Assert.Single(await db.AsSystem().ActionExecutionLogs.GetLogs(executionId));
        Assert.Equal("Error", log.Result);
        Assert.StartsWith("This has an error", log.Notes);
        Assert.Equal("Error", db.AsSystem().ActionExecutionQueues.Get(executionId).Status);
        Assert.Equal("Error", domain.Find(actionId)!.LastRunResult);
    }

    [Fact]
    public async Task DisabledAction_IsNotRun()
    {
        var actionId = await QueueActionAsync("Disabled");
        domain.Disable(actionId);

        var (_, result) = await RunNextAsync();

        Assert.Contains("Cannot run a disabled action", result.GetCombinedErrorMessage());
    }

    public void Dispose() => db.Dispose();
}
