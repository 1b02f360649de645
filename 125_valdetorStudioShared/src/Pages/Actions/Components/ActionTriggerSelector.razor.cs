/*
 * Shows a modal dialog that lists the action trigger views supplied by the injected factory, lets
 * the user narrow them by category tab or by a text search, and reports the picked view to the
 * parent. Initialization copies the factory's list, builds the tab names from its categories and
 * selects the "All" tab. Tab clicks and searches replace FilteredActionTriggerViews, which the
 * body renders. Picking a row raises OnViewSelected and then OnClose, while the dialog's own close
 * and the Cancel button raise only OnClose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.ActionViews.Triggers;
using valdetor.Shared.Components.SearchBar;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Models;
using valdetor.Super.Components.Dialog;
using Microsoft.Extensions.Localization;
using valdetor.Super.Components;

namespace valdetor.Studio.Shared.Pages.Actions.Components;

public class ActionTriggerSelector : ComponentBase
{
    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    [Inject]
    public ValdetorActionTriggerViewFactory ViewFactory { get; private set; }

    /// <summary>
    /// Used as the dialog heading, in the search placeholder ("Search Triggers") and as the
    /// argument of the localized no-items message.
    /// </summary>
    public string Title { get; private set; } = "Triggers";

    public List<ValdetorActionTriggerViewMapper> ActionTriggerViews { get; private set; }

    /// <summary>
    /// Holds the same list object as ActionTriggerViews whenever no filter applies; otherwise it
    /// holds a new list built by a tab or search filter.
    /// </summary>
    public List<ValdetorActionTriggerViewMapper> FilteredActionTriggerViews { get; private set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    [Parameter]
    public EventCallback<ValdetorActionTriggerViewMapper> OnViewSelected { get; set; }

    /// <summary>
    /// Set by HandleSearch and reset to null on every tab change; it is passed back to the search
    /// bar as that bar's text.
    /// </summary>
    public string SearchString { get; private set; }

    public string CurrentTab { get; private set; }

    public List<string> Tabs { get; private set; }

    protected override async Task OnInitializedAsync()
    {
        // If ViewFactory is null, both lists stay null, Tabs ends up holding only "All", and the
        // body shows the no-items message.
        ActionTriggerViews = ViewFactory?.ViewMapperList;
        FilteredActionTriggerViews = ActionTriggerViews;
        // Null categories become "" and duplicates collapse. For example, categories Time, null,
        // Data, Time give "", Data, Time; after "All" is inserted at the front, the tabs read All,
        // "", Data, Time.
        Tabs = ViewFactory?.ViewMapperList?.Select(x => x.Category ?? "")?.Distinct().OrderBy(x => x)?.ToList();
        if (Tabs == null)
            Tabs = new();
        Tabs.Insert(0, "All");
        // Sets CurrentTab so that the All tab is underlined on the first render.
        await HandleTabSelection("All");
    }

    async Task HandleViewSelection(ValdetorActionTriggerViewMapper viewMapper)
    {
        // The parent receives the chosen view before it is told to close.
        await OnViewSelected.InvokeAsync(viewMapper);
        await OnClose.InvokeAsync();
    }

    async Task HandleTabSelection(string tabName)
    {
        // Changing tabs drops any search text, and because SearchString is fed to the search bar,
        // the bar shows empty on the next render.
        SearchString = null;

        CurrentTab = tabName;
        if (string.Equals(tabName, "All", StringComparison.OrdinalIgnoreCase))
        {
            FilteredActionTriggerViews = ActionTriggerViews;
        }
        else
        {
            // The category match is exact and case-sensitive, unlike the tab check in
            // IsCurrentTab. Items with a null category are listed under the "" tab.
            FilteredActionTriggerViews = ActionTriggerViews?.Where(x => (x.Category ?? "") == tabName).ToList();
        }

        // Yields once, then requests a re-render through the renderer's dispatcher so the new
        // filtered list is drawn.
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    bool IsCurrentTab(string tabName)
    {
        // Decides which tab gets the underline; the comparison ignores case.
        return string.Equals(CurrentTab, tabName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Searches every view regardless of the current tab, matching the text anywhere in the display
    /// name, description or category and ignoring case. For example, "tim" matches a view whose
    /// category is "Time".
    /// </summary>
    public async Task HandleSearch(string args)
    {
        SearchString = args;
        // With no views loaded, the search text is still stored but nothing is filtered.
        if (ActionTriggerViews == null) return;

        // Blank or whitespace-only input restores the full list instead of filtering, and this
        // path requests no explicit re-render.
        if (string.IsNullOrWhiteSpace(SearchString))
        {
            FilteredActionTriggerViews = ActionTriggerViews;
            return;
        }

        FilteredActionTriggerViews = ActionTriggerViews.Where(
                b =>
                    b.DisplayName.Contains(args ?? String.Empty, StringComparison.OrdinalIgnoreCase) ||
                    b.Description.Contains(args ?? String.Empty, StringComparison.OrdinalIgnoreCase) ||
                    (b.Category ?? String.Empty).Contains(args ?? String.Empty, StringComparison.OrdinalIgnoreCase)
                 ).ToList();

        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The dialog is always shown while this component exists, and closing it through the dialog's
    /// own control is forwarded to OnClose. Sequence numbers are fixed constants so the renderer
    /// can match output between renders by source position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SuperDialog>(0);
        builder.AddComponentParameter(1, "Width", "80%");
        builder.AddComponentParameter(2, "Height", "85%");
        builder.AddComponentParameter(3, "IsDialogShown", true);
        builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, async () => await OnClose.InvokeAsync()));
        builder.AddComponentParameter(5, "Body", (RenderFragment)RenderBody);
        builder.AddComponentParameter(6, "Footer", (RenderFragment)RenderFooter);
        builder.CloseComponent();
    }

    void RenderBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-w-full tw-h-full tw-space-y-2");
        builder.AddAttribute(2, "style", "height: calc(100% - 40px);");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "tw-flex tw-w-full tw-items-center");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "tw-flex-1");
        builder.OpenElement(7, "p");
        builder.AddAttribute(8, "class", "tw-font-semibold tw-text-primary tw-text-2xl");
        builder.AddContent(9, Title);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(10, "\r\n");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "tw-w-1/3 tw-min-w-64 tw-h-10");
        builder.OpenComponent<ValdetorSearchBar>(13);
        builder.AddComponentParameter(14, "Placeholder", "Search " + Title);
        builder.AddComponentParameter(15, "OnSearch", EventCallback.Factory.Create<string>(this, HandleSearch));
        builder.AddComponentParameter(16, "ShowSearchButton", true);
        builder.AddComponentParameter(17, "SearchText", SearchString);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(18, "\r\n");

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "tw-flex tw-flex-col tw-h-full");

        // Each tab reuses the same sequence numbers on every loop iteration, as the renderer
        // expects inside a loop, and each click handler captures that iteration's tabName.
        if (Tabs != null)
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "tw-flex tw-overflow-auto");
            foreach (var tabName in Tabs)
            {
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "tw-px-6 tw-py-4 tw-font-semibold tw-text-lg tw-text-primary tw-cursor-pointer " + (IsCurrentTab(tabName) ? "tw-border-b-2 tw-border-primary" : ""));
                builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await HandleTabSelection(tabName)));
                builder.AddContent(26, tabName);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // A null or empty filtered list falls through to the localized no-items message.
        if (FilteredActionTriggerViews?.Any() == true)
        {
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "tw-flex-1 tw-overflow-auto");
            foreach (var item in FilteredActionTriggerViews)
            {
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "tw-p-4 tw-flex tw-space-x-4  tw-border hover:tw-bg-primary hover:tw-bg-opacity-20 tw-cursor-pointer tw-h-20");
                // Clicking anywhere on the row selects that view and closes the dialog.
                builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await HandleViewSelection(item)));

                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "tw-flex tw-w-3/12");
                builder.OpenElement(34, "p");
                builder.AddAttribute(35, "class", "tw-font-semibold tw-text-lg");
                builder.AddContent(36, item.DisplayName);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(37, "\r\n");

                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "tw-flex tw-w-7/12 tw-overflow-hidden");
                builder.OpenElement(40, "p");
                builder.AddAttribute(41, "class", "tw-text-bodytext tw-text-justify tw-text-sm");
                builder.AddContent(42, item.Description);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(43, "\r\n");

                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "tw-flex tw-w-2/12 tw-justify-end tw-items-center");
                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "tw-h-8 tw-flex tw-justify-center tw-items-center tw-bg-primary tw-bg-opacity-10 tw-p-2 tw-rounded");
                builder.OpenElement(48, "p");
                builder.AddAttribute(49, "class", "tw-text-primary tw-text-sm tw-font-Roboto tw-font-medium");
                // A null category renders as empty text here, while the same view is grouped under
                // the "" tab.
                builder.AddContent(50, item.Category);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "tw-flex-1 tw-flex tw-justify-center");
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "tw-flex tw-justify-center tw-items-center");
            builder.OpenElement(55, "p");
            builder.AddAttribute(56, "class", "tw-font-Poppins tw-text-primary tw-text-2xl");
            // Title is passed as the format argument of the localized resource string.
            builder.AddContent(57, (string)L["Actions.NoItemFound", Title]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-justify-end tw-w-full tw-self-end tw-self");
        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "class", "tw-bg-background tw-text-primary tw-w-24 tw-h-12 tw-rounded-lg tw-text-sm tw-flex tw-justify-center tw-items-center tw-border tw-border-primary");
        // Cancel only closes the dialog; OnViewSelected is not raised.
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OnClose.InvokeAsync()));
        builder.AddContent(5, (string)L["Action.Cancel"]);
        builder.CloseElement();
        builder.CloseElement();
    }
}
