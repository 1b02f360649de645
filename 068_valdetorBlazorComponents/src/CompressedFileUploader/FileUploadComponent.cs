/*
 * Wraps a hidden file input that JavaScript opens, reads and uploads. The inputs are the injected
 * services and the parameters, and the outputs are the callbacks. `ShowAsync` and `UploadAsync`
 * store the picker options and trigger a re-render so the input's `accept` and `multiple`
 * attributes match. They then call `CFU.*` JS functions through the element reference that
 * `BuildRenderTree` captures. The reference is only set after a render, so the JS calls depend on
 * the component having rendered first. The input's change event runs `PickFilesAsync`, which
 * reports the chosen files first to `OnFilesUserSelected` and then to the `OnFilesSelected`
 * action.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using valdetor.Shared.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace valdetor.Blazor.Components.CompressedFileUploader
{
    public class FileUploadComponent: ComponentBase
    {
        [Inject]
        public IJSRuntime JS { get; set; }

        [Inject]
        public FileUploadService FUS { get; set; }

        [Inject]
        public MessageService MessageService { get; set; }

        [Parameter]
        public EventCallback<List<FileDescriptor>> OnFilesUserSelected { get; set; }

        [Parameter]
        public EventCallback<List<FileDescriptor>> OnFilesUploadStarted { get; set; }

        [Parameter]
        public EventCallback<(string FileName, string FileGuid, int PercentUploaded)> OnFileUploadProgress { get; set; }

        [Parameter]
        public EventCallback<(string FileName, string FileGuid)> OnFileReady { get; set; }

        [Parameter]
        public string FileInputId { get; set; }

        protected override void OnInitialized()
        {
            // A blank id is replaced with "file_input_" plus a new GUID, so each instance gets its
            // own `id` and `name` for JS to find.
            if (string.IsNullOrWhiteSpace(FileInputId))
                FileInputId = $"file_input_{Guid.NewGuid()}";

            base.OnInitialized();
        }

        private bool AllowMultiple { get; set; }
        public string BaseFilePath { get; private set; }

        /// <summary>
        /// Runs on the input's change event. It asks JS for descriptors of the selected files, then
        /// notifies the parent's EventCallback before the caller's action.
        /// </summary>
        protected async Task PickFilesAsync(ChangeEventArgs e)
        {
            Console.WriteLine("User has picked file(s)");

            ArgumentNullException.ThrowIfNull(JS);

            var selectedFileDescriptors = await JS.InvokeAsync<List<FileDescriptor>>("CFU.GetDescriptorsForSelectedFiles", filePickerElementRef);

            await OnFilesUserSelected.InvokeAsync(selectedFileDescriptors);

            OnFilesSelected?.Invoke(selectedFileDescriptors);
        }

        /// <summary>
        /// Uses single-file mode, `*` as the accept filter and compression on, and keeps the
        /// current size, chunk and thread values.
        /// </summary>
        internal async Task ShowAsync(Action<List<FileDescriptor>> onFilesSelected)
        {
            await ShowAsync(false, "*", MaxFileSizeInKB, ChunkSizeInKB, UploadThreadCount, true, onFilesSelected);
        }

        internal async Task ShowAsync(bool allowMultiFileUpload, string allowedFileTypes, long maxFileSizeInKB, int chunkSizeInKB, int uploadThreadCount, bool shouldCompress, Action<List<FileDescriptor>> onFilesSelected)
        {
            AllowMultiple = allowMultiFileUpload;
            AllowedFileTypes = allowedFileTypes;
            MaxFileSizeInKB = maxFileSizeInKB;
            ChunkSizeInKB = chunkSizeInKB;
            UploadThreadCount = uploadThreadCount;
            ShouldCompress = shouldCompress;

            // Queues a render so the new `accept` and `multiple` values reach the input. The short
            // delay lets that render run before JS opens the picker.
            StateHasChanged();
            await Task.Delay(10);
            // `PickFilesAsync` reads this when the user's choice fires the change event.
            OnFilesSelected = onFilesSelected;
            Console.WriteLine("File uploader invoked");

            ArgumentNullException.ThrowIfNull(JS);

            await JS.InvokeVoidAsync("CFU.TriggerFileSelect", filePickerElementRef);
        }

        internal async Task ClearFiles(Action callback)
        {
            ArgumentNullException.ThrowIfNull(JS);
            await JS.InvokeVoidAsync("CFU.ClearFiles", filePickerElementRef);

            callback?.Invoke();
        }

        /// <summary>
        /// Like `ShowAsync`, but it also sets `BaseFilePath` and has JS upload the files. The `FUS`
        /// reference lets JS call back into `FileUploadService` to report progress and readiness.
        /// </summary>
        internal async Task UploadAsync(bool allowMultiFileUpload, string allowedFileTypes, long maxFileSizeInKB, int chunkSizeInKB, int uploadThreadCount, bool shouldCompress, string baseFilePath, Action<List<FileDescriptor>> onFilesSelected)
        {
            AllowMultiple = allowMultiFileUpload;
            AllowedFileTypes = allowedFileTypes;
            MaxFileSizeInKB = maxFileSizeInKB;
            ChunkSizeInKB = chunkSizeInKB;
            UploadThreadCount = uploadThreadCount;
            ShouldCompress = shouldCompress;
            BaseFilePath = baseFilePath;

            StateHasChanged();
            await Task.Delay(10);
            OnFilesSelected = onFilesSelected;
            Console.WriteLine("File uploader invoked");

            var reference = DotNetObjectReference.Create(FUS);
            ArgumentNullException.ThrowIfNull(JS);

            // The argument order must match the JS function's signature. It returns descriptors
            // for the files selected in the input.
            var selectedFileDescriptors = await JS.InvokeAsync<List<FileDescriptor>>("CFU.UploadFilesToServer", reference, filePickerElementRef, AllowedFileTypes, MaxFileSizeInKB, ChunkSizeInKB, UploadThreadCount, ShouldCompress, APIUrl, BaseFilePath);

            await OnFilesUploadStarted.InvokeAsync(selectedFileDescriptors);

            OnFilesSelected?.Invoke(selectedFileDescriptors);
        }
        
        /// <summary>
        /// Sequence numbers 0 to 9 are fixed per attribute so Blazor's diff can match attributes
        /// between renders. They must stay constant if attributes are added or reordered.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "input");
            __builder.AddAttribute(1, "class", "right");
            __builder.AddAttribute(2, "type", "file");
            __builder.AddAttribute(3, "accept", AllowedFileTypes);
            __builder.AddAttribute(4, "multiple", AllowMultiple);
            __builder.AddAttribute(5, "id", FileInputId);
            __builder.AddAttribute(6, "name", FileInputId);
            // The input is never shown; the picker is opened only through `CFU.TriggerFileSelect`.
            __builder.AddAttribute(7, "style", "display:none;height:0px;");
            __builder.AddAttribute(8, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, PickFilesAsync));
            // Stores the rendered element so every JS call can target this input. Until the first
            // render it holds the default `ElementReference`.
            __builder.AddElementReferenceCapture(9, (__value) => {
#pragma warning disable CA1508 // Avoid dead conditional code
                filePickerElementRef = __value;
#pragma warning restore CA1508 // Avoid dead conditional code
            });
            __builder.CloseElement();
        }

        [Parameter]
        public string AllowedFileTypes { get; set; } = "*";
        /// <summary>
        /// Default is 1024 × 1024 × 1024 = 1,073,741,824; `ShowAsync` and `UploadAsync` overwrite
        /// it.
        /// </summary>
        private long MaxFileSizeInKB { get; set; } = 1024 * 1024 * 1024;
        /// <summary>
        /// Default is 4 × 1024 × 1024 = 4,194,304; it is passed to JS unchanged.
        /// </summary>
        private int ChunkSizeInKB { get; set; } = 4 * 1024 * 1024;
        private int UploadThreadCount { get; set; } = 4;
        private bool ShouldCompress { get; set; } = true;
        private string APIUrl { get; set; } = "internal/CompressedFileUpload";

        public Action<List<FileDescriptor>> OnFilesSelected;

        protected ElementReference filePickerElementRef;
    }
}
