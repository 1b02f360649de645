/*
 * Shows a dialog that lists the users holding permissions on the application identified by AppId,
 * and lets the operator add a tenant user, toggle the owner flag, remove one user or remove all of
 * them. After the first render it loads roles, the current tenant's enabled users and the app's
 * permissions, then sets Ready so the body appears. Adding, removing and owner changes write
 * through DbService and then reload AppPermissions from the database. Remove-all instead clears
 * the array locally. Those first three paths also set HasChanges, which decides whether closing
 * raises OnSubmit or OnClose. The render tree is built by hand, and the user dropdown is forced to
 * rebuild after membership changes so its candidate list stays current.
 */
namespace valdetor.Studio.Shared.Pages.ValdetorApps;

using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using valdetor.Roles;
using valdetor.Shared.Services;
using valdetor.Blazor.SimpleComponents.Dropdown.Generic;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Super.Components.Dialog;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Status;

public class AssignUsersToAppDialog : ComponentBase
{
    /// <summary>
    /// Supplied by an ancestor component; used here only to obtain the current tenant id when
    /// loading users.
    /// </summary>
    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    [Inject] public required IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    [Parameter]
    public EventCallback OnSubmit { get; set; }

    [Parameter]
    public Guid AppId { get; set; }

    [Inject]
    public required ValdetorDbService DbService { get; set; }

    [Inject]
    public required MessageService MessageService { get; set; }

    public IEnumerable<TblRole> Roles { get; private set; } = Array.Empty<TblRole>();

    public List<TblUser> TenantUsers { get; private set; } = new List<TblUser>();

    /// <summary>
    /// Drives both the rows in the body and the exclusion filter for the dropdown; it is replaced
    /// as a whole after each change, never edited in place.
    /// </summary>
    public AppPermission[] AppPermissions { get; private set; } = Array.Empty<AppPermission>();

    /// <summary>
    /// Stays false until the first-render load completes; BuildBody renders nothing while it is
    /// false.
    /// </summary>
    public bool Ready { get; private set; } = false;

    /// <summary>
    /// Holds the dropdown's currently selected TblUser through two-way binding; HandleAddUser
    /// resets it to null after each add.
    /// </summary>
    public TblUser? CurrentUserEmail { get; set; }

    /// <summary>
    /// Flipped by RefreshUserSelection so BuildBody opens the selector region with sequence 23
    /// instead of 15, which makes the renderer treat the dropdown as new and recreate it.
    /// </summary>
    public bool RefreshUserSelector { get; private set; } = false;

    /// <summary>
    /// Once true, closing the dialog invokes OnSubmit instead of OnClose.
    /// </summary>
    public bool HasChanges { get; set; }

    public bool ShowConfirmDeleteAllPermissionsVisible { get; private set; } = false;
    public bool DeletingPermissions { get; private set; } = false;

    /// <summary>
    /// Data is loaded after the first render, so the dialog shell appears first with an empty body;
    /// OnAfterRenderAsync does not re-render by itself, hence the explicit StateHasChanged.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            Roles = DbService.Database.Roles.GetAll();

            TenantUsers = GetTenantUsers();

            AppPermissions = await GetAppPermissions();

            Ready = true;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Builds the dropdown's candidates: enabled tenant users minus anyone whose Emails equals a
    /// permission's Email. For example, with three tenant users where one already has a permission,
    /// two are offered.
    /// </summary>
    private List<TblUser> GetUserTenantEmails()
    {
        var output = TenantUsers.Where(user => !user.Disabled).ToList();

        // The match uses string ==, which is ordinal and case-sensitive, so emails differing only
        // in case are not treated as the same user.
        output.RemoveAll(user =>
            AppPermissions.Any(permission => permission.Email == user.Emails));

        return output;
    }

    private async Task<AppPermission[]> GetAppPermissions()
    {
        return await DbService.Database.AppPermissions.GetAppPermissions(AppId);
    }

    private List<TblUser> GetTenantUsers()
    {
        // The repository may return null here; that case yields an empty list instead of an
        // exception.
        var users = DbService.Database.Users.GetUsersFromTenant(ApplicationState.GetCurrentTenantId());

        if (users is not null)
        {
            var tenantUsers = new List<TblUser>();
            // Disabled users are dropped and the rest are sorted by DisplayName, which fixes the
            // order shown in the dropdown.
            tenantUsers.AddRange(users.Where(x => !x.Disabled).OrderBy(x => x.DisplayName));

            return tenantUsers;
        }

        return new List<TblUser>();
    }

