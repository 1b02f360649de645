using System;

namespace valdetor.Engine.Llm.Exceptions
{
	/// <summary>
	/// Base exception for all LLM-related errors
	/// </summary>
	public class LLMException : Exception
	{
		public LLMException()
		{
		}

		public LLMException(string message) : base(message)
		{
		}

		public LLMException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
