/*
 * Outcome of a table read or write: SetException clears Success, stores the message and exception,
 * and returns the same instance.
 */
using System.Data;

namespace valdetor.Engine.IO.Tables
{
	public class DataTableIOResult
	{
		public DataTable Table { get; internal set; }

		public bool Success { get; internal set; }

		public string ErrorMessage { get; internal set; }

		public System.Exception Ex { get; internal set; }

		internal DataTableIOResult SetException(string errorMessage, System.Exception ex)
		{
			ErrorMessage = errorMessage;
			Success = false;
			Ex = ex;
			return this;
		}
	}
}
