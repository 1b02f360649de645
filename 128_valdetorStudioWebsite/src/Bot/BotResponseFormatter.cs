using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Markdig;

namespace valdetor.Studio.Website.Bot
{
    /// <summary>
    /// Turns an agent's markdown answer into what a channel shows: an Adaptive Card for Teams (the agent's
    /// name as a subtle heading, then one wrapped text block per paragraph, whose markdown Teams renders),
    /// or HTML for the test endpoint.
    /// </summary>
    public static class BotResponseFormatter
    {
        public static string FormatAsHtml(string markdown)
            => Markdown.ToHtml(markdown ?? string.Empty);

        public static string FormatAsAdaptiveCard(string response, string agentName)
        {
            var body = new List<object>();
            if (!string.IsNullOrWhiteSpace(agentName))
            {
                body.Add(new { type = "TextBlock", text = agentName, weight = "Bolder", size = "Small", isSubtle = true });
            }

            foreach (var paragraph in (response ?? string.Empty).Split("\n\n").Where(p => !string.IsNullOrWhiteSpace(p)))
            {
                body.Add(new { type = "TextBlock", text = paragraph.Trim(), wrap = true });
            }

            return JsonSerializer.Serialize(new Dictionary<string, object>
            {
                ["type"] = "AdaptiveCard",
                ["$schema"] = "http://adaptivecards.io/schemas/adaptive-card.json",
                ["version"] = "1.5",
                ["body"] = body
            });
        }
    }
}
