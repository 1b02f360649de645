/*
 * Shows one dashboard in a standalone viewer that is opened through a short-link id in the query
 * string. On the first render it validates that id, signs the user in, reads the stored link
 * parameters, and loads the dashboard's project. It then loads the datasets that the dashboard's
 * notebooks depend on and applies the theme. Only then does it set Ready, which switches the
 * render tree from a loading view to the dashboard. After that a periodic timer drives each tick:
 * it adds up elapsed time for an inactivity timeout that mouse movement resets, sends session
 * logs, and polls the loaded datasets, running the whole load again when one has changed.
 * LogDictionary, RelatedDatasets and the Ready, ReloadingDataset and DatasetHasChanges flags carry
 * state between these steps.
 */
namespace valdetor.Studio.Shared.Pages.UIRender;

using System.Text;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using ApplicationState;
using CalculatorViews.Performance.CaseStage;
using DatabaseRepository;
using DatabaseRepository.Implementation;
using DatabaseRepository.Models;
using Engine.Blocks;
using Engine.Licensing;
using Engine.Model.Super;
using Engine.Project;
using Engine.Storage;
using Layout;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Studio.Dashboard;
using valdetor.Studio.Dashboard.Panels.Alert;
using valdetor.Studio.Helpers;
using valdetor.Studio.Helpers.TinyUrl;
using valdetor.Studio.Shared.Components;
using valdetor.Studio.Shared.Components.Dashboard;
using valdetor.Studio.Types;
using valdetor.Shared.Services;
using valdetor.Shared.Enums;
using valdetor.Shared.Helpers;
using Super.Components;
using Super.Components.Status;
using TenantCache;
using valdetor.Types.Formatters;

[Authorize(Policy = "LoggedInPolicy")]
[Layout(typeof(RenderUILayout))]
[Route("/viewer")]
public class RenderUIComponent : ComponentBase, IDisposable
{
    [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }
    /// <summary>
    /// Raw query value, parsed by CheckTinyUrl into TinyLinkId. A value that is not a GUID, or is
    /// the empty GUID, denies access and redirects to the unauthorized page.
    /// </summary>
    [SupplyParameterFromQuery] public string? TinyId { get; set; }
    /// <summary>
    /// When true, the page shows only TickMessage under the dashboard and hides the title bar, the
    /// alerts and the dataset info.
    /// </summary>
    [SupplyParameterFromQuery] public bool? Debug { get; set; }
    [Inject] public required ValdetorDbService DbService { get; set; }
    [Inject] public required NavigationManager Navigator { get; set; }
    [Inject] public required MessageService MessageService { get; set; }
    [Inject] public required ServerSettingsHelper ServerSettingsHelper { get; set; }
    [Inject] public required SharedComponentData ComponentData { get; set; }
    [Inject] public required ILogger<RenderUIComponent> Log { get; set; }

    /// <summary>
    /// Filled by the reference capture in the title bar's button content, so it stays null until
    /// that fragment has rendered. ReloadDashboard checks it for null before refreshing counts.
    /// </summary>
    public CaseStageAlerts? CaseStageAlertsRef { get; set; }
    /// <summary>
    /// Gates the whole render tree. It stays false until CheckTinyUrl accepts the id, so the first
    /// render always shows the redirect loading view.
    /// </summary>
    public bool AllowedAccess { get; private set; } = false;
    public ValdetorDashboard? Dashboard { get; private set; } = null;
    public TblUser? CurrentUser { get; private set; } = null;
    /// <summary>
    /// A separate database object from DbService.Database. Dashboard rows and the tenant lookup are
    /// read through this one, while the link, project and dataset reads go through
    /// DbService.Database.
    /// </summary>
    public ValdetorDatabase Database { get; private set; } = new ValdetorDatabase(null);
    /// <summary>
    /// Cleared at the start of every LoadDashboard call, including reloads, so the loading view
    /// replaces the dashboard while data is being rebuilt.
    /// </summary>
    public bool Ready { get; private set; } = false;
    public ValdetorProject? CurrentProject { get; private set; } = null;
    public DashboardContentGenerator? DashboardContentGenerator { get; private set; } = null;
    public TblDashboard? CurrentDashboard { get; private set; } = null;
    public TblTenant? CurrentTenant { get; private set; } = null;
    public Guid TinyLinkId { get; private set; } = Guid.Empty;
    /// <summary>
    /// Created only once, on the first LoadDashboard. Later reloads find it non-null and do not
    /// start a second polling loop.
    /// </summary>
    public PeriodicTimer? UIUpdateTimer { get; private set; } = null;
    /// <summary>
    /// One period serves both the inactivity check and the dataset polling. A timeout therefore
    /// takes effect at the first tick after the limit is passed, up to a minute late.
    /// </summary>
    public TimeSpan UpdateInterval = TimeSpan.FromSeconds(60);
    /// <summary>
    /// Null when the link carries no timeout. In that case the lifted comparison in UpdateUITick is
    /// false, so no redirect happens.
    /// </summary>
    public TimeSpan? TimeoutInterval { get; private set; } = null;
    public bool DisableTimeout { get; private set; } = false;
    public string TickMessage { get; private set; } = string.Empty;
    public List<Guid> DatasetIds { get; set; } = new List<Guid>();
    public bool ReloadingDataset { get; private set; } = false;
    public bool DatasetHasChanges { get; private set; } = false;
    private bool ShowInfo { get; set; } = false;
    public List<Guid>? DBDatasetIds { get; private set; }

    /// <summary>
    /// Keyed by dataset id. Each value is the log loaded for that dataset. Investigations take
    /// their log from here, and the polling compares against these entries.
    /// </summary>
    public Dictionary<Guid, SuperLog>? LogDictionary { get; private set; } = null;
    /// <summary>
    /// The datasets that the timer polls for changes. Only datasets whose log loaded successfully
    /// are added.
    /// </summary>
    public List<TblDataset>? RelatedDatasets { get; private set; } = null;

