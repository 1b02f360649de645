/*
 * Blazor page at /apps that lists the current tenant's apps and splits them into the user's own
 * apps and shared apps. After the first render it may switch tenant from the query string, then
 * loads the list through GetApps, which sorts apps by name and then newest first. Each dialog has
 * an open method that sets CurrentAppId and a visibility flag, and a close method that clears
 * both. Each handler for a finished dialog closes it and then reloads with the current
 * ShowingAllApps filter, so the list stays in step with the filter on screen. Permission checks
 * decide whether the user can open an app or take ownership of it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Types;
using valdetor.Super.Components.Button;
using valdetor.Studio.Shared.Components;
using valdetor.Studio.Shared.Components.Dropdown;
using valdetor.Studio.Shared.Layout;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.ExportData;
using valdetor.Shared.Helpers;
using valdetor.Api.Dto;
using valdetor.Roles;
using MessageService = valdetor.Shared.Services.MessageService;
using Newtonsoft.Json;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Status;
using valdetor.ComponentBus;

namespace valdetor.Studio.Shared.Pages.ValdetorApps
{
    [Authorize(Policy = "LoggedInPolicy")]
    [Layout(typeof(ValdetorLayout))]
    [Route("/apps")]
    public partial class ValdetorAppsIndex : ComponentBase
    {
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Inject] public required ValdetorDbService DbService { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ISessionBus SessionBus { get; set; }

        [Inject]
        public required NavigationManager Navigator { get; set; }

        [Inject]
        public required ExportDataService ExportDataService { get; set; }

        [Inject]
        public required IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Bound from the TenantId query-string value; null or Guid.Empty leaves the tenant already
        /// in the application state in place.
        /// </summary>
        [SupplyParameterFromQuery]
        public Guid? TenantId { get; set; } = null;

        public ValdetorDropdown? DropdownRef { get; set; }

        private bool isExporting = false;

        public bool Loading { get; private set; } = false;

        public List<TblApp>? Apps { get; private set; }

        public AppViewType CurrentViewType { get; set; } = AppViewType.Grid;

        public int SkipAmount { get; set; } = 8;

        public bool CreateDialogVisible { get; set; } = false;

        public bool AssignUserDialogVisible { get; private set; }

        /// <summary>
        /// One id is shared by the create, assign-user, delete and editor dialogs, so closing any
        /// of them clears it for all of them.
        /// </summary>
        public Guid? CurrentAppId { get; private set; } = null;

        /// <summary>
        /// Every reload after a dialog closes reuses this filter, so the list keeps whichever scope
        /// the user last chose.
        /// </summary>
        public bool ShowingAllApps { get; private set; }

        public bool DeleteAppDialogVisible { get; private set; }

        public bool CollapseSharedApp { get; set; } = false;

        public bool CollapseMyApp { get; set; } = false;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    // The tenant is reloaded only when a non-empty TenantId is supplied and it
                    // differs from the current tenant. For example, with tenant A loaded,
                    // ?TenantId=B loads B, while ?TenantId=A or no value skips the load.
                    if (ApplicationState.ApplicationStateContainer?.CurrentTenant?.TenantId != TenantId &&
                        TenantId != null &&
                        TenantId != Guid.Empty)
                    {
                        await ApplicationState.LoadTenant(TenantId.Value);
                    }

                    ApplicationState.GetCurrentRole();

                    // The first load always starts with the filter set to my apps, whatever the
                    // filter was before.
                    ShowingAllApps = false;
                    await GetApps(ShowingAllApps);
                }
                catch (Exception error)
                {
                    MessageService.ShowError(error);
                }
            }
        }

        private async Task GetApps(bool showAll = false)
        {
            try
            {
                // Task.Delay(1) yields so that the Loading state renders before the database query
                // starts.
                Loading = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                // showAll picks the query for all tenant apps or for the user's own apps. Both
                // results get the same sort: name ascending, then DateCreated descending, so two
                // apps with the same name show the newer one first.
                if (showAll)
                {
                    var apps = await DbService.Database.MindizeApps.GetAllTenantAppsAsync(ApplicationState.GetCurrentTenantId());

                    Apps = apps
                    .OrderBy(x => x.Name)
                    .ThenByDescending(x => x.DateCreated)
                    .ToList();
                }
                else
                {
                    var apps = await DbService.Database.MindizeApps.GetMyTenantAppsAsync(ApplicationState.GetCurrentTenantId());

                    Apps = apps
                        .OrderBy(x => x.Name)
                        .ThenByDescending(x => x.DateCreated)
                        .ToList();
                }

                // These two groupings are computed here only to put their counts into the global
                // log entry.
                var myApps = GetMyApps();
                var sharedApps = GetSharedApps();

                ApplicationState.SendEntityGlobalLogSession(valdetor.Api.Dto.GlobalLog.GlobalActionConstants.ListApps, "Apps", $"App counts - My apps: {myApps.Length} Shared: {sharedApps.Length}");

                Loading = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception error)
            {
                MessageService.ShowError(error);
            }
        }

        /// <summary>
        /// Shared apps are every loaded app that GetMyApps does not return. Except also drops
        /// duplicate entries from the result.
        /// </summary>
        private TblApp[] GetSharedApps()
        {
            var userId = ApplicationState.GetCurrentUserId();

            if (Apps == null)
                return Array.Empty<TblApp>();

            var myApps = GetMyApps();

            return Apps
                .Except(myApps)
                .ToArray();
        }

        /// <summary>
        /// An app counts as mine only if it has at least one permission and every permission
        /// belongs to the current user. For example, permissions {me} give mine, {me, other} give
        /// shared, and no permissions also give shared.
        /// </summary>
        private TblApp[] GetMyApps()
        {
            var userId = ApplicationState.GetCurrentUserId();

            if (Apps == null)
                return Array.Empty<TblApp>();

            return Apps
                .Where(x =>
                    x.TblAppPermissions.Any()
                    && x.TblAppPermissions.All(p => p.UserId == userId)
                )
                .OrderBy(x => x.Name)
                .ThenByDescending(x => x.DateCreated)
                .ToArray();
        }

        /// <summary>
        /// The create dialog is closed first, because that also clears CurrentAppId, and then the
        /// list is reloaded so the new app appears.
        /// </summary>
        private async Task HandleCreateAppDialog()
        {
            CloseCreateDialog();
            await GetApps(ShowingAllApps);
        }

        private void CloseCreateDialog()
        {
            CreateDialogVisible = false;
            CurrentAppId = null;
            StateHasChanged();
        }

        private AppPermission[] GetAppPermissions(TblApp app)
        {
            return app.GetAppPermissions();
        }

        /// <summary>
        /// Users without permission on the app get an information message instead of navigating.
        /// </summary>
        private async Task GoToApp(TblApp app)
        {
            try
            {
                if (app.HasPermission(ApplicationState.GetCurrentUserId()))
                {
                    var url = $"app?appId={app.AppId}";

                    // A TENANTADMIN opens the app in a new browser tab through JS interop, which
                    // needs an absolute URL built from BaseUri. Other roles navigate in place
                    // using the relative URL.
                    if (ApplicationState.GetCurrentRole().IsCurrentRole("TENANTADMIN"))
                    {
                        await JSRuntime.InvokeVoidAsync("open", Navigator.BaseUri + url, "_blank");
                    }
                    else
                    {
                        Navigator.NavigateTo(url);
                    }

                }
                else
                {
                    MessageService.ShowInformation("Permission required to view app.");
                }

            }
            catch (Exception e)
            {
                MessageService.ShowError(e);
            }
        }

        /// <summary>
        /// CurrentAppId is set before the dialog becomes visible, so the dialog has the app id when
        /// it first renders.
        /// </summary>
        private async Task OpenAssignUserDialog(TblApp TblApp)
        {
            CurrentAppId = TblApp.AppId;
            AssignUserDialogVisible = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private async Task HandleAssignUserDialogChanges()
        {
            await CloseAssignUserDialog();
            await GetApps(ShowingAllApps);
        }

        private async Task CloseAssignUserDialog()
        {
            CurrentAppId = null;
            AssignUserDialogVisible = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// This public method opens the same editor as OpenAppEditorDialog, but it yields and
        /// re-renders asynchronously.
        /// </summary>
        public async Task OpenEditAppDialog(TblApp TblApp)
        {
            CurrentAppId = TblApp.AppId;
            AppEditorVisible = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private async Task ToggleShowAllApps(bool value)
        {
            ShowingAllApps = value;
            await GetApps(ShowingAllApps);
        }

        /// <summary>
        /// Only ADMINISTRATOR and TENANTADMIN roles may add themselves to an app. For them, the
        /// result is true when the app has no permissions (null or empty) or when the current user
        /// does not already own it. An admin who has only a non-owner permission gets true; an
        /// admin who is already the owner gets false.
        /// </summary>
        private bool AllowedToAdd(TblApp app)
        {
            var currentRole = ApplicationState.GetCurrentRole();
            var allowedRoles = new List<ValdetorRole>
            {
                "ADMINISTRATOR",
                "TENANTADMIN"
            };

            var allowToAdd = currentRole.IsCurrentRoleOneOf(allowedRoles);

            if (allowToAdd)
            {
                if (app.TblAppPermissions == null)
                    return true;
                if (app.TblAppPermissions.Count == 0)
                    return true;

                return !app.TblAppPermissions.Any(x => x.UserId == ApplicationState.GetCurrentUserId() && x.IsOwner);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// If the user has no permission row on the app, a new owner permission is added; otherwise
        /// the existing row is promoted to owner. The list is then reloaded so the ownership change
        /// shows.
        /// </summary>
        private async Task AssignSelfToApp(TblApp app)
        {
            try
            {
                // The match goes through each permission's User navigation, so that navigation
                // must be loaded on the app's permissions.
                var existingPermission = app.TblAppPermissions.FirstOrDefault(x => x.User.UserId == ApplicationState.GetCurrentUserId());
                if (existingPermission == null)
                {
                    DbService.Database.AppPermissions.AddPermission(
                        app.AppId,
                        ApplicationState.GetCurrentUserId(),
                        isOwner: true);
                }
                else
                {
                    await DbService.Database.AppPermissions.SetAppPermissionOwner(existingPermission.AppPermissionId, true);
                }

                await GetApps(ShowingAllApps);
            }
            catch (Exception error)
            {
                MessageService.ShowError(error);
            }
        }

        private async Task OpenDeleteAppDialog(TblApp TblApp)
        {
            CurrentAppId = TblApp.AppId;
            DeleteAppDialogVisible = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private async Task CloseDeleteAppDialog()
        {
            CurrentAppId = null;
            DeleteAppDialogVisible = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Leaving the page is handed to the application state, which chooses the target page.
        /// </summary>
        private async Task GoBackToCurrentApp()
        {
            await ApplicationState.NavigateToBestPage();
        }

        private async Task HandleAppDeleted()
        {
            await CloseDeleteAppDialog();
            await GetApps(ShowingAllApps);
        }

        private bool IsAppOwner(TblApp app)
        {
            return app.IsOwner(ApplicationState.GetCurrentUserId());
        }

        /// <summary>
        /// Switching view mode also resets the filter to my apps and reloads the list.
        /// </summary>
        public async Task SwitchViewMode(AppViewType viewmode)
        {
            CurrentViewType = viewmode;
            ShowingAllApps = false;
            await GetApps(ShowingAllApps);
        }

        #region App Editor

        /// <summary>
        /// Both OpenEditAppDialog and OpenAppEditorDialog set this flag, so either one opens the
        /// editor.
        /// </summary>
        private bool AppEditorVisible = false;

        /// <summary>
        /// When no appId is given, CurrentAppId is left null.
        /// </summary>
        private void OpenAppEditorDialog(Guid? appId = null)
        {
            AppEditorVisible = true;
            CurrentAppId = appId;
            StateHasChanged();
        }

        private void CloseAppEditorDialog()
        {
            CurrentAppId = null;
            AppEditorVisible = false;
            StateHasChanged();
        }

        private async Task HandleUpdateAppEditorDialog()
        {
            CloseAppEditorDialog();
            await GetApps(ShowingAllApps);
        }

        #endregion

        /// <summary>
        /// The trial app is created through a new ValdetorDatabase instance instead of the injected
        /// DbService, and it belongs to the current tenant.
        /// </summary>
        private async Task CreateDummyApp()
        {
            var database = new ValdetorDatabase(null);

            // 1. Create the App
            var appGuid = database.Apps.CreateTrialMenu(ApplicationState.GetCurrentTenantId());

            // 2. Download the App Settings.
            var appSettings = database.Apps.LoadAppMenu(ApplicationState.GetCurrentTenantId(), appGuid);
            var appSettingsJson = JsonConvert.SerializeObject(appSettings, Newtonsoft.Json.Formatting.Indented);

            // GetApps() without an argument uses the my-apps query, so the new app is assigned to
            // the user only if that query returns it.
            await GetApps();

            var app = Apps?.FirstOrDefault(x => x.AppId == appGuid);
            if (app != null)
            {
                await AssignSelfToApp(app);
            }
        }

        /// <summary>
        /// Each permission becomes one line in the form "DisplayName - RoleAlias", with a line
        /// break after every line including the last. An empty sequence gives an empty string.
        /// </summary>
        private string GetOverflowAppPermissions(IEnumerable<AppPermission> appPermissions)
        {
            var strBuilder = new StringBuilder();
            foreach (var permission in appPermissions)
            {
                strBuilder.AppendLine($"{permission.DisplayName} - {permission.RoleAlias}");
            }

            return strBuilder.ToString();
        }
        /// <summary>
        /// The date is formatted with the "d" short-date pattern in the tenant's culture. en-US is
        /// used only when the tenant id is null, which happens when ApplicationState is null.
        /// </summary>
        private string FormatDate(DateTime dateTime)
        {
            var tenantId = ApplicationState?.GetCurrentTenantId();
            var cultureInfo = CultureInfo.GetCultureInfo(tenantId.HasValue ? GetFormatHelper.GetTenantDateTimeFormatCode(tenantId.Value) : "en-US");
            return dateTime.ToString("d", cultureInfo);
        }
    }
}
