using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;
using valdetor.SuperLogging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Repository for managing notebook execution cache
    /// </summary>
    public class NotebookExecutionRepository : Repository<TblNotebookExecution>
    {
        public NotebookExecutionRepository(ValdetorContext context) : base(context)
        {
        }

        /// <summary>
        /// Upsert execution cache - update if exists, insert if not
        /// </summary>
        /// <param name="notebookId">Notebook ID</param>
        /// <param name="baseKnowledgeJson">Serialized base knowledge</param>
        /// <param name="dateUpdated">Date and time of execution</param>
        /// <param name="executionDurationMs">Execution duration in milliseconds</param>
        /// <param name="baseKnowledgeLength">Length of base knowledge in characters</param>
        /// <param name="sectionCount">Number of sections in base knowledge</param>
        /// <param name="estimatedTokens">Estimated token count for base knowledge</param>
        /// <param name="actualTokens">Actual token count from LLM (null if unavailable)</param>
        /// <returns>Task</returns>
        public async Task UpsertAsync(Guid notebookId, string baseKnowledgeJson, DateTime dateUpdated,
            long executionDurationMs, int baseKnowledgeLength, int sectionCount, int estimatedTokens, int? actualTokens = null)
        {
            // Looks up the one cache row for this notebook. Every method here assumes a notebook
            // has at most one execution row.
            var existing = Context.TblNotebookExecutions
                .FirstOrDefault(e => e.NotebookId == notebookId);

            // Both branches check that the notebook still exists. A notebook deleted between
            // execution and caching never gets a row, and an existing row for it is removed
            // instead of refreshed.
            if (existing != null)
            {
                // Verify notebook still exists before updating
                var notebookExists = Context.TblNotebooks.Any(n => n.NotebookId == notebookId);
                if (!notebookExists)
                {
                    Log.Warning($"Found orphaned execution cache for deleted notebook {notebookId} - removing stale record");
                    Context.TblNotebookExecutions.Remove(existing);
                    // Saves and returns at once, so the knowledge passed in is discarded rather
                    // than written.
                    await Context.SaveChangesAsync();
                    return;
                }

                existing.BaseKnowledge = baseKnowledgeJson;
                existing.DateUpdated = dateUpdated;
                // The duration is held in a nullable int column, so the long argument is narrowed
                // here.
                existing.ExecutionDurationMs = (int?)executionDurationMs;
                existing.BaseKnowledgeLength = baseKnowledgeLength;
                existing.SectionCount = sectionCount;
                existing.EstimatedTokens = estimatedTokens;
                // Every statistic is replaced rather than merged, so a null actualTokens clears
                // any earlier actual count.
                existing.ActualTokens = actualTokens;
                // OutputData is intentionally left unchanged here
                Context.TblNotebookExecutions.Update(existing);
            }
            else
            {
                // Verify notebook exists before creating execution cache
                var notebookExists = Context.TblNotebooks.Any(n => n.NotebookId == notebookId);
                if (!notebookExists)
                {
                    Log.Warning($"Cannot cache base knowledge - notebook {notebookId} no longer exists (likely deleted)");
                    // Nothing is created or saved, and the caller gets no exception, only this
                    // warning.
                    return;
                }

                var execution = new TblNotebookExecution
                {
                    NotebookId = notebookId,
                    BaseKnowledge = baseKnowledgeJson,
                    OutputData = null, // Will be populated later by output execution
                    DateUpdated = dateUpdated,
                    ExecutionDurationMs = (int?)executionDurationMs,
                    BaseKnowledgeLength = baseKnowledgeLength,
                    SectionCount = sectionCount,
                    EstimatedTokens = estimatedTokens,
                    ActualTokens = actualTokens
                };
                // Insert and update both commit through the single save below.
                await Context.TblNotebookExecutions.AddAsync(execution);
            }

            await Context.SaveChangesAsync();
        }

        /// <summary>
        /// Remove orphaned execution cache records where the notebook no longer exists
        /// This should be called periodically or on application startup to clean up stale data
        /// </summary>
        /// <returns>Number of orphaned records removed</returns>
        public async Task<int> CleanupOrphanedExecutionsAsync()
        {
            // Errors are logged and rethrown, so callers still see the failure.
            try
            {
                // Find execution records where the notebook doesn't exist
                var orphaned = await Context.TblNotebookExecutions
                    .Where(e => !Context.TblNotebooks.Any(n => n.NotebookId == e.NotebookId))
                    .ToListAsync();

                // When nothing is orphaned, this returns zero without calling SaveChanges.
                if (orphaned.Count == 0)
                {
                    return 0;
                }

                Log.Warning($"Found {orphaned.Count} orphaned notebook execution cache records - removing stale references");

                // Writes one log line per orphan, with its notebook id and last update time,
                // before deleting anything.
                foreach (var orphan in orphaned)
                {
                    Log.Information($"Removing orphaned execution cache for notebook {orphan.NotebookId} (last updated {orphan.DateUpdated:yyyy-MM-dd HH:mm:ss})");
                }

                // All orphans are removed in one SaveChanges call rather than one call per row.
                Context.TblNotebookExecutions.RemoveRange(orphaned);
                await Context.SaveChangesAsync();

                Log.Information($"Cleanup complete: removed {orphaned.Count} orphaned execution cache records");

                return orphaned.Count;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during orphaned execution cache cleanup");
                throw;
            }
        }

        /// <summary>
        /// Get all base knowledge for an investigation (for cumulative context)
        /// </summary>
        /// <param name="investigationId">Investigation ID</param>
        /// <returns>Ordered list of (notebookId, baseKnowledge) tuples</returns>
        public async Task<List<(Guid notebookId, string baseKnowledge)>> GetBaseKnowledgeForInvestigationAsync(Guid investigationId)
        {
            // Filtering runs in the database. Rows with null base knowledge are skipped, so
            // notebooks without cached knowledge are absent from the result.
            var results = await Context.TblNotebookExecutions
                .Include(ne => ne.Notebook)
                .Where(ne => ne.Notebook.InvestigationId == investigationId)
                .Where(ne => ne.BaseKnowledge != null) // Only notebooks with valid base knowledge
                .ToListAsync();

            // Sorting happens in memory after loading. Rows with equal NotebookOrder keep the
            // order the database returned them in.
            return results
                .OrderBy(ne => ne.Notebook.NotebookOrder)
                .Select(x => (x.NotebookId, x.BaseKnowledge))
                .ToList();
        }

        /// <summary>
        /// Get all execution records for an investigation (for edit route optimization)
        /// Returns a dictionary keyed by notebook ID for O(1) lookup
        /// </summary>
        /// <param name="investigationId">Investigation ID</param>
        /// <returns>Dictionary of notebook ID to TblNotebookExecution</returns>
        public async Task<Dictionary<Guid, TblNotebookExecution>> GetExecutionsForInvestigationAsync(Guid investigationId)
        {
            // ToDictionaryAsync throws if two rows share a NotebookId. An investigation with no
            // rows yields an empty dictionary.
            return await Context.TblNotebookExecutions
                .Where(ne => ne.Notebook.InvestigationId == investigationId)
                .ToDictionaryAsync(x => x.NotebookId, x => x);
        }

        /// <summary>
        /// Delete execution cache for a notebook
        /// </summary>
        /// <param name="notebookId">Notebook ID</param>
        /// <returns>Task</returns>
        public async Task DeleteExecutionAsync(Guid notebookId)
        {
            try
            {
                // If no row exists, nothing is saved or logged.
                var execution = await Context.TblNotebookExecutions
                    .FirstOrDefaultAsync(e => e.NotebookId == notebookId);

                if (execution != null)
                {
                    Context.TblNotebookExecutions.Remove(execution);
                    await Context.SaveChangesAsync();
                    Log.Information($"Deleted execution cache for notebook {notebookId}");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error deleting execution cache for notebook {notebookId}");
                throw;
            }
        }

        /// <summary>
        /// Delete execution cache for a notebook synchronously (use sparingly)
        /// </summary>
        /// <param name="notebookId">Notebook ID</param>
        public void DeleteExecutionsForNotebook(Guid notebookId)
        {
            try
            {
                // Blocking counterpart of DeleteExecutionAsync. A missing row is likewise a silent
                // no-op.
                var execution = Context.TblNotebookExecutions
                    .FirstOrDefault(e => e.NotebookId == notebookId);

                if (execution != null)
                {
                    Context.TblNotebookExecutions.Remove(execution);
                    Context.SaveChanges();
                    Log.Information($"Deleted execution cache for notebook {notebookId}");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error deleting execution cache for notebook {notebookId}");
                throw;
            }
        }
    }
}
