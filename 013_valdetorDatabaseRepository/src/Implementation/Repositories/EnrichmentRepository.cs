/*
 * Reads and writes enrichment rows through the EF Core context inherited from
 * RepositoryPermissioned. Add, Update and Remove each call SaveChanges straight away, so every
 * change is committed on its own. CopyEnrichment builds a default enrichment from a dataset and
 * saves it through Add. It then hands the new id to an EnrichmentNotebookRepository that shares
 * the same Context and Permissions. The dataset and block lookups join through the dataset
 * pipelines, selectors and notebooks, and return the first match or null.
 */
using System;
using valdetor.DatabaseRepository.Models;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    public class EnrichmentRepository : RepositoryPermissioned<TblEnrichment>
    {
        public EnrichmentRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
        {
        }

        public TblEnrichment GetEnrichment(Guid enrichmentId)
        {
            // Returns null when no row has the id; rows flagged DeletedInCloud are not filtered
            // out here.
            return Context.TblEnrichments.FirstOrDefault(p => p.EnrichmentId == enrichmentId);
        }

        public System.Collections.Generic.List<TblEnrichment> GetTenantEnrichments(Guid tenantId)
        {
            // Every enrichment of the tenant is returned, including rows flagged DeletedInCloud;
            // the list is empty, not null, when there are none.
            return Context.TblEnrichments.Where(x => x.TenantId == tenantId).ToList();
        }

        public async System.Threading.Tasks.Task<TblEnrichment[]> GetEnrichmentsForProjectAsync(Guid projectId)
        {
            // Only rows whose DeletedInCloud is false are kept, so a project whose enrichments are
            // all flagged gives an empty array.
            var query = from p in Context.TblEnrichments
                        where p.ProjectId == projectId && p.DeletedInCloud == false
                        select p;

            var enrichments = await query.ToArrayAsync();

            return enrichments;
        }

        public void Add(TblEnrichment tblEnrichment)
        {
            Context.TblEnrichments.Add(tblEnrichment);
            // Saving here commits the row at once, so its EnrichmentId can be used by later calls,
            // such as the notebook copy in CopyEnrichment.
            Context.SaveChanges();
        }

        public void Remove(Guid enrichmentId)
        {
            // An unknown id is a no-op: nothing is removed and SaveChanges is not called.
            var tblObjectEnrichment = Context.TblEnrichments.Where(enrichment => (enrichment.EnrichmentId == enrichmentId)).FirstOrDefault();
            if (tblObjectEnrichment != null)
            {
                Context.TblEnrichments.Remove(tblObjectEnrichment);
                Context.SaveChanges();
            }
        }

        public void Update(TblEnrichment enrichment)
        {
            // Update attaches the object and marks every property modified, so all columns are
            // written from the passed values, not just the changed ones.
            Context.TblEnrichments.Update(enrichment);
            Context.SaveChanges();

        }
        /// <summary>
        /// Makes a new enrichment whose CopiedFromId is the source and whose ProjectId comes from
        /// the dataset; for a dataset named Sales the name becomes "Sales - Default" and the
        /// description "Default enrichment for dataset: Sales".
        /// </summary>
        public TblEnrichment CopyEnrichment(Guid sourceEnrichmentId, Guid datasetId, Guid tenantId, Guid userId)
        {
            // get dataset for creating enrichment
            var tblDataset = Context.TblDatasets.FirstOrDefault(d => d.DatasetId == datasetId);
            if (tblDataset == null)
            {
                // The dataset is checked before anything is written, so an unknown datasetId
                // leaves the database untouched.
                throw new ArgumentNullException(nameof(tblDataset));
            }

            // Create new enrichment
            TblEnrichment tblEnrichment = new TblEnrichment
            {
                EnrichmentId = Guid.NewGuid(),
                CreatedBy = userId,
                Description = $"Default enrichment for dataset: {tblDataset.DatasetName}",
                Name = $"{tblDataset.DatasetName} - Default",
                TenantId = tenantId,
                ProjectId = tblDataset.ProjectId,
                CopiedFromId = sourceEnrichmentId
            };

            // add new enrichment
            Add(tblEnrichment);

            // The enrichment was already committed by Add, so the notebook copy targets a saved
            // row; if the copy throws, the new enrichment stays in the database.
            var enrichmentNotebookRepository = new EnrichmentNotebookRepository(Context, Permissions);

            // copy all enrichment notebook to new enrichment
            enrichmentNotebookRepository.CopyEnrichmentNotebooks(
                sourceEnrichmentId: sourceEnrichmentId,
                targetEnrichmentId: tblEnrichment.EnrichmentId,
                createdBy: userId,
                includeEngineGenerated: true
            );

            return tblEnrichment;
        }

        public TblDataset GetTargetDataset(TblEnrichment tblEnrichment)
        {
            // Picks the dataset that one of this enrichment's pipelines writes to; the query has
            // no ordering, so with several pipelines the database decides which one comes first.
            var dataset = from d in Context.TblDatasets
                          join p in Context.TblDatasetPipelines on d.DatasetId equals p.TargetDatasetId
                          where p.EnrichmentId == tblEnrichment.EnrichmentId
                          select d;

            return dataset.FirstOrDefault();
        }

        /// <summary>
        /// The dataset the enrichment's pipeline reads: the dataset of the pipeline's selector.
        /// </summary>
        public TblDataset GetSourceDataset(TblEnrichment tblEnrichment)
        {
            var dataset = from d in Context.TblDatasets
                          join s in Context.TblDatasetSelectors on d.DatasetId equals s.DatasetId
                          join p in Context.TblDatasetPipelines on s.DatasetSelectorId equals p.SelectorId
                          where p.EnrichmentId == tblEnrichment.EnrichmentId
                          select d;

            // Gives null when the enrichment has no pipeline, or when its selector has no matching
            // dataset.
            return dataset.FirstOrDefault();
        }

        /// <summary>
        /// The enrichment that holds an enrichment block (through the block's notebook); null when
        /// the id is null or no row matches.
        /// </summary>
        public TblEnrichment GetEnrichmentFromBlock(Guid? enrichmentBlockId)
        {
            var enrichment = from b in Context.TblEnrichmentBlocks
                             join n in Context.TblEnrichmentNotebooks on b.EnrichmentNotebookId equals n.EnrichmentNotebookId
                             join e in Context.TblEnrichments on n.EnrichmentId equals e.EnrichmentId
                             where b.EnrichmentBlockId == enrichmentBlockId
                             select e;

            return enrichment.FirstOrDefault();
        }
    }
}
