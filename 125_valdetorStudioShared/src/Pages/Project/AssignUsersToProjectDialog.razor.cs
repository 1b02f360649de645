using valdetor.BlockViews;
using valdetor.Studio.Shared;
using valdetor.Studio.Shared.Services;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using valdetor.Api.Dto;
using valdetor.Blazor.Configuration;
using valdetor.Blazor.SimpleComponents.Dropdown;
using valdetor.Blazor.SimpleComponents.Dropdown.Generic;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.ComponentBus;
using valdetor.Studio.ApplicationState;

using Microsoft.Extensions.Caching.Memory;
using valdetor.Roles;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;

namespace valdetor.Studio.Shared.Pages.Project
{
    /// <summary>
    /// Code-behind logic for AssignUsersToProjectDialog.razor
    /// </summary>
    public class AssignUsersToProjectDialog : ComponentBase
    {
        /// <summary>
        /// Path data of the trash icon shown next to each assigned user.
        /// </summary>
        private const string TrashIconMarkup = "<path fill-rule=\"evenodd\" d=\"M16.5 4.478v.227a48.816 48.816 0 0 1 3.878.512.75.75 0 1 1-.256 1.478l-.209-.035-1.005 13.07a3 3 0 0 1-2.991 2.77H8.084a3 3 0 0 1-2.991-2.77L4.087 6.66l-.209.035a.75.75 0 0 1-.256-1.478A48.567 48.567 0 0 1 7.5 4.705v-.227c0-1.564 1.213-2.9 2.816-2.951a52.662 52.662 0 0 1 3.369 0c1.603.051 2.815 1.387 2.815 2.951Zm-6.136-1.452a51.196 51.196 0 0 1 3.273 0C14.39 3.05 15 3.684 15 4.478v.113a49.488 49.488 0 0 0-6 0v-.113c0-.794.609-1.428 1.364-1.452Zm-.355 5.945a.75.75 0 1 0-1.5.058l.347 9a.75.75 0 1 0 1.499-.058l-.346-9Zm5.48.058a.75.75 0 1 0-1.498-.058l-.347 9a.75.75 0 0 0 1.5.058l.345-9Z\" clip-rule=\"evenodd\"></path>";

        /// <summary>
        /// Gets or sets the cascaded application state for authentication context.
        /// </summary>
        [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Callback triggered when the dialog closes without changes.
        /// </summary>
        [Parameter] public EventCallback OnClose { get; set; }

        /// <summary>
        /// Callback triggered when the dialog closes after making changes.
        /// </summary>
        [Parameter] public EventCallback OnSubmit { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier of the project to manage permissions for.
        /// </summary>
        [Parameter] public Guid ProjectId { get; set; }

        /// <summary>
        /// Gets or sets the database service for user and project permission data access.
        /// </summary>
        [Inject] public required ValdetorDbService DbService { get; set; }

        /// <summary>
        /// Gets or sets the project service for managing project user assignments.
        /// </summary>
        [Inject] public required ProjectService ProjectService { get; set; }

        /// <summary>
        /// Gets or sets the message service for displaying error notifications.
        /// </summary>
        [Inject] public required valdetor.Shared.Services.MessageService MessageService { get; set; }

        /// <summary>
        /// Gets or sets the string localizer for localized UI text.
        /// </summary>
        [Inject] public required IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; }

        /// <summary>
        /// Gets the available roles for user assignment.
        /// </summary>
        public IEnumerable<TblRole> Roles { get; private set; } = Array.Empty<TblRole>();

        /// <summary>
        /// Gets whether component has completed initial loading and is ready for interaction.
        /// </summary>
        public bool Ready { get; private set; } = false;

        /// <summary>
        /// Gets or sets the list of all users in the tenant.
        /// </summary>
        public List<TblUser> TenantUsers { get; private set; } = new List<TblUser>();

        /// <summary>
        /// Gets or sets the currently selected user for adding to the project.
        /// </summary>
        public TblUser CurrentUserEmail { get; set; } = null;

        /// <summary>
        /// Gets whether to refresh the user selector dropdown.
        /// </summary>
        public bool RefreshUserSelector { get; private set; } = false;

        /// <summary>
        /// Gets the current project user permissions list.
        /// </summary>
        public ProjectPermission[] ProjectPermissions { get; private set; } = Array.Empty<ProjectPermission>();

        /// <summary>
        /// Gets or sets whether save button should be enabled.
        /// Set to true when user adds, removes, or changes permissions.
        /// </summary>
        public bool HasChanges { get; set; } = false;


        /// <summary>
        /// Handles component initialization after rendering, loading user and permission data.
        /// </summary>
        /// <param name="firstRender">True if this is the first render cycle.</param>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Data loads only after the first render, so the dialog shell appears at once and
            // BuildBody renders nothing until Ready is set. Without the guard every later render
            // would query the database again.
            if (firstRender)
            {
                // Load roles from database
                Roles = DbService.Database.Roles.GetAll();

                TenantUsers = GetTenantUsers();
                ProjectPermissions = await GetProjectPermissions();

                Ready = true;
                StateHasChanged();
            }
        }


