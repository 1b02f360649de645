using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	public class ActionLogRepository
	{
		protected readonly ValdetorContext Context;

		// tbl_actionLog column limit: ENTITY_NAME NVARCHAR(100). Without clamping, longer names
		// fail the INSERT with SQL "string or binary data would be truncated".
		private const int EntityNameMaxLength = 100;

		public ActionLogRepository(ValdetorContext context)
		{
			Context = context;
		}

		/// <summary>
		/// Changes the entity that was passed in, so the caller's object shows the shortened name
		/// after saving. A null entity is skipped here and left for the Add call to handle.
		/// </summary>
		private static void ClampToColumnLimits(TblActionlog actionLog)
		{
			if (actionLog == null)
			{
				return;
			}

			if (actionLog.EntityName != null && actionLog.EntityName.Length > EntityNameMaxLength)
			{
				// Keeps the stored name at exactly 100 characters: 97 characters of the original
				// plus "...", so a 150-character name keeps its first 97 characters. Names of 100
				// characters or fewer, and null names, are left untouched.
				actionLog.EntityName = actionLog.EntityName.Substring(0, EntityNameMaxLength - 3) + "...";
			}
		}

		public async Task AddAsync(TblActionlog actionLog)
		{
			try
			{
				ClampToColumnLimits(actionLog);
				// Any failure, including a null entity, is logged and swallowed, so callers cannot
				// tell whether the entry was saved.
				await Context.TblActionlogs.AddAsync(actionLog);
				await Context.SaveChangesAsync();
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
			}
		}

		public void Add(TblActionlog actionLog)
		{
			try
			{
				ClampToColumnLimits(actionLog);
				Context.TblActionlogs.Add(actionLog);
				Context.SaveChanges();
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
			}
		}

		public async Task<List<TblActionlog>> GetAllWithSessionAsync()
		{
			try
			{
				// Leaves out rows whose session id is null or empty.
				return await Context.TblActionlogs.Where(x => !string.IsNullOrEmpty(x.SessionId)).ToListAsync();
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
				// Read methods return an empty list when the query fails, which looks the same to
				// callers as finding no matching rows.
				return new List<TblActionlog>();
			}
		}

		/// <summary>
		/// Gets all action logs with a session ID within the specified date range.
		/// </summary>
		/// <param name="startDate">The start of the date range (inclusive).</param>
		/// <param name="endDate">The end of the date range (inclusive).</param>
		/// <returns>A list of action logs within the date range.</returns>
		public async Task<List<TblActionlog>> GetAllWithinDateRangeAsync(DateOnly startDate, DateOnly endDate)
		{
			try
			{
				// Both dates are inclusive, and only the StartDate of each row is compared.
				return await Context.TblActionlogs
					.Where(x => !string.IsNullOrEmpty(x.SessionId)
						&& x.StartDate >= startDate
						&& x.StartDate <= endDate)
					.ToListAsync();
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return new List<TblActionlog>();
			}
		}

		/// <summary>
		/// Gets all action logs with a session ID within the specified date range and for a specific tenant.
		/// </summary>
		/// <param name="startDate">The start of the date range (inclusive).</param>
		/// <param name="endDate">The end of the date range (inclusive).</param>
		/// <param name="tenantName">The tenant name to filter by.</param>
		/// <returns>A list of action logs within the date range and tenant.</returns>
		public async Task<List<TblActionlog>> GetAllWithinDateRangeAsync(DateOnly startDate, DateOnly endDate, string tenantName)
		{
			try
			{
				return await Context.TblActionlogs
					.Where(x => !string.IsNullOrEmpty(x.SessionId)
						&& x.StartDate >= startDate
						&& x.StartDate <= endDate
						&& x.TenantName == tenantName)
					.ToListAsync();
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return new List<TblActionlog>();
			}
		}

		public async Task<List<TblActionlog>> GetAllAsync()
		{
			try
			{
				return await Context.TblActionlogs.ToListAsync();
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return new List<TblActionlog>();
			}
		}

		public List<TblActionlog> GetAllWithSession()
		{
			try
			{
				return Context.TblActionlogs.Where(x => !string.IsNullOrEmpty(x.SessionId)).ToList();
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return new List<TblActionlog>();
			}
		}

		public List<TblActionlog> GetAll()
		{
			try
			{
				return Context.TblActionlogs.ToList();
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return new List<TblActionlog>();
			}
		}

		/// <summary>
		/// One SaveChanges call covers the whole batch, so any failure is logged and nothing from
		/// the batch reaches the database. An empty sequence saves nothing.
		/// </summary>
		public void Add(IEnumerable<TblActionlog> actionLogArray)
		{
			try
			{
				foreach (TblActionlog actionLog in actionLogArray)
				{
					ClampToColumnLimits(actionLog);
					Context.TblActionlogs.Add(actionLog);
				}
				Context.SaveChanges();
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
			}
		}

		public async Task AddAsync(IEnumerable<TblActionlog> actionLogArray)
		{
			try
			{
				foreach (TblActionlog actionLog in actionLogArray)
				{
					ClampToColumnLimits(actionLog);
					await Context.TblActionlogs.AddAsync(actionLog);
				}
				await Context.SaveChangesAsync();
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
			}
		}

		/// <summary>
		/// Returns null both for a null id and for an id that matches no block.
		/// </summary>
		public ProjectAndTenant GetProjectAndTenantFromBlock(Guid? blockId)
		{
			if (blockId == null)
			{
				return null;
			}

			// The project and tenant are reached through the navigation chain block, notebook,
			// investigation, project, tenant. This is all done in one projected query, so no
			// entities are tracked.
			var result = Context.TblBlocks.Where(block => block.BlockId == blockId.Value)
				.Select(block => new ProjectAndTenant()
				{
					ProjectId = block.Notebook.Investigation.Project.ProjectId,
					ProjectName = block.Notebook.Investigation.Project.Name,
					TenantId = block.Notebook.Investigation.Project.Tenant.TenantId,
					TenantName = block.Notebook.Investigation.Project.Tenant.Name,
				}).FirstOrDefault();

			return result;
		}

		public ProjectAndTenant GetProjectAndTenantFromNotebook(Guid? notebookId)
		{
			if (notebookId == null)
			{
				return null;
			}

			var result = Context.TblNotebooks.Where(notebook => notebook.NotebookId == notebookId.Value)
				.Select(notebook => new ProjectAndTenant()
				{
					ProjectId = notebook.Investigation.Project.ProjectId,
					ProjectName = notebook.Investigation.Project.Name,
					TenantId = notebook.Investigation.Project.Tenant.TenantId,
					TenantName = notebook.Investigation.Project.Tenant.Name,
				}).FirstOrDefault();

			return result;
		}

		/// <summary>
		/// Gets calculator execution data for performance monitoring.
		/// </summary>
		/// <param name="fromDate">Start date for query range.</param>
		/// <param name="toDate">End date for query range.</param>
		/// <param name="outcome">Optional filter by outcome (Success/Error/Cancelled).</param>
		/// <param name="tenantName">Optional filter by tenant.</param>
		/// <param name="minDurationMs">Optional filter for minimum duration.</param>
		/// <param name="minEventCount">Optional filter for minimum event count.</param>
		/// <param name="calculatorName">Optional filter by calculator name.</param>
		/// <returns>List of calculator execution data transfer objects.</returns>
		public async Task<List<CalculatorExecutionDto>> GetCalculatorExecutionsAsync(
			DateTime fromDate,
			DateTime? toDate = null,
			string outcome = null,
			string tenantName = null,
			int? minDurationMs = null,
			int? minEventCount = null,
			string calculatorName = null)
		{
			try
			{
				// The time of day is dropped from both bounds, so the whole of the toDate day is
				// included. For example, a toDate of 10:00 still matches rows later that day.
				var fromDateOnly = DateOnly.FromDateTime(fromDate);

				var query = Context.TblActionlogs
					.Where(a => a.ActivityName == "Execute" && a.EntityType == "CalculatorBlock")
					.Where(a => a.StartDate >= fromDateOnly);

				if (toDate.HasValue)
				{
					var toDateOnly = DateOnly.FromDateTime(toDate.Value);
					query = query.Where(a => a.StartDate <= toDateOnly);
				}

				if (!string.IsNullOrEmpty(outcome))
				{
					query = query.Where(a => a.Outcome == outcome);
				}

				if (!string.IsNullOrEmpty(tenantName))
				{
					query = query.Where(a => a.TenantName == tenantName);
				}

				if (minDurationMs.HasValue)
				{
					// Comparing with a nullable int leaves out rows that have no duration. The
					// same applies to the event count filter.
					query = query.Where(a => a.DurationMilliseconds >= minDurationMs);
				}

				if (minEventCount.HasValue)
				{
					query = query.Where(a => a.EventCount >= minEventCount);
				}

				var result = await query
					.OrderByDescending(a => a.StartDate)
					.ThenByDescending(a => a.StartTime)
					.Select(a => new CalculatorExecutionDto
					{
						ActionLogId = a.ActionlogId,
						DurationMilliseconds = a.DurationMilliseconds ?? 0,
						CalculatorName = a.EntityName ?? "Unknown",
						BlockTitle = a.EntityName ?? "Unknown",
						NotebookName = a.ParentEntityName ?? "Unknown",
						NotebookId = a.ParentEntityId ?? Guid.Empty,
						InvestigationName = a.ProjectName ?? "Unknown",
						TenantName = a.TenantName,
						StartDate = a.StartDate,
						StartTime = a.StartTime,
						Outcome = a.Outcome,
						ErrorMessage = a.ErrorMessage,
						EventCount = a.EventCount,
						CaseCount = a.CaseCount,
						MemoryBytes = a.PrivateMemorySize64,
						UserEmail = a.UserEmail,
						EntityId = a.EntityId,
						ProjectName = a.ProjectName,
						TenantId = a.TenantId
					})
					.ToListAsync();

				return result;
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return new List<CalculatorExecutionDto>();
			}
		}

		/// <summary>
		/// Queries action logs filtered by tenant and date range for tenant-scoped audit views,
		/// with pagination. No UserEmail filter is applied unless one is given, so every tenant
		/// member's activity is visible.
		/// </summary>
		/// <param name="tenantId">The tenant whose action logs to return.</param>
		/// <param name="startDate">Inclusive range start.</param>
		/// <param name="endDate">Inclusive range end.</param>
		/// <param name="page">1-based page number.</param>
		/// <param name="pageSize">Number of items per page.</param>
		/// <returns>Tuple of the page of matching logs and the total number of matches.</returns>
		public async Task<(List<TblActionlog> Items, int TotalCount)> QueryByTenantAsync(
			Guid tenantId,
			DateOnly startDate,
			DateOnly endDate,
			string activityName = null,
			string entityType = null,
			string userEmail = null,
			string outcome = null,
			string source = null,
			string applicationLayer = null,
			Guid? projectId = null,
			Guid? entityId = null,
			int? minDurationMs = null,
			int page = 1,
			int pageSize = 50)
		{
			try
			{
				var query = Context.TblActionlogs
					.Where(a => a.TenantId == tenantId)
					.Where(a => a.StartDate >= startDate && a.StartDate <= endDate);

				if (!string.IsNullOrEmpty(activityName))
				{
					// The activity name is a substring match, while entity type, outcome, source
					// and layer must match exactly. A user email filter is also a substring match,
					// and rows with no email never match it.
					query = query.Where(a => a.ActivityName.Contains(activityName));
				}
				if (!string.IsNullOrEmpty(entityType))
				{
					query = query.Where(a => a.EntityType == entityType);
				}
				if (!string.IsNullOrEmpty(userEmail))
				{
					query = query.Where(a => a.UserEmail != null && a.UserEmail.Contains(userEmail));
				}
				if (!string.IsNullOrEmpty(outcome))
				{
					query = query.Where(a => a.Outcome == outcome);
				}
				if (!string.IsNullOrEmpty(source))
				{
					query = query.Where(a => a.Source == source);
				}
				if (!string.IsNullOrEmpty(applicationLayer))
				{
					query = query.Where(a => a.ApplicationLayer == applicationLayer);
				}
				if (projectId.HasValue)
				{
					query = query.Where(a => a.ProjectId == projectId);
				}
				if (entityId.HasValue)
				{
					query = query.Where(a => a.EntityId == entityId);
				}
				if (minDurationMs.HasValue)
				{
					query = query.Where(a => a.DurationMilliseconds >= minDurationMs);
				}

				// The count uses the same filtered query as the page but runs before ordering and
				// paging, so TotalCount is every match in the tenant and range, not just this
				// page.
				var totalCount = await query.CountAsync();

				// Newest first by date, then by time within a day. Paging depends on this order
				// staying the same between calls.
				var items = await query
					.OrderByDescending(a => a.StartDate)
					.ThenByDescending(a => a.StartTime)
					.Skip((page - 1) * pageSize)
					.Take(pageSize)
					.ToListAsync();

				return (items, totalCount);
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
				// A failed query returns an empty page with a total of 0.
				return (new List<TblActionlog>(), 0);
			}
		}

		/// <summary>
		/// Computes aggregated summary metrics for the tenant audit page from the matching records.
		/// </summary>
		/// <param name="tenantId">The tenant to analyze.</param>
		/// <param name="startDate">Inclusive range start.</param>
		/// <param name="endDate">Inclusive range end.</param>
		/// <returns>Summary statistics scoped to the given filters.</returns>
		public async Task<(int TotalCount, int SuccessCount, int ErrorCount, int CancelledCount,
			Dictionary<string, int> TopActivities, Dictionary<string, int> EntityTypeBreakdown,
			Dictionary<string, int> SourceBreakdown, Dictionary<string, int> ApplicationLayerBreakdown)>
			GetSummaryByTenantAsync(
				Guid tenantId,
				DateOnly startDate,
				DateOnly endDate,
				string activityName = null,
				string entityType = null,
				string userEmail = null,
				string outcome = null,
				string source = null,
				string applicationLayer = null,
				Guid? projectId = null,
				Guid? entityId = null,
				int? minDurationMs = null)
		{
			try
			{
				var baseQuery = Context.TblActionlogs
					.Where(a => a.TenantId == tenantId)
					.Where(a => a.StartDate >= startDate && a.StartDate <= endDate);

				if (!string.IsNullOrEmpty(activityName))
				{
					baseQuery = baseQuery.Where(a => a.ActivityName.Contains(activityName));
				}
				if (!string.IsNullOrEmpty(entityType))
				{
					baseQuery = baseQuery.Where(a => a.EntityType == entityType);
				}
				if (!string.IsNullOrEmpty(userEmail))
				{
					baseQuery = baseQuery.Where(a => a.UserEmail != null && a.UserEmail.Contains(userEmail));
				}
				if (!string.IsNullOrEmpty(outcome))
				{
					baseQuery = baseQuery.Where(a => a.Outcome == outcome);
				}
				if (!string.IsNullOrEmpty(source))
				{
					baseQuery = baseQuery.Where(a => a.Source == source);
				}
				if (!string.IsNullOrEmpty(applicationLayer))
				{
					baseQuery = baseQuery.Where(a => a.ApplicationLayer == applicationLayer);
				}
				if (projectId.HasValue)
				{
					baseQuery = baseQuery.Where(a => a.ProjectId == projectId);
				}
				if (entityId.HasValue)
				{
					baseQuery = baseQuery.Where(a => a.EntityId == entityId);
				}
				if (minDurationMs.HasValue)
				{
					baseQuery = baseQuery.Where(a => a.DurationMilliseconds >= minDurationMs);
				}

				// Every matching row is loaded into memory, and all counts and breakdowns are
				// computed from that one list. A wide date range therefore costs a full row fetch.
				var results = await baseQuery.ToListAsync();

				var totalCount = results.Count;
				// Outcomes are compared as exact strings. Rows with any other outcome, or none,
				// count toward TotalCount only, so the three counts can add up to less than the
				// total.
				var successCount = results.Count(l => l.Outcome == "Success");
				var errorCount = results.Count(l => l.Outcome == "Error");
				var cancelledCount = results.Count(l => l.Outcome == "Cancelled");

				// Keeps the ten most frequent activity names. LINQ to Objects sorts stably, so
				// ties keep the order in which each name first appeared in the results.
				var topActivities = results
					.GroupBy(l => l.ActivityName)
					.OrderByDescending(g => g.Count())
					.Take(10)
					.ToDictionary(g => g.Key, g => g.Count());

				// Rows with a null or empty entity type, source or layer are left out of their
				// breakdown, so a breakdown can total less than TotalCount.
				var entityTypeBreakdown = results
					.Where(l => !string.IsNullOrEmpty(l.EntityType))
					.GroupBy(l => l.EntityType)
					.ToDictionary(g => g.Key, g => g.Count());

				var sourceBreakdown = results
					.Where(l => !string.IsNullOrEmpty(l.Source))
					.GroupBy(l => l.Source)
					.ToDictionary(g => g.Key, g => g.Count());

				var appLayerBreakdown = results
					.Where(l => !string.IsNullOrEmpty(l.ApplicationLayer))
					.GroupBy(l => l.ApplicationLayer)
					.ToDictionary(g => g.Key, g => g.Count());

				return (totalCount, successCount, errorCount, cancelledCount,
					topActivities, entityTypeBreakdown, sourceBreakdown, appLayerBreakdown);
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return (0, 0, 0, 0,
					new Dictionary<string, int>(), new Dictionary<string, int>(),
					new Dictionary<string, int>(), new Dictionary<string, int>());
			}
		}

		/// <summary>
		/// Returns the most recent action-log entry per (UserEmail, TenantId) pair for the given
		/// users within the supplied start-date lookback window. Used by the admin users'
		/// LastActivity column.
		///
		/// The caller supplies a list of user emails to keep the result set bounded -- fetching
		/// every log in the lookback window would be pathological in production.
		/// </summary>
		public async Task<Dictionary<string, TblActionlog>> GetLatestPerUserAndTenantAsync(
			IEnumerable<string> userEmails,
			DateOnly sinceDate)
		{
			// This method has no try/catch, unlike most others here, so both argument errors and
			// database errors reach the caller.
			ArgumentNullException.ThrowIfNull(userEmails);
			// Null and empty emails are dropped and duplicates removed before building the SQL IN
			// list. If nothing is left, the method returns without touching the database.
			var emails = userEmails.Where(e => !string.IsNullOrEmpty(e)).Distinct().ToList();
			if (emails.Count == 0)
			{
				return new Dictionary<string, TblActionlog>();
			}

			// Exclude the fire-and-forget cache-load noise entity types from
			// "last activity" calculation so a user's LastActivity reflects real
			// human action. These four entity types fire automatically on page
			// load and do not represent user engagement.
			string[] noiseEntityTypes =
			{
				"TenantApplicationColors",
				"TenantChartColors",
				"ProjectApplicationColors",
				"ProjectChartColors",
			};

			// Load the matching rows, then group in memory because EF cannot translate
			// GroupBy: First() to SQL portably.
			var rows = await Context.TblActionlogs
				.Where(a => a.UserEmail != null && emails.Contains(a.UserEmail))
				.Where(a => a.StartDate >= sinceDate)
				.Where(a => !(a.ActivityName == "Load" &&
				              a.EntityType != null &&
				              noiseEntityTypes.Contains(a.EntityType)))
				.ToListAsync();

			// If the same (email, tenant) pair appears multiple times in the lookback, keep the
			// most recent by (StartDate desc, StartTime desc).
			return rows
				.Where(a => !string.IsNullOrEmpty(a.UserEmail))
				.GroupBy(a => $"{a.UserEmail}|{a.TenantId}")
				.ToDictionary(
					g => g.Key,
					g => g.OrderByDescending(a => a.StartDate)
					      .ThenByDescending(a => a.StartTime)
					      .First());
		}

		/// <summary>
		/// Gets the most recently opened project IDs for a user within a tenant.
		/// Queries action logs for project open/load events and returns distinct
		/// project IDs ordered by most recent access date, descending.
		/// </summary>
		/// <param name="tenantId">The tenant ID to filter by.</param>
		/// <param name="userEmail">The user email to filter by.</param>
		/// <param name="activityName">The activity name to filter by (e.g., "Open").</param>
		/// <param name="entityTypes">Entity types representing project opens (e.g., "Project", "Investigation").</param>
		/// <param name="sinceDate">Only consider access events on or after this date.</param>
		/// <param name="maxRows">Maximum number of action log rows to fetch before deduplication.</param>
		/// <returns>List of action log entries representing recent project opens, ordered by date descending.</returns>
		public async Task<List<TblActionlog>> GetRecentProjectOpensAsync(
			Guid tenantId,
			string userEmail,
			string activityName,
			IReadOnlyCollection<string> entityTypes,
			DateOnly sinceDate,
			int maxRows)
		{
			// These checks run outside the try block, so invalid arguments throw to the caller
			// instead of being logged and turned into an empty list.
			ArgumentException.ThrowIfNullOrEmpty(userEmail);
			ArgumentException.ThrowIfNullOrEmpty(activityName);
			ArgumentNullException.ThrowIfNull(entityTypes);

			// An empty type list would make the IN clause match nothing, so the method returns
			// early without a query.
			if (entityTypes.Count == 0)
			{
				return new List<TblActionlog>();
			}

			// Materialize before passing to LINQ Contains() so EF Core can translate the
			// array into a SQL IN clause. Passing IReadOnlyCollection<string> directly
			// can fail to translate in some EF Core versions.
			var types = entityTypes.ToList();

			try
			{
				var results = await Context.TblActionlogs
					.Where(a => a.TenantId == tenantId)
					.Where(a => a.UserEmail == userEmail)
					.Where(a => a.ActivityName == activityName)
					.Where(a => a.EntityType != null && types.Contains(a.EntityType))
					.Where(a => a.StartDate >= sinceDate)
					.OrderByDescending(a => a.StartDate)
					.ThenByDescending(a => a.StartTime)
					.Take(maxRows)
					.ToListAsync();

				return results;
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return new List<TblActionlog>();
			}
		}

		/// <summary>
		/// Gets error action logs within the specified date range, ordered by date and time descending.
		/// </summary>
		/// <param name="dateFrom">Start of the date range (inclusive).</param>
		/// <param name="dateTo">End of the date range (inclusive).</param>
		/// <returns>An array of TblActionlog entries with Outcome == "Error" within the date range.</returns>
		public TblActionlog[] GetErrorsByDateRange(DateTime dateFrom, DateTime dateTo)
		{
			try
			{
				// Both bounds are cut to whole days and are inclusive, and only rows whose outcome
				// is exactly "Error" are returned.
				var fromDateOnly = DateOnly.FromDateTime(dateFrom);
				var toDateOnly = DateOnly.FromDateTime(dateTo);

				return Context.TblActionlogs
					.Where(log => log.Outcome == "Error")
					.Where(log => log.StartDate >= fromDateOnly && log.StartDate <= toDateOnly)
					.OrderByDescending(log => log.StartDate)
					.ThenByDescending(log => log.StartTime)
					.ToArray();
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return Array.Empty<TblActionlog>();
			}
		}
	}
}
