using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Serilog;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Repository for synchronizing investigation notebooks with notebook templates
    /// Identifies MISSING, OUTDATED, and ORPHANED notebooks, then adds, recreates and removes them.
    /// </summary>
    public class NotebookSyncRepository
    {
        private readonly ValdetorContext _context;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context">Database context</param>
        public NotebookSyncRepository(ValdetorContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// Synchronizes investigation notebooks with notebook templates
        /// Removes ORPHANED notebooks, recreates OUTDATED ones and adds MISSING ones
        /// </summary>
        /// <param name="investigationId">Investigation ID to analyze</param>
        /// <param name="templateIds">List of template IDs that should exist in the investigation</param>
        /// <param name="userId">User ID performing the sync</param>
        /// <param name="createNotebookCallback">Callback function to create new notebooks (takes template ID, returns created notebook)</param>
        /// <returns>Synchronization result with statistics and change messages</returns>
        public SyncResult SyncInvestigationNotebooksWithTemplates(Guid investigationId, List<Guid> templateIds, Guid userId, Func<Guid, TblNotebook> createNotebookCallback)
        {
            // An empty or null list returns before any query, so no notebooks are deleted. It does
            // not mean "remove everything". A null callback is also not reported in this case.
            if (templateIds == null || templateIds.Count == 0)
            {
                Log.Warning("No templates provided for sync - skipping");
                return new SyncResult();
            }

            if (createNotebookCallback == null)
            {
                throw new ArgumentNullException(nameof(createNotebookCallback), "Callback function to create notebooks is required");
            }

            try
            {
                Log.Information($"Starting notebook sync for investigation {investigationId} with {templateIds.Count} templates");

                // Get templates that should exist
                var expectedTemplates = _context.TblNotebookTemplates
                    .Where(t => templateIds.Contains(t.NotebookTemplateId))
                    .ToList();

                // Requested IDs with no template row are only logged and then ignored. Duplicate
                // IDs in templateIds also produce this mismatch, because each template is returned
                // once.
                if (expectedTemplates.Count != templateIds.Count)
                {
                    Log.Warning($"Expected {templateIds.Count} templates but found {expectedTemplates.Count} in database");
                }

                // Create dictionary for easy template lookup by ID
                var templatesById = expectedTemplates.ToDictionary(t => t.NotebookTemplateId);

                // Get existing notebooks for this investigation
                // First notebook is special (InvestigationId = NotebookId), others are regular notebooks
                var existingNotebooks = _context.TblNotebooks
                    .Where(n => n.InvestigationId == investigationId &&
                               n.NotebookId != investigationId && // Exclude the first notebook
                               n.Name != "~~MAIN~~") // Exclude the MAIN notebook
                    .ToList();

                Log.Information($"Found {existingNotebooks.Count} existing notebooks in investigation");

                // Lists to track what needs to be done
                var toAdd = new List<TblNotebookTemplate>();
                var toUpdate = new List<(TblNotebook Notebook, TblNotebookTemplate Template)>();
                var toRemove = new List<TblNotebook>();

                // Track which notebooks we've processed (for efficient orphan detection)
                var processedNotebooks = new Dictionary<Guid, TblNotebook>();

                // First, try to match existing notebooks by name
                foreach (var notebook in existingNotebooks)
                {
                    // Notebooks are matched to templates by name, not by template ID. If two
                    // notebooks share a template name, the later one overwrites the earlier entry,
                    // and only that later one is checked for update.
                    var matchingTemplate = expectedTemplates.FirstOrDefault(t => t.Name == notebook.Name);
                    if (matchingTemplate != null)
                    {
                        processedNotebooks[matchingTemplate.NotebookTemplateId] = notebook;
                    }
                }

                // Check each expected template
                foreach (var template in expectedTemplates)
                {
                    // Check if we have a notebook for this template
                    if (!processedNotebooks.ContainsKey(template.NotebookTemplateId))
                    {
                        // This template has no notebook - it needs to be ADDED
                        toAdd.Add(template);
                        Log.Information($"Template '{template.Name}' needs to be ADDED");
                    }
                }

                // Check for updates
                foreach (var kvp in processedNotebooks)
                {
                    var templateId = kvp.Key;
                    var notebook = kvp.Value;
                    // Always present, because processedNotebooks keys come only from
                    // expectedTemplates.
                    var template = templatesById[templateId];

                    // Check if template has been modified after notebook was created
                    var templateModified = template.DateModified.HasValue &&
                                         template.DateModified.Value > notebook.DateCreated;

                    // Check if notebook has proper blocks
                    bool notebookNeedsUpdate = false;
                    var expectedBlockCount = GetExpectedBlockCountFromMcl(template.MclText);
                    // This runs one count query per matched notebook.
                    var actualBlockCount = _context.TblBlocks.Count(b => b.NotebookId == notebook.NotebookId);

                    // Only a shortfall triggers a rebuild. If the template lists 5 blocks, a
                    // notebook with 3 is recreated and one with 7 is left alone.
                    if (actualBlockCount < expectedBlockCount)
                    {
                        notebookNeedsUpdate = true;
                        Log.Warning($"Notebook '{notebook.Name}' has {actualBlockCount} blocks but template expects {expectedBlockCount} - marking for update");
                    }

                    if (templateModified || notebookNeedsUpdate)
                    {
                        toUpdate.Add((notebook, template));
                        if (templateModified)
                        {
                            Log.Information($"Notebook '{notebook.Name}' needs UPDATE " +
                                          $"(template modified {template.DateModified:yyyy-MM-dd HH:mm}, " +
                                          $"notebook created {notebook.DateCreated:yyyy-MM-dd HH:mm})");
                        }
                    }
                }

                // Find notebooks that don't have matching templates (ORPHANED)
                foreach (var notebook in existingNotebooks)
                {
                    // A notebook counts as orphaned when its name matches none of the requested
                    // templates. A template that exists in the database but is not in templateIds
                    // therefore still causes its notebook to be deleted.
                    var hasMatchingTemplate = expectedTemplates.FirstOrDefault(t => t.Name == notebook.Name) != null;
                    if (!hasMatchingTemplate)
                    {
                        toRemove.Add(notebook);
                        Log.Information($"Notebook '{notebook.Name}' needs REMOVAL (no matching template)");
                    }
                }

                // Execute actions
                var result = new SyncResult();

                // PHASE 1: Remove orphaned notebooks FIRST
                foreach (var notebook in toRemove)
                {
                    // Each removal is saved on its own, so earlier deletions stay committed when a
                    // later one fails. Failures are reported in Messages instead of stopping the
                    // sync.
                    try
                    {
                        _context.TblNotebooks.Remove(notebook);
                        _context.SaveChanges();
                        Log.Information($"REMOVED notebook '{notebook.Name}' ({notebook.NotebookId})");
                        result.Deleted++;
                        result.Messages.Add($"Deleted: {notebook.Name}");
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, $"Error removing notebook '{notebook.Name}' ({notebook.NotebookId})");
                        result.Messages.Add($"Error deleting {notebook.Name}: {ex.Message}");
                    }
                }

                // PHASE 2: Update outdated notebooks
                foreach (var (notebook, template) in toUpdate)
                {
                    // The callback runs before the delete, so if the callback throws or returns
                    // null, the old notebook is kept and only an error message records it.
                    try
                    {
                        // Create updated notebook from template
                        var newNotebook = createNotebookCallback(template.NotebookTemplateId);
                        if (newNotebook == null)
                        {
                            throw new InvalidOperationException($"Notebook creation returned no notebook for template '{template.Name}'");
                        }

                        // Remove the existing notebook
                        _context.TblNotebooks.Remove(notebook);
                        _context.SaveChanges();

                        Log.Information($"Deleted outdated notebook '{notebook.Name}' ({notebook.NotebookId})");

                        Log.Information($"UPDATED notebook '{template.Name}' " +
                                      $"(old: {notebook.NotebookId}, new: {newNotebook.NotebookId})");

                        result.Updated++;
                        result.Messages.Add($"Updated: {template.Name}");
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, $"Error updating notebook '{notebook.Name}' ({notebook.NotebookId})");
                        result.Messages.Add($"Error updating {notebook.Name}: {ex.Message}");
                    }
                }

                // PHASE 3: Add missing notebooks
                foreach (var template in toAdd)
                {
                    try
                    {
                        // The callback is called once per missing template. A null return fails on
                        // NotebookId and is reported as an error for that template.
                        var newNotebook = createNotebookCallback(template.NotebookTemplateId);
                        Log.Information($"ADDED new notebook '{template.Name}' ({newNotebook.NotebookId})");
                        result.Added++;
                        result.Messages.Add($"Added: {template.Name}");
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, $"Error adding notebook for template '{template.Name}'");
                        result.Messages.Add($"Error adding {template.Name}: {ex.Message}");
                    }
                }

                Log.Information($"Notebook sync complete for investigation {investigationId}: " +
                              $"Added {result.Added}, Updated {result.Updated}, Deleted {result.Deleted}");

                return result;
            }
            catch (Exception ex)
            {
                // Per-notebook failures are caught inside the phases, so this only sees query or
                // lookup failures. It rethrows without losing the stack.
                Log.Error(ex, $"Error synchronizing notebooks for investigation {investigationId}");
                throw;
            }
        }

        /// <summary>
        /// Extract expected block count from MCL notebook definition
        /// </summary>
        /// <param name="mclText">MCL text to parse</param>
        /// <returns>Expected number of blocks in the notebook</returns>
        private int GetExpectedBlockCountFromMcl(string mclText)
        {
            // Zero expected blocks means the block-count check can never mark a notebook for
            // rebuild.
            if (string.IsNullOrEmpty(mclText))
            {
                return 0;
            }

            try
            {
                // Only the first entry of "Notebooks" is counted. For
                // {"Notebooks":[{"Blocks":[a,b,c]},{"Blocks":[d]}]} the result is 3. Property
                // names must match case exactly.
                using var doc = JsonDocument.Parse(mclText);
                var root = doc.RootElement;

                // MCL structure: Notebooks array contains Blocks arrays
                if (root.TryGetProperty("Notebooks", out var notebooksArray) &&
                    notebooksArray.ValueKind == JsonValueKind.Array &&
                    notebooksArray.GetArrayLength() > 0)
                {
                    var firstNotebook = notebooksArray[0];
                    if (firstNotebook.TryGetProperty("Blocks", out var blocksArray) &&
                        blocksArray.ValueKind == JsonValueKind.Array)
                    {
                        return blocksArray.GetArrayLength();
                    }
                }
            }
            catch (JsonException ex)
            {
                // Malformed JSON is logged and treated as zero blocks, so the sync continues.
                Log.Warning(ex, "Failed to parse MCL for block count extraction");
            }

            return 0;
        }
    }

    /// <summary>
    /// Result of synchronization between notebooks and templates.
    /// </summary>
    public class SyncResult
    {
        /// <summary>
        /// Number of notebooks added (new templates found)
        /// </summary>
        public int Added { get; set; }

        /// <summary>
        /// Number of notebooks updated (templates modified)
        /// </summary>
        public int Updated { get; set; }

        /// <summary>
        /// Number of notebooks deleted (orphaned notebooks)
        /// </summary>
        public int Deleted { get; set; }

        /// <summary>
        /// Total number of changes made
        /// </summary>
        public int TotalChanges => Added + Updated + Deleted;

        /// <summary>
        /// List of change messages for logging
        /// </summary>
        public List<string> Messages { get; set; } = new List<string>();

        /// <summary>
        /// String representation of the sync result
        /// </summary>
        public override string ToString()
        {
            // Messages and TotalChanges are not included.
            return $"Added: {Added}, Updated: {Updated}, Deleted: {Deleted}";
        }
    }
}
