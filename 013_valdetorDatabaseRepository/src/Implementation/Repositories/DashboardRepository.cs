/*
 * Reads and writes dashboard rows through the shared Context, stamping UTC times on insert and
 * update and eager-loading panels in the Find lookups. The project listing queries leave out
 * notebook dashboards in two ways: by the IsNotebookDashboard flag, and by dropping any dashboard
 * whose id equals a notebook id under the project's investigations, since CopyNotebookDashboard
 * gives a notebook's dashboard that notebook's id. CopyDashboard finds the source, picks a unique
 * name and an end order, and saves the new row. For a copy into another project, it first matches
 * or copies the source investigations so that GuidMapList can remap block ids before the panels
 * are copied. Panel, project, investigation, notebook and block repositories are built on the same
 * Context and Permissions, which must be non-null wherever they are created.
 */
using valdetor.DatabaseRepository.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;

namespace valdetor.DatabaseRepository.Implementation.Repositories {
    /// <summary>
    /// Repository for the TblDashboard table in the Valdetor database using the Entity Framework.
    /// </summary>
    public class DashboardRepository : RepositoryPermissioned<TblDashboard> {

        /// <summary>
        /// Constructor that sets the context and permissions of the repository.
        /// </summary>
        /// <param name="context">The dataset we are connected to.</param>
        public DashboardRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions) { }

        /// <summary>
        /// Keeps a caller-chosen id and assigns a new Guid only when DashboardId is empty, so
        /// CopyNotebookDashboard can reuse the notebook id. DateCreated is always overwritten, and
        /// the row is saved at once. The same instance is returned with its final id.
        /// </summary>
        public TblDashboard Add(TblDashboard tblDashboard) {
            if (tblDashboard.DashboardId == Guid.Empty) {
                tblDashboard.DashboardId = Guid.NewGuid();
            }
            tblDashboard.DateCreated = DateTime.UtcNow;
            Context.TblDashboards.Add(tblDashboard);
            Context.SaveChanges();
            return tblDashboard;
        }
        /// <summary>
        /// FirstOrDefault yields null when no row matches. Include loads TblDashboardPanels, which
        /// CopyDashboard iterates on the returned entity.
        /// </summary>
        public TblDashboard Find(Guid dashboardId) {
            return Context.TblDashboards.Where(p => p.DashboardId == dashboardId).Include(p => p.TblDashboardPanels).FirstOrDefault();
        }

