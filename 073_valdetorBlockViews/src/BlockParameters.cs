using System.Collections;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Studio.Types;

namespace valdetor.BlockViews
{
    /// <summary>
    /// Lists a block's parameters (name and value, as its editor gives them) under the block's header;
    /// MiniMode puts them on one line. Nothing is shown when the parameters are hidden or absent.
    /// </summary>
    public class BlockParameters : ComponentBase
    {
        [Parameter] public Dictionary<string, object?>? DisplayBlockParameters { get; set; }
        [Parameter] public EBlockType? BlockType { get; set; }
        [Parameter] public EBlockType? OperatorBlockType { get; set; }
        [Parameter] public bool MiniMode { get; set; }
        [Parameter] public bool HideParameters { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (HideParameters || DisplayBlockParameters == null) return;
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", MiniMode ? "tw-flex tw-space-x-2 tw-truncate tw-text-xs" : "tw-flex tw-flex-wrap tw-gap-2 tw-text-sm");
            foreach (var parameter in DisplayBlockParameters)
            {
                builder.OpenElement(2, "span");
                builder.OpenElement(3, "span");
                builder.AddAttribute(4, "class", "tw-font-semibold");
                builder.AddContent(5, parameter.Key + ": ");
                builder.CloseElement();
                builder.AddContent(6, parameter.Value is IEnumerable values and not string ? string.Join(", ", values.Cast<object?>()) : parameter.Value?.ToString());
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
