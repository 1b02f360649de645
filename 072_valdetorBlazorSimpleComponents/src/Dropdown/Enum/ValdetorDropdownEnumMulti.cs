/*
 * Adapts enum values to the generic ValdetorDropdownMulti component, which works with
 * SuperSelectorDataItem wrappers. Items and SelectedItems are wrapped on initialization. They are
 * wrapped again in OnParametersSetAsync whenever their contents differ from the private copies in
 * CacheItems and CachedSelectedItems. BuildRenderTree passes the wrapper lists to the child along
 * with callbacks. Those callbacks store what the child reports, unwrap it back to enum values and
 * raise this component's change callbacks, so both lists support two-way binding.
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
    /// Wraps ValdetorDropdownMulti for enum values, keeping the caller's enum lists and the
    /// SuperSelectorDataItem lists it renders in step in both directions.
    /// </summary>
    public class ValdetorDropdownEnumMulti<TItem>
        : Microsoft.AspNetCore.Components.ComponentBase
        where TItem : System.Enum
    {
        /// <summary>
        /// Values offered in the dropdown; null is replaced with an empty list when the wrappers
        /// are built.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter]
        public List<TItem> Items
        {
            get;
            set;
        }

        /// <summary>
        /// Raised with the unwrapped enum list after the child reports a change to its item list,
        /// so Items can be bound two-way.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter]
        public Microsoft.AspNetCore.Components.EventCallback<List<TItem>> ItemsChanged
        {
            get;
            set;
        }

        [Microsoft.AspNetCore.Components.Parameter]
        public TItem[] SelectedItems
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
        public Microsoft.AspNetCore.Components.EventCallback<TItem[]> SelectedItemsChanged
        {
            get;
            set;
        }

        /// <summary>
        /// Raised right after SelectedItemsChanged with the same array, so a caller can react to a
        /// selection change without binding.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter]
        public Microsoft.AspNetCore.Components.EventCallback<TItem[]> OnSelectedItemsChanged
        {
            get;
            set;
        }

        /// <summary>
        /// This flag will determine if paste from the clipboard selection is enabled or not.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter]
        public bool EnablePasteSelection { get; set; }

        /// <summary>
        /// This flag will disable automatic item sorting.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter]
        public bool DisableAutoSort { get; set; }

        [Microsoft.AspNetCore.Components.Parameter]
        public Microsoft.AspNetCore.Components.EventCallback<Exception> OnException { get; set; }

        [Microsoft.AspNetCore.Components.Parameter]
        public bool AllowNulls { get; set; }

        /// <summary>
        /// Wrapped form of Items passed to the child; each entry holds a fresh Guid, the display
        /// name and the enum value itself.
        /// </summary>
        private List<SuperSelectorDataItem> SelectorItems { get; set; }

        /// <summary>
        /// Wrapped form of SelectedItems; these wrappers get their own Guids, separate from those
        /// in SelectorItems.
        /// </summary>
        private List<SuperSelectorDataItem> SelectedSelectorItems { get; set; }

        /// <summary>
        /// Builds both wrapper lists before the first render; Blazor then calls
        /// OnParametersSetAsync, where non-empty lists differ from the empty caches and are wrapped
        /// a second time.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await SetItems();
            await SetSelectedItems();
        }

        private async Task SetItems()
        {
            if (Items == null)
            {
                Items = new List<TItem>();
            }
            // Example: Items [A, B] becomes two wrappers in the same order whose Item is A and B
            // and whose text comes from GetEnumDisplayName.
            SelectorItems = Items.Select(x => new SuperSelectorDataItem(Guid.NewGuid(), GetEnumDisplayName(x), x)).ToList();
            await Task.CompletedTask;
        }

        private async Task SetSelectedItems()
        {
            if (SelectedItems == null)
            {
                SelectedItems = Array.Empty<TItem>();
            }
            SelectedSelectorItems = SelectedItems.Select(x => new SuperSelectorDataItem(Guid.NewGuid(), GetEnumDisplayName(x), x)).ToList();
            await Task.CompletedTask;
        }

        // Invoked when selection state changes
        private async Task SetSelectorItems()
        {
            // Cast throws InvalidCastException if any Item is not a TItem; a null list makes Items
            // null before it is sent to the parent.
            Items = SelectorItems?.Select(x => x.Item).Cast<TItem>().ToList();
            await ItemsChanged.InvokeAsync(Items);
        }

        // Invoked when selection state changes
        private async Task SetSelectedSelectorItems()
        {
            SelectedItems = SelectedSelectorItems?.Select(x => x.Item).Cast<TItem>().ToArray();
            await SelectedItemsChanged.InvokeAsync(SelectedItems);
            // Bound callback first, then the notification callback, both with the same array.
            await OnSelectedItemsChanged.InvokeAsync(SelectedItems);
        }

        protected override async Task OnParametersSetAsync()
        {
            var itemsEqual = true;
            if (Items != null)
            {
                // SequenceEqual is order-sensitive: cache [A, B] against incoming [B, A] counts as
                // a change. A null Items leaves itemsEqual true, so nothing is rebuilt.
                itemsEqual = Items.SequenceEqual(CacheItems);
            }

            // only want to regenerate components if the lists have updated
            if (!itemsEqual)
            {
                await SetItems();

                if (Items != null)
                {
                    // A copy is cached rather than the reference, so later in-place edits to the
                    // caller's list still compare as different.
                    CacheItems = new List<TItem>(Items);
                }
                else
                {
                    CacheItems = new List<TItem>();
                }
            }

            var cacheSelectedItemsEqual = true;
            if (SelectedItems != null)
            {
                cacheSelectedItemsEqual = SelectedItems.SequenceEqual(CachedSelectedItems);
            }

            // only want to regenerate components if the lists have updated
            if (!cacheSelectedItemsEqual)
            {
                await SetSelectedItems();

                if (SelectedItems != null)
                {
                    CachedSelectedItems = new List<TItem>(SelectedItems);
                }
                else
                {
                    CachedSelectedItems = new List<TItem>();
                }
            }
        }

        private string GetEnumDisplayName(TItem item)
        {
            if (item == null)
            {
                return string.Empty;
            }
            return item.GetDisplayName();
        }

        /// <summary>
        /// Sequence numbers 0 to 9 stay fixed so Blazor's diff matches each parameter across
        /// renders; each callback is created with this component as receiver, so it re-renders
        /// after the callback runs.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ValdetorDropdownMulti>(0);
            builder.AddComponentParameter(1, "AllowNulls", AllowNulls);
            builder.AddComponentParameter(2, "LabelText", LabelText);
            builder.AddComponentParameter(3, "EnablePasteSelection", EnablePasteSelection);
            builder.AddComponentParameter(4, "DisableAutoSort", DisableAutoSort);
            builder.AddComponentParameter(5, "OnException", EventCallback.Factory.Create<Exception>(this, async exception =>
            {
                await OnException.InvokeAsync(exception);
            }));
            builder.AddComponentParameter(6, "Items", SelectorItems);
            builder.AddComponentParameter(7, "ItemsChanged", EventCallback.Factory.Create<List<SuperSelectorDataItem>>(this, async value =>
            {
                // Store the child's list before unwrapping it, so the next render passes that same
                // list back.
                SelectorItems = value;
                await SetSelectorItems();
            }));
            builder.AddComponentParameter(8, "SelectedItems", SelectedSelectorItems);
            builder.AddComponentParameter(9, "SelectedItemsChanged", EventCallback.Factory.Create<List<SuperSelectorDataItem>>(this, async value =>
            {
                SelectedSelectorItems = value;
                await SetSelectedSelectorItems();
            }));
            builder.CloseComponent();
        }

        private List<TItem> CacheItems { get; set; } = new List<TItem>();
        private List<TItem> CachedSelectedItems { get; set; } = new List<TItem>();
    }
}
