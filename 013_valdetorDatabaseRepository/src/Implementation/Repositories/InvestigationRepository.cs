/*
 * Reads and writes investigation rows through the EF Core context and permission profile held by
 * the base repository. Most lookups differ mainly in which navigations they eager-load: audit
 * users, dataset, or notebooks with their blocks. Each public write calls SaveChanges itself, so
 * every mutator is its own unit of work. Copying runs in a fixed chain: it computes a unique name
 * and an end-of-list order in the target project, adds and saves the new row, then copies groups,
 * dataset activity info and notebooks. Those steps use sibling repositories built over the same
 * context and permissions, so their changes are tracked together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;
using valdetor.SuperLogging;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Every helper repository this class creates receives this instance's Context and Permissions,
    /// so work done through them shares one change tracker with the work done here.
    /// </summary>
    public class InvestigationRepository : RepositoryPermissioned<TblInvestigation>
    {
        /// <summary>
        /// The context and permission profile go to the base class, which exposes them as the
        /// Context and Permissions that every member below uses.
        /// </summary>
        public InvestigationRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
        {
        }

        private bool CheckProjectId(Guid projectId)
        {
            return true;
        }

        /// <summary>
        /// Sets DateCreated to the current UTC time, overwriting any value the caller set. It loads
        /// CreatedByNavigation before saving, so the returned entity, which is the same instance
        /// that was passed in, carries its creator.
        /// </summary>
        public TblInvestigation Add(TblInvestigation investigation)
        {
            CheckProjectId(investigation.ProjectId);
            investigation.DateCreated = DateTime.UtcNow;
            Context.TblInvestigations.Add(investigation);

            // Ensure Navigation properties are loaded
            Context.Entry(investigation).Reference(n => n.CreatedByNavigation).Load();

            // If this save throws, the entity stays tracked as Added, and a later SaveChanges on
            // the same context would try to insert it again.
            Context.SaveChanges();

            return investigation;
        }

        /// <summary>
        /// Finds the notebook by id with its Investigation eager-loaded and returns that
        /// investigation, or null when no notebook has the id.
        /// </summary>
        public TblInvestigation FindFromNotebook(Guid notebookId)
        {
            var result = Context.TblNotebooks.Include(d => d.Investigation).Where(notebook => notebook.NotebookId == notebookId);

            if (result != null)
            {
                // The notebook id is a key, so FirstOrDefault yields at most one notebook, and its
                // Investigation is already populated by the Include above.
                var notebook = result.FirstOrDefault();
                if (notebook != null)
                {
                    return notebook.Investigation;
                }
            }

            return null;
        }

        /// <summary>
        /// The investigation whose notebook holds the block, or null when the block (or its
        /// notebook) is not found.
        /// </summary>
        public TblInvestigation FindByBlock(Guid blockId)
        {
            // The cast to a nullable Guid makes FirstOrDefault return null when no block matches,
            // instead of a default Guid that would otherwise flow into the notebook lookup.
            var notebookId = Context.TblBlocks
                .Where(block => block.BlockId == blockId)
                .Select(block => (Guid?)block.NotebookId)
                .FirstOrDefault();

            // Costs two round trips: one to read the block's notebook id and one in
            // FindFromNotebook to load the notebook with its investigation.
            return notebookId == null ? null : FindFromNotebook(notebookId.Value);
        }

        /// <summary>
        /// Returns the investigation with its creator and modifier users, or null; the Guid-based
        /// CopyInvestigation overload relies on this lookup.
        /// </summary>
        internal TblInvestigation Get(Guid investigationId)
        {
            return Context.TblInvestigations
                .Include(d => d.CreatedByNavigation)
                .Include(d => d.ModifiedByNavigation)
                .Where(p => p.InvestigationId == investigationId)
                .FirstOrDefault();
        }

        /// <summary>
        /// The name is compared exactly in the database query, so case handling follows the
        /// column's collation. When several rows share the name, FirstOrDefault without an ordering
        /// returns any one of them.
        /// </summary>
        public TblInvestigation FindByName(Guid projectId, string investigationName)
        {
            CheckProjectId(projectId);
            var result = Context.TblInvestigations.Include(d => d.CreatedByNavigation)
                .Include(d => d.ModifiedByNavigation)
                .Where(p => p.ProjectId == projectId && p.InvestigationName == investigationName);

            return result.FirstOrDefault();
        }


        /// <summary>
        /// Finds the copy of a source investigation inside a project through CopiedFromId, which
        /// CopyInvestigation sets. When a source was copied into the same project several times,
        /// any one copy is returned.
        /// </summary>
        internal TblInvestigation FindByCopiedFromId(Guid projectId, Guid copiedFromId)
        {
            CheckProjectId(projectId);
            var result = Context.TblInvestigations.Include(d => d.CreatedByNavigation)
                .Include(d => d.ModifiedByNavigation)
                .Where(p => p.ProjectId == projectId && p.CopiedFromId == copiedFromId);

            return result.FirstOrDefault();
        }

        /// <summary>
        /// The filter through Project.Tenant becomes joins in SQL. No navigations are included, so
        /// the audit users and dataset are not loaded on the result.
        /// </summary>
        public TblInvestigation FindByTenantName(string tenantName, string investigationName)
        {
            var result = Context.TblInvestigations.Where(i => i.Project.Tenant.Name == tenantName && i.InvestigationName == investigationName);

            return result.FirstOrDefault();
        }

        /// <summary>
        /// Returns every investigation of the tenant with that name and no related data. The Guid
        /// overload further down also loads Dataset.
        /// </summary>
        public TblInvestigation[] GetTenantInvestigations(string tenantName)
        {
            var result = Context.TblInvestigations.Where(i => i.Project.Tenant.Name == tenantName);

            return result.ToArray();
        }

        /// <summary>
        /// Loads every investigation across all projects and tenants into memory, together with its
        /// audit users and dataset.
        /// </summary>
        public TblInvestigation[] GetAllInvestigations()
        {
            var result = Context.TblInvestigations.Include(d => d.CreatedByNavigation)
                .Include(d => d.ModifiedByNavigation)
                .Include(i => i.Dataset);

            return result.ToArray();
        }

        /// <summary>
        /// Matches on the tenant key instead of the tenant name and eager-loads each
        /// investigation's Dataset.
        /// </summary>
        public TblInvestigation[] GetTenantInvestigations(Guid tenantId)
        {
            var result = Context.TblInvestigations.Where(i => i.Project.Tenant.TenantId == tenantId).Include(i => i.Dataset); ;

            return result.ToArray();
        }

        /// <summary>
        /// Returns the newest non-base-knowledge investigations across the given projects as
        /// lightweight, untracked objects.
        /// </summary>
        public async Task<TblInvestigation[]> GetRecentByProjectsAsync(ICollection<Guid> projectIds, int take)
        {
            // A null or empty project list, or a take of zero or less, returns an empty array
            // without touching the database.
            if (projectIds == null || projectIds.Count == 0 || take <= 0)
            {
                return Array.Empty<TblInvestigation>();
            }

            // DateModified falls back to DateCreated for the sort. For example, A created on day 1
            // and modified on day 5 sorts by day 5, while B created on day 3 and never modified
            // sorts by day 3, so A comes first.
            var investigations = await Context.TblInvestigations
                .Where(investigation => projectIds.Contains(investigation.ProjectId) && !investigation.IsBaseKnowledge)
                .OrderByDescending(investigation => investigation.DateModified ?? investigation.DateCreated)
                .Take(take)
                .Select(investigation => new TblInvestigation
                {
                    InvestigationId = investigation.InvestigationId,
                    ProjectId = investigation.ProjectId,
                    InvestigationName = investigation.InvestigationName,
                    DateCreated = investigation.DateCreated,
                    DateModified = investigation.DateModified,
                    CreatedBy = investigation.CreatedBy,
                    IsBaseKnowledge = investigation.IsBaseKnowledge
                })
                .ToArrayAsync();

            // Only the projected fields are set on these objects; description, dataset, folder and
            // navigations keep their defaults. Passing one to Update would write those defaults
            // back over the stored row.
            return investigations;
        }

        /// <summary>
        /// Returns all investigations bound to the dataset, base-knowledge ones included, with no
        /// related data loaded.
        /// </summary>
        public TblInvestigation[] GetInvestigationsForDataset(Guid datasetId)
        {
            var result = Context.TblInvestigations
                .Where(i => i.DatasetId == datasetId);

            return result.ToArray();
        }

        /// <summary>
        /// Loads the project's full graph in one query: audit users, dataset, and every notebook
        /// with all of its blocks.
        /// </summary>
        public TblInvestigation[] GetAllInvestigations(Guid projectId)
        {
            var result = Context.TblInvestigations
                .Include(d => d.CreatedByNavigation)
                .Include(d => d.ModifiedByNavigation)
                .Include(i => i.Dataset)
                .Include(p => p.TblNotebooks).ThenInclude(x => x.TblBlocks)
                .Where(p => p.ProjectId == projectId);

            return result.ToArray();
        }

        /// <summary>
        /// The count runs in the database and includes base-knowledge investigations.
        /// </summary>
        public int GetInvestigationCount(Guid projectId)
        {
            return Context.TblInvestigations.Count(i => i.ProjectId == projectId);
        }

        /// <summary>
        /// Same graph as GetAllInvestigations(projectId), ordered oldest first. The base-knowledge
        /// filter is composed into the same query, so the ordering still holds.
        /// </summary>
        public async Task<TblInvestigation[]> GetInvestigationsForProjectAsync(Guid projectId, bool includeBaseKnowledge = true)
        {
            IQueryable<TblInvestigation> query = Context.TblInvestigations
                .Where(investigation => investigation.ProjectId == projectId)
                .OrderBy(investigation => investigation.DateCreated)
                .Include(d => d.CreatedByNavigation)
                .Include(d => d.ModifiedByNavigation)
                .Include(i => i.Dataset)
                .Include(p => p.TblNotebooks).ThenInclude(x => x.TblBlocks);

            if (!includeBaseKnowledge)
            {
                query = query.Where(investigation => !investigation.IsBaseKnowledge);
            }

            // ConfigureAwait(false) means the continuation does not resume on the caller's
            // synchronization context.
            return await query.ToArrayAsync().ConfigureAwait(false);
        }


        /// <summary>
        /// Loads notebooks without their blocks, and CreatedByNavigation and ModifiedByNavigation
        /// stay unloaded on the results.
        /// </summary>
        public async Task<TblInvestigation[]> GetInvestigationSummariesForProjectAsync(Guid projectId, bool includeBaseKnowledge = true)
        {
            // Lightweight query for session lists - doesn't load TblBlocks or audit user joins
            IQueryable<TblInvestigation> query = Context.TblInvestigations
                .Where(investigation => investigation.ProjectId == projectId)
                .OrderBy(investigation => investigation.DateCreated)
                .Include(p => p.TblNotebooks);

            if (!includeBaseKnowledge)
            {
                query = query.Where(investigation => !investigation.IsBaseKnowledge);
            }

            return await query.ToArrayAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Requires the investigation to belong to the given project, so an id from another project
        /// yields null; Delete and DeleteAsync depend on this.
        /// </summary>
        public TblInvestigation Find(Guid projectId, Guid investigationId)
        {
            CheckProjectId(projectId);
            var result = Context.TblInvestigations
                .Include(d => d.CreatedByNavigation)
                .Include(d => d.ModifiedByNavigation)
                .Where(p => p.ProjectId == projectId && p.InvestigationId == investigationId);

            return result.FirstOrDefault();
        }

        /// <summary>
        /// Looks up by id alone with no project constraint; MoveToProject and AddToFolder use it.
        /// </summary>
        public TblInvestigation Find(Guid investigationId)
        {
            var result = Context.TblInvestigations
                .Include(d => d.CreatedByNavigation)
                .Include(d => d.ModifiedByNavigation)
                .Where(p => p.InvestigationId == investigationId);

            return result.FirstOrDefault();
        }

        /// <summary>
        /// Loads the full graph, including notebooks and blocks, which the Guid-based FixSortOrder
        /// needs for its rule check and renumbering.
        /// </summary>
        public TblInvestigation Load(Guid investigationId)
        {
            var result = Context.TblInvestigations
                .Include(d => d.CreatedByNavigation)
                .Include(d => d.ModifiedByNavigation)
                .Include(p => p.Dataset)
                .Include(p => p.TblNotebooks).ThenInclude(x => x.TblBlocks)
                .Where(p => p.InvestigationId == investigationId);

            return result.FirstOrDefault();
        }

        /// <summary>
        /// Same graph as Load(investigationId), but returns null when the investigation is in a
        /// different project.
        /// </summary>
        public TblInvestigation Load(Guid projectId, Guid investigationId)
        {
            CheckProjectId(projectId);
            var result = Context.TblInvestigations
                .Include(d => d.CreatedByNavigation)
                .Include(d => d.ModifiedByNavigation)
                .Include(p => p.Dataset)
                .Include(p => p.TblNotebooks).ThenInclude(x => x.TblBlocks)
                .Where(p => p.ProjectId == projectId && p.InvestigationId == investigationId);

            return result.FirstOrDefault();
        }

        /// <summary>
        /// Runs as a database-side existence check with the same exact-match comparison that
        /// FindByName uses.
        /// </summary>
        public bool NameExists(Guid projectId, string investigationName)
        {
            CheckProjectId(projectId);
            return Context.TblInvestigations.Any(p => p.ProjectId == projectId && p.InvestigationName == investigationName);
        }

        /// <summary>
        /// Update marks the entity, and related entities it reaches, as modified, so all columns
        /// are written and not just changed ones. DateModified is not set here, unlike UpdateName.
        /// ModifiedByNavigation is loaded before saving so the caller sees the modifier.
        /// </summary>
        public void Update(TblInvestigation existingInvestigation)
        {
            Context.TblInvestigations.Update(existingInvestigation);

            // Ensure Navigation properties are loaded
            Context.Entry(existingInvestigation).Reference(n => n.ModifiedByNavigation).Load();
            Context.SaveChanges();
        }

        /// <summary>
        /// The whole list is saved in one SaveChanges call, which runs in a single transaction by
        /// default, so a failure commits none of the batch.
        /// </summary>
        public void UpdateRange(List<TblInvestigation> investigations)
        {
            Context.TblInvestigations.UpdateRange(investigations);
            Context.SaveChanges();
        }

        /// <summary>
        /// Removes the investigation's notebooks through NotebookRepository before removing the
        /// investigation row, because notebooks reference it. An unknown id, or one from another
        /// project, does nothing.
        /// </summary>
        public void Delete(Guid projectId, Guid investigationId)
        {
            CheckProjectId(projectId);
            var investigation = this.Find(projectId, investigationId);
            if (investigation != null)
            {
                var notebookRepo = new NotebookRepository(Context, Permissions);
                notebookRepo.DeleteNotebooks(investigation.InvestigationId);

                Context.TblInvestigations.Remove(investigation);
                Context.SaveChanges();
            }
        }

        /// <summary>
        /// Same sequence as Delete, with the notebook removal and the final save awaited; the
        /// initial lookup through Find is still synchronous.
        /// </summary>
        public async Task DeleteAsync(Guid projectId, Guid investigationId)
        {
            CheckProjectId(projectId);
            var investigation = this.Find(projectId, investigationId);
            if (investigation != null)
            {
                var notebookRepo = new NotebookRepository(Context, Permissions);
                await notebookRepo.DeleteNotebooksAsync(investigation.InvestigationId);

                Context.TblInvestigations.Remove(investigation);
                await Context.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Renumbers all notebooks, the ~~MAIN~~ notebook included, as 10000, 20000, and so on. The
        /// new order follows the current order, with name breaking ties: orders 5, 5, 7 with names
        /// B, A, C become A=10000, B=20000, C=30000. TblNotebooks must be loaded beforehand.
        /// </summary>
        public void FixSortOrder(TblInvestigation tblInvestigation, bool forceNewOrderValues = false)
        {
            if (forceNewOrderValues || DoesNotebooksViolateSortOrderRules(tblInvestigation))
            {
                decimal newOrder = 10000;
                var tblNotebooks = tblInvestigation.TblNotebooks
                    .OrderBy(p => p.NotebookOrder)
                    .ThenBy(p => p.Name);

                foreach (var tblNotebook in tblNotebooks)
                {
                    tblNotebook.NotebookOrder = newOrder;
                    newOrder += 10000;
                    Context.TblNotebooks.Update(tblNotebook);
                }

                // Increase command timeout which defaults to 30 seconds
                Context.Database.SetCommandTimeout(TimeSpan.FromSeconds(30 * tblNotebooks.Count()));
                // Passing true accepts all changes on success, so the notebooks return to
                // Unchanged after the save.
                Context.SaveChanges(true);
                // Restore the default (pass null to use provider default)
                Context.Database.SetCommandTimeout(null);
            }
        }

        /// <summary>
        /// Loads the investigation with its notebooks and blocks so the rule check and renumbering
        /// have the collection. It throws when no investigation has the id.
        /// </summary>
        public void FixSortOrder(Guid destinationInvestigationId, bool forceNewOrderValues = false)
        {
            var tblInvestigation = this.Load(destinationInvestigationId);

            if (tblInvestigation is null)
            {
                throw new ArgumentNullException(nameof(tblInvestigation));
            }
            FixSortOrder(tblInvestigation, forceNewOrderValues);
        }

        /// <summary>
        /// Reports a violation only when two or more notebooks other than ~~MAIN~~ share a
        /// NotebookOrder value. Gaps do not count: orders 10000, 10000, 30000 give a group of two
        /// and return true, while 10000, 50000 return false. A null collection throws.
        /// </summary>
        private bool DoesNotebooksViolateSortOrderRules(TblInvestigation tblInvestigation)
        {
            if (tblInvestigation.TblNotebooks == null)
            {
                throw new ArgumentNullException("tblInvestigation.TblNotebooks == null");
            }

            var orders = tblInvestigation.TblNotebooks.Where(notebook => notebook.Name != "~~MAIN~~")
                .GroupBy(notebook => notebook.NotebookOrder)
                .Select(grp => new { OrderCount = grp.Count() });

            if (orders != null)
            {
                if (orders.Where(p => p.OrderCount > 1).Any())
                {
                    return true;
                }
            }

            return false;
        }

        #region Copy Investigation

        /// <summary>
        /// Creates a copy of the source investigation in the target project and dataset, then
        /// copies its groups, its dataset's activity info and its notebooks. CopiedFromId records
        /// the source so FindByCopiedFromId can find the copy later.
        /// </summary>
        public TblInvestigation CopyInvestigation(TblInvestigation sourceInvestigation, Guid targetProjectId, Guid targetDatasetId, Guid? createdBy, GuidMapList guidMapList, Guid? targetInvestigationFolder)
        {
            // Create a new investigation
            var investigationName = CreateUniqueInvestigationName(sourceInvestigation.InvestigationName, targetProjectId);

            // Places the copy after every existing investigation in the target project.
            var investigationOrder = GenerateNewOrderAtEnd(targetProjectId);

            var investigation = new TblInvestigation
            {
                CreatedBy = createdBy,
                DatasetId = targetDatasetId,
                InvestigationDescription = sourceInvestigation.InvestigationDescription,
                InvestigationName = investigationName,
                ProjectId = targetProjectId,
                InvestigationId = Guid.NewGuid(),
                InvestigationOrder = investigationOrder,
                InvestigationFolderId = targetInvestigationFolder,
                IsUsedForOperationCenter = sourceInvestigation.IsUsedForOperationCenter,
                CopiedFromId = sourceInvestigation.InvestigationId
            };

            // Add saves at once, so the new row exists before groups, activity info and notebooks
            // are linked to its id. A failure in a later step leaves the new investigation in
            // place.
            Add(investigation);

            CopyInvestigationGroups(investigation, sourceInvestigation.InvestigationId);

            // Activity info belongs to datasets, so all of the source dataset's entries are copied
            // into the target dataset.
            CopyActivityInfo(sourceInvestigation.DatasetId, targetDatasetId);

            // Notebooks are copied last, and all of them share the same GuidMapList.
            CopyNotebooks(sourceInvestigation, createdBy, investigation, guidMapList);

            return investigation;
        }

        /// <summary>
        /// Loads the source with Get and throws when it does not exist. Its createdBy is
        /// non-nullable, unlike the entity-based overload it calls.
        /// </summary>
        public TblInvestigation CopyInvestigation(Guid sourceInvestigationId, Guid targetProjectId, Guid targetDatasetId, Guid createdBy, GuidMapList guidMapList, Guid? targetInvestigationFolder)
        {
            var sourceInvestigation = Get(sourceInvestigationId);
            if (sourceInvestigation is null)
            {
                throw new ArgumentNullException(nameof(sourceInvestigation));
            }
            return CopyInvestigation(sourceInvestigation, targetProjectId, targetDatasetId, createdBy, guidMapList, targetInvestigationFolder);
        }

        /// <summary>
        /// Resolves or copies the source's folder into the target project first, so the new
        /// investigation can be placed in it. A null folder result leaves the copy outside any
        /// folder.
        /// </summary>
        internal TblInvestigation CopyInvestigationAndFolderIfNeeded(TblInvestigation sourceInvestigation, Guid targetProjectId, Guid targetDatasetId, Guid? createdBy, GuidMapList guidMapList)
        {
            if (sourceInvestigation == null)
            {
                throw new ArgumentNullException(nameof(sourceInvestigation));
            }
            var newInvestigationFolder = CopyInvestigationFolderIfNeeded(sourceInvestigation, targetProjectId, createdBy);
            return CopyInvestigation(sourceInvestigation, targetProjectId, targetDatasetId, createdBy, guidMapList, newInvestigationFolder?.InvestigationFolderId);
        }

        /// <summary>
        /// Copies the ~~MAIN~~ notebook first, matched case-insensitively, and then the rest in
        /// ascending NotebookOrder. A null notebook list copies nothing.
        /// </summary>
        private void CopyNotebooks(TblInvestigation sourceInvestigation, Guid? createdBy, TblInvestigation investigation, GuidMapList guidMapList)
        {
            var notebookRepo = new NotebookRepository(Context, Permissions);
            var sourceInvestigationNotebooks = notebookRepo.GetAll(sourceInvestigation.InvestigationId);
            if (sourceInvestigationNotebooks != null)
            {
                // Lets copy the main notebook first
                var mainNotebook = sourceInvestigationNotebooks.FirstOrDefault(n => n.Name.Equals("~~MAIN~~", StringComparison.InvariantCultureIgnoreCase));
                if (mainNotebook != null)
                {
                    notebookRepo.CopyNoteBook(mainNotebook, investigation.InvestigationId, createdBy, investigation.ProjectId, guidMapList);
                }
                // Now the rest
                sourceInvestigationNotebooks = sourceInvestigationNotebooks.Where(n => !n.Name.Equals("~~MAIN~~", StringComparison.InvariantCultureIgnoreCase))
                    .OrderBy(n => n.NotebookOrder).ToArray();
                foreach (var notebook in sourceInvestigationNotebooks)
                {
                    notebookRepo.CopyNoteBook(notebook, investigation.InvestigationId, createdBy, investigation.ProjectId, guidMapList);
                }
            }
        }

        /// <summary>
        /// Reuses a folder with the same name in the target project if one exists, otherwise copies
        /// the source folder there. It returns null when the source has no folder or the folder can
        /// no longer be found.
        /// </summary>
        private TblInvestigationFolder CopyInvestigationFolderIfNeeded(TblInvestigation sourceInvestigation, Guid targetProjectId, Guid? createdBy)
        {
            TblInvestigationFolder newInvestigationFolder = null;
            if (sourceInvestigation.InvestigationFolderId != null)
            {
                var repo = new InvestigationFolderRepository(Context, Permissions);
                var sourceFolder = repo.GetById(sourceInvestigation.InvestigationFolderId.GetValueOrDefault());
                if (sourceFolder != null)
                {
                    newInvestigationFolder = repo.GetByName(targetProjectId, sourceFolder.FolderName);
                    if (newInvestigationFolder == null)
                    {
                        newInvestigationFolder = repo.CopyInvestigationFolder(sourceInvestigation.InvestigationFolderId.GetValueOrDefault(), createdBy, targetProjectId);
                    }
                }
            }
            return newInvestigationFolder;
        }

        /// <summary>
        /// Links the copy to groups of the target project's tenant by case-insensitive name. For
        /// example, source groups Finance and Ops, in a tenant that already has finance, link to
        /// the existing finance and create Ops. A created group takes the new investigation's
        /// CreatedBy.
        /// </summary>
        private void CopyInvestigationGroups(TblInvestigation newInvestigation, Guid sourceInvestigationId)
        {
            var entityGroupRepo = new EntityGroupRepository(Context, Permissions);
            var groupRepo = new GroupRepository(Context, Permissions);
            var projRepo = new ProjectRepository(Context, Permissions);

            var investigationEntityGroups = entityGroupRepo.GetAllGroupsByEntityId(sourceInvestigationId);
            // Copy Existing Groups
            if (investigationEntityGroups != null && investigationEntityGroups.Any())
            {
                var sourceGroupIds = investigationEntityGroups.Select(x => x.GroupId).ToList();
                var investigationGroups = groupRepo.GetGroups(sourceGroupIds);

                if (investigationGroups != null && investigationGroups.Any())
                {
                    var proj = projRepo.GetById(newInvestigation.ProjectId);
                    if (proj != null)
                    {
                        // allGroups is read once before the loop, so groups created inside the
                        // loop are not matched by later iterations.
                        var allGroups = groupRepo.GetAllGroups(proj.TenantId);
                        foreach (var group in investigationGroups)
                        {
                            var matchingGroup = allGroups.FirstOrDefault(x => x.Name.Equals(group.Name, StringComparison.OrdinalIgnoreCase));
                            if (matchingGroup != null)
                            {
                                // Add Existing Group
                                entityGroupRepo.Add(matchingGroup.GroupId, newInvestigation.InvestigationId, (int)valdetor.Engine.Blocks.EntityTypeEnum.Investigation);
                            }
                            else
                            {
                                // Copy Group
                                var newGroup = groupRepo.AddGroup(proj.TenantId, group.Name, group.Description, false, newInvestigation.CreatedBy, group.ValdetorOnly);
                                entityGroupRepo.Add(newGroup.GroupId, newInvestigation.InvestigationId, (int)valdetor.Engine.Blocks.EntityTypeEnum.Investigation);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies each activity info entry of the source dataset into the target dataset; a null
        /// list copies nothing.
        /// </summary>
        private void CopyActivityInfo(Guid sourceDatasetId, Guid targetDatasetId)
        {
            var datasetActivityInfoRepo = new DatasetActivityInfoRepository(Context, Permissions);
            var activityInfos = datasetActivityInfoRepo.GetInfos(sourceDatasetId);
            if (activityInfos != null)
            {
                foreach (var activityInfo in activityInfos)
                {
                    datasetActivityInfoRepo.CopyActivityInfo(activityInfo, targetDatasetId);
                }
            }
        }

        /// <summary>
        /// Appends an increasing suffix to the original name until it is unused in the project. If
        /// Sales and Sales (1) exist, the result is Sales (2). Suffixes do not stack, because each
        /// attempt rebuilds the name from the original.
        /// </summary>
        private string CreateUniqueInvestigationName(string name, Guid projectId)
        {
            var existingNames = Context.TblInvestigations.Where(p => p.ProjectId == projectId).Select(p => p.InvestigationName);

            string investigationName = name;
            int nameIndex = 1;
            // existingNames is a query, so every Contains call issues a new database round trip.
            while (existingNames.Contains(investigationName))
            {
                investigationName = $"{name} ({nameIndex})";
                nameIndex += 1;
            }

            return investigationName;
        }

        /// <summary>
        /// Hands the project's current InvestigationOrder values, as a query, to QueryHelper to
        /// compute an order after them.
        /// </summary>
        public decimal GenerateNewOrderAtEnd(Guid projectId)
        {
            var existingOrders = Context.TblInvestigations.Where(p => p.ProjectId == projectId).Select(p => p.InvestigationOrder);
            return QueryHelper.GenerateNewOrderAtEnd(existingOrders);
        }

        #endregion Copy Investigation

        /// <summary>
        /// Changes the project and clears the folder, since folders are looked up per project.
        /// Notebooks are not touched. It throws when the investigation does not exist.
        /// </summary>
        public void MoveToProject(Guid investigationGuid, Guid newProjectId)
        {
            var investigation = Find(investigationGuid);
            if (investigation == null)
            {
                throw new ArgumentNullException($"Couldn't find investigation: {investigationGuid}");
            }

            investigation.InvestigationFolderId = null;
            investigation.ProjectId = newProjectId;
            Context.TblInvestigations.Update(investigation);
            Context.SaveChanges();
        }

        /// <summary>
        /// Both the investigation and the folder must exist, or it throws. DbSet.Find returns a
        /// tracked folder without querying when one is already in the context.
        /// </summary>
        public void AddToFolder(Guid investigationGuid, Guid folderGuid)
        {
            var investigation = Find(investigationGuid);
            if (investigation == null)
            {
                throw new ArgumentNullException($"Couldn't find investigation: {investigationGuid}");
            }
            var folder = Context.TblInvestigationFolders.Find(folderGuid);
            if (folder == null)
            {
                throw new ArgumentNullException($"Couldn't find investigation folder: {folderGuid}");
            }
            investigation.InvestigationFolderId = folder.InvestigationFolderId;
            Context.TblInvestigations.Update(investigation);
            Context.SaveChanges();
        }

        /// <summary>
        /// Gets the base knowledge investigation for a specific dataset
        /// </summary>
        /// <param name="datasetId">Dataset ID to find the base knowledge investigation for</param>
        /// <returns>Base knowledge investigation or null if not found</returns>
        public TblInvestigation GetBaseKnowledgeInvestigation(Guid datasetId)
        {
            try
            {
                // DIAGNOSTIC: Log when this method is called
                Log.Information($"[BASE_KNOWLEDGE_DEBUG] GetBaseKnowledgeInvestigation called for dataset: {datasetId}");

                // Skip permission check for base knowledge investigation queries
                // The task already validates dataset access, so we don't need additional investigation permission checks
                var result = Context.TblInvestigations
                    .Include(i => i.TblNotebooks)
                    .ThenInclude(n => n.TblBlocks)
                    .Where(i => i.DatasetId == datasetId && i.IsBaseKnowledge)
                    .FirstOrDefault();

                // DIAGNOSTIC: Log query result
                Log.Information($"[BASE_KNOWLEDGE_DEBUG] Query completed. Result: {(result == null ? "NULL" : $"Found investigation {result.InvestigationId}")}");
                return result;
            }
            catch (Exception ex)
            {
                // Any exception in the query is logged and turns into null, the same result as
                // finding nothing, so callers cannot tell the two apart.
                Log.Error(ex, $"[BASE_KNOWLEDGE_DEBUG] ERROR in GetBaseKnowledgeInvestigation query for dataset {datasetId}. This likely means is_base_knowledge column doesn't exist in database.");
                Log.Warning("[BASE_KNOWLEDGE_DEBUG] Returning NULL due to database error - will create new base knowledge investigation");
                return null;
            }
        }

        /// <summary>
        /// Reloads the TblNotebooks collection for an investigation, ensuring the collection is initialized and populated.
        /// </summary>
        /// <param name="investigation">Investigation to refresh notebooks for.</param>
        public void ReloadNotebooks(TblInvestigation investigation)
        {
            // Loads notebooks and their blocks into the tracked collection. By default, entities
            // the context already tracks keep their current values rather than being overwritten,
            // and notebooks deleted in the database stay in the collection.
            if (investigation is null)
            {
                throw new ArgumentNullException(nameof(investigation));
            }

            Context.Entry(investigation)
                .Collection(i => i.TblNotebooks)
                .Query()
                .Include(n => n.TblBlocks)
                .Load();
        }

        /// <summary>
        /// Checks if base knowledge investigation exists for a dataset without loading full graph
        /// </summary>
        public bool HasBaseKnowledgeInvestigation(Guid datasetId)
        {
            // Runs as a database-side existence check without loading notebooks or blocks.
            return Context.TblInvestigations
                .Any(i => i.DatasetId == datasetId && i.IsBaseKnowledge);
        }

        /// <summary>
        /// Find returns a tracked entity, so change detection writes just the name and
        /// DateModified. An unknown id does nothing. The new name is stored as given and, unlike in
        /// CopyInvestigation, is not made unique.
        /// </summary>
        public void UpdateName(Guid investigationId, string newName)
        {
            var investigation = Context.TblInvestigations.Find(investigationId);
            if (investigation != null)
            {
                investigation.InvestigationName = newName;
                investigation.DateModified = DateTime.UtcNow;
                Context.SaveChanges();
            }
        }

        /// <summary>
        /// Loads the investigation with its notebooks and blocks and removes all three levels in
        /// one SaveChanges, which EF orders so dependents are deleted first. Unlike Delete, it has
        /// no project scope and does not go through NotebookRepository.
        /// </summary>
        public void DeleteInvestigation(Guid investigationId)
        {
            var investigation = Context.TblInvestigations
                .Include(i => i.TblNotebooks)
                .ThenInclude(n => n.TblBlocks)
                .Where(i => i.InvestigationId == investigationId)
                .FirstOrDefault();

            if (investigation != null)
            {
                Context.TblBlocks.RemoveRange(investigation.TblNotebooks.SelectMany(n => n.TblBlocks));
                Context.TblNotebooks.RemoveRange(investigation.TblNotebooks);
                Context.TblInvestigations.Remove(investigation);
                Context.SaveChanges();
            }
        }

        /// <summary>
        /// Get investigation list items for Apps/PredefinedList pages (lightweight)
        /// </summary>
        public InvestigationListItem[] GetInvestigationListItems(Guid projectId)
        {
            // The projection runs as one SQL query. The navigation null checks become outer-join
            // null handling, and the notebook count excludes the ~~MAIN~~ notebook.
            CheckProjectId(projectId);
            var result = Context.TblInvestigations
                .Where(investigation => investigation.ProjectId == projectId)
                .Select(investigation => new InvestigationListItem
                {
                    InvestigationId = investigation.InvestigationId,
                    InvestigationName = investigation.InvestigationName,
                    DatasetId = investigation.DatasetId,
                    DatasetName = investigation.Dataset != null ? investigation.Dataset.DatasetName : null,
                    NotebookCount = investigation.TblNotebooks.Count(n => n.Name != "~~MAIN~~"),
                    DateCreated = investigation.DateCreated,
                    CreatedByUserDisplayName = investigation.CreatedByNavigation != null ? investigation.CreatedByNavigation.DisplayName : null,
                    DateModified = investigation.DateModified,
                    ModifiedByUserDisplayName = investigation.ModifiedByNavigation != null ? investigation.ModifiedByNavigation.DisplayName : null,
                    InvestigationOrder = investigation.InvestigationOrder,
                    InvestigationFolderId = investigation.InvestigationFolderId,
                    IsBaseKnowledge = investigation.IsBaseKnowledge
                });

            return result.ToArray();
        }

        /// <summary>
        /// The investigations whose blocks are shown on the panels of a dashboard (block to
        /// notebook to investigation); each investigation once.
        /// </summary>
        public IEnumerable<TblInvestigation> FindByDashboardId(Guid dashboardId)
        {
            var investigations = from panel in Context.TblDashboardPanels
                                 join block in Context.TblBlocks on panel.BlockId equals block.BlockId
                                 join notebook in Context.TblNotebooks on block.NotebookId equals notebook.NotebookId
                                 join investigation in Context.TblInvestigations on notebook.InvestigationId equals investigation.InvestigationId
                                 where panel.DashboardId == dashboardId
                                 select investigation;

            return investigations.Distinct().ToArray();
        }
    }
}
