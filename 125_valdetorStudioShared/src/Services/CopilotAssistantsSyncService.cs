/*
 * Copies the copilot assistants returned by MindizeCopilotAssistantsClient into the local
 * CopilotAssistants table. Server entries are matched by CopilotAssistantId against local rows
 * whose ValdetorControlled flag is true. Matched rows are edited, unmatched entries are created
 * with the server id kept, and flagged rows the server no longer lists are deleted. Local rows
 * without the flag are never edited or deleted here. The sync is skipped on the main server, and
 * any exception is logged and swallowed, so callers get no sign of failure.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Api.Client;
using valdetor.Api.Dto.Copilot;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Types;
using Serilog;

namespace valdetor.Studio.Shared.Services
{
    /// <summary>
    /// Service for syncing valdetor copilot assistants from server to local database
    /// </summary>
    public class CopilotAssistantsSyncService
    {
        /// <summary>
        /// Fetches valdetor copilot assistants from the server API and updates the local database
        /// </summary>
        /// <param name="dbService">The database service</param>
        public static async Task UpdateMelletraCopilotAssistantsAsync(ValdetorDbService dbService)
        {
            try
            {
                // Skip sync on main distribution server - assistants are managed locally
                if (CyraNexStaticInfo.IsMainServer)
                {
                    // On the main server nothing is fetched or written; this block only logs the
                    // reason and returns.
                    Log.Information("========================================================");
                    Log.Information("COPILOT ASSISTANT SYNCHRONIZATION DISABLED");
                    Log.Information("========================================================");
                    Log.Information("This is the MAIN DISTRIBUTION SERVER");
                    Log.Information("Copilot assistants are managed locally - sync would be circular");
                    Log.Information("========================================================");
                    return;
                }

                // Fetch valdetor copilot assistants from server API
                var result = MindizeCopilotAssistantsClient.GetMindizeCopilotAssistants();

                // A failed call or a null list ends the sync before any write, so local assistants
                // stay as they were rather than being deleted.
                if (result.Result != ValdetorApiResult.Success || result.Value == null)
                {
                    Log.Warning("Failed to retrieve valdetor copilot assistants from API: " + result.ErrorMessage);
                    return;
                }

                var db = dbService.Database;

                // Get existing valdetor copilot assistants from local database
                var localAssistants = db.CopilotAssistants.GetAll()
                    .Where(a => a.ValdetorControlled == true)
                    .ToList();

                // Process each server assistant
                foreach (var assistant in result.Value)
                {
                    // localAssistants is a snapshot taken before the loop, so rows created in this
                    // loop are not matched again; a server id listed twice with no local row gets
                    // CreateAsync each time.
                    var existingAssistant = localAssistants.FirstOrDefault(a => a.CopilotAssistantId == assistant.CopilotAssistantId);

                    // Edited rows are always written back as global and controlled, whatever they
                    // held locally.
                    if (existingAssistant != null)
                    {
                        // Update existing assistant
                        await db.CopilotAssistants.EditAsync(
                            copilotAssistantId: assistant.CopilotAssistantId,
                            assistantName: assistant.AssistantName,
                            description: assistant.Description,
                            model: assistant.Model,
                            temperature: assistant.Temperature,
                            systemMessage: assistant.SystemMessage,
                            isGlobal: true,
                            valdetorControlled: true,
                            assistantTypename: assistant.AssistantTypename,
                            parentId: assistant.ParentId
                        );

                        Log.Information($"Updated valdetor copilot assistant: {assistant.AssistantName} (ID: {assistant.CopilotAssistantId})");
                    }
                    else
                    {
                        // Create new assistant - preserve the server-provided assistant ID
                        var newAssistant = await db.CopilotAssistants.CreateAsync(
                            copilotAssistantId: assistant.CopilotAssistantId,  // Preserve server ID
                            projectId: null,  // valdetor assistants are not tied to specific investigations
                            assistantName: assistant.AssistantName,
                            description: assistant.Description,
                            model: assistant.Model,
                            temperature: assistant.Temperature,
                            systemMessage: assistant.SystemMessage,
                            isGlobal: true,
                            createdBy: "valdetor",  // Mark as valdetor-created
                            valdetorControlled: true,
                            assistantTypename: assistant.AssistantTypename,
                            parentId: assistant.ParentId
                        );

                        Log.Information($"Created new valdetor copilot assistant: {assistant.AssistantName} (ID: {assistant.CopilotAssistantId})");
                    }
                }

                // Get list of server assistant IDs
                var serverAssistantIds = result.Value.Select(a => a.CopilotAssistantId).ToHashSet();

                // Remove local valdetor assistants that are no longer on the server
                foreach (var localAssistant in localAssistants)
                {
                    // Only snapshot rows are candidates, so rows just created are never removed.
                    // Example: local ids {1, 2, 3} and server ids {2, 3, 4} edit 2 and 3, create
                    // 4, then delete 1.
                    if (!serverAssistantIds.Contains(localAssistant.CopilotAssistantId))
                    {
                        await db.CopilotAssistants.DeleteAsync(localAssistant.CopilotAssistantId);
                        Log.Information($"Removed obsolete valdetor copilot assistant: {localAssistant.AssistantName} (ID: {localAssistant.CopilotAssistantId})");
                    }
                }

                Log.Information($"Successfully synced {result.Value.Length} valdetor copilot assistants from server");
            }
            catch (Exception ex)
            {
                // An exception midway leaves earlier edits and creations in place, and the
                // deletion pass does not run.
                Log.Error(ex, "Error updating valdetor copilot assistants");
            }
        }
    }
}
