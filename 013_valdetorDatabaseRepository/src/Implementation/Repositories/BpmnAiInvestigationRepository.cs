using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using Serilog;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Repository for AI BPMN Investigation persistence.
    /// The core job table (tbl_bpmn_ai_investigation), its supporting-file inputs
    /// (tbl_bpmn_ai_investigation_input), and its generated BPMN diagram outputs
    /// (tbl_bpmn_ai_investigation_output).
    /// </summary>
    public partial class BpmnAiInvestigationRepository
    {
        /// <summary>
        /// The Entity Framework database context
        /// </summary>
        protected readonly ValdetorContext Context;

        /// <summary>
        /// Initializes a new instance of the <see cref="BpmnAiInvestigationRepository"/> class.
        /// </summary>
        /// <param name="context">The Entity Framework database context</param>
        public BpmnAiInvestigationRepository(ValdetorContext context)
        {
            Context = context;
        }

        /// <summary>
        /// Lists all AI investigation jobs in a project, ordered by most recently modified first.
        /// </summary>
        /// <param name="projectId">The parent analysis (project) id</param>
        /// <returns>A list of AI investigation jobs</returns>
        public async Task<List<TblBpmnAiInvestigation>> ListByProjectAsync(Guid projectId)
        {
            try
            {
                return await Context.TblBpmnAiInvestigations
                    .Where(tbl_bpmn_ai_investigation => tbl_bpmn_ai_investigation.ProjectId == projectId)
                    .OrderByDescending(tbl_bpmn_ai_investigation => tbl_bpmn_ai_investigation.DateModified)
                    .ToListAsync();
            }
            catch (Exception ex)
            {
                // On failure the error is logged and an empty list is returned, so callers cannot
                // tell a query failure from a project with no jobs.
                Log.Error(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                return new List<TblBpmnAiInvestigation>();
            }
        }

        /// <summary>
        /// Lists every AI investigation job that is currently 'running', across all projects and
        /// tenants. Used by the shutdown / preview-release recovery scan to find jobs whose worker
        /// tasks were killed by a worker-pod recycle.
        /// </summary>
        /// <returns>All AI investigation jobs with 'running' last status</returns>
        public async Task<List<TblBpmnAiInvestigation>> ListActiveAsync()
        {
            try
            {
                // The "running" literal must match the status string that callers pass to
                // SetRunStatusAsync exactly, because the comparison is exact. There is no project
                // or tenant filter, so this scan covers every job.
                return await Context.TblBpmnAiInvestigations
                    .Where(tbl_bpmn_ai_investigation => tbl_bpmn_ai_investigation.LastRunStatus == "running")
                    .ToListAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                return new List<TblBpmnAiInvestigation>();
            }
        }

        /// <summary>
        /// Gets a single AI investigation job by id, validated against its parent analysis.
        /// </summary>
        /// <param name="bpmnAiInvestigationId">The AI investigation job id</param>
        /// <param name="projectId">The parent analysis (project) id</param>
        /// <returns>The job, or null if not found</returns>
        public async Task<TblBpmnAiInvestigation> GetAsync(Guid bpmnAiInvestigationId, Guid projectId)
        {
            try
            {
                // Returns null both when the job is not found and when the query fails.
                return await Context.TblBpmnAiInvestigations
                    .Where(tbl_bpmn_ai_investigation => tbl_bpmn_ai_investigation.BpmnAiInvestigationId == bpmnAiInvestigationId
                                                        && tbl_bpmn_ai_investigation.ProjectId == projectId)
                    .FirstOrDefaultAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                return null;
            }
        }

        /// <summary>
        /// Persists a new AI investigation job. Generates an id and timestamps if not supplied.
        /// </summary>
        /// <param name="investigation">The AI investigation job to create</param>
        /// <returns>The saved job, or null on failure</returns>
        public async Task<TblBpmnAiInvestigation> CreateAsync(TblBpmnAiInvestigation investigation)
        {
            try
            {
                // An empty Guid is treated as "not supplied" and replaced. Any other id is kept as
                // given, and a duplicate surfaces as a save failure, which returns null.
                if (investigation.BpmnAiInvestigationId == Guid.Empty)
                {
                    investigation.BpmnAiInvestigationId = Guid.NewGuid();
                }
                // default(DateTime) marks an unset timestamp. Caller-supplied values are kept.
                if (investigation.DateCreated == default)
                {
                    investigation.DateCreated = DateTime.UtcNow;
                }
                if (investigation.DateModified == default)
                {
                    investigation.DateModified = DateTime.UtcNow;
                }
                // If the save fails, the entity may stay tracked as Added in this context, and a
                // later SaveChangesAsync on the same context would try to insert it again.
                Context.TblBpmnAiInvestigations.Add(investigation);
                await Context.SaveChangesAsync();
                return investigation;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                return null;
            }
        }

        /// <summary>
        /// Updates an existing AI investigation job. Always refreshes DateModified.
        /// </summary>
        /// <param name="investigation">The AI investigation job to update</param>
        /// <returns>The saved job, or null on failure</returns>
        public async Task<TblBpmnAiInvestigation> UpdateAsync(TblBpmnAiInvestigation investigation)
        {
            try
            {
                // Always overwritten, even when the caller supplied a DateModified, so
                // ListByProjectAsync puts updated jobs first.
                investigation.DateModified = DateTime.UtcNow;
                // Update marks the whole entity as modified, so every column is written from the
                // object that is passed in, including fields the caller did not mean to change.
                Context.TblBpmnAiInvestigations.Update(investigation);
                await Context.SaveChangesAsync();
                return investigation;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                return null;
            }
        }

        /// <summary>
        /// Sets the last-run status and timestamps for a job. Pass null to leave LastRunStartedAt /
        /// LastRunFinishedAt unchanged for the corresponding parameter.
        /// </summary>
        /// <param name="bpmnAiInvestigationId">The AI investigation job id</param>
        /// <param name="status">The new last-run status</param>
        /// <param name="startedAt">When the run started (UTC), or null to leave unchanged</param>
        /// <param name="finishedAt">When the run finished (UTC), or null to leave unchanged</param>
        /// <returns>True if the update was applied</returns>
        public async Task<bool> SetRunStatusAsync(Guid bpmnAiInvestigationId, string status, DateTime? startedAt, DateTime? finishedAt)
        {
            try
            {
                // Found by id alone, with no project or tenant check, unlike GetAsync and
                // DeleteAsync.
                var partner = await Context.TblBpmnAiInvestigations
                    .FirstOrDefaultAsync(tbl_bpmn_ai_investigation => tbl_bpmn_ai_investigation.BpmnAiInvestigationId == bpmnAiInvestigationId);
                if (partner == null)
                {
                    return false;
                }
                // The status is always overwritten, including with null. Only the two timestamps
                // honour the null-means-unchanged rule.
                partner.LastRunStatus = status;
                // A null startedAt keeps the earlier value, so a finishing call can pass only
                // finishedAt and leave the start time as it was.
                if (startedAt.HasValue)
                {
                    partner.LastRunStartedAt = startedAt.Value;
                }
                if (finishedAt.HasValue)
                {
                    partner.LastRunFinishedAt = finishedAt.Value;
                }
                // Set here directly because this path saves the tracked entity and does not go
                // through UpdateAsync.
                partner.DateModified = DateTime.UtcNow;
                await Context.SaveChangesAsync();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                return false;
            }
        }

        /// <summary>
        /// Updates the EmailWhenDone opt-in for a job (the bell toggle on the list row).
        /// </summary>
        /// <param name="bpmnAiInvestigationId">The AI investigation job id</param>
        /// <param name="emailWhenDone">The new value</param>
        /// <returns>True if the update was applied</returns>
        public async Task<bool> SetEmailWhenDoneAsync(Guid bpmnAiInvestigationId, bool emailWhenDone)
        {
            try
            {
                // Found by id alone, with no project or tenant scope.
                var partner = await Context.TblBpmnAiInvestigations
                    .FirstOrDefaultAsync(tbl_bpmn_ai_investigation => tbl_bpmn_ai_investigation.BpmnAiInvestigationId == bpmnAiInvestigationId);
                if (partner == null)
                {
                    return false;
                }
                partner.EmailWhenDone = emailWhenDone;
                partner.DateModified = DateTime.UtcNow;
                await Context.SaveChangesAsync();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                return false;
            }
        }

        /// <summary>
        /// Deletes an AI investigation job after validating it against its parent analysis.
        /// </summary>
        /// <param name="bpmnAiInvestigationId">The AI investigation job id</param>
        /// <param name="projectId">The parent analysis (project) id</param>
        /// <returns>True if deleted, false if not found or scope mismatch</returns>
        public async Task<bool> DeleteAsync(Guid bpmnAiInvestigationId, Guid projectId)
        {
            try
            {
                // Both the job id and the project id must match, so an id from another project
                // gives false rather than a delete.
                var partner = await Context.TblBpmnAiInvestigations
                    .Where(tbl_bpmn_ai_investigation => tbl_bpmn_ai_investigation.BpmnAiInvestigationId == bpmnAiInvestigationId
                                                        && tbl_bpmn_ai_investigation.ProjectId == projectId)
                    .FirstOrDefaultAsync();
                if (partner == null)
                {
                    return false;
                }
                Context.TblBpmnAiInvestigations.Remove(partner);
                await Context.SaveChangesAsync();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                return false;
            }
        }

        /// <summary>
        /// Lists the supporting-file input links attached to an AI investigation job, oldest first.
        /// </summary>
        /// <param name="bpmnAiInvestigationId">The AI investigation job id</param>
        /// <returns>A list of input links</returns>
        public async Task<List<TblBpmnAiInvestigationInput>> ListInputsAsync(Guid bpmnAiInvestigationId)
        {
            try
            {
                // Oldest first by DateCreated. Rows that share a timestamp have no defined
                // relative order.
                return await Context.TblBpmnAiInvestigationInputs
                    .Where(tbl_bpmn_ai_investigation_input => tbl_bpmn_ai_investigation_input.BpmnAiInvestigationId == bpmnAiInvestigationId)
                    .OrderBy(tbl_bpmn_ai_investigation_input => tbl_bpmn_ai_investigation_input.DateCreated)
                    .ToListAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                return new List<TblBpmnAiInvestigationInput>();
            }
        }

        /// <summary>
        /// Attaches a supporting file to an AI investigation job. Generates an id and timestamp if
        /// not supplied.
        /// </summary>
        /// <param name="input">The input link to persist</param>
        /// <returns>The saved input link, or null on failure</returns>
        public async Task<TblBpmnAiInvestigationInput> AddInputAsync(TblBpmnAiInvestigationInput input)
        {
            try
            {
                // Same defaulting rule as CreateAsync: an empty id or a default timestamp is
                // filled in. There is no check for a duplicate job and file pair here.
                if (input.InputId == Guid.Empty)
                {
                    input.InputId = Guid.NewGuid();
                }
                if (input.DateCreated == default)
                {
                    input.DateCreated = DateTime.UtcNow;
                }
                Context.TblBpmnAiInvestigationInputs.Add(input);
                await Context.SaveChangesAsync();
                return input;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                return null;
            }
        }

        /// <summary>
        /// Counts how many supporting-file inputs an AI investigation job has. Used by the widget to
        /// heal a transient last-wins write race on the JSON merge-patch endpoint by retrying the
        /// whole attach round-trip until the actual DB row count matches the expected desired set.
        /// </summary>
        /// <param name="bpmnAiInvestigationId">The AI investigation job id</param>
        /// <returns>The number of input rows attached to the job</returns>
        public async Task<int> CountInputsAsync(Guid bpmnAiInvestigationId)
        {
            // No try/catch here, unlike the list and get methods: a database failure reaches the
            // caller as an exception instead of a default value, so a retry loop that compares
            // this count never mistakes a failed read for zero rows.
            return await Context.TblBpmnAiInvestigationInputs
                .CountAsync(tbl_bpmn_ai_investigation_input => tbl_bpmn_ai_investigation_input.BpmnAiInvestigationId == bpmnAiInvestigationId);
        }

        /// <summary>
        /// Removes every input row on a given AI investigation job that references a given supporting
        /// file. Called when the operator removes one supporting file from an AI investigation's
        /// attachment list so the saved attachment set matches the UI.
        /// </summary>
        /// <param name="bpmnAiInvestigationId">The AI investigation job id</param>
        /// <param name="supportingFileId">The supporting file id to unlink</param>
        /// <returns>The number of input rows removed</returns>
        public async Task<int> RemoveInputBySupportingFileAsync(Guid bpmnAiInvestigationId, Guid supportingFileId)
        {
            try
            {
                // Loads every matching row rather than the first one, so duplicate links to the
                // same file are all removed and all counted.
                var rows = await Context.TblBpmnAiInvestigationInputs
                    .Where(tbl_bpmn_ai_investigation_input => tbl_bpmn_ai_investigation_input.BpmnAiInvestigationId == bpmnAiInvestigationId
                                                                && tbl_bpmn_ai_investigation_input.SupportingFileId == supportingFileId)
                    .ToListAsync();
                // Returning early skips a SaveChangesAsync that would have nothing to write.
                if (rows.Count == 0)
                {
                    return 0;
                }
                Context.TblBpmnAiInvestigationInputs.RemoveRange(rows);
                await Context.SaveChangesAsync();
                return rows.Count;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                return 0;
            }
        }

        /// <summary>
        /// Counts how many AI investigation input rows reference a given supporting file. Used by
        /// the delete preview endpoint so the dialog can warn the operator before they confirm the
        /// delete.
        /// </summary>
        /// <param name="supportingFileId">The supporting file id</param>
        /// <returns>The number of input rows</returns>
        public async Task<int> CountInputsBySupportingFileAsync(Guid supportingFileId)
        {
            try
            {
                return await Context.TblBpmnAiInvestigationInputs
                    .CountAsync(tbl_bpmn_ai_investigation_input => tbl_bpmn_ai_investigation_input.SupportingFileId == supportingFileId);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                // Any failure to count returns 1 rather than 0, so a caller that warns on a
                // non-zero count still warns when the count is unknown.
                return 1;
            }
        }

        /// <summary>
        /// Returns whether an AI investigation job exists for a tenant, without loading it. Used by the
        /// worker's llm-proxy token-usage endpoint to authenticate the calling pod via its per-process
        /// ServicePrincipal JWT. The tenant check stops a pod of one tenant writing usage into another
        /// tenant's job.
        /// </summary>
        /// <param name="bpmnAiInvestigationId">The AI investigation job id</param>
        /// <param name="tenantId">The tenant id from the verified ServicePrincipal JWT</param>
        /// <returns>True if a job with this id exists under this tenant</returns>
        public async Task<bool> JobExistsAsync(Guid bpmnAiInvestigationId, Guid tenantId)
        {
            // No try/catch: a failed lookup surfaces as an exception rather than false. The match
            // requires both the job id and the tenant id, so an existing job under a different
            // tenant gives false.
            return await Context.TblBpmnAiInvestigations
                .AnyAsync(tbl_bpmn_ai_investigation => tbl_bpmn_ai_investigation.BpmnAiInvestigationId == bpmnAiInvestigationId
                                                        && tbl_bpmn_ai_investigation.TenantId == tenantId);
        }

        /// <summary>
        /// Returns whether an AI investigation job has any diagram output that belongs to the given
        /// tenant (a tbl_bpmn_diagram row linked through tbl_bpmn_ai_investigation_output), without
        /// loading rows.
        /// </summary>
        /// <param name="bpmnAiInvestigationId">The AI investigation job id</param>
        /// <param name="tenantId">The tenant id (defensive cross-tenant fence)</param>
        /// <returns>True if the job has at least one diagram output under this tenant</returns>
        public async Task<bool> HasPromotedDiagramAsync(Guid bpmnAiInvestigationId, Guid tenantId)
        {
            // First step loads only the diagram ids linked to the job. No try/catch, so database
            // errors reach the caller.
            var outputIds = await Context.TblBpmnAiInvestigationOutputs
                .Where(tbl_bpmn_ai_investigation_output => tbl_bpmn_ai_investigation_output.BpmnAiInvestigationId == bpmnAiInvestigationId)
                .Select(tbl_bpmn_ai_investigation_output => tbl_bpmn_ai_investigation_output.BpmnDiagramId)
                .ToListAsync();
            // With no output links there is nothing to test against the tenant, so the second
            // query is skipped.
            if (outputIds.Count == 0)
            {
                return false;
            }
            // The job's outputs count only when the linked diagram row carries the given tenant
            // id. A link whose diagram has another tenant id, or whose diagram row is absent, does
            // not count. The id list is sent into the query as a set to match against.
            return await Context.TblBpmnDiagrams
                .AnyAsync(tbl_bpmn_diagram => outputIds.Contains(tbl_bpmn_diagram.BpmnDiagramId)
                                              && tbl_bpmn_diagram.TenantId == tenantId);
        }

        /// <summary>
        /// Lists the generated-diagram output links of an AI investigation job, newest first.
        /// </summary>
        /// <param name="bpmnAiInvestigationId">The AI investigation job id</param>
        /// <returns>A list of output links</returns>
        public async Task<List<TblBpmnAiInvestigationOutput>> ListOutputsAsync(Guid bpmnAiInvestigationId)
        {
            try
            {
                // Newest first, so the most recent redraw comes first.
                return await Context.TblBpmnAiInvestigationOutputs
                    .Where(tbl_bpmn_ai_investigation_output => tbl_bpmn_ai_investigation_output.BpmnAiInvestigationId == bpmnAiInvestigationId)
                    .OrderByDescending(tbl_bpmn_ai_investigation_output => tbl_bpmn_ai_investigation_output.DateCreated)
                    .ToListAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                return new List<TblBpmnAiInvestigationOutput>();
            }
        }

        /// <summary>
        /// Records a newly generated BPMN diagram as a redraw of an AI investigation job. Generates an
        /// OutputId and sets DateCreated.
        /// </summary>
        /// <param name="bpmnAiInvestigationId">The AI investigation job id</param>
        /// <param name="bpmnDiagramId">The newly generated diagram id</param>
        /// <param name="sourceArtifactId">For Compare-to-Report widgets, the diagram ID of the artifact they were compared against.</param>
        /// <returns>The saved output link, or null on failure</returns>
        public async Task<TblBpmnAiInvestigationOutput> AddOutputAsync(Guid bpmnAiInvestigationId, Guid bpmnDiagramId, Guid? sourceArtifactId = null)
        {
            try
            {
                var output = new TblBpmnAiInvestigationOutput
                {
                    OutputId = Guid.NewGuid(),
                    BpmnAiInvestigationId = bpmnAiInvestigationId,
                    BpmnDiagramId = bpmnDiagramId,
                    SourceArtifactId = sourceArtifactId,
                    DateCreated = DateTime.UtcNow
                };
                Context.TblBpmnAiInvestigationOutputs.Add(output);
                await Context.SaveChangesAsync();
                // Runs only after the output row is saved. If this step throws, the catch returns
                // null even though the output row is already stored, so a null result does not
                // mean nothing was written.
                await StampDrawingOnCostRowsAsync(bpmnAiInvestigationId, bpmnDiagramId);
                return output;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                return null;
            }
        }
    
        /// <summary>
        /// Stamps the new drawing on the cost events of the job that have none yet, so their cost
        /// is reported against the drawing they produced.
        /// </summary>
        private async Task StampDrawingOnCostRowsAsync(Guid bpmnAiInvestigationId, Guid bpmnDiagramId)
        {
            await Context.TblCentralCostEvents
                .Where(tbl_central_cost_event => tbl_central_cost_event.JobId == bpmnAiInvestigationId
                    && tbl_central_cost_event.DrawingId == null)
                .ExecuteUpdateAsync(setters => setters
                    .SetProperty(tbl_central_cost_event => tbl_central_cost_event.DrawingId, (Guid?)bpmnDiagramId));
        }
}
}
