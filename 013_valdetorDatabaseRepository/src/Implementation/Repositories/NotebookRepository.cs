/*
 * Provides Entity Framework Core data access for notebooks: it creates, reads, updates and deletes
 * them, keeps a running average of execution time, and copies notebooks between investigations.
 * Queries either eager-load related rows or project a few columns into new, untracked TblNotebook
 * objects. Deletes first queue the removal of dashboard rows keyed by the notebook id, then the
 * notebook, and commit both in one save. A copy runs through CopyNoteBook, then the private
 * CopyNotebook, which names, saves, groups, copies blocks and copies the dashboard in that order.
 * The helper repositories it creates receive the same Context and Permissions, so their work
 * shares one change tracker.
 */
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using valdetor.Roles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Repository over TblNotebooks that uses the Context and Permissions inherited from its base
    /// and hands both to each helper repository it creates.
    /// </summary>
    public class NotebookRepository : RepositoryPermissioned<TblNotebook>
    {
        public NotebookRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
        {
        }

        /// <summary>
        /// Stamps DateCreated in UTC and loads the creator navigation from CreatedBy before saving
        /// at once, so the returned instance carries its creator. The copy path relies on this
        /// immediate save so that groups and blocks can refer to the new notebook id.
        /// </summary>
        public TblNotebook Add(TblNotebook tblNotebook)
        {
            tblNotebook.DateCreated = DateTime.UtcNow;
            Context.TblNotebooks.Add(tblNotebook);
            Context.Entry(tblNotebook).Reference(n => n.CreatedByNavigation).Load();
            Context.SaveChanges();
            return tblNotebook;
        }

        /// <summary>
        /// Returns null when no row matches. Delete and UpdateNotebookName call this and treat null
        /// as a no-op, and the by-id CopyNoteBook turns null into an exception.
        /// </summary>
        public TblNotebook Find(Guid notebookId)
        {
            return Context.TblNotebooks.Where(p => p.NotebookId == notebookId)
                .Include(d => d.TblBlocks)
                .Include(d => d.CreatedByNavigation)
                .Include(d => d.ModifiedByNavigation)
                .FirstOrDefault();
        }

        /// <summary>
        /// Find the notebook by the name instead of the id
        /// </summary>
        /// <param name="investigationId"></param>
        /// <param name="notebookName"></param>
        /// <returns></returns>
        public TblNotebook Find(Guid investigationId, string notebookName)
        {
            // Matches the name exactly within one investigation and loads no blocks.
            // FindMainNotebookId calls this with the reserved name "~~MAIN~~".
            return Context.TblNotebooks.Where(p => (p.InvestigationId == investigationId) && (p.Name == notebookName))
                .Include(d => d.CreatedByNavigation)
                .Include(d => d.ModifiedByNavigation)
                .FirstOrDefault();
        }

        /// <summary>
        /// Loads more than Find: each block's block type and the owning investigation, as well as
        /// the creator and modifier.
        /// </summary>
        public TblNotebook Load(Guid notebookId)
        {
            return Context.TblNotebooks.Where(p => p.NotebookId == notebookId)
                .Include(n => n.TblBlocks).ThenInclude(x => x.Blocktype)
                .Include(d => d.Investigation)
                .Include(d => d.CreatedByNavigation)
                .Include(d => d.ModifiedByNavigation)
                .FirstOrDefault();
        }

        /// <summary>
        /// Returns tracked entities with their blocks. DeleteNotebooks removes exactly these
        /// instances.
        /// </summary>
        public TblNotebook[] GetAll(Guid investigationId)
        {
            return Context.TblNotebooks.Where(p => p.InvestigationId == investigationId)
                .Include(d => d.TblBlocks)
                .ToArray();
        }

        /// <summary>
        /// Get a list of notebooks from an investigation
        /// </summary>
        /// <param name="investigationId"></param>
        /// <returns></returns>
        public TblNotebook[] GetNotebooksFromInvestigation(Guid investigationId)
        {
            // Uses an inner join, so a notebook is returned only when its investigation row
            // exists. GetAll filters on the foreign key alone and does not require that row.
            return (from notebook in Context.TblNotebooks
                    join investigation in Context.TblInvestigations on notebook.InvestigationId equals investigation.InvestigationId
                    where investigation.InvestigationId == investigationId
                    select notebook)
                    .ToArray();
        }

        /// <summary>
        /// Function provided to get the number of notebooks in a project
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns></returns>
        public int GetNotebookCountForProject(Guid projectId)
        {
            // Counts through the Investigation navigation, so notebooks are matched by the project
            // that owns their investigation.
            return Context.TblNotebooks.Count(n => n.Investigation.ProjectId == projectId);
        }

        /// <summary>
        /// Includes investigation and project id, without the blocks or thumbnail.
        /// </summary>
        /// <param name="investigationId"></param>
        /// <returns></returns>
        public TblNotebook[] GetAllNotebooksWithoutThumbnails(Guid investigationId)
        {
            // The projection builds new objects that hold only the listed members. ThumbnailUrl,
            // InvestigationId and the blocks keep their defaults, and the investigation comes back
            // as the Investigation object.
            return Context.TblNotebooks
                .Where(n => n.InvestigationId == investigationId)
                .Include(x => x.Investigation)
                .ThenInclude(x => x.Project)
                .ThenInclude(x => x.Tenant)
                .Select(n => new TblNotebook
                {
                    NotebookId = n.NotebookId,
                    Name = n.Name,
                    Description = n.Description,
                    Investigation = n.Investigation,
                    NotebookType = n.NotebookType
                }).ToArray();
        }

        /// <summary>
        /// InvestigationId is filled from the parameter, not read from the row; the filter makes
        /// the two equal. The Investigation navigation is left unset.
        /// </summary>
        public TblNotebook[] GetAllNotebooksWithThumbnails(Guid investigationId)
        {
            return Context.TblNotebooks
                .Where(n => n.InvestigationId == investigationId)
                .Select(n => new TblNotebook
                {
                    NotebookId = n.NotebookId,
                    Name = n.Name,
                    Description = n.Description,
                    ThumbnailUrl = n.ThumbnailUrl,
                    InvestigationId = investigationId,
                    NotebookType = n.NotebookType
                }).ToArray();
        }

        /// <summary>
        /// Get thumbnails for multiple notebooks by their IDs
        /// </summary>
        /// <param name="notebookIds"></param>
        /// <returns></returns>
        public TblNotebook[] GetNotebookThumbnails(IEnumerable<Guid> notebookIds)
        {
            // Contains on the id collection becomes a set filter in the query. An empty collection
            // gives an empty array. Each result holds only the id and ThumbnailUrl.
            return Context.TblNotebooks
                .Where(n => notebookIds.Contains(n.NotebookId))
                .Select(n => new TblNotebook
                {
                    NotebookId = n.NotebookId,
                    ThumbnailUrl = n.ThumbnailUrl
                })
                .ToArray();
        }

        /// <summary>
        /// Returns null both for an unknown id and for a notebook without a thumbnail, so a caller
        /// cannot tell these apart.
        /// </summary>
        public string GetNotebookThumbnail(Guid notebookId)
        {
            var notebook = Context.TblNotebooks.Where(n => n.NotebookId == notebookId).FirstOrDefault();
            if (notebook != null)
                return notebook.ThumbnailUrl;
            return null;
        }

        /// <summary>
        /// DbSet.Update marks the notebook as modified. The modifier navigation is then loaded from
        /// ModifiedBy before the save.
        /// </summary>
        public void Update(TblNotebook notebook)
        {
            Context.TblNotebooks.Update(notebook);
            Context.Entry(notebook).Reference(n => n.ModifiedByNavigation).Load();
            Context.SaveChanges();
        }

        /// <summary>
        /// An unknown id does nothing. The dashboard rows and the notebook are queued for removal
        /// and committed by a single SaveChanges.
        /// </summary>
        public void Delete(Guid notebookId)
        {
            var notebook = Find(notebookId);
            if (notebook != null)
            {
                RemoveNotebookDashboard(notebookId);
                Context.TblNotebooks.Remove(notebook);
                Context.SaveChanges();
            }
        }

        /// <summary>
        /// Queues the dashboard removal and the notebook removal for every notebook in the
        /// investigation, then saves once. With no notebooks, the save has nothing to write.
        /// </summary>
        public void DeleteNotebooks(Guid investigationId)
        {
            var notebooks = GetAll(investigationId);

            foreach (var notebook in notebooks)
            {
                RemoveNotebookDashboard(notebook.NotebookId);
                Context.TblNotebooks.Remove(notebook);
            }
            Context.SaveChanges();
        }

        /// <summary>
        /// Only the final save is awaited. The GetAll query and the dashboard lookups still run
        /// synchronously.
        /// </summary>
        public async Task DeleteNotebooksAsync(Guid investigationId)
        {
            var notebooks = GetAll(investigationId);

            foreach (var notebook in notebooks)
            {
                RemoveNotebookDashboard(notebook.NotebookId);
                Context.TblNotebooks.Remove(notebook);
            }
            await Context.SaveChangesAsync();
        }

        /// <summary>
        /// Dashboards and their panels use the notebook id as DashboardId. This only marks the rows
        /// for deletion, so the caller must call SaveChanges. Panels are queued before the
        /// dashboard they belong to.
        /// </summary>
        private void RemoveNotebookDashboard(Guid notebookId)
        {

            // Delete Dashboard
            var existingDashboardPanelBlocks = Context.TblDashboardPanels.Where(tbl_dashboard_panel => tbl_dashboard_panel.DashboardId == notebookId);
            Context.TblDashboardPanels.RemoveRange(existingDashboardPanelBlocks);

            // Delete Notebook From Dashboard 
            var existingDashboard = Context.TblDashboards.Where(tbl_dashboard => tbl_dashboard.DashboardId == notebookId);
            Context.TblDashboards.RemoveRange(existingDashboard);
        }

        /// <summary>
        /// Check if the notebook has any alerts
        /// </summary>
        /// <param name="notebookId"></param>
        /// <returns></returns>
        public bool DoesNoteBookHaveAlerts(Guid notebookId)
        {
            // True when at least one block of the notebook has BlocktypeId 7.
            return Context.TblBlocks.Where(block => block.NotebookId == notebookId && block.BlocktypeId == 7).Any();
        }

        /// <summary>
        /// Calculate an average execution time and store it for the tile
        /// </summary>
        /// <param name="notebookId"></param>
        /// <param name="durationMs"></param>
        public void AddExecutionTime(Guid notebookId, long durationMs)
        {
            // Blends a new duration into the stored one, weighting the old value nine parts to
            // one. For example, stored 1000 and new 2000 gives (9000 + 2000) / 10 = 1100. When the
            // stored value is not above zero, the new duration is taken as is. An unknown notebook
            // id is ignored.
            var notebook = Context.TblNotebooks.Where(p => p.NotebookId == notebookId).FirstOrDefault();
            if (notebook != null)
            {
                if (notebook.LastExecutionDuration > 0)
                {
                    notebook.LastExecutionDuration = ((notebook.LastExecutionDuration * 9) + durationMs) / 10;
                }
                else
                {
                    notebook.LastExecutionDuration = durationMs;
                }

                Context.Update(notebook);
                Context.SaveChanges();
            }
        }

        /// <summary>
        /// Copy a notebook from one investigation to another.
        /// </summary>
        /// <param name="sourceNotebookId"></param>
        /// <param name="destInvestigationId"></param>
        /// <param name="createdBy"></param>
        /// <param name="targetProjectId"></param>
        public TblNotebook CopyNoteBook(Guid sourceNotebookId, Guid destInvestigationId, Guid? createdBy, Guid targetProjectId, GuidMapList blockMapList, decimal? notebookOrder = null)
        {
            // Throws ArgumentException when the source id is unknown. Otherwise it hands the
            // loaded notebook, with its blocks and navigations, to the entity overload.
            var sourceNotebook = Find(sourceNotebookId);
            if (sourceNotebook == null)
            {
                throw new ArgumentException($"Notebook with id {sourceNotebookId} not found");
            }

            return CopyNoteBook(sourceNotebook, destInvestigationId, createdBy, targetProjectId, blockMapList, notebookOrder);
        }

        /// <summary>
        /// Copy a notebook from one investigation to another.
        /// </summary>
        /// <param name="tblSourceNotebook"></param>
        /// <param name="destInvestigationId"></param>
        /// <param name="createdBy"></param>
        /// <param name="targetProjectId"></param>
        public TblNotebook CopyNoteBook(TblNotebook tblSourceNotebook, Guid destInvestigationId, Guid? createdBy, Guid targetProjectId, GuidMapList blockMapList, decimal? notebookOrder = null)
        {
            // When no order is given, the order is computed from the notebooks already in the
            // destination, before the copy itself is added there.
            if (tblSourceNotebook == null)
            {
                throw new ArgumentNullException(nameof(tblSourceNotebook));
            }
            if (!notebookOrder.HasValue)
            {
                notebookOrder = GenerateNewOrderAtEnd(destInvestigationId);
            }
            return CopyNotebook(tblSourceNotebook, destInvestigationId, createdBy, targetProjectId, blockMapList, notebookOrder.GetValueOrDefault());
        }
        /// <summary>
        /// The unique name is chosen before the main-notebook check at the next branch. If the
        /// source is "~~MAIN~~" and the destination already has one, the copy is named "~~MAIN~~
        /// (1)" and is treated as a regular notebook. CopiedFromId records the source, and
        /// ThumbnailUrl is reused as the same value.
        /// </summary>
        private TblNotebook CopyNotebook(TblNotebook tblSourceNotebook, Guid destInvestigationId, Guid? createdBy, Guid targetProjectId, GuidMapList blockMapList, decimal notebookOrder)
        {
            if (tblSourceNotebook == null)
            {
                throw new ArgumentNullException(nameof(tblSourceNotebook));
            }

            // Create unique name for the notebook
            var name = tblSourceNotebook.Name;
            name = CreateUniqueNotebookName(name, destInvestigationId);

            var newNotebook = new TblNotebook()
            {
                CreatedBy = createdBy,
                Description = tblSourceNotebook.Description,
                InvestigationId = destInvestigationId,
                Name = name,
                NotebookId = Guid.NewGuid(),
                ThumbnailUrl = tblSourceNotebook.ThumbnailUrl,
                NotebookOrder = notebookOrder,
                NotebookType = tblSourceNotebook.NotebookType,
                CopiedFromId = tblSourceNotebook.NotebookId
            };
            // Save the empty notebook for reference
            this.Add(newNotebook);

            // Copy all the blocks in the notebook, to the new notebook using the MasterBlockID as the parent for blocks without a parent
            CopyNotebookGroups(newNotebook, tblSourceNotebook.NotebookId, targetProjectId);
            // Regular notebooks add their old-to-new block map to blockMapList, and the
            // accumulated GuidMap is passed to the dashboard copy. The main notebook gets no map
            // entries and no dashboard copy.
            if (!newNotebook.Name.Equals("~~MAIN~~"))
            {
                var resultDictionary = CopyBlocks(tblSourceNotebook.NotebookId, destInvestigationId, newNotebook.NotebookId, createdBy);

                blockMapList.AddBlocks(resultDictionary);

                // Copy the Dashboard
                DashboardRepository dashboardRepository = new DashboardRepository(Context, Permissions);
                dashboardRepository.CopyNotebookDashboard(tblSourceNotebook.NotebookId, newNotebook.NotebookId, createdBy, blockMapList.GuidMap);
            }
            else
            {
                var resultDictionary = CopyMainNotebookBlocks(tblSourceNotebook.NotebookId, destInvestigationId, newNotebook.NotebookId, createdBy);
            }

            return newNotebook;
        }

        /// <summary>
        /// Links the new notebook to groups with the same names as the source notebook's groups,
        /// looked up within the tenant of the target project. Nothing is linked when the source has
        /// no groups, none of its groups are found, or the project is unknown.
        /// </summary>
        private void CopyNotebookGroups(TblNotebook newNotebook, Guid sourceNotebookId, Guid projectId)
        {
            var entityGroupRepository = new EntityGroupRepository(Context, Permissions);
            var groupRepository = new GroupRepository(Context, Permissions);
            var projectRepository = new ProjectRepository(Context, Permissions);

            // Get the groups from the source notebook
            var sourceGroups = entityGroupRepository.GetAllGroupsByEntityId(sourceNotebookId);

            if (sourceGroups != null && sourceGroups.Any())
            {
                var allSourceGroupIds = sourceGroups.Select(x => x.GroupId).ToList();
                var targetGroups = groupRepository.GetGroups(allSourceGroupIds);

                if (targetGroups != null && targetGroups.Any())
                {
                    // Find the name and entity type from the groups

                    var targetProject = projectRepository.GetById(projectId);

                    if (targetProject != null)
                    {
                        // Check to see if there are already groups of this name on the server
                        var allExistingGroups = groupRepository.GetAllGroups(targetProject.TenantId);
                        foreach (var group in targetGroups)
                        {
                            // The name match ignores case, so a source group "Finance" reuses an
                            // existing "finance". When no group matches, a new one is created
                            // under the tenant with the new notebook's CreatedBy.
                            var existingGroup = allExistingGroups.FirstOrDefault(x => x.Name.Equals(group.Name, StringComparison.OrdinalIgnoreCase));
                            if (existingGroup != null)
                            {
                                // Add the group to the new notebook
                                entityGroupRepository.Add(existingGroup.GroupId, newNotebook.NotebookId, (int)valdetor.Engine.Blocks.EntityTypeEnum.Notebook);
                            }
                            else
                            {
                                // Create the new group
                                var newGroup = groupRepository.AddGroup(targetProject.TenantId, group.Name, group.Description, false, newNotebook.CreatedBy, group.ValdetorOnly);

                                entityGroupRepository.Add(newGroup.GroupId, newNotebook.NotebookId, (int)valdetor.Engine.Blocks.EntityTypeEnum.Notebook);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes the unexecuted query over every NotebookOrder in the destination investigation to
        /// QueryHelper, which produces the value.
        /// </summary>
        private decimal GenerateNewOrderAtEnd(Guid destInvestigationId)
        {
            // Determine the order of the notebook in the target investigation
            var orderList = Context.TblNotebooks.Where(p => p.InvestigationId == destInvestigationId).Select(p => p.NotebookOrder);

            return QueryHelper.GenerateNewOrderAtEnd(orderList);
        }

        /// <summary>
        /// allNames stays a query, so each Contains test runs against the database. The suffix is
        /// always added to the original name. For example, if "Report" and "Report (1)" both exist,
        /// the loop tries "Report (1)" and then returns "Report (2)".
        /// </summary>
        private string CreateUniqueNotebookName(string name, Guid destInvestigationId)
        {
            var allNames = Context.TblNotebooks.Where(p => p.InvestigationId == destInvestigationId).Select(p => p.Name);

            string tmpName = name;
            int counter = 1;
            while (allNames.Contains(tmpName))
            {
                tmpName = $"{name} ({counter})";
                counter++;
            }
            return tmpName;
        }

        /// <summary>
        /// Throws ArgumentNullException named "mainNotebook" when the investigation has no
        /// "~~MAIN~~" notebook. That stops any regular copy whose blocks have parents outside the
        /// source notebook.
        /// </summary>
        private Guid FindMainNotebookId(Guid investigationId)
        {
            var mainNotebook = Find(investigationId, "~~MAIN~~");
            if (mainNotebook == null)
            {
                throw new ArgumentNullException("mainNotebook");
            }
            return mainNotebook.NotebookId;
        }

        /// <summary>
        /// Copy all blocks from one notebook to another
        /// </summary>
        /// <param name="sourceNotebookId"></param>
        /// <param name="destNotebookId"></param>
        /// <param name="createdBy"></param>
        private Dictionary<Guid, Guid> CopyBlocks(Guid sourceNotebookId, Guid destInvestigationId, Guid destNotebookId, Guid? createdBy)
        {
            // Copies in two passes. Each block is first copied with its old ParentId and the
            // mapping from old id to new id is recorded. Then the parents are rewired, because a
            // child can be copied before its parent's new id exists. Dictionary.Add throws on a
            // repeated source BlockId.
            var blockRepository = new BlockRepository(Context, Permissions);

            var allSourceBlocks = blockRepository.GetNotebookBlocks(sourceNotebookId);

            Dictionary<Guid, Guid> resultDictionary = new Dictionary<Guid, Guid>();
            List<TblBlock> allNewBlocks = new List<TblBlock>();

            foreach (var tblModule in allSourceBlocks)
            {
                var newModule = blockRepository.CopyBlock(tblModule, destNotebookId, createdBy, tblModule.ParentId);
                resultDictionary.Add(tblModule.BlockId, newModule.BlockId);
                allNewBlocks.Add(newModule);
            }

            // Remap all the blocks tied to their proper parent block. Usually accomplished with the MasterBlockId but sometimes a different parent block
            // like a calculated column
            foreach (var newBlock in allNewBlocks)
            {
                // A parent inside the notebook maps to its copy; any other parent becomes the
                // destination's main notebook. For example, if A has the source main notebook as
                // parent and B has A, then B' gets A' and A' gets the destination main id. The
                // main notebook is looked up again for each such block.
                if (resultDictionary.ContainsKey(newBlock.ParentId))
                {
                    newBlock.ParentId = resultDictionary[newBlock.ParentId];
                }
                else
                {
                    newBlock.ParentId = FindMainNotebookId(destInvestigationId);
                }
                blockRepository.Update(newBlock);
            }
            return resultDictionary;
        }

        /// <summary>
        /// Copy all blocks from one notebook to another
        /// </summary>
        /// <param name="sourceNotebookId"></param>
        /// <param name="destNotebookId"></param>
        /// <param name="createdBy"></param>
        private Dictionary<Guid, Guid> CopyMainNotebookBlocks(Guid sourceNotebookId, Guid destInvestigationId, Guid destNotebookId, Guid? createdBy)
        {
            // Only used on the Main notebook, we need to copy all the blocks the same way we need to on an investigation copy

            var blockRepository = new BlockRepository(Context, Permissions);

            // Makes the same two passes as CopyBlocks. The difference is that parents outside the
            // copied set are set to destInvestigationId itself rather than a main notebook id.
            var allSourceBlocks = blockRepository.GetNotebookBlocks(sourceNotebookId);

            Dictionary<Guid, Guid> resultDictionary = new Dictionary<Guid, Guid>();
            List<TblBlock> allNewBlocks = new List<TblBlock>();

            foreach (var tblModule in allSourceBlocks)
            {
                var newModule = blockRepository.CopyBlock(tblModule, destNotebookId, createdBy, tblModule.ParentId);
                resultDictionary.Add(tblModule.BlockId, newModule.BlockId);
                allNewBlocks.Add(newModule);
            }

            // Remap all the blocks tied to their proper parent block. Usually accomplished with the MasterBlockId but sometimes a different parent block
            // like a calculated column
            foreach (var newBlock in allNewBlocks)
            {
                if (resultDictionary.ContainsKey(newBlock.ParentId))
                {
                    newBlock.ParentId = resultDictionary[newBlock.ParentId];
                }
                else
                {
                    newBlock.ParentId = destInvestigationId;
                }
                blockRepository.Update(newBlock);
            }
            return resultDictionary;
        }
        /// <summary>
        /// Update the name of the notebook for the given notebook and notebook id
        /// </summary>
        /// <param name="notebookId"></param>
        /// <param name="newNotebookName"></param>
        public void UpdateNotebookName(Guid notebookId, string newNotebookName)
        {
            // Find loads the blocks and navigations too, and Update then saves the renamed
            // notebook. No check against other names in the investigation is made here. An unknown
            // id does nothing.
            TblNotebook currentNotebook = Find(notebookId);
            if (currentNotebook != null)
            {
                currentNotebook.Name = newNotebookName;
                Update(currentNotebook);
            }
        }
    }
}
