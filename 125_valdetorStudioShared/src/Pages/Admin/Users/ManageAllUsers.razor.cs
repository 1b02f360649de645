/*
 * Admin page that lists every user across tenants, shows summary counts, and lets an authorized
 * user search, sort, hide disabled users, edit a user, flip a user's disabled flag, change tenant
 * assignments and export the visible list to Excel. BuildRenderTree builds all markup by hand from
 * component state, and each handler sets state, calls the database service, then asks for a
 * re-render. PopulateUsers is the central refresh: it reloads users, recomputes counts, then
 * filters, searches and sorts the visible list in that order. All dialogs share SelectedUser; each
 * opens through a Show method and closes through a Close method.
 */
using valdetor.DatabaseRepository.Models;
using valdetor.DatabaseRepository;
using valdetor.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using valdetor.ComponentBus;
using valdetor.Studio.Shared.Components;
using valdetor.Studio.Shared.Layout;
using valdetor.Super;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;
using valdetor.Shared.Helpers;
using Microsoft.AspNetCore.Authorization;
using ClosedXML.Excel;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Pages.Admin.Users
{
    /// <summary>
    /// Only callers that satisfy the ManageTenantsPolicy authorization policy reach the page, which
    /// is served at /admin/users/manage and renders inside ValdetorLayout.
    /// </summary>
    [Authorize(Policy = "ManageTenantsPolicy")]
    [Layout(typeof(ValdetorLayout))]
    [Route("/admin/users/manage")]
    public class ManageAllUsers : ComponentBase
    {

        /// <summary>
        /// Read only by FormatDateTime to find the current tenant's date format; it is accessed
        /// with the null-conditional operator, so a missing state falls back to the en-US culture.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Every read and write on this page goes through DbService.Database, whose presence is
        /// checked once on the first render before any query runs.
        /// </summary>
        [Inject] public required ValdetorDbService DbService { get; set; }
        /// <summary>
        /// Every call uses the null-conditional operator, so if the service is absent the
        /// notification is skipped rather than throwing inside a handler.
        /// </summary>
        [Inject] public required MessageService MessageService { get; set; }
        [Inject] public required ISessionBus SessionBus { get; set; }
        /// <summary>
        /// Used only by ExportToExcel to hand the finished workbook to the browser as a download.
        /// </summary>
        [Inject] public required IJSRuntime JSRuntime { get; set; }
        /// <summary>
        /// Keys given extra arguments have those values formatted into the resource string; for
        /// example, UserAddedToTenant receives the user's display name and the tenant's display
        /// name.
        /// </summary>
        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// The rows the grid draws and the Excel export writes: AllUsers after the disabled filter,
        /// the search text and the current sort. It is null when the database returned no list, in
        /// which case the grid area stays empty.
        /// </summary>
        public List<ManageUserDataObject>? Users { get; private set; }
        /// <summary>
        /// Every user from the most recent reload, whatever the filters; PopulateUsers replaces it
        /// on each refresh, and the visible Users list is derived from it.
        /// </summary>
        public List<ManageUserDataObject>? AllUsers { get; private set; }
        /// <summary>
        /// Set in OnInitialized and cleared after the first load. While true, only the spinner is
        /// drawn below the title bar. If the first load throws, it stays true and the spinner
        /// remains.
        /// </summary>
        public bool Loading { get; private set; }
        /// <summary>
        /// Remembers the checkbox so that every later PopulateUsers call, after a dialog closes or
        /// a save, rebuilds the list with the same disabled-user filter.
        /// </summary>
        public bool ShowDisabledUsers { get; private set; } = false;

        /// <summary>
        /// Shared target of every dialog. A dialog is drawn only when its flag is set and this is
        /// non-null. The add-tenant dialog leaves it untouched because the manage-tenants dialog
        /// stays open beneath it.
        /// </summary>
        public ManageUserDataObject? SelectedUser { get; private set; }
        /// <summary>
        /// Tenant assignments of SelectedUser. They are loaded when the manage-tenants dialog opens
        /// and reloaded after each add or remove. Their TenantIds decide which tenants
        /// ShowAddTenant offers.
        /// </summary>
        public List<TblUserTenant>? UserTenants { get; private set; }

        // Edit user properties
        public int EditRoleId { get; private set; }
        /// <summary>
        /// These fields, together with EditRoleId above and EditDisplayName further down, are
        /// working copies filled by ShowEditUser. The edit dialog binds to them, so changes do not
        /// touch the grid row; SaveEditUser copies them onto a freshly loaded user record.
        /// </summary>
        public bool EditDisabled { get; private set; }
        public bool EditIsServiceAccount { get; private set; }
        /// <summary>
        /// Required when EditIsServiceAccount is set: SaveEditUser refuses to save a service
        /// account while this is null. Null is also the value of the placeholder option in the
        /// home-tenant select.
        /// </summary>
        public Guid? EditHomeTenantId { get; private set; }

        // Dropdown data for edit user
        public List<TblRole>? AvailableRoles { get; private set; }
        /// <summary>
        /// All tenants, sorted by display name, for the home-tenant select; AvailableRoles above
        /// feeds the role select. Both are loaded by ShowEditUser and cleared by
        /// CloseEditUserDialog.
        /// </summary>
        public List<TblTenant>? AvailableTenants { get; private set; }

        // Dialog states
        public bool ShowUserDetailsDialog { get; private set; } = false;
        /// <summary>
        /// Each flag is set by one Show method and cleared by its Close method. The add-tenant flag
        /// is set while the manage-tenants flag is still true, so both dialogs exist at once, with
        /// the add dialog drawn later in the tree.
        /// </summary>
        public bool ShowManageTenantsDialog { get; private set; } = false;
        public bool ShowDisableUserDialog { get; private set; } = false;
        public bool ShowEditUserDialog { get; private set; } = false;
        public bool ShowAddTenantDialog { get; private set; } = false;
        /// <summary>
        /// While true, a full-screen overlay with a spinner covers the page. ExportToExcel clears
        /// it in a finally block, so the overlay goes away even if the export fails.
        /// </summary>
        public bool ExportingToExcel { get; private set; } = false;

        // Add to Tenant dialog properties
        public List<TblTenant>? AvailableTenantsToAdd { get; private set; }
        /// <summary>
        /// Bound to the add-tenant select. It stays null while the placeholder option is chosen,
        /// which keeps the Add button disabled and makes AddUserToTenant return early.
        /// </summary>
        public Guid? SelectedTenantToAdd { get; private set; }

        /// <summary>
        /// These four counts come from the full user list, not the filtered or searched one. For
        /// example, 10 users with 3 disabled and 2 enabled ITAdmin users give 10, 7, 3 and 2. If
        /// the database returns null, the previous values are kept.
        /// </summary>
        public int TotalUsers { get; private set; }
        public int ActiveUsers { get; private set; }
        public int DisabledUsers { get; private set; }
        public int ServerAdmins { get; private set; }

        /// <summary>
        /// Marks the page as loading so the first render shows the spinner. Users are fetched
        /// later, in OnAfterRenderAsync, after that first render.
        /// </summary>
        protected override void OnInitialized()
        {
            Loading = true;
        }

        /// <summary>
        /// Does its work only on the first render: it verifies the database, loads users, clears
        /// Loading and renders again. Later renders pass straight through. Any exception is shown
        /// through MessageService, and Loading then stays true.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                // The ArgumentNullException thrown here is caught by the handler below and
                // reported as a retrieval error, so the users query never runs without a database.
                if (firstRender && DbService?.Database == null)
                {
                    throw new ArgumentNullException("DbService", "Database is null");
                }

                if (firstRender)
                {
                    PopulateUsers(false);
                    Loading = false;
                    // Awaiting a one-millisecond delay makes the method yield before
                    // StateHasChanged queues the render that replaces the spinner. Most handlers
                    // below end with the same delay-then-render pair.
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception ex)
            {
                MessageService?.ShowError(L["Admin.Users.ErrorRetrieving"], ex);
            }
        }

        /// <summary>
        /// Rebuilds everything the grid shows, and the order of steps matters. For example, with
        /// includeDisabled false, SearchText "smi" and DisplayName ascending: disabled users are
        /// dropped, then users whose email or name contains "smi" in any case are kept, then the
        /// result is ordered by name.
        /// </summary>
        private void PopulateUsers(bool includeDisabled)
        {
            // A null result passes through the null-conditional operator, so allUsers and Users
            // become null. Each record is wrapped in a new ManageUserDataObject, so every refresh
            // produces new row objects.
            var allUsers = DbService.Database.Users.GetAllUsersAcrossTenantsData(true)
                ?.Select(x => new ManageUserDataObject(x)).ToList();

            if (allUsers != null)
            {
                // Cache totals by loading all users
                TotalUsers = allUsers.Count;
                ActiveUsers = allUsers.Count(u => !u.Disabled);
                DisabledUsers = allUsers.Count(u => u.Disabled);
                // Counts only enabled users whose RoleName is exactly "ITAdmin", using ordinal,
                // case-sensitive string equality.
                ServerAdmins = allUsers.Count(u => u.RoleName == "ITAdmin" && !u.Disabled);
            }

            AllUsers = allUsers;

            // Apply filter first, then search
            if (includeDisabled)
            {
                // Builds a separate list object, so Users and AllUsers never share one list. The
                // later search and sort steps reassign Users and leave AllUsers complete.
                Users = allUsers != null ? new List<ManageUserDataObject>(allUsers) : null;
            }
            else
            {
                // Hides disabled users. Their numbers still appear in the summary cards, which
                // were counted from the full list above.
                Users = allUsers?.Where(u => !u.Disabled).ToList();
            }

            // Search runs before sort, so ApplySorting orders only the rows that matched.
            ApplySearchFilter();
            ApplySorting();
        }

        /// <summary>
        /// Replaces Users with a copy ordered by SortColumn and SortAscending. It does nothing when
        /// Users is null. It is called from PopulateUsers and from SortBy.
        /// </summary>
        private void ApplySorting()
        {
            if (Users == null) return;

            // Each arm builds a new list with LINQ's stable OrderBy, so ties keep their previous
            // order. False sorts before true, so active users come first when ascending. A missing
            // LastLogin becomes DateTime.MinValue, so users who never logged in come first
            // ascending and last descending. An unknown column name keeps the current order.
            List<ManageUserDataObject>? sortedList = SortColumn switch
            {
                "Email" => SortAscending ? Users.OrderBy(u => u.Email).ToList() : Users.OrderByDescending(u => u.Email).ToList(),
                "DisplayName" => SortAscending ? Users.OrderBy(u => u.DisplayName).ToList() : Users.OrderByDescending(u => u.DisplayName).ToList(),
                "RoleName" => SortAscending ? Users.OrderBy(u => u.RoleName).ToList() : Users.OrderByDescending(u => u.RoleName).ToList(),
                "TenantCount" => SortAscending ? Users.OrderBy(u => u.TenantCount).ToList() : Users.OrderByDescending(u => u.TenantCount).ToList(),
                "Disabled" => SortAscending ? Users.OrderBy(u => u.Disabled).ToList() : Users.OrderByDescending(u => u.Disabled).ToList(),
                "LastLogin" => SortAscending ? Users.OrderBy(u => u.LastLogin ?? DateTime.MinValue).ToList() : Users.OrderByDescending(u => u.LastLogin ?? DateTime.MinValue).ToList(),
                _ => Users
            };

            // Strings are compared with the default culture-sensitive comparer, so Email,
            // DisplayName and RoleName order as the current culture collates them.
            Users = sortedList;
        }

        /// <summary>
        /// Updated on every input event by the search box binder, but read only by
        /// ApplySearchFilter. The list therefore changes only when the keyup handler calls
        /// FilterUsers, which runs PopulateUsers.
        /// </summary>
        public string SearchText { get; set; } = string.Empty;
        /// <summary>
        /// Holds one of the column keys passed by the sortable headers. The default of DisplayName
        /// ascending applies until a header is clicked.
        /// </summary>
        public string SortColumn { get; private set; } = "DisplayName";
        public bool SortAscending { get; private set; } = true;

        /// <summary>
        /// Keeps users whose Email or DisplayName contains the search text. Both sides are
        /// lowercased with the invariant culture, so "ANN" matches a name such as "Joanna". Empty
        /// or whitespace-only text keeps everyone. Other text is not trimmed, so a leading space
        /// must also appear in the value.
        /// </summary>
        private void ApplySearchFilter()
        {
            if (Users == null) return;

            if (string.IsNullOrWhiteSpace(SearchText)) return;

            var searchLower = SearchText.ToLowerInvariant();
            Users = Users.Where(u =>
                u.Email.ToLowerInvariant().Contains(searchLower) ||
                u.DisplayName.ToLowerInvariant().Contains(searchLower)
            ).ToList();
        }

        /// <summary>
        /// Runs on each key release in the search box. Every keystroke reloads users from the
        /// database through PopulateUsers, which also applies the current ShowDisabledUsers filter
        /// and sort.
        /// </summary>
        private async Task FilterUsers()
        {
            PopulateUsers(ShowDisabledUsers);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Clicking the current sort column flips its direction; clicking another column makes it
        /// current and ascending. Starting from DisplayName, clicking Email gives ascending, a
        /// second click gives descending and a third gives ascending again. Only the current Users
        /// list is reordered; nothing is reloaded.
        /// </summary>
        private async Task SortBy(string columnName)
        {
            if (SortColumn == columnName)
            {
                SortAscending = !SortAscending;
            }
            else
            {
                SortColumn = columnName;
                SortAscending = true;
            }

            ApplySorting();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Stores the checkbox value before reloading, so refreshes triggered later by dialogs keep
        /// the same choice.
        /// </summary>
        private async Task ToggleDisabledUsers(bool show)
        {
            ShowDisabledUsers = show;

            PopulateUsers(show);
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Shows the row object as it is, without a database read, so the details reflect the most
        /// recent reload.
        /// </summary>
        private async Task ShowUserDetails(ManageUserDataObject user)
        {
            SelectedUser = user;
            ShowUserDetailsDialog = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Clearing SelectedUser together with the flag removes the dialog from the next render.
        /// </summary>
        private async Task CloseUserDetailsDialog()
        {
            ShowUserDetailsDialog = false;
            SelectedUser = null;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Loads the assignments before raising the flag, so the dialog's first render already has
        /// the list or the no-assignments panel.
        /// </summary>
        private async Task ShowManageTenants(ManageUserDataObject user)
        {
            SelectedUser = user;
            UserTenants = DbService.Database.Users.GetAssignedTenants(user.UserId).ToList();
            ShowManageTenantsDialog = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Clears the selection and assignments, then reloads the grid so the tenant count and
        /// tenant names reflect any adds or removes made in the dialog.
        /// </summary>
        private async Task CloseManageTenantsDialog()
        {
            ShowManageTenantsDialog = false;
            SelectedUser = null;
            UserTenants = null;

            // Refresh the users list to show updated tenant count
            PopulateUsers(ShowDisabledUsers);

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Offers only tenants not already in UserTenants, sorted by display name. For example, 5
        /// tenants with 2 assigned give 3 options. If UserTenants is null, the empty set offers all
        /// tenants. The manage-tenants dialog stays open underneath.
        /// </summary>
        private async Task ShowAddTenant()
        {
            if (SelectedUser == null) return;

            // Load all tenants and filter out already assigned ones
            var allTenants = DbService.Database.Tenants.GetAllTenants().ToList();
            var assignedTenantIds = UserTenants?.Select(ut => ut.TenantId).ToHashSet() ?? new HashSet<Guid>();

            AvailableTenantsToAdd = allTenants.Where(t => !assignedTenantIds.Contains(t.TenantId)).OrderBy(t => t.DisplayName).ToList();
            SelectedTenantToAdd = null;
            ShowAddTenantDialog = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Clears only the add dialog's own state. SelectedUser and UserTenants stay set because
        /// the manage-tenants dialog is still open.
        /// </summary>
        private async Task CloseAddTenantDialog()
        {
            ShowAddTenantDialog = false;
            AvailableTenantsToAdd = null;
            SelectedTenantToAdd = null;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Needs both a selected user and a chosen tenant. The tenant is looked up first so
        /// messages can show its name; if it is not found, the method stops with an error. A false
        /// result from the repository is reported as an existing assignment. On success, the
        /// assignments and grid are reloaded and only the add dialog closes.
        /// </summary>
        private async Task AddUserToTenant()
        {
            if (SelectedUser == null || !SelectedTenantToAdd.HasValue)
                return;

            try
            {
                // Get tenant name before adding
                var selectedTenant = DbService.Database.Tenants.GetAllTenants().FirstOrDefault(t => t.TenantId == SelectedTenantToAdd.Value);

                if (selectedTenant == null)
                {
                    MessageService?.ShowError(L["Admin.Users.TenantNotFound"]);
                    return;
                }

                // The repository call is awaited. Its boolean result, not an exception, separates
                // an add that happened from one the repository declined.
                bool success = await DbService.Database.Users.AddUserToTenant(SelectedUser.UserId, SelectedTenantToAdd.Value);

                if (success)
                {
                    MessageService?.ShowSuccess(L["Admin.Users.UserAddedToTenant", SelectedUser.DisplayName, selectedTenant.DisplayName]);

                    // Refresh user's tenants
                    UserTenants = DbService.Database.Users.GetAssignedTenants(SelectedUser.UserId).ToList();

                    // Refresh the users list to show updated tenant count
                    PopulateUsers(ShowDisabledUsers);

                    // CloseAddTenantDialog clears SelectedTenantToAdd, which is safe here because
                    // the id was already used above. The manage-tenants dialog then shows the
                    // reloaded list.
                    await CloseAddTenantDialog();
                    await InvokeAsync(StateHasChanged);
                }
                else
                {
                    MessageService?.ShowWarning(L["Admin.Users.UserAlreadyAssigned", selectedTenant.DisplayName]);
                }
            }
            catch (Exception ex)
            {
                MessageService?.ShowError(L["Admin.Users.FailedAddToTenant"], ex);
            }
        }

        /// <summary>
        /// Called by a Remove button in the manage-tenants dialog with the tenant id and the name
        /// to show, which is the display name or "Unknown". A false result is reported as the user
        /// not being assigned. On success, both lists reload and the dialog stays open.
        /// </summary>
        private async Task RemoveUserFromTenant(Guid tenantId, string tenantName)
        {
            if (SelectedUser == null) return;

            try
            {
                bool success = await DbService.Database.Users.RemoveUserFromTenant(SelectedUser.UserId, tenantId);

                if (success)
                {
                    MessageService?.ShowSuccess(L["Admin.Users.UserRemovedFromTenant", SelectedUser.DisplayName, tenantName]);

                    // Refresh user's tenants
                    UserTenants = DbService.Database.Users.GetAssignedTenants(SelectedUser.UserId).ToList();

                    // Refresh the users list to show updated tenant count
                    PopulateUsers(ShowDisabledUsers);

                    await InvokeAsync(StateHasChanged);
                }
                else
                {
                    MessageService?.ShowWarning(L["Admin.Users.UserNotAssignedToTenant", tenantName]);
                }
            }
            catch (Exception ex)
            {
                MessageService?.ShowError(L["Admin.Users.FailedRemoveFromTenant", tenantName], ex);
            }
        }

        /// <summary>
        /// One dialog serves both directions: its header, text and confirm button depend on whether
        /// SelectedUser is currently disabled.
        /// </summary>
        private async Task ShowDisableUser(ManageUserDataObject user)
        {
            SelectedUser = user;
            ShowDisableUserDialog = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private async Task CloseDisableUserDialog()
        {
            ShowDisableUserDialog = false;
            SelectedUser = null;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// The new status is the opposite of the flag on the row as last loaded, so confirming
        /// disables an active user or enables a disabled one. The finally block closes the dialog
        /// and clears the selection after both success and failure.
        /// </summary>
        private async Task ConfirmDisableUser()
        {
            if (SelectedUser == null) return;

            try
            {
                bool newDisabledStatus = !SelectedUser.Disabled;

                var updatedUser = await DbService.Database.Users.UpdateUserDisabledStatus(SelectedUser.UserId, newDisabledStatus);

                // The localized status word is inserted into the success message, for example the
                // disabled text when newDisabledStatus is true.
                string statusText = newDisabledStatus ? L["Admin.Users.StatusDisabled"] : L["Admin.Users.StatusEnabled"];
                MessageService?.ShowSuccess(L["Admin.Users.UserStatusChanged", SelectedUser.DisplayName, statusText]);

                // Refresh the users list from database
                PopulateUsers(ShowDisabledUsers);
            }
            catch (Exception ex)
            {
                MessageService?.ShowError(L["Admin.Users.FailedToggleStatus"], ex);
            }
            finally
            {
                await CloseDisableUserDialog();
            }
        }

        /// <summary>
        /// Copies the row into the Edit fields so that changes made in the dialog do not alter the
        /// grid row until a save and reload. Roles come back in repository order; tenants are
        /// sorted by display name for the home-tenant select.
        /// </summary>
        private async Task ShowEditUser(ManageUserDataObject user)
        {
            SelectedUser = user;
            EditDisplayName = user.DisplayName;
            EditRoleId = user.RoleId;
            EditDisabled = user.Disabled;
            EditIsServiceAccount = user.IsServiceAccount;
            EditHomeTenantId = user.HomeTenantId;

            // Load available roles and tenants for dropdowns
            AvailableRoles = DbService.Database.Roles.GetAll().ToList();
            AvailableTenants = DbService.Database.Tenants.GetAllTenants().OrderBy(t => t.DisplayName).ToList();

            ShowEditUserDialog = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Used both by Cancel and after a successful save, so the grid reloads in both cases.
        /// EditRoleId and EditDisabled are not reset here; ShowEditUser overwrites them on the next
        /// open.
        /// </summary>
        private async Task CloseEditUserDialog()
        {
            ShowEditUserDialog = false;
            SelectedUser = null;
            EditDisplayName = string.Empty;
            AvailableRoles = null;
            AvailableTenants = null;
            EditIsServiceAccount = false;
            EditHomeTenantId = null;

            // Refresh the users list from database to show any updates
            PopulateUsers(ShowDisabledUsers);

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        public string EditDisplayName { get; private set; } = string.Empty;

        /// <summary>
        /// Loads the stored record by id, writes the five edited fields onto it, checks the
        /// service-account rules, then calls UpdateUser. A missing record gives a UserNotFound
        /// error. If validation fails, an error is shown, the method returns before UpdateUser, and
        /// the dialog stays open for correction.
        /// </summary>
        private async Task SaveEditUser()
        {
            if (SelectedUser == null) return;

            try
            {
                var dbUser = DbService.Database.Users.GetUserById(SelectedUser.UserId);
                if (dbUser != null)
                {
                    dbUser.DisplayName = EditDisplayName;
                    dbUser.RoleId = EditRoleId;
                    dbUser.Disabled = EditDisabled;
                    dbUser.IsServiceAccount = EditIsServiceAccount;
                    // EditHomeTenantId is written even when the account is not a service account,
                    // so a home tenant picked earlier in the dialog is saved along with the other
                    // fields.
                    dbUser.HomeTenantId = EditHomeTenantId;

                    // Validation for service accounts
                    if (EditIsServiceAccount)
                    {
                        // A service account must have a home tenant. The placeholder option leaves
                        // EditHomeTenantId null and stops the save here.
                        if (!EditHomeTenantId.HasValue)
                        {
                            MessageService?.ShowError(L["Admin.Users.ServiceAccountNeedsTenant"]);
                            return;
                        }

                        // A service account is accepted only with role id 5 or 10. For example, a
                        // service account with role id 3 gets the ServiceAccountRoleRequired error
                        // and nothing is written through UpdateUser.
                        if (EditRoleId != 5 && EditRoleId != 10)
                        {
                            MessageService?.ShowError(L["Admin.Users.ServiceAccountRoleRequired"]);
                            return;
                        }
                    }

                    DbService.Database.Users.UpdateUser(dbUser);

                    MessageService?.ShowSuccess(L["Admin.Users.UserUpdated", EditDisplayName]);
                    // Closing after a save also reloads the grid, so the edited values appear in
                    // the row.
                    await CloseEditUserDialog();
                }
                else
                {
                    MessageService?.ShowError(L["Admin.Users.UserNotFound"]);
                }
            }
            catch (Exception ex)
            {
                MessageService?.ShowError(L["Admin.Users.FailedUpdateUser"], ex);
            }
        }

        /// <summary>
        /// Exports Users, which is the filtered, searched and sorted view, not AllUsers. A null or
        /// empty list only shows a warning. The overlay flag is set and rendered before the
        /// workbook is built, and the finally block clears it.
        /// </summary>
        private async Task ExportToExcel()
        {
            try
            {
                if (Users == null || !Users.Any())
                {
                    MessageService?.ShowWarning(L["Admin.Users.NoUsersToExport"]);
                    return;
                }

                ExportingToExcel = true;
                await InvokeAsync(StateHasChanged);

                // Create Excel workbook
                using var workbook = new XLWorkbook();
                var worksheet = workbook.Worksheets.Add("Users");

                // Add headers
                worksheet.Cell(1, 1).Value = L["Admin.Users.Email"].ToString();
                worksheet.Cell(1, 2).Value = L["Admin.Users.DisplayName"].ToString();
                worksheet.Cell(1, 3).Value = L["Admin.Users.Role"].ToString();
                worksheet.Cell(1, 4).Value = L["Admin.Users.ServiceAccount"].ToString();
                worksheet.Cell(1, 5).Value = L["Admin.Users.TenantCountHeader"].ToString();
                worksheet.Cell(1, 6).Value = L["Admin.Users.Tenants"].ToString();
                worksheet.Cell(1, 7).Value = L["Admin.Users.Status"].ToString();
                worksheet.Cell(1, 8).Value = L["Admin.Users.LastLogin"].ToString();

                // Style header row
                var headerRange = worksheet.Range(1, 1, 1, 8);
                headerRange.Style.Font.Bold = true;
                headerRange.Style.Fill.BackgroundColor = XLColor.LightGray;

                // Add data rows
                int row = 2;
                foreach (var user in Users)
                {
                    worksheet.Cell(row, 1).Value = user.Email;
                    worksheet.Cell(row, 2).Value = user.DisplayName;
                    worksheet.Cell(row, 3).Value = user.RoleName;
                    worksheet.Cell(row, 4).Value = user.IsServiceAccount ? L["Common.Yes"].ToString() : L["Common.No"].ToString();
                    // The tenant count is written as text rather than a number. Yes/No, None,
                    // Active/Disabled and Never are localized in the same way the grid shows them.
                    worksheet.Cell(row, 5).Value = user.TenantCount.ToString();
                    worksheet.Cell(row, 6).Value = !string.IsNullOrEmpty(user.TenantNames) ? user.TenantNames : L["Admin.Users.None"].ToString();
                    worksheet.Cell(row, 7).Value = user.Disabled ? L["Admin.Users.Disabled"].ToString() : L["Admin.Users.Active"].ToString();
                    // Export dates go through FormatDateTime and use the current tenant's culture,
                    // while the grid uses a fixed yyyy-MM-dd HH:mm format.
                    worksheet.Cell(row, 8).Value = user.LastLogin.HasValue ? FormatDateTime(user.LastLogin.Value) : L["Admin.Users.Never"].ToString();
                    row++;
                }

                // Auto-size columns
                worksheet.Columns().AdjustToContents();

                // Save to memory stream
                using var memoryStream = new MemoryStream();
                // The workbook is saved into memory and copied out as bytes. Both the stream and
                // the workbook are disposed at the end of the method by their using declarations.
                workbook.SaveAs(memoryStream);
                var excelBytes = memoryStream.ToArray();

                // Generate filename with timestamp
                var fileName = $"cyraNex_Users_{DateTime.Now:yyyyMMdd}.xlsx";

                // Trigger file download via JavaScript
                var base64 = Convert.ToBase64String(excelBytes);
                // The bytes are Base64-encoded and passed with the file name to the page's
                // saveAsFile JavaScript function. The file name is a fixed prefix plus the local
                // date as yyyyMMdd, so exports made on the same day get the same name.
                await JSRuntime.InvokeVoidAsync("saveAsFile", fileName, base64);

                MessageService?.ShowSuccess(L["Admin.Users.ExcelDownloaded", fileName]);
            }
            catch (Exception ex)
            {
                MessageService?.ShowError(L["Admin.Users.FailedExportExcel"], ex);
            }
            finally
            {
                // Runs on success, on the early warning return and on failure, so the overlay
                // never stays up.
                ExportingToExcel = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        // Helper method to format dates using tenant-specific date format
        private string FormatDateTime(DateTime dateTime)
        {
            // Get current tenant ID and its date format
            var tenantId = ApplicationState?.GetCurrentTenantId();
            // The tenant id comes from ApplicationState. When the state is null or has no current
            // tenant, the culture name falls back to en-US; otherwise it is whatever format code
            // GetFormatHelper returns for that tenant.
            var dateFormat = tenantId.HasValue
                ? GetFormatHelper.GetTenantDateTimeFormatCode(tenantId.Value)
                : "en-US"; // fallback

            // CultureInfo.GetCultureInfo throws CultureNotFoundException for an unknown name;
            // during an export, ExportToExcel's handler catches it. The "g" pattern is the
            // culture's short date followed by its short time.
            var culture = System.Globalization.CultureInfo.GetCultureInfo(dateFormat);
            return dateTime.ToString("g", culture); // Short date + short time
        }

        /// <summary>
        /// SVG path markup shared by the title-bar icon and the empty-grid panel; each place wraps
        /// it in its own svg element with its own size classes.
        /// </summary>
        private const string UsersIconPath = "<path d=\"M17.997 18h-11.995l-.002-.623c0-1.259.1-1.986 1.588-2.33 1.684-.389 3.344-.736 2.545-2.209-2.366-4.363-.674-6.838 1.866-6.838 2.491 0 4.226 2.383 1.866 6.839-.775 1.464.826 1.812 2.545 2.209 1.49.344 1.589 1.072 1.589 2.333l-.002.619zm4.811-2.214c-1.29-.298-2.49-.559-1.909-1.657 1.769-3.342.469-5.129-1.4-5.129-1.265 0-2.248.817-2.248 2.324 0 3.903 2.268 1.77 2.246 6.676h4.501l.002-.463c0-.946-.074-1.493-1.192-1.751zm-22.806 2.214h4.501c-.021-4.906 2.246-2.772 2.246-6.676 0-1.507-.983-2.324-2.248-2.324-1.869 0-3.169 1.787-1.399 5.129.581 1.099-.619 1.359-1.909 1.657-1.119.258-1.193.805-1.193 1.751l.002.463z\"></path>";

        /// <summary>
        /// Shared styling for the edit dialog's text input and selects and for the add-tenant
        /// select.
        /// </summary>
        private const string InputClass = "tw-w-full tw-px-3 tw-py-2 tw-border tw-border-gray-300 tw-rounded-lg focus:tw-outline-none focus:tw-ring-2 focus:tw-ring-primary";

        /// <summary>
        /// Inline grid template applied to the header row and to every data row, so their cells
        /// line up in the same columns.
        /// </summary>
        private const string GridColumns = "grid-template-columns: 1fr 0.8fr 0.5fr 0.4fr 1fr 0.5fr 0.7fr;";

        /// <summary>
        /// Builds all markup by hand. Each sequence number is a fixed literal tied to its place in
        /// the code, and Blazor's diffing matches frames by it, so numbers must stay constant and
        /// must not repeat within a block. Helpers use OpenRegion so their own numbering can
        /// restart at 0. Order: page title, title bar, spinner or content, dialogs, export overlay.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // Sets the browser document title to the localized page title.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L["Admin.Users.Title"].Value)));
            builder.CloseComponent();

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-p-3 tw-space-y-3 tw-w-full tw-h-full tw-flex tw-flex-col tw-overflow-hidden tw-font-Poppins");

            builder.OpenComponent<TitleBarHeader>(6);
            builder.AddComponentParameter(7, "Title", L["Admin.Users.Title"].Value);
            builder.AddAttribute(8, "TitleIconContent", (RenderFragment)(icon =>
                icon.AddMarkupContent(9, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-object-contain tw-h-5 tw-w-5 tw-fill-current\" viewBox=\"0 0 24 24\">" + UsersIconPath + "</svg>")));
            // The export link in the title bar is a plain div whose click runs ExportToExcel
            // through an EventCallback, so the component re-renders after the handler.
            builder.AddAttribute(10, "ButtonContent", (RenderFragment)(buttons =>
            {
                buttons.OpenElement(11, "div");
                buttons.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportToExcel));
                buttons.AddAttribute(13, "class", "tw-flex tw-items-center tw-space-x-1 hover:tw-text-primary tw-cursor-pointer tw-group");
                buttons.AddMarkupContent(14, "<svg fill=\"currentColor\" class=\"tw-w-4 tw-h-4\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M14 2H6c-1.1 0-2 .9-2 2v16c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V8l-6-6zM6 20V4h7v5h5v11H6zm2-8h8v2H8v-2zm0 4h8v2H8v-2z\"></path></svg>");
                buttons.OpenElement(15, "div");
                buttons.AddAttribute(16, "class", "tw-text-xs tw-font-bold");
                buttons.AddContent(17, L["Admin.Users.ExportToExcel"].Value);
                buttons.CloseElement();
                buttons.CloseElement();
            }));
            builder.CloseComponent();

            // On the first render Loading is true, so only the spinner shows under the title bar
            // until OnAfterRenderAsync has loaded users.
            if (Loading)
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "tw-flex tw-flex-1");
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "tw-w-full tw-flex tw-flex-col tw-p-3 tw-rounded-lg  tw-bg-containerwrapper-alternate  tw-overflow-hidden tw-shadow-inner tw-h-full tw-items-center tw-justify-center");
                builder.OpenComponent<SuperLoadingComponent>(22);
                builder.AddComponentParameter(23, "Text", L["Common.Loading"].Value);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Summary cards
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "tw-flex tw-items-center tw-space-x-4");
                // RenderStatCard uses sequences 0 to 14 inside its own region, so the start values
                // 26, 44, 62 and 80, spaced 18 apart, only need to be distinct from the other
                // frames in this element.
                RenderStatCard(builder, 26, L["Admin.Users.TotalUsers"].Value, TotalUsers, L["Admin.Users.AllUsers"].Value);
                RenderStatCard(builder, 44, L["Admin.Users.ActiveUsers"].Value, ActiveUsers, L["Admin.Users.Active"].Value);
                RenderStatCard(builder, 62, L["Admin.Users.DisabledUsers"].Value, DisabledUsers, L["Admin.Users.Disabled"].Value);
                RenderStatCard(builder, 80, L["Admin.Users.ActiveServerAdmins"].Value, ServerAdmins, L["Admin.Users.ITAdminRole"].Value);
                builder.CloseElement();

                // Search box
                builder.OpenElement(97, "div");
                builder.AddAttribute(98, "class", "tw-flex tw-items-center tw-space-x-3 tw-px-3");
                builder.OpenElement(99, "div");
                builder.AddAttribute(100, "class", "tw-flex-1");
                builder.OpenElement(101, "div");
                builder.AddAttribute(102, "class", "tw-relative");
                builder.OpenElement(103, "input");
                builder.AddAttribute(104, "type", "text");
                // The oninput binder below updates SearchText on every input event, which browsers
                // fire before keyup. When this keyup handler runs FilterUsers, the reload
                // therefore sees the new text. SetUpdatesAttributeName tells the renderer that the
                // binder keeps the value attribute current.
                builder.AddAttribute(105, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, FilterUsers));
                builder.AddAttribute(106, "placeholder", L["Admin.Users.SearchPlaceholder"].Value);
                builder.AddAttribute(107, "class", "tw-w-full tw-px-4 tw-py-2 tw-pl-10 tw-border tw-border-gray-300 tw-rounded-lg focus:tw-outline-none focus:tw-ring-2 focus:tw-ring-primary");
                builder.AddAttribute(108, "value", BindConverter.FormatValue(SearchText));
                builder.AddAttribute(109, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => SearchText = value, SearchText));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(111, "<svg class=\"tw-absolute tw-left-3 tw-top-1/2 tw-transform -tw-translate-y-1/2 tw-w-5 tw-h-5 tw-text-gray-400\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M21 21l-6-6m2-5a7 7 0 11-14 0 7 7 0 0114 0z\"></path></svg>");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Show disabled users toggle
                builder.OpenElement(112, "div");
                builder.AddAttribute(113, "class", "tw-flex tw-items-center tw-space-x-2 tw-px-3");
                builder.OpenElement(114, "input");
                builder.AddAttribute(115, "type", "checkbox");
                builder.AddAttribute(116, "id", "showDisabledUsers");
                // Checked state comes from ShowDisabledUsers. A checkbox change event carries a
                // bool in e.Value, which is cast and passed to ToggleDisabledUsers.
                builder.AddAttribute(117, "checked", ShowDisabledUsers);
                builder.AddAttribute(118, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ToggleDisabledUsers((bool)e.Value!)));
                builder.AddAttribute(119, "class", "tw-w-4 tw-h-4 tw-text-primary tw-border-gray-300 tw-rounded focus:tw-ring-primary");
                builder.CloseElement();
                builder.OpenElement(121, "label");
                builder.AddAttribute(122, "for", "showDisabledUsers");
                builder.AddAttribute(123, "class", "tw-text-sm tw-font-medium tw-text-headertext tw-cursor-pointer");
                builder.AddContent(124, L["Admin.Users.ShowDisabledUsers"].Value);
                builder.CloseElement();
                builder.CloseElement();

                // Users grid
                builder.OpenElement(125, "div");
                builder.AddAttribute(126, "class", "tw-grow tw-w-full tw-flex tw-flex-col tw-space-y-3 tw-font-Poppins tw-overflow-hidden");
                // When Users is null, the container is drawn empty. When it is an empty list, for
                // example because the search matched nothing, the NoUsers panel is drawn instead
                // of the grid.
                if (Users != null)
                {
                    if (Users.Any())
                    {
                        builder.OpenElement(127, "div");
                        builder.AddAttribute(128, "class", "tw-w-full tw-flex tw-flex-col tw-p-3 tw-rounded-lg  tw-bg-containerwrapper-alternate  tw-overflow-hidden tw-shadow-inner tw-h-full");
                        builder.OpenElement(129, "div");
                        builder.AddAttribute(130, "class", "tw-w-full tw-h-full tw-flex tw-flex-col  tw-font-Poppins tw-rounded-lg tw-divide-y tw-overflow-hidden");
                        builder.OpenElement(131, "div");
                        builder.AddAttribute(132, "class", "tw-grow tw-w-full tw-flex tw-flex-col  tw-font-Poppins tw-rounded-b-lg tw-overflow-y-auto tw-divide-y");

                        builder.OpenElement(133, "div");
                        builder.AddAttribute(134, "class", "tw-grid tw-gap-3 tw-items-center tw-py-3 tw-px-6 tw-font-bold tw-text-sm tw-bg-background tw-sticky tw-top-0 tw-z-10");
                        builder.AddAttribute(135, "style", GridColumns);
                        // The sortable headers start at 136, 144, 152, 160, 172 and 180 because
                        // each helper region uses up to seven local numbers. The tenant-names
                        // column has a plain, unsortable header, and the last cell is a blank
                        // spacer above the actions column.
                        RenderSortableHeader(builder, 136, "Email", L["Admin.Users.Email"].Value);
                        RenderSortableHeader(builder, 144, "DisplayName", L["Label.Name"].Value);
                        RenderSortableHeader(builder, 152, "RoleName", L["Admin.Users.Role"].Value);
                        RenderSortableHeader(builder, 160, "TenantCount", "#");
                        builder.OpenElement(167, "div");
                        builder.AddAttribute(168, "class", "tw-flex tw-items-center tw-space-x-1");
                        builder.OpenElement(169, "span");
                        builder.AddContent(170, L["Admin.Users.Tenants"].Value);
                        builder.CloseElement();
                        builder.CloseElement();
                        RenderSortableHeader(builder, 172, "Disabled", L["Admin.Users.Status"].Value);
                        RenderSortableHeader(builder, 180, "LastLogin", L["Admin.Users.LastLogin"].Value);
                        builder.AddMarkupContent(188, "<div class=\"tw-bg-background\">&nbsp;</div>");
                        builder.CloseElement();

                        foreach (var user in Users)
                        {
                            // Skips null entries rather than failing on a member access.
                            if (user == null) continue;

                            builder.OpenElement(189, "div");
                            // Disabled users keep their row but get dimmed text through the
                            // half-opacity text class.
                            builder.AddAttribute(190, "class", "tw-grid tw-gap-3 tw-items-center tw-py-3 tw-px-6 tw-font-medium tw-text-xs tw-bg-background  " + (user.Disabled ? "tw-text-bodytext/50" : "tw-text-bodytext"));
                            builder.AddAttribute(191, "style", GridColumns);
                            // Keys each row by its user object, so the diffing matches rows to
                            // users instead of positions when sorting reorders them.
                            builder.SetKey(user);

                            builder.OpenElement(192, "div");
                            builder.AddAttribute(193, "title", $"{L["Admin.Users.Email"]}: {user.Email} ");
                            builder.AddContent(194, user.Email);
                            builder.CloseElement();

                            builder.OpenElement(196, "div");
                            builder.AddContent(197, user.DisplayName);
                            builder.CloseElement();

                            builder.OpenElement(199, "div");
                            builder.AddAttribute(200, "class", "tw-flex tw-flex-col");
                            // Service accounts get a small label stacked above their role name in
                            // the same cell.
                            if (user.IsServiceAccount)
                            {
                                builder.OpenElement(201, "div");
                                builder.AddAttribute(202, "class", "tw-text-[10px] tw-text-blue-600 tw-font-semibold tw-uppercase");
                                builder.AddContent(203, L["Admin.Users.ServiceAccount"].Value);
                                builder.CloseElement();
                            }
                            builder.OpenElement(204, "div");
                            builder.AddContent(205, user.RoleName);
                            builder.CloseElement();
                            builder.CloseElement();

                            builder.OpenElement(207, "div");
                            builder.OpenElement(208, "span");
                            builder.AddAttribute(209, "class", "tw-inline-flex tw-px-2 tw-py-1 tw-text-xs tw-font-medium tw-rounded-full tw-bg-blue-100 tw-text-blue-800");
                            builder.AddContent(210, user.TenantCount);
                            builder.CloseElement();
                            builder.CloseElement();

                            builder.OpenElement(212, "div");
                            // The cell truncates long tenant lists and puts the full text in its
                            // title tooltip. An empty list shows the grey None placeholder.
                            builder.AddAttribute(213, "title", user.TenantNames);
                            builder.AddAttribute(214, "class", "tw-truncate");
                            if (!string.IsNullOrEmpty(user.TenantNames))
                            {
                                builder.OpenElement(215, "span");
                                builder.AddContent(216, user.TenantNames);
                                builder.CloseElement();
                            }
                            else
                            {
                                builder.OpenElement(217, "span");
                                builder.AddAttribute(218, "class", "tw-text-gray-400");
                                builder.AddContent(219, L["Admin.Users.None"].Value);
                                builder.CloseElement();
                            }
                            builder.CloseElement();

                            builder.OpenElement(221, "div");
                            if (user.Disabled)
                            {
                                builder.OpenElement(222, "span");
                                builder.AddAttribute(223, "class", "tw-inline-flex tw-px-2 tw-py-1 tw-text-xs tw-font-medium tw-rounded-full tw-bg-red-100 tw-text-red-800");
                                builder.AddContent(224, L["Admin.Users.Disabled"].Value);
                                builder.CloseElement();
                            }
                            else
                            {
                                builder.OpenElement(225, "span");
                                builder.AddAttribute(226, "class", "tw-inline-flex tw-px-2 tw-py-1 tw-text-xs tw-font-medium tw-rounded-full tw-bg-green-100 tw-text-green-800");
                                builder.AddContent(227, L["Admin.Users.Active"].Value);
                                builder.CloseElement();
                            }
                            builder.CloseElement();

                            builder.OpenElement(229, "div");
                            // The tooltip shows the last login to the second and the cell shows it
                            // to the minute, both in fixed formats. Null shows the NeverLoggedIn
                            // tooltip and a grey Never label.
                            builder.AddAttribute(230, "title", user.LastLogin?.ToString("yyyy-MM-dd HH:mm:ss") ?? L["Admin.Users.NeverLoggedIn"].Value);
                            if (user.LastLogin.HasValue)
                            {
                                builder.OpenElement(231, "span");
                                builder.AddContent(232, user.LastLogin.Value.ToString("yyyy-MM-dd HH:mm"));
                                builder.CloseElement();
                            }
                            else
                            {
                                builder.OpenElement(233, "span");
                                builder.AddAttribute(234, "class", "tw-text-gray-400");
                                builder.AddContent(235, L["Admin.Users.Never"].Value);
                                builder.CloseElement();
                            }
                            builder.CloseElement();

                            builder.OpenElement(237, "div");
                            builder.AddAttribute(238, "class", "tw-flex tw-px-4 tw-space-x-6 tw-items-center tw-justify-center tw-text-headertext");
                            // Each lambda captures the foreach variable, which C# creates fresh
                            // for every iteration, so every icon opens its own user. Regions start
                            // 10 apart (239 to 269) because RenderActionIcon uses local numbers 0
                            // to 8. The last icon opens the dialog that can disable or enable the
                            // user.
                            RenderActionIcon(builder, 239, () => ShowEditUser(user), "tw-w-4 tw-h-4 tw-cursor-pointer hover:tw-text-primary", L["Admin.Users.EditUser"].Value,
                                "<path d=\"M1.438 16.872l-1.438 7.128 7.127-1.438 12.642-12.64-5.69-5.69-12.641 12.64zm2.271 2.253l-.85-.849 11.141-11.125.849.849-11.14 11.125zm20.291-13.436l-2.817 2.819-5.69-5.691 2.816-2.817 5.691 5.689z\"></path>");
                            RenderActionIcon(builder, 249, () => ShowUserDetails(user), "tw-w-4 tw-h-4 tw-cursor-pointer hover:tw-text-primary", L["Admin.Users.ViewDetails"].Value,
                                "<path d=\"M12 2c5.514 0 10 4.486 10 10s-4.486 10-10 10-10-4.486-10-10 4.486-10 10-10zm0-2c-6.627 0-12 5.373-12 12s5.373 12 12 12 12-5.373 12-12-5.373-12-12-12zm1 18h-2v-8h2v8zm-1-12.25c.69 0 1.25.56 1.25 1.25s-.56 1.25-1.25 1.25-1.25-.56-1.25-1.25.56-1.25 1.25-1.25z\"></path>");
                            RenderActionIcon(builder, 259, () => ShowManageTenants(user), "tw-w-4 tw-h-4 tw-cursor-pointer hover:tw-text-primary", L["Admin.Users.ManageTenants"].Value,
                                "<path d=\"M6 7v-7h13v10h5v14h-23v-17h5zm0 16v-4h-1v4h1zm8-4h-3v4h3v-4zm6 0h-1v4h1v-4zm2-7h-3v6h2v4h1v-10zm-5-10h-9v20h1v-5h7v5h1v-20zm-13 20v-4h2v-9h-3v13h1zm17-6h-1v-2h1v2zm-17-2h1v2h-1v-2zm8 1h-2v-2h2v2zm3 0h-2v-2h2v2zm-10-4v2h-1v-2h1zm7 1h-2v-2h2v2zm3 0h-2v-2h2v2zm-3-3h-2v-2h2v2zm3 0h-2v-2h2v2zm-3-3h-2v-2h2v2zm3 0h-2v-2h2v2z\"></path>");
                            RenderActionIcon(builder, 269, () => ShowDisableUser(user), "tw-w-4 tw-h-4 tw-cursor-pointer hover:tw-text-danger", L["Admin.Users.DisableUser"].Value,
                                "<path d=\"M12 2c5.514 0 10 4.486 10 10s-4.486 10-10 10-10-4.486-10-10 4.486-10 10-10zm0-2c-6.627 0-12 5.373-12 12s5.373 12 12 12 12-5.373 12-12-5.373-12-12-12zm6 13h-12v-2h12v2z\"></path>");
                            builder.CloseElement();

                            builder.CloseElement();
                        }

                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else
                    {
                        // Empty-state panel drawn when the list exists but has no rows; it reuses
                        // the users icon path at a larger size.
                        builder.OpenElement(278, "div");
                        builder.AddAttribute(279, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-p-3 tw-rounded-lg tw-divide-y tw-bg-containerwrapper-alternate tw-overflow-y-auto tw-shadow-inner");
                        builder.OpenElement(280, "div");
                        builder.AddAttribute(281, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-space-y-2 tw-items-center tw-justify-center");
                        builder.AddMarkupContent(282, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" class=\"tw-object-contain tw-h-8 tw-fill-current tw-text-headertext\">" + UsersIconPath + "</svg>");
                        builder.OpenElement(283, "div");
                        builder.AddAttribute(284, "class", "tw-text-headertext tw-font-Poppins tw-font-semibold");
                        builder.AddContent(285, L["Admin.Users.NoUsers"].Value);
                        builder.CloseElement();
                        builder.OpenElement(287, "div");
                        builder.AddAttribute(288, "class", "tw-text-headertext tw-pb-3");
                        builder.AddContent(289, L["Admin.Users.NoUsersFound"].Value);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            // User details dialog
            if (ShowUserDetailsDialog && SelectedUser != null)
            {
                // Each dialog exists only while its if-condition holds, so IsDialogShown is always
                // passed as true. HideCloseButton leaves only the footer buttons to close it, and
                // those run the Close methods that reset page state.
                builder.OpenComponent<SuperDialog>(290);
                builder.AddComponentParameter(291, "IsDialogShown", true);
                builder.AddComponentParameter(292, "HideCloseButton", true);
                builder.AddComponentParameter(293, "MaxWidth", "600px");
                builder.AddAttribute(294, "Header", (RenderFragment)(header =>
                {
                    header.OpenElement(295, "div");
                    header.AddAttribute(296, "class", "tw-text-2xl tw-font-semibold tw-text-gray-900");
                    header.AddContent(297, L["Admin.Users.UserDetails"].Value);
                    header.AddContent(298, " - ");
                    header.AddContent(299, SelectedUser.DisplayName);
                    header.CloseElement();
                }));
                builder.AddAttribute(300, "Body", (RenderFragment)(body =>
                {
                    body.OpenElement(301, "div");
                    body.AddAttribute(302, "class", "tw-p-6 tw-space-y-4");
                    RenderDetailField(body, 303, L["Admin.Users.Email"].Value, SelectedUser.Email);
                    RenderDetailField(body, 312, L["Admin.Users.Role"].Value, SelectedUser.RoleName);
                    RenderDetailField(body, 321, L["Admin.Users.Status"].Value, SelectedUser.Disabled ? L["Admin.Users.Disabled"].Value : L["Admin.Users.Active"].Value);
                    // The assigned-tenants field shows the count formatted into a localized
                    // phrase, not the tenant names.
                    RenderDetailField(body, 330, L["Admin.Users.AssignedTenants"].Value, L["Admin.Users.TenantCount", SelectedUser.TenantCount].Value);
                    RenderDetailField(body, 339, L["Admin.Users.LastLogin"].Value, SelectedUser.LastLogin?.ToString("yyyy-MM-dd HH:mm") ?? L["Admin.Users.Never"].Value);
                    body.CloseElement();
                }));
                builder.AddAttribute(347, "Footer", (RenderFragment)(footer =>
                {
                    footer.OpenElement(348, "div");
                    footer.AddAttribute(349, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
                    RenderButton(footer, 350, CloseUserDetailsDialog, ButtonStyle.Primary, L["Action.Close"].Value);
                    footer.CloseElement();
                }));
                builder.CloseComponent();
            }

            // Manage tenants dialog
            if (ShowManageTenantsDialog && SelectedUser != null)
            {
                // Lists UserTenants with a Remove button on each entry, or a no-assignments panel
                // when the list is null or empty. The footer opens the add-tenant dialog or closes
                // this one.
                builder.OpenComponent<SuperDialog>(355);
                builder.AddComponentParameter(356, "IsDialogShown", true);
                builder.AddComponentParameter(357, "HideCloseButton", true);
                builder.AddComponentParameter(358, "MaxWidth", "700px");
                builder.AddAttribute(359, "Header", (RenderFragment)(header =>
                {
                    header.OpenElement(360, "div");
                    header.AddAttribute(361, "class", "tw-text-xl tw-font-semibold tw-text-gray-900");
                    header.AddContent(362, L["Admin.Users.ManageTenantAssignments"].Value);
                    header.CloseElement();
                }));
                builder.AddAttribute(363, "Body", (RenderFragment)(body =>
                {
                    body.OpenElement(364, "div");
                    body.AddAttribute(365, "class", "tw-p-6 tw-space-y-4 tw-min-w-[600px]");
                    RenderUserSummary(body, 366, SelectedUser);

                    if (UserTenants != null && UserTenants.Any())
                    {
                        body.OpenElement(379, "div");
                        body.AddAttribute(380, "class", "tw-space-y-3");
                        body.OpenElement(381, "div");
                        body.AddAttribute(382, "class", "tw-flex tw-items-center tw-justify-between");
                        body.OpenElement(383, "div");
                        body.AddAttribute(384, "class", "tw-text-sm tw-font-semibold tw-text-gray-700");
                        body.AddContent(385, L["Admin.Users.AssignedTenants"].Value);
                        body.AddContent(386, " (");
                        body.AddContent(387, UserTenants.Count);
                        body.AddContent(388, ")");
                        body.CloseElement();
                        body.CloseElement();

                        body.OpenElement(390, "div");
                        body.AddAttribute(391, "class", "tw-space-y-2 tw-max-h-96 tw-overflow-y-auto");
                        foreach (var userTenant in UserTenants)
                        {
                            body.OpenElement(392, "div");
                            body.AddAttribute(393, "class", "tw-bg-white tw-border tw-border-gray-200 tw-rounded-lg tw-p-4 hover:tw-border-primary tw-transition-colors");
                            // The tooltip shows the raw tenant id, which helps tell apart tenants
                            // that share a display name.
                            body.AddAttribute(394, "title", $"Tenant ID: {userTenant.TenantId}");
                            body.OpenElement(395, "div");
                            body.AddAttribute(396, "class", "tw-flex tw-items-center tw-justify-between");
                            body.OpenElement(397, "div");
                            body.AddAttribute(398, "class", "tw-flex tw-items-center tw-space-x-3 tw-flex-1");
                            body.AddMarkupContent(399, "<div class=\"tw-w-10 tw-h-10 tw-bg-primary tw-bg-opacity-10 tw-rounded-lg tw-flex tw-items-center tw-justify-center\"><svg class=\"tw-w-5 tw-h-5 tw-text-primary\" fill=\"currentColor\" viewBox=\"0 0 20 20\"><path d=\"M10.707 2.293a1 1 0 00-1.414 0l-7 7a1 1 0 001.414 1.414L4 10.414V17a1 1 0 001 1h2a1 1 0 001-1v-2a1 1 0 011-1h2a1 1 0 011 1v2a1 1 0 001 1h2a1 1 0 001-1v-6.586l.293.293a1 1 0 001.414-1.414l-7-7z\"></path></svg></div>");
                            body.OpenElement(400, "div");
                            body.AddAttribute(401, "class", "tw-flex-1");
                            body.OpenElement(402, "div");
                            body.AddAttribute(403, "class", "tw-font-medium tw-text-gray-900");
                            body.AddContent(404, userTenant.Tenant?.DisplayName);
                            body.CloseElement();
                            body.OpenElement(406, "div");
                            body.AddAttribute(407, "class", "tw-text-xs tw-text-gray-500");
                            body.AddContent(408, userTenant.Tenant?.Name ?? "N/A");
                            body.CloseElement();
                            body.CloseElement();
                            body.CloseElement();

                            body.OpenComponent<SuperButton>(410);
                            // Passes the tenant id together with a display name for messages; a
                            // missing Tenant navigation gives "Unknown", and the secondary line
                            // falls back to "N/A".
                            body.AddComponentParameter(411, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveUserFromTenant(userTenant.TenantId, userTenant.Tenant?.DisplayName ?? "Unknown")));
                            body.AddComponentParameter(412, "ButtonStyle", ButtonStyle.Secondary);
                            body.AddComponentParameter(413, "Size", "Size.Small");
                            body.AddAttribute(414, "ChildContent", (RenderFragment)(content => content.AddContent(415, L["Admin.Users.Remove"].Value)));
                            body.CloseComponent();

                            body.CloseElement();
                            body.CloseElement();
                        }
                        body.CloseElement();
                        body.CloseElement();
                    }
                    else
                    {
                        body.OpenElement(416, "div");
                        body.AddAttribute(417, "class", "tw-bg-gray-50 tw-border tw-border-gray-200 tw-rounded-lg tw-p-8 tw-text-center");
                        body.AddMarkupContent(418, "<svg class=\"tw-w-12 tw-h-12 tw-mx-auto tw-text-gray-400 tw-mb-3\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M19 21V5a2 2 0 00-2-2H7a2 2 0 00-2 2v16m14 0h2m-2 0h-5m-9 0H3m2 0h5M9 7h1m-1 4h1m4-4h1m-1 4h1m-5 10v-5a1 1 0 011-1h2a1 1 0 011 1v5m-4 0h4\"></path></svg>");
                        body.OpenElement(419, "div");
                        body.AddAttribute(420, "class", "tw-text-sm tw-font-medium tw-text-gray-700");
                        body.AddContent(421, L["Admin.Users.NoTenantAssignments"].Value);
                        body.CloseElement();
                        body.OpenElement(423, "div");
                        body.AddAttribute(424, "class", "tw-text-xs tw-text-gray-500 tw-mt-1");
                        body.AddContent(425, L["Admin.Users.UserNotAssignedYet"].Value);
                        body.CloseElement();
                        body.CloseElement();
                    }
                    body.CloseElement();
                }));
                builder.AddAttribute(426, "Footer", (RenderFragment)(footer =>
                {
                    footer.OpenElement(427, "div");
                    footer.AddAttribute(428, "class", "tw-flex tw-justify-between tw-w-full tw-space-x-2");

                    footer.OpenComponent<SuperButton>(429);
                    // Opens the add-tenant dialog while this one stays open. The add dialog is
                    // drawn later in the tree, so it comes after this one in the markup.
                    footer.AddComponentParameter(430, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAddTenant));
                    footer.AddComponentParameter(431, "ButtonStyle", ButtonStyle.Secondary);
                    footer.AddAttribute(432, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenElement(433, "div");
                        content.AddAttribute(434, "class", "tw-flex tw-items-center tw-space-x-1");
                        content.AddMarkupContent(435, "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" viewBox=\"0 0 20 20\"><path fill-rule=\"evenodd\" d=\"M10 3a1 1 0 011 1v5h5a1 1 0 110 2h-5v5a1 1 0 11-2 0v-5H4a1 1 0 110-2h5V4a1 1 0 011-1z\" clip-rule=\"evenodd\"></path></svg>");
                        content.OpenElement(436, "span");
                        content.AddContent(437, L["Admin.Users.AddToTenant"].Value);
                        content.CloseElement();
                        content.CloseElement();
                    }));
                    footer.CloseComponent();

                    RenderButton(footer, 439, CloseManageTenantsDialog, ButtonStyle.Primary, L["Action.Close"].Value);
                    footer.CloseElement();
                }));
                builder.CloseComponent();
            }

            // Add to tenant dialog
            if (ShowAddTenantDialog && SelectedUser != null)
            {
                // Shows a select of the tenants the user is not yet assigned to, or a note when
                // none remain. Cancel closes only this dialog; Add calls AddUserToTenant.
                builder.OpenComponent<SuperDialog>(444);
                builder.AddComponentParameter(445, "IsDialogShown", true);
                builder.AddComponentParameter(446, "HideCloseButton", true);
                builder.AddComponentParameter(447, "MaxWidth", "500px");
                builder.AddAttribute(448, "Header", (RenderFragment)(header =>
                {
                    header.OpenElement(449, "div");
                    header.AddAttribute(450, "class", "tw-text-xl tw-font-semibold tw-text-gray-900");
                    header.AddContent(451, L["Admin.Users.AddUserToTenant"].Value);
                    header.CloseElement();
                }));
                builder.AddAttribute(452, "Body", (RenderFragment)(body =>
                {
                    body.OpenElement(453, "div");
                    body.AddAttribute(454, "class", "tw-p-6 tw-space-y-4");
                    RenderUserSummary(body, 455, SelectedUser);

                    if (AvailableTenantsToAdd != null && AvailableTenantsToAdd.Any())
                    {
                        body.OpenElement(468, "div");
                        body.OpenElement(469, "label");
                        body.AddAttribute(470, "class", "tw-block tw-text-sm tw-font-medium tw-text-gray-700 tw-mb-2");
                        body.AddContent(471, L["Admin.Users.SelectTenant"].Value);
                        body.AddContent(472, " ");
                        body.AddMarkupContent(473, "<span class=\"tw-text-red-500\">*</span>");
                        body.CloseElement();

                        body.OpenElement(475, "select");
                        body.AddAttribute(476, "class", InputClass);
                        // Binds to a nullable Guid. The placeholder option has an empty value,
                        // which the nullable binder turns into null, so choosing it clears
                        // SelectedTenantToAdd.
                        body.AddAttribute(477, "value", BindConverter.FormatValue<Guid?>(SelectedTenantToAdd));
                        body.AddAttribute(478, "onchange", EventCallback.Factory.CreateBinder<Guid?>(this, value => SelectedTenantToAdd = value, SelectedTenantToAdd));
                        body.SetUpdatesAttributeName("value");
                        body.OpenElement(479, "option");
                        body.AddAttribute(480, "value");
                        body.AddContent(481, "-- ");
                        body.AddContent(482, L["Admin.Users.SelectATenant"].Value);
                        body.AddContent(483, " --");
                        body.CloseElement();
                        foreach (var tenant in AvailableTenantsToAdd)
                        {
                            body.OpenElement(484, "option");
                            // Each option's value is the tenant id Guid written as text; the
                            // binder parses it back into SelectedTenantToAdd on change.
                            body.AddAttribute(485, "value", tenant.TenantId);
                            body.AddContent(486, tenant.DisplayName);
                            body.CloseElement();
                        }
                        body.CloseElement();

                        body.OpenElement(488, "div");
                        body.AddAttribute(489, "class", "tw-text-xs tw-text-gray-500 tw-mt-1");
                        body.AddContent(490, L["Admin.Users.SelectTenantHelp"].Value);
                        body.CloseElement();
                        body.CloseElement();
                    }
                    else
                    {
                        body.OpenElement(491, "div");
                        body.AddAttribute(492, "class", "tw-bg-yellow-50 tw-border tw-border-yellow-200 tw-rounded-lg tw-p-4");
                        body.OpenElement(493, "div");
                        body.AddAttribute(494, "class", "tw-text-sm tw-text-yellow-800");
                        body.OpenElement(495, "strong");
                        body.AddContent(496, L["Admin.Users.Note"].Value);
                        body.AddContent(497, ":");
                        body.CloseElement();
                        body.AddContent(498, " ");
                        body.AddContent(499, L["Admin.Users.AllTenantsAssigned"].Value);
                        body.CloseElement();
                        body.CloseElement();
                    }
                    body.CloseElement();
                }));
                builder.AddAttribute(500, "Footer", (RenderFragment)(footer =>
                {
                    footer.OpenElement(501, "div");
                    footer.AddAttribute(502, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
                    RenderButton(footer, 503, CloseAddTenantDialog, ButtonStyle.Secondary, L["Action.Cancel"].Value);

                    footer.OpenComponent<SuperButton>(509);
                    footer.AddComponentParameter(510, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddUserToTenant));
                    footer.AddComponentParameter(511, "ButtonStyle", ButtonStyle.Primary);
                    // Disabled until a tenant is chosen. ShowAddTenant sets AvailableTenantsToAdd
                    // together with the dialog flag, so the list is non-null whenever this footer
                    // is drawn.
                    footer.AddComponentParameter(512, "Disabled", !SelectedTenantToAdd.HasValue || !AvailableTenantsToAdd!.Any());
                    footer.AddAttribute(513, "ChildContent", (RenderFragment)(content => content.AddContent(514, L["Admin.Users.AddToTenant"].Value)));
                    footer.CloseComponent();

                    footer.CloseElement();
                }));
                builder.CloseComponent();
            }

            // Disable / enable user dialog
            if (ShowDisableUserDialog && SelectedUser != null)
            {
                // The header, body text and confirm button all depend on the user's current
                // Disabled flag: disabled users get the enable text with an informational note,
                // active users get the disable text with a warning.
                builder.OpenComponent<SuperDialog>(515);
                builder.AddComponentParameter(516, "IsDialogShown", true);
                builder.AddComponentParameter(517, "HideCloseButton", true);
                builder.AddComponentParameter(518, "MaxWidth", "500px");
                builder.AddAttribute(519, "Header", (RenderFragment)(header =>
                {
                    header.OpenElement(520, "div");
                    header.AddAttribute(521, "class", "tw-text-2xl tw-font-semibold tw-text-gray-900");
                    header.AddContent(522, SelectedUser.Disabled ? L["Admin.Users.EnableUser"].Value : L["Admin.Users.DisableUser"].Value);
                    header.CloseElement();
                }));
                builder.AddAttribute(523, "Body", (RenderFragment)(body =>
                {
                    body.OpenElement(524, "div");
                    body.AddAttribute(525, "class", "tw-p-6 tw-space-y-4");
                    if (SelectedUser.Disabled)
                    {
                        body.OpenElement(526, "div");
                        body.AddAttribute(527, "class", "tw-text-base tw-text-gray-700");
                        body.AddContent(528, L["Admin.Users.ConfirmEnableUser", SelectedUser.DisplayName, SelectedUser.Email].Value);
                        body.CloseElement();
                        body.OpenElement(530, "div");
                        body.AddAttribute(531, "class", "tw-p-4 tw-bg-blue-50 tw-rounded-lg tw-border tw-border-blue-200");
                        body.OpenElement(532, "div");
                        body.AddAttribute(533, "class", "tw-text-sm tw-text-blue-800");
                        body.OpenElement(534, "strong");
                        body.AddContent(535, L["Admin.Users.Note"].Value);
                        body.AddContent(536, ":");
                        body.CloseElement();
                        body.AddContent(537, " ");
                        body.AddContent(538, L["Admin.Users.EnableUserNote"].Value);
                        body.CloseElement();
                        body.CloseElement();
                    }
                    else
                    {
                        body.OpenElement(539, "div");
                        body.AddAttribute(540, "class", "tw-text-base tw-text-gray-700");
                        body.AddContent(541, L["Admin.Users.ConfirmDisableUser", SelectedUser.DisplayName, SelectedUser.Email].Value);
                        body.CloseElement();
                        body.OpenElement(543, "div");
                        body.AddAttribute(544, "class", "tw-p-4 tw-bg-red-50 tw-rounded-lg tw-border tw-border-red-200");
                        body.OpenElement(545, "div");
                        body.AddAttribute(546, "class", "tw-text-sm tw-text-red-800");
                        body.OpenElement(547, "strong");
                        body.AddContent(548, L["Admin.Users.Warning"].Value);
                        body.AddContent(549, ":");
                        body.CloseElement();
                        body.AddContent(550, " ");
                        body.AddContent(551, L["Admin.Users.DisableUserWarning"].Value);
                        body.CloseElement();
                        body.CloseElement();
                    }
                    body.CloseElement();
                }));
                builder.AddAttribute(552, "Footer", (RenderFragment)(footer =>
                {
                    footer.OpenElement(553, "div");
                    footer.AddAttribute(554, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
                    RenderButton(footer, 555, CloseDisableUserDialog, ButtonStyle.Secondary, L["Action.Cancel"].Value);
                    // The confirm button runs ConfirmDisableUser, which applies the opposite of
                    // the flag shown here and then closes the dialog.
                    RenderButton(footer, 561, ConfirmDisableUser, ButtonStyle.Primary,
                        SelectedUser.Disabled ? L["Admin.Users.EnableUser"].Value : L["Admin.Users.DisableUser"].Value);
                    footer.CloseElement();
                }));
                builder.CloseComponent();
            }

            // Edit user dialog
            if (ShowEditUserDialog && SelectedUser != null)
            {
                // Edits the working copies: display name, role, disabled flag, service-account
                // flag and, for service accounts, home tenant. Save runs SaveEditUser; Cancel runs
                // CloseEditUserDialog.
                builder.OpenComponent<SuperDialog>(566);
                builder.AddComponentParameter(567, "IsDialogShown", true);
                builder.AddComponentParameter(568, "HideCloseButton", true);
                builder.AddComponentParameter(569, "MaxWidth", "600px");
                builder.AddAttribute(570, "Header", (RenderFragment)(header =>
                {
                    header.OpenElement(571, "div");
                    header.AddAttribute(572, "class", "tw-text-2xl tw-font-semibold tw-text-gray-900");
                    header.AddContent(573, L["Admin.Users.EditUser"].Value);
                    header.AddContent(574, " - ");
                    header.AddContent(575, SelectedUser.Email);
                    header.CloseElement();
                }));
                builder.AddAttribute(576, "Body", (RenderFragment)(body =>
                {
                    body.OpenElement(577, "div");
                    body.AddAttribute(578, "class", "tw-p-6 tw-space-y-4");

                    // Display name
                    body.OpenElement(579, "div");
                    body.OpenElement(580, "label");
                    body.AddAttribute(581, "class", "tw-block tw-text-sm tw-font-medium tw-text-gray-700 tw-mb-1");
                    body.AddContent(582, L["Admin.Users.DisplayName"].Value);
                    body.CloseElement();
                    body.OpenElement(584, "input");
                    body.AddAttribute(585, "type", "text");
                    body.AddAttribute(586, "class", InputClass);
                    body.AddAttribute(587, "placeholder", L["Admin.Users.EnterDisplayName"].Value);
                    body.AddAttribute(588, "value", BindConverter.FormatValue(EditDisplayName));
                    // Binds on change rather than on input, so EditDisplayName updates when the
                    // field commits, for example on blur, and not on each keystroke.
                    body.AddAttribute(589, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => EditDisplayName = value, EditDisplayName));
                    body.SetUpdatesAttributeName("value");
                    body.CloseElement();
                    body.CloseElement();

                    // Role
                    body.OpenElement(591, "div");
                    body.OpenElement(592, "label");
                    body.AddAttribute(593, "class", "tw-block tw-text-sm tw-font-medium tw-text-gray-700 tw-mb-1");
                    body.AddContent(594, L["Admin.Users.Role"].Value);
                    body.CloseElement();
                    body.OpenElement(596, "select");
                    body.AddAttribute(597, "class", InputClass);
                    body.AddAttribute(598, "value", BindConverter.FormatValue(EditRoleId));
                    // Binds the select to an int. Option values are the role ids from
                    // AvailableRoles, and the binder parses the chosen id back into EditRoleId.
                    body.AddAttribute(599, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => EditRoleId = value, EditRoleId));
                    body.SetUpdatesAttributeName("value");
                    if (AvailableRoles != null)
                    {
                        foreach (var role in AvailableRoles)
                        {
                            body.OpenElement(600, "option");
                            body.AddAttribute(601, "value", role.RoleId);
                            body.AddContent(602, role.Name);
                            body.CloseElement();
                        }
                    }
                    body.CloseElement();
                    body.CloseElement();

                    // Disabled
                    body.OpenElement(604, "div");
                    body.AddAttribute(605, "class", "tw-flex tw-items-center tw-space-x-2");
                    body.OpenElement(606, "input");
                    body.AddAttribute(607, "type", "checkbox");
                    body.AddAttribute(608, "id", "editDisabled");
                    body.AddAttribute(609, "class", "tw-w-4 tw-h-4 tw-text-primary tw-border-gray-300 tw-rounded focus:tw-ring-primary");
                    // Checkboxes bind through the checked attribute, and
                    // SetUpdatesAttributeName("checked") tells the renderer that this binder keeps
                    // it current.
                    body.AddAttribute(610, "checked", BindConverter.FormatValue(EditDisabled));
                    body.AddAttribute(611, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => EditDisabled = value, EditDisabled));
                    body.SetUpdatesAttributeName("checked");
                    body.CloseElement();
                    body.OpenElement(613, "label");
                    body.AddAttribute(614, "for", "editDisabled");
                    body.AddAttribute(615, "class", "tw-text-sm tw-font-medium tw-text-gray-700");
                    body.AddContent(616, L["Admin.Users.UserIsDisabled"].Value);
                    body.CloseElement();
                    body.CloseElement();

                    // Service account
                    body.OpenElement(618, "div");
                    body.AddAttribute(619, "class", "tw-border-t tw-pt-4");
                    body.OpenElement(620, "div");
                    body.AddAttribute(621, "class", "tw-flex tw-items-center tw-space-x-2 tw-mb-3");
                    body.OpenElement(622, "input");
                    body.AddAttribute(623, "type", "checkbox");
                    body.AddAttribute(624, "id", "editIsServiceAccount");
                    body.AddAttribute(625, "class", "tw-w-4 tw-h-4 tw-text-primary tw-border-gray-300 tw-rounded focus:tw-ring-primary");
                    body.AddAttribute(626, "checked", BindConverter.FormatValue(EditIsServiceAccount));
                    body.AddAttribute(627, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => EditIsServiceAccount = value, EditIsServiceAccount));
                    body.SetUpdatesAttributeName("checked");
                    body.CloseElement();
                    body.OpenElement(629, "label");
                    body.AddAttribute(630, "for", "editIsServiceAccount");
                    body.AddAttribute(631, "class", "tw-text-sm tw-font-medium tw-text-gray-700");
                    body.AddContent(632, L["Admin.Users.ServiceAccount"].Value);
                    body.CloseElement();
                    body.CloseElement();

                    // The home-tenant select appears only while EditIsServiceAccount is set.
                    // Ticking the box triggers a re-render, so the select appears at once. Its
                    // placeholder maps to null, which SaveEditUser rejects for service accounts.
                    if (EditIsServiceAccount)
                    {
                        body.OpenElement(633, "div");
                        body.OpenElement(634, "label");
                        body.AddAttribute(635, "class", "tw-block tw-text-sm tw-font-medium tw-text-gray-700 tw-mb-1");
                        body.AddContent(636, L["Admin.Users.HomeTenant"].Value);
                        body.AddContent(637, " ");
                        body.AddMarkupContent(638, "<span class=\"tw-text-red-500\">*</span>");
                        body.CloseElement();
                        body.OpenElement(640, "select");
                        body.AddAttribute(641, "class", InputClass);
                        body.AddAttribute(642, "value", BindConverter.FormatValue<Guid?>(EditHomeTenantId));
                        body.AddAttribute(643, "onchange", EventCallback.Factory.CreateBinder<Guid?>(this, value => EditHomeTenantId = value, EditHomeTenantId));
                        body.SetUpdatesAttributeName("value");
                        body.OpenElement(644, "option");
                        body.AddAttribute(645, "value");
                        body.AddContent(646, "-- ");
                        body.AddContent(647, L["Admin.Users.SelectHomeTenant"].Value);
                        body.AddContent(648, " --");
                        body.CloseElement();
                        if (AvailableTenants != null)
                        {
                            foreach (var tenant in AvailableTenants)
                            {
                                body.OpenElement(649, "option");
                                body.AddAttribute(650, "value", tenant.TenantId);
                                body.AddContent(651, tenant.DisplayName);
                                body.CloseElement();
                            }
                        }
                        body.CloseElement();
                        body.OpenElement(653, "div");
                        body.AddAttribute(654, "class", "tw-text-xs tw-text-gray-500 tw-mt-1");
                        body.AddContent(655, L["Admin.Users.ServiceAccountRoleNote"].Value);
                        body.CloseElement();
                        body.CloseElement();
                    }
                    body.CloseElement();

                    // Note
                    body.OpenElement(657, "div");
                    body.AddAttribute(658, "class", "tw-p-4 tw-bg-blue-50 tw-rounded-lg tw-border tw-border-blue-200");
                    body.OpenElement(659, "div");
                    body.AddAttribute(660, "class", "tw-text-sm tw-text-blue-800");
                    body.OpenElement(661, "strong");
                    body.AddContent(662, L["Admin.Users.Note"].Value);
                    body.AddContent(663, ":");
                    body.CloseElement();
                    body.AddContent(664, " ");
                    body.AddContent(665, L["Admin.Users.EditUserNote"].Value);
                    body.CloseElement();
                    body.CloseElement();

                    body.CloseElement();
                }));
                builder.AddAttribute(666, "Footer", (RenderFragment)(footer =>
                {
                    footer.OpenElement(667, "div");
                    footer.AddAttribute(668, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
                    // Cancel also goes through CloseEditUserDialog, so the grid reloads from the
                    // database even when nothing was saved.
                    RenderButton(footer, 669, CloseEditUserDialog, ButtonStyle.Secondary, L["Action.Cancel"].Value);
                    RenderButton(footer, 675, SaveEditUser, ButtonStyle.Primary, L["Admin.Users.SaveChanges"].Value);
                    footer.CloseElement();
                }));
                builder.CloseComponent();
            }

            // Export overlay
            if (ExportingToExcel)
            {
                // A fixed, full-screen, semi-transparent layer at z-50 covers the page and its
                // dialogs while ExportingToExcel is true.
                builder.OpenElement(680, "div");
                builder.AddAttribute(681, "class", "tw-fixed tw-inset-0 tw-bg-black tw-bg-opacity-50 tw-flex tw-items-center tw-justify-center tw-z-50");
                builder.OpenElement(682, "div");
                builder.AddAttribute(683, "class", "tw-bg-white tw-rounded-lg tw-p-8 tw-shadow-xl tw-flex tw-flex-col tw-items-center tw-space-y-4");
                builder.OpenComponent<SuperLoadingComponent>(684);
                builder.AddComponentParameter(685, "Text", L["Admin.Users.ExportingToExcel"].Value);
                builder.CloseComponent();
                builder.OpenElement(687, "div");
                builder.AddAttribute(688, "class", "tw-text-sm tw-text-gray-600");
                builder.AddContent(689, L["Admin.Users.PleaseWaitExcel"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Draws one summary card with a title, a large number and a caption. It is static because
        /// it reads no component state, and its region lets its sequence numbers start at 0.
        /// </summary>
        private static void RenderStatCard(RenderTreeBuilder builder, int sequence, string title, int value, string caption)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-flex tw-flex-col tw-p-3 tw-rounded-lg  tw-bg-containerwrapper-alternate  tw-overflow-hidden tw-shadow-inner tw-h-full");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-rounded-lg tw-bg-background tw-flex tw-flex-col tw-flex-1 tw-text-headertext tw-divide-y");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-flex tw-items-center tw-justify-center tw-p-3 tw-text-sm tw-font-bold");
            builder.AddContent(6, title);
            builder.CloseElement();
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-flex-1 tw-py-6 tw-text-primary tw-space-y-1");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "tw-font-Roboto tw-text-3xl tw-font-bold");
            builder.AddContent(11, value);
            builder.CloseElement();
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "tw-text-tiny tw-font-medium tw-opacity-80");
            builder.AddContent(14, caption);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Clicking the header calls SortBy with this column's key, which each call captures. An
        /// arrow is drawn only on the current sort column, pointing up for ascending and down for
        /// descending.
        /// </summary>
        private void RenderSortableHeader(RenderTreeBuilder builder, int sequence, string columnName, string label)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SortBy(columnName)));
            builder.AddAttribute(2, "class", "tw-cursor-pointer hover:tw-text-primary tw-flex tw-items-center tw-space-x-1");
            builder.OpenElement(3, "span");
            builder.AddContent(4, label);
            builder.CloseElement();
            if (SortColumn == columnName)
            {
                builder.OpenElement(5, "span");
                builder.AddContent(6, SortAscending ? "▲" : "▼");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The click handler sits on the svg element itself, and the title child gives the hover
        /// tooltip. The path markup is inserted as raw markup, so it must be a well-formed SVG
        /// fragment.
        /// </summary>
        private void RenderActionIcon(RenderTreeBuilder builder, int sequence, Func<Task> onClick, string cssClass, string title, string pathMarkup)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "svg");
            builder.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(2, "class", cssClass);
            builder.AddAttribute(3, "fill", "currentColor");
            builder.AddAttribute(4, "xmlns", "http://www.w3.org/2000/svg");
            builder.AddAttribute(5, "viewBox", "0 0 24 24");
            builder.OpenElement(6, "title");
            builder.AddContent(7, title);
            builder.CloseElement();
            builder.AddMarkupContent(8, pathMarkup);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Wraps a SuperButton with a click callback, a style and plain text content inside its own
        /// region, so callers only supply a distinct start number.
        /// </summary>
        private void RenderButton(RenderTreeBuilder builder, int sequence, Func<Task> onClick, ButtonStyle style, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<SuperButton>(0);
            builder.AddComponentParameter(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddComponentParameter(2, "ButtonStyle", style);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(4, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Draws a label above a value for the user-details dialog. The value is nullable so
        /// optional fields can be passed straight through.
        /// </summary>
        private static void RenderDetailField(RenderTreeBuilder builder, int sequence, string label, string? value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "tw-text-sm tw-font-medium tw-text-gray-500");
            builder.AddContent(3, label);
            builder.CloseElement();
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-text-base tw-text-gray-900");
            builder.AddContent(6, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Draws the selected user's name and email in a highlighted box. Both tenant dialogs use
        /// it, at sequences 366 and 455, and leave later numbers free for the frames it uses.
        /// </summary>
        private static void RenderUserSummary(RenderTreeBuilder builder, int sequence, ManageUserDataObject user)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-bg-blue-50 tw-border tw-border-blue-200 tw-rounded-lg tw-p-4");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-3");
            builder.AddMarkupContent(4, "<svg class=\"tw-w-5 tw-h-5 tw-text-blue-600\" fill=\"currentColor\" viewBox=\"0 0 20 20\"><path fill-rule=\"evenodd\" d=\"M10 9a3 3 0 100-6 3 3 0 000 6zm-7 9a7 7 0 1114 0H3z\" clip-rule=\"evenodd\"></path></svg>");
            builder.OpenElement(5, "div");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-font-semibold tw-text-gray-900");
            builder.AddContent(8, user.DisplayName);
            builder.CloseElement();
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "tw-text-sm tw-text-gray-600");
            builder.AddContent(11, user.Email);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
