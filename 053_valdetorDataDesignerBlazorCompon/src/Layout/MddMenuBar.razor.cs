/*
 * Draws the top menu bar: a logo, File/Project/Help dropdowns, a spacer and a Back to Studio
 * button. A single `_openMenu` field holds which dropdown is shown, so at most one is open at a
 * time. The menu buttons toggle that field, and the spacer and a full-screen overlay clear it.
 * Each item's enabled state is read from the injected project and tab services on every render.
 * Clicking an enabled item closes the menu first and then awaits the parent's callback, so all
 * real work lives in the parent.
 */
using System;
using valdetor.DataDesigner.Blazor.Models;
using valdetor.DataDesigner.Blazor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.DataDesigner.Blazor.Components.Layout;

/// <summary>
/// Menu bar component - File, Project, Help menus + Back to Studio
/// </summary>
public class MddMenuBar : ComponentBase
{
    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    [Inject]
    private MddTabService TabService { get; set; } = null!;

    [Inject]
    private MddProjectState ProjectState { get; set; } = null!;

    /// <summary>
    /// Key of the open dropdown ("file", "project" or "help"), or null when none is open. Opening
    /// one menu replaces the previous key, which closes the other menu.
    /// </summary>
    private string? _openMenu;

    /// <summary>
    /// Open project callback
    /// </summary>
    [Parameter]
    public EventCallback OnOpenProject { get; set; }

    /// <summary>
    /// Create project callback
    /// </summary>
    [Parameter]
    public EventCallback OnCreateProject { get; set; }

    /// <summary>
    /// New file callback
    /// </summary>
    [Parameter]
    public EventCallback OnNewFile { get; set; }

    /// <summary>
    /// Save callback
    /// </summary>
    [Parameter]
    public EventCallback OnSave { get; set; }

    /// <summary>
    /// Save all callback
    /// </summary>
    [Parameter]
    public EventCallback OnSaveAll { get; set; }

    /// <summary>
    /// Close all tabs callback
    /// </summary>
    [Parameter]
    public EventCallback OnCloseAllTabs { get; set; }

    /// <summary>
    /// Edit project callback
    /// </summary>
    [Parameter]
    public EventCallback OnEditProject { get; set; }

    /// <summary>
    /// Edit project file callback
    /// </summary>
    [Parameter]
    public EventCallback OnEditProjectFile { get; set; }

    /// <summary>
    /// Close project callback
    /// </summary>
    [Parameter]
    public EventCallback OnCloseProject { get; set; }

    /// <summary>
    /// Delete project callback
    /// </summary>
    [Parameter]
    public EventCallback OnDeleteProject { get; set; }

    /// <summary>
    /// Upload project callback
    /// </summary>
    [Parameter]
    public EventCallback OnUploadProject { get; set; }

    /// <summary>
    /// Backup project callback
    /// </summary>
    [Parameter]
    public EventCallback OnBackupProject { get; set; }

    /// <summary>
    /// Edit replacement text callback
    /// </summary>
    [Parameter]
    public EventCallback OnEditReplacementText { get; set; }

    /// <summary>
    /// Schema report callback
    /// </summary>
    [Parameter]
    public EventCallback OnSchemaReport { get; set; }

    /// <summary>
    /// About callback
    /// </summary>
    [Parameter]
    public EventCallback OnAbout { get; set; }

