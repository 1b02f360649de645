/*
 * Moves investigations between their database rows and the in-memory engine model, and creates,
 * copies and repairs them. Saving writes the investigation row first, then the main notebook, then
 * every other notebook with its dashboard and panels. Loading works the other way: the row becomes
 * a ValdetorInvestigation, the "~~MAIN~~" notebook is attached to its start block, and the other
 * notebooks are attached to its output block. Copy methods duplicate rows, group links, notebooks
 * and blocks into another project or tenant, log each run through ActionLog and can scale progress
 * reports. The base-knowledge methods build investigations from notebook templates, using the
 * investigation id as the id of the main notebook and of its output block.
 */
using valdetor.Actions;
using valdetor.Api.Dto;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Factory;
using valdetor.Engine.ConfigurationLanguage;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.SolutionIO.Helpers;
using valdetor.SolutionIO.MCL;
using valdetor.SolutionIO.Enums;
using valdetor.SuperLogging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.SolutionIO
{
    /// <summary>
    /// Each instance carries a project id and a database handle, and every helper it creates
    /// (NotebookIO, DashboardIO, BlockIO) is given that same database.
    /// </summary>
    public class InvestigationIO
    {
        /// <summary>
        /// Copy methods use this service to open a logged action and to mark it as succeeded or
        /// failed.
        /// </summary>
        public ActionLogScopedService ActionLog { get; set; }

        /// <summary>
        /// Passed on to every NotebookIO used while loading, so callers can turn off dashboard
        /// panel loading for the whole investigation before calling LoadInvestigation.
        /// </summary>
        public bool LoadDashboardPanels { get; set; } = true;

        /// <summary>
        /// Nothing is loaded here; the database and project id are only stored for later calls.
        /// </summary>
        public InvestigationIO(Guid projectId, ValdetorDatabase database)
        {
            Database = database;
            ProjectId = projectId;
            // The property has no initializer, so this check is always true and the constructor
            // always creates a default service. An object initializer at the call site runs after
            // the constructor and can replace it.
            if (ActionLog == null)
            {
                ActionLog = new valdetor.Actions.ActionLogScopedService();
            }
        }

        /// <summary>
        /// Lookups in SaveInvestigation, CreateNotebookFromTemplate and
        /// AddBaseKnowledgeNotebooksToDatabase use this value, and so does every NotebookIO built
        /// here. Methods that also take a projectId parameter do not use that parameter for these
        /// lookups.
        /// </summary>
        public Guid ProjectId { get; set; }

        /// <summary>
        /// Shared by all repository calls in this class and handed to every IO helper it creates.
        /// </summary>
        public ValdetorDatabase Database { get; set; }

        /// <summary>
        /// This will create or update the Investigation and save its notebooks
        /// </summary>
        public ValdetorInvestigation SaveInvestigation(Guid projectId, ValdetorInvestigation valdetorInvestigation, Guid? investigationFolderId = null)
        {
            // The row is looked up with the instance's ProjectId and the DTO's id. A row that is
            // found sends the call down the update path; a missing row means an insert.
            var tblInvestigation = Database.Investigations.Find(ProjectId, valdetorInvestigation.InvestigationId);
            if (tblInvestigation != null)
            {
                UpdateInvestigation(tblInvestigation, valdetorInvestigation);
                // The update path hands back the same object it was given, filled in with any
                // modification details that UpdateInvestigation copied onto it.
                return valdetorInvestigation;
            }

            // Name uniqueness is checked only for new investigations, and against the projectId
            // parameter. Renaming an existing investigation goes through UpdateInvestigation and
            // skips this check.
            if (Database.Investigations.NameExists(projectId, valdetorInvestigation.Name))
            {
                throw new ArgumentException("Investigation name: \"" + valdetorInvestigation.Name + "\" already exists");
            }

            // DateCreated and the modified fields are not set here, so whatever the repository
            // stores for them is what the caller gets back.
            var newTblInvestigation = new TblInvestigation
            {
                DatasetId = valdetorInvestigation.DatasetId,
                ProjectId = projectId,
                InvestigationId = valdetorInvestigation.InvestigationId,
                InvestigationName = valdetorInvestigation.Name,
                InvestigationOrder = valdetorInvestigation.InvestigationOrder,
                InvestigationDescription = valdetorInvestigation.Description,
                CreatedBy = valdetorInvestigation.CreatedByUserId,
                IsUsedForOperationCenter = valdetorInvestigation.IsUsedForOperationCenter,
                IsBaseKnowledge = valdetorInvestigation.IsBaseKnowledge,
            };

            // The folder is set only when a value is passed; otherwise the row keeps the default
            // of its property.
            if (investigationFolderId.HasValue)
            {
                newTblInvestigation.InvestigationFolderId = investigationFolderId.Value;
            }

            // The entity that the repository returns is the source for the id and creation date
            // copied back below.
            var repoInvestigation = Database.Investigations.Add(newTblInvestigation);

            // These values are written back onto the caller's object, so the caller sees the
            // stored id and creation date without loading the row again.
            valdetorInvestigation.InvestigationId = repoInvestigation.InvestigationId;
            valdetorInvestigation.DateCreated = repoInvestigation.DateCreated;

            // The display name is copied only when the navigation is loaded and its name is not
            // empty; otherwise the DTO keeps its current value.
            if (repoInvestigation.CreatedByNavigation != null)
            {
                if (!string.IsNullOrEmpty(repoInvestigation.CreatedByNavigation.DisplayName))
                {
                    valdetorInvestigation.CreatedByUserDisplayName = repoInvestigation.CreatedByNavigation.DisplayName;
                }
            }

            var notebookIO = new NotebookIO(ProjectId, Database);

            // For a new investigation this check runs after the row has already been added above.
            ArgumentNullException.ThrowIfNull(valdetorInvestigation.MainNotebook, "Main notebook is null");

            // The main notebook is saved before the other notebooks, on both the insert path and
            // the update path.
            notebookIO.SaveNotebook(repoInvestigation, valdetorInvestigation.MainNotebook);

            // Each notebook in NotebookList and its dashboard are saved against the same stored
            // row.
            SaveNotebooks(valdetorInvestigation, repoInvestigation);

            return valdetorInvestigation;
        }


        /// <summary>
        /// Loads the investigation by id without a SuperLog and serializes it to MCL text with
        /// MclWriter.
        /// </summary>
        private string SaveInvestigationToMcl(Guid projectId, Guid investigationId)
        {
            var investigation = LoadInvestigation(projectId, investigationId, null);
            var mclResult = MclWriter.SaveInvestigation(investigation);
            return mclResult;
        }


        /// <summary>
        /// Same as the id overload, but starts from a row that is already loaded, so no repository
        /// load is needed.
        /// </summary>
        private string SaveInvestigationToMcl(Guid projectId, TblInvestigation tblInvestigation)
        {
            var investigation = LoadInvestigation(projectId, tblInvestigation, null);
            var mclResult = MclWriter.SaveInvestigation(investigation);
            return mclResult;
        }

        /// <summary>
        /// Saves each notebook in NotebookList and, where it has one, its dashboard and the
        /// dashboard's panels. The main notebook is not part of this loop; callers save it first.
        /// </summary>
        private void SaveNotebooks(ValdetorInvestigation valdetorInvestigation, TblInvestigation tblInvestigation)
        {
            var notebookIO = new NotebookIO(ProjectId, Database);

            var dashboardIO = new DashboardIO(ProjectId, Database);
            var dashboardPanelIO = new DashboardPanelIO(Database);

            // The notebooks are saved in list order. An empty list writes nothing.
            foreach (var Notebook in valdetorInvestigation.NotebookList)
            {
                notebookIO.SaveNotebook(tblInvestigation, Notebook);
                // The dashboard and its panels are saved only when a notebook has one attached.
                // The dashboard is saved before its panels.
                if (Notebook.NotebookDashboard != null)
                {
                    // The user id is taken from Database.Permissions when it is present. If
                    // Database or Permissions is null, null is passed.
                    dashboardIO.SaveDashboard(ProjectId, Notebook.NotebookDashboard, Database?.Permissions?.ValdetorUserId);
                    dashboardPanelIO.SaveDashboardPanels(Notebook.NotebookDashboard);
                }
            }
        }

        /// <summary>
        /// Returns true as soon as any of six fields differs: dataset, description, name, order,
        /// operation-center flag or base-knowledge flag. The folder id is not compared. A field
        /// added to UpdateTblInvestigation has to be added here too, or a change to it alone will
        /// not be saved.
        /// </summary>
        private static bool HasChanged(TblInvestigation tblInvestigation, ValdetorInvestigation investigation)
        {
            if (tblInvestigation.DatasetId != investigation.DatasetId)
            {
                return true;
            }
            if (tblInvestigation.InvestigationDescription != investigation.Description)
            {
                return true;
            }
            if (tblInvestigation.InvestigationName != investigation.Name)
            {
                return true;
            }
            if (tblInvestigation.InvestigationOrder != investigation.InvestigationOrder)
            {
                return true;
            }
            if (tblInvestigation.IsUsedForOperationCenter != investigation.IsUsedForOperationCenter)
            {
                return true;
            }

            if (tblInvestigation.IsBaseKnowledge != investigation.IsBaseKnowledge)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes the row only when HasChanged reports a difference, but always saves the main
        /// notebook and the other notebooks afterwards.
        /// </summary>
        private void UpdateInvestigation(TblInvestigation tblInvestigation, ValdetorInvestigation investigation)
        {
            // Checking first avoids calling UpdateTblInvestigation, which stamps DateModified and
            // ModifiedBy even when nothing differs.
            if (HasChanged(tblInvestigation, investigation))
            {
                UpdateTblInvestigation(tblInvestigation, investigation);

                // The row is updated before DateModified is read back, so the DTO gets the
                // timestamp that was just written.
                Database.Investigations.Update(tblInvestigation);
                investigation.DateModified = tblInvestigation.DateModified;
                if (tblInvestigation.ModifiedByNavigation != null)
                {
                    if (!string.IsNullOrEmpty(tblInvestigation.ModifiedByNavigation.DisplayName))
                    {
                        investigation.ModifiedByUserDisplayName = tblInvestigation.ModifiedByNavigation.DisplayName;
                    }
                    // ModifiedByUserId is copied back only when the modifier navigation is loaded.
                    investigation.ModifiedByUserId = tblInvestigation.ModifiedBy;
                }
            }

            // Notebooks are saved even when the investigation row itself did not change.
            var notebookIO = new NotebookIO(ProjectId, Database);
            ArgumentNullException.ThrowIfNull(investigation.MainNotebook, "Main notebook is null");

            notebookIO.SaveNotebook(tblInvestigation, investigation.MainNotebook);

            SaveNotebooks(investigation, tblInvestigation);
        }

        /// <summary>
        /// Copies each differing field from the DTO to the row and records one text entry per
        /// change in the result. For example, a rename from "A" to "B" adds "InvestigationName: A
        /// to B". It does not write to the database; the caller has to persist the row.
        /// </summary>
        public static WhatHasChangedResult UpdateTblInvestigation(TblInvestigation tblInvestigation, ValdetorInvestigation investigation)
        {
            var result = new WhatHasChangedResult();

            if (tblInvestigation.DatasetId != investigation.DatasetId)
            {
                result.Changes.Add($"BlockOperatorName: {tblInvestigation.DatasetId} to {investigation.DatasetId}");
                tblInvestigation.DatasetId = investigation.DatasetId;
            }
            if (tblInvestigation.InvestigationDescription != investigation.Description)
            {
                result.Changes.Add("InvestigationDescription: " + tblInvestigation.InvestigationDescription + " to " + investigation.Description);
                tblInvestigation.InvestigationDescription = investigation.Description;
            }
            if (tblInvestigation.InvestigationName != investigation.Name)
            {
                result.Changes.Add("InvestigationName: " + tblInvestigation.InvestigationName + " to " + investigation.Name);
                tblInvestigation.InvestigationName = investigation.Name;
            }
            if (tblInvestigation.InvestigationOrder != investigation.InvestigationOrder)
            {
                result.Changes.Add($"InvestigationOrder: {tblInvestigation.InvestigationOrder} to {investigation.InvestigationOrder}");
                tblInvestigation.InvestigationOrder = investigation.InvestigationOrder;
            }
            if (tblInvestigation.IsUsedForOperationCenter != investigation.IsUsedForOperationCenter)
            {
                result.Changes.Add($"IsUsedForOperationCenter: {tblInvestigation.IsUsedForOperationCenter} to {investigation.IsUsedForOperationCenter}");
                tblInvestigation.IsUsedForOperationCenter = investigation.IsUsedForOperationCenter;
            }

            if (tblInvestigation.IsBaseKnowledge != investigation.IsBaseKnowledge)
            {
                result.Changes.Add($"IsBaseKnowledge: {tblInvestigation.IsBaseKnowledge} to {investigation.IsBaseKnowledge}");
                tblInvestigation.IsBaseKnowledge = investigation.IsBaseKnowledge;
            }

            // The timestamp and modifier are set even when no field changed, which is why
            // UpdateInvestigation checks HasChanged first.
            tblInvestigation.DateModified = DateTime.UtcNow;
            tblInvestigation.ModifiedBy = investigation.ModifiedByUserId;

            return result;
        }

        /// <summary>
        /// Builds a ValdetorInvestigation from a loaded row: the scalar fields first, then the user
        /// details, then the main notebook, then the other notebooks. The projectId parameter is
        /// not used here; notebook loading uses the instance's ProjectId.
        /// </summary>
        public ValdetorInvestigation LoadInvestigation(Guid projectId, TblInvestigation tblInvestigation, SuperLog superLog)
        {
            // Sort orders are fixed before any notebook is read, so LoadOtherNotebooks sees the
            // corrected NotebookOrder values.
            Database.Investigations.FixSortOrder(tblInvestigation, false);
            // The name is passed to the constructor and also assigned in the initializer. The
            // SuperLog goes to the investigation and may be null.
            var investigation = new ValdetorInvestigation(tblInvestigation.InvestigationName, superLog)
            {
                Name = tblInvestigation.InvestigationName,
                Description = tblInvestigation.InvestigationDescription,
                InvestigationId = tblInvestigation.InvestigationId,
                DatasetId = tblInvestigation.DatasetId,
                InvestigationOrder = tblInvestigation.InvestigationOrder,
                DateCreated = tblInvestigation.DateCreated,
                IsUsedForOperationCenter = tblInvestigation.IsUsedForOperationCenter,
                IsBaseKnowledge = tblInvestigation.IsBaseKnowledge,
                InvestigationFolderId = tblInvestigation.InvestigationFolderId,
            };

            // Creator details are filled only when the navigation is loaded. When it is not,
            // CreatedByUserId stays at its default.
            if (tblInvestigation.CreatedByNavigation != null)
            {
                investigation.CreatedByUserDisplayName = tblInvestigation.CreatedByNavigation?.DisplayName;
                investigation.CreatedByUserId = tblInvestigation.CreatedByNavigation?.UserId;
            }

            // Without a loaded modifier navigation, DateModified is left unset even if the row has
            // a value.
            if (tblInvestigation.ModifiedByNavigation != null)
            {
                // DateModified is taken from the investigation row.
                investigation.DateModified = tblInvestigation.DateModified;
                investigation.ModifiedByUserDisplayName = tblInvestigation.ModifiedByNavigation?.DisplayName;
                investigation.ModifiedByUserId = tblInvestigation.ModifiedByNavigation?.UserId;
            }


            // Main-notebook detection here compares the name "~~MAIN~~" exactly, including case.
            var tblMainNotebook = FindMainNotebook(tblInvestigation);

            var notebookIO = new NotebookIO(ProjectId, Database);
            // The panel flag has to be set before LoadNotebook is called, because the helper reads
            // it while loading.
            notebookIO.LoadDashboardPanels = LoadDashboardPanels;

            // A missing main notebook does not stop the load. An empty one is built in memory only
            // and a warning is logged; nothing is written to the database.
            if (tblMainNotebook == null)
            {
                // The fallback notebook uses the investigation id as its NotebookId, the same id
                // that CreateBaseKnowledgeInvestigation and the repair method give to main
                // notebooks.
                investigation.MainNotebook = new ValdetorNotebook("~~MAIN~~", investigation.StartBlock) { NotebookId = tblInvestigation.InvestigationId };
                Log.Warning($"Investigation '{tblInvestigation.InvestigationName}' ({tblInvestigation.InvestigationId}) had no main notebook - created empty one in memory");
            }
            else
            {
                // The main notebook is attached to the investigation's StartBlock. The other
                // notebooks below are attached to its OutputBlock instead.
                investigation.MainNotebook = notebookIO.LoadNotebook(tblMainNotebook, investigation.StartBlock, investigation);
            }

            // Notebooks that fail to load are recorded in investigation.LoadErrors instead of
            // ending the load.
            LoadOtherNotebooks(tblInvestigation, investigation.OutputBlock, investigation);

            return investigation;
        }

        /// <summary>
        /// Loads the row by project and investigation id and throws ArgumentNullException when no
        /// row is found. Otherwise it uses the row overload.
        /// </summary>
        public ValdetorInvestigation LoadInvestigation(Guid projectId, Guid investigationId, SuperLog superLog = null)
        {
            var tblInvestigation = Database.Investigations.Load(projectId, investigationId);

            ArgumentNullException.ThrowIfNull(tblInvestigation, $"Couldn't load Investigation: {investigationId}");

            return LoadInvestigation(projectId, tblInvestigation, superLog);
        }

        /// <summary>
        /// Returns the investigations linked to a dashboard, each loaded with the SuperLog of its
        /// dataset. datasetLogs must not be null, because it is read for every row.
        /// </summary>
        public IEnumerable<ValdetorInvestigation> LoadInvestigationsByDashboard(Guid projectId, Guid dashboardId, Dictionary<Guid, SuperLog> datasetLogs)
        {
            var tblInvestigationList = Database.Investigations.FindByDashboardId(dashboardId);

            // A null result from the repository gives an empty sequence; a non-null result gives a
            // concrete list.
            if (tblInvestigationList != null)
            {
                var list = new List<ValdetorInvestigation>();
                foreach (var tlbInvestigation in tblInvestigationList)
                {
                    // Rows whose dataset has no entry in datasetLogs are skipped completely, so
                    // the keys passed in decide which investigations come back.
                    if (datasetLogs.ContainsKey(tlbInvestigation.DatasetId))
                    {

                        var log = datasetLogs[tlbInvestigation.DatasetId];

                        // Rows with the same InvestigationId are loaded once. For example, two
                        // rows for investigation X yield one entry, taken from the first row. Each
                        // check scans the list, so the cost grows with the square of the row
                        // count.
                        if (!list.Any(p => p.InvestigationId == tlbInvestigation.InvestigationId))
                        {
                            var investigation = LoadInvestigation(projectId, tlbInvestigation, log);
                            if (investigation != null)
                            {
                                list.Add(investigation);
                            }
                        }
                    }
                }
                return list;
            }

            return Enumerable.Empty<ValdetorInvestigation>();
        }

        /// <summary>
        /// Loads every notebook except the main one, in NotebookOrder order. A notebook that fails
        /// is logged and added to the investigation's LoadErrors, and loading moves on to the next
        /// one.
        /// </summary>
        private List<ValdetorNotebook> LoadOtherNotebooks(TblInvestigation tblInvestigation, BaseBlock InvestigationOutputBlock, ValdetorInvestigation valdetorInvestigation)
        {
            var list = new List<ValdetorNotebook>();
            var notebookIO = new NotebookIO(ProjectId, Database);
            notebookIO.LoadDashboardPanels = LoadDashboardPanels;

            // OrderBy is lazy, so the notebooks are sorted when the foreach below enumerates them.
            var tblNotebooks = tblInvestigation.TblNotebooks.OrderBy(x => x.NotebookOrder);

            if (tblNotebooks == null)
            {
                return list;
            }

            foreach (var tblNotebook in tblNotebooks)
            {
                // Only the exact name "~~MAIN~~" is skipped. The copy methods compare this name
                // without regard to case, so a differently cased main notebook would be loaded
                // here as an ordinary notebook.
                if (tblNotebook.Name != "~~MAIN~~")
                {
                    try
                    {
                        // Each notebook is attached to the investigation's output block and given
                        // the investigation itself.
                        var notebook = notebookIO.LoadNotebook(tblNotebook, InvestigationOutputBlock, valdetorInvestigation);
                        // A null result is turned into an exception so it goes through the same
                        // catch, logging and LoadErrors path as a real failure.
                        ArgumentNullException.ThrowIfNull(notebook, "Couldn't load notebook: " + tblNotebook.Name + " from investigation: " + tblInvestigation.InvestigationName);
                        list.Add(notebook);
                    }
                    catch (Exception ex)
                    {
                        // Logs the failure, then records it on the investigation so callers can
                        // see which notebook is missing.
                        Log.Error(ex, "Couldn't load notebook: " + tblNotebook.Name + " from investigation: " + tblInvestigation.InvestigationName);
                        AddNotebookLoadErrorSafely(valdetorInvestigation, tblNotebook, ex, "LoadOtherNotebooks: Couldn't load notebook");
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Safely adds notebook load error to investigation load errors.
        /// Does not throw exceptions to avoid disrupting the load process.
        /// </summary>
        public static void AddNotebookLoadErrorSafely(ValdetorInvestigation valdetorInvestigation, TblNotebook tblNotebook, Exception ex, string errorMessage)
        {
            // Catches any exception raised while building or adding the error, so recording a load
            // failure can never end the load. If valdetorInvestigation is null, nothing is
            // recorded.
            try
            {
                if (valdetorInvestigation != null)
                {
                    var error = new ValdetorInvestigationLoadError
                    {
                        EntityType = EntityTypeEnum.Notebook
                    };

                    if (valdetorInvestigation != null)
                    {
                        error.Investigation = valdetorInvestigation;
                        error.InvestigationName = valdetorInvestigation.Name;
                        error.InvestigationId = valdetorInvestigation.InvestigationId;
                        error.Ex = ex;
                        error.ErrorMessage = errorMessage;
                        // The error is added before the notebook name and id are set. The list
                        // holds the same object, so those fields still show up on the stored
                        // entry.
                        valdetorInvestigation.LoadErrors.Add(error);
                    }

                    // Notebook context
                    if (tblNotebook != null)
                    {
                        // When no notebook row is given, the error has no notebook name or id,
                        // only the investigation details.
                        error.NotebookName = tblNotebook.Name;
                        error.NotebookId = tblNotebook.NotebookId;
                    }
                }
            }
            catch
            {
                // Silently ignore errors in error logging to prevent disruption of load operation
            }
        }

        /// <summary>
        /// Returns the first notebook named exactly "~~MAIN~~" (case-sensitive), or null when there
        /// is none.
        /// </summary>
        private TblNotebook FindMainNotebook(TblInvestigation tblInvestigation)
        {
            return tblInvestigation.TblNotebooks.Where(p => p.Name == "~~MAIN~~").FirstOrDefault();
        }

        /// <summary>
        /// Copies one analysis notebook, found by sourceAnalysisId, into a destination
        /// investigation and returns the new notebook's id. Every failure is caught, logged to
        /// ActionLog, passed to OnException when one is given, and turned into Guid.Empty.
        /// Guid.Empty is also returned when a main notebook is missing or the copy returns null.
        /// </summary>
        public Guid CopyAnalysis(Guid destinationProjectId, Guid destinationInvestigationId, Guid sourceAnalysisId, Guid userId, Action<Exception> OnException, Dictionary<CopyEvent, IProgress<int>> trackedProgress = null)
        {
            // The action opened here gets a success outcome only when a notebook is created. A
            // caught exception gives it an error outcome.
            var action = ActionLog.StartLogAction("Copy", "InvestigationIO.CopyAnalysis", "Notebook");
            try
            {
                // The destination's sort orders are fixed first, so the AddLast calculation below
                // works on values that have already been fixed.
                Database.Investigations.FixSortOrder(destinationInvestigationId, false);
                // The source investigation is found from the notebook id, not from an
                // investigation id.
                var sourceTblInvestigation = Database.Investigations.FindFromNotebook(sourceAnalysisId);
                var destinationTblInvestigation = Database.Investigations.Load(destinationProjectId, destinationInvestigationId);

                // These throws happen inside the try block, so a missing investigation ends in the
                // catch and the method returns Guid.Empty.
                ArgumentNullException.ThrowIfNull(sourceTblInvestigation, $"Couldn't load Investigation: {sourceAnalysisId}");

                ArgumentNullException.ThrowIfNull(destinationTblInvestigation, $"Couldn't load Investigation: {destinationInvestigationId}");

                // The source main notebook comes from the repository by name. The destination main
                // notebook is searched in memory, without regard to case.
                var sourceAnalysisMainNotebook = Database.Notebooks.Find(sourceTblInvestigation.InvestigationId, "~~MAIN~~");
                var destinationInvestigationMainNotebook = destinationTblInvestigation.TblNotebooks.FirstOrDefault(n => n.Name.Equals("~~MAIN~~", StringComparison.InvariantCultureIgnoreCase));

                var notebookIO = new NotebookIO(destinationProjectId, Database);
                if (sourceAnalysisMainNotebook != null && destinationInvestigationMainNotebook != null && destinationTblInvestigation != null)
                {
                    var destinationNotebooks = destinationTblInvestigation.TblNotebooks;
                    // The notebook copied is the first entry of the source investigation's
                    // notebook collection, not necessarily the notebook whose id was passed in.
                    var sourceAnalysisNotebook = sourceTblInvestigation.TblNotebooks.FirstOrDefault();
                    if (sourceAnalysisNotebook != null)
                    {
                        var newNotebookName = sourceAnalysisNotebook.Name;
                        // If the destination has no notebooks, the copy keeps the source name and
                        // gets order 0.
                        decimal newOrder = 0;

                        if (destinationNotebooks != null && destinationNotebooks.Any())
                        {
                            // The main notebook is left out of the order calculation, so the copy
                            // is placed after the last visible analysis.
                            var existingNotebooksAtDestination = destinationNotebooks.Where(n => !n.Name.Equals("~~MAIN~~", StringComparison.InvariantCultureIgnoreCase)).Select(n => n.NotebookOrder);

                            newOrder = SuperListOrdering.AddLast(existingNotebooksAtDestination);

                            // The new name is checked against every destination notebook name,
                            // including the main one, so the copy does not clash with an existing
                            // name.
                            newNotebookName = CopiedNameGenerator.Generate(sourceAnalysisNotebook.Name, destinationNotebooks.Select(n => n.Name));
                        }

                        // The source and destination main notebook ids are passed so that the
                        // copied notebook can be attached to the destination's main notebook.
                        var newNotebook = notebookIO.CopyNotebook(sourceAnalysisNotebook,
                                                                  sourceAnalysisMainNotebook.NotebookId,
                                                                  destinationInvestigationMainNotebook.NotebookId,
                                                                  destinationProjectId,
                                                                  destinationTblInvestigation.InvestigationId,
                                                                  userId,
                                                                  newNotebookName,
                                                                  newOrder,
                                                                  null,
                                                                  trackedProgress);

                        if (newNotebook != null)
                        {
                            ActionLog.OutcomeSuccess(action);
                            return newNotebook.NotebookId;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ActionLog.OutcomeError(action, ex);
                if (OnException != null)
                {
                    OnException.Invoke(ex);
                }

            }

            return Guid.Empty;
        }

        /// <summary>
        /// Copies an investigation into a destination tenant, dataset and project. It works out the
        /// new order and a name that does not clash, then lets the internal overload do the copy.
        /// It returns the new id, or Guid.Empty when the source is missing, the copy returns null
        /// or an exception is caught.
        /// </summary>
        public Guid CopyInvestigation(
            Guid destinationTenantId,
            Guid destinationDatasetId,
            Guid destinationProjectId,
            Guid sourceProjectId,
            Guid sourceInvestgationId,
            Guid userId,
            Action<Dictionary<Guid, Guid>> mappingAction = null,
            Dictionary<CopyEvent, IProgress<int>> trackedProgress = null)
        {
            var action = ActionLog.StartLogAction("Copy", "InvestigationIO.CopyInvestigation", "Investigation");
            try
            {
                var sourceTblInvestigation = Database.Investigations.Load(sourceProjectId, sourceInvestgationId);
                // Orders and names are worked out across all investigations in the destination
                // tenant, not only those in the destination project.
                var destintationInvestigations = Database.Investigations.GetTenantInvestigations(destinationTenantId);

                if (sourceTblInvestigation != null)
                {
                    var newInvestigationName = sourceTblInvestigation.InvestigationName;
                    decimal investigationOrder = 0;

                    if (destintationInvestigations != null)
                    {
                        var investigationsOrder = destintationInvestigations.Select(n => n.InvestigationOrder).ToList();
                        // When SuperListOrdering decides the existing orders need a reset, fresh
                        // values are made for the same number of items and given to the loaded
                        // entities in list order. This method does not call an update for those
                        // entities.
                        if (SuperListOrdering.ShouldListBeReset(investigationsOrder))
                        {
                            var newOrders = SuperListOrdering.CreateListItems(investigationsOrder.Count());
                            investigationsOrder = new List<decimal>();
                            investigationsOrder.AddRange(newOrders);

                            // The loop pairs the i-th loaded investigation with the i-th new order
                            // value, so both lists must have the same length and order.
                            for (int i = 0; i < destintationInvestigations.Count(); i++)
                            {
                                destintationInvestigations[i].InvestigationOrder = investigationsOrder[i];
                            }
                        }

                        // The new investigation goes after the last existing order. When the
                        // destination list is null, the order stays 0 and the name is not changed.
                        investigationOrder = SuperListOrdering.AddLast(investigationsOrder);

                        var destintationInvestigationsNames = destintationInvestigations.Select(i => i.InvestigationName);
                        newInvestigationName = CopiedNameGenerator.Generate(sourceTblInvestigation.InvestigationName, destintationInvestigationsNames);
                    }

                    // Exceptions from the internal overload are caught there and turn into null,
                    // which leads to Guid.Empty below.
                    var newInvestigation = CopyInvestigation(sourceTblInvestigation,
                                                             destinationDatasetId,
                                                             destinationProjectId,
                                                             destinationTenantId,
                                                             userId,
                                                             newInvestigationName,
                                                             investigationOrder,
                                                             mappingAction,
                                                             trackedProgress);

                    if (newInvestigation != null)
                    {
                        ActionLog.OutcomeSuccess(action);
                        return newInvestigation.InvestigationId;
                    }
                }
            }
            catch (Exception ex)
            {
                ActionLog.OutcomeError(action, ex);
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Writes a shallow copy of the source row with a fresh id, then copies its group links,
        /// its main notebook and its blocks, and then the other notebooks. It returns the new row,
        /// or null when the source is null or an exception is caught. Progress for the
        /// investigation step is reported as 0 and then 100.
        /// </summary>
        internal TblInvestigation CopyInvestigation(TblInvestigation sourceInvestigation,
                                                    Guid destinationDatasetId,
                                                    Guid destinationProjectId,
                                                    Guid destinationTenantId,
                                                    Guid userId,
                                                    string newName,
                                                    decimal newOrder,
                                                    Action<Dictionary<Guid, Guid>> mappingAction = null,
                                                    Dictionary<CopyEvent, IProgress<int>> trackedProgress = null)
        {
            var action = ActionLog.StartLogAction("Copy", "InvestigationIO.CopyInvestigation", "Investigation");
            try
            {
                // Investigation progress is reported only when the caller tracks
                // CopyEvent.Investigation.
                IProgress<int> progressEvent = null;
                if (trackedProgress != null && trackedProgress.ContainsKey(CopyEvent.Investigation))
                {
                    progressEvent = trackedProgress[CopyEvent.Investigation];
                    progressEvent?.Report(0);
                }

                if (sourceInvestigation != null)
                {
                    // Fields not reset below, such as the description, flags and folder, are
                    // carried over from the source by ShallowCopy.
                    var newTblInvestigation = sourceInvestigation.ShallowCopy();
                    newTblInvestigation.CreatedByNavigation = null;
                    newTblInvestigation.ModifiedByNavigation = null;
                    newTblInvestigation.ModifiedBy = null;
                    newTblInvestigation.DateModified = null;
                    newTblInvestigation.DatasetId = destinationDatasetId;
                    newTblInvestigation.InvestigationName = newName;
                    newTblInvestigation.ProjectId = destinationProjectId;
                    newTblInvestigation.CreatedBy = userId;
                    // A fresh id keeps the copy from colliding with the source row. CopiedFromId
                    // keeps a link back to the source.
                    newTblInvestigation.InvestigationId = Guid.NewGuid();
                    newTblInvestigation.InvestigationOrder = newOrder;
                    newTblInvestigation.CopiedFromId = sourceInvestigation.InvestigationId;

                    Database.Investigations.Add(newTblInvestigation);

                    // Group links are copied by group name. A group with the same name in the
                    // destination tenant, matched without regard to case, is reused; otherwise a
                    // new group is created there, owned by the copying user.
                    var entityGroups = Database.EntityGroups.GetAllGroupsByEntityId(sourceInvestigation.InvestigationId);
                    if (entityGroups != null && entityGroups.Any())
                    {
                        var groupIds = entityGroups.Select(x => x.GroupId);
                        var groups = Database.Groups.GetGroups(groupIds);
                        if (groups != null && groups.Any())
                        {
                            var destinationTenantGroups = Database.Groups.GetAllGroups(destinationTenantId);
                            foreach (var group in groups)
                            {
                                // Only the first destination group with a matching name is used,
                                // even if several match.
                                var targetGroup = destinationTenantGroups.FirstOrDefault(x => x.Name.Equals(group.Name, StringComparison.OrdinalIgnoreCase));
                                if (targetGroup != null)
                                {
                                    Database.EntityGroups.Add(targetGroup.GroupId, newTblInvestigation.InvestigationId, (int)EntityTypeEnum.Investigation);
                                }
                                else
                                {
                                    var newGroup = Database.Groups.AddGroup(destinationTenantId, group.Name, group.Description, false, newTblInvestigation.CreatedBy, group.ValdetorOnly);
                                    Database.EntityGroups.Add(newGroup.GroupId, newTblInvestigation.InvestigationId, (int)EntityTypeEnum.Investigation);
                                }
                            }

                        }
                    }

                    // The investigation step is reported as complete once the row and group links
                    // exist, before any notebook is copied.
                    if (progressEvent != null)
                    {
                        progressEvent.Report(100);
                    }

                    // Notebooks are copied only when the source has a main notebook. Without one,
                    // the new investigation has no notebooks.
                    var mainAnalysisNotebook = sourceInvestigation.TblNotebooks.FirstOrDefault(n => n.Name.Equals("~~MAIN~~", StringComparison.OrdinalIgnoreCase));
                    if (sourceInvestigation.TblNotebooks != null && mainAnalysisNotebook != null)
                    {
                        // The progress reporters are rescaled by the total notebook count, the
                        // main notebook included, so each notebook's 0–100 run is a share of the
                        // overall bar.
                        var updatedProgressTrackingDictionary = InitializeProgressTracking(trackedProgress, sourceInvestigation.TblNotebooks.Count);

                        var notebookIO = new NotebookIO(destinationProjectId, Database);
                        // Guid.Empty as the destination main id marks this copy as the main
                        // notebook itself. It keeps its source name and order.
                        var newMainAnalysisNotebook = notebookIO.CopyNotebook(mainAnalysisNotebook,
                                                                              mainAnalysisNotebook.NotebookId,
                                                                              Guid.Empty,
                                                                              destinationProjectId,
                                                                              newTblInvestigation.InvestigationId,
                                                                              userId,
                                                                              mainAnalysisNotebook.Name,
                                                                              mainAnalysisNotebook.NotebookOrder,
                                                                              null,
                                                                              updatedProgressTrackingDictionary);

                        // The other notebooks are gathered before the main copy's blocks are
                        // replaced, and are copied after it so they can refer to the new main
                        // notebook's id.
                        var otherAnalysisNotebooks = sourceInvestigation.TblNotebooks.Where(n => !n.Name.Equals("~~MAIN~~", StringComparison.OrdinalIgnoreCase))?.ToList();
                        if (newMainAnalysisNotebook != null)
                        {
                            var blockIO = new BlockIO(Database);
                            // The main notebook's blocks are copied separately, with mappingAction
                            // passed so callers receive the old-to-new id map. The notebook's
                            // TblBlocks is then reset to exactly the returned blocks.
                            var blocks = blockIO.CopyBlocks(mainAnalysisNotebook.NotebookId, newMainAnalysisNotebook.NotebookId, newMainAnalysisNotebook.CreatedBy.GetValueOrDefault(), mainAnalysisNotebook.NotebookId, newMainAnalysisNotebook.NotebookId, mappingAction);

                            newMainAnalysisNotebook.TblBlocks.Clear();
                            foreach (var block in blocks)
                            {
                                newMainAnalysisNotebook.TblBlocks.Add(block);
                            }

                            // The first block in the new main notebook is treated as the output
                            // block and moved under the new investigation id.
                            var newMainOutputBlock = newMainAnalysisNotebook.TblBlocks?.FirstOrDefault();
                            if (newMainOutputBlock != null)
                            {
                                // we must reset the ParentId to the new investigation
                                newMainOutputBlock.ParentId = newTblInvestigation.InvestigationId;
                                Database.Blocks.Update(newMainOutputBlock);
                            }
                        }

                        // A null main copy throws here. The catch below then logs it and the
                        // method returns null.
                        ArgumentNullException.ThrowIfNull(newMainAnalysisNotebook, nameof(newMainAnalysisNotebook));

                        if (otherAnalysisNotebooks != null)
                        {
                            if (otherAnalysisNotebooks.Any())
                            {
                                // Each copy receives the source and new main notebook ids, so that
                                // its links to the main notebook can be redirected to the new one.
                                foreach (var otherAnalysisNotebook in otherAnalysisNotebooks)
                                {
                                    notebookIO.CopyNotebook(otherAnalysisNotebook,
                                                            mainAnalysisNotebook.NotebookId,
                                                            newMainAnalysisNotebook.NotebookId,
                                                            destinationProjectId,
                                                            newTblInvestigation.InvestigationId,
                                                            userId,
                                                            otherAnalysisNotebook.Name,
                                                            otherAnalysisNotebook.NotebookOrder,
                                                            mappingAction,
                                                            updatedProgressTrackingDictionary);
                                }
                            }
                        }
                    }

                    ActionLog.OutcomeSuccess(action);
                    return newTblInvestigation;
                }
            }
            catch (Exception ex)
            {
                ActionLog.OutcomeError(action, ex);
            }

            return null;
        }

        /// <summary>
        /// Initializes progress override tracking for copied events
        /// Trick here is that we track any analysis copies (including main analysis)
        /// so our event progress is bogged down to a percentage of the total notebooks incrementally
        /// If there is only one analysis, then the progress events are correct
        /// If there is more than one, we want the percentages to increment towards the next one
        /// We do not report progress of the event if it is 100% so we increment in ceiling values
        /// </summary>
        static Dictionary<CopyEvent, IProgress<int>> InitializeProgressTracking(Dictionary<CopyEvent, IProgress<int>> trackedProgress, int notebookCount)
        {
            // Returns null when no progress is tracked or there are no notebooks. Notebook
            // progress is spread over every notebook. Dashboard, panel and block progress are
            // spread over notebookCount − 1, the notebooks other than the main one.
            if (trackedProgress != null && notebookCount > 0)
            {
                return new Dictionary<CopyEvent, IProgress<int>>()
                {
                    { CopyEvent.Notebook, CreateOverrideProgress(CopyEvent.Notebook, trackedProgress, notebookCount) },
                    { CopyEvent.NotebookDashboard, CreateOverrideProgress(CopyEvent.NotebookDashboard, trackedProgress, notebookCount - 1) },
                    { CopyEvent.NotebookDashboardPanel, CreateOverrideProgress(CopyEvent.NotebookDashboardPanel, trackedProgress, notebookCount - 1) },
                    { CopyEvent.Block, CreateOverrideProgress(CopyEvent.Block, trackedProgress, notebookCount - 1) }
                };
            }

            return null;
        }

        /// <summary>
        /// Wraps the caller's reporter so that each notebook's 0–100 run moves the overall value by
        /// only its share. It returns null when the caller does not track this event.
        /// </summary>
        static IProgress<int> CreateOverrideProgress(CopyEvent copyEvent, Dictionary<CopyEvent, IProgress<int>> trackedProgress, int notebookCount)
        {
            if (trackedProgress.TryGetValue(copyEvent, out IProgress<int> progressEvent))
            {
                var progress = new Progress<int>();
                var currentProgress = 0;
                // A report of 100 adds the notebook's share for good; lower reports show partial
                // progress on top of the shares already added. With 3 notebooks, a report of 50
                // shows 0+17=17, a report of 100 sets the base to 34, and after three reports of
                // 100 the total of 102 is capped at 100.
                progress.ProgressChanged += (sender, progress) =>
                {
                    int finalProgress = 0;
                    if (progress == 100)
                    {
                        currentProgress = currentProgress += (int)Math.Ceiling(progress / ((double)notebookCount));
                        finalProgress = currentProgress;
                    }
                    else
                    {
                        finalProgress = currentProgress + (int)Math.Ceiling(progress / ((double)notebookCount));
                    }

                    // Output is capped at 100, because rounding each share up can push the sum
                    // past it.
                    progressEvent?.Report(finalProgress > 100 ? 100 : finalProgress);
                };

                // Progress<int> raises ProgressChanged through the synchronization context
                // captured when it was created, or the thread pool if there is none, so forwarded
                // reports can arrive later than the copy code that sent them.
                return progress;
            }

            return null;
        }

        /// <summary>
        /// Lets the investigations repository do the copy into this instance's ProjectId, with ids
        /// mapped through guidMapList. It throws when the repository returns null, and otherwise
        /// returns the new id.
        /// </summary>
        public Guid CopyInvestigation(Guid targetDatasetId, Guid sourceInvestigationId, Guid? investigationFolderId, Guid createdBy, GuidMapList guidMapList)
        {
            var copyInvestigation = Database.Investigations.CopyInvestigation(sourceInvestigationId, ProjectId, targetDatasetId, createdBy, guidMapList, investigationFolderId);
            if (copyInvestigation == null)
            {
                throw new ArgumentNullException("copyInvestigation");
            }

            return copyInvestigation.InvestigationId;
        }

        /// <summary>
        /// Adds BaseKnowledge notebooks to an investigation in the database from notebook templates.
        /// Uses the MCL reader to build notebooks from templates.
        /// </summary>
        /// <param name="investigationId">The ID of the investigation to add notebooks to</param>
        /// <param name="userId">The user ID creating the notebooks (null for anonymous/system)</param>
        /// <param name="outputBlockId">The block ID of the investigation output block to use as input parameter</param>
        /// <returns>Number of notebooks successfully added</returns>
        private int AddBaseKnowledgeNotebooksToDatabase(Guid investigationId, Guid? userId, Guid outputBlockId)
        {
            // Replaces all non-main notebooks of an investigation with notebooks built from the
            // "BaseKnowledge" templates, and returns how many were built. Any error outside a
            // single template is logged and gives 0.
            try
            {
                Log.Information($"Adding BaseKnowledge notebooks to investigation {investigationId}");

                // Get templates from database
                var templates = Database.NotebookTemplates.GetTemplatesByCategory("BaseKnowledge");

                // With no templates, the method returns before anything is deleted, so the
                // existing notebooks stay.
                if (templates == null || templates.Count == 0)
                {
                    Log.Warning("No BaseKnowledge templates found in database");
                    return 0;
                }

                // ALWAYS delete all existing non-MAIN notebooks first (if any exist)
                var investigation = Database.Investigations.Find(ProjectId, investigationId);
                // The investigation is looked up with the instance's ProjectId, so an id from
                // another project is reported as not found.
                if (investigation == null)
                {
                    Log.Error($"Investigation {investigationId} not found");
                    return 0;
                }

                // Every notebook not named exactly "~~MAIN~~" is deleted, whether or not it came
                // from a template.
                var existingNotebooks = investigation.TblNotebooks.Where(n => n.Name != "~~MAIN~~").ToList();

                if (existingNotebooks.Any())
                {
                    Log.Information($"Deleting {existingNotebooks.Count} existing base knowledge notebooks before adding fresh templates");

                    // Deletions go one by one through the repository. A failure part-way lands in
                    // the outer catch and leaves the remaining notebooks in place.
                    foreach (var oldNotebook in existingNotebooks)
                    {
                        Database.Notebooks.Delete(oldNotebook.NotebookId);
                    }

                    Log.Information($"Successfully deleted {existingNotebooks.Count} old notebooks");
                }

                // Get the order numbers of the MAIN notebook
                var notebookOrderNumbers = investigation.TblNotebooks
                    .Where(n => n.Name == "~~MAIN~~")
                    .Select(n => n.NotebookOrder)
                    .ToList();

                // Counts only notebooks built without an exception, so the result can be lower
                // than the template count.
                int notebooksAdded = 0;

                // Add notebooks from each template
                foreach (var template in templates)
                {
                    // A failure for one template is logged and skipped, and the rest are still
                    // processed.
                    try
                    {
                        // Get full template with MclText
                        var fullTemplate = Database.NotebookTemplates.GetTemplateById(template.NotebookTemplateId);

                        // The template list entries are fetched again in full to get their MCL
                        // text. Templates with no text are skipped, and skipping them uses up no
                        // order value.
                        if (fullTemplate == null || string.IsNullOrEmpty(fullTemplate.MclText))
                        {
                            Log.Warning($"Template '{template.Name}' has no MCL definition, skipping");
                            continue;
                        }

                        // Calculate order number (last + 1)
                        var order = SuperListOrdering.AddLast(notebookOrderNumbers);
                        // The new order is added to the list, so the next template goes after this
                        // one. Starting from the main notebook's order, each template is placed
                        // one step later.
                        notebookOrderNumbers.Add(order);

                        // Parse and create notebook from MCL using MclNotebookReader
                        // The IDs within the MCL are replaced through the replace GUID list
                        // as the notebook is loaded
                        var reader = new MclNotebookReader(new ReplaceGuidsList(), Database, userId);
                        // The notebook is built and stored from the template's MCL, attached to
                        // the given output block and placed at the calculated order.
                        var notebook = reader.CreateNotebookFromMcl(
                            fullTemplate.MclText,
                            investigationId,
                            outputBlockId,
                            order
                        );

                        // The notebook's name is read for logging only after the count has gone
                        // up.
                        notebooksAdded++;
                        Log.Information($"Added BaseKnowledge notebook '{notebook.Name}' from template '{template.Name}'");
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, $"Error adding BaseKnowledge notebook from template '{template.Name}'");
                    }
                }

                Log.Information($"Successfully added {notebooksAdded} of {templates.Count} BaseKnowledge notebooks to investigation {investigationId}");

                return notebooksAdded;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error adding BaseKnowledge notebooks to investigation {investigationId}");
                return 0;
            }
        }

        /// <summary>
        /// Creates a new base knowledge investigation for an enriched dataset.
        /// </summary>
        /// <param name="projectId">The project containing the dataset</param>
        /// <param name="enrichedDatasetId">The enriched dataset ID</param>
        /// <param name="datasetName">The name of the dataset (used to name the investigation)</param>
        /// <param name="userId">The user who triggered the processing (null for anonymous)</param>
        /// <returns>The investigation ID of the created investigation</returns>
        public Guid CreateBaseKnowledgeInvestigation(Guid projectId, Guid enrichedDatasetId, string datasetName, Guid? userId)
        {
            // Creates a base-knowledge investigation with its main notebook, output block and
            // template notebooks, and returns its id. The main notebook and the output block reuse
            // the investigation id as their own ids.
            Log.Information($"Creating base knowledge investigation for dataset '{datasetName}' (ID: {enrichedDatasetId})");

            // Generate unique name for the investigation
            var baseInvestigationName = $"{datasetName} (Base Knowledge)";
            // A free name is found by adding a counter. For "Sales", it tries "Sales (Base
            // Knowledge)", then "Sales (Base Knowledge) 1", then "Sales (Base Knowledge) 2", and
            // so on.
            var investigationName = baseInvestigationName;
            // The counter starts at 1, so the first name with a suffix ends in " 1".
            var counter = 1;

            // Each attempt asks the repository whether the name exists in the given project.
            while (Database.Investigations.NameExists(projectId, investigationName))
            {
                investigationName = $"{baseInvestigationName} {counter}";
                counter++;
            }

            // Generate new investigation ID
            var investigationId = Guid.NewGuid();

            // Get next investigation order
            var investigationOrder = Database.Investigations.GenerateNewOrderAtEnd(projectId);

            // Create investigation record directly in database
            var newTblInvestigation = new TblInvestigation
            {
                DatasetId = enrichedDatasetId,
                ProjectId = projectId,
                InvestigationId = investigationId,
                InvestigationName = investigationName,
                InvestigationOrder = investigationOrder,
                InvestigationDescription = "Automatically generated base knowledge analysis for copilot context",
                CreatedBy = userId,
                IsBaseKnowledge = true,
                IsUsedForOperationCenter = false
            };

            // The row is written before the notebook and block, which use its id as theirs.
            Database.Investigations.Add(newTblInvestigation);
            Log.Information($"Created investigation record with ID {investigationId}");

            // Create main notebook record in database
            var mainNotebookId = investigationId;
            // The main notebook gets the investigation id as its NotebookId and order 0. This is
            // the id LoadInvestigation uses for its fallback notebook and the repair method uses
            // when it creates one.
            var mainNotebook = new TblNotebook
            {
                NotebookId = mainNotebookId,
                InvestigationId = investigationId,
                Name = "~~MAIN~~",
                NotebookOrder = 0,
                NotebookType = (int)NotebookTypeEnum.Normal,
                CreatedBy = userId
            };

            // The main notebook must exist before the output block is added, because the block's
            // NotebookId points to it.
            Database.Notebooks.Add(mainNotebook);
            Log.Information($"Created main notebook with ID {mainNotebookId}");

            // Create OutputBlock record in database (with parent Guid.Empty)
            var outputBlockId = investigationId;  // Use investigation ID as output block ID
            // The output block's id equals the investigation id, and it lives in the main
            // notebook. The template notebooks are attached to it through outputBlockId.
            var outputBlock = new TblBlock
            {
                BlockId = investigationId,  // Use investigation ID as block ID
                NotebookId = investigationId,  // Belongs to main notebook
                ParentId = Guid.Empty,  // OutputBlock has no parent
                BlocktypeId = (int)BlockTypeEnum.BaseBlock,
                BlockTitle = "Output",
                BlockDescription = "Main investigation output block",
                BlockOperatorName = "PassThroughFilter",  // Default pass-through operator
                CreatedBy = userId
            };

            // The block is stored before any template notebook refers to it.
            Database.Blocks.Add(outputBlock);
            Log.Information($"Created output block with ID {outputBlockId}");

            // Add all base knowledge notebooks from templates to database
            int notebooksAdded = AddBaseKnowledgeNotebooksToDatabase(investigationId, userId, outputBlockId);

            // The id is returned even when no template notebooks were added, so callers cannot
            // tell from it whether any templates were applied.
            Log.Information($"Successfully created base knowledge investigation '{investigationName}' " +
                          $"(ID: {investigationId}) with {notebooksAdded} notebooks");

            // Also returned when notebooksAdded is 0 because the template step failed.
            return investigationId;
        }

        /// <summary>
        /// Ensures a base knowledge investigation exists for the dataset.
        /// Creates one if it doesn't exist.
        /// </summary>
        /// <param name="projectId">The project containing the dataset</param>
        /// <param name="enrichedDatasetId">The enriched dataset ID</param>
        /// <param name="datasetName">The name of the dataset</param>
        /// <param name="userId">The user who triggered the operation</param>
        /// <returns>The investigation ID</returns>
        public Guid EnsureBaseKnowledgeInvestigation(Guid projectId, Guid enrichedDatasetId, string datasetName, Guid? userId)
        {
            // Looks up the existing base-knowledge investigation by dataset id only; the projectId
            // is used only when a new one has to be created.
            var existingInvestigation = Database.Investigations.GetBaseKnowledgeInvestigation(enrichedDatasetId);

            // Creation is skipped when one exists, so a second call for the same dataset returns
            // the same id.
            if (existingInvestigation == null)
            {
                Log.Information($"No base knowledge investigation found for dataset '{datasetName}', creating new one");
                // The new investigation is created in the given projectId. The template notebooks
                // are still looked up with the instance's ProjectId.
                return CreateBaseKnowledgeInvestigation(projectId, enrichedDatasetId, datasetName, userId);
            }
            else
            {
                // Repair missing MAIN notebook and output block if needed
                RepairMissingMainNotebookAndOutputBlock(existingInvestigation.InvestigationId, userId);

                // Reloading refreshes the entity's notebook collection after a possible repair, so
                // it does not keep an old view of the notebooks.
                Database.Investigations.ReloadNotebooks(existingInvestigation);
                // Returns only the id, so the reloaded entity is not passed on to the caller.
                return existingInvestigation.InvestigationId;
            }
        }

        /// <summary>
        /// Repairs a base knowledge investigation that is missing its MAIN notebook and/or output block.
        /// This can happen if data corruption or incomplete creation occurs.
        /// </summary>
        private void RepairMissingMainNotebookAndOutputBlock(Guid investigationId, Guid? userId)
        {
            // Adds the main notebook, and if needed the output block, to an investigation that has
            // no main notebook, using the investigation id for both. Errors are logged and not
            // rethrown, so a failed repair does not stop EnsureBaseKnowledgeInvestigation.
            try
            {
                // Check if MAIN notebook exists
                var mainNotebook = Database.Notebooks.Find(investigationId, "~~MAIN~~");
                // When the main notebook exists, the method returns at once and the output block
                // is not checked.
                if (mainNotebook != null)
                {
                    // MAIN notebook exists, nothing to repair
                    return;
                }

                // From here on the main notebook is known to be missing, and its replacement uses
                // the same ids and values as CreateBaseKnowledgeInvestigation.
                Log.Warning($"Base Knowledge investigation {investigationId} is missing its MAIN notebook - repairing now");

                // Create MAIN notebook
                Log.Information($"Creating missing MAIN notebook for investigation {investigationId}");
                // The new main notebook gets the investigation id as its NotebookId and order 0.
                var newMainNotebook = new TblNotebook
                {
                    NotebookId = investigationId,
                    InvestigationId = investigationId,
                    Name = "~~MAIN~~",
                    NotebookOrder = 0,
                    NotebookType = (int)NotebookTypeEnum.Normal,
                    CreatedBy = userId
                };

                // The notebook is added before the block check, so a failure on the block leaves
                // the main notebook in place.
                Database.Notebooks.Add(newMainNotebook);
                Log.Information($"Successfully created MAIN notebook for base knowledge investigation {investigationId}");

                // Check if output block exists
                var outputBlock = Database.Blocks.Find(investigationId);
                // The output block is found by the investigation id, which is also the block's id.
                if (outputBlock == null)
                {
                    Log.Information($"Creating missing output block for investigation {investigationId}");
                    // The block is rebuilt with the same values CreateBaseKnowledgeInvestigation
                    // uses, so later loads treat it like the original.
                    var newOutputBlock = new TblBlock
                    {
                        BlockId = investigationId,
                        NotebookId = investigationId,
                        ParentId = Guid.Empty,
                        BlocktypeId = (int)BlockTypeEnum.BaseBlock,
                        BlockTitle = "Output",
                        BlockDescription = "Main investigation output block",
                        BlockOperatorName = "PassThroughFilter",
                        CreatedBy = userId
                    };

                    // After this, the investigation has both the main notebook and an output block
                    // under the investigation id.
                    Database.Blocks.Add(newOutputBlock);
                    Log.Information($"Created missing output block for investigation {investigationId}");
                }

                // This message is also logged when only the main notebook had to be created.
                Log.Information($"Successfully repaired MAIN notebook and output block for base knowledge investigation {investigationId}");
            }
            catch (Exception ex)
            {
                // The error is only logged, so the caller goes on to reload notebooks as if the
                // repair had worked.
                Log.Error(ex, $"Error repairing missing MAIN notebook for base knowledge investigation {investigationId}");
            }
        }

        /// <summary>
        /// Synchronizes base knowledge investigation notebooks with current templates.
        /// </summary>
        /// <param name="investigationId">The base knowledge investigation to sync</param>
        /// <param name="userId">The user performing the sync (null for anonymous)</param>
        /// <returns>Synchronization result</returns>
        public SyncResult SyncBaseKnowledgeNotebooksWithTemplates(Guid investigationId, Guid? userId)
        {
            // Has the notebook sync repository bring an investigation's notebooks in line with the
            // current "BaseKnowledge" templates. It supplies a factory that builds a missing
            // notebook from its template. Any failure, or having no templates, gives an empty
            // SyncResult.
            try
            {
                Log.Information($"Starting base knowledge template sync for investigation {investigationId}");

                // Get current templates from database
                var currentTemplates = Database.NotebookTemplates.GetTemplatesByCategory("BaseKnowledge");

                // Having no templates skips the sync completely, so existing notebooks are left as
                // they are.
                if (currentTemplates == null || currentTemplates.Count == 0)
                {
                    Log.Warning("No BaseKnowledge templates found - skipping sync");
                    // An empty SyncResult is also what the catch block returns, so the two cases
                    // look the same to callers.
                    return new SyncResult();
                }

                // The template ids tell the repository which templates the notebooks should match.
                var templateIds = currentTemplates.Select(t => t.NotebookTemplateId).ToList();

                Log.Information($"Found {templateIds.Count} BaseKnowledge templates to sync");

                // Create a dictionary for quick template lookup
                var templateMap = currentTemplates.ToDictionary(t => t.NotebookTemplateId);

                // Perform sync using repository
                var syncResult = Database.NotebookSync.SyncInvestigationNotebooksWithTemplates(
                    investigationId,
                    templateIds,
                    userId ?? Guid.Empty,
                    templateId =>
                    {
                        // Factory function: create notebook from template
                        var templateInfo = templateMap[templateId];
                        // The investigation id is passed as the output block id, in line with the
                        // convention that the output block reuses the investigation id. The lookup
                        // in templateMap throws for an id the repository asks for that was not in
                        // the list.
                        return CreateNotebookFromTemplate(investigationId, templateInfo, userId, investigationId);
                    }
                );

                // The result text comes from SyncResult's own string conversion.
                Log.Information($"Base knowledge template sync complete for investigation {investigationId}: {syncResult}");

                return syncResult;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error synchronizing base knowledge templates for investigation {investigationId}");
                // Exceptions from the factory or from ToDictionary on duplicate template ids end
                // here too.
                return new SyncResult();
            }
        }

        /// <summary>
        /// Creates a notebook from a template in the database.
        /// </summary>
        private TblNotebook? CreateNotebookFromTemplate(
            Guid investigationId,
            ValdetorGlobalTemplateInfo templateInfo,
            Guid? userId,
            Guid outputBlockId)
        {
            // Builds one notebook from a template's MCL, placed after all existing notebooks
            // including the main one. Any failure is logged and rethrown to the sync repository
            // that called the factory.
            try
            {
                // Find the investigation
                var investigation = Database.Investigations.Find(ProjectId, investigationId);
                // The investigation is looked up with the instance's ProjectId, so the call fails
                // when the instance belongs to another project.
                if (investigation == null)
                {
                    throw new InvalidOperationException($"Investigation {investigationId} not found");
                }

                // Get next notebook order from investigation
                var notebookOrders = investigation.TblNotebooks
                    .Select(n => n.NotebookOrder)
                    .ToList();

                // Load the template to get its current MCL
                var template = Database.NotebookTemplates.GetTemplateById(templateInfo.NotebookTemplateId);
                // The template is loaded again by id to get its current MCL text; an empty text
                // counts as a failure.
                if (template == null || string.IsNullOrEmpty(template.MclText))
                {
                    throw new InvalidOperationException($"Template '{templateInfo.Name}' has no MCL definition");
                }

                // The order is taken from the notebooks on the loaded entity. Notebooks created
                // earlier in the same sync are counted only if that entity already contains them.
                var order = SuperListOrdering.AddLast(notebookOrders);

                // Parse and create notebook from MCL using MclNotebookReader
                var reader = new MclNotebookReader(new ReplaceGuidsList(), Database, userId);
                // Each call uses a fresh ReplaceGuidsList, so the ids made from one template do
                // not affect another.
                var notebook = reader.CreateNotebookFromMcl(
                    template.MclText,
                    investigationId,
                    outputBlockId,
                    order
                );

                // The log gives both the new notebook's name and its id, to tie it to the
                // template.
                Log.Information($"Created notebook '{notebook.Name}' ({notebook.NotebookId}) from template '{templateInfo.Name}'");

                return notebook;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error creating notebook from template '{templateInfo.Name}'");
                // Rethrowing lets the sync repository decide how a failed template affects the
                // sync as a whole.
                throw;
            }
        }
    }
}
