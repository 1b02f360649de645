using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Diagnostics;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using System.Collections.Generic;
using valdetor.Studio.Types;

namespace valdetor.Installer
{
    public class VersionHelper
    {

        private static string connectionString =
            "DefaultEndpointsProtocol=https;AccountName=valdetor;" +
            "AccountKey=<storage-account-key>" +
            ";EndpointSuffix=core.windows.net";
        private static string containerName = "download";

        public static string DirectoryPathVersionsMS = "cyraNex/Enterprise/Update/Versions/";
        public static string DirectoryReleaseNotesMS = "cyraNex/Enterprise/Update/ReleaseNotes/";
        public static string DirectoryPathVersionsMDD = "valdetorDataDesigner/Enterprise/Update/Versions/";
        public static string DirectoryPathVersionsTaskMining = "cyraNex/TaskMiningAgent/Update/Versions/";
        public static string DirectoryReleaseNotesTaskMining = "cyraNex/TaskMiningAgent/Update/ReleaseNotes/";

        /// <summary>
        /// Check if newly downloaded version is newer than the installed one.
        /// </summary>
        /// <param name="availableVersion">Version number available on valdetor Azure</param>
        /// <param name="localVersion">Version number of valdetor installed on the server</param>
        public static bool IsNewVersionAvailable(string availableVersion, string localVersion)
        {
            // System.Version accepts two to four numeric parts, so "1.2.3" against "1.2.10"
            // compares numerically and returns false.
            try
            {
                Version serverVersion = new Version(availableVersion);
                Version localVersionParsed = new Version(localVersion);
                return serverVersion > localVersionParsed;
            }
            catch
            {
                // This fallback only runs when Version parsing fails, and parts are still parsed
                // as integers.
                var newVersionArray = Array.ConvertAll(availableVersion.Split('.'), int.Parse);
                var localVersionArray = Array.ConvertAll(localVersion.Split('.'), int.Parse);

                // Parts are compared left to right and the first difference decides the result.
                for (int i = 0; i < newVersionArray.Length; i++)
                {
                    if (newVersionArray[i] > localVersionArray[i])
                    {
                        return true;
                    }
                    else if (newVersionArray[i] < localVersionArray[i])
                    {
                        return false;
                    }
                }

                // equal result is false, since we only download when we find a new version
                return false;
            }
        }
        /// <summary>
        /// Retrieves the available version of an installer from valdetor Azure
        /// </summary>
        /// <param name="versionUrl">valdetor Azure URL</param>
        public static async Task<string> GetAvailableVersion(string versionUrl)
        {
            // The offline policy is checked before any request is sent, so a blocked URL never
            // reaches the network.
            OfflineEgressPolicy.ThrowIfBlocked(versionUrl, "software update version check");
            using (HttpClient client = new HttpClient())
            {
                // Five-second timeout; a slow or unreachable server throws here instead of
                // returning null.
                client.Timeout = TimeSpan.FromSeconds(5);
                HttpResponseMessage response = await client.GetAsync(versionUrl);
                if (!response.IsSuccessStatusCode)
                {
                    // A non-success status returns null, while an empty body returns an empty
                    // string, so callers can tell the two apart.
                    return null;
                }

                // Ensures that we don't download a html page from a 404 error.
                // It can happen that you can access the download url for the latest version, but for the version number, the url might not be existent, if no version has been released yet.
                using (Stream stream = await response.Content.ReadAsStreamAsync())
                using (TextReader reader = new StreamReader(stream))
                {
                    // Only the first line of the body is treated as the version.
                    return (await reader.ReadLineAsync()) ?? "";
                }
            }
        }

        public static async Task<Dictionary<string, string>> GetAvailableReleaseNotes(string directoryPath)
        {
            // In offline mode the release notes are blob-only, so there's
            // nothing to show.
            if (CyraNexStaticInfo.IsOfflineMode)
                return new Dictionary<string, string>();

            var releaseNotes = new Dictionary<string, string>();

            var blobServiceClient = new BlobServiceClient(connectionString);
            var containerClient = blobServiceClient.GetBlobContainerClient(containerName);

            // List blobs in the specified directory
            await foreach (var blobItem in containerClient.GetBlobsByHierarchyAsync(BlobTraits.None, BlobStates.None, "/", directoryPath.TrimEnd('/') + "/", default))
            {
                if (blobItem.IsBlob)
                {
                    var blobName = blobItem.Blob.Name;
                    // The key drops the extension, so "2.1.0.txt" is stored as "2.1.0"; later
                    // blobs with the same base name overwrite earlier ones.
                    var fileName = Path.GetFileNameWithoutExtension(blobName);
                    var blobClient = containerClient.GetBlobClient(blobName);

                    // Download blob content
                    var downloadResponse = await blobClient.DownloadContentAsync();
                    // The content is decoded as text by BinaryData.ToString.
                    var content = downloadResponse.Value.Content.ToString();

                    // Store content in the dictionary with the file name as key
                    releaseNotes[fileName] = content;
                }
            }

            return releaseNotes;
        }

        public static string GetFileVersion(string filepath)
        {
            // Returns null when the file has no version resource.
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(filepath);
            return versionInfo.FileVersion;
        }
        public static async Task<string[]> GetAvailableVersionsMS()
        {
            return await GetAvailableVersions(DirectoryPathVersionsMS);
        }

        public static async Task<string[]> GetAvailableVersionsMDD()
        {
            return await GetAvailableVersions(DirectoryPathVersionsMDD);
        }

        public static async Task<string[]> GetAvailableVersions(string directoryPath)
        {
            // Update checks are disabled in offline mode — blob storage isn't accessible.
            if (CyraNexStaticInfo.IsOfflineMode)
                return Array.Empty<string>();

            var versions = new List<string>();

            var blobServiceClient = new BlobServiceClient(connectionString);
            var containerClient = blobServiceClient.GetBlobContainerClient(containerName);

            // List blobs in the specified directory
            await foreach (var blobItem in containerClient.GetBlobsByHierarchyAsync(BlobTraits.None, BlobStates.None, null, directoryPath, default))
            {
                if (blobItem.IsBlob)
                {
                    var blobName = blobItem.Blob.Name;
                    // The blob name without folder or extension is taken as the version string.
                    var versionNumber = Path.GetFileNameWithoutExtension(blobName);
                    versions.Add(versionNumber);
                }
            }

            // Sort the versions if needed
            versions.Sort();

            return versions.ToArray();
        }

        public static string ExtractVersion(string filename)
        {
            var filenameNoExtension = System.IO.Path.GetFileNameWithoutExtension(filename);
            // Only the first underscore separates the name from the version, so "setup_1_2_3.exe"
            // gives "1.2.3".
            var firstUnderscore = filenameNoExtension.IndexOf('_');
            // Null when there is no underscore or nothing follows it, for example "setup_.exe".
            if (firstUnderscore == -1 || firstUnderscore == filenameNoExtension.Length - 1)
            {
                return null;
            }

            var result = filenameNoExtension.Substring(firstUnderscore + 1).Replace('_', '.');
            return result;
        }
    }
}
