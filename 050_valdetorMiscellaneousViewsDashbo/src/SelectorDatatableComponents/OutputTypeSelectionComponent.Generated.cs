/*
 * Renders a centered prompt with two clickable tiles, captioned Single Value and Multi Value, and
 * reports the chosen one to the parent through OnOutputTypeSelected. BuildRenderTree nests the
 * elements as follows: an outer column holds a heading and a row, and the row holds the two tiles,
 * each with an icon and a caption. The component keeps no state of its own. A click invokes the
 * callback with EDataTableSelectorType.Single or EDataTableSelectorType.Multiple, and the parent
 * that supplies the callback decides what happens next.
 */
namespace valdetor.MiscellaneousViews.Dashboard.SelectorDatatableComponents
{
    public class OutputTypeSelectionComponent : Microsoft.AspNetCore.Components.ComponentBase
    {
        /// <summary>
        /// The only way a selection leaves this component; the parent binds a handler here to
        /// receive the chosen EDataTableSelectorType.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter]
        public Microsoft.AspNetCore.Components.EventCallback<valdetor.MiscellaneousViews.Dashboard.EDataTableSelectorType> OnOutputTypeSelected { get; set; }

        #pragma warning disable 1998
        /// <summary>
        /// The first argument of each builder call is a sequence number that Blazor's diffing uses
        /// to match frames between renders, so the numbers must stay fixed and ascending in source
        /// order; adding an element means renumbering the frames after it.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Outer column that centers the heading above the row of tiles and fills its
            // container.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-12 tw-w-full tw-h-full");
            // The heading is emitted as one static markup frame because it carries no handlers or
            // changing values.
            __builder.AddMarkupContent(2, "<div class=\"tw-font-Poppins tw-font-medium tw-text-xl tw-text-center\">Select dashboard panel output type.</div>\r\n    ");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "tw-flex tw-items-center tw-justify-center tw-space-x-8 tw-w-full");
            // First tile; the handler sits on this wrapper, so a click anywhere inside it, icon or
            // caption, selects Single.
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "tw-flex tw-flex-col tw-space-y-4 tw-item-center tw-justify-center tw-group tw-text-headertext hover:tw-text-headertext-hover tw-cursor-pointer");
            // Passing this as the receiver lets the component handle the event and re-render after
            // the handler's task finishes; the MouseEventArgs are not used.
            __builder.AddAttribute(7, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () =>
            {
                // Awaiting the parent's handler keeps this click's task open until the parent has
                // finished processing the selection.
                await OnOutputTypeSelected.InvokeAsync(valdetor.MiscellaneousViews.Dashboard.EDataTableSelectorType.Single);
            }
            ));
            // The icon's fill follows the current text color and the ring switches to the primary
            // color on group hover, so the whole tile highlights when the pointer is over the
            // wrapper.
            __builder.AddMarkupContent(8, "<div class=\"tw-flex tw-w-36 tw-item-center tw-justify-center tw-py-8 tw-px-6 tw-ring tw-ring-secondary group-hover:tw-ring-primary tw-rounded-2xl\"><svg class=\"tw-object-contain tw-h-16 tw-fill-current\" id=\"Layer_1\" enable-background=\"new 0 0 505.118 505.118\" height=\"512\" viewBox=\"0 0 505.118 505.118\" width=\"512\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"m489.118 96.5h-473.118c-8.836 0-16 7.164-16 16v280.119c0 8.836 7.164 16 16 16h473.118c8.836 0 16-7.164 16-16v-280.119c0-8.837-7.163-16-16-16zm-16 280.119h-441.118v-248.119h441.118z\"></path><path d=\"m79.001 222.069v83.67c0 8.836 7.164 16 16 16s16-7.164 16-16v-106.36c0-12.792-14.332-20.427-24.949-13.264l-11.069 7.468c-11.131 7.511-8.511 24.439 4.018 28.486z\"></path><path d=\"m203.408 226.451 23.932-11.089c7.044-1.975 14.884 1.495 18.098 8.127 3.969 8.193.172 17.8-8.052 21.17-1.409.577 1.398-.958-38.52 21.893-9.179 5.255-14.88 15.089-14.88 25.665 0 16.135 13.126 29.4 29.259 29.571 64.303.68 46.617.526 49.781.526 8.757 0 15.903-7.052 15.996-15.831.094-8.836-6.994-16.075-15.83-16.168l-40.672-.431 28.066-16.067c24.046-10.554 35.735-39.34 23.649-64.282-11.886-24.53-41.268-32.038-59.393-23.65l-24.887 11.531c-8.018 3.715-11.506 13.227-7.791 21.244s13.225 11.505 21.244 7.791z\"></path><path d=\"m351.54 213.37h36.72l-13.298 13.506c-9.938 10.094-2.764 27.226 11.401 27.226 10.882 0 19.989 9.37 18.701 21.032-2.048 18.545-27.359 22.926-35.624 6.052-3.887-7.936-13.473-11.218-21.407-7.33-7.936 3.887-11.217 13.472-7.33 21.407 9.562 19.52 30.52 30.771 52.104 28.085 45.083-5.608 61.291-65.055 22.708-92.048l8.722-8.859c14.992-15.227 4.188-41.07-17.199-41.07h-55.498c-8.836 0-16 7.164-16 16s7.164 15.999 16 15.999z\"></path></svg></div>\r\n            ");
            __builder.AddMarkupContent(9, "<div class=\"tw-font-Poppins tw-font-bold tw-text-center\">Single Value</div>");
            // Closes the first tile; every OpenElement needs a matching CloseElement in the same
            // nesting order or the render tree is malformed.
            __builder.CloseElement();
            // Whitespace text between the two tiles.
            __builder.AddMarkupContent(10, "\r\n        ");
            // Second tile, built the same way as the first and differing only in its icon, caption
            // and the value it reports.
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "tw-flex tw-flex-col tw-space-y-4 tw-item-center tw-justify-center tw-group tw-text-headertext hover:tw-text-headertext-hover tw-cursor-pointer");
            __builder.AddAttribute(13, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () =>
            {
                // Reports Multiple, the only other value this component can produce.
                await OnOutputTypeSelected.InvokeAsync(valdetor.MiscellaneousViews.Dashboard.EDataTableSelectorType.Multiple);
            }
            ));
            __builder.AddMarkupContent(14, "<div class=\"tw-flex tw-w-36 tw-item-center tw-justify-center tw-py-8 tw-px-6 tw-ring tw-ring-secondary group-hover:tw-ring-primary tw-rounded-2xl\"><svg class=\"tw-object-contain tw-h-16 tw-fill-current\" height=\"512pt\" viewBox=\"0 0 512 512\" width=\"512pt\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"m76 240c12.109375 0 23.109375-4.816406 31.207031-12.625l44.148438 22.074219c-.226563 1.820312-.355469 3.667969-.355469 5.550781 0 24.8125 20.1875 45 45 45s45-20.1875 45-45c0-6.9375-1.582031-13.515625-4.398438-19.390625l60.007813-60.007813c5.875 2.816407 12.453125 4.398438 19.390625 4.398438 24.8125 0 45-20.1875 45-45 0-4.6875-.722656-9.207031-2.058594-13.457031l52.132813-39.097657c7.140625 4.769532 15.710937 7.554688 24.925781 7.554688 24.8125 0 45-20.1875 45-45s-20.1875-45-45-45-45 20.1875-45 45c0 4.6875.722656 9.207031 2.058594 13.457031l-52.132813 39.097657c-7.140625-4.769532-15.710937-7.554688-24.925781-7.554688-24.8125 0-45 20.1875-45 45 0 6.9375 1.582031 13.515625 4.398438 19.390625l-60.007813 60.007813c-5.875-2.816407-12.453125-4.398438-19.390625-4.398438-12.109375 0-23.109375 4.816406-31.207031 12.625l-44.148438-22.074219c.226563-1.820312.355469-3.667969.355469-5.550781 0-24.8125-20.1875-45-45-45s-45 20.1875-45 45 20.1875 45 45 45zm360-210c8.269531 0 15 6.730469 15 15s-6.730469 15-15 15-15-6.730469-15-15 6.730469-15 15-15zm-120 90c8.269531 0 15 6.730469 15 15s-6.730469 15-15 15-15-6.730469-15-15 6.730469-15 15-15zm-120 120c8.269531 0 15 6.730469 15 15s-6.730469 15-15 15-15-6.730469-15-15 6.730469-15 15-15zm-120-60c8.269531 0 15 6.730469 15 15s-6.730469 15-15 15-15-6.730469-15-15 6.730469-15 15-15zm0 0\"></path><path d=\"m497 482h-16v-317c0-8.285156-6.714844-15-15-15h-60c-8.285156 0-15 6.714844-15 15v317h-30v-227c0-8.285156-6.714844-15-15-15h-60c-8.285156 0-15 6.714844-15 15v227h-30v-107c0-8.285156-6.714844-15-15-15h-60c-8.285156 0-15 6.714844-15 15v107h-30v-167c0-8.285156-6.714844-15-15-15h-60c-8.285156 0-15 6.714844-15 15v167h-16c-8.285156 0-15 6.714844-15 15s6.714844 15 15 15h482c8.285156 0 15-6.714844 15-15s-6.714844-15-15-15zm-76-302h30v302h-30zm-120 90h30v212h-30zm-120 120h30v92h-30zm-120-60h30v152h-30zm0 0\"></path></svg></div>\r\n            ");
            __builder.AddMarkupContent(15, "<div class=\"tw-font-Poppins tw-font-bold tw-text-center\">Multi Value</div>");
            // Closes the second tile.
            __builder.CloseElement();
            // Closes the row that holds both tiles.
            __builder.CloseElement();
            // Closes the outer column, balancing the first OpenElement.
            __builder.CloseElement();
        }
        #pragma warning restore 1998
    }
}
