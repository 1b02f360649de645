/*
 * Shows one selected item as a chip in the selector; removing it only passes the item to the
 * parent through OnRemoveItem and leaves the removal to that handler.
 */
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;

namespace valdetor.Super.Components.Selector
{
    public partial class SuperSelectorChip : ComponentBase
    {
        [Parameter]
        public SuperSelectorDataItem DataItem { get; set; }

        [Parameter]
        public EventCallback<SuperSelectorDataItem> OnRemoveItem { get; set; }

        [Parameter]
        public bool Multiple { get; set; }


        [Parameter]
        public string CssClass { get; set; }

        public async Task RemoveItem()
        {
            // With no handler bound, the default EventCallback completes without calling anything,
            // so the chip stays as it is.
            await OnRemoveItem.InvokeAsync(DataItem);
        }

    }
}
