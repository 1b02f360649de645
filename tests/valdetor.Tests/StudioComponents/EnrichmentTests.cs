using System.Globalization;
using Bunit;
using jalleTia;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using valdetor.Actions;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Enrichment.Operators.Activity;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Project;
using valdetor.Shared.Enums;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.SolutionIO.Helpers;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.DatasetPipelines;
using valdetor.Studio.Shared.Helpers;
using valdetor.Studio.Shared;
using valdetor.Studio.Shared.Components.DatasetOnboarding.SimpleWizard.Steps;
using valdetor.Studio.Shared.Pages.DerivedAttributes;
using valdetor.Studio.Shared.Services;
using valdetor.Tests.Database;
using valdetor.Tests.EventLogIO;

namespace valdetor.Tests.StudioComponents;

/// <summary>
/// Enrichment of a stored CSV dataset (cases A1: Create, Approve; B2: Create) in the studio: the
/// derived-attributes notebook adds an attribute block, and the case-closure wizard step counts the
/// cases' ending activities, and the pipeline run reports a block's warning; services as the start
/// registers them.
/// </summary>
[Collection("DatasetPipelineStatics")]
public sealed class EnrichmentTests : BunitContext, IAsyncLifetime
{
    private readonly string dir = Directory.CreateTempSubdirectory("wCenrich").FullName;
    private readonly SqliteTestDatabase db = new();
    private readonly List<string> errors = new();

    public Task InitializeAsync() => Task.CompletedTask;

    // The export service the page injects disposes only asynchronously.
    async Task IAsyncLifetime.DisposeAsync()
    {
        await base.DisposeAsync();
        db.Dispose();
        Directory.Delete(dir, true);
    }

    private async Task<(TblDataset Source, PipelineCreateResult Created, ValdetorApplicationState State)> SetUpAsync()
    {
        var (tenant, source) = await DatasetPipelineTests.StoreCsvDatasetAsync(db, dir);
        var created = new DatasetPipelineIO(db.AsSystem()).CreatePipelineStructure(source.DatasetId, null);
        Services.AddLogging();
        StartupHelpers.ConfigureServices(Services, new ConfigurationBuilder().Build());
        Services.AddScoped<EnrichmentModelService>();
        Services.AddSingleton<valdetor.BlockViews.IValdetorViewMapperList, valdetor.DatasetOperatorViews.ValdetorViewMapperList>();
        Services.AddSingleton<valdetor.BlockViews.ValdetorViewFactory>();
        JSInterop.Mode = JSRuntimeMode.Loose;
        AddAuthorization().SetAuthorized("Ann Analyst");
        var dbService = Services.GetRequiredService<ValdetorDbService>();
        dbService.InitFullPermissions(db.ConnectionString);
        Services.GetRequiredService<MessageService>().OnShowError = e => errors.Add(e.text);

        var container = Services.GetRequiredService<SuperApplicationStateContainer>();
        container.SetCurrentUser(new TblUser { UserId = Guid.NewGuid(), DisplayName = "Ann Analyst" });
        container.SetProject(new ValdetorProject(tenant.Name) { ProjectId = source.ProjectId, TenantId = tenant.TenantId });
        // The state is a component the site renders; here it carries the session's container and services.
        var state = (ValdetorApplicationState)Activator.CreateInstance(typeof(ValdetorApplicationState))!;
        state.ApplicationStateContainer = container;
        state.DbService = dbService;
        state.ActionLogScoped = Services.GetRequiredService<ActionLogScopedService>();
        state.MessageService = Services.GetRequiredService<MessageService>();
        return (source, created, state);
    }

    [Fact]
    public async Task The_derived_attributes_notebook_adds_an_attribute_that_the_enriched_log_then_holds()
    {
        var (_, created, state) = await SetUpAsync();
        // The page edits the enrichment of a dataset whose pipeline has run once.
        Assert.True((await DatasetPipelineHelper.RunPipeLine(db.AsSystem(), created.DatasetPipelineId, Guid.NewGuid())).Success);
        var notebook = created.Pipeline!.Enrichment!.FindNotebook("Before");
        var cut = Render<DerivedAttributesNotebook>(p => p.AddCascadingValue(state).Add(x => x.Notebook, notebook));

        var block = new EnrichmentBlock(new OperatorEventCount { NewAttributeName = "EventCount" }) { Title = "Events per case" };
        await cut.InvokeAsync(() => cut.Instance.AddBlockToNotebook(block));

        cut.WaitForAssertion(() => Assert.Contains("Events per case", cut.Markup));
        Assert.Empty(errors);
        // The pipeline reads the notebook back from the database and runs it on the stored log.
        var result = await DatasetPipelineHelper.RunPipeLine(db.AsSystem(), created.DatasetPipelineId, Guid.NewGuid());
        Assert.True(result.Success, result.ErrorMessage);
        Assert.Equal(new object[] { 2, 1 }, result.Log!.CaseView.Rows.OrderBy(c => c.CaseIdString).Select(c => c.GetValue("EventCount")));
    }

