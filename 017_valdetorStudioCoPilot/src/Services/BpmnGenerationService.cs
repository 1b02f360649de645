using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using valdetor.Engine.Llm.Models;

namespace valdetor.Studio.CoPilot.Services
{
	/// <summary>
	/// Generates BPMN 2.0 XML from a natural-language description by sending a single
	/// prompt to the user's active valdetor LLM provider. The model describes the process
	/// semantics only; diagram layout is added afterwards by <see cref="BpmnDiCompleter"/>.
	/// We enforce the prompt shape and extract clean XML (or clarifying questions) from the response.
	/// </summary>
	public class BpmnGenerationService : IBpmnGenerationService
	{
		private readonly ICopilotServiceFactory _serviceFactory;
		private readonly ILogger<BpmnGenerationService> _logger;

		public BpmnGenerationService(ICopilotServiceFactory serviceFactory, ILogger<BpmnGenerationService> logger)
		{
			_serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
		}

		public async Task<BpmnGenerationResult> GenerateAsync(BpmnGenerationRequest request, CancellationToken cancellationToken = default)
		{
			// A null or whitespace-only description is rejected here, before any AI service is
			// created. BuildMessages relies on this to trim Description without a null check.
			if (string.IsNullOrWhiteSpace(request.Description))
			{
				return BpmnGenerationResult.Fail("Description is empty.");
			}

			// A missing Service or CurrentModel counts as failure even when Success is true,
			// because ResolveChosenModel needs both.
			var serviceResult = await _serviceFactory.CreateServiceAsync(request.TenantId);
			if (!serviceResult.Success || serviceResult.Service == null || serviceResult.CurrentModel == null)
			{
				return BpmnGenerationResult.Fail(serviceResult.ErrorMessage ?? "Could not initialize an AI service.");
			}

			// The display name is what the UI receives. The id is what goes to the provider, so
			// the two always refer to the same resolved model.
			var (chosenModelId, chosenModelDisplayName) = ResolveChosenModel(serviceResult.Service, serviceResult.CurrentModel, request.PreferredModelId);

			var llmRequest = new LLMRequest
			{
				ModelId = chosenModelId,
				Messages = BuildMessages(request),
				Options = new LLMOptions
				{
					Temperature = 0.3f,

					// Enterprise processes (lanes + activities + gateways + flows)
					// can run to several thousand tokens. Cap at 16K so the
					// response does not get truncated mid-XML.
					MaxTokens = 16384
				}
			};

			try
			{
				_logger.LogInformation("BPMN generation: tenant {TenantId}, model {ModelName}, description length {Length}",
					request.TenantId, chosenModelDisplayName, request.Description.Length);

				var response = await serviceResult.Service.SendAsync(llmRequest, cancellationToken);
				// Leading whitespace is removed so the "<?xml" and "<bpmn" prefix checks in
				// LooksLikeQuestions see the first real character.
				var content = response.Content?.TrimStart() ?? string.Empty;

				// First, figure out what kind of response the LLM gave us. Two
				// supported modes (per the prompt protocol): clarifying questions
				// (lines prefixed with "Q:") or full BPMN 2.0 XML.
				if (LooksLikeQuestions(content))
				{
					var questions = ExtractQuestions(content);
					// The count can be zero even after LooksLikeQuestions matched. For example, a
					// line of only "Q:" followed by spaces yields a blank body, and
					// ExtractQuestions drops it.
					if (questions.Count > 0)
					{
						return BpmnGenerationResult.AskQuestions(questions, chosenModelDisplayName, response.ResponseTime);
					}
					return BpmnGenerationResult.Fail("The AI did not return XML or a recognisable clarifying question. Try rephrasing.");
				}

				// This deliberately uses the raw content rather than the trimmed copy. ExtractXml
				// does its own full trim and fence handling.
				var xml = ExtractXml(response.Content ?? string.Empty);
				if (string.IsNullOrWhiteSpace(xml))
				{
					return BpmnGenerationResult.Fail("The AI did not return any BPMN XML. Try a more specific description.");
				}

				// The prompt tells the model to skip bounds/waypoints entirely;
				// this step adds the diagram layout to the returned XML.
				xml = BpmnDiCompleter.Complete(xml);

				return BpmnGenerationResult.Ok(xml, chosenModelDisplayName, response.ResponseTime);
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "BPMN generation failed for tenant {TenantId}", request.TenantId);
				// The exception text goes straight into the user-facing message.
				return BpmnGenerationResult.Fail("AI call failed: " + ex.Message);
			}
		}

