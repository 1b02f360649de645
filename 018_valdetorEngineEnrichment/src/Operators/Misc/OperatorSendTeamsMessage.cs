using System;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace valdetor.Engine.Enrichment.Operators.Misc
{
    /// <summary>
    /// Posts Message as a Teams message card to the WebHook URL, if Message is not empty; the log
    /// is returned unchanged.
    /// </summary>
    public class OperatorSendTeamsMessage : IEnrichmentOperator
    {
        public string WebHook { get; set; }

        public string OperatorName => GetType().Name;

        /// <summary>
        /// Gets or sets a markdown text for a message
        /// </summary>
        public string Message { get; set; } = "";

        /// <summary>
        /// Executes this operator against a log.
        /// </summary>
        /// <param name="log">The log that the operator will execute against.</param>
        /// <param name="enrichmentBlockId">The id of the block that is being executed.</param>
        /// <param name="executionSettings">The execution settings for the enrichment.</param>
        /// <returns>The transformed event log.</returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // An empty or null Message sends nothing, and in that case no webhook is required.
            if (!string.IsNullOrEmpty(Message))
            {
                ArgumentNullException.ThrowIfNull(WebHook, nameof(WebHook));

                // The returned task is not awaited, so Execute returns before the post completes
                // and its result is not seen here. Failures are only logged inside the send.
                SendTeamsMessageCard(WebHook, Message);
            }
            return log;
        }

        /// <summary>
        /// Provides the ability to check if an operator is already calculated and
        /// has the resulting data stored in the SuperLog.
        /// This is the default which tells the enrichment to always run this operator.
        /// </summary>
        /// <param name="log">The log that the operator will execute against.</param>
        /// <returns>True if the operator is already calculated and the resulting data is already part of the log.</returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        /// <summary>
        /// Saves the current settings for this enrichment to text for Json
        /// </summary>
        /// <returns>A string with the Json parameterized settings for this enrichment.</returns>
        public string SaveSettingsToString()
        {
            var settings = JsonSuperConverter.SerializeObject(this);
            return settings;
        }

        /// <summary>
        /// Loads the enrichment settings
        /// </summary>
        /// <param name="text">The Json text as a string with the settings for this enrichment.</param>
        public void LoadSettingsFromText(string text)
        {
            var operatorSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<OperatorSendTeamsMessage>(text);
            if (operatorSettings != null)
            {
                WebHook = operatorSettings.WebHook;
                Message = operatorSettings.Message;
            }
        }

        /// <summary>
        /// Returns false on a non-success status or any exception instead of throwing; both cases
        /// are only logged. A new HttpClient is created and disposed on every call.
        /// </summary>
        private static async Task<bool> SendTeamsMessageAsync(string webhookUrl, string jsonPayload)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                // Create the content to send in the POST request
                StringContent content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

                try
                {
                    // Send the POST request to Teams webhook URL
                    HttpResponseMessage response = await httpClient.PostAsync(webhookUrl, content);

                    // Check if the request was successful
                    if (response.IsSuccessStatusCode)
                    {
                        valdetor.SuperLogging.Log.Information("Message sent successfully to Microsoft Teams.");
                        return true;
                    }
                    else
                    {
                        // The response body is read only so it can go into the log, to show why
                        // the webhook rejected the post.
                        valdetor.SuperLogging.Log.Error($"Failed to send message. Status code: {response.StatusCode}, Response: {await response.Content.ReadAsStringAsync()}");
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    valdetor.SuperLogging.Log.Error("Exception caught while sending message: " + ex.Message);
                    return false;
                }
            }
        }

        private static async Task<bool> SendTeamsMessageCard(string webhookUrl, string text)
        {
            // Create a message card template
            var messageCard = new
            {
                @type = "MessageCard",
                @context = "http://schema.org/extensions",
                text = text
            };

            // Serialize the message card to JSON
            string jsonPayload = ValdetorJson.SerializeObject(messageCard);

            // Send the message card to Teams
            return await SendTeamsMessageAsync(webhookUrl, jsonPayload);
        }
    }

}
