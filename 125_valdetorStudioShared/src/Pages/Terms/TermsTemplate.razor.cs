/*
 * Frames the terms pages: it centers a panel with a logo, a "Terms of Service" heading and the
 * caller's ChildContent, sized by the Width and Height parameters. The first render uses a default
 * logo. After that render the component checks tenant storage for a tenant logo file and
 * re-renders with its URL if one exists.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using valdetor.Engine.Storage;
using valdetor.Shared.Enums;
using valdetor.Shared.Services;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.Terms
{
    public class TermsTemplate : ComponentBase
    {
        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required NavigationManager Navigator { get; set; }

        [Inject]
        private ILogger<Index> Log { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        /// <summary>
        /// Width and Height are inserted unchanged into the inline style, so callers pass CSS
        /// lengths such as "90%".
        /// </summary>
        [Parameter]
        public string Width { get; set; } = "100%";

        [Parameter]
        public string Height { get; set; } = "100%";

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        private string LogoUrl { get; set; }

        protected override void OnInitialized()
        {
            // Default logo path. It stays in use if no tenant logo is found or the lookup fails.
            LogoUrl = "img/logo-dark-text.png";
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // If tenant storage is missing, this throws outside the try block, so the catch
                // below does not handle it.
                var tenantStorage = ValdetorStorageHelper.GetTenantStorage();

                if (tenantStorage == null)
                {
                    throw new ArgumentNullException("tenantStorage is null");
                }

                try
                {
                    // Probes logo.{name} for each ELogoImageExtention name in declaration order,
                    // and the first existing file wins. For a tenant T and a matching name X, the
                    // URL is {BaseUri}internal/image/T/logo.X.
                    foreach (var extension in Enum.GetNames(typeof(ELogoImageExtention)))
                    {
                        if (tenantStorage.FileExists(ApplicationState.GetCurrentTenantName(), $"logo.{extension}"))
                        {
                            LogoUrl = $"{Navigator.BaseUri}internal/image/{ApplicationState.GetCurrentTenantName()}/logo.{extension}";
                            break;
                        }
                    }
                } catch (Exception e)
                {
                    // Any lookup error is only logged, and the default or an already-found URL is
                    // kept.
                    Log.LogError(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                } finally
                {
                    if (string.IsNullOrEmpty(LogoUrl))
                    {
                        LogoUrl = "img/logo-dark-text.png";
                    }
                    // The short delay yields before the re-render is queued on the component's
                    // dispatcher, so the new LogoUrl shows after the first render has finished.
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-bg-containerwrapper-alternate tw-h-full tw-flex tw-items-center tw-justify-center");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-bg-background tw-space-y-8 tw-p-8");
            builder.AddAttribute(4, "style", "width: " + Width + "; height: " + Height);
            builder.OpenElement(5, "img");
            builder.AddAttribute(6, "src", LogoUrl);
            builder.AddAttribute(7, "alt", "valdetor company logo");
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n        ");
            builder.AddMarkupContent(9, "<span class=\"tw-text-secondary tw-font-Poppins tw-font-medium tw-text-2xl tw-text-center\">Terms of Service</span>\r\n        ");
            builder.AddContent(10, ChildContent);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
