using Microsoft.Azure.Storage;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Storage;
using valdetor.Types.Helpers;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Services;

/// <summary>
/// Dataset persistence, deletion of database rows and storage files, and name validation.
/// </summary>
public class DatasetService
{
    /// <summary>
    /// Maximum allowed length for dataset names.
    /// </summary>
    public const int DatasetNameMaxLength = 100;

    /// <summary>
    /// Gets or sets the database service used by the dataset service.
    /// </summary>
    private ValdetorDbService DbService { get; set; }

    /// <summary>
    /// Gets or sets the Logger.
    /// </summary>
    private ILogger<DatasetService> Log { get; set; }

    /// <summary>
    /// Initializes a new instance of the DatasetService.
    /// </summary>
    /// <param name="dbService">Service for database operations.</param>
    public DatasetService(ILogger<DatasetService> logger, ValdetorDbService dbService)
    {
        Log = logger;
        DbService = dbService;
    }

    /// <summary>
    /// Creates a new dataset.
    /// </summary>
    /// <param name="dataset">The dataset model to save.</param>
    /// <returns>The created dataset model with SQL issued Id value.</returns>
    public async Task<TblDataset> CreateDataset(TblDataset dataset) => await DbService.Database.Datasets.AddAsync(dataset);

    /// <summary>
    /// Gets a specific dataset.
    /// </summary>
    /// <param name="datasetId">The Unique dataset Guid ID</param>
    /// <returns>The dataset model or null if not found.</returns>
    public TblDataset GetDataset(Guid datasetId)
    {
        return DbService.Database.Datasets.Get(datasetId);
    }

    /// <summary>
    /// Gets a specific dataset based on the enrichment Id.
    /// </summary>
    /// <param name="enrichmentId">Unique ID of the enrichment used to create the dataset.</param>
    /// <returns>The Dataset or null if not found.</returns>
    public TblDataset GetDatasetFromEnrichment(Guid enrichmentId)
    {
        var pipeline = DbService.Database.DatasetPipelines.GetPipelineFromEnrichment(enrichmentId);
        if (pipeline != null)
        {
            // A pipeline whose target dataset no longer exists makes this return null.
            return GetDataset(pipeline.TargetDatasetId);
        }

        return null;
    }

    /// <summary>
    /// Returns a list of datasets associated with a specific project.
    /// </summary>
    /// <param name="projectId">The unique project Id</param>
    /// <returns>List of datasets.</returns>
    public List<TblDataset> GetAllDatasetsByProjectId(Guid projectId)
    {
        var datasets = DbService.Database.Datasets.GetAllDatasets(projectId);
        return datasets.ToList();
    }

    public List<TblDataset> GetAllDatasetsWithEnrichmentByProjectId(Guid projectId)
    {
        var datasets = GetAllDatasetsByProjectId(projectId);
        // Only datasets with a non-empty Source are kept. For example, a dataset with a null or ""
        // source is dropped.
        return datasets.Where(d => !string.IsNullOrEmpty(d.Source)).ToList();
    }

    public async Task<bool> UpdateDataset(TblDataset dataset)
    {
        return await DbService.Database.Datasets.UpdateAsync(dataset);
    }

    public async Task DeleteDataset(TblTenant tenant, Guid projectId, Guid datasetId)
    {
        // The storage paths are computed before the rows are deleted, so they depend only on the
        // ID.
        var datasetFile = DatasetStoragePathHelper.GetDatasetFilename(datasetId, ".mz6");
        var datasetOriginalFileEncrypted = DatasetStoragePathHelper.GetOriginalFilenameEncrypted(datasetId);

        // delete from the database
        await DbService.Database.Datasets.DeleteDatasetAsync(projectId, datasetId);
        // The dataset row is removed before its related rows. These deletes are not wrapped in one
        // transaction here.
        await DbService.Database.Datasets.DeleteActivityInfosAsync(datasetId);
        await DbService.Database.Datasets.DeleteAttributeViewsAsync(datasetId);
        await DbService.Database.Datasets.DeleteEdgeInfosAsync(datasetId);

        // delete any orphaned files
        var tenantStorage = ValdetorStorageHelper.GetTenantStorage();

        // Each file delete is guarded separately, so a failure on one file still lets the other
        // run, and the method does not fail over leftover files.
        try
        {
            tenantStorage.DeleteIfExists(tenant.Name, datasetFile);
        }
        catch (Exception ex)
        {
            // The message is built by interpolation, so the file name is baked into the text
            // rather than kept as a structured log property.
            Log.LogError(ex,$"Error deleting dataset file: {datasetFile}");
        }

        try
        {
            tenantStorage.DeleteIfExists(tenant.Name, datasetOriginalFileEncrypted);
        }
        catch (Exception ex)
        {
            Log.LogError(ex,$"Error deleting dataset file: {datasetOriginalFileEncrypted}");
        }
    }

