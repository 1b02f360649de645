/*
 * Shows a newline-delimited JSON log file from the server's disk in a modal dialog, with level and
 * text filters, context lines, error-to-error navigation and a plain-text export of the current
 * view. When parameters arrive, OnParametersSetAsync calls LoadLogFile, which parses each
 * non-blank line into AllEntries and then calls ApplyFilter. ApplyFilter derives FilteredEntries
 * and ErrorIndices from AllEntries, FilterLevel, ContextLines and SearchText. Each toolbar change
 * sets one of those fields and runs ApplyFilter again. The navigation methods step
 * CurrentErrorIndex through ErrorIndices into FilteredEntries and scroll to element ids that
 * GetEntryId produces and RenderEntry writes, so both must agree.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using valdetor.Shared.Services;
using valdetor.Studio.ExportData;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;
using valdetor.Super.Components.Toast;

namespace valdetor.Studio.Shared.Pages.Admin.ErrorLogs
{
    /// <summary>
    /// The render tree is built by hand in BuildRenderTree instead of markup. All viewer state is
    /// private and is rebuilt from the file whenever a new path is loaded.
    /// </summary>
    public class JsonLogViewerDialog : ComponentBase
    {
        #region Parameters

        /// <summary>
        /// Gates loading in OnParametersSetAsync and is also passed to the dialog as IsDialogShown,
        /// so a hidden dialog reads no file.
        /// </summary>
        [Parameter]
        public bool IsShown { get; set; }

        /// <summary>
        /// Invoked by the footer Close button, the dialog's own close event and the button in the
        /// error view; the component does not reset IsShown itself.
        /// </summary>
        [Parameter]
        public EventCallback OnClose { get; set; }

        /// <summary>
        /// A server-side file system path, opened directly with File and FileStream; FileName and
        /// the export name are derived from it.
        /// </summary>
        [Parameter]
        public string FilePath { get; set; }

        /// <summary>
        /// Used for load and export failures and for the success toast; the catch blocks reach it
        /// through a null-conditional call.
        /// </summary>
        [Inject]
        public required MessageService MessageService { get; set; }

        /// <summary>
        /// Receives the UTF-8 bytes of the text export together with a suggested file name.
        /// </summary>
        [Inject]
        public required ExportDataService ExportDataService { get; set; }

        /// <summary>
        /// Runs the scroll scripts in the browser; the scroll methods depend on it.
        /// </summary>
        [Inject]
        public required IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Supplies all visible labels; some keys take format arguments, such as the filtered and
        /// total counts.
        /// </summary>
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        #endregion

        #region State

        /// <summary>
        /// Holds one entry per non-blank file line, in file order. The level filter and the context
        /// window work on positions in this list.
        /// </summary>
        private List<JsonLogEntry> AllEntries { get; set; } = new List<JsonLogEntry>();
        /// <summary>
        /// Replaced with a new list on each ApplyFilter, in file order; this is exactly what is
        /// rendered and exported.
        /// </summary>
        private List<JsonLogEntry> FilteredEntries { get; set; } = new List<JsonLogEntry>();
        /// <summary>
        /// Holds positions in FilteredEntries, not AllEntries. Example: if filtered entries 0, 4
        /// and 7 are errors, this holds [0, 4, 7].
        /// </summary>
        private List<int> ErrorIndices { get; set; } = new List<int>();
        /// <summary>
        /// Indexes ErrorIndices; -1 means no error is selected. The navigation bar shows it plus
        /// one, so 0 reads as "1 / n".
        /// </summary>
        private int CurrentErrorIndex { get; set; } = -1;
        /// <summary>
        /// While true, RenderBody shows the spinner in place of the toolbar and entries.
        /// </summary>
        private bool IsLoading { get; set; } = false;
        private string FilterLevel { get; set; } = "all"; // all, errors, warnings, errors-warnings
        /// <summary>
        /// Number of entries kept before and after each level match; it has no effect when
        /// FilterLevel falls into the "all" case.
        /// </summary>
        private int ContextLines { get; set; } = 3;
        /// <summary>
        /// An empty or whitespace value disables the text filter in ApplyFilter.
        /// </summary>
        private string SearchText { get; set; } = string.Empty;
        /// <summary>
        /// Assigned by the element-reference capture in RenderEntries on each render of the scroll
        /// container.
        /// </summary>
        private ElementReference LogContainer;
        /// <summary>
        /// Remembers which path AllEntries came from, so a repeated parameter update with the same
        /// path skips the reread.
        /// </summary>
        private string LoadedFilePath;

        /// <summary>
        /// Null when FilePath is null; Path.GetFileName takes only the part after the last
        /// directory separator.
        /// </summary>
        private string FileName => FilePath != null ? Path.GetFileName(FilePath) : null;
        private int TotalEntries => AllEntries.Count;
        /// <summary>
        /// Counts errors over the whole file, not the filtered view. It is recomputed on every
        /// access, once per render.
        /// </summary>
        private int ErrorCount => AllEntries.Count(e => e.IsError);

        #endregion

        #region Lifecycle

        /// <summary>
        /// Because LoadLogFile awaits file reads, the framework can render while IsLoading is true,
        /// which shows the spinner, and renders again once the task finishes.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // The file is read while AllEntries is empty or when FilePath differs from the loaded
            // path, so later parameter updates with the same path do not reread it. A file that
            // yields no entries is read again on every parameter update while the dialog is shown.
            if (IsShown && !string.IsNullOrEmpty(FilePath) && (AllEntries.Count == 0 || FilePath != LoadedFilePath))
            {
                // The path is recorded before reading, so a missing or failing file still counts
                // as loaded for the path comparison.
                LoadedFilePath = FilePath;
                await LoadLogFile();
            }
        }

        #endregion

        #region Data Loading

        /// <summary>
        /// Clears the lists first so a failed or missing file leaves an empty view, not stale
        /// entries from an earlier path. It then reads line by line and hands off to ApplyFilter
        /// only after every line is read.
        /// </summary>
        private async Task LoadLogFile()
        {
            IsLoading = true;
            AllEntries.Clear();
            FilteredEntries.Clear();
            ErrorIndices.Clear();
            CurrentErrorIndex = -1;

            try
            {
                // A missing file returns here; the finally block still clears IsLoading, and
                // ApplyFilter is skipped, so the view stays empty with no message.
                if (!File.Exists(FilePath))
                {
                    return;
                }

                // FileShare.ReadWrite lets the open succeed while another process still has the
                // log open for writing.
                using var fileStream = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                using var reader = new StreamReader(fileStream);

                // Blank lines are skipped before the counter advances, so LineNumber counts
                // non-blank lines. Example: the lines "a", blank, "b" give b the number 2.
                var lineNumber = 1;
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    // Whitespace-only lines produce no entry and no number.
                    if (string.IsNullOrWhiteSpace(line))
                        continue;

                    try
                    {
                        // Each line is parsed as a separate JSON document, so one bad line does
                        // not stop the rest of the file from loading.
                        var entry = JsonSerializer.Deserialize<JsonLogEntry>(line);
                        // A line holding the JSON literal null deserializes to null and is
                        // dropped, but its number is still used up.
                        if (entry != null)
                        {
                            // LineNumber later becomes the element id "entry-N". It is unique
                            // because the counter advances once per non-blank line.
                            entry.LineNumber = lineNumber;
                            AllEntries.Add(entry);
                        }
                    }
                    catch
                    {
                        // Keep malformed lines as plain messages
                        AllEntries.Add(new JsonLogEntry
                        {
                            LineNumber = lineNumber,
                            Message = line,
                            Timestamp = null
                        });
                    }

                    lineNumber++;
                }

                // Reached only after the whole file is read. If reading throws partway, AllEntries
                // keeps the lines read so far while FilteredEntries stays empty.
                ApplyFilter();
            }
            catch (Exception ex)
            {
                // Catches open and read failures, such as denied access; per-line parse errors are
                // handled inside the loop.
                MessageService?.ShowError(ex);
            }
            finally
            {
                // Runs on every exit path, including the early return for a missing file.
                IsLoading = false;
            }
        }

        #endregion

        #region Filtering and Navigation

        /// <summary>
        /// Must run after any change to AllEntries, FilterLevel, ContextLines or SearchText. It
        /// combines a set of AllEntries positions, made of level matches plus context, with the set
        /// of entries that match the search. An entry is shown only when it belongs to both.
        /// </summary>
        private void ApplyFilter()
        {
            // The query is deferred; it is evaluated once, when searchMatches is built.
            var query = AllEntries.AsEnumerable();

            // Apply text search filter first
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                // A null Message or Exception counts as no match. Example: "timeout" matches a
                // message "Connection Timeout" because the comparison ignores case.
                query = query.Where(e =>
                    (e.Message?.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ?? false) ||
                    (e.Exception?.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ?? false));
            }

            // Apply level filter (this determines which entries are considered "main" entries)
            HashSet<int> matchingIndices = new HashSet<int>();

            // Positions are taken over all entries, ignoring the search, so context is measured in
            // file lines and not in search hits.
            switch (FilterLevel)
            {
                // Handles "all" and also any value not listed below, so an unknown filter string
                // shows everything.
                default:
                    for (var i = 0; i < AllEntries.Count; i++)
                    {
                        matchingIndices.Add(i);
                    }
                    break;
                case "errors":
                    for (var i = 0; i < AllEntries.Count; i++)
                    {
                        if (AllEntries[i].IsError)
                        {
                            matchingIndices.Add(i);
                        }
                    }
                    break;
                case "warnings":
                    for (var i = 0; i < AllEntries.Count; i++)
                    {
                        if (AllEntries[i].IsWarning)
                        {
                            matchingIndices.Add(i);
                        }
                    }
                    break;
                case "errors-warnings":
                    for (var i = 0; i < AllEntries.Count; i++)
                    {
                        if (AllEntries[i].IsError || AllEntries[i].IsWarning)
                        {
                            matchingIndices.Add(i);
                        }
                    }
                    break;
            }

            // Add context lines around matching entries
            if (ContextLines > 0 && FilterLevel != "all")
            {
                // The window is added to a copy because adding to a HashSet while enumerating it
                // with foreach throws.
                var contextIndices = new HashSet<int>(matchingIndices);
                foreach (var matchIndex in matchingIndices)
                {
                    // Add lines before and after
                    for (var i = Math.Max(0, matchIndex - ContextLines); i <= Math.Min(AllEntries.Count - 1, matchIndex + ContextLines); i++)
                    {
                        // Example: 10 entries, a match at position 5 and ContextLines 3 add
                        // positions 2 to 8; a match at position 1 is clamped to 0 to 4.
                        contextIndices.Add(i);
                    }
                }
                // Context is skipped when ContextLines is zero or negative, and under "all", where
                // every position is already present.
                matchingIndices = contextIndices;
            }

            // Build filtered list with context
            // All entries in FilteredEntries are then filtered by search text
            var searchMatches = new HashSet<JsonLogEntry>(query);
            // The indexed Where keeps file order. Context entries that fail the search are
            // dropped, so with a search active the context can be empty. The same indexed pattern
            // then records where errors fall inside FilteredEntries.
            FilteredEntries = AllEntries
                .Where((e, idx) => matchingIndices.Contains(idx) && searchMatches.Contains(e))
                .ToList();

            // Update error indices
            ErrorIndices = FilteredEntries
                .Select((e, idx) => new { Entry = e, Index = idx })
                .Where(x => x.Entry.IsError)
                .Select(x => x.Index)
                .ToList();

            // Reset navigation
            CurrentErrorIndex = ErrorIndices.Any() ? 0 : -1;

            // Requests a render so the toolbar counts, navigation bar and entry list match the new
            // lists.
            StateHasChanged();
        }

        /// <summary>
        /// Each navigation method maps CurrentErrorIndex through ErrorIndices to a FilteredEntries
        /// element and scrolls to it.
        /// </summary>
        private async Task GoToFirstError()
        {
            if (ErrorIndices.Any())
            {
                CurrentErrorIndex = 0;
                await ScrollToEntry(FilteredEntries[ErrorIndices[CurrentErrorIndex]]);
            }
        }

        private async Task GoToLastError()
        {
            if (ErrorIndices.Any())
            {
                CurrentErrorIndex = ErrorIndices.Count - 1;
                await ScrollToEntry(FilteredEntries[ErrorIndices[CurrentErrorIndex]]);
            }
        }

        /// <summary>
        /// Stops at the last error and does not wrap. With 3 errors and CurrentErrorIndex 2, the
        /// click does nothing.
        /// </summary>
        private async Task GoToNextError()
        {
            if (ErrorIndices.Any() && CurrentErrorIndex < ErrorIndices.Count - 1)
            {
                CurrentErrorIndex++;
                await ScrollToEntry(FilteredEntries[ErrorIndices[CurrentErrorIndex]]);
            }
        }

        /// <summary>
        /// Stops at the first error; at index 0 the click does nothing.
        /// </summary>
        private async Task GoToPreviousError()
        {
            if (ErrorIndices.Any() && CurrentErrorIndex > 0)
            {
                CurrentErrorIndex--;
                await ScrollToEntry(FilteredEntries[ErrorIndices[CurrentErrorIndex]]);
            }
        }

        private async Task ScrollToTop()
        {
            await JSRuntime.InvokeVoidAsync("eval", "document.getElementById('entry-1')?.scrollIntoView({ behavior: 'smooth', block: 'start' })");
        }

        /// <summary>
        /// Uses the last filtered entry, which need not be an error.
        /// </summary>
        private async Task ScrollToBottom()
        {
            if (FilteredEntries.Any())
            {
                var lastEntry = FilteredEntries.Last();
                await ScrollToEntry(lastEntry);
            }
        }

        /// <summary>
        /// The element id comes from GetEntryId, so it matches the id RenderEntry writes. The
        /// "center" alignment puts the target mid-view, and the render afterwards updates the "n /
        /// m" counter.
        /// </summary>
        private async Task ScrollToEntry(JsonLogEntry entry)
        {
            var elementId = GetEntryId(entry);
            await JSRuntime.InvokeVoidAsync("eval", $"document.getElementById('{elementId}')?.scrollIntoView({{ behavior: 'smooth', block: 'center' }})");
            StateHasChanged();
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// RenderEntry writes this same id; changing the format here changes it for both scrolling
        /// and rendering.
        /// </summary>
        private string GetEntryId(JsonLogEntry entry)
        {
            return $"entry-{entry.LineNumber}";
        }

        /// <summary>
        /// Error is checked before warning, so an entry that reports both gets the red background.
        /// </summary>
        private string GetEntryClass(JsonLogEntry entry)
        {
            if (entry.IsError) return "tw-bg-red-900 tw-bg-opacity-30";
            if (entry.IsWarning) return "tw-bg-yellow-900 tw-bg-opacity-20";
            return "";
        }

        /// <summary>
        /// Lower-casing makes "Error" and "ERROR" match. A null Level or an unlisted level such as
        /// "critical" falls through to white.
        /// </summary>
        private string GetLevelClass(JsonLogEntry entry)
        {
            return entry.Level?.ToLower() switch
            {
                "error" => "tw-text-red-400",
                "fatal" => "tw-text-red-600",
                "warning" => "tw-text-yellow-400",
                "information" => "tw-text-blue-400",
                "debug" => "tw-text-gray-400",
                _ => "tw-text-white"
            };
        }

        /// <summary>
        /// ProductVersion alone does not count, so a version without a product name shows no
        /// details block.
        /// </summary>
        private bool ShowDetails(JsonLogEntry entry)
        {
            return !string.IsNullOrEmpty(entry.MachineName) ||
                   !string.IsNullOrEmpty(entry.ProductName) ||
                   !string.IsNullOrEmpty(entry.EventId);
        }

        #endregion

        #region Export

        /// <summary>
        /// Exports exactly FilteredEntries in on-screen order, after a header that records the
        /// filter, the search text and the counts.
        /// </summary>
        private async Task DownloadCurrentView()
        {
            try
            {
                var sb = new StringBuilder();
                sb.AppendLine($"JSON Log Viewer Export - {FileName}");
                // Uses the local clock of the process that runs this code.
                sb.AppendLine($"Generated: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                sb.AppendLine($"Filter: {FilterLevel}");
                sb.AppendLine($"Search: {SearchText}");
                sb.AppendLine($"Showing {FilteredEntries.Count} of {TotalEntries} entries");
                sb.AppendLine(new string('=', 80));
                sb.AppendLine();

                foreach (var entry in FilteredEntries)
                {
                    // A null Timestamp, as on malformed lines, formats as empty text, leaving only
                    // the line number and the level brackets.
                    sb.AppendLine($"[Line {entry.LineNumber}] {entry.Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{entry.Level}]");
                    sb.AppendLine($"  {entry.Message}");
                    if (!string.IsNullOrEmpty(entry.Exception))
                    {
                        sb.AppendLine($"  Exception: {entry.Exception}");
                    }
                    if (ShowDetails(entry))
                    {
                        if (!string.IsNullOrEmpty(entry.MachineName))
                            sb.AppendLine($"  Machine: {entry.MachineName}");
                        // ProductVersion is appended even when empty, which leaves a trailing
                        // space.
                        if (!string.IsNullOrEmpty(entry.ProductName))
                            sb.AppendLine($"  Product: {entry.ProductName} {entry.ProductVersion}");
                    }
                    sb.AppendLine();
                }

                // Encoding.UTF8.GetBytes writes no byte-order mark.
                var bytes = Encoding.UTF8.GetBytes(sb.ToString());
                // Example: "app-log.json" becomes "app-log_filtered.txt". The name depends on
                // FileName, so it follows FilePath.
                await ExportDataService.Download(bytes, $"{Path.GetFileNameWithoutExtension(FileName)}_filtered.txt");

                // The toast appears only after Download returns without throwing.
                MessageService.ShowToast(new ToastMessage
                {
                    Content = L["Admin.ErrorLogs.FilteredViewDownloaded"],
                    Type = EToastType.Success,
                    Timeout = 3000
                });
            }
            catch (Exception ex)
            {
                // Download and encoding failures land here with a localized message; the export is
                // then not completed.
                MessageService?.ShowError(L["Admin.ErrorLogs.FailedToDownload"], ex);
            }
        }

        #endregion

        #region Rendering

        /// <summary>
        /// The ErrorBoundary wraps the dialog so an exception thrown while rendering shows
        /// RenderErrorContent instead of breaking the page. Sequence numbers are fixed literals so
        /// the renderer can match frames between renders; new frames need unused numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ErrorBoundary>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)RenderDialog);
            // The fragment is curried: the boundary passes the exception, which gives a
            // RenderFragment that draws the error view.
            builder.AddAttribute(203, "ErrorContent", (RenderFragment<Exception>)(error => errorBuilder => RenderErrorContent(errorBuilder, error)));
            builder.CloseComponent();
        }

        /// <summary>
        /// The dialog's built-in close button is hidden, so closing goes through the footer button
        /// or the dialog's own close event, both routed to OnClose.
        /// </summary>
        private void RenderDialog(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(2);
            builder.AddComponentParameter(3, "Width", "95%");
            builder.AddComponentParameter(4, "Height", "95%");
            builder.AddComponentParameter(5, "IsDialogShown", IsShown);
            builder.AddComponentParameter(6, "HideCloseButton", true);
            // Wraps the parent's callback so the dialog can invoke it with this component as the
            // receiver.
            builder.AddComponentParameter(7, "OnCloseDialog", EventCallback.Factory.Create(this, OnClose));
            builder.AddAttribute(8, "Header", (RenderFragment)RenderHeader);
            builder.AddAttribute(14, "Body", (RenderFragment)RenderBody);
            builder.AddAttribute(188, "Footer", (RenderFragment)RenderFooter);
            builder.CloseComponent();
        }

        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "tw-text-2xl tw-font-semibold tw-text-gray-900");
            builder.AddContent(11, L["Admin.ErrorLogs.JsonLogViewer"].Value);
            builder.AddContent(12, " - ");
            builder.AddContent(13, FileName);
            builder.CloseElement();
        }

        /// <summary>
        /// While loading, only the spinner is shown. Otherwise the toolbar, the navigation bar when
        /// any error is in view, and the entry list appear.
        /// </summary>
        private void RenderBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "tw-flex-1 tw-flex tw-flex-col tw-overflow-hidden tw-space-y-4");

            if (IsLoading)
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "tw-h-full tw-w-full tw-flex tw-items-center tw-justify-center");
                builder.OpenComponent<SuperLoadingComponent>(19);
                builder.AddComponentParameter(20, "Text", L["Admin.ErrorLogs.LoadingLogFile"].Value);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                RenderToolbar(builder);

                // The navigation bar is hidden when the filtered view holds no errors, even if the
                // file itself has some.
                if (ErrorIndices.Any())
                {
                    RenderErrorNavigation(builder);
                }

                RenderEntries(builder);
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Each of the three inputs writes its field and calls ApplyFilter at once, so the view
        /// refreshes on every committed change.
        /// </summary>
        private void RenderToolbar(RenderTreeBuilder builder)
        {
            const string inputClass = "tw-px-3 tw-py-2 tw-border tw-border-gray-300 tw-rounded-md tw-text-sm focus:tw-ring-2 focus:tw-ring-primary focus:tw-border-primary";
            const string labelClass = "tw-text-sm tw-font-medium tw-text-gray-700";

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "tw-bg-white tw-rounded-lg tw-shadow-sm tw-border tw-border-gray-200 tw-p-4");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "tw-flex tw-items-center tw-justify-between tw-gap-4");
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "tw-flex tw-items-center tw-gap-4 tw-flex-1");

            // Level filter
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "tw-flex tw-items-center tw-gap-2");
            builder.OpenElement(29, "label");
            builder.AddAttribute(30, "class", labelClass);
            builder.AddContent(31, L["Admin.LogViewer.Filter"].Value);
            builder.AddContent(32, ":");
            builder.CloseElement();
            builder.OpenElement(34, "select");
            builder.AddAttribute(35, "class", inputClass);
            builder.AddAttribute(36, "value", BindConverter.FormatValue(FilterLevel));
            // The binder converts the selected option's value to a string and passes it to the
            // lambda along with the current FilterLevel.
            builder.AddAttribute(37, "onchange", EventCallback.Factory.CreateBinder(this, (string value) =>
            {
                FilterLevel = value;
                ApplyFilter();
            }, FilterLevel));
            // Marks "value" as the attribute the onchange handler updates, so the renderer keeps
            // the DOM value in step with the field.
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(38, "option");
            builder.AddAttribute(39, "value", "all");
            builder.AddContent(40, L["Admin.LogViewer.AllEntries"].Value);
            builder.CloseElement();
            builder.OpenElement(42, "option");
            builder.AddAttribute(43, "value", "errors");
            builder.AddContent(44, L["Admin.LogViewer.ErrorsOnly"].Value);
            builder.CloseElement();
            builder.OpenElement(46, "option");
            builder.AddAttribute(47, "value", "warnings");
            builder.AddContent(48, L["Admin.LogViewer.WarningsOnly"].Value);
            builder.CloseElement();
            builder.OpenElement(50, "option");
            builder.AddAttribute(51, "value", "errors-warnings");
            builder.AddContent(52, L["Admin.LogViewer.ErrorsAndWarnings"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Context lines
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "tw-flex tw-items-center tw-gap-2");
            builder.OpenElement(56, "label");
            builder.AddAttribute(57, "class", labelClass);
            builder.AddContent(58, L["Admin.LogViewer.ContextLines"].Value);
            builder.AddContent(59, ":");
            builder.CloseElement();
            builder.OpenElement(61, "input");
            builder.AddAttribute(62, "type", "number");
            builder.AddAttribute(63, "min", "0");
            // The min and max values are only browser limits; a negative value that reaches
            // ContextLines disables context through the ContextLines > 0 check.
            builder.AddAttribute(64, "max", "50");
            builder.AddAttribute(65, "class", "tw-w-20 " + inputClass);
            builder.AddAttribute(66, "value", BindConverter.FormatValue(ContextLines, CultureInfo.InvariantCulture));
            // Parsing uses the invariant culture, matching how the value is formatted just above.
            builder.AddAttribute(67, "onchange", EventCallback.Factory.CreateBinder(this, (int value) =>
            {
                ContextLines = value;
                ApplyFilter();
            }, ContextLines, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // Search
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "tw-flex tw-items-center tw-gap-2");
            builder.OpenElement(71, "label");
            builder.AddAttribute(72, "class", labelClass);
            builder.AddContent(73, L["Action.Search"].Value);
            builder.AddContent(74, ":");
            builder.CloseElement();
            builder.OpenElement(76, "input");
            builder.AddAttribute(77, "type", "text");
            builder.AddAttribute(78, "placeholder", L["Admin.LogViewer.SearchPlaceholder"].Value);
            builder.AddAttribute(79, "class", "tw-w-80 " + inputClass);
            builder.AddAttribute(80, "value", BindConverter.FormatValue(SearchText));
            // A text input fires change when its edit is committed, on Enter or when focus leaves,
            // so searching does not run per keystroke.
            builder.AddAttribute(81, "onchange", EventCallback.Factory.CreateBinder(this, (string value) =>
            {
                SearchText = value;
                ApplyFilter();
            }, SearchText));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // Entry counts
            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "tw-flex tw-items-center");
            builder.OpenElement(85, "span");
            builder.AddAttribute(86, "class", labelClass);
            // Shows the filtered count against the total number of parsed entries.
            builder.AddContent(87, L["Admin.LogViewer.ShowingEntries", FilteredEntries.Count, TotalEntries].Value);
            // ErrorCount covers the whole file, so the red count can exceed the errors in the
            // current view.
            if (ErrorCount > 0)
            {
                builder.OpenElement(88, "span");
                builder.AddAttribute(89, "class", "tw-text-red-600 tw-ml-1");
                builder.AddContent(90, "(");
                builder.AddContent(91, L["Admin.LogViewer.ErrorCount", ErrorCount].Value);
                builder.AddContent(92, ")");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Buttons call the navigation and scroll methods directly; their title attributes are
        /// fixed English text, not localized.
        /// </summary>
        private void RenderErrorNavigation(RenderTreeBuilder builder)
        {
            const string primaryButtonClass = "tw-bg-primary tw-text-white tw-px-4 tw-py-2 tw-rounded-md tw-text-sm tw-font-semibold hover:tw-bg-primary/90";
            const string secondaryButtonClass = "tw-bg-secondary tw-text-primary tw-px-4 tw-py-2 tw-rounded-md tw-text-sm tw-font-medium tw-border tw-border-gray-300 hover:tw-bg-gray-100";

            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "tw-bg-white tw-rounded-lg tw-shadow-sm tw-border tw-border-gray-200 tw-p-4");
            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "tw-flex tw-items-center tw-gap-3");

            builder.OpenElement(97, "span");
            builder.AddAttribute(98, "class", "tw-text-sm tw-font-medium tw-text-gray-700");
            builder.AddContent(99, L["Admin.LogViewer.NavigateErrors"].Value);
            builder.AddContent(100, ":");
            builder.CloseElement();

            builder.OpenElement(102, "button");
            builder.AddAttribute(103, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToFirstError));
            builder.AddAttribute(104, "class", primaryButtonClass);
            builder.AddAttribute(105, "title", "First error");
            builder.AddContent(106, L["Admin.LogViewer.First"].Value);
            builder.CloseElement();

            builder.OpenElement(108, "button");
            builder.AddAttribute(109, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToPreviousError));
            builder.AddAttribute(110, "class", primaryButtonClass);
            builder.AddAttribute(111, "title", "Previous error");
            builder.AddContent(112, L["Action.Previous"].Value);
            builder.CloseElement();

            builder.OpenElement(114, "span");
            builder.AddAttribute(115, "class", "tw-text-sm tw-font-medium tw-text-gray-700 tw-px-2");
            // Shows "0 / n" when no error is selected, since -1 plus one is zero.
            builder.AddContent(116, CurrentErrorIndex + 1);
            builder.AddContent(117, " / ");
            builder.AddContent(118, ErrorIndices.Count);
            builder.CloseElement();

            builder.OpenElement(120, "button");
            builder.AddAttribute(121, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToNextError));
            builder.AddAttribute(122, "class", primaryButtonClass);
            builder.AddAttribute(123, "title", "Next error");
            builder.AddContent(124, L["Action.Next"].Value);
            builder.CloseElement();

            builder.OpenElement(126, "button");
            builder.AddAttribute(127, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToLastError));
            builder.AddAttribute(128, "class", primaryButtonClass);
            builder.AddAttribute(129, "title", "Last error");
            builder.AddContent(130, L["Admin.LogViewer.Last"].Value);
            builder.CloseElement();

            // A static vertical divider between the error buttons and the top and bottom buttons.
            builder.AddMarkupContent(131, "<div class=\"tw-border-l tw-border-gray-300 tw-h-8 tw-mx-2\"></div>");

            builder.OpenElement(132, "button");
            builder.AddAttribute(133, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ScrollToTop));
            builder.AddAttribute(134, "class", secondaryButtonClass);
            builder.AddAttribute(135, "title", "Scroll to top");
            builder.AddContent(136, L["Admin.LogViewer.Top"].Value);
            builder.CloseElement();

            builder.OpenElement(138, "button");
            builder.AddAttribute(139, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ScrollToBottom));
            builder.AddAttribute(140, "class", secondaryButtonClass);
            builder.AddAttribute(141, "title", "Scroll to bottom");
            builder.AddContent(142, L["Admin.LogViewer.Bottom"].Value);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the scrollable black pane and renders every filtered entry in one pass.
        /// </summary>
        private void RenderEntries(RenderTreeBuilder builder)
        {
            builder.OpenElement(143, "div");
            builder.AddAttribute(144, "class", "tw-flex-1 tw-overflow-hidden");
            builder.OpenElement(145, "div");
            builder.AddAttribute(146, "class", "tw-w-full tw-h-full tw-overflow-y-auto tw-bg-black tw-text-white tw-p-4 tw-rounded-lg tw-font-mono tw-text-xs");
            builder.AddElementReferenceCapture(147, value => LogContainer = value);

            foreach (var entry in FilteredEntries)
            {
                RenderEntry(builder, entry);
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderEntry(RenderTreeBuilder builder, JsonLogEntry entry)
        {
            builder.OpenElement(148, "div");
            // This id is the anchor that ScrollToEntry and ScrollToTop look up.
            builder.AddAttribute(149, "id", GetEntryId(entry));
            builder.AddAttribute(150, "class", GetEntryClass(entry) + " tw-py-1 tw-px-2 tw-mb-1 tw-rounded");

            builder.OpenElement(151, "div");
            builder.AddAttribute(152, "class", "tw-flex tw-items-start tw-gap-3");
            builder.OpenElement(153, "span");
            builder.AddAttribute(154, "class", "tw-text-gray-400 tw-flex-shrink-0");
            builder.AddContent(155, entry.LineNumber);
            builder.CloseElement();
            // Malformed lines have no timestamp, so only their number and raw text are shown.
            if (entry.Timestamp.HasValue)
            {
                builder.OpenElement(156, "span");
                builder.AddAttribute(157, "class", "tw-text-cyan-400 tw-flex-shrink-0");
                builder.AddContent(158, entry.Timestamp.Value.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(entry.Level))
            {
                builder.OpenElement(159, "span");
                builder.AddAttribute(160, "class", GetLevelClass(entry) + " tw-flex-shrink-0 tw-font-semibold");
                builder.AddContent(161, "[");
                builder.AddContent(162, entry.Level);
                builder.AddContent(163, "]");
                builder.CloseElement();
            }
            builder.OpenElement(164, "span");
            builder.AddAttribute(165, "class", "tw-flex-1 tw-whitespace-pre-wrap tw-break-words");
            // For malformed lines this is the whole original line.
            builder.AddContent(166, entry.Message);
            builder.CloseElement();
            builder.CloseElement();

            if (!string.IsNullOrEmpty(entry.Exception))
            {
                builder.OpenElement(167, "div");
                builder.AddAttribute(168, "class", "tw-mt-2 tw-pl-8 tw-text-red-400 tw-whitespace-pre-wrap tw-break-words");
                builder.AddContent(169, L["Admin.LogViewer.Exception"].Value);
                builder.AddContent(170, ": ");
                builder.AddContent(171, entry.Exception);
                builder.CloseElement();
            }

            // The details block appears only when machine, product or event id is present; each
            // row is then added only when its own value is non-empty.
            if (ShowDetails(entry))
            {
                builder.OpenElement(172, "div");
                builder.AddAttribute(173, "class", "tw-mt-1 tw-pl-8 tw-text-gray-400 tw-text-xs tw-space-y-0.5");
                if (!string.IsNullOrEmpty(entry.MachineName))
                {
                    builder.OpenElement(174, "div");
                    builder.AddContent(175, L["Admin.LogViewer.Machine"].Value);
                    builder.AddContent(176, ": ");
                    builder.AddContent(177, entry.MachineName);
                    builder.CloseElement();
                }
                if (!string.IsNullOrEmpty(entry.ProductName))
                {
                    builder.OpenElement(178, "div");
                    builder.AddContent(179, L["Admin.LogViewer.Product"].Value);
                    builder.AddContent(180, ": ");
                    builder.AddContent(181, entry.ProductName);
                    builder.AddContent(182, " ");
                    // The version is printed after the product name even when empty.
                    builder.AddContent(183, entry.ProductVersion);
                    builder.CloseElement();
                }
                if (!string.IsNullOrEmpty(entry.EventId))
                {
                    builder.OpenElement(184, "div");
                    builder.AddContent(185, L["Admin.LogViewer.EventID"].Value);
                    builder.AddContent(186, ": ");
                    builder.AddContent(187, entry.EventId);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// The download button exports the current filtered view; the close button invokes the
        /// parent's OnClose.
        /// </summary>
        private void RenderFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(189, "div");
            builder.AddAttribute(190, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

            builder.OpenComponent<SuperButton>(191);
            builder.AddComponentParameter(192, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DownloadCurrentView));
            builder.AddComponentParameter(193, "ButtonStyle", ButtonStyle.Primary);
            builder.AddAttribute(194, "ChildContent", (RenderFragment)(content => content.AddContent(195, L["Admin.LogViewer.DownloadFilteredView"].Value)));
            builder.CloseComponent();

            builder.OpenComponent<SuperButton>(197);
            builder.AddComponentParameter(198, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
            builder.AddComponentParameter(199, "ButtonStyle", ButtonStyle.Secondary);
            builder.AddComponentParameter(200, "ButtonClassColor", "danger");
            builder.AddAttribute(201, "ChildContent", (RenderFragment)(content => content.AddContent(202, L["Action.Close"].Value)));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Draws the fallback view inside the ErrorBoundary, with a localized heading and
        /// description, the full exception text and a Close button.
        /// </summary>
        private void RenderErrorContent(RenderTreeBuilder builder, Exception error)
        {
            builder.OpenElement(204, "div");
            builder.AddAttribute(205, "class", "tw-w-full tw-h-full tw-flex tw-items-center tw-justify-center tw-p-8");
            builder.OpenElement(206, "div");
            builder.AddAttribute(207, "class", "tw-max-w-2xl");
            builder.OpenElement(208, "div");
            builder.AddAttribute(209, "class", "tw-bg-red-50 tw-border-2 tw-border-red-300 tw-rounded-lg tw-p-6");
            builder.OpenElement(210, "div");
            builder.AddAttribute(211, "class", "tw-flex tw-items-start tw-gap-3");
            builder.AddMarkupContent(212, "<svg class=\"tw-w-8 tw-h-8 tw-text-red-600 tw-flex-shrink-0\" fill=\"currentColor\" viewBox=\"0 0 20 20\"><path fill-rule=\"evenodd\" d=\"M10 18a8 8 0 100-16 8 8 0 000 16zM8.707 7.293a1 1 0 00-1.414 1.414L8.586 10l-1.293 1.293a1 1 0 101.414 1.414L10 11.414l1.293 1.293a1 1 0 001.414-1.414L11.414 10l1.293-1.293a1 1 0 00-1.414-1.414L10 8.586 8.707 7.293z\" clip-rule=\"evenodd\"></path></svg>");

            builder.OpenElement(213, "div");
            builder.AddAttribute(214, "class", "tw-flex-1");
            builder.OpenElement(215, "h3");
            builder.AddAttribute(216, "class", "tw-text-xl tw-font-bold tw-text-red-800 tw-mb-2");
            builder.AddContent(217, L["Admin.LogViewer.ErrorLoadingViewer"].Value);
            builder.CloseElement();
            builder.OpenElement(219, "p");
            builder.AddAttribute(220, "class", "tw-text-sm tw-text-red-700 tw-mb-3");
            builder.AddContent(221, L["Admin.LogViewer.ErrorLoadingViewerDesc"].Value);
            builder.CloseElement();
            builder.OpenElement(223, "div");
            builder.AddAttribute(224, "class", "tw-bg-white tw-border tw-border-red-200 tw-rounded tw-p-3 tw-mb-3");
            builder.OpenElement(225, "pre");
            builder.AddAttribute(226, "class", "tw-text-xs tw-text-gray-700 tw-whitespace-pre-wrap tw-break-words tw-font-mono");
            // Exception.ToString includes the type, the message and the stack trace, so the whole
            // trace is shown to the user.
            builder.AddContent(227, error.ToString());
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(229, "button");
            // Routes to the same OnClose callback as the footer, so the parent can close the
            // dialog even after a render failure.
            builder.AddAttribute(230, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
            builder.AddAttribute(231, "class", "tw-bg-primary tw-text-white tw-px-4 tw-py-2 tw-rounded-md tw-text-sm tw-font-semibold hover:tw-bg-primary/90");
            builder.AddContent(232, L["Action.Close"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        #endregion
    }
}