    public async Task HandleClose()
    {
        if (HasChanges)
        {
            await OnSubmit.InvokeAsync();
        }
        else
        {
            await OnClose.InvokeAsync();
        }
    }

#nullable disable
    /// <summary>
    /// Runs when the dropdown reports a selection. A null user throws and ends in MessageService. A
    /// user already holding a permission skips the insert but still clears the selection, rebuilds
    /// the dropdown and sets HasChanges.
    /// </summary>
    private async Task HandleAddUser(TblUser user)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(user, nameof(user));

            if (!AppPermissions.Any(x => x.Email == user.Emails))
            {
                var addedPermission = await DbService.Database.AppPermissions.AddPermissionAsync(AppId, user.UserId, false);

                // A null result from the insert is raised here, so the catch shows it and
                // AppPermissions keeps its previous contents.
                ArgumentNullException.ThrowIfNull(addedPermission, nameof(addedPermission));

                // Reloading from the database, instead of appending, gives the new row the fields
                // the list renders, such as Initials, Color and RoleAlias, as the repository
                // returns them.
                AppPermissions = await DbService.Database.AppPermissions.GetAppPermissions(AppId);
            }

            // Cleared before the rebuild so the recreated dropdown starts with no selection.
            CurrentUserEmail = null;

            await RefreshUserSelection();

            HasChanges = true;
        }
        catch (Exception ex)
        {
            MessageService.ShowError(ex);
        }
    }
