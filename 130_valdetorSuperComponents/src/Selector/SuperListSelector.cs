using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Super.Components.Selector
{
    /// <summary>
    /// An open list of items to pick from. In single mode a click selects that item alone; in
    /// multiple mode a click adds or removes it. Every change reports the whole selection
    /// through OnSubmit. A null item is listed, as "(Blank)", only when AllowNulls is set.
    /// </summary>
    public class SuperListSelector : ComponentBase
    {
        [Parameter]
        public IEnumerable<object> Items { get; set; }

        [Parameter]
        public IEnumerable<object> SelectedItems { get; set; }

        [Parameter]
        public Func<object, string?> DisplayNameSelector { get; set; }

        [Parameter]
        public bool MultipleSelectionMode { get; set; }

        [Parameter]
        public bool AllowNulls { get; set; }

        [Parameter]
        public EventCallback<IEnumerable<object>?> OnSubmit { get; set; }

        private List<object> Selection { get; set; } = new List<object>();

        protected override void OnParametersSet()
        {
            Selection = SelectedItems?.ToList() ?? new List<object>();
        }

        private async Task HandleSelect(object item)
        {
            if (!MultipleSelectionMode)
            {
                Selection = new List<object> { item };
            }
            else if (!Selection.Remove(item))
            {
                Selection.Add(item);
            }

            await OnSubmit.InvokeAsync(Selection.ToList());
        }

        private string GetDisplayName(object item)
        {
            if (item == null)
                return "(Blank)";
            return DisplayNameSelector != null ? DisplayNameSelector(item) : item.ToString();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-flex tw-flex-col tw-overflow-auto tw-divide-y tw-divide-containerwrapper");
            foreach (var item in (Items ?? Enumerable.Empty<object>()).Where(x => x != null || AllowNulls))
            {
                var selected = Selection.Contains(item);
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "tw-w-full tw-p-2 tw-cursor-pointer hover:tw-bg-containerwrapper-alternate tw-text-bodytext" + (selected ? " tw-font-semibold tw-bg-containerwrapper-alternate" : string.Empty));
                builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleSelect(item)));
                if (MultipleSelectionMode)
                {
                    builder.OpenElement(5, "i");
                    builder.AddAttribute(6, "class", (selected ? "fas fa-check-square" : "far fa-square") + " tw-mr-2");
                    builder.CloseElement();
                }
                builder.AddContent(7, GetDisplayName(item));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
