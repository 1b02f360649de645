using System.Runtime.CompilerServices;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using valdetor.Actions;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Project;
using valdetor.Engine.Storage;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Shared;
using valdetor.Studio.Shared.Components.AITeammate;
using valdetor.Studio.Shared.Pages.Conformance;
using valdetor.Tests.Actions;
using valdetor.Tests.Database;

namespace valdetor.Tests.StudioPages;

/// <summary>
/// The conformance page of the AI studio over the services the start registers: it lists the current project's
/// datasets and, once one is picked, loads its stored log through the cache and hosts the conformance assistant on it.
/// </summary>
[Collection("DatasetPipelineStatics")]
public class ConformancePageTests : BunitContext
{
    private readonly string dir = Directory.CreateTempSubdirectory("valdetor-conformance-").FullName;
    private readonly SqliteTestDatabase db = new();

    public ConformancePageTests()
    {
        ValdetorDatabase.StaticConnectionString = db.ConnectionString;
        ValdetorStorageHelper.Initialize(StorageLocationType.FileStorage, Path.Combine(dir, "storage"));
        Services.AddLogging();
        Services.AddLocalization();
        Services.AddSingleton(new ValdetorDbService(db.AsSystem()));
        Services.AddScoped<ActionLogScopedService>();
        Services.AddScoped<MessageService>();
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    private async Task<TblTenant> TenantAsync() => await db.AsSystem().Tenants.AddTenantAsync("acme", "acme", "test tenant",
        new byte[16], new byte[32], false, false, false, false, false, 10, 10, false);

    private ValdetorApplicationState State(TblTenant tenant, Guid? projectId)
    {
        var container = new SuperApplicationStateContainer(new ValdetorDbService(db.AsSystem()), new ActionLogScopedService()) { CurrentTenant = tenant };
        if (projectId != null)
        {
            container.SetProject(new ValdetorProject(tenant.Name) { ProjectId = projectId.Value, TenantId = tenant.TenantId });
        }
        var state = (ValdetorApplicationState)RuntimeHelpers.GetUninitializedObject(typeof(ValdetorApplicationState));
        state.ApplicationStateContainer = container;
        return state;
    }

    [Fact]
    public async Task A_picked_dataset_of_the_project_opens_the_assistant_on_its_stored_log()
    {
        var database = db.AsSystem();
        var tenant = await TenantAsync();
        var project = database.Projects.AddProject(tenant.TenantId, "Process", "");
        var dataset = database.Datasets.Add(new TblDataset
        {
            DatasetId = Guid.NewGuid(), ProjectId = project.ProjectId, DatasetName = "Orders", DateCreated = DateTime.UtcNow,
            CaseIdColumnName = "CaseId", ActivityColumnName = "Activity", TimeColumnName = "Time", FormatVersion = 3, Source = "Pipeline"
        });
        await ValdetorStorageHelper.SaveDatasetBytesEncryptedAsync(tenant.Name, project.ProjectId, dataset.DatasetId, SmallLogs.ThreeCases(), tenant.AesEncryptionKey);

        var cut = Render<ConformancePage>(p => p.AddCascadingValue(State(tenant, project.ProjectId)));
        Assert.Equal("Orders", cut.Find("button.conformance-dataset").TextContent);
        Assert.Empty(cut.FindComponents<ConformanceTeammatePanel>());
        cut.Find("button.conformance-dataset").Click();

        var panel = cut.WaitForComponent<ConformanceTeammatePanel>().Instance;
        Assert.Equal((tenant.TenantId, dataset.DatasetId), (panel.TenantId, panel.DatasetId));
        Assert.Equal(3, panel.EventLog!.CaseView.Rows.Count);
        Assert.Contains("fa-check-circle", cut.Find("button.conformance-dataset").InnerHtml);
    }

    [Fact]
    public async Task Without_a_project_or_with_a_project_without_datasets_the_page_says_so()
    {
        var tenant = await TenantAsync();
        Assert.Contains("No project selected", Render<ConformancePage>(p => p.AddCascadingValue(State(tenant, null))).Markup);

        var project = db.AsSystem().Projects.AddProject(tenant.TenantId, "Empty", "");
        var cut = Render<ConformancePage>(p => p.AddCascadingValue(State(tenant, project.ProjectId)));
        Assert.Contains("No datasets", cut.Markup);
        Assert.Empty(cut.FindAll("button.conformance-dataset"));
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        db.Dispose();
        Directory.Delete(dir, true);
    }
}
