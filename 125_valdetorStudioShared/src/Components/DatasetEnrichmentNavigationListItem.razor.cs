/*
 * Renders one card in a list of dataset enrichments by building the Blazor render tree by hand.
 * The card has a header row with a drag handle and an options dropdown, followed by the name and a
 * caption. Parameter values set the background, border, bold text and caption text. When
 * IsEngineControlled is true the dropdown is left out, so NavigationOptions is rendered only for
 * items the engine does not control.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Components.Dropdown;

namespace valdetor.Studio.Shared.Components
{
    public class DatasetEnrichmentNavigationListItem : ComponentBase
    {
        [Inject]
        public required IStringLocalizer<Resources.SharedResources> L { get; set; }
        [Parameter]
        public String Name { get; set; }

        [Parameter]
        public Boolean Selected { get; set; }

        [Parameter]
        public Int32 BlockCount { get; set; }

        [Parameter]
        public Boolean SystemGenerated { get; set; }

        [Parameter]
        public RenderFragment NavigationOptions { get; set; }

        [Parameter]
        public Boolean IsEngineControlled { get; set; } = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Engine-controlled items get a purple background, and all other items get a
            // translucent one.
            string background = IsEngineControlled ? "tw-bg-purple-100" : "tw-bg-background/50";
            // A selected card always shows its border colour, while an unselected card shows one
            // only on hover.
            string border = Selected ? "tw-border-headertext" : "hover:tw-border-background ";

            // Each sequence number is a constant tied to its place in the code, which lets
            // Blazor's diff match frames between renders. Computing them at runtime would break
            // that matching.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-cursor-pointer tw-flex tw-flex-col tw-w-full tw-rounded-lg tw-border-2 " + background + " " + border);

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-between tw-px-4");
            // The drag handle is a fixed markup block with draggable set and the block-drag-handle
            // class, so it is not diffed piece by piece.
            builder.AddMarkupContent(4, "<div class=\"tw-cursor-move block-drag-handle\" draggable=\"true\"><svg class=\"fill-current tw-text-headertext-hover tw-text-opacity-50 hover:tw-text-opacity-100 tw-w-6 tw-h-6 tw-rotate-90\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><path d=\"M0 0h24v24H0V0z\" fill=\"none\"></path>\r\n                    <path d=\"M11 18c0 1.1-.9 2-2 2s-2-.9-2-2 .9-2 2-2 2 .9 2 2zm-2-8c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0-6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm6 4c1.1 0 2-.9 2-2s-.9-2-2-2-2 .9-2 2 .9 2 2 2zm0 2c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0 6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z\"></path></svg></div>");

            if (!IsEngineControlled)
            {
                // The toggle template is the icon the dropdown shows as its trigger.
                RenderFragment toggleTemplate = toggle =>
                {
                    toggle.AddMarkupContent(9, "<svg class=\"tw-cursor-pointer tw-h-6 tw-w-6 tw-text-headertext hover:tw-text-headertext-hover\" clip-rule=\"evenodd\" fill=\"currentColor\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"m16.5 11.995c0-1.242 1.008-2.25 2.25-2.25s2.25 1.008 2.25 2.25-1.008 2.25-2.25 2.25-2.25-1.008-2.25-2.25zm-6.75 0c0-1.242 1.008-2.25 2.25-2.25s2.25 1.008 2.25 2.25-1.008 2.25-2.25 2.25-2.25-1.008-2.25-2.25zm-6.75 0c0-1.242 1.008-2.25 2.25-2.25s2.25 1.008 2.25 2.25-1.008 2.25-2.25 2.25-2.25-1.008-2.25-2.25z\"></path></svg>");
                };
                // This fragment passes the caller's NavigationOptions into the dropdown's body.
                RenderFragment childContent = content => content.AddContent(11, NavigationOptions);

                builder.OpenComponent<ValdetorDropdown>(5);
                builder.AddComponentParameter(6, "AutoElevate", (Boolean?)true);
                builder.AddComponentParameter(7, "HorizontalAnchor", DropdownHorizontalAnchor.Right);
                // Blazor binds attributes to component parameters by name, so these names must
                // match the dropdown's parameters.
                builder.AddAttribute(8, "DropdownToggleTemplate", toggleTemplate);
                builder.AddAttribute(10, "ChildContent", childContent);
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.AddMarkupContent(12, "\r\n    ");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "tw-p-1 tw-text-xs tw-text-headertext");

            builder.OpenElement(15, "div");
            // A selected item's name is bold. Otherwise an empty string is appended.
            builder.AddAttribute(16, "class", "tw-text-center tw-flex-1 tw-uppercase tw-tracking-wider " + (Selected ? "tw-font-bold" : ""));
            builder.AddContent(17, Name);
            builder.CloseElement();

            builder.AddMarkupContent(18, "\r\n            ");
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "tw-text-center tw-flex-1 tw-italic");
            // The converted LocalizedString gives its Value. The block count is not localized, so
            // BlockCount 3 shows "Block Count: 3".
            String caption = SystemGenerated
                ? (String)L["Dataset.Enrichment.SystemGenerated"]
                : $"Block Count: {BlockCount}";
            builder.AddContent(21, caption);
            builder.CloseElement();

            builder.CloseElement();
            // An empty padded div is added after the text block, inside the outer card.
            builder.AddMarkupContent(22, "\r\n        <div class=\"tw-p-1\"></div>");
            builder.CloseElement();
        }
    }
}
