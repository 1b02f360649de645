/*
 * Keeps an app header's state in line with the item currently open in the studio. On
 * initialization it listens to the application state's item-loaded event and subscribes to three
 * session-bus events, and Dispose undoes both. Item loads rebuild the current dashboard or
 * notebook and a short internal link to it. Extraction-date events set the date shown for the open
 * item, and dataset-change events start a dataset update that reopens the item. Every handler ends
 * with one or more explicit re-renders through InvokeAsync, because these callbacks come from
 * outside Blazor's own event handling.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.Engine.Blocks;
using valdetor.Engine.Project;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.Helpers.TinyUrl;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Pages.ValdetorApps;

public partial class ValdetorAppHeader : ComponentBase, IDisposable
{
    [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }
    /// <summary>
    /// Holds the ids returned by SessionBus.Subscribe, so that Dispose can unsubscribe exactly
    /// these handlers.
    /// </summary>
    public List<Guid> SubscriptionIds { get; private set; } = new List<Guid>();
    [Inject] public required IStringLocalizer<SharedResources> L { get; set; }
    [Inject] public required NavigationManager Navigator { get; set; }
    [Inject] public required ISessionBus SessionBus { get; set; }
    [Inject] public required MessageService MessageService { get; set; }
    public DateTime? LastExtractionDateTime { get; private set; }
    public string Breadcrumb { get; private set; } = string.Empty;
    public bool ShowUpdateDataset { get; private set; }
    public List<Guid> DatasetsToUpdate { get; private set; } = new List<Guid>();
    public bool RefreshHeaderData { get; private set; }
    public bool DatasetUpdating { get; private set; }
    public ValdetorProject? CurrentProject { get { return _currentProject; } private set { _currentProject = value; } }
    public ValdetorDashboard? CurrentDashboard { get { return _currentDashboard; } private set { _currentDashboard = value; } }
    public ValdetorNotebook? CurrentNotebook { get { return _currentNotebook; } private set { _currentNotebook = value; } }
    public string? EntityUrl { get; private set; }

    protected override void OnInitialized()
    {
        ApplicationState.OnAppItemLoaded += ApplicationState_OnAppItemLoaded;
        // Each handler is wrapped in an async lambda, and the returned id is collected so that
        // Dispose can remove it later.
        var _subscriptionIds = new List<Guid>()
        {
            SessionBus.Subscribe<DashboardsLastDatasetExtractionEvent>(async x => await HandleDashboardsLastDatasetExtractionEvent(x)),
            SessionBus.Subscribe<AnalysisLastDatasetExtractionEvent>(async x => await HandleAnalysisLastDatasetExtractionEvent(x)),
            SessionBus.Subscribe<DatasetsHasChangesEvent>(async x => await HandleDatasetsHasChangesEvent(x))
        };
        SubscriptionIds = _subscriptionIds;
        // Builds the initial state here because OnAppItemLoaded only covers item loads that happen
        // after this subscription.
        Breadcrumb = GenerateBreadcrumb();
    }

    private async Task HandleAnalysisLastDatasetExtractionEvent(AnalysisLastDatasetExtractionEvent args)
    {
        // The date is kept only when the event is about the open notebook; otherwise it is
        // cleared. Unlike the dashboard handler, this one re-renders in both cases, even when the
        // date has not changed.
        if (ApplicationState?.CurrentAppItem?.EntityId == args.NotebookId)
        {
            LastExtractionDateTime = args.ExtractionDate;
        }
        else
        {
            LastExtractionDateTime = null;
        }
        await RefreshHeader();
    }

    private async Task HandleDatasetsHasChangesEvent(DatasetsHasChangesEvent args)
    {
        // Acts only when the event concerns the open item and the has-changes flag actually flips.
        // A flip in either direction stores the dataset ids and runs HandleUpdateDataset.
        if (ApplicationState?.CurrentAppItem?.EntityId == args.EntityId && ShowUpdateDataset != args.HasChanges)
        {
            DatasetsToUpdate = args.DatasetIds;
            ShowUpdateDataset = args.HasChanges;
            await HandleUpdateDataset();
        }
    }

    private async Task HandleDashboardsLastDatasetExtractionEvent(DashboardsLastDatasetExtractionEvent args)
    {
        if (ApplicationState?.CurrentAppItem?.EntityId == args.DashboardId)
        {
            // A repeated event with the same date causes no re-render. A non-matching dashboard id
            // clears the date without re-rendering.
            if (LastExtractionDateTime != args.ExtractionDate)
            {
                LastExtractionDateTime = args.ExtractionDate;
                await RefreshHeader();
            }
        }
        else
        {
            LastExtractionDateTime = null;
        }
    }

    private async Task RefreshHeader()
    {
        // Renders twice, first with RefreshHeaderData true and then false. The one-millisecond
        // delays yield between the flag changes so that each state gets its own render pass.
        RefreshHeaderData = true;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
        RefreshHeaderData = false;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    private async Task ApplicationState_OnAppItemLoaded()
    {
        Breadcrumb = GenerateBreadcrumb();
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    private void GoHome()
    {
        Navigator.NavigateTo("", true);
    }

    private ValdetorProject? _currentProject;
    private ValdetorDashboard? _currentDashboard;
    private ValdetorNotebook? _currentNotebook;

    /// <summary>
    /// Clears the notebook, the dashboard and the link, then sets whichever one the current item's
    /// entity type selects. _currentProject is not cleared, so it keeps its earlier value when no
    /// project is loaded. Any exception is logged and the result is an empty string.
    /// </summary>
    private string GenerateBreadcrumb()
    {
        try
        {
            _currentNotebook = null;
            _currentDashboard = null;
            EntityUrl = null;
            Dictionary<string, string> parameters = new Dictionary<string, string>();

            if (ApplicationState.HasProject())
            {
                _currentProject = ApplicationState.GetCurrentProject();
                if (ApplicationState.CurrentAppItem != null)
                {
                    if (ApplicationState.CurrentAppItem.EntityId.HasValue)
                    {
                        // Entity types other than Dashboard and Analysis match no case, so both
                        // entity fields and EntityUrl stay null.
                        switch ((EntityType)ApplicationState.CurrentAppItem.EntityType)
                        {
                            case EntityType.Dashboard:
                                _currentDashboard = _currentProject.FindDashboardById(ApplicationState.CurrentAppItem.EntityId.Value);
                                var dashboardParameters = new Dictionary<string, string>();
                                // If the dashboard is not found, interpolating the null id gives
                                // an empty dashboardId value rather than an exception.
                                dashboardParameters.Add("dashboardId", $"{_currentDashboard?.DashboardId}");
                                dashboardParameters.Add("tenantId", $"{ApplicationState?.GetCurrentTenantId()}");
                                parameters = dashboardParameters;
                                // The link points to the dashboard route under the app's base URI
                                // and carries the dashboard id and the tenant id as parameters.
                                EntityUrl = TinyUrlGenerator.GenerateInternalLink(Navigator.BaseUri, "dashboard", ETinyUrlSourceType.ExternalSource, parameters);
                                break;
                            case EntityType.Analysis:
                                _currentNotebook = _currentProject.FindNotebookById(ApplicationState.CurrentAppItem.EntityId.Value);
                                var analysisParameters = new Dictionary<string, string>();
                                analysisParameters.Add("analysisId", $"{_currentNotebook?.NotebookId}");
                                analysisParameters.Add("tenantId", $"{ApplicationState?.GetCurrentTenantId()}");
                                parameters = analysisParameters;
                                EntityUrl = TinyUrlGenerator.GenerateInternalLink(Navigator.BaseUri, "analysis", ETinyUrlSourceType.ExternalSource, parameters);
                                break;
                        }
                    }
                }
            }
            return string.Empty;
        }
        catch (Exception exception)
        {
            MessageService.LogError("Unable to generate breadcrumb", exception);
            return string.Empty;
        }
    }

    /// <summary>
    /// Returns the notebook name before the dashboard name. GenerateBreadcrumb sets at most one of
    /// the two, so in practice only one can apply.
    /// </summary>
    private string GetEntityName()
    {
        if (_currentNotebook != null)
        {
            return _currentNotebook.Name;
        }

        if (_currentDashboard != null)
        {
            return _currentDashboard.Name;
        }

        return string.Empty;
    }

    private void NavigateToEntity()
    {
        if (!string.IsNullOrWhiteSpace(EntityUrl))
        {
            // forceLoad true makes the browser do a full page load of the link instead of
            // client-side routing.
            Navigator.NavigateTo(EntityUrl, true);
        }
    }

    private async Task HandleUpdateDataset()
    {
        try
        {
            // Sets the busy flag and renders before the update is awaited, so the busy state can
            // be shown while the update runs.
            DatasetUpdating = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            await ApplicationState.UpdateDatasets(DatasetsToUpdate, true);

            if (ApplicationState.CurrentAppItem != null)
            {
                // Reopens the current item so that it loads again after its datasets have been
                // updated.
                await ApplicationState.NavigateToAppItem(ApplicationState.CurrentAppItem);
            }

            // State is reset only after a successful update. On failure, DatasetsToUpdate and
            // LastExtractionDateTime are left as they were.
            DatasetsToUpdate = new List<Guid>();
            ShowUpdateDataset = false;
            LastExtractionDateTime = null;
            DatasetUpdating = false;

            await RefreshHeader();
        }
        catch (Exception exception)
        {
            MessageService.LogError("Error updating dataset.", exception);
            DatasetUpdating = false;
            ShowUpdateDataset = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    public void Dispose()
    {
        ApplicationState.OnAppItemLoaded -= ApplicationState_OnAppItemLoaded;
        // The null-conditional call skips the loop when the list is null; each stored id is
        // unsubscribed from the bus.
        SubscriptionIds?.ForEach(x => SessionBus.Unsubscribe(x));
    }
}
