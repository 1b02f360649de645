namespace valdetor.Engine.FilterAndCalculator
{
	using System;
	using System.Data;

	/// <summary>
	/// Interface IQueryNotebook
	/// </summary>
	public interface IQueryNotebook
	{
		/// <summary>
		/// Gets the calculator data table.
		/// </summary>
		/// <param name="blockId">The block identifier.</param>
		/// <param name="tableName">Name of the table.</param>
		/// <returns>DataTable.</returns>
		DataTable GetCalculatorDataTable (Guid blockId, string tableName);
		/// <summary>
		/// Gets the calculator data table by index.
		/// </summary>
		/// <param name="blockId">The block identifier.</param>
		/// <param name="tableIndex">Index of the table.</param>
		/// <returns>DataTable.</returns>
		DataTable GetCalculatorDataTableByIndex (Guid blockId, int tableIndex);
	}
}
