/*
 * Wraps Azure Blob Storage operations on named containers. Each public method first resolves its
 * container through GetBlobContainerAsync, which creates a private container on first use, and
 * then works on one blob client. Download and temporary-file links are built in three steps: a
 * read-only SAS is signed with the account name and key parsed from the
 * "valdetorTenantBlobStorage" connection string, and that query is joined to the blob's scheme,
 * host and path. Temporary files go to a fixed "temporaryfiles" container under a date-prefixed
 * name. Two upload overloads report percentage progress to a Blazor EventCallback.
 */
using System.Globalization;
using System.Text;
using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Sas;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using valdetor.Shared.Extensions;

namespace valdetor.Services.AzureBlobService;

public class BlobService : IBlobService
{
    /// <summary>
    /// Shared client for the storage account; every container and blob client in this class is
    /// derived from it.
    /// </summary>
    private readonly BlobServiceClient blobServiceClient;
    /// <summary>
    /// Read only to fetch the connection string whose AccountName and AccountKey sign SAS tokens;
    /// signing does not go through the injected client.
    /// </summary>
    private readonly IConfiguration configuration;

    public BlobService(BlobServiceClient blobServiceClient, IConfiguration configuration)
    {
        this.blobServiceClient = blobServiceClient;
        this.configuration = configuration;
    }

    public async Task<BlobContainerClient> GetBlobContainerAsync(string containerName)
    {
        // A null name yields null rather than an exception; most callers then hit ThrowIfNull,
        // while GetBlobAsync returns null instead.
        if (containerName == null)
            return null;

        var containerClient = this.blobServiceClient.GetBlobContainerClient(containerName);
        // Existence is checked first, so the create call is sent only when the container is
        // missing; a new container gets no anonymous public access.
        if (!(await containerClient.ExistsAsync()).Value)
            await containerClient.CreateIfNotExistsAsync(Azure.Storage.Blobs.Models.PublicAccessType.None);

        return containerClient;
    }

    /// <summary>
    /// Returns a blob within azure containers
    /// </summary>
    public async Task<BlobInfo> GetBlobAsync(string name, string containername)
    {
        // Returns null both when the container name is null and when the blob does not exist, so
        // callers cannot tell the two cases apart.
        var containerClient = await GetBlobContainerAsync(containername);
        if (containerClient == null)
            return null;

        var blobClient = containerClient.GetBlobClient(name);

        if ((await blobClient.ExistsAsync()).Value)
        {
            // The open download stream is passed into BlobInfo together with the content type and
            // length from the same response.
            var content = await blobClient.DownloadAsync();
            return new BlobInfo(content.Value.Content, content.Value.ContentType, content.Value.ContentLength);
        }

        return null;
    }

    public async Task<string> GetBlobDownloadUriAsync(string name, string containername, string friendlyFileName,
        double expiryHours = 2)
    {
        var containerClient = await GetBlobContainerAsync(containername);
        // Unlike GetBlobAsync, a null container name throws ArgumentNullException here.
        ArgumentNullException.ThrowIfNull(containerClient);

        var blobClient = containerClient.GetBlobClient(name);

        // A missing blob gives string.Empty, not null, so callers must test for an empty string.
        if ((await blobClient.ExistsAsync()).Value)
        {
            // The token reads this blob alone over HTTPS and makes the response download as
            // friendlyFileName; with expiryHours 2 it is valid from 15 minutes before now until 2
            // h 15 min after.
            var sasBuilder =
                GetAdHocBlobSasTokenWithContentDisposition(containerClient.Name, blobClient.Name, friendlyFileName,
                    expiryHours);
            // The URI is rebuilt from scheme, host and path so that the SAS parameters form the
            // entire query string.
            var blobUriBuilder = new UriBuilder
            {
                Scheme = blobClient.Uri.Scheme,
                Host = blobClient.Uri.Host,
                Path = blobClient.Uri.AbsolutePath,
                Query = sasBuilder.ToString()
            };

            var uri = blobUriBuilder.Uri;

            return uri.AbsoluteUri;
        }

        return string.Empty;
    }

