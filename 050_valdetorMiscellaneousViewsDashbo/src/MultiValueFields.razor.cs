/*
 * Renders the strings in SelectedColumns as a "Selected Columns" heading followed by a horizontal
 * flex row of rounded chips, one per string, in list order; an empty list renders nothing at all.
 */
#pragma warning disable 1591

namespace valdetor.MiscellaneousViews.Dashboard
{
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    public partial class MultiValueFields : ComponentBase
    {
        [Parameter]
        public List<string> SelectedColumns { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Any() needs SelectedColumns to be set; an empty list skips both the heading and the
            // chip row.
            if (this.SelectedColumns.Any())
            {
                __builder.AddMarkupContent(0, "<p class=\"tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary tw-mb-4\">Selected Columns</p>\r\n    ");
                __builder.OpenElement(1, "div");
                __builder.AddAttribute(2, "class", "tw-flex tw-text-xs tw-font-Poppins tw-font-medium tw-text-white tw-space-x-4");
                // For ["A","B"] this emits two primary-coloured divs inside the flex row, spaced
                // by tw-space-x-4, each reusing sequence numbers 3 to 5.
                foreach (var column in this.SelectedColumns)
                {
                    __builder.OpenElement(3, "div");
                    __builder.AddAttribute(4, "class", "tw-rounded-lg tw-p-2 tw-bg-primary");
                    __builder.AddContent(5, column);
                    __builder.CloseElement();
                }

                __builder.CloseElement();
            }
        }
    }
}
#pragma warning restore 1591
