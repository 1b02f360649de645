/*
 * Saves, deletes and copies dashboard panel rows, converting between DashboardPanelBase models and
 * TblDashboardPanel rows. Save looks up the row by panel id and either inserts a new row or, when
 * HasChanges finds a difference or the caller forces it, overwrites the stored row with the
 * model's values. The class name stored with each row is the panel's runtime type name, which
 * DashboardIO later uses to rebuild the subclass. Copying duplicates every panel of one dashboard
 * under a new dashboard, remapping block ids and the ProjectId in each panel's settings, and is
 * driven from DashboardIO's copy methods.
 */
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.SuperLogging;
using System.Text.Json;
using valdetor.Actions;
using System;
using valdetor.SolutionIO.Helpers;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace valdetor.SolutionIO
{
    /// <summary>
    /// Does I/O for dashboard panels.
    /// </summary>
    public class DashboardPanelIO
    {
        /// <summary>
        /// Gets or sets the action log.
        /// </summary>
        /// <value>
        /// The service that is used to log actions.
        /// </value>
        public ActionLogScopedService ActionLog { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DashboardPanelIO"/> class.
        /// </summary>
        /// <param name="db">The database.</param>
        public DashboardPanelIO(ValdetorDatabase db)
        {
            Database = db;
            // ActionLog is unassigned at this point, so the constructor creates a new
            // ActionLogScopedService; the setter lets callers swap it later.
            if (ActionLog == null)
            {
                ActionLog = new ActionLogScopedService();
            }
        }

        /// <summary>
        /// Gets or sets the database.
        /// </summary>
        /// <value>
        /// The database.
        /// </value>
        public ValdetorDatabase Database { get; set; }

        /// <summary>
        /// Saves the specified panel.
        /// </summary>
        /// <param name="panel">The panel.</param>
        /// <param name="forceChanges">if set to <c>true</c> [force changes].</param>
        public bool Save(DashboardPanelBase panel, bool forceChanges = false)
        {
            // The lookup is by panel id only; the result chooses between inserting and updating,
            // and the return value tells whether anything was written.
            var savedPanel = Database.DashboardPanels.Find(panel.Id);
            if (savedPanel == null)
            {
                var newPanel = PanelToTblPanel(panel);
                Database.DashboardPanels.Add(newPanel);
                // The created date and, when the repository has loaded it, the creator's display
                // name are copied back onto the model so it matches the stored row without a
                // reload.
                panel.DateCreated = newPanel.DateCreated;
                if (newPanel.CreatedByNavigation != null && !string.IsNullOrEmpty(newPanel.CreatedByNavigation.DisplayName))
                {
                    panel.CreatedByUserDisplayName = newPanel.CreatedByNavigation.DisplayName;
                }
                return true;
            }

            // An existing row is rewritten only when a compared field differs or forceChanges is
            // set; otherwise nothing is sent and false is returned.
            if (HasChanges(panel, savedPanel, forceChanges))
            {
                UpdateExistingPanel(panel, savedPanel);
                Database.DashboardPanels.Update(savedPanel);
                if (savedPanel.ModifiedByNavigation != null && !string.IsNullOrEmpty(savedPanel.ModifiedByNavigation.DisplayName))
                {
                    panel.ModifiedByUserDisplayName = savedPanel.ModifiedByNavigation.DisplayName;
                }
                return true;
            }
            return false;
        }

        private static void UpdateExistingPanel(DashboardPanelBase panel, TblDashboardPanel existingPanel)
        {
            // A null Title throws ArgumentNullException before any field of the stored row is
            // touched.
            ArgumentNullException.ThrowIfNull(panel, nameof(panel));
            ArgumentNullException.ThrowIfNull(panel.Title, nameof(panel.Title));

            existingPanel.BlockId = panel.InputBlockId;
            existingPanel.DashboardId = panel.DashboardId;
            // Storing GetType().Name lets DashboardIO.CreateDashboardPanelFromTbl ask the factory
            // for the same subclass on load.
            existingPanel.DashboardPanelClassname = panel.GetType().Name;
            existingPanel.Title = panel.Title;
            existingPanel.Descrition = panel.Description;
            existingPanel.Row = panel.Row;
            existingPanel.Column = panel.Column;
            existingPanel.SizeX = panel.SizeX;
            existingPanel.SizeY = panel.SizeY;
            // DateModified is stamped here in UTC and ModifiedBy comes from the model's
            // ModifiedByUserId.
            existingPanel.DateModified = DateTime.UtcNow;
            existingPanel.ModifiedBy = panel.ModifiedByUserId;
            existingPanel.SpecialSettings = panel.SaveExtraOptionsToText();
        }

        private static TblDashboardPanel PanelToTblPanel(DashboardPanelBase panel)
        {
            // New rows require a Title as well; only CreatedBy is set from the model among the
            // audit fields, and Save reads DateCreated back from the row after Add.
            ArgumentNullException.ThrowIfNull(panel.Title, nameof(panel.Title));
            return new TblDashboardPanel()
            {
                DashboardPanelId = panel.Id,
                BlockId = panel.InputBlockId,
                DashboardId = panel.DashboardId,
                DashboardPanelClassname = panel.GetType().Name,
                Title = panel.Title,
                Descrition = panel.Description,
                Row = panel.Row,
                Column = panel.Column,
                SizeX = panel.SizeX,
                SizeY = panel.SizeY,
                SpecialSettings = panel.SaveExtraOptionsToText(),
                CreatedBy = panel.CreatedByUserId
            };
        }

        private static bool HasChanges(DashboardPanelBase panel, TblDashboardPanel tblPanel, bool forceChanges)
        {
            // Compares every stored field with the model; SpecialSettings is compared as text from
            // SaveExtraOptionsToText, so any difference in the produced string, even only in
            // formatting, counts as a change. forceChanges is applied last and makes the result
            // true regardless.
            var changed = false;

            if (tblPanel.BlockId != panel.InputBlockId)
            {
                changed = true;
            }

            if (tblPanel.DashboardId != panel.DashboardId)
            {
                changed = true;
            }

            if (tblPanel.DashboardPanelClassname != panel.GetType().Name)
            {
                changed = true;
            }

            if (tblPanel.Title != panel.Title)
            {
                changed = true;
            }

            if (tblPanel.Descrition != panel.Description)
            {
                changed = true;
            }

            if (tblPanel.Row != panel.Row)
            {
                changed = true;
            }

            if (tblPanel.Column != panel.Column)
            {
                changed = true;
            }

            if (tblPanel.SizeX != panel.SizeX)
            {
                changed = true;
            }

            if (tblPanel.SizeY != panel.SizeY)
            {
                changed = true;
            }

            if (tblPanel.SpecialSettings != panel.SaveExtraOptionsToText())
            {
                changed = true;
            }

            if (forceChanges)
            {
                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// Deletes the specified panel identifier.
        /// </summary>
        /// <param name="panelId">The panel identifier.</param>
        public async Task Delete(Guid panelId)
        {
            await Database.DashboardPanels.Delete(panelId);
        }

        /// <summary>
        /// Deletes the panels.
        /// </summary>
        /// <param name="panelIds">The panel ids.</param>
        public async Task DeletePanels(List<Guid> panelIds)
        {
            await Database.DashboardPanels.DeletePanels(panelIds);
        }

        /// <summary>
        /// copy the dashboard panels base on the address
        /// </summary>
        /// <param name="sourceDashboardId">the source dashboard id</param>
        /// <param name="destinationDashboardId">the destination dashboard id</param>
        /// <param name="destinationProjectId">the destination project id</param>
        /// <param name="userId">the owner</param>
        /// <returns>list of panels copied</returns>
        internal ICollection<TblDashboardPanel> CopyDashboardPanel(
            Guid sourceDashboardId,
            Guid destinationDashboardId,
            Guid destinationProjectId,
            Guid userId,
            Dictionary<Guid, Guid> parentBlockMapping,
            IProgress<int> progressEvent = null
           )
        {
            // Always returns a list, never null: the new rows on success, and an empty list when
            // the source has no panel list or an exception was logged, so callers can iterate the
            // result directly.
            var logBlock = ActionLog.StartLogAction("Copy", "DashboardPanelIO.CopyDashboardPanel", "DashboardPanel");
            try
            {
                if (progressEvent != null)
                {
                    progressEvent.Report(0);
                }
                var sourceAllPanels = Database.DashboardPanels.GetDashBoardsPanels(sourceDashboardId);
                if (sourceAllPanels != null)
                {
                    var newPanels = new List<TblDashboardPanel>();
                    foreach (var panel in sourceAllPanels)
                    {

                        // Each copy gets a fresh id and the destination dashboard, with audit
                        // fields reset and the user navigations cleared so the copy refers to
                        // users only by id.
                        var newPanel = CopyHelper.ShallowCopy<TblDashboardPanel>(panel);
                        newPanel.DashboardId = destinationDashboardId;
                        newPanel.DashboardPanelId = Guid.NewGuid();
                        newPanel.CreatedBy = userId;
                        newPanel.DateModified = null;
                        newPanel.ModifiedBy = null;
                        newPanel.CreatedByNavigation = null;
                        newPanel.ModifiedByNavigation = null;
                        // When a mapping is given and contains the panel's block, the copy points
                        // at the new block; otherwise it keeps the source block id, as happens
                        // when DashboardIO passes null.
                        if(parentBlockMapping != null && parentBlockMapping.TryGetValue(panel.BlockId, out var mappedBlockid))

                        {
                            newPanel.BlockId = mappedBlockid;
                        }
                        //this will preserve projectid in Notebook dashboardpanel,other case there is no bsetting has ProjectId in json
                        //like a notebookdashboard panel relate to a currency investigation or multi dataset dashboard relate to different investigations
                        if (!string.IsNullOrEmpty(newPanel.SpecialSettings))
                        {
                            try
                            {
                                // Settings are parsed as a JSON object; if it has a top-level
                                // "ProjectId" key in exactly that case, its value is replaced with
                                // the destination project id and the object re-serialized with the
                                // other keys kept. Text that is not a JSON object throws and is
                                // left unchanged by the catch below.
                                var jsonElement = JsonSerializer.Deserialize<Dictionary<string, object>>(newPanel.SpecialSettings);
                                if (jsonElement != null && jsonElement.ContainsKey("ProjectId"))
                                {
                                    jsonElement["ProjectId"] = $"{destinationProjectId}";
                                    newPanel.SpecialSettings = JsonSerializer.Serialize(jsonElement);
                                }
                            }
                            catch (Exception)
                            {
                         
                            }
                        }
                        newPanels.Add(newPanel);

                    }
                    // All copies are added in one call after the loop, so the repository receives
                    // the complete set at once.
                    Database.DashboardPanels.AddAll(newPanels);

                    if (progressEvent != null)
                    {
                        progressEvent.Report(100);
                    }
                    ActionLog.OutcomeSuccess(logBlock);
                    return newPanels;
                }
                else
                {
                    // With no source list there is nothing to copy, but progress still reaches 100
                    // so the stage shows as finished.
                    if (progressEvent != null)
                    {
                        progressEvent.Report(100);
                    }
                }
            }
            catch (Exception ex)
            {
                ActionLog.OutcomeError(logBlock, ex);
            }
            return new List<TblDashboardPanel>();
        }

        /// <summary>
        /// Save the panels and blocks to the DB
        /// </summary>
        /// <param name="notebookDashboard"></param>
        public void SaveDashboardPanels(ValdetorDashboard notebookDashboard)
        {
            // Saves each panel of the dashboard without forcing, so unchanged panels are skipped;
            // the per-panel results are discarded.
            SaveAll(notebookDashboard.DashboardPanels);
        }

        /// <summary>
        /// Saves all.
        /// </summary>
        /// <param name="panels">The panels.</param>
        public void SaveAll(IEnumerable<DashboardPanelBase> panels)
        {
            foreach (var panel in panels)
                Save(panel);
        }

        /// <summary>
        /// Deletes all panels of the given dashboard.
        /// </summary>
        internal void DeleteDashboardPanels(Guid dashboardId)
        {
            Database.DashboardPanels.DeleteDashboardPanels(dashboardId);
        }
    }
}
