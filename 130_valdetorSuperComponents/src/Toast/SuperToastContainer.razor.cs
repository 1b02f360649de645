using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Super.Components.Toast
{
    /// <summary>
    /// The stack of toasts in the page corner. AddToast shows a ToastMessage, coloured by its Type,
    /// until it is closed or, when it has a Timeout (milliseconds), until that time has passed.
    /// </summary>
    public class SuperToastContainer : ComponentBase
    {
        public List<ToastMessage> Toasts { get; } = new();

        public async Task AddToast(ToastMessage message)
        {
            if (message == null)
            {
                return;
            }

            Toasts.Add(message);
            await InvokeAsync(StateHasChanged);

            var timeout = Convert.ToInt32(message.Timeout);
            if (timeout > 0)
            {
                _ = RemoveAfter(message, timeout);
            }
        }

        private async Task RemoveAfter(ToastMessage message, int timeout)
        {
            await Task.Delay(timeout);
            await RemoveToast(message);
        }

        public async Task RemoveToast(ToastMessage message)
        {
            if (Toasts.Remove(message))
            {
                await InvokeAsync(StateHasChanged);
            }
        }

        private static string GetColorClass(ToastMessage message)
        {
            return message.Type.ToString().ToLowerInvariant() switch
            {
                "success" => "tw-border-green-500 tw-text-green-700",
                "error" or "danger" => "tw-border-danger tw-text-danger",
                "warning" => "tw-border-yellow-500 tw-text-yellow-700",
                _ => "tw-border-primary tw-text-primary"
            };
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-fixed tw-bottom-4 tw-right-4 tw-z-50 tw-flex tw-flex-col tw-space-y-2");
            foreach (var toast in Toasts)
            {
                builder.OpenElement(2, "div");
                builder.SetKey(toast);
                builder.AddAttribute(3, "role", "alert");
                builder.AddAttribute(4, "class", "tw-flex tw-items-start tw-space-x-3 tw-min-w-64 tw-max-w-md tw-p-3 tw-rounded-lg tw-border-l-4 tw-bg-background tw-shadow " + GetColorClass(toast));
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "tw-flex-1");
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "tw-font-semibold");
                builder.AddContent(9, toast.Title);
                builder.CloseElement();
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "tw-text-bodytext tw-text-sm");
                builder.AddContent(12, toast.Content);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(13, "button");
                builder.AddAttribute(14, "type", "button");
                builder.AddAttribute(15, "aria-label", "Close");
                builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveToast(toast)));
                builder.AddContent(17, "×");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
