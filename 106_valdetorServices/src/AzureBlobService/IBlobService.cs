/*
 * Declares the blob storage operations that BlobService implements: container lookup, download,
 * signed links, listing, uploads, deletion and uploads that report progress. Every member is
 * asynchronous and takes container names as plain strings.
 */
using Azure.Storage.Blobs;
using Microsoft.AspNetCore.Components;

namespace valdetor.Services.AzureBlobService;

public interface IBlobService
{
    Task<BlobContainerClient> GetBlobContainerAsync(string containerName);

    Task<BlobInfo> GetBlobAsync(string name, string containerName);

    /// <summary>
    /// Returns a time-limited read link, or an empty string when the blob does not exist.
    /// </summary>
    Task<string> GetBlobDownloadUriAsync(string name, string containername, string friendlyFileName,
        double expiryHours = 2);

    Task<IEnumerable<string>> ListBlobsAsync(string containerName);

    Task<IEnumerable<string>> ListBlobsByHierarchyAsync(string containerName, string directory);

    Task UploadFileBlobAsync(string filePath, string fileName, string containerName);

    Task UploadContentBlobAsync(string content, string fileName, string containerName);

    Task<Uri> UploadStreamBlobAsync(MemoryStream stream, string fileName, string containerName);

    Task DeleteBlobAsync(string blobName, string containerName);

    Task DeleteBlobDirectoryAsync(string blobDirectory, string containerName);

    /// <summary>
    /// Both overloads store into the temporary container under a date-prefixed name and return a
    /// signed read link.
    /// </summary>
    Task<string> UploadTempFile(MemoryStream stream, string fileName);

    Task<string> UploadTempFile(MemoryStream stream, string fileName, string friendlyFileName);

    /// <summary>
    /// Progress reaches callback as a whole percentage paired with a file name.
    /// </summary>
    Task UploadFileBlobWithProgressAsync(string filePath, string fileName, string containerName,
        EventCallback<(long, string)> callback);

    Task UploadFileBlobWithProgressAsync(MemoryStream stream, string fileName, string containerName,
        EventCallback<(long, string)> callback);

    Task<Uri> UploadStreamContentAsync(Stream stream, string fileName, string containerName);
}
