using valdetor.DatabaseRepository;
using valdetor.SuperLogging;
using System;
using System.Threading.Tasks;
using valdetor.Studio.BackgroundService.Services;

namespace solvoVex.Helpers
{
	/// <summary>
	/// Thin wrapper so callers here share the same assistant sync logic as the background service.
	/// </summary>
	public class CopilotAssistantsHelper
	{
		/// <summary>
		/// Update valdetor copilot assistants from API
		/// </summary>
		public static async Task UpdateMindizeCopilotAssistantsAsync(ValdetorDbService dbService)
		{
			// Delegate to shared service to ensure consistent behavior between service and agent
			await CopilotAssistantsSyncService.UpdateMindizeCopilotAssistantsAsync(dbService);
		}
	}
}
