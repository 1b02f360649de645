/*
 * Implements tenant storage on Azure Blob Storage: each tenant maps to one container named by the
 * lowercased tenant name, and each slash-separated path becomes a blob name inside it. Each
 * instance reads the static ConnectionString, which must be set before construction. Most calls go
 * through GetContainerClient, which builds a new service client and creates the tenant's container
 * if it is missing. Missing blobs are handled per call: byte reads and OpenReadStream throw
 * ArgumentException, text reads and GetFileInfo return null, and DeleteIfExists does nothing. Byte
 * and stream writes replace an existing blob.
 */
using Azure.Core.Pipeline;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using valdetor.SuperLogging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace valdetor.Engine.Storage
{
    public class TenantStorageAzureBlob : ITenantStorage
    {
        /// <summary>
        /// Process-wide and shared by all instances; ValdetorStorageHelper.Initialize sets it for
        /// the Azure storage type.
        /// </summary>
        public static string? ConnectionString { get; set; }

        public StorageLocationType GetStorageLocationType()
        {
            return StorageLocationType.AzureBlobStorage;
        }

        public TenantStorageAzureBlob()
        {
            // Failing here means a missing Initialize call surfaces when the storage is first
            // obtained rather than on the first blob request.
            if (ConnectionString == null)
            {
                throw new Exception("ConnectionString is null");
            }
        }
        public byte[] ReadAllBytes(string tenantName, string filename)
        {
            Log.Information($"ReadAllBytes({tenantName},{filename})");
            var containerClient = GetContainerClient(tenantName);
            var blobClient = containerClient.GetBlobClient(filename);

            // The existence check is a separate request before the download; a missing blob raises
            // ArgumentException rather than returning null, so callers that treat absence as
            // normal, such as the relocator, call FileExists first.
            if (!blobClient.Exists())
            {
                // Blob doesn't exist, throw an exception with a detailed message
                throw new ArgumentException("Requested blob doesn't exist. Tenant Name " + tenantName + ", Filename: " + filename);
            }

            using (var memoryStream = new MemoryStream())
            {
                blobClient.DownloadTo(memoryStream);

                // The whole blob is buffered in memory and ToArray returns a copy of that buffer.
                return memoryStream.ToArray();
            }
        }

        public async Task<byte[]> ReadAllBytesAsync(string tenantName, string filename)
        {
            Log.Information($"ReadAllBytesAsync({tenantName},{filename})");
            var containerClient = GetContainerClient(tenantName);
            var blobClient = containerClient.GetBlobClient(filename);

            if (!blobClient.Exists())
            {
                // Blob doesn't exist, throw an exception with a detailed message
                throw new ArgumentException("Requested blob doesn't exist. Tenant Name " + tenantName + ", Filename: " + filename);
            }

            using (var memoryStream = new MemoryStream())
            {
                await blobClient.DownloadToAsync(memoryStream);
                return memoryStream.ToArray();
            }
        }

        public void SaveBytes(string tenantName, string filename, byte[] bytes)
        {
            var containerClient = GetContainerClient(tenantName);

            // Get a reference to the blob
            var blobClient = containerClient.GetBlobClient(filename);

            // The upload replaces an existing blob in a single step, so a failed upload leaves the
            // previous content in place.

            // Upload the file to Azure Blob Storage
            using var memoryStream = new MemoryStream(bytes);
            blobClient.Upload(memoryStream, overwrite: true);
        }

        public async Task SaveBytesAsync(string tenantName, string filename, byte[] bytes)
        {

            var containerClient = GetContainerClient(tenantName);

            // Get a reference to the blob
            var blobClient = containerClient.GetBlobClient(filename);

            // Upload the file to Azure Blob Storage
            using var memoryStream = new MemoryStream(bytes);
            // overwrite: true makes the upload replace an existing blob; without it the SDK
            // rejects uploads to a name that already exists.
            await blobClient.UploadAsync(memoryStream, overwrite: true);
        }

        /// <summary>
        /// Uploads directly from the caller's stream without copying it to a byte array; the stream
        /// is not disposed here and stays owned by the caller.
        /// </summary>
        public async Task SaveStreamAsync(string tenantName, string filename, Stream content, System.Threading.CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(content, nameof(content));

            var containerClient = GetContainerClient(tenantName);
            var blobClient = containerClient.GetBlobClient(filename);

            await blobClient.UploadAsync(content, overwrite: true, cancellationToken: ct);
        }

        public Stream OpenReadStream(string tenantName, string filename)
        {
            var containerClient = GetContainerClient(tenantName);
            var blobClient = containerClient.GetBlobClient(filename);

            if (!blobClient.Exists())
            {
                throw new ArgumentException("Requested blob doesn't exist. Tenant Name " + tenantName + ", Filename: " + filename);
            }

            // The returned stream downloads the blob as it is read; the caller owns it and must
            // dispose it.
            return blobClient.OpenRead();
        }

        public FileInformation? GetFileInfo(string tenantName, string filename)
        {
            var containerClient = GetContainerClient(tenantName);
            var blobClient = containerClient.GetBlobClient(filename);

            if (!blobClient.Exists())
            {
                // Absence is reported as null here, unlike the byte readers.
                return null;
            }

            var properties = blobClient.GetProperties();
            // FileName is the last segment of the blob name, for example event_log.mzp from
            // StudioProjects/{ProjectId}/datasets/{DatasetId}/event_log.mzp, while FileFullName
            // keeps the path as requested; LastModified takes the DateTime part of the offset
            // value, dropping the offset.
            return new FileInformation
            {
                FileName = Path.GetFileName(blobClient.Name),
                FileSize = blobClient.GetProperties().Value.ContentLength,
                FileFullName = filename,   
                LastModified = properties.Value.LastModified.DateTime
            };
        }

        public bool FileExists(string tenantName, string filename)
        {
            // Even an existence check goes through GetContainerClient, so querying a tenant that
            // has no container creates an empty one.
            var containerClient = GetContainerClient(tenantName);
            return containerClient.GetBlobClient(filename).Exists();
        }

        public void DeleteIfExists(string tenantName, string filename)
        {
            var containerClient = GetContainerClient(tenantName);
            var blobClient = containerClient.GetBlobClient(filename);

            // A missing blob is a no-op, so repeated deletes succeed.
            if (blobClient.Exists())
            {
                blobClient.Delete();
            }
        }

        public void DeleteDirectoryIfExists(string tenantName, string directoryName)
        {
        }


        /// <summary>
        /// Container names are lowercased because Azure requires lowercase container names, so
        /// tenant names TenantA and tenanta share one container. The container is created on
        /// demand, so each call that uses this method provisions the tenant's storage as a side
        /// effect.
        /// </summary>
        private BlobContainerClient GetContainerClient(string tenantName)
        {
            var blobServiceClient = new BlobServiceClient(ConnectionString);

            var containerClient = blobServiceClient.GetBlobContainerClient(tenantName.ToLower());
            if (!containerClient.Exists().Value)
            {
                if (containerClient.CreateIfNotExists() == null)
                {
                    throw new ArgumentNullException("_containerClient == null");
                }
            }

            containerClient = blobServiceClient.GetBlobContainerClient(tenantName.ToLower());

            if (containerClient == null)
            {
                throw new ArgumentNullException("_containerClient == null");
            }
            return containerClient;
        }

        #region Directory Commands

        /// <summary>
        /// Lists by name prefix across all result pages without creating the container. The match
        /// is a plain string prefix, not a folder boundary: prefix datasets also returns
        /// datasets/history/... entries and any blob whose name merely starts with those
        /// characters. Returned values are full blob names.
        /// </summary>
        public string[] GetAllFiles(string tenantName, string directory)
        {
            var blobServiceClient = new BlobServiceClient(ConnectionString);
            var containerClient = blobServiceClient.GetBlobContainerClient(tenantName.ToLower());

            var resultSegment = containerClient.GetBlobs(BlobTraits.None, BlobStates.None, directory, default);

            var list = new List<string>();
            foreach (var blob in resultSegment)
            {
                list.Add(blob.Name);
            }
            return list.ToArray();
        }
        #endregion

        #region Text Support

        /// <summary>
        /// Returns null for a missing blob; the StreamReader decodes as UTF-8 unless the content
        /// starts with a byte order mark naming another encoding.
        /// </summary>
        public string ReadAllText(string tenantName, string filename)
        {
            var client = GetContainerClient(tenantName);
            if (client != null)
            {
                var blobClient = client.GetBlobClient(filename);

                if (!blobClient.Exists())
                {
                    return null;
                }

                var response = blobClient.Download();
                if (response != null)
                {
                    // Download the blob content as a string
                    using (var reader = new StreamReader(response.Value.Content))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }

            return null;
        }

        public async Task<string?> ReadAllTextAsync(string tenantName, string filename)
        {
            var client = GetContainerClient(tenantName);
            if (client != null)
            {
                var blobClient = client.GetBlobClient(filename);

                if (!await blobClient.ExistsAsync())
                {
                    return null;
                }

                var response = await blobClient.DownloadAsync();
                if (response != null)
                {
                    // Download the blob content as a string
                    using (var reader = new StreamReader(response.Value.Content))
                    {
                        return await reader.ReadToEndAsync();
                    }
                }
            }

            return null;
        }

        public void SaveText(string tenantName, string filename, string text)
        {

            // A null text writes nothing and leaves any existing blob unchanged, so it cannot be
            // used to clear a file.
            if (text == null)
            {
                return;
            }

            // Encoding.UTF8.GetBytes emits no byte order mark, so the blob holds plain UTF-8
            // bytes.
            var bytes = System.Text.Encoding.UTF8.GetBytes(text);
            this.SaveBytes(tenantName, filename, bytes);
        }

        public async Task SaveTextAsync(string tenantName, string filename, string text)
        {
            if (text == null)
            {
                return;
            }

            var bytes = System.Text.Encoding.UTF8.GetBytes(text);
            await this.SaveBytesAsync(tenantName, filename, bytes);
        }
        #endregion


        /// <summary>
        /// Same creation logic as GetContainerClient, without returning the client; calling it for
        /// an existing container changes nothing.
        /// </summary>
        public void CreateStorage(string tenantName)
        {
            var blobServiceClient = new BlobServiceClient(ConnectionString);

            var containerClient = blobServiceClient.GetBlobContainerClient(tenantName.ToLower());
            if (!containerClient.Exists().Value)
            {
                if (containerClient.CreateIfNotExists() == null)
                {
                    throw new ArgumentNullException("_containerClient == null");
                }
            }
        }

        public bool ContainerExists(string tenantName)
        {
            var blobServiceClient = new BlobServiceClient(ConnectionString);

            var containerClient = blobServiceClient.GetBlobContainerClient(tenantName.ToLower());

            // Only the Exists call is guarded: any failure there, such as an unreachable account,
            // returns false, so false does not distinguish a missing container from a failed
            // request.
            try
            {
                if (containerClient.Exists()?.Value == true)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // If an exception occurs (e.g., connection failure), return false
                return false;
            }

            return false;
        }
    }
}
