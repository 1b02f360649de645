/*
 * Deletes a project and every row tied to it, either through its ProjectId or through chains of
 * child IDs, all inside one database transaction. The ID sets are built as deferred queries that
 * each bulk delete embeds as a subquery, so they are evaluated against the database at the moment
 * of each delete. Steps run from children to parents, so rows carrying a parent's ID are removed
 * while that parent still exists to be matched. A private helper clears datasets and pipelines,
 * using the caller's transaction.
 */
using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using valdetor.Api.Dto;
using valdetor.Roles;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	public partial class ProjectRepository : RepositoryPermissioned<TblProject>
	{
		/// <summary>
		/// Bulk deletes with ExecuteDeleteAsync send DELETE statements directly and skip the change
		/// tracker, so tracked entities in this context are not updated. An unknown projectId
		/// matches no rows, and the method commits an empty transaction.
		/// </summary>
		public async Task DeleteProjectAsync(Guid projectId)
		{
			// Every ExecuteDeleteAsync below, including those in the helper, runs inside this
			// transaction, so a failure part way leaves no partial deletion.
			using (IDbContextTransaction transaction = await Context.Database.BeginTransactionAsync())
			{
				try
				{
					// 1. Notebook cells
					var investigationIds = Context.TblInvestigations
						.Where(i => i.ProjectId == projectId)
						.Select(i => i.InvestigationId);
					// Built on the investigationIds query. Its membership depends on rows that
					// still exist, so it must be used before investigations and notebooks are
					// deleted.
					var notebookIds = Context.TblNotebooks
						.Where(n => investigationIds.Contains(n.InvestigationId))
						.Select(n => n.NotebookId);

					// Blocks and executions are matched through notebookIds, so they go first.
					// Once the notebooks are deleted in step 3, this subquery would match nothing.
					await Context.TblBlocks
						.Where(b => notebookIds.Contains(b.NotebookId))
						.ExecuteDeleteAsync();

					// 2. Notebook executions
					await Context.TblNotebookExecutions
						.Where(ne => notebookIds.Contains(ne.NotebookId))
						.ExecuteDeleteAsync();

					// 3. Notebooks
					await Context.TblNotebooks
						.Where(n => investigationIds.Contains(n.InvestigationId))
						.ExecuteDeleteAsync();

					// 4. Investigations
					await Context.TblInvestigations.Where(i => i.ProjectId == projectId).ExecuteDeleteAsync();

					// 5. Datasets and their pipelines
					await DeleteDatasetsAndPipelinesAsync(projectId);

					// 6. Dashboards
					var dashboardIds = Context.TblDashboards.Where(d => d.ProjectId == projectId).Select(d => d.DashboardId);

					// Panels are found through dashboard IDs, so they must be removed before their
					// dashboards.
					await Context.TblDashboardPanels.Where(p => dashboardIds.Contains(p.DashboardId)).ExecuteDeleteAsync();
					await Context.TblDashboards.Where(d => d.ProjectId == projectId).ExecuteDeleteAsync();

					// 7. Actions
					var actionIds = Context.TblActions.Where(a => a.ProjectId == projectId).Select(a => a.ActionId);

					// All four action child tables match on actionIds, which stays valid only
					// until the actions themselves are deleted.
					await Context.TblActionExecutionLogs.Where(l => actionIds.Contains(l.ActionId)).ExecuteDeleteAsync();
					await Context.TblActionEntities.Where(e => actionIds.Contains(e.ActionId)).ExecuteDeleteAsync();
					await Context.TblActionSteps.Where(s => actionIds.Contains(s.ActionId)).ExecuteDeleteAsync();
					await Context.TblActionTriggers.Where(t => actionIds.Contains(t.ActionId)).ExecuteDeleteAsync();
					await Context.TblActions.Where(a => a.ProjectId == projectId).ExecuteDeleteAsync();

					// 8. Project assets
					await Context.TblEasyValdetors.Where(e => e.ProjectId == projectId).ExecuteDeleteAsync();
					await Context.TblTasks.Where(t => t.ProjectId == projectId).ExecuteDeleteAsync();
					await Context.TblRecommendations.Where(r => r.ProjectId == projectId).ExecuteDeleteAsync();
					await Context.TblInvestigationFolders.Where(f => f.ProjectId == projectId).ExecuteDeleteAsync();
					// ProjectId is nullable here, so notifications with no project are never
					// matched.
					await Context.TblNotifications.Where(n => n.ProjectId.HasValue && n.ProjectId.Value == projectId).ExecuteDeleteAsync();
					await Context.TblCopilotNotebookRuns.Where(r => r.ProjectId == projectId).ExecuteDeleteAsync();
					// Assistants with a ParentId go in a first pass and the remaining ones in the
					// second, so children disappear before the rows they point to.
					await Context.TblCopilotAssistants.Where(c => c.ProjectId.HasValue && c.ProjectId.Value == projectId && c.ParentId != null).ExecuteDeleteAsync();
					await Context.TblCopilotAssistants.Where(c => c.ProjectId.HasValue && c.ProjectId.Value == projectId).ExecuteDeleteAsync();
					await Context.TblInsights.Where(i => i.ProjectId == projectId).ExecuteDeleteAsync();
					await Context.TblOpportunities.Where(o => o.ProjectId == projectId).ExecuteDeleteAsync();
					await Context.TblProjectPermissions.Where(p => p.ProjectId == projectId).ExecuteDeleteAsync();
					await Context.TblProjectSettings.Where(s => s.ProjectId == projectId).ExecuteDeleteAsync();

					// 9. Project row
					await Context.TblProjects.Where(p => p.ProjectId == projectId).ExecuteDeleteAsync();

					// Commits only after every step has succeeded, with the project row deleted
					// last.
					await transaction.CommitAsync();
				}
				catch (Exception ex)
				{
					// Rolls back every delete made so far and rethrows the original exception.
					await transaction.RollbackAsync();
					throw;
				}
			}
		}

		/// <summary>
		/// Deletes the project's datasets with their pipelines (queue rows first) and their other child
		/// rows. Runs inside the caller's transaction.
		/// </summary>
		private async Task DeleteDatasetsAndPipelinesAsync(Guid projectId)
		{
			// Pipelines are linked to datasets through TargetDatasetId, and queue rows are linked
			// to pipelines, so deletion follows the order queue, then pipeline, then dataset.
			var datasetIds = Context.TblDatasets.Where(d => d.ProjectId == projectId).Select(d => d.DatasetId);
			var pipelineIds = Context.TblDatasetPipelines
				.Where(p => datasetIds.Contains(p.TargetDatasetId))
				.Select(p => p.DatasetPipelineId);

			await Context.TblDatasetPipelineQueues
				.Where(q => pipelineIds.Contains(q.DatasetPipelineId))
				.ExecuteDeleteAsync();
			await Context.TblDatasetPipelines.Where(p => datasetIds.Contains(p.TargetDatasetId)).ExecuteDeleteAsync();
			await Context.TblDatasetSelectors.Where(s => datasetIds.Contains(s.DatasetId)).ExecuteDeleteAsync();
			await Context.TblDatasetActivityInfos.Where(a => datasetIds.Contains(a.DatasetId)).ExecuteDeleteAsync();
			await Context.TblDatasetAttributeViews.Where(a => datasetIds.Contains(a.DatasetId)).ExecuteDeleteAsync();
			await Context.TblDatasetEdgeInfos.Where(e => datasetIds.Contains(e.DatasetId)).ExecuteDeleteAsync();
			await Context.TblDatasetUserActivities.Where(u => datasetIds.Contains(u.DatasetId)).ExecuteDeleteAsync();
			await Context.TblDatasetVariantInfos.Where(v => datasetIds.Contains(v.DatasetId)).ExecuteDeleteAsync();
			await Context.TblGatewayJobUpdateDatasets.Where(g => datasetIds.Contains(g.DatasetId)).ExecuteDeleteAsync();
			// Dataset rows go last because every earlier delete in this method finds its rows
			// through datasetIds.
			await Context.TblDatasets.Where(d => d.ProjectId == projectId).ExecuteDeleteAsync();
		}
	}
}
