using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Models;
using valdetor.SuperLogging;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// The log rows an action run writes: one per run and one per step completed.
	/// </summary>
	public class ActionExecutionLogRepository : Repository<TblActionExecutionLog>
	{
		public ActionExecutionLogRepository(ValdetorContext context) : base(context)
		{
		}

		public override void Add(TblActionExecutionLog entity)
		{
			if (entity.DateCreated == default)
			{
				entity.DateCreated = DateTime.UtcNow;
			}

			base.Add(entity);
		}

		/// <summary>
		/// Every log of one execution, in the order they were written. An empty list when none.
		/// </summary>
		public async Task<List<TblActionExecutionLog>> GetLogs(Guid actionExecutionId)
		{
			return await Context.TblActionExecutionLogs.AsNoTracking()
				.Where(x => x.ActionExecutionId == actionExecutionId)
				.OrderBy(x => x.ActionExecutionLogId)
				.ToListAsync();
		}

		/// <summary>
		/// Keeps the logs of the 100 newest executions of an action and deletes the rest. Failures
		/// are logged, not thrown, as this is a cleanup.
		/// </summary>
		public async Task DeleteOlderThanLast100RowsAsync(Guid actionId)
		{
			try
			{
				var keptExecutions = await Context.TblActionExecutionLogs
					.Where(x => x.ActionId == actionId)
					.GroupBy(x => x.ActionExecutionId)
					.Select(g => new { ExecutionId = g.Key, Newest = g.Max(x => x.DateCreated) })
					.OrderByDescending(x => x.Newest)
					.Take(100)
					.Select(x => x.ExecutionId)
					.ToListAsync();

				var excessRows = await Context.TblActionExecutionLogs
					.Where(x => x.ActionId == actionId && !keptExecutions.Contains(x.ActionExecutionId))
					.ToListAsync();

				if (excessRows.Any())
				{
					Context.TblActionExecutionLogs.RemoveRange(excessRows);
					await Context.SaveChangesAsync();
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{GetType().Name}::{nameof(DeleteOlderThanLast100RowsAsync)} - Failed to delete older rows for ActionId: {actionId}");
			}
		}
	}
}
