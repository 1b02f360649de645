/*
 * Renders a tenant-logo settings page by building its render tree by hand, and handles logo upload
 * and deletion for the current tenant. On initialization it builds the list of allowed extensions
 * from the names of ELogoImageExtention and obtains tenant storage. An upload is checked for
 * extension and size, turned into bytes, and saved under the lowercased tenant name as "logo" plus
 * its extension. After an upload or a delete, ApplicationState.UpdateLogo is called and the page
 * re-renders. Each render reads ApplicationState.LogoUrl to decide whether to show the delete
 * button and the preview image.
 */
using valdetor.Engine.Storage;
using valdetor.Shared.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.Shared.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Super.Components.Button;
using valdetor.ComponentBus;
using valdetor.Shared.Events;

namespace valdetor.Studio.Shared.Pages.Settings.Components
{
    public class CompanyLogoComponent : ComponentBase
    {
        /// <summary>
        /// Static HTML fragments, emitted verbatim through AddMarkupContent in BuildRenderTree;
        /// they hold no dynamic values.
        /// </summary>
        private const string HeaderMarkup =
            "<div class=\"tw-py-4 tw-flex tw-flex-shrink-0\"><h2 class=\"tw-font-Poppins tw-font-semibold tw-text-2xl tw-text-headertext\">Tenant Logo</h2></div>";

        private const string AboutMarkup =
            "<div class=\"tw-w-full tw-rounded-lg tw-border tw-border-gray-200 tw-p-8 tw-mb-6\" style=\"background-color: #E6E8F7;\">" +
            "<div class=\"tw-flex tw-items-center tw-space-x-3 tw-mb-3\">" +
            "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-6 tw-h-6 tw-text-primary\" viewBox=\"0 0 24 24\" fill=\"currentColor\">" +
            "<path fill-rule=\"evenodd\" d=\"M1.5 6a2.25 2.25 0 012.25-2.25h16.5A2.25 2.25 0 0122.5 6v12a2.25 2.25 0 01-2.25 2.25H3.75A2.25 2.25 0 011.5 18V6zM3 16.06V18c0 .414.336.75.75.75h16.5A.75.75 0 0021 18v-1.94l-2.69-2.689a1.5 1.5 0 00-2.12 0l-.88.879.97.97a.75.75 0 11-1.06 1.06l-5.16-5.159a1.5 1.5 0 00-2.12 0L3 16.061zm10.125-7.81a1.125 1.125 0 112.25 0 1.125 1.125 0 01-2.25 0z\" clip-rule=\"evenodd\"></path></svg>\r\n" +
            "<h3 class=\"tw-text-xl tw-font-semibold\">About Tenant Logo</h3></div>\r\n" +
            "<p class=\"tw-text-sm tw-text-gray-700 tw-leading-relaxed tw-mb-2\">Upload a custom logo to brand your organization's application experience. The logo will appear in the navigation header and login pages for users in your tenant.</p>\r\n" +
            "<p class=\"tw-text-sm tw-text-gray-700 tw-leading-relaxed\">Supported formats: PNG, JPG, SVG. Recommended dimensions: 200x50 pixels or similar aspect ratio for best results.</p></div>";

        private const string UploadLabelMarkup =
            "<label class=\"tw-inline-flex tw-justify-center tw-items-center tw-mb-0 tw-rounded-lg tw-bg-primary tw-cursor-pointer tw-text-white tw-h-10 tw-text-sm tw-font-medium tw-px-6 tw-space-x-2 hover:tw-bg-primary/90 tw-transition-colors\" for=\"inputFile\">" +
            "<svg fill=\"currentColor\" height=\"18\" viewBox=\"0 0 24 24\" width=\"18\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M0 0h24v24H0z\" fill=\"none\"></path>\r\n" +
            "<path d=\"M9 16h6v-6h4l-7-7-7 7h4zm-4 2h14v2H5z\"></path></svg>\r\n" +
            "<span>Upload Logo</span></label>\r\n";

        private const string NoLogoMarkup =
            "<div class=\"tw-text-center tw-text-gray-400\">" +
            "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-16 tw-h-16 tw-mx-auto tw-mb-3 tw-opacity-50\" fill=\"none\" viewBox=\"0 0 24 24\" stroke=\"currentColor\">" +
            "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M4 16l4.586-4.586a2 2 0 012.828 0L16 16m-2-2l1.586-1.586a2 2 0 012.828 0L20 14m-6-6h.01M6 20h12a2 2 0 002-2V6a2 2 0 00-2-2H6a2 2 0 00-2 2v12a2 2 0 002 2z\"></path></svg>\r\n" +
            "<p class=\"tw-font-medium\">No logo uploaded</p>\r\n" +
            "<p class=\"tw-text-sm tw-mt-1\">Upload a logo to see it here</p></div>";

