using System;

namespace valdetor.Studio.CoPilot.Services
{
	/// <summary>
	/// Input to <see cref="IBpmnGenerationService.GenerateAsync"/>. One-shot LLM call that
	/// translates a natural-language description (optionally guided by an existing BPMN
	/// XML for refinement) into a complete BPMN 2.0 XML document.
	/// </summary>
	public class BpmnGenerationRequest
	{
		/// <summary>Tenant whose AI service is used for the call.</summary>
		public required Guid TenantId { get; init; }

		/// <summary>
		/// What the user wants to model. Free-form text — the prompt handles
		/// whether this is a brand-new diagram or a modification request.
		/// </summary>
		public required string Description { get; init; }

		/// <summary>
		/// Optional language for diagram labels; when empty, no language instruction is added.
		/// </summary>
		public string? LanguageHint { get; init; }

		/// <summary>
		/// Optional model id. When provided, the service tries to pick that specific
		/// model from the user's active service instead of its default. Falls
		/// back to the default if the supplied id is unknown or unavailable.
		/// </summary>
		public string? PreferredModelId { get; init; }

		/// <summary>
		/// Optional current BPMN XML. When set, the model is asked to modify
		/// the diagram rather than produce one from scratch.
		/// </summary>
		public string? CurrentXml { get; init; }
	}
}
