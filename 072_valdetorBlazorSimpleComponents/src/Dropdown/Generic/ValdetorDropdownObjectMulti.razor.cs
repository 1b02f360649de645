using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Super.Components.Dropdown;
using valdetor.Super.Components.Selector;

namespace valdetor.Blazor.SimpleComponents.Dropdown.Generic
{
    /// <summary>
    /// A generic multi-select dropdown component.
    /// </summary>
    /// <typeparam name="TItem">The type of items in the dropdown.</typeparam>
    public class ValdetorDropdownObjectMulti<TItem> : ComponentBase
    {
        /// <summary>
        /// Gets or sets the list of items in the dropdown.
        /// </summary>
        [Parameter]
        public List<TItem> Items { get; set; }

        /// <summary>
        /// Gets or sets the cached list of items.
        /// </summary>
        private List<TItem> CacheItems { get; set; } = new List<TItem>();

        /// <summary>
        /// Gets or sets an event callback that is triggered when the list of items changes.
        /// </summary>
        [Parameter]
        public EventCallback<List<TItem>> ItemsChanged { get; set; }

        /// <summary>
        /// Gets or sets an array of selected items.
        /// </summary>
        [Parameter]
        public TItem[] SelectedItems{ get; set; }

        [Parameter]
        public string LabelText { get; set; }

        /// <summary>
        /// Gets or sets an event callback that is triggered when the selected items change.
        /// </summary>
        [Parameter]
        public EventCallback<TItem[]> SelectedItemsChanged { get; set; }

        /// <summary>
        /// Gets or sets an event callback that is triggered when the list of selected items changes.
        /// </summary>
        [Parameter]
        public EventCallback<TItem[]> OnSelectedItemsChanged { get; set; }

