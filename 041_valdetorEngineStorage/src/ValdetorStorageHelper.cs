/*
 * Static entry point that stores dataset files for a tenant through whichever storage backend
 * Initialize selected. Initialize must run first: it records the location type and hands the
 * connection string to the matching backend, after which GetTenantStorage builds a fresh backend
 * object on each call. Two layouts are served. In the flat v1 layout a dataset is
 * datasets/{DatasetId}.mz6, with optional timestamped copies under datasets/history. In the
 * per-project layout an encrypted event_log.mzp and a cleartext original.gze sit in
 * StudioProjects/{ProjectId}/datasets/{DatasetId}/. GetFileInfo picks between the two by format
 * version.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Parquet;
using valdetor.SuperLogging;
using valdetor.Types;
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace valdetor.Engine.Storage
{
    public class ValdetorStorageHelper
    {
        public static StorageLocationType LocationType { get; private set;  }

        /// <summary>
        /// For Azure the argument is the account connection string; for file storage the same
        /// argument becomes the base directory. Any other type is recorded but configures nothing,
        /// and GetTenantStorage later throws.
        /// </summary>
        public static void Initialize(StorageLocationType locationType, string connectionString)
        {
            LocationType = locationType;

            switch (LocationType)
            {
                case StorageLocationType.AzureBlobStorage:
                    TenantStorageAzureBlob.ConnectionString = connectionString;
                    break;

                case StorageLocationType.FileStorage:
                    TenantStorageDirectory.BaseDirectory = connectionString;
                    break;
            }
        }

        public static ITenantStorage GetTenantStorage()
        {
            switch (LocationType)
            {
                case StorageLocationType.AzureBlobStorage:
                    // Each call returns a new instance; the Azure constructor throws if Initialize
                    // has not supplied a connection string.
                    return new TenantStorageAzureBlob();

                case StorageLocationType.FileStorage:
                    return new TenantStorageDirectory();
            }

            throw new ValdetorEngineException("Invalid storage type");
        }
        /// <summary>
        /// Reads the v1 flat path only; with the Azure backend a missing file raises
        /// ArgumentException.
        /// </summary>
        public static byte[] LoadDatasetBytes(string tenantName, Guid datasetId)
        {
            var storage = GetTenantStorage();

            var filename = DatasetStoragePathHelper.GetDatasetFilename(datasetId, ".mz6");
            return storage.ReadAllBytes(tenantName, filename);
        }

        public static async Task<byte[]> LoadDatasetBytesAsync(string tenantName, Guid datasetId)
        {
            var storage = GetTenantStorage();

            var filenname = DatasetStoragePathHelper.GetDatasetFilename(datasetId, ".mz6");
            var bytes = await storage.ReadAllBytesAsync(tenantName, filenname);
            return bytes;
        }

        public static void SaveDatasetBytes(string tenantName, Guid datasetId, byte[] data)
        {
            var storage = GetTenantStorage();

            var filenname = DatasetStoragePathHelper.GetDatasetFilename(datasetId, ".mz6");
            storage.SaveBytes(tenantName, filenname, data);
        }

        public static async Task SaveDatasetBytesAsync(string tenantName, Guid datasetId, byte[] data)
        {
            var storage = GetTenantStorage();

            var filenname = DatasetStoragePathHelper.GetDatasetFilename(datasetId, ".mz6");
            await storage.SaveBytesAsync(tenantName, filenname, data);
        }

        /// <summary>
        /// Saves the dataset's bytes as its current file and keeps the same bytes as a timestamped
        /// version under datasets/history, where the dataset history lists and restores them.
        /// </summary>
        public static async Task SaveDatasetBytesWithHistoryAsync(string tenantName, Guid datasetId, byte[] data)
        {
            var storage = GetTenantStorage();

            // Two separate writes: the current file is replaced first, and if the history write
            // then fails the new bytes stay current with no history copy. The history name carries
            // the UTC time to the second, formatted as (yyyy_MM_dd_HH_mm_ss) {DatasetId}.mz6, so
            // two saves of one dataset within the same second target the same history name.
            await storage.SaveBytesAsync(tenantName, DatasetStoragePathHelper.GetDatasetFilename(datasetId, ".mz6"), data);
            await storage.SaveBytesAsync(tenantName, DatasetStoragePathHelper.GetDatasetHistoryFilename(datasetId, ".mz6"), data);
        }

        public static DateTime? ConvertStringToDateTime(string input)
        {
            const string format = "yyyy_MM_dd_HH_mm_ss";

            // Parses only the bare stamp that GetDatasetHistoryFilename puts inside parentheses,
            // which the caller must cut out first; anything else, including the parentheses,
            // yields null. The result has an unspecified Kind even though the stamp was written
            // from UTC time.
            if (DateTime.TryParseExact(input, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
            {
                return result;
            }
            else
            {
                // Handle the case where the string cannot be parsed
                return null;
            }
        }


        public static string[] GetAllDatasetFiles(string tenantName)
        {
            var storage = GetTenantStorage();

            var datasetDirectory = DatasetStoragePathHelper.DatasetDirecectory;
            // DatasetDirecectory is used as a listing prefix, so with the Azure backend the result
            // also contains the datasets/history entries.
            return storage.GetAllFiles(tenantName, datasetDirectory);
        }

        public static string[] GetAllDatasetHistoryFiles(string tenantName)
        {
            var storage = GetTenantStorage();

            var historyDatasetDirectory = DatasetStoragePathHelper.DatasetHistoryDirecectory;
            return storage.GetAllFiles(tenantName, historyDatasetDirectory);
        }

        public static void CreateTenantStorage(string tenantName)
        {
            var storage = GetTenantStorage();

            storage.CreateStorage(tenantName);
        }

        public static bool ContainerExists(string tenantName)
        {
            var storage = GetTenantStorage();
            return storage.ContainerExists(tenantName);
        }

        /// <summary>
        /// Returns metadata (size, last-modified) for the dataset whose bytes live
        /// under the given project + format version. Mirrors the path-selection
        /// logic of the load methods so callers don't have to know about the
        /// per-project encrypted layout.
        /// </summary>
        public static FileInformation GetFileInfo(string tenantName, Guid projectId, Guid datasetId, byte formatVersion)
        {
            ArgumentException.ThrowIfNullOrEmpty(tenantName, nameof(tenantName));

            var storage = GetTenantStorage();
            // Example: formatVersion 3 or 2 gives
            // StudioProjects/{ProjectId}/datasets/{DatasetId}/event_log.mzp, while 1 or 0 gives
            // datasets/{DatasetId}.mz6 and ignores projectId.
            var sourcePath = formatVersion >= 2
                ? DatasetStoragePathHelper.GetEncryptedDatasetPath(projectId, datasetId)
                : DatasetStoragePathHelper.GetDatasetFilename(datasetId, ".mz6");

            // The backend's result passes straight through; the Azure backend returns null when
            // the file is missing.
            return storage.GetFileInfo(tenantName, sourcePath);
        }

        // ---------------------------------------------------------------
        // Encrypted-dataset support.
        //
        // These methods take the already-unwrapped AES key as a parameter
        // and never persist it.
        // ---------------------------------------------------------------

        /// <summary>
        /// Encrypts <paramref name="log"/> to a .mzp byte stream at the
        /// per-project path StudioProjects/&lt;ProjectId&gt;/datasets/&lt;DatasetId&gt;/event_log.mzp
        /// and uploads to storage. The optionally-supplied
        /// <paramref name="enrichment"/> is passed to the encrypted parquet writer.
        /// </summary>
        public static async Task SaveDatasetBytesEncryptedAsync(string tenantName, Guid projectId, Guid datasetId, SuperLog log, byte[] aesKey, ValdetorEnrichment? enrichment = null)
        {
            ArgumentException.ThrowIfNullOrEmpty(tenantName, nameof(tenantName));
            ArgumentNullException.ThrowIfNull(log, nameof(log));
            ArgumentNullException.ThrowIfNull(aesKey, nameof(aesKey));

            // The whole encrypted parquet output is built in memory, then ToArray copies it for
            // the upload; the key is handed only to the writer.
            using var buffer = new MemoryStream();
            await ValdetorParquetWriter.WriteEncryptedAsync(log, buffer, aesKey, enrichment);

            var storage = GetTenantStorage();
            var path = DatasetStoragePathHelper.GetEncryptedDatasetPath(projectId, datasetId);
            await storage.SaveBytesAsync(tenantName, path, buffer.ToArray());
        }

        /// <summary>
        /// Loads and decrypts a .mzp event log from the per-project path
        /// StudioProjects/&lt;ProjectId&gt;/datasets/&lt;DatasetId&gt;/event_log.mzp.
        /// Returns the SuperLog.
        /// </summary>
        public static async Task<SuperLog> LoadDatasetBytesEncryptedAsync(string tenantName, Guid projectId, Guid datasetId, byte[] aesKey)
        {
            ArgumentException.ThrowIfNullOrEmpty(tenantName, nameof(tenantName));
            ArgumentNullException.ThrowIfNull(aesKey, nameof(aesKey));

            var storage = GetTenantStorage();
            var sourcePath = DatasetStoragePathHelper.GetEncryptedDatasetPath(projectId, datasetId);
            // Checking first turns a missing file into FileNotFoundException instead of the
            // backend's own error for a missing blob.
            if (!storage.FileExists(tenantName, sourcePath))
            {
                throw new FileNotFoundException("Encrypted dataset not found: " + sourcePath);
            }

            var bytes = await storage.ReadAllBytesAsync(tenantName, sourcePath);
            if (bytes == null)
            {
                throw new FileNotFoundException("Encrypted dataset disappeared mid-read: " + sourcePath);
            }
            // Wraps the downloaded bytes in a read-only stream so the reader cannot alter the
            // buffer.
            using var ms = new MemoryStream(bytes, writable: false);
            return await ValdetorParquetReader.ReadEncryptedAsync(ms, aesKey);
        }

        /// <summary>
        /// Persists the original source bytes as a cleartext GZip-compressed
        /// sibling at
        /// StudioProjects/&lt;ProjectId&gt;/datasets/&lt;DatasetId&gt;/original.gze. The
        /// caller is responsible for gzipping before calling.
        /// </summary>
        public static async Task SaveDatasetOriginalAsync(string tenantName, Guid projectId, Guid datasetId, byte[] originalBytes)
        {
            ArgumentException.ThrowIfNullOrEmpty(tenantName, nameof(tenantName));
            ArgumentNullException.ThrowIfNull(originalBytes, nameof(originalBytes));

            var storage = GetTenantStorage();
            var path = DatasetStoragePathHelper.GetEncryptedDatasetOriginalPath(projectId, datasetId);
            // Bytes are stored exactly as given; LegacyArtifactRelocator also writes through here
            // when moving a legacy original.
            await storage.SaveBytesAsync(tenantName, path, originalBytes);
        }

        /// <summary>
        /// Returns the raw bytes of the .mzp blob without decrypting them.
        /// </summary>
        public static async Task<byte[]?> LoadDatasetEncryptedBytesAsync(string tenantName, Guid projectId, Guid datasetId)
        {
            ArgumentException.ThrowIfNullOrEmpty(tenantName, nameof(tenantName));

            var storage = GetTenantStorage();
            var path = DatasetStoragePathHelper.GetEncryptedDatasetPath(projectId, datasetId);
            // No existence check: a missing blob on the Azure backend raises ArgumentException
            // rather than returning null.
            return await storage.ReadAllBytesAsync(tenantName, path);
        }
    }
}
