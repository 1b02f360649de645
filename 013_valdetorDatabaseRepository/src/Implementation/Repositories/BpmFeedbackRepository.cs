/*
 * Writes one feedback row per call with a new id and a UTC timestamp. Any failure is logged with
 * its tenant and user, then rethrown.
 */
using System.Reflection;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories;

public class BpmFeedbackRepository
{
	protected readonly ValdetorContext Context;

	public BpmFeedbackRepository(ValdetorContext context)
	{
		Context = context;
	}

	public async Task InsertAsync(string feedbackText, Guid? tenantId, Guid? userId, string pageUrl)
	{
		try
		{
			// The check sits inside the try, so blank feedback text is also logged before the
			// exception reaches the caller.
			ArgumentException.ThrowIfNullOrWhiteSpace(feedbackText);

			var entity = new TblBpmFeedback
			{
				BpmFeedbackId = Guid.NewGuid(),
				TenantId = tenantId,
				UserId = userId,
				PageUrl = pageUrl,
				Body = feedbackText,
				DateCreated = DateTime.UtcNow
			};

			await Context.TblBpmFeedbacks.AddAsync(entity);
			await Context.SaveChangesAsync();
		}
		catch (Exception exception)
		{
			// Missing tenant or user ids are logged as "(none)" so the log template always gets a
			// value.
			Serilog.Log.Error(exception, "{Repository}::{Method} TenantId={TenantId} UserId={UserId}",
				GetType().Name, MethodBase.GetCurrentMethod()?.Name,
				tenantId?.ToString() ?? "(none)", userId?.ToString() ?? "(none)");
			throw;
		}
	}
}