        /// <summary>
        /// Filters tenant users to exclude disabled accounts and users already assigned to the project.
        /// </summary>
        /// <returns>List of users available for assignment to the project.</returns>
        private List<TblUser> GetUserTenantEmails()
        {
            // Disabled users are filtered again here, although GetTenantUsers already removes
            // them.
            var userTenantEmails = TenantUsers.Where((user) => user.Disabled != true).ToList();
            // Users already on the project are hidden from the dropdown. A match is exact string
            // equality between the permission Email and the user's Emails value.
            userTenantEmails.RemoveAll(user => ProjectPermissions.Any(permission => permission.Email == user.Emails));
            return userTenantEmails;
        }


        /// <summary>
        /// Retrieves existing user permissions for the current project.
        /// </summary>
        /// <returns>Array of project permission records for assigned users.</returns>
        private async Task<ProjectPermission[]> GetProjectPermissions()
        {
            return await DbService.Database.ProjectPermissions.GetProjectPermissions(ProjectId);
        }


        /// <summary>
        /// Retrieves all active users belonging to the current tenant.
        /// </summary>
        /// <returns>List of users in the current tenant.</returns>
        private List<TblUser> GetTenantUsers()
        {
            var users = DbService.Database.Users.GetUsersFromTenant(this.ApplicationState.GetCurrentTenantId());
            // A null result from the repository becomes an empty list, so later code never sees
            // null.
            if (users != null)
            {
                var activeUsers = new List<TblUser>();
                // Disabled accounts are dropped and the rest sorted by DisplayName. This order is
                // the order of the dropdown items.
                activeUsers.AddRange(users.Where(x => x.Disabled != true).OrderBy(x => x.DisplayName).ToList());
                return activeUsers;
            }
            return new List<TblUser>();
        }


        /// <summary>
        /// Closes the dialog, notifying the parent whether permissions were changed.
        /// </summary>
        public async Task HandleClose()
        {
            // Invoke callback to parent with hasChanges flag
            if (HasChanges)
            {
                // Exactly one callback fires: OnSubmit after any change, OnClose otherwise.
                await OnSubmit.InvokeAsync();
            }
            else
            {
                await OnClose.InvokeAsync();
            }
        }


