using System.Runtime.CompilerServices;
using Bunit;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using valdetor.Actions;
using valdetor.Blazor.Components.CompressedFileUploader;
using valdetor.ComponentBus.Extensions;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Storage;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.CoPilot.Services;
using valdetor.Studio.ExportData;
using valdetor.Studio.Shared;
using valdetor.Studio.Shared.Pages.DataSets.DatasetManagement;
using valdetor.Studio.Shared.Pages.Project;
using valdetor.Studio.Shared.Services;
using valdetor.Tests.Database;

namespace valdetor.Tests.StudioPages;

/// <summary>The project and datasets pages over the services the web site registers, on the seeded SQLite database.</summary>
[Collection("DatasetPipelineStatics")]
public class DatasetPagesTests : BunitContext
{
    private readonly SqliteTestDatabase db = new();
    private readonly string dir = Directory.CreateTempSubdirectory("valdetor-pages-").FullName;
    private readonly List<string> errors = new();
    private readonly List<string> warnings = new();

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        db.Dispose();
        Directory.Delete(dir, true);
    }

    /// <summary>The services the pages inject, and the application state of the seeded desktop user and tenant.</summary>
    private async Task<(ValdetorDbService DbService, ValdetorApplicationState State)> StartAsync()
    {
        ValdetorDatabase.StaticConnectionString = db.ConnectionString;
        ValdetorStorageHelper.Initialize(StorageLocationType.FileStorage, dir);
        var dbService = new ValdetorDbService(db.AsSystem());
        Services.AddLogging();
        Services.AddLocalization();
        Services.AddComponentBus();
        Services.AddSingleton(dbService);
        Services.AddScoped<ReportPackageService>();
        Services.AddScoped<ProjectService>();
        Services.AddScoped<DatasetService>();
        Services.AddScoped<EnrichmentService>();
        Services.AddScoped<InvestigationService>();
        Services.AddScoped<ICopilotModelService, CopilotModelService>();
        Services.AddScoped<ICopilotServiceFactory, CopilotServiceFactory>();
        Services.AddScoped<UploadTimingLogger>();
        Services.AddScoped(sp => new ExportDataService(new ExportDataJsInterop(sp.GetRequiredService<IJSRuntime>())));
        Services.AddScoped<FileUploadService>();
        Services.AddScoped<ActionLogScopedService>();
        Services.AddScoped<MessageService>();
        AddAuthorization().SetAuthorized("desktopuser").SetPolicies("DatasetsManagePolicy");
        var messages = Services.GetRequiredService<MessageService>();
        messages.OnShowError = e => errors.Add(e.text);
        messages.OnShowWarning = warnings.Add;
        JSInterop.Mode = JSRuntimeMode.Loose;
        var state = (ValdetorApplicationState)RuntimeHelpers.GetUninitializedObject(typeof(ValdetorApplicationState));
        state.ActionLogScoped = Services.GetRequiredService<ActionLogScopedService>();
        state.Log = Services.GetRequiredService<ILogger<ValdetorApplicationState>>();
        state.ApplicationStateContainer = new SuperApplicationStateContainer(dbService, state.ActionLogScoped)
        {
            CurrentTenant = await dbService.Database.Tenants.GetTenantByNameAsync(DesktopSeedIdentity.TenantName)
        };
        state.ApplicationStateContainer.SetCurrentUser(dbService.Database.Users.GetUserById(DesktopSeedIdentity.UserId));
        return (dbService, state);
    }

    [Fact]
    public async Task The_project_page_creates_a_named_project_and_refuses_an_empty_name()
    {
        var (dbService, state) = await StartAsync();
        var submitted = new List<TblProject>();

        var cut = Render<CreateProjectDialog>(p => p.AddCascadingValue(state).Add(x => x.OnSubmit, (TblProject project) => submitted.Add(project)));
        await cut.InvokeAsync(cut.Instance.HandleCreateProject);
        Assert.Equal(["A valid project name is required."], errors);
        Assert.Empty(submitted);

        cut.Find("input[placeholder='Project.EnterProjectName']").Input("Orders");
        await cut.InvokeAsync(cut.Instance.HandleCreateProject);

        Assert.Equal(["A valid project name is required."], errors);
        var created = Assert.Single(submitted);
        var tenantId = state.GetCurrentTenantId();
        Assert.Equal("Orders", Assert.Single(dbService.Database.Projects.GetTenantProjects(tenantId), p => p.ProjectId == created.ProjectId).Name);
    }

    [Fact]
    public async Task The_datasets_page_reads_an_uploaded_csv_event_log_into_its_column_mapping_and_refuses_another_file_type()
    {
        var (_, state) = await StartAsync();
        const string log = "Case Id,Activity,Time\n1,Receive order,2024-01-01 10:00:00\n1,Ship order,2024-01-02 11:00:00\n2,Receive order,2024-01-03 09:00:00\n";

        var cut = Render<DatasetManagementComponent>(p => p.AddCascadingValue(state));
        cut.FindComponents<InputFile>()[0].UploadFiles(InputFileContent.CreateFromText(log, "orders.txt"));
        Assert.Contains("Unsupported file type", Assert.Single(warnings));
        Assert.False(cut.Instance.IsUploadInProgress);

        cut.FindComponents<InputFile>()[0].UploadFiles(InputFileContent.CreateFromText(log, "orders.csv"));
        cut.WaitForAssertion(() => Assert.True(cut.Instance.DatasetUploaderVisible), TimeSpan.FromSeconds(20));
        Assert.Equal(["Case Id", "Activity", "Time"], cut.Instance.DetectColumnResult.ColumnInfoList.Data.Select(c => c.ColumnName));
        Assert.Equal(3, cut.Instance.DetectColumnResult.TotalRowCount);
        Assert.Empty(errors);
    }
}
