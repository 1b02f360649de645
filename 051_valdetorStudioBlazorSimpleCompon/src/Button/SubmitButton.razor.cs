/*
 * Renders a button whose click runs the OnClick callback while a white LoadingComponent replaces
 * its child content. HandleOnClick sets IsLoading and the disabled styling before awaiting the
 * callback, clears them afterwards, and calls StateHasChanged each time so BuildRenderTree shows
 * the current state. The component rewrites its own Disabled and CssClass parameters through
 * RenderDisabledCss, which adds or strips an opacity class. Errors in parameter handling or in the
 * click path are logged and passed to MessageService.ShowError.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.Shared.Services;
using valdetor.Studio.Blazor.SimpleComponents.Status;
using valdetor.Types;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Threading.Tasks;

namespace valdetor.Studio.Blazor.SimpleComponents.Button
{
    public class SubmitButton: ComponentBase
    {
        [Inject] ILogger<SubmitButton> Logger { get; set; }

        [Inject]
        protected MessageService MessageService { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public string CssClass { get; set; }

        [Parameter]
        public bool Disabled { get; set; }

        [Parameter] 
        public EventCallback OnClick { get; set; }

        

        private bool IsLoading { get; set; }
        private bool Reload { get; set; }

        protected override void OnInitialized()
        {
            IsLoading = false;
            // A blank or missing CssClass gets a default set of tw- prefixed classes, and a
            // supplied value is kept as given.
            if (string.IsNullOrWhiteSpace(CssClass))
            {
                CssClass = "tw-bg-primary tw-w-24 tw-h-12 tw-rounded-lg tw-text-white tw-text-sm tw-flex tw-justify-center tw-items-center";
            }
        }

        protected override void OnParametersSet()
        {
            try
            {
                // Reload stays true until the next OnAfterRender, so the disabled styling is
                // applied at most once per render cycle, and OnAfterRender knows a follow-up
                // render is wanted.
                if (!Reload)
                {
                    Reload = true;
                    RenderDisabledCss(Disabled);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"{this.GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
                MessageService.ShowError(ex);
            }
            
        }

        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender || Reload)
            {
                // Clearing Reload before StateHasChanged means the render it triggers does not
                // re-enter this branch.
                Reload = false;
                Task.Delay(1);
                StateHasChanged();
            }
        }

        private async void HandleOnClick()
        {
            try
            {
                // Clicks that arrive while an earlier OnClick is still awaited are ignored,
                // because IsLoading stays true until the finally block.
                if (!IsLoading)
                {
                    IsLoading = true;
                    RenderDisabledCss(true);
                    // Yielding before StateHasChanged lets the loading state render before the
                    // callback starts.
                    await Task.Delay(1);
                    StateHasChanged();
                    try
                    {
                        await OnClick.InvokeAsync();
                    }
                    finally
                    {
                        // These steps run even if OnClick throws, so IsLoading and the disabled
                        // styling are reset after an error.
                        IsLoading = false;
                        RenderDisabledCss(false);
                        await Task.Delay(1);
                        StateHasChanged();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"{this.GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// For example, CssClass "a b" becomes "a b tw-bg-opacity-50" when disabled, and enabling
        /// removes every " tw-bg-opacity-50", giving "a b" again.
        /// </summary>
        private void RenderDisabledCss(bool disabled)
        {
            Disabled = disabled;
            if (Disabled)
            {
                CssClass += " tw-bg-opacity-50";
            }
            else
            {
                CssClass = CssClass?.Replace(" tw-bg-opacity-50", "");
            }
        }        

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", CssClass);
            builder.AddAttribute(2, "disabled", Disabled);
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnClick));
            // While loading, the spinner takes the place of ChildContent inside the button.
            if (IsLoading)
            {
                builder.OpenComponent<LoadingComponent>(4);
                builder.AddComponentParameter(5, "Color", "white");
                builder.CloseComponent();
            }
            else
            {
                builder.AddContent(6, ChildContent);
            }
            builder.CloseElement();
        }
    }
}
