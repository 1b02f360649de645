/*
 * Renders one hex cell and works out once, at initialization, whether its wrapped item is
 * triggered.
 */
using Microsoft.AspNetCore.Components;
using System.Linq.Expressions;

namespace valdetor.BlockViews.CommonViews.HexComponent
{
    public partial class HexGridItem<TItem> : ComponentBase
    {
        [Parameter]
        public string Width { get; set; } = string.Empty;

        [Parameter]
        public Expression<Func<TItem, string>>? ColorProperty { get; set; }

        [Parameter]
        public Expression<TItem>? ChildContent { get; set; }

        [Parameter]
        public HexComponentData<TItem>? Item { get; set; }

        public bool IsTriggered { get; private set; }

        protected override void OnInitialized()
        {
            if (Item != null)
            {
                // IsTriggered stays false when Item is null, and it is not worked out again if
                // Item changes later.
                IsTriggered = Item.IsTriggered();
            }
        }
    }
}
