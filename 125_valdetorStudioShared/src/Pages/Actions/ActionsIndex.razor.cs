/*
 * Shows a Blazor page that lists the automated actions of one project and lets the user run,
 * enable, disable, delete, edit or view the history of each action. After the first render, the
 * page settles which project to show, taking a query-string project first and the application's
 * current project otherwise, loads the tenant's time zone, and then fills the grid through
 * LoadData. Running an action queues an execution and records its id in a shared set. A
 * three-second timer polls the execution queue for those ids until each one has ended, and then
 * reloads the grid. The timer thread and the UI thread share that set, so every access to it goes
 * under _pollLock.
 */
using valdetor.AutomatedActions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using valdetor.AutomatedActions.Models;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Roles;
using valdetor.Studio.Shared.Resources;
using valdetor.Email;
using valdetor.ComponentBus;
using valdetor.Studio.Shared.Layout;
using valdetor.Shared.Services;
using valdetor.Shared.Events;
using valdetor.Studio.Helpers;
using valdetor.Super.Components;
using valdetor.Super.Components.Toast;

namespace valdetor.Studio.Shared.Pages.Actions;

[Authorize(Policy = "ManageActionsPolicy")]
[Route("/actions")]
[Layout(typeof(ValdetorLayout))]
public partial class ActionsIndex : ComponentBase, IDisposable
{
    /// <summary>
    /// Cascaded from the layout; it holds the current tenant and project and can load another
    /// project or tenant, which the first render relies on when the query string names a different
    /// project.
    /// </summary>
    [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }

    [Inject] public required ActionDomainService ActionService { get; set; }

    [Inject] public required ISessionBus SessionBus { get; set; }

    [Inject] public required MessageService MessageService { get; set; }

    [Inject] public required ValdetorDbService DbService { get; set; }

    [Inject] public required Super.Components.SharedComponentData ComponentData { get; set; }

    [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

    // Query string parameters for page state persistence
    [SupplyParameterFromQuery(Name = "projectId")]
    public Guid? ProjectIdParam { get; set; }

    /// <summary>
    /// One flag, shared by the new-action and edit paths; CurrentActionId tells them apart, null
    /// meaning a new action.
    /// </summary>
    public bool ShowActionWizard { get; private set; } = false;
    /// <summary>
    /// Shared by the wizard, the history dialog and the project selector; each one's close path
    /// resets it to null.
    /// </summary>
    public Guid? CurrentActionId { get; private set; }

    public bool ShowActionHistoryDialog { get; private set; } = false;
    /// <summary>
    /// Stays "UTC" unless the tenant's settings return a non-blank zone; passed into every grid
    /// item that LoadData builds.
    /// </summary>
    public string TenantTimeZone { get; private set; } = "UTC";

    // List of Actions
    public List<ActionGridListItem> Actions { get; private set; }

    // Current Project
    public Guid ProjectId { get; private set; }

    /// <summary>
    /// Cleared at the start of LoadData and set again at its end, so the markup can show a loading
    /// state while the grid is rebuilt.
    /// </summary>
    public bool Loaded { get; private set; }

    public bool ProjectSelectorDialogVisible { get; private set; }

    /// <summary>
    /// Null whenever no polling is active; StartPolling and StopPolling use null as the on/off
    /// marker.
    /// </summary>
    private System.Timers.Timer? _statusPollTimer;
    /// <summary>
    /// Execution ids still being watched; written by RunAction and LoadData and read by the timer
    /// callback, so it is only touched inside _pollLock.
    /// </summary>
    private HashSet<Guid> _runningExecutionIds = new();
    private readonly object _pollLock = new();

    /// <summary>
    /// Runs before the first render, so the grid list is never null and ProjectId has a first
    /// value; the query string is only handled later, after render.
    /// </summary>
    protected override void OnInitialized()
    {
        Actions = new List<ActionGridListItem>();

        // Set default ProjectId from ApplicationState
        var projectId = ApplicationState.ApplicationStateContainer?.CurrentProject?.ProjectId;
        if (projectId != null)
        {
            ProjectId = projectId.Value;
        }
    }

    /// <summary>
    /// Project and data setup only happen once, on the first render; any exception in it, including
    /// a missing tenant, ends in a single error message.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            try
            {
                // --- Project Setup logic ---
                var currentProjectId = ApplicationState.ApplicationStateContainer?.CurrentProject?.ProjectId;

                // 1. Check Query String (differs from CurrentProjectId)
                if (ProjectIdParam.HasValue &&
                    ProjectIdParam.Value != Guid.Empty &&
                    currentProjectId != ProjectIdParam.Value)
                {
                    // A query-string project that is neither empty nor already current is loaded
                    // from cache first; the database is only queried when the cache misses.
                    var projectCached = await ApplicationState.TryLoadProjectFromCache(ProjectIdParam.Value);
                    if (!projectCached)
                    {
                        var tblProject = DbService?.Database.Projects.GetById(ProjectIdParam.Value);
                        if (tblProject != null)
                        {
                            // The project may belong to another tenant, so that tenant is loaded
                            // before the project itself.
                            if (ApplicationState.ApplicationStateContainer?.CurrentTenant?.TenantId != tblProject.TenantId)
                            {
                                await ApplicationState.LoadTenant(tblProject.TenantId);
                            }

                            await ApplicationState.LoadProjectWithProgress(tblProject.ProjectId);
                        }
                    }

                    // Set ProjectId for the action(s)
                    ProjectId = ProjectIdParam.Value;
                }
                else if (ProjectId == Guid.Empty && currentProjectId.HasValue)
                {
                    // 3. If no query string, use ApplicationState.CurrentProject.ProjectId
                    ProjectId = currentProjectId.Value;
                }

                // This runs for whatever ProjectId ended up set; if no tenant is found for it,
                // ThrowIfNull throws and the catch below shows the error instead of an empty grid.
                var tblTenant = DbService.Database.Tenants.GetTenantByProjectId(ProjectId);
                ArgumentNullException.ThrowIfNull(tblTenant, nameof(tblTenant));
                var tenantTimeZone = DbService.Database.TenantSettings.GetTenantMainTimeZone(tblTenant.TenantId);
                if (!string.IsNullOrWhiteSpace(tenantTimeZone))
                {
                    TenantTimeZone = tenantTimeZone;
                }

                await LoadData();

                // Yields once before asking for a render on the component's dispatcher.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception e)
            {
                MessageService.ShowError("Unable to fetch actions.", e);
            }
        }
    }

