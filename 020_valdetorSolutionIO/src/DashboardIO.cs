/*
 * Reads, writes and copies dashboard rows for one database context, turning TblDashboard rows and
 * their TblDashboardPanel children into ValdetorDashboard models and back. Loading builds the
 * model first and then rebuilds each panel through DashboardPanelFactory by its stored class name,
 * dropping names the factory does not know. Saving either inserts a new row or updates the stored
 * one, and both paths write an ActionLog entry. Copying goes dashboard row first, then optionally
 * the investigations it depends on, then the panels through DashboardPanelIO, with a block-id
 * mapping gathered from the investigation copies so the new panels point at the new blocks.
 */
using System;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.Engine.Helpers;
using valdetor.SolutionIO.Helpers;
using valdetor.SuperLogging;
using valdetor.Actions;
using valdetor.Api.Dto;
using System.Collections.Generic;
using System.Linq;
using valdetor.SolutionIO.Enums;
using valdetor.SolutionIO.Model;
using valdetor.SolutionIO;

namespace valdetor.SolutionIO
{
    /// <summary>
    /// Does I/O for dashboards.
    /// </summary>
    public class DashboardIO
    {
        /// <summary>
        /// Gets or sets the action log.
        /// </summary>
        /// <value>
        /// The service that is used to log actions.
        /// </value>
        public ActionLogScopedService ActionLog { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DashboardIO"/> class.
        /// </summary>
        /// <param name="db">The database.</param>
        public DashboardIO(ValdetorDatabase db) : this(Guid.Empty, db)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="DashboardIO"/> class.
        /// </summary>
        /// <param name="projectId">The project identifier.</param>
        /// <param name="database">The database.</param>
        public DashboardIO(Guid projectId, ValdetorDatabase database)
        {
            // All loading, saving and copying below go through this database; the single-argument
            // constructor passes Guid.Empty as the project, which the repository-level
            // CopyDashboard and the InvestigationIO created during copying then receive as
            // ProjectId.
            db = database;
            ProjectId = projectId;
            // ActionLog has not been assigned yet at this point, so a fresh ActionLogScopedService
            // is created here; callers can replace it through the public setter afterwards.
            if (ActionLog == null)
            {
                ActionLog = new ActionLogScopedService();
            }
        }

        /// <summary>
        /// Gets an instance of the entire on project
        /// </summary>
        /// <value>
        /// the guid for any projec entity
        /// </value>
        public Guid ProjectId { get; set; }

        /// <summary>
        /// Gets or sets the database.
        /// </summary>
        /// <value>
        /// The database.
        /// </value>
        public ValdetorDatabase db { get; set; }

        /// <summary>
        /// Deletes the dashboard.
        /// </summary>
        /// <param name="projectId">The project identifier.</param>
        /// <param name="dashboard">The dashboard.</param>
        public void DeleteDashboard(Guid projectId, ValdetorDashboard dashboard, Guid? userId)
        {
            // The lookup is keyed by both project and dashboard id, so a dashboard id from another
            // project finds nothing and the call does nothing.
            var tblDashboard = db.Dashboards.Find(projectId, dashboard.DashboardId);
            if (tblDashboard != null)
            {
                db.Dashboards.Delete(tblDashboard);
            }
        }

        /// <summary>
        /// Saves the dashboard to the database
        /// </summary>
        /// <param name="projectId">The database project ID</param>
        /// <param name="dashboard">The DashboardModel we are going to save</param>
        public void SaveDashboard(Guid projectId, ValdetorDashboard dashboard, Guid? userId)
        {
            // Same project-plus-id lookup as in DeleteDashboard; its result picks between
            // inserting a new row and updating the stored one.
            var savedDashboard = db.Dashboards.Find(projectId, dashboard.DashboardId);

            if (savedDashboard == null)
            {
                // New rows take their key from the model's DashboardId rather than generating one,
                // so the caller must supply it. CreatedBy falls back to Guid.Empty when no user is
                // given, and DashboardType and DashboardPackage are written only here, on insert;
                // the update branch below neither compares nor copies them.
                var newDashboard = new TblDashboard()
                {
                    DashboardId = dashboard.DashboardId,
                    Name = dashboard.Name,
                    Description = dashboard.Description,
                    CreatedBy = userId ?? System.Guid.Empty,
                    ProjectId = projectId,
                    ThumbnailUrl = dashboard.ThumbnailUrl,
                    DashboardOrder = dashboard.DashboardOrder,
                    IsNotebookDashboard = dashboard.IsNotebookDashboard,
                    IsOperationCenter = dashboard.IsOperationCenter,
                    CopilotInitialStatus = (int)dashboard.InitialCopilotStatus,
                    DashboardType = dashboard.DashboardType,
                    DashboardPackage = dashboard.DashboardPackage,
                 };
                db.Dashboards.Add(newDashboard);
                // The insert is logged as a Save action and the method returns at once, so the
                // comparison and update logic below are skipped.
                ActionLog.LogSimpleAction("Save", "SaveDashboard", CyraNexEntity.Dashboard.ToString(), newDashboard.DashboardId, newDashboard.Name);
                return;
            }

            // Seven fields are compared against the stored row: name, description, thumbnail,
            // order, the notebook and operation-center flags, and the copilot status as its int
            // value.
            var changed = false;

            if (savedDashboard.Name != dashboard.Name)
            {
                changed = true;
            }

            if (savedDashboard.Description != dashboard.Description)
            {
                changed = true;
            }

            if (savedDashboard.ThumbnailUrl != dashboard.ThumbnailUrl)
            {
                changed = true;
            }

            if (savedDashboard.DashboardOrder != dashboard.DashboardOrder)
            {
                changed = true;
            }

            if (savedDashboard.IsNotebookDashboard != dashboard.IsNotebookDashboard)
            {
                changed = true;
            }

            if (savedDashboard.IsOperationCenter != dashboard.IsOperationCenter)
            {
                changed = true;
            }

            // The enum is compared through its int cast because the row stores
            // CopilotInitialStatus as an int; CreateDashboardFromTbl casts it back on load.
            if (savedDashboard.CopilotInitialStatus != (int)dashboard.InitialCopilotStatus)
            {
                changed = true;
            }

            // Only when a field differs are the values copied and DateModified stamped in UTC;
            // ModifiedBy ends up as userId, which is assigned after ModifiedByUserId.
            if (changed)
            {
                savedDashboard.ModifiedBy = dashboard.ModifiedByUserId;
                savedDashboard.Name = dashboard.Name;
                savedDashboard.Description = dashboard.Description;
                savedDashboard.DateModified = DateTime.UtcNow;
                savedDashboard.ModifiedBy = userId;
                savedDashboard.ThumbnailUrl = dashboard.ThumbnailUrl;
                savedDashboard.DashboardOrder = dashboard.DashboardOrder;
                savedDashboard.IsNotebookDashboard = dashboard.IsNotebookDashboard;
                savedDashboard.IsOperationCenter = dashboard.IsOperationCenter;
                savedDashboard.CopilotInitialStatus = (int)dashboard.InitialCopilotStatus;
            }

            // Update and the Edit log entry run whether or not anything changed, so an unchanged
            // save still passes the row to the repository's Update and still writes a log entry.
            db.Dashboards.Update(savedDashboard);
            ActionLog.LogSimpleAction("Edit", "UpdateDashboard", CyraNexEntity.Dashboard.ToString(), savedDashboard.DashboardId, savedDashboard.Name);
        }

        /// <summary>
        /// Loads the dashboards for this user from the database
        /// </summary>
        /// <param name="projectId">The database project ID.</param>
        /// <param name="tblDashboard">The tbl dashboard.</param>
        /// <returns>ProjectModel.</returns>
        public ValdetorDashboard LoadDashboard(Guid projectId, TblDashboard tblDashboard)
        {
            // The model is built from the row alone, and the panels come from its
            // TblDashboardPanels navigation; only panels present in that collection appear in the
            // result.
            var dashboard = CreateDashboardFromTbl(tblDashboard);

            // now we need to load the panels for this dashboard
            foreach (TblDashboardPanel panel in tblDashboard.TblDashboardPanels.ToArray())
            {
                // now we turn this panel into a subclass of DashboardPanelBase
                DashboardPanelBase dashboardPanel = CreateDashboardPanelFromTbl(panel);

                // CreateDashboardPanelFromTbl returns null for a class name the factory does not
                // know, so such panels are skipped instead of failing the whole load.
                if (dashboardPanel != null)
                {
                    dashboard.AddDashboardPanel(dashboardPanel, false);
                }
            }
            return dashboard;
        }

        /// <summary>
        /// Loads the dashboards for this user from the database
        /// </summary>
        /// <param name="projectId">Id of the Project we are in.</param>
        /// <param name="dashboardId">the dashboard id we are loading</param>
        /// <returns>ProjectModel.</returns>
        public ValdetorDashboard LoadDashboard(Guid projectId, Guid dashboardId)
        {
            var tblDashboard = db.Dashboards.Find(projectId, dashboardId);

            // A missing dashboard is reported as an ArgumentException naming both ids rather than
            // as a null return, since the row overload expects a row it can read.
            if (tblDashboard == null)
            {
                throw new ArgumentException($"dashboard with Id: {dashboardId} under project with Id: {projectId} is not valid");
            }

            return LoadDashboard(projectId, tblDashboard);
        }

        /// <summary>
        /// Creates the dashboard model from the given TableDashboard.
        /// </summary>
        /// <param name="tblDashboard">The tbl dashboard.</param>
        /// <returns>DashboardModel.</returns>
        public static ValdetorDashboard CreateDashboardFromTbl(TblDashboard tblDashboard)
        {
            // Dates, order, flags and type are copied straight across; the stored int copilot
            // status is cast back to CopilotInitialStatusEnum without a range check, so an int
            // with no named member becomes an unnamed enum value.
            var dashboard = new ValdetorDashboard(tblDashboard.Name)
            {
                Description = tblDashboard.Description,
                DashboardId = tblDashboard.DashboardId,
                DateCreated = tblDashboard.DateCreated,
                DateModified = tblDashboard.DateModified,
                ThumbnailUrl = tblDashboard.ThumbnailUrl,
                DashboardOrder = tblDashboard.DashboardOrder,
                IsNotebookDashboard = tblDashboard.IsNotebookDashboard,
                IsOperationCenter = tblDashboard.IsOperationCenter,
                InitialCopilotStatus = (CopilotInitialStatusEnum)tblDashboard.CopilotInitialStatus,
                DashboardType = tblDashboard.DashboardType
            };

            // Creator and modifier ids and display names come from the navigation user rows, so
            // they stay at the model's defaults when those navigations were not loaded or the row
            // has no modifier.
            if (tblDashboard.CreatedByNavigation != null)
            {
                dashboard.CreatedByUserId = tblDashboard.CreatedByNavigation.UserId;
                dashboard.CreatedByUserDisplayName = tblDashboard.CreatedByNavigation.DisplayName;
            }
            if (tblDashboard.ModifiedByNavigation != null)
            {
                dashboard.ModifiedByUserId = tblDashboard.ModifiedByNavigation.UserId;
                dashboard.ModifiedByUserDisplayName = tblDashboard.ModifiedByNavigation.DisplayName;
            }

            return dashboard;
        }

        /// <summary>
        /// Creates the dashboard panel from TBLL panel.
        /// </summary>
        /// <param name="tblPanel">The TBLL panel.</param>
        /// <returns>DesignerPanelModel.</returns>
        public static DashboardPanelBase CreateDashboardPanelFromTbl(TblDashboardPanel tblPanel)
        {
            // The stored class name is the panel's runtime type name, written by DashboardPanelIO
            // as GetType().Name, so the factory is asked for the same subclass name the panel was
            // saved under.
            var result = DashboardPanelFactory.Instance.CreateDashboardPanel( tblPanel.DashboardPanelClassname);
            if (result == null)
            {
                // not a valid dashboard panel name.
                return null;
            }
            // Ids and layout are copied first; BlockId becomes InputBlockId and the grid position
            // and size come from Row, Column, SizeX and SizeY.
            result.Id = tblPanel.DashboardPanelId;

            result.InputBlockId = tblPanel.BlockId;
            result.Row = tblPanel.Row;
            result.Column = tblPanel.Column;
            result.DashboardId = tblPanel.DashboardId;
            result.SizeX = tblPanel.SizeX;
            result.SizeY = tblPanel.SizeY;
            result.Description = tblPanel.Descrition;

            // Extra subclass-specific options are loaded only when settings text exists; with null
            // the panel keeps whatever defaults the factory gave it.
            if (tblPanel.SpecialSettings != null)
            {
                result.LoadExtraOptionsFrom(tblPanel.SpecialSettings);
            }

            result.Title = tblPanel.Title;
            result.DateCreated = tblPanel.DateCreated;
            if (tblPanel.CreatedByNavigation != null)
            {
                result.CreatedByUserId = tblPanel.CreatedByNavigation.UserId;
                result.CreatedByUserDisplayName = tblPanel.CreatedByNavigation.DisplayName;
            }

            // DateModified is only copied when the row has one, so a never-modified panel keeps
            // the model's own value.
            if (tblPanel.DateModified.HasValue)
            {
                result.DateModified = tblPanel.DateModified;
            }
            if (tblPanel.ModifiedByNavigation != null)
            {
                result.ModifiedByUserId = tblPanel.ModifiedByNavigation.UserId;
                result.ModifiedByUserDisplayName = tblPanel.ModifiedByNavigation.DisplayName;
            }

            return result;
        }

        /// <summary>
        /// Copies the dashboard.
        /// </summary>
        /// <param name="destinationProjectId">The destination project identifier.</param>
        /// <param name="destinationTenantId">The destination tenant identifier.</param>
        /// <param name="sourceProjectId">The source project identifier.</param>
        /// <param name="sourceDashboardId">The source dashboard identifier.</param>
        /// <param name="sourceTenantId">The source tenant identifier.</param>
        /// <param name="mapList">The map list.</param>
        /// <param name="userId">The user identifier.</param>
        /// <param name="trackedProgress">The tracked progress.</param>
        /// <returns></returns>
        public Guid CopyDashboard(Guid destinationProjectId, Guid destinationTenantId, Guid sourceProjectId, Guid sourceDashboardId, Guid sourceTenantId, IEnumerable<InvestigationDatasetMap> mapList, Guid userId, Dictionary<CopyEvent, IProgress<int>> trackedProgress = null)
        {
            // One log block covers the whole copy; it gets a success outcome only when a dashboard
            // id is returned, an error outcome for any exception, and neither when the source id
            // finds no row.
            var logBlock = ActionLog.StartLogAction("Copy", "DashboardIO.CopyDashboard", "Dashboard");
            try
            {
                // The source is found by id alone, while the sibling list comes from the
                // destination project, so the copy is named and ordered among the destination's
                // non-notebook dashboards.
                var sourceDashboard = db.Dashboards.Find(sourceDashboardId);
                var allDashboards = db.Dashboards.GetAllNonNotebookDashboards(destinationProjectId);
                if (sourceDashboard != null)
                {
                    var newDashboardName = sourceDashboard.Name;
                    decimal newDashboardOrder = 0;
                    if (allDashboards != null)
                    {
                        // When the existing order values need resetting, every destination
                        // dashboard gets a fresh value from CreateListItems in its enumeration
                        // order and is updated, before the new order is computed from those
                        // values.
                        if (SuperListOrdering.ShouldListBeReset(allDashboards.Select(d => d.DashboardOrder)))
                        {
                            var newOrders = SuperListOrdering.CreateListItems(allDashboards.Count());
                            for (int i = 0; i < newOrders.Count(); i++)
                            {
                                allDashboards.ElementAt(i).DashboardOrder = newOrders[i];
                                db.Dashboards.Update(allDashboards.ElementAt(i));
                            }
                        }
                        // The copy is placed after the last existing dashboard, and
                        // CopiedNameGenerator picks a name from the source name and the existing
                        // names; when the list is null the copy keeps the source name and order 0.
                        newDashboardOrder = SuperListOrdering.AddLast(allDashboards.Select(d => d.DashboardOrder));
                        var existingNames = allDashboards.Select(d => d.Name);
                        newDashboardName = CopiedNameGenerator.Generate(sourceDashboard.Name, existingNames);
                    }

                    IProgress<int> progressEvent = null;
                    // Progress sinks are optional and looked up per event type; a missing key just
                    // means that stage reports nothing.
                    if ((trackedProgress != null) && (trackedProgress.ContainsKey(CopyEvent.Dashboard)))
                    {
                        progressEvent = trackedProgress[CopyEvent.Dashboard];
                    }

                    // Guid.Empty asks the inner CopyDashboard to generate a new id; it returns
                    // null on failure, which skips the panel copy and makes this method return
                    // Guid.Empty.
                    var copyDashboard = CopyDashboard(sourceDashboard, destinationProjectId, Guid.Empty, userId, newDashboardOrder, newDashboardName, progressEvent);
                    var dashboardPanelIO = new DashboardPanelIO(db);
                    // Collects old-to-new block ids reported by each investigation copy; the first
                    // mapping seen for a block id is kept and later ones are ignored, and a null
                    // mapping adds nothing.
                    Dictionary<Guid, Guid> blockPanelMapping = new Dictionary<Guid, Guid>();
                    Action<Dictionary<Guid, Guid>> blockMappingHandler = (mapping) =>
                    {
                        if (mapping != null)
                            foreach (var map in mapping)
                            {
                                
                                if (!blockPanelMapping.ContainsKey(map.Key))
                                {
                                    blockPanelMapping.Add(map.Key, map.Value);
                                }
                            }
                    };

                    if (copyDashboard != null)
                    {
                        IProgress<int> progressDashboardEvent = null;
                        if ((trackedProgress != null) && (trackedProgress.ContainsKey(CopyEvent.DashboardPanel)))
                        {
                            progressDashboardEvent = trackedProgress[CopyEvent.DashboardPanel];
                        }
                        // Investigations are copied only when a map list is given and the tenants
                        // differ; otherwise the panels keep their source block ids because a null
                        // mapping is passed.
                        if (mapList != null && sourceTenantId != destinationTenantId)
                        {
                            var investigationIO = new InvestigationIO(this.ProjectId, db);

                            // Per-stage progress for the investigation copies is rescaled across
                            // mapList.Count() investigations; an empty list or no trackedProgress
                            // gives null, and a trackedProgress lacking any of the five stages
                            // makes CreateOverrideProgress throw, which lands in the catch below
                            // and returns Guid.Empty.
                            var progressHandler = InitializeProgressTracking(trackedProgress, mapList.Count());

                            foreach (var map in mapList)
                            {
                                // Each investigation copy feeds its block mapping into
                                // blockMappingHandler, so blockPanelMapping is complete only after
                                // this loop, which is why the panels are copied after it.
                                investigationIO.CopyInvestigation(destinationTenantId, map.DatasetId, destinationProjectId, sourceProjectId, map.InvestigationId, userId, blockMappingHandler, progressHandler);
                            }

                            var newPanels = dashboardPanelIO.CopyDashboardPanel(sourceDashboardId, copyDashboard.DashboardId, destinationProjectId, userId, blockPanelMapping, progressDashboardEvent);
                            // FillPanels replaces the copy's panel collection with the new rows,
                            // so the returned entity carries the panels that were just added.
                            FillPanels(copyDashboard, newPanels);
                        }
                        else
                        {
                            var newPanels = dashboardPanelIO.CopyDashboardPanel(sourceDashboardId, copyDashboard.DashboardId, destinationProjectId, userId, null, progressDashboardEvent);
                            FillPanels(copyDashboard, newPanels);
                        }
                        ActionLog.OutcomeSuccess(logBlock);

                        return copyDashboard.DashboardId;
                    }
                }
            }
            catch (Exception ex)
            {
                ActionLog.OutcomeError(logBlock, ex);
            }
            // Reached when the source is missing, when the inner copy returns null, or after a
            // logged exception; callers see Guid.Empty as failure.
            return Guid.Empty;
        }

        /// <summary>
        /// Clears first so any panels on the entity are replaced, not merged, by the given
        /// collection.
        /// </summary>
        private static void FillPanels(TblDashboard copiedDashboard, ICollection<TblDashboardPanel> newPanels)
        {
            copiedDashboard.TblDashboardPanels.Clear();

            foreach (var p in newPanels)
            {
                copiedDashboard.TblDashboardPanels.Add(p);
            }
        }

        /// <summary>
        /// Copies a notebook dashboard row only; no panels are copied here. The copy keeps the
        /// source order and is named after its own id, so a destination id of Guid.Empty is
        /// replaced by a new Guid whose string form also becomes the name.
        /// </summary>
        internal TblDashboard CopyNotebookDashboard(Guid destinationProjectId, Guid sourceDashboardId, Guid destinationDashboardId, Guid userId, Dictionary<CopyEvent, IProgress<int>> trackedProgress = null)
        {
            var logBlock = ActionLog.StartLogAction("Copy", "DashboardIO.CopyDashboard", "Dashboard");
            try
            {
                IProgress<int> progressNotebookDashboardEvent = null;
                if ((trackedProgress != null) && (trackedProgress.ContainsKey(CopyEvent.NotebookDashboard)))
                {
                    progressNotebookDashboardEvent = trackedProgress[CopyEvent.NotebookDashboard];
                }
                var sourceDashboard = db.Dashboards.Find(sourceDashboardId);
                // The id is generated here, not left to the inner CopyDashboard, because the same
                // id is also needed as the name.
                if (destinationDashboardId == Guid.Empty)
                {
                    var nid = Guid.NewGuid();
                    destinationDashboardId = nid;
                }
                if (sourceDashboard != null)
                {
                    // Success is logged before the inner copy runs; that call opens its own log
                    // block and returns null on its own failure.
                    ActionLog.OutcomeSuccess(logBlock);
                    return CopyDashboard(sourceDashboard, destinationProjectId, destinationDashboardId, userId, sourceDashboard.DashboardOrder, destinationDashboardId.ToString(), progressNotebookDashboardEvent);
                }
            }
            catch (Exception ex)
            {
                ActionLog.OutcomeError(logBlock, ex);
            }
            return null;
        }

        /// <summary>
        /// Builds the new row as a shallow copy of the source and overrides identity, ownership,
        /// project, order and name; the caller's newOrder and newName are used as given. Progress
        /// goes 0 then 100, and null is returned when the source is null or anything throws.
        /// </summary>
        internal TblDashboard CopyDashboard(TblDashboard sourceDashboard, Guid destinationProjectId, Guid destinationDashboardId, Guid userId, decimal newOrder, string newName, IProgress<int> progressEvent = null)
        {
            var logBlock = ActionLog.StartLogAction("Copy", "DashboardIO.CopyDashboard", "Dashboard");
            try
            {
                if (progressEvent != null)
                {
                    progressEvent.Report(0);
                }

                if (destinationDashboardId == Guid.Empty)
                {
                    var nid = Guid.NewGuid();
                    destinationDashboardId = nid;
                }

                if (sourceDashboard != null)
                {
                    // Audit fields are reset so the copy counts as new: CreatedBy is the copying
                    // user, and DateModified and ModifiedBy are cleared.
                    var copyDashboard = CopyHelper.ShallowCopy<TblDashboard>(sourceDashboard);
                    copyDashboard.Name = newName;
                    copyDashboard.DashboardId = destinationDashboardId;
                    copyDashboard.CreatedBy = userId;
                    copyDashboard.DateModified = null;
                    copyDashboard.ModifiedBy = null;
                    copyDashboard.ProjectId = destinationProjectId;
                    copyDashboard.DashboardOrder = newOrder;
                    copyDashboard.ModifiedByNavigation = null; // we have to clear this or we get doube save errors.
                    // The copy is added with no panels; panels are copied separately by
                    // DashboardPanelIO and attached with FillPanels.
                    copyDashboard.TblDashboardPanels.Clear();
                    db.Dashboards.Add(copyDashboard);

                    if (progressEvent != null)
                    {
                        progressEvent.Report(100);
                    }

                    ActionLog.OutcomeSuccess(logBlock);
                    return copyDashboard;
                }
            }
            catch (Exception ex)
            {
                ActionLog.OutcomeError(logBlock, ex);
            }
            return null;
        }

        #region Support functions

        /// <summary>
        /// Wraps each of the five investigation-related progress sinks so that all investigations
        /// share one 0 to 100 range; returns null when nothing is tracked or there are no
        /// investigations, leaving the investigation copies without progress.
        /// </summary>
        private Dictionary<CopyEvent, IProgress<int>> InitializeProgressTracking(Dictionary<CopyEvent, IProgress<int>> trackedProgress, int investigationCount)
        {
            if (trackedProgress != null && investigationCount > 0)
            {
                return new Dictionary<CopyEvent, IProgress<int>>()
                    {
                        { CopyEvent.Investigation, CreateOverrideProgress(CopyEvent.Investigation, trackedProgress, investigationCount) },
                        { CopyEvent.Notebook, CreateOverrideProgress(CopyEvent.Notebook, trackedProgress, investigationCount) },
                        { CopyEvent.NotebookDashboard, CreateOverrideProgress(CopyEvent.NotebookDashboard, trackedProgress, investigationCount) },
                        { CopyEvent.NotebookDashboardPanel, CreateOverrideProgress(CopyEvent.NotebookDashboardPanel, trackedProgress, investigationCount) },
                        { CopyEvent.Block, CreateOverrideProgress(CopyEvent.Block, trackedProgress, investigationCount) },
                };
            }

            return null;
        }

        /// <summary>
        /// Returns a Progress&lt;int&gt; whose handler rescales reports by investigationCount. A
        /// report of 100 adds its share to a running total; any other value is shown on top of that
        /// total. With 4 investigations, the first 100 moves the total to 25, and a following 50
        /// shows 25 + ceil(12.5) = 38. With 3 investigations each share is ceil(33.3) = 34, so the
        /// third completion reaches 102 and is capped at 100.
        /// </summary>
        private IProgress<int> CreateOverrideProgress(CopyEvent copyEvent, Dictionary<CopyEvent, IProgress<int>> trackedProgress, int investigationCount)
        {
            if (trackedProgress.TryGetValue(copyEvent, out IProgress<int> progressEvent))
            {
                // Progress<int> raises ProgressChanged through the synchronization context
                // captured here, or the thread pool when there is none, so forwarded reports can
                // arrive after the copy call that produced them.
                Progress<int> progressObject = new Progress<int>();
                // currentProgress is captured by the handler and accumulates across all reports
                // for this one event type.
                var currentProgress = 0;
                progressObject.ProgressChanged += (sender, progress) =>
                {
                    var totalProgress = 0;
                    if (progress == 100)
                    {
                        currentProgress += (int)Math.Ceiling(progress / ((double)investigationCount));
                        totalProgress = currentProgress;
                    }
                    else
                    {
                        totalProgress = currentProgress + (int)Math.Ceiling(progress / ((double)investigationCount));
                    }
                    progressEvent?.Report(totalProgress > 100 ? 100 : totalProgress);
                };
                return progressObject;
            }
            else
            {
                // Every stage listed in InitializeProgressTracking must have a sink in
                // trackedProgress, or this throws.
                throw new ArgumentException($"Progress event for {copyEvent} is not found in trackedProgress");
            }
        }
        #endregion

        /// <summary>
        /// Copies the dashboard.
        /// </summary>
        /// <param name="sourceDashboardId">The source dashboard identifier.</param>
        /// <param name="datasetMap">The dataset map.</param>
        /// <param name="createdBy">The created by.</param>
        /// <param name="guidMapList">The guid map list.</param>
        /// <returns>Guid.</returns>
        /// <exception cref="System.ArgumentNullException">copyDashboard</exception>
        public Guid CopyDashboard(Guid sourceDashboardId, Dictionary<Guid, Guid> datasetMap, Guid? createdBy, GuidMapList guidMapList)
        {
            // Delegates the whole copy to the repository, passing datasetMap and guidMapList
            // through and using this instance's ProjectId; a null result is turned into an
            // ArgumentNullException.
            var copyDashboard = db.Dashboards.CopyDashboard(sourceDashboardId, datasetMap, createdBy, ProjectId, guidMapList);
            if (copyDashboard == null)
            {
                throw new ArgumentNullException(nameof(copyDashboard));
            }
            return copyDashboard.DashboardId;
        }
    }
}
