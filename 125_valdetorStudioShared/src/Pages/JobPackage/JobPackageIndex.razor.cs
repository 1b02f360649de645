/*
 * Renders a page, open only to users meeting the ManageTenantsPolicy, that lists the packages
 * stored in BasePath and lets the user upload a .zip. OnInitialized makes sure the folder exists
 * and fills Files before the first render. BuildRenderTree draws a hidden file input behind a
 * label and one row per entry in Files. When a file is picked, HandleUploadPackage checks its
 * size, name and extension, writes it into BasePath and reloads Files, and problems are reported
 * through MessageService instead of being thrown.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Studio.Shared.Layout;
using Microsoft.Extensions.Logging;
using valdetor.Shared.Services;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;
using System;

namespace valdetor.Studio.Shared.Pages.JobPackage;

/// <summary>
/// The page that lists the jobs packages
/// </summary>
[Authorize(Policy = "ManageTenantsPolicy")]
[Layout(typeof(ValdetorLayout))]
[Route("/jobpackages")]
public class JobPackageIndex : ComponentBase
{
    /// <summary>
    /// The path where the job packages are stored
    /// </summary>
    public string BasePath { get; set; } = @"C:\inetpub\wwwroot\gateway\wwwroot\jobpackages";

    /// <summary>
    /// Full paths as returned by Directory.GetFiles; empty until OnInitialized runs, and replaced
    /// as a whole array on each reload.
    /// </summary>
    public string[] Files { get; private set; } = [];

    /// <summary>
    /// Maximum file size, until we can move to chunking. Dependent on IIS Request Filtering and Web config
    /// </summary>
    public long MaxFileSize { get; set; } = 1024 * 1024 * 250;

    /// <summary>
    /// Not marked required; every call goes through ?. so without it the warnings, errors and
    /// success messages are skipped.
    /// </summary>
    [Inject]
    public valdetor.Shared.Services.MessageService MessageService { get; set; }

    [Inject]
    public required IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; }

    protected override void OnInitialized()
    {
        // Initialize on start 
        _ = Directory.CreateDirectory(BasePath);
        // These are full paths, so the list trims them with Path.GetFileName. The list is filled
        // here and again after each upload.
        Files = Directory.GetFiles(BasePath);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-w-full tw-max-w-screen-3xl tw-mx-auto tw-space-y-3");

        builder.OpenElement(2, "div");
        builder.AddContent(3, L["JobPackage.Title"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(4, "\r\n    ");

        // Upload button
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "tw-w-full tw-flex tw-justify-end");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "tw-overflow-hidden");
        builder.OpenElement(9, "label");
        builder.AddAttribute(10, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 hover:tw-text-headertext-hover tw-group");
        // Ties the label to the input whose id is set below, so clicking the icon or text opens
        // the file picker while the input itself stays visually hidden.
        builder.AddAttribute(11, "for", "inputFile");
        builder.AddMarkupContent(12, "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\"><path d=\"M16 10c3.469 0 2 4 2 4s4-1.594 4 2v6h-10v-12h4zm.827-2h-6.827v16h14v-8.842c0-2.392-4.011-7.158-7.173-7.158zm-8.827 12h-6v-16h4l2.102 2h3.898l2-2h4v2.145c.656.143 1.327.391 2 .754v-4.899h-3c-1.229 0-2.18-1.084-3-2h-8c-.82.916-1.771 2-3 2h-3v20h8v-2zm2-18c.553 0 1 .448 1 1s-.447 1-1 1-1-.448-1-1 .447-1 1-1zm4 18h6v-1h-6v1zm0-2h6v-1h-6v1zm0-2h6v-1h-6v1z\"></path></svg>\r\n                ");
        builder.OpenElement(13, "span");
        builder.AddAttribute(14, "class", "tw-flex-1 tw-px-3 tw-text-xs tw-font-bold");
        builder.AddContent(15, L["JobPackage.Upload"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(16, "\r\n                ");
        builder.OpenComponent<InputFile>(17);
        // Created with this as receiver, so after the handler finishes the component re-renders
        // and the refreshed Files list appears.
        builder.AddComponentParameter(18, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleUploadPackage));
        builder.AddComponentParameter(19, "id", "inputFile");
        builder.AddComponentParameter(20, "class", "tw-sr-only");
        builder.AddComponentParameter(21, "accept", ".zip");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(22, "\r\n    ");

        // List of the uploaded packages
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "tw-space-y-2");
        // The same sequence numbers are reused on every pass of the loop, as the render tree diff
        // expects for repeated content.
        foreach (var file in Files)
        {
            builder.OpenElement(25, "div");
            builder.AddContent(26, Path.GetFileName(file));
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Handles upload of the job package file.
    /// </summary>
    /// <param name="e">The event arguements that hold the file</param>
    /// <returns>Nothing</returns>
    private async Task HandleUploadPackage(InputFileChangeEventArgs e)
    {
        try
        {
            if (e.File != null)
            {
                IBrowserFile selectedFile = e.File;

                // Check the size of the file
                if (selectedFile.Size > MaxFileSize)
                {
                    MessageService?.ShowWarning(L["JobPackage.UnsupportedFileSize"]);
                    return;
                }

                if (String.IsNullOrEmpty(selectedFile.Name))
                {
                    MessageService?.ShowWarning(L["JobPackage.UnsupportedFilename"]);
                    return;
                }

                var extension = Path.GetExtension(selectedFile.Name);
                // Ordinal, case-sensitive match: "a.zip" and "b.tar.zip" pass, but "report.ZIP" is
                // rejected.
                if(!(extension == ".zip"))
                {
                    MessageService?.ShowWarning(L["JobPackage.UnsupportedFileType"]);
                    return;
                }

                // GetFileName keeps only the last segment of the browser-supplied name, e.g.
                // "dir/x.zip" is stored as "x.zip" under BasePath.
                var path = Path.Combine(BasePath, Path.GetFileName(selectedFile.Name));
                // FileMode.Create replaces any existing package with the same name.
                await using FileStream fs = new(path, FileMode.Create);
                // With this read limit the stream throws if more than MaxFileSize bytes arrive;
                // that exception reaches the catch below.
                await selectedFile.OpenReadStream(MaxFileSize).CopyToAsync(fs);
                MessageService?.ShowSuccess(L["JobPackage.UploadSuccess"]);
                Files = Directory.GetFiles(BasePath);

            }
        }
        catch (Exception ex)
        {
            MessageService?.ShowError(ex);

        }
    }
}