        public async Task<TblDashboard> FindAsync(Guid dashboardId) {
            return await Context.TblDashboards
                .Where(p => p.DashboardId == dashboardId)
                .Include(p => p.TblDashboardPanels)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Nothing here makes names unique across projects, and there is no OrderBy, so when
        /// several dashboards share a name, which one comes back is not fixed by this query.
        /// </summary>
        public TblDashboard FindByName(string dashboardName) {
            return Context.TblDashboards.Where(p => p.Name == dashboardName).Include(p => p.TblDashboardPanels).FirstOrDefault();
        }

        /// <summary>
        /// Matches only when the dashboard belongs to the given project, so a valid dashboard id
        /// under another project returns null.
        /// </summary>
        public TblDashboard Find(Guid projectId, Guid dashboardId) {
            return Context.TblDashboards.Where(p => p.ProjectId == projectId && p.DashboardId == dashboardId).Include(p => p.TblDashboardPanels).FirstOrDefault();
        }

        /// <summary>
        /// Any is translated to an existence check, so no entity or panel is loaded.
        /// </summary>
        public bool Exist(Guid dashboardId) {
            return Context.TblDashboards.Where(p => p.DashboardId == dashboardId).Any();
        }

        /// <summary>
        /// DbSet.Update marks every property as modified, so whatever the passed object holds is
        /// written back, including DateCreated. Only DateModified is refreshed here.
        /// </summary>
        public void Update(TblDashboard dashboard) {
            dashboard.DateModified = DateTime.UtcNow;
            Context.TblDashboards.Update(dashboard);
            Context.SaveChanges();
        }

        /// <summary>
        /// A missing row is logged as a warning and the method returns without throwing, so callers
        /// cannot tell from this method whether anything was deleted.
        /// </summary>
        public void Delete(Guid projectId, Guid dashboardId) {
            var row = Find(projectId, dashboardId);

            if (row == null) {
                Log.Warning("DashboardRepository.Delete: no dashboard row found for ProjectId {ProjectId} and DashboardId {DashboardId} - nothing to delete",
                    projectId, dashboardId);
                return;
            }

            Context.TblDashboards.Remove(row);
            Context.SaveChanges();
        }

        /// <summary>
        /// Same behaviour as the project-scoped overload, but the lookup ignores the project.
        /// </summary>
        public void Delete(Guid dashboardId) {
            var row = Find(dashboardId);

            if (row == null) {
                Log.Warning("DashboardRepository.Delete: no dashboard row found for DashboardId {DashboardId} - nothing to delete",
                    dashboardId);
                return;
            }

            Context.TblDashboards.Remove(row);
            Context.SaveChanges();
        }

        /// <summary>
        /// Performs no lookup and no warning, unlike the id overloads; the given entity is removed
        /// and saved directly.
        /// </summary>
        public void Delete(TblDashboard deleteDashboard) {
            Context.TblDashboards.Remove(deleteDashboard);
            Context.SaveChanges();
        }

        /// <summary>
        /// Returns every dashboard in the project with its panels, including notebook dashboards,
        /// unlike the non-notebook queries below.
        /// </summary>
        public async Task<TblDashboard[]> GetAllDashboardsAsync(Guid projectId) {
            return await Context.TblDashboards
                .Where(dashboard => dashboard.ProjectId == projectId)
                .Include(p => p.TblDashboardPanels)
                .ToArrayAsync();
        }

        public TblDashboard[] GetAllNonNotebookDashboards(Guid projectId) {
            // This stays an unexecuted IQueryable, so the Contains below becomes a subquery inside
            // the single dashboard query rather than a separate round trip.
            var notebookIds = Context.TblInvestigations
                .Where(p => p.ProjectId == projectId)
                .SelectMany(x => x.TblNotebooks)
                .Select(n => n.NotebookId);

            if (notebookIds == null) {
                return Array.Empty<TblDashboard>();
            }

            // Panels are not included here, so TblDashboardPanels is not populated by this query.
            return Context.TblDashboards
                .Where(p => p.ProjectId == projectId && !p.IsNotebookDashboard && !notebookIds.Contains(p.DashboardId))
                .ToArray();
        }

        /// <summary>
        /// Gets the most recently modified dashboards for the provided projects without loading summary collections.
        /// </summary>
        /// <param name="projectIds">Projects to include.</param>
        /// <param name="take">Maximum number of dashboards to return.</param>
        /// <returns>Recent dashboard summaries ordered by last modified date descending.</returns>
        public async Task<TblDashboard[]> GetRecentNonNotebookDashboardsByProjectsAsync(ICollection<Guid> projectIds, int take) {
            // Returns early for a null or empty project list or a non-positive take, so no query
            // runs in those cases.
            if (projectIds == null || projectIds.Count == 0 || take <= 0) {
                return Array.Empty<TblDashboard>();
            }

            // Collects notebook ids across all listed projects as one subquery.
            var notebookIds = Context.TblInvestigations
                .Where(investigation => projectIds.Contains(investigation.ProjectId))
                .SelectMany(investigation => investigation.TblNotebooks)
                .Select(notebook => notebook.NotebookId);

            // A dashboard that was never modified sorts by its creation time. For example, A
            // created at 10:00 and modified at 12:00 ranks above B created at 11:00 and never
            // modified. Take applies after this ordering. The projection returns new, untracked
            // objects with only the listed fields set.
            return await Context.TblDashboards
                .Where(dashboard => projectIds.Contains(dashboard.ProjectId) && !dashboard.IsNotebookDashboard && !notebookIds.Contains(dashboard.DashboardId))
                .OrderByDescending(dashboard => dashboard.DateModified ?? dashboard.DateCreated)
                .Take(take)
                .Select(dashboard => new TblDashboard {
                    DashboardId = dashboard.DashboardId,
                    ProjectId = dashboard.ProjectId,
                    Name = dashboard.Name,
                    DateCreated = dashboard.DateCreated,
                    DateModified = dashboard.DateModified,
                    CreatedBy = dashboard.CreatedBy
                })
                .ToArrayAsync();
        }

        /// <summary>
        /// Get all non-Notebook dashboards for the selected project without returning large text fields.
        /// </summary>
        /// <param name="projectId">The guid of the project.</param>
        /// <returns>Lightweight dashboard rows with their panels.</returns>
        public TblDashboard[] GetDashboardsWithPanels(Guid projectId) {

            // This subquery is composed into the dashboard query below, so the exclusion runs in
            // one database statement.
            var notebookIdsForFilter = Context.TblInvestigations
                .Where(investigation => investigation.ProjectId == projectId)
                .SelectMany(investigation => investigation.TblNotebooks)
                .Select(notebook => notebook.NotebookId);

            // Because panels are selected inside the projection, EF loads them without an Include.
            // Columns not listed, such as larger text fields, keep their default values on the
            // returned objects.
            return Context.TblDashboards
                .Where(p => p.ProjectId == projectId && !p.IsNotebookDashboard && !notebookIdsForFilter.Contains(p.DashboardId))
                .Select(d => new TblDashboard {
                    DashboardId = d.DashboardId,
                    ProjectId = d.ProjectId,
                    Name = d.Name,
                    Description = d.Description,
                    DateCreated = d.DateCreated,
                    DateModified = d.DateModified,
                    CreatedBy = d.CreatedBy,
                    ModifiedBy = d.ModifiedBy,
                    ThumbnailUrl = d.ThumbnailUrl,
                    DashboardOrder = d.DashboardOrder,
                    IsNotebookDashboard = d.IsNotebookDashboard,
                    IsOperationCenter = d.IsOperationCenter,
                    LastViewTime = d.LastViewTime,
                    CopilotInitialStatus = d.CopilotInitialStatus,
                    DashboardType = d.DashboardType,
                    TblDashboardPanels = d.TblDashboardPanels.ToList()
                })
                .ToArray();
        }

        /// <summary>
        /// Gets dashboard identifiers, names, ordering, and Notebook marker without loading dashboard text or graph bodies.
        /// </summary>
        /// <param name="projectId">Project identifier being queried.</param>
        /// <returns>Dashboard rows with only summary fields populated.</returns>
        public TblDashboard[] GetDashboardSummariesForProject(Guid projectId) {

            // Uses the same notebook-id exclusion as GetDashboardsWithPanels, composed as a
            // subquery.
            var notebookIdsForFilter = Context.TblInvestigations
                .Where(investigation => investigation.ProjectId == projectId)
                .SelectMany(investigation => investigation.TblNotebooks)
                .Select(notebook => notebook.NotebookId);

            // Only id, name, order and the notebook flag are filled. Other fields, including
            // ProjectId and the panels, stay at their defaults.
            return Context.TblDashboards
                .Where(d => d.ProjectId == projectId && !d.IsNotebookDashboard && !notebookIdsForFilter.Contains(d.DashboardId))
                .Select(d => new TblDashboard {
                    DashboardId = d.DashboardId,
                    Name = d.Name,
                    DashboardOrder = d.DashboardOrder,
                    IsNotebookDashboard = d.IsNotebookDashboard
                })
                .ToArray();
        }

        /// <summary>
        /// Get a count of all non-Notebook dashboards for the selected project.
        /// </summary>
        /// <param name="projectId">The GUID of the Project.</param>
        /// <returns>The number of non-Notebook dashboards in the project.</returns>
        public int GetNonNotebookDashboardCount(Guid projectId) {

            // Counts with the same two exclusions as the listing queries. Count runs in the
            // database, so no rows are materialized.
            var notebookIds = Context.TblInvestigations
                .Where(i => i.ProjectId == projectId)
                .SelectMany(i => i.TblNotebooks)
                .Select(n => n.NotebookId);

            return Context.TblDashboards
                .Count(d => d.ProjectId == projectId && !d.IsNotebookDashboard && !notebookIds.Contains(d.DashboardId));
        }

        /// <summary>
        /// The source dashboard is looked up by the source notebook id itself, because a notebook's
        /// dashboard shares its id. When no such dashboard exists, an ArgumentNullException is
        /// thrown before anything is written.
        /// </summary>
        public void CopyNotebookDashboard(Guid sourceNotebookId, Guid destinationNotebookId, Guid? createdBy, Dictionary<Guid, Guid> blockMapping) {
            var existingDashboard = Find(sourceNotebookId);

            if (existingDashboard == null) {
                throw new ArgumentNullException(nameof(existingDashboard));
            }

            ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));
            var projectRepo = new ProjectRepository(Context, Permissions);
            // The target project comes from the destination notebook, so the copy lands in
            // whichever project owns that notebook.
            var notebookProject = projectRepo.FindByAnalysis(destinationNotebookId);
            ArgumentNullException.ThrowIfNull(notebookProject, nameof(notebookProject));

