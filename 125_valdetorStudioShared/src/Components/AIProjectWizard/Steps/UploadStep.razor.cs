/*
 * Copies a CSV event log that the user picks in the browser to a uniquely named file under the
 * system temp folder, then reports that file's path, the original name and the size to the parent
 * through OnFileUploaded. HandleFileSelected checks the extension and a size cap. It then copies
 * the file in 512 KB chunks, updating a percent progress value and re-rendering after each chunk.
 * IsUploading, UploadProgress and UploadError are the view state for the step. RemoveFile deletes
 * the temp file whose path the shared State holds and clears that state's file fields.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using valdetor.Studio.Shared.Components.AIProjectWizard.Models;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Components.AIProjectWizard.Steps
{
    /// <summary>
    /// Wizard step: upload area and file display for CSV event log upload.
    /// </summary>
    public partial class UploadStep : ComponentBase
    {
        [Inject]
        private IStringLocalizer<SharedResources> L { get; set; } = null!;

        [Inject]
        private IJSRuntime JS { get; set; } = null!;

        [Parameter]
        public AIProjectWizardState State { get; set; } = null!;

        [Parameter]
        public Guid TenantId { get; set; }

        [Parameter]
        public EventCallback<(string TempFilePath, string OriginalFileName, long FileSize)> OnFileUploaded { get; set; }

        private InputFile? FileInputRef;
        private bool IsUploading = false;
        private int UploadProgress = 0;
        private string? UploadError = null;

        private async Task TriggerFileSelect()
        {
            // Use JavaScript to programmatically click the hidden file input
            if (FileInputRef?.Element != null)
            {
                // The id passed here must be the one on the hidden file input. The Element check
                // only confirms that the InputFile has been rendered before the click is sent.
                await JS.InvokeVoidAsync("eval",
                    "document.getElementById('aiProjectCsvUpload').click()");
            }
        }

        private async Task HandleFileSelected(InputFileChangeEventArgs e)
        {
            var file = e.File;
            if (file == null)
                return;

            // Validate file type
            if (!file.Name.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
            {
                UploadError = L["AIWizard.Upload.Error.InvalidFileType"];
                return;
            }

            // Validate file size (max 1GB)
            if (file.Size > 1_073_741_824)
            {
                // The cap is 1_073_741_824 bytes (1024³, 1 GiB). OpenReadStream gets the same
                // value below, so a file that passes this check is not rejected by the stream.
                UploadError = L["AIWizard.Upload.Error.FileTooLarge"];
                return;
            }

            IsUploading = true;
            UploadProgress = 0;
            UploadError = null;
            // Re-rendering here shows the uploading state before the first await on the file data.
            StateHasChanged();

            string? partialPath = null;
            try
            {
                // Create temp directory
                var tempDir = Path.Combine(Path.GetTempPath(), "valdetor", "aiproject");
                Directory.CreateDirectory(tempDir);

                // Generate unique filename
                var tempFileName = $"{Guid.NewGuid():N}.csv";
                var tempFilePath = Path.Combine(tempDir, tempFileName);
                // The path stays set while the copy may be incomplete, so the catch block can
                // delete a half-written file.
                partialPath = tempFilePath;

                // Stream file to disk
                const int bufferSize = 524_288; // 512KB buffer
                var buffer = new byte[bufferSize];
                long totalRead = 0;

                await using (var stream = file.OpenReadStream(maxAllowedSize: 1_073_741_824, CancellationToken.None))
                await using (var fileStream = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize, true))
                {
                    int bytesRead;
                    while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await fileStream.WriteAsync(buffer, 0, bytesRead);
                        // For a 2,000,000-byte file, the first 524,288-byte chunk gives
                        // 524,288*100/2,000,000 = 26 percent. The multiplication is done in long
                        // so large sizes do not overflow. An empty file never enters the loop, so
                        // there is no division by zero.
                        totalRead += bytesRead;

                        // Update progress
                        UploadProgress = (int)((totalRead * 100) / file.Size);
                        StateHasChanged();
                    }

                    // Notify parent of successful upload
                    partialPath = null;
                    // The path is cleared before the callback, so an exception from the parent's
                    // handler is shown as an upload error but does not delete the finished file.
                    await OnFileUploaded.InvokeAsync((tempFilePath, file.Name, file.Size));
                }
            }
            catch (Exception ex)
            {
                // The localized message is formatted with the exception text; a partly written
                // temp file is removed.
                if (partialPath != null && File.Exists(partialPath))
                {
                    try
                    {
                        File.Delete(partialPath);
                    }
                    catch
                    {
                        // Ignore cleanup errors
                    }
                }
                UploadError = L["AIWizard.Upload.Error.UploadFailed", ex.Message];
            }
            finally
            {
                // This runs after both success and failure, so the upload indicator is turned off
                // either way.
                IsUploading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Delete failures are swallowed, so the state's file fields are cleared even if the file
        /// stays on disk.
        /// </summary>
        private void RemoveFile()
        {
            // Clean up temp file
            if (!string.IsNullOrEmpty(State.CsvFilePath) && File.Exists(State.CsvFilePath))
            {
                try
                {
                    File.Delete(State.CsvFilePath);
                }
                catch
                {
                    // Ignore cleanup errors
                }
            }

            State.CsvFilePath = null;
            State.OriginalFileName = null;
            State.FileSize = 0;
            UploadError = null;
        }

        /// <summary>
        /// Thresholds are powers of 1024. For example, 1,572,864 bytes is at least 1024² but below
        /// 1024³, so it prints as 1.5 MB. Sizes of 1024³ bytes or more use two decimals in GB.
        /// </summary>
        private string FormatFileSize(long bytes)
        {
            if (bytes < 1024)
                return $"{bytes} B";
            if (bytes < 1024 * 1024)
                return $"{bytes / 1024.0:F1} KB";
            if (bytes < 1024 * 1024 * 1024)
                return $"{bytes / (1024.0 * 1024):F1} MB";

            return $"{bytes / (1024.0 * 1024 * 1024):F2} GB";
        }
    }
}
