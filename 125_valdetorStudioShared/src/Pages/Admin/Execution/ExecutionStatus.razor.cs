/*
 * Renders an admin page that shows the state of the shared notebook execution queue: memory
 * figures from the garbage collector, thread and execution counts, the paused and started flags,
 * and lists of pending data requests, executing notebooks and queued notebooks. The component
 * subscribes to the queue's completion event when it is initialized and unsubscribes in Dispose.
 * The first render, each completion and the Refresh button all recompute how many queued or
 * executing notebooks belong to the current project, then request a re-render. BuildRenderTree
 * builds the page from helper methods, and each helper is wrapped in its own render-tree region so
 * its sequence numbers start fresh. The control buttons toggle the queue's paused flag or ask the
 * tenant cache to execute the notebooks of the current project for the current user.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Helpers;
using valdetor.Studio.SettingService;
using valdetor.Super.Components;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Diagnostics;
using valdetor.Engine.Blocks;

namespace valdetor.Studio.Shared.Pages.Admin.Execution
{
    /// <summary>
    /// Access requires the ManageTenantsPolicy authorization policy, and the page is served at
    /// /admin/execute inside ValdetorLayout.
    /// </summary>
    [Authorize(Policy = "ManageTenantsPolicy")]
    [Layout(typeof(ValdetorLayout))]
    [Route("/admin/execute")]
    public class ExecutionStatus : ComponentBase, IDisposable
    {
        /// <summary>
        /// Localizer for all visible text. Some keys take format arguments, such as the tenant
        /// execution count and the total memory.
        /// </summary>
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Supplied by an ancestor component. It provides the current project, user and tenant used
        /// for counting, for time formatting and for running notebooks.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Number of queued plus executing notebooks that resolve to an investigation in the
        /// current project. It is zero when there is no project, and it drives the red or green
        /// indicator in the header.
        /// </summary>
        private int TenantExecutionCount { get; set; }

        /// <summary>
        /// Memory load reported by the last garbage collection. It is shown in MB up to 1024 MB and
        /// in GB above that. Example: 1536 MB is over 1024, so it becomes 1536 / 1024 = 1.5 and
        /// prints as "1.5 GB", while 800 MB prints as "800 MB".
        /// </summary>
        public string UsedMemoryGB
        {
            get
            {
                var process = Process.GetCurrentProcess();

                var info = GC.GetGCMemoryInfo();

                var usedMemory = info.MemoryLoadBytes;
                var memoryMBs = ConvertBytesToMegabytes(usedMemory);
                if (memoryMBs > 1024)
                    return ConvertMegabytesToGigabytes(memoryMBs).ToString("#.## GB");
                else
                    return memoryMBs.ToString("#.## MB");
            }
        }

        /// <summary>
        /// Total memory available to the garbage collector, always shown in GB by going from bytes
        /// to megabytes to gigabytes. Example: 17179869184 bytes becomes 16384 MB, which prints as
        /// "16 GB".
        /// </summary>
        public string TotalMemoryGB
        {
            get
            {
                var process = Process.GetCurrentProcess();

                var info = GC.GetGCMemoryInfo();

                var totalMemory = info.TotalAvailableMemoryBytes;
                return ConvertMegabytesToGigabytes(ConvertBytesToMegabytes(totalMemory)).ToString("#.## GB");
            }
        }

        private double ConvertBytesToKilobytes(long bytes)
        {
            return bytes / 1024.0;
        }

        /// <summary>
        /// Divides by 1024 twice, using binary units, so 1048576 bytes gives 1.0.
        /// </summary>
        private double ConvertBytesToMegabytes(long bytes)
        {
            return bytes / 1024.0 / 1024.0;
        }

        private double ConvertMegabytesToGigabytes(double megabytes)
        {
            return megabytes / 1024.0;
        }

        /// <summary>
        /// Runs only when a state container and a current user exist. The current project and user
        /// id are passed to the tenant cache, which does the execution.
        /// </summary>
        private void ExecuteAllNotebooks()
        {
            if ((ApplicationState.ApplicationStateContainer != null) && (ApplicationState.ApplicationStateContainer.CurrentUser != null))
            {
                valdetor.Studio.TenantCache.ValdetorCache.ExecutionAllNotebooks(ApplicationState.ApplicationStateContainer.CurrentProject, ApplicationState.GetCurrentUserId());
            }
        }

        /// <summary>
        /// Current UTC time in the tenant's culture. It is re-evaluated on every render, so it
        /// shows when the page was last rendered.
        /// </summary>
        private string TimeText
        {
            get
            {
                return FormatTime(DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Uses the tenant's format code to pick a culture and falls back to en-US when there is no
        /// tenant id, including when ApplicationState is null. "T" is that culture's long time
        /// pattern, for example "3:45:12 PM" for en-US.
        /// </summary>
        private string FormatTime(DateTime dateTime)
        {
            var tenantId = ApplicationState?.GetCurrentTenantId();
            var culture = System.Globalization.CultureInfo.GetCultureInfo(tenantId.HasValue ? valdetor.Shared.Helpers.GetFormatHelper.GetTenantDateTimeFormatCode(tenantId.Value) : "en-US");
            return dateTime.ToString("T", culture);
        }

        /// <summary>
        /// Resets the count and subscribes to the shared queue's completion event. Dispose removes
        /// the same handler; without that, the queue would keep calling into a page that has been
        /// removed.
        /// </summary>
        protected override void OnInitialized()
        {
            TenantExecutionCount = 0;
            ExecutionQueue.Instance.NotebookExecuteCompleted += HandleOnNotebookExecuted;
        }

        /// <summary>
        /// The count is computed after the first render, and a second render is requested so the
        /// header and indicator show it.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                SetTenantExecutionCount();
                await Task.Delay(1);
                // InvokeAsync runs StateHasChanged on the component's dispatcher, which is
                // required whenever this code resumes outside the renderer's context.
                await InvokeAsync(StateHasChanged);
            }
        }

        private void SetTenantExecutionCount()
        {
            // Reset first, so an early return leaves zero rather than a stale count.
            TenantExecutionCount = 0;

            if (ApplicationState?.ApplicationStateContainer?.CurrentProject == null)
            {
                return;
            }

            // Gathers queued and executing notebooks into one list. Either call may return null,
            // and in that case that source is skipped.
            var tenantNotebooks = new List<ValdetorNotebook>();

            var queuedNotebooks = ExecutionQueue.Instance.GetNotebooksInQueue();
            if (queuedNotebooks != null)
            {
                tenantNotebooks.AddRange(queuedNotebooks);
            }

            var executingNotebooks = ExecutionQueue.Instance.GetNotebooksCurrentlyExecuting();
            if (executingNotebooks != null)
            {
                tenantNotebooks.AddRange(executingNotebooks);
            }

            // Counts only notebooks whose id maps to an investigation in the current project, so
            // notebooks of other projects in the shared queue are ignored. Example: three queued
            // and one executing, of which two belong to this project, gives a count of 2.
            foreach (var notebook in tenantNotebooks)
            {
                if (ApplicationState.ApplicationStateContainer.CurrentProject.FindInvestigationFromNotebook(notebook.NotebookId) != null)
                {
                    TenantExecutionCount++;
                }
            }
        }

        /// <summary>
        /// Called by the queue after a notebook finishes. The count is recomputed from the queue's
        /// current lists rather than from the event arguments, then a re-render is requested
        /// through InvokeAsync.
        /// </summary>
        private async void HandleOnNotebookExecuted(ValdetorNotebook executedNotebook, long durationMs)
        {
            if (ApplicationState?.ApplicationStateContainer?.CurrentProject == null)
            {
                return;
            }
            SetTenantExecutionCount();
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Only sets the queue's paused flag. The status card shows the new value after the
        /// button's callback triggers a re-render.
        /// </summary>
        public void HandlePauseExecution()
        {
            ExecutionQueue.Instance.ExecutionPaused = true;
        }

        public void HandleStartExecution()
        {
            ExecutionQueue.Instance.ExecutionPaused = false;
        }

        /// <summary>
        /// Runs the same recount-and-render sequence as the completion handler, on demand from the
        /// Refresh button. The re-render also refreshes memory figures and the list panels.
        /// </summary>
        public async void HandleRefresh()
        {
            SetTenantExecutionCount();
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Builds one line with the investigation name, notebook name, id, last duration and
        /// whether the investigation's log is null. A missing investigation leaves the name empty
        /// and reports the log as null, since null compared with null is true.
        /// </summary>
        private string GetNotebookText(ValdetorNotebook notebook)
        {
            return $"{notebook.Investigation?.Name} : {notebook.Name} - {notebook.NotebookId}, {L["Admin.Execution.LastLoadDuration"]}: {AutoDurationText(notebook.LastExecutionTimeInMiliseconds)},  {L["Admin.Execution.LogIsNull"]}: {notebook.Investigation?.Log == null}";
        }

        /// <summary>
        /// One-line label for a data request showing its dataset id.
        /// </summary>
        private string GetDataRequestsText(DataSetRequest dataRequest)
        {
            return $"{L["Admin.Execution.DatasetId"]}: {dataRequest.DatasetId}";
        }

        /// <summary>
        /// Picks the largest unit the value strictly exceeds (hours, then minutes, then seconds,
        /// else milliseconds) and prints one decimal. Example: 90000 ms is not over 3600000 but is
        /// over 60000, so it prints "1.5" minutes. Exactly 60000 is not over 60000, so it prints
        /// "60.0" seconds.
        /// </summary>
        private string AutoDurationText(float durationInMs)
        {
            long ms0 = 1000 * 60 * 60;

            if (durationInMs > ms0)
            {
                return $"{durationInMs / ms0:0.0} {L["Admin.Execution.Hours"]}";
            }

            ms0 = 1000 * 60;

            if (durationInMs > ms0)
            {
                return $"{durationInMs / ms0:0.0} {L["Admin.Execution.Minutes"]}";
            }

            ms0 = 1000;

            if (durationInMs > ms0)
            {
                return $"{durationInMs / ms0:0.0} {L["Admin.Execution.Seconds"]}";
            }

            return $"{durationInMs:0.0} {L["Admin.Execution.Milliseconds"]}";
        }

        /// <summary>
        /// Detaches the completion handler added in OnInitialized.
        /// </summary>
        public void Dispose()
        {
            ExecutionQueue.Instance.NotebookExecuteCompleted -= HandleOnNotebookExecuted;
        }

        /// <summary>
        /// Each section sits in its own region, so the helpers can number their frames from zero
        /// without clashing with each other or with this method.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-p-8 tw-space-y-6");

            builder.OpenRegion(2);
            BuildHeader(builder);
            builder.CloseRegion();

            builder.OpenRegion(3);
            BuildSummaryCards(builder);
            builder.CloseRegion();

            builder.OpenRegion(4);
            BuildControls(builder);
            builder.CloseRegion();

            builder.OpenRegion(5);
            BuildQueueLists(builder);
            builder.CloseRegion();

            builder.CloseElement();
        }

        /// <summary>
        /// The title sits on the left; on the right are a status dot, the localized tenant
        /// execution count and the render time. With a non-zero count the dot is red and an extra
        /// pinging span is added; otherwise it is a plain green dot.
        /// </summary>
        private void BuildHeader(RenderTreeBuilder builder)
        {
            var executing = TenantExecutionCount > 0;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-justify-between");

            builder.OpenElement(2, "h1");
            builder.AddAttribute(3, "class", "tw-text-2xl tw-font-semibold tw-text-gray-900");
            builder.AddContent(4, L["Admin.Execution.Title"].Value);
            builder.CloseElement();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-flex tw-items-center tw-space-x-2");

            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "tw-flex tw-h-3 tw-w-3");
            if (executing)
            {
                builder.AddMarkupContent(9, "<span class=\"tw-animate-ping tw-absolute tw-inline-flex tw-h-3 tw-w-3 tw-rounded-full tw-bg-red-400 tw-opacity-75\"></span>");
            }
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "tw-relative tw-inline-flex tw-rounded-full tw-h-3 tw-w-3 " + (executing ? "tw-bg-red-500" : "tw-bg-green-500"));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "tw-text-sm tw-text-gray-600");
            // The localizer formats the count into the TenantExecution text.
            builder.AddContent(14, L["Admin.Execution.TenantExecution", TenantExecutionCount].Value);
            builder.CloseElement();

            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "tw-text-xs tw-text-gray-400");
            builder.AddContent(17, $"({TimeText})");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Four cards in a responsive grid: memory use against total memory, running threads,
        /// execution count, and the status card. Each card gets its own region sequence from 2 to
        /// 5.
        /// </summary>
        private void BuildSummaryCards(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-grid tw-grid-cols-1 md:tw-grid-cols-2 lg:tw-grid-cols-4 tw-gap-4");

            BuildStatCard(builder, 2, L["Admin.Execution.MemoryUsage"].Value, "fas fa-memory tw-text-blue-500 tw-text-lg", UsedMemoryGB, L["Admin.Execution.OfAvailable", TotalMemoryGB].Value);
            BuildStatCard(builder, 3, L["Admin.Execution.RunningThreads"].Value, "fas fa-list-ol tw-text-purple-500 tw-text-lg", ExecutionQueue.Instance.GetNumberOfRunningThreads(), L["Admin.Execution.ActiveThreads"].Value);
            BuildStatCard(builder, 4, L["Admin.Execution.ExecutionCount"].Value, "fas fa-tasks tw-text-green-500 tw-text-lg", ExecutionQueue.Instance.GetCurrentExecutionCount(), L["Admin.Execution.TotalExecutions"].Value);
            BuildStatusCard(builder, 5);

            builder.CloseElement();
        }

        /// <summary>
        /// Opens the card's outer div and writes its header row of title and icon, but leaves the
        /// outer div open. The caller adds the body and must close it with one CloseElement.
        /// Callers use sequences from 10 upward to stay clear of the 0 to 8 used here within the
        /// same region.
        /// </summary>
        private void OpenCard(RenderTreeBuilder builder, string title, string iconClass)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-bg-white tw-rounded-lg tw-shadow-sm tw-border tw-border-gray-200 tw-p-6");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-between tw-mb-2");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-text-sm tw-text-gray-500");
            builder.AddContent(6, title);
            builder.CloseElement();
            builder.OpenElement(7, "i");
            builder.AddAttribute(8, "class", iconClass);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Wraps the card in a region keyed by sequence, so each card can reuse the same inner
        /// numbers. The value is an object, so strings and numbers from the queue render alike.
        /// </summary>
        private void BuildStatCard(RenderTreeBuilder builder, int sequence, string title, string iconClass, object value, string caption)
        {
            builder.OpenRegion(sequence);
            OpenCard(builder, title, iconClass);

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-text-2xl tw-font-bold tw-text-gray-900");
            builder.AddContent(12, value);
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "tw-text-xs tw-text-gray-500 tw-mt-1");
            builder.AddContent(15, caption);
            builder.CloseElement();

            // Closes the outer div left open by OpenCard.
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Reads the paused flag once, so the icon and the Paused row agree within a render. When
        /// paused it shows a yellow pause icon, for example "fas fa-pause-circle tw-text-yellow-500
        /// tw-text-lg"; otherwise it shows a green play icon.
        /// </summary>
        private void BuildStatusCard(RenderTreeBuilder builder, int sequence)
        {
            var queue = ExecutionQueue.Instance;
            var paused = queue.ExecutionPaused;

            builder.OpenRegion(sequence);
            OpenCard(builder, L["Admin.Execution.Status"].Value, "fas fa-" + (paused ? "pause" : "play") + "-circle tw-text-" + (paused ? "yellow" : "green") + "-500 tw-text-lg");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-flex tw-flex-col tw-space-y-1 tw-mt-2");
            BuildStatusRow(builder, 12, L["Admin.Execution.Started"].Value, queue.IsExecutionStarted, "tw-bg-green-100 tw-text-green-800");
            BuildStatusRow(builder, 13, L["Admin.Execution.Paused"].Value, paused, "tw-bg-yellow-100 tw-text-yellow-800");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// A label with a pill showing the boolean as text. A true value gets the given colour
        /// classes, and false gets grey.
        /// </summary>
        private void BuildStatusRow(RenderTreeBuilder builder, int sequence, string label, bool value, string activeClasses)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-justify-between");

            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "tw-text-xs tw-text-gray-600");
            builder.AddContent(4, label + ":");
            builder.CloseElement();

            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "tw-inline-flex tw-px-2 tw-py-1 tw-text-xs tw-font-medium tw-rounded-full " + (value ? activeClasses : "tw-bg-gray-100 tw-text-gray-800"));
            builder.AddContent(7, value);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Panel with four buttons: pause, start, refresh and execute all. Each handler is a
        /// parameterless method wrapped into a click callback.
        /// </summary>
        private void BuildControls(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-rounded-lg tw-border tw-border-gray-200 tw-p-6");
            builder.AddAttribute(2, "style", "background-color: #E6E8F7;");

            builder.OpenElement(3, "h3");
            builder.AddAttribute(4, "class", "tw-text-lg tw-font-semibold tw-text-gray-900 tw-mb-4");
            builder.AddContent(5, L["Admin.Execution.Controls"].Value);
            builder.CloseElement();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-flex tw-flex-wrap tw-gap-3");
            BuildControlButton(builder, 8, HandlePauseExecution, "tw-bg-yellow-500 hover:tw-bg-yellow-600", "fas fa-pause", L["Admin.Execution.PauseExecution"].Value);
            BuildControlButton(builder, 9, HandleStartExecution, "tw-bg-green-500 hover:tw-bg-green-600", "fas fa-play", L["Admin.Execution.StartExecution"].Value);
            BuildControlButton(builder, 10, HandleRefresh, "tw-bg-blue-500 hover:tw-bg-blue-600", "fas fa-sync-alt", L["Action.Refresh"].Value);
            BuildControlButton(builder, 11, ExecuteAllNotebooks, "tw-bg-purple-500 hover:tw-bg-purple-600", "fas fa-rocket", L["Admin.Execution.ExecuteAllNotebooks"].Value);
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Creating the callback with this component as receiver makes Blazor re-render the
        /// component after the handler returns, which is how pause and start reach the status card.
        /// type="button" stops the button from acting as a form submit.
        /// </summary>
        private void BuildControlButton(RenderTreeBuilder builder, int sequence, Action onClick, string colourClasses, string iconClass, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(2, "class", colourClasses + " tw-text-white tw-px-6 tw-py-2 tw-rounded-md tw-text-sm tw-font-semibold tw-transition-colors tw-flex tw-items-center tw-gap-2");
            builder.AddAttribute(3, "type", "button");
            builder.OpenElement(4, "i");
            builder.AddAttribute(5, "class", iconClass);
            builder.CloseElement();
            builder.AddContent(6, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Fetches the three queue snapshots once per render. Their counts drive the badges and the
        /// choice of empty state, while the item fragments enumerate the same snapshots.
        /// </summary>
        private void BuildQueueLists(RenderTreeBuilder builder)
        {
            var dataRequests = ExecutionQueue.Instance.GetDataRequests();
            var executingNotebooks = ExecutionQueue.Instance.GetNotebooksCurrentlyExecuting();
            var queuedNotebooks = ExecutionQueue.Instance.GetNotebooksInQueue();

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-grid tw-grid-cols-1 lg:tw-grid-cols-3 tw-gap-6");

            // Each data request is rendered as a grey box holding its dataset id label.
            BuildListPanel(builder, 2, L["Admin.Execution.DataRequests"].Value, "tw-bg-blue-100 tw-text-blue-800", dataRequests.Count(), "fas fa-inbox", L["Admin.Execution.NoDataRequests"].Value, itemsBuilder =>
            {
                foreach (var dataRequest in dataRequests)
                {
                    itemsBuilder.OpenElement(0, "div");
                    itemsBuilder.AddAttribute(1, "class", "tw-text-sm tw-text-gray-700 tw-bg-gray-50 tw-p-2 tw-rounded");
                    itemsBuilder.AddContent(2, GetDataRequestsText(dataRequest));
                    itemsBuilder.CloseElement();
                }
            });

            BuildListPanel(builder, 3, L["Admin.Execution.ExecutingNow"].Value, "tw-bg-green-100 tw-text-green-800", executingNotebooks.Count(), "fas fa-check-circle", L["Admin.Execution.NoNotebooksExecuting"].Value,
                NotebookItems(executingNotebooks, "tw-bg-green-50 tw-border-green-500", "fas fa-spinner fa-spin tw-text-green-600", "Admin.Execution.Duration"));

            BuildListPanel(builder, 4, L["Admin.Execution.InQueue"].Value, "tw-bg-purple-100 tw-text-purple-800", queuedNotebooks.Count(), "fas fa-list", L["Admin.Execution.QueueEmpty"].Value,
                NotebookItems(queuedNotebooks, "tw-bg-purple-50 tw-border-purple-500", "fas fa-clock tw-text-purple-600", "Admin.Execution.LastDuration"));

            builder.CloseElement();
        }

        /// <summary>
        /// Renders a header with the title and a count badge, then a body. When the count is zero
        /// the body shows the empty icon and text, and the items fragment is not rendered at all;
        /// otherwise the body shows the items.
        /// </summary>
        private void BuildListPanel(RenderTreeBuilder builder, int sequence, string title, string badgeClasses, int count, string emptyIconClass, string emptyText, RenderFragment items)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-bg-white tw-rounded-lg tw-shadow-sm tw-border tw-border-gray-200");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-p-4 tw-border-b tw-border-gray-200");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-flex tw-items-center tw-justify-between");
            builder.OpenElement(6, "h3");
            builder.AddAttribute(7, "class", "tw-text-base tw-font-semibold tw-text-gray-900");
            builder.AddContent(8, title);
            builder.CloseElement();
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "tw-inline-flex tw-items-center tw-justify-center tw-px-2 tw-py-1 tw-text-xs tw-font-bold tw-rounded-full " + badgeClasses);
            builder.AddContent(11, count);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "tw-p-4");
            if (count == 0)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "tw-text-center tw-py-8");
                builder.OpenElement(16, "i");
                builder.AddAttribute(17, "class", emptyIconClass + " tw-text-gray-300 tw-text-3xl tw-mb-2");
                builder.CloseElement();
                builder.OpenElement(18, "p");
                builder.AddAttribute(19, "class", "tw-text-sm tw-text-gray-500");
                builder.AddContent(20, emptyText);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "tw-space-y-2");
                builder.AddContent(23, items);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Returns a fragment that lists each notebook with an icon, the investigation name, the
        /// notebook name and a duration line. durationKey is a localizer key, so executing items
        /// read "Duration" and queued items read "LastDuration", though both show the last
        /// execution time.
        /// </summary>
        private RenderFragment NotebookItems(IEnumerable<ValdetorNotebook> notebooks, string itemClasses, string iconClass, string durationKey) => itemsBuilder =>
        {
            foreach (var notebook in notebooks)
            {
                itemsBuilder.OpenElement(0, "div");
                itemsBuilder.AddAttribute(1, "class", "tw-text-xs tw-text-gray-700 tw-p-3 tw-rounded tw-border-l-4 " + itemClasses);

                itemsBuilder.OpenElement(2, "div");
                itemsBuilder.AddAttribute(3, "class", "tw-flex tw-items-center tw-gap-2 tw-mb-1");
                itemsBuilder.OpenElement(4, "i");
                itemsBuilder.AddAttribute(5, "class", iconClass);
                itemsBuilder.CloseElement();
                itemsBuilder.OpenElement(6, "span");
                itemsBuilder.AddAttribute(7, "class", "tw-font-medium");
                itemsBuilder.AddContent(8, notebook.Investigation?.Name);
                itemsBuilder.CloseElement();
                itemsBuilder.CloseElement();

                itemsBuilder.OpenElement(9, "div");
                itemsBuilder.AddAttribute(10, "class", "tw-text-gray-600");
                itemsBuilder.AddContent(11, notebook.Name);
                itemsBuilder.CloseElement();

                itemsBuilder.OpenElement(12, "div");
                itemsBuilder.AddAttribute(13, "class", "tw-text-gray-500 tw-mt-1");
                itemsBuilder.AddContent(14, $"{L[durationKey]}: {AutoDurationText(notebook.LastExecutionTimeInMiliseconds)}");
                itemsBuilder.CloseElement();

                itemsBuilder.CloseElement();
            }
        };
    }
}
