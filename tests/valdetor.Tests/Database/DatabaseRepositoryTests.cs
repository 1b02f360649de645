using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Implementation.Repositories.Enums;
using valdetor.DatabaseRepository.Models;
using valdetor.Licensing;
using valdetor.SecretsVault;

namespace valdetor.Tests.Database;

// One at a time with the others that open the process's secret vault (its secret test does).
[Collection("DatasetPipelineStatics")]
public class DatabaseRepositoryTests : IDisposable
{
    private const int UserRoleId = 1;

    private readonly SqliteTestDatabase db = new();

    public void Dispose() => db.Dispose();

    private Task<TblTenant> AddTenantAsync(string name) =>
        db.AsSystem().Tenants.AddTenantAsync(name, name, "test tenant", new byte[16], new byte[32],
            false, false, false, false, false, 10, 10, false);

    [Fact]
    public async Task TenantUserWithRoleAndProject_AreReadBack()
    {
        var tenant = await AddTenantAsync("Acme");
        var user = db.AsSystem().Users.AddUser(Guid.NewGuid(), UserRoleId, "Ann", "ann@example.test");
        var project = db.AsSystem().Projects.AddProject(tenant.TenantId, "Process", "first project");

        var read = db.AsSystem();
        Assert.Equal("acme", read.Tenants.GetTenantById(tenant.TenantId).Name);
        Assert.Equal("USER", read.GetUserAndRole(user.UserId).Role.NormalizedName);
        Assert.Equal("Process", read.Projects.GetById(project.ProjectId).Name);
        Assert.Equal(tenant.TenantId, read.Projects.GetById(project.ProjectId).TenantId);
    }

    [Fact]
    public async Task RolePermissions_AdministratorMayCreateUserMayNot()
    {
        var user = db.AsSystem().Users.AddUser(Guid.NewGuid(), UserRoleId, "Ann", "ann@example.test");

        Assert.Throws<AccessViolationException>(() => db.AsUser(user.UserId).Users.AddUser(Guid.NewGuid(), UserRoleId, "Bob", "bob@example.test"));
        await Assert.ThrowsAsync<AccessViolationException>(() => db.AsUser(user.UserId).Tenants.AddTenantAsync(
            "other", "other", "", new byte[16], new byte[32], false, false, false, false, false, 1, 1, false));

        // The seeded Desktop user is a tenant administrator.
        var added = db.AsUser(DesktopSeedIdentity.UserId).Users.AddUser(Guid.NewGuid(), UserRoleId, "Bob", "bob@example.test");
        Assert.NotNull(db.AsSystem().GetUserAndRole(added.UserId));
    }

    [Fact]
    public void DisabledAdministrator_IsRefused()
    {
        var admin = db.AsSystem().GetUserAndRole(DesktopSeedIdentity.UserId);
        admin.Disabled = true;
        db.AsSystem().Users.UpdateUser(admin);

        Assert.Throws<AccessViolationException>(() => db.AsUser(DesktopSeedIdentity.UserId).Users.AddUser(Guid.NewGuid(), UserRoleId, "Bob", "bob@example.test"));
    }

    [Fact]
    public async Task ProjectPermission_DecidesWhichProjectsAUserSees()
    {
        var tenant = await AddTenantAsync("Acme");
        var user = db.AsSystem().Users.AddUser(Guid.NewGuid(), UserRoleId, "Ann", "ann@example.test");
        var project = db.AsSystem().Projects.AddProject(tenant.TenantId, "Process", "");

        Assert.Empty(db.AsUser(user.UserId).Projects.GetMyTenantProjects(tenant.TenantId));

        db.AsSystem().ProjectPermissions.AddPermission(project.ProjectId, user.UserId, false);

        var seen = Assert.Single(db.AsUser(user.UserId).Projects.GetMyTenantProjects(tenant.TenantId));
        Assert.Equal(project.ProjectId, seen.ProjectId);
    }

    [Fact]
    public async Task TenantSetting_IsSavedAndReadBack()
    {
        var tenant = await AddTenantAsync("Acme");

        await db.AsSystem().TenantSettings.AddTenantSettingAsync(new TblTenantSetting
        {
            TenantId = tenant.TenantId,
            SettingKey = "TimeZone",
            SettingValue = "Europe/Oslo",
        });

        var read = await db.AsSystem().TenantSettings.GetTenantSettingAsync(tenant.TenantId, "TimeZone");
        Assert.Equal("Europe/Oslo", read.SettingValue);
        Assert.Null(await db.AsSystem().TenantSettings.GetTenantSettingAsync(tenant.TenantId, "Missing"));
    }

