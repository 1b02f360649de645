/*
 * Renders one clickable template tile: a bordered image box, an optional badge laid over the
 * image's bottom-right corner, and the template name underneath. NotebookTemplatesHelper builds
 * the image address from the navigator's base URI and the template id. A click anywhere on the
 * tile passes the current TemplateInfo to the OnSelected callback.
 */
using System.Security.Claims;
using valdetor.Api.Dto;
using valdetor.Studio.Shared.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace valdetor.Studio.Shared.Components.Notebook
{
    public class MCLTemplateComponent : ComponentBase
    {
        [Parameter]
        public ValdetorGlobalTemplateInfo? TemplateInfo { get; set; }

        [Parameter]
        public EventCallback<ValdetorGlobalTemplateInfo?> OnSelected { get; set; }

        [Parameter]
        public bool ShowGlobalBadge { get; set; }

        [Inject]
        public NavigationManager Navigator { get; set; } = default!;

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Returns null without calling the helper when no NavigationManager is present. A null
        /// TemplateInfo still reaches the helper, with a null template id.
        /// </summary>
        private string? GetImageUrl()
        {
            if(this.Navigator == null) return null;  
            return NotebookTemplatesHelper.GetImageUrl(this.Navigator.BaseUri, this.TemplateInfo?.NotebookTemplateId);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-space-y-2 tw-w-48 hover:tw-text-bold tw-cursor-pointer");
            // The lambda reads TemplateInfo when the click fires, not when the tree is built. The
            // parent therefore gets the value current at click time, which may be null.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await this.OnSelected.InvokeAsync(this.TemplateInfo)));

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-relative tw-h-36 tw-overflow-hidden tw-w-full tw-rounded-lg tw-border tw-border-secondary hover:tw-border-2 tw-flex tw-items-center tw-justify-center tw-bg-background");

            builder.OpenElement(5, "img");
            builder.AddAttribute(6, "class", "tw-object-contain tw-h-full tw-w-full tw-rounded-lg");
            builder.AddAttribute(7, "src", GetImageUrl());
            builder.CloseElement();

            // The badge is the only other child of the relative image box. Its absolute position
            // and the inline !important offsets pin it to the bottom-right corner over the image.
            if (this.ShowGlobalBadge)
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "tw-absolute tw-bottom-2 tw-right-2 tw-z-30 tw-bg-blue-600 tw-text-white tw-rounded-full tw-p-2 tw-shadow-lg");
                // The localizer looks up the tooltip text on every render.
                builder.AddAttribute(10, "title", L["Notebook.GlobalTemplateTenantAdminOnly"].Value);
                builder.AddAttribute(11, "style", "bottom: 0.5rem !important; right: 0.5rem !important;");
                builder.AddMarkupContent(12, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 20 20\" fill=\"currentColor\" class=\"tw-w-5 tw-h-5\"><path fill-rule=\"evenodd\" d=\"M10 18a8 8 0 100-16 8 8 0 000 16zM4.332 8.027a6.012 6.012 0 011.912-2.706C6.512 5.73 6.974 6 7.5 6A1.5 1.5 0 019 7.5V8a2 2 0 004 0 2 2 0 011.523-1.943A5.977 5.977 0 0116 10c0 .34-.028.675-.083 1H15a2 2 0 00-2 2v.878A2.25 2.25 0 0110.75 16h-1.5A2.25 2.25 0 017 13.75V13a2 2 0 00-2-2v-.09a1.5 1.5 0 01-.83-2.74l.173-.345A6.001 6.001 0 014.332 8.027z\" clip-rule=\"evenodd\"></path></svg>");
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "tw-text-xs tw-text-center");
            builder.AddContent(16, this.TemplateInfo?.Name);
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
