using System.Runtime.CompilerServices;
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using valdetor.Actions;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.IO.Csv;
using valdetor.Engine.Project;
using valdetor.Engine.Storage;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.CoPilot.Services;
using valdetor.Studio.Shared;
using valdetor.Studio.Shared.Helpers;
using valdetor.Studio.Shared.Pages.Dataset;
using valdetor.Studio.Shared.Pages.Dataset.DataGrid;
using valdetor.Studio.Shared.Pages.Dataset.Wizard;
using valdetor.Studio.Shared.Pages.DataSets.DatasetManagement;
using valdetor.Studio.Shared.Pages.Project;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Shared.Services.ColumnAnalysis;
using valdetor.Studio.TenantCache;
using valdetor.Tests.Database;

namespace valdetor.Tests.StudioPages;

/// <summary>The project and datasets pages over the services the web site registers, on the seeded SQLite database.</summary>
[Collection("DatasetPipelineStatics")]
public partial class DatasetPagesTests : BunitContext, IAsyncLifetime
{
    private readonly SqliteTestDatabase db = new();
    private readonly string dir = Directory.CreateTempSubdirectory("valdetor-pages-").FullName;
    private readonly List<string> errors = new();
    private readonly List<string> warnings = new();

    public Task InitializeAsync() => Task.CompletedTask;

    // The start's ExportDataJsInterop is only IAsyncDisposable, so the services are disposed here.
    async Task IAsyncLifetime.DisposeAsync()
    {
        await base.DisposeAsync();
        db.Dispose();
        Directory.Delete(dir, true);
    }

    /// <summary>The services the pages inject, and the application state of the seeded desktop user and tenant.</summary>
    private async Task<(ValdetorDbService DbService, ValdetorApplicationState State)> StartAsync()
    {
        ValdetorDatabase.StaticConnectionString = db.ConnectionString;
        ValdetorStorageHelper.Initialize(StorageLocationType.FileStorage, dir);
        var dbService = new ValdetorDbService(db.AsSystem());
        StartupHelpers.ConfigureServices(Services, new ConfigurationBuilder().Build());
        Services.AddLogging();
        Services.AddSingleton(dbService);
        // As the web site's Program registers the services the pages and the upload wizard inject.
        Services.AddScoped<ReportPackageService>();
        Services.AddScoped<ProjectService>();
        Services.AddScoped<EnrichmentService>();
        Services.AddScoped<InvestigationService>();
        Services.AddScoped<ICopilotModelService, CopilotModelService>();
        Services.AddScoped<ICopilotServiceFactory, CopilotServiceFactory>();
        Services.AddScoped<LlmColumnSelectionService>();
        Services.AddScoped<ColumnSelectionService>();
        AddAuthorization().SetAuthorized("desktopuser").SetPolicies("DatasetsManagePolicy");
        var messages = Services.GetRequiredService<MessageService>();
        messages.OnShowError = e => errors.Add(e.text);
        messages.OnShowWarning = warnings.Add;
        JSInterop.Mode = JSRuntimeMode.Loose;
        var state = (ValdetorApplicationState)RuntimeHelpers.GetUninitializedObject(typeof(ValdetorApplicationState));
        state.ActionLogScoped = Services.GetRequiredService<ActionLogScopedService>();
        state.Log = Services.GetRequiredService<ILogger<ValdetorApplicationState>>();
        state.MessageService = messages;
        state.DbService = dbService;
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

        cut.Find("input[placeholder='Enter project name']").Input("Orders");
        await cut.InvokeAsync(cut.Instance.HandleCreateProject);

        Assert.Equal(["A valid project name is required."], errors);
        var created = Assert.Single(submitted);
        var tenantId = state.GetCurrentTenantId();
        Assert.Equal("Orders", Assert.Single(dbService.Database.Projects.GetTenantProjects(tenantId), p => p.ProjectId == created.ProjectId).Name);
    }

    private const string Log = "Case Id,Activity,Time\n1,Receive order,2024-01-01 10:00:00\n1,Ship order,2024-01-02 11:00:00\n2,Receive order,2024-01-03 09:00:00\n";

    /// <summary>The services and state of <see cref="StartAsync"/>, with a new project open.</summary>
    private async Task<(ValdetorApplicationState State, Guid ProjectId)> StartOnProjectAsync()
    {
        var (dbService, state) = await StartAsync();
        var project = dbService.Database.Projects.AddProject(state.GetCurrentTenantId(), "Purchasing", "");
        state.ApplicationStateContainer.SetProject(new ValdetorProject("Purchasing") { ProjectId = project.ProjectId });
        return (state, project.ProjectId);
    }

