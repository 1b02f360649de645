/*
 * Shows the run history of one action in a Blazor component. On its first render it loads that
 * action's queue entries from the database and wraps each one in an ActionQueueItemDTO. It lists
 * them in a virtualized grid showing status, local start time, duration, a notes link and, when a
 * zip package exists on disk, a download icon. Clicking an execution id loads that execution's
 * logs into an ActionHistoryGrid and opens a dialog with the parent log and its step logs. A
 * second dialog shows full notes for either a queue entry or a log entry. Each dialog renders only
 * while its visibility flag is true, so the open and close methods set the flag and the current
 * item together and then request a re-render.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.Extensions.Localization;
using valdetor.ActionViews.Steps;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Scheduler.Helpers;
using valdetor.Shared.Helpers;
using valdetor.Shared.Services;
using valdetor.Studio.ExportData;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;

namespace valdetor.Studio.Shared.Pages.Actions.Components
    {
    /// <summary>
    /// Builds its output directly with RenderTreeBuilder and keeps all state in its own properties.
    /// Each handler that opens or closes a dialog calls StateHasChanged itself.
    /// </summary>
    public class ActionsHistoryComponent : ComponentBase
        {

        #region Parameters

        /// <summary>
        /// Comes from an ancestor and is read only by FormatDateTime to find the tenant id. It may
        /// be null, in which case formatting falls back to en-US.
        /// </summary>
        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Read once, on the first render. When it is null no queue entries are loaded and the grid
        /// area shows the Actions.DataNA message. A value set after the first render does not
        /// trigger a reload.
        /// </summary>
        [Parameter]
        public Guid? ActionId { get; set; }

        /// <summary>
        /// Time zone identifier passed to TimeZoneHelper.ConvertFromUtcToLocalTime for every start
        /// date in the grid; the stored dates are treated as UTC.
        /// </summary>
        [Parameter]
        public required string TenantTimeZone { get; set; }

        #endregion

        #region Services

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        [Inject]
        public required ValdetorActionStepViewFactory ViewFactory { get; set; }

        [Inject]
        public required ExportDataService ExportDataService { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// Null until the first render loads it, and still null when ActionId is null.
        /// BuildRenderTree uses null to choose the no-data message, while an empty list still
        /// renders the header row with no rows beneath it.
        /// </summary>
        public List<ActionQueueItemDTO> ActionExecutionQueueItems { get; private set; }

        public ActionHistoryGrid HistoryGrid { get; private set; } = new ActionHistoryGrid();

        /// <summary>
        /// Gates both the main grid and the history dialog body; while false they show
        /// SuperLoadingComponent. It is set to true after the load step even when ActionId is null,
        /// so a missing id does not leave the spinner showing.
        /// </summary>
        public bool Loaded { get; set; } = false;

        #endregion

        #region Component Overrides
        /// <summary>
        /// Loads only on the first render, after the component is already on screen with its
        /// spinner. It then sets Loaded and requests another render, which replaces the spinner
        /// with the grid or the no-data message.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
            {
            if (firstRender)
                {
                if (ActionId != null)
                    {
                    // Calls GetTopX for this action's queue rows with 1000 as its count argument.
                    // Each row is then wrapped in an ActionQueueItemDTO for the grid and the notes
                    // dialog.
                    var queueItems = await DbService.Database.ActionExecutionQueues.GetTopX(ActionId.Value, 1000);
                    ActionExecutionQueueItems = queueItems.Select(x => new ActionQueueItemDTO(x)).ToList();
                    }
                Loaded = true;
                // Yields briefly, then queues StateHasChanged through InvokeAsync onto the
                // renderer's dispatcher. The notes dialog methods below end with the same pair of
                // awaits.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                }
            }
        #endregion

        #region Private Methods

        /// <summary>
        /// Maps a stored step type name to the display name of the mapper that ViewFactory returns
        /// for it. Returns an empty string for a blank name, a null ViewFactory or no mapper. A
        /// mapper whose DisplayName is null yields null, which renders as nothing.
        /// </summary>
        private string GetStepTypeDisplayName(string typeName)
            {
            if (!string.IsNullOrWhiteSpace(typeName))
                {
                var mapper = ViewFactory?.GetMapper(typeName);
                if (mapper != null)
                    {
                    return mapper?.DisplayName;
                    }
                }
            return string.Empty;
            }

        #endregion

        #region QueueItem History Dialog

        /// <summary>
        /// The history dialog's data: the grid row whose parent log belongs to the clicked
        /// execution. It is null when no such row was found, and the dialog then shows
        /// Actions.DataNA.
        /// </summary>
        public ActionHistoryGridRow CurrentRow { get; private set; }

        public bool QueueItemHistoryDialogVisible { get; private set; }

        /// <summary>
        /// Builds a fresh ActionHistoryGrid from this execution's logs on every click, so the
        /// dialog reflects the logs as stored at click time. The grid is local, and the HistoryGrid
        /// property is left as it is.
        /// </summary>
        private async Task ShowQueueItemHistoryDialog(ActionQueueItemDTO queueItem)
            {
            var historyGrid = new ActionHistoryGrid(await DbService.Database.ActionExecutionLogs.GetLogs(queueItem.ActionExecutionId));
            // Takes the first grid row whose parent log has the same execution id; rows without a
            // parent log fail the comparison through the null-conditional. CurrentRow is assigned
            // before the flag, so the dialog's first render already has its data.
            CurrentRow = historyGrid.GridRows.FirstOrDefault(x => x.ParentLog?.ActionExecutionId == queueItem.ActionExecutionId);
            QueueItemHistoryDialogVisible = true;
            StateHasChanged();
            }

        /// <summary>
        /// Runs through the dialog's OnCloseDialog callback. Clearing CurrentRow releases the
        /// loaded log row as well as hiding the dialog.
        /// </summary>
        private void CloseQueueItemHistoryDialog()
            {
            CurrentRow = null;
            QueueItemHistoryDialogVisible = false;
            StateHasChanged();
            }

        /// <summary>
        /// Picks the largest unit whose total exceeds one and prints it with one decimal in the
        /// current culture. For example, 5400 s has TotalHours 1.5 and gives 1.5 hours, 45 s gives
        /// 45.0 seconds, and 0.4 s gives 400.0 milliseconds. If either date is missing it returns
        /// an empty string, so an entry with no end date shows a blank duration.
        /// </summary>
        private string CalculateDurationText(DateTime? dateStarted, DateTime? dateEnded)
            {
            if (dateStarted.HasValue && dateEnded.HasValue)
                {
                var duration = dateEnded.Value.Subtract(dateStarted.Value);
                // The comparisons are strict: exactly one hour has TotalHours equal to 1 and falls
                // through to 60.0 minutes, and exactly one second shows as 1000.0 milliseconds. A
                // span whose end precedes its start reaches the milliseconds branch and prints a
                // negative number.
                if (duration.TotalHours > 1)
                    {
                    return $"{duration.TotalHours:0.0} hours";
                    }

                if (duration.TotalMinutes > 1)
                    {
                    return $"{duration.TotalMinutes:0.0} minutes";
                    }

                if (duration.TotalSeconds > 1)
                    {
                    return $"{duration.TotalSeconds:0.0} seconds";
                    }

                return $"{duration.TotalMilliseconds:0.0} milliseconds";
                }

            return string.Empty;
            }
        #endregion

        #region Package Download

        /// <summary>
        /// Checks the shared data folder for a zip named after the execution id. It is called from
        /// RenderQueueItem, so the file system is queried each time a row renders. The path must
        /// match the one built in DownloadPackage, or the icon and the download would disagree.
        /// </summary>
        private static bool HasPackage(ActionQueueItemDTO executionQueue)
            {
            if (executionQueue != null)
                {
                var basePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // For execution id X the path is the CommonApplicationData folder followed by
                // valdetor, Temp, ActionExecutions and X.zip, joined with the platform's
                // separator.
                var sampleFilePackagePath = Path.Combine(basePath, "valdetor", "Temp", "ActionExecutions", $"{executionQueue.ActionExecutionId}.zip");
                return Path.Exists(sampleFilePackagePath);
                }
            return false;
            }

        /// <summary>
        /// Returns an empty string for a missing date. Otherwise it converts the stored UTC value
        /// to the tenant's time zone before formatting it in the tenant's culture.
        /// </summary>
        private string GetLocalDateTime(DateTime? dateTime)
            {
            if (!dateTime.HasValue)
                {
                return string.Empty;
                }

            var localTime = TimeZoneHelper.ConvertFromUtcToLocalTime(dateTime.Value, TenantTimeZone);
            return FormatDateTime(localTime);
            }

        /// <summary>
        /// Formats with the standard g pattern, which is the culture's short date followed by its
        /// short time.
        /// </summary>
        private string FormatDateTime(DateTime dateTime)
            {
            var tenantId = ApplicationState?.GetCurrentTenantId();
            // Falls back to en-US when ApplicationState is missing or reports no current tenant.
            // CultureInfo.GetCultureInfo throws CultureNotFoundException for a code it does not
            // recognise, and nothing here catches it.
            var cultureCode = tenantId.HasValue ? GetFormatHelper.GetTenantDateTimeFormatCode(tenantId.Value) : "en-US";

            var culture = System.Globalization.CultureInfo.GetCultureInfo(cultureCode);
            return dateTime.ToString("g", culture);
            }

        /// <summary>
        /// Cuts notes to 150 characters for a grid cell and its title tooltip, with no ellipsis
        /// added. A 400-character note shows its first 150 characters, a 150-character note is
        /// unchanged, and null or whitespace gives an empty string.
        /// </summary>
        private string GetShortNotes(string notes)
            {
            if (string.IsNullOrWhiteSpace(notes))
                {
                return string.Empty;
                }

            if (notes.Length <= 150)
                {
                return notes;
                }

            return notes.Substring(0, 150);
            }

        /// <summary>
        /// Sends an execution's zip package to the browser through ExportDataService. It does
        /// nothing when the item is null or the file is absent, which can happen if the file is
        /// removed after HasPackage drew the icon.
        /// </summary>
        private async Task DownloadPackage(ActionQueueItemDTO executionQueue)
            {
            try
                {
                if (executionQueue != null)
                    {
                    var basePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    var sampleFilePackagePath = Path.Combine(basePath, "valdetor", "Temp", "ActionExecutions", $"{executionQueue.ActionExecutionId}.zip");

                    if (Path.Exists(sampleFilePackagePath))
                        {
                        // Reads the whole package into memory before handing it over, so memory
                        // use grows with the file size.
                        var bytes = File.ReadAllBytes(sampleFilePackagePath);
                        if (bytes != null)
                            {
                            // The download name is only the file part of the path, for example
                            // X.zip for execution X; the third argument is passed as null.
                            await ExportDataService.Download(bytes, Path.GetFileName(sampleFilePackagePath), null);
                            }
                        }
                    }
                }
            catch (Exception exception)
                {
                // Any exception while reading or sending the file is shown to the user through
                // MessageService instead of escaping the click handler.
                MessageService.ShowError("Unable to download package", exception);
                }
            }
        #endregion

        #region Notes Dialog
        /// <summary>
        /// Controls the one notes dialog used for both queue entry notes and log notes. Which
        /// section appears depends on whether CurrentActionExecutionQueue or
        /// CurrentActionExecutionLog is set.
        /// </summary>
        public bool ShowNotesDialogVisible { get; private set; } = false;

        /// <summary>
        /// Opens the notes dialog for a queue entry. The note is fetched from the database only
        /// when HasNotes is true and Notes is still blank.
        /// </summary>
        private async Task ShowNotes(ActionQueueItemDTO executionQueue)
            {
            if (executionQueue != null)
                {
                if (string.IsNullOrWhiteSpace(executionQueue.Notes) && executionQueue.HasNotes)
                    {
                    // The fetched text is stored on the DTO itself, so opening the same entry
                    // again reuses it without another query. GetNote is a synchronous call, so
                    // nothing is awaited until the note is back.
                    executionQueue.Notes = DbService.Database.ActionExecutionQueues.GetNote(executionQueue.ActionExecutionId);
                    }

                // The current item is assigned before the flag so RenderNotesDialogBody finds it
                // on the dialog's first render.
                CurrentActionExecutionQueue = executionQueue;
                ShowNotesDialogVisible = true;

                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                }
            }

        /// <summary>
        /// Opens the same notes dialog for a log entry clicked in the history dialog. It shows the
        /// notes already held on the entity, with no extra query. A null log, such as a missing
        /// parent log, leaves all state unchanged.
        /// </summary>
        private async Task ShowLogNotes(TblActionExecutionLog executionLog)
            {
            if (executionLog != null)
                {
                CurrentActionExecutionLog = executionLog;
                ShowNotesDialogVisible = true;

                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                }
            }

        /// <summary>
        /// Clears both current items as well as the flag, so the next open shows only the section
        /// for the item that method sets.
        /// </summary>
        private async Task CloseNotes()
            {
            CurrentActionExecutionLog = null;
            CurrentActionExecutionQueue = null;
            ShowNotesDialogVisible = false;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            }
        #endregion

        /// <summary>
        /// Queue entry whose notes the notes dialog shows; null until ShowNotes sets it, and
        /// cleared again by CloseNotes.
        /// </summary>
        public ActionQueueItemDTO CurrentActionExecutionQueue { get; private set; } = null;

        /// <summary>
        /// Log entry whose notes the notes dialog shows; set from history dialog rows and cleared
        /// by CloseNotes.
        /// </summary>
        public TblActionExecutionLog CurrentActionExecutionLog { get; private set; } = null;

        #region Rendering

        /// <summary>
        /// Six columns: execution id, status, start date, duration, notes link and package icon.
        /// The header and each row from RenderQueueItem emit six cells in that order, so a new
        /// column needs changes here and in both places.
        /// </summary>
        private const string QueueGridStyle = "grid-template-columns: minmax(0,1fr) minmax(0,0.5fr) minmax(0,1fr) minmax(0,0.25fr) minmax(0,1fr) minmax(0,0.25fr);";

        /// <summary>
        /// Eight columns: log id, step id, step number, step type, log type, result, duration and
        /// notes. The parent and step rows in RenderQueueItemHistoryBody fill unused cells with
        /// empty divs to keep this count.
        /// </summary>
        private const string LogGridStyle = "grid-template-columns: minmax(0,0.25fr) minmax(0,1.5fr) minmax(0,0.5fr) repeat(5,minmax(0,1fr));";

        private const string NotesTextAreaClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-h-full tw-p-2 placeholder:tw-text-bodytext/50 tw-resize-none";

        private const string NoDataClass = "tw-h-full tw-w-full tw-space-x-2 tw-flex tw-items-center tw-shadow-inner tw-justify-center tw-text-primary tw-bg-background tw-rounded-xl tw-border tw-font-Poppins tw-font-semibold";

        /// <summary>
        /// Draws the grid area first, then the notes dialog and the history dialog, each added only
        /// while its flag is true. The first argument of each builder call is the sequence number
        /// Blazor uses to match frames between renders. Each call site needs its own fixed number,
        /// so a new element must use numbers not already taken.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
            {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-grow tw-flex tw-overflow-hidden");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex-1 tw-overflow-y-auto");
            // Three outcomes: a spinner before the first load finishes, the grid when a list
            // exists, and the no-data box when ActionExecutionQueueItems is null.
            if (Loaded)
                {
                if (ActionExecutionQueueItems != null)
                    {
                    builder.OpenElement(4, "div");
                    builder.AddAttribute(5, "class", "tw-w-full tw-flex tw-flex-col tw-rounded-lg tw-divide-y tw-border tw-overflow-hidden tw-shadow-inner");
                    builder.OpenElement(6, "div");
                    builder.AddAttribute(7, "class", "tw-w-full tw-flex tw-flex-col tw-divide-y tw-font-Poppins tw-rounded-lg tw-bg-background tw-overflow-hidden");

                    builder.OpenElement(8, "div");
                    builder.AddAttribute(9, "class", "tw-grid tw-gap-3 tw-px-6 tw-py-3 tw-font-bold tw-text-sm tw-text-headertext");
                    builder.AddAttribute(10, "style", QueueGridStyle);
                    builder.OpenElement(11, "div");
                    builder.AddContent(12, L["Actions.ExecutionId"].Value);
                    builder.CloseElement();
                    builder.OpenElement(14, "div");
                    builder.AddContent(15, L["Label.Status"].Value);
                    builder.CloseElement();
                    builder.OpenElement(17, "div");
                    builder.AddContent(18, L["Actions.StartDate"].Value);
                    builder.CloseElement();
                    builder.OpenElement(20, "div");
                    builder.AddContent(21, L["Actions.Duration"].Value);
                    builder.CloseElement();
                    builder.OpenElement(23, "div");
                    builder.AddAttribute(24, "class", "tw-text-right");
                    builder.AddContent(25, L["Label.Notes"].Value);
                    builder.CloseElement();
                    // Empty sixth header cell above the package icon column, keeping the header at
                    // six cells.
                    builder.AddMarkupContent(27, "<div>&nbsp;</div>");
                    builder.CloseElement();

                    // Virtualize renders only the rows near the visible part of the scrolling
                    // container. It takes Items as an ICollection, hence the cast, and calls
                    // RenderQueueItem for each DTO it draws.
                    builder.OpenComponent<Virtualize<ActionQueueItemDTO>>(29);
                    builder.AddComponentParameter(30, "Items", (ICollection<ActionQueueItemDTO>)ActionExecutionQueueItems);
                    builder.AddComponentParameter(31, "ChildContent", (RenderFragment<ActionQueueItemDTO>)RenderQueueItem);
                    builder.CloseComponent();

                    builder.CloseElement();
                    builder.CloseElement();
                    }
                else
                    {
                    // Reached when ActionId was null on the first render, so no list was ever
                    // created.
                    builder.OpenElement(78, "div");
                    builder.AddAttribute(79, "class", NoDataClass);
                    builder.AddContent(80, L["Actions.DataNA"].Value);
                    builder.CloseElement();
                    }
                }
            else
                {
                builder.OpenElement(81, "div");
                builder.AddAttribute(82, "class", "tw-h-full tw-w-full tw-flex tw-items-center tw-justify-center");
                builder.OpenComponent<SuperLoadingComponent>(83);
                builder.AddComponentParameter(84, "Text", L["Status.Loading"].Value);
                builder.CloseComponent();
                builder.CloseElement();
                }
            builder.CloseElement();
            builder.CloseElement();

            if (ShowNotesDialogVisible)
                {
                builder.OpenComponent<SuperDialog>(85);
                // IsDialogShown is fixed at true because the dialog exists in the tree only while
                // ShowNotesDialogVisible is set; closing removes it.
                builder.AddComponentParameter(86, "IsDialogShown", true);
                builder.AddComponentParameter(87, "Width", "90%");
                builder.AddComponentParameter(88, "Height", "85%");
                // The callback is created with this component as receiver, so CloseNotes runs
                // against this component's state.
                builder.AddComponentParameter(89, "OnCloseDialog", EventCallback.Factory.Create(this, CloseNotes));
                builder.AddComponentParameter(90, "Header", RenderDialogHeader("Actions.NoteDetails"));
                builder.AddComponentParameter(94, "Body", (RenderFragment)RenderNotesDialogBody);
                builder.CloseComponent();
                }

            // Opened by clicking an execution id. Its body reads CurrentRow, which
            // ShowQueueItemHistoryDialog fills before setting this flag.
            if (QueueItemHistoryDialogVisible)
                {
                builder.OpenComponent<SuperDialog>(125);
                builder.AddComponentParameter(126, "IsDialogShown", true);
                builder.AddComponentParameter(127, "Width", "95%");
                builder.AddComponentParameter(128, "Height", "90%");
                builder.AddComponentParameter(129, "OnCloseDialog", EventCallback.Factory.Create(this, CloseQueueItemHistoryDialog));
                builder.AddComponentParameter(130, "Header", RenderDialogHeader("Actions.HistoryDetails"));
                builder.AddComponentParameter(134, "Body", (RenderFragment)RenderQueueItemHistoryBody);
                builder.CloseComponent();
                }
            }

        /// <summary>
        /// Header fragment shared by both dialogs; textKey is a resource key resolved through the
        /// localizer each time the header renders.
        /// </summary>
        private RenderFragment RenderDialogHeader(string textKey) => builder =>
            {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
            builder.AddContent(2, L[textKey].Value);
            builder.CloseElement();
            };

        /// <summary>
        /// One queue grid row of six cells. Clicking either the icon or the id opens the history
        /// dialog for this entry. The icon, notes link and download icon stop click propagation.
        /// </summary>
        private RenderFragment RenderQueueItem(ActionQueueItemDTO queueItem) => builder =>
            {
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "tw-grid tw-gap-3 tw-px-6 tw-py-3 tw-text-sm tw-text-headertext tw-items-center");
            builder.AddAttribute(34, "style", QueueGridStyle);

            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "tw-flex tw-items-center tw-space-x-2");
            builder.OpenElement(37, "svg");
            builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowQueueItemHistoryDialog(queueItem)));
            builder.AddEventStopPropagationAttribute(39, "onclick", true);
            builder.AddAttribute(40, "class", "tw-cursor-pointer hover:tw-underline tw-h-4 tw-w-4");
            builder.AddAttribute(41, "fill", "currentColor");
            builder.AddAttribute(42, "clip-rule", "evenodd");
            builder.AddAttribute(43, "fill-rule", "evenodd");
            builder.AddAttribute(44, "stroke-linejoin", "round");
            builder.AddAttribute(45, "stroke-miterlimit", "2");
            builder.AddAttribute(46, "viewBox", "0 0 24 24");
            builder.AddAttribute(47, "xmlns", "http://www.w3.org/2000/svg");
            builder.AddMarkupContent(48, "<path d=\"m15.985 17.031c-1.479 1.238-3.384 1.985-5.461 1.985-4.697 0-8.509-3.812-8.509-8.508s3.812-8.508 8.509-8.508c4.695 0 8.508 3.812 8.508 8.508 0 2.078-.747 3.984-1.985 5.461l4.749 4.750c.146.146.219.338.219.531 0 .587-.537.75-.75.75-.192 0-.384-.073-.531-.22zm-5.461-13.53c-3.868 0-7.007 3.14-7.007 7.007s3.139 7.007 7.007 7.007c3.866 0 7.007-3.14 7.007-7.007s-3.141-7.007-7.007-7.007zm.741 8.499h-4.5c-.414 0-.75.336-.75.75s.336.75.75.75h4.5c.414 0 .75-.336.75-.75s-.336-.75-.75-.75zm3-2.5h-7.5c-.414 0-.75.336-.75.75s.336.75.75.75h7.5c.414 0 .75-.336.75-.75s-.336-.75-.75-.75zm0-2.5h-7.5c-.414 0-.75.336-.75.75s.336.75.75.75h7.5c.414 0 .75-.336.75-.75s-.336-.75-.75-.75z\" fill-rule=\"nonzero\"></path>");
            builder.CloseElement();
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "tw-font-semibold tw-cursor-pointer hover:tw-underline");
            builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowQueueItemHistoryDialog(queueItem)));
            // The id is boxed to object so AddContent takes its object overload and renders the
            // value's text.
            builder.AddContent(53, (object)queueItem?.ActionExecutionId);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(55, "div");
            builder.AddContent(56, queueItem?.Status);
            builder.CloseElement();

            builder.OpenElement(58, "div");
            builder.AddContent(59, GetLocalDateTime(queueItem?.DateStarted));
            builder.CloseElement();

            builder.OpenElement(61, "div");
            builder.AddContent(62, CalculateDurationText(queueItem?.DateStarted, queueItem?.DateEnded));
            builder.CloseElement();

            // An entry without notes gets an empty div instead of the link, so the package cell
            // stays in the sixth column.
            if (queueItem.HasNotes)
                {
                builder.OpenElement(63, "div");
                builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowNotes(queueItem)));
                builder.AddEventStopPropagationAttribute(65, "onclick", true);
                builder.AddAttribute(66, "class", "tw-text-xs tw-font-semibold tw-text-xs tw-text-right tw-font-semibold tw-truncate hover:tw-underline tw-cursor-pointer");
                builder.AddContent(67, L["Actions.ViewNotes"].Value);
                builder.CloseElement();
                }
            else
                {
                builder.AddMarkupContent(68, "<div></div>");
                }

            builder.OpenElement(69, "div");
            // The cell div is emitted even when empty, so the row keeps six cells; the icon
            // appears only if the zip exists at render time.
            if (HasPackage(queueItem))
                {
                builder.OpenElement(70, "svg");
                builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadPackage(queueItem)));
                builder.AddEventStopPropagationAttribute(72, "onclick", true);
                builder.AddAttribute(73, "class", "tw-cursor-pointer hover:tw-text-primary tw-text-headertext tw-h-4 tw-w-4");
                builder.AddAttribute(74, "fill", "currentColor");
                builder.AddAttribute(75, "xmlns", "http://www.w3.org/2000/svg");
                builder.AddAttribute(76, "viewBox", "0 0 24 24");
                builder.AddMarkupContent(77, "<path d=\"M12 21l-8-9h6v-12h4v12h6l-8 9zm9-1v2h-18v-2h-2v4h22v-4h-2z\"></path>");
                builder.CloseElement();
                }
            builder.CloseElement();

            builder.CloseElement();
            };

        /// <summary>
        /// Renders one section for each current item that is set, with an id line and a textarea.
        /// When the notes are blank, the localized Actions.Empty text goes inside the textarea
        /// instead.
        /// </summary>
        private void RenderNotesDialogBody(RenderTreeBuilder builder)
            {
            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "tw-w-full tw-grow tw-flex tw-flex-col tw-space-y-4 tw-overflow-hidden");

            if (CurrentActionExecutionQueue != null)
                {
                builder.OpenElement(97, "div");
                builder.AddContent(98, L["Actions.ExecutionId"].Value);
                builder.AddContent(99, ": ");
                builder.AddContent(100, (object)CurrentActionExecutionQueue.ActionExecutionId);
                builder.CloseElement();
                builder.OpenElement(102, "div");
                builder.AddAttribute(103, "class", "tw-w-full tw-flex-1 tw-overflow-hidden");
                builder.OpenElement(104, "textarea");
                builder.AddAttribute(105, "type", "text");
                builder.AddAttribute(106, "class", NotesTextAreaClass);
                builder.AddAttribute(107, "rows", "12");
                if (string.IsNullOrWhiteSpace(CurrentActionExecutionQueue?.Notes))
                    {
                    builder.OpenElement(108, "span");
                    builder.AddContent(109, L["Actions.Empty"].Value);
                    builder.CloseElement();
                    }
                else
                    {
                    builder.AddContent(110, CurrentActionExecutionQueue.Notes);
                    }
                builder.CloseElement();
                builder.CloseElement();
                }

            // If both current items happen to be set, both sections appear, the queue entry first.
            if (CurrentActionExecutionLog != null)
                {
                builder.OpenElement(111, "div");
                builder.AddContent(112, L["Actions.ExecutionLogId"].Value);
                builder.AddContent(113, ": ");
                builder.AddContent(114, (object)CurrentActionExecutionLog.ActionExecutionLogId);
                builder.CloseElement();
                builder.OpenElement(116, "div");
                builder.AddAttribute(117, "class", "tw-w-full tw-flex-1 tw-overflow-hidden");
                builder.OpenElement(118, "textarea");
                builder.AddAttribute(119, "type", "text");
                builder.AddAttribute(120, "class", NotesTextAreaClass);
                builder.AddAttribute(121, "rows", "12");
                if (string.IsNullOrWhiteSpace(CurrentActionExecutionLog.Notes))
                    {
                    builder.OpenElement(122, "span");
                    builder.AddContent(123, L["Actions.Empty"].Value);
                    builder.CloseElement();
                    }
                else
                    {
                    builder.AddContent(124, CurrentActionExecutionLog.Notes);
                    }
                builder.CloseElement();
                builder.CloseElement();
                }

            builder.CloseElement();
            }

        /// <summary>
        /// Shows a header of eight labels, then one row for the parent log, then one row per step
        /// log in CurrentRow.LogSteps. A null CurrentRow, meaning no grid row matched the
        /// execution, shows the no-data box.
        /// </summary>
        private void RenderQueueItemHistoryBody(RenderTreeBuilder builder)
            {
            builder.OpenElement(135, "div");
            builder.AddAttribute(136, "class", "tw-w-full tw-grow tw-flex tw-overflow-hidden");
            builder.OpenElement(137, "div");
            builder.AddAttribute(138, "class", "tw-flex-1 tw-overflow-y-auto");
            // Loaded is set by the first load, before any row exists to click. So when this dialog
            // is open this check takes the grid branch.
            if (Loaded)
                {
                if (CurrentRow != null)
                    {
                    builder.OpenElement(139, "div");
                    builder.AddAttribute(140, "class", "tw-w-full tw-flex tw-flex-col tw-rounded-lg tw-divide-y tw-border  tw-overflow-y-auto tw-shadow-inner");
                    builder.OpenElement(141, "div");
                    builder.AddAttribute(142, "class", "tw-w-full tw-flex tw-flex-col tw-divide-y tw-font-Poppins tw-rounded-lg tw-bg-background");

                    builder.OpenElement(143, "div");
                    builder.AddAttribute(144, "class", "tw-grid tw-gap-3 tw-px-6 tw-py-3 tw-font-bold tw-text-sm tw-text-headertext");
                    builder.AddAttribute(145, "style", LogGridStyle);
                    builder.OpenElement(146, "div");
                    builder.AddContent(147, L["Actions.LogId"].Value);
                    builder.CloseElement();
                    builder.OpenElement(149, "div");
                    builder.AddContent(150, L["Actions.StepId"].Value);
                    builder.CloseElement();
                    builder.OpenElement(152, "div");
                    builder.AddContent(153, L["Actions.StepNumber"].Value);
                    builder.CloseElement();
                    builder.OpenElement(155, "div");
                    builder.AddContent(156, L["Actions.StepType"].Value);
                    builder.CloseElement();
                    builder.OpenElement(158, "div");
                    builder.AddContent(159, L["Actions.LogType"].Value);
                    builder.CloseElement();
                    builder.OpenElement(161, "div");
                    builder.AddContent(162, L["Actions.Results"].Value);
                    builder.CloseElement();
                    builder.OpenElement(164, "div");
                    builder.AddContent(165, L["Actions.Duration"].Value);
                    builder.CloseElement();
                    builder.OpenElement(167, "div");
                    builder.AddContent(168, L["Label.Notes"].Value);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(170, "div");
                    builder.AddAttribute(171, "class", "tw-grid tw-gap-3 tw-px-6 tw-py-3 tw-text-sm tw-text-headertext tw-items-center");
                    builder.AddAttribute(172, "style", LogGridStyle);
                    builder.OpenElement(173, "div");
                    builder.AddAttribute(174, "class", "tw-flex tw-items-center tw-space-x-2");
                    builder.OpenElement(175, "div");
                    builder.AddAttribute(176, "class", "tw-font-semibold");
                    builder.AddContent(177, (object)CurrentRow?.ParentLog?.ActionExecutionLogId);
                    builder.CloseElement();
                    builder.CloseElement();
                    // The parent row leaves step id, step number and step type blank, since those
                    // columns belong to step rows.
                    builder.AddMarkupContent(178, "<div></div><div></div><div></div>");
                    builder.OpenElement(179, "div");
                    builder.AddContent(180, CurrentRow?.ParentLog?.LogType);
                    builder.CloseElement();
                    builder.OpenElement(182, "div");
                    builder.AddContent(183, CurrentRow?.ParentLog?.Result);
                    builder.CloseElement();
                    builder.OpenElement(185, "div");
                    // Duration is printed as raw milliseconds with an ms suffix, so 250 becomes
                    // 250 ms. A missing value leaves the cell empty rather than showing 0.
                    var parentDuration = CurrentRow?.ParentLog?.DurationInMs;
                    if (parentDuration.HasValue)
                        {
                        builder.AddContent(186, $"{parentDuration} ms");
                        }
                    builder.CloseElement();
                    builder.OpenElement(188, "div");
                    // The lambda reads CurrentRow when clicked, not when rendered; if the parent
                    // log is null then, ShowLogNotes does nothing.
                    builder.AddAttribute(189, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowLogNotes(CurrentRow?.ParentLog)));
                    builder.AddEventStopPropagationAttribute(190, "onclick", true);
                    builder.AddAttribute(191, "class", "tw-text-xs tw-font-semibold tw-text-xs tw-font-semibold tw-truncate hover:tw-underline tw-cursor-pointer");
                    // Tooltip and cell text are the same 150-character cut, so the full note is
                    // readable only in the notes dialog.
                    builder.AddAttribute(192, "title", GetShortNotes(CurrentRow?.ParentLog?.Notes));
                    builder.AddContent(193, GetShortNotes(CurrentRow?.ParentLog?.Notes));
                    builder.CloseElement();
                    builder.CloseElement();

                    // Step rows appear only when LogSteps is non-null and non-empty; the parent
                    // row is shown either way.
                    if (CurrentRow?.LogSteps?.Any() == true)
                        {
                        foreach (var gridRowSteps in CurrentRow.LogSteps)
                            {
                            builder.OpenElement(194, "div");
                            builder.AddAttribute(195, "class", "tw-grid tw-gap-3 tw-px-6 tw-py-3 tw-text-sm tw-text-headertext tw-items-center");
                            builder.AddAttribute(196, "style", LogGridStyle);
                            // Empty first cell keeps step rows out of the log id column, so each
                            // step row starts under the step id header.
                            builder.AddMarkupContent(197, "<div></div>");
                            builder.OpenElement(198, "div");
                            builder.AddContent(199, (object)gridRowSteps?.ActionStepId);
                            builder.CloseElement();
                            builder.OpenElement(201, "div");
                            builder.AddContent(202, (object)gridRowSteps?.ActionStepNumber);
                            builder.CloseElement();
                            builder.OpenElement(204, "div");
                            // The stored step type name is shown as the view factory's display
                            // name, and an unmatched type shows blank.
                            builder.AddContent(205, GetStepTypeDisplayName(gridRowSteps?.ActionStepType));
                            builder.CloseElement();
                            builder.OpenElement(207, "div");
                            builder.AddContent(208, gridRowSteps?.LogType);
                            builder.CloseElement();
                            builder.OpenElement(210, "div");
                            builder.AddContent(211, gridRowSteps?.Result);
                            builder.CloseElement();
                            builder.OpenElement(213, "div");
                            // Same rule as the parent row: milliseconds with an ms suffix, or an
                            // empty cell when there is no duration.
                            var stepDuration = gridRowSteps?.DurationInMs;
                            if (stepDuration.HasValue)
                                {
                                builder.AddContent(214, $"{stepDuration} ms");
                                }
                            builder.CloseElement();
                            builder.OpenElement(216, "div");
                            // Each step row's handler captures its own log entry, so the notes
                            // dialog opens with that step's notes.
                            builder.AddAttribute(217, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowLogNotes(gridRowSteps)));
                            builder.AddEventStopPropagationAttribute(218, "onclick", true);
                            builder.AddAttribute(219, "class", "tw-text-xs tw-font-semibold tw-text-xs tw-font-semibold tw-truncate hover:tw-underline tw-cursor-pointer");
                            builder.AddAttribute(220, "title", GetShortNotes(gridRowSteps?.Notes));
                            builder.AddContent(221, GetShortNotes(gridRowSteps?.Notes));
                            builder.CloseElement();
                            builder.CloseElement();
                            }
                        }

                    builder.CloseElement();
                    builder.CloseElement();
                    }
                else
                    {
                    builder.OpenElement(222, "div");
                    builder.AddAttribute(223, "class", NoDataClass);
                    builder.AddContent(224, L["Actions.DataNA"].Value);
                    builder.CloseElement();
                    }
                }
            else
                {
                builder.OpenElement(225, "div");
                builder.AddAttribute(226, "class", "tw-h-full tw-w-full tw-flex tw-items-center tw-justify-center");
                builder.OpenComponent<SuperLoadingComponent>(227);
                builder.AddComponentParameter(228, "Text", L["Status.Loading"].Value);
                builder.CloseComponent();
                builder.CloseElement();
                }
            builder.CloseElement();
            builder.CloseElement();
            }

        #endregion
        }
    }
