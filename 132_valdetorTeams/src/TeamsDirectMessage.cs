/*
 * Sends a plain-text Teams chat message to one user through Microsoft Graph, signing in as an app
 * with a client secret. SendDirectMessageAsync has the private helper resolve the recipient and
 * post a one-on-one chat. It then posts the message into that chat and returns the chat ID. Both
 * calls share the one GraphServiceClient built in the constructor. Graph service errors are
 * written to the console and rethrown.
 */
using Azure.Identity;
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace valdetor.Teams
{
    public class TeamsDirectMessage
    {
        private readonly GraphServiceClient _graphClient;

        /// <summary>
        /// These checks reject only null or empty values; wrong credentials are not detected here.
        /// </summary>
        public TeamsDirectMessage(string tenantId, string clientId, string clientSecret)
        {
            ArgumentException.ThrowIfNullOrEmpty(tenantId);
            ArgumentException.ThrowIfNullOrEmpty(clientId);
            ArgumentException.ThrowIfNullOrEmpty(clientSecret);

            var credentials = new ClientSecretCredential(tenantId, clientId, clientSecret);
            _graphClient = new GraphServiceClient(credentials);
        }
        public async Task<string> SendDirectMessageAsync(string recipientEmail, string message)
        {
            ArgumentException.ThrowIfNullOrEmpty(recipientEmail);
            ArgumentException.ThrowIfNullOrEmpty(message);
            try
            {
                // A null chat or chat ID throws ArgumentNullException before anything is posted,
                // so a returned string is always a chat ID.
                var chat = await CreateOrGetChatAsync(recipientEmail);
                ArgumentNullException.ThrowIfNull(chat, "Failed to create or get chat with user: " + recipientEmail);
                ArgumentNullException.ThrowIfNull(chat.Id, "Chat was created but no ID was returned");

                var chatMessage = new ChatMessage
                {
                    Body = new ItemBody
                    {
                        Content = message,
                        ContentType = BodyType.Text
                    }
                };

                await _graphClient.Chats[chat.Id]
                    .Messages
                    .PostAsync(chatMessage);

                // Callers can post later messages to this chat ID without creating a new chat.
                return chat.Id;
            }
            catch (ServiceException ex)
            {
                Console.WriteLine($"Error sending Teams message: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Each call looks up the user and posts a new one-on-one chat request; nothing here
        /// searches for an existing chat first.
        /// </summary>
        private async Task<Chat> CreateOrGetChatAsync(string recipientEmail)
        {
            try
            {
                // First, get the user
                var user = await _graphClient.Users[recipientEmail].GetAsync();
                // The Graph user object ID, not the email, is what the member binding below needs.
                ArgumentNullException.ThrowIfNull(user, "User not found: " + recipientEmail);
                ArgumentNullException.ThrowIfNull(user.Id, "User found but has no ID: " + recipientEmail);

                // Create a new chat
                var chat = new Chat
                {
                    ChatType = ChatType.OneOnOne,
                    Members = new List<ConversationMember>
                    {
                        new AadUserConversationMember
                        {
                            // The recipient is attached by an OData reference to that object ID
                            // and given the owner role.
                            Roles = new List<string> { "owner" },
                            AdditionalData = new Dictionary<string, object>
                            {
                                {"user@odata.bind", $"https://graph.microsoft.com/v1.0/users('{user.Id}')"}
                            }
                        }
                    }
                };

                // Create the chat
                var createdChat = await _graphClient.Chats.PostAsync(chat);
                return createdChat;
            }
            catch (ServiceException ex)
            {
                Console.WriteLine($"Error creating chat: {ex.Message}");
                throw;
            }
        }
    }
}
