/*
 * Posts messages to a Teams incoming-webhook URL as MessageCard JSON. One method sends a single
 * text section, and the other makes one section per HTML table string. Both use a static
 * HttpClient with a 30-second timeout that all instances share. Neither method throws: a
 * non-success status, a timeout or any other exception returns false, and exceptions are also
 * logged to the console.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Encodings.Web;

namespace valdetor.Teams
{
    public class TeamsNotification
    {
        private readonly string _webhookUrl;
        private static readonly HttpClient _httpClient = new HttpClient() { Timeout = TimeSpan.FromSeconds(30) }; // Ensure proper timeout

        public TeamsNotification(string webhookUrl)
        {
            // Only null is rejected; an empty or bad URL fails when a message is sent, and that
            // send returns false.
            _webhookUrl = webhookUrl ?? throw new ArgumentNullException(nameof(webhookUrl));
        }
        public async Task<bool> SendMessageAsync(string message, string? title = null, string? color = null)
        {
            try
            {
                // With no title, the card title falls back to the message, so
                // SendMessageAsync("Build done") shows "Build done" as both title and text.
                var card = new
                {
                    type = "MessageCard",
                    context = "http://schema.org/extensions",

                    themeColor = color ?? "0076D7",
                    title = title ?? message,
                    sections = new[] {
                        new {
                            // This section title has no fallback, so a null title is serialized as
                            // JSON null.
                            activityTitle = title,
                            text = message
                        }
                    }
                };

                var jsonContent = new StringContent(
                    JsonSerializer.Serialize(card),
                    Encoding.UTF8,
                    "application/json");

                var response = await _httpClient.PostAsync(_webhookUrl, jsonContent);

                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error sending Teams notification: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Sends a Microsoft Teams notification with HTML tables.
        /// </summary>
        /// <param name="htmlTableData">List of HTML table strings to be rendered.</param>
        /// <param name="title">Optional title for the notification card.</param>
        /// <param name="color">Optional hex color code for the card theme.</param>
        /// <returns>True if the notification was sent successfully, otherwise false.</returns>
        public async Task<bool> SendTeamsDataTablesAsync(List<string> htmlTableData, string? title = null, string? color = null)
        {
            // A null list throws inside Select within this try, so the method returns false.
            try
            {
                // A List<object> lets the fixed anonymous type hold any number of sections. Each
                // section is serialized by its runtime type, so three strings give three sections,
                // and an empty list sends a card with no sections.
                var card = new
                {
                    type = "MessageCard",
                    context = "http://schema.org/extensions",
                    themeColor = color ?? "0076D7",
                    title = title ?? "Notifications",
                    sections = new List<object>() // Use a dynamic list to hold multiple objects
                };

                // Data section added
                card.sections.AddRange(htmlTableData.Select(tablehtml => new
                {
                    activityTitle = string.Empty,
                    text = tablehtml
                }));

                var jsonOptions = new JsonSerializerOptions
                {
                    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                    WriteIndented = true
                };

                var jsonContent = new StringContent(
                    JsonSerializer.Serialize(card, jsonOptions),
                    Encoding.UTF8,
                    "application/json");

                var response = await _httpClient.PostAsync(_webhookUrl, jsonContent);

                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error sending Teams notification: {ex.Message}");
                return false;
            }
        }

    }
}
