/*
 * Turns an uploaded CSV file, zip package or ready binary into an encrypted dataset in storage
 * plus a dataset record, or replaces the data behind an existing original dataset. Every public
 * entry point follows the same path. It checks that Initialize has run, validates its input,
 * resolves the tenant, and stops with an error result if cancellation was requested. CSV and
 * package uploads are first parsed into an in-memory log, which the storage helpers encrypt and
 * save. Binary uploads are encrypted, written to two temporary files in the shared dump directory,
 * uploaded, measured and then deleted. The measured sizes go into CreateDataset or UpdateDataset.
 * A create then runs the enrichment pipeline inline, while an update queues the pipelines of
 * related datasets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using valdetor.Compress;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.IO.Csv;
using valdetor.Engine.IO.Package;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Storage;
using valdetor.Shared.Services;
using valdetor.Studio.Helpers;
using valdetor.Studio.Shared.Models;
using valdetor.Studio.Types;
using valdetor.SuperLogging;
using jalleTia;

namespace valdetor.Studio.Shared.Services;
public class DatasetUploadService
{
    /// <summary>
    /// Taken from the db service, which the constructor checks for null. It is used for tenant and
    /// dataset lookups, for the binary-size update after a reupload, and to build the pipeline
    /// objects.
    /// </summary>
    private readonly ValdetorDatabase _database;

    private readonly DatasetService _datasetService;

    private readonly ValdetorStorageService _storageService;

    /// <summary>
    /// Static, so every instance shares it. It is set only through Initialize and is used only by
    /// the binary flows as the folder for temporary files.
    /// </summary>
    private static string? fileDumpDirectoryPath;

    /// <summary>
    /// Only Initialize sets this to true. Every public upload method throws
    /// InvalidOperationException while it is false, and that is why the binary flows can use
    /// fileDumpDirectoryPath with the null-forgiving operator.
    /// </summary>
    private static bool IsInitialized { [MemberNotNullWhen(true, nameof(fileDumpDirectoryPath))] get; [MemberNotNullWhen(true, nameof(fileDumpDirectoryPath))] set; } = false;
    /// <summary>
    /// Rejects a null db service and a null Database on it, so _database is never null after
    /// construction.
    /// </summary>
    public DatasetUploadService(ValdetorDbService dbService, DatasetService datasetService, ValdetorStorageService storageService)
    {
        ArgumentNullException.ThrowIfNull(dbService, nameof(dbService));
        ArgumentNullException.ThrowIfNull(dbService.Database, nameof(dbService.Database));

        ArgumentNullException.ThrowIfNull(datasetService, nameof(datasetService));
        ArgumentNullException.ThrowIfNull(storageService, nameof(storageService));

        _database = dbService.Database;
        _datasetService = datasetService;
        _storageService = storageService;
    }

    /// <summary>
    /// Must be called before any upload method is used. Because the fields are static, a later call
    /// changes the dump directory for all instances. A null or empty path throws and leaves the
    /// earlier state unchanged.
    /// </summary>
    public static void Initialize(string fileDumpDirectoryPath)
    {
        ArgumentException.ThrowIfNullOrEmpty(fileDumpDirectoryPath);

        DatasetUploadService.fileDumpDirectoryPath = fileDumpDirectoryPath;
        IsInitialized = true;
    }

    /// <summary>
    /// Parses a comma-separated, UTF-8 CSV using the given culture and column names, stores the
    /// result as a new dataset, and runs enrichment on it before returning. Argument problems, an
    /// unknown tenant or an invalid name throw. Parse failures and cancellation come back as error
    /// results. An unknown culture name makes the CultureInfo constructor throw.
    /// </summary>
    public async Task<LoadDatasetResult> CreateFromCsv(Guid tenantId, Guid projectId, string datasetName, string caseIdColumn, string activityNameColumn, string activityTimeColumn, string? resourceColumn, string? startTimeColumn, MemoryStream stream, FileDescritption originalFileDescription, string cultureInfo = "en-US", CancellationToken cancellationToken = default)
    {
        if (!IsInitialized)
        {
            throw new InvalidOperationException($"{nameof(DatasetUploadService)} must be initialized before using");
        }

        ArgumentException.ThrowIfNullOrEmpty(datasetName);
        ArgumentException.ThrowIfNullOrEmpty(caseIdColumn);
        ArgumentException.ThrowIfNullOrEmpty(activityNameColumn);
        ArgumentException.ThrowIfNullOrEmpty(activityTimeColumn);

        ArgumentNullException.ThrowIfNull(stream);
        ArgumentNullException.ThrowIfNull(originalFileDescription);

        // An empty stream is rejected before any database access takes place.
        if (stream.Length == 0)
        {
            throw new ArgumentException("stream can't be empty", nameof(stream));
        }

        // An unknown tenant throws instead of returning an error result. The tenant supplies the
        // name and the AES key and IV used later by the storage steps.
        var tenant = _database.Tenants.GetTenantById(tenantId) ?? throw new Exception($"couldn't find a tenant with tenant id {tenantId}");

        // The name is validated within the project. A failure throws with the reason the dataset
        // service reports.
        if (!_datasetService.TryValidateDatasetName(projectId, datasetName, out var reason))
        {
            throw new ArgumentException("the dataset name '" + datasetName + "' isn't valid. Error: " + reason);
        }

        // Cancellation is checked only at these points and yields a single-message result rather
        // than an exception. Once the storage upload starts, the method runs to the end.
        if (cancellationToken.IsCancellationRequested)
        {
            return new LoadDatasetResult(new[] { "the operation has been cancelled" });
        }

        // Rewinds the stream before parsing because the caller may have left its position at the
        // end after writing. The same stream is read again later, through ToArray, to store the
        // original bytes.
        stream.Seek(0, SeekOrigin.Begin);

        // Reads with UTF-8 and a comma delimiter whatever the file contains. The last two
        // arguments are passed exactly as shown.
        var result = new CsvHelper().ConvertStreamToLog(stream, Encoding.UTF8, ",", new CultureInfo(cultureInfo), caseIdColumn, activityNameColumn, activityTimeColumn, resourceColumn, startTimeColumn, "", false);
        if (result.HasError)
        {
            return new LoadDatasetResult(new[] { result.ErrorMessage ?? "unknown error" });
        }

        // Covers a result that reports no error but lacks the log or the typed-data part. This
        // case is logged and reported with a generic message.
        if (result.Log == null || result.TypedDataResult == null)
        {
            Log.Error($"{GetType().Name}::{MethodBase.GetCurrentMethod()}. Unknown error while converting csv stream into a log. convertResult.Log or convertResult. TypedDataResult equals to null.");

            return new LoadDatasetResult(new[] { "unknown error" });
        }

        Log.Debug($"{GetType().Name}::{MethodBase.GetCurrentMethod()}. Successfully converted stream into a log.");

        var log = result.Log;

        if (cancellationToken.IsCancellationRequested)
        {
            return new LoadDatasetResult(new[] { "the operation has been cancelled" });
        }

        // The id is created before storage so that the stored objects and the database record
        // share it.
        var datasetId = Guid.NewGuid();

        // Storage runs before the record is created because CreateDataset needs the stored sizes.
        var uploadResult = await UploadToDatasetStorageFromLog(projectId, datasetId, tenant, log, stream);

        var dataset = await CreateDataset(projectId, datasetId, datasetName, originalFileDescription, uploadResult.OriginalFileCompressed.Length, uploadResult.BinaryFile.Length, log);

        // Awaited, so the caller gets its result only after the enrichment pipeline has finished.
        await AddEnrichmentAndRun(dataset.DatasetId);

        // SkippedRowsCount is the number of rows the typed conversion rejected. Those rows are not
        // part of CaseCount or EventCount.
        return new LoadDatasetResult
        {
            DatasetId = dataset.DatasetId,
            CaseCount = log.CaseTable.RowCount,
            EventCount = log.EventTable.RowCount,
            SkippedRowsCount = result.TypedDataResult.ErrorRowCount
        };
    }

    /// <summary>
    /// Builds the log from a zip package instead of a CSV, so the column names come from the
    /// package itself. Package warnings become row issues and are returned both on failure and on
    /// success.
    /// </summary>
    public async Task<LoadDatasetResult> CreateFromPackage(Guid tenantId, Guid projectId, string datasetName, MemoryStream stream, FileDescritption originalFileDescription, string cultureInfo = "en-US", CancellationToken cancellationToken = default)
    {
        if (!IsInitialized)
        {
            throw new InvalidOperationException($"{nameof(DatasetUploadService)} must be initialized before using");
        }

        ArgumentException.ThrowIfNullOrEmpty(datasetName);

        ArgumentNullException.ThrowIfNull(stream);
        ArgumentNullException.ThrowIfNull(originalFileDescription);

        if (stream.Length == 0)
        {
            throw new ArgumentException("stream can't be empty", nameof(stream));
        }

        var tenant = _database.Tenants.GetTenantById(tenantId) ?? throw new Exception($"couldn't find a tenant with tenant id {tenantId}");

        if (!_datasetService.TryValidateDatasetName(projectId, datasetName, out var reason))
        {
            throw new ArgumentException("the dataset name '" + datasetName + "' isn't valid. Error: " + reason);
        }

        if (cancellationToken.IsCancellationRequested)
        {
            return new LoadDatasetResult(new[] { "the operation has been cancelled" });
        }

        stream.Seek(0, SeekOrigin.Begin);

        var uploadResult = await PackageUploader.UploadFromZipStream(stream);

        // The warnings are converted before the success check, so a failed result still carries
        // them.
        var rowIssues = GetRowIssuesFromStringMessages(uploadResult.WarningMessageList);

        if (!uploadResult.Success)
        {
            return new LoadDatasetResult(uploadResult.ErrorMessageList, rowIssues);
        }

        if (cancellationToken.IsCancellationRequested)
        {
            return new LoadDatasetResult(new[] { "the operation has been cancelled" });
        }

        var log = uploadResult.SuperLog;

        var datasetId = Guid.NewGuid();

        // The stream passed here is the zip itself, so the stored original is the packed zip, not
        // the extracted data.
        var uploadResultToStorage = await UploadToDatasetStorageFromLog(projectId, datasetId, tenant, log, stream);

        var dataset = await CreateDataset(projectId, datasetId, datasetName, originalFileDescription, uploadResultToStorage.OriginalFileCompressed.Length, uploadResultToStorage.BinaryFile.Length, log);

        await AddEnrichmentAndRun(dataset.DatasetId);

        // Errors is filled from the package's error list on the success path as well.
        return new LoadDatasetResult
        {
            DatasetId = dataset.DatasetId,
            CaseCount = log.CaseTable.RowCount,
            EventCount = log.EventTable.RowCount,
            Errors = uploadResult.ErrorMessageList,
            RowIssues = rowIssues
        };
    }

    /// <summary>
    /// Stores the uploaded bytes as the dataset file without parsing them, so the column names come
    /// only from the arguments. Case and event counts are returned as null because no log is built.
    /// </summary>
    public async Task<LoadDatasetResult> CreateFromBinary(Guid tenantId, Guid projectId, MemoryStream stream, string datasetName, string caseIdColumn, string activityNameColumn, string activityTimeColumn, string? resourceColumn, string? startTimeColumn, FileDescritption originalFileDescription, CancellationToken cancellationToken = default)
    {
        if (!IsInitialized)
        {
            throw new InvalidOperationException($"{nameof(DatasetUploadService)} must be initialized before using");
        }

        ArgumentException.ThrowIfNullOrEmpty(datasetName);
        ArgumentException.ThrowIfNullOrEmpty(caseIdColumn);
        ArgumentException.ThrowIfNullOrEmpty(activityNameColumn);
        ArgumentException.ThrowIfNullOrEmpty(activityTimeColumn);

        ArgumentNullException.ThrowIfNull(stream);
        ArgumentNullException.ThrowIfNull(originalFileDescription);

        if (stream.Length == 0)
        {
            throw new ArgumentException("stream can't be empty", nameof(stream));
        }

        var tenant = _database.Tenants.GetTenantById(tenantId) ?? throw new Exception($"couldn't find a tenant with tenant id {tenantId}");

        if (!_datasetService.TryValidateDatasetName(projectId, datasetName, out var reason))
        {
            throw new ArgumentException("the dataset name '" + datasetName + "' isn't valid. Error: " + reason);
        }

        if (cancellationToken.IsCancellationRequested)
        {
            return new LoadDatasetResult(new[] { "the operation has been cancelled" });
        }

        stream.Seek(0, SeekOrigin.Begin);

        // ToArray copies the whole buffer, whatever the stream's position.
        var data = stream.ToArray();

        if (cancellationToken.IsCancellationRequested)
        {
            return new LoadDatasetResult(new[] { "the operation has been cancelled" });
        }

        var datasetId = Guid.NewGuid();

        // The null-forgiving operator is backed by the IsInitialized check at the top of the
        // method.
        var uploadResultToStorage = await UploadToDatasetStorageFromBinaryData(datasetId, tenant, data, fileDumpDirectoryPath!);

        // Expected-order column and process name are passed as null because they would only be
        // known from a parsed log.
        var dataset = await CreateDataset(projectId, datasetId, datasetName, originalFileDescription, uploadResultToStorage.OriginalFileCompressed.Length, uploadResultToStorage.BinaryFile.Length, caseIdColumn, activityNameColumn, activityTimeColumn, resourceColumn, startTimeColumn, null, null);

        await AddEnrichmentAndRun(dataset.DatasetId);

        return new()
        {
            DatasetId = dataset.DatasetId,
            CaseCount = null,
            EventCount = null
        };
    }

    /// <summary>
    /// Replaces the data of an existing original dataset with a new CSV. The stored column names
    /// are reused, so the new file must have the same headers. The dataset keeps its id, and
    /// related pipelines are queued rather than run inline.
    /// </summary>
    public async Task<LoadDatasetResult> UpdateFromCsv(Guid tenantId, Guid projectId, Guid datasetId, MemoryStream stream, FileDescritption originalFileDescription, string cultureInfo = "en-US", CancellationToken cancellationToken = default)
    {
        if (!IsInitialized)
        {
            throw new InvalidOperationException($"{nameof(DatasetUploadService)} must be initialized before using");
        }

        ArgumentNullException.ThrowIfNull(stream);
        ArgumentNullException.ThrowIfNull(originalFileDescription);

        if (stream.Length == 0)
        {
            throw new ArgumentException("stream can't be empty", nameof(stream));
        }

        var dataset = _database.Datasets.FindById(datasetId);

        // A dataset that belongs to another project is reported the same way as one that does not
        // exist.
        if (dataset == null || dataset.ProjectId != projectId)
        {
            throw new ArgumentException($"dataset with id '{datasetId}' not found");
        }

        // Only datasets that the dataset service marks as original can be re-uploaded.
        if (!_datasetService.IsOriginalDataset(dataset))
        {
            throw new ArgumentException("can't update '" + dataset.DatasetName + "' because it's not an original dataset");
        }

        var tenant = _database.Tenants.GetTenantById(tenantId) ?? throw new Exception($"couldn't find a tenant with tenant id {tenantId}");

        if (cancellationToken.IsCancellationRequested)
        {
            return new LoadDatasetResult(new[] { "the operation has been cancelled" });
        }

        stream.Seek(0, SeekOrigin.Begin);

        // The column names come from the dataset record, not from the caller.
        var result = new CsvHelper().ConvertStreamToLog(stream, Encoding.UTF8, ",", new CultureInfo(cultureInfo),
            dataset.CaseIdColumnName, dataset.ActivityColumnName, dataset.TimeColumnName, dataset.ResourceColumnName,
            dataset.BeginTimeColumnName, "", false);
        if (result.HasError)
        {
            return new LoadDatasetResult(new[] { result.ErrorMessage ?? "unknown error" });
        }

        if (result.Log == null || result.TypedDataResult == null)
        {
            Log.Error($"{GetType().Name}::{MethodBase.GetCurrentMethod()}. Unknown error while converting csv stream into a log. convertResult.Log or convertResult.TypedDataResult equals to null.");

            return new LoadDatasetResult(new[] { "unknown error" });
        }

        Log.Debug($"{GetType().Name}::{MethodBase.GetCurrentMethod()}. Successfully converted stream into a log.");

        var log = result.Log;

        if (cancellationToken.IsCancellationRequested)
        {
            return new LoadDatasetResult(new[] { "the operation has been cancelled" });
        }

        // Writes under the existing project and dataset ids, so the stored objects for this
        // dataset are replaced.
        var uploadResult = await ReuploadToDatasetStorageFromLog(dataset.ProjectId, dataset.DatasetId, tenant, log, stream);
        // UpdateDataset changes the loaded dataset object in place, so later lines see the new
        // file info.
        _ = await UpdateDataset(dataset, originalFileDescription, uploadResult.OriginalFileCompressed.Length, uploadResult.BinaryFile.Length);

        // Unlike the create paths, this only queues pipelines for related datasets and does not
        // wait for them to run. The user id is passed as null.
        AddPipelineToQueueForRelatedDatasets(dataset.DatasetId, null, dataset.DatasetName);

        Log.Information($"{GetType().Name}::{MethodBase.GetCurrentMethod()}. Successfully updated dataset '{dataset.DatasetName}'");

        return new LoadDatasetResult
        {
            DatasetId = dataset.DatasetId,
            CaseCount = log.CaseTable.RowCount,
            EventCount = log.EventTable.RowCount,
            SkippedRowsCount = result.TypedDataResult.ErrorRowCount
        };
    }

    /// <summary>
    /// The package counterpart of UpdateFromCsv. The ownership and original-dataset checks are the
    /// same, and row issues and errors are returned as in CreateFromPackage.
    /// </summary>
    public async Task<LoadDatasetResult> UpdateFromPackage(Guid tenantId, Guid projectId, Guid datasetId, MemoryStream stream, FileDescritption originalFileDescription, string cultureInfo = "en-US", CancellationToken cancellationToken = default)
    {
        if (!IsInitialized)
        {
            throw new InvalidOperationException($"{nameof(DatasetUploadService)} must be initialized before using");
        }

        ArgumentNullException.ThrowIfNull(stream);
        ArgumentNullException.ThrowIfNull(originalFileDescription);

        if (stream.Length == 0)
        {
            throw new ArgumentException("stream can't be empty", nameof(stream));
        }

        var dataset = _database.Datasets.FindById(datasetId);

        if (dataset == null || dataset.ProjectId != projectId)
        {
            throw new ArgumentException($"dataset with id '{datasetId}' not found");
        }

        if (!_datasetService.IsOriginalDataset(dataset))
        {
            throw new ArgumentException("can't update '" + dataset.DatasetName + "' because it's not an original dataset");
        }

        var tenant = _database.Tenants.GetTenantById(tenantId) ?? throw new Exception($"couldn't find a tenant with tenant id {tenantId}");

        if (cancellationToken.IsCancellationRequested)
        {
            return new LoadDatasetResult(new[] { "the operation has been cancelled" });
        }

        stream.Seek(0, SeekOrigin.Begin);

        var uploadResult = await PackageUploader.UploadFromZipStream(stream);

        var rowIssues = GetRowIssuesFromStringMessages(uploadResult.WarningMessageList);

        if (!uploadResult.Success)
        {
            return new LoadDatasetResult(uploadResult.ErrorMessageList, rowIssues);
        }

        if (cancellationToken.IsCancellationRequested)
        {
            return new LoadDatasetResult(new[] { "the operation has been cancelled" });
        }

        var log = uploadResult.SuperLog;

        // As in CreateFromPackage, the stored original is the zip stream itself.
        var uploadResultToStorage = await ReuploadToDatasetStorageFromLog(dataset.ProjectId, dataset.DatasetId, tenant, log, stream);

        _ = await UpdateDataset(dataset, originalFileDescription, uploadResultToStorage.OriginalFileCompressed.Length, uploadResultToStorage.BinaryFile.Length);

        AddPipelineToQueueForRelatedDatasets(dataset.DatasetId, null, dataset.DatasetName);

        Log.Information($"{GetType().Name}::{MethodBase.GetCurrentMethod()}. Successfully updated dataset '{dataset.DatasetName}'");

        return new LoadDatasetResult
        {
            DatasetId = dataset.DatasetId,
            CaseCount = log.CaseTable.RowCount,
            EventCount = log.EventTable.RowCount,
            Errors = uploadResult.ErrorMessageList,
            RowIssues = rowIssues
        };
    }

    /// <summary>
    /// Replaces an original dataset's file with the raw bytes. In this method the tenant is
    /// resolved before the dataset lookup, so an unknown tenant throws first. Counts are returned
    /// as null.
    /// </summary>
    public async Task<LoadDatasetResult> UpdateFromBinary(Guid tenantId, Guid projectId, Guid datasetId, MemoryStream stream, FileDescritption originalFileDescription, CancellationToken cancellationToken = default)
    {
        if (!IsInitialized)
        {
            throw new InvalidOperationException($"{nameof(DatasetUploadService)} must be initialized before using");
        }

        ArgumentNullException.ThrowIfNull(stream);
        ArgumentNullException.ThrowIfNull(originalFileDescription);

        if (stream.Length == 0)
        {
            throw new ArgumentException("stream can't be empty", nameof(stream));
        }

        var tenant = _database.Tenants.GetTenantById(tenantId) ?? throw new Exception($"couldn't find a tenant with tenant id {tenantId}");

        var dataset = _database.Datasets.FindById(datasetId);

        if (dataset == null || dataset.ProjectId != projectId)
        {
            throw new ArgumentException($"dataset with id '{datasetId}' not found");
        }

        if (!_datasetService.IsOriginalDataset(dataset))
        {
            throw new ArgumentException("can't update '" + dataset.DatasetName + "' because it's not an original dataset");
        }

        if (cancellationToken.IsCancellationRequested)
        {
            return new LoadDatasetResult(new[] { "the operation has been cancelled" });
        }

        stream.Seek(0, SeekOrigin.Begin);

        var data = stream.ToArray();

        if (cancellationToken.IsCancellationRequested)
        {
            return new LoadDatasetResult(new[] { "the operation has been cancelled" });
        }

        // The reupload variant also writes the actual stored size to the database inside
        // ReuploadFiles.
        var uploadResultToStorage = await ReuploadToDatasetStorageFromBinaryData(dataset.DatasetId, tenant, data, fileDumpDirectoryPath!);
        
        _ = await UpdateDataset(dataset, originalFileDescription, uploadResultToStorage.OriginalFileCompressed.Length, uploadResultToStorage.BinaryFile.Length) ?? throw new ArgumentNullException("tbldataset");

        // The success message is logged before the pipelines are queued, which is the reverse of
        // the CSV and package update order.
        Log.Information("Successfully updated dataset '" + dataset.DatasetName + "'");

        AddPipelineToQueueForRelatedDatasets(dataset.DatasetId, null, dataset.DatasetName);

        return new ()
        {
            DatasetId = dataset.DatasetId,
            CaseCount = null,
            EventCount = null
        };
    }

    /// <summary>
    /// Compresses and encrypts the raw upload with the tenant's key and IV and saves it as the
    /// dataset's original. It then saves the log encrypted with the key and reads the stored log
    /// bytes back only to measure them. Example: a 1,000,000-byte CSV that packs to 200,000 bytes
    /// and a stored log of 50,000 bytes give sizes of 200,000 and 50,000.
    /// </summary>
    private async Task<UploadToDatasetStorageResult> UploadToDatasetStorageFromLog(Guid projectId, Guid datasetId, TblTenant tenant, SuperLog log, MemoryStream stream)
    {
        // get encryption keys from tenant
        var encryptionKey = tenant.AesEncryptionKey ?? throw new Exception("encryption key is null");
        // A tenant without a key or IV throws before anything is written.
        var encryptionIv = tenant.AesEncryptionIv ?? throw new Exception("encryption iv is null");

        // compress original data and encrypt
        var originalPackedBytes = await CompressAndEncryptHelper.PackArrayToArrayAsync(stream.ToArray(), encryptionKey, encryptionIv);

        // save original data file
        await ValdetorStorageHelper.SaveDatasetOriginalAsync(tenant.Name, projectId, datasetId, originalPackedBytes);


        // save event table
        await ValdetorStorageHelper.SaveDatasetBytesEncryptedAsync(tenant.Name, projectId, datasetId, log, encryptionKey);

        // If nothing is loaded back, the binary size is recorded as 0.
        var binaryData = await ValdetorStorageHelper.LoadDatasetEncryptedBytesAsync(tenant.Name, projectId, datasetId);

        return new UploadToDatasetStorageResult(originalPackedBytes.Length, binaryData?.Length ?? 0);
    }

    /// <summary>
    /// Encrypts the raw bytes once and writes the same ciphertext to two temporary files, whose
    /// names are derived from the dataset id. Both files are uploaded and their on-disk lengths are
    /// measured. The files are removed in the finally block whether the upload succeeds or throws.
    /// </summary>
    private async Task<UploadToDatasetStorageResult> UploadToDatasetStorageFromBinaryData(Guid datasetId, TblTenant tenant, byte[] unencryptedBinaryData, string fileDumpDirectoryPath)
    {
        // get encryption keys from tenant
        var encryptionKey = tenant.AesEncryptionKey ?? throw new Exception("encryption key is null");
        var encryptionIv = tenant.AesEncryptionIv ?? throw new Exception("encryption iv is null");

        // dynamically calculate file path based on given directory path
        var compressedFilePath = GetCompressedFilePath(datasetId, fileDumpDirectoryPath);
        var convertedFilePath = GetConvertedFilePath(datasetId, fileDumpDirectoryPath);

        // in case directory specified doesn't exists - create it
        CreateDirectoryIfDoesntExist(compressedFilePath);
        // Both paths share the dump directory, so the second call normally finds it already there.
        CreateDirectoryIfDoesntExist(convertedFilePath);

        try
        {
            // dump both original and converted file into disk
            var encryptedData = EncryptionAesHelper.EncryptBytes(unencryptedBinaryData, encryptionKey, encryptionIv);
            File.WriteAllBytes(compressedFilePath, encryptedData);
            // Both files hold identical bytes, so the two sizes reported for them are equal.
            File.WriteAllBytes(convertedFilePath, encryptedData);

            // upload both files to storage
            await UploadFiles(tenant.Name, datasetId, compressedFilePath, convertedFilePath);

            // get original compressed file and uncompressed ACTUAL log size
            var originalCompressedFileInfo = new FileInfo(compressedFilePath);
            var convertedFileInfo = new FileInfo(convertedFilePath);

            // send back info about compressed original file and dataset file
            return new UploadToDatasetStorageResult(originalCompressedFileInfo, convertedFileInfo);
        }
        finally
        {
            // Runs on both success and failure. Cleanup failures inside are handled by the helper
            // and the age sweep, so the upload's own result or exception is the one that comes
            // back.
            CleanupDumpDirectorySafely(compressedFilePath, convertedFilePath);
        }
    }

    /// <summary>
    /// Follows the same steps as UploadToDatasetStorageFromLog but uses the existing dataset's ids,
    /// so the saved original and the log replace what is stored for that dataset.
    /// </summary>
    private async Task<UploadToDatasetStorageResult> ReuploadToDatasetStorageFromLog(Guid projectId, Guid datasetId, TblTenant tenant, SuperLog log, MemoryStream stream)
    {
        // get encryption keys from tenant
        var encryptionKey = tenant.AesEncryptionKey ?? throw new Exception("encryption key is null");
        var encryptionIv = tenant.AesEncryptionIv ?? throw new Exception("encryption iv is null");

        // compress original data and encrypt
        var originalPackedBytes = await CompressAndEncryptHelper.PackArrayToArrayAsync(stream.ToArray(), encryptionKey, encryptionIv);

        // save original data file
        await ValdetorStorageHelper.SaveDatasetOriginalAsync(tenant.Name, projectId, datasetId, originalPackedBytes);

        // save event table
        await ValdetorStorageHelper.SaveDatasetBytesEncryptedAsync(tenant.Name, projectId, datasetId, log, encryptionKey);

        var binaryData = await ValdetorStorageHelper.LoadDatasetEncryptedBytesAsync(tenant.Name, projectId, datasetId);

        return new UploadToDatasetStorageResult(originalPackedBytes.Length, binaryData?.Length ?? 0);
    }

    /// <summary>
    /// Follows the same steps as UploadToDatasetStorageFromBinaryData. The difference is that
    /// ReuploadFiles reuploads the original with progress reporting and records the actual stored
    /// size in the database.
    /// </summary>
    private async Task<UploadToDatasetStorageResult> ReuploadToDatasetStorageFromBinaryData(Guid datasetId, TblTenant tenant, byte[] unencryptedBinaryData, string fileDumpDirectoryPath)
    {
        // get encryption keys from tenant
        var encryptionKey = tenant.AesEncryptionKey ?? throw new Exception("encryption key is null");
        var encryptionIv = tenant.AesEncryptionIv ?? throw new Exception("encryption iv is null");

        // dynamically calculate file path based on given directory path
        var compressedFilePath = GetCompressedFilePath(datasetId, fileDumpDirectoryPath);
        var convertedFilePath = GetConvertedFilePath(datasetId, fileDumpDirectoryPath);

        // in case directory specified doesn't exists - create it
        CreateDirectoryIfDoesntExist(compressedFilePath);
        CreateDirectoryIfDoesntExist(convertedFilePath);

        try
        {
            // dump both original and converted file into disk
            var encryptedData = EncryptionAesHelper.EncryptBytes(unencryptedBinaryData, encryptionKey, encryptionIv);
            File.WriteAllBytes(compressedFilePath, encryptedData);
            File.WriteAllBytes(convertedFilePath, encryptedData);

            // upload both files to storage
            await ReuploadFiles(tenant.Name, datasetId, compressedFilePath, convertedFilePath);

            // get original compressed file and uncompressed ACTUAL log size
            var originalCompressedFileInfo = new FileInfo(compressedFilePath);
            var convertedFileInfo = new FileInfo(convertedFilePath);

            // send back info about compressed original file and dataset file
            return new UploadToDatasetStorageResult(originalCompressedFileInfo, convertedFileInfo);
        }
        finally
        {
            CleanupDumpDirectorySafely(compressedFilePath, convertedFilePath);
        }
    }

    /// <summary>
    /// Deletes this call's two files first. It then sweeps the shared folder, so files left behind
    /// by earlier calls are removed once they are over a day old.
    /// </summary>
    private void CleanupDumpDirectorySafely(string compressedFilePath, string convertedFilePath)
    {
        FileHelper.DeleteFileSafely(compressedFilePath);
        FileHelper.DeleteFileSafely(convertedFilePath);
        DeleteFilesFromFolderOlderThan24hSafely(convertedFilePath);
    }

    /// <summary>
    /// Takes the folder from the file path and removes files older than one day in local time.
    /// Example: a run at 14:00 uses a cutoff of 14:00 on the previous day. Any exception is logged
    /// and swallowed, so cleanup never replaces the upload's outcome.
    /// </summary>
    private void DeleteFilesFromFolderOlderThan24hSafely(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return;
        }

        try
        {
            var folder = Path.GetDirectoryName(filePath);
            
            var date = DateTime.Now.AddDays(-1);
            
            FileHelper.CleanupFolderSafely(folder, date);
        }
        catch (Exception e)
        {
            Log.Error(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
        }
    }

    /// <summary>
    /// Requires the log's case id, activity and time column names to be non-null, and takes the
    /// optional column names and the process name from the log. It then delegates to the overload
    /// that takes the names directly.
    /// </summary>
    private async Task<TblDataset> CreateDataset(Guid projectId, Guid datasetId, string name, FileDescritption originalFileDescription, long originalFileCompressedSize, long binaryFileSize, SuperLog log)
    {
        ArgumentNullException.ThrowIfNull(log.CaseTable.CaseIdColumnName, nameof(log.CaseTable.CaseIdColumnName));
        ArgumentNullException.ThrowIfNull(log.EventTable.ActivityColumnName, nameof(log.EventTable.ActivityColumnName));
        ArgumentNullException.ThrowIfNull(log.EventTable.TimeColumnName, nameof(log.EventTable.TimeColumnName));

        return await CreateDataset(projectId, datasetId, name, originalFileDescription, originalFileCompressedSize,
            binaryFileSize, log.CaseTable.CaseIdColumnName, log.EventTable.ActivityColumnName,
            log.EventTable.TimeColumnName, log.EventTable.ResourceColumnName, log.EventTable.StartTimeColumnName,
            log.EventTable.ExpectedOrderColumnName, log.ProcessName);
    }

    /// <summary>
    /// Builds the record with the given id and names, a UTC creation time and a fixed FormatVersion
    /// of 3. It adds the file sizes, persists the record through the dataset service and returns
    /// the instance built here.
    /// </summary>
    private async Task<TblDataset> CreateDataset(Guid projectId, Guid datasetId, string name, FileDescritption originalFileDescription, long originalFileCompressedSize, long binaryFileSize, string caseIdColumnName, string activityColumnName, string timeColumnName, string? resourceColumnName = null, string? startTimeColumnName = null, string? expectedOrderColumnName = null, string? processName = null)
    {
        var dataset = new TblDataset
        {
            DatasetId = datasetId,
            ProjectId = projectId,
            DatasetName = name,
            CaseIdColumnName = caseIdColumnName,
            ActivityColumnName = activityColumnName,
            TimeColumnName = timeColumnName,
            BeginTimeColumnName = startTimeColumnName,
            ResourceColumnName = resourceColumnName,
            ExpectedOrderColumnName = expectedOrderColumnName,
            ProcessName = processName,
            DateCreated = DateTime.UtcNow,
            FormatVersion = 3
        };

        AddFilesInfoToDataset(dataset, originalFileDescription, originalFileCompressedSize, binaryFileSize);

        await _datasetService.CreateDataset(dataset);

        return dataset;
    }

    /// <summary>
    /// Changes the passed dataset in place, stamps a UTC modification time and saves it through the
    /// dataset service. The return value is the same object that was passed in.
    /// </summary>
    private async Task<TblDataset> UpdateDataset(TblDataset dataset, FileDescritption originalFileDescription, long originalFileCompressedSize, long binaryFileSize)
    {
        dataset.DateModified = DateTime.UtcNow;

        AddFilesInfoToDataset(dataset, originalFileDescription, originalFileCompressedSize, binaryFileSize);

        await _datasetService.UpdateDataset(dataset);

        return dataset;
    }

    /// <summary>
    /// OriginalFileType is 1 when the extension equals csv, ignoring case, -1 for any other
    /// extension, and null when there is no extension. Example: an extension of CSV gives 1 and zip
    /// gives -1.
    /// </summary>
    private void AddFilesInfoToDataset(TblDataset dataset, FileDescritption originalFileDescription, long originalFileCompressedSize, long binaryFileSize)
    {
        dataset.OriginalFileName = originalFileDescription.FileName;
        dataset.OriginalFileSize = originalFileDescription.Length;
        dataset.OriginalFileType = originalFileDescription.Extension != null ? (originalFileDescription.Extension.Equals("csv", StringComparison.OrdinalIgnoreCase) ? 1 : -1) : null;
        dataset.OriginalFileCompressedSize = originalFileCompressedSize;
        dataset.BinaryFileSize = binaryFileSize;
    }

    private async Task UploadFiles(string tenantName, Guid datasetId, string packedFilePath, string convertedFilePath)
    {
        // The tenant name is lower-cased before it is used as a storage location. ReuploadFiles
        // does the same.
        tenantName = tenantName.ToLowerInvariant();

        // The object name for the original comes from the same helper that names the local
        // temporary file, so the remote and local names match.
        var objectName = DatasetStoragePathHelper.GetOriginalFilenameEncrypted(datasetId);

        // save original packed data file
        await _storageService.UploadFile(packedFilePath, tenantName, objectName);

        // save converted file
        await _storageService.SaveDatasetFileWithHistoryProgress(convertedFilePath, tenantName, datasetId, EventCallback.Factory.Create<int>(this, OnConvertedFileUploadProgress));
    }

    /// <summary>
    /// Unlike UploadFiles, this reuploads the original with a progress callback and writes the
    /// converted file's reported size into the dataset's binary values. It runs before the caller's
    /// UpdateDataset, which then sets BinaryFileSize from the local file length.
    /// </summary>
    private async Task ReuploadFiles(string tenantName, Guid datasetId, string packedFilePath, string convertedFilePath)
    {
        tenantName = tenantName.ToLowerInvariant();

        var objectName = DatasetStoragePathHelper.GetOriginalFilenameEncrypted(datasetId);

        // save original packed data file
        await _storageService.ReuploadFileWithProgress(packedFilePath, tenantName, objectName, EventCallback.Factory.Create<int>(this, OnCompressedFileUploadProgress));

        // save converted file
        var actualFileSize = await _storageService.SaveDatasetFileWithHistoryProgress(convertedFilePath, tenantName, datasetId, EventCallback.Factory.Create<int>(this, OnConvertedFileUploadProgress));

        _database.Datasets.UpdateBinaryValues(datasetId, actualFileSize);
    }

    /// <summary>
    /// A new pipeline object is built for each call. All callers leave userId null.
    /// </summary>
    private async Task AddEnrichmentAndRun(Guid datasetId, Guid? userId = null)
    {
        var pipelineIO = new DatasetPipelineIO(_database);

        await pipelineIO.CreateAndRunPipelineInline(datasetId, userId);
    }

    /// <summary>
    /// Turns each warning string into a row issue with placeholder fields, with RowIndex set to -1
    /// because the warning does not give a row. An empty input returns an empty list.
    /// </summary>
    private List<LoadDatasetRowIssue> GetRowIssuesFromStringMessages(IEnumerable<string> messages)
    {
        var rowIssueList = new List<LoadDatasetRowIssue>();

        foreach (var message in messages)
        {
            // in case we don't have correct data from upload result - we will create row issue without any data
            var rowIssue = new LoadDatasetRowIssue
            {
                ColumnName = "N/A",
                ErrorType = "N/A",
                RowIndex = -1,
                Outcome = "N/A",
                Message = message
            };

            rowIssueList.Add(rowIssue);
        }

        return rowIssueList;
    }

    /// <summary>
    /// Queues the pipelines related to the dataset and logs how many were added. Count enumerates
    /// the returned sequence once.
    /// </summary>
    private void AddPipelineToQueueForRelatedDatasets(Guid datasetId, Guid? userId, string datasetName)
    {
        Log.Information("Try to add dataset to pipeline queue: '" + datasetName + "'");

        var pipelineIO = new DatasetPipelineIO(_database);

        var addedPipelines = pipelineIO.AddToQueueForRelatedPipelines(datasetId, userId);

        Log.Information($"Updated dataset '{datasetName}' added to pipeline queue. Pipelines: {addedPipelines.Count()}");
    }

    /// <summary>
    /// Holds the two stored-file descriptions that the callers read sizes from. It is filled either
    /// from files on disk or from known sizes with fixed names.
    /// </summary>
    private record UploadToDatasetStorageResult
    {
        public required FileDescritption OriginalFileCompressed { get; set; }

        public required FileDescritption BinaryFile { get; set; }

        public UploadToDatasetStorageResult()
        {
        }

        /// <summary>
        /// Used by the binary flows. Name, extension and length are taken from the temporary files
        /// on disk.
        /// </summary>
        [SetsRequiredMembers]
        public UploadToDatasetStorageResult(FileInfo originalFileCompressedInfo, FileInfo binaryFileInfo)
        {
            OriginalFileCompressed = new FileDescritption(originalFileCompressedInfo.Name, originalFileCompressedInfo.Extension, originalFileCompressedInfo.Length);

            BinaryFile = new FileDescritption(binaryFileInfo.Name, binaryFileInfo.Extension, binaryFileInfo.Length);
        }

        /// <summary>
        /// Used by the log flows, where no local file exists. Only the sizes are real; the names
        /// and extensions are fixed values.
        /// </summary>
        [SetsRequiredMembers]
        public UploadToDatasetStorageResult(long originalCompressedSize, long binaryFileSize)
        {
            OriginalFileCompressed = new FileDescritption("original.gze", ".gze", originalCompressedSize);

            BinaryFile = new FileDescritption("event_log.mzp", ".mzp", binaryFileSize);
        }
    }

    /// <summary>
    /// Joins the dump directory with the encrypted original filename derived from the dataset id.
    /// </summary>
    private static string GetCompressedFilePath(Guid datasetId, string path)
    {
        var directoryPath = path;

        return Path.Combine(directoryPath, DatasetStoragePathHelper.GetOriginalFilenameEncrypted(datasetId));
    }

    private static string GetConvertedFilePath(Guid datasetId, string path)
    {
        var directoryPath = path;

        // The dataset filename comes from the helper with the .mz6 extension, under the dump
        // directory.
        return Path.Combine(directoryPath, DatasetStoragePathHelper.GetDatasetFilename(datasetId, ".mz6"));
    }

    /// <summary>
    /// Registered as an EventCallback of int, but the handler ignores the progress value and only
    /// writes a fixed console line.
    /// </summary>
    private void OnCompressedFileUploadProgress()
    {
        Console.WriteLine("OnCompressedFileUploadProgress");
    }

    private void OnConvertedFileUploadProgress()
    {
        Console.WriteLine("OnConvertedFileUploadProgress");
    }

    /// <summary>
    /// Creates the parent folder of a file path when it is missing, including any missing parent
    /// folders. A path with no parent folder, such as a root path, throws.
    /// </summary>
    private void CreateDirectoryIfDoesntExist(string filePath)
    {
        var directory = Path.GetDirectoryName(filePath) ?? throw new Exception($"Couldn't get directory name from '{filePath}'");

        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
    }
}
