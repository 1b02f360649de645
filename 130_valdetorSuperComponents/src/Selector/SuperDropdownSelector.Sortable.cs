using System.Linq;
using System.Threading.Tasks;
using valdetor.Shared.Services.Sortable;

namespace valdetor.Super.Components.Selector
{
    public partial class SuperDropdownSelector
    {
        /// <summary>
        /// Called by SuperDragInterop after the drag-sort script moved a selected item: the item at
        /// OldIndex moves to NewIndex. Indexes outside the selection, or an unmoved item, change
        /// nothing.
        /// </summary>
        public async Task GetOrderedItems(SortableJSEvent data)
        {
            if (data == null || data.OldIndex == data.NewIndex
                || data.OldIndex < 0 || data.OldIndex >= SelectedItems.Count
                || data.NewIndex < 0 || data.NewIndex >= SelectedItems.Count)
            {
                return;
            }
            var selection = SelectedItems.ToList();
            var item = selection[data.OldIndex];
            selection.RemoveAt(data.OldIndex);
            selection.Insert(data.NewIndex, item);
            await SetSelection(selection);
            await InvokeAsync(StateHasChanged);
        }
    }
}
