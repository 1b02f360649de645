/*
 * Builds the tabbed list of blocks a user can pick from, for one block type. On init it keeps the
 * factory's view mappers that match the block type, are not hidden, pass the new-features setting
 * and pass the administrator check. After the first render it builds ordered category tabs, an
 * "All" tab and, when usage data exists, a leading "Recommended" tab, then activates the first
 * tab. Tab clicks point FilteredBlocks at that tab's list. Searching switches to "All" and narrows
 * it by raw or localized text, and picking a block forwards its operator name to the parent.
 */
using Microsoft.AspNetCore.Components;
using valdetor.Shared.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Studio.Helpers;
using Microsoft.Extensions.Localization;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Types;

namespace valdetor.Studio.Shared.Pages.Notebook;

public partial class NotebookBlockSelector : ComponentBase
{
    [Inject]
    public required MessageService MessageService { get; set; }

    [Inject]
    public required ValdetorViewFactory ValdetorViewFactory { get; set; }

    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    [Parameter]
    public EventCallback OnCloseDialog { get; set; }

    [Parameter]
    public ValdetorInvestigation CurrentInvestigation { get; set; }

    /// <summary>
    /// Filled once in OnInitialized and used as the source for every tab.
    /// </summary>
    public List<ValdetorViewMapper> Blocks { get; set; }

    [Parameter]
    public EventCallback<(string operatorName, bool externalView)> OnBlockItemSelected { get; set; }

    [Parameter]
    public valdetor.Studio.Types.EBlockType BlockType { get; set; }

    /// <summary>
    /// Null until the first render. HandleOnTabClick expects exactly one entry to have IsActivated
    /// set.
    /// </summary>
    private List<BlockTab> Tabs { get; set; }

    /// <summary>
    /// The list currently shown. It holds the selected tab's own list instance, or a filtered copy
    /// after a search.
    /// </summary>
    private List<ValdetorViewMapper> FilteredBlocks { get; set; }

    public bool IsLoading { get; private set; }

    public string SearchString { get; private set; }

    public bool CreatingBlock { get; private set; }

    protected override void OnInitialized()
    {
        IsLoading = true;
        CreatingBlock = false;
        // Blocks are computed before the first render, but IsLoading stays true until
        // OnAfterRenderAsync has built the tabs.
        Blocks = GetEditorBlocks();
    }

    public List<ValdetorViewMapper> GetEditorBlocks()
    {
        var newFeaturesEnabled = ServerSettingsHelper.IsNewFeaturesEnabled();

        // A mapper with RequiresNewFeatures set is kept only while the server setting is enabled.
        // Others pass regardless of the setting.
        var viewMapperList = ValdetorViewFactory.ViewMapperList.Where(m => m.BlockType == BlockType && !m.Hidden)
            .Where(m => !m.RequiresNewFeatures || newFeaturesEnabled).ToList();

        if (viewMapperList == null)
            return new List<ValdetorViewMapper>();

        if (ApplicationState.IsAdministrator)
        {
            return viewMapperList;
        }

        // Non-administrators lose mappers marked for administrator access only. Every other access
        // level is kept.
        return viewMapperList.Where(x => x.BlockViewAccess != EBlockViewAccess.Administrator).ToList();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            Tabs = new List<BlockTab>();
            // SetRecommendedBlocks must run after SetTabs, because SetTabs replaces Tabs with a
            // new list and would discard an inserted Recommended tab.
            SetTabs();
            SetRecommendedBlocks();

            if (Tabs != null && Tabs.Count > 0)
            {
                // This is the Recommended tab when any block has usage above zero. Otherwise it is
                // the first category tab, or "All".
                Tabs.First().IsActivated = true;
            }

            FilteredBlocks = Tabs?.FirstOrDefault()?.BlockList;
            IsLoading = false;
            // Yields once before requesting the rerender that clears the loading state.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
    }

    private void SetRecommendedBlocks()
    {
        try
        {
            // Blocks with zero usage are dropped and the rest sorted by usage, highest first. For
            // example, usages 5, 0 and 12 give a tab holding 12 then 5.
            var list = QueryAllBlocks(Blocks)?
                .Where(x => x.UsageFrequencyPercent > 0)
                .OrderByDescending(x => x.UsageFrequencyPercent)
                .ToList();
            if (list != null && list.Any())
            {
                Tabs?.Insert(0, new BlockTab()
                {
                    Name = "Recommended",
                    BlockList = list,
                    IsActivated = false
                });
            }
        }
        catch (Exception ex)
        {
            // Removes a Recommended tab if one was inserted, so the tabs built by SetTabs stay
            // usable after a failure.
            var existing = Tabs?.FirstOrDefault(x => x.Name == "Recommended");
            if (existing != null)
            {
                Tabs?.Remove(existing);
            }

            MessageService.LogError("Cannot calculate block UsageFrequencyPercent", ex);
        }
    }

