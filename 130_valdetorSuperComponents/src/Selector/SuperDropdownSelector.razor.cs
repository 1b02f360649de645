using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace valdetor.Super.Components.Selector
{
    /// <summary>
    /// A drop-down selector over SuperSelectorDataItems. Closed, it shows the selection as chips
    /// (at most VisibleChipCount, then "+N") or the placeholder; open, a search box, the items
    /// (sorted by text unless DisableSort) and, with Multiple, the selection as a list that can be
    /// reordered. Every change of the selection raises SelectedItemsChanged and
    /// OnSelectedItemsChanged with the new list.
    /// </summary>
    public partial class SuperDropdownSelector : ComponentBase, IAsyncDisposable
    {
        [Inject]
        public required IJSRuntime JSRuntime { get; set; }

        [Inject]
        public required NavigationManager Navigator { get; set; }

        [Parameter]
        public List<SuperSelectorDataItem> Items { get; set; }

        [Parameter]
        public EventCallback<List<SuperSelectorDataItem>> ItemsChanged { get; set; }

        [Parameter]
        public List<SuperSelectorDataItem> SelectedItems { get; set; }

        [Parameter]
        public EventCallback<List<SuperSelectorDataItem>> SelectedItemsChanged { get; set; }

        [Parameter]
        public EventCallback<List<SuperSelectorDataItem>> OnSelectedItemsChanged { get; set; }

        [Parameter]
        public EventCallback<Exception> OnExceptionThrown { get; set; }

        [Parameter]
        public bool Multiple { get; set; }

        [Parameter]
        public string PlaceholderText { get; set; }

        [Parameter]
        public bool DisableSort { get; set; }

        [Parameter]
        public int VisibleChipCount { get; set; } = 10;

        /// <summary>
        /// Shows a box where a pasted list (one text a line, or separated by tabs, commas or
        /// semicolons) selects every item whose text it names.
        /// </summary>
        [Parameter]
        public bool PasteMode { get; set; }

        public string SelectorId { get; } = $"superSelector_{Guid.NewGuid():N}";

        public string ListId { get; } = $"superSelectorList_{Guid.NewGuid():N}";

        public string ContainerId { get; } = $"superSelectorContainer_{Guid.NewGuid():N}";

        /// <summary>
        /// The reorder rows of the selection, in the order of SelectedItems.
        /// </summary>
        public List<SuperSelectorReorderItem> UISelectItems { get; } = new();

        public bool IsOpen { get; private set; }

        public string SearchText { get; private set; } = string.Empty;

        private SuperDropdownSelectorInterop interop;
        private SuperSelectorReorderItem dragged;
        private bool positionPending;

        protected override void OnInitialized()
        {
            interop = new SuperDropdownSelectorInterop(JSRuntime, this);
        }

        protected override void OnParametersSet()
        {
            SelectedItems ??= new List<SuperSelectorDataItem>();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (positionPending)
            {
                positionPending = false;
                await interop.Position();
                await interop.SetFocus();
            }
        }

        /// <summary>
        /// The items the list shows: those whose text contains the search text (ignoring case),
        /// sorted by text unless DisableSort.
        /// </summary>
        public List<SuperSelectorDataItem> GetVisibleItems()
        {
            var items = (Items ?? new List<SuperSelectorDataItem>())
                .Where(i => string.IsNullOrEmpty(SearchText) || (i.DisplayText ?? string.Empty).Contains(SearchText, StringComparison.OrdinalIgnoreCase));
            if (!DisableSort)
            {
                items = items.OrderBy(i => i.DisplayText, StringComparer.CurrentCultureIgnoreCase);
            }
            return items.ToList();
        }

        public bool IsSelected(SuperSelectorDataItem item) => SelectedItems?.Any(s => s.Id == item.Id) == true;

        public async Task ToggleDropdown()
        {
            IsOpen = !IsOpen;
            if (IsOpen)
            {
                positionPending = true;
            }
            else
            {
                SearchText = string.Empty;
                await interop.Close();
            }
        }

        public async Task CloseDropdown()
        {
            if (IsOpen)
            {
                await ToggleDropdown();
            }
        }

        public async Task AddItem(SuperSelectorDataItem item)
        {
            if (item == null || IsSelected(item))
            {
                return;
            }
            var selection = Multiple ? new List<SuperSelectorDataItem>(SelectedItems) { item } : new List<SuperSelectorDataItem> { item };
            await SetSelection(selection);
        }

        public async Task RemoveItem(SuperSelectorDataItem item)
        {
            if (item == null)
            {
                return;
            }
            await SetSelection(SelectedItems.Where(s => s.Id != item.Id).ToList());
        }

        /// <summary>
        /// Selects every item named in the pasted text that is not selected yet; in single mode the
        /// first one named.
        /// </summary>
        public async Task PasteSelection(string text)
        {
            var names = (text ?? string.Empty)
                .Split(new[] { '\r', '\n', '\t', ',', ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var found = names
                .Select(n => Items?.FirstOrDefault(i => string.Equals(i.DisplayText, n, StringComparison.OrdinalIgnoreCase)))
                .Where(i => i != null)
                .Distinct()
                .ToList();
            if (!found.Any())
            {
                return;
            }
            var selection = Multiple
                ? SelectedItems.Concat(found.Where(f => !IsSelected(f))).ToList()
                : new List<SuperSelectorDataItem> { found[0] };
            await SetSelection(selection);
        }

        internal void AddSuperSelectorDataUIItem(SuperSelectorReorderItem item)
        {
            if (!UISelectItems.Contains(item))
            {
                UISelectItems.Add(item);
                SyncUIItems();
            }
        }

        private async Task MoveItem(SuperSelectorReorderItem item, int index)
        {
            var selection = SelectedItems.Where(s => s.Id != item.DataItem.Id).ToList();
            selection.Insert(Math.Clamp(index, 0, selection.Count), item.DataItem);
            await SetSelection(selection);
        }

        private Task HandleMoveTop(SuperSelectorReorderItem item) => MoveItem(item, 0);

        private Task HandleMoveBottom(SuperSelectorReorderItem item) => MoveItem(item, SelectedItems.Count);

        private void HandleDragStart(SuperSelectorReorderItem item) => dragged = item;

        private void HandleDragEnd(SuperSelectorReorderItem item) => dragged = null;

        /// <summary>
        /// The dragged row takes the place of the row it is dropped on.
        /// </summary>
        private async Task HandleDragDropped(SuperSelectorReorderItem target)
        {
            if (dragged == null || dragged == target)
            {
                return;
            }
            var index = SelectedItems.FindIndex(s => s.Id == target.DataItem.Id);
            target.IsDragOver = false;
            await MoveItem(dragged, index);
            dragged = null;
        }

        private Task HandleReorderRemove(SuperSelectorReorderItem item) => RemoveItem(item.DataItem);

        private async Task SetSelection(List<SuperSelectorDataItem> selection)
        {
            try
            {
                SelectedItems = selection;
                SyncUIItems();
                await SelectedItemsChanged.InvokeAsync(selection);
                await OnSelectedItemsChanged.InvokeAsync(selection);
            }
            catch (Exception ex)
            {
                await OnExceptionThrown.InvokeAsync(ex);
            }
        }

        /// <summary>
        /// Drops rows whose item is no longer selected, orders the rest as SelectedItems and lets
        /// each recompute its position.
        /// </summary>
        private void SyncUIItems()
        {
            UISelectItems.RemoveAll(ui => !IsSelected(ui.DataItem));
            UISelectItems.Sort((a, b) => SelectedItems.FindIndex(s => s.Id == a.DataItem.Id)
                .CompareTo(SelectedItems.FindIndex(s => s.Id == b.DataItem.Id)));
            foreach (var ui in UISelectItems.ToList())
            {
                ui.Refresh();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<SuperDropdownSelector>>(0);
            builder.AddComponentParameter(1, "Value", this);
            builder.AddComponentParameter(2, "IsFixed", true);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)BuildSelector);
            builder.CloseComponent();
        }

        private void BuildSelector(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "tw-relative tw-w-full");

            b.OpenElement(2, "div");
            b.AddAttribute(3, "id", SelectorId);
            b.AddAttribute(4, "class", "tw-flex tw-flex-wrap tw-items-center tw-min-h-9 tw-w-full tw-border tw-rounded-md tw-p-1 tw-cursor-pointer");
            b.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleDropdown));
            if (SelectedItems.Any())
            {
                foreach (var item in SelectedItems.Take(Math.Max(VisibleChipCount, 0)))
                {
                    b.OpenComponent<SuperSelectorChip>(6);
                    b.SetKey(item.Id);
                    b.AddComponentParameter(7, "DataItem", item);
                    b.AddComponentParameter(8, "Multiple", Multiple);
                    b.AddComponentParameter(9, "OnRemoveItem", EventCallback.Factory.Create<SuperSelectorDataItem>(this, RemoveItem));
                    b.CloseComponent();
                }
                if (SelectedItems.Count > VisibleChipCount)
                {
                    b.OpenElement(10, "span");
                    b.AddAttribute(11, "class", "tw-px-1 tw-text-secondary");
                    b.AddContent(12, $"+{SelectedItems.Count - VisibleChipCount}");
                    b.CloseElement();
                }
            }
            else
            {
                b.OpenElement(13, "span");
                b.AddAttribute(14, "class", "tw-px-1 tw-text-secondary");
                b.AddContent(15, PlaceholderText);
                b.CloseElement();
            }
            b.CloseElement();

            if (IsOpen)
            {
                b.OpenElement(16, "div");
                b.AddAttribute(17, "id", ListId);
                b.AddAttribute(18, "class", "tw-bg-background tw-border tw-rounded-md tw-shadow tw-max-h-80 tw-overflow-auto tw-w-full");

                b.OpenElement(19, "input");
                b.AddAttribute(20, "type", "search");
                b.AddAttribute(21, "class", "tw-w-full tw-p-2 tw-border-b");
                b.AddAttribute(22, "value", SearchText);
                b.AddAttribute(23, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SearchText = $"{e.Value}"));
                b.CloseElement();

                if (PasteMode)
                {
                    b.OpenElement(24, "textarea");
                    b.AddAttribute(25, "class", "tw-w-full tw-p-2 tw-border-b");
                    b.AddAttribute(26, "placeholder", "Paste a list");
                    b.AddAttribute(27, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => PasteSelection($"{e.Value}")));
                    b.CloseElement();
                }

                if (Multiple)
                {
                    foreach (var item in SelectedItems)
                    {
                        b.OpenComponent<SuperSelectorReorderItem>(28);
                        // The list's rows below are keyed by the same ids, so these keys name their kind too.
                        b.SetKey((nameof(SuperSelectorReorderItem), item.Id));
                        b.AddComponentParameter(29, "DataItem", item);
                        b.AddComponentParameter(30, "OnDragStart", EventCallback.Factory.Create<SuperSelectorReorderItem>(this, HandleDragStart));
                        b.AddComponentParameter(31, "OnDragEnd", EventCallback.Factory.Create<SuperSelectorReorderItem>(this, HandleDragEnd));
                        b.AddComponentParameter(32, "OnDragDropped", EventCallback.Factory.Create<SuperSelectorReorderItem>(this, HandleDragDropped));
                        b.AddComponentParameter(33, "OnRemoveItem", EventCallback.Factory.Create<SuperSelectorReorderItem>(this, HandleReorderRemove));
                        b.AddComponentParameter(34, "OnMoveItemToTop", EventCallback.Factory.Create<SuperSelectorReorderItem>(this, HandleMoveTop));
                        b.AddComponentParameter(35, "OnMoveItemToBottom", EventCallback.Factory.Create<SuperSelectorReorderItem>(this, HandleMoveBottom));
                        b.CloseComponent();
                    }
                }

                foreach (var item in GetVisibleItems())
                {
                    b.OpenComponent<SuperSelectorSelectItem>(36);
                    b.SetKey(item.Id);
                    b.AddComponentParameter(37, "DataItem", item);
                    b.AddComponentParameter(38, "Multiple", Multiple);
                    b.AddComponentParameter(39, "Selected", IsSelected(item));
                    b.AddComponentParameter(40, "OnAddItem", EventCallback.Factory.Create<SuperSelectorDataItem>(this, AddItem));
                    b.AddComponentParameter(41, "OnRemoveItem", EventCallback.Factory.Create<SuperSelectorDataItem>(this, RemoveItem));
                    b.AddComponentParameter(42, "OnCloseDropdown", EventCallback.Factory.Create(this, CloseDropdown));
                    b.CloseComponent();
                }
                b.CloseElement();
            }

            b.CloseElement();
        }

        public async ValueTask DisposeAsync()
        {
            if (interop != null)
            {
                await interop.DisposeAsync();
            }
        }
    }
}
