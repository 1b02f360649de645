using System.Runtime.CompilerServices;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using valdetor.Actions;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Shared;
using valdetor.Studio.Shared.Pages.Project;
using valdetor.Studio.Shared.Services;
using valdetor.Tests.Database;

namespace valdetor.Tests.StudioPages;

/// <summary>The project page's create dialog over the services the web site registers, on the seeded SQLite database.</summary>
[Collection("DatasetPipelineStatics")]
public class DatasetPagesTests : BunitContext
{
    private readonly SqliteTestDatabase db = new();

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        db.Dispose();
    }

    [Fact]
    public async Task The_project_page_creates_a_named_project_and_refuses_an_empty_name()
    {
        ValdetorDatabase.StaticConnectionString = db.ConnectionString;
        var dbService = new ValdetorDbService(db.AsSystem());
        Services.AddLogging();
        Services.AddLocalization();
        Services.AddSingleton(dbService);
        Services.AddScoped<ReportPackageService>();
        Services.AddScoped<ProjectService>();
        Services.AddScoped<ActionLogScopedService>();
        Services.AddScoped<MessageService>();
        var errors = new List<string>();
        Services.GetRequiredService<MessageService>().OnShowError = e => errors.Add(e.text);
        JSInterop.Mode = JSRuntimeMode.Loose;
        var tenant = await dbService.Database.Tenants.GetTenantByNameAsync(DesktopSeedIdentity.TenantName);
        var state = (ValdetorApplicationState)RuntimeHelpers.GetUninitializedObject(typeof(ValdetorApplicationState));
        state.ActionLogScoped = Services.GetRequiredService<ActionLogScopedService>();
        state.Log = Services.GetRequiredService<ILogger<ValdetorApplicationState>>();
        state.ApplicationStateContainer = new SuperApplicationStateContainer(dbService, state.ActionLogScoped) { CurrentTenant = tenant };
        state.ApplicationStateContainer.SetCurrentUser(dbService.Database.Users.GetUserById(DesktopSeedIdentity.UserId));
        var submitted = new List<TblProject>();

        var cut = Render<CreateProjectDialog>(p => p.AddCascadingValue(state).Add(x => x.OnSubmit, (TblProject project) => submitted.Add(project)));
        await cut.InvokeAsync(cut.Instance.HandleCreateProject);
        Assert.Equal(["A valid project name is required."], errors);
        Assert.Empty(submitted);

        cut.Find("input[placeholder='Project.EnterProjectName']").Input("Orders");
        await cut.InvokeAsync(cut.Instance.HandleCreateProject);

        Assert.Equal(["A valid project name is required."], errors);
        var created = Assert.Single(submitted);
        Assert.Equal("Orders", Assert.Single(dbService.Database.Projects.GetTenantProjects(tenant.TenantId), p => p.ProjectId == created.ProjectId).Name);
    }
}