    private void SetTabs()
    {
        try
        {
            Tabs = new List<BlockTab>();

            // Filter blocks get no category tabs, only the "All" tab.
            if (BlockType != EBlockType.FilterBlockType)
            {
                // A null category counts as "", so uncategorised blocks share one tab.
                List<string>? categories = Blocks?
                    .Select(x => x.Category ?? "")
                    .Distinct()
                    .OrderBy(x => x)
                    .ToList();
                categories = SetCategoryOrder(BlockType, categories) ?? new List<string>();
                foreach (var category in categories)
                {
                    // Blocks with a non-blank ProcessName are left out of category tabs but still
                    // appear in "All" and "Recommended".
                    var blockList = Blocks?
                        .Where(x => string.IsNullOrWhiteSpace(x.ProcessName) && (x.Category ?? "").Equals(category))
                        .ToList();
                    // A category whose blocks were all excluded gets no tab.
                    if (blockList != null && blockList.Any())
                    {
                        Tabs.Add(new BlockTab()
                        {
                            Name = category,
                            BlockList = blockList
                                .OrderBy(x => x.DisplayName)
                                .ToList(),
                            IsActivated = false
                        });
                    }
                }
            }
        
            // Added for every block type and ordered by category, then by display name.
            Tabs.Add(new BlockTab()
            {
                Name = "All",
                BlockList = QueryAllBlocks(Blocks)
                    .OrderBy(x => x.Category)
                    .ThenBy(x => x.DisplayName)
                    .ToList(),
                IsActivated = false
            });
        }
        catch (Exception ex)
        {
            MessageService.ShowError(ex);
        }
    }

    /// <summary>
    /// Mutates the passed list by removing the names it places. Example for Action with ["",
    /// "Order", "Time", "Zeta"]: Time and Order are taken in preset order, then "" and "Zeta" are
    /// appended, giving Time, Order, "", Zeta. Other block types keep the incoming alphabetical
    /// order.
    /// </summary>
    private List<string> SetCategoryOrder(EBlockType blockType, List<string>? categories)
    {
        if (categories == null)
        {
            categories = new List<string>();
        }
        
        var orderedArray = Array.Empty<string>();
       
        switch (blockType)
        {
            case EBlockType.Action:
                orderedArray = ["Attribute", "Frequency", "Time", "Duration", "Order"];
                break;
            case EBlockType.Measure:
                orderedArray = ["Overview", "AI", "Attribute", "Frequency", "Time", "Duration", "Integrity"];
                break;
        }
        
        var orderedList = new List<string>();
        // This is to move from the main array to the ordered array.
        // It is necessary to ensure the complete order is there.
        for (int i = 0; i < orderedArray.Length; i++)
        {
            if (categories.Contains(orderedArray[i]))
            {
                orderedList.Add(orderedArray[i]);
                categories.Remove(orderedArray[i]);
            }
        }
        // Add anything that is not listed in order at the end.
        if (categories.Any())
        {
            foreach(var category in categories)
            {
                orderedList.Add(category);
            }
        }
        // Return either the ordered list or the original array
        return orderedList.Any() ? orderedList : categories;
    }
    
    private List<ValdetorViewMapper> QueryAllBlocks(List<ValdetorViewMapper> blocks, bool isSorted = true)
    {
        try
        {
            // Returns a new list, so callers can sort or filter it without touching the passed
            // list.
            return blocks != null
                ? new List<ValdetorViewMapper>(blocks.OrderBy(b => b.DisplayName))
                : new List<ValdetorViewMapper>();
        }
        catch (Exception ex)
        {
            MessageService.ShowError(ex);
            // Falls back to the Blocks field whatever list was passed in.
            return Blocks != null
                ? new List<ValdetorViewMapper>(Blocks.OrderBy(x => x.DisplayName))
                : new List<ValdetorViewMapper>();
        }
    }

    public void HandleTabSelected(BlockTab tab)
    {
        // Clears the search text, so a tab chosen by hand shows its full list.
        SearchString = string.Empty;
        HandleOnTabClick(tab);

    }

