using valdetor.DatabaseRepository;
using valdetor.Api.Client;
using valdetor.Api.Dto.Copilot;
using valdetor.Studio.Types;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.BackgroundService.Services
{
	/// <summary>
	/// Service responsible for synchronizing valdetor copilot assistants from the server
	/// </summary>
	public class CopilotAssistantsSyncService
	{
		/// <summary>
		/// Updates local valdetor copilot assistants with data from the server
		/// </summary>
		public static async Task UpdateMindizeCopilotAssistantsAsync(ValdetorDbService dbService)
		{
			// Any exception from the fetch or the database calls is logged and swallowed, so a
			// failed sync never reaches the caller and the next run starts again from the server
			// list.
			try
			{
				// SAFEGUARD: Prevent sync on main distribution server (circular dependency)
				if (CyraNexStaticInfo.IsMainServer)
				{
					Log.Information("========================================================");
					Log.Information("COPILOT ASSISTANT SYNCHRONIZATION DISABLED");
					Log.Information("========================================================");
					Log.Information("This is the MAIN DISTRIBUTION SERVER");
					Log.Information("Copilot assistants are managed locally - sync would be circular");
					Log.Information("========================================================");
					return; // Exit early - do not sync on main server
				}

				// Get server copilot assistants
				var result = MindizeCopilotAssistantsClient.GetMindizeCopilotAssistants();

				// A null list is treated like a failed call; without this check the removal pass
				// below could read an empty server set and delete every local valdetor-controlled
				// assistant.
				if (result.Result != ValdetorApiResult.Ok || result.Value == null)
				{
					Log.Warning("Failed to retrieve valdetor copilot assistants from API: " + result.ErrorMessage);
					return;
				}

				// Get local valdetor controlled copilot assistants from repository
				var localAssistants = dbService.Database.CopilotAssistants.GetAll()
					.Where(a => a.ValdetorControlled == true)
					.ToList();

				// Sync each assistant from server
				foreach (var assistant in result.Value)
				{
					// Matching is by the server's Guid only, so a renamed assistant on the server
					// updates the same local row instead of creating a second one.
					var localAssistant = localAssistants.FirstOrDefault(a => a.CopilotAssistantId == assistant.CopilotAssistantId);

					if (localAssistant != null)
					{
						// Assistant exists locally - always sync changes from server
						await dbService.Database.CopilotAssistants.EditAsync(
							assistant.CopilotAssistantId,
							assistant.AssistantName,
							assistant.Description,
							assistant.Model,
							assistant.Temperature,
							assistant.SystemMessage,
							true,  // ValdetorControlled from server is always true
							true,  // AutoSend - set to true (server doesn't define this for assistants)
							assistant.AssistantTypename,  // Sync new fields
							assistant.ParentId);

						Log.Information($"Updated valdetor copilot assistant: {assistant.AssistantName} (ID: {assistant.CopilotAssistantId})");
					}
					else
					{
						// New valdetor assistant from server - create it locally
						await dbService.Database.CopilotAssistants.CreateAsync(
							assistant.CopilotAssistantId,  // Preserve the server's Guid
							null,  // System-level, no tenant
							assistant.AssistantName,
							assistant.Description,
							assistant.Model,
							assistant.Temperature,
							assistant.SystemMessage,
							true,  // ValdetorControlled - always true for valdetor assistants
							"valdetor",  // CreatedByName - indicate this came from valdetor
							true,  // AutoSend - set to true (server doesn't define this for assistants)
							assistant.AssistantTypename,  // Sync new fields
							assistant.ParentId);

						Log.Information($"Created new valdetor copilot assistant: {assistant.AssistantName} (ID: {assistant.CopilotAssistantId})");
					}
				}

				// Remove valdetor assistants that no longer exist on server
				var serverAssistantIds = result.Value.Select(a => a.CopilotAssistantId).ToHashSet();
				// Only rows with ValdetorControlled set are candidates, so assistants created
				// locally are never removed by this pass. If the server returns an empty array,
				// every valdetor-controlled assistant is deleted.
				foreach (var localAssistant in localAssistants)
				{
					if (!serverAssistantIds.Contains(localAssistant.CopilotAssistantId))
					{
						await dbService.Database.CopilotAssistants.DeleteAsync(localAssistant.CopilotAssistantId);
						Log.Information($"Removed obsolete valdetor copilot assistant: {localAssistant.AssistantName} (ID: {localAssistant.CopilotAssistantId})");
					}
				}

				// The count is the number of assistants the server returned, not the number of
				// rows changed here.
				Log.Information($"Successfully synced {result.Value.Length} valdetor copilot assistants from server");
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error updating valdetor copilot assistants");
			}
		}
	}
}