    /// <summary>
    /// Inactivity total. Each tick adds the wall-clock time since the previous tick to it, and
    /// mouse movement sets it back to zero.
    /// </summary>
    private TimeSpan totalElapsedTime = TimeSpan.Zero;
    /// <summary>
    /// Set when the component is constructed, so the first tick's delta also includes the time
    /// spent loading.
    /// </summary>
    private DateTime previousTickTime = DateTime.Now;
    public TinyUrlSettings? LinkParameters { get; private set; } = null;

    /// <summary>
    /// Mouse-move events pass through this helper with a three-second window before the inactivity
    /// total is reset.
    /// </summary>
    private readonly DebounceHelper DebounceHelper = new(TimeSpan.FromSeconds(3));

    /// <summary>
    /// Marked with the null-forgiving operator because OnInitialized assigns it before any render
    /// or data load uses it.
    /// </summary>
    public IDisplayFormatter DateFormatter { get; set; } = null !;

    /// <summary>
    /// Holds a copy of the total that UpdateUITick uses to decide when to send the hourly interval
    /// log.
    /// </summary>
    private TimeSpan globalLogElapedTime;
    public string? LastExtractionLocalTime { get; private set; }
    public List<string>? DatasetInfo { get; private set; }

    protected override void OnInitialized ()
    {
        // Formats dataset modification times in the browser's culture. The culture comes from
        // ComponentData.BrowserLocal, so an invalid culture name there makes CultureInfo throw at
        // startup.
        DateFormatter = DisplayFormatterFactory.CreateFormatter ( DisplayFormat.DateAndTime, new DisplayFormatterOption ( ) { Culture = new System.Globalization.CultureInfo ( ComponentData.BrowserLocal ) } );
    }

