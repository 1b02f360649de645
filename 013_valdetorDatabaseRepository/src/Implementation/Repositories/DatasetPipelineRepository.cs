/*
 * Reads and changes dataset pipeline rows through the context inherited from the base repository.
 * A pipeline can be looked up by its own id, its target dataset or its enrichment, listed by
 * tenant, or found through selectors that point at a given dataset. Add and Remove each save
 * straight away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    public class DatasetPipelineRepository : RepositoryPermissioned<TblDatasetPipeline>
    {
        public const string Success = "Success";
        public const string Error = "Error";

        public DatasetPipelineRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions) { }

        public TblDatasetPipeline GetPipeline(Guid pipelineId)
            => Context.TblDatasetPipelines.FirstOrDefault(p => p.DatasetPipelineId == pipelineId);

        /// <summary>
        /// FirstOrDefault gives null when no pipeline matches, and the query sets no order for
        /// several matches.
        /// </summary>
        public TblDatasetPipeline GetPipelineFromDataset(Guid datasetId)
            => Context.TblDatasetPipelines.FirstOrDefault(p => p.TargetDatasetId == datasetId);

        public TblDatasetPipeline GetPipelineFromEnrichment(Guid enrichmentId)
            => Context.TblDatasetPipelines.FirstOrDefault(p => p.EnrichmentId == enrichmentId);

        public List<TblDatasetPipeline> GetAllTenantPipelines(Guid tenantId)
            => Context.TblDatasetPipelines.Where(p => p.TenantId == tenantId).ToList();

        public IEnumerable<TblDatasetPipeline> GetAllPipelinesForOriginalDataset(Guid originalDatasetId)
        {
            // Pairs each selector with pipelines whose SelectorId equals it, keeps pairs whose
            // selector names the dataset, and yields the pipelines; execution is deferred until
            // enumeration.
            return Context.TblDatasetSelectors.Join(Context.TblDatasetPipelines, selector => selector.DatasetSelectorId, pipeline => pipeline.SelectorId, (selector, pipeline) => new { selector, pipeline }).Where(bj => bj.selector.DatasetId == originalDatasetId).Select(bj => bj.pipeline);
        }

        public void Add(TblDatasetPipeline tblDatasetPipeline)
        {
            Context.TblDatasetPipelines.Add(tblDatasetPipeline);
            // SaveChanges also writes any other pending changes the context tracks.
            Context.SaveChanges();
        }

        public void Remove(Guid pipelineId)
        {
            var pipeline = Context.TblDatasetPipelines.Where(pipeline => pipeline.DatasetPipelineId == pipelineId).FirstOrDefault();
            // An unknown id does nothing and saves nothing.
            if (pipeline is not null)
            {
                Context.TblDatasetPipelines.Remove(pipeline);
                Context.SaveChanges();
            }
        }
    }
}
