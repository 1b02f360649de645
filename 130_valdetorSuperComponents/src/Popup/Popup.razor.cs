/*
 * Code-behind for a Blazor popup whose parameters set placement, content, overlay colour and close
 * behaviour. GetPopupStyle turns the optional Position offsets into an inline CSS string. OnClose
 * raises OnClosePopup after a short delay unless DisableOverlayClick is set.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Super.Components.Popup
{
    public partial class Popup
    {
        [Parameter]
        public EventCallback OnClosePopup { get; set; }

        [Parameter]
        public PopupPosition Position { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public bool DisableOverlayClick { get; set; } = false;

        [Parameter]
        public string OverlayaBackgroundColor { get; set; } = "rgba(255, 255, 255, 0.1)";

        /// <summary>
        /// Adds a pixel declaration only for each non-null side. Invariant formatting keeps a dot
        /// decimal separator, so Left=12.5 with Top=null gives "left:12.5px;". With no Position,
        /// the popup is pinned to the top-left corner.
        /// </summary>
        private String GetPopupStyle()
        {
            if (Position != null)
            {
                StringBuilder style = new StringBuilder();

                if (Position?.Left != null)
                {
                    style.Append(FormattableString.Invariant($"left:{Position.Left}px;"));
                }

                if (Position?.Top != null)
                {
                    style.Append(FormattableString.Invariant($"top:{Position.Top}px;"));
                }

                if (Position?.Right != null)
                {
                    style.Append(FormattableString.Invariant($"right:{Position.Right}px;"));
                }

                if (Position?.Bottom != null)
                {
                    style.Append(FormattableString.Invariant($"bottom:{Position.Bottom}px;"));
                }

                return style.ToString();
            }

            return "left:0px;top:0px";
        }

        private async Task OnClose()
        {
            // When DisableOverlayClick is true this method does nothing, so OnClosePopup is not
            // raised from here.
            if (DisableOverlayClick == false)
            {
                await Task.Delay(10);
                await OnClosePopup.InvokeAsync(EventCallback.Empty);
            }
        }
    }
}
