using System.Runtime.CompilerServices;
using Bunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using valdetor.Actions;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.ExportData;
using valdetor.Studio.Shared;
using valdetor.Studio.Shared.Pages.Admin.ActionLogs;
using valdetor.Studio.Shared.Pages.Admin.Users;
using valdetor.Studio.Shared.Pages.Secrets;
using valdetor.Engine.Storage;
using valdetor.ComponentBus;
using valdetor.Tests.Database;

namespace valdetor.Tests.StudioPages;

/// <summary>The admin pages over the seeded Desktop tenant in the SQLite database the start makes.</summary>
[Collection("DatasetPipelineStatics")]
public class AdminPagesTests : BunitContext
{
    private readonly SqliteTestDatabase db = new();

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        db.Dispose();
    }

    [Fact]
    public void The_audit_log_query_lists_the_tenants_logged_actions()
    {
        var database = db.AsSystem();
        var tenant = database.Tenants.GetAllTenants().Single(t => t.Name == DesktopSeedIdentity.TenantName);
        var now = DateTime.UtcNow;
        database.ActionLogs.Add(new TblActionlog
        {
            SessionId = "session-1", ActivityName = "UpdateTenantSetting", TenantName = tenant.Name, UserEmail = "ada@example.org",
            StartDate = DateOnly.FromDateTime(now), StartTime = TimeOnly.FromDateTime(now)
        });
        Services.AddLogging();
        Services.AddLocalization();
        Services.AddScoped<MessageService>();
        Services.AddScoped<ActionLogScopedService>();
        Services.AddSingleton(new ValdetorDbService(database));
        Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        JSInterop.Mode = JSRuntimeMode.Loose;
        var state = (ValdetorApplicationState)RuntimeHelpers.GetUninitializedObject(typeof(ValdetorApplicationState));
        state.ApplicationStateContainer = new SuperApplicationStateContainer(new ValdetorDbService(database), Services.GetRequiredService<ActionLogScopedService>()) { CurrentTenant = tenant };

        var cut = Render<ActionAuditLogs>(p => p.AddCascadingValue(state));
        Assert.DoesNotContain("UpdateTenantSetting", cut.Markup);
        cut.FindAll("button").Single(b => b.TextContent.Contains("Query")).Click();

        cut.WaitForAssertion(() => Assert.Contains("UpdateTenantSetting", cut.Markup));
        Assert.Contains("ada@example.org", cut.Markup);
    }

    [Fact]
    public void The_user_manager_changes_a_users_role_and_refuses_a_service_account_without_home_tenant()
    {
        var database = db.AsSystem();
        var roles = database.Roles.GetAll().ToList();
        var bob = database.Users.AddUser(Guid.NewGuid(), roles.Single(r => r.NormalizedName == "USER").RoleId, "Bob", "bob@example.test");
        var analyst = roles.Single(r => r.NormalizedName == "ANALYST");
        Services.AddLogging();
        Services.AddLocalization();
        Services.AddScoped<MessageService>();
        Services.AddScoped<ISessionBus, ComponentBus.ComponentBus>();
        Services.AddSingleton(new ValdetorDbService(database));
        JSInterop.Mode = JSRuntimeMode.Loose;
        var errors = new List<string>();
        Services.GetRequiredService<MessageService>().OnShowError = e => errors.Add(e.text);

        var cut = Render<ManageAllUsers>();
        // The page renders once on a click and again after its one-millisecond delay, so each step waits for both renders.
        void Edit()
        {
            var renders = cut.RenderCount;
            cut.InvokeAsync(() => cut.FindAll("div.tw-grid").Last(d => d.TextContent.Contains("bob@example.test"))
                .QuerySelectorAll("svg").Single(i => i.TextContent == "Edit user").Click()).Wait();
            cut.WaitForState(() => cut.RenderCount >= renders + 2);
        }
        // Found and clicked on the renderer's thread, so a render in between cannot take the handler away.
        void Save() => cut.InvokeAsync(() => cut.FindAll("button").Single(b => b.TextContent.Contains("Save changes")).Click()).Wait();
        cut.WaitForAssertion(() => Assert.Contains("bob@example.test", cut.Markup));
        cut.WaitForState(() => cut.RenderCount >= 2);

        Edit();
        cut.InvokeAsync(() => cut.FindAll("select").Single(s => s.QuerySelectorAll("option").Any(o => o.TextContent.Contains(analyst.Name))).Change(analyst.RoleId.ToString())).Wait();
        Save();
        cut.WaitForAssertion(() => Assert.DoesNotContain("Save changes", cut.Markup));
        Assert.Equal(analyst.RoleId, database.Users.GetUserById(bob.UserId).RoleId);

        Edit();
        cut.InvokeAsync(() => cut.Find("#editIsServiceAccount").Change(true)).Wait();
        Assert.Contains("Home tenant", cut.Markup);
        Save();
        Assert.Equal(["A service account needs a home tenant."], errors);
        Assert.False(database.Users.GetUserById(bob.UserId).IsServiceAccount);
    }

    [Fact]
    public void Uploaded_secrets_are_saved_in_the_tenants_storage_and_a_blank_value_is_refused()
    {
        var dir = Directory.CreateTempSubdirectory("valdetor-secrets-").FullName;
        try
        {
            ValdetorStorageHelper.Initialize(StorageLocationType.FileStorage, dir);
            var database = db.AsSystem();
            var tenant = database.Tenants.GetAllTenants().Single(t => t.Name == DesktopSeedIdentity.TenantName);
            Services.AddLogging();
            Services.AddLocalization();
            Services.AddScoped<MessageService>();
            Services.AddScoped<ActionLogScopedService>();
            JSInterop.Mode = JSRuntimeMode.Loose;
            var errors = new List<string>();
            Services.GetRequiredService<MessageService>().OnShowError = e => errors.Add(e.text);
            var state = (ValdetorApplicationState)RuntimeHelpers.GetUninitializedObject(typeof(ValdetorApplicationState));
            state.ApplicationStateContainer = new SuperApplicationStateContainer(new ValdetorDbService(database), Services.GetRequiredService<ActionLogScopedService>()) { CurrentTenant = tenant };
            state.ApplicationStateContainer.SetCurrentUser(database.Users.GetUserById(DesktopSeedIdentity.UserId));

            var cut = Render<UserSecretsUploader>(p => p.AddCascadingValue(state));
            cut.FindAll("button").Single(b => b.TextContent.Contains("Add new secret")).Click();
            cut.Find("input[type=text]").Change("SmtpPassword");
            cut.FindAll("button").Single(b => b.TextContent.Contains("Submit")).Click();
            Assert.Equal(["Please fill out all fields."], errors);

            cut.Find("input[type=password]").Change("s3cret");
            cut.FindAll("button").Single(b => b.TextContent.Contains("Submit")).Click();
            var storage = ValdetorStorageHelper.GetTenantStorage();
            cut.WaitForAssertion(() => Assert.Single(storage.GetAllFiles(tenant.Name, "usersecrets")), TimeSpan.FromSeconds(5));
            var saved = storage.ReadAllText(tenant.Name, "usersecrets/" + Path.GetFileName(storage.GetAllFiles(tenant.Name, "usersecrets")[0]));
            Assert.Contains("\"SmtpPassword\":\"s3cret\"", saved);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void Secrets_with_a_repeated_name_are_refused_and_the_form_stays_for_correction()
    {
        Services.AddLogging();
        Services.AddLocalization();
        Services.AddScoped<MessageService>();
        JSInterop.Mode = JSRuntimeMode.Loose;
        var errors = new List<string>();
        Services.GetRequiredService<MessageService>().OnShowError = e => errors.Add(e.text);
        var state = (ValdetorApplicationState)RuntimeHelpers.GetUninitializedObject(typeof(ValdetorApplicationState));

        var cut = Render<UserSecretsUploader>(p => p.AddCascadingValue(state));
        cut.FindAll("button").Single(b => b.TextContent.Contains("Add new secret")).Click();
        cut.FindAll("button").Single(b => b.TextContent.Contains("Add new secret")).Click();
        for (var i = 0; i < 2; i++)
        {
            cut.FindAll("input[type=text]")[i].Change("SmtpPassword");
            cut.FindAll("input[type=password]")[i].Change("s3cret");
        }
        cut.FindAll("button").Single(b => b.TextContent.Contains("Submit")).Click();

        Assert.Single(errors);
        Assert.Equal(2, cut.FindAll("input[type=text]").Count);
    }

    [Fact]
    public void The_system_information_page_hands_the_zipped_error_logs_to_the_browser()
    {
        var logs = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "valdetor", Guid.NewGuid().ToString()));
        try
        {
            File.WriteAllText(Path.Combine(logs.FullName, "error.log"), "boom");
            var database = db.AsSystem();
            var tenant = database.Tenants.GetAllTenants().Single(t => t.Name == DesktopSeedIdentity.TenantName);
            Services.AddLogging();
            Services.AddLocalization();
            Services.AddScoped<MessageService>();
            Services.AddScoped<ActionLogScopedService>();
            Services.AddSingleton(new ValdetorDbService(database));
            Services.AddScoped<valdetor.Studio.Shared.Services.DatasetService>();
            Services.AddSingleton(new ExportDataService(new ExportDataJsInterop(JSInterop.JSRuntime)));
            var module = JSInterop.SetupModule("./_content/valdetor/Studio.ExportData/js/exportDataService.js");
            module.SetupVoid("downloadExportFile", _ => true).SetVoidResult();
            var state = (ValdetorApplicationState)RuntimeHelpers.GetUninitializedObject(typeof(ValdetorApplicationState));
            state.ApplicationStateContainer = new SuperApplicationStateContainer(new ValdetorDbService(database), Services.GetRequiredService<ActionLogScopedService>()) { CurrentTenant = tenant };
            state.ApplicationStateContainer.SetProject(new valdetor.Engine.Project.ValdetorProject("Purchasing") { ProjectId = database.Projects.AddProject(tenant.TenantId, "Purchasing", "").ProjectId });

            var cut = Render<valdetor.Studio.Shared.Pages.SystemInformation.SystemInformation>(p => p.AddCascadingValue(state));
            cut.Find("i.fa-file-archive").ParentElement!.Click();

            cut.WaitForAssertion(() => Assert.Single(module.Invocations["downloadExportFile"]));
            var zip = new System.IO.Compression.ZipArchive(new MemoryStream(((MemoryStream)((Microsoft.JSInterop.DotNetStreamReference)module.Invocations["downloadExportFile"][0].Arguments[1]!).Stream).ToArray()));
            Assert.Equal("boom", new StreamReader(zip.GetEntry($"{logs.Name}/error.log")!.Open()).ReadToEnd());
        }
        finally
        {
            logs.Delete(true);
        }
    }
}