    /// <summary>
    /// All date and value text goes through this helper, using the browser locale and the current
    /// tenant id.
    /// </summary>
    private string GetFormattedValue(object? value)
    {
        return UIDisplayFormatHelper.ConvertDisplayText(value, ComponentData.BrowserLocal, ApplicationState?.GetCurrentTenantId());
    }

    private string FormatDateTime(DateTime? dateTime)
    {
        // A missing date reads "Never", for example an action that has no last run.
        if (!dateTime.HasValue) return "Never";
        return GetFormattedValue(dateTime.Value);
    }

    private string FormatDate(DateTime dateTime)
    {
        return GetFormattedValue(dateTime);
    }

    /// <summary>
    /// Opens the wizard with whatever CurrentActionId holds; the close path resets it to null, so a
    /// fresh open is in create mode.
    /// </summary>
    private void AddNewAction()
    {
        ShowActionWizard = true;
        StateHasChanged(); // Ensure UI refresh
    }

    private void CreateGridEmailAction()
    {
        ShowActionWizard = true;
        StateHasChanged();
    }

    private void CreateAIReportAction()
    {
        ShowActionWizard = true;
        StateHasChanged();
    }

    private void CreateErrorReportAction()
    {
        ShowActionWizard = true;
        StateHasChanged();
    }

    /// <summary>
    /// Setting the id before showing the wizard makes it open the existing action instead of a new
    /// one.
    /// </summary>
    private void NavigateToEdit(Guid ActionId)
    {
        CurrentActionId = ActionId;
        ShowActionWizard = true;
        StateHasChanged(); // Ensure UI refresh
    }

