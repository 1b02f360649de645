/*
 * Wraps the enrichment repositories of ValdetorDbService in synchronous calls that read, create,
 * update, delete and copy enrichments and their notebooks. The write methods look up the rows they
 * depend on first, then write. They catch every exception and turn it into a Failure result from
 * EnrichmentResults, so they do not throw to callers. The read and count methods have no such
 * catch. Every database access goes through the one injected _dbService, and this class keeps no
 * state of its own beyond that reference.
 */
using System;
using System.Linq;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.SuperLogging;

namespace valdetor.Studio.Shared.Services;

/// <summary>
/// Shared service for enrichment business logic operations.
/// Uses database for enrichment storage.
/// </summary>
public class EnrichmentService
{
    /// <summary>
    /// The only dependency; every method reaches storage through its Database property.
    /// </summary>
    private readonly ValdetorDbService _dbService;

    public EnrichmentService(ValdetorDbService dbService)
    {
        _dbService = dbService;
    }

    /// <summary>
    /// Initialize full permissions for web application.
    /// </summary>
    public void InitializeFullPermissions()
    {
        // Forwards a null argument straight to the database service; nothing else in this class
        // calls it.
        _dbService.InitFullPermissions(null);
    }

    #region Enrichment CRUD Operations

    /// <summary>
    /// Gets all enrichments for a project.
    /// </summary>
    public TblEnrichment[] GetEnrichmentsForProject(Guid projectId)
    {
        // Blocks on the async repository call. GetAwaiter().GetResult() rethrows the original
        // exception rather than an AggregateException, and no catch is placed here.
        return _dbService.Database.Enrichments.GetEnrichmentsForProjectAsync(projectId).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Gets enrichment by ID.
    /// </summary>
    public TblEnrichment GetEnrichmentById(Guid enrichmentId)
    {
        // UpdateEnrichment, DeleteEnrichment and CreateNotebook treat a null from this same call
        // as "not found".
        return _dbService.Database.Enrichments.GetEnrichment(enrichmentId);
    }

    /// <summary>
    /// Gets count of notebooks in enrichment.
    /// </summary>
    public int GetNotebookCount(Guid enrichmentId)
    {
        var notebooks = _dbService.Database.EnrichmentNotebooks.GetAllEnrichmentNotebooksInOrder(enrichmentId);
        // A null array from the repository counts as zero notebooks.
        return notebooks?.Length ?? 0;
    }

    /// <summary>
    /// Creates a new enrichment with pipeline.
    /// </summary>
    public EnrichmentCreationResult CreateEnrichment(Guid tenantId, string name, string? description, Guid targetDatasetId, Guid? sourceSelectorId, Guid createdBy)
    {
        // Any exception past this point becomes a Failure with the exception text and no error
        // code.
        try
        {
            // Validate target dataset exists
            var targetDataset = _dbService.Database.Datasets.FindById(targetDatasetId);
            // The dataset must exist, because the new enrichment's ProjectId is copied from it.
            if (targetDataset == null)
            {
                return EnrichmentCreationResult.Failure("Target dataset not found", "DATASET_NOT_FOUND");
            }

            // Create the enrichment
            var enrichment = new TblEnrichment
            {
                EnrichmentId = Guid.NewGuid(),
                TenantId = tenantId,
                ProjectId = targetDataset.ProjectId,
                Name = name,
                Description = description,
                DateCreated = DateTime.UtcNow,
                CreatedBy = createdBy
            };

            // The enrichment is stored before the pipeline, which refers to its EnrichmentId.
            _dbService.Database.Enrichments.Add(enrichment);

            // Create the dataset pipeline only if a selector is specified
            if (sourceSelectorId.HasValue)
            {
                // For an enrichment named "Sales" the pipeline is named "Pipeline for Sales", and
                // it links that enrichment, the target dataset and the selector.
                var pipeline = new TblDatasetPipeline
                {
                    DatasetPipelineId = Guid.NewGuid(),
                    Name = $"Pipeline for {name}",
                    TenantId = tenantId,
                    EnrichmentId = enrichment.EnrichmentId,
                    TargetDatasetId = targetDatasetId,
                    SelectorId = sourceSelectorId.Value,
                    CreatedDate = DateTime.UtcNow,
                    CreatedBy = createdBy
                };

                _dbService.Database.DatasetPipelines.Add(pipeline);

                Log.Information($"Created enrichment {enrichment.EnrichmentId} with pipeline {pipeline.DatasetPipelineId}");
                return EnrichmentCreationResult.Success(enrichment, pipeline);
            }
            else
            {
                // No selector available - create enrichment without pipeline
                Log.Information($"Created enrichment {enrichment.EnrichmentId} without pipeline (no source selector provided)");
                // Without a selector the result still counts as a success, just with a null
                // Pipeline.
                return EnrichmentCreationResult.Success(enrichment, null);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Failed to create enrichment for tenant {tenantId}");
            return EnrichmentCreationResult.Failure($"Failed to create enrichment: {ex.Message}");
        }
    }

    /// <summary>
    /// Updates an enrichment.
    /// </summary>
    public EnrichmentUpdateResult UpdateEnrichment(Guid enrichmentId, string? name, string? description, Guid modifiedBy)
    {
        try
        {
            var enrichment = _dbService.Database.Enrichments.GetEnrichment(enrichmentId);
            if (enrichment == null)
            {
                return EnrichmentUpdateResult.Failure("Enrichment not found", "ENRICHMENT_NOT_FOUND");
            }

            // A null argument leaves the field unchanged, while an empty string overwrites it.
            // DateModified and ModifiedBy are set on every call.
            if (name != null) enrichment.Name = name;
            if (description != null) enrichment.Description = description;
            enrichment.DateModified = DateTime.UtcNow;
            enrichment.ModifiedBy = modifiedBy;

            _dbService.Database.Enrichments.Update(enrichment);

            Log.Information($"Updated enrichment {enrichmentId}");
            return EnrichmentUpdateResult.Success(enrichment);
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Failed to update enrichment {enrichmentId}");
            return EnrichmentUpdateResult.Failure($"Failed to update enrichment: {ex.Message}");
        }
    }

    /// <summary>
    /// Deletes an enrichment.
    /// </summary>
    public EnrichmentDeletionResult DeleteEnrichment(Guid enrichmentId)
    {
        try
        {
            var enrichment = _dbService.Database.Enrichments.GetEnrichment(enrichmentId);
            if (enrichment == null)
            {
                return EnrichmentDeletionResult.Failure("Enrichment not found", "ENRICHMENT_NOT_FOUND");
            }

            // Delete associated pipeline
            var pipeline = _dbService.Database.DatasetPipelines.GetPipelineFromEnrichment(enrichmentId);
            // The repository returns a single pipeline, so at most one pipeline is removed per
            // enrichment.
            if (pipeline != null)
            {
                _dbService.Database.DatasetPipelines.Remove(pipeline.DatasetPipelineId);
            }

            // Delete notebooks
            var notebooks = _dbService.Database.EnrichmentNotebooks.GetAllEnrichmentNotebooksInOrder(enrichmentId);
            // Notebooks are removed one at a time, in the order the repository returns them.
            foreach (var notebook in notebooks)
            {
                _dbService.Database.EnrichmentNotebooks.Remove(notebook);
            }

            // The enrichment row goes last, after the pipeline and notebooks that refer to it.
            _dbService.Database.Enrichments.Remove(enrichmentId);

            Log.Information($"Deleted enrichment {enrichmentId}");
            return EnrichmentDeletionResult.Success();
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Failed to delete enrichment {enrichmentId}");
            return EnrichmentDeletionResult.Failure($"Failed to delete enrichment: {ex.Message}");
        }
    }

    /// <summary>
    /// Copies an enrichment to another dataset.
    /// </summary>
    public EnrichmentCreationResult CopyEnrichment(Guid sourceEnrichmentId, Guid targetDatasetId, Guid tenantId, Guid userId, string? newName = null)
    {
        try
        {
            // Validate source enrichment exists
            var sourceEnrichment = _dbService.Database.Enrichments.GetEnrichment(sourceEnrichmentId);
            if (sourceEnrichment == null)
            {
                return EnrichmentCreationResult.Failure("Source enrichment not found", "ENRICHMENT_NOT_FOUND");
            }

            // Validate target dataset exists
            var targetDataset = _dbService.Database.Datasets.FindById(targetDatasetId);
            if (targetDataset == null)
            {
                return EnrichmentCreationResult.Failure("Target dataset not found", "DATASET_NOT_FOUND");
            }

            // Both lookups above exist only to return a specific error code; the copy itself is
            // done by the repository call.
            var copiedEnrichment = _dbService.Database.Enrichments.CopyEnrichment(
                sourceEnrichmentId,
                targetDatasetId,
                tenantId,
                userId);

            // A null or empty newName keeps whatever name the repository gave the copy; any other
            // value costs one extra Update.
            if (!string.IsNullOrEmpty(newName))
            {
                copiedEnrichment.Name = newName;
                _dbService.Database.Enrichments.Update(copiedEnrichment);
            }

            Log.Information($"Copied enrichment {sourceEnrichmentId} to {copiedEnrichment.EnrichmentId}");
            // No pipeline is reported for a copy, so Pipeline stays null.
            return EnrichmentCreationResult.Success(copiedEnrichment);
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Failed to copy enrichment {sourceEnrichmentId}");
            return EnrichmentCreationResult.Failure($"Failed to copy enrichment: {ex.Message}");
        }
    }

    /// <summary>
    /// Gets the source and target datasets for an enrichment.
    /// </summary>
    public (TblDataset? SourceDataset, TblDataset? TargetDataset) GetEnrichmentDatasets(TblEnrichment enrichment)
    {
        var sourceDataset = _dbService.Database.Enrichments.GetSourceDataset(enrichment);
        var targetDataset = _dbService.Database.Enrichments.GetTargetDataset(enrichment);
        return (sourceDataset, targetDataset);
    }

    #endregion

    #region Notebook Operations

    /// <summary>
    /// Creates a notebook in the specified enrichment.
    /// </summary>
    public EnrichmentNotebookCreationResult CreateNotebook(Guid enrichmentId, string name, string? description, int? notebookType, Guid createdBy)
    {
        try
        {
            // Validate enrichment exists
            var enrichment = _dbService.Database.Enrichments.GetEnrichment(enrichmentId);
            if (enrichment == null)
            {
                return EnrichmentNotebookCreationResult.Failure("Enrichment not found", "ENRICHMENT_NOT_FOUND");
            }

            // Get max order
            var existingNotebooks = _dbService.Database.EnrichmentNotebooks.GetAllEnrichmentNotebooksInOrder(enrichmentId);
            // A new notebook goes 10000 above the current highest order. For example, with orders
            // 10000 and 25000 the new one gets 35000, and an empty enrichment starts at 10000.
            // Because the order is a decimal, the gaps leave room for orders that fall between two
            // notebooks.
            decimal order = 10000; // Default first order
            if (existingNotebooks.Length > 0)
            {
                order = existingNotebooks.Max(n => n.NotebookOrder) + 10000;
            }

            // Marked EngineGenerated = false, which sets these apart from rows with that flag set
            // to true.
            var notebook = new TblEnrichmentNotebook
            {
                EnrichmentNotebookId = Guid.NewGuid(),
                EnrichmentId = enrichmentId,
                Name = name,
                Description = description,
                NotebookType = notebookType,
                NotebookOrder = order,
                DateCreated = DateTime.UtcNow,
                CreatedBy = createdBy,
                EngineGenerated = false
            };

            _dbService.Database.EnrichmentNotebooks.Add(notebook);

            Log.Information($"Created enrichment notebook {notebook.EnrichmentNotebookId} in enrichment {enrichmentId}");
            return EnrichmentNotebookCreationResult.Success(notebook);
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Failed to create notebook in enrichment {enrichmentId}");
            return EnrichmentNotebookCreationResult.Failure($"Failed to create notebook: {ex.Message}");
        }
    }

    /// <summary>
    /// Gets count of blocks in a notebook.
    /// </summary>
    public int GetBlockCount(Guid notebookId)
    {
        var blocks = _dbService.Database.EnrichmentBlocks.GetBlocksInOrder(notebookId);
        // As with notebooks, a null array counts as zero blocks.
        return blocks?.Length ?? 0;
    }

    #endregion

    /// <summary>
    /// The enrichment whose pipeline builds the dataset (none when no pipeline targets it), with
    /// the time it was last changed, or created.
    /// </summary>
    public Task<EnrichmentTimestamp[]> GetEnrichmentsByTargetDatasetId(Guid datasetId)
    {
        // Only the one pipeline returned for the dataset is followed, so the array holds zero or
        // one entry.
        var pipeline = _dbService.Database.DatasetPipelines.GetPipelineFromDataset(datasetId);
        var enrichment = pipeline == null ? null : _dbService.Database.Enrichments.GetEnrichment(pipeline.EnrichmentId);
        // The work runs synchronously and is wrapped in a completed task. For the timestamp, an
        // enrichment never updated (DateModified null) reports its DateCreated instead.
        return Task.FromResult(enrichment == null
            ? Array.Empty<EnrichmentTimestamp>()
            : new[] { new EnrichmentTimestamp(enrichment.EnrichmentId, enrichment.DateModified ?? enrichment.DateCreated) });
    }
}

/// <summary>
/// An enrichment's id with the time it was last changed.
/// </summary>
public record EnrichmentTimestamp(Guid EnrichmentId, DateTime Timestamp);
