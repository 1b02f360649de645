/*
 * Deletes a project's datasets and other project data through EF Core set-based deletes, which run
 * straight against the database and skip the change tracker. Dataset ids and names are loaded once
 * at the start. Each dataset is then removed inside its own execution-strategy block and
 * transaction, so a failure rolls back only that dataset and leaves earlier datasets deleted.
 * After the loop, studio, report, investigation, action and gateway job rows tied to the project
 * are removed together, with child tables cleared ahead of their parents. The command timeout on
 * the shared Context is changed for the whole run and restored in the finally block.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    public partial class ProjectRepository : RepositoryPermissioned<TblProject>
    {
        /// <summary>
        /// Permanently delete all datasets in a project, each dataset with its dependent rows in
        /// its own transaction, reporting progress after every dataset. The project's remaining
        /// content is deleted afterwards in a single transaction.
        /// </summary>
        public async Task DeleteProjectDatasetsAsync(Guid projectId, IProgress<(int, int, string)> progress)
        {
            // Raise the command timeout for the bulk deletes and restore the previous value on exit.
            var originalTimeout = Context.Database.GetCommandTimeout();
            // Each ExecuteDeleteAsync below is a single statement over a whole table filter, so
            // one call can take far longer than a normal query.
            Context.Database.SetCommandTimeout(TimeSpan.FromMinutes(10));

            try
            {
                // Materialised with ToListAsync so that the count and names are fixed before any
                // deletes start, and only two columns are fetched. With no datasets the loop is
                // skipped and the method goes straight to the project-level pass.
                var datasets = await Context.TblDatasets
                    .Where(d => d.ProjectId == projectId)
                    .Select(d => new { d.DatasetId, d.DatasetName })
                    .ToListAsync();

                // The index drives progress reporting. For three datasets the reports are
                // (1,3,first), (2,3,second), (3,3,third).
                for (var i = 0; i < datasets.Count; i++)
                {
                    var dataset = datasets[i];

                    // A retrying execution strategy may run the whole lambda again after a
                    // transient failure. The transaction is therefore opened inside it, because EF
                    // Core rejects a user-started transaction that sits outside a retrying
                    // strategy.
                    await Context.Database.CreateExecutionStrategy().ExecuteAsync(async () =>
                    {
                        // Every ExecuteDeleteAsync in this block joins this transaction, so either
                        // all of this dataset's tables are cleared or none are.
                        using var tx = await Context.Database.BeginTransactionAsync();
                        try
                        {
                            // Pipelines that target the dataset go first, their queue rows
                            // before them, ahead of the dataset row.
                            var pipelineIds = Context.TblDatasetPipelines
                                .Where(p => p.TargetDatasetId == dataset.DatasetId)
                                .Select(p => p.DatasetPipelineId);

                            // pipelineIds is a deferred IQueryable, so Contains becomes a SQL
                            // subquery. It must run while the pipeline rows still exist, or it
                            // would match nothing and leave the queue rows behind.
                            await Context.TblDatasetPipelineQueues
                                .Where(q => pipelineIds.Contains(q.DatasetPipelineId))
                                .ExecuteDeleteAsync();

                            await Context.TblDatasetPipelines
                                .Where(p => p.TargetDatasetId == dataset.DatasetId)
                                .ExecuteDeleteAsync();

                            // These tables are filtered directly on DatasetId and need no
                            // subquery. All of them must be cleared before the dataset row itself.
                            await Context.TblDatasetSelectors
                                .Where(s => s.DatasetId == dataset.DatasetId)
                                .ExecuteDeleteAsync();

                            await Context.TblDatasetActivityInfos
                                .Where(a => a.DatasetId == dataset.DatasetId)
                                .ExecuteDeleteAsync();

                            await Context.TblDatasetAttributeViews
                                .Where(a => a.DatasetId == dataset.DatasetId)
                                .ExecuteDeleteAsync();

                            await Context.TblDatasetEdgeInfos
                                .Where(e => e.DatasetId == dataset.DatasetId)
                                .ExecuteDeleteAsync();

                            await Context.TblDatasetUserActivities
                                .Where(u => u.DatasetId == dataset.DatasetId)
                                .ExecuteDeleteAsync();

                            await Context.TblDatasetVariantInfos
                                .Where(v => v.DatasetId == dataset.DatasetId)
                                .ExecuteDeleteAsync();

                            await Context.TblGatewayJobUpdateDatasets
                                .Where(g => g.DatasetId == dataset.DatasetId)
                                .ExecuteDeleteAsync();

                            // Dataset last, so the earlier metadata/queue/pipeline rows are
                            // gone before any FK constraint that still fires on the parent.
                            await Context.TblDatasets
                                .Where(d => d.DatasetId == dataset.DatasetId)
                                .ExecuteDeleteAsync();

                            // Committed per dataset, so a later failure cannot undo this dataset's
                            // removal.
                            await tx.CommitAsync();
                        }
                        catch
                        {
                            // Rolling back and rethrowing lets the execution strategy decide
                            // whether to retry. A non-transient error leaves the method, skips
                            // this dataset's progress report and the project-level pass, and still
                            // reaches the finally block.
                            await tx.RollbackAsync();
                            throw;
                        }
                    });

                    // The null-conditional call lets callers pass no progress sink. The report
                    // comes only after the commit, so a count of k means k datasets are already
                    // gone.
                    progress?.Report((i + 1, datasets.Count, dataset.DatasetName));
                }

                // This block runs even when the project had no datasets.
                await Context.Database.CreateExecutionStrategy().ExecuteAsync(async () =>
                {
                    // One transaction covers every project-level table, so any failure here
                    // restores all the rows deleted in this block.
                    await using var tx = await Context.Database.BeginTransactionAsync();
                    try
                    {
                        await Context.TblStudioTabs
                            .Where(t => t.ProjectId == projectId)
                            .ExecuteDeleteAsync();

                        await Context.TblValdetorLists
                            .Where(l => l.ProjectId == projectId)
                            .ExecuteDeleteAsync();

                        // This is a deferred query that each tile child delete uses as a subquery.
                        // Those deletes must run before the tiles themselves are removed.
                        var tileIds = Context.TblStudioDashboardTiles
                            .Where(t => t.ProjectId == projectId)
                            .Select(t => t.StudioDashboardTileId);

                        await Context.TblTileStatisticValues
                            .Where(v => tileIds.Contains(v.StudioDashboardTileId.Value))
                            .ExecuteDeleteAsync();

                        await Context.TblTileWebLinks
                            .Where(w => tileIds.Contains(w.StudioDashboardTileId.Value))
                            .ExecuteDeleteAsync();

                        await Context.TblTileDataFlowStatisticValues
                            .Where(v => tileIds.Contains(v.StudioDashboardTileId.Value))
                            .ExecuteDeleteAsync();

                        await Context.TblTileDataFlowAttributes
                            .Where(a => tileIds.Contains(a.StudioDashboardTileId.Value))
                            .ExecuteDeleteAsync();

                        // These child tables allow a null tile id, so rows with null are excluded
                        // before .Value is read.
                        await Context.TblBpmnFlowElements
                            .Where(e => e.StudioDashboardTileId != null && tileIds.Contains(e.StudioDashboardTileId.Value))
                            .ExecuteDeleteAsync();

                        await Context.TblJourneyFlowDataSources
                            .Where(d => d.StudioDashboardTileId != null && tileIds.Contains(d.StudioDashboardTileId.Value))
                            .ExecuteDeleteAsync();

                        await Context.TblProcessFlowDataSources
                            .Where(d => d.StudioDashboardTileId != null && tileIds.Contains(d.StudioDashboardTileId.Value))
                            .ExecuteDeleteAsync();

                        await Context.TblStudioDashboardTiles
                            .Where(t => t.ProjectId == projectId)
                            .ExecuteDeleteAsync();

                        await Context.TblStudioDashboardTabs
                            .Where(t => t.ProjectId == projectId)
                            .ExecuteDeleteAsync();

                        var reportIds = Context.TblReports
                            .Where(r => r.ProjectId == projectId)
                            .Select(r => r.ReportId);

                        // runIds is a deferred subquery over runs for this project. Every run
                        // child table below is cleared before TblReportExecutionRuns itself.
                        var runIds = Context.TblReportExecutionRuns
                            .Where(r => r.ProjectId == projectId)
                            .Select(r => r.ReportExecutionRunId);

                        // The run id is nullable on steps, and steps with no run are not matched.
                        await Context.TblReportExecutionSteps
                            .Where(s => s.ReportExecutionRunId.HasValue && runIds.Contains(s.ReportExecutionRunId.Value))
                            .ExecuteDeleteAsync();

                        await Context.TblReportExecutionResults
                            .Where(r => runIds.Contains(r.ReportExecutionRunId))
                            .ExecuteDeleteAsync();

                        await Context.TblReportMainDataframeInstructions
                            .Where(d => runIds.Contains(d.ReportExecutionRunId))
                            .ExecuteDeleteAsync();

                        await Context.TblReportDatasetDataTables
                            .Where(d => runIds.Contains(d.ReportExecutionRunId))
                            .ExecuteDeleteAsync();

                        await Context.TblReportBaseLibraries
                            .Where(r => runIds.Contains(r.ReportExecutionRunId))
                            .ExecuteDeleteAsync();

                        await Context.TblReportPools
                            .Where(p => p.ProjectId == projectId)
                            .ExecuteDeleteAsync();

                        // Runs are removed only after their steps, results, instructions, data
                        // tables and base libraries, which all reached them through runIds.
                        await Context.TblReportExecutionRuns
                            .Where(r => r.ProjectId == projectId)
                            .ExecuteDeleteAsync();

                        await Context.TblReportActions
                            .Where(a => a.ProjectId == projectId)
                            .ExecuteDeleteAsync();

                        await Context.TblReportAlternations
                            .Where(a => a.ProjectId == projectId)
                            .ExecuteDeleteAsync();

                        await Context.TblReportDashboards
                            .Where(d => d.ProjectId == projectId)
                            .ExecuteDeleteAsync();

                        await Context.TblReportColumns
                            .Where(c => c.ProjectId == projectId)
                            .ExecuteDeleteAsync();

                        // Reports go after their columns, dashboards, alternations and actions,
                        // each of which is filtered on the same ProjectId.
                        await Context.TblReports
                            .Where(r => r.ProjectId == projectId)
                            .ExecuteDeleteAsync();

                        await Context.TblValdetorNotebooks
                            .Where(n => n.ProjectId == projectId)
                            .ExecuteDeleteAsync();

                        // Gateway jobs are found through investigations, so their ids are read
                        // before the investigations are deleted.
                        var gatewayJobIds = await Context.TblGatewayJobs
                            .Where(j => Context.TblInvestigations.Any(i => i.ProjectId == projectId && i.InvestigationId == j.InvestigationId))
                            .Select(j => j.GatewayJobId)
                            .ToListAsync();

                        // Clearing both investigation links first means no row in the set still
                        // points at another, so the following delete does not depend on the order
                        // of rows within the set.
                        await Context.TblInvestigations
                            .Where(i => i.ProjectId == projectId)
                            .ExecuteUpdateAsync(s => s
                                .SetProperty(i => i.DerivedFromInvestigationId, (Guid?)null)
                                .SetProperty(i => i.OriginalInvestigationId, (Guid?)null));

                        await Context.TblInvestigations
                            .Where(i => i.ProjectId == projectId)
                            .ExecuteDeleteAsync();

                        await Context.TblDatasetCalculatedColumns
                            .Where(c => c.ProjectId == projectId)
                            .ExecuteDeleteAsync();

                        await Context.TblDatasetCalculatedStatistics
                            .Where(s => s.ProjectId == projectId)
                            .ExecuteDeleteAsync();

                        // Favourite-user rows for the project's actions are matched through an
                        // EXISTS-style subquery on TblActions.
                        await Context.TblActionFavouriteUsers
                            .Where(f => Context.TblActions.Any(a => a.ProjectId == projectId && a.ActionId == f.ActionId))
                            .ExecuteDeleteAsync();

                        // Both id queries are deferred and must be used before actions and action
                        // groups are deleted further down.
                        var actionIds = Context.TblActions
                            .Where(a => a.ProjectId == projectId)
                            .Select(a => a.ActionId);
                        // A group belongs to the project either through ProjectId or through a
                        // ReportProjectId that is present and equal to it.
                        var actionGroupIds = Context.TblActionGroups
                            .Where(g => g.ProjectId == projectId || (g.ReportProjectId.HasValue && g.ReportProjectId.Value == projectId))
                            .Select(g => g.ActionGroupId);

                        await Context.TblActionFavouriteUsers
                            .Where(f => actionIds.Contains(f.ActionId))
                            .ExecuteDeleteAsync();

                        // A pack row is deleted if it points at either a project action or a
                        // project action group.
                        await Context.TblActionPackIds
                            .Where(p => actionIds.Contains(p.ActionId) || actionGroupIds.Contains(p.ActionGroupId))
                            .ExecuteDeleteAsync();

                        await Context.TblActionComments
                            .Where(c => actionIds.Contains(c.ActionId))
                            .ExecuteDeleteAsync();

                        // Uses the same predicate as actionGroupIds, and runs after the pack rows
                        // that referenced these groups.
                        await Context.TblActionGroups
                            .Where(g => g.ProjectId == projectId || (g.ReportProjectId.HasValue && g.ReportProjectId.Value == projectId))
                            .ExecuteDeleteAsync();

                        await Context.TblActions
                            .Where(a => a.ProjectId == projectId)
                            .ExecuteDeleteAsync();

                        // gatewayJobIds was materialised before the investigations were deleted,
                        // so it still holds the ids and is sent as parameters. An empty list
                        // matches no rows.
                        await Context.TblGatewayJobAttributes
                            .Where(a => Context.TblGatewayJobs.Any(j => gatewayJobIds.Contains(j.GatewayJobId) && j.GatewayJobId == a.GatewayJobId))
                            .ExecuteDeleteAsync();

                        await Context.TblGatewayJobUpdateDatasets
                            .Where(u => gatewayJobIds.Contains(u.GatewayJobId))
                            .ExecuteDeleteAsync();

                        // Gateway jobs are removed last, after the attribute and update-dataset
                        // rows that reference them.
                        await Context.TblGatewayJobs
                            .Where(j => gatewayJobIds.Contains(j.GatewayJobId))
                            .ExecuteDeleteAsync();

                        // Committing here makes the project-level pass durable as a whole.
                        await tx.CommitAsync();
                    }
                    catch
                    {
                        // Rolls back every project-level delete and rethrows to the execution
                        // strategy. By this point, all dataset deletes are already committed.
                        await tx.RollbackAsync();
                        throw;
                    }
                });
            }
            finally
            {
                // This runs on success and on failure alike, so the ten-minute timeout never
                // outlives the call on this context.
                Context.Database.SetCommandTimeout(originalTimeout);
            }
        }
    }
}
