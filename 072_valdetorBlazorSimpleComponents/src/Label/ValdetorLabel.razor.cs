/*
 * Holds two small display components: ValdetorLabel, which the input components render next to
 * their fields, and ValdetorValidationLabel, which shows a single line of red text.
 */
using Microsoft.AspNetCore.Components;

namespace valdetor.Blazor.SimpleComponents.Label {
    public class ValdetorLabel :
        ComponentBase {
        [Parameter]
        public string Id { get; set; }

        [Parameter]
        public string LabelText { get; set; }

        [Parameter]
        public RenderFragment LabelContent { get; set; } = null;

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "tw-flex tw-w-full tw-items-center tw-justify-between");
            __builder.OpenElement(2, "div");
            // The id is "label_" plus the given Id, so a label for "ValdetorSimpleInputDate-…"
            // becomes "label_ValdetorSimpleInputDate-…" and doesn't repeat the id the input itself
            // carries.
            __builder.AddAttribute(3, "id", "label_" + Id);
            __builder.AddContent(4, LabelText);
            __builder.CloseElement();
            // Optional extra content renders after the text, and justify-between pushes it to the
            // far right of the row.
            if (LabelContent != null) {
                __builder.AddContent(5, LabelContent);
            }

            __builder.CloseElement();
        }
    }

    public class ValdetorValidationLabel :
        ComponentBase {
        [Parameter]
        public string Text { get; set; }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "tw-font-Poppins tw-text-sm tw-font-medium tw-text-red-600");
            // Text is rendered as given; a null or empty Text still produces the styled, empty
            // div.
            __builder.AddContent(2, Text);
            __builder.CloseElement();
        }
    }
}
