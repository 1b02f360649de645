/*
 * Wraps a tab strip and a content pane in a vertical flex column. It passes its Items and
 * SelectedItem down to TabControl and receives the user's choice back through a callback. The
 * choice is stored locally and forwarded through its own SelectedItemChanged. ChildTemplate is
 * then rendered for the selected item below the strip, so a selection flows up from TabControl
 * through this component to the parent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;

namespace valdetor.Studio.Blazor.SimpleComponents.Container.Tab
{
    /// <summary>
    /// Provides a container for a tab control, managing the selection state of items and rendering child content based
    /// on the current selection.
    /// </summary>
    /// <typeparam name="TItem">The type of items displayed in the tab container.</typeparam>
    public class TabContainer<TItem> : ComponentBase
    {
        /// <summary>
        /// Keys are the tab values. Values are the label text that TabControl renders inside each
        /// tab.
        /// </summary>
        [Parameter]
        public Dictionary<TItem, string> Items { get; set; }

        [Parameter]
        public TItem SelectedItem { get; set; }

        [Parameter]
        public EventCallback<TItem> SelectedItemChanged { get; set; }

        [Parameter]
        public RenderFragment<TItem> ChildTemplate { get; set; }

        private void HandleOnSelectedItemChanged(TItem item)
        {
            // The choice is stored here first, so the next render shows the matching child content
            // even if the parent does not bind SelectedItem back.
            SelectedItem = item;
            SelectedItemChanged.InvokeAsync(item);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full");
            builder.OpenComponent<TabControl<TItem>>(2);
            builder.AddComponentParameter(3, "Items", Items);
            builder.AddComponentParameter(4, "SelectedItem", SelectedItem);
            // Creating the callback with this component as receiver makes Blazor re-render it
            // after the handler runs, which refreshes the content pane.
            builder.AddComponentParameter(5, "SelectedItemChanged",
                EventCallback.Factory.Create<TItem>(this, item => HandleOnSelectedItemChanged(item)));
            builder.CloseComponent();
            builder.AddMarkupContent(6, "\r\n    ");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "tw-h-full tw-overflow-hidden");
            // For a value-type TItem the null comparison is always true, so a default value such
            // as 0 still renders content.
            if (ChildTemplate != null && SelectedItem != null)
            {
                builder.AddContent(9, ChildTemplate(SelectedItem));
            }
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
