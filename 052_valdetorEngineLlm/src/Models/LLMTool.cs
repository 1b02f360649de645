using System.Collections.Generic;

namespace valdetor.Engine.Llm.Models
{
	/// <summary>
	/// Represents a tool/function that the LLM can call.
	/// </summary>
	public class LLMTool
	{
		/// <summary>
		/// The type of tool - currently only "function" is supported.
		/// </summary>
		public string Type { get; set; } = "function";

		/// <summary>
		/// Function definition for tool calling.
		/// </summary>
		public LLMFunction Function { get; set; } = new LLMFunction();
	}

	/// <summary>
	/// Represents a function that can be called by the LLM.
	/// </summary>
	public class LLMFunction
	{
		/// <summary>
		/// Unique name of the function.
		/// </summary>
		public string Name { get; set; } = string.Empty;

		/// <summary>
		/// Human-readable description of what the function does.
		/// </summary>
		public string Description { get; set; } = string.Empty;

		/// <summary>
		/// JSON Schema defining the function parameters.
		/// </summary>
		public Dictionary<string, object> Parameters { get; set; }
	}

	/// <summary>
	/// Represents a tool call made by the LLM.
	/// </summary>
	public class LLMToolCall
	{
		/// <summary>
		/// Unique ID for this tool call.
		/// </summary>
		public string Id { get; set; } = string.Empty;

		/// <summary>
		/// The type of tool call - currently only "function" is supported.
		/// </summary>
		public string Type { get; set; } = string.Empty;

		/// <summary>
		/// The function being called.
		/// </summary>
		public LLMFunctionCall Function { get; set; } = new LLMFunctionCall();
	}

	/// <summary>
	/// Represents a function call made by the LLM.
	/// </summary>
	public class LLMFunctionCall
	{
		/// <summary>
		/// Name of the function to call.
		/// </summary>
		public string Name { get; set; } = string.Empty;

		/// <summary>
		/// JSON string of the function arguments.
		/// </summary>
		public string Arguments { get; set; } = string.Empty;
	}
}
