using System.Runtime.CompilerServices;
using Bunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using valdetor.Actions;
using valdetor.BlockViews;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.Project;
using valdetor.Shared.Enums;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Shared.Services.Sortable;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Helpers;
using valdetor.Studio.Shared;
using valdetor.Studio.Shared.Components;
using valdetor.Studio.Shared.Helpers;
using valdetor.Studio.Shared.Pages.Investigations;
using valdetor.Studio.Shared.Pages.Notebook;
using valdetor.Studio.Shared.Pages.Notebook.Components;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.TenantCache;
using valdetor.Tests.Actions;
using valdetor.Tests.Database;

namespace valdetor.Tests.StudioPages;

/// <summary>
/// The analysis notebook over the services the web site's start registers (the view mapper lists as
/// Program adds them), on an investigation of a small log; the test plays the layout's part of
/// showing the block selector and the block editor the notebook asks for on the session bus.
/// </summary>
[Collection("DatasetPipelineStatics")]
public partial class NotebookPageTests : BunitContext, IAsyncLifetime
{
    private readonly SqliteTestDatabase db = new();
    private readonly List<string> errors = new();
    private readonly ValdetorApplicationState state;
    private readonly TblDataset dataset;

    public NotebookPageTests()
    {
        ValdetorDatabase.StaticConnectionString = db.ConnectionString;
        var database = db.AsSystem();
        var tenant = database.Tenants.AddTenantAsync("acme", "acme", "test tenant", new byte[16], new byte[32],
            false, false, false, false, false, 10, 10, false).GetAwaiter().GetResult();
        var project = database.Projects.AddProject(tenant.TenantId, "Purchasing", "");
        dataset = database.Datasets.Add(new TblDataset { DatasetId = Guid.NewGuid(), DatasetName = "orders", ProjectId = project.ProjectId, DateCreated = DateTime.UtcNow });
        ValdetorCache.ReplaceLog(SmallLogs.ThreeCases(), dataset.DatasetId);

        StartupHelpers.ConfigureServices(Services, new ConfigurationBuilder().Build());
        Services.AddLogging();
        // As the web site's Program registers the notebook's block views.
        Services.AddSingleton<IValdetorViewMapperList, valdetor.FilterViews.ValdetorViewMapperList>();
        Services.AddSingleton<IValdetorViewMapperList, valdetor.CalculatorViews.ValdetorViewMapperList>();
        Services.AddSingleton<IValdetorViewMapperList, valdetor.DatasetOperatorViews.ValdetorViewMapperList>();
        Services.AddSingleton<IValdetorViewMapperList, valdetor.AlertViews.ValdetorViewMapperList>();
        Services.AddSingleton<IValdetorViewMapperList, valdetor.MiscellaneousViews.ValdetorViewMapperList>();
        Services.AddSingleton<ValdetorViewFactory>();
        Services.AddScoped<TemplateService>();
        JSInterop.Mode = JSRuntimeMode.Loose;
        AddAuthorization().SetAuthorized("Ann Analyst").SetPolicies("InvestigationManagePolicy", "AnalysisManagePolicy");
        var messages = Services.GetRequiredService<MessageService>();
        messages.OnShowError = e => errors.Add(e.text);
        messages.OnShowErrors = errors.AddRange;
        messages.OnShowWarning = errors.Add;
        state = (ValdetorApplicationState)RuntimeHelpers.GetUninitializedObject(typeof(ValdetorApplicationState));
        state.ApplicationStateContainer = new SuperApplicationStateContainer(new ValdetorDbService(database), new ActionLogScopedService()) { CurrentTenant = tenant };
        state.ApplicationStateContainer.SetCurrentUser(database.Users.AddUser(Guid.NewGuid(), 1, "Ann Analyst", "ann@example.test"));
        state.ApplicationStateContainer.SetCurrentUserRole(new TblRole { RoleId = 1, Name = valdetor.Authorization.Policies.AnalystRole });
        state.ApplicationStateContainer.SetProject(new ValdetorProject("acme") { ProjectId = project.ProjectId });
        state.DbService = Services.GetRequiredService<ValdetorDbService>();
        state.DbService.InitFullPermissions(db.ConnectionString);
        state.MessageService = messages;
        state.ActionLogScoped = Services.GetRequiredService<ActionLogScopedService>();
        state.SessionBus = Services.GetRequiredService<ISessionBus>();
        state.ServerSettingsHelper = (ServerSettingsHelper)RuntimeHelpers.GetUninitializedObject(typeof(ServerSettingsHelper));
    }

    public Task InitializeAsync() => Task.CompletedTask;

    // The start's ExportDataJsInterop is only IAsyncDisposable, so the services are disposed here.
    async Task IAsyncLifetime.DisposeAsync()
    {
        await base.DisposeAsync();
        ValdetorCache.RemoveDatasetFromMemory(dataset.DatasetId);
        db.Dispose();
    }

