/*
 * Shows the latest keep-alive message from the cascaded application state inside an invisible div,
 * and re-renders each time the state raises its keep-alive event. It subscribes on initialization
 * and unsubscribes on disposal.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.Studio.Shared.Components
{
    public class KeepAliveComponent : ComponentBase, IDisposable
    {
        [Parameter]
        public string KeepAliveIntervalMessage { get; set; } = string.Empty;

        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        protected override void OnInitialized()
        {
            // ApplicationState must already be cascaded when this runs, because subscribing to an
            // event on a null reference throws.
            ApplicationState.OnApplicationKeepAlive += UpdateKeepAlive;
            base.OnInitialized();
        }

        private async Task UpdateKeepAlive(string arg)
        {
            KeepAliveIntervalMessage = arg;

            // need to wait 1 millisecond to ensure the StateHasChanged effect is applied after setting value of 'KeepAliveIntervalMessage' above
            await Task.Delay(1);
            // InvokeAsync runs the re-render on the component's dispatcher, whichever thread
            // raised the event.
            await InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            // Removing the handler stops the application state from keeping and calling a disposed
            // component.
            ApplicationState.OnApplicationKeepAlive -= UpdateKeepAlive;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-absolute tw-z-0 tw-invisible");
            builder.AddContent(2, KeepAliveIntervalMessage);
            builder.CloseElement();
        }
    }
}
