/*
 * Shows the enrichments that belong to the currently selected project and lets the user open one.
 * The render tree is built by hand: a header is always shown, followed by exactly one of four
 * states, which are no project, a loading spinner, a table of enrichments, or an empty-state
 * message. LoadEnrichments runs on initialization and whenever parameters are set. It reads the
 * project id from the cascaded application state and queries the database service, and
 * BuildRenderTree reads the Loading and Enrichments values it leaves behind to pick the state.
 * Clicking Open looks up the enrichment's first notebook and navigates there.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Shared.Resources;
using Serilog;

namespace valdetor.Studio.Shared.Pages.AIStudio.Sections.Data;

public class FeatureStoreSection : ComponentBase
{
    /// <summary>
    /// Used by both the column-header row and every data row so the four columns (name, created,
    /// modified, and a 100px action column) line up; adding a column means adding a matching cell
    /// to the header and to each row.
    /// </summary>
    private const string RowGridStyle = "grid-template-columns: 2fr 1fr 1fr 100px;";

    /// <summary>
    /// Supplied by an ancestor and may be null; every use goes through ?. so a missing state is
    /// handled the same way as having no project.
    /// </summary>
    [CascadingParameter]
    public ValdetorApplicationState ApplicationState { get; set; }

    [Inject]
    private IStringLocalizer<SharedResources> L { get; set; }

    [Inject]
    public required ValdetorDbService DbService { get; set; }

    [Inject]
    public required NavigationManager NavigationManager { get; set; }

    /// <summary>
    /// Null before the first load and after a failed load; the render treats null and a zero-length
    /// array the same way.
    /// </summary>
    private TblEnrichment[] Enrichments { get; set; }
    /// <summary>
    /// Starts true so the spinner is shown if a render happens while the first query is still
    /// awaiting; LoadEnrichments resets it to false straight away when there is no project.
    /// </summary>
    private bool Loading { get; set; } = true;

    /// <summary>
    /// Sequence numbers are fixed per source position, not per item: every row in the loop reuses
    /// 39 to 57, which is what Blazor's diffing expects inside loops. Rows carry no key, so they
    /// are matched by position when the list changes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-p-6");

        // Header
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-4 tw-mb-6");
        builder.AddMarkupContent(4, "<div class=\"tw-w-12 tw-h-12 tw-rounded-lg tw-bg-primary/10 tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-cubes tw-text-xl tw-text-primary\"></i></div>\r\n        ");
        builder.OpenElement(5, "div");
        builder.OpenElement(6, "h2");
        builder.AddAttribute(7, "class", "tw-text-xl tw-font-semibold tw-text-headertext");
        builder.AddContent(8, L["AIStudio.FeatureStore.Title"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(9, "\r\n            ");
        builder.OpenElement(10, "p");
        builder.AddAttribute(11, "class", "tw-text-sm tw-text-bodytext tw-mt-1");
        builder.AddContent(12, L["AIStudio.FeatureStore.Description"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // A null ApplicationState gives null, which ?? turns into false, so it falls to the
        // no-project branch at the end.
        if (ApplicationState?.HasProject() ?? false)
        {
            if (Loading)
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "tw-flex-1 tw-flex tw-items-center tw-justify-center");
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "tw-flex tw-flex-col tw-items-center tw-gap-3");
                builder.AddMarkupContent(17, "<div class=\"tw-animate-spin tw-w-8 tw-h-8 tw-border-4 tw-border-primary tw-border-t-transparent tw-rounded-full\"></div>\r\n                    ");
                builder.OpenElement(18, "span");
                builder.AddAttribute(19, "class", "tw-text-bodytext");
                builder.AddContent(20, L["AIStudio.FeatureStore.LoadingEnrichments"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (Enrichments != null && Enrichments.Length != 0)
            {
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "tw-flex-1 tw-overflow-auto");
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "tw-bg-containerwrapper-alternate tw-rounded-lg tw-shadow-inner tw-p-3");
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "tw-bg-background tw-rounded-lg tw-divide-y tw-divide-headertext/10");

                // Column headers
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "tw-grid tw-gap-3 tw-py-3 tw-px-6 tw-font-bold tw-text-sm tw-text-headertext");
                builder.AddAttribute(29, "style", RowGridStyle);
                builder.OpenElement(30, "div");
                builder.AddContent(31, L["AIStudio.FeatureStore.EnrichmentName"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(32, "\r\n                            ");
                builder.OpenElement(33, "div");
                builder.AddContent(34, L["Label.DateCreated"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(35, "\r\n                            ");
                builder.OpenElement(36, "div");
                builder.AddContent(37, L["Label.DateModified"].Value);
                builder.CloseElement();
                // The empty fourth header cell holds the 100px action column open so the header
                // stays aligned with the Open buttons below.
                builder.AddMarkupContent(38, "\r\n                            <div></div>");
                builder.CloseElement();

                foreach (var enrichment in Enrichments)
                {
                    builder.OpenElement(39, "div");
                    builder.AddAttribute(40, "class", "tw-grid tw-gap-3 tw-items-center tw-py-3 tw-px-6 tw-text-sm tw-text-bodytext hover:tw-bg-containerwrapper-alternate/50 tw-transition-colors");
                    builder.AddAttribute(41, "style", RowGridStyle);

                    builder.OpenElement(42, "div");
                    builder.AddAttribute(43, "class", "tw-font-medium");
                    builder.AddContent(44, enrichment.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(45, "\r\n                                ");

                    builder.OpenElement(46, "div");
                    // Converted to the local time of the process running the component, then
                    // formatted with "g", the current culture's short date plus short time.
                    builder.AddContent(47, enrichment.DateCreated.ToLocalTime().ToString("g"));
                    builder.CloseElement();
                    builder.AddMarkupContent(48, "\r\n                                ");

                    builder.OpenElement(49, "div");
                    // DateModified is nullable; when it is null the ?. chain gives null and the
                    // cell renders empty.
                    builder.AddContent(50, enrichment.DateModified?.ToLocalTime().ToString("g"));
                    builder.CloseElement();
                    builder.AddMarkupContent(51, "\r\n                                ");

                    builder.OpenElement(52, "div");
                    builder.AddAttribute(53, "class", "tw-flex tw-gap-2");
                    builder.OpenElement(54, "button");
                    // The lambda captures the foreach variable, which C# scopes to each iteration,
                    // so each button opens its own row's enrichment. Creating the callback with
                    // this as receiver makes the component re-render after the handler runs.
                    builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToEnrichment(enrichment)));
                    builder.AddAttribute(56, "class", "tw-px-3 tw-py-1 tw-text-xs tw-bg-primary tw-text-white tw-rounded hover:tw-bg-primary/90 tw-transition-colors");
                    builder.AddContent(57, L["AIStudio.FeatureStore.Open"].Value);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(58, "div");
                builder.AddAttribute(59, "class", "tw-flex-1 tw-flex tw-items-center tw-justify-center");
                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "tw-text-center tw-text-bodytext");
                builder.AddMarkupContent(62, "<i class=\"fas fa-cubes tw-text-4xl tw-text-headertext-inactive tw-mb-4\"></i>\r\n                    ");
                builder.OpenElement(63, "p");
                builder.AddAttribute(64, "class", "tw-text-lg");
                builder.AddContent(65, L["AIStudio.FeatureStore.NoEnrichments"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(66, "\r\n                    ");
                builder.OpenElement(67, "p");
                builder.AddAttribute(68, "class", "tw-text-sm tw-text-headertext-inactive tw-mt-2");
                builder.AddContent(69, L["AIStudio.FeatureStore.NoEnrichmentsHint"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "tw-flex-1 tw-flex tw-items-center tw-justify-center");
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "tw-text-center tw-text-bodytext");
            builder.AddMarkupContent(74, "<i class=\"fas fa-folder-open tw-text-4xl tw-text-headertext-inactive tw-mb-4\"></i>\r\n                ");
            builder.OpenElement(75, "p");
            builder.AddAttribute(76, "class", "tw-text-lg");
            builder.AddContent(77, L["AIStudio.FeatureStore.NoProject"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(78, "\r\n                ");
            builder.OpenElement(79, "p");
            builder.AddAttribute(80, "class", "tw-text-sm tw-text-headertext-inactive");
            builder.AddContent(81, L["AIStudio.FeatureStore.NoProjectHint"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// On first appearance Blazor calls OnInitializedAsync and then OnParametersSetAsync, so both
    /// load calls run in turn.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadEnrichments();
    }

    /// <summary>
    /// Runs again whenever the parent re-supplies parameters, including the cascaded state, so a
    /// change of project reloads the list.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await LoadEnrichments();
    }

    private async Task LoadEnrichments()
    {
        // != true covers both a null state and HasProject returning false; leaving Loading true
        // here would keep the spinner on forever.
        if (ApplicationState?.HasProject() != true)
        {
            Loading = false;
            return;
        }

        try
        {
            // Set before the await so any render during the query shows the spinner; the previous
            // Enrichments array stays in place until the new result replaces it.
            Loading = true;

            // Only reached when HasProject returned true, so ApplicationState is known to be
            // non-null here.
            var projectId = ApplicationState.GetCurrentProjectId();

            Enrichments = await DbService.Database.Enrichments
                .GetEnrichmentsForProjectAsync(projectId);

            Loading = false;
        }
        catch
        {
            // Any failure ends loading and clears the list, so the view shows the empty-state
            // message instead of a stuck spinner or stale rows.
            Loading = false;
            Enrichments = null;
        }
    }

    /// <summary>
    /// Fetches the enrichment's notebooks in their stored order and navigates to the first one,
    /// using a relative URI that NavigationManager resolves against the app's base URI. If the
    /// enrichment has no notebooks, nothing happens.
    /// </summary>
    private void NavigateToEnrichment(TblEnrichment enrichment)
    {
        try
        {
            var notebooks = DbService.Database.EnrichmentNotebooks
                .GetAllEnrichmentNotebooksInOrder(enrichment.EnrichmentId);
            var firstNotebook = notebooks.FirstOrDefault();
            if (firstNotebook != null)
            {
                NavigationManager.NavigateTo($"enrichment/{firstNotebook.EnrichmentNotebookId}");
            }
        }
        catch (JSDisconnectedException ex)
        {
            // Thrown when the JavaScript interop connection is gone during navigation, so it is
            // logged as a warning with the enrichment id rather than as an error.
            Log.Warning(ex, "JS disconnected while navigating to enrichment {EnrichmentId}", enrichment.EnrichmentId);
        }
        catch (TaskCanceledException ex)
        {
            Log.Warning(ex, "Navigation canceled to enrichment {EnrichmentId}", enrichment.EnrichmentId);
        }
        catch (Exception ex)
        {
            // Any other failure, including the database lookup, is logged as an error. The user
            // sees no message and stays on the list.
            Log.Error(ex, "NavigateToEnrichment failed for enrichment {EnrichmentId}", enrichment.EnrichmentId);
        }
    }
}
