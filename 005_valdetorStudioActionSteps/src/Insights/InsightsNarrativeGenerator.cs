/*
 * Turns finished Insights section results and their metrics into written narratives by building a
 * prompt, sending it with one of four fixed system messages through the injected LLM delegate, and
 * parsing the JSON reply into a narrative object. Each public Generate method follows the same
 * path: a Build…Prompt method, then `_sendAsync`, then a Parse… method that runs the reply through
 * CleanJsonResponse and the GetString… helpers. Any failure, whether in prompt building, the call
 * or parsing, is logged and turned into a null result rather than an exception. The executive
 * overview takes the cross-section synthesis as an input, so that synthesis must be generated
 * first if it is to appear. The overview also includes whatever narratives the results already
 * carry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

namespace valdetor.Studio.ActionSteps.Insights
{
	/// <summary>
	/// Generates AI narratives for Insights analysis sections
	/// </summary>
	public class InsightsNarrativeGenerator
	{
		/// <summary>
		/// Called with the system message, the user prompt and the cancellation token; the awaited
		/// string is treated as the raw model reply and handed to a parser.
		/// </summary>
		private readonly LlmSendAsync _sendAsync;
		/// <summary>
		/// May be null; it is copied onto every successfully parsed result as-is.
		/// </summary>
		private readonly string _modelId;

		/// <summary>
		/// Used only for per-section narratives. The JSON-only instruction is paired with
		/// CleanJsonResponse, which still strips code fences if a reply ignores it.
		/// </summary>
		private const string SystemMessage = @"You are a senior process mining consultant preparing a detailed analysis for a client.
Your audience includes both executives AND junior analysts who need to understand what this data means.

Guidelines:
- EXPLAIN what each metric measures and why it matters to the business
- ASSESS whether values are good, acceptable, or concerning - with clear reasoning
- COMPARE to typical benchmarks when possible (e.g., ""rework rates above 15% are concerning"", ""variant concentration below 80% in top 5 suggests high complexity"")
- EDUCATE the reader on what drives these values and what levers exist to improve them
- CONNECT findings to business impact (time, cost, customer experience, compliance risk)
- Reference specific values from the data throughout your analysis

Writing Style:
- Write comprehensively - this is a consulting deliverable, not an executive summary
- Each section should be 400-600 words total across all fields
- Use clear paragraph structure: What we see -> Why it matters -> What drives it -> What to do
- Avoid jargon but do explain technical concepts when relevant

IMPORTANT: Respond ONLY with valid JSON. No markdown, no code fences, just raw JSON.";

		/// <summary>
		/// Paired with BuildExecutiveSummaryPrompt. The JSON keys requested there must match those
		/// read in ParseExecutiveSummary.
		/// </summary>
		private const string ExecutiveSummarySystemMessage = @"You are a senior process mining consultant creating an executive summary for C-level stakeholders.
Your summary should give executives immediate clarity on process health, priorities, and recommended actions.

Guidelines:
- Lead with the overall health assessment and most critical finding
- Clearly separate what's working well from what needs attention
- Be specific with numbers - executives remember concrete figures
- Connect findings to business impact (cost, time, risk, customer experience)
- Prioritize recommendations by impact
- Write 400-500 words - enough for context, concise enough for busy executives

IMPORTANT: Respond ONLY with valid JSON. No markdown, no code fences, just raw JSON.";

		/// <summary>
		/// Paired with BuildCrossSectionSynthesisPrompt, whose reply is parsed by
		/// ParseCrossSectionSynthesis into insights linking several sections.
		/// </summary>
		private const string CrossSectionSynthesisSystemMessage = @"You are a process mining expert analyzing data across multiple analysis sections.
Your role is to find CONNECTIONS between different analyses that reveal root causes and correlations.

Guidelines:
- Look for patterns that span multiple sections
- Connect cause and effect across different metrics
- Identify which problems drive other problems
- Be specific with numbers from each section
- Each insight should reference 2-3 related sections
- Estimate business impact (High/Medium/Low)
- Provide specific, actionable suggestions

Example connected insights:
- ""Cases from the Web channel have 2x higher rework rates AND account for 65% of SLA breaches - investigate Web submission quality""
- ""The Compliance Review bottleneck correlates with 3x longer case durations in Q4 - consider adding compliance resources""
- ""Top 3 variants represent 80% of cases but the remaining 20% cause 60% of errors - standardize exception handling""

IMPORTANT: Respond ONLY with valid JSON. No markdown, no code fences, just raw JSON.";

		/// <summary>
		/// Paired with BuildExecutiveOverviewPrompt. Its verdict categories match the values that
		/// prompt asks for in the "verdict" key.
		/// </summary>
		private const string ExecutiveOverviewSystemMessage = @"You are creating an executive summary for a process mining analysis report.
Write with expert authority and clear business focus. Your audience includes both executives and data scientists.

Your executive summary must:
1. Open with a clear VERDICT: Is this process Healthy, Needs Attention, or Critical?
2. Provide a comprehensive OVERVIEW (2-3 paragraphs) that tells the story of this process
3. Identify 2-3 key investigation points FOR DATA SCIENTISTS - what requires deeper technical analysis
4. Identify 2-3 key action items FOR BUSINESS LEADERS - what decisions or changes are needed
5. Highlight STRENGTHS - what is working well (do not just focus on problems)
6. Call out RED FLAGS - any critical issues requiring immediate attention (may be empty if none)
7. End with a CONCLUSION - synthesize the key takeaways and recommended next steps

Writing style:
- Be direct and authoritative
- Use specific numbers from the analysis - concrete figures are memorable
- Balance technical accuracy with business accessibility
- Write 600-800 words total across all sections
- Do not use first-person references or mention experience/credentials

IMPORTANT: Respond ONLY with valid JSON. No markdown, no code fences, just raw JSON.";

		/// <summary>
		/// Initializes a new instance of the InsightsNarrativeGenerator class
		/// </summary>
		/// <param name="sendAsync">The LLM function to generate narratives</param>
		/// <param name="modelId">The model identifier for tracking</param>
		public InsightsNarrativeGenerator(LlmSendAsync sendAsync, string modelId = null)
		{
			// Rejecting a null delegate here means every Generate method can call it without
			// checks. The model id stays optional.
			_sendAsync = sendAsync ?? throw new ArgumentNullException(nameof(sendAsync));
			_modelId = modelId;
		}

		/// <summary>
		/// Generates a narrative for a single section
		/// </summary>
		/// <param name="spec">Section specification</param>
		/// <param name="result">Section result</param>
		/// <param name="metrics">Extracted metrics</param>
		/// <param name="datasetName">Dataset name for context</param>
		/// <param name="cancellationToken">Cancellation token</param>
		/// <returns>The generated narrative</returns>
		public async Task<SectionNarrative> GenerateSectionNarrativeAsync(
			InsightsSectionSpec spec,
			InsightsSectionResult result,
			List<ExtractedMetric> metrics,
			string datasetName,
			CancellationToken cancellationToken = default)
		{
			// The try also covers prompt building, so a spec with a null interpretation guide, or
			// a cancelled token, ends in the catch and a null return instead of an exception.
			try
			{
				var prompt = BuildSectionPrompt(spec, result, metrics, datasetName);
				var response = await _sendAsync(SystemMessage, prompt, cancellationToken);

				// A null here means the reply was not usable JSON. The caller cannot tell this
				// apart from a failed call, since both return null.
				var narrative = ParseSectionNarrative(response);
				if (narrative != null)
				{
					// Model id and UTC timestamp are stamped only on a parsed result, so a null is
					// returned untouched.
					narrative.ModelId = _modelId;
					narrative.GeneratedDate = DateTime.UtcNow;
				}

				return narrative;
			}
			catch (Exception ex)
			{
				// Callers must check for null; no partial narrative is ever returned.
				Log.Error(ex, "[InsightsNarrative] Failed to generate narrative for section {SectionType}", spec.SectionType);
				return null;
			}
		}

		/// <summary>
		/// Generates an executive summary across all sections
		/// </summary>
		/// <param name="allResults">All section results with narratives</param>
		/// <param name="specs">Section specifications</param>
		/// <param name="metricsBySection">Metrics for each section</param>
		/// <param name="datasetName">Dataset name</param>
		/// <param name="projectName">Project name</param>
		/// <param name="cancellationToken">Cancellation token</param>
		/// <returns>The executive summary</returns>
		public async Task<ExecutiveSummaryNarrative> GenerateExecutiveSummaryAsync(
			List<InsightsSectionResult> allResults,
			List<InsightsSectionSpec> specs,
			Dictionary<string, List<ExtractedMetric>> metricsBySection,
			string datasetName,
			string projectName,
			CancellationToken cancellationToken = default)
		{
			try
			{
				// Same flow as the section narrative, but the prompt summarises every complete
				// section at once.
				var prompt = BuildExecutiveSummaryPrompt(allResults, specs, metricsBySection, datasetName, projectName);
				var response = await _sendAsync(ExecutiveSummarySystemMessage, prompt, cancellationToken);

				var summary = ParseExecutiveSummary(response);
				if (summary != null)
				{
					summary.ModelId = _modelId;
					summary.GeneratedDate = DateTime.UtcNow;
				}

				return summary;
			}
			catch (Exception ex)
			{
				// Failures, including cancellation, are logged and reported as null, like the
				// other Generate methods.
				Log.Error(ex, "[InsightsNarrative] Failed to generate executive summary");
				return null;
			}
		}

		/// <summary>
		/// Generates cross-section synthesis insights
		/// </summary>
		/// <param name="allResults">All section results with narratives</param>
		/// <param name="specs">Section specifications</param>
		/// <param name="metricsBySection">Metrics for each section</param>
		/// <param name="datasetName">Dataset name</param>
		/// <param name="cancellationToken">Cancellation token</param>
		/// <returns>The cross-section synthesis</returns>
		public async Task<CrossSectionSynthesis> GenerateCrossSectionSynthesisAsync(
			List<InsightsSectionResult> allResults,
			List<InsightsSectionSpec> specs,
			Dictionary<string, List<ExtractedMetric>> metricsBySection,
			string datasetName,
			CancellationToken cancellationToken = default)
		{
			try
			{
				// The prompt carries metrics only, not existing narratives, so this can run before
				// or after section narratives are produced.
				var prompt = BuildCrossSectionSynthesisPrompt(allResults, specs, metricsBySection, datasetName);
				var response = await _sendAsync(CrossSectionSynthesisSystemMessage, prompt, cancellationToken);

				var synthesis = ParseCrossSectionSynthesis(response);
				if (synthesis != null)
				{
					synthesis.ModelId = _modelId;
					synthesis.GeneratedDate = DateTime.UtcNow;
				}

				return synthesis;
			}
			catch (Exception ex)
			{
				Log.Error(ex, "[InsightsNarrative] Failed to generate cross-section synthesis");
				return null;
			}
		}

		/// <summary>
		/// Generates a comprehensive executive overview that synthesizes ALL analysis data
		/// </summary>
		/// <param name="allResults">All section results with narratives</param>
		/// <param name="specs">Section specifications</param>
		/// <param name="metricsBySection">Metrics for each section</param>
		/// <param name="crossSectionSynthesis">Cross-section synthesis insights</param>
		/// <param name="datasetName">Dataset name</param>
		/// <param name="projectName">Project name</param>
		/// <param name="cancellationToken">Cancellation token</param>
		/// <returns>The executive overview narrative</returns>
		public async Task<ExecutiveOverviewNarrative> GenerateExecutiveOverviewAsync(
			List<InsightsSectionResult> allResults,
			List<InsightsSectionSpec> specs,
			Dictionary<string, List<ExtractedMetric>> metricsBySection,
			CrossSectionSynthesis crossSectionSynthesis,
			string datasetName,
			string projectName,
			CancellationToken cancellationToken = default)
		{
			try
			{
				// crossSectionSynthesis may be null; the prompt then simply omits the
				// cross-section block.
				var prompt = BuildExecutiveOverviewPrompt(
					allResults, specs, metricsBySection, crossSectionSynthesis, datasetName, projectName);

				var response = await _sendAsync(ExecutiveOverviewSystemMessage, prompt, cancellationToken);

				var narrative = ParseExecutiveOverview(response);
				if (narrative != null)
				{
					narrative.ModelId = _modelId;
					narrative.GeneratedDate = DateTime.UtcNow;
				}

				return narrative;
			}
			catch (Exception ex)
			{
				Log.Error(ex, "[InsightsNarrative] Failed to generate executive overview");
				return null;
			}
		}

		/// <summary>
		/// Builds a markdown-style text prompt rather than serialized JSON. For each complete
		/// section it gives up to eight available metrics plus every non-empty part of that
		/// section's narrative. Cross-section insights and the required reply shape follow.
		/// </summary>
		private string BuildExecutiveOverviewPrompt(
			List<InsightsSectionResult> allResults,
			List<InsightsSectionSpec> specs,
			Dictionary<string, List<ExtractedMetric>> metricsBySection,
			CrossSectionSynthesis crossSectionSynthesis,
			string datasetName,
			string projectName)
		{
			var sb = new StringBuilder();

			sb.AppendLine($"## Project: {projectName}");
			sb.AppendLine($"## Dataset: {datasetName}");
			sb.AppendLine();
			sb.AppendLine("### Complete Analysis Report");
			sb.AppendLine();

			// Include all section data with narratives
			foreach (var result in allResults.Where(r => r.Status == InsightsSectionStatus.Complete))
			{
				// Specs are matched by comparing their SectionType string with the result's enum
				// name. A result without a matching spec is silently left out, and if two specs
				// match, the first one wins.
				var spec = specs.FirstOrDefault(s => s.SectionType == result.SectionType.ToString());
				if (spec == null)
					continue;

				var narrative = result.GetNarrative();
				// A section with no metrics entry gets an empty list. It still appears with its
				// heading and description.
				var metrics = metricsBySection.GetValueOrDefault(spec.SectionType) ?? new List<ExtractedMetric>();
				// The metrics are filtered before the cap. With 12 metrics of which 10 are
				// available, the first 8 available ones in list order are used.
				var keyMetrics = metrics.Where(m => m.IsAvailable).Take(8).ToList();

				sb.AppendLine($"#### {spec.DisplayName}");
				sb.AppendLine($"*{spec.Description}*");
				sb.AppendLine();

				// Key metrics
				if (keyMetrics.Any())
				{
					sb.AppendLine("Key Metrics:");
					foreach (var m in keyMetrics)
					{
						// Falls back from the formatted value to the raw value's text, then to
						// "N/A", so a line is never left blank.
						sb.AppendLine($"- {m.Name}: {m.FormattedValue ?? m.Value?.ToString() ?? "N/A"}");
					}
					sb.AppendLine();
				}

				// Section narrative
				if (narrative != null)
				{
					// Each label is written only when its text is non-empty, so a narrative with a
					// missing part leaves no empty heading.
					if (!string.IsNullOrEmpty(narrative.Summary))
						sb.AppendLine($"**Summary:** {narrative.Summary}");
					if (!string.IsNullOrEmpty(narrative.WhatThisMeans))
						sb.AppendLine($"**Analysis:** {narrative.WhatThisMeans}");
					if (!string.IsNullOrEmpty(narrative.Assessment))
						sb.AppendLine($"**Assessment:** {narrative.Assessment}");
					if (!string.IsNullOrEmpty(narrative.RootCauses))
						sb.AppendLine($"**Root Causes:** {narrative.RootCauses}");
					// The null-conditional comparison is false for a null list as well as an empty
					// one.
					if (narrative.Recommendations?.Count > 0)
					{
						sb.AppendLine("**Recommendations:**");
						foreach (var rec in narrative.Recommendations)
							sb.AppendLine($"- {rec}");
					}
					sb.AppendLine();
				}

				// A separator follows every included section, even one with no metrics or
				// narrative.
				sb.AppendLine("---");
				sb.AppendLine();
			}

			// Cross-section insights
			if (crossSectionSynthesis?.Insights?.Count > 0)
			{
				// Reached only when a synthesis exists and holds at least one insight.
				sb.AppendLine("### Cross-Section Insights");
				sb.AppendLine();

				foreach (var insight in crossSectionSynthesis.Insights)
				{
					sb.AppendLine($"- **{insight.Insight}** (Impact: {insight.Impact})");
					// Related section names are comma-joined. A synthesis parsed by
					// ParseCrossSectionSynthesis always has a non-null list here.
					sb.AppendLine($"  Related: {string.Join(", ", insight.RelatedSections)}");
					sb.AppendLine($"  Action: {insight.SuggestedAction}");
				}

				sb.AppendLine();
			}

			sb.AppendLine("### Your Task");
			sb.AppendLine("Based on the complete analysis above, create a comprehensive executive summary.");
			sb.AppendLine();
			// These keys must match the names read in ParseExecutiveOverview. A renamed key would
			// silently fall back to defaults there.
			sb.AppendLine(@"Respond with this exact JSON structure:
{
  ""verdict"": ""Healthy"" or ""Needs Attention"" or ""Critical"",
  ""overview"": ""2-3 paragraphs synthesizing the overall process health and key findings"",
  ""forDataScientists"": [""Investigation point 1"", ""Investigation point 2"", ""Investigation point 3""],
  ""forBusinessLeaders"": [""Action item 1"", ""Action item 2"", ""Action item 3""],
  ""strengths"": [""Strength 1"", ""Strength 2""],
  ""redFlags"": [""Red flag 1""] or [] if none,
  ""conclusion"": ""Final synthesis paragraph with key takeaways and recommended next steps""
}");

			return sb.ToString();
		}

		/// <summary>
		/// Missing or non-string fields become "Unknown" for the verdict and empty strings or lists
		/// elsewhere. Only a reply that is not JSON, or whose root is not an object, makes
		/// TryGetProperty or Deserialize throw, which returns null.
		/// </summary>
		private ExecutiveOverviewNarrative ParseExecutiveOverview(string response)
		{
			try
			{
				var json = CleanJsonResponse(response);
				var doc = JsonSerializer.Deserialize<JsonElement>(json);

				return new ExecutiveOverviewNarrative
				{
					Verdict = GetStringProperty(doc, "verdict") ?? "Unknown",
					Overview = GetStringProperty(doc, "overview") ?? string.Empty,
					ForDataScientists = GetStringArrayProperty(doc, "forDataScientists"),
					ForBusinessLeaders = GetStringArrayProperty(doc, "forBusinessLeaders"),
					Strengths = GetStringArrayProperty(doc, "strengths"),
					RedFlags = GetStringArrayProperty(doc, "redFlags"),
					Conclusion = GetStringProperty(doc, "conclusion") ?? string.Empty
				};
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "[InsightsNarrative] Failed to parse executive overview response");
				return null;
			}
		}

		private string BuildCrossSectionSynthesisPrompt(
			List<InsightsSectionResult> allResults,
			List<InsightsSectionSpec> specs,
			Dictionary<string, List<ExtractedMetric>> metricsBySection,
			string datasetName)
		{
			// Collects one anonymous object per complete section. These are serialized below, and
			// their property names become the JSON keys as written.
			var sectionData = new List<object>();

			foreach (var result in allResults.Where(r => r.Status == InsightsSectionStatus.Complete))
			{
				var spec = specs.FirstOrDefault(s => s.SectionType == result.SectionType.ToString());
				if (spec == null)
					continue;

				var metrics = metricsBySection.GetValueOrDefault(spec.SectionType) ?? new List<ExtractedMetric>();
				var keyMetrics = metrics.Where(m => m.IsAvailable).Take(8).ToList();

				// Unlike the section prompt, a metric with neither a formatted nor a raw value
				// serializes its value as JSON null, not "N/A".
				sectionData.Add(new
				{
					section = spec.DisplayName,
					description = spec.Description,
					metrics = keyMetrics.Select(m => new
					{
						name = m.Name,
						value = m.FormattedValue ?? m.Value?.ToString(),
						meaning = m.BusinessMeaning
					})
				});
			}

			// Indented output gives the model one field per line to read.
			var dataJson = JsonSerializer.Serialize(sectionData, new JsonSerializerOptions { WriteIndented = true });

			// In this interpolated verbatim string, doubled braces and doubled quotes become
			// literal braces and quotes, so the template reaches the model as valid-looking JSON.
			return $@"## Dataset: {datasetName}

### All Section Data
{dataJson}

### Your Task
Find 3-5 insights that CONNECT data across multiple sections. Each insight should:
1. Reference specific numbers from 2-3 different sections
2. Explain the connection (cause/effect, correlation, root cause)
3. Estimate the impact
4. Suggest a specific action

Respond with this exact JSON structure:
{{
  ""introduction"": ""One sentence introducing the connected insights"",
  ""insights"": [
    {{
      ""insight"": ""The connected finding with specific numbers from multiple sections"",
      ""relatedSections"": [""Section Name 1"", ""Section Name 2""],
      ""impact"": ""High/Medium/Low - brief explanation of business impact"",
      ""suggestedAction"": ""Specific action to take""
    }}
  ]
}}";
		}

		/// <summary>
		/// Any parsed reply gets an introduction: the model's text, or a fixed default sentence
		/// when that text is missing.
		/// </summary>
		private CrossSectionSynthesis ParseCrossSectionSynthesis(string response)
		{
			try
			{
				var json = CleanJsonResponse(response);
				var doc = JsonSerializer.Deserialize<JsonElement>(json);

				var synthesis = new CrossSectionSynthesis
				{
					Introduction = GetStringProperty(doc, "introduction") ?? "These insights connect findings across multiple analysis sections to reveal deeper patterns."
				};

				// A missing or non-array "insights" value leaves a synthesis holding only the
				// introduction.
				if (doc.TryGetProperty("insights", out var insightsArray) && insightsArray.ValueKind == JsonValueKind.Array)
				{
					foreach (var insightEl in insightsArray.EnumerateArray())
					{
						var insight = new CrossSectionInsight
						{
							Insight = GetStringProperty(insightEl, "insight") ?? string.Empty,
							RelatedSections = GetStringArrayProperty(insightEl, "relatedSections"),
							Impact = GetStringProperty(insightEl, "impact") ?? string.Empty,
							SuggestedAction = GetStringProperty(insightEl, "suggestedAction") ?? string.Empty
						};

						// Insights with blank text are dropped. A reply with four insights, one of
						// them empty, yields three.
						if (!string.IsNullOrWhiteSpace(insight.Insight))
						{
							synthesis.Insights.Add(insight);
						}
					}
				}

				return synthesis;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "[InsightsNarrative] Failed to parse cross-section synthesis response");
				return null;
			}
		}

		/// <summary>
		/// Builds the prompt for one section from its spec texts, its available metrics and the
		/// first three indicators of each interpretation-guide list.
		/// </summary>
		private string BuildSectionPrompt(
			InsightsSectionSpec spec,
			InsightsSectionResult result,
			List<ExtractedMetric> metrics,
			string datasetName)
		{
			// Unlike the other prompts, every available metric is included here with no cap, and a
			// missing value shows as "N/A".
			var metricsText = JsonSerializer.Serialize(
				metrics.Where(m => m.IsAvailable).Select(m => new
				{
					name = m.Name,
					value = m.FormattedValue ?? m.Value?.ToString() ?? "N/A",
					meaning = m.BusinessMeaning
				}).ToList(),
				new JsonSerializerOptions { WriteIndented = true });

			// The interpretation guide and its three lists are read without null checks. A null
			// there throws, and GenerateSectionNarrativeAsync turns that into a null narrative.
			return $@"## Dataset: {datasetName}
## Section: {spec.DisplayName}

### Context
{spec.Description}

{spec.BusinessContext}

### Available Metrics
{metricsText}

### Interpretation Guide
Good indicators: {string.Join("; ", spec.InterpretationGuide.GoodIndicators.Take(3))}
Warning signs: {string.Join("; ", spec.InterpretationGuide.WarningIndicators.Take(3))}
Critical issues: {string.Join("; ", spec.InterpretationGuide.CriticalIndicators.Take(3))}

### Your Task
Analyze this data and respond with this exact JSON structure:
{{
  ""summary"": ""One sentence key takeaway from this section"",
  ""whatThisMeans"": ""2-3 paragraphs explaining what these metrics measure and what the values tell us about process health. Include benchmark comparisons where relevant."",
  ""assessment"": ""2-3 paragraphs assessing whether these values are good, acceptable, or concerning. Explain your reasoning clearly so a junior analyst understands WHY."",
  ""rootCauses"": ""1-2 paragraphs on what typically drives these values and what factors in this specific data might be contributing."",
  ""recommendations"": [""Specific action 1 with expected impact"", ""Specific action 2 with expected impact"", ""Specific action 3 with expected impact""]
}}";
		}

		private string BuildExecutiveSummaryPrompt(
			List<InsightsSectionResult> allResults,
			List<InsightsSectionSpec> specs,
			Dictionary<string, List<ExtractedMetric>> metricsBySection,
			string datasetName,
			string projectName)
		{
			// Gives only section names and metric name/value pairs, with no descriptions or
			// narratives, which keeps this prompt smaller than the overview prompt.
			var sectionSummaries = new List<object>();

			foreach (var result in allResults.Where(r => r.Status == InsightsSectionStatus.Complete))
			{
				var spec = specs.FirstOrDefault(s => s.SectionType == result.SectionType.ToString());
				if (spec == null)
					continue;

				var metrics = metricsBySection.GetValueOrDefault(spec.SectionType) ?? new List<ExtractedMetric>();
				// Capped at five available metrics per section, fewer than the eight used by the
				// synthesis and overview prompts.
				var keyMetrics = metrics.Where(m => m.IsAvailable).Take(5).ToList();

				sectionSummaries.Add(new
				{
					section = spec.DisplayName,
					keyMetrics = keyMetrics.Select(m => new { name = m.Name, value = m.FormattedValue ?? m.Value?.ToString() })
				});
			}

			var sectionsJson = JsonSerializer.Serialize(sectionSummaries, new JsonSerializerOptions { WriteIndented = true });

			return $@"## Project: {projectName}
## Dataset: {datasetName}

### Section Summaries
{sectionsJson}

### Your Task
Create an executive summary. Respond with this exact JSON structure:
{{
  ""overview"": ""2-3 sentences summarizing the overall process health and key findings"",
  ""keyFindings"": [""Finding 1"", ""Finding 2"", ""Finding 3""],
  ""topRecommendations"": [""Priority action 1"", ""Priority action 2"", ""Priority action 3""],
  ""overallAssessment"": ""Good"" or ""Needs Attention"" or ""Critical""
}}";
		}

		/// <summary>
		/// Reads the three analysis parts separately and also joins them into Findings, so callers
		/// can use either form.
		/// </summary>
		private SectionNarrative ParseSectionNarrative(string response)
		{
			try
			{
				var json = CleanJsonResponse(response);
				var doc = JsonSerializer.Deserialize<JsonElement>(json);

				// Extract three distinct analysis components
				var whatThisMeans = GetStringProperty(doc, "whatThisMeans") ?? string.Empty;
				// Fields that are missing or not strings become empty strings, never null.
				var assessment = GetStringProperty(doc, "assessment") ?? string.Empty;
				var rootCauses = GetStringProperty(doc, "rootCauses") ?? string.Empty;

				// Combine into Findings
				var findingsParts = new List<string>();
				// Only non-blank parts are joined, with a blank line between them. "A", "" and "C"
				// give "A\n\nC".
				if (!string.IsNullOrWhiteSpace(whatThisMeans))
					findingsParts.Add(whatThisMeans);
				if (!string.IsNullOrWhiteSpace(assessment))
					findingsParts.Add(assessment);
				if (!string.IsNullOrWhiteSpace(rootCauses))
					findingsParts.Add(rootCauses);

				// A reply lacking every expected key still yields a narrative, with empty texts
				// and an empty recommendations list.
				return new SectionNarrative
				{
					Summary = GetStringProperty(doc, "summary") ?? string.Empty,
					WhatThisMeans = whatThisMeans,
					Assessment = assessment,
					RootCauses = rootCauses,
					Findings = string.Join("\n\n", findingsParts),
					Recommendations = GetStringArrayProperty(doc, "recommendations")
				};
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "[InsightsNarrative] Failed to parse section narrative response");
				return null;
			}
		}

		/// <summary>
		/// A missing or non-string overallAssessment becomes "Unknown", so consumers always get a
		/// value.
		/// </summary>
		private ExecutiveSummaryNarrative ParseExecutiveSummary(string response)
		{
			try
			{
				var json = CleanJsonResponse(response);
				var doc = JsonSerializer.Deserialize<JsonElement>(json);

				return new ExecutiveSummaryNarrative
				{
					Overview = GetStringProperty(doc, "overview") ?? string.Empty,
					KeyFindings = GetStringArrayProperty(doc, "keyFindings"),
					TopRecommendations = GetStringArrayProperty(doc, "topRecommendations"),
					OverallAssessment = GetStringProperty(doc, "overallAssessment") ?? "Unknown"
				};
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "[InsightsNarrative] Failed to parse executive summary response");
				return null;
			}
		}

		/// <summary>
		/// Removes a leading ```json or ``` fence and a trailing ``` fence, trims, and escapes raw
		/// newlines inside strings. For example, "```json\n{...}\n```" becomes "{...}". A null
		/// response throws here, and the calling parser's catch handles it.
		/// </summary>
		private string CleanJsonResponse(string response)
		{
			var cleaned = response.Trim();

			// Remove markdown code fences
			if (cleaned.StartsWith("```json"))
				cleaned = cleaned[7..];
			else if (cleaned.StartsWith("```"))
				cleaned = cleaned[3..];

			// Checked on its own, so a reply with only a closing fence is also cleaned.
			if (cleaned.EndsWith("```"))
				cleaned = cleaned[..^3];

			cleaned = cleaned.Trim();

			// Fix newlines inside JSON strings
			cleaned = FixNewlinesInJsonStrings(cleaned);

			return cleaned;
		}

		/// <summary>
		/// Fixes newlines that appear inside JSON string values (which is invalid JSON)
		/// Newlines between JSON elements are valid, but inside quoted strings they need to be escaped as \n
		/// </summary>
		private string FixNewlinesInJsonStrings(string json)
		{
			// The scan tracks whether it is inside a string by toggling on each unescaped double
			// quote. The escape flag makes the character after a backslash copy verbatim, so \"
			// does not end a string.
			var result = new StringBuilder();
			var inString = false;
			var escape = false;

			for (int i = 0; i < json.Length; i++)
			{
				var c = json[i];

				// The escaped character, such as a quote or an existing n, passes through without
				// affecting string state.
				if (escape)
				{
					result.Append(c);
					escape = false;
					continue;
				}

				if (c == '\\')
				{
					result.Append(c);
					escape = true;
					continue;
				}

				// Each unescaped quote flips the state. This assumes the input starts outside any
				// string, which holds after the fence stripping above.
				if (c == '"')
				{
					inString = !inString;
					result.Append(c);
					continue;
				}

				// If we're inside a string and find a newline, escape it
				if (inString && (c == '\n' || c == '\r'))
				{
					// Handle \r\n as single newline
					if (c == '\r' && i + 1 < json.Length && json[i + 1] == '\n')
					{
						i++; // Skip the \n in \r\n
					}
					// Inside a string, a CRLF pair becomes one \n escape, and a lone CR or LF
					// becomes \n too. For example, "a" CR LF "b" inside quotes becomes a\nb.
					result.Append("\\n");
					continue;
				}

				// Newlines outside strings and all other characters are copied unchanged, since
				// whitespace between JSON tokens is valid.
				result.Append(c);
			}

			return result.ToString();
		}

		/// <summary>
		/// Returns null when the key is missing or holds a non-string value such as a number or
		/// JSON null, so callers supply defaults with ??. Calling it on a non-object element
		/// throws, which the parsers' catch blocks handle.
		/// </summary>
		private string GetStringProperty(JsonElement element, string propertyName)
		{
			if (element.TryGetProperty(propertyName, out var prop) && prop.ValueKind == JsonValueKind.String)
			{
				return prop.GetString();
			}
			return null;
		}

		/// <summary>
		/// Never returns null. Non-string items and empty strings are skipped, while
		/// whitespace-only strings are kept. ["a", 3, "", "b"] gives ["a", "b"].
		/// </summary>
		private List<string> GetStringArrayProperty(JsonElement element, string propertyName)
		{
			var result = new List<string>();

			if (element.TryGetProperty(propertyName, out var prop) && prop.ValueKind == JsonValueKind.Array)
			{
				foreach (var item in prop.EnumerateArray())
				{
					if (item.ValueKind == JsonValueKind.String)
					{
						var value = item.GetString();
						if (!string.IsNullOrEmpty(value))
						{
							result.Add(value);
						}
					}
				}
			}

			return result;
		}
	}
}
