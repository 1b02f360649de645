using System;
using System.Threading.Tasks;
using Serilog;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Storage;
using valdetor.IO.Binary;

namespace valdetor.DatabaseRepository
{
    /// <summary>
    /// Version-aware dataset read helper. Encapsulates the format_version switch so callers
    /// don't have to know whether a dataset is stored via the encrypted path (v2)
    /// or the legacy single-blob path (v1).
    /// </summary>
    public static class DatasetReadHelper
    {
        /// <summary>
        /// Loads a dataset's SuperLog from storage according to its format_version.
        /// format_version &gt;= 2: loaded via the tenant's encrypted dataset path.
        /// Otherwise: legacy packed blob decrypted with the tenant's AES key and IV.
        /// Throws <see cref="DatasetFileMissingException"/> (and logs via Serilog) when the file
        /// cannot be located. The exception carries tenant + project + dataset identity.
        /// </summary>
        public static async Task<SuperLog> LoadSuperLogAsync(TblTenant tenant, TblDataset dataset)
        {
            // The name and key are used by both format paths; the IV is checked later because only
            // the legacy path needs it.
            ArgumentNullException.ThrowIfNull(tenant);
            ArgumentNullException.ThrowIfNull(dataset);
            ArgumentNullException.ThrowIfNull(tenant.Name);
            ArgumentNullException.ThrowIfNull(tenant.AesEncryptionKey);

            // Any version of 2 or above takes the encrypted path; 0, 1 and negative values fall
            // through to the legacy path.
            if (dataset.FormatVersion >= 2)
            {
                // The path is computed only for the error report, so a missing file can be logged
                // with where it was looked for.
                var expectedPath = DatasetStoragePathHelper.GetEncryptedDatasetPath(
                    dataset.ProjectId, dataset.DatasetId);
                try
                {
                    return await ValdetorStorageHelper.LoadDatasetBytesEncryptedAsync(
                        tenant.Name, dataset.ProjectId, dataset.DatasetId, tenant.AesEncryptionKey);
                }
                catch (System.IO.FileNotFoundException ex)
                {
                    throw BuildAndLogMissing(tenant, dataset, expectedPath, ex);
                }
            }

            // Legacy v1 path.
            ArgumentNullException.ThrowIfNull(tenant.AesEncryptionIv);
            // Computed before the read so every missing-file branch below can report the same
            // expected location.
            var legacyPath = DatasetStoragePathHelper.GetLegacyDatasetPath(dataset.DatasetId);
            byte[] packedData;
            try
            {
                // The legacy read signals a missing file through ArgumentException, so both
                // exception shapes are mapped to the same missing-file error below.
                packedData = await ValdetorStorageHelper.LoadDatasetBytesAsync(tenant.Name, dataset.DatasetId);
            }
            catch (ArgumentException ex) when (ex.Message.StartsWith("Requested file doesn't exist", StringComparison.Ordinal))
            {
                throw BuildAndLogMissing(tenant, dataset, legacyPath, ex);
            }
            catch (System.IO.FileNotFoundException ex)
            {
                throw BuildAndLogMissing(tenant, dataset, legacyPath, ex);
            }

            // An empty or null blob is treated as a missing file rather than being passed to the
            // unpacker.
            if (packedData == null || packedData.Length == 0)
            {
                throw BuildAndLogMissing(tenant, dataset, legacyPath, null);
            }

            return BinaryHelper.LoadFromPackedArray(packedData, tenant.AesEncryptionKey, tenant.AesEncryptionIv);
        }

        /// <summary>
        /// Logs first and returns the exception so callers can write "throw
        /// BuildAndLogMissing(...)" and the compiler sees the branch ends. Null names become empty
        /// strings, which the exception constructor requires.
        /// </summary>
        private static DatasetFileMissingException BuildAndLogMissing(
            TblTenant tenant,
            TblDataset dataset,
            string expectedPath,
            Exception innerException)
        {
            var tenantName = tenant.Name ?? string.Empty;
            var datasetName = dataset.DatasetName ?? string.Empty;
            var formatVersion = dataset.FormatVersion;

            // Structured properties let logs be filtered by tenant and dataset without parsing the
            // message text.
            Log.Error(
                innerException,
                "Dataset file missing. tenant_id={TenantId} tenant_name={TenantName} project_id={ProjectId} dataset_id={DatasetId} dataset_name={DatasetName} format_version={FormatVersion} expected_path={ExpectedPath}",
                tenant.TenantId,
                tenantName,
                dataset.ProjectId,
                dataset.DatasetId,
                datasetName,
                formatVersion,
                expectedPath);

            return new DatasetFileMissingException(
                tenant.TenantId,
                tenantName,
                dataset.ProjectId,
                dataset.DatasetId,
                datasetName,
                formatVersion,
                expectedPath,
                innerException);
        }
    }
}
