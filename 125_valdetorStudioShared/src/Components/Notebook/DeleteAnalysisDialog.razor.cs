/*
 * Shows a confirmation dialog for deleting one notebook analysis, and lists the app items and
 * dashboard panels that reference it before the user confirms. The first render shows only a
 * progress indicator. After it, OnAfterRenderAsync resolves the analysis from the current project,
 * collects related app items from the database and related panels from the project's dashboards,
 * then clears Loading and re-renders. BuildRenderTree reads those lists and groups items under
 * their apps and panels under their dashboards through GetRelatedAppItems and GetRelatedPanels.
 * The confirm button stays disabled until the checkbox sets AcceptedDelete, and HandleOnDelete
 * then deletes through the application state and raises OnAnalysisDeleted.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.Project;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;

namespace valdetor.Studio.Shared.Components.Notebook;

/// <summary>
/// The UI is built directly with RenderTreeBuilder, so all structure, bindings and event wiring
/// live in BuildRenderTree below.
/// </summary>
public class DeleteAnalysisDialog : ComponentBase
{
    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    [Parameter]
    public EventCallback OnAnalysisDeleted { get; set; }

    /// <summary>
    /// A null value makes the dialog ask its parent to close on first render without loading
    /// anything. An id with no matching notebook in the current project ends in an error message.
    /// </summary>
    [Parameter]
    public required Guid? AnalysisId { get; set; }

    /// <summary>
    /// Holds the panels whose input block is one of the analysis's dashboard blocks. It is filled
    /// once after the first render and read by GetRelatedPanels.
    /// </summary>
    public List<DashboardPanelBase> RelatedDashboardPanels { get; private set; } = [];

    public List<ValdetorDashboard> RelatedDashboards { get; private set; } = [];

    /// <summary>
    /// Starts true so the first render shows only the progress component. It is set false after
    /// loading, whether loading succeeded or failed.
    /// </summary>
    public bool Loading { get; set; } = true;

    [Inject]
    public required ValdetorDbService DbService { get; set; }

    [Inject]
    public required MessageService MessageService { get; set; }

    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    public string CurrentLoadingStatus { get; set; }

    /// <summary>
    /// Bound two-way to the confirmation checkbox. While it is false, the Confirm button is
    /// disabled.
    /// </summary>
    public bool AcceptedDelete { get; set; } = false;

    /// <summary>
    /// True while DeleteNotebook runs, and drives the Loading state of the Confirm button.
    /// </summary>
    public bool DeletingAnalysis { get; set; } = false;

    /// <summary>
    /// Holds every item that references the analysis, possibly several per app. RelatedApps is
    /// derived from this list.
    /// </summary>
    public List<TblAppItem> RelatedAppItems { get; private set; } = [];

    public List<TblApp> RelatedApps { get; private set; } = [];

    public ValdetorProject Project { get; private set; }

    public ValdetorNotebook AnalysisToDelete { get; private set; }

    protected override void OnInitialized()
    {
        // Set before the first render so the progress component has text to show while
        // OnAfterRenderAsync has not yet loaded anything.
        CurrentLoadingStatus = "Loading Analysis Data...";
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Loading runs once, after the first render, so the progress indicator is already visible
        // while the database query and the project scans run.
        if (firstRender)
        {
            try
            {
                // With no id the parent is asked to close and Loading stays true. No re-render is
                // requested, so the progress component stays on screen.
                if (!AnalysisId.HasValue)
                {
                    await OnClose.InvokeAsync();
                    return;
                }

                Project = ApplicationState.GetCurrentProject();
                AnalysisToDelete = Project.FindNotebookById(AnalysisId.Value);
                // A missing notebook throws here and is reported by the catch block. The dialog
                // then renders with an empty body.
                ArgumentNullException.ThrowIfNull(AnalysisToDelete);

                // An app may hold several items that use this analysis. All items are kept, and the
                // apps are reduced to one per AppId, so each app appears once in RelatedApps.
                RelatedAppItems = DbService.Database.MindizeApps.GetAppsItemsByEntityId(AnalysisId.Value)
                    .ToList();
                // RelatedApps is sorted by name for display. RelatedAppItems keeps every item, so
                // GetRelatedAppItems finds all items of each app.
                RelatedApps = RelatedAppItems.DistinctBy(x => x.AppId).Select(x => x.App)
                    .OrderBy(app => app.Name).ToList();

                // Only panels that take input from a block are candidates. A panel whose
                // InputBlockId is Guid.Empty is excluded.
                var dashboardNotebookPanels = Project.Dashboards.SelectMany(dashboard => dashboard.DashboardPanels)
                    .Where(panel => panel.InputBlockId != Guid.Empty);

                // This sequence is not materialized, so the Contains check below enumerates the
                // notebook's dashboard blocks again for each candidate panel.
                var notebookDashboardBlockIds = AnalysisToDelete.DashboardBlocks.Select(block => block.BlockId);

                RelatedDashboardPanels =
                    dashboardNotebookPanels.Where(panel => notebookDashboardBlockIds.Contains(panel.InputBlockId))
                        .ToList();

                // Each related panel is mapped to its dashboard, and null lookups are dropped.
                // Duplicates are then removed by DashboardId, keeping first-seen order. For panels
                // A, B, C in that order, where A and C are on dashboard 1 and B is on dashboard 2,
                // the result is dashboard 1 then dashboard 2. The list is not sorted by name.
                RelatedDashboards = RelatedDashboardPanels.Select(panel => Project.FindDashboardById(panel.DashboardId))
                    .OfType<ValdetorDashboard>()
                    .Where(dashboard => dashboard != null)
                    .DistinctBy(dashboard => dashboard.DashboardId)
                    .ToList();

                // The method yields once, then asks for a re-render through InvokeAsync. The
                // re-render replaces the progress component with the dialog.
                Loading = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception exception)
            {
                // A failure still ends loading, so the dialog replaces the progress indicator. The
                // error is shown through MessageService after the re-render has been requested.
                Loading = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                MessageService.ShowError(exception);
            }
        }
    }

    /// <summary>
    /// Returns one dashboard's panels from RelatedDashboardPanels, sorted by Title. It returns an
    /// empty sequence for a null dashboard or a null list. The result is lazy and is evaluated when
    /// the render loop iterates it.
    /// </summary>
    private IEnumerable<DashboardPanelBase> GetRelatedPanels(ValdetorDashboard dashboard)
    {
        if (dashboard == null)
            return Array.Empty<DashboardPanelBase>();

        if (RelatedDashboardPanels == null)
            return Array.Empty<DashboardPanelBase>();

        return RelatedDashboardPanels
            .Where(x => x.DashboardId == dashboard.DashboardId)
            .OrderBy(x => x.Title);
    }

    /// <summary>
    /// Follows the same pattern for apps: it returns the items of RelatedAppItems whose AppId
    /// matches, sorted by Title. For an app with items titled Sales and Costs, the loop renders
    /// Costs then Sales.
    /// </summary>
    private IEnumerable<TblAppItem> GetRelatedAppItems(TblApp app)
    {
        if (app == null)
            return Array.Empty<TblAppItem>();

        if (RelatedAppItems == null)
            return Array.Empty<TblAppItem>();

        return RelatedAppItems
            .Where(x => x.AppId == app.AppId)
            .OrderBy(x => x.Title);
    }

    /// <summary>
    /// Used by both the dialog's own close action and the Cancel button. Each one only forwards to
    /// the parent's OnClose.
    /// </summary>
    public async Task HandleOnClose()
    {
        await OnClose.InvokeAsync();
    }

    /// <summary>
    /// The guard throws before DeletingAnalysis is set, so a call without a loaded analysis only
    /// shows an error.
    /// </summary>
    public async Task HandleOnDelete()
    {
        try
        {
            ArgumentNullException.ThrowIfNull(AnalysisToDelete);

            DeletingAnalysis = true;
            // Renders immediately so the Confirm button shows its loading state while the deletion
            // below is awaited.
            StateHasChanged();

            await ApplicationState.DeleteNotebook(AnalysisToDelete);

            DeletingAnalysis = false;
            StateHasChanged();

            // Raised only after a successful delete. On failure, the catch resets the flag and
            // shows the error instead, and the parent is not notified.
            await OnAnalysisDeleted.InvokeAsync();
        }
        catch (Exception exception)
        {
            DeletingAnalysis = false;
            StateHasChanged();
            MessageService.ShowError(exception);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals tied to positions in this method, so the loops below
        // reuse the same numbers on each iteration. Blazor's diffing relies on these numbers
        // staying stable between renders.
        if (Loading)
        {
            builder.OpenComponent<SuperProgressComponent>(0);
            builder.AddComponentParameter(1, "CurrentLoadingStatus", CurrentLoadingStatus);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<SuperDialog>(2);
        builder.AddComponentParameter(3, "Width", "50%");
        builder.AddComponentParameter(4, "Height", "75%");
        // The dialog is always shown while this component renders. Closing is signalled only
        // through OnClose.
        builder.AddComponentParameter(5, "IsDialogShown", true);
        builder.AddComponentParameter(6, "OnCloseDialog", EventCallback.Factory.Create(this, HandleOnClose));
        builder.AddAttribute(7, "Header", (RenderFragment)(headerBuilder =>
        {
            headerBuilder.OpenElement(8, "div");
            headerBuilder.AddAttribute(9, "class", "tw-w-full tw-items-center tw-flex tw-space-x-2");
            headerBuilder.OpenElement(10, "p");
            headerBuilder.AddAttribute(11, "class", "tw-text-xl tw-font-semibold");
            headerBuilder.AddContent(12, (string)L["Notebook.DeleteAnalysis"]);
            headerBuilder.AddContent(13, " ");
            headerBuilder.AddContent(14, AnalysisToDelete?.Name);
            headerBuilder.CloseElement();
            headerBuilder.CloseElement();
        }));
        builder.AddAttribute(15, "Body", (RenderFragment)(bodyBuilder =>
        {
            // After a failed load the body stays empty. The header still renders without a name,
            // and the footer still renders.
            if (AnalysisToDelete == null)
                return;

            bodyBuilder.OpenElement(16, "div");
            bodyBuilder.AddAttribute(17, "class", "tw-flex tw-flex-col tw-h-full tw-w-full tw-space-y-3 tw-overflow-hidden");

            bodyBuilder.OpenElement(18, "div");
            bodyBuilder.AddAttribute(19, "class", "tw-flex tw-space-x-3 tw-items-center tw-py-3");
            bodyBuilder.AddMarkupContent(20, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-6 tw-h-6 tw-text-warning\"><path fill-rule=\"evenodd\" d=\"M9.401 3.003c1.155-2 4.043-2 5.197 0l7.355 12.748c1.154 2-.29 4.5-2.599 4.5H4.645c-2.309 0-3.752-2.5-2.598-4.5L9.4 3.003ZM12 8.25a.75.75 0 0 1 .75.75v3.75a.75.75 0 0 1-1.5 0V9a.75.75 0 0 1 .75-.75Zm0 8.25a.75.75 0 1 0 0-1.5.75.75 0 0 0 0 1.5Z\" clip-rule=\"evenodd\"></path></svg>\r\n\r\n                        ");
            bodyBuilder.OpenElement(21, "div");
            bodyBuilder.AddContent(22, (string)L["Notebook.DeleteAnalysisWarning"]);
            bodyBuilder.CloseElement();
            bodyBuilder.CloseElement();

            // The heading appears when either list is non-empty. It checks RelatedDashboardPanels,
            // while the dashboard section below checks RelatedDashboards, which is derived from
            // those panels.
            var hasRelatedApps = RelatedApps != null && RelatedApps.Count > 0;
            var hasRelatedPanels = RelatedDashboardPanels != null && RelatedDashboardPanels.Count > 0;
            if (hasRelatedApps || hasRelatedPanels)
            {
                bodyBuilder.OpenElement(23, "div");
                bodyBuilder.AddAttribute(24, "class", "tw-font-medium");
                bodyBuilder.AddContent(25, (string)L["Notebook.AssociatedEntities"]);
                bodyBuilder.CloseElement();
            }

            bodyBuilder.AddMarkupContent(26, "<hr class=\"tw-h-px tw-bg-gray-300 tw-border-0\">\r\n                    ");

            bodyBuilder.OpenElement(27, "div");
            bodyBuilder.AddAttribute(28, "class", "tw-flex tw-flex-col tw-flex-1 tw-overflow-y-auto tw-space-y-2");

            // Apps arrive already sorted by name. Each app lists all of its referencing items
            // through GetRelatedAppItems.
            if (RelatedApps != null && RelatedApps.Any())
            {
                bodyBuilder.OpenElement(29, "div");
                bodyBuilder.AddAttribute(30, "class", "tw-flex tw-flex-col tw-space-y-2");
                foreach (var app in RelatedApps)
                {
                    bodyBuilder.OpenElement(31, "div");
                    bodyBuilder.AddAttribute(32, "class", "tw-py-2 tw-flex tw-flex-col tw-space-y-2 tw-w-full");
                    bodyBuilder.OpenElement(33, "div");
                    bodyBuilder.AddAttribute(34, "class", "tw-font-semibold");
                    bodyBuilder.AddContent(35, (string)L["Notebook.AppLabel"]);
                    bodyBuilder.AddContent(36, " ");
                    bodyBuilder.AddContent(37, app.Name);
                    bodyBuilder.CloseElement();
                    foreach (var appItem in GetRelatedAppItems(app))
                    {
                        bodyBuilder.OpenElement(38, "div");
                        bodyBuilder.AddAttribute(39, "class", "tw-px-4");
                        bodyBuilder.OpenElement(40, "span");
                        bodyBuilder.AddAttribute(41, "class", "tw-font-medium ");
                        bodyBuilder.AddContent(42, (string)L["Notebook.ItemLabel"]);
                        bodyBuilder.CloseElement();
                        bodyBuilder.AddContent(43, " ");
                        bodyBuilder.AddContent(44, appItem.Title);
                        bodyBuilder.CloseElement();
                    }
                    bodyBuilder.CloseElement();
                }
                bodyBuilder.CloseElement();
            }

            // Dashboards render in first-seen order, each with its matching panels listed beneath
            // it.
            if (RelatedDashboards != null && RelatedDashboards.Any())
            {
                bodyBuilder.OpenElement(45, "div");
                bodyBuilder.AddAttribute(46, "class", "tw-flex tw-flex-col tw-space-y-2");
                foreach (var dashboard in RelatedDashboards)
                {
                    bodyBuilder.OpenElement(47, "div");
                    bodyBuilder.AddAttribute(48, "class", "tw-py-2 tw-flex tw-flex-col tw-space-y-2 tw-w-full");
                    bodyBuilder.OpenElement(49, "div");
                    bodyBuilder.AddAttribute(50, "class", "tw-font-semibold");
                    bodyBuilder.AddContent(51, (string)L["Notebook.DashboardLabel"]);
                    bodyBuilder.AddContent(52, " ");
                    bodyBuilder.AddContent(53, dashboard.Name);
                    bodyBuilder.CloseElement();
                    foreach (var panel in GetRelatedPanels(dashboard))
                    {
                        bodyBuilder.OpenElement(54, "div");
                        bodyBuilder.AddAttribute(55, "class", "tw-px-4");
                        bodyBuilder.OpenElement(56, "span");
                        bodyBuilder.AddAttribute(57, "class", "tw-font-medium ");
                        bodyBuilder.AddContent(58, (string)L["Notebook.PanelLabel"]);
                        bodyBuilder.CloseElement();
                        bodyBuilder.AddContent(59, " ");
                        bodyBuilder.AddContent(60, panel.Title);
                        bodyBuilder.CloseElement();
                    }
                    bodyBuilder.CloseElement();
                }
                bodyBuilder.CloseElement();
            }

            bodyBuilder.CloseElement();

            bodyBuilder.AddMarkupContent(61, "\r\n\r\n                    <hr class=\"tw-h-px tw-bg-gray-300 tw-border-0\">\r\n\r\n                    ");

            bodyBuilder.OpenElement(62, "div");
            bodyBuilder.AddAttribute(63, "class", "tw-flex tw-space-x-3 tw-items-center tw-pl-1 tw-pb-3");
            // Value, ValueChanged and ValueExpression together form the binding that InputCheckbox
            // uses. ValueChanged writes the checkbox state back into AcceptedDelete, which
            // re-renders the footer.
            bodyBuilder.OpenComponent<InputCheckbox>(64);
            bodyBuilder.AddComponentParameter(65, "Value", AcceptedDelete);
            bodyBuilder.AddComponentParameter(66, "ValueChanged",
                EventCallback.Factory.Create<bool>(this, value => AcceptedDelete = value));
            bodyBuilder.AddComponentParameter(67, "ValueExpression", (Expression<Func<bool>>)(() => AcceptedDelete));
            bodyBuilder.CloseComponent();
            bodyBuilder.AddMarkupContent(68, "\r\n                        ");
            bodyBuilder.OpenElement(69, "div");
            bodyBuilder.AddContent(70, (string)L["Notebook.DeleteAnalysisConfirmText"]);
            bodyBuilder.CloseElement();
            bodyBuilder.CloseElement();

            bodyBuilder.CloseElement();
        }));
        builder.AddAttribute(71, "Footer", (RenderFragment)(footerBuilder =>
        {
            footerBuilder.OpenElement(72, "div");
            footerBuilder.AddAttribute(73, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

            footerBuilder.OpenComponent<SuperButton>(74);
            footerBuilder.AddComponentParameter(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnClose));
            footerBuilder.AddComponentParameter(76, "ButtonStyle", ButtonStyle.Outline);
            footerBuilder.AddComponentParameter(77, "ButtonClassColor", "danger");
            footerBuilder.AddAttribute(78, "ChildContent", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.AddContent(79, (string)L["Action.Cancel"]);
            }));
            footerBuilder.CloseComponent();

            footerBuilder.AddMarkupContent(80, "\r\n                ");

            footerBuilder.OpenComponent<SuperButton>(81);
            footerBuilder.AddComponentParameter(82, "Loading", DeletingAnalysis);
            // Deletion is possible only after the user ticks the confirmation checkbox.
            footerBuilder.AddComponentParameter(83, "Disabled", !AcceptedDelete);
            footerBuilder.AddComponentParameter(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnDelete));
            footerBuilder.AddAttribute(85, "ChildContent", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.AddContent(86, (string)L["Action.Confirm"]);
            }));
            footerBuilder.CloseComponent();

            footerBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }
}