    private static IElement Button(IRenderedComponent<DatasetManagementComponent> cut, string text) =>
        cut.FindAll("button").Single(b => b.TextContent.Trim() == text);

    [Fact]
    public async Task The_datasets_page_uploads_a_csv_event_log_through_its_column_mapping_lists_it_with_its_cases_and_refuses_another_file_type()
    {
        var (state, projectId) = await StartOnProjectAsync();

        var cut = Render<DatasetManagementComponent>(p => p.AddCascadingValue(state));
        cut.FindComponents<InputFile>()[0].UploadFiles(InputFileContent.CreateFromText(Log, "orders.txt"));
        Assert.Contains("Unsupported file type", Assert.Single(warnings));
        Assert.False(cut.Instance.IsUploadInProgress);

        cut.FindComponents<InputFile>()[0].UploadFiles(InputFileContent.CreateFromText(Log, "orders.csv"));
        cut.WaitForAssertion(() => Assert.True(cut.Instance.DatasetUploaderVisible), TimeSpan.FromSeconds(20));
        Assert.Equal(["Case Id", "Activity", "Time"], cut.Instance.DetectColumnResult.ColumnInfoList.Data.Select(c => c.ColumnName));
        Assert.Equal(3, cut.Instance.DetectColumnResult.TotalRowCount);

        // Column mapping: the roles come proposed; the user takes the time role off (Next is then
        // disabled) and drags it back onto the Time column.
        IElement Next() => Button(cut, "Next");
        IElement Role(string label) => cut.FindAll("div.tw-space-x-4 > div.tw-font-semibold").Single(d => d.TextContent == label).ParentElement!.ParentElement!;
        cut.WaitForAssertion(() => Assert.False(Next().HasAttribute("disabled")), TimeSpan.FromSeconds(20));
        Assert.Equal(["Case Id", "Activity", "Time"], new[] { "Case ID", "Activity", "Time" }.Select(r => Role(r).LastElementChild!.TextContent));
        Role("Time").QuerySelector("i.fa-trash")!.Click();
        cut.WaitForAssertion(() => Assert.True(Next().HasAttribute("disabled")));
        Role("Time").FirstElementChild!.TriggerEvent("ondragstart", new DragEventArgs());
        cut.FindAll("th").Single(th => th.InnerHtml.Contains("Name: Time")).FirstElementChild!.TriggerEvent("ondrop", new DragEventArgs());
        cut.WaitForAssertion(() => Assert.Equal("Time", Role("Time").LastElementChild!.TextContent));
        Next().Click();

        // The log is converted, saved and enriched; the wizard's summary counts its cases and
        // events, and its defaults finish the upload and open the investigations (the seeded
        // database has no auto-added analysis templates).
        IElement UseDefaults() => Button(cut, "Use defaults");
        cut.WaitForAssertion(() => UseDefaults(), TimeSpan.FromSeconds(60));
        var wizard = cut.FindComponent<DatasetWizard>().Instance;
        Assert.Equal((2, 3), (wizard.CaseCount, wizard.EventCount));
        UseDefaults().Click();
        cut.WaitForAssertion(() => Assert.False(cut.Instance.IsUploadInProgress), TimeSpan.FromSeconds(60));
        Assert.EndsWith("/investigations", Services.GetRequiredService<NavigationManager>().Uri);
        Assert.Empty(errors);

        // Back on the datasets page the new dataset is listed, and its stored log holds the 2 cases.
        var page = Render<DatasetManagementComponent>(p => p.AddCascadingValue(state));
        page.WaitForElement("[role=row][aria-label^='Dataset: orders,']", TimeSpan.FromSeconds(20));
        var dataset = Assert.Single(Services.GetRequiredService<DatasetService>().GetAllDatasetsByProjectId(projectId), d => d.DatasetName == "orders");
        var stored = await DatasetReadHelper.LoadSuperLogAsync(state.ApplicationStateContainer.CurrentTenant, dataset);
        Assert.Equal(2, stored.CaseView.Rows.Count);
        foreach (var listed in Services.GetRequiredService<DatasetService>().GetAllDatasetsByProjectId(projectId))
        {
            ValdetorCache.RemoveDatasetFromMemory(listed.DatasetId);
        }
    }

