using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LicenseSpring;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Microsoft.JSInterop;
using valdetor.Actions;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Api.Client;
using valdetor.Api.Dto.GlobalLog;
using valdetor.Authorization;
using valdetor.Blazor.Configuration;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using valdetor.Email.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Licensing;
using valdetor.Engine.Llm;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Project;
using valdetor.Engine.Storage;
using valdetor.Roles;
using valdetor.Services.Impersonation;
using valdetor.Services.Thumbnails;
using valdetor.Shared.Enums;
using valdetor.Shared.Events;
using valdetor.Shared.Extensions;
using valdetor.Shared.Models;
using valdetor.Shared.Services;
using valdetor.SolutionIO;
using valdetor.SolutionIO.Helpers;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Helpers;
using valdetor.Studio.Helpers.TinyUrl;
using valdetor.Studio.Shared.Components;
using valdetor.Studio.TenantCache;
using valdetor.Studio.Types;
using valdetor.Super.Components;
using jalleTia;
using Newtonsoft.Json;
using Serilog.Context;
using valdetor.Studio.Shared.Models;
using valdetor.Studio.Shared.Extensions;
using valdetor.ComponentBus;
using valdetor.Studio.CoPilot;
using valdetor.Studio.CoPilot.Services;
using valdetor.Studio.Shared.Components.Investigation;
using valdetor.Studio.ExportData;

namespace valdetor.Studio.Shared
{
    public partial class ValdetorApplicationState : ComponentBase, IDisposable
    {
        IDisposable? registration;

        /// <summary>
        /// Constant value for UI refresh interval in seconds
        /// </summary>
        public const int UIRefreshIntervalSeconds = 60;

        /// <summary>
        /// Tenant setting key that flags the tenant as BPMN-only mode
        /// </summary>
        public const string BpmnOnlyModeSettingKey = "BpmnOnlyMode";

        [CascadingParameter] public required LatencyTest LatencyTestResults { get; set; }
        [CascadingParameter] public required Task<AuthenticationState> AuthenticationStateTask { get; set; }
        [CascadingParameter] public required ApplicationThemeColorsComponent ApplicationColorsComponent { get; set; }

        [Parameter] public RenderFragment? ChildContent { get; set; }
        [Inject] public required ActionLogScopedService ActionLogScoped { get; set; }
        [Inject] public required ILogger<ValdetorApplicationState> Log { get; set; }
        [Inject] public required ValdetorDbService DbService { get; set; }
        [Inject] public required NavigationManager Navigator { get; set; }

        /// <summary>
        /// This object holds all the application state and data shared across the application.
        /// This is not a deep copy, any pointers to objects that can change must be reloaded
        /// </summary>
        [Inject] public required SuperApplicationStateContainer ApplicationStateContainer { get; set; }

        /// <summary>
        /// Global messages service, the CyraNex is required in the top level xxx.razor file.
        /// </summary>
        [Inject] public required MessageService MessageService { get; set; }

        /// <summary>
        /// SessionBus is used for broadcasting events to other components on a user's browser session only.
        /// </summary>
        [Inject] public required ISessionBus SessionBus { get; set; }

        /// <summary>
        /// ServerBus is used for broadcasting events to subscribed parties across the server.
        /// </summary>
        [Inject] public required IServerBus ServerBus { get; set; }

        /// <summary>
        /// Entity Storage Service used to manage entity storage (i.e. thumbnails)
        /// </summary>
        [Inject] public required ThumbnailService ThumbnailService { get; set; }

        /// <summary>
        /// Export data js interop service for file downloads.
        /// </summary>
        [Inject] public required ExportDataJsInterop ExportDataService { get; set; }

        /// <summary>
        /// Server session service for managing web sessions.
        /// </summary>
        [Inject] public required ServerConnectionService ServerSessionService { get; set; }

        [Inject] public required IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Server settings helper for managing application settings
        /// </summary>
        [Inject] public required ServerSettingsHelper ServerSettingsHelper { get; set; }

        [Inject] public required SharedComponentData ComponentData { get; set; }

        [Inject] public required ServerSession ValdetorSession { get; set; }

        [Inject] public required ILoggerFactory LoggerFactory { get; set; }

        [Inject] public required ICopilotServiceFactory CopilotServiceFactory { get; set; }

        public event Func<OpenThemeEditorFlyoutEvent, Task>? OnTriggerThemeFlyout;

        public event Func<Task>? OnTriggerAppThemeFlyout;

        public event Func<Task>? OnRefreshApplicationColors;

        //using EventHandler to notify about the property change.
        public event Func<Task>? OnRefreshLayout;

        public event Func<Task>? OnApplicationTimeoutTriggered;

        /// <summary>
        /// Event triggered when an app item is starting to load (after loading state is set to true)
        /// </summary>
        public event Func<Task>? OnAppItemLoading;

        /// <summary>
        /// Event triggered when an app item has finished loading (after loading state is set to false)
        /// </summary>
        public event Func<Task>? OnAppItemLoaded;

        public event Func<string, Task>? OnApplicationKeepAlive;

        /// <summary>
        /// returns a bool if any tenants are attached to the logged in user. user will NOT be able to access the application without tenant access first.
        /// </summary>
        public bool NoTenants
        {
            get
            {
                // Null and empty both count as no tenants.
                return ApplicationStateContainer.UserTenants == null ||
                       ApplicationStateContainer.UserTenants.Count == 0;
            }
        }

        public string? LogoUrl { get; set; }

        public List<Guid> SubscriptionIds { get; private set; } = null!;
        public List<Guid> ServerSubscriptionIds { get; private set; } = null!;

        public bool ImpersonateMode { get; set; } = false;
        public List<TblGroup>? UserGroups { get; private set; } = null;
        public string? EnvironmentName { get; internal set; }
        public bool IsAlertListVisible { get; internal set; } = false;
        public bool IsRecommendationsVisible { get; internal set; } = false;

        public Guid SelectedTenantID { get; internal set; }
        public Guid? CurrentGlobalProcessMapId { get; set; } = null;
        public ENavigationViewMode NavigationViewMode { get; internal set; } = ENavigationViewMode.All;

        public bool IsSharedLinkUrl { get; set; } = false;
        public bool ProjectLoading { get; set; } = false;

        /// <summary>
        /// Gets or sets a value indicating whether the page/application is currently loading a project.
        /// Used to show loading indicator in chat panel and prevent premature chat interactions.
        /// </summary>
        public bool IsProjectLoading { get; private set; } = false;

        // tenant specific values
        private int? MaxAllowedCasesFromDatabase { get; set; }

        /// <summary>
        /// Get a flag to determine if the chatbot is enabled
        /// </summary>
        public bool CanUseChatbot { get; private set; }

        public string? CurrentLocationURL { get; private set; }

        public bool CopilotPanelCollapsed { get; set; } = false;

