using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// One server-wide exclusive lock for read-merge-write updates of shared settings on SQL Server,
	/// held by the caller's open transaction until it ends.
	/// </summary>
	internal static class GlobalSettingsLock
	{
		private const string Resource = "valdetor.global_settings";

		private const int TimeoutMs = 60000;

		/// <summary>
		/// Takes the lock inside the context's current transaction; throws when it is not granted
		/// within the timeout.
		/// </summary>
		public static void AcquireExclusive(ValdetorContext context)
		{
			context.Database.ExecuteSql($@"DECLARE @result int;
EXEC @result = sp_getapplock @Resource = {Resource}, @LockMode = 'Exclusive', @LockOwner = 'Transaction', @LockTimeout = {TimeoutMs};
IF @result < 0 THROW 50000, 'The global settings lock was not granted.', 1;");
		}
	}
}
