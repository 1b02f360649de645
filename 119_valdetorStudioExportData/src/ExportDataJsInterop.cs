using Microsoft.JSInterop;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace valdetor.Studio.ExportData
{
    /// <summary>
    /// Wraps the browser script module that saves streamed data as a file; the module is imported
    /// once, on first download, and released on dispose.
    /// </summary>
    public class ExportDataJsInterop : IAsyncDisposable
    {
        private readonly Lazy<Task<IJSObjectReference>> moduleTask;

        public ExportDataJsInterop(IJSRuntime jsRuntime)
        {
            // Lazy defers the module import until a download is requested, so constructing this
            // class does not touch the JS runtime.
            moduleTask = new(() => jsRuntime.InvokeAsync<IJSObjectReference>(
                "import", "./_content/valdetor/Studio.ExportData/js/exportDataService.js").AsTask());
        }

        /// <summary>
        /// Downloads a memory stream to the file system.
        /// </summary>
        /// <param name="memoryStream">memory stream</param>
        /// <param name="fileName">name of file created</param>
        /// <param name="token">cancellation token source</param>
        /// <returns></returns>
        public async ValueTask DownloadData(MemoryStream memoryStream, string fileName, CancellationTokenSource token = null)
        {
            var module = await moduleTask.Value;

            // The stream reference is disposed when the method returns, so the browser must finish
            // reading before the JS call completes.
            using var streamReference = new DotNetStreamReference(memoryStream);
            // Allows up to 30 minutes for the browser to read the stream; the default interop
            // timeout may be too short for large files.
            await module.InvokeVoidAsync("downloadExportFile", TimeSpan.FromMinutes(30), fileName, streamReference,
                DotNetObjectReference.Create(this));
        }

        /// <summary>
        /// Downloads a file to the file system.
        /// </summary>
        /// <param name="fileStream">file stream</param>
        /// <param name="fileName">name of file created</param>
        /// <param name="token">cancellation token source</param>
        /// <returns></returns>
        public async ValueTask DownloadData(FileStream fileStream, string fileName, CancellationTokenSource token = null)
        {
            var module = await moduleTask.Value;

            using var streamReference = new DotNetStreamReference(fileStream);
            await module.InvokeVoidAsync("downloadExportFile", TimeSpan.FromMinutes(30), fileName, streamReference,
                DotNetObjectReference.Create(this));
        }

        /// <summary>
        /// Downloads bytes to the file system.
        /// </summary>
        /// <param name="data">data to save to disk</param>
        /// <param name="fileName">name of file created</param>
        /// <param name="token">cancellation token source</param>
        /// <returns></returns>
        public async ValueTask DownloadData(byte[] data, string fileName, CancellationTokenSource token = null)
        {
            // Null data is ignored silently; no download starts and no error is raised.
            if (data is not null)
            {
                // The stream is never disposed here; it holds only managed bytes.
                var stream = new MemoryStream(data) { Position = 0 };
                await DownloadData(stream, fileName, token);
            }
        }

        /// <summary>
        /// Downloads bytes to the file system.
        /// </summary>
        /// <param name="data">data to save to disk</param>
        /// <param name="fileName">name of file created</param>
        /// <param name="token">cancellation token source</param>
        /// <returns></returns>
        public async ValueTask DownloadData(string data, string fileName, CancellationTokenSource token = null)
        {
            // Null, empty or whitespace-only text produces no download at all.
            if (!String.IsNullOrWhiteSpace(data))
            {
                // Text is encoded as UTF-8 without a byte order mark, for example "é" becomes two
                // bytes.
                var stream = new MemoryStream(UTF8Encoding.UTF8.GetBytes(data)) { Position = 0 };
                await DownloadData(stream, fileName, token);
            }
        }

        /// <summary>
        /// Called back from the browser script through the object reference passed with each
        /// download.
        /// </summary>
        [JSInvokable]
        public void OnFileTransferFinished()
        {
            Console.WriteLine("Finished");
            return;
        }

        // Dispose of the module
        public async ValueTask DisposeAsync()
        {
            // Skips disposal when no download ever ran, so no module is imported only to be
            // released.
            if (moduleTask.IsValueCreated)
            {
                var module = await moduleTask.Value;
                await module.DisposeAsync();
            }
        }
    }
}
