using System;
using valdetor.Api.Dto;
using valdetor.Engine.Blocks;

namespace valdetor.Studio.Shared.Services.ChatBot
{
	/// <summary>
	/// Outcome of a chat-bot prompt: the block built from the service's answer when it validated,
	/// else the status, the message and the exception that stopped it.
	/// </summary>
	public class ValdetorChatBotBlockResults
	{
		public ChatBotReturnStatus Status { get; set; }
		public bool Success => Status == ChatBotReturnStatus.Success;
		public bool HandledError { get; set; }
		public string ErrorMessage { get; set; }
		public Exception Exception { get; set; }
		public int? ChatPromptId { get; set; }
		public BaseBlock Block { get; set; }
		public string ValidationResult { get; set; }
		public string ValidationChangelog { get; set; }
		public string PromptText { get; set; }
	}

	/// <summary>Outcome of sending feedback on a prompt.</summary>
	public class ValdetorChatBotFeedbackResults
	{
		public bool Success { get; set; }
		public Exception Exception { get; set; }
	}
}
