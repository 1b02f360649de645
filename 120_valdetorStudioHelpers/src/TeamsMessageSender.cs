/*
 * Posts JSON to a Microsoft Teams webhook over HTTP and reports the outcome as a bool instead of
 * throwing. SendTeamsMessageCard wraps plain text in a MessageCard object and passes the
 * serialized JSON to SendTeamsMessageAsync, which sends the POST and logs the result through
 * Serilog.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Serilog;

namespace valdetor.Studio.Helpers
{
    public static class TeamsMessageSender
    {
        /// <summary>
        /// Sends a message to Microsoft Teams using plain JSON message string
        /// </summary>
        /// <param name="webhookUrl">The Teams webhook URL</param>
        /// <param name="jsonPayload">The JSON message payload to post</param>
        /// <returns>True if the message was sent, False if it failed</returns>
        public static async Task<bool> SendTeamsMessageAsync(string webhookUrl, string jsonPayload) 
        {
            // A new HttpClient is created and disposed for every message; nothing is shared
            // between calls.
            using (var httpClient = new HttpClient())
            {
                // Built outside the try block, so an exception here, such as from a null payload,
                // reaches the caller instead of returning false.
                var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");
                try
                {
                    var response = await httpClient.PostAsync(webhookUrl, content);
                    if (response.IsSuccessStatusCode)
                    {
                        Log.Information("Message sent successfully to Microsoft Teams.");
                        return true;
                    }
                    else
                    {
                        // Any non-success status counts as failure, and the response body is read
                        // only so the log shows the webhook's reply.
                        var statusCode = response.StatusCode;
                        var responseBody = await response.Content.ReadAsStringAsync();
                        Log.Error($"Failed to send message. Status code: {statusCode}, Response: {responseBody}");
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // Network errors, invalid URLs and timeouts end here and return false; only
                    // the exception message is logged.
                    Log.Error($"Exception caught while sending message: {ex.Message}");
                    return false;
                }
            }
        }

        /// <summary>
        /// You can use this to send a basic teams message as MessageCard
        /// </summary>
        public static async Task<bool> SendTeamsMessageCard(string webhookUrl, string text)
        {
            // The @ prefix marks a verbatim identifier and is not part of the name, so JSON.NET
            // writes the properties as type, context and text.
            var message = new { @type = "MessageCard", @context = "http://schema.org/extensions", text };
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(message);
            return await SendTeamsMessageAsync(webhookUrl, json);
        }
    }
}
