using valdetor.AutomatedActions;
using valdetor.AutomatedActions.Runner;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Tests.Database;

namespace valdetor.Tests.Programs;

/// <summary>
/// The console programs as their users start them (galreRex 134, jalleTia 135), and
/// the work behind galreRex's licence check through the classes galreRex builds.
/// </summary>
public class ConsoleProgramTests
{
    private static async Task<TblAction> QueueActionAsync(SqliteTestDatabase db)
    {
        var tenant = await db.AsSystem().Tenants.AddTenantAsync("acme", "acme", "test tenant", new byte[16], new byte[32],
            false, false, false, false, false, 10, 10, false);
        var project = db.AsSystem().Projects.AddProject(tenant.TenantId, "Process", "");
        var action = new TblAction { ActionId = Guid.NewGuid(), ProjectId = project.ProjectId, ActionName = "Nightly", MaxRunTime = 60 };
        db.AsSystem().Actions.Add(action);
        db.AsSystem().ActionExecutionQueues.AddToExecutionQueue(action);
        return action;
    }

    [Fact]
    public async Task GalreRex_QueuedAction_StopsAtTheRefusedLicence_AndStaysQueued()
    {
        using var run = new ProgramRun("134_galreRex", "galreRex");
        var action = await QueueActionAsync(run.Database);

        var output = run.Run();

        Assert.Contains("Unable to authorize user please check the license.", output);
        Assert.Null(Assert.Single(run.Database.AsSystem().ActionExecutionQueues.GetByAction(action.ActionId)).Status);
    }

    [Fact]
    public async Task GalreRex_BehindTheLicence_RunsTheQueuedAction_AndAnUnknownIdIsAnError()
    {
        using var run = new ProgramRun("134_galreRex", "galreRex");
        var action = await QueueActionAsync(run.Database);
        // As galreRex joins them after its licence check.
        var dbService = new ValdetorDbService();
        dbService.InitFullPermissions(run.Database.ConnectionString);
        var domain = new ActionDomainService(dbService);
        ActionRunner.BaseApiUrl = ActionRunner.BaseUrl = "http://127.0.0.1:4330/";
        var runner = new ActionRunner(domain, dbService);

        var item = domain.PopExecutionQueueItem();
        var result = await runner.Execute(item.ActionId, "user", "key", item.ActionExecutionId);
        domain.UpdateExecutionQueueResult(item.ActionExecutionId, result.HasError ? "Error" : "Success", DateTime.UtcNow, DateTime.UtcNow, "");

        Assert.False(result.HasError, result.GetCombinedErrorMessage());
        Assert.Equal("Success", Assert.Single(run.Database.AsSystem().ActionExecutionQueues.GetByAction(action.ActionId)).Status);
        Assert.Null(domain.PopExecutionQueueItem());
        var unknown = await runner.Execute(Guid.NewGuid(), "user", "key");
        Assert.True(unknown.HasError);
        Assert.Contains("Couldn't find Action", unknown.GetCombinedErrorMessage());
    }

    [Fact]
    public void JalleTia_EmptyQueue_EndsWithoutWork()
    {
        using var run = new ProgramRun("135_jalleTia", "jalleTia");

        var output = run.Run();

        Assert.Contains("got item from queue. Count: 0", output);
        Assert.Contains("Run time:", output);
    }
}