        /// <summary>
        /// Handles adding a new user to the project permissions.
        /// </summary>
        /// <param name="user">The user to add to the project.</param>
        /// <returns>A task representing the async operation.</returns>
        private async Task HandleAddUser(TblUser user)
        {
            try
            {
                // A null user raises an exception, and the catch below turns it into an error
                // message.
                ArgumentNullException.ThrowIfNull(user, nameof(user));

                // Check if user already has permission
                if (!ProjectPermissions.Any(x => x.Email == user.Emails))
                {
                    // Add the user to the project through ProjectService
                    var result = await ProjectService.AddUserToProjectAsync(ProjectId, user.UserId);
                    if (!result.Success)
                    {
                        // An early return leaves HasChanges unchanged. A failed add alone never
                        // makes the dialog report changes.
                        MessageService.ShowError(result.ErrorMessage ?? "Failed to add user to project");
                        return;
                    }
                    // The list is reloaded from the database instead of appended to, so role
                    // alias, colour and initials come from the stored record.
                    ProjectPermissions = await DbService.Database.ProjectPermissions.GetProjectPermissions(ProjectId);
                }

                // Clearing the selection stops the dropdown from showing the user who was just
                // added when it is rebuilt.
                CurrentUserEmail = null;

                await RefreshUserSelection();
                // HasChanges is set only after the selector refresh finishes without throwing.
                HasChanges = true;
            }
            catch (System.Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }


        /// <summary>
        /// Forces user selector dropdown to refresh its display.
        /// </summary>
        /// <returns>A task representing the async operation.</returns>
        private async Task RefreshUserSelection()
        {
            // Toggle RefreshUserSelector to force DropdownComponent to recompute its display.
            RefreshUserSelector = true;

            // The yield lets the render with RefreshUserSelector true actually happen. Without it,
            // the true and false assignments would fall into one render and the dropdown would
            // never be recreated.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            RefreshUserSelector = false;

            // The second yield and render put the selector back on its normal sequence range,
            // which recreates the dropdown a second time with the refreshed item list.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }


        /// <summary>
        /// Removes a user's permission for the current project.
        /// </summary>
        /// <param name="projectPermission">The permission record to remove.</param>
        /// <returns>A task representing the async operation.</returns>
        private async Task RemoveUserPermission(ProjectPermission projectPermission)
        {
            try
            {
                // Remove the user from the project through ProjectService
                await ProjectService.RemoveUserFromProjectAsync(ProjectId, projectPermission.UserId);

                // The list is reloaded after removal, so the removed user appears in the dropdown
                // again on the next refresh.
                ProjectPermissions = await DbService.Database.ProjectPermissions.GetProjectPermissions(ProjectId);

                await RefreshUserSelection();
                HasChanges = true;
            }
            catch (System.Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }


        /// <summary>
        /// Updates the owner status for a user's project permission.
        /// </summary>
        /// <param name="isOwner">Whether the user should be an owner.</param>
        /// <param name="permission">The permission record to update.</param>
        /// <returns>A task representing the async operation.</returns>
        private async Task SetOwner(bool isOwner, ProjectPermission permission)
        {
            try
            {
                // Use ProjectService for role update
                await ProjectService.SetUserAsProjectOwnerAsync(ProjectId, permission.UserId, isOwner);
                // The reload shows the owner flag as stored, not as the checkbox last showed it.
                ProjectPermissions = await DbService.Database.ProjectPermissions.GetProjectPermissions(ProjectId);
                HasChanges = true;
            }
            catch (System.Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }


        /// <summary>
        /// Tracks whether the confirmation dialog for deleting all permissions is visible.
        /// </summary>
        public bool ShowConfirmDeleteAllPermissionsVisible { get; private set; }

        /// <summary>
        /// Tracks whether the delete all permissions operation is in progress.
        /// </summary>
        public bool DeletingPermissions { get; private set; }


        /// <summary>
        /// Shows the delete all permissions confirmation dialog.
        /// </summary>
        /// <returns>A task representing the async operation.</returns>
        private async Task ShowConfirmDeleteAllPermissions()
        {
            ShowConfirmDeleteAllPermissionsVisible = true;
            // The yield lets the click handler finish before the confirmation renders.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }


        /// <summary>
        /// Closes the delete all permissions confirmation dialog.
        /// </summary>
        /// <returns>A task representing the async operation.</returns>
        private async Task CloseConfirmDeleteAllPermissions()
        {
            ShowConfirmDeleteAllPermissionsVisible = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }


        /// <summary>
        /// Deletes all project permissions, removing all users from the project.
        /// </summary>
        /// <returns>A task representing the async operation.</returns>
        private async Task HandleDeleteAllPermissions()
        {
            try
            {
                // The confirmation closes before the progress overlay opens, so the two overlays
                // never render together.
                await CloseConfirmDeleteAllPermissions();

                DeletingPermissions = true;
                // This yield and render put the progress overlay on screen before the first
                // removal call starts.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                // Remove each user from the project
                foreach (var permission in ProjectPermissions)
                {
                    // Users are removed one call at a time in list order. If one call throws, the
                    // rest are skipped, and the local list keeps its earlier contents because it
                    // is cleared only after the loop.
                    await ProjectService.RemoveUserFromProjectAsync(ProjectId, permission.UserId);
                }

                // The list is cleared locally instead of reloaded, on the premise that every
                // removal call above returned without throwing.
                ProjectPermissions = Array.Empty<ProjectPermission>();
                HasChanges = true;

                DeletingPermissions = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (System.Exception ex)
            {
                // The progress overlay is hidden before the error message shows, so it does not
                // stay over the dialog.
                DeletingPermissions = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                MessageService.ShowError(ex);
            }
        }


        /// <summary>
        /// Builds the dialog layout: user selector, assigned users list, confirmation and progress overlays.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "32%");
            builder.AddComponentParameter(2, "MinWidth", "600px");
            builder.AddComponentParameter(3, "MaxWidth", "800px");
            builder.AddComponentParameter(4, "Height", "65%");
            builder.AddComponentParameter(5, "IsDialogShown", true);
            // The built-in close button is hidden. Both the footer button and OnCloseDialog go
            // through HandleClose, so the caller always learns whether anything changed.
            builder.AddComponentParameter(6, "HideCloseButton", true);
            builder.AddComponentParameter(7, "OnCloseDialog", EventCallback.Factory.Create(this, HandleClose));
            builder.AddAttribute(8, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(9, "div");
                header.AddAttribute(10, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
                header.AddContent(11, L["Project.ManageProjectUsers"].Value);
                header.CloseElement();
            }));
            builder.AddAttribute(12, "Body", (RenderFragment)BuildBody);
            // The footer starts at 74 because the body fragment uses 13–73. Keeping the numbers
            // disjoint across fragments is a convention of this file.
            builder.AddAttribute(74, "Footer", (RenderFragment)(footer =>
            {
                footer.OpenElement(75, "div");
                footer.AddAttribute(76, "class", "tw-w-full tw-flex tw-space-x-2 tw-justify-end");
                footer.OpenComponent<SuperButton>(77);
                footer.AddComponentParameter(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClose));
                footer.AddComponentParameter(79, "ButtonStyle", ButtonStyle.Outline);
                footer.AddComponentParameter(80, "ButtonClassColor", "danger");
                footer.AddAttribute(81, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(82, L["Action.Close"].Value);
                }));
                footer.CloseComponent();
                footer.CloseElement();
            }));
            builder.CloseComponent();

            // The confirmation and progress overlays render after the SuperDialog as siblings, not
            // inside its body.
            if (ShowConfirmDeleteAllPermissionsVisible)
            {
                builder.OpenComponent<SuperConfirmationDialog>(83);
                builder.AddComponentParameter(84, "IsDialogShown", true);
                builder.AddComponentParameter(85, "Title", L["Project.RemoveAllUsers"].Value);
                builder.AddComponentParameter(86, "Text", L["Project.RemoveAllUsersWarning"].Value);
                builder.AddComponentParameter(87, "OnCancelClick", EventCallback.Factory.Create(this, CloseConfirmDeleteAllPermissions));
                builder.AddComponentParameter(88, "OnCloseDialog", EventCallback.Factory.Create(this, CloseConfirmDeleteAllPermissions));
                builder.AddComponentParameter(89, "OnConfirmClick", EventCallback.Factory.Create(this, HandleDeleteAllPermissions));
                builder.CloseComponent();
            }

            if (DeletingPermissions)
            {
                builder.OpenComponent<SuperProgressComponent>(90);
                builder.AddComponentParameter(91, "CurrentLoadingStatus", L["Project.RemovingUsers"].Value);
                builder.CloseComponent();
            }
        }


        /// <summary>
        /// Builds the dialog body with the user selector and the list of assigned users.
        /// </summary>
        /// <param name="body">The render tree builder of the body fragment.</param>
        private void BuildBody(RenderTreeBuilder body)
        {
            // Before data loads, the dialog body stays empty while the header and footer still
            // render.
            if (!Ready)
            {
                return;
            }

            body.OpenElement(13, "div");
            body.AddAttribute(14, "class", "tw-flex tw-flex-col tw-h-full tw-w-full tw-space-y-3");

            // Different sequence numbers make the dropdown be recreated when RefreshUserSelector toggles.
            if (!RefreshUserSelector)
            {
                // The selector takes eight sequence numbers (start to start+7), so it uses 15–22
                // here and 23–30 below. Both ranges end before 31. Toggling between them makes the
                // renderer see a different component, so it disposes the old dropdown and creates
                // a new one with no internal selection.
                BuildUserSelector(body, 15);
            }
            else
            {
                // This must stay within 23–30; any overlap with 15–22 or 31+ would let the diff
                // reuse the old dropdown instead of recreating it.
                BuildUserSelector(body, 23);
            }

            // "Remove all" appears only for two or more users. With one user, the row's trash icon
            // does the same job.
            if (ProjectPermissions != null && ProjectPermissions.Length > 1)
            {
                body.OpenElement(31, "div");
                body.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowConfirmDeleteAllPermissions));
                body.AddAttribute(33, "class", "tw-w-full tw-flex tw-items-center tw-justify-end tw-text-sm tw-font-medium tw-text-secondary tw-cursor-pointer hover:tw-text-danger");
                body.AddContent(34, L["Project.RemoveAll"].Value);
                body.CloseElement();
            }

