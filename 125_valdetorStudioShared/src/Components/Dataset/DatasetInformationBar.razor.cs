/*
 * Blazor component that shows the current dataset's name and a row of actions: update the dataset
 * when a change is found, mark a failed enrichment run, open log enrichment or the pipeline queue,
 * and show the data. It learns which dataset to show from two session bus events: one sets the
 * dataset directly, and the other finds it through the notebook of a selected analysis and also
 * loads the latest pipeline run. After the first render it checks for changes once, then a
 * PeriodicTimer repeats the check every UpdateInterval through ValdetorCache. Handlers set state
 * fields and request a re-render through InvokeAsync, and Dispose unsubscribes the bus handlers
 * and stops the timer loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Shared;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.DatasetPipelines;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Studio.Shared.Pages.Admin.PipelineQueue;
using valdetor.Studio.Shared.Resources;
using valdetor.Engine.Model.Super;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Studio.TenantCache;
using jalleTia;

namespace valdetor.Studio.Shared.Components.Dataset
{
    /// <summary>
    /// Implements IDisposable so that Blazor calls Dispose when the component is removed, which
    /// releases the bus subscriptions and the update timer.
    /// </summary>
    public class DatasetInformationBar : ComponentBase, IDisposable
    {
        /// <summary>
        /// Supplies the tenant read in OnInitialized, the notebook lookup used by
        /// UpdateBasedOnNotebook, GetCurrentTenant for HandleShowData, and UpdateDatasets for the
        /// update link.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// When true, the log enrichment button is replaced by a view pipeline queue button. Each
        /// UpdateDatasetInformationBarEvent also overwrites this value, so the bus can change it
        /// after the parent has set it.
        /// </summary>
        [Parameter]
        public bool HideEnrichmentButton { get; set; } = false;

        [Inject]
        required public ISessionBus SessionBus { get; set; }

        [Inject]
        required public ValdetorDbService DbService { get; set; }

        [Inject]
        required public MessageService MessageService { get; set; }

        [Inject]
        required public ILogger<DatasetInformationBar> Log { get; set; }


        [Inject]
        required public NavigationManager Navigator { get; set; }

        [Inject]
        required public IStringLocalizer<SharedResources> L { get; set; }


        /// <summary>
        /// Holds the ids returned by Subscribe so that Dispose can unsubscribe each handler.
        /// Without them the bus would keep calling into a removed component.
        /// </summary>
        public List<Guid> Subscriptions { get; set; }

        /// <summary>
        /// Read once in OnInitialized. CheckDatasetUpdateAvailable skips its check while this is
        /// null, whereas HandleShowData asks ApplicationState for the tenant on every click.
        /// </summary>
        public TblTenant CurrentTenant { get; private set; }

        public PeriodicTimer UpdateTimer { get; private set; }

        /// <summary>
        /// Period of the change check. It is read only when the timer is created after the first
        /// render, so changing it afterwards does not affect a running timer. At 10 seconds the
        /// check runs about six times a minute.
        /// </summary>
        public TimeSpan UpdateInterval = TimeSpan.FromSeconds(10);

        public TblDataset CurrentDataset { get; set; }

        /// <summary>
        /// Drives the pulsing update link. CheckDatasetUpdateAvailable sets it, and
        /// HandleUpdateDataset clears it before it starts the update.
        /// </summary>
        public bool DatasetHasChanges { get; private set; } = false;

        /// <summary>
        /// Rows passed to the pipeline queue dialog. ClosePipelineQueueDialog resets them to null.
        /// </summary>
        public List<TblDatasetPipelineQueue> PipelineQueues { get; private set; } = null;

        public bool PipelineQueueDialogVisible { get; private set; } = false;

        public PeriodicTimer DatasetUpdateTimer { get; private set; }


        /// <summary>
        /// The three latest-run fields are set together only when the latest run's RunResult equals
        /// "error", ignoring case. They drive the warning icon and its tooltip text.
        /// </summary>
        public TblDatasetPipelineQueue LatestPipeline { get; private set; } = null;

        public bool LatestEnrichmentHasError { get; private set; } = false;

        public string LatestEnrichmentErrorMessage { get; private set; } = null;


        protected override void OnInitialized()
        {
            // Both handlers finish with InvokeAsync(StateHasChanged), so the re-render is
            // dispatched to the renderer whichever thread the bus uses to call them.
            this.Subscriptions = new List<Guid>
            {
                this.SessionBus.Subscribe<UpdateDatasetInformationBarEvent>(async x => await Update(x)),
                this.SessionBus.Subscribe<AnalysisSelectedEvent>(async x => await UpdateBasedOnNotebook(x))
            };

            // Null-conditional access leaves CurrentTenant null if the cascaded state or its
            // container is missing, and that turns off the change check.
            this.CurrentTenant = this.ApplicationState?.ApplicationStateContainer?.CurrentTenant;
        }

        protected async override void OnAfterRender(bool firstRender)
        {
            // Limited to the first render so that later renders do not create more timers and
            // loops.
            if (firstRender)
            {
                // Checks at once, so a pending change is flagged without waiting a full interval.
                await CheckDatasetUpdateAvailable();

                this.DatasetUpdateTimer = new PeriodicTimer(UpdateInterval);
                // The awaited loop runs for the rest of the component's lifetime, and this is the
                // only place that starts it.
                await StartDatasetUpdateTimer();
            }
        }

        private async Task StartDatasetUpdateTimer()
        {
            try
            {
                if (this.DatasetUpdateTimer != null)
                {
                    // WaitForNextTickAsync returns false once the timer is disposed in Dispose,
                    // and that ends this loop.
                    while (await this.DatasetUpdateTimer.WaitForNextTickAsync())
                    {
                        await CheckDatasetUpdateAvailable();
                    }
                }
            }
            catch (Exception e)
            {
                // An exception that reaches here stops the periodic checks for good.
                // CheckDatasetUpdateAvailable catches its own errors, so a single failed check
                // does not end the loop.
                MessageService.LogWarning("DatasetInformationBar StartDatasetUpdateTimer", e);
            }
        }

        /// <summary>
        /// Replaces the dataset and the hide flag from the event. It leaves DatasetHasChanges and
        /// the latest-run error fields unchanged, and the next timer tick re-evaluates the change
        /// flag.
        /// </summary>
        private async Task Update(UpdateDatasetInformationBarEvent x)
        {
            this.CurrentDataset = x.Dataset;
            this.HideEnrichmentButton = x.HideEnrichmentButton;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Publishes a ShowDataDialogEvent on every click. CaseView is filled only when a log could
        /// be loaded; with no dataset, no tenant or a failed load, the event is published without
        /// it.
        /// </summary>
        private async void HandleShowData()
        {
            try
            {
                var showDataDialogEvent = new ShowDataDialogEvent();
                // GenerateLog catches its own exceptions and returns null, so the catch below
                // handles only failures outside the log load, such as in GetCurrentTenant or
                // Publish.
                var log = await GenerateLog(CurrentDataset, this.ApplicationState.GetCurrentTenant());

                if (log?.CaseView != null)
                {
                    showDataDialogEvent.CaseView = log.CaseView;
                }

                this.SessionBus.Publish(showDataDialogEvent);
            }
            catch (Exception e)
            {
                MessageService.ShowError(L["Dataset.UnableToShowData"], e);
            }
        }

        /// <summary>
        /// Returns null when the dataset or tenant is missing or the load throws, and callers treat
        /// null as having no log. The tenant is only tested for null and is not passed on; the log
        /// is looked up by dataset id alone.
        /// </summary>
        private async Task<SuperLog> GenerateLog(TblDataset dataset, TblTenant tenant)
        {
            try
            {
                if (dataset == null)
                {
                    return null;
                }
                if (tenant == null)
                {
                    return null;
                }

                return await ValdetorCache.GetOrLoadLogAsync(dataset.DatasetId);
            }
            catch (DatasetFileMissingException ex)
            {
                // A missing dataset file is logged as a warning naming the dataset and its id
                // rather than shown to the user, because the bar still works without log-derived
                // fields.
                MessageService.LogWarning($"Dataset file missing: '{ex.DatasetName}' (id {ex.DatasetId}). " +
                    "Information bar will skip log-derived fields.", ex);
                return null;
            }
            catch (Exception e)
            {
                MessageService.LogWarning("Unable to generate log", e);
                return null;
            }
        }

        /// <summary>
        /// Resolves the dataset from the selected analysis's notebook. A null event or null
        /// AnalysisID does nothing. When the notebook's dataset equals the current one, the reload
        /// is skipped and the error fields keep their values, so reselecting the same analysis
        /// costs no database calls.
        /// </summary>
        private async Task UpdateBasedOnNotebook(AnalysisSelectedEvent x)
        {
            try
            {
                if (x != null)
                {
                    if (x.AnalysisID != null)
                    {
                        var notebook = this.ApplicationState.GetNotebookFromProject(x.AnalysisID.Value);
                        if (notebook?.Investigation?.DatasetId != null)
                        {
                            // For example, switching from dataset A to dataset B loads B and its
                            // latest run, while a second selection of B goes straight to the
                            // re-render at the end.
                            if (CurrentDataset?.DatasetId != notebook.Investigation.DatasetId)
                            {
                                // Get may return null. In that case CurrentDataset becomes null,
                                // the pipeline lookup is skipped and the previous error fields
                                // stay as they were.
                                CurrentDataset = DbService.Database.Datasets.Get(notebook.Investigation.DatasetId);
                                if (CurrentDataset != null)
                                {
                                    var pipeline = DbService.Database.DatasetPipelineQueue.GetLatestPipelineForDataset(CurrentDataset.DatasetId);
                                    // Only a latest run whose RunResult is "error" sets the
                                    // marker. Any other result, or no run at all, clears all three
                                    // error fields.
                                    if (pipeline != null && string.Equals(pipeline.RunResult, "error", StringComparison.OrdinalIgnoreCase))
                                    {
                                        LatestPipeline = pipeline;
                                        LatestEnrichmentHasError = true;
                                        LatestEnrichmentErrorMessage = pipeline.ErrorText;
                                        // The one-millisecond delay yields once before the
                                        // re-render is requested. The same pattern is used by the
                                        // other handlers in this component.
                                        await Task.Delay(1);
                                        await InvokeAsync(StateHasChanged);
                                        return;
                                    }
                                    else
                                    {
                                        LatestPipeline = null;
                                        LatestEnrichmentHasError = false;
                                        LatestEnrichmentErrorMessage = null;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A notebook without an investigation dataset clears the dataset, the
                            // pipeline data and the error state, so the bar shows no stale name.
                            CurrentDataset = null;
                            LatestPipeline = null;
                            PipelineQueues = null;
                            LatestEnrichmentHasError = false;
                            LatestEnrichmentErrorMessage = null;
                        }

                        await Task.Delay(1);
                        await InvokeAsync(StateHasChanged);
                    }
                }
            }
            catch (Exception e)
            {
                MessageService.ShowError(L["Dataset.UnableToUpdateDataset"], e);
            }
        }

        /// <summary>
        /// Sets DatasetHasChanges to true and re-renders only when ValdetorCache reports a change.
        /// Every other path sets it to false without calling StateHasChanged, so a cleared flag
        /// appears only at the next render.
        /// </summary>
        private async Task CheckDatasetUpdateAvailable()
        {
            try
            {
                if (CurrentDataset != null && CurrentTenant != null)
                {
                    var log = await GenerateLog(CurrentDataset, CurrentTenant);

                    // A null log means the load failed or was skipped, and the flag then falls
                    // through to false.
                    if (log != null)
                    {
                        // The comparison is keyed by the tenant name and the dataset id, and the
                        // loaded log is passed in for the check.
                        var datasetChanged = ValdetorCache.HasDatasetChanged(CurrentTenant.Name, CurrentDataset.DatasetId, log);
                        Log.LogDebug($"CheckDatasetUpdateAvailable - datasetChanged = {datasetChanged}");
                        if (datasetChanged)
                        {
                            DatasetHasChanges = true;
                            await Task.Delay(1);
                            await InvokeAsync(StateHasChanged);
                            return;
                        }
                    }
                }

                DatasetHasChanges = false;
            }
            catch (Exception e)
            {
                MessageService.LogError("Unable to check for new updated dataset", e);
            }
        }

        /// <summary>
        /// Clears the flag first, so the link disappears at the click's re-render even if the
        /// update fails. The next timer tick sets it again if a change is still found.
        /// </summary>
        private async Task HandleUpdateDataset()
        {
            try
            {
                DatasetHasChanges = false;
                if (CurrentDataset != null)
                {
                    // Sends a one-element list holding the current dataset id, with the second
                    // argument false.
                    await this.ApplicationState.UpdateDatasets(new List<Guid>() { CurrentDataset.DatasetId }, false);
                }
            }
            catch (Exception e)
            {
                MessageService.ShowError(L["Dataset.UnableToUpdateDataset"], e);
            }
        }

        /// <summary>
        /// Closes the dialog and drops its rows, so the next opening loads them again.
        /// </summary>
        private async Task ClosePipelineQueueDialog()
        {
            PipelineQueues = null;
            PipelineQueueDialogVisible = false;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// A non-empty list is shown as given; the error icon uses this to show only the latest
        /// failed run. A null or empty list falls back to every queue row for the current dataset,
        /// and with no dataset nothing happens.
        /// </summary>
        private async Task HandleViewPipelineQueue(List<TblDatasetPipelineQueue> tblDatasetPipelineQueues = null)
        {
            try
            {
                if (tblDatasetPipelineQueues?.Any() == true)
                {
                    PipelineQueues = tblDatasetPipelineQueues;
                    PipelineQueueDialogVisible = true;

                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
                else if (CurrentDataset is not null)
                {
                    PipelineQueues = DbService.Database.DatasetPipelineQueue.GetPipelineForDataset(CurrentDataset.DatasetId);
                    PipelineQueueDialogVisible = true;

                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception e)
            {
                MessageService.ShowError(L["Dataset.UnableToViewPipelineQueue"], e);
            }
        }

        /// <summary>
        /// Opens the enrichment page of the first notebook of a dataset whose Source is "pipeline",
        /// ignoring case. An empty Source returns silently, and any other source does nothing.
        /// </summary>
        private void HandleViewLogEnrichment()
        {
            try
            {
                // Both checks show an information message and stop before DatasetPipelineIO is
                // built from the database.
                if (DbService.Database == null)
                {
                    MessageService.ShowInformation(L["Dataset.UnableToViewEnrichmentNoDb"]);
                    return;
                }

                if (CurrentDataset == null)
                {
                    MessageService.ShowInformation(L["Dataset.UnableToViewEnrichmentNoDataset"]);
                    return;
                }

                var datasetPipelineIO = new DatasetPipelineIO(DbService.Database);

                if (String.IsNullOrEmpty(CurrentDataset.Source))
                {
                    return;
                }

                if (CurrentDataset.Source.Equals("pipeline", StringComparison.OrdinalIgnoreCase))
                {
                    var datasetPipeline = datasetPipelineIO.GetDatasetPipeline(CurrentDataset.DatasetId);

                    if (datasetPipeline != null)
                    {
                        // The type pattern also rejects a missing pipeline enrichment, an empty
                        // notebook list or a null first entry, and all of these show the
                        // no-valid-notebooks error.
                        if (datasetPipeline?.Enrichment?.NotebookList?.FirstOrDefault() is ValdetorEnrichmentNotebook notebook)
                        {
                            Navigator.NavigateTo($"enrichment/{notebook.EnrichmentNotebookId}");
                        }
                        else
                        {
                            MessageService.ShowError(L["Dataset.NoValidNotebooks"]);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageService.ShowError(L["Dataset.UnableToViewEnrichment"], e);
            }
        }

        /// <summary>
        /// Unsubscribes every bus handler by its stored id. Disposing the timer makes
        /// WaitForNextTickAsync return false, and that ends the update loop.
        /// </summary>
        public void Dispose()
        {
            this.Subscriptions?.ForEach(x => SessionBus?.Unsubscribe(x));
            DatasetUpdateTimer?.Dispose();
        }

        /// <summary>
        /// Builds the bar by hand with fixed sequence numbers. Each number must stay the same for
        /// the same element across renders, because the renderer uses them to match elements inside
        /// the conditional blocks below.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-font-Poppins tw-bg-containerwrapper tw-p-3 tw-rounded-lg tw-text-headertext tw-items-center tw-space-x-4 tw-justify-between tw-shadow-inner");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-flex-1 tw-flex-col tw-justify-between");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-text-[9px] tw-font-semibold");
            builder.AddContent(6, L["Dataset.Label"]);
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-flex tw-items-center tw-justify-between");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-flex tw-items-center tw-space-x-2");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "tw-flex tw-space-y-2");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "tw-font-bold tw-text-sm tw-max-w-lg tw-truncate");
            builder.AddContent(16, CurrentDataset?.DatasetName);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "tw-flex tw-items-center tw-space-x-4 hover:*:tw-text-headertext-hover");

            // The update link is rendered only while a change is flagged, and clicking it runs
            // HandleUpdateDataset.
            if (DatasetHasChanges)
            {
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "tw-flex tw-items-center");
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "tw-flex tw-items-center tw-space-x-1 tw-cursor-pointer tw-group");
                builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleUpdateDataset));
                builder.AddMarkupContent(25, "<span class=\"tw-relative tw-flex tw-h-3 tw-w-3 tw-flex tw-items-center tw-justify-center\"><span class=\"tw-animate-ping tw-absolute tw-inline-flex tw-h-full tw-w-full tw-rounded-full tw-bg-primary tw-opacity-75\"></span>\r\n                                <span class=\"tw-relative tw-inline-flex tw-rounded-full tw-h-2 tw-w-2 tw-bg-primary\"></span></span>");
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "tw-text-xs tw-font-bold");
                builder.AddContent(28, L["Dataset.UpdateDataset"]);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // The warning icon's title carries the run's error text as a tooltip. Clicking it
            // opens the queue dialog with the single LatestPipeline row.
            if (LatestEnrichmentHasError)
            {
                builder.OpenElement(29, "svg");
                builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await HandleViewPipelineQueue(new List<TblDatasetPipelineQueue>() { LatestPipeline })));
                builder.AddAttribute(31, "xmlns", "http://www.w3.org/2000/svg");
                builder.AddAttribute(32, "fill", "none");
                builder.AddAttribute(33, "viewBox", "0 0 24 24");
                builder.AddAttribute(34, "stroke-width", "1.5");
                builder.AddAttribute(35, "stroke", "currentColor");
                builder.AddAttribute(36, "class", "tw-w-4 tw-h-4 tw-text-headertext tw-text-danger tw-cursor-pointer");
                builder.OpenElement(37, "title");
                builder.AddContent(38, LatestEnrichmentErrorMessage);
                builder.CloseElement();
                builder.AddMarkupContent(39, "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M12 9v3.75m-9.303 3.376c-.866 1.5.217 3.374 1.948 3.374h14.71c1.73 0 2.813-1.874 1.948-3.374L13.949 3.378c-.866-1.5-3.032-1.5-3.898 0L2.697 16.126ZM12 15.75h.007v.008H12v-.008Z\"></path>");
                builder.CloseElement();
            }

            // The enrichment button is wrapped in AuthorizeView with the "AnalysisManagePolicy"
            // policy, so users who do not meet that policy do not see it.
            if (!HideEnrichmentButton)
            {
                builder.OpenComponent<AuthorizeView>(40);
                builder.AddComponentParameter(41, "Policy", "AnalysisManagePolicy");
                builder.AddAttribute(42, "ChildContent", (RenderFragment<AuthenticationState>)(context => childBuilder =>
                {
                    childBuilder.OpenElement(43, "div");
                    childBuilder.AddAttribute(44, "class", "tw-flex tw-items-center");
                    childBuilder.OpenElement(45, "div");
                    childBuilder.AddAttribute(46, "class", "tw-flex tw-items-center tw-space-x-1 tw-cursor-pointer tw-group");
                    childBuilder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleViewLogEnrichment));
                    childBuilder.AddMarkupContent(48, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-3 tw-h-3\"><path d=\"M1 3.488c0-1.926 4.656-3.488 10-3.488 5.345 0 10 1.562 10 3.488s-4.655 3.487-10 3.487c-5.344 0-10-1.561-10-3.487zm10 14.823c.34 0 .677-.007 1.011-.019.045-1.407.537-2.7 1.342-3.745-.839.067-1.643.1-2.353.1-3.006 0-7.588-.523-10-2.256v2.434c0 1.925 4.656 3.486 10 3.486zm0-5.665c5.345 0 10-1.562 10-3.487v-2.44c-2.418 1.738-7.005 2.256-10 2.256-3.006 0-7.588-.523-10-2.256v2.44c0 1.926 4.656 3.487 10 3.487zm1.254 7.635c-.438.02-.861.03-1.254.03-2.995 0-7.582-.518-10-2.256v2.458c0 1.925 4.656 3.487 10 3.487 1.284 0 2.526-.092 3.676-.256-1.155-.844-2.02-2.055-2.422-3.463zm10.746-1.781c0 2.485-2.017 4.5-4.5 4.5s-4.5-2.015-4.5-4.5 2.017-4.5 4.5-4.5 4.5 2.015 4.5 4.5zm-2-.5h-2v-2h-1v2h-2v1h2v2h1v-2h2v-1z\"></path></svg>");
                    childBuilder.OpenElement(49, "div");
                    childBuilder.AddAttribute(50, "class", "tw-text-xs tw-font-bold");
                    childBuilder.AddContent(51, L["Dataset.LogEnrichment"]);
                    childBuilder.CloseElement();
                    childBuilder.CloseElement();
                    childBuilder.CloseElement();
                }));
                builder.CloseComponent();
            }
            else
            {
                // Hidden enrichment button case: this button opens the queue with a null list,
                // which loads every queue row for the current dataset.
                builder.OpenElement(52, "div");
                builder.AddAttribute(53, "class", "tw-flex tw-items-center");
                builder.OpenElement(54, "div");
                builder.AddAttribute(55, "class", "tw-flex tw-items-center tw-space-x-1 tw-cursor-pointer tw-group");
                builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await HandleViewPipelineQueue(null)));
                builder.AddMarkupContent(57, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-3 tw-h-3\"><path d=\"M1 3.488c0-1.926 4.656-3.488 10-3.488 5.345 0 10 1.562 10 3.488s-4.655 3.487-10 3.487c-5.344 0-10-1.561-10-3.487zm10 14.823c.34 0 .677-.007 1.011-.019.045-1.407.537-2.7 1.342-3.745-.839.067-1.643.1-2.353.1-3.006 0-7.588-.523-10-2.256v2.434c0 1.925 4.656 3.486 10 3.486zm0-5.665c5.345 0 10-1.562 10-3.487v-2.44c-2.418 1.738-7.005 2.256-10 2.256-3.006 0-7.588-.523-10-2.256v2.44c0 1.926 4.656 3.487 10 3.487zm1.254 7.635c-.438.02-.861.03-1.254.03-2.995 0-7.582-.518-10-2.256v2.458c0 1.925 4.656 3.487 10 3.487 1.284 0 2.526-.092 3.676-.256-1.155-.844-2.02-2.055-2.422-3.463zm10.746-1.781c0 2.485-2.017 4.5-4.5 4.5s-4.5-2.015-4.5-4.5 2.017-4.5 4.5-4.5 4.5 2.015 4.5 4.5zm-2-.5h-2v-2h-1v2h-2v1h2v2h1v-2h2v-1z\"></path></svg>");
                builder.OpenElement(58, "div");
                builder.AddAttribute(59, "class", "tw-text-xs tw-font-bold");
                builder.AddContent(60, L["Dataset.ViewPipelineQueue"]);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // The show data action is always rendered, whatever the flags are.
            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "tw-flex tw-items-center tw-space-x-1 tw-cursor-pointer tw-group");
            builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleShowData));
            builder.AddMarkupContent(64, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-3 tw-h-3\"><path d=\"M22 18.055v2.458c0 1.925-4.655 3.487-10 3.487-5.344 0-10-1.562-10-3.487v-2.458c2.418 1.738 7.005 2.256 10 2.256 3.006 0 7.588-.523 10-2.256zm-10-18.055c-5.344 0-10 1.562-10 3.488s4.656 3.487 10 3.487c5.345 0 10-1.562 10-3.487 0-1.926-4.655-3.488-10-3.488zm0 8.975c-3.006 0-7.588-.523-10-2.256v2.44c0 1.926 4.656 3.487 10 3.487 5.345 0 10-1.562 10-3.487v-2.44c-2.418 1.738-7.005 2.256-10 2.256zm-6.023 5.02l-.495 3.473c.373.112.772.215 1.192.308l.505-3.535c-.414-.073-.816-.155-1.202-.246zm8.564.54l-.527 3.706c.429-.03.845-.071 1.251-.12l.529-3.722c-.409.054-.827.099-1.253.136zm2.197-.28l-.53 3.732c.439-.071.862-.153 1.266-.246l.532-3.743c-.407.097-.831.182-1.268.257zm-4.37.384l-.521 3.672c.428 0 .721 0 1.235-.02l.525-3.691c-.408.021-.822.034-1.239.039zm8.353 1.892c.813-.505 1.279-1.087 1.279-1.707v-2.439c-.23.16-.482.313-.755.458l-.524 3.688zm-16.819-3.168l-.468 3.26c.337.195.725.377 1.162.544l.487-3.407c-.395-.114-.804-.249-1.181-.397zm6.314 1.226l-.517 3.629c.399.033.808.057 1.224.073l.521-3.655c-.414-.007-.824-.023-1.228-.047zm-8.216-2.204v2.439c0 .415.21.813.592 1.183l.436-3.024c-.381-.187-.723-.386-1.028-.598zm6.085 1.997l-.51 3.569c.391.067.794.126 1.211.175l.514-3.605c-.413-.038-.819-.084-1.215-.139zm10.88-.636l-.533 3.748c.471-.138.904-.291 1.296-.457l.531-3.737c-.427.17-.808.303-1.294.446z\"></path></svg>");
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "tw-text-xs tw-font-bold");
            builder.AddContent(67, L["Dataset.Label"]);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The dialog exists in the render tree only while it is visible, so its child
            // component is created again on each opening.
            if (PipelineQueueDialogVisible)
            {
                builder.OpenComponent<SuperDialog>(68);
                builder.AddComponentParameter(69, "IsDialogShown", true);
                builder.AddComponentParameter(70, "Width", "90%");
                builder.AddComponentParameter(71, "Height", "95%");
                builder.AddComponentParameter(72, "HideCloseButton", true);
                // Closing the dialog through SuperDialog only hides it and keeps PipelineQueues,
                // whereas the Close button below also clears the rows.
                builder.AddComponentParameter(73, "OnCloseDialog", EventCallback.Factory.Create(this, () => { PipelineQueueDialogVisible = false; }));
                builder.AddAttribute(74, "Body", (RenderFragment)(bodyBuilder =>
                {
                    bodyBuilder.OpenComponent<DatasetPipelineQueue>(75);
                    bodyBuilder.AddComponentParameter(76, "PipelineQueues", PipelineQueues);
                    bodyBuilder.CloseComponent();
                }));
                builder.AddAttribute(77, "Footer", (RenderFragment)(footerBuilder =>
                {
                    footerBuilder.OpenElement(78, "div");
                    footerBuilder.AddAttribute(79, "class", "tw-w-full tw-flex tw-space-x-2 tw-justify-end");
                    footerBuilder.OpenComponent<SuperButton>(80);
                    footerBuilder.AddComponentParameter(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePipelineQueueDialog));
                    footerBuilder.AddComponentParameter(82, "ButtonStyle", ButtonStyle.Outline);
                    footerBuilder.AddComponentParameter(83, "ButtonClassColor", "danger");
                    footerBuilder.AddAttribute(84, "ChildContent", (RenderFragment)(contentBuilder =>
                    {
                        contentBuilder.AddContent(85, L["Action.Close"]);
                    }));
                    footerBuilder.CloseComponent();
                    footerBuilder.CloseElement();
                }));
                builder.CloseComponent();
            }
        }
    }
}
