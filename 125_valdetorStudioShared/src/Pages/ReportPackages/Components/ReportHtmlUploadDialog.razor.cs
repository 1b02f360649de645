/*
 * Shows a modal form that takes one .html or .htm file, a name and an optional description, and
 * hands them to ReportPackageService.UploadHtmlAsync for the tenant and project held in the
 * cascaded application state. Picking a file runs HandleFileSelectedAsync, which checks the
 * extension and the 25 MB cap and then either stores the IBrowserFile or clears the selection
 * fields. The name and description inputs write their fields on every keystroke. IsFormValid is
 * recomputed on each render and gates the submit button. HandleSubmitAsync buffers the file into
 * memory, calls the service and maps the returned entity to a list-item DTO for OnUploaded. The
 * markup is built by hand in BuildRenderTree, with header, body and footer fragments passed to
 * SuperDialog.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Studio.Api.Dto.ReportPackages;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Shared.Pages.ReportPackages.Components;

/// <summary>
/// Dialog for uploading a single HTML page as a Report Package through
/// ReportPackageService.UploadHtmlAsync.
/// On success OnUploaded fires with the new package DTO.
/// </summary>
public class ReportHtmlUploadDialog : ComponentBase
{
    /// <summary>
    /// Supplies the current tenant name, project id and user display name, which are read only at
    /// submit time, not when the dialog opens.
    /// </summary>
    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    [Inject]
    public required ReportPackageService PackageService { get; set; }

    [Inject]
    public required ILogger<ReportHtmlUploadDialog> Logger { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>
    /// Receives the mapped DTO after a successful upload. The dialog does not hide itself, so the
    /// parent must stop rendering it.
    /// </summary>
    [Parameter]
    public EventCallback<ReportPackageListItemDto> OnUploaded { get; set; }

    protected string Name { get; set; } = string.Empty;
    protected string? Description { get; set; }
    protected string? SelectedFileName { get; set; }
    protected long SelectedFileSizeBytes { get; set; }
    protected bool IsUploading { get; set; }
    protected bool HasError { get; set; }
    protected string? ErrorMessage { get; set; }

    /// <summary>
    /// Set together with SelectedFileName and SelectedFileSizeBytes. Every rejection path in
    /// HandleFileSelectedAsync resets all three, so a stale file can't be submitted after a bad
    /// pick.
    /// </summary>
    private IBrowserFile? _selectedFile;

    /// <summary>
    /// Flat 25 MB cap on the selected HTML file.
    /// </summary>
    private const long MaxHtmlSizeBytes = 25L * 1024 * 1024;

    /// <summary>
    /// A zero-byte file passes selection but fails the size &gt; 0 test here, so the submit button
    /// stays disabled for empty files.
    /// </summary>
    protected bool IsFormValid =>
        !string.IsNullOrWhiteSpace(Name)
        && _selectedFile != null
        && SelectedFileSizeBytes > 0
        && SelectedFileSizeBytes <= MaxHtmlSizeBytes;

    /// <summary>
    /// Runs on each change of the InputFile and validates it in order: missing file, extension,
    /// then size. Each rejected case returns after re-rendering, so only a file that passes all
    /// three checks is stored.
    /// </summary>
    private async Task HandleFileSelectedAsync(InputFileChangeEventArgs e)
    {
        try
        {
            // Clears the message from an earlier pick, so a valid new file hides an old extension
            // or size error.
            HasError = false;
            ErrorMessage = null;

            var browserFile = e.File;
            if (browserFile == null)
            {
                _selectedFile = null;
                SelectedFileName = null;
                SelectedFileSizeBytes = 0;
                await InvokeAsync(StateHasChanged);
                return;
            }

            // Only the last extension counts, and the comparison ignores case. For example,
            // "page.HTML" gives ".HTML" and is accepted, "page.html.txt" gives ".txt" and is
            // rejected, and a name with no extension gives an empty string and is rejected.
            var extension = Path.GetExtension(browserFile.Name);
            if (!string.Equals(extension, ".html", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(extension, ".htm", StringComparison.OrdinalIgnoreCase))
            {
                HasError = true;
                ErrorMessage = L["ReportPackages.Error.HtmlExtensionRequired"];
                _selectedFile = null;
                SelectedFileName = null;
                SelectedFileSizeBytes = 0;
                await InvokeAsync(StateHasChanged);
                return;
            }

            // The accept attribute on the picker only filters what the browser offers, so
            // extension and size are checked again here.
            if (browserFile.Size > MaxHtmlSizeBytes)
            {
                HasError = true;
                ErrorMessage = L["ReportPackages.Error.HtmlTooLarge"];
                _selectedFile = null;
                SelectedFileName = null;
                SelectedFileSizeBytes = 0;
                await InvokeAsync(StateHasChanged);
                return;
            }

            _selectedFile = browserFile;
            SelectedFileName = browserFile.Name;
            SelectedFileSizeBytes = browserFile.Size;

            // Default Name to the filename (without extension) so the user doesn't have to type it.
            if (string.IsNullOrWhiteSpace(Name))
            {
                // An already typed name is kept. Only the last extension is stripped, so
                // "report.v2.html" becomes "report.v2".
                Name = Path.GetFileNameWithoutExtension(browserFile.Name);
            }

            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to read selected file in {Component}", nameof(ReportHtmlUploadDialog));
            HasError = true;
            ErrorMessage = "Failed to read the selected file.";
            await InvokeAsync(StateHasChanged);
        }
    }

    private void HandleNameInput(ChangeEventArgs e)
    {
        // A null input value becomes an empty string, which keeps Name non-null for the Trim call
        // at submit time.
        Name = e.Value?.ToString() ?? string.Empty;
    }

    private void HandleDescriptionInput(ChangeEventArgs e)
    {
        Description = e.Value?.ToString();
    }

    /// <summary>
    /// Exceptions thrown by the parent's close handler are logged and swallowed, so the dialog
    /// stays usable.
    /// </summary>
    private async Task HandleCancelAsync()
    {
        try
        {
            await OnClose.InvokeAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to close upload dialog in {Component}", nameof(ReportHtmlUploadDialog));
        }
    }

    private async Task HandleSubmitAsync()
    {
        try
        {
            // Repeats the button's own guard, because the handler could otherwise run with an
            // invalid form.
            if (!IsFormValid || _selectedFile == null)
            {
                return;
            }

            HasError = false;
            ErrorMessage = null;
            IsUploading = true;
            // Re-renders before the long awaits so the spinner appears and both buttons disable
            // while the file is copied and sent.
            await InvokeAsync(StateHasChanged);

            var tenantName = ApplicationState.ApplicationStateContainer?.CurrentTenant?.Name;
            var projectId = ApplicationState.ApplicationStateContainer?.CurrentProject?.ProjectId;

            // The early return still passes through the finally block, which clears IsUploading
            // and re-renders so this message becomes visible.
            if (string.IsNullOrEmpty(tenantName) || projectId == null)
            {
                HasError = true;
                ErrorMessage = "No tenant or project is currently selected.";
                return;
            }

            var uploadedBy = ApplicationState.ApplicationStateContainer?.CurrentUser?.DisplayName;

            using var memoryStream = new MemoryStream();
            // OpenReadStream with this limit throws if the file is larger, and the catch below
            // turns that into an error message. The browser stream is disposed when this block
            // ends, so the content is first copied into memory.
            using (var browserStream = _selectedFile.OpenReadStream(maxAllowedSize: MaxHtmlSizeBytes))
            {
                await browserStream.CopyToAsync(memoryStream);
            }

            // Rewinds after the copy. Without it the service would read from the end of the stream
            // and get no bytes.
            memoryStream.Position = 0;

            // The name is trimmed, and a blank or whitespace-only description is sent as null
            // rather than as an empty string.
            var result = await PackageService.UploadHtmlAsync(
                projectId: projectId.Value,
                tenantName: tenantName,
                htmlStream: memoryStream,
                originalFilename: _selectedFile.Name,
                name: Name.Trim(),
                description: string.IsNullOrWhiteSpace(Description) ? null : Description.Trim(),
                uploadedBy: uploadedBy
            );

            // A missing Package is treated as a failure even when IsSuccess is true, so MapToDto
            // never receives null.
            if (!result.IsSuccess || result.Package == null)
            {
                HasError = true;
                ErrorMessage = ResolveLocalizedError(result);
                return;
            }

            var dto = MapToDto(result.Package);
            await OnUploaded.InvokeAsync(dto);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to upload HTML page in {Component}", nameof(ReportHtmlUploadDialog));
            HasError = true;
            // The raw exception text is appended to the message shown in the dialog.
            ErrorMessage = "Failed to upload HTML page: " + ex.Message;
        }
        finally
        {
            IsUploading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Known codes map to localized text. For example, "EMPTY_FILE" maps to the HtmlEmpty key,
    /// while an unknown code returns the service's ErrorMessage, or the Unknown key if that message
    /// is null.
    /// </summary>
    private string ResolveLocalizedError(ReportPackageUploadResult result)
    {
        // Map the service's error codes to localized strings. Fall back to the service's
        // message, or to unknown, for anything unexpected.
        return result.ErrorCode switch
        {
            "FILE_TOO_LARGE" => L["ReportPackages.Error.HtmlTooLarge"],
            "DISALLOWED_EXTENSION" => L["ReportPackages.Error.HtmlExtensionRequired"],
            "EMPTY_FILE" => L["ReportPackages.Error.HtmlEmpty"],
            _ => result.ErrorMessage ?? L["ReportPackages.Error.Unknown"]
        };
    }

    /// <summary>
    /// Copies the entity's fields one to one into the list-item DTO. A field added to the DTO stays
    /// unset unless it is also assigned here.
    /// </summary>
    private static ReportPackageListItemDto MapToDto(DatabaseRepository.Models.TblReportPackage entity)
    {
        return new ReportPackageListItemDto
        {
            PackageId = entity.PackageId,
            ProjectId = entity.ProjectId,
            Name = entity.Name,
            Description = entity.Description,
            EntryPoint = entity.EntryPoint,
            FileCount = entity.FileCount,
            SizeBytes = entity.SizeBytes,
            OriginalFilename = entity.OriginalFilename,
            UploadedBy = entity.UploadedBy,
            UploadedAt = entity.UploadedAt,
            DateModified = entity.DateModified
        };
    }
    /// <summary>
    /// Scales by 1024 at each step and formats with one decimal place. For example, 1023 gives
    /// "1023 B", 1536 gives "1.5 KB" and 5,242,880 gives "5.0 MB".
    /// </summary>
    protected static string FormatBytes(long bytes)
    {
        if (bytes < 1024) return $"{bytes} B";
        var kb = bytes / 1024.0;
        if (kb < 1024) return $"{kb:F1} KB";
        var mb = kb / 1024.0;
        return $"{mb:F1} MB";
    }

    /// <summary>
    /// Sequence numbers are fixed per call site so the renderer can diff consistently. Each
    /// fragment method keeps its own numbering starting from 0.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SuperDialog>(0);
        builder.AddComponentParameter(1, "Width", "500px");
        // Always passed as true, so whether the dialog is shown depends only on the parent
        // rendering this component.
        builder.AddComponentParameter(2, "IsDialogShown", true);
        builder.AddComponentParameter(3, "HideCloseButton", true);
        builder.AddComponentParameter(4, "Header", (RenderFragment)BuildHeader);
        builder.AddComponentParameter(5, "Body", (RenderFragment)BuildBody);
        builder.AddComponentParameter(6, "Footer", (RenderFragment)BuildFooter);
        builder.CloseComponent();
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-font-Poppins tw-font-semibold tw-text-xl tw-text-headertext");
        builder.AddContent(2, L["ReportPackages.HtmlUploadDialog.Title"].Value);
        builder.CloseElement();
    }

    private void BuildBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-w-full tw-space-y-4 tw-py-2");

        // File picker
        builder.OpenElement(2, "div");
        builder.OpenElement(3, "label");
        builder.AddAttribute(4, "class", "tw-block tw-text-sm tw-font-medium tw-text-bodytext tw-mb-1");
        builder.AddContent(5, L["ReportPackages.HtmlUploadDialog.FileLabel"].Value);
        builder.CloseElement();
        builder.OpenElement(6, "label");
        builder.AddAttribute(7, "class", "tw-flex tw-items-center tw-px-3 tw-py-2 tw-rounded-md tw-border tw-border-headertext/20 tw-bg-background hover:tw-bg-containerwrapper-alternate tw-cursor-pointer");
        builder.AddAttribute(8, "for", "reportHtmlFile");
        builder.AddMarkupContent(9, "<i class=\"fas fa-file-code tw-mr-2 tw-text-headertext-inactive\" aria-hidden=\"true\"></i>");
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "tw-flex-1 tw-text-sm tw-text-bodytext tw-truncate");
        builder.AddContent(12, SelectedFileName ?? L["ReportPackages.HtmlUploadDialog.Drop"].Value);
        builder.CloseElement();
        // The hidden input shares its id with the label's for attribute, so clicking the styled
        // label opens the file picker.
        builder.OpenComponent<InputFile>(13);
        builder.AddComponentParameter(14, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleFileSelectedAsync));
        builder.AddComponentParameter(15, "id", "reportHtmlFile");
        builder.AddComponentParameter(16, "class", "tw-sr-only");
        builder.AddComponentParameter(17, "accept", ".html,.htm");
        builder.CloseComponent();
        builder.CloseElement();
        // The size line disappears after a rejected pick, because every rejection resets the size
        // to 0.
        if (SelectedFileSizeBytes > 0)
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "tw-text-xs tw-text-headertext-inactive tw-mt-1");
            builder.AddContent(20, FormatBytes(SelectedFileSizeBytes));
            builder.CloseElement();
        }
        builder.CloseElement();

        // Name
        builder.OpenElement(21, "div");
        builder.OpenElement(22, "label");
        builder.AddAttribute(23, "class", "tw-block tw-text-sm tw-font-medium tw-text-bodytext tw-mb-1");
        builder.AddAttribute(24, "for", "reportHtmlName");
        builder.AddContent(25, L["ReportPackages.UploadDialog.NameLabel"].Value);
        builder.CloseElement();
        builder.OpenElement(26, "input");
        builder.AddAttribute(27, "id", "reportHtmlName");
        builder.AddAttribute(28, "type", "text");
        builder.AddAttribute(29, "class", "tw-w-full tw-px-3 tw-py-2 tw-text-sm tw-rounded-md tw-border tw-border-headertext/20 tw-bg-background tw-text-bodytext focus:tw-ring-2 focus:tw-ring-primary focus:tw-border-primary");
        builder.AddAttribute(30, "maxlength", "200");
        // Binding value to Name lets the name filled in from the file appear in the box. Each
        // keystroke runs HandleNameInput through an EventCallback, which re-renders and
        // re-evaluates the submit button.
        builder.AddAttribute(31, "value", Name);
        builder.AddAttribute(32, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleNameInput));
        builder.CloseElement();
        builder.CloseElement();

        // Description
        builder.OpenElement(33, "div");
        builder.OpenElement(34, "label");
        builder.AddAttribute(35, "class", "tw-block tw-text-sm tw-font-medium tw-text-bodytext tw-mb-1");
        builder.AddAttribute(36, "for", "reportHtmlDescription");
        builder.AddContent(37, L["ReportPackages.UploadDialog.DescriptionLabel"].Value);
        builder.CloseElement();
        builder.OpenElement(38, "textarea");
        builder.AddAttribute(39, "id", "reportHtmlDescription");
        builder.AddAttribute(40, "rows", "2");
        builder.AddAttribute(41, "class", "tw-w-full tw-px-3 tw-py-2 tw-text-sm tw-rounded-md tw-border tw-border-headertext/20 tw-bg-background tw-text-bodytext focus:tw-ring-2 focus:tw-ring-primary focus:tw-border-primary");
        builder.AddAttribute(42, "maxlength", "1000");
        builder.AddAttribute(43, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleDescriptionInput));
        // A textarea takes its text as child content rather than through a value attribute.
        builder.AddContent(44, Description);
        builder.CloseElement();
        builder.CloseElement();

        // Both conditions are needed, because the submit path sets HasError and ErrorMessage
        // separately before returning.
        if (HasError && !string.IsNullOrEmpty(ErrorMessage))
        {
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "tw-p-3 tw-rounded-lg tw-bg-danger/10 tw-border tw-border-danger/30 tw-text-danger tw-text-sm");
            builder.AddContent(47, ErrorMessage);
            builder.CloseElement();
        }

        if (IsUploading)
        {
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "tw-flex tw-items-center tw-text-sm tw-text-headertext-inactive");
            builder.AddMarkupContent(50, "<i class=\"fas fa-spinner fa-spin tw-mr-2\" aria-hidden=\"true\"></i>");
            builder.OpenElement(51, "span");
            builder.AddContent(52, L["ReportPackages.UploadDialog.Working"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void BuildFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

        builder.OpenComponent<SuperButton>(2);
        builder.AddComponentParameter(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancelAsync));
        builder.AddComponentParameter(4, "ButtonStyle", ButtonStyle.Secondary);
        // Cancel is blocked during an upload, so OnClose can't run while HandleSubmitAsync is
        // still awaiting the service.
        builder.AddComponentParameter(5, "Disabled", IsUploading);
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(content => content.AddContent(0, L["ReportPackages.UploadDialog.Cancel"].Value)));
        builder.CloseComponent();

        builder.OpenComponent<SuperButton>(7);
        builder.AddComponentParameter(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSubmitAsync));
        builder.AddComponentParameter(9, "ButtonStyle", ButtonStyle.Primary);
        // The button is disabled while uploading, which blocks a second submit before the first
        // one's finally block runs.
        builder.AddComponentParameter(10, "Disabled", !IsFormValid || IsUploading);
        builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(content => content.AddContent(0, L["ReportPackages.UploadDialog.Submit"].Value)));
        builder.CloseComponent();

        builder.CloseElement();
    }
}
