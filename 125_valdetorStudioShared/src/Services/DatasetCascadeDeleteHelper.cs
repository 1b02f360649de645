using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Storage;
using valdetor.Studio.DatasetPipelines;
using valdetor.Types.Helpers;
using jalleTia;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Services
{
    /// <summary>
    /// Result of a cascade dataset delete operation.
    /// </summary>
    public class DatasetCascadeDeleteResult
    {
        /// <summary>
        /// Whether the deletion was successful
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Error message if deletion failed
        /// </summary>
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// Error code if deletion failed
        /// </summary>
        public string? ErrorCode { get; set; }

        /// <summary>
        /// Number of pipelines deleted (for original datasets)
        /// </summary>
        public int PipelinesDeleted { get; set; }

        /// <summary>
        /// Number of enriched datasets deleted (for original datasets)
        /// </summary>
        public int EnrichedDatasetsDeleted { get; set; }

        /// <summary>
        /// Number of investigations deleted
        /// </summary>
        public int InvestigationsDeleted { get; set; }

        /// <summary>
        /// Number of enrichment notebooks deleted
        /// </summary>
        public int EnrichmentNotebooksDeleted { get; set; }

        /// <summary>
        /// All counts default to zero, so a plain Success() reports that nothing related was
        /// removed.
        /// </summary>
        public static DatasetCascadeDeleteResult Success(int pipelinesDeleted = 0, int enrichedDatasetsDeleted = 0, int investigationsDeleted = 0, int enrichmentNotebooksDeleted = 0) => new DatasetCascadeDeleteResult
        {
            IsSuccess = true,
            PipelinesDeleted = pipelinesDeleted,
            EnrichedDatasetsDeleted = enrichedDatasetsDeleted,
            InvestigationsDeleted = investigationsDeleted,
            EnrichmentNotebooksDeleted = enrichmentNotebooksDeleted
        };

        /// <summary>
        /// A failure leaves every count at zero, even if part of the cascade had already run before
        /// the error.
        /// </summary>
        public static DatasetCascadeDeleteResult Failure(string message, string? code = null) => new DatasetCascadeDeleteResult
        {
            IsSuccess = false,
            ErrorMessage = message,
            ErrorCode = code
        };
    }

    /// <summary>
    /// Helper class for cascade deleting datasets with all related resources.
    /// </summary>
    public static class DatasetCascadeDeleteHelper
    {
        /// <summary>
        /// Deletes a dataset with full cascade: deletes related pipelines, enriched datasets,
        /// their investigations and notebooks, and all original dataset investigations.
        /// </summary>
        /// <param name="dbService">Database service instance</param>
        /// <param name="datasetService">Dataset service instance</param>
        /// <param name="investigationService">Investigation service instance</param>
        /// <param name="logger">Logger instance</param>
        /// <param name="tenant">The tenant</param>
        /// <param name="projectId">Project ID</param>
        /// <param name="datasetId">Dataset ID to delete</param>
        /// <returns>DatasetCascadeDeleteResult with operation status and counts</returns>
        public static async Task<DatasetCascadeDeleteResult> DeleteDatasetWithCascadeAsync(
            valdetor.DatabaseRepository.ValdetorDbService dbService,
            DatasetService datasetService,
            InvestigationService investigationService,
            ILogger logger,
            TblTenant tenant,
            Guid projectId,
            Guid datasetId)
        {
            // The whole cascade shares one try block. An exception partway through leaves earlier
            // deletions in place and returns CASCADE_DELETE_ERROR with zero counts.
            try
            {
                var dataset = datasetService.GetDataset(datasetId);
                if (dataset == null)
                {
                    return DatasetCascadeDeleteResult.Failure($"Dataset not found: {datasetId}", "DATASET_NOT_FOUND");
                }

                logger.LogInformation(
                    "Starting cascade delete for dataset '{DatasetName}' (ID: {DatasetId}) in project {ProjectId}",
                    dataset.DatasetName, datasetId, projectId);

                int pipelinesDeleted = 0;
                int enrichedDatasetsDeleted = 0;
                int investigationsDeleted = 0;
                int enrichmentNotebooksDeleted = 0;

                // Create pipeline IO for cascade delete
                var pipelineIO = new DatasetPipelineIO(dbService.Database);

                // Find all related pipelines
                var relatedPipelines = GetRelatedPipelines(pipelineIO, datasetId, dataset.Source);

                // The notebook IO is created only when at least one pipeline has to be deleted.
                if (relatedPipelines.Count > 0)
                {
                    var notebookIO = new valdetor.SolutionIO.DatasetNotebookIO(tenant.TenantId, dbService.Database);

                    foreach (var pipeline in relatedPipelines)
                    {
                        // Count enrichment notebooks
                        if (pipeline.Enrichment?.NotebookList != null)
                        {
                            // Notebooks are counted from the pipeline's list before the pipeline
                            // is deleted. The count assumes the pipeline delete removes them and
                            // is not confirmed by it.
                            enrichmentNotebooksDeleted += pipeline.Enrichment.NotebookList.Count;
                        }

                        // Delete investigations for the enriched dataset
                        var enrichedDatasetInvestigations = dbService.Database.Investigations.GetInvestigationsForDataset(pipeline.TargetDatasetId);
                        // A failed investigation delete is logged and skipped, so the cascade
                        // continues and the dataset is still deleted.
                        foreach (var investigation in enrichedDatasetInvestigations)
                        {
                            var deleteResult = await investigationService.DeleteInvestigationAsync(projectId, investigation.InvestigationId);
                            if (deleteResult.Success)
                            {
                                investigationsDeleted++;
                                logger.LogDebug(
                                    "Deleted investigation '{InvestigationName}' (ID: {InvestigationId}) for enriched dataset {DatasetId}",
                                    investigation.InvestigationName, investigation.InvestigationId, pipeline.TargetDatasetId);
                            }
                            else
                            {
                                logger.LogWarning("Failed to delete investigation {InvestigationId}: {Error}",
                                    investigation.InvestigationId, deleteResult.ErrorMessage);
                            }
                        }

                        // Delete the enriched dataset
                        await datasetService.DeleteDataset(tenant, projectId, pipeline.TargetDatasetId);
                        // The enriched dataset is counted as soon as DeleteDataset returns.
                        // Storage-file failures inside it are only logged, so they do not stop the
                        // count.
                        enrichedDatasetsDeleted++;

                        // Delete the pipeline and its files
                        pipelineIO.Delete(pipeline, notebookIO);
                        pipelinesDeleted++;

                        logger.LogDebug(
                            "Deleted pipeline {PipelineId} and enriched dataset {DatasetId}",
                            pipeline.DatasetPipelineId, pipeline.TargetDatasetId);
                    }
                }

                // Delete investigations for the original dataset
                var originalDatasetInvestigations = dbService.Database.Investigations.GetInvestigationsForDataset(datasetId);
                // If the dataset being deleted is itself enriched, its investigations were already
                // handled in the pipeline loop above. This query then likely finds none left.
                foreach (var investigation in originalDatasetInvestigations)
                {
                    var deleteResult = await investigationService.DeleteInvestigationAsync(projectId, investigation.InvestigationId);
                    if (deleteResult.Success)
                    {
                        investigationsDeleted++;
                        logger.LogDebug(
                            "Deleted investigation '{InvestigationName}' (ID: {InvestigationId}) for original dataset",
                            investigation.InvestigationName, investigation.InvestigationId);
                    }
                    else
                    {
                        logger.LogWarning("Failed to delete investigation {InvestigationId}: {Error}",
                            investigation.InvestigationId, deleteResult.ErrorMessage);
                    }
                }

                // Delete the original dataset
                await datasetService.DeleteDataset(tenant, projectId, datasetId);

                logger.LogInformation(
                    "Cascade delete completed for dataset '{DatasetName}' (ID: {DatasetId}). " +
                    "Deleted: {Pipelines} pipelines, {EnrichedDatasets} enriched datasets, {Investigations} investigations, {EnrichmentNotebooks} enrichment notebooks",
                    dataset.DatasetName, datasetId, pipelinesDeleted, enrichedDatasetsDeleted, investigationsDeleted, enrichmentNotebooksDeleted);

                return DatasetCascadeDeleteResult.Success(pipelinesDeleted, enrichedDatasetsDeleted, investigationsDeleted, enrichmentNotebooksDeleted);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error during cascade delete for dataset {DatasetId}", datasetId);
                return DatasetCascadeDeleteResult.Failure(
                    $"An error occurred while deleting the dataset: {ex.Message}",
                    "CASCADE_DELETE_ERROR");
            }
        }

        /// <summary>
        /// The source is matched against "pipeline" ignoring case, the same rule IsOriginalDataset
        /// uses. A null source counts as an original dataset.
        /// </summary>
        private static List<DatasetPipeline> GetRelatedPipelines(DatasetPipelineIO pipelineIO, Guid datasetId, string? source)
        {
            var relatedPipelines = new List<DatasetPipeline>();

            if (source?.Equals("pipeline", StringComparison.OrdinalIgnoreCase) == true)
            {
                // This is an enriched dataset - get the pipeline that creates it
                var pipeline = pipelineIO.GetDatasetPipeline(datasetId);
                if (pipeline != null)
                {
                    relatedPipelines.Add(pipeline);
                }
            }
            else
            {
                // This is an original dataset - get all pipelines that source from it
                var pipelines = pipelineIO.GetDatasetPipelinesForOriginalDataset(datasetId);
                // For an original dataset, this collects every pipeline that reads from it; the
                // list can be empty.
                relatedPipelines.AddRange(pipelines);
            }

            // Duplicates are removed by pipeline ID so that no pipeline or its target dataset is
            // deleted twice.
            return relatedPipelines.DistinctBy(x => x.DatasetPipelineId).ToList();
        }
    }
}
