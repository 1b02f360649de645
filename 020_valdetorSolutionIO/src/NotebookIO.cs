/*
 * Saves, loads and copies notebooks, moving data between the in-memory notebook model and its
 * database rows for the project in ProjectId, through the database object in Database. A save
 * finds the investigation, then inserts a new row or updates the existing one, and in both cases
 * writes the blocks through BlockIO. A load builds the model from a row and rebuilds each block's
 * parent link from its stored ParentId. It then chains the blocks in order from the notebook's
 * start block, falls back to a best-effort reorder when that chain breaks, and attaches dashboard
 * blocks last. Most load failures are added to the investigation's LoadErrors list instead of
 * being thrown. A copy either clones the row with its groups, dashboard and blocks through helper
 * IO classes, or hands the whole copy to the notebooks repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Text.Json;
using valdetor.Actions;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.Enrichment;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.Helpers;
using valdetor.Engine.Types;
using valdetor.SolutionIO.Helpers;
using valdetor.SolutionIO.Enums;
using valdetor.SuperLogging;
using System.Reflection;

namespace valdetor.SolutionIO
{
    /// <summary>
    /// a class of methods to Save and load Notebooks
    /// </summary>
    public class NotebookIO
    {
        /// <summary>
        /// Logging service used only by CopyNotebook, which opens a logged action on it and closes
        /// it with a success or error outcome. The constructor fills it when it is null, and
        /// callers can replace it afterwards through the setter.
        /// </summary>
        public ActionLogScopedService ActionLog { get; set; }

        /// <summary>
        /// when set to be true, the code will preload the dashboards of the notebook
        /// </summary>
        public bool LoadDashboardPanels { get; set; } = true;

        /// <summary>
        /// the NotebookIO constructor
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="database"></param>
        public NotebookIO(Guid projectId, ValdetorDatabase database)
        {
            ProjectId = projectId;
            Database = database;

            // Gives CopyNotebook a logging service to call StartLogAction on, even when the caller
            // never sets one.
            if (ActionLog == null)
            {
                ActionLog = new ActionLogScopedService();
            }
        }

        /// <summary>
        /// the project Id
        /// </summary>
        public Guid ProjectId { get; set; }


        /// <summary>
        /// the database connection to the project
        /// </summary>
        public ValdetorDatabase Database { get; set; }

        /// <summary>
        /// this method is used to save the notebook
        /// </summary>
        /// <param name="valdetorNotebook"></param>
        public void SaveNotebook(ValdetorNotebook valdetorNotebook)
        {
            // The investigation is found from the notebook id. That lookup must already succeed
            // for this overload to work: when it returns null, the method logs and throws an
            // ArgumentException and nothing is saved.
            var investigation = Database.Investigations.FindFromNotebook(valdetorNotebook.NotebookId);

            if (investigation != null)
            {
                SaveNotebook(investigation, valdetorNotebook);
            }
            else
            {
                var error = $"Couldn't find investigation for notebook: {valdetorNotebook.NotebookId}";
                Log.Error(error);
                throw new ArgumentException(error);
            }
        }

        /// <summary>
        /// this method is used to save the notebook to a specific investigation
        /// </summary>
        /// <param name="investigationId"></param>
        /// <param name="valdetorNotebook"></param>
        public void SaveNotebook(Guid investigationId, ValdetorNotebook valdetorNotebook)
        {
            // The lookup is limited to ProjectId, so an investigation id from another project is
            // treated as missing. That case throws InvalidOperationException with a message meant
            // for the user.
            var investigation = Database.Investigations.Find(ProjectId, investigationId);

            if (investigation == null)
            {
                var error = $"Cannot save analysis: investigation {investigationId} was not found in project {ProjectId}. It may have been deleted from another session. Please refresh the page.";
                Log.Error(error);
                throw new InvalidOperationException(error);
            }

            SaveNotebook(investigation, valdetorNotebook);
        }

        /// <summary>
        /// this method is used to save the notebook
        /// </summary>
        /// <param name="tblInvestigation"></param>
        /// <param name="notebook"></param>
        public void SaveNotebook(TblInvestigation tblInvestigation, ValdetorNotebook notebook)
        {
            // Whether a row already exists under the model's NotebookId decides between update and
            // insert. Both branches end by saving the blocks.
            var tblNotebook = Database.Notebooks.Find(notebook.NotebookId);
            if (tblNotebook != null)
            {
                UpdateNotebook(notebook, tblNotebook);
            }
            else
            {
                // DateCreated is not set here. The model takes its DateCreated from the row that
                // Add returns.
                var newNotebook = new TblNotebook
                {
                    Name = notebook.Name,
                    Description = notebook.Description,
                    InvestigationId = tblInvestigation.InvestigationId,
                    NotebookId = notebook.NotebookId,
                    CreatedBy = notebook.CreatedByUserId,
                    ThumbnailUrl = notebook.ThumbnailUrl,
                    NotebookType = notebook.NotebookType,
                    NotebookOrder = notebook.NotebookOrder,
                    CopiedFromId = notebook.CopiedFromId
                };

                var addedNotebook = Database.Notebooks.Add(newNotebook);

                notebook.DateCreated = addedNotebook.DateCreated;

                // The display name is copied only when the creator navigation is loaded and its
                // name is non-empty. Otherwise the model keeps whatever display name it already
                // had.
                if (addedNotebook.CreatedByNavigation != null)
                {
                    if (!string.IsNullOrEmpty(addedNotebook.CreatedByNavigation.DisplayName))
                    {
                        notebook.CreatedByUserDisplayName = addedNotebook.CreatedByNavigation.DisplayName;
                    }
                }

                // The blocks are saved under the returned row's NotebookId, which was set from the
                // model's id above.
                SaveBlocks(notebook, addedNotebook);
            }
        }

        /// <summary>
        /// this method is used to update the notebook in database
        /// </summary>
        /// <param name="notebook"></param>
        /// <param name="tblNotebook"></param>
        public void UpdateNotebook(ValdetorNotebook notebook, TblNotebook tblNotebook)
        {
            // The row's fields and its modified stamp are written only when one of the fields
            // compared by HasChanged differs. SaveBlocks runs either way, so a block-only edit is
            // still saved but does not change DateModified.
            if (HasChanged(notebook, tblNotebook))
            {
                UpdateTblNotebook(notebook, tblNotebook);
                // The stamp is set after UpdateTblNotebook has copied the fields and uses UTC. It
                // is written together with them in the one Update call below.
                tblNotebook.ModifiedBy = notebook.ModifiedByUserId;
                tblNotebook.DateModified = DateTime.UtcNow;

                Database.Notebooks.Update(tblNotebook);

                if (tblNotebook.ModifiedByNavigation != null)
                {
                    if (!string.IsNullOrEmpty(tblNotebook.ModifiedByNavigation.DisplayName))
                    {
                        notebook.ModifiedByUserDisplayName = tblNotebook.ModifiedByNavigation.DisplayName;
                    }
                }

                // Copies the stored timestamp back so the caller's model shows the same modified
                // time as the row.
                notebook.DateModified = tblNotebook.DateModified;
            }

            SaveBlocks(notebook, tblNotebook);
        }

        /// <summary>
        /// this method is used to update the tblNotebook against the notebook
        /// </summary>
        /// <param name="notebook"></param>
        /// <param name="tblNotebook"></param>
        public static void UpdateTblNotebook(ValdetorNotebook notebook, TblNotebook tblNotebook)
        {
            // Copies each field that differs from the model onto the tracked row and adds an "old
            // to new" text entry for it to a local change list. For example, row Name "Q1" and
            // model Name "Q2" adds "Name: Q1 to Q2" and sets the row's Name to "Q2". Nothing is
            // written to the database here; the caller must persist the row.
            var changeInformationObject = new WhatHasChangedResult();

            if (tblNotebook.Description != notebook.Description)
            {
                changeInformationObject.Changes.Add("Description: " + tblNotebook.Description + " to " + notebook.Description);
                tblNotebook.Description = notebook.Description;
            }

            if (tblNotebook.Name != notebook.Name)
            {
                changeInformationObject.Changes.Add("Name: " + tblNotebook.Name + " to " + notebook.Name);
                tblNotebook.Name = notebook.Name;
            }

            // When this runs from SaveNotebook, the row was found by this same id, so this branch
            // does not fire. Direct callers of UpdateNotebook can reach it with a different row.
            if (tblNotebook.NotebookId != notebook.NotebookId)
            {
                changeInformationObject.Changes.Add($"NotebookId: {tblNotebook.NotebookId} to {notebook.NotebookId}");
                tblNotebook.NotebookId = notebook.NotebookId;
            }

            if (tblNotebook.NotebookType != notebook.NotebookType)
            {
                changeInformationObject.Changes.Add($"NotebookType: {tblNotebook.NotebookType} to {notebook.NotebookType}");
                tblNotebook.NotebookType = notebook.NotebookType;
            }

            if (tblNotebook.ThumbnailUrl != notebook.ThumbnailUrl)
            {
                changeInformationObject.Changes.Add("NotebookThumbnailUrl: " + tblNotebook.ThumbnailUrl + " to " + notebook.ThumbnailUrl);
                tblNotebook.ThumbnailUrl = notebook.ThumbnailUrl;
            }

            if (tblNotebook.NotebookType != notebook.NotebookType)
            {
                changeInformationObject.Changes.Add($"NotebookType: {tblNotebook.NotebookType} to {notebook.NotebookType}");
                tblNotebook.NotebookType = notebook.NotebookType;
            }

            // NotebookOrder is compared with the != operator, so any difference at all, however
            // small, counts as a change and is copied.
            if (tblNotebook.NotebookOrder != notebook.NotebookOrder)
            {
                changeInformationObject.Changes.Add($"NotebookOrder: {tblNotebook.NotebookOrder} to {notebook.NotebookOrder}");
                tblNotebook.NotebookOrder = notebook.NotebookOrder;
            }
        }

        /// <summary>
        /// this method is used to check if there is any change to the notebook
        /// </summary>
        /// <param name="notebook"></param>
        /// <param name="tblNotebook"></param>
        /// <returns></returns>
        public static bool HasChanged(ValdetorNotebook notebook, TblNotebook tblNotebook)
        {
            // Checks the same six fields that UpdateTblNotebook copies and returns true at the
            // first difference, so the order of the checks does not change the result. String
            // fields use ordinal, case-sensitive != comparison. For example, a row Description of
            // null against a model Description of "" returns true.
            if (tblNotebook.Description != notebook.Description)
            {
                return true;
            }

            if (tblNotebook.Name != notebook.Name)
            {
                return true;
            }

            if (tblNotebook.NotebookId != notebook.NotebookId)
            {
                return true;
            }

            if (tblNotebook.NotebookType != notebook.NotebookType)
            {
                return true;
            }

            if (tblNotebook.ThumbnailUrl != notebook.ThumbnailUrl)
            {
                return true;
            }

            if (tblNotebook.NotebookOrder != notebook.NotebookOrder)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// this method is used to load the notebook from Database tblNotebook object
        /// </summary>
        /// <param name="tblNotebook"></param>
        /// <param name="inputBlock"></param>
        /// <param name="valdetorInvestigation"></param>
        /// <returns></returns>
        public ValdetorNotebook LoadNotebook(TblNotebook tblNotebook, BaseBlock inputBlock, ValdetorInvestigation valdetorInvestigation)
        {
            // Declared outside the try so the catch can log its id. If the constructor throws, the
            // variable stays null and the method returns null.
            ValdetorNotebook valdetorNotebook = null;

            try
            {
                // The name and the input block go to the constructor; the other fields, including
                // the last execution time, are copied from the row.
                valdetorNotebook = new ValdetorNotebook(tblNotebook.Name, inputBlock)
                {
                    NotebookId = tblNotebook.NotebookId,
                    Description = tblNotebook.Description,
                    DateCreated = tblNotebook.DateCreated,
                    DateModified = tblNotebook.DateModified,
                    NotebookOrder = tblNotebook.NotebookOrder,
                    LastExecutionTimeInMiliseconds = (float)tblNotebook.LastExecutionDuration
                };

                valdetorNotebook.ThumbnailUrl = tblNotebook.ThumbnailUrl;
                valdetorNotebook.NotebookType = tblNotebook.NotebookType;

                // User ids and display names are taken only from navigations that were loaded with
                // the row. A missing navigation leaves the model's defaults in place.
                if (tblNotebook.CreatedByNavigation != null)
                {
                    valdetorNotebook.CreatedByUserId = tblNotebook.CreatedByNavigation.UserId;
                    valdetorNotebook.CreatedByUserDisplayName = tblNotebook.CreatedByNavigation.DisplayName;
                }

                if (tblNotebook.ModifiedByNavigation != null)
                {
                    valdetorNotebook.ModifiedByUserId = tblNotebook.ModifiedByNavigation.UserId;
                    valdetorNotebook.ModifiedByUserDisplayName = tblNotebook.ModifiedByNavigation.DisplayName;
                }

                // Blocks are added with execute set to false, so AddBlock is asked not to run them
                // while the notebook loads.
                LoadBlocks(valdetorNotebook, tblNotebook, valdetorInvestigation, false);

                // A notebook named exactly "~~MAIN~~" is built but not added to the
                // investigation's notebook list. Every other notebook is added after its blocks
                // are loaded.
                if (valdetorNotebook.Name != "~~MAIN~~")
                {
                    valdetorInvestigation.InsertNotebook(valdetorNotebook);
                }

                // The dashboard is looked up by the notebook id only when LoadDashboardPanels is
                // true. When no dashboard is found, NotebookDashboard is left unset.
                if (LoadDashboardPanels == true)
                {
                    var dashboardIO = new DashboardIO(ProjectId, Database);
                    var dashBoard = Database.Dashboards.Find(valdetorNotebook.NotebookId);

                    if (dashBoard != null)
                    {
                        valdetorNotebook.NotebookDashboard = dashboardIO.LoadDashboard(ProjectId, dashBoard);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure after construction is logged with the notebook id, or an empty id if
                // construction failed, and then added as a load error on the investigation. The
                // method returns the partly built model, which may be null, instead of rethrowing.
                Log.Error(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()} - Notebook Id: {valdetorNotebook?.NotebookId}");

                InvestigationIO.AddNotebookLoadErrorSafely(valdetorInvestigation, tblNotebook, ex, "LoadNotebook - Outer Error");
            }

            return valdetorNotebook;
        }

        /// <summary>
        /// this method is used to load the notebook from the database
        /// </summary>
        /// <param name="notebookId"></param>
        /// <param name="inputBlock"></param>
        /// <param name="valdetorInvestigation"></param>
        /// <returns></returns>
        public ValdetorNotebook LoadNotebook(Guid notebookId, BaseBlock inputBlock, ValdetorInvestigation valdetorInvestigation)
        {
            // Kept outside the try so the catch and the null check after it can see whether Load
            // returned anything.
            TblNotebook tblNotebook = null;

            try
            {
                // When Load returns null, the error is recorded and the method returns null
                // without throwing.
                tblNotebook = Database.Notebooks.Load(notebookId);
                if (tblNotebook == null)
                {
                    Log.Error($"LoadNotebook - db.Notebooks.Load - tblNotebook is null");
                    InvestigationIO.AddNotebookLoadErrorSafely(valdetorInvestigation, null, null, $"LoadNotebook - db.Notebooks.Load - tblNotebook is null");
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"LoadNotebook - db.Notebooks.Load - Notebook Id: {notebookId}");
                InvestigationIO.AddNotebookLoadErrorSafely(valdetorInvestigation, tblNotebook, ex, $"LoadNotebook - db.Notebooks.Load - Notebook Id: {notebookId}");
            }

            // Only reached with a null row when Load threw. In that case the error has already
            // been recorded, and this line then throws ArgumentNullException to the caller.
            ArgumentNullException.ThrowIfNull(tblNotebook, nameof(tblNotebook));

            return LoadNotebook(tblNotebook, inputBlock, valdetorInvestigation);
        }

        /// <summary>
        /// this method is used to load the notebook with the dashboard
        /// </summary>
        /// <param name="notebookId"></param>
        /// <param name="inputBlock"></param>
        /// <param name="valdetorInvestigation"></param>
        /// <returns></returns>
        public ValdetorNotebook LoadNotebookWithDashboard(Guid notebookId, BaseBlock inputBlock, ValdetorInvestigation valdetorInvestigation)
        {
            // Throws if the load returned null. The dashboard is then loaded again by notebook id
            // and replaces any dashboard that LoadNotebook attached when LoadDashboardPanels was
            // true.
            var newNotebook = LoadNotebook(notebookId, inputBlock, valdetorInvestigation);
            ArgumentNullException.ThrowIfNull(newNotebook, nameof(newNotebook));

            var dashboardIO = new DashboardIO(ProjectId, Database);
            newNotebook.NotebookDashboard = dashboardIO.LoadDashboard(ProjectId, newNotebook.NotebookId);

            return newNotebook;
        }

        /// <summary>
        /// this method is used to load the notebook blocks to the notebook
        /// </summary>
        /// <param name="valdetorNotebook"></param>
        /// <param name="tblNotebook"></param>
        /// <param name="valdetorInvestigation"></param>
        /// <param name="execute"></param>
        public void LoadBlocks(ValdetorNotebook valdetorNotebook, TblNotebook tblNotebook, ValdetorInvestigation valdetorInvestigation, bool execute)
        {
            // Works in passes. It converts every row into a block, keeping dashboard blocks apart
            // with their stored ParentId, then sets each other block's ParentBlock. Next it chains
            // the blocks from the start block, adds them in that order, and finally attaches each
            // dashboard block to its parent among the blocks that were added.
            var blocks = new List<BaseBlock>();
            // Keyed by the dashboard block object; the value is the ParentId stored on that
            // block's row, which is resolved only after the other blocks are added.
            var dashboardBlocks = new Dictionary<DashboardBlock, Guid>();

            foreach (var tblBlock in tblNotebook.TblBlocks)
            {
                try
                {
                    // When conversion fails, the block is recorded as a load error and skipped.
                    // Any block whose parent it was will later fall back to the start block in
                    // SetParentBlock.
                    var valdetorBlock = BlockIO.CreateValdetorBlockFromDatabaseBlock(tblBlock);

                    if (valdetorBlock is DashboardBlock dashboardBlock)
                    {
                        dashboardBlocks.Add(dashboardBlock, tblBlock.ParentId);
                    }
                    else
                    {
                        blocks.Add(valdetorBlock);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()} - Notebook: {tblNotebook.Name},{tblNotebook.NotebookId} - Block: {tblBlock.BlockTitle},{tblBlock.BlockId}");

                    AddBlockLoadErrorSafely(valdetorInvestigation, tblNotebook, tblBlock, e, "LoadBlocks - Exception");
                }
            }

            // Without a start block nothing is added to the notebook. The converted blocks are
            // thrown away, and the problem is only logged, not recorded as a load error.
            if (valdetorNotebook.StartBlock == null)
            {
                Log.Error("StartBlock is null for notebook " + tblNotebook.Name);
                return;
            }

            // Every block is converted before any parent is resolved. This lets a block find a
            // parent whose row comes later in TblBlocks. SetParentBlock can throw here, and this
            // loop does not catch it.
            foreach (var block in blocks)
            {
                SetParentBlock(block, blocks, valdetorNotebook.StartBlock, tblNotebook.TblBlocks);
            }

            var parentGuid = valdetorNotebook.StartBlock.BlockId;
            // SortBlocks walks the chain from the start block's id. The ref value ends up as the
            // id of the last block placed, and it is not used after this call.
            var orderedBlocks = SortBlocks(blocks.ToArray(), ref parentGuid);

            // A null result means the chain broke. For example, with A and B both parented to
            // start block S, the walk takes A, then finds no block whose parent is A. The recovery
            // then puts the blocks into one linear order.
            if (orderedBlocks == null)
            {
                orderedBlocks = RecoverBlockSortOrderBestPossible(blocks.ToArray(), valdetorNotebook.StartBlock, tblNotebook.TblBlocks.ToArray());
                // The tenant is looked up only to name it in the log message. A null tenant leaves
                // the name empty.
                var tenant = Database.Tenants.FindTenantFromInvestigation(valdetorInvestigation.InvestigationId);
                Log.Information($"Bad notebook block order. Order has been recovered, please check Notebook: {tblNotebook.Name} in Investigation: {valdetorInvestigation.Name} in Tenant: {tenant?.Name}");
            }

            foreach (var block in orderedBlocks)
            {
                try
                {
                    // Each add has its own try, so one failing block is recorded under its id and
                    // the remaining blocks are still added.
                    valdetorNotebook.AddBlock(block, execute);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Block Execute error. Block Id: {block.BlockId}");

                    AddBlockLoadErrorSafely(valdetorInvestigation, tblNotebook, block.BlockId, ex, $"Block Execute error. Block Id: {block.BlockId}");
                }
            }

            foreach (var dashboardBlock in dashboardBlocks)
            {
                // The parent is searched among the blocks added to the notebook by now. A
                // dashboard block whose parent was skipped or failed to add is left out, and this
                // is not logged.
                dashboardBlock.Key.ParentBlock = valdetorNotebook.Blocks.FirstOrDefault(x => x.BlockId == dashboardBlock.Value);

                if (dashboardBlock.Key.ParentBlock != null)
                {
                    valdetorNotebook.AddBlock(dashboardBlock.Key, execute);
                }
            }
        }

        /// <summary>
        /// Recovers blocks which are not properly sorted based on their parent to the starting block.
        /// This is a last ditch effort to get the notebook loaded, but it is not guaranteed to be correct.
        /// </summary>
        /// <param name="blockArray"></param>
        /// <param name="startBlock"></param>
        /// <param name="tblBlocks"></param>
        /// <returns></returns>
        private static List<BaseBlock> RecoverBlockSortOrderBestPossible(BaseBlock[] blockArray, BaseBlock startBlock, TblBlock[] tblBlocks)
        {
            // Starts from the blocks in conversion order and walks their ids in that order. A
            // block whose stored parent is the start block moves to the front; a block whose
            // parent is in the list moves right after it; any other block moves to the end. For
            // example, [C, A, B] with A->S, B->A and C->B gives C after B, so [A, B, C]. A then
            // goes to the front and B after A, and the list stays [A, B, C].
            var orderedList = new List<BaseBlock>();
       
            if (blockArray == null)
            {
                return orderedList;
            }
       
            if (tblBlocks == null)
            {
                return orderedList;
            }
       
            orderedList.AddRange(blockArray);
            BaseBlock currentBlock;

            // The ids are copied from the input array because orderedList is reordered during the
            // loop. Each block is looked up in the unchanging blockArray, not in the moving list.
            Guid[] blockIdList = blockArray.Select(p => p.BlockId).ToArray();
            for (int i = 0; i < blockIdList.Length; i++)
            {
                var blockId = blockIdList[i];
                var dbBlock = tblBlocks.Where(p => p.BlockId == blockId).FirstOrDefault();
                var block = blockArray.Where(p => p.BlockId == blockId).FirstOrDefault();
       
                if (dbBlock != null && block != null)
                {
                    var parentGuid = dbBlock.ParentId;
                    // Every converted block is already in orderedList, so this finds nothing only
                    // when the stored parent is not among the converted blocks.
                    var parentBlock = orderedList.Where(p => p.BlockId == parentGuid).FirstOrDefault();

                    // The start block is not in orderedList, so it is checked by id before the
                    // parent lookup is used. Siblings of the start block end up in reverse order:
                    // A then B, both under S, gives [B, A].
                    if (parentGuid == startBlock.BlockId)
                    {
                        MoveToStartOfList(orderedList, block);
                    }
                    else if (parentBlock != null)
                    {
                        MoveBlockToRightAfterOtherBlock(orderedList, block, parentBlock);
                    }
                    else
                    {
                        // Move the block to the end of the list if the parent block isn't loaded yet.
                        MoveToEndOfList(orderedList, block);
                    }
                }
            }
       
            // Relinks every block to the one before it, starting from the start block. The
            // returned list is therefore a strict chain, even where the stored parents branched,
            // and it replaces the parents set by SetParentBlock.
            currentBlock = startBlock;
       
            for (int i = 0; i < orderedList.Count; i++)
            {
                var block = orderedList[i];
                block.ParentBlock = currentBlock;
                currentBlock = block;
            }
       
            return orderedList;
        }

        /// <summary>
        /// Will move the block to the right of the other block.
        /// </summary>
        /// <param name="orderedList"></param>
        /// <param name="block"></param>
        /// <param name="parentBlock"></param>
        private static void MoveBlockToRightAfterOtherBlock(List<BaseBlock> orderedList, BaseBlock block, BaseBlock parentBlock)
        {
            // The block is removed first so that the parent's index is measured without it; the
            // block is then inserted one place after the parent. For example, moving B after P in
            // [P, X, B] removes B to give [P, X], finds P at 0 and inserts at 1, giving [P, B, X].
            // If the parent is not in the list, IndexOf gives -1 and the block goes to index 0.
            if (parentBlock != null)
            {
                orderedList.Remove(block);
                var index = orderedList.IndexOf(parentBlock);
                var toIndex = index + 1;
                if (index < orderedList.Count)
                {
                    orderedList.Insert(toIndex, block);
                }
                else
                {
                    orderedList.Add(block);
                }
            }
        }

        /// <summary>
        /// Will move the block to the end of the list.
        /// </summary>
        /// <param name="orderedList"></param>
        /// <param name="block"></param>
        private static void MoveToEndOfList(List<BaseBlock> orderedList, BaseBlock block)
        {
            // Remove does nothing when the block is absent, so a block not yet in the list is
            // still appended once.
            orderedList.Remove(block);
            orderedList.Add(block);
        }

        /// <summary>
        /// Will move the block to the start of the list.
        /// </summary>
        /// <param name="orderedList"></param>
        /// <param name="block"></param>
        private static void MoveToStartOfList(List<BaseBlock> orderedList, BaseBlock block)
        {
            // Remove followed by Insert at 0 makes the block the first element, whether or not it
            // was in the list before.
            orderedList.Remove(block);
            orderedList.Insert(0, block);
        }

        /// <summary>
        /// Builds the chain greedily and makes exactly as many steps as there are blocks. Each step
        /// takes the first remaining block whose ParentBlock id equals the current id, then moves
        /// the current id to that block. For example, A-&gt;S and B-&gt;A gives [A, B]. The
        /// ParentBlock links must already be set, and any step that finds no block makes the whole
        /// result null.
        /// </summary>
        private static List<BaseBlock> SortBlocks(BaseBlock[] blockArray, ref Guid parentGuid)
        {
            var blockList = new List<BaseBlock>();
            blockList.AddRange(blockArray);

            var orderedList = new List<BaseBlock>();

            var blockCount = blockList.Count;

            for (var i = 0; i < blockCount; i++)
            {
                var block = FindNextBlock(parentGuid, blockList);

                if (block == null)
                {
                    // A block with no title is shown by its id in the warning.
                    var blockNames = string.Join(", ", blockList.Select(b => b.Title ?? b.BlockId.ToString()));
                    Log.Warning($"Block chain broken during loading - no block found with parent {parentGuid}. Remaining blocks: [{blockNames}]. Recovery will be attempted.");
                    return null;
                }
       
                blockList.Remove(block);
                orderedList.Add(block);
                parentGuid = block.BlockId;
            }

            return orderedList;
        }

        public static void AddBlockLoadErrorSafely(
            ValdetorInvestigation valdetorInvestigation,
            TblNotebook tblNotebook,
            TblBlock tblBlock,
            Exception ex,
            string errorMessage)
        {
            // Adds a load-error record for a notebook to the investigation's LoadErrors list,
            // taking the block id, title and operator name from the row when one is given. A null
            // investigation records nothing, and any exception thrown while building or adding the
            // record is swallowed, so this never throws to the caller.
            try
            {
                if (valdetorInvestigation != null)
                {
                    var errorRecord = new ValdetorInvestigationLoadError()
                    {
                        EntityType = EntityTypeEnum.Notebook
                    };

                    if (valdetorInvestigation != null)
                    {
                        errorRecord.Investigation = valdetorInvestigation;
                        errorRecord.InvestigationName = valdetorInvestigation.Name;
                        errorRecord.InvestigationId = valdetorInvestigation.InvestigationId;
                    }

                    if (tblNotebook != null)
                    {
                        errorRecord.NotebookName = tblNotebook.Name;
                        errorRecord.NotebookId = tblNotebook.NotebookId;
                    }

                    if (tblBlock != null)
                    {
                        errorRecord.BlockId = tblBlock.BlockId;
                        errorRecord.BlockTitle = tblBlock.BlockTitle;
                        errorRecord.BlockOperatorName = tblBlock.BlockOperatorName;
                    }

                    errorRecord.Ex = ex;
                    errorRecord.ErrorMessage = errorMessage;

                    ArgumentNullException.ThrowIfNull(valdetorInvestigation, nameof(valdetorInvestigation));
                    valdetorInvestigation.LoadErrors.Add(errorRecord);
                }
            }
            catch
            {
                // Suppress logging any exceptions in error logging - still do not throw ever!  
            }
        }

        public static void AddBlockLoadErrorSafely(ValdetorInvestigation valdetorInvestigation, TblNotebook tblNotebook, Guid blockId, Exception ex, string errorMessage)
        {
            // Same recording as the row-based overload, but used when only the block's id is
            // known, after conversion. Because of that, no block title or operator name is stored.
            try
            {
                if (valdetorInvestigation != null)
                {
                    var errorRecord = new ValdetorInvestigationLoadError()
                    {
                        EntityType = EntityTypeEnum.Notebook
                    };

                    if (valdetorInvestigation != null)
                    {
                        errorRecord.Investigation = valdetorInvestigation;
                        errorRecord.InvestigationName = valdetorInvestigation.Name;
                        errorRecord.InvestigationId = valdetorInvestigation.InvestigationId;
                    }

                    if (tblNotebook != null)
                    {
                        errorRecord.NotebookName = tblNotebook.Name;
                        errorRecord.NotebookId = tblNotebook.NotebookId;
                    }

                    errorRecord.BlockId = blockId;
                    errorRecord.Ex = ex;
                    errorRecord.ErrorMessage = errorMessage;

                    ArgumentNullException.ThrowIfNull(valdetorInvestigation, nameof(valdetorInvestigation));
                    valdetorInvestigation.LoadErrors.Add(errorRecord);
                }
            }
            catch
            {
                // Suppress logging any exceptions in error logging - still do not throw ever!  
            }
        }

        private static void SetParentBlock(BaseBlock block, List<BaseBlock> blockList, BaseBlock startBlock, ICollection<TblBlock> tblBlock)
        {
            // Matches the block to its row by id to read the stored ParentId. The result is the
            // start block when that id is the start block's, the converted block with that id when
            // one exists, and otherwise the start block with a warning. When no row matches,
            // ArgumentException is thrown.
            var dbBlock = tblBlock.FirstOrDefault(p => p.BlockId == block.BlockId);

            if (dbBlock != null)
            {
                var parentGuid = dbBlock.ParentId;

                if (parentGuid == startBlock.BlockId)
                {
                    block.ParentBlock = startBlock;
                    return;
                }
    
                var parentBlock = blockList.FirstOrDefault(p => p.BlockId == parentGuid);
    
                if (parentBlock == null)
                {
                    Log.Warning($"Couldn't find parent block: {parentGuid}. Block Title: {block.Title}. Assigning to start block as fallback.");
                    block.ParentBlock = startBlock;
                    return;
                }
    
                block.ParentBlock = parentBlock;
                return;
            }

            throw new ArgumentException($"Couldn't find parent tblBlock: {dbBlock}");
        }

        private static BaseBlock FindNextBlock(Guid parentId, IEnumerable<BaseBlock> blockList)
        {
            // A null list gives null, which SortBlocks treats as a broken chain.
            if (blockList == null)
            {
                return null;
            }

            // Returns the first match in list order. A block whose ParentBlock is null can never
            // be picked, so such a block always makes SortBlocks return null.
            return blockList.FirstOrDefault(p => p.ParentBlock != null && p.ParentBlock.BlockId == parentId);
        }

        private void SaveBlocks(ValdetorNotebook valdetorNotebook, TblNotebook notebook)
        {
            // Saves every regular block under the notebook's id, then every dashboard block, but
            // only when there is at least one regular block. When the model has no blocks, every
            // stored block row of the notebook is removed instead. Removal happens only in that
            // empty case.
            var blockIO = new BlockIO(ProjectId, Database);

            var blocks = valdetorNotebook.Blocks.ToList();

            if (blocks != null && blocks.Any())
            {
                foreach (var block in blocks)
                {
                    blockIO.SaveBlock(block, notebook.NotebookId);
                }

                var dashboardBlockList = valdetorNotebook.DashboardBlocks.ToList();

                if (dashboardBlockList != null)
                {
                    foreach (var dashboard in dashboardBlockList)
                    {
                        blockIO.SaveBlock(dashboard, notebook.NotebookId);
                    }
                }
            }
            else
            {
                foreach (var block in notebook.TblBlocks)
                {
                    blockIO.RemoveBlock(block);
                }
            }
        }

        //copy notebook
        internal TblNotebook CopyNotebook(
            TblNotebook sourceNotebook,
            Guid sourceMainAnalysisId,
            Guid destinationMainAnalysisId,
            Guid destinationProjectId,
            Guid destinationInvestigationId,
            Guid userId,
            string newName,
            decimal newOrder,
            Action<Dictionary<Guid, Guid>> mappingAction = null,
            Dictionary<CopyEvent, IProgress<int>> trackedProgress = null)
        {
            // The action is marked as a success only when a copy is returned. A null source
            // returns null without an outcome, and any exception is recorded as an error outcome
            // and also gives null, so callers must check for null.
            var log = ActionLog.StartLogAction("Copy", "NotebookIO.CopyNotebook", "Notebook");
            try
            {
                // Start tracking notebook progress
                IProgress<int> notebookPercentageTracker = null;
                // Progress is reported only when the caller passed a tracker for the notebook
                // event: 0 here, and 100 once the group links are copied.
                if (trackedProgress != null && trackedProgress.ContainsKey(CopyEvent.Notebook))
                {
                    notebookPercentageTracker = trackedProgress[CopyEvent.Notebook];
                    notebookPercentageTracker?.Report(0);
                }

                if (sourceNotebook != null)
                {
                    // The copy gets a new id, the given creator, investigation, name and order,
                    // and no modifier, modified date or loaded user navigations.
                    var newAnalysis = CopyHelper.ShallowCopy(sourceNotebook);
                    newAnalysis.DateModified = null;
                    newAnalysis.ModifiedBy = null;
                    newAnalysis.CreatedByNavigation = null;
                    newAnalysis.ModifiedByNavigation = null;
                    // Clear ThumbnailUrl as it contains source analysis path and will be generated later
                    newAnalysis.ThumbnailUrl = null;
                    newAnalysis.NotebookId = Guid.NewGuid();
                    newAnalysis.CreatedBy = userId;
                    newAnalysis.InvestigationId = destinationInvestigationId;
                    newAnalysis.Name = newName;
                    newAnalysis.NotebookOrder = newOrder;

                    // The row is added before the group links because those links point at the new
                    // NotebookId.
                    Database.Notebooks.Add(newAnalysis);

                    // Group membership is copied by name into the destination tenant. Each group
                    // of the source is linked through the tenant's group whose name matches
                    // ignoring case, or through a new group created with the source's name,
                    // description and flag. For example, a source group "Finance" reuses an
                    // existing tenant group "finance".
                    var entityGroups = Database.EntityGroups.GetAllGroupsByEntityId(sourceNotebook.NotebookId);

                    if (entityGroups != null && entityGroups.Any())
                    {
                        var groupIds = entityGroups.Select(x => x.GroupId);

                        var groups = Database.Groups.GetGroups(groupIds);

                        if (groups != null && groups.Any())
                        {
                            // Get the destination project. We need it for the tenant id.
                            var project = Database.Projects.GetById(destinationProjectId);

                            // A missing destination project throws here. The outer catch turns
                            // that into an error outcome and a null result, after the row has
                            // already been added.
                            ArgumentNullException.ThrowIfNull(project, nameof(project));

                            var tenantGroupList = Database.Groups.GetAllGroups(project.TenantId);

                            foreach (var group in groups)
                            {
                                var existingTenantGroup = tenantGroupList.FirstOrDefault(x => x.Name.Equals(group.Name, StringComparison.OrdinalIgnoreCase));

                                if (existingTenantGroup != null)
                                {
                                    Database.EntityGroups.Add(existingTenantGroup.GroupId, newAnalysis.NotebookId, (int)EntityTypeEnum.Notebook);
                                }
                                else
                                {
                                    var addedGroup = Database.Groups.AddGroup(project.TenantId, group.Name, group.Description, false, newAnalysis.CreatedBy, group.ValdetorOnly);
                                    Database.EntityGroups.Add(addedGroup.GroupId, newAnalysis.NotebookId, (int)EntityTypeEnum.Notebook);
                                }
                            }
                        }
                    }

                    // Complete notebook progress before moving to dashboard
                    notebookPercentageTracker?.Report(100);

                    // Copy the dashboard of the analysis first because in the copy blocks it will update the guid mapping to the panel ids
                    var dashboardIO = new DashboardIO(Database);
                    dashboardIO.CopyNotebookDashboard(destinationProjectId, sourceNotebook.NotebookId, newAnalysis.NotebookId, userId, trackedProgress);

                    // in the case that we are creating/importing a new analysis, the main notebook will be copied by MainNotebookIO.SaveMainNotebook which is after copying an analysis
                    // in which case, destinationMainAnalysisId would be Guid.Empty. If that's the case, don't copy most of the blocks, as it will be done when destinationMainAnalysisId is set
                    if (!destinationMainAnalysisId.Equals(Guid.Empty))
                    {
                        // Blocks are copied only when the destination main analysis id is set.
                        // Otherwise the returned row's TblBlocks are left as the shallow copy
                        // produced them.
                        var blockIO = new BlockIO(Database);
                        // Whenever CopyBlocks calls back with its mapping, the callback copies the
                        // dashboard panels with that mapping and then passes the mapping on to
                        // mappingAction, if one was given.
                        var copiedBlocks = blockIO.CopyBlocks(
                            sourceNotebook.NotebookId,
                            newAnalysis.NotebookId,
                            userId,
                            sourceMainAnalysisId,
                            destinationMainAnalysisId,
                            (mapping) =>
                            {
                                // Start tracking dashboard panel progress
                                IProgress<int> dashboardPanelPercentageTracker = null;
                                if (trackedProgress != null && trackedProgress.ContainsKey(CopyEvent.NotebookDashboardPanel))
                                {
                                    dashboardPanelPercentageTracker = trackedProgress[CopyEvent.NotebookDashboardPanel];
                                }

                                var dashboardPanelIO = new DashboardPanelIO(Database);
                                dashboardPanelIO.CopyDashboardPanel(sourceNotebook.NotebookId, newAnalysis.NotebookId, destinationProjectId, userId, mapping, dashboardPanelPercentageTracker);
                                mappingAction?.Invoke(mapping);
                            },
                            trackedProgress);

                        // The returned row's block collection is replaced with the copied blocks,
                        // so callers see the new blocks rather than earlier contents.
                        newAnalysis.TblBlocks.Clear();

                        foreach (var block in copiedBlocks)
                        {
                            newAnalysis.TblBlocks.Add(block);
                        }
                    }

                    ActionLog.OutcomeSuccess(log);
                    return newAnalysis;
                }
            }
            catch (Exception ex)
            {
                ActionLog.OutcomeError(log, ex);
            }

            return null;
        }

        /// <summary>
        /// a method to directly copy a notebook in database
        /// </summary>
        /// <param name="notebookId"></param>
        /// <param name="investigationId"></param>
        /// <param name="createdBy"></param>
        /// <param name="projectId"></param>
        /// <param name="guidMapList"></param>
        /// <param name="notebookOrder"></param>
        /// <returns></returns>
        public Guid DirectDatabaseCopyNotebook(Guid notebookId, Guid investigationId, Guid createdBy, Guid projectId, GuidMapList guidMapList, decimal? notebookOrder = null)
        {
            // The repository performs the whole copy, passing along the id map and an optional
            // order; a null order is forwarded as null. A null result throws ArgumentNullException
            // named "notebook", and otherwise the new notebook's id is returned.
            var copyNotebook = Database.Notebooks.CopyNoteBook(notebookId, investigationId, createdBy, projectId, guidMapList, notebookOrder);

            if (copyNotebook == null)
            {
                throw new ArgumentNullException("notebook");
            }

            return copyNotebook.NotebookId;
        }

        /// <summary>
        /// a method to directly copy a notebook in database
        /// </summary>
        /// <param name="notebook"></param>
        /// <param name="investigationId"></param>
        /// <param name="createdBy"></param>
        /// <param name="projectId"></param>
        /// <param name="guidMapList"></param>
        /// <returns></returns>
        public Guid DirectDatabaseCopyNotebook(TblNotebook notebook, Guid investigationId, Guid createdBy, Guid projectId, GuidMapList guidMapList)
        {
            // A null source row throws before the repository is called. A null copy result throws
            // ArgumentNullException named "copyNotebook", and otherwise the new notebook's id is
            // returned.
            if (notebook == null)
            {
                throw new ArgumentNullException("notebook");
            }

            var copyNotebook = Database.Notebooks.CopyNoteBook(notebook, investigationId, createdBy, projectId, guidMapList);

            if (copyNotebook == null)
            {
                throw new ArgumentNullException("copyNotebook");
            }

            return copyNotebook.NotebookId;
        }
    }
}