    /// <summary>
    /// All loading happens after the first render. The initial paint therefore always shows the
    /// redirect loading view, because AllowedAccess starts out false.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            try
            {
                AllowedAccess = CheckTinyUrl(TinyId);
                if (AllowedAccess)
                {
                    // The authenticated user must be set before GetCurrentUser is read. LoadTheme
                    // and LoadDashboardPanelContent both throw if CurrentUser is null.
                    await ApplicationState.SetAuthenticationUser();
                    CurrentUser = ApplicationState.GetCurrentUser();
                    // LoadDashboard ends by running the polling loop, so this await stays pending
                    // while the loop runs.
                    await LoadDashboard();
                    SendGlobalLogSession("IsolatedDashboardLoaded", $"DashboardID: {Dashboard?.DashboardId}, DashboardName: {Dashboard?.Name}", null);
                }
                else
                {
                    // A missing or invalid link id never reaches the database. The user is sent to
                    // the unauthorized page instead.
                    Navigator.NavigateTo("unauthorized");
                }
            }
            catch (Exception ex)
            {
                // Any failure while loading appears to the user through MessageService. The page
                // then stays on the loading view, because Ready is never set.
                MessageService.ShowError(ex);
            }
        }
    }

    /// <summary>
    /// Used for both the first load and every reload after a dataset change. Ready and the
    /// ReloadingDataset flag drive what the page shows while it runs.
    /// </summary>
    private async Task LoadDashboard()
    {
        Ready = false;
        // The one-millisecond delay yields control so the render with Ready set to false can be
        // scheduled before the slower loading starts.
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
        ArgumentNullException.ThrowIfNull(DbService);
        // Full permissions are switched on before the link, project and dataset reads. This lets
        // the viewer read data for the dashboard the link names.
        DbService.InitFullPermissions();
        ArgumentNullException.ThrowIfNull(DbService.Database);
        // Reads the short-link record by the id accepted in CheckTinyUrl. A missing record throws
        // here and the error is shown.
        var tinyUrl = await DbService.Database.TinyUrls.GetTinyUrlAsync(TinyLinkId);
        ArgumentNullException.ThrowIfNull(tinyUrl);
        // Unpacks the stored settings, such as the dashboard id and the timeout minutes, which the
        // later steps read.
        LinkParameters = TinyUrlGenerator.GetParameterFromTinyUrl(tinyUrl);
        // Must run before LoadTheme, because LoadTheme needs CurrentProject and CurrentTenant,
        // which this call sets.
        await LoadDashboardData();
        await LoadTheme();
        SeTimeoutIfExist(LinkParameters?.TimeoutMinutes);
        Ready = true;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
        // On a reload the timer already exists, so this call ends after setting Ready instead of
        // entering a second loop.
        if (UIUpdateTimer == null)
        {
            UIUpdateTimer = new PeriodicTimer(UpdateInterval);
            // The loop continues until the timer is disposed, so this await stays pending for as
            // long as the component is alive.
            await StartUIUpdateTimer();
        }
    }

    /// <summary>
    /// Each tick first runs the timeout and logging step, then polls the datasets.
    /// WaitForNextTickAsync returns false once Dispose disposes the timer, which ends the loop
    /// normally.
    /// </summary>
    private async Task StartUIUpdateTimer()
    {
        try
        {
            if (UIUpdateTimer != null)
            {
                // If an exception escapes a tick, the loop ends and is not restarted. Polling then
                // stops for the life of the component, and only the log entry records it.
                while (await UIUpdateTimer.WaitForNextTickAsync())
                {
                    await UpdateUITick();
                    await CheckDatasetUpdateAvailable(RelatedDatasets);
                }
            }
        }
        catch (Exception ex)
        {
            MessageService.LogError("Dataset Updater offline.", ex);
        }
    }

    private async Task UpdateUITick()
    {
        // The delta is measured with the wall clock. For example, ticks 60 seconds apart add 60
        // seconds each, and time spent awaiting earlier work is counted as well.
        var currentTime = DateTime.Now;
        var elapsed = currentTime - previousTickTime;
        totalElapsedTime += elapsed;
        previousTickTime = currentTime;

        #region 24h Check

        // The total is only reset by mouse movement. Once it reaches 24 hours, this log is sent on
        // every tick until the user moves the mouse.
        if (totalElapsedTime >= TimeSpan.FromHours(24))
        {
            SendGlobalLogSession("IsolatedDashboardInterval", $"DashboardID: {Dashboard?.DashboardId}, DashboardName: {Dashboard?.Name}", "24 Hour Elapsed Interval");
        }

        #endregion

        #region Timeout Check

        // Example: with a 10-minute timeout and no mouse movement, the total passes 600 seconds at
        // about the tenth tick, and the user is redirected. The tick then returns early, so
        // TickMessage and the hourly log are not updated.
        if (!DisableTimeout && totalElapsedTime > TimeoutInterval)
        {
            await RedirectToTimeoutPage();
            return;
        }

        #endregion

        // For example, this produces "Total: 2.017 minutes | Timeout Total: 10 minutes". When no
        // timeout is set, the timeout shows as 0.
        TickMessage = $"Total: {totalElapsedTime.TotalMinutes:F3} minutes | Timeout Total: {TimeoutInterval.GetValueOrDefault().TotalMinutes} minutes";

        // The check reads the value copied on the previous tick. After the log is sent, the value
        // is reset to zero, and the next tick copies the running total back in.
        if (globalLogElapedTime.TotalMinutes > 59)
        {
            SendGlobalLogSession("IsolatedDashboardInterval", $"DashboardID: {Dashboard?.DashboardId}, DashboardName: {Dashboard?.Name}", TickMessage);
            globalLogElapedTime = TimeSpan.Zero;
        }
        else
        {
            globalLogElapedTime = totalElapsedTime;
        }
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Sends the browser to the sign-out endpoint with the timeout page as the return address. The
    /// forced load leaves the circuit. Disconnection and disposal are caught because the timer can
    /// fire while the component is being torn down.
    /// </summary>
    private async Task RedirectToTimeoutPage()
    {
        string baseLogoutUrl, redirectUrl;
        try
        {
            redirectUrl = Navigator?.BaseUri + "timeout";
            baseLogoutUrl = GenerateSignoutEndpoint();
            // Example for Identity sign-in: "Account/Signout?timeoutredirecturl=" followed by the
            // base URI and "timeout". For any other method the prefix is empty, so only the query
            // string is navigated to.
            await InvokeAsync(() => Navigator?.NavigateTo(baseLogoutUrl + "?timeoutredirecturl=" + redirectUrl, true));
        }
        catch (Microsoft.JSInterop.JSDisconnectedException)
        {
            // Circuit or render context already torn down (user navigated away,
            // browser closed, or timeout timer fired after disposal). Nothing
            // to do here — the timeout logic has served its purpose.
            Log.LogWarning("Isolated dashboard timeout signout skipped: circuit already disconnected.");
        }
        catch (ObjectDisposedException)
        {
            // Disposal can race the redirect because the timer's last tick may still be running
            // when Dispose runs.
            Log.LogWarning("Isolated dashboard timeout signout skipped: component already disposed.");
        }
    }

    private string GenerateSignoutEndpoint()
    {
        // Only Identity sign-in has a sign-out path here. Every other authentication type maps to
        // an empty prefix.
        return CyraNexStaticInfo.AuthenticationMethod switch
        {
            AuthenticationType.EntraID => string.Empty,
            AuthenticationType.Identity => "Account/Signout",
            _ => string.Empty,
        };
    }

    /// <summary>
    /// Accepts only a GUID that parses and is not empty. On success it stores the value in
    /// TinyLinkId, which LoadDashboard uses to read the link record. For example, "abc" returns
    /// false.
    /// </summary>
    private bool CheckTinyUrl(string? tinyId)
    {
        if (Guid.TryParse(TinyId, out var tinyIdGuid))
        {
            if (tinyIdGuid == Guid.Empty)
            {
                return false;
            }
            TinyLinkId = tinyIdGuid;
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Resolves the dashboard row, loads and runs its project through the cache, records the
    /// project and tenant in the session, loads the dataset logs, and then builds the panel
    /// content.
    /// </summary>
    private async Task LoadDashboardData()
    {
        // The flag is set before any work starts and cleared at the end together with
        // DatasetHasChanges. This clears the reloading indicator that the polling turned on.
        ReloadingDataset = true;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
        ArgumentNullException.ThrowIfNull(LinkParameters);

        // The empty GUID means the link was stored without a dashboard. This is rejected before
        // any lookup.
        if (LinkParameters.DashboardId == Guid.Empty)
            throw new ArgumentNullException("linkParameters.DashboardId cannot be empty.");
        CurrentDashboard = Database.Dashboards.Find(LinkParameters.DashboardId) ?? throw new ArgumentNullException("CurrentDashboard", "Dashboard not found.");
        var projectIO = new SolutionIO.ProjectIO(DbService.Database);
        // Loads the dashboard's project for the current user and role, running its default
        // execution. The result's Project is null when nothing could be loaded.
        var projectResult = await Studio.TenantCache.ValdetorCache.LoadProjectAnExecuteDefaultAsync(ApplicationState.GetCurrentUserId(), ApplicationState.GetCurrentRoleName(), CurrentDashboard.ProjectId, false, DbService.Database);
        // Without a project there is nothing to render from. The method returns without loading
        // logs or panel content.
        if (projectResult?.Project == null)
        {
            return;
        }
        CurrentProject = projectResult.Project;
        ApplicationState.ValdetorSession.SetCurrentProject(CurrentProject.ProjectId, CurrentProject.ProjectName);
        // Takes the dashboard from the loaded project model, not from the database row, so the
        // panels carry their runtime block data.
        Dashboard = CurrentProject.FindDashboardById(CurrentDashboard.DashboardId);
        CurrentTenant = Database.Tenants.GetTenantFromProjectId(CurrentProject.ProjectId);
        // A project with no tenant cannot be used to decrypt datasets, so loading stops before the
        // logs are fetched.
        if (CurrentTenant == null)
        {
            return;
        }
        ApplicationState.ValdetorSession.SetTenantInformation(CurrentTenant.TenantId, CurrentTenant.Name, CurrentTenant.DisplayName);
        // Logs must be attached to the investigations before the next step.
        // LoadDashboardPanelContent executes notebooks that read those logs.
        await LoadRelatedLogs(CurrentProject, CurrentTenant);
        LoadDashboardPanelContent(Dashboard);
        ApplicationState.ValdetorSession.SetServerEndpoint(Navigator.BaseUri);
        ApplicationState.ValdetorSession.SetCurrentNavigationURL(Navigator.Uri);
        ReloadingDataset = false;
        DatasetHasChanges = false;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Collects the notebooks that feed the dashboard's panels and alerts, takes their distinct
    /// investigations, and hands them to LoadLogsForInvestigations together with the tenant.
    /// </summary>
    private async Task LoadRelatedLogs(ValdetorProject currentProject, TblTenant currentTenant)
    {
        ArgumentNullException.ThrowIfNull(currentProject);
        ArgumentNullException.ThrowIfNull(currentTenant);
        var allNotebooks = GetAllNotebooks(Dashboard);
        if (allNotebooks != null)
        {
            // Several notebooks can share one investigation. Distinct drops repeats so each
            // investigation gets its log set and its notebook run once.
            var relatedInvestigations = allNotebooks.Where(x => x.Investigation != null).Select(x => x.Investigation!).Distinct().ToList();
            await LoadLogsForInvestigations(relatedInvestigations, currentProject, currentTenant);
        }
        else
        {
            DatasetInfo = new List<string>();
        }
    }

    /// <summary>
    /// A non-blank minute count sets the timeout, so "15" becomes fifteen minutes. A null or blank
    /// value turns the timeout off completely.
    /// </summary>
    private void SeTimeoutIfExist(string? timeoutMinutes)
    {
        if (!String.IsNullOrWhiteSpace(timeoutMinutes))
        {
            int.TryParse(timeoutMinutes, out var minutes);
            TimeoutInterval = TimeSpan.FromMinutes(minutes);
        }
        else
        {
            DisableTimeout = true;
        }
    }

    /// <summary>
    /// Loads one log per distinct dataset using the tenant's AES key and IV, then attaches the logs
    /// to the investigations and runs their main notebooks again. Any dataset or log that is
    /// missing aborts the whole load with an exception.
    /// </summary>
    private async Task LoadLogsForInvestigations(List<ValdetorInvestigation> relatedInvestigations, ValdetorProject currentProject, TblTenant currentTenant)
    {
        ArgumentNullException.ThrowIfNull(currentProject);
        ArgumentNullException.ThrowIfNull(currentTenant);
        // The tenant's key and IV are required because the dataset data is loaded with them.
        ArgumentNullException.ThrowIfNull(currentTenant.AesEncryptionKey);
        ArgumentNullException.ThrowIfNull(currentTenant.AesEncryptionIv);
        if (relatedInvestigations == null || relatedInvestigations.Count == 0)
        {
            return;
        }
        // Example: three investigations over two datasets produce two loads, not three.
        var datasetIds = relatedInvestigations.Select(x => x.DatasetId).Distinct().ToList();
        var datasets = DbService.Database.Datasets.GetAllEnrichedDatasetsForProject(currentProject.ProjectId).Distinct().ToList();
        // Fresh collections replace the previous ones on every load. Datasets no longer used by
        // the dashboard therefore drop out of polling and out of the info list.
        LogDictionary = new Dictionary<Guid, SuperLog>();
        RelatedDatasets = new List<TblDataset>();
        DatasetInfo = new List<string>();
        foreach (var datasetId in datasetIds)
        {
            // Only enriched datasets of this project are candidates. An investigation that points
            // at any other dataset ends in the "Cannot find dataset" exception.
            var dataset = datasets.FirstOrDefault(x => x.DatasetId == datasetId);
            if (dataset != null)
            {
                var log = await Studio.TenantCache.ValdetorCache.LoadDataDirectly(dataset, currentTenant.Name, currentTenant.AesEncryptionKey, currentTenant.AesEncryptionIv);
                if (log != null)
                {
                    LogDictionary[datasetId] = log;
                    RelatedDatasets.Add(dataset);
                    DatasetInfo.Add(GetDatasetTime(dataset));
                }
                else
                {
                    throw new ArgumentNullException($"Cannot load log for dataset: {datasetId}.");
                }
            }
            else
            {
                throw new ArgumentNullException($"Cannot find dataset with ID: {datasetId}.");
            }
        }
        foreach (var investigation in relatedInvestigations)
        {
            ArgumentNullException.ThrowIfNull(investigation);
            if (LogDictionary.TryGetValue(investigation.DatasetId, out var log))
            {
                // After the new log is set, the main notebook's previous execution state is
                // cleared and everything runs again, so its results reflect the fresh data.
                investigation.SetNewLog(log);
                ArgumentNullException.ThrowIfNull(investigation.MainNotebook);
                investigation.MainNotebook.ClearExecuteAll();
                investigation.MainNotebook.ExecuteAll();
            }
            else
            {
                throw new ArgumentNullException($"Cannot load log for investigation: {investigation.InvestigationId}.");
            }
        }
    }

    /// <summary>
    /// Each color list is resolved in this order: the project setting for this user, then the
    /// tenant setting, then the server setting, then built-in defaults. For example, with no
    /// project setting but a tenant palette, the tenant palette is used.
    /// </summary>
    private async Task LoadTheme()
    {
        ArgumentNullException.ThrowIfNull(CurrentProject);
        ArgumentNullException.ThrowIfNull(CurrentTenant);
        ArgumentNullException.ThrowIfNull(CurrentUser);

        #region Application Color Theme

        var applicationColor = ProjectSettingsHelper.LoadApplicationColorsSetting(CurrentProject.ProjectId, CurrentUser.UserId);
        applicationColor ??= await TenantSettingsHelper.LoadApplicationColorsSettingAsync(CurrentTenant.TenantId);
        applicationColor ??= ServerSettingsHelper.GetApplicationColorsSetting();
        if (applicationColor != null)
        {
            ApplicationTheme.UpdateApplicationColorList(applicationColor);
        }
        else
        {
            ApplicationTheme.LoadDefaultApplicationColors();
        }

        #endregion

        #region Chart Color Theme

        var chartColors = ProjectSettingsHelper.LoadChartColorsSetting(CurrentProject.ProjectId, CurrentUser.UserId);
        chartColors ??= await TenantSettingsHelper.LoadChartColorsSetting(CurrentTenant.TenantId);
        chartColors ??= ServerSettingsHelper.GetChartColorsSetting();
        if (chartColors != null)
        {
            ApplicationTheme.SetChartColors(chartColors.ToList());
        }
        else
        {
            ApplicationTheme.LoadDefaultChartColors();
        }

        #endregion

        // The theme object is updated first, and this call then refreshes it through the
        // application state.
        await ApplicationState.RefreshApplicationTheme();
    }

    /// <summary>
    /// Creates a content generator for this project, tenant and user, then fills each panel's
    /// Content. Alert panels also receive every alert block of the project as the "Alerts"
    /// parameter.
    /// </summary>
    private void LoadDashboardPanelContent(ValdetorDashboard dashboard)
    {
        if (CurrentProject == null)
        {
            throw new ArgumentNullException("CurrentProject", "Project is null.");
        }
        if (CurrentTenant == null)
        {
            throw new ArgumentNullException("CurrentTenant", "Tenant is null.");
        }
        if (CurrentUser == null)
        {
            throw new ArgumentNullException("CurrentProject", "User is null.");
        }
        if (dashboard == null)
        {
            throw new ArgumentNullException("CurrentTenant", "Dashboard is null.");
        }
        DashboardContentGenerator = new DashboardContentGenerator(CurrentProject.ProjectId, CurrentTenant.TenantId,
            CurrentUser.UserId, CurrentUser.DisplayName, false, true);
        // Fetched once and shared across all panels instead of being rebuilt for each alert panel.
        var alertBlocks = GetAlertBlocks();
        if (dashboard.DashboardPanels != null)
        {
            foreach (var panel in dashboard.DashboardPanels)
            {
                var parameters = new Dictionary<string, object>();
                if (panel.GetDisplayComponentType() == typeof(AlertDashboardComponent) && alertBlocks != null)
                {
                    parameters.Add("Alerts", alertBlocks);
                }
                ValdetorNotebook? parentNotebook = null;
                // The parent notebook is run before content is generated, so the block's output is
                // current when the panel reads it.
                if (panel.InputBlockId != Guid.Empty)
                {
                    parentNotebook = CurrentProject.FindParentNotebook(panel.InputBlockId);
                    if (parentNotebook != null)
                    {
                        parentNotebook.ExecuteAll();
                    }
                }
                // A panel with no input block is generated as a custom panel with no source block.
                if (panel.InputBlockId == Guid.Empty)
                {
                    panel.Content = DashboardContentGenerator.GeneratePanelContent(panel, dashboard, EDashboardType.UIRender, parentNotebook, null, customPanel: true, extraParameters: parameters);
                }
                else
                {
                    // If the id does not resolve to a DashboardBlock, the panel is skipped and
                    // keeps whatever Content it already had.
                    var block = CurrentProject.FindBlockById(panel.InputBlockId) as DashboardBlock;
                    if (block != null)
                    {
                        panel.Content = DashboardContentGenerator.GeneratePanelContent(panel, dashboard, EDashboardType.UIRender, parentNotebook, block, customPanel: false, extraParameters: parameters);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns every AlertBlock in the project, or an empty list when there is no project. Any
    /// error is logged and also yields an empty list, so callers always get a list.
    /// </summary>
    private List<AlertBlock>? GetAlertBlocks()
    {
        try
        {
            List<AlertBlock> alertBlocks = new List<AlertBlock>();
            if (CurrentProject != null)
            {
                alertBlocks = CurrentProject.GetAllBlocks().OfType<AlertBlock>().ToList();
            }
            return alertBlocks.ToList();
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Error generating alert blocks.");
            return new List<AlertBlock>();
        }
    }

    /// <summary>
    /// Gathers the parent notebooks of the panels' input blocks plus the notebooks of all alert
    /// blocks. The result is made unique by NotebookId, because alert notebooks are added without
    /// any duplicate check.
    /// </summary>
    private List<ValdetorNotebook>? GetAllNotebooks(ValdetorDashboard dashboard)
    {
        if (CurrentProject == null)
        {
            throw new ArgumentNullException("CurrentProject", "Project is null.");
        }
        if (dashboard == null)
        {
            throw new ArgumentNullException("dashboard", "Dashboard is null.");
        }
        var notebooks = new List<ValdetorNotebook>();
        if (dashboard.DashboardPanels != null)
        {
            foreach (var panel in dashboard.DashboardPanels)
            {
                if (panel.InputBlockId != Guid.Empty)
                {
                    var parentNotebook = CurrentProject.FindParentNotebook(panel.InputBlockId);
                    if (parentNotebook != null)
                    {
                        // This check only prevents repeats among the panel notebooks. The
                        // DistinctBy at the end also removes repeats that the alert notebooks add.
                        if (!notebooks.Contains(parentNotebook))
                        {
                            notebooks.Add(parentNotebook);
                        }
                    }
                }
            }
        }
        var alertBlocks = GetAlertBlocks();
        foreach (var block in alertBlocks)
        {
            if (block.Notebook != null)
            {
                notebooks.Add(block.Notebook);
            }
        }
        return notebooks.DistinctBy(x => x.NotebookId).ToList();
    }

    /// <summary>
    /// Asks the cache whether each polled dataset has changed compared with the log already loaded.
    /// The first change found triggers a full reload and ends the check. Errors are shown to the
    /// user instead of ending the polling loop.
    /// </summary>
    private async Task CheckDatasetUpdateAvailable(IEnumerable<TblDataset>? datasets)
    {
        try
        {
            if (datasets == null)
            {
                return;
            }
            ArgumentNullException.ThrowIfNull(CurrentTenant);
            foreach (var dataset in datasets)
            {
                if (dataset != null && CurrentTenant != null)
                {
                    // Only datasets that have an entry in LogDictionary are compared. Datasets
                    // without a loaded log are skipped silently.
                    LogDictionary ??= new Dictionary<Guid, SuperLog>();
                    if (LogDictionary.TryGetValue(dataset.DatasetId, out var log))
                    {
                        if (log != null)
                        {
                            var datasetChanged = ValdetorCache.HasDatasetChanged(CurrentTenant.Name, dataset.DatasetId, log);
                            if (datasetChanged)
                            {
                                // Setting this flag and rendering first shows the "Reloading..."
                                // indicator during the reload. LoadDashboardData clears the flag
                                // again, or the catch in ReloadDashboard does if the reload fails.
                                DatasetHasChanges = true;
                                await Task.Delay(1);
                                await InvokeAsync(StateHasChanged);
                                await ReloadDashboard();
                                return;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            MessageService.ShowError("Unable to check for updated dataset", e);
        }
    }

    /// <summary>
    /// Produces a line such as "Dataset: Sales | Last Modified: ..." from the stored file's
    /// modification time. It shows "N/A" when there is no file info, and an empty string when an
    /// error occurs.
    /// </summary>
    private string GetDatasetTime(TblDataset dataset)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(CurrentTenant);
            ArgumentNullException.ThrowIfNull(DateFormatter);
            var fileInformation = ValdetorStorageHelper.GetFileInfo(CurrentTenant.Name, dataset.ProjectId, dataset.DatasetId, dataset.FormatVersion);
            if (fileInformation != null)
            {
                return $"Dataset: {dataset.DatasetName} | Last Modified: {DateFormatter.Format(fileInformation.LastModified)}";
            }
            else
            {
                return $"Dataset: {dataset.DatasetName} | Last Modified: N/A";
            }
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Cannot get dataset modified time.");
            return string.Empty;
        }
    }

    /// <summary>
    /// Repeats the full load, refreshes the alert counts when the alerts component exists, and
    /// updates the last-extraction text. The timer already exists at this point, so no second loop
    /// starts.
    /// </summary>
    private async Task ReloadDashboard()
    {
        try
        {
            await LoadDashboard();
            if (CaseStageAlertsRef != null)
            {
                await CaseStageAlertsRef.UpdateCounts();
            }
            // This is the only place LastExtractionLocalTime is set. The "Last Updated" text
            // therefore appears only after the first reload triggered by a change.
            UpdateLastExtractionTime();
        }
        catch (Exception ex)
        {
            // When a reload fails, both flags are cleared so the reloading indicator does not stay
            // on screen.
            ReloadingDataset = false;
            DatasetHasChanges = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            MessageService.ShowError(ex);
        }
    }

    /// <summary>
    /// Uses the latest extraction time among all loaded logs. For example, if one log was extracted
    /// at 09:00 and another at 11:00, the 11:00 value is formatted. Without logs or times the text
    /// is cleared.
    /// </summary>
    private void UpdateLastExtractionTime()
    {
        if (LogDictionary != null)
        {
            var logs = LogDictionary.Select(x => x.Value);
            if (logs != null)
            {
                var time = logs.MaxBy(x => x.GetLastExtractionLocalTime())?.GetLastExtractionLocalTime();
                if (time.HasValue)
                {
                    LastExtractionLocalTime = FormatDate(time.Value);
                    return;
                }
            }
        }
        LastExtractionLocalTime = null;
    }

    /// <summary>
    /// Each mouse movement over the dashboard starts the inactivity count again, through the
    /// debounce helper.
    /// </summary>
    private void ResetTotalTime(MouseEventArgs mouseEventArgs)
    {
        DebounceHelper.Debounce(() =>
        {
            totalElapsedTime = TimeSpan.Zero;
        });
    }

    /// <summary>
    /// Builds a log request from the license owner, the module name and version, the current URL,
    /// the session and, when present, the tenant and user. The body holds the notes, the machine
    /// information and one line per extra parameter. Failures are logged and never thrown.
    /// </summary>
    public void SendGlobalLogSession(string actionName, string shortText, string? notes, Dictionary<string, string>? additionalParameters = null)
    {
        try
        {
            var license = LicenseHelper.GetCurrentLicense();
            var GlobalLog = new valdetor.Api.Dto.GlobalLog.GlobalLogRequest
            {
                action = actionName,
                license_email = license?.Owner()?.Email,
                product_name = CyraNexStaticInfo.GetcyraNexModuleName() ?? "",
                product_version = CyraNexStaticInfo.ProductVersion,
                source_url = Navigator.Uri,
                short_text = shortText,
                session_id = ApplicationState.ValdetorSession.SessionId,
                AdditionalParameters = additionalParameters,
            };
            if (CurrentTenant != null)
            {
                GlobalLog.tenant_name = CurrentTenant.Name;
            }
            if (CurrentUser != null)
            {
                GlobalLog.user_email = CurrentUser.Emails;
                GlobalLog.user_name = CurrentUser.DisplayName;
            }
            StringBuilder stringBuilder = new StringBuilder();
            if (!string.IsNullOrEmpty(notes))
            {
                stringBuilder.AppendLine(notes);
            }
            stringBuilder.AppendLine(CyraNexStaticInfo.GetMachineAndEnvironmentInfoAsText());
            if (GlobalLog.AdditionalParameters != null)
            {
                foreach (var addParam in GlobalLog.AdditionalParameters)
                {
                    stringBuilder.AppendLine($"{addParam.Key} : {addParam.Value}");
                }
            }
            // Example: notes "24 Hour Elapsed Interval" with a parameter key "k" and value "v"
            // produce the notes line, then the machine information, then "k : v".
            GlobalLog.large_text = stringBuilder.ToString();
            valdetor.Api.Client.GloblaLogClient.SendLog(GlobalLog);
        }
        catch (Exception ex)
        {
            Log.LogError($"Unable to send global log ActionName: {actionName} ShortText: {shortText} Notes: {notes}", ex);
        }
    }

    public void Disconnect()
    {
        // Cancels the session token shared through the application state.
        ApplicationState.ValdetorSession.CancellationToken.Cancel();
    }

    /// <summary>
    /// The log is sent first, while Dashboard is still readable. Disposing the timer then makes
    /// WaitForNextTickAsync return false, which ends the polling loop.
    /// </summary>
    public void Dispose()
    {
        SendGlobalLogSession("IsolatedDashboardDisposed", $"DashboardID: {Dashboard?.DashboardId}, DashboardName: {Dashboard?.Name}", null);
        UIUpdateTimer?.Dispose();
    }

    /// <summary>
    /// Uses the tenant's date-time culture code, or en-US when there is no tenant. The "d" short
    /// date pattern gives month/day/year under en-US.
    /// </summary>
    private string FormatDate(DateTime dateTime)
    {
        var tenantId = this.ApplicationState?.GetCurrentTenantId();
        var pattern = tenantId == null ? "en-US" : GetFormatHelper.GetTenantDateTimeFormatCode(tenantId.Value);
        System.Globalization.CultureInfo CultureLang = System.Globalization.CultureInfo.GetCultureInfo(pattern);
        return dateTime.ToString(@"d", CultureLang);
    }

    /// <summary>
    /// Renders one of three states. Before access is granted it shows a redirect spinner. While
    /// loading it shows a loading spinner with "Loading...". Otherwise it shows the dashboard with
    /// its title bar, or the debug tick line when Debug is set.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!AllowedAccess)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-screen tw-h-screen tw-bg-sitebackground tw-flex tw-flex-col tw-items-center tw-justify-center");
            builder.OpenComponent<RediectLoadingComponent>(2);
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }
        if (!Ready)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-w-screen tw-h-screen tw-bg-sitebackground tw-flex tw-flex-col tw-items-center tw-justify-center tw-overflow-hidden");
            builder.OpenComponent<SuperLoadingComponent>(5);
            builder.AddComponentParameter(6, "Text", "Loading...");
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "tw-w-screen tw-h-screen tw-bg-sitebackground tw-flex tw-flex-col tw-space-y-3 tw-p-3 tw-overflow-hidden");
        // Mouse movement anywhere on the page resets the inactivity total through ResetTotalTime.
        builder.AddAttribute(9, "onmousemove", EventCallback.Factory.Create<MouseEventArgs>(this, ResetTotalTime));

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "tw-h-auto tw-relative tw-overflow-y-auto tw-flex-1");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "tw-w-full tw-h-full");
        builder.OpenComponent<SuperDashboard>(14);
        builder.AddComponentParameter(15, "Gap", "5");
        // Passes a copy of the panel list. If the dashboard is null, a null list is passed.
        builder.AddComponentParameter(16, "DashboardPanels", Dashboard?.DashboardPanels.ToList());
        builder.AddComponentParameter(17, "AllowFloatingPanels", true);
        builder.AddComponentParameter(18, "EnableOneColumnMode", false);
        builder.AddComponentParameter(19, "HandleClassName", "panel-drag-handle");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        if (Debug.GetValueOrDefault())
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "tw-text-tiny");
            builder.AddContent(22, TickMessage);
            builder.CloseElement();
        }
        else
        {
            // The info icon toggles ShowInfo. Each entry is the dataset name plus modification
            // line built by GetDatasetTime.
            if (ShowInfo && DatasetInfo != null)
            {
                foreach (var info in DatasetInfo)
                {
                    builder.OpenElement(23, "div");
                    builder.AddAttribute(24, "class", "tw-text-xs tw-font-bold tw-text-headertext");
                    builder.AddContent(25, info);
                    builder.CloseElement();
                }
            }

            builder.OpenComponent<TitleBarHeader>(26);
            builder.AddComponentParameter(27, "Title", Dashboard?.Name);
            builder.AddAttribute(28, "TitleIconContent", (RenderFragment)(iconBuilder =>
            {
                iconBuilder.AddMarkupContent(29, "<img class=\"tw-w-6 tw-h-6 tw-object-contain\" src=\"_content/valdetor.Studio.Shared/images/valdetorLogo/SVG/valdetorLogoLight.svg\">");
            }));
            builder.AddAttribute(30, "TitleExtraContent", (RenderFragment)(extraBuilder =>
            {
                extraBuilder.OpenElement(31, "svg");
                // The info icon toggles the dataset info lines above the title bar.
                extraBuilder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowInfo = !ShowInfo));
                extraBuilder.AddAttribute(33, "xmlns", "http://www.w3.org/2000/svg");
                extraBuilder.AddAttribute(34, "class", "tw-w-4 tw-h-4 hover:tw-text-primary tw-text-headertext tw-cursor-pointer");
                extraBuilder.AddAttribute(35, "fill", "currentColor");
                extraBuilder.AddAttribute(36, "viewBox", "0 0 24 24");
                extraBuilder.AddMarkupContent(37, "<path d=\"M12 0c-6.627 0-12 5.373-12 12s5.373 12 12 12 12-5.373 12-12-5.373-12-12-12zm-.001 5.75c.69 0 1.251.56 1.251 1.25s-.561 1.25-1.251 1.25-1.249-.56-1.249-1.25.559-1.25 1.249-1.25zm2.001 12.25h-4v-1c.484-.179 1-.201 1-.735v-4.467c0-.534-.516-.618-1-.797v-1h3v6.265c0 .535.517.558 1 .735v.999z\"></path>");
                extraBuilder.CloseElement();
            }));
            builder.AddAttribute(38, "ExtraContent", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.OpenElement(39, "div");
                contentBuilder.AddAttribute(40, "class", "tw-text-tiny tw-flex-shrink tw-flex tw-items-center tw-justify-between tw-h-px");
                contentBuilder.OpenElement(41, "div");
                contentBuilder.AddAttribute(42, "class", "tw-invisible");
                // TickMessage is kept in the layout but hidden, and is only shown in debug mode.
                contentBuilder.AddContent(43, TickMessage);
                contentBuilder.CloseElement();
                contentBuilder.OpenElement(45, "div");
                contentBuilder.AddAttribute(46, "class", "tw-flex tw-flex-1 tw-items-center tw-justify-end tw-space-x-2");
                // Inserted hidden. Nothing in this component changes its visibility.
                contentBuilder.AddMarkupContent(47, "<div id=\"reconnectionIndicator\" class=\"tw-flex tw-items-center\" style=\"visibility:hidden;\"><div class=\"tw-flex tw-items-center tw-space-x-1.5 tw-group\"><span class=\"tw-relative tw-flex tw-h-3 tw-w-3 tw-flex tw-items-center tw-justify-center\"><span class=\"tw-animate-ping tw-absolute tw-inline-flex tw-h-full tw-w-full tw-rounded-full tw-bg-danger tw-opacity-75\"></span> <span class=\"tw-relative tw-inline-flex tw-rounded-full tw-h-2 tw-w-2 tw-bg-danger\"></span></span> <div class=\"tw-font-bold\">Reconnecting...</div></div></div>");
                if (!string.IsNullOrWhiteSpace(LastExtractionLocalTime))
                {
                    contentBuilder.OpenElement(48, "div");
                    contentBuilder.AddAttribute(49, "class", "tw-font-bold");
                    contentBuilder.AddContent(50, "Last Updated: ");
                    contentBuilder.AddContent(51, LastExtractionLocalTime);
                    contentBuilder.CloseElement();
                }
                contentBuilder.CloseElement();
                contentBuilder.CloseElement();
            }));
            builder.AddAttribute(52, "ButtonContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.OpenElement(53, "div");
                buttonBuilder.AddAttribute(54, "class", "tw-flex tw-items-center tw-space-x-2 tw-text-sm tw-text-bold");
                // Visible while a changed dataset is being reloaded, between
                // CheckDatasetUpdateAvailable and the end of the reload.
                if (DatasetHasChanges)
                {
                    buttonBuilder.AddMarkupContent(55, "<div class=\"tw-flex tw-items-center\"><div class=\"tw-flex tw-items-center tw-space-x-1 tw-cursor-pointer tw-group\"><span class=\"tw-relative tw-flex tw-h-3 tw-w-3 tw-flex tw-items-center tw-justify-center\"><span class=\"tw-animate-ping tw-absolute tw-inline-flex tw-h-full tw-w-full tw-rounded-full tw-bg-primary tw-opacity-75\"></span> <span class=\"tw-relative tw-inline-flex tw-rounded-full tw-h-2 tw-w-2 tw-bg-primary\"></span></span> <div class=\"tw-text-xs tw-font-bold\">Reloading...</div></div></div>");
                }
                if (!string.IsNullOrWhiteSpace(LastExtractionLocalTime))
                {
                    buttonBuilder.OpenElement(56, "div");
                    buttonBuilder.AddAttribute(57, "class", "tw-font-bold");
                    buttonBuilder.AddContent(58, "Last Updated: ");
                    buttonBuilder.AddContent(59, LastExtractionLocalTime);
                    buttonBuilder.CloseElement();
                }
                buttonBuilder.OpenComponent<CaseStageAlerts>(60);
                buttonBuilder.AddComponentParameter(61, "Dashboard", Dashboard);
                buttonBuilder.AddComponentParameter(62, "Project", CurrentProject);
                // Captures the alerts component so ReloadDashboard can call UpdateCounts after new
                // data is loaded.
                buttonBuilder.AddComponentReferenceCapture(63, value => CaseStageAlertsRef = (CaseStageAlerts)value);
                buttonBuilder.CloseComponent();
                buttonBuilder.CloseElement();
            }));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }
}
