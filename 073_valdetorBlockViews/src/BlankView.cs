using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.BlockViews
{
    /// <summary>
    /// The view given for a block whose mapper has no mini view: it takes the view parameters and
    /// shows an empty area in the block's place.
    /// </summary>
    public class BlankView : ValdetorViewBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-h-full");
            builder.CloseElement();
        }
    }
}
