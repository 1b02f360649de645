/*
 * Lists the connected server sessions for tenant admins and lets one reset the whole server. On
 * load the sessions are fetched and sorted, and the render tree shows them in a grid. The reset
 * button starts ResetServer, which runs these steps in order: broadcast a warning and wait,
 * publish a sign-out event and wait, dispose every other session's circuit, clear the tenant cache
 * and the execution queue, then send the acting admin to sign out. WaitingMessage and ShowWaiting
 * are shared by every step and drive the progress overlay. The two memory classes are plain data
 * holders with derived megabyte and display values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Blazor.Configuration;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.Engine.Blocks;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Layout;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Grid;
using valdetor.Super.Components.Status;
using valdetor.Engine.Project;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Pages.Server
{
    public class SystemMemorySnapshot
    {
        public ulong TotalPhysicalBytes { get; set; }
        public ulong AvailablePhysicalBytes { get; set; }
        public ulong UsedPhysicalBytes { get; set; }
        public double UsedPercent { get; set; }
    }

    public class ProcessMemoryInfo
    {
        public int ProcessId { get; set; }
        public string ProcessName { get; set; } = string.Empty;
        public long WorkingSetBytes { get; set; }
        public long PrivateMemoryBytes { get; set; }
        public long VirtualMemoryBytes { get; set; }
        public int ThreadCount { get; set; }
        public DateTime? StartTime { get; set; }
        public bool IsCurrentProcess { get; set; }
        public double MemoryPercent { get; set; }
        public double CumulativePercent { get; set; }

        /// <summary>
        /// Divides by 1,048,576 (2^20) and rounds to one decimal place, so 157,286,400 bytes gives
        /// 150.0.
        /// </summary>
        public double WorkingSetMB => Math.Round(WorkingSetBytes / 1_048_576.0, 1);
        public double PrivateMemoryMB => Math.Round(PrivateMemoryBytes / 1_048_576.0, 1);
        public double VirtualMemoryMB => Math.Round(VirtualMemoryBytes / 1_048_576.0, 1);
        public string StartTimeDisplay
        {
            get
            {
                // A null StartTime gives an empty string through the null-conditional call. A
                // formatting exception also falls back to empty, so the getter never throws.
                try { return StartTime?.ToString("yyyy-MM-dd HH:mm:ss") ?? string.Empty; }
                catch { return string.Empty; }
            }
        }
    }

    /// <summary>
    /// Routed at /admin/server-reset, rendered inside ValdetorLayout, and restricted to callers
    /// that satisfy the TenantAdminPolicy authorization policy.
    /// </summary>
    [Layout(typeof(ValdetorLayout))]
    [Route("/admin/server-reset")]
    [Authorize(Policy = "TenantAdminPolicy")]
    public class ServerResetIndex : ComponentBase
    {
        /// <summary>
        /// Inline SVG written as raw markup into the App column for sessions that IsApp recognises
        /// as running in app mode.
        /// </summary>
        private const string AppIconMarkup = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4 tw-text-success\"><path fill-rule=\"evenodd\" d=\"M2.25 12c0-5.385 4.365-9.75 9.75-9.75s9.75 4.365 9.75 9.75-4.365 9.75-9.75 9.75S2.25 17.385 2.25 12Zm13.36-1.814a.75.75 0 1 0-1.22-.872l-3.236 4.53L9.53 12.22a.75.75 0 0 0-1.06 1.06l2.25 2.25a.75.75 0 0 0 1.14-.094l3.75-5.25Z\" clip-rule=\"evenodd\"></path></svg>";

        /// <summary>
        /// Supplies the acting admin's session id and email, which are left out of circuit disposal
        /// and of the broadcast recipient list.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required ServerConnectionService ConnectionService { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        [Inject]
        public required ILogger<System.Index> Log { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required IServerBus ServerBus { get; set; }

        [Inject]
        public required ISessionBus SessionBus { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Inject]
        public required NavigationManager Navigator { get; set; }

        public bool ShowSendMessageDialog { get; set; }
        public string Message { get; set; }
        public string UsedMemoryGB { get; set; }
        public string TotalMemoryGB { get; set; }
        /// <summary>
        /// Stays null until GetActiveSessions succeeds. The render tree shows the no-data
        /// placeholder while it is null, and GetActiveUsers then returns an empty list.
        /// </summary>
        public List<ServerSession> ActiveSessions { get; private set; }
        public List<string> LoadedTenantNames { get; private set; } = new List<string>();
        public List<ValdetorProject> LoadedProjects { get; private set; }
        public bool Refreshing { get; private set; }
        /// <summary>
        /// WaitingMessage is shown as the status text of the progress overlay, and ShowWaiting
        /// controls whether that overlay renders at all.
        /// </summary>
        public string WaitingMessage { get; private set; }
        public bool ShowWaiting { get; private set; }

        protected override void OnInitialized()
        {
            GetActiveSessions();
        }

        /// <summary>
        /// Sorts by tenant name, then by current project name. A null result from the connection
        /// service becomes an empty list. If an exception is thrown, ActiveSessions keeps its
        /// previous value, which is null on first load, and the error is shown to the admin.
        /// </summary>
        private void GetActiveSessions()
        {
            try
            {
                var sessions = ConnectionService.GetAllSessions();
                if (sessions != null)
                    ActiveSessions = sessions.OrderBy(p => p.TenantName).ThenBy(p => p.GetCurrentProjectName()).ToList();
                else
                    ActiveSessions = new List<ServerSession>();
            }
            catch (Exception ex)
            {
                MessageService?.ShowError(L["Server.UnableToGetActiveUsers"], ex);
            }
        }

        /// <summary>
        /// The reset runs in the finally block, so the circuits and caches are cleared even if the
        /// message or sign-out step throws. The messaging steps cannot block the reset.
        /// </summary>
        private async Task ResetServer()
        {
            try
            {
                var messageEvent = L["Server.RefreshWarningMessage"].Value;
                // Tell users to save their data
                await SendUsersMessage(messageEvent);
                // Sign out all users.
                await SignOutUsers();
            }
            catch (Exception err)
            {
                // Smother the error.  This is just a step before reseting tokens, there is no need to check whether the user
                // accepted the message or not.
                MessageService.LogError("Error ResetServer", err);
            }
            finally
            {
                // Reset the server
                await ExecuteReset();

                // Tell the user to log back in.
                WaitingMessage = L["Server.ServerRefreshedLoggingOut"];
                // Yields briefly before asking for a re-render, so the final message appears
                // before the five-second pause.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                // Keeps the final message visible for five seconds. NavigateTo with forceLoad true
                // then does a full page load of the sign-out route, which ends this admin's own
                // circuit.
                await Task.Delay(5000);

                // Rediect the siged in user.
                Navigator.NavigateTo("Account/Signout", true);
            }
        }

        /// <summary>
        /// Shows the executing message first, then disposes the other circuits before clearing the
        /// tenant cache and the execution queue.
        /// </summary>
        private async Task ExecuteReset()
        {
            WaitingMessage = L["Server.ExecutingRefresh"];
            ShowWaiting = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            // Dispose Sessions
            await DisposeSessions();

            // Clear the application cache.
            valdetor.Studio.TenantCache.ValdetorCache.ClearCache();

            // Clear the execution queue.
            ExecutionQueue.Instance.ClearQueue();
        }

        private async Task DisposeSessions()
        {
            // The current session is removed so this circuit stays alive to show the final message
            // and perform the sign-out navigation. For example, with sessions A, B and the admin's
            // own, only A and B are disposed.
            var sessions = ConnectionService.GetAllSessions().ToList();
            // Exclude the current user, jump out last
            sessions.RemoveAll(x => x.SessionId == ApplicationState.ValdetorSession.SessionId);
            foreach (var session in sessions)
            {
                // Circuits are disposed one at a time, each awaited before the next.
                await ConnectionService.DisposeCircuit(session.SessionId);
            }
        }

        /// <summary>
        /// Publishes a UserSignOutEvent on the server bus to every active user except the admin,
        /// then gives subscribers three seconds to act before the reset continues.
        /// </summary>
        private async Task SignOutUsers()
        {
            WaitingMessage = L["Server.SigningUsersOut"];
            ShowWaiting = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            // Tell the Server to sign out all the users
            ServerBus.Publish(new UserSignOutEvent()
            {
                UserEmails = GetActiveUsers()
            });

            await Task.Delay(3000);
        }

        /// <summary>
        /// Publishes the warning text to the same recipient list as SignOutUsers and updates the
        /// overlay twice: once while sending and once while waiting.
        /// </summary>
        private async Task SendUsersMessage(string message)
        {
            WaitingMessage = L["Server.WaitingForUsersToSave"];
            ShowWaiting = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            // Tell the server to send the warning message for reset
            ServerBus.Publish(new UserMessageEvent()
            {
                Message = message,
                UserEmails = GetActiveUsers()
            });
            // Wait for the user to acknowledge message.
            WaitingMessage = L["Server.MessageSentWaiting"];
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            // Gives connected users a thirty-second window to save their work before the sign-out
            // event is published.
            await Task.Delay(30000);
        }

        /// <summary>
        /// Reads the ActiveSessions list loaded at initialization rather than querying the
        /// connection service again. It drops blank emails, removes duplicates and then removes the
        /// admin's own address with an exact string comparison. For example, sessions a@x, a@x, an
        /// empty email and the admin's me@x yield just [a@x].
        /// </summary>
        public List<string> GetActiveUsers()
        {
            var users = ActiveSessions?
                .Where(x => !string.IsNullOrWhiteSpace(x.UserEmail))
                .Select(x => x.UserEmail ?? "")
                .Distinct()
                .ToList();
            if (users == null)
                return new List<string>();
            users.RemoveAll(x => x == ApplicationState.GetCurrentUserEmail());
            return users;
        }

        private bool IsApp(ServerSession serverSession)
        {
            // A blank URL gives false. Otherwise the check is a case-insensitive substring search,
            // so both .../AppMode/... and ...?appmode=1 count as app sessions.
            return !string.IsNullOrWhiteSpace(serverSession.LastNavigatedURL) && serverSession.LastNavigatedURL.Contains("appmode", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sequence numbers are fixed constants at each call site so Blazor's diffing can match
        /// frames between renders. Nested fragments restart their own numbering.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L["Server.PageTitle"].Value)));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-py-12");

            // Header with the reset button
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-flex tw-w-full tw-space-x-4 tw-items-center tw-justify-between tw-max-w-screen-2xl tw-mx-auto");
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "tw-font-Poppins tw-font-semibold tw-text-xl tw-text-headertext tw-truncate");
            builder.AddContent(9, L["Server.ConnectedUsers"].Value);
            builder.CloseElement();
            builder.OpenComponent<SuperButton>(10);
            // EventCallback.Factory is given this component as the receiver, so the component
            // re-renders after ResetServer completes, in addition to the explicit StateHasChanged
            // calls inside it.
            builder.AddComponentParameter(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetServer));
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(button => button.AddContent(13, L["Server.ResetServer"].Value)));
            builder.CloseComponent();
            builder.CloseElement();

            // Session grid
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "tw-py-4 tw-w-full tw-max-w-screen-2xl tw-mx-auto tw-flex tw-items-center tw-justify-center tw-overflow-hidden");
            // The body shows one of three things: a loading indicator while Refreshing, a no-data
            // indicator while ActiveSessions is null, or otherwise the session grid.
            if (Refreshing)
            {
                builder.OpenComponent<SuperLoadingComponent>(16);
                builder.AddComponentParameter(17, "Text", L["Common.Loading"].Value);
                builder.CloseComponent();
            }
            else if (ActiveSessions == null)
            {
                builder.OpenComponent<SuperLoadingComponent>(18);
                builder.AddComponentParameter(19, "Text", L["Server.NoData"].Value);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<SuperDataGrid<ServerSession>>(20);
                // The list is cast to ICollection because that is the type the grid's Items
                // parameter receives.
                builder.AddComponentParameter(21, "Items", (ICollection<ServerSession>)ActiveSessions);
                builder.AddComponentParameter(22, "GridSelectionMode", ESuperDataGridSelectionMode.None);
                builder.AddComponentParameter(23, "GridDataType", ESuperDataGridType.Object);
                builder.AddComponentParameter(24, "AllowSorting", true);
                builder.AddAttribute(25, "ChildContent", (RenderFragment)BuildSessionColumns);
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.CloseElement();

            // The overlay is added after the main container and only while ShowWaiting is set. It
            // shows the current step's WaitingMessage.
            if (ShowWaiting)
            {
                builder.OpenComponent<SuperProgressComponent>(26);
                builder.AddComponentParameter(27, "CurrentLoadingStatus", WaitingMessage);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Builds four columns. User and tenant are bound through member expressions on
        /// ServerSession. Project and App use per-row templates because their values come from a
        /// method call and from IsApp.
        /// </summary>
        private void BuildSessionColumns(RenderTreeBuilder columns)
        {
            columns.OpenComponent<SuperDataGridColumn<ServerSession>>(0);
            columns.AddComponentParameter(1, "Expression", (Expression<Func<ServerSession, object>>)(x => x.UserEmail));
            columns.AddComponentParameter(2, "Title", L["Server.User"].Value);
            columns.CloseComponent();

            columns.OpenComponent<SuperDataGridColumn<ServerSession>>(3);
            columns.AddComponentParameter(4, "Expression", (Expression<Func<ServerSession, object>>)(x => x.TenantDisplayName));
            columns.AddComponentParameter(5, "Title", L["Server.CurrentTenant"].Value);
            columns.CloseComponent();

            columns.OpenComponent<SuperDataGridColumn<ServerSession>>(6);
            columns.AddComponentParameter(7, "Title", L["Server.CurrentProject"].Value);
            columns.AddAttribute(8, "ChildContent", (RenderFragment<ServerSession>)(session => cell =>
                cell.AddContent(9, session.GetCurrentProjectName())));
            columns.CloseComponent();

            columns.OpenComponent<SuperDataGridColumn<ServerSession>>(10);
            columns.AddComponentParameter(11, "Title", L["Server.App"].Value);
            columns.AddAttribute(12, "ChildContent", (RenderFragment<ServerSession>)(session => cell =>
            {
                if (IsApp(session))
                    cell.AddMarkupContent(13, AppIconMarkup);
                else
                    cell.AddMarkupContent(14, "<div></div>");
            }));
            columns.CloseComponent();
        }
    }
}
