/*
 * Shows the server's live UI sessions, API sessions and loaded projects, along with GC memory
 * figures, and lets an administrator broadcast a message to connected users or unload projects.
 * Data is pulled into the public properties on first initialization and again by RefreshData, and
 * the hand-written render tree only reads those properties. UI sessions must be loaded before the
 * last-activity lookup, because that lookup is built from their e-mails. While Refreshing is true,
 * loading placeholders replace the memory text and all three grids. Unloading a project is refused
 * while any UI session or API client is using it.
 */
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.DatabaseRepository.Repositories;
using valdetor.Blazor.Configuration;
using valdetor.Shared;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Pages;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Studio.Shared.Resources;
using valdetor.Engine.Project;
using Serilog;
using valdetor.Studio.TenantCache;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using System.Threading.Tasks;
using valdetor.ComponentBus;
using valdetor.Shared.Events;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Grid;
using valdetor.Super.Components.Status;

namespace valdetor.Studio.Shared.Pages.LiveConnections {
    /// <summary>
    /// The page is routed at /admin/connected-users, is rendered inside ValdetorLayout, and
    /// requires the ManageTenantsPolicy authorization policy.
    /// </summary>
    [Layout(typeof(ValdetorLayout))]
    [Route("/admin/connected-users")]
    [Authorize(Policy = "ManageTenantsPolicy")]
    public class ConnectedUsers : ComponentBase
    {
        /// <summary>
        /// Supplies the UI sessions. API sessions come instead from the static
        /// ApiConnectionService.Instance.
        /// </summary>
        [Inject] public required ServerConnectionService ConnectionService { get; set; }
        [Inject] public required ValdetorDbService DbService { get; set; }
        [Inject] public required ILogger<ConnectedUsers> Log { get; set; }
        [Inject] public required MessageService MessageService { get; set; }
        /// <summary>
        /// The user message built in SendUsersMessage is published on this bus.
        /// </summary>
        [Inject] public required IServerBus ServerBus { get; set; }
        [Inject] public required ISessionBus SessionBus { get; set; }
        /// <summary>
        /// Localizer for every visible string. MemoryUsage takes the used and total memory figures
        /// as format arguments.
        /// </summary>
        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// When true, BuildRenderTree appends the message dialog after the page body. The Send
        /// Message button sets it, and both sending and closing the dialog clear it.
        /// </summary>
        public bool ShowSendMessageDialog { get; set; } 
        /// <summary>
        /// Bound to the dialog's textarea. It is reset to null after sending and to an empty string
        /// when the dialog is closed.
        /// </summary>
        public string? Message { get; set; }
        /// <summary>
        /// Preformatted by SetMemoryInfo. It is null until then and rendered as an empty string.
        /// </summary>
        public string? UsedMemoryGB { get; set; }
        public string? TotalMemoryGB { get; set; }

        /// <summary>
        /// Null means the sessions were never loaded, because the first fetch threw, and the page
        /// then shows the NoData placeholder. An empty list renders a grid with no rows.
        /// </summary>
        public List<ServerSession>? ActiveSessions { get; private set; }
        public List<ApiSession>? ApiSessions { get; private set; }
        public List<ValdetorProject>? LoadedProjects { get; private set; }
        /// <summary>
        /// Drives the loading placeholders in BuildRenderTree. Only RefreshData changes it.
        /// </summary>
        public bool Refreshing { get; private set; } = false;
        /// <summary>
        /// Holds one tenant name per loaded project, in the same order, and does not remove
        /// duplicates.
        /// </summary>
        public List<string>? LoadedTenantNames { get; private set; }
        /// <summary>
        /// Latest action log per user and tenant, looked up by GetLastActivityText. Null means no
        /// lookup is available, so every Last Activity cell is empty.
        /// </summary>
        private Dictionary<string, TblActionlog>? _lastActivities;