    [Fact]
    public async Task The_uploader_opens_the_column_mapping_for_a_csv_file_named_in_capitals()
    {
        var (state, _) = await StartOnProjectAsync();
        var path = Path.Combine(dir, "ORDERS.CSV");
        File.WriteAllText(path, Log);
        var encoding = valdetor.Engine.IO.Csv.CsvHelper.DetectEncodingEtc(path);
        var settings = new CsvFileSettings(encoding);
        var detected = await new valdetor.Engine.IO.Csv.CsvHelper().DetectColumnTypesFromCsvAsync(path, settings, CancellationToken.None, 10000);
        settings.CsvColumns = detected.ColumnInfoList.Data;

        var cut = Render<DatasetUploader>(p => p.AddCascadingValue(state).Add(x => x.FilePath, path).Add(x => x.OriginalFileName, "ORDERS.CSV")
            .Add(x => x.CSVFileSettings, settings).Add(x => x.EncodingSettings, encoding).Add(x => x.DetectedColumnsResult, detected).Add(x => x.RenderInline, true));

        cut.WaitForAssertion(() => cut.FindComponent<DatasetBuilderGrid>());
        Assert.Empty(errors);
    }

    [Fact]
    public async Task Cancelling_the_column_mapping_closes_the_upload_wizard_and_saves_no_dataset()
    {
        var (state, projectId) = await StartOnProjectAsync();
        var cut = Render<DatasetManagementComponent>(p => p.AddCascadingValue(state));
        cut.FindComponents<InputFile>()[0].UploadFiles(InputFileContent.CreateFromText(Log, "orders.csv"));
        cut.WaitForAssertion(() => Assert.False(Button(cut, "Next").HasAttribute("disabled")), TimeSpan.FromSeconds(20));

        Button(cut, "Cancel").Click();
        cut.WaitForAssertion(() => Button(cut, "Yes, cancel"));
        Button(cut, "Yes, cancel").Click();
        cut.WaitForAssertion(() => Assert.False(cut.Instance.IsUploadInProgress));
        Assert.Empty(Services.GetRequiredService<DatasetService>().GetAllDatasetsByProjectId(projectId));
        Assert.Contains("Upload CSV", cut.Markup);
        Assert.Empty(errors);
    }

    [Fact]
    public async Task The_download_dialog_writes_the_columns_picked_for_anonymizing_with_numbered_values()
    {
        var (state, projectId) = await StartOnProjectAsync();
        var tenant = state.ApplicationStateContainer.CurrentTenant;
        var dataset = Services.GetRequiredService<ValdetorDbService>().Database.Datasets.Add(new TblDataset
            { DatasetId = Guid.NewGuid(), ProjectId = projectId, DatasetName = "orders", OriginalFileName = "orders.csv", DateCreated = DateTime.UtcNow, FormatVersion = 3 });
        await ValdetorStorageHelper.SaveDatasetBytesEncryptedAsync(tenant.Name, projectId, dataset.DatasetId, valdetor.Tests.Actions.SmallLogs.ThreeCases(), tenant.AesEncryptionKey);
        var module = JSInterop.SetupModule("./_content/valdetor/Studio.ExportData/js/exportDataService.js");
        module.SetupVoid("downloadExportFile", _ => true).SetVoidResult();

        var cut = Render<DatasetDownloadDialog>(p => p.AddCascadingValue(state).Add(x => x.Visible, true).Add(x => x.Dataset, dataset));
        cut.WaitForAssertion(() => cut.Find("#anonymizeDataset").Change(true));
        cut.WaitForAssertion(() => cut.FindAll("li").Single(li => li.TextContent.Trim() == "CaseId").QuerySelector("input")!.Change(true));
        cut.FindAll("button").Single(b => b.TextContent.Trim() == "Download").Click();

        cut.WaitForAssertion(() => Assert.Single(module.Invocations["downloadExportFile"]));
        var csv = System.Text.Encoding.UTF8.GetString(((MemoryStream)((Microsoft.JSInterop.DotNetStreamReference)module.Invocations["downloadExportFile"][0].Arguments[1]!).Stream).ToArray());
        Assert.Contains("CaseId 0001", csv);
        Assert.DoesNotContain("C1", csv);
        ValdetorCache.RemoveDatasetFromMemory(dataset.DatasetId);
    }
}
