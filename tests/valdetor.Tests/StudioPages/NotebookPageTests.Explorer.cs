using Bunit;
using valdetor.DatabaseRepository;
using valdetor.Engine.Blocks;
using valdetor.Shared.Enums;
using valdetor.Studio.Shared.Components;
using valdetor.Studio.Shared.Components.Notebook;
using valdetor.Studio.Shared.Pages.Investigations;
using valdetor.Studio.Shared.Pages.Notebook.Components;
using valdetor.Studio.Shared.Pages.Notebook.Views;

namespace valdetor.Tests.StudioPages;

public partial class NotebookPageTests
{
    [Fact]
    public async Task The_explorer_creates_an_analysis_with_its_dashboard_that_opens_on_its_notebook_tab()
    {
        var create = Render<CreateInvestigationDialog>(p => p.AddCascadingValue(state).Add(x => x.ShowNewInvestigationDialog, true));
        (create.Instance.DatasetName, create.Instance.InvestigationName) = ("orders", "Late payments");
        await create.InvokeAsync(create.Instance.HandleFormSubmit);
        var investigation = state.GetCurrentProject().Investigations.Single();
        // The investigation's save writes its notebook dashboards under the signed-in user, as the site's session has it.
        state.DbService.Database.Permissions.ValdetorUserId = state.GetCurrentUserId();

        ValdetorNotebook? created = null;
        var dialog = Render<CreateNotebookComponent>(p => p.AddCascadingValue(state).Add(x => x.Investigation, investigation)
            .Add(x => x.OnCreated, (ValdetorNotebook n) => created = n));
        dialog.Find("input").Change("Order flow");
        dialog.FindAll("button").Single(b => b.TextContent.Trim() == "Create").Click();

        Assert.Equal("Order flow", created!.Name);
        Assert.Equal(created.NotebookId, created.NotebookDashboard.DashboardId);
        Assert.NotNull(state.DbService.Database.Notebooks.Find(created.NotebookId));
        // The analysis page opens a new analysis in the Explore view, which has no tab of its own.
        var view = Render<ExploreView>(p => p.AddCascadingValue(state).Add(x => x.Notebook, created).Add(x => x.InitialViewType, ENotebookViewType.Explore));
        Assert.Equal(ENotebookViewType.Notebook, view.FindComponent<NotebookOutputContent>().Instance.CurrentTab!.View);
        Assert.Empty(errors);
    }

    [Fact]
    public async Task Deleting_an_analysis_lists_every_app_item_that_uses_it()
    {
        var analysis = NewAnalysis(await LatePayments(), "Order flow");
        var apps = db.AsUser(DesktopSeedIdentity.UserId).MindizeApps;
        var app = apps.AddApp(state.GetCurrentTenantId(), "Claims app", "");
        await apps.AddAppItemAsync(app.AppId, null, "Overdue claims", null, analysis.NotebookId, 1, 1);
        await apps.AddAppItemAsync(app.AppId, null, "Paid claims", null, analysis.NotebookId, 1, 2);

        var cut = Render<DeleteAnalysisDialog>(p => p.AddCascadingValue(state).Add(x => x.AnalysisId, analysis.NotebookId));

        cut.WaitForAssertion(() => Assert.Contains("Claims app", cut.Markup));
        Assert.Contains("Overdue claims", cut.Markup);
        Assert.Contains("Paid claims", cut.Markup);
        Assert.Empty(errors);
    }
}
