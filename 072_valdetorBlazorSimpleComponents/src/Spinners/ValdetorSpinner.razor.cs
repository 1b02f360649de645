/*
 * Shows a full-screen blocking overlay with a spinning svg and a line of text. It has no state or
 * visibility flag of its own, so it covers the page for exactly as long as a parent renders it.
 */
using Microsoft.AspNetCore.Components;

namespace valdetor.Blazor.SimpleComponents.Spinners {
    public class ValdetorSpinner :
       ComponentBase {

        /// <summary>
        /// Default message, replaced whenever the parent passes SpinnerText.
        /// </summary>
        [Parameter]
        public string SpinnerText { get; set; } = "Processing, please wait...";

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
            __builder.OpenElement(0, "div");
            // tw-fixed with tw-inset-0 covers the whole viewport whatever the scroll position, and
            // tw-z-50 lifts it above lower-stacked content. pointer-events-auto makes it catch
            // clicks, so the page beneath can't be used while it shows.
            __builder.AddAttribute(1, "class", $"tw-fixed tw-inset-0 tw-bg-gray-900 tw-bg-opacity-90 tw-z-50 tw-flex tw-justify-center tw-items-center tw-pointer-events-auto");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", $"tw-flex tw-flex-col tw-items-center");
            __builder.AddMarkupContent(4, "<svg class=\"tw-w-24 tw-h-24 tw-animate-spin tw-text-gray-300\" xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\"><circle class=\"tw-opacity-50\" cx=\"12\" cy=\"12\" r=\"10\" stroke=\"currentColor\" stroke-width=\"4\"></circle>\r\n            <path class=\"tw-opacity-60\" fill=\"currentColor\" d=\"M4 12a8 8 0 018-8v4a4 4 0 00-4 4H4z\"></path></svg>\r\n        ");
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", $"tw-mt-4 tw-text-gray-200 tw-font-bold");
            // The text sits under the spinning svg because the inner column stacks its children
            // vertically.
            __builder.AddContent(7, SpinnerText);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
