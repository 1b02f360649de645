/*
 * Builds a searchable, tabbed picker of notebook blocks and reports which block the user chose. On
 * first render it removes hidden blocks, groups the rest into one tab per block type, and appends
 * an All tab. If any block has a positive usage frequency, it inserts a recommended tab in front.
 * It then activates the first tab and shows that tab's list. QueryAllBlocks applies the process
 * filter that every tab shares. Tab clicks and searches both replace FilteredBlocks, and a search
 * always moves to the All tab before narrowing the list.
 */
using valdetor.BlockViews;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using valdetor.Studio.Shared.Pages.Notebook;
using valdetor.Studio.Types;
using valdetor.Shared.Extensions;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Shared.Services;
using System.Reflection;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Pages.DerivedAttributes
{
    /// <summary>
    /// Component for selecting blocks to insert into dataset notebooks.
    /// </summary>
    public partial class DatasetNotebookBlockSelector : ComponentBase
    {
        /// <summary>
        /// Localization service for translations.
        /// </summary>
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }
        [Inject]
        public required ILogger<DatasetNotebookBlockSelector> Logger { get; set; }
        [Inject]
        public required MessageService MessageService { get; set; }
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }
        [Parameter]
        public bool IsDialogShown { get; set; }
        [Parameter]
        public EventCallback OnCloseDialog { get; set; }
        [Parameter]
        public string? Title { get; set; }
        [Parameter]
        public string ProcessName { get; set; } = string.Empty;
        [Parameter]
        public List<ValdetorViewMapper>? Blocks { get; set; }
        [Parameter]
        public EventCallback<(string operatorName, bool externalView)> OnBlockItemSelected { get; set; }
        private List<BlockTab>? Tabs { get; set; }
        private List<ValdetorViewMapper>? FilteredBlocks { get; set; }
        public BlockTab? CurrentTab { get; private set; }
        public bool IsLoading { get; private set; }
        public string? SearchString { get; private set; }
        public bool CreatingBlock { get; private set; }
        /// <inheritdoc/>
        protected override void OnInitialized()
        {
            // Stays true until OnAfterRenderAsync has built the tabs, so the first render happens
            // before any tab exists.
            IsLoading = true;
            CreatingBlock = false;
            // RemoveAll works in place on the list instance received as the parameter, and runs
            // before any tab is built.
            Blocks?.RemoveAll(x => x.Hidden);
        }

        /// <inheritdoc/>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Tabs are built only once. A later parameter change does not rebuild them.
            if (firstRender)
            {
                SetTabs();
                // Must run after SetTabs because it inserts into the Tabs list that SetTabs
                // creates.
                SetRecommendedBlocks();

                // After the insert, the first tab is the recommended tab when one exists.
                // Otherwise it is the first type tab, or the All tab when no type tab qualified.
                if (Tabs != null && Tabs.Any())
                {
                    Tabs.First().IsActivated = true;
                    CurrentTab = Tabs.First();
                    FilteredBlocks = Tabs.First().BlockList;
                }

                IsLoading = false;

                // Yields once and then asks for a re-render, because changes made inside
                // OnAfterRenderAsync are not shown until StateHasChanged is called.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        private void SetRecommendedBlocks()
        {
            try
            {
                // The input already arrives sorted by DisplayName. OrderByDescending is stable, so
                // blocks with equal frequency keep that name order. For example, frequencies 5, 0
                // and 12 give 12 then 5, and the zero is dropped.
                var blocks = QueryAllBlocks(Blocks);

                var recommendedBlocks = blocks?
                    .Where(x => x.UsageFrequencyPercent > 0)
                    .OrderByDescending(x => x.UsageFrequencyPercent)
                    .ToList();

                if (recommendedBlocks != null && recommendedBlocks.Any())
                {
                    Tabs?.Insert(0, new BlockTab
                    {
                        Name = L["Enrichment.Recommended"],
                        BlockList = recommendedBlocks?.ToList(),
                        IsActivated = false,
                        IsRecommended = true,
                    });
                }
            }
            catch (Exception ex)
            {
                // Removes any recommended tab on failure, so a failed calculation leaves only the
                // type tabs and the All tab.
                var existingItem = Tabs?.FirstOrDefault(x => x.IsRecommended);

                if (existingItem != null)
                    Tabs?.Remove(existingItem);

                Logger?.LogError(ex, "Cannot calculate block UsageFrequencyPercent");
            }
        }

        private void SetTabs()
        {
            try
            {
                Tabs = new List<BlockTab>();

                // Yields each distinct block type once, in the order it first appears in Blocks.
                var blockTypes = Blocks?
                    .GroupBy(x => x.BlockType)
                    .Select(x => x.Key);

                if (blockTypes != null)
                {
                    foreach (var blockType in blockTypes)
                    {
                        // Type tabs, like the All and recommended tabs, take only the visible
                        // blocks of that type available to the current process.
                        var items = QueryAllBlocks(Blocks)?.Where(x => x.BlockType == blockType).ToList();

                        // A type whose blocks all belong to other processes gets no tab.
                        if (items != null && items.Any())
                        {
                            Tabs?.Add(new BlockTab
                            {
                                Name = GetLocalizedTabName(blockType),
                                BlockList = items?.OrderBy(x => x.Category)
                                                  .ThenBy(x => x.DisplayName)
                                                  .ToList(),
                                IsActivated = false,
                            });
                        }
                    }
                }

                // The All tab is always appended last. When Blocks is null, QueryAllBlocks returns
                // an empty list, so this tab still exists but is empty.
                Tabs?.Add(new BlockTab
                {
                    Name = L["Enrichment.All"],
                    BlockList = QueryAllBlocks(Blocks!)?.OrderBy(x => x.Category)
                                                       .ThenBy(x => x.DisplayName)
                                                       .ToList(),
                    IsActivated = false,
                    IsAll = true,
                });
            }
            catch (Exception ex)
            {
                // Tabs may be left partly filled when an exception stops the loop.
                MessageService?.ShowError(ex);
            }
        }

        private string GetLocalizedTabName(EBlockType blockType)
        {
            // Only these five types have a resource key. Any other type goes straight to its enum
            // display name.
            string? resourceKey = blockType switch
            {
                EBlockType.CleanUp => "Enrichment.Tab.CleanUp",
                EBlockType.Attributes => "Enrichment.Tab.Attributes",
                EBlockType.Activities => "Enrichment.Tab.Activities",
                EBlockType.Conformance => "Enrichment.Tab.Conformance",
                EBlockType.Performance => "Enrichment.Tab.Performance",
                _ => null
            };

            if (resourceKey != null)
            {
                var localizedString = L[resourceKey];
                // A key with no translation also falls back to the enum display name instead of
                // showing the raw key.
                if (!localizedString.ResourceNotFound)
                    return localizedString.Value;
            }

            return blockType.GetDisplayName();
        }

        /// <summary>
        /// Gets the localized display name for a block item.
        /// </summary>
        /// <param name="item">The block view mapper item.</param>
        /// <returns>The localized display name or fallback to DisplayName if no translation exists.</returns>
        private string GetLocalizedDisplayName(ValdetorViewMapper item)
        {
            // A block without an operator name cannot form a resource key, so its own DisplayName,
            // or an empty string, is used.
            if (string.IsNullOrWhiteSpace(item.OperatorName))
                return item.DisplayName ?? string.Empty;

            // An operator named "Filter" looks up "Enrichment.Filter.Name".
            var resourceKey = $"Enrichment.{item.OperatorName}.Name";
            var localizedString = L[resourceKey];
            return localizedString.ResourceNotFound ? (item.DisplayName ?? string.Empty) : localizedString.Value;
        }

        /// <summary>
        /// Gets the localized description for a block item.
        /// </summary>
        /// <param name="item">The block view mapper item.</param>
        /// <returns>The localized description or fallback to Description if no translation exists.</returns>
        private string GetLocalizedDescription(ValdetorViewMapper item)
        {
            // Same fallback rule as the display name, applied to the description.
            if (string.IsNullOrWhiteSpace(item.OperatorName))
                return item.Description ?? string.Empty;

            var resourceKey = $"Enrichment.{item.OperatorName}.Description";
            var localizedString = L[resourceKey];
            return localizedString.ResourceNotFound ? (item.Description ?? string.Empty) : localizedString.Value;
        }

        /// <summary>
        /// Gets the localized category name for a block item.
        /// </summary>
        /// <param name="item">The block view mapper item.</param>
        /// <returns>The localized category name or fallback to Category if no translation exists.</returns>
        private string GetLocalizedCategory(ValdetorViewMapper item)
        {
            // A blank category returns empty without a lookup. A missing translation returns the
            // raw category.
            if (string.IsNullOrWhiteSpace(item.Category))
                return string.Empty;

            var resourceKey = $"Enrichment.Category.{item.Category}";
            var localizedString = L[resourceKey];
            return localizedString.ResourceNotFound ? item.Category : localizedString.Value;
        }

        private List<ValdetorViewMapper>? QueryAllBlocks(List<ValdetorViewMapper>? blocks, bool isSorted = true)
        {
            try
            {
                if (blocks == null)
                    return new List<ValdetorViewMapper>();

                // Blocks with no process name come first, followed by blocks whose process name
                // matches ProcessName ignoring case. With ProcessName "Sales", a block marked
                // "sales" is kept and one marked "Billing" is dropped.
                var queryResult = blocks.Where(b => string.IsNullOrWhiteSpace(b.ProcessName)).ToList();
                queryResult.AddRange(blocks.Where(x => !string.IsNullOrWhiteSpace(x.ProcessName) && x.ProcessName.Equals(ProcessName, StringComparison.OrdinalIgnoreCase)).ToList());

                // Sorts by DisplayName by default. Unsorted, the result keeps generic blocks ahead
                // of process-specific ones.
                if (isSorted)
                    return queryResult.OrderBy(b => b.DisplayName).ToList();

                return queryResult.ToList();
            }
            catch (Exception ex)
            {
                Logger?.LogError(ex, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService?.ShowError(ex);

                // The fallback reads the component's Blocks property rather than the argument, and
                // returns only the generic blocks, unsorted.
                return Blocks?.Where(b => string.IsNullOrWhiteSpace(b.ProcessName)).ToList();
            }
        }

        public void HandleOnTabClick(BlockTab tab)
        {
            try
            {
                if (Tabs == null)
                    return;

                if (!Tabs.Any())
                    return;

                // First throws when no tab is active. The catch below logs and reports that case.
                Tabs.First(t => t.IsActivated).IsActivated = false;
                // The tab is matched by Name, so with duplicate names the first one is activated.
                // FilteredBlocks, however, comes from the tab object that was passed in.
                Tabs.First(t => t.Name.Equals(tab.Name)).IsActivated = true;
                FilteredBlocks = tab.BlockList;

                StateHasChanged();
            }
            catch (Exception ex)
            {
                Logger?.LogError(ex, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService?.ShowError(ex);
            }
        }

        public void HandleOnSearchBlocks()
        {
            // Searching always switches to the All tab, so results cover every visible block
            // whatever tab was open.
            var allTab = Tabs!.First(t => t.IsAll);
            HandleOnTabClick(allTab);
            // A query of "join" matches a DisplayName of "Join tables" ignoring case. The results
            // are reordered by Category and then DisplayName.
            FilteredBlocks = FilteredBlocks?.Where(x => ContainsString(SearchString!, x)).OrderBy(x => x.Category).ThenBy(x => x.DisplayName).ToList();

            StateHasChanged();
        }

        public async void HandleOnBlockClick(string? operatorName, bool externalView)
        {
            // Set before the callback is awaited and not reset in this class.
            CreatingBlock = true;
            await OnBlockItemSelected.InvokeAsync((operatorName!, externalView));
        }

        public void CloseDialog()
        {
            // The task returned by the callback is not awaited.
            OnCloseDialog.InvokeAsync();
        }

        public bool ContainsString(string searchQuery, ValdetorViewMapper mapper)
        {
            // A blank query keeps every block.
            if (string.IsNullOrWhiteSpace(searchQuery))
                return true;

            if (mapper != null)
            {
                // Only the first non-blank field among DisplayName, Description and Category is
                // searched. A block with a DisplayName is therefore never matched by its
                // description or category.
                if (!string.IsNullOrWhiteSpace(mapper?.DisplayName))
                    return mapper.DisplayName!.Contains(searchQuery, StringComparison.OrdinalIgnoreCase);

                if (!string.IsNullOrWhiteSpace(mapper?.Description))
                    return mapper.Description!.Contains(searchQuery, StringComparison.OrdinalIgnoreCase);

                if (!string.IsNullOrWhiteSpace(mapper?.Category))
                    return mapper.Category!.Contains(searchQuery, StringComparison.OrdinalIgnoreCase);
            }

            // A null mapper, or one whose three fields are all blank, never matches a non-blank
            // query.
            return false;
        }
    }
}