    public bool IsOriginalDataset(TblDataset dataset)
    {
        // A null or non-"pipeline" source counts as original, and the match ignores case.
        return !StringHelper.EqualsIgnoreCase(dataset.Source, "pipeline");
    }

    public void CheckDatasetNameLenght(string datasetName)
    {
        // This reports the empty case with ArgumentNullException even for "", and the message
        // covers both null and empty.
        if (string.IsNullOrEmpty(datasetName))
        {
            throw new ArgumentNullException(nameof(datasetName), "An empty dataset name is not valid.");
        }

        var length = datasetName.Length;
        // The length counts UTF-16 code units. Exactly 100 passes; 101 throws.
        if (length > DatasetNameMaxLength)
        {
            throw new ArgumentOutOfRangeException(nameof(datasetName), $"Dataset name must be between 1 and {DatasetNameMaxLength} characters in length. Length:{length}.");
        }
    }

    public void CheckForDuplicateDatasetName(Guid projectId, string name)
    {
        ArgumentException.ThrowIfNullOrEmpty(name, nameof(name));
        // Any existing dataset with this name in the project counts as a duplicate. How the names
        // are compared is left to FindByName.
        var existingDataset = DbService.Database.Datasets.FindByName(projectId, name);

        if (existingDataset != null)
        {
            throw new System.Data.DuplicateNameException("Dataset named: " + name + ", already exists in project");
        }
    }

    /// <summary>
    /// Returns a unique dataset name based on the provided base name.
    /// If the name already exists, appends a number suffix (e.g., "Name-1", "Name-2").
    /// </summary>
    /// <param name="projectId">The project to check for existing names.</param>
    /// <param name="baseName">The desired dataset name.</param>
    /// <returns>A unique dataset name.</returns>
    public string GetUniqueDatasetName(Guid projectId, string baseName)
    {
        ArgumentException.ThrowIfNullOrEmpty(baseName, nameof(baseName));

        // Check if base name is available
        var existingDataset = DbService.Database.Datasets.FindByName(projectId, baseName);
        if (existingDataset == null)
        {
            return baseName;
        }

        // Try appending numbers until we find a unique name
        const int maxAttempts = 1000;
        // Suffixes go from -1 to -1000, and the first free name is returned. Each attempt costs
        // one query.
        for (int i = 1; i <= maxAttempts; i++)
        {
            var candidateName = $"{baseName}-{i}";

            // Ensure the name doesn't exceed max length
            if (candidateName.Length > DatasetNameMaxLength)
            {
                // Truncate base name to accommodate suffix
                var suffix = $"-{i}";
                // With a 98-character base and i = 10, the suffix "-10" is 3 characters long, so
                // the base is cut to 97 and the result is exactly 100 characters.
                var maxBaseLength = DatasetNameMaxLength - suffix.Length;
                // This slice is reached only when the untruncated candidate was too long, so the
                // base is always longer than maxBaseLength and the range is valid.
                candidateName = $"{baseName[..maxBaseLength]}-{i}";
            }

            existingDataset = DbService.Database.Datasets.FindByName(projectId, candidateName);
            if (existingDataset == null)
            {
                return candidateName;
            }
        }

        // Fallback: use timestamp if numbered names are exhausted (very unlikely)
        return $"{baseName[..Math.Min(baseName.Length, 80)]}-{DateTime.UtcNow:yyyyMMddHHmmss}";
    }

    public void CheckDatasetName(string name)
    {
        ArgumentException.ThrowIfNullOrEmpty(name, nameof(name));
        // The name must also pass file-name rules, as enforced by NameValidator.
        NameValidator.ValidateFileName(name);
    }

    public bool TryValidateDatasetName(Guid projectId, string datasetName, [System.Diagnostics.CodeAnalysis.NotNullWhen(false)] out string errorMsg)
    {
        // errorMsg is null exactly when this returns true, which is what the NotNullWhen(false)
        // annotation tells callers.
        errorMsg = null;

        try
        {
            // The checks run in order: format, then length, then duplicate lookup. Only the first
            // failure is reported, and the database is queried only for names that pass the first
            // two checks.
            CheckDatasetName(datasetName);
            CheckDatasetNameLenght(datasetName);
            CheckForDuplicateDatasetName(projectId, datasetName);
        }
        catch (Exception ex)
        {
            // The inner exception's message is preferred when present. Otherwise this uses the
            // thrown message, which for argument exceptions includes the parameter name.
            errorMsg = ex.InnerException?.Message ?? ex.Message;
            return false;
        }

        return true;
    }
}
