/*
 * Shows a full-screen design dialog for an AI dashboard, built by a hand-written render tree, with
 * a chat column on the left and a tabbed report preview and Python editor on the right. When the
 * dialog is visible with a dashboard it has not loaded yet, OnParametersSetAsync calls
 * LoadDashboardPackageAsync. That method fetches the dashboard row's zip package on a worker
 * thread and unpacks chat.json into Messages and report.py into PythonSource, and records whether
 * index.html exists in HasIndexHtml. _loadedDashboardId ties the loaded state to one dashboard, so
 * repeated parameter sets skip the reload; closing clears it with all other state. Sending a
 * prompt appends the user's message, waits 600 ms and appends a fixed engine reply that carries
 * the elapsed time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.Engine.Blocks;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Shared.Components.CodeEditor;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Pages.Dashboards {

    /// <summary>
    /// Design dialog for AI Dashboards (Python-driven reports).
    /// The right pane shows the report preview and a Python editor tab; the left pane is split — chat history at top, prompt input at bottom.
    /// The Design Engine itself is not yet implemented, so "Send" currently appends a placeholder engine message.
    /// </summary>
    public class DashboardDesignDialog : ComponentBase {

        private const int AiDashboardType = 2;
        /// <summary>
        /// Names of the entries looked up in the dashboard zip; ZipArchive.GetEntry matches the
        /// entry's full path, so these files are only found at the archive root.
        /// </summary>
        private const string ChatEntryName = "chat.json";
        private const string PythonEntryName = "report.py";
        /// <summary>
        /// Used twice: probed as a zip entry to set HasIndexHtml, and appended as the last segment
        /// of the iframe URL.
        /// </summary>
        private const string IndexEntryName = "index.html";

        /// <summary>
        /// Options for reading chat.json: property names match regardless of case, and enums are
        /// read as camelCase strings; the false argument rejects integer values for enums.
        /// </summary>
        private static readonly JsonSerializerOptions ChatSerializerOptions = new JsonSerializerOptions {
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, false) }
        };

        /// <summary>
        /// Id of the dashboard whose package currently fills Messages and PythonSource, or null
        /// when nothing is loaded. It is set only after a load that did not throw, so a failed load
        /// is retried on the next parameter set for the same dashboard.
        /// </summary>
        private Guid? _loadedDashboardId;

        /// <summary>
        /// Supplies the current tenant and project ids used for the database lookup and the iframe
        /// URL.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Inject]
        public required ILogger<DashboardDesignDialog> Log { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        /// <summary>
        /// Two-way bound with VisibleChanged; when false the component renders nothing and
        /// OnParametersSetAsync does no work.
        /// </summary>
        [Parameter]
        public bool Visible { get; set; }

        [Parameter]
        public EventCallback<bool> VisibleChanged { get; set; }

        /// <summary>
        /// May be null, in which case the dialog shows only the welcome message.
        /// </summary>
        [Parameter]
        public ValdetorDashboard Dashboard { get; set; }

        /// <summary>
        /// Holds the enum's default value until a tab button is clicked; closing resets it to
        /// Report.
        /// </summary>
        protected DesignTab ActiveTab { get; set; }

        /// <summary>
        /// Messages in the design chat
        /// </summary>
        protected List<DesignChatMessage> Messages { get; private set; } = new();

        /// <summary>
        /// Current value in the prompt textarea
        /// </summary>
        protected string UserPrompt { get; set; } = string.Empty;

        /// <summary>
        /// True while the design engine is processing a request (disables the Send button + textarea)
        /// </summary>
        protected bool Sending { get; private set; }

        /// <summary>
        /// True for the whole of LoadDashboardPackageAsync and drives the spinner overlay drawn
        /// over the right pane.
        /// </summary>
        protected bool IsLoading { get; private set; }

        /// <summary>
        /// Set by a failed load or a failed send, and cleared at the start of each load and on
        /// close.
        /// </summary>
        protected bool HasError { get; set; }

        protected string ErrorMessage { get; set; }

        /// <summary>
        /// Null when the package has no report.py; editor changes are written back here through
        /// HandlePythonChanged.
        /// </summary>
        protected string PythonSource { get; private set; }

        protected bool HasIndexHtml { get; private set; }

        /// <summary>
        /// Empty until a dashboard load starts; the Report tab shows the iframe only when this is
        /// non-empty and HasIndexHtml is true.
        /// </summary>
        protected string AiDashboardIframeSrc { get; private set; } = string.Empty;

        /// <summary>
        /// Runs on every parameter set. The guards are ordered so that hidden dialogs do nothing, a
        /// null dashboard resets to the empty state, and a dashboard that is already loaded is not
        /// fetched again.
        /// </summary>
        protected override async Task OnParametersSetAsync() {
            if (!Visible) {
                return;
            }

            if (Dashboard == null) {
                // No dashboard -> dialog shows the empty state with the welcome message. Nothing to load.
                ResetForEmpty();
                return;
            }

            // Already initialized for this dashboard? skip the heavy load.
            if (_loadedDashboardId.HasValue && _loadedDashboardId.Value == Dashboard.DashboardId) {
                return;
            }

            // Reached for a new dashboard id, and also for the same dashboard after a close or a
            // failed load, because both leave _loadedDashboardId null.
            await LoadDashboardPackageAsync();
        }

        /// <summary>
        /// Resets the view, fetches the package bytes, fills state from the zip, and always ends by
        /// clearing IsLoading and re-rendering. Any exception, such as a corrupt zip, is logged and
        /// leaves only the welcome message and an error flag.
        /// </summary>
        private async Task LoadDashboardPackageAsync() {
            if (Dashboard == null) {
                ResetForEmpty();
                return;
            }

            // Captured once so the log and _loadedDashboardId refer to the dashboard this load
            // started with, even if the Dashboard parameter changes during the awaits.
            var dashboardId = Dashboard.DashboardId;

            try {
                IsLoading = true;
                HasError = false;
                ErrorMessage = null;
                Messages.Clear();
                PythonSource = null;
                HasIndexHtml = false;
                AiDashboardIframeSrc = string.Empty;
                // Renders the cleared state and the spinner before the blocking work begins.
                await InvokeAsync(StateHasChanged);

                // Build the iframe URL up-front so the user sees headers / loading state while
                // the package bytes are pulled in off-thread.
                BuildIframeSrc(dashboardId);

                // The lookup in LoadPackageBytes is synchronous, so Task.Run keeps it off the
                // renderer's thread.
                var packageBytes = await Task.Run(() => LoadPackageBytes(dashboardId));

                // Null covers three cases: no current project, no matching row, or a row whose
                // package column is null.
                if (packageBytes == null || packageBytes.Length == 0) {
                    // Empty state: no index.html yet, no chat, no python.
                    SeedWelcomeMessage();
                    _loadedDashboardId = dashboardId;
                }
                else {
                    // Appends to the Messages list that was cleared above. A zip that cannot be
                    // read throws here and is handled by the catch block.
                    ReadPackageEntries(packageBytes);

                    if (Messages.Count == 0) {
                        // Fallback welcome if chat.json is missing / empty in the package.
                        SeedWelcomeMessage();
                    }

                    _loadedDashboardId = dashboardId;
                }
            }
            catch (Exception ex) {
                // Messages already parsed before the failure stay, and the welcome message is
                // appended after them.
                Log.LogError(ex, "Failed to load design package for dashboard {DashboardId} in {Component}", dashboardId, nameof(DashboardDesignDialog));
                HasError = true;
                ErrorMessage = "Unable to load the report package.";
                SeedWelcomeMessage();
            }
            finally {
                // Runs on success and on failure, so the spinner never stays on after a load.
                IsLoading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Runs on a worker thread. It returns the raw package bytes, or null when there is no
        /// current project or no row for the project id and dashboard id pair; both null cases are
        /// logged through the static Serilog logger.
        /// </summary>
        private byte[] LoadPackageBytes(Guid dashboardId) {
            if (!ApplicationState.HasProject()) {
                Serilog.Log.Warning("DashboardDesignDialog.LoadPackageBytes: no current project. DashboardId={DashboardId}", dashboardId);
                return null;
            }

            var projectId = ApplicationState.GetCurrentProjectId();
            var row = DbService.Database.Dashboards.Find(projectId, dashboardId);
            if (row == null) {
                Serilog.Log.Warning("DashboardDesignDialog.LoadPackageBytes: Find returned null. ProjectId={ProjectId} DashboardId={DashboardId}", projectId, dashboardId);
                return null;
            }

            var bytes = row.DashboardPackage;
            // Logs the package length as 0 when the column is null.
            Serilog.Log.Information(
                "DashboardDesignDialog.LoadPackageBytes: ProjectId={ProjectId} DashboardId={DashboardId} DashboardType={DashboardType} PackageBytes={PackageBytes} Name={Name}",
                projectId, dashboardId, row.DashboardType, bytes?.Length ?? 0, row.Name);
            return bytes;
        }

        /// <summary>
        /// Uses Guid.Empty for a missing tenant or project, giving for example
        /// /internal/ai-dashboard/00000000-0000-0000-0000-000000000000/{projectId}/{dashboardId}/files/index.html.
        /// </summary>
        private void BuildIframeSrc(Guid dashboardId) {
            var tenantId  = ApplicationState.HasTenant()  ? ApplicationState.GetCurrentTenantId()  : Guid.Empty;
            var projectId = ApplicationState.HasProject() ? ApplicationState.GetCurrentProjectId() : Guid.Empty;
            AiDashboardIframeSrc = $"/internal/ai-dashboard/{tenantId}/{projectId}/{dashboardId}/files/{IndexEntryName}";
        }

        /// <summary>
        /// Reads the zip in memory. Only the presence of index.html matters here, because the
        /// iframe fetches it through its own URL, while chat.json and report.py are decoded as
        /// text.
        /// </summary>
        private void ReadPackageEntries(byte[] packageBytes) {
            using var stream = new MemoryStream(packageBytes, false);
            using var archive = new ZipArchive(stream, ZipArchiveMode.Read, leaveOpen: false);

            HasIndexHtml = archive.GetEntry(IndexEntryName) != null;

            // A missing, blank or unparsable chat.json adds nothing, which leaves Messages empty
            // so the caller seeds the welcome message.
            var chatEntry = archive.GetEntry(ChatEntryName);
            if (chatEntry != null) {
                var chatJson = ReadEntryAsString(chatEntry);
                var parsed = ParseChatMessages(chatJson);
                if (parsed != null) {
                    Messages.AddRange(parsed);
                }
            }

            var pythonEntry = archive.GetEntry(PythonEntryName);
            if (pythonEntry != null) {
                PythonSource = ReadEntryAsString(pythonEntry);
            }
        }

        /// <summary>
        /// Decodes the whole entry as UTF-8. The StreamReader still honours a byte-order mark if
        /// the entry has one.
        /// </summary>
        private static string ReadEntryAsString(ZipArchiveEntry entry) {
            using var entryStream = entry.Open();
            using var reader = new StreamReader(entryStream, Encoding.UTF8);
            return reader.ReadToEnd();
        }

        /// <summary>
        /// Returns null for blank text, malformed JSON, or a document without a messages array;
        /// otherwise it returns a list, which can be empty if every entry is skipped.
        /// </summary>
        private List<DesignChatMessage> ParseChatMessages(string chatJson) {
            if (string.IsNullOrWhiteSpace(chatJson)) {
                return null;
            }

            ChatPackageDto dto;
            try {
                // Only JsonException is caught here; any other exception reaches the catch block
                // in LoadDashboardPackageAsync.
                dto = JsonSerializer.Deserialize<ChatPackageDto>(chatJson, ChatSerializerOptions);
            }
            catch (JsonException ex) {
                Log.LogWarning(ex, "Malformed chat.json in dashboard package for {DashboardId}", Dashboard?.DashboardId);
                return null;
            }

            if (dto?.Messages == null) {
                return null;
            }

            var result = new List<DesignChatMessage>(dto.Messages.Count);
            foreach (var m in dto.Messages) {
                // Null entries and entries with blank content are dropped, so they never render as
                // empty bubbles.
                if (m == null || string.IsNullOrWhiteSpace(m.Content)) {
                    continue;
                }
                // Any role other than "User" in any casing becomes Engine: "USER" maps to User,
                // while "assistant", "system" or a null role map to Engine. A missing SentAt falls
                // back to the current UTC time.
                result.Add(new DesignChatMessage {
                    Role = string.Equals(m.Role, "User", StringComparison.OrdinalIgnoreCase) ? DesignChatRole.User : DesignChatRole.Engine,
                    Content = m.Content,
                    SentAt = m.SentAt ?? DateTime.UtcNow,
                    DurationMs = m.DurationMs
                });
            }
            return result;
        }

        /// <summary>Clears all state so the dialog renders the empty state cleanly. Does NOT touch Visible.</summary>
        private void ResetForEmpty() {
            // Leaves UserPrompt, HasError and ErrorMessage as they are. Because the list is
            // cleared first, repeated calls while Dashboard stays null still show exactly one
            // welcome message.
            Messages.Clear();
            PythonSource = null;
            HasIndexHtml = false;
            AiDashboardIframeSrc = string.Empty;
            SeedWelcomeMessage();
            _loadedDashboardId = null;
        }

        /// <summary>
        /// Appends without clearing, so callers clear Messages first when they want the welcome
        /// message on its own.
        /// </summary>
        private void SeedWelcomeMessage() {
            Messages.Add(new DesignChatMessage {
                Role = DesignChatRole.Engine,
                Content = L["Dashboard.Design.WelcomeMessage"],
                SentAt = DateTime.UtcNow
            });
        }

        /// <summary>
        /// Keeps the editor text in PythonSource, which feeds the editor's Text parameter again on
        /// the next render.
        /// </summary>
        protected void HandlePythonChanged(string newSource) {
            PythonSource = newSource;
        }

        /// <summary>
        /// The Send button's entry point; failures are logged, stored in ErrorMessage and shown
        /// through MessageService.
        /// </summary>
        protected async Task HandleOnSendAsync() {
            try { await SendCurrentPromptAsync(); }
            catch (Exception ex) {
                Log.LogError(ex, "Failed to send design chat message in {Component}", nameof(DashboardDesignDialog));
                HasError = true;
                ErrorMessage = "Unable to send message. Please try again.";
                MessageService.ShowError(ErrorMessage, null);
            }
        }

        /// <summary>
        /// The textarea's keydown handler, with the same error handling as the Send button.
        /// </summary>
        protected async Task HandleOnKeyDownAsync(KeyboardEventArgs args) {
            try {
                // Shift+Enter inserts a newline (handled by the textarea default); Enter alone sends.
                if (args.Key == "Enter" && !args.ShiftKey) {
                    await SendCurrentPromptAsync();
                }
            }
            catch (Exception ex) {
                Log.LogError(ex, "Failed to handle key down in {Component}", nameof(DashboardDesignDialog));
                HasError = true;
                ErrorMessage = "Unable to send message. Please try again.";
                MessageService.ShowError(ErrorMessage, null);
            }
        }

        /// <summary>
        /// The Sending check stops a second send while one is pending, for example an Enter press
        /// during the wait, and the blank check covers the Enter path, which bypasses the disabled
        /// Send button.
        /// </summary>
        private async Task SendCurrentPromptAsync() {
            if (Sending || string.IsNullOrWhiteSpace(UserPrompt)) {
                return;
            }

            // Whitespace-only prompts were rejected above, so the stored message is never empty
            // after trimming.
            var prompt = UserPrompt.Trim();
            var sentAt = DateTime.UtcNow;
            Messages.Add(new DesignChatMessage {
                Role = DesignChatRole.User,
                Content = prompt,
                SentAt = sentAt
            });
            // Clearing the prompt before the render empties the textarea, and the oninput binder
            // ignores typing while Sending is true.
            UserPrompt = string.Empty;
            Sending = true;
            await InvokeAsync(StateHasChanged);

            // Placeholder until the design engine is connected.
            await Task.Delay(600);

            var repliedAt = DateTime.UtcNow;
            // For example, a prompt sent at 12:00:00.000 and answered at 12:00:00.612 gives 612,
            // which renders as "612 ms".
            var durationMs = (long)(repliedAt - sentAt).TotalMilliseconds;
            Messages.Add(new DesignChatMessage {
                Role = DesignChatRole.Engine,
                Content = "(Design engine is not connected yet. This is a placeholder response so the chat layout can be reviewed.)",
                SentAt = repliedAt,
                DurationMs = durationMs
            });
            Sending = false;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Clears everything the dialog shows, sets _loadedDashboardId to null so reopening even
        /// the same dashboard reloads it from the database, and then reports Visible false to the
        /// parent.
        /// </summary>
        protected async Task HandleOnCloseAsync() {
            try {
                Messages.Clear();
                PythonSource = null;
                HasIndexHtml = false;
                AiDashboardIframeSrc = string.Empty;
                UserPrompt = string.Empty;
                HasError = false;
                ErrorMessage = null;
                ActiveTab = DesignTab.Report;
                _loadedDashboardId = null;
                Visible = false;
                await VisibleChanged.InvokeAsync(Visible);
            }
            catch (Exception ex) {
                Log.LogError(ex, "Failed to close design dialog in {Component}", nameof(DashboardDesignDialog));
            }
        }

        /// <summary>
        /// Chooses a format by size: 450 gives "450 ms", 1530 gives "1.5s", and 75000 gives "1m
        /// 15s". The minute count is truncated by the int cast, and 59990 gives "60.0s" because it
        /// is still under one minute. The F1 format follows the current culture's decimal
        /// separator.
        /// </summary>
        protected static string FormatDuration(long ms) {
            var span = TimeSpan.FromMilliseconds(ms);
            if (span.TotalSeconds < 1) {
                return $"{ms} ms";
            }
            if (span.TotalMinutes < 1) {
                return $"{span.TotalSeconds:F1}s";
            }
            return $"{(int)span.TotalMinutes}m {span.Seconds}s";
        }

        /// <summary>
        /// Sequence numbers are fixed per call site so Blazor's diff can match elements between
        /// renders; the message loop reuses 37 to 55 for every message.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            if (!Visible) {
                return;
            }

            // Backdrop — clicking outside the panel closes the dialog.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-fixed tw-inset-0 tw-bg-black/50 tw-z-[9999] tw-flex tw-items-center tw-justify-center tw-p-4 tw-font-Poppins");
            // Clicking the backdrop closes the dialog; the panel below stops click propagation so
            // clicks inside it do not reach this handler.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnCloseAsync));

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-w-full tw-h-full tw-max-w-[98vw] tw-max-h-[98vh] tw-bg-background tw-rounded-lg tw-shadow-2xl tw-flex tw-flex-col tw-overflow-hidden");
            builder.AddEventStopPropagationAttribute(5, "onclick", true);

            // Header
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-3 tw-border-b tw-border-headertext/20");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-flex tw-items-center tw-space-x-3");
            builder.AddMarkupContent(10, "<i class=\"fas fa-pen-ruler tw-text-primary tw-text-lg\" aria-hidden=\"true\"></i>");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "tw-flex tw-flex-col");
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "tw-font-semibold tw-text-base tw-text-headertext");
            builder.AddContent(15, L["Dashboard.DesignReport"].Value);
            builder.CloseElement();
            // The dashboard name appears as a subtitle only when it is not blank.
            if (!string.IsNullOrWhiteSpace(Dashboard?.Name)) {
                builder.OpenElement(16, "span");
                builder.AddAttribute(17, "class", "tw-text-xs tw-text-headertext-inactive");
                builder.AddContent(18, Dashboard.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(20, "button");
            builder.AddAttribute(21, "type", "button");
            builder.AddAttribute(22, "class", "tw-text-headertext-inactive hover:tw-text-bodytext tw-transition-colors");
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnCloseAsync));
            builder.AddAttribute(24, "aria-label", "Close");
            builder.AddMarkupContent(25, "<i class=\"fas fa-times tw-text-xl\" aria-hidden=\"true\"></i>");
            builder.CloseElement();
            builder.CloseElement();

            // Body
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "tw-flex-1 tw-flex tw-overflow-hidden");

            // Left pane: chat
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "tw-w-[40%] tw-min-w-[24rem] tw-flex tw-flex-col tw-border-r tw-border-headertext/20 tw-bg-containerwrapper");
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "tw-px-4 tw-py-2 tw-border-b tw-border-headertext/20 tw-text-xs tw-font-semibold tw-uppercase tw-tracking-wider tw-text-headertext-inactive");
            builder.AddContent(33, L["Dashboard.Design.Chat"].Value);
            builder.CloseElement();

            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "tw-flex-1 tw-overflow-y-auto tw-p-4 tw-space-y-4");
            // Messages render in list order, user messages on the right and engine messages on the
            // left. SentAt is converted to local time, and a value of unspecified kind is treated
            // as UTC by ToLocalTime.
            foreach (var message in Messages) {
                var isUser = message.Role == DesignChatRole.User;
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "tw-flex " + (isUser ? "tw-justify-end" : "tw-justify-start"));
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "tw-max-w-[85%] tw-flex tw-flex-col " + (isUser ? "tw-items-end" : "tw-items-start"));
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "tw-text-xs tw-text-headertext-inactive tw-mb-1");
                builder.AddContent(43, isUser ? "You" : "Engine");
                builder.AddMarkupContent(44, " ");
                builder.AddMarkupContent(45, "<span class=\"tw-mx-1\">-</span> ");
                builder.AddContent(46, message.SentAt.ToLocalTime().ToString("HH:mm:ss"));
                // The duration is shown only on engine messages that carry one, as placeholder
                // replies do.
                if (!isUser && message.DurationMs.HasValue) {
                    builder.OpenElement(47, "span");
                    builder.AddAttribute(48, "class", "tw-ml-1 tw-text-headertext-inactive/70");
                    builder.AddContent(49, "(");
                    builder.AddContent(50, FormatDuration(message.DurationMs.Value));
                    builder.AddContent(51, ")");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "tw-rounded-lg tw-px-3 tw-py-2 tw-text-sm tw-whitespace-pre-wrap " + (isUser ? "tw-bg-primary tw-text-white" : "tw-bg-background tw-text-bodytext tw-border tw-border-headertext/10"));
                builder.AddContent(55, message.Content);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            // A spinner bubble stands in for the pending reply while Sending is true.
            if (Sending) {
                builder.AddMarkupContent(56, "<div class=\"tw-flex tw-justify-start\"><div class=\"tw-rounded-lg tw-px-3 tw-py-2 tw-bg-background tw-border tw-border-headertext/10 tw-text-sm tw-text-headertext-inactive\"><i class=\"fas fa-circle-notch fa-spin tw-mr-2\" aria-hidden=\"true\"></i> <span>...</span></div></div>");
            }
            builder.CloseElement();

            // Prompt input
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "tw-p-3 tw-border-t tw-border-headertext/20 tw-bg-background");
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "tw-flex tw-items-end tw-space-x-2");
            builder.OpenElement(62, "textarea");
            builder.AddAttribute(63, "class", "tw-flex-1 tw-resize-none tw-rounded-lg tw-bg-containerwrapper tw-text-bodytext tw-text-sm tw-px-3 tw-py-2 focus:tw-outline-none focus:tw-ring-1 focus:tw-ring-primary tw-border tw-border-headertext/10");
            builder.AddAttribute(64, "rows", "2");
            builder.AddAttribute(65, "placeholder", L["Dashboard.Design.ChatPlaceholder"].Value);
            builder.AddAttribute(66, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleOnKeyDownAsync));
            builder.AddAttribute(67, "disabled", Sending);
            builder.AddAttribute(68, "value", BindConverter.FormatValue(UserPrompt));
            // A manual binder rather than @bind: input is dropped while sending.
            // SetUpdatesAttributeName tells Blazor that this handler updates the value attribute,
            // so the DOM value stays in sync with UserPrompt.
            builder.AddAttribute(69, "oninput", EventCallback.Factory.CreateBinder(this, value => { if (!Sending) UserPrompt = value; }, UserPrompt));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.OpenElement(71, "button");
            builder.AddAttribute(72, "type", "button");
            builder.AddAttribute(73, "class", "tw-px-3 tw-py-2 tw-rounded-lg tw-bg-primary tw-text-white tw-text-sm tw-font-medium hover:tw-bg-primary/90 disabled:tw-opacity-50 disabled:tw-cursor-not-allowed");
            builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnSendAsync));
            // Disabled while sending or when the prompt is blank, so a click can only reach
            // HandleOnSendAsync with real text.
            builder.AddAttribute(75, "disabled", Sending || string.IsNullOrWhiteSpace(UserPrompt));
            builder.AddMarkupContent(76, "<i class=\"fas fa-paper-plane tw-mr-1\" aria-hidden=\"true\"></i> ");
            builder.AddContent(77, L["Dashboard.Design.Send"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Right pane: report preview / Python tabs
            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "tw-flex-1 tw-flex tw-flex-col tw-overflow-hidden tw-bg-background");
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "tw-flex tw-items-center tw-border-b tw-border-headertext/20 tw-px-4");

            builder.OpenElement(83, "button");
            builder.AddAttribute(84, "type", "button");
            builder.AddAttribute(85, "class", "tw-px-4 tw-py-3 tw-text-sm tw-font-medium tw-border-b-2 tw-transition-colors " + (ActiveTab == DesignTab.Report ? "tw-border-primary tw-text-primary" : "tw-border-transparent tw-text-headertext-inactive hover:tw-text-bodytext"));
            // Switching tabs only sets ActiveTab; the EventCallback re-renders the component
            // afterwards.
            builder.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ActiveTab = DesignTab.Report));
            builder.AddMarkupContent(87, "<i class=\"fas fa-file-lines tw-mr-1\" aria-hidden=\"true\"></i> ");
            builder.AddContent(88, L["Dashboard.Design.Report"].Value);
            builder.CloseElement();

            builder.OpenElement(90, "button");
            builder.AddAttribute(91, "type", "button");
            builder.AddAttribute(92, "class", "tw-px-4 tw-py-3 tw-text-sm tw-font-medium tw-border-b-2 tw-transition-colors " + (ActiveTab == DesignTab.Python ? "tw-border-primary tw-text-primary" : "tw-border-transparent tw-text-headertext-inactive hover:tw-text-bodytext"));
            builder.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ActiveTab = DesignTab.Python));
            builder.AddMarkupContent(94, "<i class=\"fab fa-python tw-mr-1\" aria-hidden=\"true\"></i> ");
            builder.AddContent(95, L["Dashboard.Design.Python"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(97, "div");
            builder.AddAttribute(98, "class", "tw-flex-1 tw-overflow-hidden tw-relative");
            // The overlay sits above whichever tab is active, so the tab content behind it is
            // still rendered.
            if (IsLoading) {
                builder.AddMarkupContent(99, "<div class=\"tw-absolute tw-inset-0 tw-flex tw-items-center tw-justify-center tw-bg-background/70 tw-z-10\"><i class=\"fas fa-circle-notch fa-spin tw-text-primary tw-text-2xl\" aria-hidden=\"true\"></i></div>");
            }
            if (ActiveTab == DesignTab.Report) {
                // HasIndexHtml comes only from the package, so an empty or missing package shows
                // the NoHtml placeholder even though the URL is set.
                if (HasIndexHtml && !string.IsNullOrEmpty(AiDashboardIframeSrc)) {
                    builder.OpenElement(100, "div");
                    builder.AddAttribute(101, "class", "tw-rounded-lg tw-bg-containerwrapper-alternate tw-h-full tw-w-full tw-overflow-hidden");
                    builder.OpenElement(102, "iframe");
                    builder.AddAttribute(103, "class", "tw-w-full tw-h-full tw-border-0");
                    builder.AddAttribute(104, "src", AiDashboardIframeSrc);
                    // allow-scripts without allow-same-origin keeps the report's scripts in an
                    // opaque origin, apart from the app's origin.
                    builder.AddAttribute(105, "sandbox", "allow-scripts allow-forms allow-popups");
                    // Keeps the app page's URL out of the Referer header on requests made from the
                    // report.
                    builder.AddAttribute(106, "referrerpolicy", "no-referrer");
                    builder.AddAttribute(107, "title", Dashboard?.Name ?? L["Dashboard.Design.Report"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else {
                    builder.OpenElement(108, "div");
                    builder.AddAttribute(109, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-h-full tw-text-headertext-inactive tw-space-y-2");
                    builder.AddMarkupContent(110, "<i class=\"fas fa-file-lines tw-text-4xl\" aria-hidden=\"true\"></i>");
                    builder.OpenElement(111, "p");
                    builder.AddAttribute(112, "class", "tw-text-sm");
                    builder.AddContent(113, L["Dashboard.Design.NoHtml"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else if (!string.IsNullOrWhiteSpace(PythonSource)) {
                // The editor is shown only for non-blank source, so deleting all the text swaps it
                // for the NoPython placeholder on the next render.
                builder.OpenComponent<ValdetorCodeEditor>(114);
                builder.AddComponentParameter(115, "Language", "python");
                builder.AddComponentParameter(116, "Text", PythonSource);
                builder.AddComponentParameter(117, "ReadOnly", false);
                builder.AddComponentParameter(118, "OnTextChanged", EventCallback.Factory.Create<string>(this, HandlePythonChanged));
                builder.CloseComponent();
            }
            else {
                builder.OpenElement(119, "div");
                builder.AddAttribute(120, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-h-full tw-text-headertext-inactive tw-space-y-2");
                builder.AddMarkupContent(121, "<i class=\"fab fa-python tw-text-4xl\" aria-hidden=\"true\"></i>");
                builder.OpenElement(122, "p");
                builder.AddAttribute(123, "class", "tw-text-sm");
                builder.AddContent(124, L["Dashboard.Design.NoPython"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            // Closes, in order, the tab content area, the right pane, the body, the panel and the
            // backdrop.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
