/*
 * Gives callers one entry point to show the picker, upload files or clear the selection on a given
 * `FileUploadComponent`. It also receives progress and completion calls back from JavaScript. Each
 * public action records the component in `FileUploadComponent`, and the JS-invokable methods later
 * use it to raise that component's `OnFileUploadProgress` and `OnFileReady` parameters. They also
 * raise this service's matching .NET events, so listeners can subscribe either here or on the
 * component.
 */
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace valdetor.Blazor.Components.CompressedFileUploader
{
    public class FileUploadService
    {
        /// <summary>
        /// Arguments are file name, file GUID and percent uploaded.
        /// </summary>
        public event Action<string, string, int> OnFileUploadProgress;
        public event Action<string, string> OnFileReadyOnServer;

        public string SelectedFilePath { get; set; }
        public FileUploadComponent FileUploadComponent { get; set; }

        public async Task ShowFileDialogAsync(FileUploadComponent fileUploaderUIInstance, bool allowMultiple, string allowedFileExtensions, long maxSizeInKB, int chunkSizeInKB, int uploadThreadCount, bool shouldCompress, Action<List<FileDescriptor>> onFilesSelected)
        {
            if(fileUploaderUIInstance == null)
            {
                Console.WriteLine("FileUploadComponent has not been initialized. Did you forget to place it on you UI");
            }

            // Remembered so later JS progress and ready callbacks reach this component's
            // parameters.
            FileUploadComponent = fileUploaderUIInstance;
            ArgumentNullException.ThrowIfNull(fileUploaderUIInstance);
            // Wraps the caller's action so its null state is logged before it runs.
            await fileUploaderUIInstance.ShowAsync(allowMultiple, allowedFileExtensions, maxSizeInKB, chunkSizeInKB, uploadThreadCount, shouldCompress, (selectedFiles) =>
            {
                Console.WriteLine("about to invoke OnFilesSelected callback. Callback is null: " + (onFilesSelected == null).ToString());
                onFilesSelected?.Invoke(selectedFiles);
            });
        }
        public async Task UploadFilesAsync(FileUploadComponent fileUploaderUIInstance, bool allowMultiple, string allowedFileExtensions, long maxSizeInKB, int chunkSizeInKB, int uploadThreadCount, bool shouldCompress, string baseFilePath, Action<List<FileDescriptor>> onFilesLoaded)
        {
            if (fileUploaderUIInstance == null)
            {
                Console.WriteLine("FileUploadComponent has not been initialized. Did you forget to place it on you UI");
            }

            FileUploadComponent = fileUploaderUIInstance;
            ArgumentNullException.ThrowIfNull(fileUploaderUIInstance);
            // The component creates the `DotNetObjectReference` to this service that JS uses to
            // call the `[JSInvokable]` methods below.
            await fileUploaderUIInstance.UploadAsync(allowMultiple, allowedFileExtensions, maxSizeInKB, chunkSizeInKB, uploadThreadCount, shouldCompress, baseFilePath, (loadedFiles) =>
            {
                Console.WriteLine("about to invoke OnFilesLoaded callback. Callback is null: " + (onFilesLoaded == null).ToString());
                onFilesLoaded?.Invoke(loadedFiles);
            });
        }

        public async Task ClearFiles(FileUploadComponent fileUploaderUIInstance, Action callback)
        {
            // Resets the stored path before the component clears the input through JS.
            SelectedFilePath = string.Empty;

            if (fileUploaderUIInstance == null)
            {
                Console.WriteLine("FileUploadComponent has not been initialized. Did you forget to place it on you UI");
            }

            FileUploadComponent = fileUploaderUIInstance;
            ArgumentNullException.ThrowIfNull(fileUploaderUIInstance);

            await fileUploaderUIInstance.ClearFiles(() => callback?.Invoke());
        }

        /// <summary>
        /// Called from JavaScript during an upload with the file's name, GUID and percent. The last
        /// component used receives the update first, then subscribers of the event.
        /// </summary>
        [JSInvokable]
        public async Task ReportFileUploadProgress(string fileName, string fileGuid, int percentUploaded)
        {
            Console.WriteLine($"File {fileName} has been uploaded: {percentUploaded} %");

            // Null until `ShowFileDialogAsync`, `UploadFilesAsync` or `ClearFiles` has stored a
            // component; only the .NET event fires then.
            if (FileUploadComponent != null)
                await FileUploadComponent.OnFileUploadProgress.InvokeAsync((fileName, fileGuid, percentUploaded));

            OnFileUploadProgress?.Invoke(fileName, fileGuid, percentUploaded);
        }

        [JSInvokable]
        public async Task ReportFileReadyOnServer(string fileName, string fileGuid)
        {
            if (FileUploadComponent != null)
                await FileUploadComponent.OnFileReady.InvokeAsync((fileName, fileGuid));

            OnFileReadyOnServer?.Invoke(fileName, fileGuid);
        }

    }
}
