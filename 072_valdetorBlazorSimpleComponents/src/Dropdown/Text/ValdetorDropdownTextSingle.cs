/*
 * Wraps ValdetorDropdownMulti in single-select mode so that a list of strings and one selected
 * string can be bound. The strings are wrapped as SuperSelectorDataItem entries that use the
 * string for both display text and value. OnInitialized builds the wrappers, and OnParametersSet
 * rebuilds them when the incoming list or selection differs from the cached values. Changes the
 * child reports are unwrapped to strings and raised through the bound callbacks.
 */
#region using

using valdetor.Blazor.SimpleComponents.Dropdown.Generic;
using valdetor.Blazor.SimpleComponents.Dropdown.Numeric;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using valdetor.Blazor.Components;
using valdetor.Super.Components.Selector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

#endregion

namespace valdetor.Blazor.SimpleComponents.Dropdown.Text
{
    public class ValdetorDropdownTextSingle : ComponentBase
    {
        #region parameters

        [Parameter]
        public List<string> Items { get; set; }

        [Parameter]
        public EventCallback<List<string>> ItemsChanged { get; set; }

        [Parameter]
        public string SelectedItem { get; set; }

        [Parameter]
        public string LabelText { get; set; }

        [Parameter]
        public EventCallback<string> SelectedItemChanged { get; set; }

        [Parameter]
        public EventCallback<string> OnSelectedItemChanged { get; set; }

        [Parameter]
        public bool DisableAutoSort { get; set; } = false;

        [Parameter]
        public EventCallback<Exception> OnException { get; set; }

        [Parameter]
        public String PlaceholderText { get; set; } = "(Blank)";

        [Parameter]
        public bool AllowNulls { get; set; } = false;
 
         [Parameter]
        public bool EnablePasteSelection { get; set; } = false;



        #endregion

        #region private parameters

        List<SuperSelectorDataItem> SelectorItems { get; set; }

        List<SuperSelectorDataItem> SelectedSelectorItems { get; set; }

        /// <summary>
        /// Copy of Items from the last rebuild, used to detect a new list.
        /// </summary>
        List<string> CachedItems { get; set; } = new List<string>();

        /// <summary>
        /// Selected value from the last rebuild. Comparing against it avoids rebuilding the
        /// selection on every render.
        /// </summary>
        String CachedSelectedItem { get; set; }

        #endregion

        protected override void OnInitialized()
        {
            SetItems();
            SetSelectedItem();
        }

        void SetItems()
        {
            if (Items == null)
                Items = new List<string>();

            // RemoveAll works on the Items list object itself, so null, empty and whitespace-only
            // strings are removed from that list and never become rows.
            Items.RemoveAll(x => string.IsNullOrWhiteSpace(x));
            SelectorItems = Items.Select(x => new SuperSelectorDataItem(Guid.NewGuid(), x, x)).ToList();
        }

        void SetSelectedItem()
        {
            // A whitespace-only selection is treated as no selection and gives an empty list
            // rather than a row with no text.
            if (string.IsNullOrWhiteSpace(SelectedItem))
            {
                SelectedSelectorItems = new List<SuperSelectorDataItem>();
                return;
            }

            SelectedSelectorItems = new List<SuperSelectorDataItem>
            {
                new SuperSelectorDataItem(Guid.NewGuid(), SelectedItem!, SelectedItem)
            };
        }

        async Task SetSelectorItems()
        {
            // `as string` turns any non-string item, including a null-valued blank row, into a
            // null entry. Such entries are kept, not filtered out.
            this.Items = this.SelectorItems?.Select(x => x.Item as string).ToList();
            await this.ItemsChanged.InvokeAsync(this.Items);
        }


        async Task SetSelectedSelectorItem()
        {
            // Only the first selected wrapper counts. An empty or null selection gives a null
            // SelectedItem.
            this.SelectedItem = this.SelectedSelectorItems?.FirstOrDefault()?.Item as string;
            await this.SelectedItemChanged.InvokeAsync(this.SelectedItem);
            await this.OnSelectedItemChanged.InvokeAsync(this.SelectedItem);
        }



        protected override void OnParametersSet()
        {
            if (this.CachedItems == null)
                this.CachedItems = new List<string>();

            // A null Items list resets the cache and rebuilds both wrappers. SetItems then
            // replaces Items with an empty list.
            if (this.Items == null)
            {
                this.CachedItems.Clear();
                this.CachedSelectedItem = this.SelectedItem;
                this.SetItems();
                this.SetSelectedItem();
                return;
            }

            // The Count comparison settles most differences before the element-by-element
            // SequenceEqual runs.
            var itemsChanged = this.CachedItems.Count != this.Items.Count ||
                !this.CachedItems.SequenceEqual(this.Items);

            var selectedItemHasChanged = this.CachedSelectedItem != this.SelectedItem;

            if(itemsChanged)
            {
                this.CachedItems = new List<string>(this.Items);
                this.SetItems();

            }

            // A new item list also forces the selection to be rebuilt. For example, with Items
            // unchanged as ["a","b"] and SelectedItem moving from "a" to "b", only this block
            // runs.
            if(itemsChanged || selectedItemHasChanged)
            {
                this.CachedSelectedItem = this.SelectedItem;
                this.SetSelectedItem();
            }

        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ValdetorDropdownMulti>(0);
            builder.AddComponentParameter(1, "AllowNulls", this.AllowNulls);
            builder.AddComponentParameter(2, "LabelText", this.LabelText);
            builder.AddComponentParameter(3, "EnablePasteSelection", this.EnablePasteSelection);
            builder.AddComponentParameter(4, "DisableAutoSort", this.DisableAutoSort);
            builder.AddComponentParameter(5, "PlaceholderText", this.PlaceholderText);
            builder.AddComponentParameter(6, "OnException", EventCallback.Factory.Create<Exception>(this, async exception =>
            {
                await this.OnException.InvokeAsync(exception);
            }));
            // IsMulti false switches the shared multi-select child into single-choice mode.
            builder.AddComponentParameter(7, "IsMulti", false);
            builder.AddComponentParameter(8, "Items", this.SelectorItems);
            builder.AddComponentParameter(9, "ItemsChanged", EventCallback.Factory.Create<List<SuperSelectorDataItem>>(this, async value =>
            {
                this.SelectorItems = value;
                await this.SetSelectorItems();
            }));
            builder.AddComponentParameter(10, "SelectedItems", this.SelectedSelectorItems);
            builder.AddComponentParameter(11, "SelectedItemsChanged", EventCallback.Factory.Create<List<SuperSelectorDataItem>>(this, async value =>
            {
                // The child still reports a list, and SetSelectedSelectorItem reduces it to its
                // first element.
                this.SelectedSelectorItems = value;
                await this.SetSelectedSelectorItem();
            }));
            builder.CloseComponent();
        }

    }
}
