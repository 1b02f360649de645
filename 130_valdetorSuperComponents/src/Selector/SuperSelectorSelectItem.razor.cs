/*
 * Code-behind for one dropdown option: HandleSelect reads Selected and Multiple and reports the
 * click only through callbacks, so adding, removing, locking and closing are left to whatever the
 * parent binds.
 */
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;

namespace valdetor.Super.Components.Selector
{
    public partial class SuperSelectorSelectItem
    {
        [Parameter]
        public bool Multiple { get; set; } = false;

        [Parameter]
        public SuperSelectorDataItem DataItem { get; set; }

        [Parameter]
        public EventCallback<SuperSelectorDataItem> OnRemoveItem { get; set; }

        [Parameter]
        public EventCallback<SuperSelectorDataItem> OnAddItem { get; set; }

        [Parameter]
        public EventCallback OnCloseDropdown { get; set; }

        [Parameter]
        public EventCallback<bool> OnSetLock { get; set; }

        [Parameter]
        public bool Selected { get; set; } = false;

        [Parameter]
        public string CssClassOption { get; set; }

        /// <summary>
        /// In single mode both branches release the lock before closing the dropdown; an unbound
        /// EventCallback does nothing when invoked, so the parent may bind only some of them.
        /// </summary>
        private async Task HandleSelect()
        {
            if (Selected)
            {
                if (Multiple)
                {
                    // Only multi-select removes on re-click, so single mode never empties the
                    // selection from here.
                    await OnRemoveItem.InvokeAsync(DataItem);
                }
                else
                {
                    //if unmarking the single item we just closedrop and release lock, instead of removing item
                    await OnSetLock.InvokeAsync(false);
                    await OnCloseDropdown.InvokeAsync();
                }
            }
            else
            {
                // The add runs before the single-mode release and close, so the parent sees the
                // choice before the dropdown goes away.
                await OnAddItem.InvokeAsync(DataItem);

                if (!Multiple)
                {
                    await OnSetLock.InvokeAsync(false);
                    await OnCloseDropdown.InvokeAsync();
                }
            }
        }
    }
}
