/*
 * Renders a modal dialog only while IsOpen is true. The dialog is a full-screen dimmed backdrop
 * with a centred panel holding an optional title bar, a scrolling content area and an optional
 * footer. The component never changes IsOpen itself; a backdrop click only raises OnClose, and the
 * parent must set IsOpen to false to close it. When closed it renders nothing, so ChildContent and
 * Footer are removed from the page entirely.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.DataDesigner.Blazor.Components.Shared
{
    public class MddDialog : ComponentBase
    {
        [Parameter] public bool IsOpen { get; set; }
        [Parameter] public string WidthClass { get; set; } = "tw-w-[480px]";
        [Parameter] public string? Title { get; set; }
        [Parameter] public RenderFragment? ChildContent { get; set; }
        [Parameter] public RenderFragment? Footer { get; set; }
        [Parameter] public EventCallback OnClose { get; set; }

        /// <summary>
        /// Only raises the callback. If the parent ignores OnClose, the dialog stays open.
        /// </summary>
        private async Task OnBackdropClick()
        {
            await OnClose.InvokeAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (IsOpen)
            {
                // Backdrop + centered modal
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "tw-fixed tw-inset-0 tw-z-50 tw-flex tw-items-center tw-justify-center");
                __builder.AddAttribute(2, "role", "dialog");
                __builder.AddAttribute(3, "aria-modal", "true");

                // Backdrop overlay
                __builder.OpenElement(4, "div");
                // The backdrop is a sibling of the panel, not its parent, so clicks inside the
                // panel never bubble to this handler. Only clicks on the dimmed area outside the
                // panel close the dialog.
                __builder.AddAttribute(5, "class", "tw-absolute tw-inset-0 tw-bg-black/60");
                __builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackdropClick));
                __builder.CloseElement();

                // Modal panel
                __builder.AddMarkupContent(7, "\r\n        ");
                __builder.OpenElement(8, "div");
                // The panel is positioned relative so it stacks above the absolutely positioned
                // backdrop. It is capped at 90% of the viewport height, and WidthClass is appended
                // to set its width, 480 pixels by default.
                __builder.AddAttribute(9, "class", "tw-relative tw-bg-neutral-800 tw-rounded-lg tw-shadow-2xl tw-border tw-border-neutral-600 tw-max-h-[90vh] tw-flex tw-flex-col " + WidthClass);

                // Title bar
                if (!string.IsNullOrEmpty(Title))
                {
                    __builder.OpenElement(10, "div");
                    __builder.AddAttribute(11, "class", "tw-flex tw-items-center tw-px-5 tw-py-3 tw-border-b tw-border-neutral-700");
                    __builder.OpenElement(12, "h3");
                    __builder.AddAttribute(13, "class", "tw-text-neutral-100 tw-text-sm tw-font-semibold");
                    __builder.AddContent(14, Title);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(15, "\r\n                    <div class=\"tw-flex-1\"></div>");
                    __builder.CloseElement();
                }

                // Content area
                __builder.OpenElement(16, "div");
                // This area takes the remaining height and scrolls on its own, which keeps the
                // title bar and footer visible when the content is taller than the panel allows.
                __builder.AddAttribute(17, "class", "tw-flex-1 tw-overflow-auto tw-p-5");
                __builder.AddContent(18, ChildContent);
                __builder.CloseElement();

                // Footer (optional)
                if (Footer != null)
                {
                    __builder.OpenElement(19, "div");
                    __builder.AddAttribute(20, "class", "tw-flex tw-items-center tw-justify-end tw-gap-2 tw-px-5 tw-py-3 tw-border-t tw-border-neutral-700");
                    __builder.AddContent(21, Footer);
                    __builder.CloseElement();
                }

                __builder.CloseElement(); // modal panel
                __builder.CloseElement(); // backdrop container
            }
        }
    }
}
