using valdetor.AutomatedActions;
using valdetor.AutomatedActions.Models;
using valdetor.DatabaseRepository;
using valdetor.Tests.Database;

namespace valdetor.Tests.Actions;

/// <summary>
/// The automated-action schedule and execution queue through ActionDomainService, joined to a
/// SQLite database of the shipped schema the way galreRex joins them.
/// </summary>
public sealed class ActionQueueTests : IDisposable
{
    private readonly SqliteTestDatabase db = new();
    private readonly ActionDomainService domain;
    private Guid projectId;

    public ActionQueueTests()
    {
        var dbService = new ValdetorDbService();
        dbService.InitFullPermissions(db.ConnectionString);
        domain = new ActionDomainService(dbService);
    }

    // An action that runs every five minutes, or on the trigger given.
    private async Task<Guid> AddActionAsync(ActionTriggerDto? trigger = null)
    {
        var tenant = await db.AsSystem().Tenants.AddTenantAsync("acme", "acme", "test tenant", new byte[16], new byte[32],
            false, false, false, false, false, 10, 10, false);
        projectId = db.AsSystem().Projects.AddProject(tenant.TenantId, "Process", "").ProjectId;
        return domain.Add(new AddActionDto
        {
            ProjectId = projectId,
            ActionName = "Every five minutes",
            ActionSteps = new[] { new ActionStepDto { ActionStepNumber = 1, ActionStepType = "ActionStepValdetorError", ActionStepSettings = "{\"ErrorType\":\"Disabled\"}" } },
            ActionTriggers = new[] { trigger ?? new ActionTriggerDto { ActionTriggerType = ActionTriggerType.MinuteScheduler, Frequency = "Minutely", Settings = "{\"IntervalMinutes\":5}", StartDate = DateTime.UtcNow } },
        });
    }

    private void SetNextRunTime(Guid actionId, DateTime nextRunTime)
    {
        var actions = db.AsSystem().Actions;
        var action = actions.Find(actionId)!;
        action.NextRunTime = nextRunTime;
        actions.SaveNextRuntimes(action);
    }

    [Fact]
    public async Task DueAction_IsQueued_ItsScheduleMovesOn_AndThePopClaimsIt()
    {
        var actionId = await AddActionAsync();
        Assert.True(domain.Find(actionId)!.NextRunTime > DateTime.UtcNow);
        SetNextRunTime(actionId, DateTime.UtcNow.AddMinutes(-1));

        var executionId = Assert.Single(domain.AddPendingActionsToExecutionQueue(ActionTriggerByType.Scheduler));

        Assert.True(domain.Find(actionId)!.NextRunTime > DateTime.UtcNow);
        Assert.Empty(domain.AddPendingActionsToExecutionQueue(ActionTriggerByType.Scheduler));
        var item = domain.PopExecutionQueueItem()!;
        Assert.Equal(executionId, item.ActionExecutionId);
        Assert.Equal("Processing", item.Status);
        Assert.NotNull(item.DateStarted);
        Assert.Null(domain.PopExecutionQueueItem());
    }

    [Fact]
    public async Task RunningOrLongMissedActions_AreNotQueued_AFinishedRunIs()
    {
        var actionId = await AddActionAsync();

        SetNextRunTime(actionId, DateTime.UtcNow.AddHours(-1));
        Assert.Empty(domain.AddPendingActionsToExecutionQueue(ActionTriggerByType.Scheduler));
        Assert.True(domain.Find(actionId)!.NextRunTime > DateTime.UtcNow);

        SetNextRunTime(actionId, DateTime.UtcNow.AddMinutes(-1));
        domain.ChangeActionStatusToProcessing(actionId);
        Assert.Empty(domain.AddPendingActionsToExecutionQueue(ActionTriggerByType.Scheduler));

        domain.UpdateActionWithLastRunResult(actionId, DateTime.UtcNow, "Success");
        Assert.Single(domain.AddPendingActionsToExecutionQueue(ActionTriggerByType.Scheduler));
        Assert.Equal("Success", domain.Find(actionId)!.LastRunResult);
    }

    [Fact]
    public async Task StaleQueueItems_AreCancelled_FreshOnesWait()
    {
        var actionId = await AddActionAsync();
        var queues = db.AsSystem().ActionExecutionQueues;
        var stale = domain.AddToExecutionQueueOnly(actionId, ActionTriggerByType.Manual);
        domain.PopExecutionQueueItem();
        queues.UpdateStatus(stale.ActionExecutionId, "Processing", DateTime.UtcNow.AddHours(-3));
        var fresh = domain.AddToExecutionQueueOnly(actionId, ActionTriggerByType.Manual);

        Assert.Equal(1, db.AsSystem().ActionExecutionQueues.CleanupStaleQueueItems(TimeSpan.FromMinutes(30), TimeSpan.FromHours(1)));

        Assert.Equal("Cancelled", db.AsSystem().ActionExecutionQueues.Get(stale.ActionExecutionId).Status);
        Assert.Null(db.AsSystem().ActionExecutionQueues.Get(fresh.ActionExecutionId).Status);
    }

    [Fact]
    public async Task NewAction_ItsStepAndTrigger_AndAQueuedPipelineRun_AreDatedWhenMade()
    {
        var actionId = await AddActionAsync();
        var queued = db.AsSystem().DatasetPipelineQueue.AddPipelineToQueue(Guid.NewGuid(), null, "test");

        var action = db.AsSystem().Actions.Find(actionId)!;
        var dates = new[] { action.DateCreated, action.TblActionSteps.Single().DateCreated, action.TblActionTriggers.Single().DateCreated, db.AsSystem().DatasetPipelineQueue.Get(queued.DatasetPipelineQueueId).CreatedDate };
        Assert.All(dates, date => Assert.InRange(date, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow));
    }

    [Fact]
    public async Task NewAction_WhoseTriggerCannotBeMade_IsRefused_NotSavedWithoutIt()
    {
        await Assert.ThrowsAsync<InvalidOperationException>(() => AddActionAsync(
            new ActionTriggerDto { ActionTriggerType = ActionTriggerType.WeeklyScheduler, Frequency = "Weekly", Settings = "{}", StartDate = DateTime.UtcNow }));

        Assert.Empty(db.AsSystem().Actions.GetForProject(projectId));
    }

    [Fact]
    public void UnknownAction_IsNotFound_AndCannotBeQueued()
    {
        Assert.Null(domain.Find(Guid.NewGuid()));
        Assert.Throws<ArgumentException>(() => domain.AddToExecutionQueueOnly(Guid.NewGuid(), ActionTriggerByType.Manual));
        Assert.Null(domain.PopExecutionQueueItem());
    }

    public void Dispose() => db.Dispose();
}
