/*
 * Drives one row of the selector's reorder list. After its first render the row registers with the
 * cascading SuperDropdownSelector and takes its 1-based position from that selector's
 * UISelectItems. Refresh recomputes the position later, and disables the row when fewer than two
 * rows exist. Drag, drop, remove and move-to-top or bottom actions are forwarded to the parent as
 * callbacks carrying this row, while drag enter and leave only toggle IsDragOver.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Super.Components.Selector
{
    public partial class SuperSelectorReorderItem : ComponentBase
    {
        [CascadingParameter]
        public SuperDropdownSelector Selector { get; set; }

        [Parameter]
        public SuperSelectorDataItem DataItem { get; set; }

        [Parameter]
        public EventCallback<SuperSelectorReorderItem> OnDragStart { get; set; }

        [Parameter]
        public EventCallback<SuperSelectorReorderItem> OnDragEnd { get; set; }

        [Parameter]
        public EventCallback<SuperSelectorReorderItem> OnDragDropped { get; set; }

        [Parameter]
        public EventCallback<SuperSelectorReorderItem> OnRemoveItem { get; set; }

        [Parameter]
        public EventCallback<SuperSelectorReorderItem> OnMoveItemToTop { get; set; }

        [Parameter]
        public EventCallback<SuperSelectorReorderItem> OnMoveItemToBottom { get; set; }

        /// <summary>
        /// Set by drag enter and cleared by drag leave; dropping does not reset it here.
        /// </summary>
        public bool IsDragOver { get; set; } = false;

        /// <summary>
        /// 1-based position shown to the user, for example list index 2 gives 3; null when there is
        /// no selector.
        /// </summary>
        public int? StepCount { get; private set; }
        public bool Disable { get; private set; }

        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                // Registration must come first, or IndexOf would return -1 and StepCount would
                // become 0.
                Selector?.AddSuperSelectorDataUIItem(this);
                StepCount = Selector?.UISelectItems.IndexOf(this);
                if (StepCount.HasValue)
                    StepCount += 1;
                // Changes made in OnAfterRender do not re-render on their own, so the new step
                // number needs an explicit render.
                StateHasChanged();
            }
        }

        private async Task HandleDragStart()
        {
            await OnDragStart.InvokeAsync(this);
        }

        private async Task HandleDragEnd()
        {
            await OnDragEnd.InvokeAsync(this);
        }

        private async Task HandleRemoveItem()
        {
            await OnRemoveItem.InvokeAsync(this);
        }

        private async Task HandleMoveBottom()
        {
            await OnMoveItemToBottom.InvokeAsync(this);
        }

        private async Task HandleMoveTop()
        {
            await OnMoveItemToTop.InvokeAsync(this);
        }

        private async Task HandleDrop()
        {
            await OnDragDropped.InvokeAsync(this);
        }

        private void HandleDragEnter()
        {
            IsDragOver = true;
            Console.WriteLine("Drag Enter " + DataItem.DisplayText);
        }

        private void HandleDragLeave()
        {
            IsDragOver = false;
             Console.WriteLine("Drag Leave " + DataItem.DisplayText);
        }

        internal void Refresh()
        {
            StepCount = Selector?.UISelectItems.IndexOf(this);
            if (StepCount.HasValue)
                StepCount += 1;

            // With a single row the number is hidden and the row disabled; a null list compares as
            // false and keeps the row enabled.
            if (Selector.UISelectItems?.Count < 2)
            {
                StepCount = null;
                Disable= true;
            }
            else
            {
                Disable = false;
            }

            StateHasChanged();
        }
    }
}
