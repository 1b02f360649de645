namespace valdetor.Actions.LogStore
{
	using valdetor.DatabaseRepository.Implementation;
	using valdetor.DatabaseRepository.Models;
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	/// <summary>
	/// SQL implementation of IActionLogStore using the valdetor database.
	/// </summary>
	public class SQLActionLogStore : IActionLogStore, IActionLogReader
	{
		private readonly ValdetorDatabase _database;

		public SQLActionLogStore()
		{
			// The database object is created once per store and shared by all read and save calls.
			_database = new ValdetorDatabase(null);
		}
		public IEnumerable<TblActionlog> GetRangeByTenant(DateTime startDate, DateTime endDate, string tenantName)
		{
			// This blocks on the async call. An error from the database arrives wrapped in an
			// AggregateException.
			return GetRangeByTenantAsync(startDate, endDate, tenantName).Result;
		}

		public async Task<IEnumerable<TblActionlog>> GetRangeByTenantAsync(DateTime startDate, DateTime endDate, string tenantName)
		{
			// Only the calendar dates of the range are used and the time of day is dropped. Only
			// the named tenant's rows are returned.
			return await _database.ActionLogs.GetAllWithinDateRangeAsync(DateOnly.FromDateTime(startDate), DateOnly.FromDateTime(endDate), tenantName);
		}

		public void SaveAll(IEnumerable<TblActionlog> actionLog)
		{
			_database.ActionLogs.Add(actionLog);
		}

		public async Task SaveAllAsync(IEnumerable<TblActionlog> actionLog)
		{
			await _database.ActionLogs.AddAsync(actionLog);
		}
	}
}
