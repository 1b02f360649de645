using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Shared.Pages.Dashboards {

    /// <summary>
    /// Minimal chat message shape used by the design dialog. No file refs, no autocomplete metadata —
    /// the design engine (when added) will grow this once we know its actual shape.
    /// </summary>
    public class DesignChatMessage {
        /// <summary>
        /// Only User and Engine are used; anything read from chat.json maps to one of these.
        /// </summary>
        public required DesignChatRole Role { get; init; }
        public required string Content { get; init; }
        public required DateTime SentAt { get; init; }
        public long? DurationMs { get; init; }
    }

    /// <summary>JSON DTO persisted as chat.json inside the AI dashboard zip package.</summary>
    internal sealed class ChatPackageDto {
        [JsonPropertyName("version")] public int Version { get; set; }
        [JsonPropertyName("dashboardId")] public Guid? DashboardId { get; set; }
        [JsonPropertyName("dashboardName")] public string DashboardName { get; set; }
        [JsonPropertyName("messages")] public List<ChatMessageDto> Messages { get; set; }
    }
}
