/*
 * Stores outbound email notifications as rows that start in the "queued" status and are later
 * moved to "sent" or "failed". It also reads them back for retry, for listing by session and for a
 * daily failure count. Status is a plain string compared literally in the queries, so the values
 * written by the mark methods must match the ones read by the list and count methods. Each public
 * method catches any exception, logs it through Serilog tagged with the class and method name, and
 * returns a fallback value (null, false, an empty list or 0) instead of throwing.
 */
namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	using valdetor.DatabaseRepository.Models;
	using Microsoft.EntityFrameworkCore;
	using Serilog;

	public class CentralEmailNotificationRepository
	{
		/// <summary>
		/// Shared by every method; each write calls SaveChangesAsync on it right away rather than
		/// batching changes across calls.
		/// </summary>
		protected readonly ValdetorContext Context;

		#region Constructor

		public CentralEmailNotificationRepository(ValdetorContext context)
		{
			Context = context;
		}

		#endregion

		#region Public Interface

		/// <summary>
		/// Enqueue a queued notification row. Each caller chooses kind + recipient + subject.
		/// </summary>
		public async Task<TblCentralEmailNotification> QueueAsync(Guid sessionId,
		                                                           string notificationKind,
		                                                           string recipientEmail,
		                                                           string subject)
		{
			try
			{
				// The id is generated here rather than by the store, so the returned row already
				// carries the NotificationId that later MarkSentAsync or MarkFailedAsync calls
				// need; DateCreated in UTC drives the retry ordering and the daily count.
				var row = new TblCentralEmailNotification
				          {
					          NotificationId = Guid.NewGuid(),
					          SessionId = sessionId,
					          NotificationKind = notificationKind,
					          RecipientEmail = recipientEmail,
					          Subject = subject,
					          Status = "queued",
					          DateCreated = DateTime.UtcNow
				          };
				Context.TblCentralEmailNotifications.Add(row);
				await Context.SaveChangesAsync();
				return row;
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
				// A failed insert is reported as a null result rather than an exception, so
				// callers must check for null.
				return null;
			}
		}

		public async Task<bool> MarkSentAsync(Guid notificationId)
		{
			try
			{
				var row = await Context.TblCentralEmailNotifications
					.FirstOrDefaultAsync(t => t.NotificationId == notificationId);
				// An unknown id returns false without saving, which is the same result as a
				// database error, so callers cannot tell the two apart.
				if (row == null)
					return false;
				row.Status = "sent";
				row.DateSent = DateTime.UtcNow;
				// Clearing the error means a row that failed earlier and is later sent keeps no
				// trace of the old failure.
				row.ErrorMessage = null;
				await Context.SaveChangesAsync();
				return true;
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
				return false;
			}
		}

		public async Task<bool> MarkFailedAsync(Guid notificationId, string errorMessage)
		{
			try
			{
				var row = await Context.TblCentralEmailNotifications
					.FirstOrDefaultAsync(t => t.NotificationId == notificationId);
				if (row == null)
					return false;
				row.Status = "failed";
				// Truncates to 1024 characters, e.g. a 1500-character message keeps its first
				// 1024. A null message throws here, and the catch turns that into false. DateSent
				// is left untouched.
				row.ErrorMessage = errorMessage.Length > 1024
					? errorMessage.Substring(0, 1024)
					: errorMessage;
				await Context.SaveChangesAsync();
				return true;
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
				return false;
			}
		}

		public async Task<List<TblCentralEmailNotification>> ListFailedForRetryAsync(DateTime since, int take = 100)
		{
			try
			{
				// since is exclusive and rows come oldest first, capped at take (100 by default),
				// so repeated calls with the same since return the same earliest batch until those
				// rows change status.
				return await Context.TblCentralEmailNotifications
					.Where(t => t.Status == "failed" && t.DateCreated > since)
					.OrderBy(t => t.DateCreated)
					.Take(take)
					.ToListAsync();
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
				return new List<TblCentralEmailNotification>();
			}
		}

		public async Task<List<TblCentralEmailNotification>> ListBySessionAsync(Guid sessionId)
		{
			try
			{
				return await Context.TblCentralEmailNotifications
					.Where(t => t.SessionId == sessionId)
					.OrderBy(t => t.DateCreated)
					.ToListAsync();
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
				return new List<TblCentralEmailNotification>();
			}
		}

		public async Task<int> CountFailedInLastDayAsync()
		{
			try
			{
				// A rolling 24-hour window back from now in UTC, inclusive at its start, unlike
				// the exclusive bound in ListFailedForRetryAsync.
				var since = DateTime.UtcNow.AddDays(-1);
				return await Context.TblCentralEmailNotifications
					.CountAsync(t => t.Status == "failed" && t.DateCreated >= since);
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
				return 0;
			}
		}

		#endregion
	}
}
