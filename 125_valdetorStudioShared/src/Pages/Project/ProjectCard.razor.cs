/*
 * Renders one project as a clickable card, building the whole tree by hand in BuildRenderTree: a
 * row of member badges, an options menu, a thumbnail image and a footer with the name, creator and
 * creation date. The card does little work itself. Navigation, assigning users, editing, exporting
 * and deleting are passed up to the parent through the EventCallback parameters, each with the
 * card's Project as argument. Thumbnail removal and upload are done here through ProjectService,
 * and on success the card writes Project.Thumbnail in place so the image and the menu switch
 * state. Each menu handler first lets the captured ValdetorDropdown handle the selection, then
 * acts, and shows any exception through MessageService instead of letting it escape.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using valdetor.Studio.Shared.Components.Dropdown;
using valdetor.Roles;
using valdetor.Shared.Services;

using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Shared.Helpers;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Types;
using valdetor.Super.Components.Status;
using valdetor.Super.Components.Toast;

namespace valdetor.Studio.Shared.Pages.Project
{
    /// <summary>
    /// The component has no Razor markup of its own, so any change to the card's markup means
    /// editing the builder calls in BuildRenderTree.
    /// </summary>
    public class ProjectCard : ComponentBase
    {
        /// <summary>
        /// Raw SVG markup for the menu toggle, inserted with AddMarkupContent and therefore not
        /// escaped; both menu variants below use it.
        /// </summary>
        private const string MenuToggleMarkup = "<div class=\"tw-cursor-pointer tw-text-headertext hover:tw-text-headertext-hover\"><svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-6 tw-h-6\" aria-hidden=\"true\"><path fill-rule=\"evenodd\" d=\"M4.5 12a1.5 1.5 0 1 1 3 0 1.5 1.5 0 0 1-3 0Zm6 0a1.5 1.5 0 1 1 3 0 1.5 1.5 0 0 1-3 0Zm6 0a1.5 1.5 0 1 1 3 0 1.5 1.5 0 0 1-3 0Z\" clip-rule=\"evenodd\"></path></svg></div>";
        /// <summary>
        /// Kept as a constant because the owner menu and the administrator-only menu both render
        /// the export item with this icon.
        /// </summary>
        private const string ExportIconMarkup = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><path d=\"M12 2a10 10 0 1 0 10 10A10 10 0 0 0 12 2zm5 13h-4v4h-2v-4H7v-2h4V9h2v4h4z\"></path></svg>";
        /// <summary>
        /// The z-index of 20 keeps the open menu panel above the loading overlay, which uses 10.
        /// </summary>
        private const string MenuContainerClass = "tw-absolute tw-bg-background tw-right-0 tw-top-8 tw-py-1 tw-w-max tw-rounded-lg tw-shadow-lg tw-z-20 tw-font-Poppins tw-text-sm tw-text-headertext";
        /// <summary>
        /// Row layout shared by every menu item in both menu variants, so items look the same in
        /// each.
        /// </summary>
        private const string MenuItemClass = "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 hover:tw-text-headertext-hover tw-group";
        private const string MenuLabelClass = "tw-flex-1 tw-px-3 tw-text-xs tw-font-bold";

        /// <summary>
        /// Supplied by an ancestor cascading value and read for the current project, current user,
        /// role, tenant and fallback logo; the card cannot render without it.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Every handler and callback receives this same instance, and the thumbnail handlers write
        /// their changes straight onto it.
        /// </summary>
        [Parameter]
        public required TblProject Project { get; set; }

        /// <summary>
        /// When true, the card is dimmed, CSS disables pointer input, and a loading overlay is
        /// drawn over it.
        /// </summary>
        [Parameter]
        public bool IsLoading { get; set; }

        [Parameter]
        public required EventCallback<TblProject> OnAssignSelfToProject { get; set; }

        /// <summary>
        /// Raised from the assign-users menu item, after the dropdown has handled the selection.
        /// </summary>
        [Parameter]
        public required EventCallback<TblProject> OnOpenAssignUserDialog { get; set; }

        [Parameter]
        public required EventCallback<TblProject> OnOpenEditProjectDialog { get; set; }

        /// <summary>
        /// Raised when the card itself is clicked, or focused and activated with Enter or Space.
        /// </summary>
        [Parameter]
        public required EventCallback<TblProject> OnGoToProject { get; set; }

        [Parameter]
        public required EventCallback<TblProject> OnDeleteProject { get; set; }

        /// <summary>
        /// Raised from the export item, which appears in both the owner menu and the
        /// administrator-only menu.
        /// </summary>
        [Parameter]
        public required EventCallback<TblProject> OnExportProject { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }
        /// <summary>
        /// Persists thumbnail changes; its boolean result decides between the success toast and the
        /// error message.
        /// </summary>
        [Inject]
        public required ProjectService ProjectService { get; set; }

        /// <summary>
        /// Every handler in this class routes caught exceptions here, so a failing callback or
        /// service call becomes a visible error instead of an unhandled exception.
        /// </summary>
        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Set by the component reference capture in BuildRenderTree for whichever dropdown variant
        /// is rendered. It stays null when no dropdown renders, which is why each handler checks it
        /// first.
        /// </summary>
        public ValdetorDropdown? ValdetorDropdownRef { get; set; }

        /// <summary>
        /// Computed once in OnInitialized from Project, so a later change to the Project parameter
        /// does not recompute it; it starts as an empty array rather than null.
        /// </summary>
        public ProjectPermission[] ProjectPermissions { get; private set; } = [];
        /// <summary>
        /// Number of permission badges drawn before the rest collapse into one overflow badge. With
        /// 10 permissions and the default 8, badges for the first 8 are drawn, and one more reads
        /// +2 with a tooltip listing the other 2.
        /// </summary>
        public int SkipAmount { get; set; } = 8;

        protected override void OnInitialized()
        {
            ProjectPermissions = Project.GetProjectPermissions();
        }


        /// <summary>
        /// Compares by ProjectId, not by reference, so another instance of the same project still
        /// counts as current; with no current project set, the left side is null and the result is
        /// false.
        /// </summary>
        private bool IsCurrentProject(TblProject project)
        {
            return (ApplicationState.ApplicationStateContainer.CurrentProject?.ProjectId == project.ProjectId);
        }

        /// <summary>
        /// A null, empty or whitespace-only thumbnail falls back to the application logo; otherwise
        /// the stored value, a data URL after an upload, is used as the image source.
        /// </summary>
        private string GetProjectImage(TblProject project)
        {
            if (string.IsNullOrWhiteSpace(project.Thumbnail))
            {
                return ApplicationState.LogoUrl!;
            }
            return project.Thumbnail;
        }

        /// <summary>
        /// The dropdown handles the selection before the parent's assign dialog opens; an exception
        /// from either step is caught and shown as an error.
        /// </summary>
        private async Task HandleAssignUser(TblProject project)
        {
            try
            {
                if (ValdetorDropdownRef != null)
                    await ValdetorDropdownRef.HandleSelect();
                await OnOpenAssignUserDialog.InvokeAsync(project);
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Same order as the other menu handlers: dropdown selection first, then the parent's edit
        /// dialog, with failures shown as errors.
        /// </summary>
        private async Task HandleEditProject(TblProject project)
        {
            try
            {
                if (ValdetorDropdownRef != null)
                    await ValdetorDropdownRef.HandleSelect();
                await OnOpenEditProjectDialog.InvokeAsync(project);
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }

        }

        /// <summary>
        /// Export is left to the parent; this handler only closes out the dropdown selection first
        /// and reports failures.
        /// </summary>
        private async Task HandleExportProject(TblProject project)
        {
            try
            {
                if (ValdetorDropdownRef != null)
                    await ValdetorDropdownRef.HandleSelect();
                await OnExportProject.InvokeAsync(project);
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }

        }

        /// <summary>
        /// Deletion itself happens in the parent; this card only forwards the project after the
        /// dropdown has handled the selection.
        /// </summary>
        private async Task HandleDeleteProject(TblProject project)
        {
            try
            {
                if (ValdetorDropdownRef != null)
                    await ValdetorDropdownRef.HandleSelect();
                await OnDeleteProject.InvokeAsync(project);
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Removes the thumbnail through ProjectService. Only on success does it clear
        /// Project.Thumbnail locally and re-render, which makes the image fall back to the logo and
        /// swaps the menu item from remove to upload. On a false result the local thumbnail is left
        /// as it was.
        /// </summary>
        private async Task HandleRemoveThumbnail(TblProject project)
        {
            try
            {
                if (ValdetorDropdownRef != null)
                    await ValdetorDropdownRef.HandleSelect();

                if (await ProjectService.RemoveThumbnailAsync(project.ProjectId))
                {
                    project.Thumbnail = null;
                    MessageService.ShowToast(new ToastMessage { Content = "Project thumbnail removed!" });
                    // Requests a re-render so the image and the menu reflect the cleared
                    // thumbnail.
                    StateHasChanged();
                }
                else
                {
                    MessageService.ShowError("Failed to remove thumbnail");
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Checks run in the order size, name, extension, and the first failing check shows a
        /// warning and returns without touching the project. A file that passes is converted by the
        /// browser, read into memory, turned into a data URL and saved through ProjectService.
        /// Project.Thumbnail changes only when that save reports success. A change event without a
        /// file does nothing.
        /// </summary>
        private async Task HandleOnUploadThumbnail(InputFileChangeEventArgs e, TblProject project)
        {
            try
            {
                if (e.File != null)
                {
                    var file = e.File;

                    // 10485760 is 10 × 1024 × 1024 bytes. The limit applies to the original file,
                    // before any resizing.
                    if (file.Size > 10485760) // 10MB
                    {
                        MessageService.ShowWarning("Unsupported file size. Maximum allowed size is 10MB.");
                        return;
                    }
                    if (string.IsNullOrEmpty(file.Name))
                    {
                        MessageService.ShowWarning("File name cannot be empty.");
                        return;
                    }
                    
                    // Path.GetExtension keeps the dot, so "logo.PNG" yields ".PNG", which the
                    // case-insensitive pattern accepts. A name without an extension yields an
                    // empty string and fails the match.
                    var extension = Path.GetExtension(file.Name);
                    var regex = new Regex(@"\.(jpeg|png|jpg)$", RegexOptions.IgnoreCase);
                    if (!regex.IsMatch(extension))
                    {
                        MessageService.ShowWarning("Unsupported file type. Only JPEG, PNG, and JPG are allowed.");
                        return;
                    }

                    // The browser converts the image to JPEG and scales it to fit within 250 by
                    // 250 pixels, so the stored data stays small whatever the size of the upload.
                    var imageFile = await file.RequestImageFileAsync("image/jpeg", 250, 250);
                    // The buffer is sized from the converted image, not from the original file
                    // checked above.
                    var buffer = new byte[imageFile.Size];
                    // OpenReadStream throws if the converted image exceeds 512000 bytes, and
                    // ReadExactlyAsync throws unless the whole buffer is filled; the catch below
                    // turns either into an error message.
                    await imageFile.OpenReadStream(512000).ReadExactlyAsync(buffer);
                    // The data URL always declares image/jpeg, matching the format requested from
                    // the browser.
                    string base64Image = $"data:image/jpeg;base64,{Convert.ToBase64String(buffer)}";

                    // The dropdown handles the selection before the save is attempted.
                    if (ValdetorDropdownRef != null)
                        await ValdetorDropdownRef.HandleSelect();
                    // Only a successful save copies the data URL onto Project; a false result
                    // keeps the old value and reports an error.
                    if (await ProjectService.UpdateThumbnailAsync(project.ProjectId, base64Image))
                    {
                        project.Thumbnail = base64Image;
                        MessageService.ShowToast(new ToastMessage { Content = "Project thumbnail uploaded successfully!" });
                        if (ValdetorDropdownRef != null)
                            await ValdetorDropdownRef.HandleSelect();
                    }
                    else
                    {
                        MessageService.ShowError("Failed to upload thumbnail");
                    } 
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Builds the overflow badge tooltip as one line per permission, written as display name, a
        /// dash and role alias. Each line ends with the platform newline, so the tooltip shows the
        /// entries stacked.
        /// </summary>
        private string GetOverflowAppPermissions(IEnumerable<ProjectPermission> permissions)
        {
            var sb = new StringBuilder();
            foreach (var pm in permissions)
            {
                sb.AppendLine($"{pm.DisplayName} - {pm.RoleAlias}");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns true only when the current role is Administrator or TenantAdmin and the current
        /// user owns no permission row on the project. A null or empty TblProjectPermissions gives
        /// such a user true. A row for the current user with IsOwner set gives false, while a row
        /// for that user without IsOwner does not block. Any other role gives false.
        /// </summary>
        private bool AllowedToAdd(TblProject project)
        {
            var allowedRoles = new List<ValdetorRole>() { ValdetorRole.Administrator, ValdetorRole.TenantAdmin };
            var role = ApplicationState.GetCurrentRole();
            if (role.IsCurrentRoleOneOf(allowedRoles))
            {
                if(project.TblProjectPermissions == null)
                {
                    return true;
                }
                if (project.TblProjectPermissions.Count == 0)
                { 
                    return true;
                }
                return (project.TblProjectPermissions.Any(x => (x.UserId == ApplicationState.GetCurrentUserId()) && (x.IsOwner)) == false);
            }
            return false;
        }

        /// <summary>
        /// Uses the short date pattern "d" of the tenant's culture, and en-US when there is no
        /// tenant or no ApplicationState. A culture name that GetCultureInfo does not know would
        /// throw here, since this method has no catch.
        /// </summary>
        private string FormatDate(DateTime dateTime)
        {
            var tenantId = ApplicationState?.GetCurrentTenantId();
            string tenantCulture = tenantId.HasValue ? GetFormatHelper.GetTenantDateTimeFormatCode(tenantId.Value) : "en-US";
            var cultureInfo = System.Globalization.CultureInfo.GetCultureInfo(tenantCulture);
            return dateTime.ToString("d", cultureInfo);
        }

        /// <summary>
        /// Each builder call carries a literal sequence number that Blazor's diff uses to match
        /// frames between renders. Each call site needs its own constant number rather than a
        /// computed one, and every Open call needs its matching Close, or the tree shape breaks.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-p-8");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "role", "button");
            builder.AddAttribute(4, "tabindex", "0");
            builder.AddAttribute(5, "aria-label", $"Open project {Project?.Name}");
            // While loading, the card is dimmed and CSS disables pointer input, so clicks neither
            // navigate nor open the menu.
            var cardState = IsLoading ? "tw-opacity-60 tw-pointer-events-none" : "tw-cursor-pointer active:tw-scale-[0.98] active:tw-shadow-inner";
            var cardBorder = IsCurrentProject(Project) ? "tw-border-primary" : "tw-border-secondary";
            builder.AddAttribute(6, "class", $"tw-relative tw-flex tw-flex-col tw-rounded-md tw-border tw-bg-background tw-overflow-hidden {cardState} {cardBorder} tw-transition-all tw-duration-75");
            // Clicks anywhere inside the card bubble up to this handler and navigate. For that
            // reason each menu item below stops click propagation, since choosing a menu action
            // would otherwise also open the project.
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnGoToProject.InvokeAsync(Project)));
            builder.AddAttribute(8, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, async (KeyboardEventArgs e) =>
            {
                // Enter and Space activate the card like a native button, matching its button role
                // and tabindex.
                if (e.Key == "Enter" || e.Key == " ")
                    await OnGoToProject.InvokeAsync(Project);
            }));

            // The overlay covers the whole card with a loading indicator and a translucent white
            // backdrop.
            if (IsLoading)
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "tw-absolute tw-inset-0 tw-flex tw-items-center tw-justify-center tw-bg-white/80 tw-z-10");
                builder.OpenComponent<SuperLoadingComponent>(11);
                builder.AddComponentParameter(12, "Text", L["Project.LoadingProject"].Value);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "tw-flex tw-items-center tw-justify-between tw-px-2 tw-py-1");

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "tw-flex tw-items-center tw-space-x-1.5");
            // Member badges are left out in the desktop build; the null check guards the loop even
            // though the property starts as an empty array.
            if (!CyraNexStaticInfo.IsDesktop && ProjectPermissions != null)
            {
                // Take draws at most SkipAmount badges. Each shows the member's initials, the role
                // alias as tooltip and the permission colour as border.
                foreach (var permission in ProjectPermissions.Take(SkipAmount))
                {
                    builder.OpenElement(17, "div");
                    builder.AddAttribute(18, "title", permission.RoleAlias);
                    builder.AddAttribute(19, "class", "tw-flex tw-items-center tw-justify-center tw-border tw-text-tiny tw-font-semibold tw-w-5 tw-h-5 tw-rounded-full");
                    builder.AddAttribute(20, "style", $"border-color:{permission.Color};");
                    builder.OpenElement(21, "div");
                    builder.AddAttribute(22, "class", "tw-p-1");
                    builder.AddContent(23, permission.Initials);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // With the default of 8, a ninth permission is what first produces the overflow
                // badge.
                if (ProjectPermissions.Length > SkipAmount)
                {
                    var overflow = ProjectPermissions.Skip(SkipAmount);
                    builder.OpenElement(24, "div");
                    builder.AddAttribute(25, "title", GetOverflowAppPermissions(overflow));
                    builder.AddAttribute(26, "class", "tw-flex tw-items-center tw-border-secondary tw-justify-center tw-border tw-text-tiny tw-font-semibold tw-w-5 tw-h-5 tw-rounded-full");
                    builder.OpenElement(27, "div");
                    builder.AddAttribute(28, "class", "tw-p-1");
                    builder.AddMarkupContent(29, "+");
                    // The count shown after "+" equals Length minus SkipAmount, for example 3 for
                    // 11 permissions.
                    builder.AddContent(30, overflow.Count());
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            builder.OpenElement(32, "div");
            // Owners get the full menu. Anyone else sees a menu only when the administration
            // policy is met, and then only the export item.
            if (Project.IsOwner(ApplicationState.GetCurrentUserId()))
            {
                builder.OpenComponent<ValdetorDropdown>(33);
                builder.AddComponentParameter(34, "AutoElevate", (bool?)true);
                builder.AddComponentParameter(35, "HorizontalAnchor", DropdownHorizontalAnchor.Left);
                builder.AddComponentParameter(36, "ScrollIntoView", (bool?)true);
                builder.AddComponentParameter(37, "AriaLabel", $"Project options for {Project?.Name}");
                builder.AddComponentParameter(38, "DropdownToggleTemplate", (RenderFragment)(toggle => toggle.AddMarkupContent(39, MenuToggleMarkup)));
                builder.AddComponentParameter(40, "ChildContent", (RenderFragment)(menu =>
                {
                    menu.OpenComponent<ValdetorDropdownItemsContainer>(41);
                    menu.AddComponentParameter(42, "class", MenuContainerClass);
                    menu.AddComponentParameter(43, "ChildContent", (RenderFragment)(items =>
                    {
                        // The assign-users item is omitted in the desktop build, the same
                        // condition that hides the member badges.
                        if (!CyraNexStaticInfo.IsDesktop)
                        {
                            items.OpenComponent<ValdetorDropdownItem>(44);
                            items.AddComponentParameter(45, "ChildContent", (RenderFragment)(item =>
                            {
                                item.OpenElement(46, "div");
                                // Unlike the other items, this one also prevents the default click
                                // action.
                                item.AddEventStopPropagationAttribute(47, "onclick", true);
                                item.AddEventPreventDefaultAttribute(48, "onclick", true);
                                item.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleAssignUser(Project)));
                                item.AddAttribute(50, "class", MenuItemClass);
                                item.AddMarkupContent(51, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><path d=\"M.002 20h6.001c-.028-6.542 2.995-3.697 2.995-8.901 0-2.009-1.311-3.099-2.998-3.099-2.492 0-4.226 2.383-1.866 6.839.775 1.464-.825 1.812-2.545 2.209-1.49.344-1.589 1.072-1.589 2.333l.002.619zm20.498-7c-1.932 0-3.5 1.567-3.5 3.5s1.568 3.5 3.5 3.5 3.5-1.567 3.5-3.5-1.568-3.5-3.5-3.5zm1.5 4h-1v1h-1v-1h-1v-1h1v-1h1v1h1v1zm-4.814 3h-9.183l-.003-.829c0-1.679.133-2.649 2.118-3.107 2.243-.518 4.458-.981 3.394-2.945-3.156-5.82-.901-9.119 2.488-9.119 4.06 0 4.857 4.119 3.085 7.903-1.972.609-3.419 2.428-3.419 4.597 0 1.38.589 2.619 1.52 3.5z\"></path></svg>");
                                item.OpenElement(52, "div");
                                item.AddAttribute(53, "class", MenuLabelClass);
                                item.AddContent(54, L["Project.AssignUsers"].Value);
                                item.CloseElement();
                                item.CloseElement();
                            }));
                            items.CloseComponent();
                        }

                        items.OpenComponent<ValdetorDropdownItem>(55);
                        items.AddComponentParameter(56, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenElement(57, "div");
                            item.AddEventStopPropagationAttribute(58, "onclick", true);
                            item.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleEditProject(Project)));
                            item.AddAttribute(60, "class", MenuItemClass);
                            item.OpenElement(61, "svg");
                            item.AddAttribute(62, "xmlns", "http://www.w3.org/2000/svg");
                            item.AddAttribute(63, "viewBox", "0 0 24 24");
                            item.AddAttribute(64, "class", "tw-w-4 tw-h-4");
                            item.AddAttribute(65, "fill", "currentColor");
                            item.OpenElement(66, "title");
                            item.AddContent(67, L["Project.EditProject"].Value);
                            item.CloseElement();
                            item.AddMarkupContent(68, "<path d=\"M21.731 2.269a2.625 2.625 0 00-3.712 0l-1.157 1.157 3.712 3.712 1.157-1.157a2.625 2.625 0 000-3.712zM19.513 8.199l-3.712-3.712-8.4 8.4a5.25 5.25 0 00-1.32 2.214l-.8 2.685a.75.75 0 00.933.933l2.685-.8a5.25 5.25 0 002.214-1.32l8.4-8.4z\"></path><path d=\"M5.25 5.25a3 3 0 00-3 3v10.5a3 3 0 003 3h10.5a3 3 0 003-3V13.5a.75.75 0 00-1.5 0v5.25a1.5 1.5 0 01-1.5 1.5H5.25a1.5 1.5 0 01-1.5-1.5V8.25a1.5 1.5 0 011.5-1.5h5.25a.75.75 0 000-1.5H5.25z\"></path>");
                            item.CloseElement();
                            item.OpenElement(70, "div");
                            item.AddAttribute(71, "class", MenuLabelClass);
                            item.AddContent(72, L["Action.Edit"].Value);
                            item.CloseElement();
                            item.CloseElement();
                        }));
                        items.CloseComponent();

                        // The menu offers remove when a thumbnail exists and upload otherwise. The
                        // choice follows Project.Thumbnail, which the two thumbnail handlers
                        // update on success.
                        if (!string.IsNullOrWhiteSpace(Project.Thumbnail))
                        {
                            items.OpenComponent<ValdetorDropdownItem>(73);
                            items.AddComponentParameter(74, "ChildContent", (RenderFragment)(item =>
                            {
                                item.OpenElement(75, "div");
                                item.AddEventStopPropagationAttribute(76, "onclick", true);
                                item.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleRemoveThumbnail(Project)));
                                item.AddAttribute(78, "class", MenuItemClass);
                                item.OpenElement(79, "svg");
                                item.AddAttribute(80, "xmlns", "http://www.w3.org/2000/svg");
                                item.AddAttribute(81, "fill", "none");
                                item.AddAttribute(82, "viewBox", "0 0 24 24");
                                item.AddAttribute(83, "stroke-width", "1.5");
                                item.AddAttribute(84, "stroke", "currentColor");
                                item.AddAttribute(85, "class", "tw-w-4 tw-h-4");
                                item.OpenElement(86, "title");
                                item.AddContent(87, L["Project.RemoveThumbnail"].Value);
                                item.CloseElement();
                                item.AddMarkupContent(88, "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M6 18 18 6M6 6l12 12\"></path>");
                                item.CloseElement();
                                item.OpenElement(90, "div");
                                item.AddAttribute(91, "class", MenuLabelClass);
                                item.AddContent(92, L["Project.RemoveThumbnail"].Value);
                                item.CloseElement();
                                item.CloseElement();
                            }));
                            items.CloseComponent();
                        }
                        else
                        {
                            // Upload is a plain element rather than a dropdown item, so the label
                            // and the hidden file input sit directly in the list.
                            items.OpenElement(93, "div");
                            items.AddEventStopPropagationAttribute(94, "onclick", true);
                            items.AddAttribute(95, "class", "tw-overflow-hidden");
                            items.OpenElement(96, "label");
                            items.AddAttribute(97, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 tw-group hover:tw-text-headertext-hover");
                            // The label's for attribute matches the InputFile id, so clicking the
                            // label opens the browser's file picker while tw-sr-only keeps the
                            // input visually hidden.
                            items.AddAttribute(98, "for", "importinputFile");
                            items.AddMarkupContent(99, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4\" viewBox=\"0 0 24 24\"><path d=\"M9 8h-4l7-8 7 8h-4v9h-6v-9zm12 11v5h-18v-5h18zm-6 2h-1v1h1v-1zm2 0h-1v1h1v-1zm2 0h-1v1h1v-1z\"></path></svg>");
                            items.OpenElement(100, "span");
                            items.AddAttribute(101, "class", MenuLabelClass);
                            items.AddContent(102, L["Project.UploadThumbnail"].Value);
                            items.CloseElement();
                            items.OpenComponent<InputFile>(104);
                            // Clicks on the file input are stopped as well, so they never reach
                            // the card's navigation handler.
                            items.AddEventStopPropagationAttribute(105, "onclick", true);
                            items.AddComponentParameter(106, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, (InputFileChangeEventArgs args) => HandleOnUploadThumbnail(args, Project)));
                            items.AddComponentParameter(107, "id", "importinputFile");
                            items.AddComponentParameter(108, "class", "tw-sr-only");
                            // The accept attribute only filters the picker;
                            // HandleOnUploadThumbnail still checks size, name and extension
                            // itself.
                            items.AddComponentParameter(109, "accept", "image/png, image/jpg, image/jpeg");
                            items.CloseComponent();
                            items.CloseElement();
                            items.CloseElement();
                        }

                        // Inside the owner menu, export appears only when the user also meets
                        // AdministrationPolicy; AuthorizeView renders the Authorized fragment only
                        // in that case.
                        items.OpenComponent<AuthorizeView>(110);
                        items.AddComponentParameter(111, "Policy", "AdministrationPolicy");
                        items.AddComponentParameter(112, "Authorized", (RenderFragment<AuthenticationState>)(context => authorized =>
                        {
                            authorized.OpenComponent<ValdetorDropdownItem>(113);
                            authorized.AddComponentParameter(114, "ChildContent", (RenderFragment)(item =>
                            {
                                item.OpenElement(115, "div");
                                item.AddEventStopPropagationAttribute(116, "onclick", true);
                                item.AddAttribute(117, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleExportProject(Project)));
                                item.AddAttribute(118, "class", MenuItemClass);
                                item.AddMarkupContent(119, ExportIconMarkup);
                                item.OpenElement(120, "div");
                                item.AddAttribute(121, "class", MenuLabelClass);
                                item.AddContent(122, L["Project.SaveProjectPackage"].Value);
                                item.CloseElement();
                                item.CloseElement();
                            }));
                            authorized.CloseComponent();
                        }));
                        items.CloseComponent();

                        items.OpenComponent<ValdetorDropdownItem>(124);
                        items.AddComponentParameter(125, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenElement(126, "div");
                            item.AddEventStopPropagationAttribute(127, "onclick", true);
                            item.AddAttribute(128, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleDeleteProject(Project)));
                            item.AddAttribute(129, "class", MenuItemClass);
                            item.AddMarkupContent(130, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4\"><path fill-rule=\"evenodd\" d=\"M16.5 4.478v.227a48.816 48.816 0 0 1 3.878.512.75.75 0 1 1-.256 1.478l-.209-.035-1.005 13.07a3 3 0 0 1-2.991 2.77H8.084a3 3 0 0 1-2.991-2.77L4.087 6.66l-.209.035a.75.75 0 0 1-.256-1.478A48.567 48.567 0 0 1 7.5 4.705v-.227c0-1.564 1.213-2.9 2.816-2.951a52.662 52.662 0 0 1 3.369 0c1.603.051 2.815 1.387 2.815 2.951Zm-6.136-1.452a51.196 51.196 0 0 1 3.273 0C14.39 3.050 15 3.684 15 4.478v.113a49.488 49.488 0 0 0-6 0v-.113c0-.794.609-1.428 1.364-1.452Zm-.355 5.945a.75.75 0 1 0-1.5.058l.347 9a.75.75 0 1 0 1.499-.058l-.346-9Zm5.48.058a.75.75 0 1 0-1.498-.058l-.347 9a.75.75 0 0 0 1.5.058l.345-9Z\" clip-rule=\"evenodd\"></path></svg>");
                            item.OpenElement(131, "div");
                            item.AddAttribute(132, "class", MenuLabelClass);
                            item.AddContent(133, L["Project.DeleteProject"].Value);
                            item.CloseElement();
                            item.CloseElement();
                        }));
                        items.CloseComponent();
                    }));
                    menu.CloseComponent();
                }));
                // Captures the rendered dropdown so the handlers can call HandleSelect on it
                // before acting.
                builder.AddComponentReferenceCapture(134, value => ValdetorDropdownRef = (ValdetorDropdown)value);
                builder.CloseComponent();
            }
            else
            {
                // For non-owners, the whole dropdown renders only under the administration policy.
                // Without it no menu appears and ValdetorDropdownRef is not set by this render.
                builder.OpenComponent<AuthorizeView>(135);
                builder.AddComponentParameter(136, "Policy", "AdministrationPolicy");
                builder.AddComponentParameter(137, "Authorized", (RenderFragment<AuthenticationState>)(context => authorized =>
                {
                    authorized.OpenComponent<ValdetorDropdown>(138);
                    authorized.AddComponentParameter(139, "AutoElevate", (bool?)true);
                    authorized.AddComponentParameter(140, "HorizontalAnchor", DropdownHorizontalAnchor.Left);
                    authorized.AddComponentParameter(141, "ScrollIntoView", (bool?)true);
                    authorized.AddComponentParameter(142, "AriaLabel", $"Project options for {Project?.Name}");
                    authorized.AddComponentParameter(143, "DropdownToggleTemplate", (RenderFragment)(toggle => toggle.AddMarkupContent(144, MenuToggleMarkup)));
                    authorized.AddComponentParameter(145, "ChildContent", (RenderFragment)(menu =>
                    {
                        menu.OpenComponent<ValdetorDropdownItemsContainer>(146);
                        menu.AddComponentParameter(147, "class", MenuContainerClass);
                        menu.AddComponentParameter(148, "ChildContent", (RenderFragment)(items =>
                        {
                            items.OpenComponent<ValdetorDropdownItem>(149);
                            items.AddComponentParameter(150, "ChildContent", (RenderFragment)(item =>
                            {
                                item.OpenElement(151, "div");
                                item.AddEventStopPropagationAttribute(152, "onclick", true);
                                item.AddAttribute(153, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleExportProject(Project)));
                                item.AddAttribute(154, "class", MenuItemClass);
                                item.AddMarkupContent(155, ExportIconMarkup);
                                item.OpenElement(156, "div");
                                item.AddAttribute(157, "class", MenuLabelClass);
                                item.AddContent(158, L["Project.SaveProjectPackage"].Value);
                                item.CloseElement();
                                item.CloseElement();
                            }));
                            items.CloseComponent();
                        }));
                        menu.CloseComponent();
                    }));
                    // Same capture as in the owner branch; only one of the two branches renders at
                    // a time, so only one dropdown sets the reference.
                    authorized.AddComponentReferenceCapture(159, value => ValdetorDropdownRef = (ValdetorDropdown)value);
                    authorized.CloseComponent();
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(161, "div");
            builder.AddAttribute(162, "class", "tw-h-28 tw-overflow-hidden tw-bg-background");
            builder.OpenElement(163, "img");
            // Extra padding is added only when the fallback logo is shown, using the same
            // whitespace test as GetProjectImage.
            builder.AddAttribute(164, "class", "tw-object-contain tw-w-full tw-h-full " + (string.IsNullOrWhiteSpace(Project.Thumbnail) ? "tw-p-6" : ""));
            // The source is either the stored data URL from an upload or the application logo URL.
            builder.AddAttribute(165, "src", GetProjectImage(Project));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(167, "div");
            // The current project gets the primary background here, matching the primary border
            // chosen for the card above.
            builder.AddAttribute(168, "class", "tw-p-2 tw-text-xs " + (IsCurrentProject(Project) ? "tw-bg-primary tw-text-white" : "tw-bg-containerwrapper tw-text-headertext"));
            builder.OpenElement(169, "div");
            builder.AddAttribute(170, "class", "tw-font-bold tw-truncate tw-text-headertext");
            builder.AddContent(171, Project.Name);
            builder.CloseElement();
            builder.OpenElement(173, "div");
            builder.AddAttribute(174, "class", "tw-flex tw-w-full tw-items-center tw-justify-between tw-font-medium tw-opacity-60");
            builder.OpenElement(175, "div");
            builder.AddAttribute(176, "class", "tw-truncate");
            // Null-conditional access means a project without a loaded creator shows an empty name
            // instead of failing the render.
            builder.AddContent(177, Project?.CreatedByNavigation?.DisplayName);
            builder.CloseElement();
            builder.OpenElement(179, "div");
            builder.AddAttribute(180, "class", "tw-truncate");
            // The creation date is formatted through FormatDate in the tenant's culture.
            builder.AddContent(181, Project != null ? FormatDate(Project.DateCreated) : "");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }

}