    public async Task<IEnumerable<string>> ListBlobsAsync(string containerName)
    {
        var containerClient = await GetBlobContainerAsync(containerName);
        ArgumentNullException.ThrowIfNull(containerClient);

        var items = new List<string>();

        // GetBlobsAsync returns a flat listing, so names under virtual folders come back with
        // their full "folder/" prefix.
        var pages = containerClient.GetBlobsAsync();
        await foreach (var page in pages) items.Add(page.Name);

        return items;
    }

    public async Task<IEnumerable<string>> ListBlobsByHierarchyAsync(string containerName, string directory)
    {
        var containerClient = await GetBlobContainerAsync(containerName);
        ArgumentNullException.ThrowIfNull(containerClient);

        var items = new List<string>();

        // With "/" as delimiter and directory as prefix, the listing stops at the next "/" below
        // the prefix; the blob name of each returned item is collected.
        var pages = containerClient.GetBlobsByHierarchyAsync(BlobTraits.None, BlobStates.None, "/", directory, default);

        await foreach (var blobhierarchyItem in pages) items.Add(blobhierarchyItem.Blob.Name);

        return items;
    }

    public async Task UploadFileBlobAsync(string filePath, string fileName, string containerName)
    {
        var containerClient = await GetBlobContainerAsync(containerName);
        ArgumentNullException.ThrowIfNull(containerClient);

        var blobClient = containerClient.GetBlobClient(fileName);
        // The content type is derived from the local path through GetContentType, while the blob
        // itself is named fileName.
        await blobClient.UploadAsync(filePath, new BlobHttpHeaders { ContentType = filePath.GetContentType() });
    }

    public async Task UploadContentBlobAsync(string content, string fileName, string containerName)
    {
        var containerClient = await GetBlobContainerAsync(containerName);
        ArgumentNullException.ThrowIfNull(containerClient);

        var blobClient = containerClient.GetBlobClient(fileName);

        // The string is encoded as UTF-8 and wrapped in a memory stream, which await using
        // disposes once the upload finishes.
        var byteArray = Encoding.UTF8.GetBytes(content);
        await using var stream = new MemoryStream(byteArray);

        await blobClient.UploadAsync(stream, new BlobHttpHeaders { ContentType = fileName.GetContentType() });
    }

    public async Task<Uri> UploadStreamContentAsync(Stream stream, string fileName, string containerName)
    {
        var containerClient = await GetBlobContainerAsync(containerName);
        ArgumentNullException.ThrowIfNull(containerClient);

        var blobClient = containerClient.GetBlobClient(fileName);
        await blobClient.UploadAsync(stream, new BlobHttpHeaders { ContentType = fileName.GetContentType() });

        // No SAS token is appended, so this is the plain blob address.
        return blobClient.Uri;
    }

    public async Task<Uri> UploadStreamBlobAsync(MemoryStream stream, string fileName, string containerName)
    {
        var containerClient = await GetBlobContainerAsync(containerName);
        ArgumentNullException.ThrowIfNull(containerClient);

        var blobClient = containerClient.GetBlobClient(fileName);
        await blobClient.UploadAsync(stream, new BlobHttpHeaders { ContentType = fileName.GetContentType() });

        return blobClient.Uri;
    }

    public async Task DeleteBlobAsync(string blobName, string containerName)
    {
        var containerClient = await GetBlobContainerAsync(containerName);
        ArgumentNullException.ThrowIfNull(containerClient);

        // DeleteIfExistsAsync makes deleting a missing blob a no-op instead of an error.
        await containerClient.GetBlobClient(blobName).DeleteIfExistsAsync();
    }

    public async Task DeleteBlobDirectoryAsync(string directory, string containerName)
    {
        var containerClient = await GetBlobContainerAsync(containerName);
        ArgumentNullException.ThrowIfNull(containerClient);

        // A null delimiter gives a flat listing, so every blob whose name starts with directory is
        // deleted, nested ones included; a prefix "logs" also matches "logs2/a.txt". Pages are
        // fetched synchronously, and blobs are deleted one at a time.
        var pages = containerClient.GetBlobsByHierarchy(BlobTraits.None, BlobStates.None, null, directory).AsPages();
        foreach (var page in pages)
        foreach (var blobhierarchyItem in page.Values)
            await containerClient.DeleteBlobIfExistsAsync(blobhierarchyItem.Blob.Name);
    }

