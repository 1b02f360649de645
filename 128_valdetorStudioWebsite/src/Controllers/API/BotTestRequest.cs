/*
 * Request body for the test route: a message and an optional conversation id.
 */
namespace valdetor.Studio.Website.Controllers.API
{
    public class BotTestRequest
    {
        public string Message { get; set; }
        public string ConversationId { get; set; }
    }
}