    /// <summary>
    /// Renders the bar row first. If a menu is open, it then adds the click-catching overlay as a
    /// sibling after the row.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-w-full tw-flex tw-items-center tw-bg-neutral-800 tw-border-b tw-border-neutral-700 tw-flex-shrink-0 tw-relative");
        builder.AddAttribute(2, "style", "height: 32px;");
        // Static logo and title markup with no handlers.
        builder.AddMarkupContent(3, "<div class=\"tw-mx-3 tw-flex tw-items-center tw-gap-1\"><i class=\"fas fa-cubes tw-text-accent tw-text-sm\"></i>\r\n        <span class=\"tw-text-neutral-200 tw-text-xs tw-font-semibold tw-tracking-wide\">DATA DESIGNER</span></div>");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tw-flex tw-items-center tw-gap-0.5 tw-relative");
        // Each menu gets one outer sequence number (6, 7, 8). RenderMenu wraps its content in a
        // region, so the inner numbers can restart at 0 for every call.
        RenderMenu(builder, 6, "file", "File", ToggleFileMenu, RenderFileMenuItems);
        RenderMenu(builder, 7, "project", "Project", ToggleProjectMenu, RenderProjectMenuItems);
        RenderMenu(builder, 8, "help", "Help", ToggleHelpMenu, RenderHelpMenuItems);
        builder.CloseElement();

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "tw-flex-1");
        // This flexible spacer fills the gap between the menus and the button. Clicking it closes
        // any open dropdown.
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMenu));
        builder.CloseElement();

        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "class", "tw-bg-primary tw-text-white tw-text-sm tw-mr-3 tw-px-4 tw-py-1.5 hover:tw-bg-primary/80 tw-rounded tw-cursor-pointer tw-flex tw-items-center tw-gap-2");
        // Navigates away instead of raising a parent callback; see OnBackToStudio.
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackToStudio));
        builder.AddAttribute(15, "title", "Back to cyraNex");
        builder.AddAttribute(16, "aria-label", "Back to cyraNex");
        builder.AddMarkupContent(17, "<i class=\"fas fa-arrow-left tw-text-xs\"></i>");
        builder.AddMarkupContent(18, "<span>Back to Studio</span>");
        builder.CloseElement();

        builder.CloseElement();

        // The overlay is fixed over the whole viewport at z-40, below the dropdown panel's z-50.
        // Clicks on menu items still reach the items, while clicks anywhere else land on the
        // overlay and close the menu.
        if (_openMenu != null)
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "tw-fixed tw-inset-0 tw-z-40");
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMenu));
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Renders one menu button plus, when its key matches `_openMenu`, the dropdown panel
    /// containing `items`. OpenRegion/CloseRegion give this call its own sequence-number space,
    /// which is why the same helper can be called three times with overlapping inner numbers.
    /// </summary>
    private void RenderMenu(RenderTreeBuilder builder, int sequence, string menu, string label, Action toggle, RenderFragment items)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-relative");

        builder.OpenElement(2, "button");
        // Adds the highlight background while this menu is the open one, so the button looks
        // pressed.
        builder.AddAttribute(3, "class", "tw-text-neutral-300 tw-text-xs tw-px-2 tw-py-1 hover:tw-bg-neutral-700 tw-rounded tw-cursor-pointer " + (_openMenu == menu ? "tw-bg-neutral-700" : ""));
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, toggle));
        // Stops the button's click from bubbling to onclick handlers on enclosing elements. The
        // toggle stays the only handler that reacts to it.
        builder.AddEventStopPropagationAttribute(5, "onclick", true);
        builder.AddContent(6, label);
        builder.CloseElement();

        // The panel exists in the DOM only while open. Closing the menu removes it, not just hides
        // it.
        if (_openMenu == menu)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "tw-absolute tw-top-full tw-left-0 tw-mt-0.5 tw-bg-neutral-800 tw-border tw-border-neutral-600 tw-rounded tw-shadow-lg tw-min-w-48 tw-py-1 tw-z-50");
            builder.AddContent(9, items);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderFileMenuItems(RenderTreeBuilder builder)
    {
        // Items are enabled from current state at render time. For example, New File needs an open
        // project.
        builder.AddContent(0, RenderMenuItem("New File", "fas fa-file-medical", ProjectState.IsProjectOpen, OnNewFile));
        builder.AddContent(1, RenderMenuDivider());
        // `ActiveTab?.HasChanges == true` turns a missing active tab into false. With no tab open,
        // Save is disabled instead of throwing.
        builder.AddContent(2, RenderMenuItem("Save", "fas fa-save", ProjectState.IsProjectOpen && TabService.ActiveTab?.HasChanges == true, OnSave));
        // Save All needs an open project and at least one tab reporting unsaved changes.
        builder.AddContent(3, RenderMenuItem("Save All", "fas fa-save", ProjectState.IsProjectOpen && TabService.HasDirtyTabs(), OnSaveAll));
        builder.AddContent(4, RenderMenuDivider());
        // Close All Tabs depends only on the tab count, not on whether a project is open.
        builder.AddContent(5, RenderMenuItem("Close All Tabs", "fas fa-times-circle", TabService.Tabs.Count > 0, OnCloseAllTabs));
    }

    private void RenderProjectMenuItems(RenderTreeBuilder builder)
    {
        // Create and Open are always enabled because they are how a project gets opened in the
        // first place.
        builder.AddContent(0, RenderMenuItem("Create Project", "fas fa-plus", true, OnCreateProject));
        builder.AddContent(1, RenderMenuItem("Open Project", "fas fa-folder-open", true, OnOpenProject));
        // Upload is gated on tenant selection rather than on an open project.
        builder.AddContent(2, RenderMenuItem("Upload Project", "fas fa-upload", ProjectState.IsTenantSelected, OnUploadProject));
        builder.AddContent(3, RenderMenuDivider());
        builder.AddContent(4, RenderMenuItem("Edit Project", "fas fa-cog", ProjectState.IsProjectOpen, OnEditProject));
        builder.AddContent(5, RenderMenuItem("Edit Project File", "fas fa-file-code", ProjectState.IsProjectOpen, OnEditProjectFile));
        builder.AddContent(6, RenderMenuItem("Edit Replacement Text", "fas fa-exchange-alt", ProjectState.IsProjectOpen, OnEditReplacementText));
        builder.AddContent(7, RenderMenuDivider());
        builder.AddContent(8, RenderMenuItem("Backup Project", "fas fa-archive", ProjectState.IsProjectOpen, OnBackupProject));
        builder.AddContent(9, RenderMenuItem("Schema Report", "fas fa-project-diagram", ProjectState.IsProjectOpen, OnSchemaReport));
        builder.AddContent(10, RenderMenuDivider());
        builder.AddContent(11, RenderMenuItem("Close Project", "fas fa-door-open", ProjectState.IsProjectOpen, OnCloseProject));
        builder.AddContent(12, RenderMenuItem("Delete Project", "fas fa-trash", ProjectState.IsProjectOpen, OnDeleteProject));
    }

    private void RenderHelpMenuItems(RenderTreeBuilder builder)
    {
        builder.AddContent(0, RenderMenuItem("About", "fas fa-info-circle", true, OnAbout));
    }

    private void ToggleFileMenu()
    {
        ToggleMenu("file");
    }

    private void ToggleProjectMenu()
    {
        ToggleMenu("project");
    }

    private void ToggleHelpMenu()
    {
        ToggleMenu("help");
    }

    private void ToggleMenu(string menu)
    {
        // Clicking the same menu twice closes it. For example, "file" becomes null when File is
        // clicked again, but becomes "project" when Project is clicked.
        _openMenu = _openMenu == menu ? null : menu;
    }

    private void CloseMenu()
    {
        _openMenu = null;
    }

    private void OnBackToStudio()
    {
        // Leaves the designer by routing to the projects page. No unsaved-change check happens
        // here.
        NavigationManager.NavigateTo("/projects");
    }

    /// <summary>
    /// Returns a fragment that emits either a clickable button or an inert div. `enabled` is
    /// captured when the fragment is created, so it reflects state as of the current render.
    /// </summary>
    private RenderFragment RenderMenuItem(string label, string icon, bool enabled, EventCallback onClick)
    {
        return __builder =>
        {
            if (enabled)
            {
                __builder.OpenElement(0, "button");
                __builder.AddAttribute(1, "class", "tw-w-full tw-text-left tw-px-4 tw-py-1.5 tw-text-neutral-200 tw-text-xs hover:tw-bg-neutral-700 tw-flex tw-items-center tw-gap-2");
                // The menu is cleared before awaiting the parent's callback, so it is already
                // closed even if the callback is slow or throws. Using `this` as receiver
                // re-renders the bar afterwards.
                __builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => { CloseMenu(); await onClick.InvokeAsync(); }));
                __builder.OpenElement(3, "i");
                __builder.AddAttribute(4, "class", icon + " tw-text-neutral-400 tw-w-4 tw-text-center tw-text-[10px]");
                __builder.CloseElement();
                __builder.OpenElement(5, "span");
                __builder.AddContent(6, label);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else
            {
                // The disabled branch has no onclick, dimmer text and a default cursor. Its
                // sequence numbers (7–12) differ from the enabled branch (0–6), so the diff treats
                // switching between the two as replacing the element.
                __builder.OpenElement(7, "div");
                __builder.AddAttribute(8, "class", "tw-w-full tw-text-left tw-px-4 tw-py-1.5 tw-text-neutral-600 tw-text-xs tw-flex tw-items-center tw-gap-2 tw-cursor-default");
                __builder.OpenElement(9, "i");
                __builder.AddAttribute(10, "class", icon + " tw-w-4 tw-text-center tw-text-[10px]");
                __builder.CloseElement();
                __builder.OpenElement(11, "span");
                __builder.AddContent(12, label);
                __builder.CloseElement();
                __builder.CloseElement();
            }
        };
    }

    private RenderFragment RenderMenuDivider()
    {
        return __builder =>
        {
            // Thin rule between item groups; it carries no handlers or state.
            __builder.AddMarkupContent(0, "<div class=\"tw-border-t tw-border-neutral-700 tw-my-1\"></div>");
        };
    }
}
