using valdetor.Engine.Llm.Models;

namespace valdetor.Engine.Llm.Internal
{
	/// <summary>
	/// Adapts options based on model capabilities
	/// </summary>
	internal interface ICapabilityAdapter
	{
		/// <summary>
		/// Adapts the given options based on the capabilities of the specified model
		/// </summary>
		LLMOptions AdaptOptions(LLMOptions options, ModelCapabilities capabilities);
	}
}
