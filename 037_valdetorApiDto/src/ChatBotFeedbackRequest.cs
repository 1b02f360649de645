/*
 * Carries a like-or-dislike flag for the chatbot, with optional notes defaulting to null.
 */
namespace valdetor.Api.Dto
{
	public record ChatBotFeedbackRequest(bool UserLike, string Notes = null);
}
