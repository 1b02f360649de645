/*
 * Shows a full-screen waiting view with a localized heading and a spinning SVG icon. It is
 * reachable at /WaitForImpersonation only for users who satisfy the LoggedInPolicy authorization
 * policy. It has no parameters, state or lifecycle overrides, so it renders the same tree on every
 * pass, and nothing in it navigates away.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Pages {
    [Authorize(Policy = "LoggedInPolicy")]
    [Route("/WaitForImpersonation")]
    public class WaitForImpersonationToLoad : ComponentBase {

        /// <summary>
        /// Complete spinner markup inserted verbatim. Its color comes from the text-primary class
        /// through fill-current, and its rotation comes from the animate-spin class rather than
        /// from the SVG itself.
        /// </summary>
        private const string SpinnerMarkup =
            "<div class=\"tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-4\">" +
            "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-fill-current tw-text-primary tw-h-12 tw-w-12 tw-animate-spin\" viewBox=\"0 0 24 24\">" +
            "<path d=\"M13.75 22c0 .966-.783 1.75-1.75 1.75s-1.75-.784-1.75-1.75.783-1.75 1.75-1.75 1.75.784 1.75 1.75zm-1.75-22c-1.104 0-2 .896-2 2s.896 2 2 2 2-.896 2-2-.896-2-2-2zm10 10.75c.689 0 1.249.561 1.249 1.25 0 .69-.56 1.25-1.249 1.25-.69 0-1.249-.559-1.249-1.25 0-.689.559-1.25 1.249-1.25zm-22 1.25c0 1.105.896 2 2 2s2-.895 2-2c0-1.104-.896-2-2-2s-2 .896-2 2zm19-8c.551 0 1 .449 1 1 0 .553-.449 1.002-1 1-.551 0-1-.447-1-.998 0-.553.449-1.002 1-1.002zm0 13.5c.828 0 1.5.672 1.5 1.5s-.672 1.501-1.502 1.5c-.826 0-1.498-.671-1.498-1.499 0-.829.672-1.501 1.5-1.501zm-14-14.5c1.104 0 2 .896 2 2s-.896 2-2.001 2c-1.103 0-1.999-.895-1.999-2s.896-2 2-2zm0 14c1.104 0 2 .896 2 2s-.896 2-2.001 2c-1.103 0-1.999-.895-1.999-2s.896-2 2-2z\"></path>" +
            "</svg></div>";

        [Inject]
        private IStringLocalizer<SharedResources> L { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-screen tw-w-screen tw-flex tw-flex-col tw-space-y-4 tw-items-center tw-justify-center tw-font-Poppins");

            builder.OpenElement(2, "h1");
            builder.AddAttribute(3, "class", "tw-text-5xl tw-font-black tw-text-secondary");
            // The heading text is looked up by key on each render and encoded as plain text.
            builder.AddContent(4, L["Common.ImpersonationLoading"].Value);
            builder.CloseElement();

            builder.AddMarkupContent(5, "\r\n    ");
            // Inserted after the heading and before the outer div closes, so the spinner stacks
            // below the text in the centered column.
            builder.AddMarkupContent(6, SpinnerMarkup);
            builder.CloseElement();
        }
    }
}
