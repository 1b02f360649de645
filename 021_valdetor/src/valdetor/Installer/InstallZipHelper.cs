using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace valdetor.Installer
{
    /// <summary>
    /// Extracts an installation package (zip) into a folder, off the calling thread.
    /// </summary>
    public static class InstallZipHelper
    {
        /// <summary>
        /// Extracts <paramref name="zipFilePath"/> into <paramref name="targetDirectory"/>. With
        /// <paramref name="cleanTargetFirst"/> an existing target folder is emptied first. Returns false,
        /// after reporting why, when the package is missing or cannot be extracted.
        /// </summary>
        public static async Task<bool> UnzipFileToDirAsync(string zipFilePath, string targetDirectory, bool cleanTargetFirst, IProgress<string>? progress)
        {
            if (!File.Exists(zipFilePath))
            {
                progress?.Report($"Package not found: {zipFilePath}");
                return false;
            }

            try
            {
                await Task.Run(() =>
                {
                    if (cleanTargetFirst && Directory.Exists(targetDirectory))
                        Directory.Delete(targetDirectory, true);
                    Directory.CreateDirectory(targetDirectory);

                    progress?.Report($"Extracting {Path.GetFileName(zipFilePath)}...");
                    ZipFile.ExtractToDirectory(zipFilePath, targetDirectory, overwriteFiles: true);
                });
                progress?.Report("Extraction complete.");
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is UnauthorizedAccessException)
            {
                progress?.Report($"Extraction failed: {ex.Message}");
                return false;
            }
        }
    }
}
