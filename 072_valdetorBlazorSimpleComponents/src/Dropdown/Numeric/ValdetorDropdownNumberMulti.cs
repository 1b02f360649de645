/*
 * Wraps the generic ValdetorDropdownMulti so callers can bind a list of numbers and an array of
 * selected numbers. Each value is wrapped in a SuperSelectorDataItem whose display text is the
 * value's string form. OnInitializedAsync builds both wrapper lists, and OnParametersSetAsync
 * rebuilds them only when the incoming values differ from cached copies. When the child reports a
 * change, the wrappers are unwrapped back to TItem and sent out through the bound callbacks.
 */
#region using

using valdetor.Blazor.SimpleComponents.Dropdown.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Super.Components.Selector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

#endregion

namespace valdetor.Blazor.SimpleComponents.Dropdown.Numeric
{
    public class ValdetorDropdownNumberMulti<TItem> : ComponentBase where TItem : System.Numerics.INumberBase<TItem>
    {
        #region public parameters

        [Parameter]
        public List<TItem> Items { get; set; }

        [Parameter]
        public EventCallback<List<TItem>> ItemsChanged { get; set; }

        [Parameter]
        public TItem[] SelectedItems { get; set; }

        [Parameter]
        public string LabelText { get; set; }

        [Parameter]
        public EventCallback<TItem[]> SelectedItemsChanged { get; set; }

        [Parameter]
        public EventCallback<TItem[]> OnSelectedItemsChanged { get; set; }

        [Parameter]
        public bool EnablePasteSelection { get; set; } = false;

        [Parameter]
        public bool DisableAutoSort { get; set; } = false;

        [Parameter]
        public EventCallback<Exception> OnException { get; set; }

        [Parameter]

        public bool AllowNulls { get; set; } = false;

        #endregion

        #region private parameters

        /// <summary>
        /// Wrapped form of Items that is handed to the child dropdown. The child's ItemsChanged
        /// callback replaces it.
        /// </summary>
        List<SuperSelectorDataItem> SelectorItems { get; set; }

        List<SuperSelectorDataItem> SelectedSelectorItems { get; set; }

        /// <summary>
        /// Snapshot of Items from the last rebuild. OnParametersSetAsync compares against it to
        /// skip rebuilding when the parent passes an equal sequence.
        /// </summary>
        List<TItem> CacheItems { get; set; }= new List<TItem>();

        List<TItem> CachedSelectedItems { get; set; } = new List<TItem>();

        #endregion

        protected override async Task OnInitializedAsync()
        {
            await this.SetItems();
            await this.SetSelectedItems();
        }


        /// <summary>
        /// Every call creates new Guids, so a rebuild yields wrapper objects distinct from those of
        /// the previous render.
        /// </summary>
        async Task SetItems()
        {
            if (this.Items == null)
                this.Items = new List<TItem>();

            this.SelectorItems = this.Items.Select(x => new SuperSelectorDataItem(Guid.NewGuid(), $"{x}", x)).ToList();

            if(this.AllowNulls)
            {
                // The check stops a second "(Blank)" row from being added, including when a
                // value's own string form is already "(Blank)".
                if(!this.SelectorItems.Any(x => x.DisplayText == "(Blank)"))
                {
                    // The blank row carries a null item and goes first. SetSelectorItems later
                    // drops it through OfType.
                    this.SelectorItems.Insert(0, new SuperSelectorDataItem(Guid.NewGuid(), "(Blank)", null));

                }
            }

            await Task.CompletedTask;
        }


        /// <summary>
        /// These Guids are created apart from the ones in SetItems, so a selected wrapper shares
        /// only its text and value with its matching entry in SelectorItems.
        /// </summary>
        async Task SetSelectedItems()
        {
            if (this.SelectedItems == null)
                this.SelectedItems = new TItem[0];

            SelectedSelectorItems = this.SelectedItems.Select(x => new SuperSelectorDataItem(Guid.NewGuid(), $"{x}", x)).ToList();

            await Task.CompletedTask;
        }

        async Task SetSelectorItems()
        {
            // OfType keeps only entries whose item is a TItem, so the null "(Blank)" row never
            // reaches the parent's list. If SelectorItems is null, the null-conditional chain
            // yields a null Items.
            this.Items = this.SelectorItems?.Select(x => x.Item)?.OfType<TItem>()?.ToList();
            await this.ItemsChanged.InvokeAsync(this.Items);
        }


        async Task SetSelectedSelectorItems()
        {
            // OfType filters the selection in the same way, so choosing "(Blank)" gives no element
            // in the array.
            this.SelectedItems = this.SelectedSelectorItems?.Select(x => x.Item)?.OfType<TItem>()?.ToArray();
            await this.SelectedItemsChanged.InvokeAsync(this.SelectedItems);
            // SelectedItemsChanged serves two-way binding. OnSelectedItemsChanged then notifies a
            // plain listener with the same array.
            await this.OnSelectedItemsChanged.InvokeAsync(this.SelectedItems);
        }




        protected override async Task OnParametersSetAsync()
        {

            // A null Items counts as unchanged, so the wrappers built earlier stay in place. On
            // the first pass the cache is empty, so a non-empty Items such as [1, 2] differs from
            // [] and triggers a rebuild.
            var itemsAreEqual = true;

            if (this.Items != null)
                itemsAreEqual = this.Items.SequenceEqual(this.CacheItems);

            if (!itemsAreEqual)
            {
                await this.SetItems();

                if (Items != null)
                    this.CacheItems = new List<TItem>(Items);
                else
                    this.CacheItems = new List<TItem>();
            }


            var selectedItemsAreEqual = true;

            if (this.SelectedItems != null)
                selectedItemsAreEqual = this.SelectedItems.SequenceEqual(CachedSelectedItems);

            if (!selectedItemsAreEqual)
            {
                await this.SetSelectedItems();

                if (this.SelectedItems != null)
                    this.CachedSelectedItems = new List<TItem>(this.SelectedItems);
                else
                    this.CachedSelectedItems = new List<TItem>();
            }

        }

        /// <summary>
        /// The sequence numbers 0 to 9 are constants so Blazor's diffing matches each parameter
        /// across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ValdetorDropdownMulti>(0);
            builder.AddComponentParameter(1, "AllowNulls", this.AllowNulls);
            builder.AddComponentParameter(2, "LabelText", this.LabelText);
            builder.AddComponentParameter(3, "EnablePasteSelection", this.EnablePasteSelection);
            builder.AddComponentParameter(4, "DisableAutoSort", this.DisableAutoSort);
            builder.AddComponentParameter(5, "OnException", EventCallback.Factory.Create<Exception>(this, async exception =>
            {
                await this.OnException.InvokeAsync(exception);
            }));
            builder.AddComponentParameter(6, "Items", this.SelectorItems);
            builder.AddComponentParameter(7, "ItemsChanged", EventCallback.Factory.Create<List<SuperSelectorDataItem>>(this, async value =>
            {
                // The child's list is kept first, so the unwrapped Items sent upward match what
                // the child now shows.
                this.SelectorItems = value;
                await this.SetSelectorItems();
            }));
            builder.AddComponentParameter(8, "SelectedItems", this.SelectedSelectorItems);
            builder.AddComponentParameter(9, "SelectedItemsChanged", EventCallback.Factory.Create<List<SuperSelectorDataItem>>(this, async value =>
            {
                this.SelectedSelectorItems = value;
                await this.SetSelectedSelectorItems();
            }));
            builder.CloseComponent();
        }
    }
}
