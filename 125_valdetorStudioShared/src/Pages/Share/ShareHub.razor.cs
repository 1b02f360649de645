/*
 * Turns a shared link into navigation inside the app. On first render it reads the link settings
 * from a stored tiny-URL record found by the TinyId query value, or from the current raw URL when
 * that value is absent. It then checks that the user may use the link's tenant, switching tenant
 * if needed, and dispatches on the link type to a handler. Most handlers check the ids they need,
 * find the owning project, load it through LoadProject's permission check, record the entity on
 * the action-log item, then navigate or publish a session-bus event. LinkParameters and
 * ActionItems are set at the start of OnAfterRenderAsync and read by every handler; failures go
 * through HandleException.
 */
namespace valdetor.Studio.Shared.Pages.Share;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using global::valdetor.Actions;
using global::valdetor.Api.Client;
using global::valdetor.ComponentBus;
using global::valdetor.DatabaseRepository;
using global::valdetor.DatabaseRepository.Models;
using global::valdetor.Engine.Blocks;
using global::valdetor.Shared;
using global::valdetor.Shared.Events;
using global::valdetor.Shared.Services;
using global::valdetor.Studio.ApplicationState;
using global::valdetor.Studio.Helpers.TinyUrl;
using global::valdetor.Studio.Shared.Components;
using global::valdetor.Studio.Shared.Layout;
using global::valdetor.Studio.Shared.Resources;
using global::valdetor.Studio.Types;
using global::valdetor.SuperLogging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

[Authorize(Policy = "LoggedInPolicy")]
[Route("/share")]
[Route("/navigate")]   // Alternative URL for dashboard "Open" links that navigate to studio
[Layout(typeof(BlankLayout))]
public partial class ShareHub : ComponentBase {
    /// <summary>
    /// Cascaded application state shared by every handler: it loads tenants and projects, answers
    /// current-tenant and current-project queries, and carries the IsSharedLinkUrl flag that is
    /// cleared when link handling ends.
    /// </summary>
    [CascadingParameter]
    [NotNull]
    public required ValdetorApplicationState ApplicationState { get; set; }

    [Inject]
    [NotNull]
    public required ActionLogScopedService ActionLogScoped { get; set; }

    [Inject]
    [NotNull]
    public required NavigationManager Navigator { get; set; }

    /// <summary>
    /// Bus used to publish dialog-opening events after navigation, for the alerts, recommendations
    /// and case links.
    /// </summary>
    [Inject]
    [NotNull]
    public required ISessionBus SessionBus { get; set; }

    [Inject]
    [NotNull]
    public required ValdetorDbService DbService { get; set; }

    [Inject]
    [NotNull]
    public required MessageService MessageService { get; set; }

    [Inject]
    [NotNull]
    public required ILogger<ShareHub> Log { get; set; }

    [Inject]
    [NotNull]
    public required IStringLocalizer<SharedResources> L { get; set; }

    /// <summary>
    /// Bound from the query string; when the query has no TinyId it stays Guid.Empty, which selects
    /// the raw-URL parsing path.
    /// </summary>
    [Parameter, SupplyParameterFromQuery]
    public Guid TinyId { get; set; }

    /// <summary>
    /// Read from the "type" query key; used only as the entity type of the action-log entry and in
    /// the error log, not to choose a handler.
    /// </summary>
    [Parameter, SupplyParameterFromQuery(Name = "type")]
    public string? EntityType { get; set; }

    /// <summary>
    /// Parsed link settings, set once per first render and read by every handler; each handler
    /// re-checks it for null before use.
    /// </summary>
    private TinyUrlSettings? LinkParameters { get; set; }

    /// <summary>
    /// Null until OnAfterRenderAsync starts the log action, so HandleException checks it before
    /// recording an error outcome.
    /// </summary>
    public ActionLogItems ActionItems { get; private set; } = null!;

    /// <summary>
    /// True only while UserHasTenantPermission is switching tenant; the StateHasChanged calls
    /// around that switch re-render the component with each value.
    /// </summary>
    public bool ChangingTenants { get; private set; } = false;