        /// <summary>
        /// Gets or sets an event callback that receives the selected selector items when they change.
        /// </summary>
        [Parameter]
        public EventCallback<List<SuperSelectorDataItem>> OnGetSelectedSelectorItemsChanged { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether pasting selections is enabled.
        /// </summary>
        [Parameter]
        public bool EnablePasteSelection { get; set; }
        /// <summary>
        /// Gets or sets whether automatic sorting of the dropdown item list is disabled.
        /// </summary>
        [Parameter]
        public bool DisableAutoSort { get; set; }

        /// <summary>
        /// Gets or sets the function to select the display name field.
        /// </summary>
        [Parameter]
        public required Func<TItem, string> DisplayNameFieldSelector { get; set; }

        /// <summary>
        /// Gets or sets the function to select the return value field.
        /// </summary>
        [Parameter]
        public Func<TItem, string> ReturnStringValueFieldSelector { get; set; }

        /// <summary>
        /// Receives exceptions reported by the inner dropdown.
        /// </summary>
        [Parameter]
        public EventCallback<Exception> OnException { get; set; }

        /// <summary>
        /// When true, a "(Blank)" entry with a null item heads the list.
        /// </summary>
        [Parameter]
        public bool AllowNulls { get; set; }

        /// <summary>
        /// Gets or sets the list of selector items.
        /// </summary>
        private List<SuperSelectorDataItem> SelectorItems { get; set; }

        /// <summary>
        /// Gets or sets the list of selected selector items.
        /// </summary>
        private List<SuperSelectorDataItem> SelectedSelectorItems { get; set; }

        /// <summary>
        /// Performs the initialization of the component's state when it is first initialized.
        /// </summary>
        /// <returns>A task representing the asynchronous operation.</returns>
        protected override async Task OnInitializedAsync()
        {
            await SetItems();
            await SetSelectedItems();
        }

        /// <summary>
        /// Builds the selector items from the items, adding a blank entry when nulls are allowed.
        /// </summary>
        private async Task SetItems()
        {
            // A null Items is replaced only locally and is not reported back through ItemsChanged.
            if (Items == null)
                Items = new List<TItem>();

            // Each rebuild gives every entry a new Guid, so entry identity does not carry over
            // from one rebuild to the next.
            SelectorItems = Items.Select(x => new SuperSelectorDataItem(Guid.NewGuid(), DisplayNameFieldSelector(x), x)).ToList();

            if (AllowNulls)
            {
                // The check goes by display text, so a real item shown as "(Blank)" keeps the null
                // entry out.
                if (!SelectorItems.Any(x => x.DisplayText == "(Blank)"))
                {
                    SelectorItems
                        .Insert(0, new SuperSelectorDataItem(Guid.NewGuid(), "(Blank)", null));
                }
            }

            await Task.CompletedTask;
        }


        /// <summary>
        /// Builds the selected selector items from the selected items.
        /// </summary>
        private async Task SetSelectedItems()
        {
            if (SelectedItems == null)
                SelectedItems = new TItem[] { };

            // These entries get their own new Guids, separate from those in SelectorItems, and no
            // "(Blank)" entry is added here.
            SelectedSelectorItems = SelectedItems.Select(x =>
                    new SuperSelectorDataItem(Guid.NewGuid(), DisplayNameFieldSelector(x), x))
                .ToList();

            await Task.CompletedTask;
        }

        /// <summary>
        /// Updates the items from the selector items and notifies listeners.
        /// </summary>
        private async Task SetSelectorItems()
        {
            // OfType drops entries whose Item is null, so the "(Blank)" entry never reaches Items.
            // Casting to object first lets OfType filter by runtime type.
            Items = SelectorItems?.Select(x => (object)x.Item).OfType<TItem>().ToList();
            await ItemsChanged.InvokeAsync(Items);
        }


        /// <summary>
        /// Updates the selected items from the selected selector items and notifies listeners.
        /// </summary>
        private async Task SetSelectedSelectorItems()
        {
            // The same filtering applies here: a selected "(Blank)" adds nothing to SelectedItems,
            // yet OnGetSelectedSelectorItemsChanged below still receives it in the selector list.
            SelectedItems = SelectedSelectorItems?.Select(x => (object)x.Item).OfType<TItem>().ToArray() ?? null;
            // The two-way binding callback runs before the plain notifications.
            await SelectedItemsChanged.InvokeAsync(SelectedItems);
            await OnSelectedItemsChanged.InvokeAsync(SelectedItems);
            await OnGetSelectedSelectorItemsChanged.InvokeAsync(SelectedSelectorItems);
        }

        /// <summary>
        /// Rebuilds the selector items and selected selector items when the parameters change.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // Check if Items are equal to CacheItems
            bool itemsAreEqual = true;
            if (Items != null)
            {
                // SequenceEqual uses TItem's default equality, so reference types without an
                // Equals override compare by reference. A null Items leaves the current selector
                // items as they are.
                itemsAreEqual = Items.SequenceEqual(CacheItems);
            }
            // Only call SetItems if the lists are not equal
            if (!itemsAreEqual)
            {
                // After initialization the cache is still empty, so a non-empty Items is rebuilt
                // once more on the first parameters pass.
                await SetItems();
                if (Items != null)
                {
                    // Cache a copy, not the reference, so items added to or removed from the
                    // parent's list in place still count as a change next time.
                    CacheItems = new List<TItem>(Items);
                }
                else
                {
                    CacheItems = new List<TItem>();
                }
            }

            // Check if SelectedItems are equal to CachedSelectedItems
            bool selectedItemsAreEqual = true;
            if (SelectedItems != null)
            {
                selectedItemsAreEqual = SelectedItems.SequenceEqual(CachedSelectedItems);
            }
            // Only call SetSelectedItems if the lists are not equal
            if (!selectedItemsAreEqual)
            {
                await SetSelectedItems();
                // Store the new selected items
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

        /// <summary>
        /// Renders the underlying multi-select dropdown bound to the selector items.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers must stay fixed literals per call site so the renderer can diff
            // frames.
            builder.OpenComponent<ValdetorDropdownMulti>(0);
            builder.AddComponentParameter(1, "AllowNulls", AllowNulls);
            builder.AddComponentParameter(2, "LabelText", LabelText);
            builder.AddComponentParameter(3, "EnablePasteSelection", EnablePasteSelection);
            builder.AddComponentParameter(4, "DisableAutoSort", DisableAutoSort);
            // Callbacks created with this as receiver make this component re-render after each one
            // runs. An unset OnException turns the forward into a no-op.
            builder.AddComponentParameter(5, "OnException",
                EventCallback.Factory.Create<Exception>(this, async exception => await OnException.InvokeAsync(exception)));
            builder.AddComponentParameter(6, "Items", SelectorItems);
            builder.AddComponentParameter(7, "ItemsChanged",
                EventCallback.Factory.Create<List<SuperSelectorDataItem>>(this, async value =>
                {
                    // Store the inner list first, because SetSelectorItems reads SelectorItems.
                    SelectorItems = value;
                    await SetSelectorItems();
                }));
            builder.AddComponentParameter(8, "SelectedItems", SelectedSelectorItems);
            builder.AddComponentParameter(9, "SelectedItemsChanged",
                EventCallback.Factory.Create<List<SuperSelectorDataItem>>(this, async value =>
                {
                    SelectedSelectorItems = value;
                    await SetSelectedSelectorItems();
                }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Starts empty so the first non-empty SelectedItems counts as a change.
        /// </summary>
        private List<TItem> CachedSelectedItems { get; set; } = new List<TItem>();
    }
}
