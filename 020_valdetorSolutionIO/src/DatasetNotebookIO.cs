/*
 * Moves enrichment notebooks between ValdetorEnrichmentNotebook objects and TblEnrichmentNotebook
 * rows. Reads either go through DatasetPipelineIO, which loads a whole enrichment with its
 * notebooks, or through LoadEnrichmentNotebook. That method builds one notebook and, for notebooks
 * that are not engine-generated, its blocks via EnrichmentBlockIO. Saves insert or update the row
 * by EnrichmentNotebookId, then save the blocks through EnrichmentBlockIO and pass the notebook's
 * block ids to CleanUp. Deleting removes the blocks before the row, and copying lets the database
 * copy the row before loading the copy into the target enrichment.
 */
namespace valdetor.SolutionIO
{
    using valdetor.Actions;
    using valdetor.Engine.EnrichmentAPI;
    using valdetor.Engine.Helpers;
    using valdetor.Engine.Project;
    using jalleTia;
    using valdetor.DatabaseRepository.Implementation;
    using valdetor.DatabaseRepository.Models;
    using Serilog;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class DatasetNotebookIO
    {

        /// <summary>
        /// Each instance creates its own ActionLogScopedService here, and SaveBlocks hands it to
        /// EnrichmentBlockIO, so replacing ActionLog afterwards changes what later saves use.
        /// </summary>
        public DatasetNotebookIO(Guid tenantId, ValdetorDatabase database)
        {
            TenantId = tenantId;
            Database = database;
            if (ActionLog == null)
            {
                ActionLog = new ActionLogScopedService();
            }
        }

        public ActionLogScopedService ActionLog { get; set; }

        public Guid TenantId { get; set; }
        public ValdetorDatabase Database { get; set; }

        /// <summary>
        /// Returns the loaded enrichment's own NotebookList rather than a new list, so callers that
        /// change it change the enrichment's list. A missing enrichment, or any exception (which is
        /// logged), gives a new empty list instead.
        /// </summary>
        public List<ValdetorEnrichmentNotebook> GetEnrichmentNotebooks(Guid enrichmentId)
        {
            var answer = new List<ValdetorEnrichmentNotebook>();

            try
            {
                var datasetPipelineIO = new DatasetPipelineIO(Database);
                var enrichment = datasetPipelineIO.LoadEnrichment(enrichmentId);

                if (enrichment != null)
                    return enrichment.NotebookList;

            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
            return answer;
        }

        /// <summary>
        /// Loads the whole enrichment to find one notebook in it. Returns null when the notebook
        /// row, its enrichment, or a list entry with this id is missing. There is no try block
        /// here, unlike GetEnrichmentNotebooks.
        /// </summary>
        public ValdetorEnrichmentNotebook GetEnrichmentNotebook(Guid notebookId) {
            var notebook = Database.EnrichmentNotebooks.Get(notebookId);

            if (notebook != null) {
                var datasetPipelineIO = new DatasetPipelineIO(Database);
                var enrichment = datasetPipelineIO.LoadEnrichment(notebook.EnrichmentId);
                if (enrichment != null)
                    return enrichment.NotebookList.FirstOrDefault(x => x.EnrichmentNotebookId == notebookId);
            }

            return null;
        }

        /// <summary>
        /// Throws ArgumentNullException for an unknown notebook id; only NotebookOrder is written,
        /// and DateModified is left as it was.
        /// </summary>
        public void UpdateOrder(Guid enrichmentNotebookId, decimal notebookOrder) {
            var tblEnrichmentNotebook = Database.EnrichmentNotebooks.Get(enrichmentNotebookId);
            ArgumentNullException.ThrowIfNull(tblEnrichmentNotebook, nameof(tblEnrichmentNotebook));
            tblEnrichmentNotebook.NotebookOrder = notebookOrder;
            Database.EnrichmentNotebooks.Update(tblEnrichmentNotebook);
        }

        /// <summary>
        /// Saves Notebook to the database, update it if it exists already
        /// </summary>
        /// <param name="enrichmentNotebook"></param>
        public void SaveNotebook(ValdetorEnrichmentNotebook enrichmentNotebook)
        {
            // A null Enrichment throws ArgumentNullException. An enrichment id with no stored row
            // is logged and throws ArgumentException before anything is written.
            ArgumentNullException.ThrowIfNull(enrichmentNotebook.Enrichment, nameof(enrichmentNotebook.Enrichment));
            var tblEnrichment = Database.Enrichments.GetEnrichment(enrichmentNotebook.Enrichment.EnrichmentId);

            if (tblEnrichment != null)
                SaveNotebook(tblEnrichment, enrichmentNotebook);
            else
            {
                var description = $"Couldn't find enrichment for notebook: {enrichmentNotebook.EnrichmentNotebookId}";
                Log.Logger.Error(description);
                throw new ArgumentException(description);
            }
        }


        /// <summary>
        /// Upserts by EnrichmentNotebookId: an existing row goes to UpdateNotebook, otherwise a new
        /// row is built under tblEnrichment's id. A new row needs a Name, and CreatedBy is null
        /// when Database.Permissions is null.
        /// </summary>
        public void SaveNotebook(TblEnrichment tblEnrichment, ValdetorEnrichmentNotebook notebook)
        {
            var foundEnrichmentNotebook = Database.EnrichmentNotebooks.Get(notebook.EnrichmentNotebookId);
            if (foundEnrichmentNotebook != null)
                UpdateNotebook(notebook, foundEnrichmentNotebook);
            else
            {
                ArgumentNullException.ThrowIfNull(notebook.Name, nameof(notebook.Name));

                var tblEnrichmentNotebook = new TblEnrichmentNotebook()
                {
                    Name = notebook.Name,
                    Description = notebook.Description,
                    EnrichmentId = tblEnrichment.EnrichmentId,
                    EnrichmentNotebookId = notebook.EnrichmentNotebookId,
                    NotebookType = notebook.NotebookType,
                    NotebookOrder = notebook.NotebookOrder,
                    EngineGenerated = notebook.EngineGenerated,
                    DateCreated = DateTime.UtcNow,
                    CreatedBy = Database.Permissions?.UserId
                };

                var dbTblEnrichmentNotebook = Database.EnrichmentNotebooks.Add(tblEnrichmentNotebook);
                // Copies the creation date back from the row Add returned, so the in-memory
                // notebook matches what was stored.
                notebook.DateCreated = dbTblEnrichmentNotebook.DateCreated;
                // Blocks of engine-generated notebooks are not saved on insert, matching
                // LoadEnrichmentNotebook, which loads blocks only for notebooks that are not
                // engine-generated.
                if (!notebook.EngineGenerated)
                    SaveBlocks(notebook, dbTblEnrichmentNotebook);
            }
        }

        /// <summary>
        /// Saves every block under the notebook's id and collects the ids only after that loop, so
        /// any id SaveBlock assigned is included. Blocks still without an id are left out of the
        /// list given to CleanUp.
        /// </summary>
        private void SaveBlocks(ValdetorEnrichmentNotebook valdetorNotebook, TblEnrichmentNotebook notebook)
        {
            var notebookIO = new EnrichmentBlockIO(Database, ActionLog);
            foreach (var block in valdetorNotebook.Blocks)
            {
                notebookIO.SaveBlock(block, notebook.EnrichmentNotebookId);

            }
            var blockIds = valdetorNotebook.Blocks.Where(b => b.EnrichmentBlockId.HasValue).Select(b => b.EnrichmentBlockId.Value).ToList();

            notebookIO.CleanUp(blockIds, notebook.EnrichmentNotebookId);
        }


        /// <summary>
        /// The row is written and DateModified is set only when HasChanged finds a difference, but
        /// blocks are saved on every call, so block edits persist even when the notebook's own
        /// fields are unchanged.
        /// </summary>
        public void UpdateNotebook(ValdetorEnrichmentNotebook notebook, TblEnrichmentNotebook tblEnrichmentNotebook)
        {
            if (HasChanged(notebook, tblEnrichmentNotebook))
            {
                UpdateTblEnrichmentNotebook(notebook, tblEnrichmentNotebook);

                tblEnrichmentNotebook.DateModified = DateTime.UtcNow;
                Database.EnrichmentNotebooks.Update(tblEnrichmentNotebook);
                notebook.DateModified = tblEnrichmentNotebook.DateModified;
            }

            SaveBlocks(notebook, tblEnrichmentNotebook);
        }

        /// <summary>
        /// Copies each differing field from notebook onto tblEnrichmentNotebook and leaves the
        /// database write to the caller.
        /// </summary>
        public void UpdateTblEnrichmentNotebook(ValdetorEnrichmentNotebook notebook, TblEnrichmentNotebook tblEnrichmentNotebook)
        {
            WhatHasChangedResult result = new WhatHasChangedResult(); 
            if (tblEnrichmentNotebook.Description != notebook.Description)
            {
                result.Changes.Add("Description: " + tblEnrichmentNotebook.Description + " to " + notebook.Description);
                tblEnrichmentNotebook.Description = notebook.Description;
            }

            // A null Name throws here, after Description may already have been copied onto the
            // row.
            ArgumentNullException.ThrowIfNull(notebook.Name, nameof(notebook.Name));
            if (tblEnrichmentNotebook.Name != notebook.Name)
            {
                result.Changes.Add("Name: " + tblEnrichmentNotebook.Name + " to " + notebook.Name);
                tblEnrichmentNotebook.Name = notebook.Name;
            }

            if (tblEnrichmentNotebook.EnrichmentNotebookId != notebook.EnrichmentNotebookId)
            {
                result.Changes.Add($"NotebookId: {tblEnrichmentNotebook.EnrichmentNotebookId} to {notebook.EnrichmentNotebookId}");
                tblEnrichmentNotebook.EnrichmentNotebookId = notebook.EnrichmentNotebookId;
            }

            if (tblEnrichmentNotebook.NotebookType != notebook.NotebookType)
            {
                result.Changes.Add($"NotebookType: {tblEnrichmentNotebook.NotebookType} to {notebook.NotebookType}");
                tblEnrichmentNotebook.NotebookType = notebook.NotebookType;
            }

            if (tblEnrichmentNotebook.NotebookOrder != notebook.NotebookOrder)
            {
                result.Changes.Add($"NotebookOrder: {tblEnrichmentNotebook.NotebookOrder} to {notebook.NotebookOrder}");
                tblEnrichmentNotebook.NotebookOrder = notebook.NotebookOrder;
            }

            if (tblEnrichmentNotebook.EngineGenerated != notebook.EngineGenerated)
            {
                result.Changes.Add($"EngineGenerated: {tblEnrichmentNotebook.EngineGenerated} to {notebook.EngineGenerated}");
                tblEnrichmentNotebook.EngineGenerated = notebook.EngineGenerated;
            }

            // A null Enrichment leaves EnrichmentId untouched rather than clearing it.
            if (notebook.Enrichment != null && tblEnrichmentNotebook.EnrichmentId != notebook.Enrichment.EnrichmentId)
            {
                result.Changes.Add($"EnrichmentId: {tblEnrichmentNotebook.EnrichmentId} to {notebook.Enrichment.EnrichmentId}");
                tblEnrichmentNotebook.EnrichmentId = notebook.Enrichment.EnrichmentId;
            }
        }

        /// <summary>
        /// Compares the same fields that UpdateTblEnrichmentNotebook copies and stops at the first
        /// difference, so the two field lists need to match. With a null Enrichment, the last test
        /// compares the row's EnrichmentId against null instead of throwing.
        /// </summary>
        public static bool HasChanged(ValdetorEnrichmentNotebook notebook, TblEnrichmentNotebook tblEnrichmentNotebook)
        {
            if (tblEnrichmentNotebook.Description != notebook.Description)
                return true;

            if (tblEnrichmentNotebook.Name != notebook.Name)
                return true;

            if (tblEnrichmentNotebook.EnrichmentNotebookId != notebook.EnrichmentNotebookId)
                return true;

            if (tblEnrichmentNotebook.NotebookType != notebook.NotebookType)
                return true;

            if (tblEnrichmentNotebook.NotebookOrder != notebook.NotebookOrder)
                return true;

            if (tblEnrichmentNotebook.EngineGenerated != notebook.EngineGenerated)
                return true;

            if (tblEnrichmentNotebook.EnrichmentId != notebook.Enrichment?.EnrichmentId)
                return true;

            return false;
        }

        /// <summary>
        /// Deletes a notebook and it's children
        /// </summary>
        /// <param name="enrichmentNotebook"></param>
        public void DeleteNotebook(ValdetorEnrichmentNotebook enrichmentNotebook)
        {
            // Blocks are removed before the row; a notebook that is not stored is logged and
            // throws ArgumentException.
            var foundNotebook = Database.EnrichmentNotebooks.Get(enrichmentNotebook.EnrichmentNotebookId);
            if (foundNotebook != null)
            {
                DeleteNotebookBlocks(enrichmentNotebook);
                Database.EnrichmentNotebooks.Remove(foundNotebook);
            }
            else
            {
                var description = $"Couldn't find enrichment notebook: {enrichmentNotebook.EnrichmentNotebookId}";
                Log.Logger.Error(description);
                throw new ArgumentException(description);
            }
        }

        public void DeleteNotebookBlocks(ValdetorEnrichmentNotebook enrichmentNotebook)
        {
            // A null notebook is ignored; otherwise blocks are fetched by notebook id and removed
            // one at a time by block id.
            if (enrichmentNotebook != null)
            {
                // This does not delete the notebooks inside the pipeline steps or the blocks within them as those are currently reference counted.

                // Delete Blocks
                var blocks = Database.EnrichmentBlocks.GetBlocksInOrder(enrichmentNotebook.EnrichmentNotebookId);
                if (blocks != null)
                {
                    foreach (var block in blocks)
                    {
                        Database.EnrichmentBlocks.Remove(block.EnrichmentBlockId);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the notebook with this specified
        /// </summary>
        /// <param name="sourceEnrichmentNotebookId"></param>
        /// <param name="targetEnrichment"></param>
        /// <param name="userId"></param>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.ArgumentException"></exception>
        public void CopyEnrichmentNotebook(Guid sourceEnrichmentNotebookId, ValdetorEnrichment targetEnrichment, Guid userId)
        {
            // The database copies the row for the target enrichment and user, and a null result
            // throws ArgumentException. The returned row is then loaded with targetEnrichment and
            // added to it. If loading returns null, the notebook is not added.
            if (targetEnrichment == null)
            {
                throw new ArgumentNullException(nameof(targetEnrichment));
            }
            var sourceNotebook = Database.EnrichmentNotebooks.CopyEnrichmentNotebook(sourceEnrichmentNotebookId, targetEnrichment.EnrichmentId, userId);
            if (sourceNotebook == null)
            {
                throw new ArgumentException("Unable to copy notebook");
            }
            var notebook = LoadEnrichmentNotebook(sourceNotebook, targetEnrichment);
            if (notebook != null)
                targetEnrichment.AddNotebook(notebook);
        }

        /// <summary>
        /// Loads an enrichmentNotebook from the database to an valdetorEnrichmentNotebook
        /// </summary>
        /// <param name="tblNotebook"></param>
        /// <param name="enrichment"></param>
        /// <returns></returns>
        internal ValdetorEnrichmentNotebook? LoadEnrichmentNotebook(TblEnrichmentNotebook tblNotebook, ValdetorEnrichment enrichment)
        {
            // If anything throws, including a block error rethrown from the inner catch, the error
            // is logged and null is returned, so callers get either a full notebook or nothing.
            try
            {
                var result = new ValdetorEnrichmentNotebook();
                // add create date
                result.EnrichmentNotebookId = tblNotebook.EnrichmentNotebookId;
                result.Enrichment = enrichment;
                result.EngineGenerated = tblNotebook.EngineGenerated;
                result.DateCreated = tblNotebook.DateCreated;
                result.DateModified = tblNotebook.DateModified;
                result.Description = tblNotebook.Description;
                result.Name = tblNotebook.Name;
                result.NotebookOrder = tblNotebook.NotebookOrder;
                result.NotebookType = tblNotebook.NotebookType;

                if (!result.EngineGenerated)
                {
                    // Only load blocks manually created by the user

                    var blocks = Database.EnrichmentBlocks.GetBlocksInOrder(result.EnrichmentNotebookId);
                    var enrichmentBlocks = new List<EnrichmentBlock>();
                    // This EnrichmentBlockIO is built without ActionLog, unlike the one SaveBlocks
                    // uses.
                    var blockIO = new EnrichmentBlockIO(Database);
                    // A block that throws while loading is logged and stops the notebook loading,
                    // so a later save cannot remove the unloaded block from the database.
                    foreach (var tblBlock in blocks)
                    {
                        try
                        {
                            var block = blockIO.LoadEnrichmentBlock(tblBlock);
                            // Blocks that the loader returns as null are skipped rather than
                            // ending the load.
                            if (block != null)
                                enrichmentBlocks.Add(block);

                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Couldn't load enrichment block: {BlockId}", tblBlock.EnrichmentBlockId);
                            throw;
                        }
                    }
                    // Blocks are set only after all of them have loaded, so a failed block means
                    // no partly filled notebook is ever returned.
                    result.ReplaceBlocks(enrichmentBlocks.ToArray());
                }

                return result;
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
            return null;
        }

    }
}
