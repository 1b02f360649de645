/*
 * Families that InferModelFamily chooses from substrings of a model id.
 */
namespace valdetor.Engine.Llm.Models
{
	public enum ModelFamily
	{
		GPT5,

		GPT41,

		GPT4o,

		Claude3_5,

		Claude3,

		Custom
	}
}
