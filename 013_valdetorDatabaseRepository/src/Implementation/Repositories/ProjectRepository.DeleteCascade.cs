/*
 * Deletes a project and every row that depends on it, inside one database transaction. Child
 * tables are cleared before their parents, using set-based ExecuteDeleteAsync statements that run
 * at once against the database rather than through the change tracker. The id sets are unexecuted
 * queries, so each one becomes a subquery inside every delete that uses it. Any exception rolls
 * the transaction back and is rethrown.
 */
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	public partial class ProjectRepository : RepositoryPermissioned<TblProject>
	{
		public async Task DeleteCascadeAsync(Guid projectId)
		{
			// Each ExecuteDeleteAsync commits nothing by itself. Without this transaction, a
			// failure partway through would leave the project half deleted.
			using var transaction = await Context.Database.BeginTransactionAsync();
			try
			{
				// The id queries are not run here. Each delete re-evaluates them as a subquery, so
				// a parent table must still hold its rows while its children are removed.
				var investigationIds = Context.TblInvestigations
					.Where(i => i.ProjectId == projectId)
					.Select(i => i.InvestigationId);

				var notebookIds = Context.TblNotebooks
					.Where(n => investigationIds.Contains(n.InvestigationId))
					.Select(n => n.NotebookId);

				// Blocks and executions go first because notebookIds is re-read on every
				// statement. Once the notebooks are deleted, this query would match nothing.
				await Context.TblBlocks.Where(b => notebookIds.Contains(b.NotebookId)).ExecuteDeleteAsync();
				await Context.TblNotebookExecutions.Where(ne => notebookIds.Contains(ne.NotebookId)).ExecuteDeleteAsync();
				await Context.TblNotebooks.Where(n => investigationIds.Contains(n.InvestigationId)).ExecuteDeleteAsync();
				await Context.TblInvestigations.Where(i => i.ProjectId == projectId).ExecuteDeleteAsync();

				// Follows the same pattern: panels are deleted while their dashboards still exist
				// to be matched.
				var dashboardIds = Context.TblDashboards
					.Where(d => d.ProjectId == projectId)
					.Select(d => d.DashboardId);
				await Context.TblDashboardPanels.Where(p => dashboardIds.Contains(p.DashboardId)).ExecuteDeleteAsync();
				await Context.TblDashboards.Where(d => d.ProjectId == projectId).ExecuteDeleteAsync();

				var actionIds = Context.TblActions
					.Where(a => a.ProjectId == projectId)
					.Select(a => a.ActionId);
				await Context.TblActionExecutionLogs.Where(l => actionIds.Contains(l.ActionId)).ExecuteDeleteAsync();
				await Context.TblActionEntities.Where(e => actionIds.Contains(e.ActionId)).ExecuteDeleteAsync();
				await Context.TblActionSteps.Where(s => actionIds.Contains(s.ActionId)).ExecuteDeleteAsync();
				await Context.TblActionTriggers.Where(t => actionIds.Contains(t.ActionId)).ExecuteDeleteAsync();
				await Context.TblActions.Where(a => a.ProjectId == projectId).ExecuteDeleteAsync();

				await Context.TblEasyValdetors.Where(e => e.ProjectId == projectId).ExecuteDeleteAsync();
				await Context.TblTasks.Where(t => t.ProjectId == projectId).ExecuteDeleteAsync();
				await Context.TblRecommendations.Where(r => r.ProjectId == projectId).ExecuteDeleteAsync();
				await Context.TblInvestigationFolders.Where(f => f.ProjectId == projectId).ExecuteDeleteAsync();
				// Notifications with a null ProjectId are left untouched.
				await Context.TblNotifications.Where(n => n.ProjectId.HasValue && n.ProjectId.Value == projectId).ExecuteDeleteAsync();
				await Context.TblCopilotNotebookRuns.Where(r => r.ProjectId == projectId).ExecuteDeleteAsync();
				// Assistants that have a parent are deleted first, and the remaining ones after
				// them.
				await Context.TblCopilotAssistants.Where(c => c.ProjectId.HasValue && c.ProjectId.Value == projectId && c.ParentId != null).ExecuteDeleteAsync();
				await Context.TblCopilotAssistants.Where(c => c.ProjectId.HasValue && c.ProjectId.Value == projectId).ExecuteDeleteAsync();
				await Context.TblInsights.Where(i => i.ProjectId == projectId).ExecuteDeleteAsync();
				await Context.TblOpportunities.Where(o => o.ProjectId == projectId).ExecuteDeleteAsync();
				await Context.TblProjectPermissions.Where(p => p.ProjectId == projectId).ExecuteDeleteAsync();
				await Context.TblProjectSettings.Where(s => s.ProjectId == projectId).ExecuteDeleteAsync();

				// Datasets with their pipelines (queue rows first) and other child rows, after the
				// investigations and easy valdetors that point at them.
				await DeleteDatasetsAndPipelinesAsync(projectId);

				// Core project
				await Context.TblProjects.Where(p => p.ProjectId == projectId).ExecuteDeleteAsync();

				// Nothing done above persists until this commit.
				await transaction.CommitAsync();
			}
			catch
			{
				// The bare throw after the rollback rethrows the original exception with its stack
				// trace.
				await transaction.RollbackAsync();
				throw;
			}
		}
	}

}
