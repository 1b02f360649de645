/*
 * Turns in-memory data, single files and flat folders into browser downloads by passing everything
 * to the ExportDataJsInterop overloads. Streams go straight through. Files are first read whole
 * into memory, and the zip variants build a ZipArchive inside a MemoryStream; these results are
 * then copied to a byte array and sent through the byte overload. The service holds no state
 * besides the injected interop, so calls are independent of each other.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;

namespace valdetor.Studio.ExportData
{
    public class ExportDataService
    {
        private readonly ExportDataJsInterop exportDataJs;

        public ExportDataService(ExportDataJsInterop exportDataJs)
        {
            this.exportDataJs = exportDataJs;
        }

        #region MemoryStream

        /// <summary>
        /// Hands the stream directly to the interop, which wraps it in a DotNetStreamReference for
        /// the JavaScript downloadExportFile call with a 30-minute timeout.
        /// </summary>
        public async Task Download(MemoryStream memoryStream, string fileName)
        {
            await exportDataJs.DownloadData(memoryStream, fileName);
        }

        #endregion

        #region FileStream

        /// <summary>
        /// Downloads a FileStream with a user supplied filename
        /// </summary>
        public async Task Download(FileStream fileStream, string fileName)
        {
            await exportDataJs.DownloadData(fileStream, fileName);
        }

        #endregion

        #region Bytes

        /// <summary>
        /// Downloads a file with the filename provided using bytes
        /// </summary>
        public async Task Download(byte[] data, string fileName, CancellationTokenSource token = null)
        {
            // Both branches reach the interop's byte overload, which does nothing at all when data
            // is null.
            if (token is not null)
                await exportDataJs.DownloadData(data, fileName, token);
            else
                await exportDataJs.DownloadData(data, fileName, null);
        }

        #endregion

        #region File

        /// <summary>
        /// Downloads a file from file info provided
        /// </summary>
        public async Task DownloadFileAsync(FileInfo file, CancellationTokenSource token = null)
        {
            if (file is null)
                throw new ArgumentNullException(nameof(file));
            if (!file.Exists)
                throw new FileNotFoundException("File not found", file.Name);

            using var fileStream = file.OpenRead();
            using var memoryStream = new MemoryStream();
            // With a token source, token?.Token yields a non-null CancellationToken and the copy
            // can be cancelled; with a null source the nullable result fails the pattern and the
            // uncancellable copy runs.
            if (token?.Token is CancellationToken tok)
                await fileStream.CopyToAsync(memoryStream, 81920, token.Token);
            else
                await fileStream.CopyToAsync(memoryStream);
            // The file's contents are now held twice: once in memoryStream's buffer and once in
            // this copied array.
            var bytes = memoryStream.ToArray();
            if (token?.Token is CancellationToken t)
                await Download(bytes, file.Name, token);
            else
                await Download(bytes, file.Name, null);
            return;
        }

        #endregion

        #region ZipFile

        /// <summary>
        /// Downloads a file from file info provided as a zip.
        /// </summary>
        public async Task DownloadFileAsZipAsync(FileInfo file, CancellationTokenSource token = null)
        {
            if (file is null)
                throw new ArgumentNullException(nameof(file));
            if (!file.Exists)
                throw new FileNotFoundException("File not found", file.Name);

            using var memoryStream = new MemoryStream();
            // leaveOpen is true so disposing the archive, which writes the zip's closing
            // directory, leaves memoryStream open; the archive must be disposed before the bytes
            // are read or the zip would be incomplete.
            using (var zip = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
            {
                var zipFile = zip.CreateEntry(file.Name);
                using var entryStream = zipFile.Open();
                using var fileStream = file.OpenRead();
                if (token?.Token is CancellationToken t)
                    await fileStream.CopyToAsync(entryStream, 81920, token.Token);
                else
                    await fileStream.CopyToAsync(entryStream);
            }
            memoryStream.Seek(0, SeekOrigin.Begin);
            var bytes = memoryStream.ToArray();
            // The download name appends .zip to the full file name, so report.csv becomes
            // report.csv.zip.
            if (token is not null)
                await Download(bytes, file.Name + ".zip", token);
            else
                await Download(bytes, file.Name + ".zip", null);
            return;
        }

        #endregion

        #region ZipFolder

        /// <summary>
        /// Downloads a folder from DirectoryInfo, folder is downloaded as a zip with all the files in the folder directory
        /// any sub directories are ignored.
        /// </summary>
        public async Task DownloadFolderAsync(DirectoryInfo folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException(nameof(folder));
            }

            if (!folder.Exists)
            {
                throw new DirectoryNotFoundException("Folder not found");
            }

            // GetFiles returns only files directly inside this folder, so subfolders and their
            // contents are left out.
            var files = folder.GetFiles();
            // An empty folder ends the call with no download and no error.
            if (files.Length == 0)
            {
                return;
            }

            using var memoryStream = new MemoryStream();
            using (var zip = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
            {
                foreach (var file in files)
                {
                    // Entries are named by file name alone, so the resulting zip is flat.
                    var zipFile = zip.CreateEntry(file.Name);
                    // These using declarations dispose at the end of each iteration, closing one
                    // entry stream before the next CreateEntry; an archive in Create mode allows
                    // only one open entry at a time.
                    using var entryStream = zipFile.Open();
                    using var fileStream = file.OpenRead();
                    await fileStream.CopyToAsync(entryStream);
                }
            }

            memoryStream.Seek(0, SeekOrigin.Begin);
            var bytes = memoryStream.ToArray();
            // No token reaches any step here, so a folder download cannot be cancelled.
            await Download(bytes, folder.Name + ".zip", null);
            return;
        }
        #endregion
    }
}
