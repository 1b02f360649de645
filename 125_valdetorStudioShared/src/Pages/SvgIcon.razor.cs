/*
 * Renders one img element. Its src comes from Source, and its width and height are the integer
 * parameters written with a px suffix. For example, Width 24 becomes "24px".
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.Studio.Shared.Pages
{
    public class SvgIcon : ComponentBase
    {
        #region Properties

        [Parameter]
        public string Source { get; set; }

        [Parameter]
        public int Width { get; set; }

        [Parameter]
        public int Height { get; set; }

        #endregion Properties

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "img");
            builder.AddAttribute(1, "src", Source);
            // An unset Width stays 0 and renders as "0px". The same holds for Height on the next
            // line.
            builder.AddAttribute(2, "width", $"{Width}px");
            builder.AddAttribute(3, "height", $"{Height}px");
            builder.CloseElement();
        }
    }
}
