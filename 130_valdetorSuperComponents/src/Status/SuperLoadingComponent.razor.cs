/*
 * Shows a spinning loading icon, either inline with optional text or as a dimmed overlay filling
 * its nearest positioned container. OnParametersSet fills in Size, Color and, when there is text,
 * TextColor. BuildRenderTree turns those values into utility class names by joining them onto
 * "tw-" prefixes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.Super.Components.Status
{
    public class SuperLoadingComponent : ComponentBase
    {
        [Parameter] public string Color { get; set; }

        [Parameter] public string LoadingClass { get; set; } = "valdetorLoading";

        [Parameter] public int? Size { get; set; }

        [Parameter] public string TextColor { get; set; }

        [Parameter] public string Text { get; set; }

        [Parameter] public bool FullScreen { get; set; }

        protected override void OnParametersSet()
        {
            // Defaults are applied on every parameter set, so a null passed later falls back
            // again. With no parameters, the icon classes end in "tw-h-5 tw-w-5 tw-text-primary".
            if (Size == null)
                Size = 5;
            if (Color == null)
                Color = "primary";
            // TextColor gets a default only when there is text to colour.
            if (!string.IsNullOrEmpty(Text) && TextColor == null)
                TextColor = "primary";
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // The overlay sets a very large z-index so it stacks above the other content. Its
            // spinner is styled white, and the text span is rendered even when Text is empty.
            if (FullScreen) {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", $"tw-absolute tw-top-0 tw-left-0 tw-h-full tw-w-full tw-bg-black tw-bg-opacity-70 {LoadingClass}");
                __builder.AddAttribute(2, "style", "z-index: 2147482647;");
                __builder.OpenElement(3, "div");
                __builder.AddAttribute(4, "class", "tw-flex tw-flex-col tw-justify-center tw-items-center tw-text-center tw-min-h-full");
                __builder.AddMarkupContent(5, "<svg class=\"tw-animate-spin tw--ml-1 tw-mr-3 tw-h-5 tw-w-5 tw-text-white\" xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\"><circle class=\"tw-opacity-25\" cx=\"12\" cy=\"12\" r=\"10\" stroke=\"currentColor\" stroke-width=\"4\"></circle>\r\n                <path class=\"tw-opacity-75\" fill=\"currentColor\" d=\"M4 12a8 8 0 018-8V0C5.373 0 0 5.373 0 12h4zm2 5.291A7.962 7.962 0 014 12H0c0 3.042 1.135 5.824 3 7.938l3-2.647z\"></path></svg>\r\n            ");
                __builder.OpenElement(6, "span");
                __builder.AddAttribute(7, "class", "tw-text-white tw-font-Poppins tw-font-medium");
                __builder.AddContent(8, Text);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            } else {
                __builder.OpenElement(9, "svg");
                // With LoadingClass "valdetorLoading", Size 8, Color "red" and some text, this
                // gives "valdetorLoading tw-animate-spin tw-mr-3 tw-h-8 tw-w-8 tw-text-red". The
                // margin is added only when text follows the icon.
                __builder.AddAttribute(10, "class", LoadingClass + " tw-animate-spin " + (string.IsNullOrEmpty(Text) ? "" : "tw-mr-3") + " tw-h-" + (Size.ToString() + (" tw-w-" + (Size.ToString() + (" tw-text-" + Color)))));
                __builder.AddAttribute(11, "xmlns", "http://www.w3.org/2000/svg");
                __builder.AddAttribute(12, "fill", "none");
                __builder.AddAttribute(13, "viewBox", "0 0 24 24");
                __builder.AddMarkupContent(14, "<circle class=\"tw-opacity-25\" cx=\"12\" cy=\"12\" r=\"10\" stroke=\"currentColor\" stroke-width=\"4\"></circle>\r\n        <path class=\"tw-opacity-75\" fill=\"currentColor\" d=\"M4 12a8 8 0 018-8V0C5.373 0 0 5.373 0 12h4zm2 5.291A7.962 7.962 0 014 12H0c0 3.042 1.135 5.824 3 7.938l3-2.647z\"></path>");
                __builder.CloseElement();
                if (!string.IsNullOrEmpty(Text)) {
                    // Inline text goes in a paragraph coloured by TextColor, for example
                    // "tw-text-primary tw-font-Poppins tw-font-medium".
                    __builder.OpenElement(15, "p");
                    __builder.AddAttribute(16, "class", "tw-text-" + (TextColor + " tw-font-Poppins tw-font-medium"));
                    __builder.AddContent(17, Text);
                    __builder.CloseElement();
                }
            }
        }
    }
}
