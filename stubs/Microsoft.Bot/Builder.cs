// Stand-in for Microsoft.Bot.Builder (Bot Framework SDK), which no registry serves (its AdaptiveCards dependency fails to restore).
// Only what valdetor's Teams bot (128 Bot/) calls: IBot, the turn context (send, delete, trace), ActivityHandler's
// dispatch of message and members-added turns, and MessageFactory. A turn context keeps what the bot sends; the
// adapter (Integration/CloudAdapter.cs) gives it back to the caller.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Bot.Schema;

namespace Microsoft.Bot.Builder
{
    public interface IBot
    {
        Task OnTurnAsync(ITurnContext turnContext, CancellationToken cancellationToken = default);
    }

    public interface ITurnContext
    {
        Activity Activity { get; }
        Task<ResourceResponse> SendActivityAsync(IActivity activity, CancellationToken cancellationToken = default);
        Task<ResourceResponse> SendActivityAsync(string textReplyToSend, string speak = null, string inputHint = null, CancellationToken cancellationToken = default);
        Task<ResourceResponse[]> SendActivitiesAsync(IActivity[] activities, CancellationToken cancellationToken = default);
        Task DeleteActivityAsync(string activityId, CancellationToken cancellationToken = default);
        Task<ResourceResponse> TraceActivityAsync(string name, object value = null, string valueType = null, string label = null, CancellationToken cancellationToken = default);
    }

    public interface ITurnContext<out T> : ITurnContext where T : IActivity
    {
        new T Activity { get; }
    }

    /// <summary>One turn: the incoming activity, and the activities sent in reply (addressed back to the sender).</summary>
    public class TurnContext : ITurnContext<IMessageActivity>, ITurnContext<IConversationUpdateActivity>
    {
        public TurnContext(Activity activity) => Activity = activity;

        public Activity Activity { get; }
        IMessageActivity ITurnContext<IMessageActivity>.Activity => Activity;
        IConversationUpdateActivity ITurnContext<IConversationUpdateActivity>.Activity => Activity;

        /// <summary>What the bot sent in this turn, in order.</summary>
        public List<Activity> SentActivities { get; } = new();

        /// <summary>Ids of activities the bot asked to delete.</summary>
        public List<string> DeletedActivityIds { get; } = new();

        public async Task<ResourceResponse> SendActivityAsync(IActivity activity, CancellationToken cancellationToken = default)
            => (await SendActivitiesAsync(new[] { activity }, cancellationToken))[0];

        public Task<ResourceResponse> SendActivityAsync(string textReplyToSend, string speak = null, string inputHint = null, CancellationToken cancellationToken = default)
            => SendActivityAsync(MessageFactory.Text(textReplyToSend), cancellationToken);

        public Task<ResourceResponse[]> SendActivitiesAsync(IActivity[] activities, CancellationToken cancellationToken = default)
        {
            var responses = new List<ResourceResponse>();
            foreach (var activity in activities.Cast<Activity>())
            {
                activity.Id ??= Guid.NewGuid().ToString();
                activity.ChannelId ??= Activity.ChannelId;
                activity.Conversation ??= Activity.Conversation;
                activity.From ??= Activity.Recipient;
                activity.Recipient ??= Activity.From;
                activity.ReplyToId ??= Activity.Id;
                SentActivities.Add(activity);
                responses.Add(new ResourceResponse { Id = activity.Id });
            }
            return Task.FromResult(responses.ToArray());
        }

        public Task DeleteActivityAsync(string activityId, CancellationToken cancellationToken = default)
        {
            DeletedActivityIds.Add(activityId);
            return Task.CompletedTask;
        }

        public Task<ResourceResponse> TraceActivityAsync(string name, object value = null, string valueType = null, string label = null, CancellationToken cancellationToken = default)
            => SendActivityAsync(new Activity { Type = ActivityTypes.Trace, Name = name, Value = value, ValueType = valueType, Label = label }, cancellationToken);
    }

    /// <summary>Routes a turn by activity type: messages to OnMessageActivityAsync, added members to OnMembersAddedAsync.</summary>
    public class ActivityHandler : IBot
    {
        public virtual Task OnTurnAsync(ITurnContext turnContext, CancellationToken cancellationToken = default)
        {
            var context = (TurnContext)turnContext;
            switch (turnContext.Activity.Type)
            {
                case ActivityTypes.Message:
                    return OnMessageActivityAsync(context, cancellationToken);
                case ActivityTypes.ConversationUpdate when turnContext.Activity.MembersAdded?.Count > 0:
                    return OnMembersAddedAsync(turnContext.Activity.MembersAdded, context, cancellationToken);
                default:
                    return Task.CompletedTask;
            }
        }

        protected virtual Task OnMessageActivityAsync(ITurnContext<IMessageActivity> turnContext, CancellationToken cancellationToken)
            => Task.CompletedTask;

        protected virtual Task OnMembersAddedAsync(IList<ChannelAccount> membersAdded, ITurnContext<IConversationUpdateActivity> turnContext, CancellationToken cancellationToken)
            => Task.CompletedTask;
    }

    public static class MessageFactory
    {
        public static IMessageActivity Text(string text)
            => new Activity { Type = ActivityTypes.Message, Text = text };

        public static IMessageActivity Attachment(Attachment attachment)
            => new Activity { Type = ActivityTypes.Message, Attachments = new List<Attachment> { attachment } };
    }
}
