// Stand-in for Microsoft.Bot.Schema (Bot Framework SDK), which no registry serves (its AdaptiveCards dependency fails to restore).
// Only the activity types that valdetor's Teams bot (128 Bot/) reads and sends; JSON names as the Bot Framework protocol writes them.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Microsoft.Bot.Schema
{
    public static class ActivityTypes
    {
        public const string Message = "message";
        public const string ConversationUpdate = "conversationUpdate";
        public const string Typing = "typing";
        public const string Trace = "trace";
    }

    public class ChannelAccount
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
    }

    public class ConversationAccount
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("tenantId")] public string TenantId { get; set; }
    }

    public class Attachment
    {
        [JsonProperty("contentType")] public string ContentType { get; set; }
        [JsonProperty("content")] public object Content { get; set; }
    }

    public interface IActivity
    {
        string Type { get; set; }
        string Id { get; set; }
        ConversationAccount Conversation { get; set; }
        ChannelAccount From { get; set; }
        ChannelAccount Recipient { get; set; }
    }

    public interface IMessageActivity : IActivity
    {
        string Text { get; set; }
        IList<Attachment> Attachments { get; set; }
    }

    public interface IConversationUpdateActivity : IActivity
    {
        IList<ChannelAccount> MembersAdded { get; set; }
    }

    public class Activity : IMessageActivity, IConversationUpdateActivity
    {
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("replyToId")] public string ReplyToId { get; set; }
        [JsonProperty("channelId")] public string ChannelId { get; set; }
        [JsonProperty("conversation")] public ConversationAccount Conversation { get; set; }
        [JsonProperty("from")] public ChannelAccount From { get; set; }
        [JsonProperty("recipient")] public ChannelAccount Recipient { get; set; }
        [JsonProperty("text")] public string Text { get; set; }
        [JsonProperty("attachments")] public IList<Attachment> Attachments { get; set; }
        [JsonProperty("membersAdded")] public IList<ChannelAccount> MembersAdded { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("label")] public string Label { get; set; }
        [JsonProperty("valueType")] public string ValueType { get; set; }
        [JsonProperty("value")] public object Value { get; set; }
    }

    public class ResourceResponse
    {
        [JsonProperty("id")] public string Id { get; set; }
    }
}