    public void HandleOnTabClick(BlockTab tab)
    {
        try
        {
            if (Tabs == null)
            {
                return;
            }

            if (!Tabs.Any())
            {
                return;
            }
            // Deactivates the current tab, then activates the one whose name matches. If no tab is
            // active or none matches, First throws and the catch reports it.
            Tabs.First(t => t.IsActivated).IsActivated = false;
            Tabs.First(t => (t.Name ?? "").Equals(tab.Name)).IsActivated = true;

            // Uses the passed tab's list, not the one found by name.
            FilteredBlocks = tab.BlockList;
            StateHasChanged();
        }
        catch (Exception ex)
        {
            MessageService.ShowError(ex);
        }
    }

    public void HandleOnSearchBlocks()
    {
        // Handle the on tab click but set the active tab to 'All'
        if (Tabs == null)
        {
            return;
        }

        if (!Tabs.Any())
        {
            return;
        }

        // SetTabs always adds a tab named "All", so this finds it unless tab building failed.
        var tab = Tabs.First(t => (t.Name ?? "").Contains("All", StringComparison.OrdinalIgnoreCase));
        
        HandleOnTabClick(tab);

        // Matches against raw and localized name, description and category. A null or empty
        // SearchString keeps every block, since Contains("") is true. For example, "time" matches
        // any block in category "Time".
        FilteredBlocks = FilteredBlocks?.Where(b => (b.DisplayName ?? "").Contains(SearchString ?? 
               string.Empty, StringComparison.OrdinalIgnoreCase) || (b.Description ?? "").Contains(SearchString ?? 
               string.Empty, StringComparison.OrdinalIgnoreCase) || (b.Category ?? "").Contains(SearchString ?? 
               string.Empty, StringComparison.OrdinalIgnoreCase) || GetLocalizedBlockName(b).Contains(SearchString ?? 
               string.Empty, StringComparison.OrdinalIgnoreCase) || GetLocalizedBlockDescription(b).Contains(SearchString ?? 
               string.Empty, StringComparison.OrdinalIgnoreCase) || GetLocalizedCategory(b.Category).Contains(SearchString ?? 
               string.Empty, StringComparison.OrdinalIgnoreCase))
            .ToList();
        FilteredBlocks = FilteredBlocks?.OrderBy(x => x.Category)
            .ThenBy(x => x.DisplayName)
            .ToList();
        StateHasChanged();
    }

    /// <summary>
    /// CreatingBlock is set and rendered before the parent callback runs.
    /// </summary>
    public async void HandleOnBlockClick(string operatorName, bool externalView)
    {
        CreatingBlock = true;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
        await OnBlockItemSelected.InvokeAsync((operatorName, externalView));
    }

    public void CloseDialog()
    {
        OnCloseDialog.InvokeAsync();
    }

    private string GetLocalizedBlockName(ValdetorViewMapper item)
    {
        // For operator "Join", the key is "Block.Join.Name". When no resource exists, DisplayName
        // is used, or "" if that is null.
        var key = $"Block.{item.OperatorName}.Name";
        var localized = L[key];
        return localized.ResourceNotFound ? (item.DisplayName ?? string.Empty) : localized.Value;
    }

    private string GetLocalizedBlockDescription(ValdetorViewMapper item)
    {
        var key = $"Block.{item.OperatorName}.Description";
        var localized = L[key];
        return localized.ResourceNotFound ? (item.Description ?? string.Empty) : localized.Value;
    }

    private string GetLocalizedCategory(string? category)
    {
        if (string.IsNullOrEmpty(category))
        {
            return string.Empty;
        }
        // "Time" becomes "Block.Category.Time". The raw category is returned when no resource
        // exists.
        var key = $"Block.Category.{category}";
        var localized = L[key];
        return localized.ResourceNotFound ? category : localized.Value;
    }

    private string GetLocalizedTabName(string? tabName)
    {
        if (string.IsNullOrEmpty(tabName))
        {
            return string.Empty;
        }

        // The two fixed tab names have their own resource keys. Every other tab name is a category
        // and goes through GetLocalizedCategory.
        if (tabName == "All")
        {
            return L["Block.Tab.All"];
        }

        if (tabName == "Recommended")
        {
            return L["Block.Tab.Recommended"];
        }

        // Category names
        return GetLocalizedCategory(tabName);
    }
}