            body.OpenElement(35, "div");
            body.AddAttribute(36, "class", "tw-flex tw-flex-col tw-overflow-y-auto tw-flex-1");
            if (ProjectPermissions != null)
            {
                foreach (var permission in ProjectPermissions)
                {
                    body.OpenElement(37, "div");
                    body.AddAttribute(38, "class", "tw-flex tw-space-x-8 tw-items-center tw-w-full tw-p-2");

                    body.OpenElement(39, "div");
                    body.AddAttribute(40, "class", "tw-flex tw-items-center tw-justify-center tw-border tw-text-tiny tw-font-semibold tw-w-6 tw-h-6 tw-rounded-full");
                    // The colour string is inserted into the style attribute as it is.
                    body.AddAttribute(41, "style", "border-color:" + permission.Color);
                    body.OpenElement(42, "div");
                    body.AddAttribute(43, "class", "tw-p-1");
                    body.AddContent(44, permission.Initials);
                    body.CloseElement();
                    body.CloseElement();

                    body.OpenElement(46, "div");
                    body.AddAttribute(47, "class", "tw-flex tw-flex-col tw-flex-1");
                    body.OpenElement(48, "div");
                    body.AddAttribute(49, "class", "tw-font-semibold tw-text-sm tw-text-secondary");
                    body.AddContent(50, permission.DisplayName);
                    body.CloseElement();
                    body.OpenElement(52, "div");
                    body.AddAttribute(53, "class", "tw-text-xs tw-text-secondary/50");
                    body.AddContent(54, permission.Email);
                    body.CloseElement();
                    body.CloseElement();

                    body.OpenElement(56, "div");
                    body.AddAttribute(57, "class", "tw-border tw-text-xs tw-font-medium tw-px-2 tw-rounded-md tw-py-0 tw-w-24 tw-min-w-max");
                    body.AddAttribute(58, "style", "border-color:" + permission.Color + "; color:" + permission.Color);
                    body.AddContent(59, permission.RoleAlias);
                    body.CloseElement();

                    // The owner checkbox appears for every role except USER, compared
                    // case-insensitively.
                    if (!string.Equals(permission.ValdetorRoleName, "USER", StringComparison.OrdinalIgnoreCase))
                    {
                        body.OpenElement(60, "div");
                        body.AddAttribute(61, "class", "tw-flex-shrink-0");
                        body.OpenComponent<ValdetorSimpleInputCheckbox>(62);
                        body.AddComponentParameter(63, "Value", permission.IsOwner);
                        body.AddComponentParameter(64, "Title", L["Project.ProjectOwner"].Value);
                        // The lambda captures the loop variable. C# gives each foreach iteration
                        // its own variable, so each checkbox acts on its own row.
                        body.AddComponentParameter(65, "OnValueChanged", EventCallback.Factory.Create<bool>(this, isOwner => SetOwner(isOwner, permission)));
                        body.CloseComponent();
                        body.CloseElement();
                    }
                    else
                    {
                        // The invisible placeholder takes the checkbox's place, so the trash icons
                        // stay in one column for all rows.
                        body.AddMarkupContent(66, "<div class=\"tw-invisible tw-h-4 tw-w-4\">&nbsp;</div>");
                    }

                    body.OpenElement(67, "svg");
                    // The lambda captures the loop variable here too, so each icon removes the
                    // permission of its own row.
                    body.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveUserPermission(permission)));
                    body.AddAttribute(69, "xmlns", "http://www.w3.org/2000/svg");
                    body.AddAttribute(70, "viewBox", "0 0 24 24");
                    body.AddAttribute(71, "fill", "currentColor");
                    body.AddAttribute(72, "class", "tw-size-4 tw-text-secondary hover:tw-text-danger tw-cursor-pointer");
                    body.AddMarkupContent(73, TrashIconMarkup);
                    body.CloseElement();

