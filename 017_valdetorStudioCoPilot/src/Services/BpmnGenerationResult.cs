using System;
using System.Collections.Generic;

namespace valdetor.Studio.CoPilot.Services
{
	/// <summary>
	/// Result of a BPMN-generation call. The LLM responds with one of two shapes:
	/// (a) complete BPMN 2.0 XML when the request is specific enough to model, or
	/// (b) 2–5 clarifying questions when the request is too vague to model meaningfully.
	/// Exactly one of <see cref="Xml"/> / <see cref="Questions"/> is set on success;
	/// the caller can branch on whichever is non-empty.
	/// </summary>
	public class BpmnGenerationResult
	{
		/// <summary>True when the model produced XML <em>or</em> a question set.</summary>
		public bool Success { get; init; }

		/// <summary>BPMN 2.0 XML produced by the model. Empty when the model asked clarifying questions instead.</summary>
		public string? Xml { get; init; }

		/// <summary>Failure reason. Set when Success is false.</summary>
		public string? ErrorMessage { get; init; }

		/// <summary>Display name of the model that answered, surfaced to the UI for informational purposes.</summary>
		public string? ModelDisplayName { get; init; }

		/// <summary>Wall-clock time of the LLM call, if known.</summary>
		public TimeSpan ResponseTime { get; init; }

		/// <summary>
		/// Clarifying questions the model returned instead of XML, when the
		/// request is too vague to model. Non-empty implies <see cref="Success"/>
		/// is true and <see cref="Xml"/> is null.
		/// </summary>
		public IReadOnlyList<string>? Questions { get; init; }

		/// <summary>
		/// Questions stays null on this path, so callers can branch on Xml versus Questions.
		/// </summary>
		public static BpmnGenerationResult Ok(string xml, string modelDisplayName, TimeSpan responseTime)
		{
			return new BpmnGenerationResult
			{
				Success = true,
				Xml = xml,
				ModelDisplayName = modelDisplayName,
				ResponseTime = responseTime
			};
		}

		/// <summary>
		/// Xml stays null here. An empty question list is never passed, because GenerateAsync fails
		/// instead when no questions were extracted.
		/// </summary>
		public static BpmnGenerationResult AskQuestions(IReadOnlyList<string> questions, string modelDisplayName, TimeSpan responseTime)
		{
			return new BpmnGenerationResult
			{
				Success = true,
				Questions = questions,
				ModelDisplayName = modelDisplayName,
				ResponseTime = responseTime
			};
		}

		/// <summary>
		/// ModelDisplayName is null and ResponseTime is zero on every failure, including failures
		/// that happen after the model already answered.
		/// </summary>
		public static BpmnGenerationResult Fail(string error)
		{
			return new BpmnGenerationResult
			{
				Success = false,
				ErrorMessage = error
			};
		}
	}
}
