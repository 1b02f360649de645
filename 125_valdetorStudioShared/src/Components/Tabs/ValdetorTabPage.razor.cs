using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;

namespace valdetor.Studio.Shared.Components.Tabs
{
    /// <summary>
    /// One page of an ValdetorTab. It registers with the cascaded parent and renders its content
    /// only while it is the parent's active page.
    /// </summary>
    public class ValdetorTabPage : ComponentBase
    {
        [CascadingParameter]
        private ValdetorTab? Parent { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; } = default!;

        [Parameter]
        public string TabTitle { get; set; } = default!;

        [Parameter]
        public string Name { get; set; } = default!;

        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? AllOtherAttributes { get; set; }

        protected override void OnInitialized()
        {
            // Outside an ValdetorTab there is no cascaded parent, so this fails at initialization
            // instead of failing later inside rendering.
            if (Parent is null)
            {
                throw new System.ArgumentNullException(nameof(Parent), "ValdetorTabPage must exist within a ValdetorTab");
            }

            base.OnInitialized();

            Parent.AddPage(this);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // OnInitialized has already guaranteed that Parent is non-null.
            if (Parent!.ActivePage == this)
            {
                // A wrapper div is emitted only when extra attributes are given. Otherwise the
                // content renders with no element of its own.
                if (AllOtherAttributes != null)
                {
                    builder.OpenElement(0, "div");
                    builder.AddMultipleAttributes(1, AllOtherAttributes);
                    builder.AddContent(2, ChildContent);
                    builder.CloseElement();
                    return;
                }

                builder.AddContent(3, ChildContent);
            }
        }
    }
}
