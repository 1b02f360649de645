/*
 * Renders the app-not-found page as a render tree built in code: one flex row holding a left SVG
 * decoration, a centered localized heading and description, and a mirrored right SVG decoration.
 * BuildRenderTree drives everything. It calls OpenSvg to start each SVG and AddSecondaryPath for
 * each theme-colored path, and writes fixed-color paths and whitespace as raw markup. Each helper
 * takes a base sequence number and uses fixed offsets from it, so callers space their calls ten
 * apart to keep every sequence number unique and increasing.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Pages.ValdetorApps
{
    /// <summary>
    /// Routable at /appnotfound; no parameters are read, so the output depends only on the
    /// localized strings and the theme color.
    /// </summary>
    [Route("/appnotfound")]
    public class AppNotFoundPage : ComponentBase
    {
        /// <summary>
        /// Set by dependency injection before rendering; BuildRenderTree reads both message strings
        /// through it.
        /// </summary>
        [Inject]
        private IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Sequence numbers are literals grouped in blocks of ten per drawn piece, such as 20 for a
        /// path and 24 for the whitespace after it; the diff matches frames by these numbers, so
        /// they must stay unique and increasing when pieces are added or moved.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // justify-between places the left SVG, the message and the right SVG at the start,
            // center and end of the full-size row.
            builder.AddAttribute(1, "class", "tw-flex tw-flex tw-w-full tw-h-full tw-items-center tw-justify-between");

            // Left decoration
            OpenSvg(builder, 2, "588", "193");
            // OpenSvg above used sequences 2 to 7, so the first path starts at 10; each themed
            // path uses base, base+1 and base+2, which leaves base+4 free for the whitespace
            // markup after it.
            AddSecondaryPath(builder, 10, "M368.485 136.961H318.888C307.044 136.961 297.448 127.36 297.448 115.522V77.5002C297.448 70.9678 300.374 65.1174 304.98 61.1872H304.986C308.725 57.9929 313.582 56.0667 318.888 56.0667H368.485V136.961Z");
            builder.AddMarkupContent(14, "\r\n        ");
            AddSecondaryPath(builder, 20, "M484.099 179.218H385.025C369.729 179.218 357.323 166.811 357.323 151.509V41.5065C357.323 26.2105 369.729 13.8038 385.025 13.8038H484.099V179.218Z");
            // Fixed-color paths go in as raw markup rather than through AddSecondaryPath, so they
            // ignore the theme; AddMarkupContent inserts the string as a single unescaped frame.
            builder.AddMarkupContent(24, "\r\n        <path d=\"M505.909 3.95145V189.07C505.909 191.08 504.282 192.707 502.272 192.707H487.736C485.726 192.707 484.099 191.08 484.099 189.07V3.95145C484.099 1.9415 485.726 0.314392 487.736 0.314392H502.272C504.282 0.314392 505.909 1.9415 505.909 3.95145Z\" fill=\"#151515\"></path>\r\n        ");
            AddSecondaryPath(builder, 30, "M505.909 71.6856V43.4924H573.333C581.115 43.4924 587.426 49.8034 587.426 57.586C587.426 65.3686 581.115 71.6796 573.333 71.6796H505.909V71.6856Z");
            builder.AddMarkupContent(34, "\r\n        ");
            AddSecondaryPath(builder, 40, "M505.909 149.523V121.33H573.333C581.115 121.33 587.426 127.641 587.426 135.424C587.426 143.206 581.115 149.517 573.333 149.517H505.909V149.523Z");
            builder.AddMarkupContent(44, "\r\n        ");
            AddSecondaryPath(builder, 50, "M484.099 179.218H385.025C369.729 179.218 357.323 166.811 357.323 151.51V41.5065C357.323 26.2105 369.729 13.8039 385.025 13.8039C393.28 132.588 484.099 143.5 484.099 143.5V179.218Z");
            builder.AddMarkupContent(54, "\r\n        ");
            AddSecondaryPath(builder, 60, "M484.1 179.223L484.1 13.8032L476.114 13.8032L476.114 179.223H484.1Z");
            builder.AddMarkupContent(64, "\r\n        ");
            AddSecondaryPath(builder, 70, "M442.225 179.218H385.025C369.729 179.218 357.323 166.811 357.323 151.509V74.2818C357.323 152.269 442.225 179.218 442.225 179.218Z");
            builder.AddMarkupContent(74, "\r\n        ");
            AddSecondaryPath(builder, 80, "M357.325 136.957V56.062H352.144V136.957H357.325Z");
            builder.AddMarkupContent(84, "\r\n        <path d=\"M515.778 71.6879V43.4948H505.908V71.6879H515.778Z\" fill=\"#15172D\"></path>\r\n        <path d=\"M515.781 149.528V121.335H505.911V149.528H515.781Z\" fill=\"#15172D\"></path>\r\n        ");
            AddSecondaryPath(builder, 90, "M357.322 136.961H318.882C307.038 136.961 297.443 127.36 297.443 115.522V77.5002C297.443 70.9679 300.368 65.1175 304.974 61.1873H304.98C297.712 120.451 357.322 129.502 357.322 129.502V136.961Z");
            builder.AddMarkupContent(94, "\r\n        <path d=\"M297.443 84.0685H-821V108.96H297.443V84.0685Z\" fill=\"#151515\"></path>");
            // Closes the svg that OpenSvg left open, so the paths added in between become its
            // children.
            builder.CloseElement();
            builder.AddMarkupContent(95, "\r\n    ");

            // Message
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "tw-flex tw-flex-col tw-items-center tw-space-y-12");
            builder.OpenElement(102, "h1");
            builder.AddAttribute(103, "class", "tw-font-Poppins tw-font-bold tw-text-secondary tw-text-8xl tw-text-center");
            // AddContent adds the localized string as text, so any markup characters in the
            // resource are shown literally, not parsed.
            builder.AddContent(104, L["App.Oops"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(105, "\r\n        ");
            builder.OpenElement(106, "p");
            builder.AddAttribute(107, "class", "tw-font-Poppins tw-font-semibold tw-text-2xl");
            builder.AddContent(108, L["App.AppNotFoundDescription"].Value);
            builder.CloseElement();
            // The first close ends the paragraph, the second ends the column div opened at
            // sequence 100.
            builder.CloseElement();
            builder.AddMarkupContent(109, "\r\n    ");

            // Right decoration
            OpenSvg(builder, 110, "554", "193");
            AddSecondaryPath(builder, 120, "M137.425 136.961H187.021C198.866 136.961 208.461 127.36 208.461 115.522V77.5002C208.461 70.9678 205.536 65.1174 200.93 61.1872H200.924C197.185 57.9929 192.327 56.0667 187.021 56.0667H137.425V136.961Z");
            builder.AddMarkupContent(124, "\r\n        ");
            AddSecondaryPath(builder, 130, "M21.8105 179.218H120.885C136.18 179.218 148.587 166.811 148.587 151.51V41.5065C148.587 26.2105 136.18 13.8039 120.885 13.8039H21.8105V179.218Z");
            builder.AddMarkupContent(134, "\r\n        <path d=\"M0 3.95157V189.071C0 191.081 1.62715 192.708 3.6371 192.708H18.1734C20.1833 192.708 21.8104 191.081 21.8104 189.071V3.95157C21.8104 1.94162 20.1833 0.314514 18.1734 0.314514H3.6371C1.62715 0.314514 0 1.94162 0 3.95157Z\" fill=\"#151515\"></path>\r\n        ");
            AddSecondaryPath(builder, 140, "M21.8105 179.218H120.885C136.18 179.218 148.587 166.811 148.587 151.51V41.5065C148.587 26.2105 136.18 13.8039 120.885 13.8039C112.629 132.588 21.8105 143.5 21.8105 143.5V179.218Z");
            builder.AddMarkupContent(144, "\r\n        ");
            AddSecondaryPath(builder, 150, "M29.801 179.22L29.801 13.8001L21.8151 13.8001L21.8151 179.22H29.801Z");
            builder.AddMarkupContent(154, "\r\n        ");
            AddSecondaryPath(builder, 160, "M63.6846 179.218H120.885C136.181 179.218 148.587 166.811 148.587 151.509V74.2818C148.587 152.269 63.6846 179.218 63.6846 179.218Z");
            builder.AddMarkupContent(164, "\r\n        ");
            AddSecondaryPath(builder, 170, "M153.762 136.958L153.762 56.0639H148.582L148.582 136.958H153.762Z");
            builder.AddMarkupContent(174, "\r\n        ");
            AddSecondaryPath(builder, 180, "M148.587 136.961H187.027C198.872 136.961 208.467 127.36 208.467 115.522V77.5002C208.467 70.9679 205.542 65.1175 200.936 61.1873H200.93C208.198 120.451 148.587 129.502 148.587 129.502V136.961Z");
            builder.AddMarkupContent(184, "\r\n        <path d=\"M1351.21 86.6288H208.467V111.52H1351.21V86.6288Z\" fill=\"#151515\"></path>");
            builder.CloseElement();

            // Ends the outer row div from sequence 0; each OpenElement above must be matched by
            // exactly one close before this.
            builder.CloseElement();
        }

        /// <summary>
        /// Opens an svg and sets five attributes at sequence through sequence+5 without closing it,
        /// so the caller must call CloseElement after adding children. The viewBox reuses width and
        /// height: width 554 and height 193 give "0 0 554 193", so one unit maps to one pixel.
        /// </summary>
        private static void OpenSvg(RenderTreeBuilder builder, int sequence, string width, string height)
        {
            builder.OpenElement(sequence, "svg");
            builder.AddAttribute(sequence + 1, "width", width);
            builder.AddAttribute(sequence + 2, "height", height);
            builder.AddAttribute(sequence + 3, "viewBox", "0 0 " + width + " " + height);
            builder.AddAttribute(sequence + 4, "fill", "none");
            builder.AddAttribute(sequence + 5, "xmlns", "http://www.w3.org/2000/svg");
        }

        private static void AddSecondaryPath(RenderTreeBuilder builder, int sequence, string pathData)
        {
            builder.OpenElement(sequence, "path");
            builder.AddAttribute(sequence + 1, "d", pathData);
            // The fill is looked up from the theme manager's "secondary" entry each time a path is
            // emitted, so every render uses the value current at that moment.
            builder.AddAttribute(sequence + 2, "fill", valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetHexColorFromName("secondary"));
            builder.CloseElement();
        }
    }
}
