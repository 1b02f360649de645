using valdetor.Engine.Licensing;
using valdetor.Engine.Llm;
using valdetor.Engine.Llm.Exceptions;
using valdetor.Engine.Llm.Models;

namespace valdetor.DataDesigner.Common;

/// <summary>
/// Generates JSON documentation files from SQL queries using the LLM.
/// </summary>
public class JsonDocumentationGenerator
{
    /// <summary>
    /// Creates a case JSON file from a query file if needed.
    /// </summary>
    /// <param name="caseFile">Full path to the SQL query file.</param>
    /// <param name="documentDirectory">Directory where the JSON file should be saved.</param>
    /// <param name="tenantName">Tenant name for logging purposes.</param>
    /// <param name="userName">User name for logging purposes.</param>
    /// <returns>CreateJsonResult indicating success, error, or no changes needed.</returns>
    public static async Task<CreateJsonResult> CreateCaseJson(string caseFile, string documentDirectory, string tenantName, string userName, string userEmail)
    {
        var baseKnowledge = @"
Create a JSON file with a record per column in the script.
Each record needs the following fields:
ColumnName: The final name of the column
Source : The table name and the column name should be separated by a period without brackets. Set to field to (Calculated) if the column is derived from a calculation.

Notes : This should only be filled out if the script has a comment after the column name on the same line. If the field is calculated, show the actual calculation under any potential Notes in the same field.
Do not add any commentary or guesses. Do not try to describe what the field does.
Make sure you list every column in JSON file and do not skip or summarize.
Only give me the JSON. No text or commentary please.

";
        return await CreateJsonIfNeeded(caseFile, documentDirectory, baseKnowledge, tenantName, userName, userEmail);
    }

    /// <summary>
    /// Creates an activities JSON file from a query file if needed.
    /// </summary>
    /// <param name="caseFile">Full path to the SQL query file.</param>
    /// <param name="documentDirectory">Directory where the JSON file should be saved.</param>
    /// <param name="tenantName">Tenant name for logging purposes.</param>
    /// <param name="userName">User name for logging purposes.</param>
    /// <returns>CreateJsonResult indicating success, error, or no changes needed.</returns>
    public static async Task<CreateJsonResult> CreateActivitiesJson(string caseFile, string documentDirectory, string tenantName, string userName, string userEmail)
    {
        var baseKnowledge = @"
Create a JSON file with a record per column in the script.
Each record needs the following fields:
ColumnName: The final name of the column
Source : The table name and the column name should be separated by a period without brackets. Set to field to (Calculated) if the column is derived from a calculation.

Notes : This should only be filled out if the script has a comment after the column name on the same line. If the field is calculated, show the actual calculation under any potential Notes in the same field.
The ActivityTime should have the where clause of the query explained as an extra section of the Notes field
Do not add any commentary or guesses. Do not try to describe what the field does.
Make sure you list every column in JSON file and do not skip or summarize.
Only give me the JSON. No text or commentary please.

";
        return await CreateJsonIfNeeded(caseFile, documentDirectory, baseKnowledge, tenantName, userName, userEmail);
    }

