/*
 * Code-behind for a Blazor component that shows a notebook's output and, outside ValdetorAppMode,
 * its tabs. In ValdetorAppMode the first render checks once whether the notebook's dataset has
 * changed, then starts a PeriodicTimer that repeats the check in the background. It also publishes
 * the dataset's last extraction time on the session bus. Each check loads the log through
 * ValdetorCache, asks the cache whether it differs, and publishes DatasetsHasChangesEvent when it
 * does. Tab changes and pins are passed to the parent's callbacks, and Dispose stops the timer
 * loop.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using valdetor.DatabaseRepository;
using Microsoft.AspNetCore.Components;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Enums;
using valdetor.BlockViews.CommonViews.Process;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using MSLogLevel = Microsoft.Extensions.Logging.LogLevel;
using valdetor.Studio.Shared.Resources;
using valdetor.BlockViews.CommonViews.LogOverview;
using System.Threading;
using valdetor.Shared.Events;
using valdetor.Studio.TenantCache;
using valdetor.BlockViews.CommonViews.ShowData;
using valdetor.Studio.Shared.Components.Dashboard;

namespace valdetor.Studio.Shared.Pages.Notebook.Components
{
    public partial class NotebookOutputContent : ComponentBase, IDisposable
    {
        // Timer for checking dataset updates
        public TimeSpan UpdateInterval = TimeSpan.FromSeconds(10);  // Default to 10 Seconds.

        /// <summary>
        /// Handles notebook events and refreshes the tabs.
        /// </summary>
        private async Task HandleNotebookEvent()
        {
            // Re-render tabs in case notebook/dashboard changed
            if (NotebookTabsRef != null)
            {
                // This is null whenever the tabs are not rendered: in ValdetorAppMode, with
                // ShowTabs false, or without a dashboard.
                await NotebookTabsRef.Refresh();
            }
        }

        /// <summary>
        /// Supplies ValdetorAppMode, which gates the timer setup, and the tenant checks that every
        /// dataset check needs.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required valdetor.Shared.Services.MessageService MessageService { get; set; }

        [Inject]
        public required valdetor.ComponentBus.ISessionBus SessionBus { get; set; }

        [Parameter]
        public ValdetorNotebook? Notebook { get; set; }

        [Parameter]
        public TabItem? CurrentTab { get; set;}

        [Parameter]
        public bool ShowTabs { get; set; }

        [Parameter]
        public List<TabItem> Tabs { get; set; } = null!;

        [Parameter]
        public EventCallback<TabItem> OnTabChanged { get; set; }

        [Parameter]
        public EventCallback<TabItem> OnNotebookPinned { get; set; }

        [Parameter]
        public EventCallback<FilterBlock> OnAddFilter { get; set; }

        [Parameter]
        public EventCallback<FilterBlock> OnRemoveFilter { get; set; }

        [Parameter]
        public EventCallback<ValdetorProcessMapSettings> OnProcessMapSettingsChanged { get; set; }

        [Parameter]
        public ValdetorProcessMapSettings? ProcessMapSettings { get; set; }

        [Parameter]
        public bool ReadOnly { get; set; }

        [Parameter]
        public bool IsBaseKnowledge { get; set; }

        [Inject]
        public required ILogger<NotebookOutputContent> Log { set; get; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Reference to the ValdetorProcessMap component
        /// </summary>
        public ValdetorProcessMap? ValdetorProcessMapReference { get; set; }

        /// <summary>
        /// Reference to the MultipleVariations component
        /// </summary>
        public Studio.VariantDna.VariantOverview.VariantDnaInfo? VariantDnaInfoReference { get; set; }

        /// <summary>
        /// Reference to the LogOverviewComponent
        /// </summary>
        public LogOverviewComponent? LogOverviewComponentReference { get; set; }

        /// <summary>
        /// Reference to the ShowData component
        /// </summary>
        public SuperShowDataComponent? SuperShowDataComponentReference { get; set; }
        /// <summary>
        /// Used by GetThumbnailContainerId when the current tab shows the Dashboard view; it stays
        /// null until that child has rendered.
        /// </summary>
        public SuperDashboardComponent? SuperDashboardComponentReference { get; set; }
        public Studio.Shared.Pages.Notebook.Views.NotebookView? NotebookViewReference { get; set; }
        /// <summary>
        /// Created only in OnAfterRenderAsync and disposed in Dispose; disposing it makes
        /// WaitForNextTickAsync return false, which ends the loop in StartDatasetUpdateTimer.
        /// </summary>
        public PeriodicTimer? DatasetUpdateTimer { get; private set; }
        public NotebookTabs? NotebookTabsRef { get; set; }

        // Track if we have an initialization error to prevent cascading failures
        private bool HasInitializationError { get; set; }

        // Set in Dispose so a first render still awaiting its check starts no timer
        private bool _disposed;

        /// <summary>
        /// A null Notebook is logged and marks HasInitializationError without throwing. A null
        /// NotebookDashboard is only logged, so a notebook without a dashboard still renders.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                if (Notebook == null)
                {
                    Log.LogWarning("NotebookOutputContent initialized with null Notebook");
                    HasInitializationError = true;
                    return;
                }

                if (Notebook.NotebookDashboard == null)
                {
                    Log.LogWarning("NotebookOutputContent initialized with null NotebookDashboard for notebook {NotebookId}", Notebook.NotebookId);
                    // Don't set error flag - dashboards are optional
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error during NotebookOutputContent initialization");
                HasInitializationError = true;
                // Note: Don't rethrow - let the component render what it can
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// The steps run in a fixed order: one check is awaited, the disposal flag is tested, the
        /// timer is started, and then the extraction time is loaded and published. The dataset id
        /// is read before any await.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The timer is created only on the first render, and only in ValdetorAppMode. Tabs
            // render only outside ValdetorAppMode, so a single instance never does both.
            if (firstRender && ApplicationState.ValdetorAppMode && Notebook != null)
            {
                var datasetId = Notebook.Investigation?.DatasetId;

                // Check if notebook's dataset has updates
                await CheckDatasetUpdateAvailable();
                // Dispose may run while the first check is being awaited; creating the timer after
                // that point would leave a running loop that nothing ever disposes.
                if (_disposed) return;

                // Start the timer to check for dataset updates periodically
                DatasetUpdateTimer = new PeriodicTimer(this.UpdateInterval);
                // Fire-and-forget: the returned task is discarded, so StartDatasetUpdateTimer
                // catches its own exceptions rather than leaving them unobserved.
                _ = StartDatasetUpdateTimer();

                // Find the extraction time of the dataset and publish it
                var lastExtractionTime = await GetLastExtractionTime(datasetId);
                // Published even when the extraction time is null, for example when no log could
                // be loaded.
                SessionBus.Publish(new AnalysisLastDatasetExtractionEvent()
                {
                    ExtractionDate = lastExtractionTime,
                    NotebookId = Notebook.NotebookId
                });
            }
        }

        /// <summary>
        /// Loops once per UpdateInterval tick (10 seconds by default) until the timer is disposed.
        /// Any exception that reaches the catch ends periodic checking for the rest of the
        /// component's life and is only logged.
        /// </summary>
        private async Task StartDatasetUpdateTimer()
        {
            try
            {
                if (DatasetUpdateTimer != null)
                {
                    while (await DatasetUpdateTimer.WaitForNextTickAsync())
                    {
                        await CheckDatasetUpdateAvailable();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageService.LogError("Dataset Updater offline.", ex);
            }
        }

        /// <summary>
        /// Does nothing without a dataset id or a current tenant. When loading fails, GenerateLog
        /// has already shown an error and returns null, so no comparison is made. Other errors are
        /// shown to the user and swallowed, so a failing check never stops the timer loop.
        /// </summary>
        private async Task CheckDatasetUpdateAvailable()
        {
            try
            {
                var datasetId = Notebook?.Investigation?.DatasetId;
                if (datasetId != null && ApplicationState.HasTenant())
                {
                    var newLogDataset = await GenerateLog(datasetId);
                    if (newLogDataset != null)
                    {
                        // Check if dataset has changed
                        bool datasetChanged = ValdetorCache.HasDatasetChanged(ApplicationState.GetCurrentTenantName(), datasetId.Value, newLogDataset);
                        Log.LogDebug($"CheckDatasetUpdateAvailable - datasetChanged = {datasetChanged}");
                        if (datasetChanged)
                        {
                            // HasChanges is always true here, because the event is published only
                            // when the cache reports a change.
                            SessionBus.Publish(new DatasetsHasChangesEvent()
                            {
                                DatasetIds = [datasetId.Value],
                                EntityId = Notebook?.NotebookId,
                                HasChanges = datasetChanged
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError("Unable to check for updated dataset", ex);
            }
        }

        /// <summary>
        /// Returns null for a null id or for any load failure, after showing an error. A missing
        /// dataset file gets a specific message naming the dataset; every other exception gets a
        /// generic one. Callers therefore only need to test for null.
        /// </summary>
        private async Task<SuperLog?> GenerateLog(Guid? datasetId)
        {
            try
            {
                if (datasetId == null)
                {
                    return null;
                }
                return await ValdetorCache.GetOrLoadLogAsync((Guid)datasetId);
            }
            catch (DatasetFileMissingException missingEx)
            {
                MessageService.ShowError($"Dataset file missing: '{missingEx.DatasetName}'. The data file for this notebook cannot be found on disk (dataset id {missingEx.DatasetId}). Please contact your administrator.", missingEx);
                return null;
            }
            catch (Exception ex)
            {
                MessageService.ShowError("Unable to generate log", ex);
                return null;
            }
        }

        /// <summary>
        /// Null when there is no dataset id, when the log could not be loaded, or when the log
        /// reports no extraction time.
        /// </summary>
        private async Task<DateTime?> GetLastExtractionTime(Guid? datasetId)
        {
            if (datasetId == null) return null;

            var newLogDataset = await GenerateLog(datasetId);

            if (newLogDataset != null)
            {
                var lastExtractionDate = newLogDataset.GetLastExtractionLocalTime();
                if (lastExtractionDate != null)
                    return lastExtractionDate;
            }

            return null;
        }

        /// <summary>
        /// With a null Notebook the tab change is dropped and the parent callback is not invoked.
        /// Otherwise CurrentTab is set locally first, so this component uses the new tab until the
        /// parent supplies a value again.
        /// </summary>
        private async Task HandleTabChanged(TabItem tab)
        {
            try
            {
                if (Notebook == null)
                {
                    Log.LogWarning("HandleTabChanged called with null Notebook");
                    return;
                }

                CurrentTab = tab;
                await OnTabChanged.InvokeAsync(CurrentTab);
            }
            catch (Exception ex)
            {
                // The tab is not checked for null, so the log message falls back to "unknown" when
                // it has no display name.
                Log.LogError(ex, "Error in HandleTabChanged for tab {TabName}", tab?.DisplayName ?? "unknown");
                // Don't rethrow - tab change failure shouldn't break the component
                MessageService.ShowError(ex);
            }
        }

        private async Task HandlePinNotebook(TabItem tab)
        {
            await OnNotebookPinned.InvokeAsync(tab);
        }

        /// <summary>
        /// Maps the current tab's view to the matching child component reference and returns that
        /// child's container id. If the reference is still null because the child has not rendered,
        /// null is returned without logging. Only a null tab or an unlisted view reaches the log
        /// message below.
        /// </summary>
        public string? GetThumbnailContainerId()
        {
            if (CurrentTab != null)
            {
                switch (CurrentTab.View)
                {
                    case ENotebookViewType.Map:
                        return ValdetorProcessMapReference?.GetContainerId();
                    case ENotebookViewType.Overview:
                        return LogOverviewComponentReference?.GetContainerId();
                    case ENotebookViewType.Dashboard:
                        return SuperDashboardComponentReference?.GetContainerId();
                    case ENotebookViewType.MultipleVariations:
                        return VariantDnaInfoReference?.GetContainerId();
                    case ENotebookViewType.ShowData:
                        return SuperShowDataComponentReference?.GetContainerId();
                
                    default:
                        break;
                }
            }

            Log.LogInformation($"Cannot determine ThumbnailContainerId. {this.GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
            return null;
        }

        /// <summary>
        /// The flag is set before the timer is disposed, so a first render still awaiting its
        /// initial check sees it and never creates a timer. Disposing the timer ends any running
        /// loop.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;
            DatasetUpdateTimer?.Dispose();
        }
    }
}
