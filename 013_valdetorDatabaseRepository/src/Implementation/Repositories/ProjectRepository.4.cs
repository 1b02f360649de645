using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	public partial class ProjectRepository : RepositoryPermissioned<TblProject>
	{
		/// <summary>
		/// Deletes every row owned by the project in child-before-parent order, then the project
		/// itself, all in one transaction. A project id that matches nothing still commits, with no
		/// rows removed.
		/// </summary>
		public async Task DeleteCascadeAsync(Guid projectId)
		{
			using var transaction = await context.Context.Database.BeginTransactionAsync();
			try
			{
				// Deferred queries: each is composed into the later DELETE statements as a
				// subquery, so they must be used before their parent rows are deleted.
				var investigationIds = context.Context.TblInvestigations
					.Where(i => i.ProjectId == projectId)
					.Select(i => i.InvestigationId);

				var notebookIds = context.Context.TblNotebooks
					.Where(n => investigationIds.Contains(n.InvestigationId))
					.Select(n => n.NotebookId);

				// Blocks and executions go first because the notebook id subquery needs the
				// notebooks still present.
				await context.Context.TblBlocks.Where(b => notebookIds.Contains(b.NotebookId)).ExecuteDeleteAsync();
				await context.Context.TblNotebookExecutions.Where(ne => notebookIds.Contains(ne.NotebookId)).ExecuteDeleteAsync();
				// Repeats the investigation filter rather than reusing notebookIds, since deleting
				// notebooks empties that set.
				await context.Context.TblNotebooks.Where(n => investigationIds.Contains(n.InvestigationId)).ExecuteDeleteAsync();
				await context.Context.TblInvestigations.Where(i => i.ProjectId == projectId).ExecuteDeleteAsync();

				var dashboardIds = context.Context.TblDashboards
					.Where(d => d.ProjectId == projectId)
					.Select(d => d.DashboardId);
				await context.Context.TblDashboardPanels.Where(p => dashboardIds.Contains(p.DashboardId)).ExecuteDeleteAsync();
				await context.Context.TblDashboards.Where(d => d.ProjectId == projectId).ExecuteDeleteAsync();

				var actionIds = context.Context.TblActions
					.Where(a => a.ProjectId == projectId)
					.Select(a => a.ActionId);
				// Action child tables must be cleared while actionIds still resolves, before the
				// actions themselves.
				await context.Context.TblActionExecutionLogs.Where(l => actionIds.Contains(l.ActionId)).ExecuteDeleteAsync();
				await context.Context.TblActionEntities.Where(e => actionIds.Contains(e.ActionId)).ExecuteDeleteAsync();
				await context.Context.TblActionSteps.Where(s => actionIds.Contains(s.ActionId)).ExecuteDeleteAsync();
				await context.Context.TblActionTriggers.Where(t => actionIds.Contains(t.ActionId)).ExecuteDeleteAsync();
				await context.Context.TblActions.Where(a => a.ProjectId == projectId).ExecuteDeleteAsync();

				await context.Context.TblEasyValdetors.Where(e => e.ProjectId == projectId).ExecuteDeleteAsync();
				await context.Context.TblTasks.Where(t => t.ProjectId == projectId).ExecuteDeleteAsync();
				await context.Context.TblRecommendations.Where(r => r.ProjectId == projectId).ExecuteDeleteAsync();
				await context.Context.TblInvestigationFolders.Where(f => f.ProjectId == projectId).ExecuteDeleteAsync();
				await context.Context.TblNotifications.Where(n => n.ProjectId.HasValue && n.ProjectId.Value == projectId).ExecuteDeleteAsync();
				await context.Context.TblCopilotNotebookRuns.Where(r => r.ProjectId == projectId).ExecuteDeleteAsync();
				// Assistants with a parent go before the rest so no child row is left pointing at
				// a deleted parent.
				await context.Context.TblCopilotAssistants.Where(c => c.ProjectId.HasValue && c.ProjectId.Value == projectId && c.ParentId != null).ExecuteDeleteAsync();
				await context.Context.TblCopilotAssistants.Where(c => c.ProjectId.HasValue && c.ProjectId.Value == projectId).ExecuteDeleteAsync();
				await context.Context.TblInsights.Where(i => i.ProjectId == projectId).ExecuteDeleteAsync();
				await context.Context.TblOpportunities.Where(o => o.ProjectId == projectId).ExecuteDeleteAsync();
				await context.Context.TblProjectPermissions.Where(p => p.ProjectId == projectId).ExecuteDeleteAsync();
				await context.Context.TblProjectSettings.Where(s => s.ProjectId == projectId).ExecuteDeleteAsync();

				// Core project
				await context.Context.TblProjects.Where(p => p.ProjectId == projectId).ExecuteDeleteAsync();

				// ExecuteDeleteAsync writes immediately; nothing becomes permanent until this
				// commit.
				await transaction.CommitAsync();
			}
			catch
			{
				// Any failing step undoes every earlier delete, then the original exception is
				// rethrown.
				await transaction.RollbackAsync();
				throw;
			}
		}
	}

}
