using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Super.Components.Checklist
{
    /// <summary>
    /// A titled list of items, each with a checkbox and drawn by ChildTemplate, and a checkbox in
    /// the title that selects all or none. Every change raises SelectedItemsChanged with the new
    /// selection, in the order of Items.
    /// </summary>
    public class SuperChecklistContainer<TItem> : ComponentBase
    {
        [Parameter]
        public string Title { get; set; }

        [Parameter]
        public IEnumerable<TItem> Items { get; set; }

        [Parameter]
        public IEnumerable<TItem> SelectedItems { get; set; }

        [Parameter]
        public EventCallback<IEnumerable<TItem>> SelectedItemsChanged { get; set; }

        [Parameter]
        public RenderFragment<TItem> ChildTemplate { get; set; }

        [Parameter]
        public bool Loading { get; set; }

        /// <summary>
        /// Classes for the list's container, e.g. its height.
        /// </summary>
        [Parameter]
        public string CheckListContainerCss { get; set; }

        private List<TItem> AllItems => Items?.ToList() ?? new List<TItem>();

        public bool IsSelected(TItem item) => SelectedItems?.Contains(item) == true;

        public bool AllSelected => AllItems.Any() && AllItems.All(IsSelected);

        public async Task ToggleItem(TItem item)
        {
            var selected = new HashSet<TItem>(SelectedItems ?? Enumerable.Empty<TItem>());
            if (!selected.Remove(item))
            {
                selected.Add(item);
            }
            await Raise(AllItems.Where(selected.Contains).ToList());
        }

        public async Task ToggleAll()
        {
            await Raise(AllSelected ? new List<TItem>() : AllItems);
        }

        private async Task Raise(List<TItem> selection)
        {
            SelectedItems = selection;
            await SelectedItemsChanged.InvokeAsync(selection);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-w-full tw-border tw-rounded-lg");

            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-2 tw-p-2 tw-border-b tw-font-medium");
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "type", "checkbox");
            builder.AddAttribute(6, "checked", AllSelected);
            builder.AddAttribute(7, "disabled", Loading);
            builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ToggleAll));
            builder.CloseElement();
            builder.OpenElement(9, "span");
            builder.AddContent(10, Title);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "tw-flex tw-flex-col tw-overflow-y-auto " + CheckListContainerCss);
            if (Loading)
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "tw-p-2 tw-text-secondary");
                builder.AddContent(15, "Loading...");
                builder.CloseElement();
            }
            else
            {
                foreach (var item in AllItems)
                {
                    builder.OpenElement(16, "label");
                    builder.SetKey(item);
                    builder.AddAttribute(17, "class", "tw-flex tw-items-center tw-space-x-2 tw-p-2 tw-cursor-pointer hover:tw-bg-containerwrapper-alternate");
                    builder.OpenElement(18, "input");
                    builder.AddAttribute(19, "type", "checkbox");
                    builder.AddAttribute(20, "checked", IsSelected(item));
                    builder.AddAttribute(21, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ToggleItem(item)));
                    builder.CloseElement();
                    if (ChildTemplate != null)
                    {
                        builder.AddContent(22, ChildTemplate, item);
                    }
                    else
                    {
                        builder.AddContent(23, item?.ToString());
                    }
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
