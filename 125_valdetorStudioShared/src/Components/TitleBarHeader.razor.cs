/*
 * Renders a rounded header bar with a left column and an optional dropdown to its right. The left
 * column holds a title row: an optional icon, a bold truncated title and optional extra title
 * content, followed by optional extra content and an optional button group. Every slot is a
 * RenderFragment parameter, so callers supply the markup and this component only arranges it and
 * applies tw-prefixed Tailwind classes. The dropdown is built only when DropDownContent is set.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Studio.Shared.Components.Dropdown;

namespace valdetor.Studio.Shared.Components
{
    public class TitleBarHeader : ComponentBase
    {
        /// <summary>
        /// Static markup for the dropdown toggle, emitted verbatim through AddMarkupContent, so it
        /// is not diffed element by element and its classes are the same for every instance.
        /// </summary>
        private const string DropdownToggleMarkup =
            "<div class=\"tw-cursor-pointer tw-text-headertext hover:tw-text-headertext-hover\">" +
            "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"2\" stroke=\"currentColor\" class=\"tw-w-7 tw-h-7\">" +
            "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M12 6.75a.75.75 0 110-1.5.75.75 0 010 1.5zM12 12.75a.75.75 0 110-1.5.75.75 0 010 1.5zM12 18.75a.75.75 0 110-1.5.75.75 0 010 1.5z\"></path>" +
            "</svg></div>";

        [Parameter]
        public string? Title { get; set; }

        [Parameter]
        public RenderFragment? TitleIconContent { get; set; }

        [Parameter]
        public RenderFragment? TitleExtraContent { get; set; }

        [Parameter]
        public RenderFragment? ButtonContent { get; set; }

        [Parameter]
        public RenderFragment? DropDownContent { get; set; }

        [Parameter]
        public RenderFragment? ExtraContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nesting: div 0 is the outer row, div 2 the left column, div 4 the title row and div
            // 6 the icon-and-title group; the CloseElement calls below must stay paired with these
            // in reverse order.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-font-Poppins tw-bg-containerwrapper tw-p-3 tw-rounded-lg tw-items-center tw-space-x-4 tw-justify-between tw-shadow-inner");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-flex-1 tw-flex-col tw-justify-between");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-flex tw-items-center tw-justify-between");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-flex tw-items-center tw-space-x-3 tw-text-headertext tw-flex-1");

            // Optional fragments keep fixed sequence numbers whether or not they render, so
            // Blazor's diff can still line up the surrounding elements when a slot is added or
            // removed.
            if (TitleIconContent is not null)
            {
                builder.AddContent(8, TitleIconContent);
            }

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "tw-font-bold tw-text-xl tw-truncate");
            // A null Title adds no text, but the title div is still rendered.
            builder.AddContent(11, Title);
            builder.CloseElement();

            if (TitleExtraContent is not null)
            {
                builder.AddContent(12, TitleExtraContent);
            }

            builder.CloseElement();

            if (ExtraContent is not null)
            {
                builder.AddContent(13, ExtraContent);
            }

            if (ButtonContent is not null)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "tw-flex tw-items-center tw-space-x-4 tw-text-headertext");
                builder.AddContent(16, ButtonContent);
                builder.CloseElement();
            }

            // Closes the title row and then the left column, so ExtraContent and the button group
            // sit inside the title row, after the icon-and-title group.
            builder.CloseElement();
            builder.CloseElement();

            if (DropDownContent is not null)
            {
                // The dropdown is a sibling of the left column inside the outer row, so the row's
                // justify-between pushes it to the far right.
                builder.OpenComponent<ValdetorDropdown>(17);
                builder.AddComponentParameter(18, "AutoElevate", (bool?)true);
                builder.AddAttribute(19, "DropdownToggleTemplate", (RenderFragment)(toggle =>
                {
                    toggle.AddMarkupContent(20, DropdownToggleMarkup);
                }));
                builder.AddAttribute(21, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<ValdetorDropdownItemsContainer>(22);
                    content.AddComponentParameter(23, "class", "tw-absolute tw-bg-background tw-right-0 tw-top-8 tw-py-1 tw-w-max tw-rounded-lg tw-shadow-lg tw-z-20 tw-font-Poppins tw-text-sm tw-text-headertext");
                    content.AddAttribute(24, "ChildContent", (RenderFragment)(items =>
                    {
                        items.AddContent(25, DropDownContent);
                    }));
                    content.CloseComponent();
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }
    }
}
