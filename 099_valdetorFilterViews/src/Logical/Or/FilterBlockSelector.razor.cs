/*
 * Shows a dialog listing filter view mappers to pick from, grouped into an "All" tab and one tab
 * per category. Filters is read only after the first render: SetData builds the tabs from the
 * mappers not marked ExcludeFromOrFilter and selects "All", and a delayed StateHasChanged then
 * shows them. FilteredBlocks holds what the body lists and is replaced by tab clicks and searches;
 * a search always starts from the full "All" list. Clicking an entry raises OnSelect with its
 * OperatorType, while Cancel and the dialog's own close raise OnClose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.BlockViews;
using valdetor.Shared.Components.SearchBar;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;

namespace valdetor.FilterViews.Logical.Or
{
    public class FilterBlockSelector : ComponentBase
    {
        [Parameter]
        public bool IsDialogShown { get; set; }
        
        [Parameter]
        public IEnumerable<ValdetorViewMapper> Filters { get; set; }

        [Parameter]
        public EventCallback<Exception> OnException { get; set; }
        
        [Parameter]
        public EventCallback<Type> OnSelect { get; set; }
        
        [Parameter]
        public EventCallback OnClose { get; set; }

        /// <summary>
        /// Text shown in the search bar; cleared whenever a tab is chosen.
        /// </summary>
        private string SearchString { get; set; }

        /// <summary>
        /// Starts empty so BuildBody can enumerate it before SetData runs.
        /// </summary>
        private IEnumerable<FilterTab> Tabs { get; set; }

        /// <summary>
        /// Entries currently listed; starts empty, so the first render shows "No Filter Found"
        /// until SetData fills it.
        /// </summary>
        private IEnumerable<ValdetorViewMapper> FilteredBlocks { get; set; }

        /// <summary>
        /// Name of the highlighted tab, compared by name in GetTabStyle.
        /// </summary>
        private string SelectedTab { get; set; }
        
        private bool IsLoading { get; set; }

        protected override void OnInitialized()
        {
            Tabs = new List<FilterTab>();
            FilteredBlocks = new List<ValdetorViewMapper>();
        }
        
        /// <summary>
        /// Tabs are built only after the first render, then re-rendered after a one-millisecond
        /// delay; any failure goes to OnException.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    SetData();

                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
                catch (Exception e)
                {
                    await OnException.InvokeAsync(e);
                }
            }
        }
        
        /// <summary>
        /// Worked case: mappers A (category Math), B (Date) and C (Math, excluded) give the tabs
        /// All [A, B], Date [B] and Math [A]. C appears nowhere, because categories and category
        /// tabs come from the already-filtered list. Filters must not be null here, or Where throws
        /// and the error goes to OnException.
        /// </summary>
        private void SetData()
        {
            var filterTab = new FilterTab
                                {Name = "All", Filters = Filters.Where(f => !f.ExcludeFromOrFilter)};
            var categories = GetCategories(filterTab.Filters);
            var tabByFilter = GetFiltersByCategory(categories, filterTab.Filters);

            var tabs = new List<FilterTab>();
            tabs.Add(filterTab);
            tabs.AddRange(tabByFilter);

            Tabs = tabs;

            SetCurrentTab(filterTab);
        }
        
        /// <summary>
        /// Each tab's Filters is a deferred Where, evaluated every time the tab is listed;
        /// categories are matched by string equality, so names that differ only in case make
        /// separate tabs.
        /// </summary>
        private IEnumerable<FilterTab> GetFiltersByCategory(IEnumerable<string> categories, IEnumerable<ValdetorViewMapper> allFilters)
        {
            var resultTabs = new List<FilterTab>();
            
            if (categories != null)
            {
                foreach (var category in categories)
                {
                    resultTabs.Add(new FilterTab() {Name = category, Filters = allFilters.Where(f => f.Category == category)});
                }
            }

            return resultTabs;
        }
        
        /// <summary>
        /// Returns the distinct categories in sorted order, or an empty sequence when blocks is
        /// null.
        /// </summary>
        private IEnumerable<string> GetCategories(IEnumerable<ValdetorViewMapper> blocks)
        {
            var categories = new List<string>() as IEnumerable<string>;
            if (blocks != null)
            {
                categories = blocks.Select(f => f.Category).Distinct();
                if (categories != null)
                {
                    categories = categories.OrderBy(c => c);
                }
            }

            return categories;
        }
        
        /// <summary>
        /// Only the tab whose name equals SelectedTab gets the underline classes; with no selection
        /// every tab is unstyled.
        /// </summary>
        private string GetTabStyle(FilterTab tab)
        {
            try
            {
                if (tab != null && !string.IsNullOrEmpty(SelectedTab) && SelectedTab == tab.Name)
                    return "tw-border-b-2 tw-border-primary";
            }
            catch (Exception e)
            {
                OnException.InvokeAsync(e);
            }

            return string.Empty;
        }
        
        /// <summary>
        /// tab must not be null; the tab's query becomes the listed entries directly.
        /// </summary>
        private void SetCurrentTab(FilterTab tab)
        {
            SelectedTab = tab.Name;
            FilteredBlocks = tab.Filters;
        }
        
        /// <summary>
        /// Resets to the "All" tab first, which also clears SearchString, then narrows that list to
        /// entries whose display name, description or category contains the text, ignoring case. A
        /// null text becomes empty, which every string contains, so everything in All stays. For
        /// example, with the entries from SetData, searching "date" keeps B through its category.
        /// The lookup takes the first tab name containing "all" in any case, which is the All tab
        /// because SetData puts it first.
        /// </summary>
        private async void HandleOnSearchBlocks(string args)
        {
            try
            {
                var allTab = Tabs.First(t => t.Name.Contains("All", StringComparison.OrdinalIgnoreCase));
                await HandleOnTabClick(allTab);

                SearchString = args;
                // ToList fixes the result, so later renders list the same entries instead of
                // re-running the search.
                FilteredBlocks = FilteredBlocks
                    .Where(b => b.DisplayName.Contains(args ?? string.Empty, StringComparison.OrdinalIgnoreCase) ||
                                b.Description.Contains(args ?? string.Empty, StringComparison.OrdinalIgnoreCase) ||
                                b.Category.Contains(args ?? string.Empty, StringComparison.OrdinalIgnoreCase))
                    .ToList();

                StateHasChanged();
            }
            catch (Exception e)
            {
                await OnException.InvokeAsync(e);
            }
        }
        
        private async Task HandleOnTabClick(FilterTab args)
        {
            try
            {
                if (args != null)
                {
                    SearchString = string.Empty;
                    SetCurrentTab(args);
                }
            }
            catch (Exception e)
            {
                await OnException.InvokeAsync(e);
            }
        }
        
        /// <summary>
        /// The dialog is marked hidden in this component before OnSelect runs, and a null type is
        /// ignored.
        /// </summary>
        private async Task HandleOnBlockClick(Type args)
        {
            try
            {
                if (args != null)
                {
                    IsDialogShown = false;
                    await OnSelect.InvokeAsync(args);
                }
            }
            catch (Exception e)
            {
                await OnException.InvokeAsync(e);
            }
        }

        /// <summary>
        /// Body and Footer are passed as method groups, so they read this component's current state
        /// each time the dialog renders them.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddAttribute(1, "Width", "80%");
            builder.AddAttribute(2, "Height", "85%");
            builder.AddAttribute(3, "IsDialogShown", IsDialogShown);
            // Closing from the dialog, like Cancel in the footer, only raises OnClose;
            // IsDialogShown is not changed here.
            builder.AddAttribute(4, "OnCloseDialog", EventCallback.Factory.Create(this, OnClose));
            builder.AddAttribute(5, "Body", (RenderFragment)BuildBody);
            builder.AddAttribute(6, "Footer", (RenderFragment)BuildFooter);
            builder.CloseComponent();
        }

        /// <summary>
        /// While IsLoading is true, only a loading indicator is rendered and the rest is skipped.
        /// </summary>
        private void BuildBody(RenderTreeBuilder builder)
        {
            if (IsLoading)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "tw-flex tw-w-full tw-h-full tw-justify-center tw-items-center");
                builder.OpenComponent<SuperLoadingComponent>(2);
                builder.AddAttribute(3, "Text", "Loading...");
                builder.CloseComponent();
                builder.CloseElement();
                return;
            }

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-flex tw-flex-col tw-w-full tw-h-full tw-space-y-2");
            builder.AddAttribute(6, "style", "height: calc(100% - 40px);");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "tw-flex");
            builder.AddMarkupContent(9, "<div class=\"tw-w-1/2\"><p class=\"tw-font-semibold tw-text-primary tw-text-2xl\">Filters</p></div>");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-w-1/2");
            builder.OpenComponent<ValdetorSearchBar>(12);
            builder.AddAttribute(13, "Placeholder", "Search Filter");
            builder.AddAttribute(14, "OnSearch", EventCallback.Factory.Create<string>(this, HandleOnSearchBlocks));
            builder.AddAttribute(15, "ShowSearchButton", true);
            builder.AddAttribute(16, "SearchText", SearchString);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "tw-flex tw-flex-col tw-h-full");

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "tw-flex tw-overflow-auto");
            // Each foreach iteration has its own tab variable, so every click lambda selects its
            // own tab.
            foreach (var tab in Tabs)
            {
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "tw-px-6 tw-py-4 tw-font-semibold tw-text-lg tw-text-primary tw-cursor-pointer " + GetTabStyle(tab));
                builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleOnTabClick(tab)));
                builder.AddContent(24, tab.Name);
                builder.CloseElement();
            }
            builder.CloseElement();

            // An empty list, from an empty tab or a search with no matches, shows the "No Filter
            // Found" message instead.
            if (FilteredBlocks.Any())
            {
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "tw-flex-1 tw-overflow-auto");
                foreach (var item in FilteredBlocks)
                {
                    builder.OpenElement(27, "div");
                    builder.AddAttribute(28, "class", "tw-p-4 tw-flex tw-space-x-4  tw-border hover:tw-bg-primary hover:tw-bg-opacity-20 tw-cursor-pointer tw-h-20");
                    // Clicking a row passes the mapper's OperatorType, which HandleOnBlockClick
                    // forwards through OnSelect.
                    builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleOnBlockClick(item.OperatorType)));

                    builder.OpenElement(30, "div");
                    builder.AddAttribute(31, "class", "tw-flex tw-w-3/12");
                    builder.OpenElement(32, "p");
                    builder.AddAttribute(33, "class", "tw-font-semibold tw-text-lg");
                    builder.AddContent(34, item.DisplayName);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(35, "div");
                    builder.AddAttribute(36, "class", "tw-flex tw-w-7/12 tw-overflow-hidden");
                    builder.OpenElement(37, "p");
                    builder.AddAttribute(38, "class", "tw-text-bodytext tw-text-justify tw-text-sm");
                    builder.AddContent(39, item.Description);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(40, "div");
                    builder.AddAttribute(41, "class", "tw-flex tw-w-2/12 tw-justify-end tw-items-center");
                    builder.OpenElement(42, "div");
                    builder.AddAttribute(43, "class", "tw-h-8 tw-flex tw-justify-center tw-items-center tw-bg-primary tw-bg-opacity-10 tw-p-2 tw-rounded");
                    builder.OpenElement(44, "p");
                    builder.AddAttribute(45, "class", "tw-text-primary tw-text-sm tw-font-Roboto tw-font-medium");
                    builder.AddContent(46, item.Category);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(47, "<div class=\"tw-flex-1 tw-flex tw-justify-center\"><div class=\"tw-flex tw-justify-center tw-items-center\"><p class=\"tw-font-Poppins tw-text-primary tw-text-2xl\">No Filter Found </p></div></div>");
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The footer's only control is Cancel, which raises OnClose like the dialog's own close.
        /// </summary>
        private void BuildFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-justify-end tw-w-full tw-self-end tw-self");
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "class", "tw-bg-background tw-text-primary tw-w-24 tw-h-12 tw-rounded-lg tw-text-sm tw-flex tw-justify-center tw-items-center tw-border tw-border-primary");
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
            builder.AddContent(5, "Cancel");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// A tab's label and the mappers it lists.
        /// </summary>
        private class FilterTab
        {
            public string Name { get; set; }
            
            public IEnumerable<ValdetorViewMapper> Filters { get; set; }
        }
    }
}