            // The new dashboard takes the destination notebook id as both its DashboardId and its
            // Name. Add keeps that id because it is non-empty. A null createdBy becomes
            // Guid.Empty.
            var newDashboard = new TblDashboard {
                CreatedBy = createdBy ?? Guid.Empty,
                DashboardId = destinationNotebookId,
                DashboardOrder = existingDashboard.DashboardOrder,
                Description = existingDashboard.Description,
                IsNotebookDashboard = existingDashboard.IsNotebookDashboard,
                IsOperationCenter = existingDashboard.IsOperationCenter,
                Name = $"{destinationNotebookId}",
                ProjectId = notebookProject.ProjectId
            };

            // The dashboard is saved before its panels are copied, so the panel rows can reference
            // an existing dashboard.
            Add(newDashboard);
            CopyDashboardPanels(sourceNotebookId, createdBy, blockMapping, newDashboard);
        }

        /// <summary>
        /// Keys of blockMapping are source block ids and values are the new block ids. A panel
        /// whose block is in the map is copied onto the mapped block, and a panel with an empty
        /// BlockId is copied as a widget. Any other panel is left out of the copy.
        /// </summary>
        private void CopyDashboardPanels(Guid sourceNotebookId, Guid? createdBy, Dictionary<Guid, Guid> blockMapping, TblDashboard newDashboard) {
            ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));
            var panelRepo = new DashboardPanelRepository(Context, Permissions);
            var panels = panelRepo.GetDashBoardsPanels(sourceNotebookId);

            foreach (var panel in panels) {
                if (blockMapping.ContainsKey(panel.BlockId)) {
                    panelRepo.CopyDashboardPanel(panel, newDashboard.DashboardId, blockMapping[panel.BlockId], createdBy);
                }
                else if (panel.BlockId == Guid.Empty) {
                    // this panel is for a widget
                    panelRepo.CopyDashboardPanel(panel, newDashboard.DashboardId, Guid.Empty, createdBy);
                }
            }
        }

        /// <summary>
        /// The given dashboard is copied over to the new dashboard. 
        /// </summary>
        /// <param name="guidMapList">A list of existing mapped guids. It avoids new copies of the same investigations</param>
        public TblDashboard CopyDashboard(Guid sourceDashboardId, Dictionary<Guid, Guid> datasetMap, Guid? createdBy, Guid targetProjectId, GuidMapList guidMapList) {
            // Find includes the panels, and both copy branches below iterate them.
            var sourceDashboard = Find(sourceDashboardId);

            ArgumentNullException.ThrowIfNull(sourceDashboard, nameof(sourceDashboard));

            // Naming is checked against the target project, not the source.
            var newName = CreateUniqueDashboardName(sourceDashboard.Name, targetProjectId);
            var newOrder = GenerateNewOrderAtEnd(targetProjectId);

            // A fresh id is always generated, so the copy never collides with the source. A null
            // createdBy becomes the default Guid.
            var targetDashboard = new TblDashboard {
                CreatedBy = createdBy ?? default,
                DashboardId = Guid.NewGuid(),
                DashboardOrder = newOrder,
                Description = sourceDashboard.Description,
                IsNotebookDashboard = sourceDashboard.IsNotebookDashboard,
                IsOperationCenter = sourceDashboard.IsOperationCenter,
                Name = newName,
                ProjectId = targetProjectId
            };
            Add(targetDashboard);
            // In another project the source blocks belong to foreign investigations, so
            // investigations are first matched or copied to fill guidMapList. Panels whose block
            // id has no mapped value are skipped.
            if (targetProjectId != sourceDashboard.ProjectId) {
                CopyDashboardInvestigationsOrSelectExisting(sourceDashboard.TblDashboardPanels, sourceDashboardId, datasetMap, targetProjectId, targetDashboard.DashboardId, guidMapList, createdBy);
                ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));
                var panelRepo = new DashboardPanelRepository(Context, Permissions);
                foreach (var tblpanel in sourceDashboard.TblDashboardPanels) {
                    if (tblpanel.BlockId != Guid.Empty) {
                        var mappedID = guidMapList.LookupNewGuid(tblpanel.BlockId);
                        if (mappedID.HasValue) {
                            panelRepo.CopyDashboardPanel(tblpanel, targetDashboard.DashboardId, mappedID.Value, createdBy);
                        }
                    }
                }
            }
            else {
                // Within the same project, the copied panels point at the very same blocks as the
                // source panels.
                ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));
                var panelRepo = new DashboardPanelRepository(Context, Permissions);

                foreach (var tblpanel in sourceDashboard.TblDashboardPanels) {
                    if (tblpanel.BlockId != Guid.Empty) {
                        panelRepo.CopyDashboardPanel(tblpanel, targetDashboard.DashboardId, tblpanel.BlockId, createdBy);
                    }
                }
            }
            // Widget panels with an empty BlockId are copied in both branches, after the
            // block-backed panels.
            CopyDashboardPanelsWithNoRelatedBlocks(sourceDashboard.TblDashboardPanels, targetDashboard.DashboardId, createdBy);
            return targetDashboard;
        }

        /// <summary>
        /// names is an IQueryable, so each Contains call issues its own query. The suffix is built
        /// from the original name each time, so "Sales" with "Sales" and "Sales (1)" already
        /// present gives "Sales (2)", never "Sales (1) (1)".
        /// </summary>
        private string CreateUniqueDashboardName(string name, Guid projectId) {
            var names = Context.TblDashboards
                .Where(p => p.ProjectId == projectId)
                .Select(p => p.Name);

            var candidate = name;
            var counter = 1;
            while (names.Contains(candidate)) {
                candidate = $"{name} ({counter})";
                counter++;
            }

            return candidate;
        }

        /// <summary>
        /// Passes the order values of every dashboard in the project to QueryHelper. The result
        /// becomes DashboardOrder of the copy.
        /// </summary>
        private decimal GenerateNewOrderAtEnd(Guid projectId) {
            return QueryHelper.GenerateNewOrderAtEnd(
                Context.TblDashboards
                    .Where(p => p.ProjectId == projectId)
                    .Select(p => p.DashboardOrder));
        }

        /// <summary>
        /// Copies investigations that are connected to this Dashboard, or selects existing investigations in target project that can be connected to the <see cref="TblDashboardPanel"/>
        /// </summary>
        /// <param name="guidMapList">A list of existing mapped guids. It avoids new copies of the same investigations</param>
        private void CopyDashboardInvestigationsOrSelectExisting(IEnumerable<TblDashboardPanel> tblSourcePanels, Guid sourceDashboardId,
            Dictionary<Guid, Guid> datasetMap, Guid targetProjectId, Guid targetDashboardId, GuidMapList guidMapList, Guid? createdBy) {
            // A null panel collection does nothing.
            if (tblSourcePanels != null) {
                ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));
                var investigationRepo = new InvestigationRepository(Context, Permissions);
                var notebookRepo = new NotebookRepository(Context, Permissions);
                var blockRepo = new BlockRepository(Context, Permissions);
                // Several panels can show blocks of the same investigation, and this set makes
                // each investigation be handled at most once.
                var copiedInvestigations = new HashSet<Guid>();
                foreach (var panel in tblSourcePanels) {
                    // Panels are skipped when their block has no investigation, or when the
                    // investigation's dataset has no entry in datasetMap.
                    var sourceTblInvestigation = investigationRepo.FindByBlock(panel.BlockId);
                    if (sourceTblInvestigation == null) {
                        continue;
                    }
                    if (datasetMap.ContainsKey(sourceTblInvestigation.DatasetId) == false) {
                        continue;
                    }
                    if (copiedInvestigations.Contains(sourceTblInvestigation.InvestigationId)) {
                        continue;
                    }
                    //now look into target project to see if an equivalent Investigation exist
                    var tblInvestigation = investigationRepo.FindByCopiedFromId(targetProjectId, sourceTblInvestigation.InvestigationId);
                    if (tblInvestigation != null) {
                        //Equivalent investigation Exist (look at blocks of target project's investigation and create guid map using copiedFromIds)

                        var targetNotebooks = notebookRepo.GetAll(tblInvestigation.InvestigationId);
                        // Walks every block of the existing copy and records CopiedFromId to
                        // BlockId pairs. The panel loop in CopyDashboard then resolves source
                        // block ids through these pairs.
                        foreach (var tblNotebooks in targetNotebooks) {
                            var targetBlocks = blockRepo.GetNotebookBlocks(tblNotebooks.NotebookId);
                            foreach (var block in targetBlocks) {
                                if (block.CopiedFromId != null) {
                                    guidMapList.AddIfNeeded(block.CopiedFromId.Value, block.BlockId);
                                }
                            }
                        }
                        copiedInvestigations.Add(sourceTblInvestigation.InvestigationId);
                    }
                    else {
                        //perform a copy (may produce a new target investigation)
                        var targetDatasetID = datasetMap[sourceTblInvestigation.DatasetId];
                        // The investigation is marked as handled only when the copy returns a
                        // result. Otherwise a later panel from the same investigation tries again.
                        if (investigationRepo.CopyInvestigationAndFolderIfNeeded(sourceTblInvestigation, targetProjectId, targetDatasetID, createdBy, guidMapList) != null) {
                            copiedInvestigations.Add(sourceTblInvestigation.InvestigationId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies only panels with an empty BlockId, with no block link. A null collection does
        /// nothing.
        /// </summary>
        private void CopyDashboardPanelsWithNoRelatedBlocks(IEnumerable<TblDashboardPanel> tblpanels, Guid targetDashboardId, Guid? createdBy) {
            if (tblpanels != null) {
                ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));
                var panelRepo = new DashboardPanelRepository(Context, Permissions);
                foreach (var tblPanel in tblpanels) {
                    if (tblPanel.BlockId == Guid.Empty) {
                        panelRepo.CopyDashboardPanel(tblPanel, targetDashboardId, Guid.Empty, createdBy);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the specified dashboard to a new project and persists the change.
        /// </summary>
        /// <param name="dashboardGuid">Dashboard identifier to move.</param>
        /// <param name="newProjectId">Target project identifier.</param>
        /// <returns>Updated dashboard entity.</returns>
        public TblDashboard MoveToProject(Guid dashboardGuid, Guid newProjectId) {

            // A missing dashboard throws rather than returning null.
            var dashboard = Find(dashboardGuid);
            if (dashboard == null) {
                throw new ArgumentNullException($"Couldn't find dashboard: {dashboardGuid}");
            }
            // Only ProjectId changes. DateModified is not stamped here, unlike in Update.
            dashboard.ProjectId = newProjectId;
            Context.TblDashboards.Update(dashboard);
            Context.SaveChanges();
            return dashboard;
        }

        /// <summary>
        /// The dashboards with a panel showing a block of a notebook over this dataset.
        /// </summary>
        public TblDashboard[] GetDashboardsFromDataset(Guid datasetId)
        {
            // Follows each panel through its block, notebook and investigation to the dataset.
            // Panels are loaded only when Include is used, and none is used here. Distinct is
            // needed because a dashboard with, say, three panels on that dataset's blocks would
            // otherwise appear three times.
            return (from panel in Context.TblDashboardPanels
                    join b in Context.TblBlocks on panel.BlockId equals b.BlockId
                    join n in Context.TblNotebooks on b.NotebookId equals n.NotebookId
                    join i in Context.TblInvestigations on n.InvestigationId equals i.InvestigationId
                    join dashboard in Context.TblDashboards on panel.DashboardId equals dashboard.DashboardId
                    where i.DatasetId == datasetId
                    select dashboard).Distinct().ToArray();
        }
    }
}