    /// <summary>
    /// Runs the whole flow once, on the first render only; later renders, including those forced by
    /// StateHasChanged during a tenant switch, do nothing here.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender) {
        if (firstRender) {
            // Starts the action-log entry first, so every later outcome (success, not-success,
            // error) is recorded against this one item.
            ActionItems = ActionLogScoped.StartLogAction("LinkNavigation", "", EntityType);

            try {
                // Resolve TinyId to rawUrl
                if (TinyId != Guid.Empty) {
                    // A non-empty TinyId is looked up in the database; a missing record logs a
                    // warning and stops at notfound without recording an outcome.
                    var tinyUrlRecord = await DbService.Database.TinyUrls.GetTinyUrlAsync(TinyId);
                    if (object.ReferenceEquals(tinyUrlRecord, null)) {
                        Log.LogWarning("TinyUrl not found: {TinyId}", TinyId);
                        Navigator.NavigateTo("notfound", false);
                        return;
                    }

                    // Rebuilds the link settings from the stored record.
                    LinkParameters = TinyUrlGenerator.GetParameterFromTinyUrl(tinyUrlRecord);
                }
                else {
                    // Backwards compatibility - no tinyId, read the parameters from the raw url
                    LinkParameters = TinyUrlGenerator.GetParameterFromRawUrl(new Uri(Navigator.Uri));
                }

                // If no settings were produced, HandleUnauthorized runs; its own null check then
                // throws and its catch sends the user to notfound.
                if (object.ReferenceEquals(LinkParameters, null)) {
                    HandleUnauthorized();
                }

                // On null settings this throws into the outer catch below, so the flow ends in
                // HandleException rather than reaching the tenant check.
                ArgumentNullException.ThrowIfNull(LinkParameters, nameof(LinkParameters));
                ArgumentNullException.ThrowIfNull(ActionItems, nameof(ActionItems));
                // SourceTag from the link is stored as activity details on the log entry before
                // any handler runs.
                ActionItems.ActivityDetails = LinkParameters.SourceTag;

                // The tenant check comes before dispatch so every handler works in the link's
                // tenant; it may switch the current tenant as a side effect.
                if (!await UserHasTenantPermission()) {
                    HandleUnauthorized();
                    return;
                }

                if (LinkParameters is not null) {
                    // Matching is case-insensitive through ToLower, so "Dashboard" and "dashboard"
                    // reach the same handler; "analysis" and "notebook" share one handler, and any
                    // other type is treated as unauthorized.
                    switch (LinkParameters.Type.ToLower()) {
                        case "screenshot":
                            HandleScreenShot();
                            break;
                        case "redirect":
                            await HandleRedirectUrl();
                            break;
                        case "block":
                            await HandleBlockLink();
                            break;
                        case "dashboard":
                            await HandleDashboardLink();
                            break;
                        case "analysis":
                        case "notebook":
                            await HandleAnalysisLink();
                            break;
                        case "recommendations":
                            await HandleRecommendationsLink();
                            break;
                        case "alerts":
                            await HandleAlertsLink();
                            break;
                        case "case":
                            await HandleCaseViewLink();
                            break;
                        case "enrichment":
                            await HandleEnrichmentNotebookLink();
                            break;
                        case "tenant":
                            await HandleTenantLink();
                            break;
                        case "projects":
                            await HandleProjectsLink();
                            break;
                        case "apps":
                            await HandleAppsLink();
                            break;
                        case "investigations":
                            await HandleInvestigationsLink();
                            break;
                        case "datasets":
                            await HandleDatasetsLink();
                            break;
                        case "actions":
                            await HandleActionsLink();
                            break;
                        case "bpmn":
                            await HandleBpmnLink();
                            break;
                        default:
                            HandleUnauthorized();
                            break;
                    }
                }

                // Reached after any handler returns, including handlers that only navigated to
                // notfound, so success is recorded whenever no exception escapes here.
                ApplicationState.IsSharedLinkUrl = false;
                ActionLogScoped.OutcomeSuccess(ActionItems);
            } catch (Exception ex) {
                // Handlers catch their own exceptions, so this mainly sees failures from the
                // tiny-URL lookup, parsing and the null checks above.
                HandleException(ex);
            }
        }
    }


    /// <summary>
    /// Records the tenant as the entity and goes to the projects page; with an empty TenantId
    /// nothing is recorded and no navigation happens.
    /// </summary>
    private async Task HandleTenantLink() {
        try {
            ArgumentNullException.ThrowIfNull(LinkParameters, nameof(LinkParameters));
            ArgumentNullException.ThrowIfNull(ActionItems, nameof(ActionItems));

            if (LinkParameters.TenantId != Guid.Empty) {
                ActionItems.EntityId = LinkParameters.TenantId;
                Navigator.NavigateTo("projects", false);
            }
        } catch (Exception ex) {
            HandleException(ex);
        }
    }


    /// <summary>
    /// Loads the link's tenant again and opens the projects page with the tenant id in the query;
    /// an empty TenantId goes to notfound.
    /// </summary>
    private async Task HandleProjectsLink() {
        try {
            ArgumentNullException.ThrowIfNull(LinkParameters, nameof(LinkParameters));
            ArgumentNullException.ThrowIfNull(ActionItems, nameof(ActionItems));

            if (LinkParameters.TenantId != Guid.Empty) {
                ActionItems.EntityId = LinkParameters.TenantId;
                ActionItems.EntityName = "projects";
                await ApplicationState.LoadTenant(LinkParameters.TenantId);
                Navigator.NavigateTo($"projects?tenantId={LinkParameters.TenantId}", false);
            } else {
                Navigator.NavigateTo("notfound", false);
            }
        } catch (Exception ex) {
            HandleException(ex);
        }
    }


    /// <summary>
    /// Same flow as the projects link, but opens the apps page.
    /// </summary>
    private async Task HandleAppsLink() {
        try {
            ArgumentNullException.ThrowIfNull(LinkParameters, nameof(LinkParameters));
            ArgumentNullException.ThrowIfNull(ActionItems, nameof(ActionItems));

            if (LinkParameters.TenantId != Guid.Empty) {
                ActionItems.EntityId = LinkParameters.TenantId;
                ActionItems.EntityName = "apps";
                await ApplicationState.LoadTenant(LinkParameters.TenantId);
                Navigator.NavigateTo($"apps?tenantId={LinkParameters.TenantId}", false);
            } else {
                Navigator.NavigateTo("notfound", false);
            }
        } catch (Exception ex) {
            HandleException(ex);
        }
    }


    /// <summary>
    /// Finds the project by id, loads it through LoadProject, and opens its investigations page,
    /// for example "investigations?projectId=&lt;id&gt;".
    /// </summary>
    private async Task HandleInvestigationsLink() {
        try {
            ArgumentNullException.ThrowIfNull(LinkParameters, nameof(LinkParameters));
            ArgumentNullException.ThrowIfNull(ActionItems, nameof(ActionItems));

            if (LinkParameters.ProjectId != Guid.Empty) {
                var project = DbService.Database.Projects.GetById(LinkParameters.ProjectId);
                if (project == null) {
                    Log.LogWarning("Project not found for shared investigations link. ProjectId: {ProjectId}", LinkParameters.ProjectId);
                    Navigator.NavigateTo("notfound", false);
                    return;
                }

                // If LoadProject refuses, it has already navigated to unauthorized and control
                // falls through to the notfound navigation below.
                if (await LoadProject(project)) {
                    ActionItems.EntityId = LinkParameters.ProjectId;
                    ActionItems.EntityName = "investigations";
                    Navigator.NavigateTo($"investigations?projectId={LinkParameters.ProjectId}", false);
                    return;
                }
            }

            // Reached for an empty ProjectId or when LoadProject returns false.
            Navigator.NavigateTo("notfound", false);
        } catch (Exception ex) {
            HandleException(ex);
        }
    }

    /// <summary>
    /// Same project-load pattern as investigations, but the target page route is manage-datasets
    /// while the logged entity name stays "datasets".
    /// </summary>
    private async Task HandleDatasetsLink() {
        try {
            ArgumentNullException.ThrowIfNull(LinkParameters, nameof(LinkParameters));
            ArgumentNullException.ThrowIfNull(ActionItems, nameof(ActionItems));

            if (LinkParameters.ProjectId != Guid.Empty) {
                var project = DbService.Database.Projects.GetById(LinkParameters.ProjectId);
                if (project == null) {
                    Log.LogWarning("Project not found for shared datasets link. ProjectId: {ProjectId}", LinkParameters.ProjectId);
                    Navigator.NavigateTo("notfound", false);
                    return;
                }

                if (await LoadProject(project)) {
                    ActionItems.EntityId = LinkParameters.ProjectId;
                    ActionItems.EntityName = "datasets";
                    Navigator.NavigateTo($"manage-datasets?projectId={LinkParameters.ProjectId}", false);
                    return;
                }
            }

            Navigator.NavigateTo("notfound", false);
        } catch (Exception ex) {
            HandleException(ex);
        }
    }


    /// <summary>
    /// Same project-load pattern, opening the project's actions page.
    /// </summary>
    private async Task HandleActionsLink() {
        try {
            ArgumentNullException.ThrowIfNull(LinkParameters, nameof(LinkParameters));
            ArgumentNullException.ThrowIfNull(ActionItems, nameof(ActionItems));

            if (LinkParameters.ProjectId != Guid.Empty) {
                var project = DbService.Database.Projects.GetById(LinkParameters.ProjectId);
                if (project == null) {
                    Log.LogWarning("Project not found for shared actions link. ProjectId: {ProjectId}", LinkParameters.ProjectId);
                    Navigator.NavigateTo("notfound", false);
                    return;
                }

                if (await LoadProject(project)) {
                    ActionItems.EntityId = LinkParameters.ProjectId;
                    ActionItems.EntityName = "actions";
                    Navigator.NavigateTo($"actions?projectId={LinkParameters.ProjectId}", false);
                    return;
                }
            }

            Navigator.NavigateTo("notfound", false);
        } catch (Exception ex) {
            HandleException(ex);
        }
    }

    /// <summary>
    /// Same project-load pattern, opening the BPMN editor page; the logged entity name matches the
    /// route.
    /// </summary>
    private async Task HandleBpmnLink() {
        try {
            ArgumentNullException.ThrowIfNull(LinkParameters, nameof(LinkParameters));
            ArgumentNullException.ThrowIfNull(ActionItems, nameof(ActionItems));

            if (LinkParameters.ProjectId != Guid.Empty) {
                var project = DbService.Database.Projects.GetById(LinkParameters.ProjectId);
                if (project == null) {
                    Log.LogWarning("Project not found for shared BPMN link. ProjectId: {ProjectId}", LinkParameters.ProjectId);
                    Navigator.NavigateTo("notfound", false);
                    return;
                }

                if (await LoadProject(project)) {
                    ActionItems.EntityId = LinkParameters.ProjectId;
                    ActionItems.EntityName = "bpmn-editor-v2";
                    Navigator.NavigateTo($"bpmn-editor-v2?projectId={LinkParameters.ProjectId}", false);
                    return;
                }
            }

            Navigator.NavigateTo("notfound", false);
        } catch (Exception ex) {
            HandleException(ex);
        }
    }

    /// <summary>
    /// Synchronous: it needs no project load, only a check that the screenshot URL stays inside the
    /// app.
    /// </summary>
    private void HandleScreenShot() {
        try {
            ArgumentNullException.ThrowIfNull(LinkParameters, nameof(LinkParameters));
            ArgumentNullException.ThrowIfNull(ActionItems, nameof(ActionItems));

            // An empty or missing screenshot URL sends the user to the app root instead of
            // notfound.
            if (!string.IsNullOrEmpty(LinkParameters.ScreenShotUrl)) {
                // Any target that resolves outside the app base URI is refused and logged.
                if (!IsWithinBaseUri(LinkParameters.ScreenShotUrl)) {
                    Log.LogWarning("Screenshot link target is outside the application: {Url}", LinkParameters.ScreenShotUrl);
                    Navigator.NavigateTo("notfound", false);
                    return;
                }

                ActionItems.EntityId = null;
                ActionItems.EntityName = "screenshot";
                Navigator.NavigateTo(LinkParameters.ScreenShotUrl, false);
            } else {
                Navigator.NavigateTo("", false);
            }
        } catch (Exception ex) {
            HandleException(ex);
        }
    }

    /// <summary>
    /// Loads the link's project first, then navigates to the stored redirect URL once it is checked
    /// to be inside the app.
    /// </summary>
    private async Task HandleRedirectUrl() {
        try {
            ArgumentNullException.ThrowIfNull(LinkParameters, nameof(LinkParameters));
            ArgumentNullException.ThrowIfNull(ActionItems, nameof(ActionItems));

            // ProjectId is used without an empty check here; a lookup that finds nothing is logged
            // and goes to notfound.
            var project = DbService.Database.Projects.GetById(LinkParameters.ProjectId);
            if (project == null) {
                Log.LogWarning("Project not found for shared redirect link. ProjectId: {ProjectId}", LinkParameters.ProjectId);
                Navigator.NavigateTo("notfound", false);
                return;
            }

            if (await LoadProject(project)) {
                if (!string.IsNullOrEmpty(LinkParameters.RedirectUrl)) {
                    if (!IsWithinBaseUri(LinkParameters.RedirectUrl)) {
                        Log.LogWarning("Redirect link target is outside the application: {Url}", LinkParameters.RedirectUrl);
                        Navigator.NavigateTo("notfound", false);
                        return;
                    }

                    ActionItems.EntityId = null;
                    ActionItems.EntityName = "redirect";
                    Navigator.NavigateTo($"{LinkParameters.RedirectUrl}", false);
                } else {
                    // A project link without a redirect URL ends on the app root after the project
                    // has loaded.
                    Navigator.NavigateTo("", false);
                }
            }
        } catch (Exception ex) {
            HandleException(ex);
        }
    }

    /// <summary>
    /// The dashboard id alone is enough: the owning project is found from it, loaded, and then the
    /// dashboard is looked up inside that project.
    /// </summary>
    private async Task HandleDashboardLink() {
        try {
            ArgumentNullException.ThrowIfNull(LinkParameters, nameof(LinkParameters));
            ArgumentNullException.ThrowIfNull(ActionItems, nameof(ActionItems));

            if (LinkParameters.DashboardId != Guid.Empty) {
                // The entity id is recorded before the lookup, so a missing dashboard still logs
                // which id was tried.
                ActionItems.EntityId = LinkParameters.DashboardId;
                var project = DbService.Database.Projects.FindByDashboard(LinkParameters.DashboardId);
                if (project == null) {
                    Log.LogWarning("Dashboard not found for shared link. DashboardId: {DashboardId}", LinkParameters.DashboardId);
                    Navigator.NavigateTo("notfound", false);
                    return;
                }

                if (await LoadProject(project)) {
                    var dashboard = ApplicationState.GetCurrentProject().FindDashboardById(LinkParameters.DashboardId);
                    var url = Navigator.BaseUri + $"notfound?shared=true";
                    if (!object.ReferenceEquals(dashboard, null)) {
                        ActionItems.EntityName = dashboard.Name;
                        url = Navigator.BaseUri + $"dashboards/{LinkParameters.DashboardId}?shared=true";
                    }

                    Navigator.NavigateTo(url, false);
                }
            } else {
                Navigator.NavigateTo("notfound", false);
            }
        } catch (Exception ex) {
            HandleException(ex);
        }
    }


    /// <summary>
    /// Loads the tenant, opens dashboards, then publishes the alert-dialog toggle; no ids beyond
    /// the tenant are recorded on the log entry.
    /// </summary>
    private async Task HandleAlertsLink() {
        try {
            ArgumentNullException.ThrowIfNull(LinkParameters, nameof(LinkParameters));
            ArgumentNullException.ThrowIfNull(ActionItems, nameof(ActionItems));

            await ApplicationState.LoadTenant(LinkParameters.TenantId);
            Navigator.NavigateTo("dashboards", false);
            // The event is published one second after navigation, so it reaches whatever has
            // subscribed to the bus by then.
            await Task.Delay(1000);
            SessionBus?.Publish(new ToggleAlertDialogEvent());
        } catch (Exception ex) {
            HandleException(ex);
        }
    }

    /// <summary>
    /// Same pattern as the alerts link but with a 100 ms delay and the recommendations dialog
    /// event.
    /// </summary>
    private async Task HandleRecommendationsLink() {
        try {
            ArgumentNullException.ThrowIfNull(LinkParameters, nameof(LinkParameters));
            ArgumentNullException.ThrowIfNull(ActionItems, nameof(ActionItems));

            await ApplicationState.LoadTenant(LinkParameters.TenantId);
            Navigator.NavigateTo("dashboards", false);
            await Task.Delay(100);
            SessionBus?.Publish(new ToggleRecommendationsDialogEvent());
        } catch (Exception ex) {
            HandleException(ex);
        }
    }

    /// <summary>
    /// Finds the project that owns the analysis, loads it, and opens the analysis page in shared
    /// mode.
    /// </summary>
    private async Task HandleAnalysisLink() {
        try {
            ArgumentNullException.ThrowIfNull(LinkParameters, nameof(LinkParameters));
            ArgumentNullException.ThrowIfNull(ActionItems, nameof(ActionItems));

            if (LinkParameters.AnalysisId != Guid.Empty) {
                var project = DbService.Database.Projects.FindByAnalysis(LinkParameters.AnalysisId);
                if (project == null) {
                    Log.LogWarning("Analysis not found for shared link. AnalysisId: {AnalysisId}", LinkParameters.AnalysisId);
                    Navigator.NavigateTo("notfound", false);
                    return;
                }

                if (await LoadProject(project)) {
                    ActionItems.EntityId = LinkParameters.AnalysisId;
                    // The entity name is null when the loaded project has no notebook with this
                    // id; the navigation below still happens.
                    ActionItems.EntityName = ApplicationState.GetCurrentProject().FindNotebookById(LinkParameters.AnalysisId)?.Name;
                    var url = $"{Navigator.BaseUri}analysis/{LinkParameters.AnalysisId}?shared=true";

                    // Add tab parameter if specified in the shared link
                    if (!string.IsNullOrWhiteSpace(LinkParameters.Tab)) {
                        // The tab is appended unencoded after shared=true, for example
                        // "analysis/a?shared=true&tab=Results"; with no tab the URL ends at
                        // shared=true.
                        url += $"&tab={LinkParameters.Tab}";
                    }

                    Navigator.NavigateTo(url, false);
                }
            } else {
                Navigator.NavigateTo("notfound", false);
            }
        } catch (Exception ex) {
            HandleException(ex);
        }
    }


    /// <summary>
    /// Accepts either a notebook id or an enrichment id and needs both a notebook id and an owning
    /// project before navigating.
    /// </summary>
    private async Task HandleEnrichmentNotebookLink() {
        try {
            ArgumentNullException.ThrowIfNull(LinkParameters, nameof(LinkParameters));
            ArgumentNullException.ThrowIfNull(ActionItems, nameof(ActionItems));

            // Support both modern (EnrichmentNotebookId) and legacy (EnrichmentId) link formats
            var notebookIdToNavigate = Guid.Empty;
            // Stays null if neither id is set, so the notebook check below ends the flow first.
            TblProject? project = null;

            if (LinkParameters.EnrichmentNotebookId != Guid.Empty) {
                // Modern format: shared link provides the notebook ID directly
                notebookIdToNavigate = LinkParameters.EnrichmentNotebookId;
                // In this branch the project lookup may return null; that case is caught by the
                // project check further down.
                project = DbService.Database.Projects.FindByEnrichmentNotebook(notebookIdToNavigate);
                Log.LogInformation("Enrichment navigation using EnrichmentNotebookId: {NotebookId}", notebookIdToNavigate);
            }
            else if (LinkParameters.EnrichmentId != Guid.Empty) {
                // Legacy format: shared link provides enrichment ID (from old throttling cards)
                // Resolve to the first (main) notebook in this enrichment
                project = DbService.Database.Projects.GetProjectFromEnrichment(LinkParameters.EnrichmentId);
                if (project != null) {
                    // In the legacy branch the first notebook in the returned order is used; a
                    // null or empty list leaves the notebook id empty.
                    var notebooks = DbService.Database.EnrichmentNotebooks.GetAllEnrichmentNotebooksInOrder(LinkParameters.EnrichmentId);
                    var firstNotebook = notebooks?.FirstOrDefault();
                    if (firstNotebook != null) {
                        notebookIdToNavigate = firstNotebook.EnrichmentNotebookId;
                        Log.LogInformation("Enrichment navigation resolved EnrichmentId {EnrichmentId} to NotebookId {NotebookId}",
                            LinkParameters.EnrichmentId, notebookIdToNavigate);
                    }
                    else {
                        Log.LogWarning("Enrichment {EnrichmentId} has no notebooks", LinkParameters.EnrichmentId);
                    }
                }
            }

            // Checked before the project so that a link with neither id, or an enrichment without
            // notebooks, logs this message.
            if (notebookIdToNavigate == Guid.Empty) {
                Log.LogWarning("Could not resolve enrichment notebook ID from parameters");
                Navigator.NavigateTo("notfound", false);
                return;
            }

            if (project == null) {
                Log.LogWarning("Could not find project for enrichment notebook {NotebookId}", notebookIdToNavigate);
                Navigator.NavigateTo("notfound", false);
                return;
            }

            // No entity name is recorded for enrichment links, only the notebook id.
            if (await LoadProject(project)) {
                ActionItems.EntityId = notebookIdToNavigate;
                // Navigate to standalone enrichment notebook viewer
                var url = $"{Navigator.BaseUri}enrichment/{notebookIdToNavigate}?shared=true";
                Navigator.NavigateTo(url, false);
            }
        } catch (Exception ex) {
            HandleException(ex);
        }
    }


    /// <summary>
    /// Needs both a case id and an investigation id; the project comes from the investigation, and
    /// the case itself opens in a dialog, not a page.
    /// </summary>
    private async Task HandleCaseViewLink() {
        try {
            ArgumentNullException.ThrowIfNull(LinkParameters, nameof(LinkParameters));
            ArgumentNullException.ThrowIfNull(ActionItems, nameof(ActionItems));

            if (!string.IsNullOrEmpty(LinkParameters.CaseId) && LinkParameters.InvestigationId != Guid.Empty) {
                var project = DbService.Database.Projects.FindByInvestigation(LinkParameters.InvestigationId);

                if (project == null) {
                    Log.LogWarning("Investigation not found for shared case link. InvestigationId: {InvestigationId}, CaseId: {CaseId}",
                        LinkParameters.InvestigationId, LinkParameters.CaseId);
                    Navigator.NavigateTo("notfound", false);
                    return;
                }

                if (await LoadProject(project)) {
                    // Wait for analyses to load into ApplicationState
                    await ApplicationState.NavigateToBestPage();
                    await Task.Delay(100);

                    // Use the event bus to open the dialog
                    SessionBus.Publish(new OpenCaseViewDialogEvent(){
                        CaseId = LinkParameters.CaseId,
                        InvestigationId = LinkParameters.InvestigationId,
                        FromSharedLink  = true
                    });
                }
            } else {
                Navigator.NavigateTo("notfound", false);
            }
        } catch (Exception ex) {
            HandleException(ex);
        }
    }


    /// <summary>
    /// Needs both a block id and an analysis id; the project comes from the analysis and the block
    /// URL nests the block under it.
    /// </summary>
    private async Task HandleBlockLink() {
        try {
            ArgumentNullException.ThrowIfNull(LinkParameters, nameof(LinkParameters));
            ArgumentNullException.ThrowIfNull(ActionItems, nameof(ActionItems));

            if (LinkParameters.BlockId != Guid.Empty && LinkParameters.AnalysisId != Guid.Empty) {
                ActionItems.EntityId = LinkParameters.BlockId;
                var project = DbService.Database.Projects.FindByAnalysis(LinkParameters.AnalysisId);
                if (project == null) {
                    Log.LogWarning("Analysis not found for shared block link. AnalysisId: {AnalysisId}, BlockId: {BlockId}",
                        LinkParameters.AnalysisId, LinkParameters.BlockId);
                    Navigator.NavigateTo("notfound", false);
                    return;
                }

                if (await LoadProject(project)) {
                    ActionItems.EntityName = ApplicationState.GetCurrentProject().FindBlockById(LinkParameters.BlockId)?.Title;
                    // Falls back to the ExplorerNotebook tab, so a link without a tab gives
                    // "analysis/a/block/b?shared=true&tab=ExplorerNotebook".
                    var tab = string.IsNullOrWhiteSpace(LinkParameters.Tab) ? "ExplorerNotebook" : LinkParameters.Tab;
                    var url = $"{Navigator.BaseUri}analysis/{LinkParameters.AnalysisId}/block/{LinkParameters.BlockId}?shared=true&tab={tab}";
                    Navigator.NavigateTo(url, false);
                }
            } else {
                Navigator.NavigateTo("notfound", false);
            }
        } catch (Exception ex) {
            HandleException(ex);
        }
    }

    /// <summary>
    /// Shared gate for every project-based handler: it returns true only after the project has been
    /// loaded into application state, and on refusal it navigates to unauthorized itself, so
    /// callers only act on true.
    /// </summary>
    private async Task<bool> LoadProject(TblProject project) {
        ArgumentNullException.ThrowIfNull(project, nameof(project));

        var userId = ApplicationState.GetCurrentUserId();
        // Validate they have permission
        if (DbService.Database.Projects.HasProjectPermission(ApplicationState.GetCurrentTenantId(), project.ProjectId)) {
            await ApplicationState.LoadProjectWithProgress(project.ProjectId);
            return true;
        } else {
            Navigator.NavigateTo("unauthorized", false);
        }
        return false;
    }

    private bool IsWithinBaseUri(string url) {
        try {
            var absolute = Navigator.ToAbsoluteUri(url);
            return absolute.AbsoluteUri.StartsWith(Navigator.BaseUri, StringComparison.OrdinalIgnoreCase);
        } catch (UriFormatException) {
            return false;
        }
    }

    /// <summary>
    /// Navigates first, then marks the log entry not successful; a null LinkParameters or
    /// ActionItems throws here and is turned into HandleException's notfound navigation.
    /// </summary>
    private void HandleUnauthorized() {
        try {
            ArgumentNullException.ThrowIfNull(LinkParameters, nameof(LinkParameters));
            ArgumentNullException.ThrowIfNull(ActionItems, nameof(ActionItems));

            Navigator.NavigateTo("unauthorized", false);
            ActionItems.ErrorMessage = "Share Link Unauthorized";
            ActionLogScoped.OutcomeNotSuccess(ActionItems);
        } catch (Exception ex) {
            HandleException(ex);
        }
    }

    /// <summary>
    /// Final error path used by every handler: it clears the shared-link flag, logs with TinyId and
    /// EntityType, records an error outcome, and navigates to notfound, which replaces any earlier
    /// navigation in the same flow.
    /// </summary>
    private void HandleException(Exception ex) {
        ApplicationState.IsSharedLinkUrl = false;
        Log.LogError(ex, "Share link navigation failed. TinyId: {TinyId}, Type: {EntityType}", TinyId, EntityType);

        // ActionItems can still be null when the failure happens before StartLogAction has
        // returned.
        if (!object.ReferenceEquals(ActionItems, null)) {
            ActionLogScoped.OutcomeError(ActionItems, ex);
        }

        Navigator.NavigateTo("notfound", false);
    }


    /// <summary>
    /// Returns true when the link's tenant is already current, or when it is in the user's tenant
    /// list and has been loaded; every other case, including an empty TenantId or a missing tenant
    /// list, returns false.
    /// </summary>
    public async Task<bool> UserHasTenantPermission() {
        try {
            if (object.ReferenceEquals(LinkParameters, null)) {
                return false;
            }

            // Validate tenant
            if (LinkParameters.TenantId == Guid.Empty) {
                return false;
            }

            // Already the current tenant
            if (!object.ReferenceEquals(ApplicationState.ApplicationStateContainer.CurrentTenant, null) &&
                ApplicationState.GetCurrentTenantId() == LinkParameters.TenantId
            ) {
                // No tenant load or re-render is needed when the link already matches the current
                // tenant.
                return true;
            }

            // Check if user has access to the tenant
            if (object.ReferenceEquals(ApplicationState.ApplicationStateContainer.UserTenants, null)) {
                return false;
            }

            // Valid tenant, validate we have permission
            if (ApplicationState.ApplicationStateContainer.UserTenants.Select(x => x.TenantId).Contains(LinkParameters.TenantId)) {
                // Valid permission, load the tenant
                ChangingTenants = true;
                // The one-millisecond delay yields before the re-render, so the component can
                // render with ChangingTenants set before the tenant load starts.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                // The Contains check above means this lookup finds the tenant; the null check only
                // guards a list that changes in between.
                var tenant = ApplicationState.ApplicationStateContainer.UserTenants.FirstOrDefault(x => x.TenantId == LinkParameters.TenantId);
                ArgumentNullException.ThrowIfNull(tenant, "tenant");
                await ApplicationState.LoadTenant(tenant.TenantId);

                ChangingTenants = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                return true;
            }

        } catch (Exception ex) {
            // After logging and navigating to notfound, false is returned, so the caller then also
            // runs HandleUnauthorized.
            HandleException(ex);
        }
        return false;
    }
}