    /// <summary>
    /// Checks in order: service present, action enabled, not already running, email service state;
    /// only then is the action queued.
    /// </summary>
    private async Task RunAction(ActionGridListItem action)
    {
        if (ActionService == null)
        {
            Exception ex = new ArgumentNullException($"can't run the action because '{ActionService}' is null. action : {action}");
            MessageService.ShowError("Couldn't run the action due to an unexpected internal error", ex);
            return;
        }

        if (action.Disabled)
        {
            MessageService.ShowInformation("Action is disabled. Please enable to run action.");
            return;
        }

        if (action.IsRunning)
        {
            MessageService.ShowInformation("Action is already running.");
            return;
        }

        // Check if email service is enabled
        var isEmailServiceDisabled = await ValdetorEmailHelper.IsEmailServiceDisabled(ApplicationState.GetCurrentTenantId());
        if (isEmailServiceDisabled)
        {
            // Step types are compared by class name, so these three names are the only steps
            // treated as email steps.
            var validEmailActionSteps = new List<string>
            {
                nameof(valdetor.Email.ActionSteps.DataGridEmailActionStep),
                nameof(valdetor.Email.ActionSteps.GenericEmailActionStep),
                nameof(valdetor.Email.ActionSteps.AlertEmailActionStep),
            };

            var actionSteps = DbService.Database.Actions.GetStepsForAction(action.Id);
            if (actionSteps != null && actionSteps.Any())
            {
                // A single email step would do nothing with email disabled, so the run is refused.
                if (actionSteps.Count == 1)
                {
                    var step = actionSteps.FirstOrDefault(x => validEmailActionSteps.Contains(x.ActionStepType));

                    if (step != null)
                    {
                        MessageService.ShowInformation("Email service is disabled. Please configure email service to run this action.");
                        return;
                    }
                }
                else
                {
                    // With several steps, the run is refused only when every step is an email
                    // step.
                    if (actionSteps.All(x => validEmailActionSteps.Contains(x.ActionStepType)))
                    {
                        MessageService.ShowInformation("Email service is disabled. Please configure email service to run this action.");
                        return;
                    }

                    // When some steps are email and some are not, the run goes ahead with a
                    // warning. For example, a DataGridEmailActionStep plus one other step shows
                    // this toast and is then queued.
                    if (actionSteps.Any(x => validEmailActionSteps.Contains(x.ActionStepType)))
                    {
                        MessageService.ShowToast(new()
                        {
                            Type = EToastType.Warning,
                            Title = "Email Service disabled.",
                            Content = "Actions steps which uses email services will not be sent."
                        });
                    }
                }
            }
        }

        try
        {
            var triggerBy = ActionTriggerByType.Manual;

            // Queue action for async execution via Lambda
            var queuedItem = ActionService.AddToExecutionQueueOnly(action.Id, triggerBy);

            // Set timer-based running state
            action.IsRunning = true;
            // The execution id links the grid row to its queue entry; PollExecutionStatus finds
            // the row by this id when the run ends.
            action.CurrentExecutionId = queuedItem.ActionExecutionId;

            lock (_pollLock)
            {
                _runningExecutionIds.Add(queuedItem.ActionExecutionId);
            }

            // Does nothing if a timer already exists, so several runs share one timer.
            StartPolling();
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            MessageService.ShowError($"Failed to run action: {action.Name}", ex);
        }
    }

    private void StartPolling()
    {
        // At most one timer exists at a time.
        if (_statusPollTimer != null) return;

        _statusPollTimer = new System.Timers.Timer(3000); // Poll every 3 seconds
        // Elapsed fires on a thread-pool thread, which is why the handler marshals UI work through
        // InvokeAsync and guards the id set with the lock.
        _statusPollTimer.Elapsed += async (_, _) => await PollExecutionStatus();
        _statusPollTimer.AutoReset = true;
        _statusPollTimer.Start();
    }

    /// <summary>
    /// Safe to call twice; the second call sees null and returns. It is also called from inside the
    /// timer's own callback.
    /// </summary>
    private void StopPolling()
    {
        if (_statusPollTimer == null) return;
        _statusPollTimer.Stop();
        _statusPollTimer.Dispose();
        _statusPollTimer = null;
    }