        public bool EnrichmentCopilotPanelState { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the current user is disabled.
        /// </summary>
        public bool UserDisabled { get; private set; } = false;

        private void PublishLoadStatus(string step, int stepNumber, int totalSteps)
        {
            // Integer percent of completed steps. For example, step 3 of 7 gives 42.
            var percent = (int)((double)stepNumber / totalSteps * 100);
            SessionBus.Publish(new ProjectLoadStatusChangedEvent
            {
                Status = new ProjectLoadStatus
                {
                    CurrentStep = step,
                    StepNumber = stepNumber,
                    TotalSteps = totalSteps,
                    PercentComplete = percent,
                    DetailDescription = null,
                    DetailItemCount = null,
                    DetailPercent = -1
                }
            });
        }

        /// <summary>
        /// Gets or sets the current analysis ID for the loaded notebook
        /// </summary>
        public Guid? CurrentAnalysisID { get; internal set; }

        /// <summary>
        /// Gets or sets the timer used for application keep-alive
        /// </summary>
        public Timer? ApplicationKeepAliveTimer { get; private set; }

        /// <summary>
        /// Gets the default application logo URL
        /// </summary>
        public string DefaultAppLogoUrl { get; private set; } = "_content/valdetor.Studio.Shared/images/valdetorLogo/SVG/valdetorLogoLight.svg";

        /// <summary>
        /// Gets or sets a value indicating whether to hide disconnect functionality
        /// </summary>
        public bool HideDisconnect { get; set; } = false;

        /// <summary>
        /// Gets or sets the user groups for a specific user
        /// </summary>
        public List<TblEntityGroup> EntityGroups { get; private set; } = new List<TblEntityGroup>();

        /// <summary>
        /// Gets or sets the stopwatch for timeout tracking
        /// </summary>
        public Stopwatch TimeoutStopwatch { get; set; } = new Stopwatch();

        /// <summary>
        /// Gets the application timeout interval
        /// </summary>
        public TimeSpan ApplicationTimeoutInterval { get; private set; } = TimeSpan.FromMinutes(30);

        /// <summary>
        /// Gets a value indicating whether the UI page should be rendered
        /// </summary>
        public bool RenderUIPage { get; private set; }

        /// <summary>
        /// Checks if the current page is the test hex demo page
        /// </summary>
        /// <returns>True if on test page, false otherwise</returns>
        private bool TestPage()
        {
            var uri = this.Navigator.ToAbsoluteUri(this.Navigator.Uri);
            return uri.PathAndQuery.StartsWith("/hexdemo", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks if the current page is the release notes page
        /// </summary>
        /// <returns>True if on the release notes page, false otherwise</returns>
        private bool ReleaseNotesPage()
        {
            var uri = this.Navigator.ToAbsoluteUri(this.Navigator.Uri);
            return uri.PathAndQuery.StartsWith("/releasenotes", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Blazor framework override azynch method to init state.
        /// </summary>
        /// <returns></returns>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                // The demo and release-notes pages use no session state, so initialization is
                // skipped for them. The same guard appears in SetAuthenticationUser and
                // OnAfterRenderAsync.
                if (this.TestPage())
                {
                    return;
                }

                if (this.ReleaseNotesPage())
                {
                    return;
                }

                Log.LogInformation("ValdetorApplicationState.OnInitializedAsync()");

                // The injected container is replaced by a new one bound to this component's
                // database service and action log, so state from any earlier instance is not
                // reused.
                this.ApplicationStateContainer = new SuperApplicationStateContainer(this.DbService, this.ActionLogScoped);

                Log.LogInformation("ApplicationStateContainer created");

                // The session is registered before anything can fail, and Dispose removes it by
                // SessionId.
                this.ServerSessionService.AddSession(ValdetorSession);
                ValdetorSession.SetServerEndpoint(this.Navigator.BaseUri);

                ArgumentNullException.ThrowIfNull(ValdetorSession);

                //Serilog Enricher for vector logging for valdetor session object.
                LogContext.PushProperty("ValdetorSession", ValdetorSession);

                //set up an object to allow services to send session information to any message alerts
                this.MessageService.SessionData = ValdetorSession;

                this.SendEntityGlobalLogSession("SessionStart", "User",
                  $"SessionId: {ValdetorSession.SessionId}", null);

                // The subscription ids are stored so Dispose can unsubscribe. Without that, bus
                // handlers would keep calling into a disposed component.
                SubscriptionIds = new List<Guid>
                {
                  SessionBus.Subscribe<SetEnrichmentPanelStateEvent>(SetEnrichmentPanelState),
                  SessionBus.Subscribe<GetEnrichmentPanelStateEvent>(GetEnrichmentPanelState),
                  SessionBus.Subscribe<UploadFileLogEvent>(LogFileUploadEvent),
                };

                ServerSubscriptionIds = new List<Guid>
                {
                  ServerBus.Subscribe<UserSignOutEvent>(async x => await HandleUserSignOutEvent(x)),
                  ServerBus.Subscribe<UserMessageEvent>(async x => await HandleShowUserMessage(x)),
                  ServerBus.Subscribe<DashboardChangedServerEvent>(async x => await HandleDashboardChangedAsync(x))
                };

                this.LogoUrl = this.ServerSettingsHelper.GetApplicationLogo();
                this.AppLogoUrl = this.DefaultAppLogoUrl;
                this.EnrichmentCopilotPanelState = true;

                // Set the session id for logging
                this.ActionLogScoped.SessionId = ValdetorSession.SessionId;

                // Check if allowAnonymous is true, if it is then redirect the user to a reload version
                if (this.CheckAllowAnonymousUrl())
                {
                    var redirectUri = this.Navigator.Uri.Replace("&allowAnonymous=true", String.Empty, StringComparison.OrdinalIgnoreCase);
                    redirectUri = redirectUri.Replace("?allowAnonymous=true", String.Empty, StringComparison.OrdinalIgnoreCase);
                    this.Navigator.NavigateTo(redirectUri, false, false);
                    return;
                }

                // Isolated viewer pages skip authentication and redirection entirely.
                if (this.CheckIfIsolatedViewerPage())
                {
                    return;
                }

                if (this.CheckIfAppPage())
                {
                    this.ValdetorAppMode = true;
                }

                // The user must be set before RedirectUser, which reads the current role.
                await this.SetAuthenticationUser();

                await this.RedirectUser();
            }
            catch (Exception ex)
            {
                // NavigateTo can throw NavigationException during prerendering. That is expected
                // and must not send the user to the error page.
                if (ex is not NavigationException)
                {
                    this.MessageService.ShowError("Application failed to initialize.", ex);

                    this.Navigator.NavigateTo("error");
                }                
            }
        }

        /// <summary>
        /// Handles sign out events and terminates app user sessions.
        /// </summary>
        /// <returns></returns>
        private async Task HandleUserSignOutEvent(UserSignOutEvent args)
        {
            // Sign-out events are server-wide. Only sessions whose current user email is in the
            // list are forced out.
            if (args.UserEmails != null && HasUser())
            {
                var userEmail = GetCurrentUserEmail();
                if (args.UserEmails.Contains(userEmail))
                {
                    // Trigger forced logout logic here
                    // Delay briefly to avoid unsupported componentbus method.
                    await Task.Delay(1);
                    this.Navigator.NavigateTo("Account/Signout", true);
                }
            }
        }

        /// <summary>
        /// Handle displaying error messages.
        /// </summary>
        /// <returns></returns>
        private async Task HandleShowUserMessage(UserMessageEvent args)
        {
            if (args != null && args.UserEmails != null && HasUser())
            {
                var userEmail = GetCurrentUserEmail();
                if (args.UserEmails.Contains(userEmail))
                {
                    if (!string.IsNullOrWhiteSpace(args.Message))
                    {
                        this.MessageService.ShowInformation(args.Message);
                    }

                    if (args.ForceReload)
                    {
                        // With a delay the reload waits that long first; both branches end in a
                        // full reload of the root page.
                        if (args.Delay != null)
                        {
                            await Task.Delay(args.Delay.Value);
                            this.Navigator.NavigateTo("", true);
                        }
                        else
                        {
                            this.Navigator.NavigateTo("", true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles dashboard changes (create, update, delete) and updates the current project
        /// </summary>
        /// <param name="args">The dashboard changed server event arguments</param>
        private async Task HandleDashboardChangedAsync(DashboardChangedServerEvent args)
        {
            if (args == null)
            {
                return;
            }

            if (!HasProject())
            {
                return;
            }

            // Check if the dashboard change is for the current project
            var currentProject = GetCurrentProject();
            // Server events reach every session, so changes for other projects are ignored.
            if (currentProject.ProjectId != args.ProjectId)
            {
                return;
            }

            // Handle delete action
            if (args.Action == DashboardChangeAction.Deleted)
            {
                currentProject.DeleteDashboard(args.DashboardId);
            }
            else
            {
                // Load the updated dashboard from database
                var projectIO = new valdetor.SolutionIO.DashboardIO(args.ProjectId, this.DbService.Database);

                // Handle create/update actions
                var updatedDashboard = projectIO.LoadDashboard(args.ProjectId, args.DashboardId);
                // Remove/Update dashboard in current project if it exists
                var existingDashboard = currentProject.FindDashboardById(args.DashboardId);
                if (existingDashboard != null)
                {
                    currentProject.DeleteDashboard(args.DashboardId);
                }
                // Add/Update dashboard in current project to trigger UI refresh
                currentProject.AddDashboard(updatedDashboard);
            }

            // Publish event to notify UI components to reload
            this.SessionBus.Publish(new DashboardListChangedSessionEvent
            {
                ProjectId = args.ProjectId,
                DashboardId = args.DashboardId,
                Action = args.Action
            });

            // Refresh the UI
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Handles GetEnrichmentPanelStateEvent from the copilot chat panel and 
        /// publishes the current state of the enrichment panel
        /// </summary>
        private void GetEnrichmentPanelState(GetEnrichmentPanelStateEvent args)
        {
            this.SessionBus.Publish(new UpdateEnrichmentPanelStateEvent { EventId = args.EventId, PanelCollapseState = this.EnrichmentCopilotPanelState });
        }

        private void SetEnrichmentPanelState(SetEnrichmentPanelStateEvent args)
        {
            this.EnrichmentCopilotPanelState = args.PanelCollapseState;
        }

        public bool HasDataDesignerAccess()
        {
            // Auto Assumned.
            return true;
        }

        /// <summary>
        /// This method sets the current user based on container login information
        /// </summary>
        internal async Task SetAuthenticationUser()
        {
            Log.LogInformation("SetAuthenticationUser");

            try
            {
                if (this.TestPage())
                {
                    return;
                }

                if (this.ReleaseNotesPage())
                {
                    return;
                }

                ArgumentNullException.ThrowIfNull(this.ApplicationStateContainer);
                ArgumentNullException.ThrowIfNull(this.AuthenticationStateTask);

                var authenticationState = await this.AuthenticationStateTask;
                ArgumentNullException.ThrowIfNull(authenticationState);

                var user = authenticationState.User;
                ArgumentNullException.ThrowIfNull(user);
                ArgumentNullException.ThrowIfNull(user.Identity);

                if (user.Identity.IsAuthenticated)
                {
                    Log.LogInformation("Authentication User: Email: " + user.GetUserName() + ", Id: " + user.GetUserId() + ", UserId: " + user.GetValdetorUserId());

                    var userId = user.GetValdetorUserId();
                    var identityUserId = user.GetUserId();

                    // Check if user claims are missing (indicates corrupted authentication state)
                    if (!userId.HasValue && identityUserId == null)
                    {
                        // Completely invalid state - clear everything
                        Log.LogWarning("User appears authenticated but has invalid/missing GUIDs - clearing corrupted authentication state");
                        this.Navigator.NavigateTo("/Account/Logout", forceLoad: true);
                        return;
                    }

                    if (!userId.HasValue)
                    {
                        // Don't auto-logout: a stale authentication state after page refresh is treated as unauthenticated.
                        Log.LogWarning("User appears authenticated but has no ValdetorUserId - treating as unauthenticated (possible stale authentication state)");
                        return;
                    }

                    ArgumentNullException.ThrowIfNull(userId);
                    // The database service must be initialized with the user id before any
                    // repository below is used.
                    this.DbService.Init(userId.Value);

                    this.DbService.Database.Users.SetLastLogin(userId);

                    // Must setup the application state container with the current user
                    this.ApplicationStateContainer.SetCurrentUser(this.DbService.Database.Permissions?.UserAndRoleData);

                    // Validate that the user actually exists in the valdetor database
                    // This catches cases where a user was deleted from valdetor but auth cookies remain from a shared repository
                    if (this.ApplicationStateContainer.CurrentUser == null)
                    {
                        Log.LogWarning("User {UserId} authenticated via Identity but does not exist in valdetor database (tbl_user). Clearing authentication state.", userId.Value);
                        this.Navigator.NavigateTo("/Account/Logout?reason=usernotfound", forceLoad: true);
                        return;
                    }

                    Log.LogInformation("ApplicationStateContainer.CurrentUser: " + this.GetCurrentUserDisplayName() + ", Email: " + this.GetCurrentUserEmail());

                    this.ActionLogScoped.UserEmail = this.GetCurrentUserEmail();

                    // The role must be set before SetUserInformation, which reads the role name.
                    this.ApplicationStateContainer.SetCurrentUserRole(this.ApplicationStateContainer.CurrentUser.Role);
                    ArgumentNullException.ThrowIfNull(this.ApplicationStateContainer.CurrentRole);

                    ArgumentNullException.ThrowIfNull(this.ValdetorSession);
                    this.ValdetorSession.SetUserInformation(this.GetCurrentUserId(), this.GetCurrentUserDisplayName(), this.GetCurrentUserEmail(), this.GetCurrentRoleName(), this.GetCurrentUser().LastLogin);
                    Log.LogInformation("ApplicationStateContainer.SetCurrentUserRole: " + this.GetCurrentRoleName());

                    this.SendEntityGlobalLogSession("Authenticated", "User", this.GetCurrentUserEmail(), null);

                    // Tenants are loaded even for a disabled user. The disabled redirect may fail
                    // here, and OnAfterRenderAsync retries it.
                    this.CheckIfUserDisabledAndNavigateToCorrectPage();
                    this.ApplicationStateContainer.SetUserTenants();

                    // No need to reload the GroupUser for global variables here since no project or tenant have been loaded yet.
                }
                else
                {
                    Log.LogInformation("Unauthenticated User: Email: " + user.GetUserName() + ", Id: " + user.GetUserId() + ", UserId: " + user.GetValdetorUserId());
                }
            }
            catch (FormatException ex)
            {
                // This catches corrupted cookie JSON deserialization errors
                // Handle this specifically - clear corrupted authentication state
                Log.LogError(ex, "FormatException during authentication - corrupted cookie detected. Redirecting to logout to clear cookies.");

                try
                {
                    this.Navigator.NavigateTo("/Account/Logout", forceLoad: true);
                }
                catch
                {
                    this.MessageService.ShowError("Authentication error detected. Please clear your browser cookies and try again.", ex);
                }
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Navigates a disabled user to the disabled page.
        /// </summary>
        /// <returns></returns>
        private void CheckIfUserDisabledAndNavigateToCorrectPage()
        {
            ArgumentNullException.ThrowIfNull(this.ApplicationStateContainer.CurrentUser);
            if (this.ApplicationStateContainer.CurrentUser.Disabled)
            {
                this.UserDisabled = true;
                // NavigateTo can fail outside a render context, so the failure is ignored and
                // UserDisabled is left for OnAfterRenderAsync to act on.
                try
                {
                    this.Navigator.NavigateTo("disabled", false, false);
                }
                catch (Exception)
                {
                    // Getting navigation can not be called outside of a Blazor dispatch context, when calling from ValdetorApplicationState
                    // this is expected. Usually happens when running the application through the debugging web-server.
                }
            }
        }

        public bool CheckIfIsolatedViewerPage()
        {
            Uri page = this.Navigator.ToAbsoluteUri(this.Navigator.Uri);

            if (page.PathAndQuery.StartsWith("/viewer", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // If we are on the editor-preview page we need to also use isolated viewer. Only intended to be used from the valdetor designer.
            return page.PathAndQuery.StartsWith("/editor-preview", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Check if the current page is the main apps home page (/applications)
        /// This is a distinct landing page separate from the apploading route used for screen refresh
        /// </summary>
        /// <returns>True if on the applications landing page, false otherwise</returns>
        public bool CheckIfAppsHomePage()
        {
            var page = this.Navigator.ToAbsoluteUri(this.Navigator.Uri).PathAndQuery;

            // Match /applications exactly, or /applications followed by query/path
            if (page.StartsWith("/applications", StringComparison.OrdinalIgnoreCase))
            {
                // Check if it's exactly /applications or has query parameters after it
                if (page.Length == "/applications".Length)
                {
                    return true;
                }
                else
                {
                    var charAfter = page["/applications".Length];
                    if (charAfter == '/' || charAfter == '?')
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Check if we are on an app page
        /// </summary>
        /// <returns></returns>
        public bool CheckIfAppPage()
        {
            Uri page = this.Navigator.ToAbsoluteUri(this.Navigator.Uri);
            var pathAndQuerry = page.PathAndQuery;

            // /app routes (custom dashboard view)
            if (pathAndQuerry.StartsWith("/app", StringComparison.OrdinalIgnoreCase))
            {
                // Same whole-segment rule as for "/applications": "/app" matches but "/apps" and
                // "/applications" do not.
                if (pathAndQuerry.Length == "/app".Length)
                {
                    return true;
                }
                else
                {
                    var charAfter = pathAndQuerry["/app".Length];
                    if (charAfter == '/' || charAfter == '?')
                    {
                        return true;
                    }
                }
            }

            // appMode=true parameter (StudioNavMenu hidden, still in app context)
            var queryParams = QueryHelpers.ParseQuery(page.Query);
            // Any appMode value equal to "true", ignoring case, turns on app context, even on
            // non-/app routes.
            if (queryParams.TryGetValue("appMode", out var appModeValues))
            {
                foreach (var value in appModeValues)
                {
                    if (string.Equals(value, "true", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Checks if the URL contains the allowAnonymous parameter set to true.
        /// This parameter is used on the reload page to preserve the context before redirecting.
        /// </summary>
        /// <returns>True if allowAnonymous is present and true in the URL, false otherwise</returns>
        private bool CheckAllowAnonymousUrl()
        {
            var page = this.Navigator.ToAbsoluteUri(this.Navigator.Uri);

            if (page != null)
            {
                var query = QueryHelpers.ParseQuery(page.Query);

                // A missing or unparsable value counts as false.
                if (query.TryGetValue("allowAnonymous", out StringValues allowAnonymousValues) &&
                    bool.TryParse(allowAnonymousValues, out var allowAnonymousValue))
                {
                    return allowAnonymousValue;
                }
            }

            return false;
        }

        private ValueTask OnLocationChanging(LocationChangingContext context)
        {
            var fullLocation = context.TargetLocation;

            // Handle both absolute and relative URIs
            if (!fullLocation.StartsWith(this.Navigator.BaseUri))
            {
                // If it's a relative URI, make it absolute
                fullLocation = this.Navigator.BaseUri + context.TargetLocation;
            }

            // Mode is derived from the target, not from the current URI, which here is still the
            // page being left.
            this.SetAppMode(context.TargetLocation);

            this.CurrentLocationURL = fullLocation;
            ArgumentNullException.ThrowIfNull(this.ValdetorSession);
            this.ValdetorSession.SetCurrentNavigationURL(this.CurrentLocationURL);

            this.ActionLogScoped.LogSimpleAction("Navigation", fullLocation, "Site");

            this.LogLoutUrl(fullLocation);

            return ValueTask.CompletedTask;
        }

        private void SetAppMode(string targetLocation)
        {
            var targetPath = this.Navigator.ToAbsoluteUri(targetLocation).AbsolutePath;
            // Any target containing "appmode" anywhere, ignoring case, switches app mode on.
            if (targetLocation.Contains("appmode", StringComparison.OrdinalIgnoreCase)
                || string.Equals(targetPath, "/app", StringComparison.OrdinalIgnoreCase)
                || targetPath.StartsWith("/app/", StringComparison.OrdinalIgnoreCase))
            {
                this.ValdetorAppMode = true;
            }
            else
            {
                this.ValdetorAppMode = false;
            }
        }

        private void LogLoutUrl(string location)
        {
            if (string.IsNullOrWhiteSpace(location))
            {
                return;
            }

            if (location.Contains("MicrosoftIdentity/Account/SignOut")
                || location.Contains("Account/SignOut"))
            {
                this.ActionLogScoped.LogSimpleAction("Logout", location, "User");
            }
        }

        /// <summary>
        /// Blazor framework method override. Invoked after the component has finished rendering and the DOM has been updated.
        /// </summary>
        /// <param name="firstRender">Flag to check if this is the first time the method is called.</param>
        /// <returns></returns>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                if (firstRender)
                {
                    if (this.TestPage())
                    {
                        return;
                    }

                    if (this.ReleaseNotesPage())
                    {
                        return;
                    }

                    // Register the location changing handler
                    this.registration = this.Navigator.RegisterLocationChangingHandler(OnLocationChanging);

                    string key = "ClientLatency";
                    LogContext.PushProperty(key, $"{LatencyTestResults?.Latency?.TotalMilliseconds} ms");

                    // Silence error in RDP mode
                    if (CyraNexStaticInfo.IsDesktop && JSRuntime != null) { await JSRuntime.InvokeVoidAsync("disableContextMenu"); }

                    // Added this here as well after server goes offline, can not access navigation.
                    if (this.UserDisabled)
                    {
                        this.Navigator.NavigateTo("disabled", false, false);
                        return;
                    }

                    if (this.CheckAllowAnonymousUrl())
                    {
                        return;
                    }

                    // Check if this is a shared link url
                    if (this.CheckIfSharedLinkURL())
                    {
                        return;
                    }

                    // Test if this is an isolated viewer page instance, and exit if it is.
                    if (this.CheckIfIsolatedViewerPage())
                    {
                        return;
                    }

                    var uri = this.Navigator.ToAbsoluteUri(this.Navigator.Uri);

                    if (uri != null)
                    {
                        if (uri.AbsolutePath.Equals("/migration", StringComparison.OrdinalIgnoreCase))
                        {
                            // Migration page needs to be loaded without tenant check.
                            return;
                        }
                    }

                    // This is more of a difficult role, we need to make sure we have tenants, if none were found we must send the user to a page telling them so.
                    // At this point we already check for a valid user (if one was not found we would log the user out, redirecting to the landing page for future authentication).
                    ArgumentNullException.ThrowIfNull(this.ApplicationStateContainer.UserTenants);
                    if (this.ApplicationStateContainer.UserTenants.Count == 0)
                    {
                        this.Navigator.NavigateTo("notenants", false, false);
                        return;
                    }
                    else
                    {

                        // App pages keep app mode and skip tenant auto-loading entirely.
                        if (this.CheckIfAppPage())
                        {
                            this.ValdetorAppMode = true;
                            return;
                        }

                        // Check for legacy app URLs and redirect to new routes - do not auto redirect we must allow the app users to stay in apps page.
                        if (this.CheckIfAppsHomePage())
                        {
                            return;
                        }

                        // Check the URL to see if the user has tried shared links
                        var aurl = CheckAndGenerateIfAnalysisUrl(this.Navigator.Uri);

                        if (!string.IsNullOrWhiteSpace(aurl))
                        {
                            this.Navigator.NavigateTo(aurl, false, false);
                            return;
                        }

                        // Check the URL to see if the user has tried a dashboard shared link
                        var durl = CheckAndGenerateIfDashboardUrl(this.Navigator.Uri);

                        if (!string.IsNullOrWhiteSpace(durl))
                        {
                            this.Navigator.NavigateTo(durl, false, false);
                            return;
                        }

                        // Don't do any redirection if user is already on tenant selection page, error page, or other system pages
                        if (uri != null)
                        {
                            if (uri.AbsolutePath.Equals("/selecttenant", StringComparison.OrdinalIgnoreCase))
                            {
                                this.Log.LogInformation($"User is on /selecttenant page - skipping auto-redirect to allow manual tenant selection");
                                return;
                            }

                            if (uri.AbsolutePath.Equals("/unauthorized", StringComparison.OrdinalIgnoreCase) ||
                                uri.AbsolutePath.Equals("/notenants", StringComparison.OrdinalIgnoreCase) ||
                                uri.AbsolutePath.Equals("/disabled", StringComparison.OrdinalIgnoreCase) ||
                                uri.AbsolutePath.Equals("/migration", StringComparison.OrdinalIgnoreCase) ||
                                uri.AbsolutePath.Equals("/bpmn", StringComparison.OrdinalIgnoreCase) ||
                                uri.AbsolutePath.StartsWith("/bpmn/", StringComparison.OrdinalIgnoreCase))
                            {
                                this.Log.LogInformation("User is on {Page} page - skipping tenant loading", uri.AbsolutePath);
                                return;
                            }

                            // Check if URL has context query parameters that should be preserved
                            var queryParams = System.Web.HttpUtility.ParseQueryString(uri.Query);
                            var hasProjectId = !string.IsNullOrEmpty(queryParams["projectId"]);
                            var hasTenantId = !string.IsNullOrEmpty(queryParams["tenantId"]);

                            if (hasProjectId || hasTenantId)
                            {
                                this.Log.LogInformation($"URL has context query params (projectId: {hasProjectId}, tenantId: {hasTenantId}) - skipping auto-redirect to allow page to load context");
                                return;
                            }
                        }

                        // Check for preselected tenant from SSO login
                        this.Log.LogInformation("DEBUG APPSTATE: Starting preselected tenant check");
                        var authState = await this.AuthenticationStateTask;
                        var user = authState?.User;
                        this.Log.LogInformation($"DEBUG APPSTATE: Auth state user identity: {user?.Identity?.Name ?? "null"}");

                        this.Log.LogInformation($"DEBUG APPSTATE: Total user claims: {user?.Claims?.Count() ?? 0}");
                        foreach (var claim in user?.Claims ?? Enumerable.Empty<Claim>())
                        {
                            this.Log.LogInformation($"DEBUG APPSTATE: Claim - Type: {claim.Type}");
                        }

                        var preselectedTenantClaim = user?.FindFirst("PreselectedTenant");
                        this.Log.LogInformation($"DEBUG APPSTATE: PreselectedTenant claim found: {preselectedTenantClaim != null}");

                        // A "PreselectedTenant" claim is matched by tenant name, ignoring case,
                        // and only against the user's own tenants. A name the user lacks access to
                        // falls through to the normal flow.
                        if (preselectedTenantClaim != null && !string.IsNullOrEmpty(preselectedTenantClaim.Value))
                        {
                            this.Log.LogInformation($"DEBUG APPSTATE: Found preselected tenant claim: {preselectedTenantClaim.Value}");
                            this.Log.LogInformation($"DEBUG APPSTATE: Available user tenants: {string.Join(", ", this.ApplicationStateContainer.UserTenants?.Select(t => t.Name) ?? new string[0])}");

                            // Check if the preselected tenant is available for this user
                            var selectedTenant = this.ApplicationStateContainer.UserTenants
                                .FirstOrDefault(t => t.Name.Equals(preselectedTenantClaim.Value, StringComparison.OrdinalIgnoreCase));

                            if (selectedTenant != null)
                            {
                                this.Log.LogInformation($"DEBUG APPSTATE: Auto-selecting preselected tenant: {selectedTenant.Name}");

                                // Remove the preselected tenant claim after using it to prevent reuse
                                try
                                {
                                    // Note: Claims are readonly, so we can't remove them directly
                                    // Instead, we'll log it and let it be cleared on next authentication
                                    this.Log.LogInformation($"Processed preselected tenant claim - should be cleaned up");
                                }
                                catch (Exception ex)
                                {
                                    this.Log.LogWarning(ex, "Could not remove preselected tenant claim, continuing anyway");
                                }

                                await this.LoadTenant(selectedTenant.TenantId);

                                // Google and mobile domain redirection are not necessary - allow normal tenant setup flow
                                // Desktop. 
                                // if the user email is the default desktop email have them fill out their intial details.
                                if (CyraNexStaticInfo.IsDesktop)
                                {
                                    // On desktop, the built-in default account is sent to setup
                                    // before reaching projects.
                                    if (string.Equals(this.ApplicationStateContainer.CurrentUser?.Emails, "desktopuser@desktop.example", StringComparison.OrdinalIgnoreCase))
                                    {
                                        this.Log.LogInformation("Desktop user has default email, redirecting to setup page");
                                        this.Navigator.NavigateTo("desktop/setup", false, false);
                                        return;
                                    }
                                }

                                this.Navigator.NavigateTo("projects", false, false);
                                return;
                            }
                            else
                            {
                                this.Log.LogWarning($"DEBUG APPSTATE: Preselected tenant '{preselectedTenantClaim.Value}' not found in user's available tenants or user lacks access");
                                // Continue with normal tenant selection flow
                            }
                        }
                        else
                        {
                            this.Log.LogInformation($"DEBUG APPSTATE: No preselected tenant claim found, proceeding with normal tenant selection");
                        }

                        this.Log.LogInformation($"DEBUG APPSTATE: User has {this.ApplicationStateContainer.UserTenants?.Count ?? 0} available tenants");

                        // Exactly one tenant loads it automatically; more than one goes to tenant
                        // selection. The zero case was already sent to "notenants".
                        if (this.ApplicationStateContainer.UserTenants.Count == 1)
                        {
                            // User only has one tenant, so load automatically and navigate to projects page.
                            var tenant = this.ApplicationStateContainer.UserTenants.First();
                            await this.LoadTenant(tenant.TenantId);
                            // Google and mobile domain redirection are not necessary - allow normal tenant setup flow
                            // Desktop.
                            // if the user email is the default desktop email have them fill out their intial details.
                            if (CyraNexStaticInfo.IsDesktop)
                            {
                                if (string.Equals(this.ApplicationStateContainer.CurrentUser?.Emails, "desktopuser@desktop.example", StringComparison.OrdinalIgnoreCase))
                                {
                                    this.Log.LogInformation("Desktop user has default email, redirecting to setup page");
                                    this.Navigator.NavigateTo("desktop/setup", false, false);
                                    return;
                                }
                            }
                            this.Navigator.NavigateTo("projects", false, false);
                        }
                        else
                        {
                            // User has multiple tenants, so navigate to select tenant page.
                            this.Navigator.NavigateTo("selecttenant", false, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError("Unknown error...", ex);
            }
        }

        /// <summary>
        /// Check the url to see if a dashboard share url has been provided by a user.
        /// </summary>
        /// <param name="uri">The current user url</param>
        /// <returns>Return the dashboard page link or empty if nothing was generated</returns>
        private string CheckAndGenerateIfDashboardUrl(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri)) { return string.Empty; }
            if (!Uri.TryCreate(uri, UriKind.Absolute, out var parsedUri)) { return string.Empty; }

            if (!parsedUri.PathAndQuery.ToLowerInvariant().StartsWith("/dashboards/")) { return string.Empty; }

            // Segments of "/dashboards/{id}" are "/", "dashboards/", "{id}". Index 2 is the id,
            // and Guid.TryParse fails if a trailing slash remains.
            if (parsedUri.Segments.Length <= 2 || string.IsNullOrWhiteSpace(parsedUri.Segments[2])) { return string.Empty; }

            if (!Guid.TryParse(parsedUri.Segments[2], out var dashboardId)) { return string.Empty; }

            var tenant = DbService.Database.Tenants.FindTenantByDashboard(dashboardId);
            if (tenant == null) { return string.Empty; }

            var tenantUrlForm = new Dictionary<string, string>
            {
                { "dashboardId", dashboardId.ToString() },
                { "tenantId", tenant.TenantId.ToString() }
            };

            return TinyUrlGenerator.GenerateInternalLink(this.Navigator.BaseUri, "dashboard", ETinyUrlSourceType.Internal, tenantUrlForm);
        }

        /// <summary>
        /// Check the url to see if a analysis shared by a user.
        /// </summary>
        /// <param name="uri">The current user url</param>
        /// <returns>Return an analysis page link or empty if nothing was generated</returns>
        private string CheckAndGenerateIfAnalysisUrl(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri)) { return string.Empty; }
            if (!Uri.TryCreate(uri, UriKind.Absolute, out var parsedUri)) { return string.Empty; }

            var urlMinusDomain = parsedUri.PathAndQuery.ToLowerInvariant();

            if (!urlMinusDomain.StartsWith("/analysis/") && !urlMinusDomain.StartsWith("/notebook/")) { return string.Empty; }

            // Index 2 is the id segment for both "/analysis/" and "/notebook/" links; a block link keeps a slash after it.
            if (parsedUri.Segments.Length <= 2 || string.IsNullOrWhiteSpace(parsedUri.Segments[2])) { return string.Empty; }

            if (!Guid.TryParse(parsedUri.Segments[2].TrimEnd('/'), out var analysisId)) { return string.Empty; }

            var tenant = DbService.Database.Tenants.FindTenantByAnalysis(analysisId);

            if (tenant == null) { return string.Empty; }

            var tenantUrlForm = new Dictionary<string, string>
            {
                { "analysisId", analysisId.ToString() },
                { "tenantId", tenant.TenantId.ToString() }
            };

            return TinyUrlGenerator.GenerateInternalLink(this.Navigator.BaseUri, "analysis", ETinyUrlSourceType.Internal, tenantUrlForm);
        }

        private bool DisableInitialNavigation()
        {
            var page = this.Navigator.ToAbsoluteUri(this.Navigator.Uri);
            var pathAndQuery = page.PathAndQuery;

            var queryParams = QueryHelpers.ParseQuery(page.Query);
            if (queryParams.TryGetValue("debugMode", out StringValues debugModeValues))
            {
                foreach (var value in debugModeValues)
                {
                    if (string.Equals(value, "true", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the user role in the container and ApplicationState controller. Users all go to the applications page
        /// </summary>
        /// <returns></returns>
        public async Task<bool> RedirectUser()
        {
            var page = this.Navigator.ToAbsoluteUri(this.Navigator.Uri);
            var pathAndQuery = page.PathAndQuery;

            // Migration routes should be accessible without tenant context
            if (pathAndQuery.StartsWith("/mdd", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // Redirect users with the basic user role to the applications page
            if (this.HasUser() && this.GetCurrentRole().IsCurrentRole((ValdetorRole)"USER"))
            {
                // Check if user has project permissions
                if (this.DbService.Database.ProjectPermissions.UserHasProjectPermissions(this.GetCurrentUserId()))
                {
                    // User has direct project permissions, redirect to applications page
                    this.Navigator.NavigateTo("apploading?appMode=true");
                    if (OnRefreshLayout != null)
                    {
                        await OnRefreshLayout.Invoke();
                    }
                    await Task.Delay(100);
                    await this.InvokeAsync(this.StateHasChanged);

                    this.Navigator.NavigateTo("applications");
                    return true;
                }
                else
                {
                    // User has no project permissions, check app permissions
                    var appPermissions = this.DbService.Database.AppPermissions.GetUserPermissions(this.GetCurrentUserId());
                    if (appPermissions != null && appPermissions.Length > 0)
                    {
                        // A single app permission opens that app directly; several, or none, land
                        // on the applications page.
                        if (appPermissions.Length == 1)
                        {
                            // If there is only one app associated to user navigate user to app.
                            var appPermission = appPermissions.First();
                            await NavigateToApp(appPermission.AppId);
                            return true;
                        }
                        else
                        {
                            // If user has app permissions, navigate to applications page
                            this.Navigator.NavigateTo("applications");
                            return true;
                        }
                    }
                    else
                    {
                        // If no apps or projects were found, send the user to the applications page.
                        this.Navigator.NavigateTo("applications");
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Navigate user to selected applciation
        /// </summary>
        /// <param name="appId"></param>
        /// <returns></returns>
        public async Task NavigateToApp(Guid appId)
        {
            // Instead of navigating directly to the app, go through apploading route
            // This ensures the app shell is properly reset and DashboardPage.razor can detect the route properly
            this.Navigator.NavigateTo("apploading?appMode=true");

            // Also trigger the layout refresh as a backup
            if (OnRefreshLayout != null)
            {
                await OnRefreshLayout.Invoke();
            }

            await Task.Delay(100);
            await this.InvokeAsync(this.StateHasChanged);

            // Finally navigate to the actual app
            this.Navigator.NavigateTo($"app?appId={appId}");
        }

        /// <summary>
        /// Load the tenant data stored in the database. This function does not initialize the tenant database used
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="disableThemeLoad">Setting to determine if the them load is executed for the tenant</param>
        /// <returns></returns>
        public async Task LoadTenant(Guid tenantId, bool disableThemeLoad = false)
        {
            ArgumentNullException.ThrowIfNull(tenantId);
            ArgumentNullException.ThrowIfNull(this.ValdetorSession);
            ArgumentNullException.ThrowIfNull(this.DbService.Database.Permissions);
            ArgumentNullException.ThrowIfNull(this.ApplicationStateContainer);

            // The tenant must be in the user's permitted tenant list, so a tenant id outside it
            // throws here.
            var tenant = this.DbService.Database.Permissions.TenantList.FirstOrDefault(x => x.TenantId == tenantId);
            ArgumentNullException.ThrowIfNull(tenant);

            //try and check if the storage for this tenat is initialized.
            var blobStorage = ValdetorStorageHelper.GetTenantStorage();
            blobStorage.ContainerExists($"{tenant.Name}");

            this.ApplicationStateContainer.SetTenant(tenant);
            this.DbService.Database.Tenants.SetLastTenantAccess(this.GetCurrentUserId(), tenant.TenantId);
            this.LogoUrl = this.ServerSettingsHelper.GetApplicationLogo(tenant.Name);
            this.ValdetorSession.SetTenantInformation(this.GetCurrentTenantId(), this.GetCurrentTenantName(), this.GetCurrentTenantDisplayName());

            this.MaxAllowedCasesFromDatabase = tenant.MaxCases;
            // The project is cleared on every tenant load, so a project from one tenant is never
            // kept under another.
            this.ApplicationStateContainer.ClearProject();
            await this.SetApplicationTimeout(tenant);

            this.SessionBus.Publish(new UpdateValdetorHeaderEvent());
            this.SessionBus.Publish(new TenantLoadedEvent { CurrentTenant = tenant });

            if (!disableThemeLoad)
            {
                await this.LoadTenantColors();
            }

            //clean the temp directory for the tenat.
            string tempDir = TenantStorageDirectory.GetTenantTempDirectory(tenant.Name);
            if (Directory.Exists(tempDir))
            {
                // Only temp files older than one day are removed.
                FileHelper.CleanupFolderSafely(tempDir, DateTime.Now.AddDays(-1));
            }
        }

        /// <summary>
        /// Attempts to load the project from the TenantCache (fast path when project is already loaded).
        /// Use this method when navigating to a project page where the project might already be cached.
        /// Falls back to full LoadProject() if project is not in cache.
        /// </summary>
        /// <param name="projectId">The project ID to load</param>
        /// <returns>True if project was loaded from cache, false if full load is required</returns>
        public async Task<bool> TryLoadProjectFromCache(Guid projectId)
        {
            // The fast path needs both a cached project and its database row. If the row is
            // missing the method returns false even when the project is cached.
            var cachedProject = TenantCache.ValdetorCache.GetProjectIfLoaded(projectId);
            if (cachedProject != null)
            {
                // Get the tblProject to ensure tenant is set correctly
                var tblProject = this.DbService.Database.Projects.GetById(projectId);
                if (tblProject != null)
                {
                    // Ensure tenant is loaded (usually already set from login)
                    if (this.ApplicationStateContainer?.CurrentTenant?.TenantId != tblProject.TenantId)
                    {
                        await this.LoadTenant(tblProject.TenantId, disableThemeLoad: false);
                    }

                    // Set the cached project directly - no rehydration needed!
                    this.ApplicationStateContainer.SetProject(cachedProject);

                    // Notify AI Teammate that loading is complete
                    this.SessionBus.Publish(new ProjectLoadingStateChangedEvent { IsLoading = false });

                    this.Log.LogInformation($"[FAST PATH] Project loaded from cache: {projectId} ({tblProject.Name})");
                    return true;
                }
            }

            this.Log.LogInformation($"[FAST PATH] Project not in cache, full load required: {projectId}");
            return false;
        }

        /// <summary>
        /// Load the project specific data, load the project structure from disk, tenant is not re-loaded.
        /// </summary>
        /// <returns></returns>
        private List<FailedInvestigation> _failedInvestigations = new();
        private bool _showFailedInvestigationsDialog = false;

        private async Task LoadProject(Guid projectId, bool disableThemeLoad = false)
        {
            ArgumentNullException.ThrowIfNull(projectId);
            ArgumentNullException.ThrowIfNull(this.ApplicationStateContainer);

            // Close any open analysis view before switching projects
            this.SessionBus.Publish(new AnalysisSelectedEvent(null));

            var stopwatch = new Stopwatch();
            stopwatch.Start();

            // Create reporter that publishes events to update overlay - 7 steps total
            PublishLoadStatus("Opening project", 1, 7);
            PublishLoadStatus("Loading your project", 2, 7);
            PublishLoadStatus("Building your workspace", 3, 7);
            var progressReporter = new ProjectLoadProgressReporter(this.SessionBus, "Building your workspace", 3, 7);

            var failedInvestigations = await this.ApplicationStateContainer.LoadProject(projectId, progressReporter);

            Log.LogDebug($"Finished ApplicationStateContainer.LoadProject - {stopwatch.ElapsedMilliseconds} ms");

            ValdetorProject project = this.GetCurrentProject();

            // Skip base knowledge preload at project load - will be loaded on-demand when copilot is opened
            Log.LogInformation("Skipping base knowledge preload - will load on-demand when copilot is opened");

            // Show failed investigations dialog if any were found
            this._failedInvestigations = failedInvestigations;
            // An empty list leaves the dialog hidden. The markup also requires a non-empty list.
            if (failedInvestigations.Count > 0)
            {
                this._showFailedInvestigationsDialog = true;
                this.StateHasChanged();
            }

            ArgumentNullException.ThrowIfNull(this.ValdetorSession);
            // Step 5: Configure preferences
            PublishLoadStatus("Configuring preferences", 5, 7);

            this.ValdetorSession.SetCurrentProject(project.ProjectId, project.ProjectName);

            // Step 6: Finalize setup
            PublishLoadStatus("Finalizing setup", 6, 7);

            // Indicate the project has been loaded so other tabs or components can take action.
            this.SessionBus.Publish(new UpdateValdetorHeaderEvent());

            this.SendEntityGlobalLogSession("OpenProject", "Project",
                $"Project Id: {this.GetCurrentProjectId()} Tenant Name: {this.GetCurrentTenantDisplayName()}", null);

            if (!disableThemeLoad)
            {
                await LoadProjectColors(projectId);
            }

            // Step 7: Ready - keep overlay visible with completion message
            PublishLoadStatus("Ready to go!", 7, 7);
            // Holds the "Ready" state for 1.5 seconds before clearing the loading flag, so the
            // message stays visible.
            await Task.Delay(1500); // Show success state briefly

            // Notify AI Teammate that loading is complete
            this.SessionBus.Publish(new ProjectLoadingStateChangedEvent { IsLoading = false });
        }

        private void CloseFailedInvestigationsDialog()
        {
            this._showFailedInvestigationsDialog = false;
            this.StateHasChanged();
        }

        private async Task OnInvestigationsDeleted()
        {
            this._showFailedInvestigationsDialog = false;
            // Just close the dialog - no app-wide reload happens, user keeps their current view
            this.StateHasChanged();
            this.MessageService.ShowSuccess("Corrupted investigations deleted. Please reload the project to see the changes.");
        }

        /// <summary>
        /// Method to reset the application colors for start up. Used when loading the login.razor page to ensure the color profile is default
        /// </summary>
        public async Task LoadServerColors()
        {
            // Load colors initially, in the event none were set return the default colors, so we can return them back to default after login theme loaded.
            var colors = ServerSettingsHelper.GetApplicationColorsSetting();

            if (colors != null)
            {
                ApplicationTheme.UpdateApplicationColorList(colors);
                LogColorChanges("Server", colors);
            }
            else
            {
                ApplicationTheme.LoadDefaultApplicationColors();
                LogColorChanges("Server Default", ApplicationTheme.GetApplicationColors());
            }

            // Load Chart Colors
            var chartColors = ServerSettingsHelper.GetChartColorsSetting();
            if (chartColors != null)
            {
                ApplicationTheme.SetChartColors(chartColors.ToList());
                LogChartColorChanges("Server", chartColors);
            }
            else
            {
                ApplicationTheme.LoadDefaultChartColors();
                LogChartColorChanges("Server Default", ApplicationTheme.GetDefaultChartColors());
            }

            await RefreshApplicationTheme();
        }

        /// <summary>
        /// Method to load the tenant custom colors. Theme load only will be processed if these colors do not exist.
        /// </summary>
        public async Task LoadTenantColors()
        {
            if (!this.HasTenant())
            {
                return;
            }

            // Colour fallback order: tenant, then server, then built-in defaults. Chart colours
            // follow the same order separately.
            var colors = await TenantSettingsHelper.LoadApplicationColorsSettingAsync(GetCurrentTenantId());
            if (colors == null)
            {
                colors = ServerSettingsHelper.GetApplicationColorsSetting();
            }

            if (colors != null)
            {
                ApplicationTheme.UpdateApplicationColorList(colors);
            }
            else
            {
                ApplicationTheme.LoadDefaultApplicationColors();
            }
            LogColorChanges("Tenant", colors);

            // Load tenant chart colors or fall back to server default
            var chartColors = await TenantSettingsHelper.LoadChartColorsSetting(GetCurrentTenantId());
            if (chartColors == null)
            {
                chartColors = ServerSettingsHelper.GetChartColorsSetting();
            }

            if (chartColors != null)
            {
                ApplicationTheme.SetChartColors(chartColors.ToList());
            }
            else
            {
                ApplicationTheme.LoadDefaultChartColors();
            }
            
            LogChartColorChanges("Tenant", chartColors);

            await RefreshApplicationTheme();
        }

        /// <summary>
        /// Method to load the project custom colors. Theme load only will be processed if these colors do not exist.
        /// </summary>
        public async Task LoadProjectColors(Guid projectId)
        {
            // Project colours are per user and fall back to tenant, then server, then defaults.
            var colors = ProjectSettingsHelper.LoadApplicationColorsSetting(projectId, GetCurrentUserId());
            if (colors == null)
            {
                colors = await TenantSettingsHelper.LoadApplicationColorsSettingAsync(GetCurrentTenantId());
                if (colors == null)
                {
                    colors = ServerSettingsHelper.GetApplicationColorsSetting();
                }
            }

            if (colors != null)
            {
                ApplicationTheme.UpdateApplicationColorList(colors);
            }
            else
            {
                ApplicationTheme.LoadDefaultApplicationColors();
            }

            LogColorChanges("Project", colors);

            // Load project chart colors or fall back to tenant or server default
            var chartColors = ProjectSettingsHelper.LoadChartColorsSetting(projectId, GetCurrentUserId());
            if (chartColors == null)
            {
                chartColors = await TenantSettingsHelper.LoadChartColorsSetting(GetCurrentTenantId());
                if (chartColors == null)
                {
                    chartColors = ServerSettingsHelper.GetChartColorsSetting();
                }
            }

            if (chartColors != null)
            {
                ApplicationTheme.SetChartColors(chartColors.ToList());
            }
            else
            {
                ApplicationTheme.LoadDefaultChartColors();
            }

            LogChartColorChanges("Project", chartColors);

            await RefreshApplicationTheme();
        }


        /// <summary>
        /// Checks if the current URI is a shared link
        /// </summary>
        /// <returns></returns>
        public bool CheckIfSharedLinkURL()
        {
            string[] pageSegments = this.Navigator.ToAbsoluteUri(this.Navigator.Uri).Segments;
            if (pageSegments != null)
            {
                if (pageSegments.Length > 1)
                {
                    var page = pageSegments[1];
                    // Segment 1 includes its trailing slash, so StartsWith matches "share/" and
                    // "navigate/" as well as any longer name with those prefixes.
                    if (page.StartsWith("share") || page.StartsWith("navigate"))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Delete the dashboard from the project. This does not save the project file, you can use the save project function to commit the project change.
        /// </summary>
        /// <param name="dashboard"></param>
        public async Task DeleteDashboard(ValdetorDashboard dashboard)
        {
            // The dashboard id is read with a null-conditional operator because the argument is
            // only null-checked inside the try, after logging starts.
            var actionItems = this.ActionLogScoped.StartLogAction("Delete", "DeleteDashboard", "Dashboard", dashboard?.DashboardId);
            try
            {
                ArgumentNullException.ThrowIfNull(dashboard);

                var project = this.GetCurrentProject();

                // Panels are removed from the in-memory dashboard and then all of its panels are
                // deleted in the database before the dashboard row. The database enforces that
                // order through the panel foreign key.
                foreach (var panel in dashboard.DashboardPanels)
                {
                    dashboard.RemoveDashboardPanel(panel.Id);
                }

                await this.DbService.Database.DashboardPanels.DeleteAllInDashboard(dashboard.DashboardId);

                this.DbService.Database.Dashboards.Delete(project.ProjectId, dashboard.DashboardId);
                // Notebook dashboards are not in the project's dashboard list, so only regular
                // dashboards are removed from it.
                if (!dashboard.IsNotebookDashboard)
                {
                    project.DeleteDashboard(dashboard.DashboardId);
                }

                this.SendEntityGlobalLogSession("DeleteDashboard", "Dashboard", $"DashboardName: {dashboard.Name} DashboardId: {dashboard.DashboardId}", null);

                ArgumentNullException.ThrowIfNull(this.ThumbnailService);
                this.ThumbnailService.DeleteDashboardThumbnail(dashboard.DashboardId, this.GetCurrentTenantName(), "-400");
                this.ActionLogScoped?.OutcomeSuccess(actionItems);
            }
            catch(Exception ex)
            {
                this.ActionLogScoped.OutcomeError(actionItems, ex);
                this.MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Adds a new investigation to the investigation list in the shared project.
        /// </summary>
        /// <param name="investigation"></param>
        /// <returns></returns>
        internal async Task<ValdetorInvestigation> AddInvestigation(ValdetorInvestigation investigation, TblDataset dataset, Guid? investigationFolderId = null)
        {
            try
            {
                var project = GetCurrentProject();
                var tenant = GetCurrentTenant();

                // Validate the investigation name
                if (project.DoesNameExist(investigation.Name))
                {
                    // Duplicate names are rejected before any ordering or saving, so nothing is
                    // written for a rejected name.
                    throw new ArgumentException("The investigation with name: " + investigation.Name + " already exists");
                }

                var investigationIO = new InvestigationIO(project.ProjectId, this.DbService.Database);

                var log = await ValdetorCache.GetOrLoadLogAsync(dataset.DatasetId);

                investigation.CreatedByUserId = GetCurrentUserId();

                var investigationOrders = project.Investigations.Select(x => x.InvestigationOrder).ToList();
                if (SuperListOrdering.ShouldListBeReset(investigationOrders))
                {
                    investigationOrders = SuperListOrdering.CreateListItems(investigationOrders.Count).ToList();
                    for (int i = 0; i < project.Investigations.Count(); i++)
                    {
                        project.Investigations[i].InvestigationOrder = investigationOrders[i];
                        investigationIO.SaveInvestigation(project.ProjectId, project.Investigations[i]);
                    }
                }

                // Order is recomputed from the project's current list, so after a reset it follows
                // the renumbered values rather than the stale list held in investigationOrders.
                investigation.InvestigationOrder =
                    SuperListOrdering.AddLast(project.Investigations.Select(x => x.InvestigationOrder).ToList());
                project.AddInvestigation(investigation);
                investigationIO.SaveInvestigation(project.ProjectId, investigation, investigationFolderId);

                return investigation;
            }
            catch (Exception ex)
            {
                // The error is shown and also rethrown, so callers must handle it too.
                this.MessageService.ShowError(ex);
                throw;
            }
        }

        /// <summary>
        /// Adds a new empty investigation to the shared project. This function should be extended for different table types.
        /// </summary>
        /// <param name="datasetName"></param>
        /// <param name="investigationName"></param>
        /// <returns></returns>
        internal async Task<ValdetorInvestigation> AddInvestigation(string datasetName, string investigationName, string investigationDescription, bool isValdetorOnly, bool isUsedForOperationCenter, Guid? investigationFolderId = null)
        {
            try
            {
                var project = GetCurrentProject();
                var tenant = GetCurrentTenant();

                // Validate the investigation name
                if (project.DoesNameExist(investigationName))
                {
                    throw new ArgumentException("The investigation with name: " + investigationName + " already exists");
                }

                var dataset = this.DbService.Database.Datasets.FindByName(project.ProjectId, datasetName);
                ArgumentNullException.ThrowIfNull(dataset);

                ArgumentNullException.ThrowIfNull(this.ApplicationStateContainer.CurrentTenant);

                var investigationIO = new InvestigationIO(project.ProjectId, this.DbService.Database);
                var log = await ValdetorCache.GetOrLoadLogAsync(dataset);

                var investigation = new ValdetorInvestigation(investigationName, log)
                {
                    Description = investigationDescription,
                    DatasetId = dataset.DatasetId,
                    CreatedByUserId = GetCurrentUserId(),
                    IsUsedForOperationCenter = isUsedForOperationCenter
                };

                var investigationOrders = project.Investigations.Select(x => x.InvestigationOrder).ToList();
                if (SuperListOrdering.ShouldListBeReset(investigationOrders))
                {
                    // CreateListItems is called with the current count, so the new list has
                    // exactly one value per existing investigation. This keeps
                    // investigationOrders[index] in range.
                    investigationOrders = SuperListOrdering.CreateListItems(investigationOrders.Count).ToList();
                    foreach (var i in project.Investigations)
                    {
                        // Array.IndexOf relies on Investigations being an array. It maps each item
                        // back to its position so it receives the matching renumbered order.
                        var index = Array.IndexOf(project.Investigations, i);
                        i.InvestigationOrder = investigationOrders[index];
                        investigationIO.SaveInvestigation(project.ProjectId, i);
                    }
                }

                investigation.InvestigationOrder = SuperListOrdering.AddLast(project.Investigations.Select(x => x.InvestigationOrder).ToList());

                project.AddInvestigation(investigation);
                investigationIO.SaveInvestigation(project.ProjectId, investigation, investigationFolderId);

                return investigation;
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError(ex);
                throw;
            }
        }

        /// <summary>
        /// Reloads a project using load progress
        /// </summary>
        /// <returns></returns>
        public async Task ReloadCurrentProject()
        {
            var project = this.GetCurrentProject();
            await LoadProjectWithProgress(project.ProjectId);
        }

        /// <summary>
        /// Loads all entity groups from the database
        /// </summary>
        /// <returns></returns>
        public List<TblEntityGroup> GetAllEntityGroups()
        {
            this.EntityGroups = new List<TblEntityGroup>();
            this.EntityGroups = this.DbService.Database.EntityGroups.GetAllGroups();
            return this.EntityGroups;
        }

        /// <summary>
        /// Loads the groups the passed user belongs to
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public List<TblGroup> GetUserGroups(Guid userId)
        {
            this.UserGroups = new List<TblGroup>();
            this.UserGroups = this.DbService.Database.Groups.GetUserGroups(userId).ToList();
            return this.UserGroups;
        }

        /// <summary>
        /// Checks if the passed user is a member of the passed group
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public bool IsUserInGroup(Guid groupId, Guid userId)
        {
            if (this.UserGroups != null)
            {
                var group = this.UserGroups.FirstOrDefault(x => x.GroupId == groupId);
                if (group == null)
                {
                    group = this.DbService.Database.Groups.GetGroup(groupId);
                }

                return group.TblGroupUsers.Any(x => x.UserId == userId);
            }

            return false;
        }

        /// <summary>
        /// Links an entity to a group, returns the existing link if there is one
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="entityId"></param>
        /// <param name="entityType"></param>
        /// <returns></returns>
        public TblEntityGroup AddEntityGroup(Guid groupId, Guid entityId, EEntityType entityType)
        {
            // Adding an existing group link returns the current link instead of creating a
            // duplicate.
            var existingGroup = this.GetEntityGroup(groupId, entityId);
            if (existingGroup != null)
            {
                return existingGroup;
            }

            var newGroup = this.DbService.Database.EntityGroups.Add(groupId, entityId, (int)entityType);
            ArgumentNullException.ThrowIfNull(newGroup);

            this.EntityGroups ??= new List<TblEntityGroup>();
            this.EntityGroups.Add(newGroup);
            return newGroup;
        }

        /// <summary>
        /// Removes the link between an entity and a group
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="entityId"></param>
        /// <returns></returns>
        public bool RemoveEntityGroup(Guid groupId, Guid entityId)
        {
            // The cached list is changed only after the database removal succeeds.
            var entityGroup = this.GetEntityGroup(groupId, entityId);
            if (entityGroup != null && this.DbService.Database.EntityGroups.Remove(groupId, entityId))
            {
                return this.EntityGroups?.Remove(entityGroup) ?? false;
            }

            return false;
        }

        /// <summary>
        /// Gets the link between an entity and a group from the loaded list or the database
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="entityId"></param>
        /// <returns></returns>
        public TblEntityGroup GetEntityGroup(Guid groupId, Guid entityId)
        {
            if (this.EntityGroups != null)
            {
                var entityGroup = this.EntityGroups.FirstOrDefault(e => e.GroupId == groupId && e.EntityId == entityId);
                if (entityGroup != null)
                {
                    return entityGroup;
                }
            }

            return this.DbService.Database.EntityGroups.GetGroup(groupId, entityId);
        }

        /// <summary>
        /// Deletes the investigation from the project, including the linked recommendations and thumbnails.
        /// </summary>
        /// <param name="investigationId"></param>
        /// <returns></returns>
        internal async Task DeleteInvestigation(Guid investigationId)
        {
            var actionItems = this.ActionLogScoped.StartLogAction("Delete", "DeleteInvestigation", "Investigation", investigationId);
            try
            {
                var project = GetCurrentProject();
                // The database row is deleted first. The in-memory investigation is looked up
                // afterwards, so an unknown id throws here only after the database delete has
                // already run.
                await this.DbService.Database.Investigations.DeleteAsync(project.ProjectId, investigationId);

                var investigation = project.Investigations.FirstOrDefault(i => i.InvestigationId == investigationId);
                ArgumentNullException.ThrowIfNull(investigation);

                foreach (var notebook in investigation.NotebookList)
                {
                    // If the notebook is the currently loaded notebook, reset it to none.
                    if (this.CurrentAnalysisID == notebook.NotebookId)
                    {
                        this.CurrentAnalysisID = null;
                        this.SessionBus.Publish(new AnalysisSelectedEvent(null));
                    }

                    // The same read-then-delete order as in DeleteNotebook: the link list must be
                    // captured before the links are removed so orphaned recommendations can be
                    // detected.
                    var entityLinks = await this.DbService.Database.EntityLinks.GetAllLinkedEntitiesByTargetIdAsync(notebook.NotebookId);
                    await this.DbService.Database.EntityLinks.DeleteAllLinkedEntitiesByTargetIdAsync(notebook.NotebookId);

                    foreach (var entityLink in entityLinks)
                    {
                        if (entityLink.SourceEntityType == "Recommendation")
                        {
                            var entityLinksToSource = await this.DbService.Database.EntityLinks.GetAllLinkedEntitiesBySourceIdAsync(entityLink.SourceObjectId);
                            // A count of zero means no remaining link points at the recommendation
                            // after this notebook's links were removed.
                            if (entityLinksToSource.Count == 0)
                            {
                                await this.DbService.Database.Recommendations.DeleteRecommendationByIdAsync(entityLink.SourceObjectId);
                            }
                        }
                    }
                }

                project.DeleteInvestigation(investigation.InvestigationId);

                ArgumentNullException.ThrowIfNull(this.ThumbnailService);
                await this.ThumbnailService.DeleteInvestigationThumbnails(investigation.InvestigationId, this.GetCurrentTenantName());
                this.ActionLogScoped.OutcomeSuccess(actionItems);
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError(ex);
                this.ActionLogScoped.OutcomeError(actionItems, ex);
            }
        }

        /// <summary>
        /// Method to refresh activity info list after testing mode is turned OFF.
        /// </summary>
        /// <param name="datasetId"></param>
        /// <returns></returns>
        internal async Task RefreshActivityInfoList(Guid datasetId)
        {
            try
            {
                var project = GetCurrentProject();
                var tenant = GetCurrentTenant();

                var dataset = this.DbService.Database.Datasets.Find(project.ProjectId, datasetId);

                var log = await ValdetorCache.GetOrLoadLogAsync(dataset.DatasetId);
                ArgumentNullException.ThrowIfNull(log);
                log.TopUpActivityInfoList();
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// This method changes the dataset used by an investigation. the dataset list is cleared.
        /// </summary>
        /// <param name="datasetName"></param>
        /// <param name="investigation"></param>
        internal async void ChangeDataset(string datasetName, ValdetorInvestigation investigation)
        {
            var actionItems = this.ActionLogScoped.StartLogAction("Edit", "ChangeDataset", "Investigation", investigation.InvestigationId, "", null, "");
            try
            {
                var project = GetCurrentProject();

                var dataset = this.DbService.Database.Datasets.FindByName(project.ProjectId, datasetName);
                ArgumentNullException.ThrowIfNull(dataset);
                investigation.DatasetId = dataset.DatasetId;

                SaveInvestigation(investigation);
                await TenantCache.ValdetorCache.ReloadProject(GetCurrentUserId(), GetCurrentRoleName(), project.ProjectId);

                this.ActionLogScoped.OutcomeSuccess(actionItems);
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError(ex);
                this.ActionLogScoped.OutcomeError(actionItems, ex);
            }
        }

        /// <summary>
        /// Saves the passed notebook to the project sub folder.
        /// </summary>
        /// <param name="notebook"></param>
        public void SaveNotebook(ValdetorNotebook notebook)
        {
            var actionItems = this.ActionLogScoped.StartLogAction("Save", "AppState.SaveNotebook", "Notebook", notebook.NotebookId, notebook.Name);
            try
            {
                notebook.ModifiedByUserDisplayName = GetCurrentUserDisplayName();
                notebook.ModifiedByUserId = GetCurrentUserId();
                new NotebookIO(GetCurrentProjectId(), this.DbService.Database).SaveNotebook(notebook);
                this.ActionLogScoped.OutcomeSuccess(actionItems);
            }
            catch (Exception ex)
            {
                this.MessageService?.ShowError(ex);
                this.ActionLogScoped.OutcomeError(actionItems, ex);
            }
        }

        /// <summary>
        /// deletes the passed notebook, including the session and project folder.
        /// <param name="notebook"></param>
        /// </summary>
        internal async Task DeleteNotebook(ValdetorNotebook notebook)
        {
            var actionItems = this.ActionLogScoped.StartLogAction("Delete", "DeleteNotebook", "Notebook", notebook.NotebookId, "", null, "");
            try
            {
                var notebookIO = new NotebookIO(GetCurrentProjectId(), this.DbService.Database);
                var project = GetCurrentProject();
                var investigation = project.FindInvestigationFromNotebook(notebook.NotebookId);

                ArgumentNullException.ThrowIfNull(investigation);

                project.RemoveNotebook(notebook.NotebookId);

                this.DbService.Database.Notebooks.Delete(notebook.NotebookId);

                // Id the notebook is also the project current loaded notebook being deleted, we will need to reset it to none otherwise we will get reference errors.
                if (this.CurrentAnalysisID == notebook.NotebookId)
                {
                    this.CurrentAnalysisID = null;
                    this.SessionBus.Publish(new AnalysisSelectedEvent(null));
                }

                // Delete panels before nulling out the dashboard references, while the object still holds dashboard keys
                await Task.WhenAll(notebook.DashboardBlocks.Select(block => this.DeleteDashboardBlockPanels(block.BlockId)));

                // Dashboards must be deleted AFTER their panels — DashboardPanel has a FK constraint pointing at Dashboard.DashboardId
                await this.DeleteDashboard(notebook.NotebookDashboard);

                // Links are read before they are deleted, so the source recommendations can still
                // be found afterwards.
                var entityLinks = await this.DbService.Database.EntityLinks.GetAllLinkedEntitiesByTargetIdAsync(notebook.NotebookId);
                await this.DbService.Database.EntityLinks.DeleteAllLinkedEntitiesByTargetIdAsync(notebook.NotebookId);

                foreach (var entityLink in entityLinks)
                {
                    // A recommendation is deleted only when no other entity still links to it. A
                    // recommendation shared with another notebook survives.
                    if (entityLink.SourceEntityType == EntityTypeEnum.Recommendation.ToString())
                    {
                        var entityLinksToSource = await this.DbService.Database.EntityLinks.GetAllLinkedEntitiesBySourceIdAsync(entityLink.SourceObjectId);
                        // This check runs after this notebook's links are gone, so an empty result
                        // means this notebook was the recommendation's last user.
                        if (!entityLinksToSource.Any())
                        {
                            await this.DbService.Database.Recommendations.DeleteRecommendationByIdAsync(entityLink.SourceObjectId);
                        }
                    }
                }

                //cascade - delete any appitems associated.

                var appItems = this.DbService.Database.MindizeApps.GetAppsItemsByEntityId(notebook.NotebookId);
                if (appItems.Any())
                {
                    foreach (var appItem in appItems)
                    {
                        await this.DbService.Database.MindizeApps.DeleteAppItemAsync(appItem.AppItemId);
                    }
                }

                var tenant = this.GetCurrentTenant();
                this.ThumbnailService.DeleteNotebookThumbnail(notebook, investigation, this.GetCurrentTenantName(), "-400");

                this.SendEntityGlobalLogSession("DeleteAnalysis", "Notebook",
                    $"AnalysisName: {notebook.Name} AnalysisId: {notebook.NotebookId}", null);
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError(ex);
                this.ActionLogScoped.OutcomeError(actionItems, ex);
            }
        }

        /// <summary>
        /// Delete all Panels from the notebook dashboard across all analyses linked to the block passed into this routine
        /// </summary>
        /// <param name="blockId"></param>
        /// <returns></returns>
        internal async Task DeleteDashboardBlockPanels(Guid blockId)
        {
            var actionItems = this.ActionLogScoped.StartLogAction("Delete", "DeleteDashboardBlockPanels", "DashboardPanel");
            try
            {
                var project = GetCurrentProject();
                var panelIO = new DashboardPanelIO(this.DbService.Database);
                // Collects panels fed by the block from both project dashboards and the notebook
                // dashboards of every notebook using the block. DistinctBy on panel id stops a
                // panel reachable by both routes from being deleted twice.
                var relatedPanels = project.Dashboards.SelectMany(dashboard => dashboard.DashboardPanels)
                    .Concat(project.GetAllNotebooksForBlocks(new[] { blockId })
                        .Where(notebook => notebook.NotebookDashboard?.DashboardPanels is not null)
                        .SelectMany(notebook => notebook.NotebookDashboard.DashboardPanels))
                    .Where(panel => panel.InputBlockId == blockId)
                    .DistinctBy(panel => panel.Id).ToList();

                // The lookup list for RemovePanelAsync must include notebook dashboards too.
                // Otherwise panels living on notebook dashboards would be skipped.
                var allDashboards = project.Dashboards.Concat(
                    project.GetAllNotebooksForBlocks(new[] { blockId })
                        .Where(notebook => notebook.NotebookDashboard is not null)
                        .Select(notebook => notebook.NotebookDashboard)
                ).ToList();

                await Task.WhenAll(relatedPanels.Select(panel => RemovePanelAsync(panel, allDashboards, panelIO)));
            }
            catch(Exception ex)
            {
                this.MessageService.ShowError(ex);
                this.ActionLogScoped.OutcomeError(actionItems, ex);
            }
        }

        private async Task RemovePanelAsync(DashboardPanelBase panel, List<ValdetorDashboard> allDashboards, DashboardPanelIO panelIO)
        {
            // A panel whose dashboard is not in the list is left untouched: it is neither removed
            // from memory nor deleted from the database.
            var dashboard = allDashboards.FirstOrDefault(d => d.DashboardId == panel.DashboardId);
            if (dashboard is not null)
            {
                dashboard.RemoveDashboardPanel(panel.Id);
                await panelIO.Delete(panel.Id);

                this.SessionBus.Publish(new RemoveDashboardPanelEvent
                {
                    PanelId = panel.Id,
                    DashboardId = panel.DashboardId
                });
            }
        }

        /// <summary>
        /// Saves the passed investigation, it's notebooks. Does not save the dashboards
        /// </summary>
        /// <param name="investigation"></param>
        internal void SaveInvestigation(ValdetorInvestigation investigation)
        {
            var actionItems = this.ActionLogScoped.StartLogAction("Save", "SaveInvestigation", "Investigation");
            try
            {
                var project = GetCurrentProject();
                var investigationIO = new InvestigationIO(project.ProjectId, this.DbService.Database);
                var user = GetCurrentUser();
                investigation.ModifiedByUserDisplayName = user.DisplayName;
                investigation.ModifiedByUserId = user.UserId;
                investigation.DateModified = DateTime.UtcNow;

                investigationIO.SaveInvestigation(project.ProjectId, investigation);

                ArgumentNullException.ThrowIfNull(investigation.MainNotebook);
                this.SaveNotebook(investigation.MainNotebook);
                actionItems.EntityId = investigation.InvestigationId;
                actionItems.EntityName = investigation.Name;
                this.ActionLogScoped.OutcomeSuccess(actionItems);
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError(ex);
                this.ActionLogScoped.OutcomeError(actionItems, ex);
            }
        }

        public void SaveDashboardAndPanels(ValdetorDashboard dashboard, bool isNotebookDashboard)
        {
            var actionItems = this.ActionLogScoped.StartLogAction("Save", "SaveDashboard", "Dashboard");
            try
            {
                var projectId = this.GetCurrentProjectId();
                new DashboardIO(projectId, this.DbService.Database).SaveDashboard(projectId, dashboard, this.GetCurrentUserId());

                if (dashboard.DashboardPanels != null)
                {
                    new DashboardPanelIO(this.DbService.Database).SaveDashboardPanels(dashboard);
                }

                if (!isNotebookDashboard)
                {
                    this.GetCurrentProject().AddDashboard(dashboard);
                }
                
                this.SessionBus.Publish(new UpdateValdetorHeaderEvent());

                this.ActionLogScoped.OutcomeSuccess(actionItems);
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError(ex);
                this.ActionLogScoped.OutcomeError(actionItems, ex);
            }
        }

        public async Task DeleteDashboardPanel(DashboardPanelBase panel, ValdetorDashboard dashboard)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(panel);
                ArgumentNullException.ThrowIfNull(dashboard);

                await new DashboardPanelIO(this.DbService.Database).Delete(panel.Id);

                dashboard.RemoveDashboardPanel(panel.Id);

                this.SessionBus.Publish(new RemovedDashboardPanelEvent
                {
                    PanelId = panel.Id,
                    DashboardId = panel.DashboardId
                });
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError(ex);
            }
        }

        public async Task LoadDashboard(Guid dashboardId, IEnumerable<Guid> datasetIds)
        {
            try
            {
                var project = GetCurrentProject();
                var tenant = GetCurrentTenant();

                var datasetLogs = new Dictionary<Guid, SuperLog>();
                foreach (var datasetId in datasetIds)
                {
                    var dataset = this.DbService.Database.Datasets.Get(datasetId);
                    ArgumentNullException.ThrowIfNull(dataset);

                    var log = await ValdetorCache.GetOrLoadLogAsync(dataset.DatasetId);
                    ArgumentNullException.ThrowIfNull(log);

                    datasetLogs.Add(datasetId, log);
                }

                var investigations = new InvestigationIO(GetCurrentProjectId(), this.DbService.Database)
                    .LoadInvestigationsByDashboard(project.ProjectId, dashboardId, datasetLogs);

                var dashboardIO = new DashboardIO(this.DbService.Database);

                foreach (var investigation in investigations)
                {
                    // Only investigations already in the project are accepted. An unknown one
                    // throws before anything is added.
                    ArgumentNullException.ThrowIfNull(project.Investigations.FirstOrDefault(p => p.InvestigationId == investigation.InvestigationId), "inMemoryInvestigation");
                    project.AddInvestigation(investigation);

                    foreach (var notebook in investigation.NotebookList)
                    {
                        notebook.NotebookDashboard = dashboardIO.LoadDashboard(project.ProjectId, notebook.NotebookId);
                    }
                }

                var dashboard = dashboardIO.LoadDashboard(project.ProjectId, dashboardId);
                project.AddDashboard(dashboard);

                this.SessionBus.Publish(new UpdateValdetorHeaderEvent());
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Saves the passed notebook to the project sub folder.
        /// </summary>
        /// <param name="notebook"></param>
        public void SaveDatasetNotebook(ValdetorEnrichmentNotebook notebook)
        {
            var actionItems = this.ActionLogScoped.StartLogAction("Save", "AppState.SaveDatasetNotebook", "Notebook", notebook.EnrichmentNotebookId);
            try
            {
                new DatasetNotebookIO(GetCurrentProjectId(), this.DbService.Database).SaveNotebook(notebook);
                this.ActionLogScoped.OutcomeSuccess(actionItems);
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError(ex);
                this.ActionLogScoped.OutcomeError(actionItems, ex);
            }
        }

        /// <summary>
        /// Sets the impersonated role within the container. This is used for testing what roles can do in the system.
        /// </summary>
        /// <param name="selectedRole"></param>
        /// <returns></returns>
        public async Task ImpersonateRole(ValdetorRole selectedRole)
        {
            var actionItems = this.ActionLogScoped.StartLogAction("Edit", "ImpersonateRole", "ImpersonateRole");
            try
            {
                var state = await this.AuthenticationStateTask;
                var impersonatedRole = new ValdetorImpersonatorRoleDefinition(selectedRole, state);

                // On success the role is swapped and the user waits on the impersonation page. The
                // project is reloaded so its contents are filtered by the new role.
                if (impersonatedRole.SuccessfullyImpersonated)
                {
                    this.ImpersonateMode = true;
                    this.ApplicationStateContainer.SetCurrentUserRole(impersonatedRole);

                    this.Navigator.NavigateTo("/WaitForImpersonation");
                    await Task.Delay(250);

                    if (this.HasProject())
                    {
                        await this.ReloadCurrentProject();
                        this.SessionBus.Publish(new AnalysisSelectedEvent(null));
                        await this.NavigateToBestPage();
                    }
                    else
                    {
                        this.SessionBus.Publish(new AnalysisSelectedEvent(null));
                        this.Navigator.NavigateTo("projects");
                    }
                }
                else
                {
                    this.ImpersonateMode = false;
                    this.MessageService.ShowError($"Cannot impersonate the role, {selectedRole}. Please try another role.");
                }
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError(ex);
                this.ActionLogScoped.OutcomeError(actionItems, ex);
            }
        }

        /// <summary>
        /// Sets the impersonated role within the container to user. This is used for testing what roles can do in the system.
        /// </summary>
        /// <returns></returns>
        public async Task ImpersonateUserRole()
        {
            var actionItems = this.ActionLogScoped.StartLogAction("Edit", "ImpersonateRole", "ImpersonateRole");
            try
            {
                var state = await this.AuthenticationStateTask;
                var impersonatedRole = new ValdetorImpersonatorRoleDefinition((ValdetorRole)"USER", state);
                if (impersonatedRole.SuccessfullyImpersonated)
                {
                    this.ImpersonateMode = true;
                    this.ApplicationStateContainer.SetCurrentUserRole(impersonatedRole);
                }
                else
                {
                    this.ImpersonateMode = false;
                    this.MessageService.ShowError($"Cannot impersonate the role, USER. Please try another role.");
                }
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError(ex);
                this.ActionLogScoped.OutcomeError(actionItems, ex);
            }
        }

        /// <summary>
        /// Gets the current tenant guid
        /// </summary>
        /// <returns></returns>
        public Guid GetCurrentTenantId()
        {
            if (this.ApplicationStateContainer == null)
            {
                throw new ArgumentNullException(
                    $"A valid ApplicationStateContainer is required. {MethodBase.GetCurrentMethod()}");
            }

            if (this.ApplicationStateContainer.CurrentTenant == null)
            {
                throw new ArgumentNullException(
                    $"A valid CurrentTenant is required. {MethodBase.GetCurrentMethod()}");
            }

            return this.ApplicationStateContainer.CurrentTenant.TenantId;
        }

        /// <summary>
        /// Gets the current tenant name
        /// </summary>
        /// <returns></returns>
        public string GetCurrentTenantName()
        {
            if (this.ApplicationStateContainer == null)
            {
                throw new ArgumentNullException(
                    $"A valid ApplicationStateContainer is required. {MethodBase.GetCurrentMethod()}");
            }

            if (this.ApplicationStateContainer.CurrentTenant == null)
            {
                throw new ArgumentNullException(
                    $"A valid CurrentTenant is required. {MethodBase.GetCurrentMethod()}");
            }

            return this.ApplicationStateContainer.CurrentTenant.Name;
        }


        /// <summary>
        /// Gets the current tenant display name
        /// </summary>
        /// <returns></returns>
        public string GetCurrentTenantDisplayName()
        {
            if (this.ApplicationStateContainer == null)
            {
                throw new ArgumentNullException(
                    $"A valid ApplicationStateContainer is required. {MethodBase.GetCurrentMethod()}");
            }

            if (this.ApplicationStateContainer.CurrentTenant == null)
            {
                throw new ArgumentNullException(
                    $"A valid CurrentTenant is required. {MethodBase.GetCurrentMethod()}");
            }

            return this.ApplicationStateContainer.CurrentTenant.DisplayName;
        }

        public bool HasTenant()
        {
            return this.ApplicationStateContainer.CurrentTenant != null;
        }

        /// <summary>
        /// Checks if the current tenant is flagged as BPMN-only mode.
        /// </summary>
        /// <returns>True when the tenant setting 'BpmnOnlyMode' is 'true'.</returns>
        public bool IsBpmnOnly()
        {
            // No tenant means not BPMN-only. Only a setting that parses as true enables it.
            var tenantId = this.ApplicationStateContainer?.CurrentTenant?.TenantId ?? Guid.Empty;
            if (tenantId == Guid.Empty)
            {
                return false;
            }

            var setting = valdetor.Studio.Helpers.TenantSettingsHelper.GetTenantSetting(tenantId, BpmnOnlyModeSettingKey);
            if (setting?.SettingValue == null)
            {
                return false;
            }

            return bool.TryParse(setting.SettingValue, out var isBpmnOnly) && isBpmnOnly;
        }

        /// <summary>
        /// Gets the current tenant guid or default.
        /// </summary>
        /// <returns>Returns a tenant id or null guid if not found.</returns>
        public Guid GetCurrentTenantIdOrDefault()
        {
            return this.ApplicationStateContainer?.CurrentTenant?.TenantId ?? Guid.Empty;
        }

        public TblTenant? TryGetCurrentTenant()
        {
            return this.ApplicationStateContainer?.CurrentTenant;
        }

        /// <summary>
        /// Gets the current tenant from the application state container
        /// </summary>
        /// <returns></returns>
        public TblTenant GetCurrentTenant()
        {
            if (this.ApplicationStateContainer == null)
            {
                throw new ArgumentNullException(
                    $"A valid ApplicationStateContainer is required. {MethodBase.GetCurrentMethod()}");
            }

            if (this.ApplicationStateContainer.CurrentTenant == null)
            {
                throw new ArgumentNullException(
                    $"A valid CurrentTenant is required. {MethodBase.GetCurrentMethod()}");
            }

            return this.ApplicationStateContainer.CurrentTenant;
        }

        public byte[] GetCurrentTenantEncryptionKey()
        {
            if (this.ApplicationStateContainer == null)
            {
                throw new ArgumentNullException(
                    $"A valid ApplicationStateContainer is required. {MethodBase.GetCurrentMethod()}");
            }

            if (this.ApplicationStateContainer.CurrentTenant == null)
            {
                throw new ArgumentNullException(
                    $"A valid CurrentTenant is required. {MethodBase.GetCurrentMethod()}");
            }

            if (this.ApplicationStateContainer.CurrentTenant.AesEncryptionKey == null)
            {
                throw new ArgumentNullException(
                    $"A valid AesEncryptionKey is required. {MethodBase.GetCurrentMethod()}");
            }

            return this.ApplicationStateContainer.CurrentTenant.AesEncryptionKey;
        }

        public byte[] GetCurrentTenantEncryptionIv()
        {
            if (this.ApplicationStateContainer == null)
            {
                throw new ArgumentNullException(
                    $"A valid ApplicationStateContainer is required. {MethodBase.GetCurrentMethod()}");
            }

            if (this.ApplicationStateContainer.CurrentTenant == null)
            {
                throw new ArgumentNullException(
                    $"A valid CurrentTenant is required. {MethodBase.GetCurrentMethod()}");
            }

            if (this.ApplicationStateContainer.CurrentTenant.AesEncryptionIv == null)
            {
                throw new ArgumentNullException(
                    $"A valid AesEncryptionIv is required. {MethodBase.GetCurrentMethod()}");
            }

            return this.ApplicationStateContainer.CurrentTenant.AesEncryptionIv;
        }

        /// <summary>
        /// Gets the current project GUID
        /// </summary>
        /// <returns></returns>
        public Guid GetCurrentProjectId()
        {
            if (this.ApplicationStateContainer == null)
            {
                throw new ArgumentNullException(
                    $"A valid ApplicationStateContainer is required. {MethodBase.GetCurrentMethod()}");
            }

            if (this.ApplicationStateContainer.CurrentProject == null)
            {
                throw new ArgumentNullException(
                    $"A valid CurrentProject is required. {MethodBase.GetCurrentMethod()}");
            }

            return this.ApplicationStateContainer.CurrentProject.ProjectId;
        }

        public string GetCurrentProjectDirectory()
        {
            return TenantStorageDirectory.GetProjectDirectory(GetCurrentTenantName(), GetCurrentProjectId());
        }

        public bool HasProject()
        {
            return this.ApplicationStateContainer.CurrentProject != null;
        }

        /// <summary>
        /// Gets the current project GUID or default value if null.
        /// </summary>
        /// <returns></returns>
        public Guid GetCurrentProjectIdOrDefault()
        {
            return this.ApplicationStateContainer?.CurrentProject?.ProjectId ?? Guid.Empty;
        }

        /// <summary>
        /// Safe method to get the current project
        /// </summary>
        /// <returns></returns>
        public ValdetorProject? TryGetCurrentProject()
        {
            return this.ApplicationStateContainer?.CurrentProject;
        }

        /// <summary>
        /// Get the curent project, need to follow internal reference paths.
        /// </summary>
        /// <returns></returns>
        public ValdetorProject GetCurrentProject()
        {
            if (this.ApplicationStateContainer == null)
            {
                throw new ArgumentNullException(
                    $"A valid ApplicationStateContainer is required. {MethodBase.GetCurrentMethod()}");
            }

            if (this.ApplicationStateContainer.CurrentProject == null)
            {
                throw new ArgumentNullException(
                    $"A valid CurrentProject is required. {MethodBase.GetCurrentMethod()}");
            }

            return this.ApplicationStateContainer.CurrentProject;
        }

        /// <summary>
        /// Checks if the user is logged in.
        /// </summary>
        /// <returns></returns>
        public bool HasUser()
        {
            return this.ApplicationStateContainer.CurrentUser != null;
        }

        /// <summary>
        /// Gets the current user
        /// </summary>
        /// <returns></returns>
        public TblUser GetCurrentUser()
        {
            if (this.ApplicationStateContainer == null)
            {
                throw new ArgumentNullException(
                    $"A valid ApplicationStateContainer is required. {MethodBase.GetCurrentMethod()}");
            }

            if (this.ApplicationStateContainer.CurrentUser == null)
            {
                throw new ArgumentNullException(
                    $"A valid CurrentUser is required. {MethodBase.GetCurrentMethod()}");
            }

            return this.ApplicationStateContainer.CurrentUser;
        }

        /// <summary>
        /// Gets the current user's GUID
        /// </summary>
        /// <returns></returns>
        public Guid GetCurrentUserId()
        {
            if (this.ApplicationStateContainer == null)
            {
                throw new ArgumentNullException(
                    $"A valid ApplicationStateContainer is required. {MethodBase.GetCurrentMethod()}");
            }

            if (this.ApplicationStateContainer.CurrentUser == null)
            {
                throw new ArgumentNullException(
                    $"A valid CurrentUser is required. {MethodBase.GetCurrentMethod()}");
            }

            return this.ApplicationStateContainer.CurrentUser.UserId;
        }

        /// <summary>
        /// Gets the current user's display name
        /// </summary>
        /// <returns></returns>
        public string GetCurrentUserDisplayName()
        {
            if (this.ApplicationStateContainer == null)
            {
                throw new ArgumentNullException(
                    $"A valid ApplicationStateContainer is required. {MethodBase.GetCurrentMethod()}");
            }

            if (this.ApplicationStateContainer.CurrentUser == null)
            {
                throw new ArgumentNullException(
                    $"A valid CurrentUser is required. {MethodBase.GetCurrentMethod()}");
            }

            return this.ApplicationStateContainer.CurrentUser.DisplayName;
        }

        /// <summary>
        /// Gets the current user's email
        /// </summary>
        /// <returns></returns>
        public string GetCurrentUserEmail()
        {
            if (this.ApplicationStateContainer == null)
            {
                throw new ArgumentNullException(
                    $"A valid ApplicationStateContainer is required. {MethodBase.GetCurrentMethod()}");
            }

            if (this.ApplicationStateContainer.CurrentUser == null)
            {
                throw new ArgumentNullException(
                    $"A valid CurrentUser is required. {MethodBase.GetCurrentMethod()}");
            }

            return this.ApplicationStateContainer.CurrentUser.Emails;
        }

        /// <summary>
        /// Gets the current role
        /// </summary>
        /// <returns></returns>
        public string GetCurrentRoleName()
        {
            if (this.ApplicationStateContainer == null)
            {
                throw new ArgumentNullException(
                    $"A valid ApplicationStateContainer is required. {MethodBase.GetCurrentMethod()}");
            }

            if (this.ApplicationStateContainer.CurrentRole == null)
            {
                throw new ArgumentNullException(
                    $"A valid CurrentRole is required. {MethodBase.GetCurrentMethod()}");
            }

            return this.ApplicationStateContainer.CurrentRole.GetRoleName();
        }

        /// <summary>
        /// Gets a value indicating whether the current role is an administrator role
        /// </summary>
        public bool IsAdministrator
        {
            get
            {
                if (this.ApplicationStateContainer == null)
                {
                    throw new ArgumentNullException(
                        $"A valid ApplicationStateContainer is required. {MethodBase.GetCurrentMethod()}");
                }

                if (this.ApplicationStateContainer.CurrentRole == null)
                {
                    throw new ArgumentNullException(
                        $"A valid CurrentRole is required. {MethodBase.GetCurrentMethod()}");
                }

                return ValdetorRole.IsAdministrator(this.ApplicationStateContainer.CurrentRole.GetRoleName());
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current role is a tenant administrator
        /// </summary>
        public bool IsTenantAdmin
        {
            get
            {
                if (this.ApplicationStateContainer == null)
                {
                    throw new ArgumentNullException(
                        $"A valid ApplicationStateContainer is required. {MethodBase.GetCurrentMethod()}");
                }

                if (this.ApplicationStateContainer.CurrentRole == null)
                {
                    throw new ArgumentNullException(
                        $"A valid CurrentRole is required. {MethodBase.GetCurrentMethod()}");
                }

                return this.ApplicationStateContainer.CurrentRole.GetRoleName() == "TENANTADMIN";
            }
        }

        public TblApp? CurrentApp { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the app item is loading.
        /// </summary>
        public bool LoadingAppItem { get; private set; }

        /// <summary>
        /// Gets the current app item that has been loaded.
        /// </summary>
        public TblAppItem? CurrentAppItem { get; private set; }

        /// <summary>
        /// Gets or sets the logo URL used for the application/apps.
        /// </summary>
        public string? AppLogoUrl { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the UI is running in the context of app mode.
        /// </summary>
        public bool ValdetorAppMode { get; private set; }

        /// <summary>
        /// Gets the original user role
        /// </summary>
        /// <returns></returns>
        public IRoleDefinition<ValdetorRole> GetUserOriginalRole()
        {
            if (this.ApplicationStateContainer == null)
            {
                throw new ArgumentNullException(
                    $"A valid ApplicationStateContainer is required. {MethodBase.GetCurrentMethod()}");
            }

            if (this.ApplicationStateContainer.OriginalUserRole == null)
            {
                throw new ArgumentNullException(
                    $"A valid OriginalUserRole is required. {MethodBase.GetCurrentMethod()}");
            }

            return this.ApplicationStateContainer.OriginalUserRole;
        }

        /// <summary>
        /// Gets the current user role
        /// </summary>
        /// <returns></returns>
        public IRoleDefinition<ValdetorRole> GetCurrentRole()
        {
            if (this.ApplicationStateContainer == null)
            {
                throw new ArgumentNullException(
                    $"A valid ApplicationStateContainer is required. {MethodBase.GetCurrentMethod()}");
            }

            if (this.ApplicationStateContainer.CurrentRole == null)
            {
                throw new ArgumentNullException(
                    $"A valid CurrentRole is required. {MethodBase.GetCurrentMethod()}");
            }

            return this.ApplicationStateContainer.CurrentRole;
        }

        /// <summary>
        /// Get the dashboard from the project by ID. Throws an exception if not found.
        /// </summary>
        /// <param name="dashboardId"></param>
        /// <returns></returns>
        public ValdetorDashboard GetProjectDashboardById(Guid dashboardId)
        {
            if (this.ApplicationStateContainer == null)
            {
                throw new ArgumentNullException(
                    $"A valid ApplicationStateContainer is required. {MethodBase.GetCurrentMethod()}");
            }

            if (this.ApplicationStateContainer.CurrentProject == null)
            {
                throw new ArgumentNullException(
                    $"A valid CurrentProject is required. {MethodBase.GetCurrentMethod()}");
            }

            var dashboard = this.ApplicationStateContainer.CurrentProject.FindDashboardById(dashboardId);

            if (dashboard == null)
            {
                throw new ArgumentNullException($"Dashboard not found in project id: {GetCurrentProjectId()}");
            }

            return dashboard;
        }

        /// <summary>
        /// Run the passed pipeline in the current project. It will reload the target dataset so an up to date / version of the log is stored in the tenant cache.
        /// </summary>
        /// <param name="pipeLine"></param>
        public async Task RunPipeline(TblDatasetPipeline pipeLine)
        {
            // Each overlay change is followed by a one-millisecond delay and a render, so the
            // overlay shows before the long-running work blocks.
            this.SessionBus.Publish(new LoadingEvent { IsLoading = true, Message = "Executing Pipeline" });
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            // Get the current LLM service for AI enrichments
            ILLMService? llmService = null;
            // The LLM service is optional. If it cannot be created, the pipeline still runs with a
            // null service and AI enrichments use their fallback.
            try
            {
                var serviceResult = await this.CopilotServiceFactory.CreateServiceAsync(this.GetCurrentTenantId());
                if (serviceResult.Success)
                {
                    llmService = serviceResult.Service;
                }
                else
                {
                    this.Log.LogWarning("LLM service not available for enrichment: {Error}", serviceResult.ErrorMessage);
                }
            }
            catch (Exception ex)
            {
                this.Log.LogWarning(ex, "LLM service initialization failed - AI enrichments will use fallback");
            }

            var runGuid = Guid.NewGuid();
            var pipelineRunResult = await DatasetPipelineHelper.RunPipeLine(this.DbService.Database, pipeLine.DatasetPipelineId, runGuid, llmService);

            // Only a successful run reloads the dataset and project and publishes
            // EnrichmentUpdatedEvent. A failure clears the overlay itself and returns early.
            if (pipelineRunResult.Success)
            {
                await ValdetorCache.ReloadDataset(GetCurrentUserId(), GetCurrentRoleName(), pipeLine.TargetDatasetId);
                await this.ReloadCurrentProject();
            }
            else
            {
                this.SessionBus.Publish(new LoadingEvent { IsLoading = false });
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                this.MessageService.ShowError("Error Running Pipeline: " + pipelineRunResult.ErrorMessage);
                return;
            }

            SessionBus.Publish(new EnrichmentUpdatedEvent { EnrichmentId = pipeLine.EnrichmentId });
        }

        /// <summary>
        /// Finds and executes the pipeline in the dataset and refreshes the current tenant.
        /// </summary>
        /// <param name="datasetId"></param>
        /// <returns></returns>
        public async Task RunPipelineAndRefreshTenant(Guid datasetId)
        {
            try
            {
                this.SessionBus.Publish(new LoadingEvent { IsLoading = true, Message = "Finding Pipeline..." });
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                var pipelineIO = new DatasetPipelineIO(this.DbService.Database);
                var pipeline = pipelineIO.GetDatasetPipeline(datasetId);
                // The overlay is cleared before the null checks, so a missing pipeline does not
                // leave it on screen.
                this.SessionBus.Publish(new LoadingEvent { IsLoading = false });
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                ArgumentNullException.ThrowIfNull(pipeline);
                ArgumentNullException.ThrowIfNull(pipeline.Enrichment);

                await this.AddPipelineToQueue(pipeline.Enrichment.EnrichmentId);
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError(ex);
            }
        }

        private async Task AddPipelineToQueue(Guid enrichmentId)
        {
            try
            {
                var pipeline = this.DbService.Database.DatasetPipelines.GetPipelineFromEnrichment(enrichmentId);
                ArgumentNullException.ThrowIfNull(pipeline);

                var queueItem = this.DbService.Database.DatasetPipelineQueue.AddPipelineToQueue(pipeline.DatasetPipelineId, this.GetCurrentUserId(), Environment.MachineName);

                this.SessionBus.Publish(new LoadingEvent { IsLoading = true, Message = "Executing Pipeline" });
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                bool finished = false;
                string result = string.Empty;
                string? errorMessage = null;

                // Polls the queue row every 3 seconds until its RunResult is set and is not
                // "Processing". A missing row ends the loop with an empty result, which is then
                // reported as an error because it does not equal "Success".
                while (!finished)
                {
                    // No timeout is applied: a row that stays "Processing" keeps this loop, and
                    // the loading overlay, running.
                    var queue = this.DbService.Database.DatasetPipelineQueue.Get(queueItem.DatasetPipelineQueueId);
                    if (queue != null)
                    {
                        if (queue.RunResult != null && !(queue.RunResult.Equals("Processing", StringComparison.OrdinalIgnoreCase)))
                        {
                            finished = true;
                            result = queue.RunResult;
                            errorMessage = queue.ErrorText;
                            // On completion the target dataset is reloaded into the cache before
                            // the project, so the reloaded project picks up the new data.
                            await ValdetorCache.ReloadDataset(GetCurrentUserId(), GetCurrentRoleName(), pipeline.TargetDatasetId);
                            await ReloadCurrentProject();
                        }
                        else
                        {
                            await Task.Delay(3000);
                        }
                    }
                    else
                    {
                        finished = true;
                    }
                }

                this.SessionBus.Publish(new LoadingEvent { IsLoading = false });
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                // Any result other than "Success", including an empty one, shows the queue's error
                // text.
                if (!result.Equals("Success", StringComparison.OrdinalIgnoreCase))
                {
                    this.MessageService.ShowError("Error executing pipeline. " + errorMessage);
                }
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Navigate to projects, will redirect user to projects page if they are not already on it.
        /// </summary>
        public async Task NavigateToMain()
        {
            try
            {
                // If this logic is changed then valdetor.Api\Shared.Api\Services\ProjectService.cs  ShareProject method needs to have the same constants updated!
                var page = Navigator.ToAbsoluteUri(this.Navigator.Uri);
                var pageSegments = page.Segments.ToList(); // we use pageSegments instead of page.Segments since take last worked on segments
                string caseId = string.Empty;
                string entityType = string.Empty;
                Guid tenantId = Guid.Empty;
                Guid investigationId = Guid.Empty;

                // A root URL with a "type" query is a shared entity link. The app opens dashboards
                // first, then shows the matching dialog.
                if (pageSegments != null && pageSegments.Count == 1 && pageSegments.Last() == @"/")
                {
                    if (!string.IsNullOrEmpty(page.Query))
                    {
                        Dictionary<string, string> queries = this.Navigator.GetQueryStrings();
                        queries.TryGetValue("caseid", out caseId);
                        queries.TryGetValue("type", out entityType);
                        if (queries.TryGetValue("tenantid", out string? tenantIdString))
                        {
                            Guid.TryParse(tenantIdString, out tenantId);
                        }
                        if (queries.TryGetValue("investigationid", out string? investigationIdString))
                        {
                            Guid.TryParse(investigationIdString, out investigationId);
                        }

                        if (!string.IsNullOrEmpty(entityType))
                        {
                            // exit the app to the main dashboards page
                            this.Navigator.NavigateTo("dashboards");
                            await Task.Delay(250);
                            await InvokeAsync(StateHasChanged);

                            var routeType = entityType.ToLowerInvariant();
                            if (routeType == EnumExtensions.GetEnumName(EPageRoutes.Recommendations).ToLowerInvariant())
                            {
                                SessionBus.Publish(new ToggleRecommendationsDialogEvent());
                                return;
                            }

                            if (routeType == EnumExtensions.GetEnumName(EPageRoutes.Alerts).ToLowerInvariant())
                            {
                                SessionBus.Publish(new ToggleAlertDialogEvent());
                                return;
                            }

                            if (routeType == EnumExtensions.GetEnumName(EPageRoutes.Case).ToLowerInvariant())
                            {
                                SessionBus.Publish(new OpenCaseViewDialogEvent { CaseId = caseId, InvestigationId = investigationId, FromSharedLink = true });
                                return;
                            }
                        }
                    }
                }

                // All three root-page branches end in NavigateToBestPage.
                if (page.AbsolutePath == @"/")
                {
                    // if this is the main page, we already are doing the right thing
                    if (this.ApplicationStateContainer.CurrentProject?.Dashboards?.Length > 0)
                    {
                        await this.NavigateToBestPage();
                        return;
                    }
                    else if (this.ApplicationStateContainer.CurrentUser != null)
                    {
                        // if this is one of the restricted users
                        if (this.ApplicationStateContainer.CurrentRole?.IsCurrentRole((ValdetorRole)"USER") ?? false)
                        {
                            await this.NavigateToBestPage();
                            return;
                        }
                    }

                    await this.NavigateToBestPage();
                    return;
                }

                // Check to see if we are using a shared link
                if (IsAlertShareLink(page))
                {
                    ArgumentNullException.ThrowIfNull(pageSegments);
                    await HandleAlertShareLink(pageSegments);
                    return;
                }

                if (IsValidRecommendationsShareLink(page.Segments))
                {
                    await HandleRecommendationsShareLink(page.Segments.ToList());
                    return;
                }
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError(ex);
            }
        }

        private async Task HandleAlertShareLink(List<string> pageSegments)
        {
            // Segment 2 must be a tenant GUID. Guid.Parse throws otherwise, and the caller's catch
            // reports the error.
            var tenant = Guid.Parse(pageSegments[2].Replace("/", ""));

            if (this.GetCurrentTenantId().Equals(tenant))
            {
                this.IsAlertListVisible = true;
                await this.NavigateToBestPage();
            }
            else
            {
                this.IsAlertListVisible = false;
                this.Navigator.NavigateTo("errorpage");
            }
        }

        private async Task HandleRecommendationsShareLink(List<string> pageSegments)
        {
            if (Guid.TryParse(pageSegments.ElementAt(2).Replace("/", ""), out var tenantId))
            {
                if (this.GetCurrentTenantId().Equals(tenantId))
                {
                    this.IsRecommendationsVisible = true;
                    await this.NavigateToBestPage();
                }
                else
                {
                    this.IsRecommendationsVisible = false;
                    this.Navigator.NavigateTo("errorpage");
                }
            }
        }

        public async Task NavigateToBestPage()
        {
            try
            {
                // Check for BPMN-only mode first - takes precedence over all other navigation
                if (this.IsBpmnOnly())
                {
                    this.Navigator.NavigateTo("bpmn/repository", true);
                    return;
                }

                // Check for mobile device - navigate to mobile AI Teammate chat page
                try
                {
                    if (await this.JSRuntime.InvokeAsync<bool>("isMobileDevice"))
                    {
                        this.Navigator.NavigateTo("ai-teammate");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // JS interop not available during prerendering - continue with normal navigation
                    this.Log.LogWarning(ex, "Failed to detect mobile device, continuing with standard navigation");
                }

                if (!this.HasProject())
                {
                    this.Navigator.NavigateTo("projects");
                    return;
                }
                else
                {
                    var project = this.GetCurrentProject();
                    if (GetCurrentRole().IsCurrentRole((ValdetorRole)"CHATUSER"))
                    {
                        this.Navigator.NavigateTo("analysis/chat");
                        return;
                    }

                    // Target order: dashboards if any non-notebook dashboard exists, else
                    // investigations, else dataset management.
                    if (project.Dashboards.ToList().Where(x => x.IsNotebookDashboard == false).ToList().Count > 0)
                    {
                        this.Navigator.NavigateTo("dashboards");
                        return;
                    }
                    else
                    {
                        if (project.Investigations.Length > 0)
                        {
                            this.Navigator.NavigateTo("investigations");
                            return;
                        }

                        this.Navigator.NavigateTo("manage-datasets");
                    }
                }
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError("Unable to find best navigation url. NavigateToBestPage",
                    ex);
            }
        }

        public bool IsAlertShareLink(Uri pageUrl)
        {
            try
            {
                var pageSegments = pageUrl.Segments.ToList();
                if (pageSegments.Count > 2 &&
                    Enum.TryParse(pageSegments[1].Trim('/'), true, out EPageRoutes currentPage) &&
                    currentPage == EPageRoutes.AppListView)
                {
                    if (pageSegments.Last().Trim('/') == "alerts")
                        return true;
                }
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError("Unable to parse if current URL is a shared link. IsAlertShareLink",
                    ex);
            }

            return false;
        }

        private bool IsValidRecommendationsShareLink(IEnumerable<string> pageSegments)
        {
            // The link must have exactly four segments: "/", the app-list route, a tenant id and
            // "recommendations".
            return pageSegments.Count() == 4 && Enum.TryParse(
                $"{pageSegments.ElementAt(1).Replace("/", "")}", true, out EPageRoutes currentPage) &&
                currentPage == EPageRoutes.AppListView &&
                pageSegments.ElementAt(3) == "recommendations";
        }

        /// <summary>
        /// Get notebook from the current project
        /// </summary>
        /// <param name="notebookId"></param>
        /// <returns></returns>
        public ValdetorNotebook GetNotebookFromProject(Guid notebookId)
        {
            return GetCurrentProject().FindNotebookById(notebookId);
        }

        /// <summary>
        /// Method to update logo after tenant information is saved from the settings tenant page
        /// </summary>
        public void UpdateLogo()
        {
            try
            {
                var tenantName = this.GetCurrentTenantName();
                this.LogoUrl = this.ServerSettingsHelper.GetApplicationLogo(tenantName);
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError(ex);
                this.LogoUrl = this.ServerSettingsHelper.GetApplicationLogo();
            }
        }

        /// <summary>
        /// Updates dataset definitions to refresh logs
        /// </summary>
        /// <param name="datasetIds"></param>
        /// <param name="disableOverlay">Option to disable overlay</param>
        /// <returns></returns>
        public async Task UpdateDatasets(List<Guid> datasetIds, bool disableOverlay = false)
        {
            try
            {
                // An empty list returns before any overlay is shown.
                if (datasetIds.Count == 0)
                {
                    return;
                }
                if (!disableOverlay)
                {
                    this.SessionBus.Publish(new LoadingEvent { Message = "Reloading Dataset...", IsLoading = true });
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }

                var user = this.GetCurrentUser();
                var roleName = this.GetCurrentRoleName();
                foreach (var datasetId in datasetIds)
                {
                    // While in App Mode, user cannot access the cached tenant projects. So we need to reload the user
                    // project to update any dataset table definition updates.
                    if (this.ValdetorAppMode)
                    {
                        await this.ApplicationStateContainer.ReloadUserProject(this.GetCurrentProject(), datasetId);
                    }
                    else
                    {
                        await ValdetorCache.ReloadDataset(user.UserId, roleName, datasetId);
                    }
                }

                if (!disableOverlay)
                {
                    this.SessionBus.Publish(new LoadingEvent { IsLoading = false });
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);

                    this.MessageService.ShowSuccess("Dataset reloaded.");
                }
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Public method to toggle copilot panel for mobile view
        /// </summary>
        /// <returns></returns>
        internal bool ToggleCopilotPanel()
        {
            this.CopilotPanelCollapsed = !this.CopilotPanelCollapsed;
            return this.CopilotPanelCollapsed;
        }

        /// <summary>
        /// Method to update the loaded tenant information
        /// </summary>
        internal void UpdateLoadedTenant()
        {
            ApplicationStateContainer.UpdateTenant(GetCurrentUserId(), GetCurrentTenantId());
        }

        /// <summary>
        /// Checks if the tenant user or analyst count license limit has been reached and returns true if the user should be limited.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="roleName"></param>
        /// <returns></returns>
        public bool IsTenantLicenseLimitReached(Guid tenantId, string roleName)
        {
            // The system-wide licence check runs first and short-circuits. When it reports a
            // limit, the tenant checks and argument validation below are skipped, and the system
            // messages have already been shown.
            var isTenantLimited = IsSystemLicenseLimitReached(roleName);

            if (isTenantLimited)
            {
                return isTenantLimited;
            }

            if (string.IsNullOrWhiteSpace(roleName))
            {
                throw new ArgumentNullException(nameof(roleName),
                    "A valid role name is required for license limit check");
            }

            if (tenantId == default)
            {
                throw new ArgumentNullException(nameof(tenantId),
                    "A valid tenant Id is required for license limit check");
            }

            var tenant = this.DbService.Database.Tenants.GetTenantById(tenantId);
            if (tenant == null)
            {
                throw new ArgumentNullException(nameof(tenantId),
                    "A valid tenant is required for license limit check");
            }

            var currentUserCount = this.DbService.Database.Tenants.GetActiveUserCount(tenantId);
            var currentAnalystUserCount = this.DbService.Database.Tenants.GetActiveAnalystCount(tenantId);

            var limitMessages = new Dictionary<string, string>();

            // if the selected user is not a basic user the analyst count must be exceeded.
            if (!string.Equals(roleName, "USER", StringComparison.OrdinalIgnoreCase) &&
                currentAnalystUserCount >= tenant.MaxAnalystCount)
            {
                isTenantLimited = true;
                limitMessages.Add("Tenant Analyst User Count", $"The current tenant analyst user count ({currentAnalystUserCount}) has exceeded the maximum tenant analyst count ({tenant.MaxAnalystCount}).");
            }

            // if the selected user is not a analyst/admin user the user count must be exceeded.
            if (string.Equals(roleName, "USER", StringComparison.OrdinalIgnoreCase) &&
                currentUserCount >= tenant.MaxUserCount)
            {
                isTenantLimited = true;
                limitMessages.Add("Tenant User Count",
                    $"The current tenant user count ({currentUserCount}) has exceeded the maximum tenant user count ({tenant.MaxUserCount}).");
            }

            if (isTenantLimited)
            {
                this.MessageService.ShowErrors(limitMessages.Values.ToList());
            }
            return isTenantLimited;
        }

        /// <summary>
        /// Checks if the system user or analyst count license limit has been reached and returns true if the user should be limited.
        /// </summary>
        /// <param name="roleName"></param>
        /// <returns></returns>
        public bool IsSystemLicenseLimitReached(string roleName)
        {
            var isSystemLimited = false;

            // Licence fields that are absent default to 5 users and 2 analysts.
            var maxUserCount = Engine.Licensing.LicenseHelper.GetCustomFieldAsInt("MaxUsers") ?? 5;
            var maxAnalystCount = Engine.Licensing.LicenseHelper.GetCustomFieldAsInt("MaxAnalysts") ?? 2;
            var currentUserCount = this.DbService.Database.Users.GetAllActiveUserCount();
            var currentAnalystCount = this.DbService.Database.Users.GetAllActiveAnalystCount();

            var limitMessages = new Dictionary<string, string>();

            // if user role and currentUserCount >= maxUserCount - LIMITED
            if (string.Equals(roleName, "USER", StringComparison.OrdinalIgnoreCase) &&
                currentUserCount >= maxUserCount)
            {
                isSystemLimited = true;
                limitMessages.Add("Active User Count", $"The current system active user count ({currentUserCount}) has exceeded the maximum license user count ({maxUserCount}).");
            }
            // if user is not a user role and currentAnalystCount >= maxAnalystCount - LIMITED
            if (!string.Equals(roleName, "USER", StringComparison.OrdinalIgnoreCase) &&
                currentAnalystCount >= maxAnalystCount)
            {
                isSystemLimited = true;
                limitMessages.Add("Active Analyst Count", $"The current system active analyst count ({currentAnalystCount}) has exceeded the maximum license analyst count ({maxAnalystCount}).");
            }

            if (isSystemLimited)
            {
                this.MessageService.ShowErrors(limitMessages.Values.ToList());
            }
            return isSystemLimited;
        }

        /// <summary>
        /// Sends a session global log request to the valdetor Api
        /// </summary>
        /// <param name="actionName"></param>
        /// <param name="entityType"></param>
        /// <param name="notes"></param>
        /// <param name="additionalParameters"></param>
        public void SendEntityGlobalLogSession(string actionName, string entityType, string? notes, Dictionary<string, string>? additionalParameters = null)
        {
            SendGlobalLogSession2(actionName, entityType, notes, additionalParameters);
            this.ActionLogScoped.LogSimpleAction(actionName, notes, entityType);
        }

        /// <summary>
        /// Sends a session global log request to the valdetor Api
        /// </summary>
        /// <param name="actionName"></param>
        /// <param name="shortText"></param>
        /// <param name="notes"></param>
        /// <param name="additionalParameters"></param>
        private void SendGlobalLogSession2(string actionName, string shortText, string? notes, Dictionary<string, string>? additionalParameters = null)
        {
            try
            {
                ILicense? license = LicenseHelper.GetCurrentLicense();
                GlobalLogRequest request = new GlobalLogRequest()
                {
                    action = actionName,
                    license_email = license?.Owner()?.Email,
                    product_name = CyraNexStaticInfo.GetcyraNexModuleName() ?? "",
                    product_version = CyraNexStaticInfo.ProductVersion,
                    source_url = this.Navigator.BaseUri,
                    short_text = shortText,

                    session_id = this.ValdetorSession.SessionId,
                    tenant_name = this.ValdetorSession?.TenantName,
                    user_email = this.ValdetorSession?.UserEmail,
                    user_name = this.ValdetorSession?.UserDisplayName,
                    AdditionalParameters = additionalParameters
                };

                StringBuilder largeText = new StringBuilder();
                if (!String.IsNullOrEmpty(notes))
                {
                    largeText.AppendLine(notes);
                }

                largeText.AppendLine(CyraNexStaticInfo.GetMachineAndEnvironmentInfoAsText());

                // A caller's dictionary is extended in place with project and URL entries, so the
                // same dictionary cannot be reused for a second call without duplicate-key errors.
                request.AdditionalParameters ??= new Dictionary<string, string>();

                request.AdditionalParameters.Add("Project Name", this.ValdetorSession?.GetCurrentProjectName() ?? "");
                request.AdditionalParameters.Add("Project Id", $"{this.ValdetorSession?.GetCurrentProjectId()}");
                request.AdditionalParameters.Add("Current Url", this.ValdetorSession?.LastNavigatedURL ?? "");

                foreach (var item in request.AdditionalParameters)
                {
                    largeText.AppendLine($"{item.Key} : {item.Value}");
                }

                request.large_text = largeText.ToString();
                GloblaLogClient.SendLog(request);
            }
            catch (Exception ex)
            {
                this.Log.LogError($"Unable to send global log ActionName: {actionName} ShortText: {shortText} Notes: {notes}", ex);
            }
        }

        /// <summary>
        /// Deletes the block from all the related active dashboard and their persisted entities.
        /// </summary>
        /// <param name="relatedDashboardPanels">Collect of related dashboard panels</param>
        /// <exception cref="ArgumentNullException"></exception>
        internal async Task DeleteDashboardPanels(List<DashboardPanelBase> relatedDashboardPanels)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(relatedDashboardPanels);

                var project = GetCurrentProject();
                var panelIO = new DashboardPanelIO(this.DbService.Database);
                var dashboardIO = new DashboardIO(this.DbService.Database);

                foreach (var panel in relatedDashboardPanels)
                {
                    // GetDashboardFromBlock throws when a panel's dashboard is in neither the
                    // project nor any notebook. In that case no panel ids are deleted from the
                    // database, because the bulk delete comes after this loop.
                    var dashboard = this.GetDashboardFromBlock(panel, project);
                    ArgumentNullException.ThrowIfNull(dashboard);
                    dashboard.RemoveDashboardPanel(panel.Id);
                }

                var panelIds = relatedDashboardPanels.Select(x => x.Id).ToList();
                await panelIO.DeletePanels(panelIds);
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError(ex);
            }
        }

        private ValdetorDashboard GetDashboardFromBlock(DashboardPanelBase panel, ValdetorProject project)
        {
            var dashboard = project.FindDashboardById(panel.DashboardId);
            if (dashboard == null)
            {
                // A panel can belong to a notebook dashboard, which is not in project.Dashboards,
                // so the investigations' notebooks are searched as a fallback.
                dashboard = project.Investigations
                    .SelectMany(investigation => investigation.NotebookList)
                    .FirstOrDefault(notebook => notebook.NotebookDashboard is not null && notebook.NotebookDashboard.DashboardId == panel.DashboardId)?.NotebookDashboard;
            }

            ArgumentNullException.ThrowIfNull(dashboard);
            return dashboard;
        }

        public void Dispose()
        {
            // Remove the current user session to allow another login.
            if (this.ValdetorSession != null)
            {
                ServerSessionService.RemoveSession(this.ValdetorSession.SessionId);
            }

            this.registration?.Dispose();
            this.DisposeApplicationTimeoutTimer();
            this.SubscriptionIds?.ForEach(x => SessionBus.Unsubscribe(x));
            this.ServerSubscriptionIds?.ForEach(x => ServerBus.Unsubscribe(x));
            this.ActionLogScoped.LogSimpleAction("Logout", "Session Disposed", "Site");
        }

        /// <summary>
        /// Gets an ordered list of dashboards from the project for display on the AddEditDashboardDialog
        /// </summary>
        /// <returns></returns>
        public List<ValdetorDashboard> GetCurrentProjectDashboardsOrdered()
        {
            var dashboards = GetCurrentProject().Dashboards
                .Select(dashboard => dashboard)
                .OrderBy(x => x.DashboardOrder)
                .ToList();
            return dashboards;
        }

        /// <summary>
        /// Previous pattern for loading a project similar to LoadProjectWithAutoNavigation but without the nevigation at the end. Automatic routing is a better idea as users can unfinished navigation.
        /// </summary>
        /// <param name="projectId">valdetor project id</param>
        public async Task LoadProjectWithProgress(Guid projectId)
        {
            this.IsProjectLoading = true;
            this.SessionBus.Publish(new ProjectLoadingStateChangedEvent { IsLoading = true });
            await Task.Yield();
            await InvokeAsync(StateHasChanged);

            try
            {
                await LoadProject(projectId, false);
            }
            finally
            {
                this.IsProjectLoading = false;
            }
        }

        /// <summary>
        /// Shared method for loading projects across multiple components
        /// Provides consistent progress feedback experience
        /// </summary>
        /// <param name="projectId">valdetor project id</param>
        public async Task LoadProjectWithAutoNavigation(Guid projectId)
        {
            await LoadProjectWithProgress(projectId);
            await NavigateToBestPage();
        }

        /// <summary>
        /// Update the project in the web application - not project database
        /// </summary>
        /// <param name="projectId">valdetor projectid</param>
        /// <param name="name">New name for project</param>
        /// <param name="description">New description to make net of Project</param>
        /// <returns></returns>
        public async Task UpdateProjectValuesInCache(Guid projectId, string name, string description)
        {
            ValdetorProject projectInCache = TenantCache.ValdetorCache.TryToGetProject(projectId);
            if (projectInCache != null)
            {
                projectInCache.ProjectName = name;
                projectInCache.Description = description;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                // Indicate the project has been loaded so other tabs or components can take action.
                this.SessionBus.Publish(new UpdateValdetorHeaderEvent());
            }
        }

        internal async Task TriggerThemeFlyout(OpenThemeEditorFlyoutEvent openThemeEditorFlyoutEvent)
        {
            if (this.OnTriggerThemeFlyout != null)
            {
                await this.OnTriggerThemeFlyout.Invoke(openThemeEditorFlyoutEvent);
            }
        }

        public async Task TriggerAppThemeFlyout()
        {
            if (this.OnTriggerAppThemeFlyout != null)
            {
                await this.OnTriggerAppThemeFlyout.Invoke();
            }
        }


        /// <summary>
        /// This method gets the maximum number of cases from the current tenant which is set on the tenant management page.
        /// Calculates the lowest case a admin has set as the max cases, if admin doesn't set a case the license is defaults to 100.
        /// </summary>
        /// <returns>Returns the lowest limit which may be set by the tenant or the license limit</returns>
        public int GetMaxAllowedCurrentTenantCases()
        {
            // The licence cap is the default (100 when the field is missing). A tenant value is
            // used only when it is positive and lower than that cap. For example, licence 100 and
            // tenant 50 gives 50; tenant 0, null or 200 gives 100.
            var defaultTenantMaxCaseCount = Engine.Licensing.LicenseHelper.GetCustomFieldAsInt("MaxLogCases") ?? 100;
            var maximumCasesForTenant = MaxAllowedCasesFromDatabase;
            if (maximumCasesForTenant is > 0 && maximumCasesForTenant < defaultTenantMaxCaseCount)
            {
                defaultTenantMaxCaseCount = maximumCasesForTenant.Value;
            }

            return defaultTenantMaxCaseCount;
        }

        /// <summary>
        /// Gets the Copilot level for the current tenant - This is now a user setting "CopilotExpert"
        /// </summary>
        /// <returns></returns>
        public async Task<CoPilotSettingsEnum> GetTenantCopilotLevel()
        {
            // If server disabled, always return Off
            var serverCopilotDisabled = this.ServerSettingsHelper.IsServerCopilotDisabled();

            // Check tenant SYSTEM setting: "CopilotExpert"
            var tenantSetting = await TenantSettingsHelper.GetTenantSettingAsync(this.GetCurrentTenantId(), @"CopilotExpert");
            // A parsable tenant "CopilotExpert" setting wins even when copilot is disabled on the
            // server. Only without a usable tenant value does the server flag force Off.
            if (tenantSetting != null)
            {
                var settingValue = tenantSetting.GetValueAsString();
                if (!string.IsNullOrWhiteSpace(settingValue) && Enum.TryParse<CoPilotSettingsEnum>(settingValue, true, out var copilotLevel))
                {
                    return copilotLevel;
                }
            }

            // If expert mode setting doesn't exist or parsing fails, return Off if server disabled, or default to Expert
            if (serverCopilotDisabled)
            {
                return CoPilotSettingsEnum.Level_0;
            }

            // Without a tenant setting and with the server enabled, the default level is Expert.
            return CoPilotSettingsEnum.Level_4;
        }

        /// <summary>
        /// Refresh the theme to reload the ApplicationColorsComponent - causes application width color re-render
        /// </summary>
        public async Task RefreshApplicationTheme()
        {
            if (this.OnRefreshApplicationColors != null)
            {
                await this.OnRefreshApplicationColors.Invoke();
            }

            // Broad cast to any components currently listening for changes. We only support updates to notebook standard charts and dashboard widgets.
            SessionBus.Publish(new RefreshValdetorChartsEvents { ChartColors = ApplicationTheme.GetChartColors() });
        }

        /// <summary>
        /// Timeout minutes come from the server setting, overridden by the tenant setting
        /// "TimeoutMinutes" when it parses as an int. Values below 5 or above 4320 both fall back
        /// to 30, not to the nearest bound. For example, a setting of 2 gives 30 minutes, 4321
        /// gives 30 minutes, and 4320 stays 4320.
        /// </summary>
        internal async Task SetApplicationTimeout(TblTenant? tenant = null)
        {
            // First load the server setting timeout interval
            int applicationTimeoutInterval = ServerSettingsHelper.GetApplicationTimeoutInterval();

            if (tenant != null)
            {
                // Check to see if there is a tenant setting override for this
                var tenantSetting = await TenantSettingsHelper.GetTenantSettingAsync(tenant.TenantId, "TimeoutMinutes");
                if (tenantSetting?.SettingValue != null)
                {
                    if (int.TryParse(tenantSetting.SettingValue, out int tenantTimeoutMinutes))
                    {
                        applicationTimeoutInterval = tenantTimeoutMinutes;
                    }
                }
            }

            // User can never have less then 5 minute application timeout. If a tenant gets a value specified that is less then 5, then adjust to the default of 30 minutes.
            if (applicationTimeoutInterval < 5)
            {
                applicationTimeoutInterval = 30;
            }

            // User can never have more then 3 days timeout or 4320 minutes, because we don't want sessions to be set to infinity - far away in the future.
            if (applicationTimeoutInterval > 4320)
            {
                applicationTimeoutInterval = 30;
            }

            ApplicationTimeoutInterval = TimeSpan.FromMinutes(applicationTimeoutInterval);
            // Disposing the old timer first stops a tenant switch from leaving two timers ticking
            // against the same stopwatch.
            ApplicationKeepAliveTimer?.Dispose();
            if (TimeoutStopwatch != null)
            {
                TimeoutStopwatch.Stop(); // Stop just in case it was running Desktop considerations
            }
            // A fresh stopwatch means loading a tenant always restarts the idle clock from zero.
            TimeoutStopwatch = new Stopwatch();
            TimeoutStopwatch.Start();

            //define a timer that triggers the app to do the "low level timeout" check every 60 seconds
            ApplicationKeepAliveTimer = new Timer(ApplicationTimeoutTimerElapsed, null, TimeSpan.Zero,
              TimeSpan.FromSeconds(UIRefreshIntervalSeconds));

        }

        internal void DisposeApplicationTimeoutTimer()
        {
            if (ApplicationKeepAliveTimer != null)
            {
                ApplicationKeepAliveTimer.Dispose();
            }

            if (TimeoutStopwatch != null)
            {
                TimeoutStopwatch.Stop();
            }
        }

        private async Task TriggerApplicationTimeout()
        {
            if (this.OnApplicationTimeoutTriggered != null)
            {
                await this.OnApplicationTimeoutTriggered.Invoke();
            }
            
        }

        /// <summary>
        /// Timer callbacks must return void, so this is async void and any exception from
        /// UpdateUITick is caught and logged here. The callback fires immediately (due time zero)
        /// and then every UIRefreshIntervalSeconds.
        /// </summary>
        private async void ApplicationTimeoutTimerElapsed(object? state)
        {
            try
            {
                await UpdateUITick();
            }
            catch (Exception ex)
            {
                this.Log.LogError(ex, "Application timeout tick failed.");
            }
        }

        /// <summary>
        /// Runs on a timer thread, not the render thread. The stopwatch is the idle clock: once its
        /// elapsed time passes ApplicationTimeoutInterval, the timeout event fires on every tick
        /// until ResetTimeoutTimer restarts it. Otherwise subscribers get a keep-alive status
        /// string. Desktop builds never time out.
        /// </summary>
        private async Task UpdateUITick()
        {
            if (TimeoutStopwatch == null)
            {
                TimeoutStopwatch = new Stopwatch();
                TimeoutStopwatch.Start();
            }

            var latestElapsedTime = TimeoutStopwatch.Elapsed;
            if (latestElapsedTime > ApplicationTimeoutInterval && !CyraNexStaticInfo.IsDesktop)
            {
                await this.TriggerApplicationTimeout();
            }
            else
            {
                if (this.OnApplicationKeepAlive != null)
                {
                    await this.OnApplicationKeepAlive.Invoke($" Total: {latestElapsedTime.TotalMinutes:F3} minutes | Timeout Limit: {ApplicationTimeoutInterval.TotalMinutes} minutes ");
                }
            }
        }

        private void LogChartColorChanges(string action, IEnumerable<string>? chartColors)
        {
            var chartColorsString = string.Empty;
            if (chartColors != null)
            {
                chartColorsString = System.Text.Json.JsonSerializer.Serialize(chartColors);
            }

            this.ActionLogScoped.LogSimpleAction("Load", chartColorsString, $"{action}ChartColors");

            this.Log.LogInformation($"{action} Application Chart Colors: " + chartColorsString);
        }

        private void LogColorChanges(string action, Dictionary<string, string>? colors)
        {
            var colorString = string.Empty;
            if (colors != null)
            {
                colorString = System.Text.Json.JsonSerializer.Serialize(colors);
            }

            this.ActionLogScoped.LogSimpleAction("Load", colorString, $"{action}ApplicationColors");

            this.Log.LogInformation($"{action} Application Colors: " + colorString);
        }

        /// <summary>
        /// Service method to reset the timeout timer, designed to be called by external components though their CyraNex Instance.
        /// </summary>
        internal void ResetTimeoutTimer()
        {
            if (this.TimeoutStopwatch != null)
            {
                this.TimeoutStopwatch.Restart();
            }
            else
            {
                this.TimeoutStopwatch = new Stopwatch();
                this.TimeoutStopwatch.Start();
            }
        }

        internal void SetBrowserLocal(string local)
        {
            this.ComponentData.SetLocal(local);
        }

        /// <summary>
        /// Method to refresh the theme - in cases where we need to force a theme reload.
        /// </summary>
        public async Task SetAndRefreshApplicationTheme()
        {
            // Theme source precedence: project, then tenant, then server.
            if (ApplicationStateContainer.CurrentProject != null)
            {
                await this.LoadProjectColors(this.GetCurrentProjectId());
                await this.RefreshApplicationTheme();

                return;
            }

            if (ApplicationStateContainer.CurrentTenant != null)
            {
                await this.LoadTenantColors();
                await this.RefreshApplicationTheme();
                return;
            }

            await this.LoadServerColors();
            await this.RefreshApplicationTheme();
        }

        private void LogFileUploadEvent(UploadFileLogEvent args)
        {
            var parameters = new Dictionary<string, string>
            {
                 { "Source Button", args.ButtonText?? ""},
                 { "Size", args.Size?? ""},
                 { "BasePath", args.BasePath?? ""},
                 { "FileName", args.FileName?? ""},
                 { "FileInputType", args.FileInputType?? ""},
                 { "InputReturnType", args.InputReturnType?? ""},
                 { "UploadDate", $"{args.UploadDate}"},
                 { "AdvanceUploaderDisabled", $"{CyraNexStaticInfo.AdvanceUploaderDisabled}"},
            };

            this.SendEntityGlobalLogSession("UploadFile", "", "", parameters);
        }

        public async Task LoadAppSettings()
        {
            this.LoadAppShellColors();
            this.LoadAppUIColors();

            // do same for chart colors
            await this.LoadChartColors();

            await this.RefreshApplicationTheme();
        }

        /// <summary>
        /// Loads the shell bar colors specifically for this application, overriding any default or saved indivisual app changes.
        /// </summary>
        private void LoadAppShellColors()
        {
            try
            {
                // Defaults are loaded first so colours from a previously opened app do not carry
                // over when this app has no shell setting.
                valdetor.Studio.ApplicationThemeManager.ApplicationTheme.LoadDefaultCustomAppColors();
                // Load and override colors
                var colorString = this.DbService.Database.AppSettings.GetSettingValueAsString(this.CurrentApp.AppId, AppSettingsKey.AppShellColors, null);
                if (!string.IsNullOrWhiteSpace(colorString))
                {
                    var colorSettings = valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetColorSettingsFromStringSettings(colorString);
                    if (colorSettings != null)
                    {
                        valdetor.Studio.ApplicationThemeManager.ApplicationTheme.LoadCustomApplicationColors(colorSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Auto loads the application colors and applications the custom component settings
        /// </summary>
        private void LoadAppUIColors()
        {
            try
            {
                // this is the main application theme of the app - including shell - which normally comes from the project
                // so save it here but exempt it from the individual app codes being loaded individual after this

                // See if there are color settings in the theme
                var colorString = this.DbService.Database.AppSettings.GetSettingValueAsString(this.CurrentApp.AppId, AppSettingsKey.AppUIColors, null);
                if (!string.IsNullOrWhiteSpace(colorString))
                {
                    var colorSettings = valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetColorSettingsFromStringSettings(colorString);
                    if (colorSettings != null)
                    {
                        valdetor.Studio.ApplicationThemeManager.ApplicationTheme.LoadApplicationColors(colorSettings);

                        // App-specific UI colours win. Tenant colours are used next, and defaults
                        // only last.
                        return;
                    }
                }

                // If no app specific colors, try to load tenant colors BEFORE defaulting
                if (HasTenant())
                {
                    var tenantColors = valdetor.Studio.Helpers.TenantSettingsHelper.LoadApplicationColorsSetting(GetCurrentTenantId());
                    if (tenantColors != null)
                    {
                        valdetor.Studio.ApplicationThemeManager.ApplicationTheme.UpdateApplicationColorList(tenantColors);
                        return;
                    }
                }

                // Final fallback - use defaults
                valdetor.Studio.ApplicationThemeManager.ApplicationTheme.LoadDefaultApplicationColors();
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Auto loads the application chart colors, falling back to the tenant chart colors and then the defaults
        /// </summary>
        private async Task LoadChartColors()
        {
            try
            {
                var colorString = this.DbService.Database.AppSettings.GetSettingValueAsString(this.CurrentApp.AppId, AppSettingsKey.AppChartColors, null);
                if (!string.IsNullOrWhiteSpace(colorString))
                {
                    var chartColorSettings = System.Text.Json.JsonSerializer.Deserialize<List<string>>(colorString);
                    if (chartColorSettings != null)
                    {
                        valdetor.Studio.ApplicationThemeManager.ApplicationTheme.SetChartColors(chartColorSettings);
                        return;
                    }
                }

                if (HasTenant())
                {
                    var tenantChartColors = await valdetor.Studio.Helpers.TenantSettingsHelper.LoadChartColorsSetting(GetCurrentTenantId());
                    if (tenantChartColors != null)
                    {
                        valdetor.Studio.ApplicationThemeManager.ApplicationTheme.SetChartColors(tenantChartColors);
                        return;
                    }
                }

                valdetor.Studio.ApplicationThemeManager.ApplicationTheme.LoadDefaultChartColors();
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError(ex);
            }
        }

        public async Task NavigateToAppItem(Guid appItemId)
        {
            try
            {
                var appItem = this.DbService.Database.MindizeApps.GetAppItemById(appItemId, this.GetCurrentUserId());
                if (appItem == null)
                {
                    this.Navigator.NavigateTo($"appnotfound?appMode=true");
                    return;
                }

                this.CurrentApp = appItem.App;
                if (this.CurrentApp == null)
                {
                    this.Navigator.NavigateTo($"appnotfound?appMode=true");
                    return;
                }

                valdetor.Studio.ApplicationThemeManager.ApplicationTheme.LoadDefaultCustomAppColors();

                // App items always run under the "USER" role before loading.
                await this.ImpersonateUserRole();
                await this.NavigateToAppItem(appItem);

                await this.LoadAppSettings();

            }
            catch (Exception ex)
            {
                this.LoadingAppItem = false;
                this.MessageService.ShowError("Unable to load item.", ex);
            }
        }

        public async Task NavigateToAppItem(TblAppItem appItem)
        {
            try
            {
                // A second request while one is loading is ignored instead of queued.
                if (this.LoadingAppItem)
                {
                    return;
                }

                this.CurrentAppItem = null;
                this.LoadingAppItem = true;
                await this.InvokeAsync(this.StateHasChanged);

                if (this.OnAppItemLoading != null)
                {
                    await this.OnAppItemLoading.Invoke();
                }

                // Only dashboard and analysis items resolve to a URL. Other types end through the
                // empty-URL branch.
                EntityType entityType = (EntityType)appItem.EntityType;
                if (appItem.EntityId != null)
                {
                    TblProject? project = null;
                    Guid? projectId = null;
                    string? navigationUrl = null;
                    this.CurrentAppItem = appItem;
                    switch (entityType)
                    {
                        case EntityType.Dashboard:
                            if (HasProject()) 
                            {
                                if (GetCurrentProjectId() != project?.ProjectId)
                                {
                                    project = this.DbService.Database.Projects.FindByDashboard((Guid)appItem.EntityId);
                                }
                                else
                                {
                                    projectId = GetCurrentProjectId();
                                }
                            }
                            else
                            {
                                project = this.DbService.Database.Projects.FindByDashboard((Guid)appItem.EntityId);
                            }
                            navigationUrl = $"dashboards/{appItem.EntityId}";
                            break;
                        case EntityType.Analysis:
                            // If project is currently displayed navigate directly to the url rather then load project.
                            if (HasProject())
                            {
                                if (GetCurrentProjectId() != project?.ProjectId)
                                {
                                    project = this.DbService.Database.Projects.FindByAnalysis((Guid)appItem.EntityId);
                                }
                                else
                                {
                                    projectId = GetCurrentProjectId();
                                }

                            }
                            else
                            {
                                project = this.DbService.Database.Projects.FindByAnalysis((Guid)appItem.EntityId);
                            }
                            navigationUrl = $"analysis/{appItem.EntityId}";
                            break;
                    }

                    if (string.IsNullOrWhiteSpace(navigationUrl))
                    {
                        this.LoadingAppItem = false;

                        if (this.OnAppItemLoaded != null)
                        {
                            await this.OnAppItemLoaded.Invoke();
                        }

                        return;
                    }

                    // Neither a project to load nor a current project id means the item cannot be
                    // reached.
                    if (project == null && projectId == null)
                    {
                        this.LoadingAppItem = false;
                        if (this.OnAppItemLoaded != null)
                        {

                            await this.OnAppItemLoaded.Invoke();
                        }

                        this.Navigator.NavigateTo($"appnotfound?appMode=true");
                        return;
                    }

                    // Load the project to context - tenant might need to load as well but project load will be checking that and loading tenant data automatically           
                    if (this.HasTenant())
                    {
                        if (project != null && this.GetCurrentTenantId() != project.TenantId)
                        {
                            await this.LoadTenant(project.TenantId, true);
                        }
                    }
                    else if (project != null)
                    {
                        await this.LoadTenant(project.TenantId, true);
                    }

                    // Check if we should navigate directly using the projectID, bypasses project related data retrival
                    if (projectId != null)
                    {   
                        await this.LoadProjectWithProgress((Guid)projectId);
                    }
                    else if (project != null)
                    {   
                        await this.LoadProjectWithProgress(project.ProjectId);
                    }
                    

                    var launchEntityAlreadyLoaded = false;

                    if (this.HasProject()) 
                    {
                        ValdetorProject loadedProject = GetCurrentProject();
                        switch (entityType)
                        {
                            case EntityType.Dashboard:
                                launchEntityAlreadyLoaded = loadedProject.FindDashboardById((Guid)appItem.EntityId) != null;
                                break;
                            case EntityType.Analysis:
                                launchEntityAlreadyLoaded = loadedProject.FindNotebookById((Guid)appItem.EntityId) != null;
                                break;
                        }
                    }
                   
                    // The entity must exist in the loaded project, which is filtered by role.
                    // Otherwise the item is treated as not found.
                    if (launchEntityAlreadyLoaded)
                    {
                        // Going through "apploading" resets the app shell before the item route.
                        this.Navigator.NavigateTo("apploading?appMode=true", false, false);

                        await Task.Delay(1);
                        await this.InvokeAsync(this.StateHasChanged);

                        //Navigate after load is finished
                        this.Navigator.NavigateTo($"{navigationUrl}?appItemId={this.CurrentAppItem.AppItemId}&appMode=true", false, false);
                    }
                    else 
                    {
                        this.Navigator.NavigateTo($"appnotfound?appMode=true");
                        this.LoadingAppItem = false;

                        if (this.OnAppItemLoaded != null)
                        {
                            await this.OnAppItemLoaded.Invoke();
                        }
                        return;
                    }
                    
                }
                else
                {
                    return;
                }

                this.LoadingAppItem = false;

                if (this.OnAppItemLoaded != null)
                {
                    await this.OnAppItemLoaded.Invoke();
                }

                this.ActionLogScoped.LogSimpleAction("Load", $"App Id: {this.CurrentAppItem?.AppId}", "AppItem",
                    this.CurrentAppItem?.AppItemId, this.CurrentAppItem?.Title);
                this.SendEntityGlobalLogSession(GlobalActionConstants.LoadAppItem, "Apps",
                    $"Loaded App Item: " + this.CurrentAppItem?.Title, null);
            }
            catch (Exception ex)
            {
                this.CurrentAppItem = null;
                this.LoadingAppItem = false;
                this.MessageService.ShowError("Unable to load item.", ex);
            }
        }

        /// <summary>
        /// Checks if tenant has pre-release enabled
        /// </summary>
        /// <returns></returns>
        public bool IsPreReleaseEnabled()
        {
            return this.ApplicationStateContainer.CurrentTenant == null ? false : this.ApplicationStateContainer.CurrentTenant.PreRelease;
        }

        /// <summary>
        /// Ensures all enriched datasets for the current project have base knowledge investigations
        /// This makes base knowledge available for cp:/kb commands
        /// </summary>
        private async Task EnsureBaseKnowledgeInvestigationsAsync(Guid projectId)
        {
            try
            {
                var enrichedDatasets = DbService.Database.Datasets.GetAllEnrichedDatasetsForProject(projectId);
                if (!enrichedDatasets.Any())
                {
                    Log.LogDebug("No enriched datasets found for project {ProjectId}", projectId);
                    return;
                }

                Log.LogInformation("Found {Count} enriched datasets for project {ProjectId}", enrichedDatasets.Count(), projectId);

                var investigationIO = new InvestigationIO(projectId, this.DbService.Database);
                // A missing user falls back to Guid.Empty as the creator id.
                var userId = this.ApplicationStateContainer.CurrentUser?.UserId ?? Guid.Empty;

                foreach (var dataset in enrichedDatasets)
                {
                    investigationIO.EnsureBaseKnowledgeInvestigation(projectId, dataset.DatasetId, dataset.DatasetName, userId);
                }

                Log.LogInformation("Base knowledge investigations ensured for {Count} enriched datasets", enrichedDatasets.Count());
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error ensuring base knowledge investigations for project {ProjectId}", projectId);
                // Don't throw - this is a non-critical operation
            }
        }
    }
}