    [Fact]
    public async Task A_notebook_outside_any_enrichment_shows_that_its_dataset_is_not_found()
    {
        var (_, _, state) = await SetUpAsync();
        var cut = Render<DerivedAttributesNotebook>(p => p
            .AddCascadingValue(state)
            .Add(x => x.Notebook, new ValdetorEnrichmentNotebook { Name = "Loose" }));

        // The error goes to the message service, and the page leaves its loading view.
        Assert.True(SpinWait.SpinUntil(() => errors.Count > 0, TimeSpan.FromSeconds(10)));
        Assert.Equal(["Unable to find the target dataset."], errors);
        cut.WaitForAssertion(() => Assert.DoesNotContain("Loading...", cut.Markup));
    }

    [Fact]
    public async Task A_block_added_after_an_insert_before_goes_to_the_end_of_the_notebook()
    {
        var (_, created, state) = await SetUpAsync();
        Assert.True((await DatasetPipelineHelper.RunPipeLine(db.AsSystem(), created.DatasetPipelineId, Guid.NewGuid())).Success);
        var notebook = created.Pipeline!.Enrichment!.FindNotebook("Before");
        var cut = Render<DerivedAttributesNotebook>(p => p.AddCascadingValue(state).Add(x => x.Notebook, notebook));
        EnrichmentBlock Block(string title) => new(new OperatorEventCount { NewAttributeName = title }) { Title = title };
        var first = Block("First");
        await cut.InvokeAsync(() => cut.Instance.AddBlockToNotebook(first));
        var list = cut.WaitForComponent<ValdetorDatasetNotebookComponent>();

        await cut.InvokeAsync(() => list.Instance.OnCommandCallback.InvokeAsync((EOperatorBlockCommand.InsertBlockBefore, first)));
        await cut.InvokeAsync(() => cut.Instance.AddBlockToNotebook(Block("Second")));
        await cut.InvokeAsync(() => cut.Instance.AddBlockToNotebook(Block("Third")));

        Assert.Equal(["Second", "First", "Third"], notebook.Blocks.Select(b => b.Title).Where(t => t is "First" or "Second" or "Third"));
        Assert.Empty(errors);
    }

    [Fact]
    public async Task The_enrichment_page_loads_its_notebook_once()
    {
        var (source, created, state) = await SetUpAsync();
        state.ApplicationStateContainer.CurrentTenant = db.AsSystem().Tenants.GetTenantFromProjectId(source.ProjectId);
        Assert.True((await DatasetPipelineHelper.RunPipeLine(db.AsSystem(), created.DatasetPipelineId, Guid.NewGuid())).Success);
        var notebook = created.Pipeline!.Enrichment!.FindNotebook("Before");
        // Each load of the notebook ends by publishing the page's sidebar.
        var loads = 0;
        Services.GetRequiredService<ISessionBus>().Subscribe<UpdateSidebarEvent>(_ => Interlocked.Increment(ref loads));

        var cut = Render<LogEnricher>(p => p.AddCascadingValue(state).Add(x => x.NotebookId, notebook.EnrichmentNotebookId));
        cut.WaitForAssertion(() => Assert.Equal(1, loads));
        await Task.Delay(1000);

        Assert.Equal(1, loads);
        Assert.Empty(errors);
    }

    [Fact]
    public async Task The_case_closure_step_counts_each_ending_activity_once_enabled()
    {
        var (source, created, state) = await SetUpAsync();
        var cut = Render<CaseClosureStep>(p => p.AddCascadingValue(state)
            .Add(x => x.DatasetId, source.DatasetId).Add(x => x.Enrichment, created.Pipeline!.Enrichment!));
        cut.WaitForAssertion(() => Assert.Contains("Enable", cut.Markup));

        await cut.InvokeAsync(() => cut.Find("button").Click());

        cut.WaitForAssertion(() => Assert.Contains("Approve", cut.Markup));
        Assert.Contains("Create", cut.Markup);
        Assert.Equal(2, cut.Markup.Split("(50.0%)").Length - 1);
        // Enabling saved the (still empty) completion rule into the engine's notebook.
        Assert.NotNull(created.Pipeline.Enrichment.FindNotebook("Engine Controlled")?.FindBlock("Case Completion"));
        Assert.Empty(errors);
    }

