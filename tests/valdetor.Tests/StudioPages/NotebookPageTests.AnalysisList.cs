using Bunit;
using Microsoft.Extensions.DependencyInjection;
using valdetor.BlockViews.CommonViews.LogOverview;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.Storage;
using valdetor.Shared.Enums;
using valdetor.Shared.Events;
using valdetor.Studio.Shared.Components;
using valdetor.Studio.Shared.Components.Analysis;
using valdetor.Studio.Shared.Components.Recommendation;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Shared.Pages.Investigations;
using valdetor.Studio.Shared.Pages.Notebook.Components;
using valdetor.Studio.Shared.Pages.Notebook.Views;
using valdetor.SuperCharts;
using System.Data;
using valdetor.Tests.Actions;

namespace valdetor.Tests.StudioPages;

/// <summary>The analysis list's switching, Edit and Save as template, and the analysis' data overview.</summary>
public partial class NotebookPageTests
{
    private async Task<ValdetorInvestigation> LatePayments()
    {
        var create = Render<CreateInvestigationDialog>(p => p.AddCascadingValue(state).Add(x => x.ShowNewInvestigationDialog, true));
        (create.Instance.DatasetName, create.Instance.InvestigationName) = ("orders", "Late payments");
        await create.InvokeAsync(create.Instance.HandleFormSubmit);
        state.DbService.Database.Permissions.ValdetorUserId = state.GetCurrentUserId();
        return state.GetCurrentProject().Investigations.Single();
    }

    private ValdetorNotebook NewAnalysis(ValdetorInvestigation investigation, string name)
    {
        ValdetorNotebook analysis = null!;
        var create = Render<CreateNotebookComponent>(p => p.AddCascadingValue(state).Add(x => x.Investigation, investigation)
            .Add(x => x.OnCreated, (ValdetorNotebook n) => analysis = n));
        create.Find("input").Change(name);
        create.FindAll("button").Single(b => b.TextContent.Trim() == "Create").Click();
        return analysis;
    }

    [Fact]
    public async Task Picking_another_analysis_in_the_list_opens_it_on_its_notebook_tab()
    {
        var investigation = await LatePayments();
        var first = NewAnalysis(investigation, "Order flow");
        var second = NewAnalysis(investigation, "Payment flow");
        // The analysis page keeps the view an analysis was last open in; a new one opens in the Explore view.
        second.NotebookType = (int)ENotebookViewType.Explore;
        var view = Render<ExploreView>(p => p.AddCascadingValue(state).Add(x => x.Notebook, first).Add(x => x.InitialViewType, ENotebookViewType.Explore));

        view.Render(p => p.Add(x => x.Notebook, second));

        view.WaitForAssertion(() => Assert.Equal(ENotebookViewType.Notebook, view.FindComponent<NotebookOutputContent>().Instance.CurrentTab?.View));
        Assert.Empty(errors);
    }

    [Fact]
    public void The_data_overview_lists_the_activities_with_their_case_counts()
    {
        var cut = Render<LogOverviewComponent>(p => p.AddCascadingValue(state)
            .Add(x => x.CaseView, SmallLogs.ThreeCases().CaseView).Add(x => x.DatasetId, dataset.DatasetId));

        cut.WaitForAssertion(() => cut.FindAll("span").First(s => s.TextContent.Trim() == "Activity Name").Click());
        cut.WaitForAssertion(() => Assert.Equal(["Reject", "Reject", "1"],
            cut.FindAll("tr").First(r => r.TextContent.Contains("Reject")).QuerySelectorAll("td").Select(td => td.TextContent.Trim()).Where(t => t != "").Take(3)));
    }

    [Fact]
    public void The_data_overview_draws_the_case_duration_histogram_with_its_mean_and_median()
    {
        var cut = Render<LogOverviewComponent>(p => p.AddCascadingValue(state)
            .Add(x => x.CaseView, SmallLogs.ThreeCases().CaseView).Add(x => x.DatasetId, dataset.DatasetId));

        cut.WaitForAssertion(() => cut.FindAll("span").First(s => s.TextContent.Trim() == "Case Duration").Click());

        // The cases last 8, 28 and 2 hours, each in a bin of its own.
        cut.WaitForAssertion(() => Assert.Equal([1.0, 1.0, 1.0], cut.FindComponent<ValdetorHistogram>().Instance.Data.AsEnumerable().Select(r => Convert.ToDouble(r["Count"])).Where(c => c > 0)));
        var strip = cut.FindAll("p.tw-font-light").ToDictionary(p => p.TextContent, p => p.NextElementSibling!.TextContent);
        Assert.StartsWith("12.6", strip["Mean"]);
        Assert.Equal("8", strip["Median"]);
        Assert.Empty(errors);
    }

