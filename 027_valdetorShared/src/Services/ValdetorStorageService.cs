using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using valdetor.Engine.Storage;

namespace valdetor.Shared.Services
{
    public class ValdetorStorageService
    {
        /// <summary>
        /// This method deletes the file from the storage.
        /// </summary>
        public void DeleteFile(string tenantName, string blobName)
        {
            // Deleting a blob that does not exist is not an error.
            ValdetorStorageHelper.GetTenantStorage().DeleteIfExists(tenantName, blobName);
        }

        /// <summary>
        /// This method uploads the file into the tenant storage.
        /// </summary>
        public async Task UploadFile(string sourcePath, string tenantName, string blobName)
        {
            // The whole source file is loaded into memory before uploading, so memory use grows
            // with file size.
            byte[] bytes = File.ReadAllBytes(sourcePath);
            await ValdetorStorageHelper.GetTenantStorage().SaveBytesAsync(tenantName, blobName, bytes);
        }

        /// <summary>
        /// This method reads all bytes from a file.
        /// </summary>
        public async Task<byte[]> ReadAllBytes(string tenantName, string filename)
        {
            return await ValdetorStorageHelper.GetTenantStorage().ReadAllBytesAsync(tenantName, filename);
        }

        /// <summary>
        /// Checks if a file exists in storage.
        /// </summary>
        /// <param name="tenantName">The tenant name.</param>
        /// <param name="filename">The filename to check.</param>
        /// <returns>True if the file exists, false otherwise.</returns>
        public bool FileExists(string tenantName, string filename)
        {
            // Checks tenant storage, not the local file system.
            return ValdetorStorageHelper.GetTenantStorage().FileExists(tenantName, filename);
        }

        /// <summary>
        /// Uploads a file into the tenant storage. The progress callback is not used.
        /// </summary>
        /// <param name="sourcePath">Source file path.</param>
        /// <param name="tenantName">Tenant name.</param>
        /// <param name="blobName">Blob name.</param>
        /// <param name="progressCallback">Progress callback (not used).</param>
        public async Task UploadFileWithProgress(string sourcePath, string tenantName, string blobName, EventCallback<int>? progressCallback)
        {
            byte[] bytes = File.ReadAllBytes(sourcePath);
            await ValdetorStorageHelper.GetTenantStorage().SaveBytesAsync(tenantName, blobName, bytes);
        }

        /// <summary>
        /// Uploads a file into the tenant storage again. The progress callback is not used.
        /// </summary>
        /// <param name="sourcePath">Source file path.</param>
        /// <param name="tenantName">Tenant name.</param>
        /// <param name="blobName">Blob name.</param>
        /// <param name="progressCallback">Progress callback (not used).</param>
        /// <returns>Task containing bytes uploaded.</returns>
        public async Task<long> ReuploadFileWithProgress(string sourcePath, string tenantName, string blobName, EventCallback<int>? progressCallback)
        {
            // Returns the number of bytes read from the local file, which equals the number of
            // bytes handed to storage.
            byte[] fileBytes = File.ReadAllBytes(sourcePath);
            await ValdetorStorageHelper.GetTenantStorage().SaveBytesAsync(tenantName, blobName, fileBytes);
            return fileBytes.Length;
        }

        /// <summary>
        /// Saves a dataset file with history support. The progress callback is not used.
        /// </summary>
        /// <param name="sourcePath">Source file path.</param>
        /// <param name="tenantName">Tenant name.</param>
        /// <param name="datasetId">Dataset ID.</param>
        /// <param name="progressCallback">Progress callback (not used).</param>
        /// <returns>Task containing bytes saved.</returns>
        public async Task<long> SaveDatasetFileWithHistoryProgress(string sourcePath, string tenantName, System.Guid datasetId, EventCallback<int>? progressCallback)
        {
            // History handling is left to the storage helper, and only the byte count is reported
            // back.
            byte[] fileBytes = File.ReadAllBytes(sourcePath);
            await ValdetorStorageHelper.SaveDatasetBytesWithHistoryAsync(tenantName, datasetId, fileBytes);
            return fileBytes.Length;
        }
    }
}
