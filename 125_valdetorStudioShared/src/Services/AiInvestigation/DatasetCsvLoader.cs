using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.IO.Csv;
using valdetor.Engine.Storage;

namespace valdetor.Studio.Shared.Services.AiInvestigation
{
    /// <summary>
    /// Loads a dataset's user-facing CSV bytes for streaming to the agent at container
    /// start. Strategy is binary-first, reconstruct-fallback:
    ///
    ///   1. If the encrypted original file exists at
    ///      <see cref="DatasetStoragePathHelper.GetEncryptedDatasetOriginalPath(Guid, Guid)"/>,
    ///      decrypt-and-decompress via
    ///      <see cref="Compress.CompressAndEncryptHelper.UnpackArray"/> and return verbatim.
    ///
    ///   2. Otherwise load the dataset SuperLog and re-emit its <c>CaseView</c> via
    ///      <see cref="CsvHelper.WriteToCsvMemoryArrayAsync"/>. Reconstructed bytes
    ///      are not persisted.
    ///
    /// Returns null when the tenant or dataset is not found. Decrypt failures are not
    /// caught (no silent fall through to reconstruct). Callers wrap in their own
    /// try/catch when they need to log a non-fatal failure instead.
    /// </summary>
    public class DatasetCsvLoader
    {
        private readonly ValdetorDbService _dbService;
        private readonly DatasetService _datasetService;
        private readonly ILogger<DatasetCsvLoader> _logger;

        public DatasetCsvLoader(ValdetorDbService dbService, DatasetService datasetService, ILogger<DatasetCsvLoader> logger)
        {
            _dbService = dbService;
            _datasetService = datasetService;
            _logger = logger;
        }

        /// <summary>
        /// Returns <c>(FileName, Bytes)</c> or <c>null</c> when the dataset or tenant is gone.
        /// FileName is sanitised and ends in <c>.csv</c>.
        /// </summary>
        public async Task<(string FileName, byte[] Bytes)?> LoadAsync(
            Guid tenantId,
            Guid datasetId,
            CancellationToken ct = default)
        {
            // The dataset is looked up before the tenant, so a missing dataset logs only the
            // dataset warning even when the tenant is also gone.
            var dataset = _datasetService.GetDataset(datasetId);
            if (dataset == null)
            {
                _logger.LogWarning("Dataset {DatasetId} not found", datasetId);
                return null;
            }

            var tenant = _dbService.Database.Tenants.GetTenantById(tenantId);
            if (tenant == null)
            {
                _logger.LogWarning("Tenant {TenantId} not found", tenantId);
                return null;
            }

            // Stage 1: binary original file.
            var storage = ValdetorStorageHelper.GetTenantStorage();
            // The path depends only on project and dataset ids; the tenant name picks the storage
            // area in the calls below.
            var binaryPath = DatasetStoragePathHelper.GetEncryptedDatasetOriginalPath(dataset.ProjectId, dataset.DatasetId);
            byte[] csvBytes;
            if (storage.FileExists(tenant.Name, binaryPath))
            {
                var encrypted = await storage.ReadAllBytesAsync(tenant.Name, binaryPath);
                // Unpacking uses the tenant's own key and IV, so a file read under another
                // tenant's keys fails here rather than falling back to reconstruction.
                csvBytes = Compress.CompressAndEncryptHelper.UnpackArray(encrypted, tenant.AesEncryptionKey, tenant.AesEncryptionIv);
            }
            else
            {
                // Stage 2: reconstruct from SuperLog.
                var superLog = await DatasetReadHelper.LoadSuperLogAsync(tenant, dataset);
                // Reconstructed bytes go straight to the caller and are built again on every call
                // that finds no original file.
                csvBytes = await new CsvHelper().WriteToCsvMemoryArrayAsync(superLog.CaseView, ct, true, false);
            }

            // An empty OriginalFileName falls back to the dataset name, and the result is
            // sanitised before the extension check, so "a/b" becomes "a_b.csv" on Linux.
            var fileName = SanitizeFileName(string.IsNullOrEmpty(dataset.OriginalFileName)
                ? $"{dataset.DatasetName}.csv"
                : dataset.OriginalFileName);
            // The check ignores case, so "DATA.CSV" is kept as it is and not given a second
            // extension.
            if (!fileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
                fileName += ".csv";

            return (fileName, csvBytes);
        }

        private static string SanitizeFileName(string name)
        {
            var invalid = Path.GetInvalidFileNameChars();
            var cleaned = new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
            // Only a name that is empty or all whitespace after cleaning becomes "dataset.csv"; a
            // name made only of invalid characters becomes underscores instead.
            return string.IsNullOrWhiteSpace(cleaned) ? "dataset.csv" : cleaned;
        }
    }
}
