/*
 * Shows four regional-setting tabs and, below them, the settings panel of the selected tab,
 * passing the same DataSource to each panel. The active tab is the only state. Clicking a tab sets
 * it and re-renders, and the switch in BuildRenderTree picks the one panel to show. The tab
 * buttons carry tablist and tab roles and aria-selected, so assistive technology can tell which
 * tab is active.
 */
using valdetor.Blazor.Components.Settings;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Pages.Settings.Components;

public class RegionalSettingsPanel : ComponentBase
{
    /// <summary>
    /// Each value maps to one tab button and one case in the switch below, so a new value needs
    /// both.
    /// </summary>
    internal enum RegionalTab
    {
        TimeZone,
        Currency,
        NumberFormat,
        DateFormat
    }

    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; } = null!;

    [Parameter]
    public ISettingsDataSource? DataSource { get; set; }

    /// <summary>
    /// TimeZone is the tab shown each time the component is created.
    /// </summary>
    private RegionalTab ActiveTab { get; set; } = RegionalTab.TimeZone;

    /// <summary>
    /// Called from each tab's click callback with that tab's fixed value.
    /// </summary>
    private void SelectTab(RegionalTab tab)
    {
        ActiveTab = tab;
        StateHasChanged();
    }

    /// <summary>
    /// Both class strings share the layout classes. Only the border and text colour differ, and a
    /// primary underline marks the active tab.
    /// </summary>
    private string GetTabClass(RegionalTab tab)
    {
        var isActive = ActiveTab == tab;
        return isActive
            ? "tw-px-4 tw-py-2 tw-text-sm tw-font-medium tw-font-Poppins tw-cursor-pointer tw-border-b-2 tw-transition-colors tw-border-primary tw-text-primary"
            : "tw-px-4 tw-py-2 tw-text-sm tw-font-medium tw-font-Poppins tw-cursor-pointer tw-border-b-2 tw-transition-colors tw-border-transparent tw-text-headertext-inactive hover:tw-text-headertext";
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-flex-shrink-0 tw-border-b tw-border-gray-200 tw-pt-2");
        builder.AddAttribute(2, "role", "tablist");
        builder.AddAttribute(3, "aria-label", "Regional settings sections");

        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "type", "button");
        builder.AddAttribute(6, "role", "tab");
        // Passes a string, so Blazor writes aria-selected="true" or aria-selected="false" explicitly.
        builder.AddAttribute(7, "aria-selected", ActiveTab == RegionalTab.TimeZone ? "true" : "false");
        // The lambda ignores the mouse event arguments and passes this button's own tab value.
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectTab(RegionalTab.TimeZone)));
        builder.AddAttribute(9, "class", GetTabClass(RegionalTab.TimeZone));
        // Tab labels come from the localizer using Settings.* keys, and .Value takes the resolved
        // string.
        builder.AddContent(10, L["Settings.TimeZone"].Value);
        builder.CloseElement();

        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "type", "button");
        builder.AddAttribute(14, "role", "tab");
        builder.AddAttribute(15, "aria-selected", ActiveTab == RegionalTab.Currency ? "true" : "false");
        builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectTab(RegionalTab.Currency)));
        builder.AddAttribute(17, "class", GetTabClass(RegionalTab.Currency));
        builder.AddContent(18, L["Settings.Currency"].Value);
        builder.CloseElement();

        builder.OpenElement(20, "button");
        builder.AddAttribute(21, "type", "button");
        builder.AddAttribute(22, "role", "tab");
        builder.AddAttribute(23, "aria-selected", ActiveTab == RegionalTab.NumberFormat ? "true" : "false");
        builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectTab(RegionalTab.NumberFormat)));
        builder.AddAttribute(25, "class", GetTabClass(RegionalTab.NumberFormat));
        builder.AddContent(26, L["Settings.NumberFormat"].Value);
        builder.CloseElement();

        builder.OpenElement(28, "button");
        builder.AddAttribute(29, "type", "button");
        builder.AddAttribute(30, "role", "tab");
        builder.AddAttribute(31, "aria-selected", ActiveTab == RegionalTab.DateFormat ? "true" : "false");
        builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectTab(RegionalTab.DateFormat)));
        builder.AddAttribute(33, "class", GetTabClass(RegionalTab.DateFormat));
        builder.AddContent(34, L["Settings.DateFormat"].Value);
        builder.CloseElement();

        builder.CloseElement();

        // Exactly one panel is rendered. Each case uses a different component type, so switching
        // tabs disposes the old panel and creates a new one, and the old panel's in-memory state
        // is not kept.
        switch (ActiveTab)
        {
            case RegionalTab.TimeZone:
                builder.OpenComponent<UnifiedTimeZoneSettingsPanel>(35);
                // DataSource may be null and is passed on unchanged.
                builder.AddComponentParameter(36, "DataSource", DataSource);
                builder.CloseComponent();
                break;
            case RegionalTab.Currency:
                builder.OpenComponent<UnifiedCurrencySettingsPanel>(37);
                builder.AddComponentParameter(38, "DataSource", DataSource);
                builder.CloseComponent();
                break;
            case RegionalTab.NumberFormat:
                builder.OpenComponent<UnifiedNumberFormatSettingsPanel>(39);
                builder.AddComponentParameter(40, "DataSource", DataSource);
                builder.CloseComponent();
                break;
            case RegionalTab.DateFormat:
                builder.OpenComponent<UnifiedDateTimeFormatSettingsPanel>(41);
                builder.AddComponentParameter(42, "DataSource", DataSource);
                builder.CloseComponent();
                break;
        }
    }
}
