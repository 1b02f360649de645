/*
 * A placeholder panel for an unreleased feature, driven only by its four parameters and holding no
 * state or event handlers. It renders a full-height column containing an icon tile, a title with a
 * fixed "Coming Soon" badge, a description paragraph, an optional boxed list of planned features,
 * and a footer note. The features box is omitted entirely when Features is null or empty. A
 * growing spacer sits before the footer, so the note lands at the bottom of the column whatever
 * the length of the content above it.
 */
#pragma warning disable 1591

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;

namespace valdetor.Studio.Shared.Pages.AIStudio.Components
{
    public class ComingSoonPanel : ComponentBase
    {
        [Parameter]
        public string Icon { get; set; } = "fas fa-cog";

        [Parameter]
        public string Title { get; set; } = "Feature";

        [Parameter]
        public string Description { get; set; } = string.Empty;

        [Parameter]
        public List<string> Features { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-p-6");

            // Header with icon, title and badge
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-4 tw-mb-6");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-w-12 tw-h-12 tw-rounded-lg tw-bg-primary/10 tw-flex tw-items-center tw-justify-center");
            builder.OpenElement(6, "i");
            // Icon must carry its complete icon classes, as the default "fas fa-cog" does, because
            // the size and color classes are appended after a space.
            builder.AddAttribute(7, "class", Icon + " tw-text-xl tw-text-primary");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n        ");
            builder.OpenElement(9, "div");
            builder.OpenElement(10, "h2");
            builder.AddAttribute(11, "class", "tw-text-xl tw-font-semibold tw-text-headertext");
            builder.AddContent(12, Title);
            builder.CloseElement();
            builder.AddMarkupContent(13, "\r\n            ");
            // The badge is fixed markup, so its text and styling cannot be changed through
            // parameters.
            builder.AddMarkupContent(14, "<span class=\"tw-inline-block tw-px-2 tw-py-0.5 tw-mt-1 tw-text-xs tw-font-medium tw-bg-warning/20 tw-text-warning tw-rounded-full\">\r\n                Coming Soon\r\n            </span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(15, "\r\n\r\n    ");

            // Description
            builder.OpenElement(16, "p");
            builder.AddAttribute(17, "class", "tw-text-sm tw-text-bodytext tw-mb-6 tw-max-w-2xl");
            // AddContent renders Description as text rather than markup, so any HTML in it appears
            // literally; the same holds for Title and for each feature.
            builder.AddContent(18, Description);
            builder.CloseElement();

            // Planned features list
            if (Features != null && Features.Count > 0)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper-alternate tw-max-w-2xl");
                builder.AddMarkupContent(21, "<h3 class=\"tw-text-sm tw-font-semibold tw-text-headertext tw-mb-3\">Planned Features</h3>\r\n            ");
                builder.OpenElement(22, "ul");
                builder.AddAttribute(23, "class", "tw-space-y-2");
                // Each item reuses sequence numbers 24 to 29 and no key is set, so when the list
                // changes its items are matched by position.
                foreach (string feature in Features)
                {
                    builder.OpenElement(24, "li");
                    builder.AddAttribute(25, "class", "tw-flex tw-items-start tw-space-x-2");
                    builder.AddMarkupContent(26, "<i class=\"fas fa-circle tw-text-[6px] tw-text-primary tw-mt-1.5\"></i>\r\n                        ");
                    builder.OpenElement(27, "span");
                    builder.AddAttribute(28, "class", "tw-text-sm tw-text-bodytext");
                    builder.AddContent(29, feature);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            // Spacer and footer note
            builder.AddMarkupContent(30, "<div class=\"tw-flex-1\"></div>\r\n\r\n    ");
            builder.AddMarkupContent(31, "<div class=\"tw-text-xs tw-text-headertext-inactive tw-mt-6\"><i class=\"fas fa-info-circle tw-mr-1\"></i>\r\n        This feature is part of the valdetor AI Studio roadmap.\r\n    </div>");

            // Closes the outer column div opened first, after the footer markup has been added
            // inside it.
            builder.CloseElement();
        }
    }
}
