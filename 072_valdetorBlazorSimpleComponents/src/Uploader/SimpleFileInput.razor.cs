/*
 * Renders an upload button that works in one of two modes and passes the result to the parent
 * through callbacks. In Native mode, a hidden InputFile raises HandleOnChange, which checks type
 * and size and then copies the file to disk, a MemoryStream or a string through
 * CopyWithProgressAsync. In Compressed mode, a captured FileUploadComponent is driven through
 * FileUploadService: a click opens its dialog, a selection starts the upload, and its progress and
 * ready events update SelectedFiles and raise OnFileUploaded. Both modes share IsUploadingFile,
 * OriginalFileName and CurrentLoadingStatus, which drive a progress dialog, and both publish a log
 * event before calling the parent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using valdetor.Blazor.Components.CompressedFileUploader;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.Types;
using valdetor.Super.Components.Dialog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Blazor.SimpleComponents.Uploader
{
    public class SimpleFileInput : ComponentBase
    {
        /// <summary>
        /// Entries may be written with or without a leading dot. OnInitializedAsync also uses this
        /// list to choose between Native and Compressed mode.
        /// </summary>
        [Parameter] public List<string> SupportedFileTypes { get; set; } = new List<string>();
        /// <summary>
        /// The limit is in bytes. Native mode rejects larger files before reading and passes the
        /// limit to OpenReadStream; Compressed mode hands it to FileUploadService.
        /// </summary>
        [Parameter] public long MaxFileSize { get; set; } = 5368709120; // 5gb
        public string OriginalFileName { get; private set; }
        /// <summary>
        /// Overwritten on each upload. Native mode builds a unique name from the chosen file;
        /// Compressed mode copies the chosen file's original name.
        /// </summary>
        [Parameter] public string FileName { get; set; }
        [Parameter] public string BasePath { get; set; }
        [Parameter] public RenderFragment ButtonContent { get; set; }
        [Parameter] public string ButtonText { get; set; }
        [Parameter] public EventCallback<(string path, string OriginalFileName)> OnFileUploaded { get; set; }
        [Parameter] public EventCallback<MemoryStream> OnFileInMemoryUploaded { get; set; }
        [Parameter] public EventCallback<string> OnFileTextUploaded { get; set; }
        [Parameter] public EventCallback<double> OnFileProgress { get; set; }
        /// <summary>
        /// Made unique in OnInitializedAsync and shared by the label, the hidden InputFile, the
        /// FileUploadComponent and TriggerClick, so all of them address the same input element.
        /// </summary>
        private string FileInputId { get; set; } = "";
        /// <summary>
        /// Not a parameter: OnInitializedAsync sets it and BuildRenderTree switches on it.
        /// </summary>
        public EFileInputType FileInputType { get; set; } = EFileInputType.Native;
        /// <summary>
        /// Chooses how Native mode returns the file. Compressed mode always ends in OnFileUploaded
        /// with a path.
        /// </summary>
        [Parameter] public required EFileInputReturnType FileInputReturnType { get; set; }
        [Inject] public required FileUploadService FileUploadService { get; set; }
        [Inject] public required MessageService MessageService { get; set; }
        [Inject] public required IJSRuntime JSRuntime { get; set; }
        [Inject] public required valdetor.ComponentBus.ISessionBus SessionBus { get; set; }

        /// <summary>
        /// Used in Compressed mode only. It is filled from the component's selection and
        /// upload-started events and searched by Guid when progress or completion arrives.
        /// </summary>
        public List<FileDescriptor> SelectedFiles { get; private set; } = new List<FileDescriptor>();
        private FileUploadComponent? FileUploadComponentRef { get; set; }
        /// <summary>
        /// Holds the last whole percentage reported in Native mode, so OnFileProgress fires only
        /// when the rounded value changes.
        /// </summary>
        private int _lastPercentage = 0;
        /// <summary>
        /// While true, BuildRenderTree shows a modal progress dialog with no close button, so the
        /// dialog stays until code sets this back to false.
        /// </summary>
        public bool IsUploadingFile { get; private set; } = false;
        public string CurrentLoadingStatus { get; private set; }
        /// <summary>
        /// Lists the extensions that allow Compressed mode. They are lower case with a leading dot,
        /// so SupportedFileTypes entries must be in that form to match.
        /// </summary>
        private HashSet<string> NativeUploadExtensions = new HashSet<string> { ".zip", ".mzz", ".mz6", ".gz" };
        public long FileSize { get; private set; } = 0;

        /// <summary>
        /// Chooses the mode before the first render. For example, [".zip", ".GZ"] lower-cases to
        /// known extensions and keeps Compressed mode, while [".zip", ".csv"] or ["zip"] (no dot)
        /// contains an unknown entry and gives Native. An empty list has no unknown entry, so it
        /// keeps Compressed mode unless the static flag disables it.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            if (CyraNexStaticInfo.AdvanceUploaderDisabled)
                this.FileInputType = EFileInputType.Native;
            else
                this.FileInputType = EFileInputType.Compressed;

            if (SupportedFileTypes.Select(x => x.ToLowerInvariant()).Any(ext => !NativeUploadExtensions.Contains(ext)))
                this.FileInputType = EFileInputType.Native;

            // A GUID keeps the id unique when several instances share a page.
            FileInputId = $"file_input_{Guid.NewGuid()}";

            // FileUploadComponentRef is assigned only by the reference capture during rendering,
            // so this clear runs only if a reference already exists.
            if (this.FileInputType == EFileInputType.Compressed && this.FileUploadComponentRef != null)
            {
                await FileUploadService.ClearFiles(FileUploadComponentRef, () =>
                {
                    SelectedFiles?.Clear();
                    IsUploadingFile = false;
                });
            }
        }

        /// <summary>
        /// Builds the accept string for the input and the service, adding missing dots but keeping
        /// case: ["csv", ".TXT"] gives ".csv,.TXT". A null or empty list gives "*".
        /// </summary>
        private string GetFileTypes()
        {
            if (SupportedFileTypes == null || SupportedFileTypes.Count == 0)
                return "*";
            
            var list = SupportedFileTypes.Select(ext => ext.StartsWith(".") ? ext : "." + ext);
            return string.Join(',', list);
        }


        /// <summary>
        /// Handles Native mode: validates the selected file, then copies it to the target chosen by
        /// FileInputReturnType. Any exception, including those from the path checks or read limits,
        /// is shown as an error and closes the dialog.
        /// </summary>
        private async Task HandleOnChange(InputFileChangeEventArgs args)
        {
            try
            {
                if (args != null && args.File != null)
                {
                    // The extension is lower-cased and keeps its dot, so "Data.CSV" gives ".csv".
                    // A name without an extension gives an empty string, which matches no listed
                    // type.
                    var extension = Path.GetExtension(args.File.Name).ToLowerInvariant();
                    if (this.SupportedFileTypes != null && this.SupportedFileTypes.Count > 0)
                    {
                        // An empty list accepts every file, matching the "*" from GetFileTypes;
                        // listed types are compared with a leading dot.
                        if (!this.SupportedFileTypes.Select(x => (x.StartsWith(".") ? x : "." + x).ToLowerInvariant()).Contains(extension))
                        {
                            MessageService.ShowWarning($"Unsupported file type. Allowed types: {GetFileTypes()}, Current extension: {extension}");
                            return;
                        }
                    }

                    // Compared in bytes. The message converts the limit, so the default 5368709120
                    // shows as 5120MB.
                    if (args.File.Size > this.MaxFileSize)
                    {
                        MessageService.ShowWarning($"Unsupported file size. Please upload a file no greater than {ConvertBytesToMegabytes(this.MaxFileSize)}MB.");
                        return;
                    }

                    this.OriginalFileName = args.File.Name;
                    // The stored name gets a GUID suffix so repeated uploads of the same file land
                    // in different files: "report.csv" becomes "report_<guid>.csv".
                    this.FileName = $"{Path.GetFileNameWithoutExtension(args.File.Name)}_{Guid.NewGuid()}{extension}";

                    // Progress<T> posts reports to the SynchronizationContext current when it was
                    // built. The handler rounds to the nearest percent: 1000 of 3000 bytes gives
                    // (int)(0.5 + 33.33) = 33. OnFileProgress fires only on a change, but a
                    // re-render is requested on every report.
                    IProgress<long> progress = new Progress<long>(async value =>
                    {
                        int percentage = (int)(0.5 + 100.0 * value / args.File.Size);
                        if (_lastPercentage != percentage)
                        {
                            CurrentLoadingStatus = $"{percentage} %";
                            _lastPercentage = percentage;
                            await this.OnFileProgress.InvokeAsync(percentage);
                        }

                        await InvokeAsync(StateHasChanged);
                    });

                    // Set before the switch so LogUpload records the size for every return type.
                    this.FileSize = args.File.Size;

                    switch (this.FileInputReturnType)
                    {
                        case EFileInputReturnType.FilePath:

                            // Both checks throw into the catch below, which shows the error and
                            // closes the dialog.
                            if (string.IsNullOrWhiteSpace(BasePath))
                                throw new ArgumentNullException("A valid base path is required.");

                            if (string.IsNullOrWhiteSpace(FileName))
                                throw new ArgumentNullException("A valid file name is required.");

                            var filePath = Path.Combine(this.BasePath, this.FileName);

                            IsUploadingFile = true;
                            // The short delay yields so the dialog can render before the copy
                            // begins.
                            await Task.Delay(1);
                            await InvokeAsync(StateHasChanged);

                            using (var sourceStream = args.File.OpenReadStream(MaxFileSize))
                            {
                                // FileMode.Create replaces any existing file at this path. Both
                                // using blocks dispose their streams before the callback, so the
                                // file is complete and closed when the parent receives its path.
                                using (var destinationStream = new FileStream(
                                    filePath,
                                    FileMode.Create,
                                    FileAccess.ReadWrite,
                                    FileShare.ReadWrite))
                                {
                                    await CopyWithProgressAsync(sourceStream, destinationStream, progress);
                                }
                            }

                            IsUploadingFile = false;
                            await Task.Delay(1);
                            await InvokeAsync(StateHasChanged);

                            LogUpload();

                            await this.OnFileUploaded.InvokeAsync((filePath, this.OriginalFileName));
                            break;
                        case EFileInputReturnType.MemoryStream:
                            IsUploadingFile = true;
                            await InvokeAsync(StateHasChanged);

                            // The stream is disposed when this block ends, so
                            // OnFileInMemoryUploaded handlers must finish with it before their
                            // returned task completes.
                            using (var ms = new MemoryStream())
                            {
                                await CopyWithProgressAsync(args.File.OpenReadStream(MaxFileSize), ms, progress);
                                // Rewinds after the copy so the receiver reads from the start.
                                ms.Seek(0, SeekOrigin.Begin);

                                IsUploadingFile = false;
                                await InvokeAsync(StateHasChanged);

                                LogUpload();

                                await this.OnFileInMemoryUploaded.InvokeAsync(ms);
                            }
                            break;

                        case EFileInputReturnType.Text:
                            IsUploadingFile = true;
                            this.CurrentLoadingStatus = "Upload in progress.";
                            await InvokeAsync(StateHasChanged);

                            // Reads at most 512000 bytes whatever MaxFileSize is set to, and
                            // reading a larger file throws into the catch. This branch makes no
                            // progress reports and shows only the fixed status text.
                            var text = await new StreamReader(args.File.OpenReadStream(512000)).ReadToEndAsync();

                            IsUploadingFile = false;
                            await InvokeAsync(StateHasChanged);

                            LogUpload();

                            await this.OnFileTextUploaded.InvokeAsync(text);
                            break;
                        // Reached for any enum value not handled above. Nothing is read and the
                        // dialog was never opened.
                        default:
                            MessageService.ShowWarning("Unsupported return type.");
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // On any exception, IsUploadingFile is reset here so the progress dialog closes.
                IsUploadingFile = false;
                await InvokeAsync(StateHasChanged);
                MessageService.ShowError("Unable to upload file.", ex);
            }
        }

        /// <summary>
        /// Copies in 81920-byte chunks and reports the running total after each write. A
        /// 200000-byte file reports 81920, 163840 and 200000; an empty source reports nothing. A
        /// null progress is allowed.
        /// </summary>
        private async Task CopyWithProgressAsync(Stream source, Stream destination, IProgress<long> progress)
        {
            var buffer = new byte[81920]; // 80 KB
            long totalBytesCopied = 0;
            int bytesRead;

            while ((bytesRead = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                await destination.WriteAsync(buffer.AsMemory(0, bytesRead));
                totalBytesCopied += bytesRead;
                progress?.Report(totalBytesCopied);
            }
        }

        /// <summary>
        /// Handles a Compressed-mode selection: keeps the first file's name for the dialog and the
        /// callback, opens the progress dialog and starts the upload at once. With a null or empty
        /// selection, the names keep their earlier values, but the upload is still triggered.
        /// </summary>
        private async Task HandleFilesSelected(List<FileDescriptor> selectedFiles)
        {
            SelectedFiles = selectedFiles;
            if (selectedFiles != null && selectedFiles.Count > 0)
            {
                var fileInfo = selectedFiles.First();
                this.FileName = fileInfo.FileOriginalName;
                this.OriginalFileName = fileInfo.FileOriginalName;
            }
            IsUploadingFile = true;
            await InvokeAsync(StateHasChanged);
            await TriggerFileUpload(); // trigger the upload process
        }

        /// <summary>
        /// Replaces the selection with the list the component reports when the upload starts;
        /// HandleFileProgress and HandleFileUploaded look up its Guid values.
        /// </summary>
        private async Task HandleFilesUploadStarted(List<FileDescriptor> uploadedFiles)
        {
            SelectedFiles = uploadedFiles;
            await Task.Delay(1);
            await this.InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Handles completion of one file. The result path is BasePath, then the file's guid as a
        /// folder, then its full name, for example BasePath/abc/data.zip. A missing BasePath or an
        /// unknown guid throws and is shown as an error.
        /// </summary>
        private async Task HandleFileUploaded((string FileName, string guid) fileInfo)
        {
            try
            {
                ArgumentException.ThrowIfNullOrWhiteSpace(this.BasePath, nameof(BasePath));
                var file = this.SelectedFiles?.FirstOrDefault(x => x.Guid == fileInfo.guid);
                ArgumentException.ThrowIfNullOrWhiteSpace(file?.FileFullName);
                if (file != null)
                {
                    file.PercentProgress = 100;
                    IsUploadingFile = false;
                    await InvokeAsync(StateHasChanged);
                    FileSize = file.FileSizeInBytes;
                    LogUpload();
                    var resultFilePath = Path.Combine(BasePath, fileInfo.guid ?? "", file.FileFullName);
                    // OriginalFileName was set from the chosen file when the files were selected.
                    await this.OnFileUploaded.InvokeAsync((resultFilePath, this.OriginalFileName));
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }
        /// <summary>
        /// Updates the matching descriptor and the dialog text during a compressed upload; a
        /// percentage of 37 shows as "37%". Events for unknown guids only reach the console line.
        /// </summary>
        private async Task HandleFileProgress((string FileName, string guid, int percentage) fileInfo)
        {
            if (SelectedFiles != null)
            {
                var file = SelectedFiles.FirstOrDefault(x => x.Guid == fileInfo.guid);
                if (file != null)
                {
                    file.PercentProgress = fileInfo.percentage;
                    this.CurrentLoadingStatus = $"{file.PercentProgress:0.##}%";
                    await this.OnFileProgress.InvokeAsync((double)file.PercentProgress);
                }
            }
            Console.WriteLine($"Uploaded Percentage {fileInfo.FileName} - {fileInfo.guid} - {fileInfo.percentage}");
        }

        /// <summary>
        /// Handles a Compressed-mode click: clears the component's earlier files and the local
        /// list, then asks the service to open the file dialog with the accept string and size
        /// limit. The upload itself starts later, from HandleFilesSelected.
        /// </summary>
        private async Task HandleOnUploadClicked()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(FileUploadComponentRef, nameof(FileUploadComponentRef));
                await FileUploadService.ClearFiles(FileUploadComponentRef, null);
                SelectedFiles = new List<FileDescriptor>();
                await FileUploadService.ShowFileDialogAsync(FileUploadComponentRef, false, GetFileTypes(), MaxFileSize, 4000, 4, true, null);
            }
            catch (Exception ex)
            {
                MessageService.ShowError("Error uploading file(s).", ex);
            }
        }
        

        /// <summary>
        /// Starts the compressed upload into BasePath. A missing component reference or BasePath
        /// throws before any upload and closes the dialog that HandleFilesSelected opened.
        /// </summary>
        private async Task TriggerFileUpload()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(FileUploadComponentRef, nameof(FileUploadComponentRef));
                ArgumentException.ThrowIfNullOrWhiteSpace(BasePath, nameof(BasePath));
                await FileUploadService.UploadFilesAsync(FileUploadComponentRef, false, GetFileTypes(), MaxFileSize, 4000, 4, true, BasePath, null);
            }
            catch (Exception ex)
            {
                IsUploadingFile = false;
                await InvokeAsync(StateHasChanged);
                MessageService.ShowError("Unable to trigger file upload", ex);
            }
        }

        /// <summary>
        /// Uses binary megabytes: 5368709120 / 1024 / 1024 = 5120.
        /// </summary>
        private double ConvertBytesToMegabytes(long bytes)
        {
            return bytes / 1024d / 1024d;
        }

        /// <summary>
        /// Lets a parent open the picker from code by passing the shared input id to the JS
        /// function fileInputClick.
        /// </summary>
        public async Task TriggerClick()
        {
            await JSRuntime.InvokeVoidAsync("fileInputClick", this.FileInputId);
        }

        /// <summary>
        /// Publishes one UploadFileLogEvent on the session bus from the current state. It is called
        /// after the dialog flag is cleared and before the parent's callback. A publish failure is
        /// only logged, so the result is still delivered.
        /// </summary>
        private void LogUpload()
        {
            try
            {
                SessionBus.Publish(new UploadFileLogEvent()
                {
                    FileInputType = $"{this.FileInputType}",
                    InputReturnType = $"{this.FileInputReturnType}",
                    UploadDate = DateTime.UtcNow,
                    FileName = this.FileName,
                    Size = $"{this.FileSize}",
                    BasePath = this.BasePath,
                    ButtonText = this.ButtonText
                });
            }
            catch (Exception ex)
            {
                MessageService.LogError("Unable to send global log ActionName: Upload, ShortText: " + FileName, ex);
            }
        }

        /// <summary>
        /// Builds the render tree by hand. Blazor's diffing relies on each sequence number staying
        /// constant for its position, so keep every number fixed when editing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            const string buttonRowClasses = "tw-flex tw-space-x-2 tw-items-center tw-justify-between hover:tw-text-headertext-hover tw-cursor-pointer";
            const string buttonTextClasses = "tw-flex-1 tw-px-1 tw-text-xs tw-font-bold";

            switch (this.FileInputType)
            {
                // Native mode uses a label tied by its for attribute to a visually hidden
                // InputFile, so clicking the label's content opens the browser picker.
                case EFileInputType.Native:
                    __builder.OpenElement(0, "div");
                    __builder.AddAttribute(1, "class", "tw-overflow-hidden tw-cursor-pointer");
                    __builder.OpenElement(2, "label");
                    __builder.AddAttribute(3, "class");
                    __builder.AddAttribute(4, "for", FileInputId);
                    // When ButtonContent is given, it replaces the default icon and ButtonText.
                    if (ButtonContent == null)
                    {
                        __builder.OpenElement(5, "span");
                        __builder.AddAttribute(6, "class", buttonRowClasses);
                        __builder.AddMarkupContent(7, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4\" viewBox=\"0 0 24 24\"><path d=\"M9 8h-4l7-8 7 8h-4v9h-6v-9zm12 11v5h-18v-5h18zm-6 2h-1v1h1v-1zm2 0h-1v1h1v-1zm2 0h-1v1h1v-1z\"></path></svg>");
                        __builder.OpenElement(8, "span");
                        __builder.AddAttribute(9, "class", buttonTextClasses);
                        __builder.AddContent(10, ButtonText);
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    else
                    {
                        __builder.AddContent(11, ButtonContent);
                    }
                    __builder.OpenComponent<InputFile>(12);
                    __builder.AddComponentParameter(13, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleOnChange));
                    __builder.AddComponentParameter(14, "id", FileInputId);
                    __builder.AddComponentParameter(15, "name", FileInputId);
                    __builder.AddComponentParameter(16, "class", "tw-sr-only");
                    __builder.AddComponentParameter(17, "accept", GetFileTypes());
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    break;

                // The FileUploadComponent is rendered first so its reference is captured; the
                // clickable div sends clicks to HandleOnUploadClicked.
                case EFileInputType.Compressed:
                    __builder.OpenComponent<FileUploadComponent>(18);
                    __builder.AddComponentParameter(19, "OnFilesUserSelected", EventCallback.Factory.Create<List<FileDescriptor>>(this, HandleFilesSelected));
                    __builder.AddComponentParameter(20, "OnFilesUploadStarted", EventCallback.Factory.Create<List<FileDescriptor>>(this, HandleFilesUploadStarted));
                    __builder.AddComponentParameter(21, "OnFileReady", EventCallback.Factory.Create<(string, string)>(this, HandleFileUploaded));
                    __builder.AddComponentParameter(22, "OnFileUploadProgress", EventCallback.Factory.Create<(string, string, int)>(this, HandleFileProgress));
                    __builder.AddComponentParameter(23, "FileInputId", FileInputId);
                    // The reference is set only during rendering; HandleOnUploadClicked and
                    // TriggerFileUpload check that it exists.
                    __builder.AddComponentReferenceCapture(24, reference => FileUploadComponentRef = (FileUploadComponent)reference);
                    __builder.CloseComponent();
                    __builder.OpenElement(25, "div");
                    __builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnUploadClicked));
                    __builder.AddAttribute(27, "class", "tw-cursor-pointer");
                    if (ButtonContent == null)
                    {
                        __builder.OpenElement(28, "div");
                        __builder.AddAttribute(29, "class", buttonRowClasses);
                        __builder.AddMarkupContent(30, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4\"><path d=\"M8 10h-5l9-10 9 10h-5v10h-8v-10zm11 9v3h-14v-3h-2v5h18v-5h-2z\"></path></svg>");
                        __builder.OpenElement(31, "div");
                        __builder.AddAttribute(32, "class", buttonTextClasses);
                        __builder.AddContent(33, ButtonText);
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    else
                    {
                        __builder.AddContent(34, ButtonContent);
                    }
                    __builder.CloseElement();
                    break;
            }

            // The dialog is shown in either mode while IsUploadingFile is true. It has no close
            // button, so it disappears only when a handler clears the flag and re-renders.
            if (IsUploadingFile)
            {
                __builder.OpenComponent<SuperDialog>(35);
                __builder.AddComponentParameter(36, "IsDialogShown", true);
                __builder.AddComponentParameter(37, "Width", "25%");
                __builder.AddComponentParameter(38, "Height", "30%");
                __builder.AddComponentParameter(39, "HideCloseButton", true);
                __builder.AddAttribute(40, "Body", (RenderFragment)(body =>
                {
                    body.OpenElement(41, "div");
                    body.AddAttribute(42, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-3 tw-font-Roboto");
                    body.AddMarkupContent(43, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-fill-current tw-text-primary tw-h-12 tw-w-12 tw-animate-spin\" viewBox=\"0 0 24 24\"><path d=\"M13.75 22c0 .966-.783 1.75-1.75 1.75s-1.75-.784-1.75-1.75.783-1.75 1.75-1.75 1.75.784 1.75 1.75zm-1.75-22c-1.104 0-2 .896-2 2s.896 2 2 2 2-.896 2-2-.896-2-2-2zm10 10.75c.689 0 1.249.561 1.249 1.25 0 .69-.56 1.25-1.249 1.25-.69 0-1.249-.559-1.249-1.25 0-.689.559-1.25 1.249-1.25zm-22 1.25c0 1.105.896 2 2 2s2-.895 2-2c0-1.104-.896-2-2-2s-2 .896-2 2zm19-8c.551 0 1 .449 1 1 0 .553-.449 1.002-1 1-.551 0-1-.447-1-.998 0-.553.449-1.002 1-1.002zm0 13.5c.828 0 1.5.672 1.5 1.5s-.672 1.501-1.502 1.5c-.826 0-1.498-.671-1.498-1.499 0-.829.672-1.501 1.5-1.501zm-14-14.5c1.104 0 2 .896 2 2s-.896 2-2.001 2c-1.103 0-1.999-.895-1.999-2s.896-2 2-2zm0 14c1.104 0 2 .896 2 2s-.896 2-2.001 2c-1.103 0-1.999-.895-1.999-2s.896-2 2-2z\"></path></svg>");
                    body.OpenElement(44, "div");
                    body.AddAttribute(45, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-5");
                    body.AddMarkupContent(46, "<div class=\"tw-font-Poppins tw-font-semibold tw-text-lg tw-text-primary\">Upload in progress!</div>");
                    body.OpenElement(47, "div");
                    body.AddAttribute(48, "class", "tw-font-Poppins tw-font-semibold tw-text-bold tw-text-headertext tw-text-center");
                    // Shows the chosen file's original name, followed by the current status text,
                    // such as a percentage.
                    body.AddContent(49, OriginalFileName);
                    body.CloseElement();
                    body.OpenElement(50, "div");
                    body.AddAttribute(51, "class", "tw-font-Poppins tw-font-semibold tw-text-md tw-text-headertext tw-text-center");
                    body.AddContent(52, CurrentLoadingStatus);
                    body.CloseElement();
                    body.CloseElement();
                    body.CloseElement();
                }));
                __builder.CloseComponent();
            }
        }
    }
}