    [Fact]
    public void Secret_WrittenAtDesktopStart_IsReadThroughTheVault()
    {
        // As the web site's Desktop start does: secrets into the SQLite vault, then the vault
        // opened by name from its saved settings.
        var writer = new SqliteSecretsHelper(db.ConnectionString);
        writer.LoadAll();
        writer.AddOrUpdateSecret("StorageLocationType", "FileStorage");
        writer.AddSecretIfNotExists("LocalStorageDirectory", "/data/a");
        writer.AddSecretIfNotExists("LocalStorageDirectory", "/data/b");
        writer.AddOrUpdateSecret("StorageLocationType", "AzureBlobStorage");

        var vaultName = $"test-{Guid.NewGuid():N}";
        VaultSettingsHelper.Save(new VaultSettingsData { DatabaseProvider = "Sqlite", SqliteConnectionString = db.ConnectionString }, vaultName);
        try
        {
            var vault = ValdetorSecrets.Instance;
            vault.Initialize(vaultName);

            Assert.True(vault.IsSqlite);
            Assert.Equal(db.ConnectionString, vault.SqlConnectionString);
            Assert.Equal("AzureBlobStorage", vault.GetSecretValue("storagelocationtype"));
            Assert.Equal("/data/a", vault.GetSecretValue("LocalStorageDirectory"));
            Assert.Null(vault.GetSecretValue("Missing"));
            Assert.Throws<InvalidOperationException>(() => vault.AddSecret("LocalStorageDirectory", "/data/c"));
        }
        finally
        {
            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "valdetor", "vaults", vaultName + ".json"));
        }
    }

    [Fact]
    public async Task Action_WithStepsAndTrigger_IsSavedQueuedAndReadBack()
    {
        var tenant = await AddTenantAsync("Acme");
        var project = db.AsSystem().Projects.AddProject(tenant.TenantId, "Process", "");
        var action = new TblAction { ActionId = Guid.NewGuid(), ProjectId = project.ProjectId, ActionName = "Nightly", MaxRunTime = 60 };
        action.TblActionSteps.Add(new TblActionStep { ActionStepId = Guid.NewGuid(), ActionStepNumber = 2, ActionStepType = "Email" });
        action.TblActionSteps.Add(new TblActionStep { ActionStepId = Guid.NewGuid(), ActionStepNumber = 1, ActionStepType = "Notebook" });
        action.TblActionTriggers.Add(new TblActionTrigger { ActionTriggerId = Guid.NewGuid(), ActionTriggerType = "Day", StartDate = new DateOnly(2026, 1, 1), Frequency = "1" });

        var actionId = db.AsSystem().Actions.Add(action);
        var queued = db.AsSystem().ActionExecutionQueues.AddToExecutionQueue(action);

        var read = db.AsSystem().Actions.Find(actionId, trackEntity: false);
        Assert.Equal("Nightly", read.ActionName);
        Assert.Equal(new[] { 1, 2 }, read.TblActionSteps.Select(s => s.ActionStepNumber).OrderBy(n => n));
        Assert.Equal("Day", Assert.Single(read.TblActionTriggers).ActionTriggerType);
        var waiting = Assert.Single(db.AsSystem().ActionExecutionQueues.GetByAction(actionId));
        Assert.Equal(queued.ActionExecutionId, waiting.ActionExecutionId);
        Assert.Null(waiting.Status);
    }

    [Fact]
    public async Task SetNameAndOnlyTrigger_LeavesTheNewNameAndOneTrigger()
    {
        var tenant = await AddTenantAsync("Acme");
        var project = db.AsSystem().Projects.AddProject(tenant.TenantId, "Process", "");
        var action = new TblAction { ActionId = Guid.NewGuid(), ProjectId = project.ProjectId, ActionName = "Old" };
        action.TblActionTriggers.Add(new TblActionTrigger { ActionTriggerId = Guid.NewGuid(), ActionTriggerType = "Day", StartDate = new DateOnly(2026, 1, 1) });
        action.TblActionTriggers.Add(new TblActionTrigger { ActionTriggerId = Guid.NewGuid(), ActionTriggerType = "Week", StartDate = new DateOnly(2026, 1, 1) });
        var actions = db.AsSystem().Actions;
        actions.Add(action);

        var next = new DateTime(2026, 2, 1, 6, 0, 0, DateTimeKind.Utc);
        actions.SetNameAndOnlyTrigger(action.ActionId, "New", new TblActionTrigger { ActionTriggerType = "Month", StartDate = new DateOnly(2026, 2, 1) }, next, DesktopSeedIdentity.UserId);

        var read = db.AsSystem().Actions.Find(action.ActionId, trackEntity: false);
        Assert.Equal("New", read.ActionName);
        Assert.Equal(next, read.NextRunTime);
        Assert.Equal("Month", Assert.Single(read.TblActionTriggers).ActionTriggerType);
        Assert.Throws<ArgumentException>(() => actions.SetNameAndOnlyTrigger(Guid.NewGuid(), "X", new TblActionTrigger { ActionTriggerType = "Day" }, null, DesktopSeedIdentity.UserId));
    }

    [Fact]
    public void LicenceLookup_FindsNoLicence()
    {
        Assert.Null(LicenseManagementHelper.GetLicenseInfo("ABCD-EFGH-IJKL-MNOP"));
    }

    [Fact]
    public void MissingRows_GiveWhatTheirMethodsSay()
    {
        var missing = Guid.NewGuid();
        var database = db.AsSystem();

        Assert.Null(database.Projects.GetById(missing));
        Assert.Null(database.GetUserAndRole(missing));
        Assert.Null(database.ActionExecutionQueues.GetByExecutionId(missing));
        Assert.Throws<ArgumentException>(() => database.ActionExecutionQueues.Get(missing));
        Assert.False(database.EasyValdetors.DeleteByDatasetId(missing));
        Assert.Null(database.DatasetSelectors.GetSelector(missing));
    }

    [Fact]
    public void Seeder_RunTwice_AddsNothingTheSecondTime()
    {
        SqliteDatabaseSeeder.SeedData(db.ConnectionString);

        var database = db.AsSystem();
        Assert.Single(database.Tenants.GetAllTenants(), t => t.Name == DesktopSeedIdentity.TenantName);
        Assert.Equal("ADMINISTRATOR", database.GetUserAndRole(DesktopSeedIdentity.UserId).Role.NormalizedName);
    }

    [Fact]
    public async Task LastExecutionOfAnAction_IsTheOneQueuedLast()
    {
        var tenant = await AddTenantAsync("Acme");
        var project = db.AsSystem().Projects.AddProject(tenant.TenantId, "Process", "");
        var action = new TblAction { ActionId = Guid.NewGuid(), ProjectId = project.ProjectId, ActionName = "Nightly" };
        db.AsSystem().Actions.Add(action);
        var queues = db.AsSystem().ActionExecutionQueues;
        var finished = queues.AddToExecutionQueue(action);
        queues.UpdateStatus(finished.ActionExecutionId, "Completed", DateTime.UtcNow, DateTime.UtcNow);
        var running = queues.AddToExecutionQueue(action);

        Assert.Equal(running.ActionExecutionId, db.AsSystem().ActionExecutionQueues.GetLastByAction(action.ActionId).ActionExecutionId);
    }

    [Fact]
    public void CreatedAlarm_HasItsCreatedAction()
    {
        var alarm = db.AsSystem().Alarms.CreateAlarm(Guid.NewGuid(), "A1", "Approval", AlarmLevelEnum.Warning, AlarmStatusEnum.Active, "Ann");

        var created = Assert.Single(db.AsSystem().Alarms.GetActionsForAlarms([alarm.AlarmId]));
        Assert.Equal(AlarmActionTypeConstants.Created, created.ActionType);
    }

    [Fact]
    public void ProjectWithoutRecommendations_HasNoLatestRecommendationDate()
    {
        Assert.Null(db.AsSystem().Recommendations.GetLatestRecommendationDate(Guid.NewGuid()));
    }
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task DeletedProject_TakesItsDatasetsAndTheirPipelines(bool cascade)
    {
        var tenant = await AddTenantAsync("Acme");
        var project = db.AsSystem().Projects.AddProject(tenant.TenantId, "Process", "");
        var dataset = db.AsSystem().Datasets.Add(new TblDataset { DatasetId = Guid.NewGuid(), DatasetName = "orders", ProjectId = project.ProjectId, DateCreated = DateTime.UtcNow });
        db.AsSystem().Investigations.Add(new TblInvestigation { InvestigationId = Guid.NewGuid(), ProjectId = project.ProjectId, InvestigationName = "I", DatasetId = dataset.DatasetId });
        var pipeline = new TblDatasetPipeline { DatasetPipelineId = Guid.NewGuid(), TenantId = tenant.TenantId, TargetDatasetId = dataset.DatasetId, CreatedDate = DateTime.UtcNow };
        using (var context = db.AsSystem().CreateCentralFunnelContext())
        {
            context.Add(pipeline);
            context.Add(new TblDatasetPipelineQueue { DatasetPipelineId = pipeline.DatasetPipelineId, CreatedDate = DateTime.UtcNow, ExecutionId = Guid.NewGuid() });
            context.SaveChanges();
        }

        var projects = db.AsSystem().Projects;
        await (cascade ? projects.DeleteCascadeAsync(project.ProjectId) : projects.DeleteProjectAsync(project.ProjectId));

        Assert.Null(db.AsSystem().Projects.GetById(project.ProjectId));
        using var read = db.AsSystem().CreateCentralFunnelContext();
        Assert.False(read.TblDatasets.Any(d => d.DatasetId == dataset.DatasetId));
        Assert.False(read.TblDatasetPipelines.Any(p => p.DatasetPipelineId == pipeline.DatasetPipelineId));
        Assert.False(read.TblDatasetPipelineQueues.Any(q => q.DatasetPipelineId == pipeline.DatasetPipelineId));
    }
}
