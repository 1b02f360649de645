/*
 * Reads and writes dataset rows through the EF Core context and permission profile inherited from
 * the permissioned repository base. It also runs join queries that lead from blocks, dashboards,
 * pipeline queue items and tenants to datasets. Most lookups eager-load the creator and modifier
 * navigations and return null or an empty array when nothing matches. Each public write calls
 * SaveChanges itself, so every call is its own save. A null Source marks an original upload and
 * EnrichedDatasetSource marks a pipeline-built copy, which CopyEnrichmentDataset creates under a
 * name that is unique in the project.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Models;
using Serilog;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Holds no state of its own beyond constants, and every query goes through the shared Context,
    /// so entities it returns stay tracked by that context and later saves on it include them.
    /// </summary>
    public class DatasetRepository : RepositoryPermissioned<TblDataset>
    {
        public const int FileTypeCsv = 1;
        public const int FileTypeXes = 2;

        /// <summary>
        /// Compared against Source by exact equality in the enriched-dataset queries and written
        /// into new copies, so the stored string and this value must stay identical for copies to
        /// be found again.
        /// </summary>
        private const string EnrichedDatasetSource = "Pipeline";

        public DatasetRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
        {
        }

        /// <summary>
        /// Saves immediately and returns the same instance it was given, now tracked by the
        /// context.
        /// </summary>
        public TblDataset Add(TblDataset dataset)
        {
            CheckProjectId(dataset.ProjectId);
            Context.TblDatasets.Add(dataset);
            Context.SaveChanges();
            return dataset;
        }

        public TblDataset FindByName(Guid projectId, string datasetName)
        {
            // Both sides are lowercased, so "Orders" matches "ORDERS". If two names in a project
            // differ only by case, the one returned depends on database order. Unlike Find(Guid,
            // string), a null or empty name is not checked first.
            return Context.TblDatasets
                .Include(d => d.CreatedByNavigation)
                .Include(d => d.ModifiedByNavigation)
                .Include(d => d.Project)
                .Where(p => p.ProjectId == projectId && p.DatasetName.ToLower() == datasetName.ToLowerInvariant())
                .FirstOrDefault();
        }

        public TblDataset FindById(Guid datasetId)
        {
            // Same as Get except that it also loads the Project navigation.
            return Context.TblDatasets
                .Include(d => d.CreatedByNavigation)
                .Include(d => d.ModifiedByNavigation)
                .Include(d => d.Project)
                .Where(p => p.DatasetId == datasetId)
                .FirstOrDefault();
        }

        public TblDataset[] FindByProcessName(Guid projectId, string processName)
        {
            // The process name must match exactly within the given project. The result is empty
            // when nothing matches.
            var datasets = Context.TblDatasets
                .Include(d => d.CreatedByNavigation)
                .Include(d => d.ModifiedByNavigation)
                .Where(p => p.ProjectId == projectId && p.ProcessName == processName)
                .ToArray();

            return datasets;
        }

        public TblDataset[] FindByProcessName(string processName)
        {
            // Searches every project, not just one.
            var datasets = Context.TblDatasets
                .Include(d => d.CreatedByNavigation)
                .Include(d => d.ModifiedByNavigation)
                .Where(p => p.ProcessName == processName)
                .ToArray();

            return datasets;
        }

        public TblProject GetProjectFromDataset(Guid datasetId)
        {
            // An inner join from dataset to project on ProjectId. The result is null when the
            // dataset id is unknown.
            var project = Context.TblDatasets.Join(Context.TblProjects, dataset => dataset.ProjectId, project => project.ProjectId, (dataset, project) => new { dataset, project }).Where(p => p.dataset.DatasetId == datasetId).Select(p => p.project).FirstOrDefault();
            return project;
        }

        public TblDataset Find(Guid projectId, Guid datasetId)
        {
            // Both ids must match, so a dataset that belongs to another project yields null.
            return Context.TblDatasets
                .Include(d => d.CreatedByNavigation)
                .Include(d => d.ModifiedByNavigation)
                .Where(p => p.ProjectId == projectId && p.DatasetId == datasetId)
                .FirstOrDefault();
        }

        public TblDataset Find(Guid projectId, string name)
        {
            // Returns null for a null or empty name without querying the database.
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            return Context.TblDatasets
                .Include(d => d.CreatedByNavigation)
                .Include(d => d.ModifiedByNavigation)
                .Where(p => p.ProjectId == projectId && p.DatasetName.ToLower() == name.ToLowerInvariant())
                .FirstOrDefault();
        }

        /// <summary>
        /// This will get a dataset.  Please note that this function will not check the user's permissions
        /// for accessing the dataset.  
        /// 
        /// If a user can guess the datasetID, then they will be able to load the dataset even if they do not have
        /// permission.  This is okay since we consider the GUID as a kind of auth key.  We don't want to protect these
        /// because we need them for certain processes.
        /// </summary>
        /// <param name="datasetId"></param>
        /// <returns></returns>
        public TblDataset Get(Guid datasetId)
        {
            // Does not load the Project navigation; use FindById when that is needed.
            return Context.TblDatasets
                .Include(d => d.CreatedByNavigation)
                .Include(d => d.ModifiedByNavigation)
                .Where(p => p.DatasetId == datasetId)
                .FirstOrDefault();
        }

        public TblDataset GetWithInvestigations(Guid datasetId)
        {
            // Also loads the dataset's investigations collection.
            return Context.TblDatasets
                .Include(d => d.CreatedByNavigation)
                .Include(d => d.ModifiedByNavigation)
                .Include(d => d.TblInvestigations)
                .Where(d => d.DatasetId == datasetId)
                .FirstOrDefault();
        }

        public void UpdateDataset(TblDataset dataset)
        {
            // Update marks every property as modified and attaches the entity if it is detached,
            // so all columns are written from this instance.
            Context.TblDatasets.Update(dataset);
            Context.SaveChanges();
        }

        public async Task<bool> UpdateAsync(TblDataset dataset)
        {
            // Copies the incoming values onto the tracked row found by primary key. It returns
            // false and saves nothing when no row has that id.
            var existingDataset = await Context.TblDatasets.FindAsync(dataset.DatasetId);
            if (existingDataset != null)
            {
                // Captured before UpdateAllFields overwrites DatasetName, because the rename check
                // below compares against it.
                var oldDatasetName = existingDataset.DatasetName;

                // Update all dataset fields
                UpdateAllFields(existingDataset, dataset);

                // Synchronize base knowledge investigation name if dataset name changed
                if (!string.Equals(oldDatasetName, dataset.DatasetName, StringComparison.Ordinal))
                {
                    // Find base knowledge investigation(s) for this dataset
                    var baseKnowledgeInvestigation = Context.TblInvestigations
                        .FirstOrDefault(i => i.DatasetId == dataset.DatasetId && i.IsBaseKnowledge);

                    // Only the first base-knowledge investigation found for the dataset is
                    // considered.
                    if (baseKnowledgeInvestigation != null)
                    {
                        // Check if investigation name matches expected pattern
                        var expectedOldName = oldDatasetName + " (Base Knowledge)";

                        // Ordinal comparison, so a name that differs only in case counts as
                        // customized. Example: renaming "Orders" to "Sales" turns "Orders (Base
                        // Knowledge)" into "Sales (Base Knowledge)", while "orders (base
                        // knowledge)" stays as it is.
                        if (string.Equals(baseKnowledgeInvestigation.InvestigationName, expectedOldName, StringComparison.Ordinal))
                        {
                            // Safe to update - user hasn't manually customized the name
                            var oldInvestigationName = baseKnowledgeInvestigation.InvestigationName;
                            var newInvestigationName = dataset.DatasetName + " (Base Knowledge)";

                            baseKnowledgeInvestigation.InvestigationName = newInvestigationName;
                            // Only marked here; it is written by the same SaveChangesAsync as the
                            // dataset below.
                            Context.TblInvestigations.Update(baseKnowledgeInvestigation);

                            Log.Information("Auto-updated base knowledge investigation name from '{OldName}' to '{NewName}' after dataset rename from '{OldDatasetName}' to '{NewDatasetName}'. " +
                                "Note: In-memory project will be updated on next page refresh.",
                                oldInvestigationName, newInvestigationName, oldDatasetName, dataset.DatasetName);
                        }
                        else
                        {
                            Log.Information("Base knowledge investigation name not auto-updated (custom name detected): Investigation='{InvestigationName}', Expected='{ExpectedName}', Dataset renamed from '{OldDatasetName}' to '{NewDatasetName}'",
                                baseKnowledgeInvestigation.InvestigationName, expectedOldName, oldDatasetName, dataset.DatasetName);
                        }
                    }
                }

                // The entity is already tracked, so Update marks all of its properties as modified
                // before the save.
                Context.TblDatasets.Update(existingDataset);
                await Context.SaveChangesAsync();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only the listed properties are copied. ProjectId, Source, ProcessName, DateCreated,
        /// DateModified and FormatVersion keep their stored values whatever the caller passes.
        /// </summary>
        private void UpdateAllFields(TblDataset oldDataset, TblDataset newDataset)
        {
            oldDataset.DatasetName = newDataset.DatasetName;
            oldDataset.DatasetDescription = newDataset.DatasetDescription;
            oldDataset.OriginalFileName = newDataset.OriginalFileName;
            oldDataset.BinaryFileSize = newDataset.BinaryFileSize;
            oldDataset.OriginalFileCompressedSize = newDataset.OriginalFileCompressedSize;
            oldDataset.OriginalFileSize = newDataset.OriginalFileSize;
            oldDataset.ActivityColumnName = newDataset.ActivityColumnName;
            oldDataset.BeginTimeColumnName = newDataset.BeginTimeColumnName;
            oldDataset.CaseIdColumnName = newDataset.CaseIdColumnName;
            oldDataset.ResourceColumnName = newDataset.ResourceColumnName;
            oldDataset.ExpectedOrderColumnName = newDataset.ExpectedOrderColumnName;
            oldDataset.UseDateOnlySorting = newDataset.UseDateOnlySorting;
            oldDataset.UseOnlyEventColumns = newDataset.UseOnlyEventColumns;
            oldDataset.IsLocalTime = newDataset.IsLocalTime;
            oldDataset.TimeColumnName = newDataset.TimeColumnName;
        }

        /// <summary>
        /// Deletes the dataset's investigations one at a time and then the dataset. It returns
        /// false, and deletes nothing, when the dataset id is unknown.
        /// </summary>
        public async Task<bool> DeleteDatasetAsync(Guid projectId, Guid datasetId)
        {
            // delete all the investigations
            var dataset = await Context.TblDatasets.FindAsync(datasetId);

            if (dataset != null)
            {
                // Built on the same Context and Permissions, so its deletes and this repository's
                // share one change tracker.
                var investigationRepository = new InvestigationRepository(Context, Permissions);
                var investigations = investigationRepository.GetInvestigationsForDataset(datasetId);

                foreach (var investigation in investigations)
                {
                    // Each delete is awaited before the next starts, because a DbContext cannot
                    // run operations concurrently. projectId is used only for these calls.
                    await investigationRepository.DeleteAsync(projectId, investigation.InvestigationId);
                }

                Context.TblDatasets.Remove(dataset);
                await Context.SaveChangesAsync();
                return true;
            }

            return false;
        }

        void CheckProjectId(Guid projectId)
        {
        }

        public async Task<TblDataset> AddAsync(TblDataset dataset)
        {
            try
            {
                CheckProjectId(dataset.ProjectId);
                // Overwrites any DateCreated the caller set with the current UTC time, which Add
                // does not do.
                dataset.DateCreated = DateTime.UtcNow;
                await Context.TblDatasets.AddAsync(dataset);
                await Context.SaveChangesAsync();
                return dataset;
            }
            catch (Exception e)
            {
                var m = e.Message;
                // A bare throw rethrows the original exception with its stack trace intact.
                throw;
            }
        }

        /// <summary>
        /// Returns a list of all datasets but does not include the contend of the binary file.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<TblDataset> GetAllDatasets(Guid projectId)
        {
            // Materialized with ToArray and includes investigations. GenerateUniqueDatasetName
            // uses it to read every name in the project.
            return Context.TblDatasets
                .Include(d => d.CreatedByNavigation)
                .Include(d => d.ModifiedByNavigation)
                .Include(d => d.TblInvestigations)
                .Where(p => p.ProjectId == projectId).ToArray();
        }

        public int GetDatasetCount(Guid projectId)
        {
            // The count runs in the database without loading any rows.
            return Context.TblDatasets.Count(d => d.ProjectId == projectId);
        }

        public IEnumerable<TblDataset> GetDatasetsFromList(Guid[] allNeededDatasetIds)
        {
            // Contains becomes an SQL IN list. An empty array yields no rows, and a duplicated id
            // still returns that dataset once.
            return Context.TblDatasets.Include(d => d.CreatedByNavigation).Include(d => d.ModifiedByNavigation).Where(p => allNeededDatasetIds.Contains(p.DatasetId)).ToArray();
        }

        /// <summary>
        /// This will get all the datasets that have a source that is null.
        /// This means all the datasets that don't have a source specified.
        /// The root original datasets for the project.
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns></returns>
        public IEnumerable<TblDataset> GetAllOriginalDatasetsForProject(Guid projectId)
        {
            // The null comparison becomes IS NULL in SQL, so only rows with no Source are
            // returned.
            return Context.TblDatasets.Include(d => d.CreatedByNavigation).Include(d => d.ModifiedByNavigation).Where(p => p.ProjectId == projectId && p.Source == null).ToArray();
        }

        public IEnumerable<TblDataset> GetAllEnrichedDatasetsForProject(Guid projectId)
        {
            return Context.TblDatasets.Include(d => d.CreatedByNavigation).Include(d => d.ModifiedByNavigation).Where(p => p.ProjectId == projectId && p.Source == EnrichedDatasetSource).ToArray();
        }

        /// <summary>
        /// This returns the list of enriched datasets that can be edited by the user.
        /// This list of datasets will be used for all function, basic investigations, filters,
        /// charting, etc.
        /// 
        /// Right now this is the Enriched Datasets that have their source as 'pipeline'. 
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns></returns>
        public IEnumerable<TblDataset> GetUserOperableDatasetsForProject(Guid projectId)
        {
            // Delegates directly, so the user-operable set is exactly the enriched set.
            return GetAllEnrichedDatasetsForProject(projectId);
        }


        /// <summary>
        /// This will get all the datasets for a project.
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns></returns>
        public IEnumerable<TblDataset> GetAllDatasetsForProject(Guid projectId)
        {
            return Context.TblDatasets.Include(d => d.CreatedByNavigation).Include(d => d.ModifiedByNavigation).Where(p => p.ProjectId == projectId).ToArray();
        }

        public TblDataset GetLatestEnrichedDataset(Guid projectId)
        {
            // Returns the newest enriched dataset by DateCreated without loading navigations. The
            // result is null when the project has none.
            return Context.TblDatasets.Where(p => p.ProjectId == projectId && p.Source == EnrichedDatasetSource).OrderByDescending(p => p.DateCreated).FirstOrDefault();
        }

        public void UpdateBinaryValues(Guid datasetId, long binaryFileLength)
        {
            // Does nothing when the dataset is not found. Otherwise it also stamps DateModified
            // with UTC now.
            var dataset = Get(datasetId);
            if (dataset != null)
            {
                dataset.BinaryFileSize = binaryFileLength;
                dataset.DateModified = DateTime.UtcNow;
                Context.Update(dataset);
                Context.SaveChanges();
            }
        }

        /// <summary>
        /// Creates an empty enriched shell from the dataset the selector reads. It copies the
        /// column mappings, process name and creator, sets BinaryFileSize to 0, OriginalFileName to
        /// empty and FormatVersion to 3, and tags Source as enriched. ProjectId comes from the
        /// source dataset; the projectId parameter is used only to make the name unique.
        /// </summary>
        public TblDataset CopyEnrichmentDataset(Guid selectorId, Guid projectId)
        {
            var selector = Context.TblDatasetSelectors.First(d => d.DatasetSelectorId == selectorId);

            if (selector == null)
            {
                throw new ArgumentNullException("selector");
            }

            var sourceDataset = Get(selector.DatasetId);

            if (sourceDataset == null)
            {
                throw new ArgumentNullException("Unable to find the dataset to copy");
            }
            else
            {
                // Create new entry
                var datasetName = GenerateUniqueDatasetName(projectId, sourceDataset.DatasetName);
                // The new key is generated here in code rather than left to the database.
                var newDataset = new TblDataset()
                {
                    DatasetId = Guid.NewGuid(),
                    ActivityColumnName = sourceDataset.ActivityColumnName,
                    BinaryFileSize = 0,
                    CaseIdColumnName = sourceDataset.CaseIdColumnName,
                    CreatedBy = sourceDataset.CreatedBy,
                    DatasetName = datasetName,
                    DateCreated = DateTime.UtcNow,
                    BeginTimeColumnName = sourceDataset.BeginTimeColumnName,
                    ExpectedOrderColumnName = sourceDataset.ExpectedOrderColumnName,
                    IsLocalTime = sourceDataset.IsLocalTime,
                    OriginalFileName = "",
                    ProcessAttributeVersion = 0,
                    ProcessName = sourceDataset.ProcessName,
                    ProjectId = sourceDataset.ProjectId,
                    ResourceColumnName = sourceDataset.ResourceColumnName,
                    Source = EnrichedDatasetSource,
                    TimeColumnName = sourceDataset.TimeColumnName,
                    UseDateOnlySorting = sourceDataset.UseDateOnlySorting,
                    UseOnlyEventColumns = sourceDataset.UseOnlyEventColumns,
                    FormatVersion = 3
                };
                // Add saves right away, so the copy exists in the database before it is returned.
                Add(newDataset);
                return newDataset;
            }
        }

        /// <summary>
        /// Each candidate is built from the original name rather than the previous candidate.
        /// Example: if "Orders" and "Orders - Enriched 1" both exist, the first loop tries "Orders
        /// - Enriched 1" and the second returns "Orders - Enriched 2".
        /// </summary>
        private string GenerateUniqueDatasetName(Guid projectId, string name)
        {
            // GetAllDatasets returns an array, so each Contains below re-enumerates in memory
            // without a new query. The comparison is ordinal and case-sensitive, unlike the
            // lowercase lookups in FindByName.
            var existingNames = GetAllDatasets(projectId).Select(p => p.DatasetName);

            var candidateName = name;
            int counter = 1;

            while (existingNames.Contains(candidateName))
            {
                candidateName = $"{name} - Enriched {counter}";
                counter++;
            }

            return candidateName;
        }

        public void MoveToProject(Guid datasetId, Guid newProjectId)
        {
            // Looked up without a project filter. It throws when the dataset is not found, and
            // otherwise rewrites the whole row through UpdateDataset.
            var dataset = Get(datasetId);
            if (dataset == null)
            {
                throw new ArgumentNullException($"Couldn't find dataset: {datasetId}");
            }
            dataset.ProjectId = newProjectId;

            UpdateDataset(dataset);
        }

        public async Task DeleteActivityInfosAsync(Guid datasetId)
        {
            // RemoveRange loads the matching rows and deletes each one on save. When nothing
            // matches, the save writes nothing.
            Context.TblDatasetActivityInfos.RemoveRange(Context.TblDatasetActivityInfos.Where(d => d.DatasetId == datasetId));
            await Context.SaveChangesAsync();
        }

        public async Task DeleteAttributeViewsAsync(Guid datasetId)
        {
            Context.TblDatasetAttributeViews.RemoveRange(Context.TblDatasetAttributeViews.Where(d => d.DatasetId == datasetId));
            await Context.SaveChangesAsync();
        }

        public async Task DeleteEdgeInfosAsync(Guid datasetId)
        {
            Context.TblDatasetEdgeInfos.RemoveRange(Context.TblDatasetEdgeInfos.Where(d => d.DatasetId == datasetId));
            await Context.SaveChangesAsync();
        }

        /// <summary>
        /// The dataset of the investigation that holds the block (block to notebook to
        /// investigation to dataset); null when the block is not found.
        /// </summary>
        public TblDataset GetByBlock(Guid blockId)
        {
            // All joins are inner, so a break anywhere in the block, notebook, investigation and
            // dataset chain yields null.
            var dataset = from block in Context.TblBlocks
                          join notebook in Context.TblNotebooks on block.NotebookId equals notebook.NotebookId
                          join investigation in Context.TblInvestigations on notebook.InvestigationId equals investigation.InvestigationId
                          join d in Context.TblDatasets on investigation.DatasetId equals d.DatasetId
                          where block.BlockId == blockId
                          select d;

            return dataset.FirstOrDefault();
        }

        /// <summary>
        /// For each queue item, the source dataset (the one its pipeline's selector reads) and the
        /// target dataset (the one the pipeline writes); null where the dataset no longer exists.
        /// </summary>
        public Dictionary<int, (TblDataset SourceDataset, TblDataset TargetDataset)> GetDatasetsByQueueIds(int[] queueIds)
        {
            // Queue items join pipelines with an inner join, so an id with no queue row or no
            // pipeline is missing from the result. Selector, source and target use left joins, so
            // a deleted selector or dataset leaves a null in its slot instead of dropping the
            // entry. Example: for ids 5 and 9 where only 5 exists and its target was deleted, the
            // result is {5: (source, null)}.
            var rows = (from pq in Context.TblDatasetPipelineQueues
                        join p in Context.TblDatasetPipelines on pq.DatasetPipelineId equals p.DatasetPipelineId
                        join sel in Context.TblDatasetSelectors on p.SelectorId equals sel.DatasetSelectorId into selectors
                        from sel in selectors.DefaultIfEmpty()
                        join source in Context.TblDatasets on sel.DatasetId equals source.DatasetId into sources
                        from source in sources.DefaultIfEmpty()
                        join target in Context.TblDatasets on p.TargetDatasetId equals target.DatasetId into targets
                        from target in targets.DefaultIfEmpty()
                        where queueIds.Contains(pq.DatasetPipelineQueueId)
                        select new { pq.DatasetPipelineQueueId, source, target })
                .ToList();

            // Grouping keeps ToDictionary from failing on a repeated queue id if the joins return
            // more than one row. The first row of each group wins.
            return rows.GroupBy(r => r.DatasetPipelineQueueId)
                .ToDictionary(g => g.Key, g => (g.First().source, g.First().target));
        }

        /// <summary>
        /// The tenant that owns the dataset's project; null when the dataset is not found.
        /// </summary>
        public TblTenant GetTenantFromDataset(Guid datasetId)
        {
            // Inner joins from dataset to project to tenant, so a missing link at any step gives
            // null.
            var tenant = from d in Context.TblDatasets
                         join p in Context.TblProjects on d.ProjectId equals p.ProjectId
                         join t in Context.TblTenants on p.TenantId equals t.TenantId
                         where d.DatasetId == datasetId
                         select t;

            return tenant.FirstOrDefault();
        }

        /// <summary>
        /// The datasets that pipelines build from this dataset: the targets of the pipelines whose
        /// selector reads it.
        /// </summary>
        public TblDataset[] GetEnrichedDatasets(Guid datasetId)
        {
            // Excludes the dataset itself when a pipeline writes back into its own source.
            // Distinct removes repeats when several pipelines target the same dataset.
            return (from p in Context.TblDatasetPipelines
                    join s in Context.TblDatasetSelectors on p.SelectorId equals s.DatasetSelectorId
                    join d in Context.TblDatasets on p.TargetDatasetId equals d.DatasetId
                    where s.DatasetId == datasetId && d.DatasetId != datasetId
                    select d).Distinct().ToArray();
        }

        /// <summary>
        /// The datasets a dashboard shows: those of the investigations whose notebooks hold the
        /// blocks of the dashboard's panels.
        /// </summary>
        public TblDataset[] GetDatasetsForDashboard(Guid dashboardId)
        {
            // Distinct collapses the repeats that occur when several panels draw on blocks from
            // the same dataset. Panels whose chain breaks at any join add nothing.
            return (from panel in Context.TblDashboardPanels
                    join b in Context.TblBlocks on panel.BlockId equals b.BlockId
                    join n in Context.TblNotebooks on b.NotebookId equals n.NotebookId
                    join i in Context.TblInvestigations on n.InvestigationId equals i.InvestigationId
                    join d in Context.TblDatasets on i.DatasetId equals d.DatasetId
                    where panel.DashboardId == dashboardId
                    select d).Distinct().ToArray();
        }
    }
}
