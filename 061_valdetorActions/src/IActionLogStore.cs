namespace valdetor.Actions
{
	using valdetor.DatabaseRepository.Models;
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	/// <summary>
	/// Interface for storing action log entries, this can be a database implementation
	/// or a file implementation.
	/// </summary>
	public interface IActionLogStore
	{
		/// <summary>
		/// Saves the collection of actions logs.
		/// </summary>
		/// <param name="actionLog">The list of action log items to save.</param>
		void SaveAll(IEnumerable<TblActionlog> actionLog);

		/// <summary>
		/// Saves the collection of action logs asynchronously.
		/// </summary>
		/// <param name="actionLog">The list of action log items to save.</param>
		/// <returns>The asynchronous task.</returns>
		Task SaveAllAsync(IEnumerable<TblActionlog> actionLog);
	}

	/// <summary>
	/// Interface for reading action log entries from a storage source.
	/// </summary>
	public interface IActionLogReader
	{
		/// <summary>
		/// Gets the action log entries for a specific tenant within a date range.
		/// </summary>
		/// <param name="startDate">The start date of the range.</param>
		/// <param name="endDate">The end date of the range.</param>
		/// <param name="tenantName">The name of the tenant.</param>
		/// <returns>A list of action log entries.</returns>
		IEnumerable<TblActionlog> GetRangeByTenant(DateTime startDate, DateTime endDate, string tenantName);

		/// <summary>
		/// Gets the action log entries for a specific tenant within a date range asynchronously.
		/// </summary>
		/// <param name="startDate">The start date of the range.</param>
		/// <param name="endDate">The end date of the range.</param>
		/// <param name="tenantName">The name of the tenant.</param>
		/// <returns>A task representing the asynchronous operation, containing a list of action log entries.</returns>
		Task<IEnumerable<TblActionlog>> GetRangeByTenantAsync(DateTime startDate, DateTime endDate, string tenantName);
	}
}