        /// <summary>
        /// Supplies the tenant name and LogoUrl; upload and delete dereference it without a null
        /// check, so a missing cascade surfaces as an exception caught in those methods.
        /// </summary>
        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        private ILogger<CompanyLogoComponent> Log { get; set; }

        [Inject]
        public MessageService MessageService { get; set; }

        [Inject]
        public ISessionBus SessionBus { get; set; }

        private string AcceptableFileTypes { get; set; }

        /// <summary>
        /// Holds a byte count, 5 × 1024 × 1024 = 5242880, compared directly with IBrowserFile.Size.
        /// </summary>
        private long maxFileSizeMB = 5242880; // 5MB

        private bool Uploaded { get; set; }

        public List<string> FileTypes { get; private set; }

        public ITenantStorage TenantStorage { get; private set; }

        /// <summary>
        /// Both steps share one try, so if building the extension list throws, TenantStorage is
        /// never assigned; errors are only reported when MessageService is injected.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                SetAcceptableFileType();
                TenantStorage = ValdetorStorageHelper.GetTenantStorage();
            }
            catch (Exception ex)
            {
                MessageService?.ShowError(ex);
            }
        }

        private void SetAcceptableFileType()
        {
            FileTypes = new List<string>();
            // Each enum name becomes an extension with a leading dot, so a member named png would
            // yield ".png"; upload and delete both depend on these names matching real file
            // extensions.
            foreach (string logoImageExtensionType in Enum.GetNames<ELogoImageExtention>())
            {
                FileTypes.Add($".{logoImageExtensionType}");
            }

            // With an empty enum, AcceptableFileTypes stays null and the InputFile gets no accept
            // filter; otherwise it becomes a comma list such as ".png,.jpg".
            if (FileTypes.Any())
            {
                AcceptableFileTypes = string.Join(",", FileTypes);
            }
        }

        private async Task DeleteTenantLogo()
        {
            try
            {
                // Delete all logo files with any extension
                var tenantName = (ApplicationState.GetCurrentTenantName() ?? "").ToLowerInvariant();
                // The saved file's extension isn't tracked, so every possible "logo.<name>" is
                // removed to cover whichever one exists.
                foreach (var extension in Enum.GetNames(typeof(ELogoImageExtention)))
                {
                    TenantStorage?.DeleteIfExists(tenantName, $"logo.{extension}");
                }

                ApplicationState.UpdateLogo();
                // Yields once so the state refresh completes before re-rendering, which hides the
                // delete button and shows the empty preview once LogoUrl is blank.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception exception)
            {
                MessageService?.ShowError(exception);
            }
        }

        /// <summary>
        /// Float division in two steps, e.g. 5242880 / 1024 = 5120, then / 1024 = 5, which the size
        /// warning prints as "5MB".
        /// </summary>
        private double ConvertBytesToMegabytes(long bytes)
        {
            return (bytes / 1024f) / 1024f;
        }

        private async Task HandleOnChange(InputFileChangeEventArgs args)
        {
            try
            {
                // Clears the success flag and re-renders before any validation, so a rejected file
                // leaves it false.
                Uploaded = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                var file = args?.File;
                // A null event argument or a missing file ends the handler silently.
                if (file == null)
                    return;

                string fileExtension = Path.GetExtension(file.Name);
                // List.Contains compares case-sensitively, so ".PNG" fails when the list holds
                // ".png"; if FileTypes were null, null == false is false and the check is skipped.
                if (FileTypes?.Contains(fileExtension) == false)
                {
                    MessageService?.ShowWarning($"Unsupported file type. Please upload a logo of the following file type: {string.Join(' ', FileTypes)} ");
                    return;
                }
                // Strictly greater, so a file of exactly 5242880 bytes passes.
                if (file.Size > maxFileSizeMB)
                {
                    MessageService?.ShowWarning($"Unsupported file size. Please upload a logo file no greater than {ConvertBytesToMegabytes(maxFileSizeMB)}MB.");
                    return;
                }

                // Keeps the uploaded extension's original casing, while the tenant folder below is
                // lowercased.
                var fileName = $"logo{Path.GetExtension(file.Name)}";

                string tenantName = ApplicationState.GetCurrentTenantName() ?? "";

                var tenantLogoPath = tenantName.ToLowerInvariant();

                // A raster image is resized to fit within 500×500 in its own content type (an SVG
                // file is kept as uploaded), and the read stream is capped at 512000 bytes; a
                // larger result throws while copying and is reported by the catch below.
                using (var memoryStream = new MemoryStream())
                {
                    var image = fileExtension == ".svg" ? file : await file.RequestImageFileAsync(file.ContentType, 500, 500);
                    using Stream logo = image.OpenReadStream(maxAllowedSize: 512000);
                    await logo.CopyToAsync(memoryStream);
                    memoryStream.Seek(0, SeekOrigin.Begin);

                    // Saves the full buffer; TenantStorage is called without a null check, so a
                    // failed initialization throws here and is shown by the catch.
                    await TenantStorage.SaveBytesAsync(tenantLogoPath, fileName, memoryStream.ToArray());

                    // Refreshes application state before publishing, so subscribers to
                    // UpdatedLogoEvent read the new logo.
                    ApplicationState.UpdateLogo();

                    // Notifies other listeners on the session bus that the logo changed; with no
                    // bus injected this step is skipped.
                    SessionBus?.Publish(new UpdatedLogoEvent());

                    Uploaded = true;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception exception)
            {
                MessageService?.ShowError(exception);
            }
        }

        /// <summary>
        /// Sequence numbers are fixed literals per source position, as Blazor's diffing expects;
        /// reusing or reordering them across branches would confuse the diff.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "tw-h-full tw-overflow-y-auto tw-pr-2");
            builder.AddMarkupContent(3, HeaderMarkup);
            builder.AddMarkupContent(4, AboutMarkup);

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-flex tw-flex-col tw-space-y-6 tw-pb-6");

            // Logo management card
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-p-6");
            builder.AddMarkupContent(9, "<h3 class=\"tw-text-lg tw-font-semibold tw-text-headertext tw-mb-4\">Logo Management</h3>\r\n");
            builder.AddMarkupContent(10, "<p class=\"tw-text-sm tw-text-bodytext tw-mb-4\">Upload or remove your organization's custom logo.</p>\r\n");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "tw-flex tw-items-center tw-space-x-4");
            // The label's for="inputFile" points at the hidden InputFile's id below, so clicking
            // the styled label opens the file picker.
            builder.AddMarkupContent(13, UploadLabelMarkup);

            builder.OpenComponent<InputFile>(14);
            // Creating the callback with this as receiver makes Blazor re-render this component
            // after HandleOnChange finishes.
            builder.AddComponentParameter(15, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleOnChange));
            builder.AddComponentParameter(16, "id", "inputFile");
            builder.AddComponentParameter(17, "class", "tw-hidden");
            builder.AddComponentParameter(18, "accept", AcceptableFileTypes);
            builder.CloseComponent();

            // The delete button appears only when a non-blank LogoUrl exists, so there is nothing
            // to delete otherwise.
            if (!string.IsNullOrWhiteSpace(ApplicationState?.LogoUrl))
            {
                builder.OpenComponent<SuperButton>(19);
                builder.AddComponentParameter(20, "ButtonStyle", ButtonStyle.Outline);
                builder.AddComponentParameter(21, "ButtonClassColor", "danger");
                builder.AddComponentParameter(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteTenantLogo));
                // ChildContent is passed as a RenderFragment holding the button caption.
                builder.AddAttribute(23, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(24, "Delete Logo");
                }));
                builder.CloseComponent();
            }

            // Closes the upload/delete row, then the management card.
            builder.CloseElement();
            builder.CloseElement();

            // Logo preview card
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-p-6");
            builder.AddMarkupContent(28, "<h3 class=\"tw-text-lg tw-font-semibold tw-text-headertext tw-mb-4\">Logo Preview</h3>\r\n");
            builder.AddMarkupContent(29, "<p class=\"tw-text-sm tw-text-bodytext tw-mb-4\">Preview of your organization's current logo.</p>\r\n");

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "tw-border tw-border-gray-200 tw-rounded-lg tw-p-8 tw-bg-gray-50 tw-flex tw-items-center tw-justify-center tw-min-h-[200px]");
            // Same LogoUrl test as the delete button, so the placeholder and the delete button
            // never show together.
            if (string.IsNullOrWhiteSpace(ApplicationState?.LogoUrl))
            {
                builder.AddMarkupContent(32, NoLogoMarkup);
            }
            else
            {
                builder.OpenElement(33, "img");
                builder.AddAttribute(34, "class", "tw-max-w-full tw-max-h-64 tw-object-contain");
                builder.AddAttribute(35, "src", ApplicationState?.LogoUrl ?? "");
                builder.AddAttribute(36, "alt", "Tenant Logo");
                builder.CloseElement();
            }
            // Closes the preview frame and card, then the column container and the outer scroll
            // container.
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
