/*
 * Renders the page routed at /notfound by building the render tree by hand, with no Razor markup.
 * It lays out one full-size flex row: a left SVG decoration, a centred localized message with a
 * link back to the root, and a mirrored right SVG decoration. Two static helpers emit the repeated
 * SVG pieces. Each call site passes a literal sequence number, spaced so that the consecutive
 * numbers a helper uses never collide with the next frame's number.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Studio.Shared.Layout;
using Microsoft.Extensions.Localization;

namespace valdetor.Studio.Shared.Pages
{
    [Route("/notfound")]
    public class NotFoundPage : ComponentBase
    {
        /// <summary>
        /// Read by key in BuildRenderTree; the three keys are taken through .Value, so the heading,
        /// description and link text are added as plain text content.
        /// </summary>
        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Blazor's diff matches frames across renders by sequence number, so each source position
        /// keeps a fixed literal that rises through the method. Gaps are left for the extra numbers
        /// each helper uses.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Outer row, closed by the last CloseElement in this method; its children come in
            // order: left SVG, message column, right SVG.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex tw-w-full tw-h-full tw-items-center tw-justify-between");

            // Left decoration
            OpenSvg(builder, 2, "588");
            // OpenSvg used 2 to 7, so the first path starts at 8. Each AddSecondaryPath call uses
            // three numbers (sequence to sequence+2), which is why the calls step by four and
            // leave the value in between free for raw markup, such as 15.
            AddSecondaryPath(builder, 8, "M368.485 136.961H318.888C307.044 136.961 297.448 127.36 297.448 115.522V77.5002C297.448 70.9678 300.374 65.1174 304.98 61.1872H304.986C308.725 57.9929 313.582 56.0667 318.888 56.0667H368.485V136.961Z");
            AddSecondaryPath(builder, 12, "M484.099 179.218H385.025C369.729 179.218 357.323 166.811 357.323 151.509V41.5065C357.323 26.2105 369.729 13.8038 385.025 13.8038H484.099V179.218Z");
            // Paths with a fixed fill colour go in as raw markup instead of through
            // AddSecondaryPath, so they do not take the theme's secondary colour.
            builder.AddMarkupContent(15, "<path d=\"M505.909 3.95145V189.07C505.909 191.08 504.282 192.707 502.272 192.707H487.736C485.726 192.707 484.099 191.08 484.099 189.07V3.95145C484.099 1.9415 485.726 0.314392 487.736 0.314392H502.272C504.282 0.314392 505.909 1.9415 505.909 3.95145Z\" fill=\"#151515\"></path>");
            AddSecondaryPath(builder, 16, "M505.909 71.6856V43.4924H573.333C581.115 43.4924 587.426 49.8034 587.426 57.586C587.426 65.3686 581.115 71.6796 573.333 71.6796H505.909V71.6856Z");
            AddSecondaryPath(builder, 20, "M505.909 149.523V121.33H573.333C581.115 121.33 587.426 127.641 587.426 135.424C587.426 143.206 581.115 149.517 573.333 149.517H505.909V149.523Z");
            AddSecondaryPath(builder, 24, "M484.099 179.218H385.025C369.729 179.218 357.323 166.811 357.323 151.51V41.5065C357.323 26.2105 369.729 13.8039 385.025 13.8039C393.28 132.588 484.099 143.5 484.099 143.5V179.218Z");
            AddSecondaryPath(builder, 28, "M484.1 179.223L484.1 13.8032L476.114 13.8032L476.114 179.223H484.1Z");
            AddSecondaryPath(builder, 32, "M442.225 179.218H385.025C369.729 179.218 357.323 166.811 357.323 151.509V74.2818C357.323 152.269 442.225 179.218 442.225 179.218Z");
            AddSecondaryPath(builder, 36, "M357.325 136.957V56.062H352.144V136.957H357.325Z");
            // One markup frame can hold several elements: both paths go in as a single block at
            // 39, which sits between the helper ranges 36–38 and 40–42.
            builder.AddMarkupContent(39, "<path d=\"M515.778 71.6879V43.4948H505.908V71.6879H515.778Z\" fill=\"#15172D\"></path>\r\n        <path d=\"M515.781 149.528V121.335H505.911V149.528H515.781Z\" fill=\"#15172D\"></path>");
            AddSecondaryPath(builder, 40, "M357.322 136.961H318.882C307.038 136.961 297.443 127.36 297.443 115.522V77.5002C297.443 70.9679 300.368 65.1175 304.974 61.1873H304.98C297.712 120.451 357.322 129.502 357.322 129.502V136.961Z");
            builder.AddMarkupContent(43, "<path d=\"M297.443 84.0685H-821V108.96H297.443V84.0685Z\" fill=\"#151515\"></path>");
            // Closes the svg that OpenSvg left open so the paths above would be its children;
            // without this call the message column would be nested inside the SVG.
            builder.CloseElement();

            // Message
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "tw-flex tw-flex-col tw-items-center tw-space-y-12");

            builder.OpenElement(47, "h1");
            builder.AddAttribute(48, "class", "tw-font-Poppins tw-font-bold tw-text-secondary tw-text-8xl tw-text-center");
            builder.AddContent(49, L["Error.NotFound"].Value);
            builder.CloseElement();

            builder.OpenElement(51, "p");
            builder.AddAttribute(52, "class", "tw-font-Poppins tw-font-semibold tw-text-2xl");
            builder.AddContent(53, L["Error.NotFoundDescription"].Value);
            builder.CloseElement();

            builder.OpenElement(55, "a");
            builder.AddAttribute(56, "href", "/");
            builder.AddAttribute(57, "class", "tw-font-Poppins tw-text-xl tw-underline");
            builder.AddContent(58, L["Error.BackToHome"].Value);
            builder.CloseElement();

            builder.CloseElement();

            // Right decoration
            OpenSvg(builder, 60, "554");
            // OpenSvg at 60 uses 60 to 65, so the paths restart at 66 with the same step of four.
            // The width of 554 differs from the left side's 588, so each viewBox fits its own path
            // coordinates.
            AddSecondaryPath(builder, 66, "M137.425 136.961H187.021C198.866 136.961 208.461 127.36 208.461 115.522V77.5002C208.461 70.9678 205.536 65.1174 200.93 61.1872H200.924C197.185 57.9929 192.327 56.0667 187.021 56.0667H137.425V136.961Z");
            AddSecondaryPath(builder, 70, "M21.8105 179.218H120.885C136.18 179.218 148.587 166.811 148.587 151.51V41.5065C148.587 26.2105 136.18 13.8039 120.885 13.8039H21.8105V179.218Z");
            builder.AddMarkupContent(73, "<path d=\"M0 3.95157V189.071C0 191.081 1.62715 192.708 3.6371 192.708H18.1734C20.1833 192.708 21.8104 191.081 21.8104 189.071V3.95157C21.8104 1.94162 20.1833 0.314514 18.1734 0.314514H3.6371C1.62715 0.314514 0 1.94162 0 3.95157Z\" fill=\"#151515\"></path>");
            AddSecondaryPath(builder, 74, "M21.8105 179.218H120.885C136.18 179.218 148.587 166.811 148.587 151.51V41.5065C148.587 26.2105 136.18 13.8039 120.885 13.8039C112.629 132.588 21.8105 143.5 21.8105 143.5V179.218Z");
            AddSecondaryPath(builder, 78, "M29.801 179.22L29.801 13.8001L21.8151 13.8001L21.8151 179.22H29.801Z");
            AddSecondaryPath(builder, 82, "M63.6846 179.218H120.885C136.181 179.218 148.587 166.811 148.587 151.509V74.2818C148.587 152.269 63.6846 179.218 63.6846 179.218Z");
            AddSecondaryPath(builder, 86, "M153.762 136.958L153.762 56.0639H148.582L148.582 136.958H153.762Z");
            AddSecondaryPath(builder, 90, "M148.587 136.961H187.027C198.872 136.961 208.467 127.36 208.467 115.522V77.5002C208.467 70.9679 205.542 65.1175 200.936 61.1873H200.93C208.198 120.451 148.587 129.502 148.587 129.502V136.961Z");
            builder.AddMarkupContent(93, "<path d=\"M1351.21 86.6288H208.467V111.52H1351.21V86.6288Z\" fill=\"#151515\"></path>");
            builder.CloseElement();

            // Closes the outer row; every Open above has a matching Close, which the builder needs
            // to produce a well-formed tree.
            builder.CloseElement();
        }

        /// <summary>
        /// Opens an svg and leaves it open for the caller to fill and close, using numbers sequence
        /// through sequence+5. Width serves both as the width attribute and in the viewBox: with
        /// "588" the viewBox is "0 0 588 193", so one user unit maps to one pixel. Height is fixed
        /// at 193 for both decorations.
        /// </summary>
        private static void OpenSvg(RenderTreeBuilder builder, int sequence, string width)
        {
            builder.OpenElement(sequence, "svg");
            builder.AddAttribute(sequence + 1, "width", width);
            builder.AddAttribute(sequence + 2, "height", "193");
            builder.AddAttribute(sequence + 3, "viewBox", $"0 0 {width} 193");
            builder.AddAttribute(sequence + 4, "fill", "none");
            builder.AddAttribute(sequence + 5, "xmlns", "http://www.w3.org/2000/svg");
        }

        /// <summary>
        /// Adds one complete path element whose fill is looked up as the theme colour named
        /// secondary on every render. It uses sequence, sequence+1 and sequence+2, so callers must
        /// leave at least three numbers free before the next frame.
        /// </summary>
        private static void AddSecondaryPath(RenderTreeBuilder builder, int sequence, string pathData)
        {
            builder.OpenElement(sequence, "path");
            builder.AddAttribute(sequence + 1, "d", pathData);
            builder.AddAttribute(sequence + 2, "fill", ApplicationTheme.GetHexColorFromName("secondary"));
            builder.CloseElement();
        }
    }
}