    [Fact]
    public async Task Edit_in_the_analysis_list_saves_the_analysis_new_name_and_description()
    {
        var analysis = (await LatePayments()).MainNotebook;
        bool? saved = null;
        var cut = Render<EditAnalysisDialog>(p => p.AddCascadingValue(state).Add(x => x.Analysis, analysis)
            .Add(x => x.OnCloseDialog, (bool s) => saved = s));

        cut.Find("input").Change("Late approvals");
        cut.Find("textarea").Change("Which payments wait");
        cut.FindAll("button").Single(b => b.TextContent.Trim() == "Save").Click();

        Assert.True(saved);
        var row = state.DbService.Database.Notebooks.Find(analysis.NotebookId);
        Assert.Equal(("Late approvals", "Which payments wait"), (row.Name, row.Description));
        Assert.Empty(errors);
    }

    [Fact]
    public async Task Copying_an_analysis_saves_the_copy_under_the_name_typed_in_the_dialog()
    {
        var investigation = await LatePayments();
        var analysis = NewAnalysis(investigation, "Order flow");
        ValdetorNotebook? copy = null;
        var cut = Render<valdetor.Studio.Shared.Pages.Notebook.CopyNotebookComponent>(p => p.AddCascadingValue(state).Add(x => x.DatasetId, dataset.DatasetId)
            .Add(x => x.NotebookToCopy, analysis).Add(x => x.OnSaved, (ValdetorNotebook n) => copy = n));

        cut.Find("input").Change("Order flow review");
        cut.Instance.SelectedInvestigationId = investigation.InvestigationId.ToString();
        cut.FindAll("button").Single(b => b.TextContent.Trim() == "Create Analysis").Click();

        Assert.Equal("Order flow review", state.DbService.Database.Notebooks.Find(copy!.NotebookId).Name);
        Assert.Empty(errors);
    }

    [Fact]
    public async Task Save_as_template_gets_its_dashboard_thumbnail_answer_and_stores_the_template()
    {
        ValdetorStorageHelper.Initialize(StorageLocationType.FileStorage, Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
        var investigation = await LatePayments();
        var analysis = NewAnalysis(investigation, "Order flow");
        NotebookThumbnailUpdateEvent? ready = null;
        Services.GetRequiredService<ISessionBus>().Subscribe<NotebookThumbnailUpdateEvent>(e => ready = e);

        // The analysis page asks for a dashboard-template thumbnail; the explorer waits for its answer.
        var generator = Render<ThumbnailGeneratorComponent>(p => p.AddCascadingValue(state));
        await generator.InvokeAsync(() => generator.Instance.Generate(new GenerateAndSaveThumbnailEvent
            { EntityId = analysis.NotebookId, ContainerId = "dashboard", ThumbnailType = EThumbnailType.DashboardTemplate }));
        Assert.Equal(analysis.NotebookId, ready?.NotebookId);

        bool? saved = null;
        var dialog = Render<SaveAsTemplateNewDialog>(p => p.AddCascadingValue(state).Add(x => x.Notebook, analysis)
            .Add(x => x.Investigation, investigation).Add(x => x.OnCloseDialog, (bool s) => saved = s));
        dialog.Find("input").Change("Payment review");
        dialog.FindAll("button").Single(b => b.TextContent.Trim() == "Create").Click();

        Assert.True(saved);
        Assert.NotNull(state.DbService.Database.NotebookTemplates.FindTemplate("Payment review", state.GetCurrentTenantId(), true));
        Assert.Empty(errors);
    }

    [Fact]
    public void A_new_recommendation_with_neither_a_linked_analysis_nor_a_url_is_refused()
    {
        var submitted = false;
        var cut = Render<AddRecommendationDialog>(p => p.AddCascadingValue(state).Add(x => x.IsShownDialog, true)
            .Add(x => x.OnFormSubmit, ((TblRecommendation, string) _) => submitted = true));
        // Once loaded, a new recommendation starts on linked analysis rather than on a URL.
        cut.WaitForAssertion(() => Assert.False(cut.Find("#useExternal").HasAttribute("checked")));
        cut.Find("#recommendationTitle").Change("Chase late invoices");

        cut.FindAll("button").Single(b => b.TextContent.Trim() == "Create").Click();

        cut.WaitForAssertion(() => Assert.Equal(["Analysis selection is required"], errors));
        Assert.False(submitted);
    }

    [Fact]
    public void Two_recommendation_panels_created_from_one_dialog_are_distinct()
    {
        var dashboardId = Guid.NewGuid();
        var published = new List<DashboardPanelBase>();
        Services.GetRequiredService<ISessionBus>().Subscribe<AddCustomDashboardPanelEvent>(e => published.Add(e.DashboardPanel));
        var cut = Render<AddRecommendationPanelDialog>(p => p.AddCascadingValue(state).Add(x => x.DashboardId, dashboardId));

        cut.FindAll("button").Single(b => b.TextContent.Trim() == "Create").Click();
        cut.Find("#templateTitle").Change("Open items");
        cut.FindAll("button").Single(b => b.TextContent.Trim() == "Create").Click();

        Assert.Equal(["Recommendations", "Open items"], published.Select(p => p.Title));
        Assert.NotEqual(published[0].Id, published[1].Id);
    }
}
