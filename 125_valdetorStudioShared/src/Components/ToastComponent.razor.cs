/*
 * Hosts a single toast container and passes every toast raised through the injected MessageService
 * into it. The handler subscribed in OnInitialized calls ShowToast, which can add a toast only
 * once the container reference has been captured during render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Shared.Extensions;
using valdetor.Shared.Services;
using valdetor.Super.Components.Toast;

namespace valdetor.Studio.Shared.Components
{
    public class ToastComponent : ComponentBase
    {
        [Inject]
        public required MessageService MessageService { get; set; }

        public SuperToastContainer? SuperNotificationToast { get; set; }

        protected override void OnInitialized()
        {
            MessageService.OnShowToast += async (ToastMessage x) => { await ShowToast(x); };
        }

        public async Task ShowToast(ToastMessage message)
        {
            try
            {
                // An empty or whitespace title is replaced by the display name of the message
                // type.
                if (string.IsNullOrWhiteSpace(message.Title))
                {
                    message.Title = message.Type.GetDisplayName();
                }

                if (SuperNotificationToast is not null)
                {
                    await SuperNotificationToast.AddToast(message);
                }

                // Yields once before requesting a re-render; InvokeAsync runs StateHasChanged on
                // the renderer's context, because the event may be raised off it.
                await Task.Delay(1);

                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperToastContainer>(0);
            builder.AddComponentReferenceCapture(1, value => SuperNotificationToast = (SuperToastContainer)value);
            builder.CloseComponent();
        }
    }
}
