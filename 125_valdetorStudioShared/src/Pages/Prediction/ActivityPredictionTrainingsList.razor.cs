/*
 * Shows the activity prediction trainings of one project. Every action whose name starts with
 * "Activity Prediction -" counts as a training, and its state comes from that action's most recent
 * execution. On initialization the component first records executions that have already ended,
 * then loads the list and starts a five-second timer that reloads it, so state changes appear
 * without user action. Each reload raises OnTrainingCompleted once for a latest execution that
 * newly finished or failed, using the shared _completedExecutions set to suppress repeats.
 * Completed trainings can be passed to the parent through OnTrainingSelected or downloaded as an
 * HTML report fetched through the schedule service.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Shared.Services;
using valdetor.Studio.ExportData;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

namespace valdetor.Studio.Shared.Pages.Prediction
{
    public partial class ActivityPredictionTrainingsList : ComponentBase, IDisposable
    {
        /// <summary>
        /// Created once by StartAutoRefresh and cleared by Dispose, so null means no polling is
        /// active.
        /// </summary>
        private System.Timers.Timer? _refreshTimer;

        [Parameter]
        public Guid ProjectId { get; set; }

        [Parameter]
        public EventCallback<ActivityPredictionTrainingCompletedEventArgs> OnTrainingCompleted { get; set; }

        [Parameter]
        public EventCallback<ActivityPredictionTrainingItem> OnTrainingSelected { get; set; }

        [Parameter]
        public ActivityPredictionTrainingItem? SelectedTraining { get; set; }

        /// <summary>
        /// Supplies the current tenant name that DownloadReportAsync passes to the report lookup.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        [Inject]
        public required ILogger<ActivityPredictionTrainingsList> Logger { get; set; }

        [Inject]
        public required ActivityPredictionScheduleService ScheduleService { get; set; }

        [Inject]
        public required ExportDataService ExportDataService { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        private List<ActivityPredictionTrainingItem> Trainings { get; set; } = new List<ActivityPredictionTrainingItem>();

        /// <summary>
        /// Starts true and is set false after the first load attempt, whether that attempt
        /// succeeded or threw.
        /// </summary>
        private bool Loading { get; set; } = true;

        /// <summary>
        /// Holds execution ids that had already ended or have already triggered a notification. Ids
        /// are only added, never removed, so each execution raises OnTrainingCompleted at most once
        /// for the life of this component.
        /// </summary>
        private HashSet<Guid> _completedExecutions = new HashSet<Guid>();

        protected override async Task OnInitializedAsync()
        {
            // Pre-populate completed executions to prevent duplicate event notifications after page reload
            await InitializeCompletedExecutions();
            // Runs after the set is seeded, so executions that ended before this page opened are
            // already in it and do not fire notifications on the first load.
            await LoadTrainings();
            StartAutoRefresh();
        }

        /// <summary>
        /// Adds every execution with an end date, successful or failed, across all executions of
        /// each matching action, not only the latest one.
        /// </summary>
        private async Task InitializeCompletedExecutions()
        {
            try
            {
                // Get all activity prediction training actions
                var actions = DbService.Database.Actions.GetForProject(ProjectId, true)
                    .Where(a => a.ActionName.StartsWith("Activity Prediction -"))
                    .ToList();

                // For each action, get all executions and mark completed ones
                foreach (var action in actions)
                {
                    var executions = DbService.Database.ActionExecutionQueues.GetByAction(action.ActionId);
                    foreach (var execution in executions)
                    {
                        if (execution.DateEnded.HasValue)
                        {
                            _completedExecutions.Add(execution.ActionExecutionId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Log but don't fail - this is just an optimization
                Logger.LogWarning(ex, "Error initializing completed executions set");
            }
            await Task.CompletedTask;
        }

        /// <summary>
        /// Blazor calls this after OnInitializedAsync and again each time the parent supplies
        /// parameters, so a new ProjectId reloads the list.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await LoadTrainings();
        }

        /// <summary>
        /// Lets a parent holding a reference to this component force a reload outside the timer.
        /// </summary>
        public async Task RefreshAsync()
        {
            await LoadTrainings();
        }

        /// <summary>
        /// Rebuilds Trainings from the database on each call and replaces the list in one
        /// assignment, with the newest-created action first.
        /// </summary>
        private async Task LoadTrainings()
        {
            try
            {
                // Find all actions for this project that are activity prediction trainings
                // Action names follow pattern: "Activity Prediction - {TargetActivity}"
                var actions = DbService.Database.Actions.GetForProject(ProjectId, true)
                    .Where(a => a.ActionName.StartsWith("Activity Prediction -"))
                    .OrderByDescending(a => a.DateCreated)
                    .ToList();

                var items = new List<ActivityPredictionTrainingItem>();

                foreach (var action in actions)
                {
                    // Find the most recent execution for this action
                    var executions = DbService.Database.ActionExecutionQueues.GetByAction(action.ActionId);
                    // Only the latest execution by creation time decides the row's state; older
                    // executions are ignored here.
                    var execution = executions.OrderByDescending(e => e.DateCreated).FirstOrDefault();

                    var item = new ActivityPredictionTrainingItem
                    {
                        ActionId = action.ActionId,
                        ExecutionId = execution?.ActionExecutionId,
                        TargetActivity = action.ActionName.Replace("Activity Prediction - ", ""),
                        DatasetName = GetDatasetNameFromAction(action),
                        ScheduledTime = execution?.DateCreated ?? action.DateCreated
                    };

                    if (execution != null)
                    {
                        // The flags come from the two timestamps and Status. No start and no end
                        // means pending, a start without an end means running, an end with any
                        // status other than "Error" means completed, and "Error" alone marks an
                        // error. For example, DateStarted set, DateEnded null and Status "Error"
                        // gives both IsRunning and HasError.
                        item.IsPending = !execution.DateStarted.HasValue && !execution.DateEnded.HasValue;
                        item.IsRunning = execution.DateStarted.HasValue && !execution.DateEnded.HasValue;
                        item.IsCompleted = execution.DateEnded.HasValue && execution.Status != "Error";
                        item.HasError = execution.Status == "Error";

                        // Check for newly completed executions
                        if (item.IsCompleted && !_completedExecutions.Contains(execution.ActionExecutionId))
                        {
                            _completedExecutions.Add(execution.ActionExecutionId);
                            await NotifyTrainingCompleted(action.ActionId, execution.ActionExecutionId, true);
                        }
                        else if (item.HasError && !_completedExecutions.Contains(execution.ActionExecutionId))
                        {
                            _completedExecutions.Add(execution.ActionExecutionId);
                            await NotifyTrainingCompleted(action.ActionId, execution.ActionExecutionId, false);
                        }
                    }

                    items.Add(item);
                }

                Trainings = items;
                Loading = false;
                // Runs StateHasChanged through the renderer's dispatcher, which the timer path
                // needs because it starts on a thread-pool thread.
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                // On failure the previous Trainings list stays in place and only Loading is
                // cleared.
                Logger.LogError(ex, "Error loading activity prediction trainings");
                Loading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Reads DatasetId from the JSON settings of the action's first step and looks up that
        /// dataset's name. A missing step, missing settings, missing key, unknown dataset, or any
        /// parse or conversion exception all yield "Unknown".
        /// </summary>
        private string GetDatasetNameFromAction(TblAction action)
        {
            try
            {
                // Get the first step
                var step = action.TblActionSteps.FirstOrDefault();
                if (step?.ActionStepSettings == null)
                    return "Unknown";

                var settings = JsonConvert.DeserializeObject<dynamic>(step.ActionStepSettings);

                if (settings?.DatasetId is not null)
                {
                    // A value that cannot convert to a Guid throws here and ends in "Unknown"
                    // through the catch below.
                    Guid datasetId = (Guid)settings.DatasetId;
                    var dataset = DbService.Database.Datasets.Get(datasetId);
                    return dataset?.DatasetName ?? "Unknown";
                }
            }
            catch
            {
                // Ignore parsing errors
            }

            return "Unknown";
        }

        private async Task NotifyTrainingCompleted(Guid actionId, Guid executionId, bool success)
        {
            // Does nothing when the parent bound no handler; completions are then still recorded
            // in the set but not reported.
            if (OnTrainingCompleted.HasDelegate)
            {
                await OnTrainingCompleted.InvokeAsync(new ActivityPredictionTrainingCompletedEventArgs
                {
                    ActionId = actionId,
                    ExecutionId = executionId,
                    Success = success
                });
            }
        }

        private async Task SelectTrainingAsync(ActivityPredictionTrainingItem training)
        {
            // Pending, running and failed rows are not selectable; only a completed row without an
            // error reaches the parent.
            if (!training.IsCompleted || training.HasError)
                return;

            if (OnTrainingSelected.HasDelegate)
            {
                await OnTrainingSelected.InvokeAsync(training);
            }
        }

        private async Task DownloadReportAsync(ActivityPredictionTrainingItem training)
        {
            // A training with no execution has no report to fetch, so the user sees an error
            // message instead.
            if (!training.ExecutionId.HasValue)
            {
                MessageService.ShowError(L["Prediction.TrainingExecutionNotAvailable"], null);
                return;
            }

            try
            {
                // Get HTML content from the execution queue result
                var tenantName = ApplicationState.GetCurrentTenantName();
                var htmlContent = await ScheduleService.GetHtmlReportAsync(training.ActionId, training.ExecutionId.Value, tenantName);
                // Null and empty content are treated the same way: the case is logged as a warning
                // and shown to the user as a missing report.
                if (string.IsNullOrEmpty(htmlContent))
                {
                    Logger.LogWarning("No HTML report found for training {ActionId}, execution {ExecutionId}", training.ActionId, training.ExecutionId);
                    MessageService.ShowError(L["Prediction.HtmlReportNotFound"], null);
                    return;
                }

                // For target "Approve Order" the file is named "ActivityPrediction_Approve
                // Order_Report.html".
                var fileName = $"ActivityPrediction_{training.TargetActivity}_Report.html";
                var fileBytes = System.Text.Encoding.UTF8.GetBytes(htmlContent);

                // Trigger download
                await ExportDataService.Download(fileBytes, fileName, null);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to download report for training {ActionId}, execution {ExecutionId}", training.ActionId, training.ExecutionId);
                MessageService.ShowError(L["Prediction.FailedToDownloadReport"], null);
            }
        }

        private void StartAutoRefresh()
        {
            // Prevents a second timer if this method is called again.
            if (_refreshTimer != null)
                return;

            // The interval is 5000 ms, and AutoReset keeps the timer firing every five seconds
            // until Dispose stops it.
            _refreshTimer = new System.Timers.Timer(5000);
            _refreshTimer.Elapsed += OnRefreshTimerElapsed;
            _refreshTimer.AutoReset = true;
            _refreshTimer.Start();
        }

        /// <summary>
        /// Elapsed is raised on a thread-pool thread, so the reload is marshalled onto the
        /// component's dispatcher with InvokeAsync.
        /// </summary>
        private async void OnRefreshTimerElapsed(object? sender, ElapsedEventArgs e)
        {
            await InvokeAsync(LoadTrainings);
        }

        public void Dispose()
        {
            // Stops and unsubscribes before disposing so no further Elapsed calls reach this
            // component after it leaves the page. Setting the field to null makes a repeated
            // Dispose do nothing.
            if (_refreshTimer != null)
            {
                _refreshTimer.Stop();
                _refreshTimer.Elapsed -= OnRefreshTimerElapsed;
                _refreshTimer.Dispose();
                _refreshTimer = null;
            }
        }
    }

    /// <summary>
    /// Plain data holder for a dataset's id, display name and a loaded flag, with no behavior of
    /// its own.
    /// </summary>
    public class PredictionDatasetInfo
    {
        public Guid DatasetId { get; set; }
        public string DatasetName { get; set; } = string.Empty;
        public bool IsLoaded { get; set; }
    }
}
