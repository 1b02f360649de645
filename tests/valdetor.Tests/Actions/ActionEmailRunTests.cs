using System.Text.Json;
using SmtpListener;
using valdetor.AutomatedActions;
using valdetor.AutomatedActions.Models;
using valdetor.AutomatedActions.Runner;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Email;
using valdetor.Email.ActionSteps;
using valdetor.Engine.Actions;
using valdetor.Engine.Actions.Models;
using valdetor.Studio.Helpers;
using valdetor.Tests.Database;

namespace valdetor.Tests.Actions;

/// <summary>
/// The actions page's job behind galreRex's licence check: an action with an e-mail step, queued by
/// the studio and run by ActionRunner, mails the chosen user through the tenant's SMTP settings.
/// </summary>
[Collection("DatasetPipelineStatics")]
public sealed class ActionEmailRunTests : IDisposable
{
    private readonly SqliteTestDatabase db = new();
    private readonly string vaultName = $"test-{Guid.NewGuid():N}";
    private readonly string storage = Directory.CreateTempSubdirectory("valdetor-storage-").FullName;

    public ActionEmailRunTests()
    {
        ValdetorDatabase.StaticConnectionString = db.ConnectionString;
        db.OpenAsDesktopVault(vaultName, storage);
        ActionRunner.BaseApiUrl = ActionRunner.BaseUrl = "http://127.0.0.1:4330/";
    }

    [Fact]
    public async Task An_action_with_an_email_step_mails_the_chosen_user_through_the_tenants_smtp_server()
    {
        using var listener = new LocalSmtpListener();
        var tenant = await SaveSmtpSettingsAsync(listener);
        var dbService = new ValdetorDbService();
        dbService.InitFullPermissions(db.ConnectionString);
        var domain = new ActionDomainService(dbService);
        var project = db.AsSystem().Projects.AddProject(tenant.TenantId, "Process", "");
        var step = new GenericEmailActionStep { Subject = "Late cases", Body = "<p>3 cases late</p>", EmailUserIds = [DesktopSeedIdentity.UserId] };
        var actionId = domain.Add(new AddActionDto
        {
            ProjectId = project.ProjectId,
            ActionName = "Mail the owner",
            ActionSteps = [new ActionStepDto { ActionStepNumber = 1, ActionStepType = step.GetActionStepTypeName(), ActionStepSettings = step.SaveSettings() }],
        });
        domain.AddToExecutionQueueOnly(actionId, ActionTriggerByType.Manual);

        var item = domain.PopExecutionQueueItem()!;
        var result = await new ActionRunner(domain, dbService).Execute(item.ActionId, "user", "key", item.ActionExecutionId);

        Assert.False(result.HasError, result.GetCombinedErrorMessage());
        Assert.True(listener.WaitFor(1, TimeSpan.FromSeconds(5)));
        var mail = Assert.Single(listener.Messages);
        Assert.Equal([DesktopSeedIdentity.UserEmail], mail.To);
        Assert.Contains("Subject: Late cases", mail.Data);
        Assert.Equal("Success", Assert.Single(await db.AsSystem().ActionExecutionLogs.GetLogs(item.ActionExecutionId)).Result);
    }

    [Fact]
    public async Task An_alert_email_step_whose_alert_did_not_fire_finishes_without_error()
    {
        var result = await RunAlertStep(new AlertEmailActionStep { Subject = "Alerts", EmailUserIds = [DesktopSeedIdentity.UserId] }, 2);

        Assert.False(result.HasError, result.GetCombinedErrorMessage());
    }

    [Fact]
    public async Task An_alert_email_step_mails_the_alert_of_a_run_after_one_where_none_fired()
    {
        using var listener = new LocalSmtpListener();
        await SaveSmtpSettingsAsync(listener);
        var step = new AlertEmailActionStep { Subject = "Alerts", EmailUserIds = [DesktopSeedIdentity.UserId] };
        await RunAlertStep(step, 2);

        var result = await RunAlertStep(step, 1);

        Assert.False(result.HasError, result.GetCombinedErrorMessage());
        Assert.True(listener.WaitFor(1, TimeSpan.FromSeconds(5)));
    }

    // The desktop tenant mails through the test's local listener.
    private async Task<TblTenant> SaveSmtpSettingsAsync(LocalSmtpListener listener)
    {
        var tenant = db.AsSystem().Tenants.GetTenantByName(DesktopSeedIdentity.TenantName);
        await new ServerSettingsHelper().SaveSMTPEmailSettings(new SMTPServerSettings
        {
            ServerAddress = listener.Host, Port = listener.Port, EncryptionType = SMTPEncryptionType.None,
            Username = "alerts@valdetor.test", Password = "secret", FromAddress = "alerts@valdetor.test",
        }, tenant.TenantId);
        return tenant;
    }

    // The alert of AlertTests watches two cases; it fires when the threshold is below two.
    private async Task<ActionStepExecuteResult> RunAlertStep(AlertEmailActionStep step, int threshold)
    {
        var tenant = db.AsSystem().Tenants.GetTenantByName(DesktopSeedIdentity.TenantName);
        var owner = new UserDto { UserId = DesktopSeedIdentity.UserId, RoleName = "Admin", DisplayName = "Owner", Email = DesktopSeedIdentity.UserEmail, Disabled = false };
        var data = new ValdetorActionData { NotebookList = [AlertTests.RunAlert(threshold, 80)], UserList = [owner] };
        return await step.Execute(data, JsonSerializer.Serialize(new ExecutionParameters { TenantInfo = new TenantInfo { Id = tenant.TenantId, Name = tenant.Name }, BaseUrl = ActionRunner.BaseUrl }));
    }

    public void Dispose()
    {
        db.Dispose();
        Directory.Delete(storage, true);
        File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "valdetor", "vaults", vaultName + ".json"));
    }
}