		// Resolve the model the UI asked for. PreferredModelId is matched
		// (case-insensitively) against the models of the active service. When
		// the requested id is not found (stale UI state, etc.) we fall back to the
		// service's configured CurrentModel rather than failing the call.
		private static (string modelId, string displayName) ResolveChosenModel(
			valdetor.Engine.Llm.ILLMService service,
			ModelInfo defaultModel,
			string preferredModelId)
		{
			// A blank preferred id means the service's CurrentModel is used as-is, including its
			// display name.
			if (string.IsNullOrWhiteSpace(preferredModelId))
			{
				return (defaultModel.ModelId, defaultModel.DisplayName);
			}

			// The match is case-insensitive, so "GPT-X" and "gpt-x" pick the same model. If
			// several ids differ only by case, the first one listed wins.
			var match = service.GetAllModels()
				.FirstOrDefault(m => string.Equals(m.ModelId, preferredModelId, StringComparison.OrdinalIgnoreCase));

			if (match == null)
			{
				return (defaultModel.ModelId, defaultModel.DisplayName);
			}

			// An empty DisplayName falls back to the ModelId, so the UI never shows a blank model
			// name.
			return (match.ModelId, string.IsNullOrEmpty(match.DisplayName) ? match.ModelId : match.DisplayName);
		}

