/*
 * Renders a horizontal strip of clickable tabs, one per Items entry. Each tab is labelled with the
 * entry's value and styled as active when its key equals SelectedItem. A click stores that key as
 * SelectedItem and raises SelectedItemChanged. The callback is bound to this component, so it
 * re-renders and the highlight moves. Nothing is rendered while Items is null.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Studio.Blazor.SimpleComponents.Container.Tab
{
    /// <summary>
    /// Represents a tabbed control that allows the user to select one item from a collection of items.
    /// </summary>
    public class TabControl<TItem> : ComponentBase
    {
        /// <summary>
        /// These class sets are appended to the shared base classes of each tab, so exactly one of
        /// them applies per tab.
        /// </summary>
        private const string ACTIVE_ITEM = "tw-bg-primary tw-text-white";
        private const string INACTIVE_ITEM = "hover:tw-animate-pulse";

        [Parameter]
        public Dictionary<TItem, string> Items { get; set; }

        [Parameter]
        public TItem SelectedItem { get; set; }

        [Parameter]
        public EventCallback<TItem> SelectedItemChanged { get; set; }

        private string GetTabItemClass(TItem item)
        {
            // Uses SelectedItem's Equals, so a null selection marks no tab active. For example,
            // with keys 1, 2 and 3 and SelectedItem 2, only the second tab gets ACTIVE_ITEM.
            if (SelectedItem?.Equals(item) == true)
            {
                return ACTIVE_ITEM;
            }
            return INACTIVE_ITEM;
        }

        private void HandleOnTabItemClicked(TItem item)
        {
            SelectedItem = item;
            SelectedItemChanged.InvokeAsync(item);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Items != null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "tw-flex tw-font-Roboto tw-text-xs tw-font-medium tw-tracking-wider tw-rounded-lg tw-spacx-2 tw-bg-background tw-m-8 tw-w-144 tw-mx-auto tw-p-1 tw-bg-containerwrapper tw-bg-opacity-20");
                // Tabs appear in the dictionary's enumeration order. Sequence numbers 2 to 7
                // repeat on every iteration, as Blazor allows inside loops.
                foreach (var item in Items)
                {
                    builder.OpenElement(2, "div");
                    builder.AddAttribute(3, "class", "tw-px-4 tw-py-2 tw-rounded-lg tw-flex-1 tw-flex tw-items-center tw-justify-center tw-cursor-pointer " + GetTabItemClass(item.Key));
                    // Each iteration captures its own item, so every tab reports its own key when
                    // clicked.
                    builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleOnTabItemClicked(item.Key)));
                    builder.AddContent(5, item.Value);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }
    }
}