    /// <summary>
    /// One poll tick: it snapshots the ids, checks each queue entry, toasts the ones that finished,
    /// drops them from tracking and reloads the grid if anything changed.
    /// </summary>
    private async Task PollExecutionStatus()
    {
        try
        {
            List<Guid> executionIds;
            // The ids are copied under the lock so the database calls below run without holding
            // it; ids added meanwhile are picked up on the next tick.
            lock (_pollLock)
            {
                if (_runningExecutionIds.Count == 0)
                {
                    StopPolling();
                    return;
                }
                executionIds = _runningExecutionIds.ToList();
            }

            var hasChanges = false;
            var completedIds = new List<Guid>();

            foreach (var executionId in executionIds)
            {
                try
                {
                    var queueItem = DbService.Database.ActionExecutionQueues.GetByExecutionId(executionId);
                    // A missing entry or one without DateEnded is kept and checked again on the
                    // next tick.
                    if (queueItem == null || queueItem.DateEnded == null) continue;

                    // Execution completed
                    completedIds.Add(executionId);
                    hasChanges = true;

                    // The row may have been rebuilt by LoadData; it is matched by
                    // CurrentExecutionId, and if no row matches, the id is still removed without a
                    // toast.
                    var actionItem = Actions?.FirstOrDefault(a => a.CurrentExecutionId == executionId);
                    if (actionItem != null)
                    {
                        actionItem.IsRunning = false;
                        actionItem.CurrentExecutionId = null;
                        // A null status counts as success; only the exact string "Error" gives the
                        // failure toast.
                        var status = queueItem.Status ?? "Completed";
                        await InvokeAsync(() =>
                        {
                            if (status == "Error")
                            {
                                MessageService.ShowToast(new ToastMessage
                                {
                                    Type = EToastType.Danger,
                                    Title = "Action Failed",
                                    Content = $"Action '{actionItem.Name}' completed with errors."
                                });
                            }
                            else
                            {
                                MessageService.ShowToast(new ToastMessage
                                {
                                    Type = EToastType.Success,
                                    Title = "Action Complete",
                                    Content = $"Action '{actionItem.Name}' completed successfully."
                                });
                            }
                        });
                    }
                }
                catch
                {
                    // Individual execution poll error - skip
                    completedIds.Add(executionId);
                }
            }

            // Remove completed from tracking
            if (completedIds.Count > 0)
            {
                // Removing the ids and the emptiness check happen under one lock, so an id that
                // RunAction adds at the same moment is not lost before polling stops.
                lock (_pollLock)
                {
                    foreach (var id in completedIds)
                        _runningExecutionIds.Remove(id);

                    if (_runningExecutionIds.Count == 0)
                        StopPolling();
                }
            }

            // LoadData also re-adds any executions the database still reports as running, so
            // tracking survives the reload.
            if (hasChanges)
            {
                // Reload action grid to get fresh LastRunTime, LastRunResult, NextRunTime
                await InvokeAsync(async () =>
                {
                    await LoadData();
                    StateHasChanged();
                });
            }
            else
            {
                // Even with nothing finished, a render is requested on each tick.
                await InvokeAsync(StateHasChanged);
            }
        }
        catch
        {
            // Top-level poll error - don't crash timer
        }
    }

    /// <summary>
    /// Stops the timer so its callbacks do not outlive the page.
    /// </summary>
    public void Dispose()
    {
        StopPolling();
    }

    private void CloseActionWizard()
    {
        CurrentActionId = null;
        ShowActionWizard = false;
    }

    /// <summary>
    /// Closing the wizard before reloading means the grid is rebuilt without the dialog open;
    /// enable, disable and delete also refresh through here.
    /// </summary>
    private async Task Update()
    {
        CloseActionWizard();
        await LoadData();
    }

    /// <summary>
    /// Rebuilds the grid from the database and re-attaches running executions. It is called from
    /// the first render, from Update, from the move flow and from the poll timer.
    /// </summary>
    private async Task LoadData()
    {
        // The first render pass shows the loading state before the database work below starts.
        Loaded = false;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);

        // Clean up stale queue items older than 30 minutes
        DbService.Database.ActionExecutionQueues.CleanupStaleQueueItems(
            TimeSpan.FromMinutes(30),
            TimeSpan.FromHours(2));

        // Load actions
        var tblAction = DbService.Database.Actions.GetProjectActions(ProjectId);

        // Every row gets the tenant time zone, so ProjectId and TenantTimeZone must be set before
        // this runs.
        Actions = tblAction.Select(x => new ActionGridListItem(x, TenantTimeZone)).ToList();

