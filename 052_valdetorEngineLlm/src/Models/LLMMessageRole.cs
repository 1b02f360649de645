/*
 * Chat message roles. ConvertMessages maps each of the four.
 */
namespace valdetor.Engine.Llm.Models
{
	public enum LLMMessageRole
	{
		System,
		User,
		Assistant,
		Tool
	}
}