    [Fact]
    public async Task The_notebook_adds_a_case_count_calculator_and_its_display_shows_the_logs_three_cases()
    {
        var create = Render<CreateInvestigationDialog>(p => p.AddCascadingValue(state).Add(x => x.ShowNewInvestigationDialog, true));
        (create.Instance.DatasetName, create.Instance.InvestigationName) = ("orders", "Late payments");
        await create.InvokeAsync(create.Instance.HandleFormSubmit);
        var notebook = state.GetCurrentProject().Investigations.Single().MainNotebook;
        ShowBlockSelectorDialogEvent? selector = null;
        OpenBlockEditorEvent? editor = null;
        var bus = Services.GetRequiredService<ISessionBus>();
        bus.Subscribe<ShowBlockSelectorDialogEvent>(e => selector = e);
        bus.Subscribe<OpenBlockEditorEvent>(e => editor = e);
        var cut = Render<NotebookWrapperComponent>(p => p.AddCascadingValue(state).Add(x => x.Notebook, notebook));

        await cut.InvokeAsync(() => cut.Instance.HandleNotebookCommand(ENotebookCommand.AddCalculator));
        var picker = Render<NotebookBlockSelector>(p => p.AddCascadingValue(state)
            .Add(x => x.BlockType, selector!.BlockType).Add(x => x.OnBlockItemSelected, selector.OnBlockSelected));
        picker.WaitForAssertion(() => picker.Find("input").Input("Case Count"));
        picker.FindAll("div.tw-h-20").Single(d => d.QuerySelector("p")!.TextContent.Trim() == "Case Count").Click();
        cut.WaitForAssertion(() => Assert.NotNull(editor));
        var dialog = Render<ValdetorBlockEditorView>(p => p.AddCascadingValue(state)
            .Add(x => x.OnAdd, editor!.OnAddBlock).Add(x => x.Notebook, editor.Notebook).Add(x => x.CaseView, editor.CaseView)
            .Add(x => x.OperatorName, editor.SelectedMapperOperatorName).Add(x => x.ProjectId, state.GetCurrentProjectId()));
        dialog.FindAll("button").Single(b => b.TextContent.Trim() == "Create").Click();

        Assert.Equal("CalculatorCaseCount", editor.SelectedMapperOperatorName);
        // A single-value view starts collapsed under its header; its caret opens it.
        cut.WaitForAssertion(() => cut.Find("i.fa-caret-right").Click());
        cut.WaitForAssertion(() => Assert.Equal("3", cut.FindComponent<valdetor.CalculatorViews.SingleValue.CaseCount.CalculatorCaseCountDisplay>().Find("div.tw-text-2xl").TextContent.Trim()));
        Assert.Empty(errors);
    }

    [Fact]
    public async Task Editing_an_investigations_description_keeps_it_on_the_operation_center()
    {
        var investigation = await LatePayments();
        investigation.IsUsedForOperationCenter = true;

        var cut = Render<EditInvestigationDialog>(p => p.AddCascadingValue(state).Add(x => x.Investigation, investigation));
        cut.Find("textarea").Change("Paid after 30 days");
        cut.FindAll("button").Single(b => b.TextContent.Trim() == "Update").Click();

        cut.WaitForAssertion(() => Assert.Equal("Paid after 30 days", state.DbService.Database.Investigations.Find(investigation.InvestigationId)!.InvestigationDescription));
        Assert.True(state.DbService.Database.Investigations.Find(investigation.InvestigationId)!.IsUsedForOperationCenter);
        Assert.Empty(errors);
    }

    [Fact]
    public async Task An_investigation_dragged_from_the_top_to_the_bottom_is_saved_last()
    {
        foreach (var name in new[] { "Late payments", "Rework", "Returns" })
        {
            var create = Render<CreateInvestigationDialog>(p => p.AddCascadingValue(state).Add(x => x.ShowNewInvestigationDialog, true));
            (create.Instance.DatasetName, create.Instance.InvestigationName) = ("orders", name);
            await create.InvokeAsync(create.Instance.HandleFormSubmit);
        }
        var cut = Render<InvestigationIndex>(p => p.AddCascadingValue(state));
        cut.WaitForAssertion(() => Assert.Equal(3, cut.Instance.InvestigationGrid.GridRows.Count));
        var ids = cut.Instance.InvestigationGrid.GridRows.OrderBy(r => r.Order).Select(r => r.Id.ToString()).ToArray();

        await cut.InvokeAsync(() => Services.GetRequiredService<ISessionBus>().Publish(new SortableJSEvent { DataId = ids[0], ListData = [ids[1], ids[2], ids[0]] }));

        cut.WaitForAssertion(() => Assert.Equal([ids[1], ids[2], ids[0]],
            ids.Select(id => state.DbService.Database.Investigations.Find(Guid.Parse(id))).OrderBy(i => i.InvestigationOrder).Select(i => i.InvestigationId.ToString())));
        Assert.Empty(errors);
    }

    [Fact]
    public async Task A_block_inserted_below_the_first_block_comes_right_after_it()
    {
        var notebook = (await LatePayments()).MainNotebook;
        var first = new FilterBlock("Three events", new FilterEventCountPerCase(3, 3));
        var last = new FilterBlock("Two events", new FilterEventCountPerCase(2, 2));
        notebook.AddBlock(first, false);
        notebook.AddBlock(last, false);
        var cut = Render<NotebookWrapperComponent>(p => p.AddCascadingValue(state).Add(x => x.Notebook, notebook));

        await cut.InvokeAsync(() => cut.Instance.CommandCallbackHandler((EBlockCommand.InsertDuplicateBlockBelow, first)));
        var added = new FilterBlock("One event", new FilterEventCountPerCase(1, 1));
        await cut.InvokeAsync(() => cut.Instance.AddBlockToNotebook(added));

        Assert.Equal([first, added, last], notebook.Blocks.Where(b => b is FilterBlock));
        Assert.Empty(errors);
    }
}
