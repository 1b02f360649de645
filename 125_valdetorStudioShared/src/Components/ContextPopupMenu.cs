/*
 * Places a context menu near a mouse click. On the first render it computes a position from the
 * supplied mouse event, then publishes a ShowPopUpEvent on the session bus carrying the child
 * content and that position, for whatever handles popups to draw. If MouseArgs is null or the
 * position step throws, Position is left unset.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using valdetor.ComponentBus;
using valdetor.ComponentBus.Extensions;
using valdetor.Shared.Services;
using valdetor.Super.Components.Popup;


namespace valdetor.Studio.Shared.Components
{
    public class ContextPopupMenu : ComponentBase
    {
        [Inject]
        public required IJSRuntime JSRuntime { get; set; }

        [Inject]
        public required ISessionBus SessionBus { get; set; }

        [Parameter]
        public MouseEventArgs MouseArgs { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>
        /// Added to the computed left coordinate, so the default shifts the menu 6.5 units to the
        /// right.
        /// </summary>
        [Parameter]
        public double EstimatedWidth { get; set; } = 6.5;

        [Inject]
        public required MessageService MessageService { get; set; }

        public PopupPosition Position { get; private set; }


        protected override async Task OnAfterRenderAsync(bool firstRender)
        {

            if (firstRender)
            {

                // Awaited so Position is ready before the event carries it.
                await SetPosition();

                await Task.Delay(1);

                // then send it to the popup
                SessionBus.Publish<valdetor.Shared.Events.ShowPopUpEvent>(new valdetor.Shared.Events.ShowPopUpEvent() { Component = ChildContent, Position = Position });
            }
        }

        /// <summary>
        /// Calculate the initial position of the context menu based on mouse location.
        /// </summary>
        public async Task SetPosition()
        {

            try
            {

                if (MouseArgs != null)
                {
                    // ClientX minus OffsetX gives the clicked element's left edge, e.g. 300 - 20 +
                    // 6.5 = 286.5.
                    double left = MouseArgs.ClientX - MouseArgs.OffsetX + this.EstimatedWidth;
                    double top = MouseArgs.ClientY - MouseArgs.OffsetY;

                    // verify the viewport is up to date
                    var viewport = await JSRuntime.InvokeAsync<valdetor.BlockViews.CommonViews.Process.SuperDocumentViewport>("getViewport");

                    Position = new PopupPosition { Left = left, Top = top };
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so the popup event is still published.
                MessageService.LogError("Context menu SetPosition error.", ex);
            }

        }


    }
}
