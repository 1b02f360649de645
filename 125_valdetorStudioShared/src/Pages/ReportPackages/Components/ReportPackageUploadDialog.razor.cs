/*
 * Drives a modal that uploads a zipped report package into the current tenant's selected project.
 * Picking a file checks its size against the same cap that IsFormValid uses, and fills in the Name
 * if the user has not typed one. Typed fields are kept in properties that the render methods read
 * on every render. On submit, the whole browser file is buffered into memory and passed to the
 * package service with the trimmed form values. A failure shows a message resolved from the
 * result's error code, and a success hands the mapped DTO to OnUploaded. IsUploading locks both
 * buttons until the attempt ends.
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

namespace valdetor.Studio.Shared.Pages.ReportPackages.Components
{
    /// <summary>
    /// Modal dialog for uploading a ZIP-packaged interactive report into the current project.
    /// Accepts a .zip file, display name, optional description, and optional explicit entry
    /// point (auto-detected from index.html if left empty on the server).
    /// </summary>
    public class ReportPackageUploadDialog : ComponentBase
    {
        /// <summary>
        /// 50 × 1024 × 1024 = 52,428,800 bytes; a file of exactly this size is still accepted by
        /// IsFormValid.
        /// </summary>
        private const long MaxZipSizeBytes = 50L * 1024 * 1024;

        /// <summary>
        /// Supplies the current tenant, project and user that HandleSubmitAsync reads at upload
        /// time rather than at render time.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Inject]
        public required ReportPackageService PackageService { get; set; }

        [Inject]
        public required ILogger<ReportPackageUploadDialog> Logger { get; set; }

        /// <summary>
        /// Event callback invoked when the dialog should close.
        /// </summary>
        [Parameter]
        public EventCallback OnClose { get; set; }

        /// <summary>
        /// Event callback invoked with the newly uploaded package DTO.
        /// </summary>
        [Parameter]
        public EventCallback<ReportPackageListItemDto> OnUploaded { get; set; }

        // -- Form state -----------------------------------------------------

        protected string Name { get; set; } = string.Empty;
        /// <summary>
        /// Null or whitespace is sent to the service as null, so an empty box and a box of spaces
        /// count as "no description".
        /// </summary>
        protected string? Description { get; set; }
        /// <summary>
        /// Left blank, this is sent as null, which the class summary describes as the signal to
        /// auto-detect the entry point.
        /// </summary>
        protected string? EntryPoint { get; set; }
        /// <summary>
        /// Holds only the browser-side handle; the file's bytes are not read until
        /// HandleSubmitAsync opens a stream on it.
        /// </summary>
        private IBrowserFile? _selectedFile;
        /// <summary>
        /// Shown in the picker instead of the drop prompt; null means no usable file is selected.
        /// </summary>
        protected string? SelectedFileName { get; set; }
        /// <summary>
        /// Zero both means "no file" and hides the size hint in RenderBody.
        /// </summary>
        protected long SelectedFileSizeBytes { get; set; }

        /// <summary>
        /// True from the start of a submit until its finally block, and used to disable both footer
        /// buttons and show the spinner.
        /// </summary>
        protected bool IsUploading { get; set; }
        /// <summary>
        /// Paired with ErrorMessage; the error box renders only when this is true and the message
        /// is non-empty.
        /// </summary>
        protected bool HasError { get; set; }
        protected string? ErrorMessage { get; set; }

        /// <summary>
        /// Gates the Submit button and is checked again in HandleSubmitAsync, so a click that
        /// arrives before a re-render cannot upload an invalid form.
        /// </summary>
        protected bool IsFormValid
        {
            get
            {
                // Whitespace-only names are rejected here, so the later Name.Trim() always yields
                // a non-empty name.
                if (string.IsNullOrWhiteSpace(Name))
                {
                    return false;
                }
                // A zero-byte file is refused as well as a missing one.
                if (_selectedFile == null || SelectedFileSizeBytes <= 0)
                {
                    return false;
                }
                return SelectedFileSizeBytes <= MaxZipSizeBytes;
            }
        }

        // -- Event handlers ------------------------------------------------

        private async Task HandleFileSelectedAsync(InputFileChangeEventArgs e)
        {
            try
            {
                // Any earlier error is cleared before the new selection is judged, so a stale
                // message never outlives a new pick.
                HasError = false;
                ErrorMessage = null;

                var file = e.File;
                // With no file, the previous selection is dropped as well, which turns Submit off.
                if (file == null)
                {
                    _selectedFile = null;
                    SelectedFileName = null;
                    SelectedFileSizeBytes = 0;
                    await InvokeAsync(StateHasChanged);
                    return;
                }

                // Server-side authoritative cap is 50 MB. Mirror it here so
                // we reject obviously-too-large uploads before the browser
                // streams them over.
                if (file.Size > MaxZipSizeBytes)
                {
                    // The old selection is also cleared, so a valid earlier file cannot be
                    // submitted under an error about the new one.
                    HasError = true;
                    ErrorMessage = L["ReportPackages.Error.ZipTooLarge"];
                    _selectedFile = null;
                    SelectedFileName = null;
                    SelectedFileSizeBytes = 0;
                    await InvokeAsync(StateHasChanged);
                    return;
                }

                // All three values are set together; IsFormValid and the size hint depend on them
                // staying consistent.
                _selectedFile = file;
                SelectedFileName = file.Name;
                SelectedFileSizeBytes = file.Size;

                // Default the Name field from the filename if the user hasn't typed one yet.
                if (string.IsNullOrWhiteSpace(Name))
                {
                    // For example, "sales-q3.zip" becomes "sales-q3". Because this runs only while
                    // Name is blank, a name the user typed, or one derived from an earlier file,
                    // is kept.
                    Name = Path.GetFileNameWithoutExtension(file.Name);
                }

                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                // Any failure while the selection is handled lands here and is shown as a generic
                // message, leaving the previous selection fields as they were.
                Logger.LogError(ex, "Failed to read selected file in {Component}", nameof(ReportPackageUploadDialog));
                HasError = true;
                ErrorMessage = "Failed to read the selected file.";
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Bound to oninput, so Name follows every keystroke and IsFormValid is re-evaluated on the
        /// re-render that the EventCallback triggers.
        /// </summary>
        private void HandleNameInput(ChangeEventArgs e)
        {
            Name = e.Value?.ToString() ?? string.Empty;
        }

        private void HandleDescriptionInput(ChangeEventArgs e)
        {
            Description = e.Value?.ToString();
        }

        private void HandleEntryPointInput(ChangeEventArgs e)
        {
            EntryPoint = e.Value?.ToString();
        }

        /// <summary>
        /// Only asks the parent to close through OnClose; the dialog has no state of its own to
        /// reset.
        /// </summary>
        private async Task HandleCancelAsync()
        {
            try
            {
                await OnClose.InvokeAsync();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to close upload dialog in {Component}", nameof(ReportPackageUploadDialog));
            }
        }

        private async Task HandleSubmitAsync()
        {
            try
            {
                // Repeats the button's enabled check, so a stale click cannot start an upload with
                // an invalid form.
                if (!IsFormValid || _selectedFile == null)
                {
                    return;
                }

                HasError = false;
                ErrorMessage = null;
                IsUploading = true;
                // Rendering here makes the spinner and the disabled buttons appear before the slow
                // copy and upload begin.
                await InvokeAsync(StateHasChanged);

                var tenantName = ApplicationState.ApplicationStateContainer?.CurrentTenant?.Name;
                var projectId = ApplicationState.ApplicationStateContainer?.CurrentProject?.ProjectId;

                // This early return still runs the finally block, so IsUploading is reset and the
                // error is rendered.
                if (string.IsNullOrEmpty(tenantName) || !projectId.HasValue)
                {
                    HasError = true;
                    ErrorMessage = "No tenant or project is currently selected.";
                    return;
                }

                // May be null; it is passed on unchanged.
                var uploadedBy = ApplicationState.ApplicationStateContainer?.CurrentUser?.DisplayName;

                // Copy the browser file stream into a MemoryStream that the
                // server's SavePackageAsync can consume as a plain Stream.
                using var memoryStream = new MemoryStream();
                // The size argument lifts OpenReadStream's small default limit up to the same cap,
                // so a file within the cap can be read in full.
                using (var browserStream = _selectedFile.OpenReadStream(MaxZipSizeBytes))
                {
                    await browserStream.CopyToAsync(memoryStream);
                }
                // Rewinds after the copy; without it the service would start reading at the end of
                // the stream and see no bytes.
                memoryStream.Position = 0;

                // Blank input becomes null and anything else is trimmed, so "  index.html " is
                // sent as "index.html".
                var trimmedEntryPoint = string.IsNullOrWhiteSpace(EntryPoint) ? null : EntryPoint!.Trim();

                // The original file name goes to the service alongside the user-chosen display
                // name, which is trimmed here.
                var result = await PackageService.UploadAsync(
                    projectId.Value,
                    tenantName,
                    memoryStream,
                    _selectedFile.Name,
                    Name.Trim(),
                    string.IsNullOrWhiteSpace(Description) ? null : Description!.Trim(),
                    trimmedEntryPoint,
                    uploadedBy);

                // A success flag without a package is also treated as a failure, so MapToDto never
                // receives null.
                if (!result.IsSuccess || result.Package == null)
                {
                    HasError = true;
                    ErrorMessage = ResolveLocalizedError(result);
                    return;
                }

                var dto = MapToDto(result.Package);
                // Success only notifies the parent with the new DTO; OnClose is not invoked here,
                // so closing is left to the parent.
                await OnUploaded.InvokeAsync(dto);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to upload package in {Component}", nameof(ReportPackageUploadDialog));
                HasError = true;
                // The exception text is appended, for example "Failed to upload package: "
                // followed by the exception's own message.
                ErrorMessage = "Failed to upload package: " + ex.Message;
            }
            finally
            {
                // Runs on every exit path, including the early returns above, so the buttons are
                // always re-enabled.
                IsUploading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Maps the service's error codes to localized messages; HandleSubmitAsync calls it only
        /// after a failed upload.
        /// </summary>
        private string ResolveLocalizedError(ReportPackageUploadResult result)
        {
            // Any unlisted or null code falls back to the service's own message, and to the
            // generic localized text only when that message is null too.
            return result.ErrorCode switch
            {
                "ZIP_TOO_LARGE" => L["ReportPackages.Error.ZipTooLarge"],
                "INVALID_ZIP" => L["ReportPackages.Error.InvalidZip"],
                "TOO_MANY_FILES" => L["ReportPackages.Error.TooManyFiles"],
                "TOTAL_SIZE_TOO_LARGE" => L["ReportPackages.Error.TotalSizeTooLarge"],
                "FILE_TOO_LARGE" => L["ReportPackages.Error.FileTooLarge"],
                "PATH_TRAVERSAL" => L["ReportPackages.Error.PathTraversal"],
                "DISALLOWED_EXTENSION" => L["ReportPackages.Error.DisallowedExtension"],
                "NO_ENTRY_POINT" => L["ReportPackages.Error.NoEntryPoint"],
                _ => result.ErrorMessage ?? L["ReportPackages.Error.Unknown"],
            };
        }

        /// <summary>
        /// A straight field-by-field copy from the stored entity to the list DTO that OnUploaded
        /// passes to the parent.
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
                DateModified = entity.DateModified,
            };
        }

        /// <summary>
        /// Uses 1024-based units. 1023 gives "1023 B", 1536 gives "1.5 KB", and 5,242,880 gives
        /// "5.0 MB". Anything under 1,048,576 bytes stays in KB.
        /// </summary>
        protected static string FormatBytes(long bytes)
        {
            const long kb = 1024;
            if (bytes < kb)
            {
                return $"{bytes} B";
            }
            var kbs = (double)bytes / kb;
            if (kbs < kb)
            {
                return $"{kbs:F1} KB";
            }
            var mbs = kbs / kb;
            return $"{mbs:F1} MB";
        }

        // -- Rendering -----------------------------------------------------

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // IsDialogShown is fixed to true, so the dialog is visible whenever this component is
            // rendered, and the parent hides it by no longer rendering it.
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "500px");
            builder.AddComponentParameter(2, "IsDialogShown", true);
            // With the close button hidden, Cancel (through OnClose) and a successful upload
            // handled by the parent are the ways this dialog goes away.
            builder.AddComponentParameter(3, "HideCloseButton", true);
            // The fragments point at methods, so each render rebuilds the header, body and footer
            // from the current state.
            builder.AddComponentParameter(4, "Header", (RenderFragment)RenderHeader);
            builder.AddComponentParameter(8, "Body", (RenderFragment)RenderBody);
            builder.AddComponentParameter(87, "Footer", (RenderFragment)RenderFooter);
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders only the localized title inside the dialog header.
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-font-Poppins tw-font-semibold tw-text-xl tw-text-headertext");
            builder.AddContent(7, L["ReportPackages.UploadDialog.Title"].Value);
            builder.CloseElement();
        }

        /// <summary>
        /// Lays out the file picker, name, description and entry-point fields, followed by the
        /// error box and the spinner when they apply.
        /// </summary>
        private void RenderBody(RenderTreeBuilder builder)
        {
            const string labelClass = "tw-block tw-text-sm tw-font-medium tw-text-bodytext tw-mb-1";
            const string inputClass = "tw-w-full tw-px-3 tw-py-2 tw-text-sm tw-rounded-md tw-border tw-border-headertext/20 tw-bg-background tw-text-bodytext focus:tw-ring-2 focus:tw-ring-primary focus:tw-border-primary";
            const string hintClass = "tw-text-xs tw-text-headertext-inactive tw-mt-1";

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "tw-flex tw-flex-col tw-w-full tw-space-y-4 tw-py-2");

            // File picker
            builder.OpenElement(11, "div");
            builder.OpenElement(12, "label");
            builder.AddAttribute(13, "class", labelClass);
            builder.AddContent(14, L["ReportPackages.UploadDialog.FileLabel"].Value);
            builder.CloseElement();
            // Clicking this styled label opens the hidden file input through the shared
            // "reportPackageFile" id.
            builder.OpenElement(16, "label");
            builder.AddAttribute(17, "class", "tw-flex tw-items-center tw-px-3 tw-py-2 tw-rounded-md tw-border tw-border-headertext/20 tw-bg-background hover:tw-bg-containerwrapper-alternate tw-cursor-pointer");
            builder.AddAttribute(18, "for", "reportPackageFile");
            builder.AddMarkupContent(19, "<i class=\"fas fa-file-archive tw-mr-2 tw-text-headertext-inactive\" aria-hidden=\"true\"></i>");
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "tw-flex-1 tw-text-sm tw-text-bodytext tw-truncate");
            // Shows the chosen file's name once one is accepted, and the localized drop prompt
            // otherwise.
            builder.AddContent(22, SelectedFileName ?? L["ReportPackages.UploadDialog.Drop"].Value);
            builder.CloseElement();
            // Rendered inside the label but visually hidden by the screen-reader-only class, so
            // the label acts as the visible picker.
            builder.OpenComponent<InputFile>(24);
            builder.AddComponentParameter(25, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleFileSelectedAsync));
            builder.AddComponentParameter(26, "id", "reportPackageFile");
            builder.AddComponentParameter(27, "class", "tw-sr-only");
            // The accept filter only narrows the browser's picker; the size checks in code still
            // apply.
            builder.AddComponentParameter(28, "accept", ".zip");
            builder.CloseComponent();
            builder.CloseElement();
            // The size hint appears only after a file passes the size check, because rejected or
            // cleared selections reset the size to zero.
            if (SelectedFileSizeBytes > 0)
            {
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", hintClass);
                builder.AddContent(31, FormatBytes(SelectedFileSizeBytes));
                builder.CloseElement();
            }
            builder.CloseElement();

            // Name
            builder.OpenElement(33, "div");
            builder.OpenElement(34, "label");
            builder.AddAttribute(35, "class", labelClass);
            builder.AddAttribute(36, "for", "reportPackageName");
            builder.AddContent(37, L["ReportPackages.UploadDialog.NameLabel"].Value);
            builder.CloseElement();
            builder.OpenElement(39, "input");
            builder.AddAttribute(40, "id", "reportPackageName");
            builder.AddAttribute(41, "type", "text");
            builder.AddAttribute(42, "class", inputClass);
            builder.AddAttribute(43, "maxlength", "200");
            // Writing Name back into the value lets the name derived from the file appear in the
            // box.
            builder.AddAttribute(44, "value", Name);
            builder.AddAttribute(45, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleNameInput));
            builder.CloseElement();
            builder.CloseElement();

            // Description
            builder.OpenElement(47, "div");
            builder.OpenElement(48, "label");
            builder.AddAttribute(49, "class", labelClass);
            builder.AddAttribute(50, "for", "reportPackageDescription");
            builder.AddContent(51, L["ReportPackages.UploadDialog.DescriptionLabel"].Value);
            builder.CloseElement();
            builder.OpenElement(53, "textarea");
            builder.AddAttribute(54, "id", "reportPackageDescription");
            builder.AddAttribute(55, "rows", "2");
            builder.AddAttribute(56, "class", inputClass);
            builder.AddAttribute(57, "maxlength", "1000");
            builder.AddAttribute(58, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleDescriptionInput));
            // The textarea shows the current Description as its content, since a textarea has no
            // value attribute for this.
            builder.AddContent(59, Description);
            builder.CloseElement();
            builder.CloseElement();

            // Entry point
            builder.OpenElement(61, "div");
            builder.OpenElement(62, "label");
            builder.AddAttribute(63, "class", labelClass);
            builder.AddAttribute(64, "for", "reportPackageEntryPoint");
            builder.AddContent(65, L["ReportPackages.UploadDialog.EntryPointLabel"].Value);
            builder.CloseElement();
            builder.OpenElement(67, "input");
            builder.AddAttribute(68, "id", "reportPackageEntryPoint");
            builder.AddAttribute(69, "type", "text");
            // The placeholder only hints at the usual entry point; an empty box still sends null.
            builder.AddAttribute(70, "placeholder", "index.html");
            builder.AddAttribute(71, "class", inputClass);
            builder.AddAttribute(72, "maxlength", "200");
            builder.AddAttribute(73, "value", EntryPoint);
            builder.AddAttribute(74, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleEntryPointInput));
            builder.CloseElement();
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", hintClass);
            builder.AddContent(78, L["ReportPackages.UploadDialog.EntryPointHint"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // The message is rendered as text content, not as markup.
            if (HasError && !string.IsNullOrEmpty(ErrorMessage))
            {
                builder.OpenElement(79, "div");
                builder.AddAttribute(80, "class", "tw-p-3 tw-rounded-lg tw-bg-danger/10 tw-border tw-border-danger/30 tw-text-danger tw-text-sm");
                builder.AddContent(81, ErrorMessage);
                builder.CloseElement();
            }

            // Shown only while IsUploading is true, which covers the stream copy as well as the
            // service call.
            if (IsUploading)
            {
                builder.OpenElement(82, "div");
                builder.AddAttribute(83, "class", "tw-flex tw-items-center tw-text-sm tw-text-headertext-inactive");
                builder.AddMarkupContent(84, "<i class=\"fas fa-spinner fa-spin tw-mr-2\" aria-hidden=\"true\"></i>");
                builder.OpenElement(85, "span");
                builder.AddContent(86, L["ReportPackages.UploadDialog.Working"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Puts Cancel and Submit side by side, right-aligned, with their enabled state taken from
        /// the upload and form state.
        /// </summary>
        private void RenderFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(88, "div");
            builder.AddAttribute(89, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

            builder.OpenComponent<SuperButton>(90);
            builder.AddComponentParameter(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancelAsync));
            builder.AddComponentParameter(92, "ButtonStyle", ButtonStyle.Secondary);
            // Cancel is disabled during an upload, so this dialog cannot be closed through it
            // while a submit is in progress.
            builder.AddComponentParameter(93, "Disabled", IsUploading);
            builder.AddComponentParameter(94, "ChildContent", (RenderFragment)(content =>
                content.AddContent(95, L["ReportPackages.UploadDialog.Cancel"].Value)));
            builder.CloseComponent();

            builder.OpenComponent<SuperButton>(97);
            builder.AddComponentParameter(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSubmitAsync));
            builder.AddComponentParameter(99, "ButtonStyle", ButtonStyle.Primary);
            // Disabled whenever IsFormValid fails or an upload is running, which keeps double
            // submits out through the button.
            builder.AddComponentParameter(100, "Disabled", !IsFormValid || IsUploading);
            builder.AddComponentParameter(101, "ChildContent", (RenderFragment)(content =>
                content.AddContent(102, L["ReportPackages.UploadDialog.Submit"].Value)));
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