                    body.CloseElement();
                }
            }
            body.CloseElement();

            body.CloseElement();
        }


        /// <summary>
        /// Builds the dropdown used to pick a tenant user to add to the project.
        /// </summary>
        /// <param name="body">The render tree builder of the body fragment.</param>
        /// <param name="sequence">The first sequence number used by the dropdown.</param>
        private void BuildUserSelector(RenderTreeBuilder body, int sequence)
        {
            body.OpenComponent<ValdetorDropdownObjectSingle<TblUser>>(sequence);
            body.AddComponentParameter(sequence + 1, "LabelText", L["Project.Users"].Value);
            // With nulls disallowed, the dropdown offers no empty entry, so OnSelectedItemChanged
            // receives a user.
            body.AddComponentParameter(sequence + 2, "AllowNulls", false);
            // The item list is computed on each render, so it follows the current
            // ProjectPermissions.
            body.AddComponentParameter(sequence + 3, "Items", GetUserTenantEmails());
            body.AddComponentParameter(sequence + 4, "OnSelectedItemChanged", EventCallback.Factory.Create<TblUser>(this, HandleAddUser));
            body.AddComponentParameter(sequence + 5, "DisplayNameFieldSelector", new Func<TblUser, string>(x => $"{x?.DisplayName} ({x?.Emails}) ({ValdetorRole.GetRoleAliasName(x.RoleId)})"));
            body.AddComponentParameter(sequence + 6, "SelectedItem", CurrentUserEmail);
            body.AddComponentParameter(sequence + 7, "SelectedItemChanged", EventCallback.Factory.Create<TblUser>(this, value => CurrentUserEmail = value));
            body.CloseComponent();
        }
    }
}
