/*
 * Wraps a block dropdown: the caller supplies the list, the current selection, a label and flags,
 * and each new selection is passed back through two callbacks in a fixed order.
 */
using valdetor.Engine.Blocks;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace valdetor.Studio.Blazor.SimpleComponents.Dropdown.Block
{
    public partial class ValdetorDropdownBlockSingle
    {
        [Microsoft.AspNetCore.Components.Parameter] public List<BaseBlock> Items { get; set; }

        [Microsoft.AspNetCore.Components.Parameter] public BaseBlock SelectedItem { get; set; }

        [Microsoft.AspNetCore.Components.Parameter] public string LabelText { get; set; }

        [Microsoft.AspNetCore.Components.Parameter] public Microsoft.AspNetCore.Components.EventCallback<BaseBlock> SelectedItemChanged { get; set; }

        [Microsoft.AspNetCore.Components.Parameter] public Microsoft.AspNetCore.Components.EventCallback<BaseBlock> OnSelectedItemChanged { get; set; }

        [Microsoft.AspNetCore.Components.Parameter] public Microsoft.AspNetCore.Components.EventCallback<Exception> OnException { get; set; }

        [Microsoft.AspNetCore.Components.Parameter] public bool AllowNulls { get; set; }

        private async Task HandleOnSelectionChanged(BaseBlock value)
        {
            // SelectedItemChanged, the bind partner of SelectedItem, fires first and
            // OnSelectedItemChanged second, both with the same value; an unassigned EventCallback
            // does nothing when invoked.
            await this.SelectedItemChanged.InvokeAsync(value);
            await this.OnSelectedItemChanged.InvokeAsync(value);
        }
    }
}