    public async Task<string> UploadTempFile(MemoryStream stream, string fileName)
    {
        // The en-US short date pattern uses "/" as its separator, and replacing it with "-" gives
        // month-day-year digits with no slashes in the blob name; DateTime.Now is the server's
        // local time.
        var format = CultureInfo.CreateSpecificCulture("en-US").DateTimeFormat;
        format.DateSeparator = "-";
        var dt = DateTime.Now.ToString("d", format);
        // Two uploads with the same fileName on the same day map to the same blob name.
        var filename = "valdetortemp-" + dt + "-" + fileName;

        var containerClient = await GetTempContainer();
        ArgumentNullException.ThrowIfNull(containerClient);

        var blobClient = containerClient.GetBlobClient(filename);
        await blobClient.UploadAsync(stream, new BlobHttpHeaders { ContentType = filename.GetContentType() });

        // This read-only token has a fixed window from 15 minutes before now to 2 h 15 min after,
        // and it sets no content disposition.
        var sasBuilder = GetAdHocBlobSasToken(containerClient.Name, blobClient.Name);
        var blobUriBuilder = new UriBuilder
        {
            Scheme = blobClient.Uri.Scheme,
            Host = blobClient.Uri.Host,
            Path = blobClient.Uri.AbsolutePath,
            Query = sasBuilder.ToString()
        };

        var uri = blobUriBuilder.Uri;

        return uri.AbsoluteUri;
    }

    /// <summary>
    /// Same flow as the overload above, except that the link's SAS also makes the download save
    /// under friendlyFileName.
    /// </summary>
    public async Task<string> UploadTempFile(MemoryStream stream, string fileName, string friendlyFileName)
    {
        var format = CultureInfo.CreateSpecificCulture("en-US").DateTimeFormat;
        format.DateSeparator = "-";
        var dt = DateTime.Now.ToString("d", format);
        var filename = "valdetortemp-" + dt + "-" + fileName;

        var containerClient = await GetTempContainer();
        ArgumentNullException.ThrowIfNull(containerClient);

        var blobClient = containerClient.GetBlobClient(filename);
        await blobClient.UploadAsync(stream, new BlobHttpHeaders { ContentType = filename.GetContentType() });

        var sasBuilder =
            GetAdHocBlobSasTokenWithContentDisposition(containerClient.Name, blobClient.Name, friendlyFileName);
        var blobUriBuilder = new UriBuilder
        {
            Scheme = blobClient.Uri.Scheme,
            Host = blobClient.Uri.Host,
            Path = blobClient.Uri.AbsolutePath,
            Query = sasBuilder.ToString()
        };

        return blobUriBuilder.Uri.AbsoluteUri;
    }

    public async Task UploadFileBlobWithProgressAsync(string filePath, string fileName, string containerName,
        EventCallback<(long, string)> callback)
    {
        long fileSize;
        var file = new FileInfo(filePath);
        if (file != null)
        {
            // FileInfo.Length throws FileNotFoundException when the path does not exist, before
            // any container work starts.
            fileSize = file.Length;
            var containerClient = await GetBlobContainerAsync(containerName);
            ArgumentNullException.ThrowIfNull(containerClient);

            var blobClient = containerClient.GetBlobClient(fileName);

            var progressHandler = new Progress<long>();
            // Progress<long> raises ProgressChanged through the synchronization context captured
            // at construction. UploadAsync does not await this async lambda, so callbacks may
            // still run after the upload returns.
            progressHandler.ProgressChanged += async (sender, bytesUploaded) =>
            {
                // Example: 512 of 2048 bytes gives 512 * 1d / 2048 * 100 = 25, and the cast to
                // long truncates any fraction.
                var progress = (long)(bytesUploaded * 1d / fileSize * 100d);
                Console.WriteLine($"{fileName} : {progress}%");
                await callback.InvokeAsync((progress, file.Name));
            };

            await blobClient.UploadAsync(filePath, new BlobHttpHeaders { ContentType = filePath.GetContentType() },
                default, progressHandler: progressHandler);
        }
    }

