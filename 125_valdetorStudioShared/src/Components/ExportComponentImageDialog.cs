using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Shared.Components
{
    /// <summary>
    /// Takes a PNG picture of a page element (a dashboard panel, a process map, an off-screen
    /// dashboard copy) with the html-to-image script the site loads, shows it, and offers it for
    /// download. When the element is not in the page, its parent element is taken instead.
    /// </summary>
    public class ExportComponentImageDialog : ComponentBase
    {
        [Parameter]
        public string ElementId { get; set; }

        [Parameter]
        public string ParentElementId { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        [Inject]
        public required IJSRuntime JSRuntime { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Inject]
        public MessageService? MessageService { get; set; }

        /// <summary>
        /// The picture as a data URL, null until it is taken.
        /// </summary>
        public string? ImageDataUrl { get; private set; }

        /// <summary>
        /// The element exists in the page only after the layout has rendered the dialog's caller,
        /// so the picture is taken after the first render.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!firstRender)
            {
                return;
            }

            try
            {
                await using var element = await FindElement(ElementId) ?? await FindElement(ParentElementId);
                if (element == null)
                {
                    MessageService?.ShowError(L["Dashboard.ExportImage"].Value);
                    return;
                }
                ImageDataUrl = await JSRuntime.InvokeAsync<string>("htmlToImage.toPng", element, new { backgroundColor = "white" });
                StateHasChanged();
            }
            catch (Exception ex)
            {
                MessageService?.ShowError(L["Dashboard.ExportImage"].Value, ex);
            }
        }

        private async Task<IJSObjectReference?> FindElement(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            return await JSRuntime.InvokeAsync<IJSObjectReference?>("document.getElementById", id);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "60%");
            builder.AddComponentParameter(2, "IsDialogShown", true);
            builder.AddComponentParameter(3, "OnCloseDialog", EventCallback.Factory.Create(this, () => OnClose.InvokeAsync()));
            builder.AddAttribute(4, "Header", (RenderFragment)(header => header.AddContent(5, L["Dashboard.ExportImage"].Value)));
            builder.AddAttribute(6, "Body", (RenderFragment)(body =>
            {
                if (ImageDataUrl == null)
                {
                    body.OpenElement(7, "div");
                    body.AddAttribute(8, "class", "tw-p-6 tw-text-center tw-text-headertext");
                    body.AddContent(9, L["Status.Loading"].Value);
                    body.CloseElement();
                }
                else
                {
                    body.OpenElement(10, "img");
                    body.AddAttribute(11, "src", ImageDataUrl);
                    body.AddAttribute(12, "class", "tw-max-w-full tw-max-h-[60vh] tw-mx-auto tw-border");
                    body.CloseElement();
                }
            }));
            builder.AddAttribute(13, "Footer", (RenderFragment)(footer =>
            {
                footer.OpenElement(14, "div");
                footer.AddAttribute(15, "class", "tw-flex tw-justify-end tw-space-x-3");
                if (ImageDataUrl != null)
                {
                    // The data URL is the whole file, so a plain download link saves it.
                    footer.OpenElement(16, "a");
                    footer.AddAttribute(17, "href", ImageDataUrl);
                    footer.AddAttribute(18, "download", $"{ElementId ?? ParentElementId}.png");
                    footer.AddAttribute(19, "class", "tw-bg-primary tw-text-white tw-py-2 tw-px-3 tw-rounded-lg tw-text-sm");
                    footer.AddContent(20, L["Action.Download"].Value);
                    footer.CloseElement();
                }
                footer.OpenComponent<SuperButton>(21);
                footer.AddComponentParameter(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClose.InvokeAsync()));
                footer.AddComponentParameter(23, "ButtonStyle", ButtonStyle.Outline);
                footer.AddAttribute(24, "ChildContent", (RenderFragment)(text => text.AddContent(25, L["Action.Close"].Value)));
                footer.CloseComponent();
                footer.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
