using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.Studio.Website.Components.Account.Shared
{
    /// <summary>
    /// Shows an account page's message: as an error when it starts with "Error", else as a success; nothing when empty.
    /// </summary>
    public class StatusMessage : ComponentBase
    {
        [Parameter]
        public string? Message { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (string.IsNullOrEmpty(Message))
            {
                return;
            }

            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", Message.StartsWith("Error") ? "alert alert-danger tw-text-danger" : "alert alert-success");
            __builder.AddAttribute(2, "role", "alert");
            __builder.AddContent(3, Message);
            __builder.CloseElement();
        }
    }
}