    public async Task UploadFileBlobWithProgressAsync(MemoryStream stream, string fileName, string containerName,
        EventCallback<(long, string)> callback)
    {
        long fileSize;
        // A null stream skips the upload entirely, and the callback is never called.
        if (stream != null)
        {
            fileSize = stream.Length;
            var containerClient = await GetBlobContainerAsync(containerName);
            ArgumentNullException.ThrowIfNull(containerClient);

            var blobClient = containerClient.GetBlobClient(fileName);

            var progressHandler = new Progress<long>();
            progressHandler.ProgressChanged += async (sender, bytesUploaded) =>
            {
                var progress = (long)(bytesUploaded * 1d / fileSize * 100d);
                Console.WriteLine($"{fileName} : {progress}%");
                // This overload reports fileName, whereas the file-path overload reports the local
                // file's name.
                await callback.InvokeAsync((progress, fileName));
            };

            await blobClient.UploadAsync(stream, new BlobHttpHeaders { ContentType = fileName.GetContentType() },
                default, progressHandler: progressHandler);
        }
    }

    private async Task<BlobContainerClient> GetTempContainer()
    {
        var containerName = "temporaryfiles";
        return await GetBlobContainerAsync(containerName);
    }

    private string GetKeyValueFromConnectionString(string key)
    {
        var connectionString = configuration["valdetorTenantBlobStorage"];
        ArgumentNullException.ThrowIfNull(connectionString);

        IDictionary<string, string> keys = new Dictionary<string, string>();

        // Example: "AccountName=acct;AccountKey=k==" splits into two parts; each part splits only
        // on its first '=', so the key's trailing "==" stays in the value.
        var parts = connectionString.Split([';'], StringSplitOptions.RemoveEmptyEntries);
        foreach (var part in parts)
        {
            var splits = part.Split(['='], 2);
            // Add throws on a repeated key, and a part without '=' has no splits[1]; a requested
            // key that is absent, compared case-sensitively, makes the indexer throw
            // KeyNotFoundException.
            keys.Add(splits[0], splits[1]);
        }

        return keys[key];
    }

    private BlobSasQueryParameters GetAdHocBlobSasToken(string containerName, string blobName)
    {
        var sasBuilder = new BlobSasBuilder
        {
            BlobContainerName = containerName,
            BlobName = blobName,
            Resource = "b"
        };

        // Backdating the start by 15 minutes keeps a token that is used at once from being
        // rejected when the storage server's clock runs behind.
        sasBuilder.StartsOn = DateTime.UtcNow.AddMinutes(-15);
        sasBuilder.ExpiresOn = DateTime.UtcNow.AddHours(2).AddMinutes(15);
        sasBuilder.Protocol = SasProtocol.Https;
        sasBuilder.SetPermissions(BlobSasPermissions.Read);

        // The connection string is read and parsed twice for each token, once for each value.
        var credential = new StorageSharedKeyCredential(
            GetKeyValueFromConnectionString("AccountName"),
            GetKeyValueFromConnectionString("AccountKey"));

        return sasBuilder.ToSasQueryParameters(credential);
    }

    private BlobSasQueryParameters GetAdHocBlobSasTokenWithContentDisposition(string containerName, string blobName,
        string friendlyFileName, double expiryHours = 2)
    {
        var sasBuilder = new BlobSasBuilder
        {
            BlobContainerName = containerName,
            BlobName = blobName,
            Resource = "b"
        };

        sasBuilder.StartsOn = DateTime.UtcNow.AddMinutes(-15);
        sasBuilder.ExpiresOn = DateTime.UtcNow.AddHours(expiryHours).AddMinutes(15);
        sasBuilder.Protocol = SasProtocol.Https;
        // Sets the Content-Disposition header that is served through this token, so browsers save
        // the download as friendlyFileName.
        sasBuilder.ContentDisposition = "attachment; filename=" + friendlyFileName;
        sasBuilder.SetPermissions(BlobSasPermissions.Read);

        var credential = new StorageSharedKeyCredential(
            GetKeyValueFromConnectionString("AccountName"),
            GetKeyValueFromConnectionString("AccountKey"));

        return sasBuilder.ToSasQueryParameters(credential);
    }
}