        /// <summary>
        /// Loads every data set once. The order matters because LoadLastActivitiesAsync reads the
        /// ActiveSessions list that GetActiveSessions fills.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                GetActiveSessions();
                GetApiSessions();
                PopulateLoadedProjects();
                SetMemoryInfo();
                await LoadLastActivitiesAsync();
            }
            catch (Exception ex)
            {
                // The session getters catch their own errors, so this catch mainly receives
                // failures from PopulateLoadedProjects and SetMemoryInfo. A throw there also skips
                // every later step.
                Log.LogError(ex, "Failed to initialize {Component}", nameof(ConnectedUsers));
                MessageService?.ShowError("Unable to load connected users page.", ex);
            }
        }


        /// <summary>
        /// Copies the connection service's UI sessions into ActiveSessions, sorted for display. A
        /// null result becomes an empty list.
        /// </summary>
        private void GetActiveSessions()
        {
            try
            {
                var sessions = ConnectionService.GetAllSessions();
                if (sessions != null)
                {
                    // Sorts by tenant name and then by current project name. For example, two
                    // sessions in tenant A come out with project "Alpha" before "Beta", and both
                    // come before any tenant B rows.
                    ActiveSessions = sessions.OrderBy(p => p.TenantName).ThenBy(p => p.GetCurrentProjectName()).ToList();
                }
                else
                {
                    ActiveSessions = new List<ServerSession>();
                }
            }
            catch (Exception exception)
            {
                // On failure ActiveSessions keeps its previous value, which is null on first load.
                MessageService?.ShowError("Unable to get active users.", exception);
            }
        }

        /// <summary>
        /// Same pattern as GetActiveSessions, but the sorted list comes from the static API
        /// connection service.
        /// </summary>
        private void GetApiSessions()
        {
            try
            {
                // If Instance is null, the null-conditional call yields null and the page shows
                // the no-API-sessions text.
                var apiSessions = ApiConnectionService.Instance?.GetAllSessions();
                if (apiSessions != null)
                {
                    ApiSessions = apiSessions.OrderBy(s => s.TenantName).ThenBy(s => s.CurrentProjectName).ToList();
                }
                else
                {
                    ApiSessions = new List<ApiSession>();
                }
            }
            catch (Exception exception)
            {
                MessageService?.ShowError("Unable to get API sessions.", exception);
            }
        }

        /// <summary>
        /// Shows the loading placeholders, reloads all four data sets in the same order as
        /// initialization, then renders the results.
        /// </summary>
        private async Task RefreshData()
        {
            Refreshing = true;
            // The delay keeps the loading placeholders visible for at least half a second before
            // the explicit render and the reload.
            await Task.Delay(500);
            await InvokeAsync(StateHasChanged);

            GetActiveSessions();
            GetApiSessions();
            PopulateLoadedProjects();
            SetMemoryInfo();
            await LoadLastActivitiesAsync();
            // Clearing the flag and yielding for one millisecond lets the final render show the
            // freshly loaded grids.
            Refreshing = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Fills _lastActivities for the current UI sessions from the action log. With no sessions
        /// or no usable e-mails it leaves the map null and makes no database call.
        /// </summary>
        private async Task LoadLastActivitiesAsync()
        {
            if (ActiveSessions == null || ActiveSessions.Count == 0)
            {
                _lastActivities = null;
                return;
            }

            try
            {
                // Null and empty e-mails are dropped and duplicates removed, so a user with three
                // sessions is queried once.
                var userEmails = ActiveSessions
                    .Select(s => s.UserEmail)
                    .Where(e => !string.IsNullOrEmpty(e))
                    .Distinct()
                    .ToList();

                if (userEmails.Count == 0)
                {
                    _lastActivities = null;
                    return;
                }

                // The cut-off is yesterday's UTC calendar date with the time of day dropped. At
                // 10:00 UTC, for example, the date passed is the previous day.
                var minDate = DateOnly.FromDateTime(DateTime.UtcNow.AddDays(-1));
                _lastActivities = await DbService.Database.ActionLogs.GetLatestPerUserAndTenantAsync(userEmails, minDate);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Failed to load last activities in {Component}", nameof(ConnectedUsers));
                MessageService?.ShowError("Unable to load last activity for users.", ex);
                // Any failure resets the map to null, so the Last Activity column goes blank
                // instead of showing stale entries.
                _lastActivities = null;
            }
        }

        /// <summary>
        /// Builds the Last Activity cell text for one session. The result is empty when there is no
        /// map, no e-mail, or no entry for the session's user and tenant.
        /// </summary>
        public string GetLastActivityText(ServerSession session)
        {
            if (_lastActivities == null || string.IsNullOrEmpty(session.UserEmail))
            {
                return string.Empty;
            }

            var key = $"{session.UserEmail}|{session.TenantId}";
            if (!_lastActivities.TryGetValue(key, out var log))
            {
                return string.Empty;
            }

            var relativeTime = FormatRelativeTime(log.StartDate, log.StartTime);
            var details = FormatActivityDetail(log);

            if (!string.IsNullOrEmpty(details))
            {
                // For example, a navigation five minutes ago gives "5 min ago - Navigation
                // (/admin/x)".
                return $"{relativeTime} - {log.ActivityName} ({details})";
            }

            return $"{relativeTime} - {log.ActivityName}";
        }

        /// <summary>
        /// Treats the logged date and time as UTC and describes how long ago they were, truncating
        /// to whole units.
        /// </summary>
        private static string FormatRelativeTime(DateOnly startDate, TimeOnly startTime)
        {
            var activityDateTime = startDate.ToDateTime(startTime, DateTimeKind.Utc);
            var diff = DateTime.UtcNow - activityDateTime;

            // For example, 0.4 s gives "just now", 90 s gives "1 min ago", 3 h 50 min gives "3h
            // ago" and 36 h gives "1d ago". A time in the future also gives "just now".
            if (diff.TotalSeconds < 1)
                return "just now";
            if (diff.TotalMinutes < 1)
                return $"{(int)diff.TotalSeconds} sec ago";
            if (diff.TotalMinutes < 60)
                return $"{(int)diff.TotalMinutes} min ago";
            if (diff.TotalHours < 24)
                return $"{(int)diff.TotalHours}h ago";
            return $"{(int)diff.TotalDays}d ago";
        }

        /// <summary>
        /// Picks the text shown in parentheses. Navigation entries show their URL path. Other
        /// entries show the project name, then the entity name, and otherwise nothing.
        /// </summary>
        private static string? FormatActivityDetail(TblActionlog log)
        {
            if (log.ActivityName == "Navigation")
            {
                return ExtractUrlPath(log.ActivityDetails);
            }

            if (!string.IsNullOrEmpty(log.ProjectName))
            {
                return log.ProjectName;
            }

            if (!string.IsNullOrEmpty(log.EntityName))
            {
                return log.EntityName;
            }

            return null;
        }

        private static string? ExtractUrlPath(string? url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return null;
            }

            if (Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri))
            {
                return uri.AbsolutePath;
            }

            // Input that is not an absolute URI, such as "/admin/x", is returned as given without
            // trimming.
            return url;
        }

        /// <summary>
        /// Takes the projects currently held in ValdetorCache and derives the tenant-name list from
        /// them.
        /// </summary>
        private void PopulateLoadedProjects()
        {
            LoadedProjects = ValdetorCache.GetLoadedProjects();
            LoadedTenantNames = LoadedProjects.Select(p => p.TenantName).ToList();
        }

        /// <summary>
        /// Publishes Message with the e-mails of all current UI sessions, taken in session order
        /// without filtering or de-duplication. Then it closes the dialog and clears the text.
        /// </summary>
        private async Task SendUsersMessage()
        {
            var emails = ActiveSessions?.Select(x => x.UserEmail).ToList();
            if (emails is not null)
            {
                ServerBus?.Publish(new UserMessageEvent
                {
                    Message = Message,
                    UserEmails = emails,
                });
            }
            ShowSendMessageDialog = false;
            Message = null;
            // The success toast appears only when at least one e-mail was collected. The dialog
            // closes either way.
            if (emails is not null && emails.Any())
            {
                MessageService?.ShowSuccess(L["LiveConnection.MessageSent"]);
            }
            // Yields once and then re-renders so the dialog disappears.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }


        /// <summary>
        /// Reads the GC's current memory load and the total memory available to the process, and
        /// stores both as GB strings.
        /// </summary>
        private void SetMemoryInfo()
        {
            var process = Process.GetCurrentProcess();
            var memoryInfo = GC.GetGCMemoryInfo();

            // Memory Load: The current GC memory load
            long memoryLoad = memoryInfo.MemoryLoadBytes;

            // Total Available Memory: Total available memory for this process
            long totalAvailableMemory = memoryInfo.TotalAvailableMemoryBytes;
            // Convert to GB and format
            UsedMemoryGB = ConvertToGigabytes(memoryLoad).ToString("#.## GB");
            // The "#.##" format rounds to two decimals and drops a leading zero. For example,
            // 2.345 GB becomes "2.35 GB" and 0.5 GB becomes ".5 GB".
            TotalMemoryGB = ConvertToGigabytes(totalAvailableMemory).ToString("#.## GB");
        }

        /// <summary>
        /// Divides a byte count by 1024³. For example, 3221225472 becomes 3.0.
        /// </summary>
        private double ConvertToGigabytes(double kbBytes)
        {
            return kbBytes / (1024.0 * 1024.0 * 1024.0); // 1 GB = 1024 * 1024 * 1024 bytes
        }

        /// <summary>
        /// Unloads one project from ValdetorCache, unless a UI session's current project or an
        /// active API session uses it. In that case a localized error is shown and nothing changes.
        /// </summary>
        private async Task UnloadProject(ValdetorProject project)
        {
            if (ActiveSessions != null && ActiveSessions.Any(p => p.GetCurrentProjectId() == project.ProjectId))
            {
                MessageService?.ShowError(L["LiveConnection.ProjectInUseByUIUser"], null);
                return;
            }
            // Comparing with true treats a missing API service the same as having no API session.
            if (ApiConnectionService.Instance?.HasActiveSessionForProject(project.ProjectId) == true)
            {
                MessageService?.ShowError(L["LiveConnection.ProjectInUseByAPIClient"], null);
                return;
            }
            // Refreshes afterwards so the project grid and memory figures reflect the unload.
            ValdetorCache.UnloadProject(project.ProjectId);
            await RefreshData();
        }

        /// <summary>
        /// Decides the App column's check mark. A session counts as an app when its last URL
        /// contains "appmode" anywhere, in any letter case, including the query string.
        /// </summary>
        bool IsApp(ServerSession serverSession)
        {
            if (string.IsNullOrWhiteSpace(serverSession.LastNavigatedURL))
                return false;

            return serverSession.LastNavigatedURL.Contains("appmode", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Applies the same two in-use checks as UnloadProject to each project. Projects that are
        /// in use are skipped without any message. Unloading goes through ValdetorCache while the
        /// loop walks the LoadedProjects snapshot, and the data is refreshed once at the end rather
        /// than after each project.
        /// </summary>
        private async Task UnloadAllProjects(MouseEventArgs e)
        {
            if (LoadedProjects != null)
            {
                // Walks the snapshot taken by the last PopulateLoadedProjects. Unloads go to
                // ValdetorCache, so the list being iterated is not modified.
                foreach (var project in LoadedProjects)
                {
                    var shouldDelete = true;
                    if (ActiveSessions != null && ActiveSessions.Any(p => p.GetCurrentProjectId() == project.ProjectId))
                    {
                        shouldDelete = false;
                    }
                    if (ApiConnectionService.Instance?.HasActiveSessionForProject(project.ProjectId) == true)
                    {
                        shouldDelete = false;
                    }
                    if (shouldDelete)
                    {
                        ValdetorCache.UnloadProject(project.ProjectId);
                    }
                }
                // The refresh runs only when a project list existed. With a null list the click
                // does nothing.
                await RefreshData();
            }
        }

        /// <summary>
        /// Builds the whole page by hand. Each helper uses its own range of sequence numbers
        /// (33–61, 73–93, 113–150, 155–180), and Blazor's diffing relies on each number staying
        /// fixed for its call site, so new numbers must not collide with those ranges.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-flex tw-flex-col");

            // Page title
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-between tw-pt-8 tw-max-w-screen-2xl tw-mx-auto tw-flex-shrink-0 tw-w-full");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-flex tw-items-center tw-space-x-4");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-flex tw-items-center tw-space-x-2");
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "tw-font-Poppins tw-font-semibold tw-text-xl tw-text-headertext tw-truncate");
            builder.AddContent(10, L["LiveConnection.ConnectedUsers"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Memory info and actions
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "tw-flex tw-items-center tw-justify-between tw-max-w-screen-2xl tw-mx-auto tw-flex-shrink-0 tw-w-full tw-pt-8");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "tw-flex tw-space-x-4 tw-font-Poppins tw-font-medium");
            // The memory line is left out entirely while refreshing, leaving its container empty.
            if (!Refreshing)
            {
                builder.OpenElement(16, "div");
                builder.AddContent(17, L["LiveConnection.MemoryUsage", UsedMemoryGB ?? "", TotalMemoryGB ?? ""].Value);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "tw-flex tw-items-center tw-space-x-3 tw-justify-end");
            builder.OpenComponent<SuperButton>(21);
            // Only sets the flag. A component EventCallback re-renders after the handler, which
            // makes the dialog appear.
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowSendMessageDialog = true));
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(b => b.AddContent(24, L["LiveConnection.SendMessage"].Value)));
            builder.CloseComponent();
            builder.OpenComponent<SuperButton>(26);
            // The cast selects the Func<Task> overload, so the callback awaits RefreshData.
            builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (Func<Task>)RefreshData));
            builder.AddAttribute(28, "ChildContent", (RenderFragment)(b => b.AddContent(29, L["Action.Refresh"].Value)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // Connected users
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "tw-py-4 tw-w-full tw-max-w-screen-2xl tw-mx-auto tw-flex tw-items-center tw-justify-center tw-overflow-hidden");
            if (!Refreshing)
            {
                // A null list shows the NoData placeholder, while an empty list still renders an
                // empty grid.
                if (ActiveSessions != null)
                {
                    BuildSessionGrid(builder);
                }
                else
                {
                    builder.OpenComponent<SuperLoadingComponent>(62);
                    builder.AddAttribute(63, "Text", L["LiveConnection.NoData"].Value);
                    builder.CloseComponent();
                }
            }
            else
            {
                builder.OpenComponent<SuperLoadingComponent>(64);
                builder.AddAttribute(65, "Text", L["Common.Loading"].Value);
                builder.CloseComponent();
            }
            builder.CloseElement();

            // API sessions
            builder.OpenElement(67, "span");
            builder.AddAttribute(68, "class", "tw-font-Poppins tw-font-semibold tw-text-xl tw-text-headertext tw-truncate tw-max-w-screen-2xl tw-mx-auto tw-w-full tw-pt-4");
            builder.AddContent(69, L["LiveConnection.APISessions"].Value);
            builder.CloseElement();
            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "tw-py-4 tw-w-full tw-max-w-screen-2xl tw-mx-auto tw-flex tw-items-center tw-justify-center tw-overflow-hidden");
            if (!Refreshing)
            {
                // Unlike the other sections, an empty API list shows a plain text message rather
                // than an empty grid.
                if (ApiSessions != null && ApiSessions.Count > 0)
                {
                    BuildApiSessionGrid(builder);
                }
                else
                {
                    builder.OpenElement(94, "div");
                    builder.AddAttribute(95, "class", "tw-text-gray-500 tw-font-Poppins tw-text-sm");
                    builder.AddContent(96, L["LiveConnection.NoActiveAPISessions"].Value);
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenComponent<SuperLoadingComponent>(97);
                builder.AddAttribute(98, "Text", L["Common.Loading"].Value);
                builder.CloseComponent();
            }
            builder.CloseElement();

            // Loaded projects
            builder.OpenElement(100, "span");
            builder.AddAttribute(101, "class", "tw-font-Poppins tw-font-semibold tw-text-xl tw-text-headertext tw-truncate tw-max-w-screen-2xl tw-mx-auto tw-w-full");
            builder.AddContent(102, L["LiveConnection.LoadedProjects"].Value);
            builder.CloseElement();
            builder.OpenElement(104, "div");
            builder.AddAttribute(105, "class", "tw-flex tw-items-center tw-justify-end tw-max-w-screen-2xl tw-mx-auto tw-w-full tw-pt-2");
            builder.OpenComponent<SuperButton>(106);
            // Unloads every project that no session is using. Busy projects are skipped silently.
            builder.AddAttribute(107, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (Func<MouseEventArgs, Task>)UnloadAllProjects));
            builder.AddAttribute(108, "ChildContent", (RenderFragment)(b => b.AddContent(109, L["LiveConnection.UnloadProjects"].Value)));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(111, "div");
            builder.AddAttribute(112, "class", "tw-py-4 tw-w-full tw-max-w-screen-2xl tw-mx-auto tw-flex tw-items-center tw-justify-center tw-overflow-hidden");
            if (!Refreshing)
            {
                if (LoadedProjects != null)
                {
                    BuildProjectGrid(builder);
                }
                else
                {
                    builder.OpenComponent<SuperLoadingComponent>(151);
                    builder.AddAttribute(152, "Text", L["LiveConnection.NoData"].Value);
                    builder.CloseComponent();
                }
            }
            else
            {
                builder.OpenComponent<SuperLoadingComponent>(153);
                builder.AddAttribute(154, "Text", L["Common.Loading"].Value);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();

            // The dialog sits outside the page's outer div, so it is rendered on top of the page.
            if (ShowSendMessageDialog)
            {
                BuildSendMessageDialog(builder);
            }
        }

        /// <summary>
        /// Renders the UI session grid with five columns: e-mail and tenant columns driven by
        /// expressions, and project, last activity and app columns driven by templates.
        /// </summary>
        private void BuildSessionGrid(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDataGrid<ServerSession>>(33);
            // Called only when ActiveSessions is non-null, so the null-forgiving operator holds.
            builder.AddAttribute(34, "Items", (ICollection<ServerSession>)ActiveSessions!);
            builder.AddAttribute(35, "GridSelectionMode", ESuperDataGridSelectionMode.None);
            builder.AddAttribute(36, "GridDataType", ESuperDataGridType.Object);
            builder.AddAttribute(37, "AllowSorting", true);
            builder.AddAttribute(38, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<SuperDataGridColumn<ServerSession>>(39);
                grid.AddAttribute(40, "Expression", (Expression<Func<ServerSession, object>>)(x => x.UserEmail));
                grid.AddAttribute(41, "Title", L["LiveConnection.User"].Value);
                grid.CloseComponent();

                grid.OpenComponent<SuperDataGridColumn<ServerSession>>(43);
                grid.AddAttribute(44, "Expression", (Expression<Func<ServerSession, object>>)(x => x.TenantDisplayName));
                grid.AddAttribute(45, "Title", L["LiveConnection.CurrentTenant"].Value);
                grid.CloseComponent();

                grid.OpenComponent<SuperDataGridColumn<ServerSession>>(47);
                grid.AddAttribute(48, "Title", L["LiveConnection.CurrentProject"].Value);
                // A template column rather than an expression, because the project name comes from
                // a method call on the session.
                grid.AddAttribute(49, "ChildContent", (RenderFragment<ServerSession>)(context => cell =>
                {
                    cell.AddContent(50, context.GetCurrentProjectName());
                }));
                grid.CloseComponent();

                grid.OpenComponent<SuperDataGridColumn<ServerSession>>(52);
                grid.AddAttribute(53, "Title", L["LiveConnection.LastActivity"].Value);
                grid.AddAttribute(54, "ChildContent", (RenderFragment<ServerSession>)(context => cell =>
                {
                    // GetLastActivityText runs per row on each render, using the map loaded by the
                    // last refresh.
                    cell.AddContent(55, GetLastActivityText(context));
                }));
                grid.CloseComponent();

                grid.OpenComponent<SuperDataGridColumn<ServerSession>>(57);
                grid.AddAttribute(58, "Title", L["LiveConnection.App"].Value);
                grid.AddAttribute(59, "ChildContent", (RenderFragment<ServerSession>)(context => cell =>
                {
                    // App sessions get a check-mark icon. Other rows get an empty div so the cell
                    // still renders.
                    if (IsApp(context))
                    {
                        cell.AddMarkupContent(60, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4 tw-text-success\"><path fill-rule=\"evenodd\" d=\"M2.25 12c0-5.385 4.365-9.75 9.75-9.75s9.75 4.365 9.75 9.75-4.365 9.75-9.75 9.75S2.25 17.385 2.25 12Zm13.36-1.814a.75.75 0 1 0-1.22-.872l-3.236 4.53L9.53 12.22a.75.75 0 0 0-1.06 1.06l2.25 2.25a.75.75 0 0 0 1.14-.094l3.75-5.25Z\" clip-rule=\"evenodd\"></path></svg>");
                        return;
                    }
                    cell.AddMarkupContent(61, "<div></div>");
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders API sessions with key name, tenant, project and last access time, all as plain
        /// expression columns.
        /// </summary>
        private void BuildApiSessionGrid(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDataGrid<ApiSession>>(73);
            builder.AddAttribute(74, "Items", (ICollection<ApiSession>)ApiSessions!);
            builder.AddAttribute(75, "GridSelectionMode", ESuperDataGridSelectionMode.None);
            builder.AddAttribute(76, "GridDataType", ESuperDataGridType.Object);
            builder.AddAttribute(77, "AllowSorting", true);
            builder.AddAttribute(78, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<SuperDataGridColumn<ApiSession>>(79);
                grid.AddAttribute(80, "Expression", (Expression<Func<ApiSession, object>>)(x => x.ApiKeyName));
                grid.AddAttribute(81, "Title", L["LiveConnection.APIKey"].Value);
                grid.CloseComponent();

                grid.OpenComponent<SuperDataGridColumn<ApiSession>>(83);
                grid.AddAttribute(84, "Expression", (Expression<Func<ApiSession, object>>)(x => x.TenantName));
                grid.AddAttribute(85, "Title", L["LiveConnection.Tenant"].Value);
                grid.CloseComponent();

                grid.OpenComponent<SuperDataGridColumn<ApiSession>>(87);
                grid.AddAttribute(88, "Expression", (Expression<Func<ApiSession, object>>)(x => x.CurrentProjectName));
                grid.AddAttribute(89, "Title", L["LiveConnection.CurrentProject"].Value);
                grid.CloseComponent();

                grid.OpenComponent<SuperDataGridColumn<ApiSession>>(91);
                grid.AddAttribute(92, "Expression", (Expression<Func<ApiSession, object>>)(x => x.LastAccessed));
                grid.AddAttribute(93, "Title", L["LiveConnection.LastActivity"].Value);
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders the loaded projects, plus a final untitled column holding a per-row unload icon.
        /// </summary>
        private void BuildProjectGrid(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDataGrid<ValdetorProject>>(113);
            builder.AddAttribute(114, "Items", (ICollection<ValdetorProject>)LoadedProjects!);
            builder.AddAttribute(115, "GridSelectionMode", ESuperDataGridSelectionMode.None);
            builder.AddAttribute(116, "GridDataType", ESuperDataGridType.Object);
            builder.AddAttribute(117, "AllowSorting", true);
            builder.AddAttribute(118, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<SuperDataGridColumn<ValdetorProject>>(119);
                grid.AddAttribute(120, "Expression", (Expression<Func<ValdetorProject, object>>)(x => x.ProjectName));
                grid.AddAttribute(121, "Title", L["LiveConnection.ProjectName"].Value);
                grid.CloseComponent();

                grid.OpenComponent<SuperDataGridColumn<ValdetorProject>>(123);
                grid.AddAttribute(124, "Expression", (Expression<Func<ValdetorProject, object>>)(x => x.TenantName));
                grid.AddAttribute(125, "Title", L["LiveConnection.TenantName"].Value);
                grid.CloseComponent();

                grid.OpenComponent<SuperDataGridColumn<ValdetorProject>>(127);
                grid.AddAttribute(128, "Expression", (Expression<Func<ValdetorProject, object>>)(x => x.LastTimeInUse));
                grid.AddAttribute(129, "Title", L["LiveConnection.LastInUse"].Value);
                grid.CloseComponent();

                grid.OpenComponent<SuperDataGridColumn<ValdetorProject>>(131);
                grid.AddAttribute(132, "Expression", (Expression<Func<ValdetorProject, object>>)(x => x.LastUserDisplayName));
                grid.AddAttribute(133, "Title", L["LiveConnection.UsedBy"].Value);
                grid.CloseComponent();

                grid.OpenComponent<SuperDataGridColumn<ValdetorProject>>(135);
                grid.AddAttribute(136, "Expression", (Expression<Func<ValdetorProject, object>>)(x => x.InvestigationCount));
                grid.AddAttribute(137, "Title", L["LiveConnection.Investigations"].Value);
                grid.CloseComponent();

                // Unload action
                grid.OpenComponent<SuperDataGridColumn<ValdetorProject>>(139);
                grid.AddAttribute(140, "ChildContent", (RenderFragment<ValdetorProject>)(context => cell =>
                {
                    cell.OpenElement(141, "svg");
                    // Clicking the icon calls UnloadProject for that row's project, which may
                    // refuse with an error message.
                    cell.AddAttribute(142, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UnloadProject(context)));
                    // Stops the click from bubbling to enclosing elements such as the grid row.
                    cell.AddEventStopPropagationAttribute(143, "onclick", true);
                    cell.AddAttribute(144, "xmlns", "http://www.w3.org/2000/svg");
                    cell.AddAttribute(145, "viewBox", "0 0 24 24");
                    cell.AddAttribute(146, "fill", "currentColor");
                    cell.AddAttribute(147, "class", "tw-w-4 tw-h-4 tw-fill-current tw-text-headertext hover:tw-text-danger");
                    cell.OpenElement(148, "title");
                    cell.AddContent(149, L["LiveConnection.UnloadProject"].Value);
                    cell.CloseElement();
                    cell.AddMarkupContent(150, "<path d=\"M12 3a1 1 0 00-1 1v10.586l-4.293-4.293a1 1 0 00-1.414 1.414l6 6a1 1 0 001.414 0l6-6a1 1 0 00-1.414-1.414L13 14.586V4a1 1 0 00-1-1z\"></path><path d=\"M5 18a1 1 0 100 2h14a1 1 0 100-2H5z\"></path>");
                    cell.CloseElement();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the message dialog, which is shown whenever this method is reached because its
        /// caller checks ShowSendMessageDialog.
        /// </summary>
        private void BuildSendMessageDialog(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(155);
            builder.AddAttribute(156, "Width", "35%");
            builder.AddAttribute(157, "Height", "50%");
            builder.AddAttribute(158, "IsDialogShown", true);
            // Closing without sending hides the dialog and clears the draft, so reopening starts
            // empty.
            builder.AddAttribute(159, "OnCloseDialog", EventCallback.Factory.Create(this, () =>
            {
                ShowSendMessageDialog = false;
                Message = string.Empty;
            }));
            builder.AddAttribute(160, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(161, "div");
                header.AddAttribute(162, "class", "tw-font-Poppins tw-text-headertext tw-font-bold tw-text-xl");
                header.AddContent(163, L["LiveConnection.SendUsersMessage"].Value);
                header.CloseElement();
            }));
            builder.AddAttribute(164, "Body", (RenderFragment)(body =>
            {
                body.OpenElement(165, "div");
                body.AddAttribute(166, "class", "tw-flex tw-flex-col tw-h-full tw-rounded-lg tw-w-full");
                body.OpenElement(167, "textarea");
                body.AddAttribute(168, "type", "text");
                body.AddAttribute(169, "class", "tw-white tw-rounded-lg tw-border tw-w-full tw-p-4 tw-text-md tw-font-Poppins");
                body.AddAttribute(170, "placeholder", L["LiveConnection.EnterMessage"].Value);
                body.AddAttribute(171, "rows", "4");
                // The textarea shows the current Message and writes back through a binder on the
                // change event, which browsers fire when the field loses focus after an edit.
                body.AddAttribute(172, "value", BindConverter.FormatValue(Message));
                body.AddAttribute(173, "onchange", EventCallback.Factory.CreateBinder(this, value => Message = value, Message));
                // Tells the renderer that the change event updates the value attribute, so its
                // diffing keeps the browser's edited text and does not restore the old value.
                body.SetUpdatesAttributeName("value");
                body.CloseElement();
                body.CloseElement();
            }));
            builder.AddAttribute(174, "Footer", (RenderFragment)(footer =>
            {
                footer.OpenElement(175, "div");
                footer.AddAttribute(176, "class", "tw-flex tw-justify-end tw-space-x-2 tw-w-full");
                footer.OpenComponent<SuperButton>(177);
                // Sending uses whatever Message holds at click time. Clicking the button first
                // blurs the textarea, which commits the typed text through the change binder.
                footer.AddAttribute(178, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (Func<Task>)SendUsersMessage));
                footer.AddAttribute(179, "ChildContent", (RenderFragment)(b => b.AddContent(180, L["LiveConnection.Send"].Value)));
                footer.CloseComponent();
                footer.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