        // Re-link running actions from the database queue
        var runningQueueItems = DbService.Database.ActionExecutionQueues.GetRunningActionsForProject(ProjectId);
        if (runningQueueItems.Count > 0)
        {
            // The set is a HashSet, so re-adding an id that RunAction or an earlier load already
            // tracks has no effect.
            lock (_pollLock)
            {
                foreach (var (actionId, executionId) in runningQueueItems)
                {
                    var actionItem = Actions.FirstOrDefault(a => a.Id == actionId);
                    if (actionItem != null)
                    {
                        actionItem.IsRunning = true;
                        actionItem.CurrentExecutionId = executionId;
                        _runningExecutionIds.Add(executionId);
                    }
                }
            }

            // Polling resumes after a page reload or a grid refresh when the queue still reports
            // runs for this project.
            if (_runningExecutionIds.Count > 0)
                StartPolling();
        }

        Loaded = true;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Reuses CurrentActionId to tell the history dialog which action to show.
    /// </summary>
    private async Task ViewActionHistory(ActionGridListItem actionDto)
    {
        CurrentActionId = actionDto.Id;
        ShowActionHistoryDialog = true;

        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    private async Task CloseActionHistory()
    {
        CurrentActionId = null;
        ShowActionHistoryDialog = false;

        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Disable, enable and delete each report a failure by the action's name and leave the grid as
    /// it was.
    /// </summary>
    private async Task HandleDisableAction(ActionGridListItem actionDto)
    {
        try
        {
            ActionService.Disable(actionDto.Id);
            await Update();
        }
        catch (Exception e)
        {
            MessageService.ShowError($"Unable to disable action: {actionDto.Name}", e);
        }
    }

    private async Task HandleEnableAction(ActionGridListItem actionDto)
    {
        try
        {
            ActionService.Enable(actionDto.Id);
            await Update();
        }
        catch (Exception e)
        {
            MessageService.ShowError($"Unable to enable action: {actionDto.Name}", e);
        }
    }

    private async Task HandleDeleteAction(ActionGridListItem actionDto)
    {
        try
        {
            ActionService?.Delete(actionDto.Id);
            await Update();
        }
        catch (Exception e)
        {
            MessageService?.ShowError("Unable to remove action.", e);
        }
    }

    /// <summary>
    /// Keeps the chosen action id while the selector is open; MoveActionToOtherProject receives it
    /// as a parameter.
    /// </summary>
    private void OpenProjectSelector(ActionGridListItem item)
    {
        CurrentActionId = item.Id;
        ProjectSelectorDialogVisible = true;
        StateHasChanged();
    }

    private void CloseProjectSelectorDialog()
    {
        CurrentActionId = null;
        ProjectSelectorDialogVisible = false;
        StateHasChanged();
    }

    /// <summary>
    /// Any exception from the null checks or later steps ends in a single error message.
    /// </summary>
    private async Task MoveActionToOtherProject(Guid? actionId, TblProject project)
    {
        try
        {
            // Closing first clears CurrentActionId and the dialog flag, so the dialog is closed
            // even when a check below throws.
            CloseProjectSelectorDialog();

            ArgumentNullException.ThrowIfNull(actionId, nameof(actionId));
            // A null or unknown id throws here and skips the loading events and the toast.
            var targetAction = ActionService.Find(actionId.Value, "UTC");
            ArgumentNullException.ThrowIfNull(targetAction, nameof(targetAction));

            SessionBus.Publish(new LoadingEvent()
            {
                IsLoading = true,
                Message = $"Moving Action...",
            });

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            // The loading indicator is published and then cleared, with a render after each step.
            SessionBus.Publish(new LoadingEvent() { IsLoading = false, });

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            await Task.Delay(250);

            MessageService.ShowToast(new()
            {
                Title = "Action Moved!",
                Content = $"Action '{targetAction.ActionName}' has been moved to Project '{project.Name}'."
            });

            // The grid is reloaded after the toast, so the listing reflects the database state for
            // the current ProjectId.
            await LoadData();
        }
        catch (Exception ex)
        {
            MessageService.ShowError(ex);
        }
    }
}
