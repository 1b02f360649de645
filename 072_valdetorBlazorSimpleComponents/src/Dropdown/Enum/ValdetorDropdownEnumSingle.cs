/*
 * Presents a single enum value through ValdetorDropdownMulti by switching IsMulti off and carrying
 * the selection as a list of at most one SuperSelectorDataItem. Items and SelectedItem are wrapped
 * on initialization. They are rewrapped in OnParametersSetAsync when they differ from the cached
 * copies, Items by sequence and SelectedItem by its string form. Changes reported by the child are
 * stored, unwrapped and raised through ItemsChanged, SelectedItemChanged and
 * OnSelectedItemChanged. A selected value listed in HiddenItems is left out of the wrapped
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Blazor.SimpleComponents.Dropdown.Generic;
using valdetor.Super.Components.Extensions;
using valdetor.Super.Components.Selector;

namespace valdetor.Blazor.SimpleComponents.Dropdown.Enum
{
    /// <summary>
    /// Single-select variant: reuses ValdetorDropdownMulti with IsMulti set to false and maps the
    /// one SelectedItem to and from a one-element list.
    /// </summary>
    public class ValdetorDropdownEnumSingle<TItem>
        : Microsoft.AspNetCore.Components.ComponentBase
        where TItem : System.Enum
    {
        [Microsoft.AspNetCore.Components.Parameter]
        public List<TItem> Items
        {
            get;
            set;
        }

        /// <summary>
        /// Values that may still be the bound SelectedItem but are not passed to the child as
        /// selected; read only in SetSelectedItem.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter]
        public List<TItem> HiddenItems
        {
            get;
            set;
        }

        [Microsoft.AspNetCore.Components.Parameter]
        public Microsoft.AspNetCore.Components.EventCallback<List<TItem>> ItemsChanged
        {
            get;
            set;
        }

        [Microsoft.AspNetCore.Components.Parameter]
        public TItem SelectedItem
        {
            get;
            set;
        }

        [Microsoft.AspNetCore.Components.Parameter]
        public string LabelText
        {
            get;
            set;
        }

        [Microsoft.AspNetCore.Components.Parameter]
        public Microsoft.AspNetCore.Components.EventCallback<TItem> SelectedItemChanged
        {
            get;
            set;
        }

        /// <summary>
        /// Raised right after SelectedItemChanged with the same value.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter]
        public Microsoft.AspNetCore.Components.EventCallback<TItem> OnSelectedItemChanged
        {
            get;
            set;
        }

        /// <summary>
        /// This flag will disable automatic item sorting.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter]
        public bool DisableAutoSort { get; set; }

        [Microsoft.AspNetCore.Components.Parameter]
        public Microsoft.AspNetCore.Components.EventCallback<Exception> OnException { get; set; }

        [Microsoft.AspNetCore.Components.Parameter]
        public bool AllowNulls { get; set; }

        private List<SuperSelectorDataItem> SelectorItems { get; set; }

        /// <summary>
        /// Holds one wrapper for the current SelectedItem, or none when that value is in
        /// HiddenItems.
        /// </summary>
        private List<SuperSelectorDataItem> SelectedSelectorItems { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await SetItems();
            await SetSelectedItem();
        }

        private async Task SetItems()
        {
            if (Items == null)
            {
                Items = new List<TItem>();
            }
            // ConvertAll builds a new list in the same order, wrapping each value with a fresh
            // Guid.
            SelectorItems = Items.ConvertAll(x => new SuperSelectorDataItem(Guid.NewGuid(), GetEnumDisplayName(x), x));
            await Task.CompletedTask;
        }

        private async Task SetSelectedItem()
        {
            // A wrapper is always created first, even for a null SelectedItem, whose display text
            // is then an empty string.
            SelectedSelectorItems = new List<SuperSelectorDataItem>
                {
                    new SuperSelectorDataItem(Guid.NewGuid(), GetEnumDisplayName(SelectedItem), SelectedItem)
                };

            if (SelectedItem != null)
            {
                // Example: with HiddenItems [B] and SelectedItem B, the only wrapper carries B's
                // display name, RemoveAll empties the list and the child receives an empty
                // selection while SelectedItem stays B.
                if (HiddenItems?.Contains(SelectedItem) ?? false)
                {
                    SelectedSelectorItems.RemoveAll(x => x.DisplayText == GetEnumDisplayName(SelectedItem));
                }
            }

            await Task.CompletedTask;
        }

        // Invoked when selection state changes
        private async Task SetSelectorItems()
        {
            Items = SelectorItems?.Select(x => x.Item).Cast<TItem>().ToList();
            await ItemsChanged.InvokeAsync(Items);
        }

        // Invoked when selection state changes
        private async Task SetSelectedSelectorItem()
        {
            // A null or empty list from the child gives a null item, so SelectedItem falls back to
            // default(TItem); otherwise the boxed value is cast back to TItem, which throws
            // InvalidCastException for a value of another type.
            var item = SelectedSelectorItems?.FirstOrDefault()?.Item;
            if (item == null)
            {
                SelectedItem = default;
            }
            else
            {
                SelectedItem = (TItem)item;
            }

            await SelectedItemChanged.InvokeAsync(SelectedItem);
            await OnSelectedItemChanged.InvokeAsync(SelectedItem);
        }

        /// <summary>
        /// Rebuilds wrappers only when parameters change, so renders with unchanged parameters keep
        /// the same wrapper instances and Guids.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            bool itemsEqual = true;
            if (Items != null)
            {
                // Order-sensitive comparison against a private copy; a null Items skips the
                // rebuild.
                itemsEqual = Items.SequenceEqual(CachedItems);
            }

            // only want to regenerate components if the lists have updated
            if (!itemsEqual)
            {
                await SetItems();

                if (Items != null)
                {
                    CachedItems = new List<TItem>(Items);
                }
                else
                {
                    CachedItems = new List<TItem>();
                }
            }

            bool cacheSelectedItemEqual = true;
            if (SelectedItem != null)
            {
                // Compared by text: for SelectedItem Red against cached Green, "Red" and "Green"
                // differ and the selection is rewrapped. A change to HiddenItems alone does not
                // trigger SetSelectedItem here.
                cacheSelectedItemEqual = $"{SelectedItem}" == $"{CachedSelectedItem}";
            }
            if (!cacheSelectedItemEqual)
            {
                await SetSelectedItem();

                if (SelectedItem != null)
                {
                    // Remembers the value just applied so the next parameter set is compared
                    // against it.
                    CachedSelectedItem = SelectedItem;
                }
                else
                {
                    CachedSelectedItem = default;
                }
            }
        }

        /// <summary>
        /// Null yields an empty string; any other value goes through the GetDisplayName extension.
        /// </summary>
        private string GetEnumDisplayName(TItem item)
        {
            if (item == null)
            {
                return string.Empty;
            }
            return item.GetDisplayName();
        }

        /// <summary>
        /// Same fixed-sequence layout as the multi-select wrapper, with IsMulti set to false and no
        /// EnablePasteSelection parameter.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ValdetorDropdownMulti>(0);
            builder.AddComponentParameter(1, "AllowNulls", AllowNulls);
            builder.AddComponentParameter(2, "LabelText", LabelText);
            builder.AddComponentParameter(3, "DisableAutoSort", DisableAutoSort);
            builder.AddComponentParameter(4, "OnException", EventCallback.Factory.Create<Exception>(this, async exception =>
            {
                await OnException.InvokeAsync(exception);
            }));
            builder.AddComponentParameter(5, "IsMulti", false);
            builder.AddComponentParameter(6, "Items", SelectorItems);
            builder.AddComponentParameter(7, "ItemsChanged", EventCallback.Factory.Create<List<SuperSelectorDataItem>>(this, async value =>
            {
                SelectorItems = value;
                await SetSelectorItems();
            }));
            builder.AddComponentParameter(8, "SelectedItems", SelectedSelectorItems);
            builder.AddComponentParameter(9, "SelectedItemsChanged", EventCallback.Factory.Create<List<SuperSelectorDataItem>>(this, async value =>
            {
                // Store the child's list first, because SetSelectedSelectorItem reads its first
                // entry.
                SelectedSelectorItems = value;
                await SetSelectedSelectorItem();
            }));
            builder.CloseComponent();
        }

        private List<TItem> CachedItems { get; set; } = new List<TItem>();
        /// <summary>
        /// Last SelectedItem applied; it starts as default(TItem).
        /// </summary>
        private TItem CachedSelectedItem { get; set; }
    }
}
