/*
 * Result of a copilot run with its ids, response text and status.
 */
namespace valdetor.Engine.StudioApi.Models.Copilot
{
	public class CoPilotRunResponse
	{
		public string thread_id { get; set; }

		public string run_id { get; set; }

		public string error_message { get; set; }

		public string response { get; set; }

		public CoPilotRunStatusEnum run_status { get; set; }

		/// <summary>
		/// Success checks only that error_message is null; run_status is not consulted.
		/// </summary>
		public bool Success => error_message == null;

		internal CoPilotRunResponse SetErrorMessage(string errorMessage)
		{
			error_message = errorMessage;
			return this;
		}
	}

	public enum CoPilotRunStatusEnum
	{
		Failed = -1,
		Completed = 1,
		Processing = 2
	}
}
