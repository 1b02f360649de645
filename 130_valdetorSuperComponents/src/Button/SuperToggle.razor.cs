using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.Super.Components.Button
{
    /// <summary>
    /// The studio's on/off switch. Starts in ToggleState when it is first shown (callers that set a new
    /// state remount it), flips on each click and reports the new state through OnToggled; while
    /// Disabled it takes no clicks.
    /// </summary>
    public class SuperToggle : ComponentBase
    {
        [Parameter]
        public bool ToggleState { get; set; }

        [Parameter]
        public EventCallback<bool> OnToggled { get; set; }

        [Parameter]
        public bool Disabled { get; set; }

        private bool IsOn { get; set; }

        protected override void OnInitialized()
        {
            IsOn = ToggleState;
        }

        private async Task HandleClick()
        {
            if (Disabled)
            {
                return;
            }

            IsOn = !IsOn;
            await OnToggled.InvokeAsync(IsOn);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "role", "switch");
            builder.AddAttribute(3, "aria-checked", IsOn ? "true" : "false");
            builder.AddAttribute(4, "disabled", Disabled);
            builder.AddAttribute(5, "class", "tw-relative tw-inline-flex tw-h-6 tw-w-11 tw-flex-shrink-0 tw-rounded-full tw-border-2 tw-border-transparent tw-transition-colors "
                + (IsOn ? "tw-bg-primary" : "tw-bg-gray-200")
                + (Disabled ? " tw-opacity-50 tw-cursor-not-allowed" : " tw-cursor-pointer"));
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create(this, HandleClick));
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "tw-inline-block tw-h-5 tw-w-5 tw-rounded-full tw-bg-white tw-shadow tw-transition "
                + (IsOn ? "tw-translate-x-5" : "tw-translate-x-0"));
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