    [Fact]
    public async Task A_cost_typed_in_the_activity_costs_step_is_saved_as_typed_under_a_comma_culture()
    {
        var (source, created, state) = await SetUpAsync();
        var enrichment = created.Pipeline!.Enrichment!;
        var cut = Render<ActivityCostsStep>(p => p.AddCascadingValue(state)
            .Add(x => x.DatasetId, source.DatasetId).Add(x => x.Enrichment, enrichment));
        cut.WaitForAssertion(() => Assert.Contains("Enable", cut.Markup));
        await cut.InvokeAsync(() => cut.Find("button").Click());
        cut.WaitForState(() => cut.FindAll("input[type=number]").Count == 4);

        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
        try
        {
            // The browser sends a number input's value as invariant text; the first row is Approve.
            cut.FindAll("input[type=number]")[0].Change("12.5");
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        await cut.InvokeAsync(() => cut.Instance.SaveAsync());

        var entries = ((OperatorSetActivityInformation)enrichment.FindNotebook("Engine Controlled")!.Blocks
            .Single(b => b.Operator is OperatorSetActivityInformation).Operator).Entries;
        Assert.Equal(12.5, entries.Single(e => e.ActivityName == "Approve").EstimatedCost);
    }

    [Fact]
    public async Task Saving_the_expected_order_step_twice_keeps_a_single_order_block()
    {
        var (source, created, state) = await SetUpAsync();
        var enrichment = created.Pipeline!.Enrichment!;
        // A dataset whose notebooks hold no expected order yet; the notebook the step creates
        // records a stored user as its author.
        enrichment.FindNotebook("Engine Controlled").Blocks.RemoveAll(b => b.Operator is OperatorDefineExpectedOrder);
        state.DbService.Init(db.AsSystem().Users.AddUser(Guid.NewGuid(), 5, "Ann Analyst", "ann@example.test").UserId, db.ConnectionString);
        var cut = Render<ExpectedOrderStep>(p => p.AddCascadingValue(state)
            .Add(x => x.DatasetId, source.DatasetId).Add(x => x.Enrichment, enrichment));
        cut.WaitForState(() => cut.Instance.HasValidData);
        cut.Instance.IsEnabled = true;

        var saved = new List<bool>();
        await cut.InvokeAsync(async () => saved.Add(await cut.Instance.SaveAsync()));
        await cut.InvokeAsync(async () => saved.Add(await cut.Instance.SaveAsync()));

        Assert.Equal(new[] { true, true }, saved);
        Assert.Single(enrichment.NotebookList.SelectMany(n => n.Blocks), b => b.Operator is OperatorDefineExpectedOrder);
        Assert.Empty(errors);
    }

    [Fact]
    public async Task The_case_closure_step_without_a_dataset_says_none_is_selected()
    {
        var (_, created, state) = await SetUpAsync();
        var cut = Render<CaseClosureStep>(p => p.AddCascadingValue(state).Add(x => x.Enrichment, created.Pipeline!.Enrichment!));

        cut.WaitForAssertion(() => Assert.Contains("No dataset selected.", cut.Markup));
    }

    [Fact]
    public async Task The_process_information_step_stays_off_over_a_legacy_notebook_it_was_disabled_in()
    {
        var (_, created, state) = await SetUpAsync();
        // Disabling the step removes the metadata blocks and leaves the legacy notebook.
        created.Pipeline!.Enrichment!.AddNotebook(new ValdetorEnrichmentNotebook { Name = "Process Information" });
        var cut = Render<ProcessInformationStep>(p => p.AddCascadingValue(state).Add(x => x.Enrichment, created.Pipeline.Enrichment));

        cut.WaitForAssertion(() => Assert.Contains("No dataset selected.", cut.Markup));
        Assert.False(cut.Instance.IsEnabled);
    }

    [Fact]
    public async Task A_block_that_warns_is_reported_as_a_warning_with_its_text_and_the_run_succeeds()
    {
        var (_, created, _) = await SetUpAsync();
        var pipeline = created.Pipeline!;
        new DatasetPipelineIO(db.AsSystem()).CreateTargetDatasetFromSourceIfMissing(pipeline.TargetDatasetId, pipeline.Selector!.DatasetId);
        pipeline.Enrichment!.FindNotebook("Before").AddLast(new EnrichmentBlock(new ReplaceAttributeValue { AttributeName = "Vendor", OriginalValue = "A", NewValue = "B" }) { Title = "Vendor names" });
        var finished = new List<EnrichmentBlockProgress>();

        var result = await pipeline.RunPipeline(Guid.NewGuid(), null, null, p => { if (p.Status != EnrichmentBlockProgressStatus.Started) finished.Add(p); });

        Assert.True(result.Success, result.ErrorMessage);
        var warned = Assert.Single(finished, p => p.Status == EnrichmentBlockProgressStatus.Warning);
        Assert.Equal(("Vendor names", "!log.HasColumn(Vendor)"), (warned.BlockName, warned.WarningText));
        Assert.All(finished.Where(p => p != warned), p => Assert.Equal(EnrichmentBlockProgressStatus.Succeeded, p.Status));
    }

    [Fact]
    public async Task A_notebook_collapsed_and_expanded_again_makes_its_new_block_list_draggable()
    {
        var (_, created, _) = await SetUpAsync();
        var cut = Render<ValdetorDatasetNotebookComponent>(p => p
            .Add(x => x.Notebook, created.Pipeline!.Enrichment!.FindNotebook("Before")).Add(x => x.Collapsible, true));
        Assert.True(SpinWait.SpinUntil(() => JSInterop.Invocations["createSortableElement"].Count == 1, TimeSpan.FromSeconds(10)));

        cut.Find("svg.tw-cursor-pointer").Click();
        cut.Find("svg.tw-cursor-pointer").Click();

        // The service waits a moment for the element before it calls the script.
        Assert.True(SpinWait.SpinUntil(() => JSInterop.Invocations["createSortableElement"].Count == 2, TimeSpan.FromSeconds(10)));
    }

    [Fact]
    public async Task Saving_the_easy_wizards_case_closure_step_twice_keeps_one_closure_rule()
    {
        var (_, created, state) = await SetUpAsync();
        // The wizard works on the pipeline's target dataset, which a run stores.
        Assert.True((await DatasetPipelineHelper.RunPipeLine(db.AsSystem(), created.DatasetPipelineId, Guid.NewGuid())).Success);
        var target = db.AsSystem().Datasets.Get(created.TargetDatasetId);
        // A new notebook records its creator, so the session runs as a stored user.
        state.DbService.Init(DesktopSeedIdentity.UserId, db.ConnectionString);
        var cut = Render<valdetor.Studio.Shared.Pages.EasyValdetor.Components.CaseClosureStep>(p => p.AddCascadingValue(state).Add(x => x.Dataset, target));
        cut.WaitForAssertion(() => Assert.Contains("Approve", cut.Markup));

        cut.FindAll("button").Single(b => b.TextContent.Contains("Save and continue")).Click();
        cut.WaitForAssertion(() => cut.FindAll("button").Single(b => b.TextContent.Contains("Save and continue")).Click());

        var enrichment = new DatasetPipelineIO(db.AsSystem()).LoadEnrichment(created.Pipeline!.Enrichment!.EnrichmentId);
        Assert.Single(enrichment.FindNotebook("Case Closure")!.Blocks);
        Assert.Empty(errors);
    }

    [Fact]
    public async Task A_model_re_upload_whose_archive_is_bad_keeps_the_blocks_previous_model()
    {
        var (source, created, _) = await SetUpAsync();
        var notebook = created.Pipeline!.Enrichment!.NotebookList.First(n => n.Blocks.Any(b => b.EnrichmentBlockId != null));
        var blockId = notebook.Blocks.First(b => b.EnrichmentBlockId != null).EnrichmentBlockId!.Value;
        var tenant = db.AsSystem().Tenants.GetTenantFromProjectId(source.ProjectId);
        var service = Services.GetRequiredService<EnrichmentModelService>();
        var zip = new MemoryStream();
        using (var archive = new System.IO.Compression.ZipArchive(zip, System.IO.Compression.ZipArchiveMode.Create, true))
        using (var writer = new StreamWriter(archive.CreateEntry("model.bin").Open()))
            writer.Write("first model");
        zip.Position = 0;
        var first = await service.UploadModelAsync(tenant.TenantId, source.ProjectId, notebook.EnrichmentNotebookId, blockId, zip, "model.zip", null);

        await Assert.ThrowsAnyAsync<InvalidDataException>(() => service.UploadModelAsync(tenant.TenantId, source.ProjectId,
            notebook.EnrichmentNotebookId, blockId, new MemoryStream("not a zip"u8.ToArray()), "model.zip", null));

        var modelDir = EnrichmentExecutionSettings.GetEnrichmentModelDirectory(
            valdetor.Engine.Storage.TenantStorageDirectory.GetProjectDirectory(tenant.Name, source.ProjectId), first.EnrichmentModelId!.Value);
        Assert.Equal("first model", File.ReadAllText(Path.Combine(modelDir, "model.bin")));
    }
}