		// Strict output-protocol prompt. Two modes:
		// (a) the request is too vague to model meaningfully → return 2-5 clarifying
		//     questions, one per line, each prefixed with "Q: ". No XML.
		// (b) the request is clear enough → return ONLY a complete BPMN 2.0 XML
		//     document. No BPMNDiagram, no coordinates, no waypoints — layout is
		//     added afterwards via BpmnDiCompleter.
		// Pool/lane decisions are still encouraged in (b).
		private static List<LLMMessage> BuildMessages(BpmnGenerationRequest request)
		{
			// Refinement mode is triggered only by non-blank CurrentXml. The description is then
			// treated as a change request rather than a new process.
			var isRefinement = !string.IsNullOrWhiteSpace(request.CurrentXml);

			var system = new StringBuilder();
			system.AppendLine("You are a senior BPMN 2.0 process architect. You either ASK CLARIFYING QUESTIONS or PRODUCE A FULL BPMN 2.0 XML DIAGRAM.");
			system.AppendLine();
			system.AppendLine("OUTPUT PROTOCOL (strict):");
			system.AppendLine("- If the user's description is too vague to model a meaningful, non-trivial process, respond with 2-5 clarifying questions, ONE PER LINE, each prefixed with \"Q: \".");
			system.AppendLine("  Example:");
			system.AppendLine("    Q: Which scope of Procure-to-Pay? (Requisition->PO->Receipt->Payment, or also supplier onboarding and contract management?)");
			system.AppendLine("    Q: Are there approval thresholds (e.g. manager approval over a certain amount)?");
			system.AppendLine("    Q: Should the model include exception paths (rejected requisition, invoice mismatch)?");
			system.AppendLine("- Otherwise, respond with ONLY the BPMN 2.0 XML. No prose, no markdown fences, no commentary before or after.");
			system.AppendLine("- Pick exactly one mode per response - never mix questions and XML.");
			system.AppendLine();
			system.AppendLine("WHEN TO ASK vs GENERATE:");
			system.AppendLine("- A bare process name (\"P2P\", \"create onboarding\", \"draw a sales process\") is NOT enough - ask first.");
			system.AppendLine("- If you can already imagine 8+ distinct activities and the participants are clear, generate.");
			system.AppendLine("- If the user's instruction is a refinement of an existing diagram, generate (do not re-ask).");
			system.AppendLine();
			system.AppendLine("PLANNING (do this internally before emitting XML):");
			system.AppendLine("1. Identify participants and roles. Use SWIMLANES (one pool, multiple lanes) when several internal departments are involved (e.g. Requester / Manager / Finance / Procurement). Use MULTIPLE POOLS when separate organisations interact (e.g. Customer pool talking to Bank pool via message flows).");
			system.AppendLine("2. List the activities each participant performs end-to-end - including the standard ones for that domain. For Procure-to-Pay: requisition, approval, PO creation, goods receipt, invoice receipt, three-way match, payment, exception handling. For Order-to-Cash: order entry, credit check, fulfilment, invoicing, payment, collections. For Customer Onboarding: application, KYC, credit check, plan selection, provisioning, welcome.");
			system.AppendLine("3. List decision points and ALL branches (happy + exception). Common gateways: approval/rejection, threshold checks, three-way match outcomes, retry/escalate.");
			system.AppendLine("4. List parallel work that can happen concurrently - use bpmn:parallelGateway for fan-out and join.");
			system.AppendLine("5. Aim for 10-25 activities for typical enterprise processes. Don't ship a 3-task skeleton.");
			system.AppendLine();
			system.AppendLine("BPMN XML REQUIREMENTS:");
			system.AppendLine("- First line MUST be: <?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			system.AppendLine("- <bpmn:definitions> root with namespaces:");
			system.AppendLine("    xmlns:bpmn=\"http://www.omg.org/spec/BPMN/20100524/MODEL\"");
			system.AppendLine("    xmlns:bpmndi=\"http://www.omg.org/spec/BPMN/20100524/DI\"");
			system.AppendLine("    xmlns:dc=\"http://www.omg.org/spec/DD/20100524/DC\"");
			system.AppendLine("    xmlns:di=\"http://www.omg.org/spec/DD/20100524/DI\"");
			system.AppendLine("- Allowed flow elements: bpmn:startEvent, bpmn:endEvent, bpmn:intermediateCatchEvent, bpmn:intermediateThrowEvent, bpmn:task, bpmn:userTask, bpmn:serviceTask, bpmn:sendTask, bpmn:receiveTask, bpmn:exclusiveGateway, bpmn:parallelGateway, bpmn:eventBasedGateway, bpmn:sequenceFlow, bpmn:messageFlow.");
			system.AppendLine("- Every flow node has a unique id. Every <bpmn:sequenceFlow> has sourceRef and targetRef matching real ids.");
			system.AppendLine("- DEFAULT for departments / roles inside one organisation: ONE <bpmn:process> containing a <bpmn:laneSet> with one <bpmn:lane> per role. Each lane has <bpmn:flowNodeRef> children listing the ids that belong to that lane. ALL sequence flows live inside this single process. DO NOT create one process per role - that breaks BPMN.");
			system.AppendLine("- ONLY use multiple <bpmn:process> elements when separate ORGANISATIONS interact (e.g. Customer pool talking to Bank pool). In that case wrap them in a <bpmn:collaboration> with <bpmn:participant> elements (processRef per pool) and use <bpmn:messageFlow> at the collaboration level for cross-pool arrows. NEVER write a <bpmn:sequenceFlow> whose sourceRef and targetRef live in different <bpmn:process> elements - that is forbidden by BPMN.");
			system.AppendLine();
			system.AppendLine("LAYOUT IS NOT YOUR JOB:");
			system.AppendLine("- DO NOT emit <bpmndi:BPMNDiagram>, <bpmndi:BPMNPlane>, <bpmndi:BPMNShape>, or <bpmndi:BPMNEdge>. They will be generated automatically and laid out cleanly.");
			system.AppendLine("- DO NOT include <dc:Bounds> or <di:waypoint>. Spend your tokens on the semantic process model instead.");
			system.AppendLine();

			// The modification instruction goes after the shared protocol, so it adds to the
			// output rules rather than replacing them.
			if (isRefinement)
			{
				system.AppendLine("MODIFICATION MODE: An existing BPMN XML is supplied below. Preserve element ids the user did not ask to change. Keep lanes and pools intact unless explicitly asked to restructure.");
			}

			if (!string.IsNullOrWhiteSpace(request.LanguageHint))
			{
				// The hint is inserted verbatim into the system prompt. Only labels are affected;
				// element names and ids stay in BPMN's English vocabulary.
				system.Append("Write all activity / event / lane labels in ").Append(request.LanguageHint).AppendLine(".");
			}

			var messages = new List<LLMMessage>
			{
				new LLMMessage { Role = LLMMessageRole.System, Content = system.ToString().TrimEnd() }
			};

			if (isRefinement)
			{
				// The existing XML comes before the request, so the model reads the diagram before
				// the change it must apply.
				var userMsg = new StringBuilder();
				userMsg.AppendLine("Current BPMN XML:");
				userMsg.AppendLine(request.CurrentXml!.Trim());
				userMsg.AppendLine();
				userMsg.AppendLine("Modification request:");
				userMsg.Append(request.Description!.Trim());
				messages.Add(new LLMMessage { Role = LLMMessageRole.User, Content = userMsg.ToString() });
			}
			else
			{
				messages.Add(new LLMMessage { Role = LLMMessageRole.User, Content = request.Description!.Trim() });
			}

			return messages;
		}

		// Models often wrap output in ```xml ... ``` fences or pre-amble "Here is the BPMN:".
		// Strip those before storing.
		private static readonly Regex CodeFenceRegex = new(@"```(?:xml)?[ \t]*\r?\n(?<body>[\s\S]*?)\r?\n[ \t]*```", RegexOptions.Compiled);

		private static string ExtractXml(string raw)
		{
			if (string.IsNullOrWhiteSpace(raw))
			{
				return string.Empty;
			}

			var trimmed = raw.Trim();
			var fenceMatch = CodeFenceRegex.Match(trimmed);
			if (fenceMatch.Success)
			{
				trimmed = fenceMatch.Groups["body"].Value.Trim();
			}

			// If the model is being chatty before the XML, slice from the first '<?xml'.
			var xmlStart = trimmed.IndexOf("<?xml", StringComparison.OrdinalIgnoreCase);
			// A value of 0 means the text already starts with the declaration. A value of -1 keeps
			// the text whole, which covers a response that begins directly at "<bpmn:definitions"
			// with no declaration.
			if (xmlStart > 0)
			{
				trimmed = trimmed.Substring(xmlStart);
			}

			return trimmed;
		}

		/// <summary>
		/// True when the LLM returned clarifying questions instead of XML.
		/// Detection rule: first non-whitespace content does NOT begin with
		/// "&lt;?xml" or "&lt;bpmn" (which would be the XML path) but contains
		/// at least one line prefixed with "Q:" / "Q-".
		/// </summary>
		private static bool LooksLikeQuestions(string raw)
		{
			if (string.IsNullOrWhiteSpace(raw)) return false;
			// These checks assume the caller has already removed leading whitespace. Indented XML
			// would otherwise reach the question test.
			if (raw.StartsWith("<?xml", StringComparison.OrdinalIgnoreCase)) return false;
			if (raw.StartsWith("<bpmn", StringComparison.OrdinalIgnoreCase)) return false;
			// An XML response that happened to contain a line starting with "Q:" or "Q-" would be
			// classified as questions. This only cannot happen when the first characters are one
			// of the prefixes above.
			return QuestionLineRegex.IsMatch(raw);
		}

		/// <summary>
		/// Pull clarifying questions out of a response shaped as one
		/// "Q: ..." / "Q- ..." per line. Both prefix styles accepted in case
		/// the model drifts. Lines without a recognizable prefix are ignored
		/// (the model occasionally adds a one-line preamble we shouldn't show).
		/// </summary>
		private static List<string> ExtractQuestions(string raw)
		{
			var result = new List<string>();
			foreach (Match m in QuestionLineRegex.Matches(raw))
			{
				// The trailing \s* in the pattern can leave a whitespace-only body for an empty
				// question line. That is why the body is trimmed and checked again.
				var body = m.Groups["text"].Value.Trim();
				if (!string.IsNullOrEmpty(body)) result.Add(body);
			}
			return result;
		}

		/// <summary>
		/// Multiline makes ^ and $ work per line. The trailing \s* also absorbs the "\r" of CRLF
		/// line endings. IgnoreCase accepts a lowercase "q:", and the [:\-] class also accepts "Q
		/// -".
		/// </summary>
		private static readonly Regex QuestionLineRegex = new(
			@"^\s*Q\s*[:\-]\s*(?<text>.+?)\s*$",
			RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Multiline);
	}
}