    /// <summary>
    /// Creates a JSON documentation file from a SQL query using the LLM.
    /// </summary>
    /// <param name="queryFilename">Full path to the SQL query file.</param>
    /// <param name="outputDir">Directory where the JSON file should be saved.</param>
    /// <param name="baseKnowledge">Prompt instructions for the LLM.</param>
    /// <param name="tenantName">Tenant name for logging purposes.</param>
    /// <param name="userName">User name for logging purposes.</param>
    /// <returns>CreateJsonResult indicating success, error, or no changes needed.</returns>
    public static async Task<CreateJsonResult> CreateJsonIfNeeded(string queryFilename, string outputDir, string baseKnowledge, string tenantName, string userName, string userEmail)
    {
        var result = new CreateJsonResult();

        var caseFileName = Path.GetFileNameWithoutExtension(queryFilename);
        if (!File.Exists(queryFilename))
        {
            // Only the file name without extension goes into the message, not the full path that
            // was searched.
            throw new ArgumentException("Couldn't find query: " + caseFileName);
        }

        // Find information about the case SQL
        var jsonFile = Path.Combine(outputDir, caseFileName + ".json");
        if (File.Exists(jsonFile))
        {
            var jsonInfo = new FileInfo(jsonFile);
            var caseSqlFileInfo = new FileInfo(queryFilename);

            // Regenerate only when the SQL file is newer than its JSON; equal timestamps also
            // regenerate, since the comparison is strict.
            if (jsonInfo.LastWriteTime > caseSqlFileInfo.LastWriteTime)
            {
                // Skips the license check and model call entirely, so an up-to-date file costs
                // nothing.
                return result.SetNoChangesNeeded();
            }
        }

        var queryText = File.ReadAllText(queryFilename);

        // Get the license for the valdetor proxy
        var license = LicenseHelper.GetCurrentLicense();
        // A missing license is reported as an error result rather than thrown, unlike a missing
        // query file.
        if (license == null || string.IsNullOrEmpty(license.Key()))
        {
            return result.SetError("No valid license found. A valdetor license is required for documentation generation.");
        }

        // Configure the LLM service to use the valdetor proxy
        var config = new LLMConfigurationBuilder()
            .AddValdetorProxy(license.Key())
            .WithTimeout(TimeSpan.FromMinutes(2))
            .Build();

        var llmService = new LLMService(config);

        // Get available models
        var models = (await llmService.DiscoverModelsAsync("valdetor-proxy")).ToList();
        // An empty model list becomes an error result so First() below never runs on an empty
        // list.
        if (models.Count == 0)
        {
            return result.SetError("No LLM models available from valdetor proxy. Please check your license.");
        }

        // Use a preferred model or the first available one
        var modelId = models.FirstOrDefault(m => m.ModelId.Contains("gpt-4o"))?.ModelId ?? models.First().ModelId;

        // Build the messages for the LLM request
        var messages = new List<LLMMessage>
        {
            new LLMMessage
            {
                // The query text is sent before the instructions, as two separate user messages
                // after the system message.
                Role = LLMMessageRole.System,
                Content = "You are a helpful assistant that generates JSON documentation for SQL queries. Always respond with valid JSON only, no additional text or markdown formatting."
            },
            new LLMMessage
            {
                Role = LLMMessageRole.User,
                Content = queryText
            },
            new LLMMessage
            {
                Role = LLMMessageRole.User,
                Content = baseKnowledge
            }
        };

        var request = new LLMRequest
        {
            ModelId = modelId,
            Messages = messages
        };

        // Only the send and the file write are guarded; exceptions from model discovery above
        // propagate to the caller.
        try
        {
            var response = await llmService.SendAsync(request);

            // Whitespace-only content counts as no response and leaves any existing JSON file
            // untouched.
            if (string.IsNullOrWhiteSpace(response.Content))
            {
                return result.SetError("Didn't get response from LLM service, please try again later.");
            }

            // Models often wrap output in a json code fence even when told not to; stripping it
            // keeps the file parseable.
            var jsonContent = RemoveJsonMarkers(response.Content);
            if (jsonContent != null)
            {
                // Overwrites the previous JSON, which also refreshes its timestamp so the next run
                // sees it as up to date.
                File.WriteAllText(jsonFile, jsonContent);
            }
        }
        catch (Exception ex)
        {
            return result.SetError("Error calling LLM service: " + ex.Message);
        }

        // On a successful write no setter is called, so the result keeps the enum's default value.
        return result;
    }

    public static string? RemoveJsonMarkers(string input)
    {
        string trimmedInput = input.Trim();

        if (trimmedInput.StartsWith("```json"))
        {
            // Seven is the length of the three backticks plus "json"; a bare fence without "json"
            // is left in place.
            trimmedInput = trimmedInput.Substring(7);   // Remove the starting marker
        }

        if (trimmedInput.EndsWith("```"))
        {
            trimmedInput = trimmedInput.Substring(0, trimmedInput.Length - 3); // Remove the ending marker
        }

        // Trims again because the fence removal leaves the newlines that surrounded the JSON.
        return trimmedInput.Trim();
    }
}