#nullable enable
    /// <summary>
    /// Renders twice, once with RefreshUserSelector true and once false; each switch of the
    /// region's sequence number discards the previous dropdown instance, and the new one is built
    /// with a fresh Items list. The one-millisecond delays yield so each state gets its own render.
    /// </summary>
    private async Task RefreshUserSelection()
    {
        RefreshUserSelector = true;

        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);

        RefreshUserSelector = false;

        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Deletes immediately with no confirmation, then reloads permissions and rebuilds the dropdown
    /// so the removed user becomes selectable again.
    /// </summary>
    private async Task RemoveUserPermission(AppPermission appPermission)
    {
        try
        {
            DbService.Database.AppPermissions.RemovePermission(AppId, appPermission.UserId);
            AppPermissions = await DbService.Database.AppPermissions.GetAppPermissions(AppId);

            await RefreshUserSelection();

            HasChanges = true;
        }
        catch (Exception ex)
        {
            MessageService.ShowError(ex);
        }
    }

    /// <summary>
    /// Updates the flag by PermissionId and reloads the list; the dropdown is not rebuilt because
    /// the set of users with permissions does not change.
    /// </summary>
    private async Task SetOwner(bool isOwner, AppPermission permission)
    {
        await DbService.Database.AppPermissions.SetAppPermissionOwner(permission.PermissionId, isOwner);

        AppPermissions = await DbService.Database.AppPermissions.GetAppPermissions(AppId);

        HasChanges = true;
    }

    /// <summary>
    /// Only toggles visibility; BuildRenderTree adds the confirmation dialog while the flag is
    /// true.
    /// </summary>
    private async Task ShowConfirmDeleteAllPermissions()
    {
        ShowConfirmDeleteAllPermissionsVisible = true;

        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    private async Task CloseConfirmDeleteAllPermissions()
    {
        ShowConfirmDeleteAllPermissionsVisible = false;

        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Closes the confirmation first, then shows the progress overlay before deleting, so the user
    /// sees the overlay during the loop. Permissions are removed one at a time by UserId.
    /// </summary>
    private async Task HandleDeleteAllPermissions()
    {
        try
        {
            await CloseConfirmDeleteAllPermissions();

            DeletingPermissions = true;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            foreach (var permission in AppPermissions)
            {
                DbService.Database.AppPermissions.RemovePermission(AppId, permission.UserId);
            }

            // Cleared locally instead of reloaded; if a removal throws midway, the catch leaves
            // AppPermissions as it was even though earlier rows were already deleted.
            AppPermissions = Array.Empty<AppPermission>();

            DeletingPermissions = false;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            // The overlay is hidden before the error is shown so it does not stay over the dialog.
            DeletingPermissions = false;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            MessageService.ShowError(ex);
        }
    }

    /// <summary>
    /// Sequence numbers are fixed literals, and the header, body, footer and overlay fragments each
    /// use their own range. IsDialogShown is always true, so the parent decides whether this
    /// component exists at all.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SuperDialog>(0);
        builder.AddComponentParameter(1, "Width", "32%");
        builder.AddComponentParameter(2, "MinWidth", "600px");
        builder.AddComponentParameter(3, "MaxWidth", "800px");
        builder.AddComponentParameter(4, "Height", "65%");
        builder.AddComponentParameter(5, "IsDialogShown", true);
        builder.AddComponentParameter(6, "HideCloseButton", true);
        // Any dialog-level close goes through HandleClose so HasChanges is honoured.
        builder.AddComponentParameter(7, "OnCloseDialog", EventCallback.Factory.Create(this, HandleClose));
        builder.AddAttribute(8, "Header", (RenderFragment)BuildHeader);
        builder.AddAttribute(12, "Body", (RenderFragment)BuildBody);
        builder.AddAttribute(74, "Footer", (RenderFragment)BuildFooter);
        builder.CloseComponent();

        // The confirmation and progress components are siblings after the main dialog, not nested
        // inside it.
        if (ShowConfirmDeleteAllPermissionsVisible)
        {
            builder.OpenComponent<SuperConfirmationDialog>(83);
            builder.AddComponentParameter(84, "IsDialogShown", true);
            builder.AddComponentParameter(85, "Title", (string)L["App.RemoveAllUsers"]);
            builder.AddComponentParameter(86, "Text", (string)L["App.RemoveAllUsersWarning"]);
            builder.AddComponentParameter(87, "OnCancelClick", EventCallback.Factory.Create(this, CloseConfirmDeleteAllPermissions));
            builder.AddComponentParameter(88, "OnCloseDialog", EventCallback.Factory.Create(this, CloseConfirmDeleteAllPermissions));
            builder.AddComponentParameter(89, "OnConfirmClick", EventCallback.Factory.Create(this, HandleDeleteAllPermissions));
            builder.CloseComponent();
        }

        if (DeletingPermissions)
        {
            builder.OpenComponent<SuperProgressComponent>(90);
            builder.AddComponentParameter(91, "CurrentLoadingStatus", (string)L["App.RemovingUsers"]);
            builder.CloseComponent();
        }
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
        builder.AddContent(11, (string)L["App.ManageAppUsers"]);
        builder.CloseElement();
    }

    private void BuildBody(RenderTreeBuilder builder)
    {
        if (!Ready)
        {
            return;
        }

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "tw-flex tw-flex-col tw-h-full tw-w-full tw-space-y-3");

        // Switching between 15 and 23 is what lets RefreshUserSelection force a new dropdown
        // instance.
        builder.OpenRegion(RefreshUserSelector ? 23 : 15);
        BuildUserSelector(builder);
        builder.CloseRegion();

        // The remove-all link appears only with two or more permissions; a single user is removed
        // with its own trash icon.
        if (AppPermissions != null && AppPermissions.Length > 1)
        {
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowConfirmDeleteAllPermissions));
            builder.AddAttribute(33, "class", "tw-w-full tw-flex tw-items-center tw-justify-end tw-text-sm tw-font-medium tw-text-secondary tw-cursor-pointer hover:tw-text-danger");
            builder.AddContent(34, (string)L["App.RemoveAll"]);
            builder.CloseElement();
        }

        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "tw-flex tw-flex-col tw-overflow-y-auto tw-flex-1");

        if (AppPermissions != null)
        {
            // Each iteration gets its own permission variable, so the lambdas for the owner
            // checkbox and the trash icon act on that row's permission.
            foreach (var permission in AppPermissions)
            {
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "tw-flex tw-space-x-8 tw-items-center tw-w-full tw-p-2");

                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "tw-flex tw-items-center tw-justify-center tw-border tw-text-tiny tw-font-semibold tw-w-6 tw-h-6 tw-rounded-full");
                builder.AddAttribute(41, "style", "border-color:" + permission.Color);
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "tw-p-1");
                builder.AddContent(44, permission.Initials);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "tw-flex tw-flex-col tw-flex-1");
                builder.OpenElement(48, "div");
                builder.AddAttribute(49, "class", "tw-font-semibold tw-text-sm tw-text-secondary");
                builder.AddContent(50, permission.DisplayName);
                builder.CloseElement();
                builder.OpenElement(52, "div");
                builder.AddAttribute(53, "class", "tw-text-xs tw-text-secondary/50");
                builder.AddContent(54, permission.Email);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "tw-border tw-text-xs tw-font-medium tw-px-2 tw-rounded-md tw-py-0 tw-w-24 tw-min-w-max");
                builder.AddAttribute(58, "style", "border-color:" + permission.Color + "; color:" + permission.Color);
                builder.AddContent(59, permission.RoleAlias);
                builder.CloseElement();

                // The owner checkbox is shown unless the role name is USER, compared
                // case-insensitively; USER rows get an invisible placeholder instead so the trash
                // icons stay aligned.
                if (!string.Equals(permission.ValdetorRoleName, "USER", StringComparison.OrdinalIgnoreCase))
                {
                    builder.OpenElement(60, "div");
                    builder.AddAttribute(61, "class", "tw-flex-shrink-0");
                    builder.OpenComponent<ValdetorSimpleInputCheckbox>(62);
                    builder.AddComponentParameter(63, "Value", permission.IsOwner);
                    builder.AddComponentParameter(64, "Title", (string)L["App.AppOwner"]);
                    builder.AddComponentParameter(65, "OnValueChanged", EventCallback.Factory.Create<bool>(this, isOwner => SetOwner(isOwner, permission)));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(66, "<div class=\"tw-invisible tw-h-4 tw-w-4\">&nbsp;</div>");
                }

                builder.OpenElement(67, "svg");
                // Clicking the icon removes that user's permission straight away.
                builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveUserPermission(permission)));
                builder.AddAttribute(69, "xmlns", "http://www.w3.org/2000/svg");
                builder.AddAttribute(70, "viewBox", "0 0 24 24");
                builder.AddAttribute(71, "fill", "currentColor");
                builder.AddAttribute(72, "class", "tw-size-4 tw-text-secondary hover:tw-text-danger tw-cursor-pointer");
                builder.AddMarkupContent(73, "<path fill-rule=\"evenodd\" d=\"M16.5 4.478v.227a48.816 48.816 0 0 1 3.878.512.75.75 0 1 1-.256 1.478l-.209-.035-1.005 13.07a3 3 0 0 1-2.991 2.77H8.084a3 3 0 0 1-2.991-2.77L4.087 6.66l-.209.035a.75.75 0 0 1-.256-1.478A48.567 48.567 0 0 1 7.5 4.705v-.227c0-1.564 1.213-2.9 2.816-2.951a52.662 52.662 0 0 1 3.369 0c1.603.051 2.815 1.387 2.815 2.951Zm-6.136-1.452a51.196 51.196 0 0 1 3.273 0C14.39 3.050 15 3.684 15 4.478v.113a49.488 49.488 0 0 0-6 0v-.113c0-.794.609-1.428 1.364-1.452Zm-.355 5.945a.75.75 0 1 0-1.5.058l.347 9a.75.75 0 1 0 1.499-.058l-.346-9Zm5.48.058a.75.75 0 1 0-1.498-.058l-.347 9a.75.75 0 0 0 1.5.058l.345-9Z\" clip-rule=\"evenodd\"></path>");
                builder.CloseElement();

                builder.CloseElement();
            }
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The numbering restarts at 0 because this content sits inside a region, which has its own
    /// sequence scope. Items is recomputed on every render, and the dropdown has two callbacks:
    /// SelectedItemChanged stores the selection, while OnSelectedItemChanged triggers the add.
    /// </summary>
    private void BuildUserSelector(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ValdetorDropdownObjectSingle<TblUser>>(0);
        builder.AddComponentParameter(1, "LabelText", (string)L["Label.Users"]);
        builder.AddComponentParameter(2, "AllowNulls", false);
        builder.AddComponentParameter(3, "Items", GetUserTenantEmails());
        builder.AddComponentParameter(4, "OnSelectedItemChanged", EventCallback.Factory.Create<TblUser>(this, HandleAddUser));
        builder.AddComponentParameter(5, "DisplayNameFieldSelector", new Func<TblUser, string>(GetUserDisplayName));
        builder.AddComponentParameter(6, "SelectedItem", CurrentUserEmail);
        builder.AddComponentParameter(7, "SelectedItemChanged", EventCallback.Factory.Create<TblUser>(this, value =>
        {
            CurrentUserEmail = value;
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Produces labels of the form "DisplayName (Emails) (role alias)". The role lookup
    /// dereferences x, so a null user is not supported despite the null-conditional accesses.
    /// </summary>
    private static string GetUserDisplayName(TblUser x)
    {
        return $"{x?.DisplayName} ({x?.Emails}) ({ValdetorRole.GetRoleAliasName(x!.RoleId)})";
    }

    /// <summary>
    /// The footer button calls the same HandleClose as the dialog's own close, so both report
    /// OnSubmit after any change.
    /// </summary>
    private void BuildFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(75, "div");
        builder.AddAttribute(76, "class", "tw-w-full tw-flex tw-space-x-2 tw-justify-end");
        builder.OpenComponent<SuperButton>(77);
        builder.AddComponentParameter(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClose));
        builder.AddComponentParameter(79, "ButtonStyle", ButtonStyle.Outline);
        builder.AddComponentParameter(80, "ButtonClassColor", "danger");
        builder.AddAttribute(81, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(82, (string)L["Action.Close"]);
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
