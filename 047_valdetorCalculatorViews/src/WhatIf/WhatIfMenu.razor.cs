/*
 * Renders the toolbar of a what-if view as a Blazor component that builds its render tree by hand.
 * It has a left group of text buttons that call the histogram and export handlers, and a right
 * group of icon buttons that call the fullscreen open and close handlers. Each button appears only
 * when the parent supplies its handler. Clicks are wrapped in EventCallbacks bound to this
 * component, so the menu re-renders after a handler runs. Icon fill colours are read from the
 * theme on every render.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Studio.ApplicationThemeManager;

namespace valdetor.CalculatorViews.WhatIf
{
    /// <summary>
    /// Holds no state of its own: every render depends only on the four parameters, so the parent
    /// controls which buttons show by choosing which handlers it binds.
    /// </summary>
    public class WhatIfMenu : ComponentBase
    {
        /// <summary>
        /// Shared by both text buttons so they look identical; the icon buttons use their own
        /// styling instead.
        /// </summary>
        private const string MenuButtonClass = "tw-rounded tw-border tw-px-2 tw-text-xs tw-font-Roboto";
        /// <summary>
        /// Set as the xmlns attribute on each svg element the builder opens.
        /// </summary>
        private const string SvgNamespace = "http://www.w3.org/2000/svg";

        /// <summary>
        /// A plain Action rather than an EventCallback: null omits the histogram button; otherwise
        /// the Action is wrapped into an EventCallback at render time.
        /// </summary>
        [Parameter]
        public Action ViewHistogram { get; set; }
        /// <summary>
        /// Same contract as ViewHistogram: null omits the export button.
        /// </summary>
        [Parameter]
        public Action ExportToXls { get; set; }
        /// <summary>
        /// Null omits the expand icon button; otherwise the Action is wrapped at render time like
        /// the others.
        /// </summary>
        [Parameter]
        public Action OpenFullscreen { get; set; }
        /// <summary>
        /// An EventCallback is a struct and cannot be null, so visibility is tested through
        /// HasDelegate instead of a null check.
        /// </summary>
        [Parameter]
        public EventCallback CloseFullscreen { get; set; }

        /// <summary>
        /// The integer passed to each builder call is a sequence number that Blazor's diff uses to
        /// match frames between renders. They are fixed literals rising in source order, and each
        /// conditional block keeps its own numbers, so an omitted button leaves a gap instead of
        /// shifting later frames. New frames need numbers that keep the ascending order within this
        /// method and do not repeat.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // First of two sibling root elements: the component emits no wrapper, so the
            // text-button group and the icon group become separate children of whatever container
            // hosts the menu.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-space-x-3 tw-h-8");
            // With neither text handler set, this div is still emitted empty, which keeps the
            // fixed-height row in the layout.
            if (ViewHistogram != null)
            {
                builder.OpenElement(2, "button");
                builder.AddAttribute(3, "class", MenuButtonClass);
                // Create with this as receiver turns the Action into a callback that ignores the
                // MouseEventArgs and, because the receiver is a ComponentBase, re-renders this
                // menu after the handler returns.
                builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewHistogram));
                builder.AddContent(5, "View Histogram");
                builder.CloseElement();
            }
            if (ExportToXls != null)
            {
                builder.OpenElement(6, "button");
                builder.AddAttribute(7, "class", MenuButtonClass);
                // Wrapped the same way as the histogram button; an Action cannot be awaited, so
                // the parent's export work runs to completion before the re-render.
                builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportToXls));
                builder.AddContent(9, "Export To Excel");
                builder.CloseElement();
            }
            builder.CloseElement();
            // Whitespace carried over from the markup between the two groups; it only adds a text
            // node between the sibling roots.
            builder.AddMarkupContent(10, "\r\n");

            // Second root: self-start and justify-self-end align the fullscreen controls to the
            // top and the end of the hosting container.
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "tw-self-start tw-justify-self-end");
            // The expand and collapse checks are independent, so both icon buttons render side by
            // side if the parent binds both handlers.
            if (OpenFullscreen != null)
            {
                builder.OpenElement(13, "button");
                builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenFullscreen));
                // A 40 by 40 icon made of a translucent rounded background square followed by two
                // filled paths.
                builder.OpenElement(15, "svg");
                builder.AddAttribute(16, "width", "40");
                builder.AddAttribute(17, "height", "40");
                builder.AddAttribute(18, "viewBox", "0 0 40 40");
                builder.AddAttribute(19, "fill", "none");
                builder.AddAttribute(20, "xmlns", SvgNamespace);
                builder.AddMarkupContent(21, "<rect opacity=\"0.05\" width=\"40\" height=\"40\" rx=\"5\" fill ApplicationTheme.GetHexColorFromName(SettingKeys.ThemeColors.PrimaryName)></rect>\r\n                ");
                builder.OpenElement(22, "path");
                builder.AddAttribute(23, "d", "M29.9958 10.7511C29.9946 10.7388 29.9923 10.7268 29.9906 10.7146C29.9885 10.6999 29.9867 10.6852 29.9839 10.6705C29.9811 10.6565 29.9773 10.643 29.9738 10.6293C29.9706 10.6166 29.9678 10.6039 29.9641 10.5914C29.96 10.578 29.9549 10.565 29.9502 10.5518C29.9457 10.5393 29.9416 10.5268 29.9365 10.5145C29.9314 10.5021 29.9254 10.4904 29.9198 10.4784C29.9138 10.4657 29.9082 10.453 29.9016 10.4405C29.8954 10.4291 29.8884 10.4181 29.8817 10.407C29.8744 10.3948 29.8676 10.3825 29.8596 10.3706C29.8514 10.3583 29.8422 10.3467 29.8333 10.3348C29.8259 10.3249 29.819 10.3148 29.8111 10.3051C29.7938 10.2841 29.7756 10.2638 29.7564 10.2445C29.7562 10.2444 29.7561 10.2442 29.7559 10.2441C29.7558 10.2439 29.7556 10.2438 29.7555 10.2437C29.7362 10.2244 29.716 10.2062 29.6949 10.1889C29.6852 10.1809 29.6751 10.1741 29.6651 10.1666C29.6533 10.1578 29.6417 10.1486 29.6294 10.1404C29.6175 10.1324 29.6052 10.1255 29.593 10.1183C29.5818 10.1116 29.5709 10.1046 29.5594 10.0984C29.547 10.0918 29.5343 10.0862 29.5216 10.0802C29.5096 10.0745 29.4978 10.0686 29.4855 10.0634C29.4732 10.0584 29.4607 10.0542 29.4482 10.0498C29.435 10.045 29.422 10.04 29.4086 10.0359C29.3961 10.0321 29.3833 10.0294 29.3707 10.0262C29.357 10.0227 29.3435 10.0189 29.3295 10.0161C29.3149 10.0132 29.3001 10.0115 29.2854 10.0094C29.2732 10.0077 29.2613 10.0053 29.2489 10.0041C29.2216 10.0014 29.1941 10 29.1667 10H23.3333C22.8731 10 22.5 10.3731 22.5 10.8333C22.5 11.2936 22.8731 11.6666 23.3333 11.6666H27.1548L21.0774 17.7441C20.752 18.0695 20.752 18.5971 21.0774 18.9226C21.4028 19.248 21.9305 19.248 22.2559 18.9226L28.3333 12.8452V16.6667C28.3333 17.1269 28.7064 17.5 29.1666 17.5C29.6269 17.5 30 17.1269 30 16.6667V10.8334C30 10.8059 29.9985 10.7784 29.9958 10.7511Z");
                // The fill is looked up by theme colour name inside BuildRenderTree, so a theme
                // change appears only on this component's next render.
                builder.AddAttribute(24, "fill", ApplicationTheme.GetHexColorFromName("secondary"));
                builder.CloseElement();
                builder.AddMarkupContent(25, "\r\n                ");
                builder.OpenElement(26, "path");
                builder.AddAttribute(27, "d", "M17.7441 21.0774L11.6667 27.1547V23.3333C11.6667 22.873 11.2936 22.4999 10.8334 22.4999C10.3731 22.4999 10 22.873 10 23.3333V29.1666C10 29.194 10.0014 29.2215 10.0041 29.2488C10.0054 29.2611 10.0077 29.2731 10.0094 29.2853C10.0115 29.3 10.0132 29.3148 10.0162 29.3294C10.0189 29.3434 10.0228 29.3569 10.0262 29.3706C10.0294 29.3833 10.0322 29.396 10.036 29.4085C10.04 29.4219 10.0451 29.4349 10.0498 29.448C10.0543 29.4605 10.0584 29.4731 10.0635 29.4854C10.0686 29.4977 10.0746 29.5095 10.0802 29.5215C10.0862 29.5341 10.0918 29.5469 10.0985 29.5593C10.1046 29.5708 10.1116 29.5817 10.1183 29.5929C10.1256 29.605 10.1325 29.6174 10.1404 29.6292C10.1486 29.6416 10.1578 29.6531 10.1667 29.665C10.1741 29.6749 10.181 29.6851 10.1889 29.6948C10.2062 29.7158 10.2245 29.7361 10.2437 29.7554C10.2439 29.7555 10.2439 29.7557 10.2441 29.7558C10.2443 29.756 10.2444 29.7561 10.2446 29.7562C10.2638 29.7755 10.2841 29.7937 10.3052 29.811C10.3148 29.8189 10.325 29.8258 10.3348 29.8332C10.3467 29.8421 10.3583 29.8513 10.3707 29.8595C10.3825 29.8674 10.3948 29.8743 10.407 29.8816C10.4182 29.8883 10.4291 29.8953 10.4406 29.9014C10.453 29.9081 10.4658 29.9137 10.4784 29.9197C10.4904 29.9253 10.5022 29.9313 10.5145 29.9364C10.5268 29.9415 10.5393 29.9456 10.5518 29.9501C10.565 29.9548 10.578 29.9598 10.5915 29.9639C10.604 29.9677 10.6167 29.9705 10.6293 29.9737C10.643 29.9771 10.6566 29.981 10.6705 29.9837C10.6852 29.9866 10.7 29.9883 10.7147 29.9905C10.7268 29.9922 10.7388 29.9945 10.7511 29.9957C10.7785 29.9984 10.8059 29.9999 10.8333 29.9999H10.8334H16.6667C17.1269 29.9999 17.5 29.6268 17.5 29.1665C17.5 28.7063 17.1269 28.3332 16.6667 28.3332H12.8452L18.9226 22.2558C19.248 21.9304 19.248 21.4027 18.9226 21.0773C18.5972 20.7519 18.0695 20.7519 17.7441 21.0774Z");
                builder.AddAttribute(28, "fill", ApplicationTheme.GetHexColorFromName("secondary"));
                builder.CloseElement();
                // The path was closed just above; these two closes end the svg and then the
                // button, in the reverse order of opening.
                builder.CloseElement();
                builder.CloseElement();
            }
            // An unbound EventCallback has no delegate, so the collapse button is skipped entirely
            // unless the parent passes CloseFullscreen.
            if (CloseFullscreen.HasDelegate)
            {
                builder.OpenElement(29, "button");
                // The lambda returns the Task from InvokeAsync, so the factory uses its Func<Task>
                // overload and awaits the parent's handler; the menu re-renders only after that
                // handler completes.
                builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CloseFullscreen.InvokeAsync(EventCallback.Empty)));
                // Unlike the expand button, the styling sits on the button itself: a 10 by 10
                // tinted square that centres a 20 by 20 icon.
                builder.AddAttribute(31, "class", "tw-bg-primary tw-bg-opacity-5 tw-w-10 tw-h-10 tw-rounded tw-flex tw-justify-center tw-items-center");
                builder.OpenElement(32, "svg");
                builder.AddAttribute(33, "width", "20");
                builder.AddAttribute(34, "height", "20");
                builder.AddAttribute(35, "viewBox", "0 0 20 20");
                builder.AddAttribute(36, "fill", "none");
                builder.AddAttribute(37, "xmlns", SvgNamespace);
                builder.OpenElement(38, "g");
                // Clips both paths to the clip0 rectangle declared in the defs added below; SVG
                // resolves the id reference whether the defs come before or after the group.
                builder.AddAttribute(39, "clip-path", "url(#clip0)");
                builder.OpenElement(40, "path");
                builder.AddAttribute(41, "d", "M10.8375 8.4159C10.8387 8.42824 10.841 8.4402 10.8428 8.45234C10.8449 8.46707 10.8466 8.48184 10.8495 8.49648C10.8523 8.51047 10.8561 8.52402 10.8596 8.53773C10.8627 8.55035 10.8655 8.56305 10.8693 8.57555C10.8734 8.58902 10.8784 8.60203 10.8832 8.6152C10.8877 8.62766 10.8918 8.64023 10.8968 8.65254C10.9019 8.66484 10.9079 8.6766 10.9136 8.68859C10.9195 8.70125 10.9252 8.71402 10.9318 8.72645C10.938 8.73793 10.945 8.74887 10.9516 8.76004C10.9589 8.77219 10.9658 8.78449 10.9737 8.79637C10.9819 8.80871 10.9912 8.82031 11 8.83219C11.0075 8.84207 11.0143 8.85223 11.0222 8.86187C11.0395 8.88293 11.0577 8.9032 11.077 8.92246C11.0771 8.92262 11.0773 8.92277 11.0774 8.92293C11.0776 8.92309 11.0777 8.92316 11.0778 8.92332C11.0971 8.94258 11.1174 8.96082 11.1385 8.97812C11.1481 8.98605 11.1583 8.99293 11.1682 9.00035C11.18 9.00922 11.1916 9.0184 11.204 9.02664C11.2159 9.03457 11.2282 9.04145 11.2403 9.04871C11.2515 9.05539 11.2624 9.06238 11.2739 9.06855C11.2863 9.0752 11.2991 9.08082 11.3118 9.0868C11.3237 9.09246 11.3355 9.09844 11.3478 9.10355C11.3601 9.10863 11.3727 9.11277 11.3852 9.11723C11.3984 9.12195 11.4113 9.12699 11.4248 9.13105C11.4373 9.13484 11.45 9.13762 11.4626 9.14078C11.4763 9.14426 11.4899 9.14809 11.5038 9.15086C11.5185 9.15375 11.5332 9.15551 11.548 9.15762C11.5601 9.15934 11.5721 9.16168 11.5844 9.16289C11.6118 9.16555 11.6392 9.16699 11.6667 9.16699H17.5C17.9603 9.16699 18.3334 8.79391 18.3334 8.33367C18.3334 7.87344 17.9603 7.50035 17.5 7.50035H13.6785L19.7559 1.42293C20.0814 1.0975 20.0814 0.569843 19.7559 0.244413C19.4305 -0.0810165 18.9028 -0.0810165 18.5774 0.244413L12.5 6.3218V2.50031C12.5 2.04008 12.1269 1.66699 11.6667 1.66699C11.2065 1.66699 10.8334 2.04008 10.8334 2.50031V8.33359C10.8334 8.36109 10.8348 8.38855 10.8375 8.4159Z");
                builder.AddAttribute(42, "fill", ApplicationTheme.GetHexColorFromName("secondary"));
                builder.CloseElement();
                builder.AddMarkupContent(43, "\r\n                    ");
                builder.OpenElement(44, "path");
                builder.AddAttribute(45, "d", "M1.42262 19.7559L7.50001 13.6785V17.5C7.50001 17.9602 7.87309 18.3333 8.33333 18.3333C8.7936 18.3333 9.16669 17.9602 9.16669 17.5V11.6667C9.16669 11.6392 9.16524 11.6118 9.16255 11.5844C9.16134 11.5721 9.15903 11.5602 9.15727 11.548C9.15516 11.5333 9.15344 11.5185 9.15052 11.5039C9.14774 11.4899 9.14391 11.4764 9.14044 11.4626C9.13727 11.45 9.1345 11.4373 9.13071 11.4248C9.12665 11.4114 9.12161 11.3983 9.11688 11.3852C9.11239 11.3727 9.10829 11.3601 9.10321 11.3478C9.09813 11.3355 9.09212 11.3238 9.08645 11.3118C9.08048 11.2991 9.07485 11.2864 9.06821 11.2739C9.06204 11.2624 9.05505 11.2515 9.04837 11.2404C9.0411 11.2282 9.03423 11.2159 9.0263 11.204C9.01805 11.1917 9.00887 11.1801 9.00001 11.1682C8.99259 11.1583 8.98571 11.1481 8.97778 11.1385C8.96048 11.1174 8.94223 11.0971 8.92298 11.0779C8.92282 11.0777 8.92274 11.0776 8.92259 11.0774C8.92243 11.0773 8.92227 11.0772 8.92212 11.077C8.90286 11.0578 8.88259 11.0396 8.86153 11.0223C8.85188 11.0143 8.84173 11.0074 8.83184 11.0001C8.81997 10.9912 8.80837 10.982 8.79602 10.9737C8.78419 10.9658 8.77188 10.9589 8.75969 10.9517C8.74852 10.945 8.73762 10.938 8.7261 10.9318C8.71368 10.9252 8.70091 10.9196 8.68825 10.9136C8.67626 10.9079 8.66446 10.9019 8.65219 10.8969C8.63989 10.8918 8.62735 10.8877 8.61485 10.8832C8.60169 10.8785 8.58868 10.8734 8.5752 10.8693C8.5627 10.8655 8.55001 10.8628 8.53739 10.8596C8.52368 10.8561 8.51012 10.8523 8.49614 10.8495C8.48149 10.8466 8.46673 10.8449 8.452 10.8428C8.43985 10.8411 8.42786 10.8387 8.41555 10.8375C8.38821 10.8348 8.36079 10.8334 8.33337 10.8334H8.33333H2.50001C2.03977 10.8334 1.66669 11.2065 1.66669 11.6667C1.66669 12.1269 2.03977 12.5 2.50001 12.5H6.32149L0.24407 18.5775C-0.0813599 18.9029 -0.0813599 19.4305 0.24407 19.756C0.569499 20.0814 1.09716 20.0813 1.42262 19.7559Z");
                builder.AddAttribute(46, "fill", ApplicationTheme.GetHexColorFromName("secondary"));
                builder.CloseElement();
                // Ends the clipped group; the defs must sit inside the svg, so they are added
                // before the svg is closed.
                builder.CloseElement();
                builder.AddMarkupContent(47, "\r\n                ");
                // Added as raw markup, so the clipPath is not diffed element by element; its 20 by
                // 20 rect matches the viewBox, so the clip trims anything drawn outside the icon
                // area.
                builder.AddMarkupContent(48, "<defs><clipPath id=\"clip0\"><rect width=\"20\" height=\"20\" fill=\"white\"></rect></clipPath></defs>");
                builder.CloseElement();
                builder.CloseElement();
            }
            // Closes the second root div; it is opened outside both conditionals, so it is emitted
            // even when no fullscreen handler is bound.
            builder.CloseElement();
        }
    }
}
